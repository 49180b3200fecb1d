using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>The run's one-layer HUD. Bars read the <see cref="RunContext"/> directly (heat = <see cref="HeroHealth"/>
/// fraction; XP = <see cref="RunProgress"/>). Missing bar references are skipped rather than shown as stubs.</summary>
public class GameHud : MonoBehaviour
{
    /// <summary>
    /// The scene is loaded by this name on confirmed exit, so it must match a scene included in the
    /// build.
    /// </summary>
    [Header("Flow")]
    [Tooltip("Scene to load when the player confirms leaving the run for the hub.")]
    [SerializeField] private string menuSceneName = "Menu";

    /// <summary>
    /// This stays null until Init runs, and Update does nothing while it is null.
    /// </summary>
    private RunContext ctx;
    private Canvas canvas;
    private RectTransform heatFill;
    private RectTransform xpFill;
    /// <summary>Pause overlay + its confirm subpanel + Settings stub subpanel. Panels start hidden; pause freezes time.</summary>
    private GameObject pausePanel, confirmExitPanel, settingsStubPanel;
    /// <summary>Settings view shared with the hub. Built lazily the first time Pause → Настройки opens.</summary>
    private SettingsScreen sharedSettings;
    private GameObject sharedSettingsPanel;
    /// <summary>Latched once we start loading the menu, so a second confirm tap can't fire another load/save.</summary>
    private bool loadingMenu;

    public Canvas Canvas => canvas;

    /// <summary>Wire to a run's context and register this HUD on it.</summary>
    public void Init(RunContext context)
    {
        ctx = context;
        // Init with null clears the context and stops bar updates. The HUD registers itself only
        // on a real context.
        if (ctx != null) ctx.Hud = this;
    }

    private void Awake()
    {
        // Buttons get no taps without an EventSystem. One is created only when the scene has none.
        EnsureEventSystem();
        BindUI();
    }

    private void Update()
    {
        if (ctx == null) return;

        if (heatFill != null && ctx.Health != null)
        {
            // Example: MaxHP 200 and CurrentHP 50 give a 0.25 fill. A MaxHP of zero or below shows
            // an empty bar instead of dividing by zero.
            float max = ctx.Health.MaxHP;
            SetFill(heatFill, max > 0f ? ctx.Health.CurrentHP / max : 0f);
        }

        if (xpFill != null && ctx.Progress != null)
        {
            // Example: 30 XP into a 120 XP level gives 0.25. Without the float cast, integer
            // division would show 0 until the level is full.
            int xpToNext = ctx.Progress.XpForNextLevel;
            SetFill(xpFill, xpToNext > 0 ? (float)ctx.Progress.XpIntoLevel / xpToNext : 0f);
        }
    }

    private static void SetFill(RectTransform fill, float fraction)
    {
        // Clamping keeps overfull or negative values from pushing the anchor outside 0..1.
        fraction = Mathf.Clamp01(fraction);
        fill.anchorMax = new Vector2(fraction, 1); // keep left anchor at 0 → bar grows rightward from its left edge
    }

    /// <summary>Freeze the run + show the pause panel (resets its subpanels to their hidden state first). Shared by
    /// the ⏸ button and <see cref="OnApplicationPause"/>.</summary>
    private void OpenPause()
    {
        Time.timeScale = 0f;
        // Subpanels are reset on every open so a reopened pause never shows a stale confirm or
        // settings view.
        if (confirmExitPanel != null) confirmExitPanel.SetActive(false);
        if (settingsStubPanel != null) settingsStubPanel.SetActive(false);
        if (pausePanel != null) pausePanel.SetActive(true);
    }

    private void OnPausePressed() => OpenPause();

    private void OnResumePressed()
    {
        if (settingsStubPanel != null) settingsStubPanel.SetActive(false);
        if (confirmExitPanel != null) confirmExitPanel.SetActive(false);
        if (pausePanel != null) pausePanel.SetActive(false);
        // Time resumes only after every panel is hidden.
        Time.timeScale = 1f;
    }

    private void OnExitPressed()
    {
        if (confirmExitPanel != null) confirmExitPanel.SetActive(true);
    }

    private void OnExitCancelled()
    {
        if (confirmExitPanel != null) confirmExitPanel.SetActive(false);
    }

