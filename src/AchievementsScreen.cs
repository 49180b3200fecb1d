using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Achievements screen, built in code: every achievement of Resources/AchievementCatalog with its
/// progress toward the threshold, unlocked ones highlighted, and the perk a reward opens.
/// </summary>
public class AchievementsScreen
{
    const float ListTop = 560f, ListHeight = 1420f, MaxStep = 190f, RowWidth = 940f;

    GameObject panel;
    RectTransform list;
    Text summary;
    AchievementCatalog catalog;
    MetaCatalog metaCatalog;

    /// <summary>Builds the panel under the menu canvas (MenuFlow shows and hides it) and returns it.</summary>
    public GameObject Build(Transform canvasRoot, UnityAction onBack)
    {
        catalog = Resources.Load<AchievementCatalog>("AchievementCatalog");
        metaCatalog = Resources.Load<MetaCatalog>("MetaCatalog");

        panel = MenuUiKit.Panel(canvasRoot, "AchievementsPanel", new Color(0.025f, 0.020f, 0.035f, 0.98f));
        panel.GetComponent<Image>().raycastTarget = true;
        Transform pt = panel.transform;
        MenuUiKit.Label(pt, "ДОСТИЖЕНИЯ", 0f, 800f, 900f, 110f, 64, FontStyle.Bold, MenuUiKit.Title);
        // Named Btn_‹ like the other back buttons, so MenuFlow puts the back icon on it.
        MenuUiKit.Button(pt, "‹", -430f, 850f, 130f, 120f, MenuUiKit.BackBtn, 60, onBack).name = "Btn_‹";
        summary = MenuUiKit.Label(pt, "", 0f, 700f, 900f, 60f, 32, FontStyle.Normal, MenuUiKit.Body);

        // Rows live in their own container so Refresh can clear them without touching the chrome.
        list = (RectTransform)MenuUiKit.Panel(pt, "List", new Color(0f, 0f, 0f, 0f)).transform;
        return panel;
    }

    /// <summary>Rebuilds the rows from the catalog and MetaState.Current.</summary>
    public void Refresh()
    {
        if (list == null) return;
        MenuUiKit.ClearChildren(list);
        MetaState meta = MetaState.Current;
        if (catalog == null || catalog.Achievements.Count == 0)
        {
            summary.text = "Достижений пока нет";
            return;
        }

        int count = catalog.Achievements.Count, done = 0;
        // Rows shrink to fit the list area when there are many.
        float step = Mathf.Min(MaxStep, ListHeight / count);
        for (int i = 0; i < count; i++)
        {
            AchievementSO a = catalog.Achievements[i];
            if (a == null) continue;
            bool unlocked = meta.UnlockedAchievements.Contains(a.Id);
            if (unlocked) done++;
            BuildRow(a, unlocked, ListTop - step * (i + 0.5f), step - 16f, meta);
        }
        summary.text = $"Открыто {done} из {count}";
    }

    void BuildRow(AchievementSO a, bool unlocked, float y, float height, MetaState meta)
    {
        GameObject row = new GameObject("Row_" + a.Id, typeof(RectTransform), typeof(Image));
        row.transform.SetParent(list, false);
        RectTransform rt = (RectTransform)row.transform;
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = new Vector2(0f, y);
        rt.sizeDelta = new Vector2(RowWidth, height);
        Image bg = row.GetComponent<Image>();
        bg.color = unlocked ? MenuUiKit.RowDone : MenuUiKit.RowColor;
        bg.raycastTarget = false;

        Text name = MenuUiKit.StretchLabel(rt, a.DisplayName, new Vector2(0f, 0.5f), new Vector2(0.7f, 1f), 36,
            FontStyle.Bold, unlocked ? MenuUiKit.Title : MenuUiKit.Bright);
        name.alignment = TextAnchor.MiddleLeft;
        name.rectTransform.offsetMin = new Vector2(30f, 0f);

        string desc = a.Description;
        if (a.HasReward)
        {
            PerkSO perk = metaCatalog != null ? metaCatalog.FindPerk(a.RewardPerkId) : null;
            desc += $"  Награда: перк «{(perk != null ? perk.DisplayName : a.RewardPerkId)}»";
        }
        Text body = MenuUiKit.StretchLabel(rt, desc, new Vector2(0f, 0f), new Vector2(0.7f, 0.5f), 24,
            FontStyle.Normal, MenuUiKit.Body);
        body.alignment = TextAnchor.UpperLeft;
        body.rectTransform.offsetMin = new Vector2(30f, 0f);

        // Progress is capped at the threshold, so "5:00 / 5:00" never reads as more than done.
        float value = Mathf.Min(AchievementEvaluator.Progress(meta, a), a.Threshold);
        string progress = unlocked ? "✓ Получено" : $"{Format(a.Metric, value)} / {Format(a.Metric, a.Threshold)}";
        Text right = MenuUiKit.StretchLabel(rt, progress, new Vector2(0.7f, 0f), Vector2.one, 32, FontStyle.Bold,
            unlocked ? MenuUiKit.Title : MenuUiKit.Bright);
        right.alignment = TextAnchor.MiddleRight;
        right.rectTransform.offsetMax = new Vector2(-30f, 0f);
    }

    /// <summary>Times read as m:ss, counts as whole numbers.</summary>
    static string Format(AchievementMetric metric, float value)
    {
        switch (metric)
        {
            case AchievementMetric.BestSurvivalTime:
            case AchievementMetric.TotalTimeInDark:
            case AchievementMetric.BestDarkTimeInRun:
                return MenuUiKit.FormatTime(value);
            default:
                return Mathf.FloorToInt(value).ToString();
        }
    }
}
