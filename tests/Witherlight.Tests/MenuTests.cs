/*
 * Drives the Menu scene through taps and swipes, checking first-start consent, settings,
 * achievements, records, hero paging and the upgrade shop. Restart acts as a second launch: it
 * resets the engine and drops the in-memory MetaState. Only what the first session wrote to the
 * data folder carries over, which the consent and settings tests rely on.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The menu's jobs, driven through the Menu scene as a player would.</summary>
public class MenuTests : GameTest
{
    /// <summary>A fresh engine on the same data folder, as a second start of the app.</summary>
    static void Restart()
    {
        EngineLoop.Reset();
        MetaState.Current = new MetaState();
        Boot("Menu");
        // 2.5 s gets past the splash: consent is not shown at 0.5 s but is by 2.5 s.
        Run(2.5f);
    }

    [Fact]
    public void FirstStartAsksConsentOnceThenGoesStraightToHub()
    {
        Boot("Menu");
        Run(0.5f);
        Assert.Null(FindButton("РАЗРЕШИТЬ"));          // still on the splash
        Run(2f);
        // The hub stays hidden until consent is answered.
        Assert.Null(FindButton("Btn_ИГРАТЬ"));
        Tap("РАЗРЕШИТЬ");
        Assert.NotNull(FindButton("Btn_ИГРАТЬ"));
        Assert.True(UnityAnalyticsConsent.IsEnabled);

        Restart();
        // The answer was saved, so consent is not asked again.
        Assert.Null(FindButton("РАЗРЕШИТЬ"));
        Assert.NotNull(FindButton("Btn_ИГРАТЬ"));
    }

    [Fact]
    public void SettingsToggleFlipsAndSurvivesRestart()
    {
        BootToHub();
        Tap("Icon_Настройки");
        Assert.Equal("ВКЛ", ToggleState("Toggle_Музыка"));
        // Tapping flips only music; sounds stay on in MetaState.
        Tap("Toggle_Музыка");
        Assert.Equal("ВЫКЛ", ToggleState("Toggle_Музыка"));
        Assert.False(MetaState.Current.MusicOn);
        Assert.True(MetaState.Current.SoundsOn);

        Restart();
        // Read back from disk after Restart, not from the old MetaState.
        Assert.False(MetaState.Current.MusicOn);
        Tap("Icon_Настройки");
        Assert.Equal("ВЫКЛ", ToggleState("Toggle_Музыка"));
        Assert.Equal("ВКЛ", ToggleState("Toggle_Звуки"));
    }

    /// <summary>
    /// Each toggle shows its state in a child Text named State.
    /// </summary>
    static string ToggleState(string toggle) => FindButton(toggle).transform.Find("State").GetComponent<Text>().text;

    [Fact]
    public void AchievementsScreenListsCatalogWithProgressAndUnlocks()
    {
        // The state is set before boot, so the achievement screen is built from it.
        MetaState.Current.BestSurvivalTime = 130f;
        MetaState.Current.UnlockedAchievements.Add("survivor");
        MetaState.Current.LifetimeMetrics[AchievementMetrics.Key(AchievementMetric.TotalKills)] = 20f;
        BootToHub();
        Tap("Icon_Достижения");

        string screen = ScreenText();
        var catalog = Resources.Load<AchievementCatalog>("AchievementCatalog");
        foreach (AchievementSO a in catalog.Achievements) Assert.Contains(a.DisplayName, screen);
        // Only survivor is unlocked, so the count is one out of the full catalog.
        Assert.Contains($"Открыто 1 из {catalog.Achievements.Count}", screen);
        // The last Text in a row is its status: the unlocked mark for survivor, progress for the
        // others.
        Assert.Equal("✓ Получено", RowTexts("Row_survivor")[^1]);
        // Progress reads the lifetime kill metric of 20 against a goal of 50.
        Assert.Equal("20 / 50", RowTexts("Row_hunter")[^1]);
        // Time goals show as m:ss; with no time in the dark yet this reads 0:00 of 1:00.
        Assert.Equal("0:00 / 1:00", RowTexts("Row_dark_wanderer")[^1]);
    }

    static string[] RowTexts(string row) =>
        System.Array.ConvertAll(GameObject.Find(row).GetComponentsInChildren<Text>(), t => t.text);

    [Fact]
    public void RecordsScreenListsBestFirstOrEmptyRow()
    {
        BootToHub();
        Tap("Icon_Рекорды");
        Assert.Contains("Рекордов пока нет", ScreenText());
        Tap("Btn_‹");

        // Records added while on the hub appear once the screen is opened again.
        MetaState.Current.SubmitRecord(95.5f, 3);
        MetaState.Current.SubmitRecord(200f, 7);
        Tap("Icon_Рекорды");
        Assert.DoesNotContain("Рекордов пока нет", ScreenText());
        var rows = System.Array.ConvertAll(Object.FindObjectsByType<RecordRowView>(FindObjectsSortMode.None),
            r => string.Join(" ", System.Array.ConvertAll(r.GetComponentsInChildren<Text>(), t => t.text)));
        Assert.Equal(2, rows.Length);
        // Best first, with times as m:ss: 200 s shows 3:20 and 95.5 s shows 1:35, dropping the
        // half second.
        Assert.All(new[] { "3:20", "Волна 7" }, s => Assert.Contains(s, rows[0]));
        Assert.All(new[] { "1:35", "Волна 3" }, s => Assert.Contains(s, rows[1]));
    }

    [Fact]
    public void HeroSelectPagesToLockedHeroAndDisablesStart()
    {
        BootToHub();
        Tap("Btn_ИГРАТЬ");
        Assert.Contains("Страж", ScreenText());
        Assert.NotNull(FindButton("Btn_СТАРТ"));

        Tap("Btn_▶");
        // Paging to the locked hero removes the start button.
        Assert.Contains("Скоро появится", ScreenText());
        Assert.Null(FindButton("Btn_СТАРТ"));

        Swipe("SwipeArea", -40f);                      // too short to count
        Assert.Contains("Скоро появится", ScreenText());
        Swipe("SwipeArea", -200f);                     // drag left: next card, wraps to the first
        Assert.Contains("Страж", ScreenText());
        Assert.NotNull(FindButton("Btn_СТАРТ"));
        Swipe("SwipeArea", 200f);                      // drag right: previous card, the locked one
        Assert.Null(FindButton("Btn_СТАРТ"));
    }

    /// <summary>
    /// Fakes one drag on the object's own handlers: a begin at (540, 960), a single OnDrag whose
    /// delta is the whole offset dx, an end, and then one frame. A negative dx drags left.
    /// </summary>
    static void Swipe(string name, float dx)
    {
        GameObject go = GameObject.Find(name);
        var start = new Vector2(540f, 960f);
        var e = new PointerEventData(EventSystem.current) { position = start, pressPosition = start };
        foreach (IBeginDragHandler h in go.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(e);
        e.position = start + new Vector2(dx, 0f);
        e.delta = new Vector2(dx, 0f);
        foreach (IDragHandler h in go.GetComponents<IDragHandler>()) h.OnDrag(e);
        foreach (IEndDragHandler h in go.GetComponents<IEndDragHandler>()) h.OnEndDrag(e);
        EngineLoop.Step();
    }

    [Fact]
    public void UpgradesShopBuysEquipsAndSavesOnlyWithCoins()
    {
        // 100 coins buy the 60-coin perk but leave too little for the 80-coin one.
        MetaState.Current.Coins = 100;
        BootToHub();
        Tap("Btn_ИГРАТЬ");
        Tap("Btn_Апгрейды");
        Assert.Contains("◇ 100", ScreenText());
        foreach (PerkSO perk in Resources.Load<MetaCatalog>("MetaCatalog").Perks) Assert.Contains(perk.DisplayName, ScreenText());

        Tap("Perk_ember_heart");                       // 60 of 100
        MetaState m = MetaState.Current;
        Assert.Equal(40, m.Coins);
        Assert.Equal(1, m.PerkLevel("ember_heart"));
        // Buying a perk also equips it.
        Assert.Equal(new[] { "ember_heart" }, m.EquippedPerks);
        // The purchase is saved at once, both the coins and the equipped perk.
        SaveData saved = JsonUtility.FromJson<SaveData>(File.ReadAllText(SavePath));
        Assert.Equal(40, saved.coins);
        Assert.Contains("ember_heart", saved.equippedPerks);

        Assert.Null(FindButton("Perk_sharp_edge"));    // 80 > 40: not for sale
        Assert.Equal(40, m.Coins);

        Tap("SkillsTab");
        foreach (MetaSkillSO skill in Resources.Load<MetaCatalog>("MetaCatalog").Skills) Assert.Contains(skill.DisplayName, ScreenText());
    }
}