    /// <summary>Confirmed "Выйти": end the run and save, resume time so the menu loads at normal speed,
    /// then load the menu scene.</summary>
    private void OnExitConfirmed()
    {
        // The latch is never cleared here; after the first confirm, later taps are ignored.
        if (loadingMenu) return;
        loadingMenu = true;
        // The save runs before time is restored and the scene load starts. With no SaveSystem
        // instance, the exit goes ahead without saving.
        SaveSystem.Instance?.EndRunAndSave();
        // timeScale is global and survives scene loads. Leaving it at 0 would load the menu
        // frozen.
        Time.timeScale = 1f;
        SceneManager.LoadSceneAsync(menuSceneName);
    }

    private void OnSettingsPressed()
    {
        // Open the shared settings view (same as the hub's), lazily building on first use.
        if (sharedSettingsPanel == null && pausePanel != null)
        {
            // The view is built under the pause panel, so it hides with it. It is built at most
            // once per HUD.
            sharedSettings = new SettingsScreen();
            sharedSettingsPanel = sharedSettings.Build(pausePanel.transform, OnSettingsBack);
        }

        if (sharedSettingsPanel != null)
        {
            // Refresh runs on every open, not only when the view is first built.
            sharedSettings.Refresh();
            sharedSettingsPanel.SetActive(true);
        }
        else if (settingsStubPanel != null)
        {
            // The stub is used only when the shared view was not built.
            settingsStubPanel.SetActive(true); // fallback
        }
    }

    private void OnSettingsBack()
    {
        if (sharedSettingsPanel != null) sharedSettingsPanel.SetActive(false);
        // Both panels are hidden so Back works whichever one was opened.
        if (settingsStubPanel != null) settingsStubPanel.SetActive(false); // stub-fallback path
    }

    /// <summary>When the app is backgrounded, use the same pause-the-run flow as tapping ⏸ (only while actually inside a
    /// level, `timeScale > 0`, and only where `pausePanel` exists and isn't already shown).
    /// <para>Guarded by <c>!loadingMenu</c>: timeScale is still 1 while the exit load is in flight, so without
    /// this guard the app losing focus mid-load would re-open the pause panel.</para></summary>
    private void OnApplicationPause(bool paused)
    {
        if (!paused) return;          // resuming focus — nothing to do
        if (loadingMenu) return;      // mid-way to the menu — don't stack the pause panel on top
        // A timeScale of 0 means the run is already frozen, so no second pause is layered on.
        if (Time.timeScale > 0f && pausePanel != null && !pausePanel.activeSelf) OpenPause();
    }

