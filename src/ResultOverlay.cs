/*
 * Shows the end-of-run result screen and settles the run's coin payout. Awake builds the panel
 * once under the authored ResultCanvas child and keeps references to its text widgets; a HeroDied
 * event then freezes time, fills those widgets from the run tracker, credits the payout to
 * MetaState.Current, evaluates achievements, shows the panel and saves. ComputePayout is shared by
 * the death path and the app-quit analytics path, so both report the same figure. The host, run
 * config and catalogs are looked up on first use and cached in fields. The two buttons either
 * restart the run through the host or save and load the hub scene.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

public class ResultOverlay : MonoBehaviour
{
    [Tooltip("Scene to load when the player chooses to return to the hub.")]
    [SerializeField] string menuSceneName = "Menu";

    [Header("◇ economy — waves + chests")]
    [Tooltip("◇ increment PER wave, paid progressively: the Nth wave cleared is worth this × N (5 → 5,10,15,20,…), before the meta coin bonus. Total across N waves = this × N(N+1)/2.")]
    [SerializeField] float coinsPerWave = 5f;
    [Tooltip("◇ per NEAR-tier chest — the cheap edge grab.")]
    [SerializeField] float chestCoinsNear = 2f;
    [Tooltip("◇ per MID-tier chest — deeper, worth more.")]
    [SerializeField] float chestCoinsMid = 4f;
    [Tooltip("◇ per FAR-tier chest — the deep jackpot tier.")]
    [SerializeField] float chestCoinsFar = 8f;

    /// <summary>
    /// Resolved on first use by several methods and then reused; if no RunContextHost exists it
    /// stays null and every caller falls back to defaults or skips its work.
    /// </summary>
    RunContextHost host;
    RunConfigSO runConfig;        // ◇ coin-bonus multiplier
    MetaCatalog catalog;          // ◇ for the BANK-window affordability check
    AchievementCatalog achievementCatalog; // full catalog for end-of-run achievement check
    GameObject panel;
    /// <summary>
    /// Set by OnToHub and never cleared, so repeated clicks during the async load don't save again
    /// or start a second load.
    /// </summary>
    bool loadingMenu;

    /// <summary>
    /// Assigned only by BuildUI; they stay null when ResultCanvas is missing, which is why Populate
    /// null-checks each one.
    /// </summary>
    Text survivalValue, wavesLabel, wavesValue, chestsLabel, chestsValue, killsValue, totalText, balanceText;
    GameObject recordBadge;   // shown only when this run set a new best survival
    GameObject newCoinsBadge; // balance-gated nudge — glows when a ◇ upgrade is affordable

    // The result screen lives under the Game scene's ResultCanvas. BuildUI() builds the
    // panel and its widgets there and wires the buttons. If the ResultCanvas is missing it
    // logs an error and builds nothing.
    void Awake()
    {
        EnsureEventSystem();
        BuildUI();
        // The panel stays hidden until a death shows it.
        if (panel != null) panel.SetActive(false);
    }

    /// <summary>
    /// The subscription follows the component's enabled state, so a death is only handled while
    /// this overlay is active.
    /// </summary>
    void OnEnable()  => EventBus.Subscribe<HeroDied>(OnHeroDied);
    void OnDisable() => EventBus.Unsubscribe<HeroDied>(OnHeroDied);

    void OnHeroDied(HeroDied e)
    {
        // Freeze the world NOW — synchronously, before anything else runs. Enemies, timers
        // and shots all run off timeScale, so setting it here holds from this frame on.
        Time.timeScale = 0f;
        // Populate runs before achievement evaluation, so the MetaState passed to FlushAndEvaluate
        // already holds this run's best time and credited coins.
        Populate();
        if (host == null)  host = FindAnyObjectByType<RunContextHost>();
        if (achievementCatalog == null) achievementCatalog = Resources.Load<AchievementCatalog>("AchievementCatalog");
        // If the host, its context or its achievements are missing, evaluation is skipped
        // silently.
        host?.Context?.Achievements?.FlushAndEvaluate(MetaState.Current, achievementCatalog);
        if (panel != null) panel.SetActive(true);
        // Saving comes last, after coins and records were written into MetaState.
        SaveSystem.Instance?.EndRunAndSave();
    }

    void Populate()
    {
        if (host == null) host = FindAnyObjectByType<RunContextHost>();
        var t = host != null ? host.Context?.Tracker : null;
        float time       = t != null ? t.SurvivalTime : 0f;
        int   kills      = t != null ? t.Kills : 0;
        // Without a tracker the screen shows time 0, wave 1, zero waves cleared and default chest
        // counts.
        int   wave       = t != null ? t.Wave : 1;
        int   wavesCleared = t != null ? t.WavesCompleted : 0;
        var   chests     = t != null
            ? new RunPayout.ChestCounts(t.ChestsNear, t.ChestsMid, t.ChestsFar)
            : default;

        if (survivalValue != null) survivalValue.text = FormatTime(time);

        // A new best before we overwrite it — decides the badge, then persists.
        var m = MetaState.Current;
        // Strict comparison: tying the stored best shows no badge, and the best is read before
        // being overwritten.
        bool newRecord = time > m.BestSurvivalTime;
        if (newRecord) m.BestSurvivalTime = time;
        if (recordBadge != null) recordBadge.SetActive(newRecord);
        m.SubmitRecord(time, wave);

        var payout = ComputePayout(wavesCleared, in chests);
        if (wavesLabel != null)  wavesLabel.text  = string.Format("Волны: {0}", wavesCleared);
        if (wavesValue != null)  wavesValue.text  = string.Format("+{0} ◇",     payout.Waves);
        if (chestsLabel != null) chestsLabel.text = string.Format("Сундуки: {0}", chests.Count);
        if (chestsValue != null) chestsValue.text = string.Format("+{0} ◇",       payout.Chests);
        if (killsValue != null)  killsValue.text  = kills.ToString();
        if (totalText != null)   totalText.text   = string.Format("Итого  +{0} ◇", payout.Total);

        // Coins are credited here, on the death path; the app-quit path only reports the payout.
        m.Coins += payout.Total;
        if (balanceText != null) balanceText.text = string.Format("Баланс: {0} ◇", m.Coins);
        // The reason string tells the death report apart from the "app_quit" one.
        TrackRunEndAnalytics(payout, "death");

        // Glow the shop nudge when an upgrade is now affordable.
        if (newCoinsBadge != null)
        {
            if (catalog == null) catalog = Resources.Load<MetaCatalog>("MetaCatalog");
            // Checked after the payout is added, so coins earned this run count towards
            // affordability.
            newCoinsBadge.SetActive(MetaPurchases.CanAffordAnyUpgrade(m, catalog));
        }
    }

    static string FormatTime(float seconds)
    {
        // Floors and clamps at zero, with minutes not wrapped into hours: 125.7 gives "2:05", 3725
        // gives "62:05", and -3 gives "0:00".
        int total = Mathf.Max(0, Mathf.FloorToInt(seconds));
        return string.Format("{0}:{1:00}", total / 60, total % 60);
    }

    // Reports the run's end to analytics when the app quits.
    void OnApplicationQuit()
    {
        if (host == null) host = FindAnyObjectByType<RunContextHost>();
        var t = host != null ? host.Context?.Tracker : null;
        // With no tracker nothing is reported.
        if (t == null) return;
        var chests = new RunPayout.ChestCounts(t.ChestsNear, t.ChestsMid, t.ChestsFar);
        // Recomputed with the same rates and bonus as the death path.
        TrackRunEndAnalytics(ComputePayout(t.WavesCompleted, in chests), "app_quit");
    }

    // ◇ single source: waves + chests, scaled by the meta coin bonus.
    RunPayout.Result ComputePayout(int wavesCleared, in RunPayout.ChestCounts chests)
    {
        // Resolve the run config lazily at use time.
        if (runConfig == null) runConfig = Resources.Load<RunConfigSO>("RunConfig");
        // A missing RunConfig asset means a bonus of 0.
        float bonus = runConfig != null ? runConfig.CoinBonusPercent : 0f;
        // The four inspector values are bundled so RunPayout.Compute gets every rate in one
        // argument.
        var rates = new RunPayout.Rates(coinsPerWave, chestCoinsNear, chestCoinsMid, chestCoinsFar);
        return RunPayout.Compute(wavesCleared, in chests, in rates, bonus);
    }

    void TrackRunEndAnalytics(RunPayout.Result payout, string reason)
    {
        if (host == null) host = FindAnyObjectByType<RunContextHost>();
        host?.Context?.Analytics?.TrackRunEnded(payout, reason);
    }

    void OnRestart()
    {
        if (panel != null) panel.SetActive(false);
        if (host == null) host = FindAnyObjectByType<RunContextHost>();
        // Without a host, the panel is still hidden and only a warning is logged.
        if (host != null) host.RestartRun();
        else Debug.LogWarning("[ResultOverlay] No RunContextHost found — cannot restart.");
    }

    void OnToHub()
    {
        if (loadingMenu) return;
        loadingMenu = true;
        SaveSystem.Instance?.EndRunAndSave();
        // timeScale is global and was set to 0 on death; without restoring it, the menu scene
        // would start frozen.
        Time.timeScale = 1f;
        // Single mode unloads the Game scene as the menu loads.
        SceneManager.LoadSceneAsync(menuSceneName, LoadSceneMode.Single);
    }

    // ------------------------------------------------------------------ UI

    void BuildUI()
    {
        // Find matches direct children by name only.
        var existing = transform.Find("ResultCanvas");
        if (existing == null)
        {
            Debug.LogError("[ResultOverlay] No 'ResultCanvas' child — author it in the Game scene.");
            return;
        }
        var cv = existing.GetComponent<Canvas>();
        // Order 400 draws this canvas above canvases with a lower sorting order.
        if (cv != null) cv.sortingOrder = 400;

        // Retire the orphan root-level panel (BuildUI() no longer drives it).
        var legacy = existing.Find("Panel");
        // The old child is only deactivated, not destroyed.
        if (legacy != null) legacy.gameObject.SetActive(false);

        // Panel — dark theatrical
        panel = MenuUiKit.Panel(existing, "ResultPanel", new Color(0.030f, 0.020f, 0.020f));
        // A raycast-target panel blocks clicks from reaching UI beneath it while results are
        // shown.
        panel.GetComponent<Image>().raycastTarget = true;
        var pt = panel.transform;

        // Subtle ember glow behind the headline — the light's last breath
        Glow(pt, 0f, 430f, 760f, new Color(1f, 0.50f, 0.20f, 0.16f));

        // Headline
        MenuUiKit.Label(pt, "СВЕТ ПОГАС", 0f, 720f, 940f, 120f, 82, FontStyle.Bold, MenuUiKit.Title);
        MenuUiKit.Label(pt, "ВРЕМЯ ВЫЖИВАНИЯ", 0f, 566f, 900f, 50f, 32, FontStyle.Bold, MenuUiKit.Body);
        // The placeholder is overwritten by Populate.
        survivalValue = MenuUiKit.Label(pt, "0:00", 0f, 452f, 900f, 190f, 150, FontStyle.Bold, MenuUiKit.Bright);

        recordBadge = Badge(pt, "★ НОВЫЙ РЕКОРД", 0f, 322f, 470f, 66f,
            new Color(0.34f, 0.27f, 0.10f), MenuUiKit.Title, 30);
        // Hidden until Populate decides whether this run set a record.
        recordBadge.SetActive(false);

        // Breakdown rows
        (wavesLabel, wavesValue)   = StatRow(pt, "Волны",    166f, MenuUiKit.Title);
        (chestsLabel, chestsValue) = StatRow(pt,  "Сундуки",  56f, MenuUiKit.Title);
        (_, killsValue)            = StatRow(pt, "Убийства", -54f, MenuUiKit.Bright);

        // Divider + total
        Divider(pt, -196f, 800f);
        // Rows at 166, 56 and -54 are 110 apart; with 92-high rows that leaves 18-pixel gaps above
        // the divider at -196.
        totalText   = MenuUiKit.Label(pt, "Итого  +0 ◇", 0f, -268f, 900f, 96f, 64, FontStyle.Bold, MenuUiKit.Title);
        // Left empty until Populate writes the balance.
        balanceText = MenuUiKit.Label(pt, "",           0f, -346f, 900f,  44f, 30, FontStyle.Bold, MenuUiKit.Title);

        // Buttons
        ButtonFrame.Apply(MenuUiKit.Button(pt, "Заново", 0f, -520f, 620f, 150f,
            new Color(0.30f, 0.15f, 0.10f), 46, OnRestart));
        // Kept in a variable because the coin badge is parented to this button.
        var toHub = MenuUiKit.Button(pt, "В хаб", 0f, -710f, 620f, 128f,
            MenuUiKit.BackBtn, 40, OnToHub);
        ButtonFrame.Apply(toHub);

        // Balance nudge — glows over "В хаб" (the most relevant moment to check the shop)
        newCoinsBadge = Badge(toHub.transform, "новое ◇", 250f, 74f, 200f, 56f,
            new Color(0.36f, 0.25f, 0.07f), MenuUiKit.Bright, 28);
        newCoinsBadge.SetActive(false);
    }

    (Text label, Text value) StatRow(Transform parent, string caption, float y, Color valueColor)
    {
        // Each row is an 800×92 backing strip centred horizontally at height y.
        var row = new GameObject("StatRow", typeof(Image));
        row.transform.SetParent(parent, false);
        var bg = row.GetComponent<Image>();
        bg.color = MenuUiKit.RowColor;
        bg.raycastTarget = false;
        var rt = bg.rectTransform;
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(800f, 92f);
        rt.anchoredPosition = new Vector2(0f, y);

        // The caption spans 0–62% of the width and the value 38–100% (0–496 and 304–800 pixels);
        // opposite alignments keep the texts apart inside the shared middle band.
        var cap = MenuUiKit.StretchLabel(rt, caption, new Vector2(0f, 0f), new Vector2(0.62f, 1f),
            40, FontStyle.Bold, MenuUiKit.Bright);
        cap.alignment = TextAnchor.MiddleLeft;

        var val = MenuUiKit.StretchLabel(rt, "", new Vector2(0.38f, 0f), new Vector2(1f, 1f),
            42, FontStyle.Bold, valueColor);
        val.alignment = TextAnchor.MiddleRight;

        return (cap, val);
    }

    static GameObject Badge(Transform parent, string text, float x, float y, float w, float h,
        Color bg, Color fg, int fontSize)
    {
        var go = new GameObject("Badge", typeof(Image));
        go.transform.SetParent(parent, false);
        var img = go.GetComponent<Image>();
        // Parchment frame tinted by the badge's own hue; a flat colour fill is the fallback.
        var frame = Resources.Load<Sprite>("Icons/UI/ui_frame");
        if (frame != null)
        {
            img.sprite = frame;
            img.type = Image.Type.Sliced;
            // Each channel moves 55% of the way towards a warm parchment tone: the record badge's
            // (0.34, 0.27, 0.10) becomes about (0.70, 0.55, 0.28), with alpha forced to 1.
            img.color = new Color(Mathf.Lerp(bg.r, 1f, 0.55f), Mathf.Lerp(bg.g, 0.78f, 0.55f),
                Mathf.Lerp(bg.b, 0.42f, 0.55f), 1f);
            // A multiplier above 1 draws the sliced frame's borders thinner than the sprite's
            // native size.
            img.pixelsPerUnitMultiplier = 2.6f;
        }
        else img.color = bg;
        // Not a raycast target, so a badge lying over the hub button doesn't swallow its clicks.
        img.raycastTarget = false;
        var rt = img.rectTransform;
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(w, h);
        rt.anchoredPosition = new Vector2(x, y);
        var lab = MenuUiKit.StretchLabel(rt, text, Vector2.zero, Vector2.one, fontSize, FontStyle.Bold, fg);
        lab.alignment = TextAnchor.MiddleCenter;
        return go;
    }

    static void Divider(Transform parent, float y, float w)
    {
        var go = new GameObject("Divider", typeof(Image));
        go.transform.SetParent(parent, false);
        var img = go.GetComponent<Image>();
        // A 3-pixel, semi-transparent line.
        img.color = new Color(0.50f, 0.40f, 0.30f, 0.35f);
        img.raycastTarget = false;
        var rt = img.rectTransform;
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(w, 3f);
        rt.anchoredPosition = new Vector2(0f, y);
    }

    static void Glow(Transform parent, float x, float y, float size, Color color)
    {
        var go = new GameObject("Glow", typeof(Image));
        go.transform.SetParent(parent, false);
        var img = go.GetComponent<Image>();
        // The shared circle sprite tinted by a low-alpha colour gives a soft round glow.
        img.sprite = MenuUiKit.CircleSprite;
        img.color = color;
        img.raycastTarget = false;
        var rt = img.rectTransform;
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(size, size);
        rt.anchoredPosition = new Vector2(x, y);
    }

    static void EnsureEventSystem()
    {
        // An existing EventSystem is reused; one is created only when none is found.
        if (FindAnyObjectByType<EventSystem>() != null) return;
        // Created at the scene root so the UI input module isn't parented under a canvas.
        var go = new GameObject("EventSystem", typeof(EventSystem), typeof(UnityEngine.InputSystem.UI.InputSystemUIInputModule));
        go.transform.SetParent(null);
    }
}