    /// <summary>GameHudCanvas is authored in the Game scene: the HUD bars are read from scene refs, and only its buttons
    /// are wired here. Missing refs just skip their bar.</summary>
    private void BindUI()
    {
        // Find checks direct children only. The canvas must sit right under this object.
        var root = transform.Find("GameHudCanvas");
        if (root == null)
        {
            Debug.LogError("[GameHud] No 'GameHudCanvas' child — author it in the Game scene.");
            return;
        }
        canvas = root.GetComponent<Canvas>();

        // "Fill" must be a direct child of the bar. A missing bar or Fill leaves the field null,
        // and Update skips that bar.
        heatFill = MenuUiKit.FindDeep(root, "HeatBar")?.Find("Fill") as RectTransform;
        xpFill = MenuUiKit.FindDeep(root, "XpBar")?.Find("Fill") as RectTransform;

        var pauseBtn = MenuUiKit.FindDeep(root, "PauseButton");
        // The button is forced active so a scene authored with it disabled still shows it.
        if (pauseBtn != null) pauseBtn.gameObject.SetActive(true);
        Wire(pauseBtn, OnPausePressed);
        UiIcons.Apply(pauseBtn?.gameObject, "ui_pause", 10f);

        var panel = root.Find("PausePanel");
        pausePanel = panel != null ? panel.gameObject : null;
        if (panel != null)
        {
            Wire(panel.Find("Btn_Продолжить"), OnResumePressed);
            Wire(panel.Find("Btn_Выйти в хаб"), OnExitPressed);
            Wire(panel.Find("Btn_Настройки"), OnSettingsPressed);

            var confirm = panel.Find("ConfirmExit");
            confirmExitPanel = confirm != null ? confirm.gameObject : null;
            // The confirm buttons are looked up only at ConfirmExit/Card/Fill.
            var confirmButtons = confirm != null ? confirm.Find("Card/Fill") : null;
            if (confirmButtons != null)
            {
                Wire(confirmButtons.Find("Btn_Отмена"), OnExitCancelled);
                Wire(confirmButtons.Find("Btn_Выйти"), OnExitConfirmed);
            }

            // Restyle the confirm card onto the shared frame sprite.
            var card = confirm != null ? confirm.Find("Card") : null;
            var cardImage = card != null ? card.GetComponent<Image>() : null;
            var panelFrame = Resources.Load<Sprite>("Icons/UI/ui_panel_frame");
            if (cardImage != null && panelFrame != null)
            {
                cardImage.sprite = panelFrame;
                cardImage.type = Image.Type.Sliced;
                cardImage.color = Color.white;
                cardImage.pixelsPerUnitMultiplier = 1f;
                // Fill child's own solid fill would paint over the sprite — make it fully transparent;
                // Btn_Отмена/Btn_Выйти buttons still go over the top of it.
                var fillImage = confirmButtons != null ? confirmButtons.GetComponent<Image>() : null;
                // Alpha 0 hides Fill's own color while keeping the object and its buttons.
                if (fillImage != null) fillImage.color = new Color(0f, 0f, 0f, 0f);
            }

            var settings = panel.Find("SettingsStub");
            settingsStubPanel = settings != null ? settings.gameObject : null;
            if (settings != null)
            {
                Wire(settings.Find("Btn_Назад"), OnSettingsBack);
                // The toggles read and write through the instance captured here.
                var meta = MetaState.Current;
                BindToggle(settings, "Музыка", () => meta.MusicOn, v => meta.MusicOn = v);
                BindToggle(settings, "Звуки", () => meta.SoundsOn, v => meta.SoundsOn = v);
                BindToggle(settings, "Вибрация", () => meta.VibrationOn, v => meta.VibrationOn = v);
            }

            // These are hidden after binding so panels left visible in the scene still start
            // closed.
            if (confirmExitPanel != null) confirmExitPanel.SetActive(false);
            if (settingsStubPanel != null) settingsStubPanel.SetActive(false);
            pausePanel.SetActive(false);
        }

        // Apply the shared button frame to every Button under GameHudCanvas.
        ButtonFrame.ApplyAll(root.gameObject);
    }

    // Solid color tiles for the settings toggles: amber when on, grey when off.
    private static readonly Color ToggleOn = new Color(0.45f, 0.32f, 0.12f, 0.98f);
    private static readonly Color ToggleOff = new Color(0.16f, 0.15f, 0.17f, 0.98f);

    /// <summary>Hooks a settings toggle tile: tracks its image color + ВКЛ/ВЫКЛ label text, and flips the underlying
    /// setting on tap. Source of truth: <paramref name="get"/>/<paramref name="set"/>.</summary>
    private static void BindToggle(Transform parent, string label, Func<bool> get, Action<bool> set)
    {
        Transform toggle = parent.Find("Toggle_" + label);
        // A missing tile is skipped silently.
        if (toggle == null) return;
        Image img = toggle.GetComponent<Image>();
        Text state = toggle.Find("State")?.GetComponent<Text>();

        void Refresh()
        {
            bool on = get();
            if (img != null) img.color = on ? ToggleOn : ToggleOff;
            if (state != null) state.text = on ? "ВКЛ" : "ВЫКЛ";
        }

        Button btn = toggle.GetComponent<Button>();
        // The tile is drawn once at bind time so it shows the stored value before the first tap.
        Refresh();
        if (btn != null)
        {
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(AudioManager.UiClick);
            // The flip reads get() at tap time, then redraws from the source, never from a cached
            // flag.
            btn.onClick.AddListener(() => { set(!get()); Refresh(); });
        }
    }

    private static void Wire(Transform buttonGO, UnityEngine.Events.UnityAction action)
    {
        if (buttonGO == null) return;
        var btn = buttonGO.GetComponent<Button>();
        if (btn == null) return;
        // RemoveAllListeners drops only code-added listeners, so rebinding can't stack handlers.
        // Listeners set in the Inspector still fire.
        btn.onClick.RemoveAllListeners();
        // The click sound is added first, so it plays before the action.
        btn.onClick.AddListener(AudioManager.UiClick);
        btn.onClick.AddListener(action);
    }

    private static void EnsureEventSystem()
    {
        if (UnityEngine.Object.FindAnyObjectByType<UnityEngine.EventSystems.EventSystem>() != null) return;
        var go = new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem),
            typeof(UnityEngine.InputSystem.UI.InputSystemUIInputModule));
        go.transform.SetParent(null);
    }
}
