using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Menu UI controller — a thin script over the EDITOR-AUTHORED menu chrome. It does not build the
/// splash/hub/hero-select/loading panels; it binds to the panels authored in Menu.unity and keeps:
/// (a) the SELECT-HERO flow (hero cards + START + class pick + the run transport),
/// (b) the code-built data screens (Achievements, Records, Settings, Upgrades) and the analytics consent panel,
/// (c) the flow: splash → consent (first launch) → Hub, PLAY ↔ HeroSelect, CONTINUE, loading the game scene.
///
/// It is the ONLY place a run's hero class is chosen, and it does so by writing HeroClass on the
/// RunConfig SO loaded from Resources before the game scene loads.
/// </summary>
public class MenuFlow : MonoBehaviour
{
    // ---------- Hero roster (scene-global, static) ----------

    private struct HeroEntry
    {
        public string Name;
        public string Style;
        public bool Locked;
        public HeroCombat.WeaponClass Cls;
        public string PortraitRes;
    }

    private static readonly HeroEntry[] Heroes =
    {
        new HeroEntry { Name = "Страж",            Style = "Ближний бой", Locked = false, Cls = HeroCombat.WeaponClass.Melee,  PortraitRes = "Heroes/FireSpirit" },
        new HeroEntry { Name = "Скоро появится",    Style = "Новый герой в разработке", Locked = true, Cls = HeroCombat.WeaponClass.Ranged, PortraitRes = "Heroes/FireMage" },
    };

    [Header("Flow")]
    [Tooltip("Seconds the splash shows (and the bonfire flares up) before auto-advancing to the Hub.")]
    [SerializeField] private float splashTime = 1.5f;
    [Tooltip("Scene to load when a run starts.")]
    [SerializeField] private string gameSceneName = "Game";

    // ---------- Runtime refs (bound from the authored Menu hierarchy) ----------
    private RunConfigSO runConfig;
    private Transform canvasRoot;
    private readonly System.Collections.Generic.List<GameObject> panels = new System.Collections.Generic.List<GameObject>();
    private GameObject splashPanel, hubPanel, heroSelectPanel, achievementsPanel, recordsPanel, settingsPanel, upgradesPanel, analyticsConsentPanel;
    private UpgradesScreen  upgradesScreen;   // permanent-upgrades shop (refresh on open)
    private AchievementsScreen achievementsScreen; // live-bound achievements detail screen (refresh on open)
    private RecordsScreen      recordsScreen;      // live-bound records screen (refresh on open)
    private SettingsScreen     settingsScreen;     // live-bound settings screen (refresh on open)
    private MetaCatalog        metaCatalog;        // upgrade catalog → applied to the RunConfig at run-start
    private GameObject loadingPanel; private Text loadingLabel; private LightController loaderFire;
    private GameObject continueButton;

    private int heroIndex; private Text heroNameLabel, heroStyleLabel; private Image heroPortraitPlate; private GameObject heroLockOverlay, heroStartButton;
    private HeroCombat.WeaponClass selectedClass;

    // ---------- Lifecycle ----------
    private void Awake()
    {
        // If the config is missing, selectedClass keeps the enum's default value.
        runConfig = Resources.Load<RunConfigSO>("RunConfig");
        if (runConfig == null)
            Debug.LogWarning("[MenuFlow] No RunConfig at Resources/RunConfig — START will not transport a class.");
        else selectedClass = runConfig.HeroClass;                 // hero-select starts on the saved class
        metaCatalog = Resources.Load<MetaCatalog>("MetaCatalog");

        EnsureEventSystem();

        // bind the scene-authored objects — MenuFlow does not build them. Expected: 'MenuCanvas' under 'MenuFlow'.
        Transform menuCanvas = transform.Find("MenuCanvas");
        if (menuCanvas != null) BindStaticFromScene(menuCanvas);
        else Debug.LogError("[MenuFlow] No 'MenuCanvas' under MenuFlow — the menu chrome must be authored in Menu.unity.");
        BuildDataScreens();                        // code-built screens: Achievements / Records / Settings / Upgrades
        BuildAnalyticsConsentPanel();
        // This must run after both builders, because ShowOnly toggles only the panels collected
        // here. A panel created later would never be hidden.
        AssemblePanelsAndHide();                   // file the panels, then hide all
        // The frames are applied after the consent panel exists, so its code-built buttons get the
        // shared frame too.
        ButtonFrame.ApplyAll(hubPanel);            // shared pixel-art frame on the Hub action buttons
        ButtonFrame.ApplyAll(heroSelectPanel);     // …and its Upgrades+START
        ButtonFrame.ApplyAll(analyticsConsentPanel);
        // Every "Btn_‹" anywhere under the canvas gets the back icon, including inactive ones,
        // because the true argument includes hidden objects. This needs canvasRoot, which is set
        // only when MenuCanvas was found.
        foreach (Transform t in canvasRoot.GetComponentsInChildren<Transform>(true))
            if (t.name == "Btn_‹") UiIcons.Apply(t.gameObject, "ui_back", 6f);
        StyleHeroSelect(heroSelectPanel);          // swap hero-step arrows to arrow sprites + add the frame on the portrait plate
        RefreshHero();
    }

    private void Start() { StartCoroutine(SplashThenHub()); }

    private IEnumerator SplashThenHub()
    {
        ShowOnly(splashPanel);
        // the bonfire grows to its full size over the splash time.
        const float PeakRadius = 5f;
        // The 0.01 floor avoids dividing by zero or by a negative number when splashTime is set to
        // 0 or below. The splash then lasts a single frame.
        float dur = Mathf.Max(0.01f, splashTime), t = 0f;
        while (t < dur)
        {
            // Unscaled time keeps the splash running even if timeScale was left at 0.
            t += Time.unscaledDeltaTime;
            float a = Mathf.Clamp01(t / dur);
            if (loaderFire != null) loaderFire.Radius = Mathf.Lerp(0.6f, PeakRadius, a);   // small → PeakRadius
            yield return null;
        }
        if (loaderFire != null) loaderFire.Radius = PeakRadius;
        // Consent is asked only until a decision has been stored. After that, the splash goes
        // straight to the Hub.
        if (UnityAnalyticsConsent.HasDecision)
            ShowHub();
        else
            ShowOnly(analyticsConsentPanel);
    }

    private void ShowHub()
    {
        if (continueButton != null)
            continueButton.SetActive(SaveSystem.Instance != null && SaveSystem.Instance.HasPendingRun);
        ShowOnly(hubPanel);
    }

    private void OnContinue()
    {
        // The upgrades are re-applied on continue so the stored loadout matches the current meta
        // state. The HeroClass already on the config is kept.
        if (runConfig != null) MetaLoadout.ApplyToRunConfig(MetaState.Current, metaCatalog, runConfig);
        // This flag tells the game scene to resume the saved run instead of starting a new one. It
        // is set before the load begins.
        if (SaveSystem.Instance != null) SaveSystem.Instance.ContinueRequested = true;
        Debug.Log($"[MenuFlow] Continuing saved run → loading '{gameSceneName}' async.");
        ShowOnly(loadingPanel);
        StartCoroutine(LoadGame());
    }

    // ---------- Button callbacks (buttons are authored in Menu.unity + bound in BindStaticFromScene) ----------

    private void OnPlay() { RefreshHero(); ShowOnly(heroSelectPanel); }
    private void OnBackToHub() { ShowHub(); }
    private void OnAchievements() { achievementsScreen?.Refresh(); ShowOnly(achievementsPanel); }   // show AchievementsScreen
    private void OnRecords()      { recordsScreen?.Refresh();     ShowOnly(recordsPanel); }         // show RecordsScreen
    private void OnSettings()     { settingsScreen?.Refresh();    ShowOnly(settingsPanel); }        // show SettingsScreen
    private void OnUpgrades()     { upgradesScreen?.Refresh();   ShowOnly(upgradesPanel); }        // show Upgrades shop
    private void OnBackToHeroSelect() { ShowOnly(heroSelectPanel); }
    private void OnAnalyticsConsentAccepted() { UnityAnalyticsConsent.SetEnabled(true); ShowHub(); }
    private void OnAnalyticsConsentDeclined() { UnityAnalyticsConsent.SetEnabled(false); ShowHub(); }

    // ---------- Shared hero-select UI helpers ----------

    /// <summary>Restyle a Select-Hero panel:
    ///   • ◀/▶ buttons → arrow icon sprites (ui_arrow_left / ui_arrow_right)
    ///   • hero portrait plate → sliced panel-frame sprite plus a "HeroFrame" border child on top.
    /// Idempotent — safe to call repeatedly (the frame child is added once).</summary>
    public static void StyleHeroSelect(GameObject panel)
    {
        if (panel == null) return;
        UiIcons.Apply(MenuUiKit.FindDeep(panel.transform, "Btn_◀")?.gameObject, "ui_arrow_left", 6f);
        UiIcons.Apply(MenuUiKit.FindDeep(panel.transform, "Btn_▶")?.gameObject, "ui_arrow_right", 6f);
        Transform portrait = MenuUiKit.FindDeep(panel.transform, "Portrait");
        // A HeroFrame child is the marker that styling has already been done, so a repeated call
        // adds no second frame.
        if (portrait != null && portrait.Find("HeroFrame") == null)
        {
            Sprite frameSp = Resources.Load<Sprite>("Icons/UI/ui_panel_frame");
            if (frameSp != null)
            {
                Image plate = portrait.GetComponent<Image>();
                if (plate != null) { plate.sprite = frameSp; plate.type = Image.Type.Sliced; plate.fillCenter = true; }
                GameObject frame = new GameObject("HeroFrame", typeof(RectTransform), typeof(Image));
                frame.transform.SetParent(portrait, false);
                RectTransform fr = (RectTransform)frame.transform; fr.anchorMin = Vector2.zero; fr.anchorMax = Vector2.one; fr.offsetMin = fr.offsetMax = Vector2.zero;
                // The frame is border-only, with no fill, and ignores raycasts so clicks pass
                // through to the plate beneath it.
                Image fi = frame.GetComponent<Image>(); fi.sprite = frameSp; fi.type = Image.Type.Sliced; fi.fillCenter = false; fi.raycastTarget = false;
                // The frame is moved to the last sibling so the border draws over the portrait
                // image.
                frame.transform.SetAsLastSibling();
            }
        }
    }

    /// <summary>Drive the hero-select portrait plate:
    /// shows the hero sprite at Resources/(portraitRes) — tinted grey when locked; falls back to the
    /// code-drawn placeholder if the sprite is missing. Idempotent (creates/finds a "HeroImage" child under portrait).</summary>
    public static void ApplyHeroPortrait(Transform portrait, string portraitRes, bool locked)
    {
        if (portrait == null) return;
        // The authored bonfire inside the plate is hidden so the sprite image is the only thing
        // drawn there.
        Transform bf = portrait.Find("Bonfire");   // hide it so it can't double up with the sprite image below
        if (bf != null) bf.gameObject.SetActive(false);
        Transform child = portrait.Find("HeroImage");
        Image img;
        if (child != null) img = child.GetComponent<Image>();
        else
        {
            GameObject go = new GameObject("HeroImage", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(portrait, false);
            RectTransform rt = (RectTransform)go.transform;
            // The 22-unit inset keeps the hero sprite inside the frame's border.
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.offsetMin = new Vector2(22f, 22f); rt.offsetMax = new Vector2(-22f, -22f);
            // As the first sibling, the portrait draws beneath the HeroFrame border and the lock
            // badge.
            go.transform.SetAsFirstSibling();
            img = go.GetComponent<Image>(); img.raycastTarget = false; img.preserveAspect = true;
        }
        if (img == null) return;
        Sprite s = string.IsNullOrEmpty(portraitRes) ? null : Resources.Load<Sprite>(portraitRes);
        img.sprite = s != null ? s : PlaceholderPortrait();
        img.color = locked ? new Color(0.5f, 0.5f, 0.55f, 1f) : Color.white;
    }

    private static Sprite placeholderPortrait;
    private static Sprite PlaceholderPortrait()
    {
        // The placeholder is built once and cached for the process, because every call would
        // otherwise allocate a new texture.
        if (placeholderPortrait != null) return placeholderPortrait;
        int W = 220, H = 264;
        Texture2D t = new Texture2D(W, H, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear };
        Color bgA = new Color(0.17f, 0.13f, 0.11f, 1f), bgB = new Color(0.09f, 0.07f, 0.06f, 1f);
        Color stone = new Color(0.44f, 0.40f, 0.36f, 1f);
        float cx = W * 0.5f, headCy = H * 0.69f, headR = 40f, shldY = H * 0.15f, shldRx = 96f, shldRy = 150f;
        Color[] px = new Color[W * H];
        for (int y = 0; y < H; y++)
        {
            // This is a vertical gradient from bgB at the bottom row to bgA at the top. Texture
            // rows run bottom-up.
            Color bg = Color.Lerp(bgB, bgA, y / (float)(H - 1));
            for (int x = 0; x < W; x++)
            {
                float dx = x - cx, dy = y - headCy;
                bool head = dx * dx + dy * dy <= headR * headR;
                float rx = (x - cx) / shldRx, ry = (y - shldY) / shldRy;
                // This is the top half of an ellipse centred at 15% of the height. With H=264,
                // that covers y from about 39.6 to 189.6, meeting the head circle at 69% (about
                // 182).
                bool shoulders = rx * rx + ry * ry <= 1f && y <= shldY + shldRy && y >= shldY;
                px[y * W + x] = (head || shoulders) ? stone : bg;
            }
        }
        t.SetPixels(px); t.Apply();
        placeholderPortrait = Sprite.Create(t, new Rect(0, 0, W, H), new Vector2(0.5f, 0.5f), 100f);
        return placeholderPortrait;
    }

    private void ChangeHero(int dir)
    {
        if (Heroes.Length == 0) return;
        // Reduces dir modulo the roster first, then adds the length, so any step size and sign
        // lands in [0, Length). Example with 2 heroes at index 0: -1 % 2 = -1, then (0 - 1 + 2) %
        // 2 = 1, which wraps to the last hero.
        heroIndex = ((heroIndex + dir % Heroes.Length) + Heroes.Length) % Heroes.Length;
        RefreshHero();
    }

    private void RefreshHero()
    {
        if (Heroes.Length == 0) return;
        // The clamp keeps the index valid even if the roster is shorter than a previously used
        // index.
        heroIndex = Mathf.Clamp(heroIndex, 0, Heroes.Length - 1);
        HeroEntry e = Heroes[heroIndex];
        if (heroNameLabel != null)  heroNameLabel.text = e.Name;
        if (heroStyleLabel != null) heroStyleLabel.text = e.Style;
        // The plate's own Image stays white, and the locked tint goes only on the HeroImage child.
        if (heroPortraitPlate != null) heroPortraitPlate.color = Color.white;     // base frame stays neutral…
        ApplyHeroPortrait(heroPortraitPlate != null ? heroPortraitPlate.transform : null, e.PortraitRes, e.Locked); // …sprite image over it (the shared plate helper)
        if (heroLockOverlay != null)  heroLockOverlay.SetActive(e.Locked);
        // START is disabled and greyed out while the shown hero is locked.
        if (heroStartButton != null)
        {
            // Both the interactable state and the tint are set on every refresh, so unlocking
            // later restores the button.
            Button b = heroStartButton.GetComponent<Button>(); if (b != null) b.interactable = !e.Locked;
            Image  img = heroStartButton.GetComponent<Image>();  if (img != null) img.color = e.Locked ? new Color(0.45f, 0.45f, 0.45f, 1f) : Color.white;
        }
        // selectedClass keeps the last unlocked hero's class, so paging onto a locked card and
        // pressing START never sends the locked class. START is disabled there anyway.
        if (!e.Locked) selectedClass = e.Cls;     // locked heroes can't be chosen
    }

    private void OnStart()
    {
        // Without a RunConfig the class is not carried over, and the game scene gets whatever it
        // defaults to.
        if (runConfig != null) runConfig.HeroClass = selectedClass;                                // the run-transport: where the menu's class choice reaches gameplay
        // Unlike OnContinue, this call is not guarded against a null runConfig, so the null case
        // is left to MetaLoadout.
        MetaLoadout.ApplyToRunConfig(MetaState.Current, metaCatalog, runConfig);
        Debug.Log($"[MenuFlow] Starting run as {ClassName(selectedClass)} → loading '{gameSceneName}' async.");
        ShowOnly(loadingPanel);
        StartCoroutine(LoadGame());
    }

    private IEnumerator LoadGame()
    {
        AsyncOperation op = SceneManager.LoadSceneAsync(gameSceneName);
        // With activation allowed, the scene switches as soon as loading ends, and isDone turns
        // true only after that switch.
        op.allowSceneActivation = true;
        while (!op.isDone)
        {
            // The async load's progress stops at 0.9 until activation, so dividing by 0.9 maps
            // that point to 100%. For example, a progress of 0.45 shows as 50% and a radius of
            // Lerp(0.6, 5, 0.5) = 2.8.
            float p = Mathf.Clamp01(op.progress / 0.9f);
            if (loaderFire != null) loaderFire.Radius = Mathf.Lerp(0.6f, 5f, p);
            if (loadingLabel != null) loadingLabel.text = $"Костёр разгорается… {Mathf.RoundToInt(p * 100)}%";
            yield return null;
        }
    }

    private static string ClassName(HeroCombat.WeaponClass cls)
        => cls != HeroCombat.WeaponClass.Melee ? "Дальний (искра)" : "Ближний (дух пламени)";

    // ---------- General UI helpers ----------

    private void ShowOnly(GameObject panel)
    {
        // Null entries are skipped, so a missing authored panel simply never shows.
        foreach (GameObject p in panels)
            if (p != null) p.SetActive(p == panel);
    }

    /// <summary>Bind to the scene-authored menu chrome. Expects 'MenuCanvas' (with SplashPanel, HubPanel,
    /// HeroSelectPanel, LoadingPanel, each holding the named buttons/labels) as a child of MenuFlow.</summary>
    private void BindStaticFromScene(Transform canvas)
    {
        canvasRoot = canvas;
        // panels → just find them from the authored canvas
        splashPanel     = MenuUiKit.FindDeep(canvas, "SplashPanel")?.gameObject;
        hubPanel        = MenuUiKit.FindDeep(canvas, "HubPanel")?.gameObject;
        heroSelectPanel = MenuUiKit.FindDeep(canvas, "HeroSelectPanel")?.gameObject;
        loadingPanel    = MenuUiKit.FindDeep(canvas, "LoadingPanel")?.gameObject;

        // hub buttons (ИГРАТЬ / SETTINGS / ACHIEVEMENTS / RECORDS) → wire OUR callbacks onto the authored buttons
        WireButton(hubPanel, "Icon_Настройки",    OnSettings);
        // the optional CONTINUE button; ShowHub() shows it only when a saved run is pending.
        continueButton = MenuUiKit.FindDeep(hubPanel.transform, "Btn_ПРОДОЛЖИТЬ")?.gameObject;
        // Continue's visibility is set later in ShowHub, not here.
        WireButton(continueButton,                OnContinue);
        WireButton(hubPanel, "Btn_ИГРАТЬ",        OnPlay);
        WireButton(hubPanel, "Icon_Достижения",   OnAchievements);   // real (AchievementsScreen)
        WireButton(hubPanel, "Icon_Рекорды",      OnRecords);        // real (RecordsScreen)
        // pixel-art menu icons over the placeholder icons (they stay a fallback)
        UiIcons.Apply(MenuUiKit.FindDeep(hubPanel.transform, "Icon_Настройки")?.gameObject,   "ui_settings");
        UiIcons.Apply(MenuUiKit.FindDeep(hubPanel.transform, "Icon_Достижения")?.gameObject,  "ui_achievements");
        UiIcons.Apply(MenuUiKit.FindDeep(hubPanel.transform, "Icon_Рекорды")?.gameObject,     "ui_trophy");

        // hero-select buttons (◀/▶ get their arrow sprites in StyleHeroSelect)
        WireButton(heroSelectPanel, "Btn_‹",    OnBackToHub);
        WireButton(heroSelectPanel, "Btn_◀", () => ChangeHero(-1));
        WireButton(heroSelectPanel, "Btn_▶", () => ChangeHero(+1));
        heroStartButton = MenuUiKit.FindDeep(heroSelectPanel.transform, "Btn_СТАРТ")?.gameObject;
        WireButton(heroStartButton, OnStart);
        WireButton(heroSelectPanel, "Btn_Апгрейды", OnUpgrades);
        heroNameLabel  = MenuUiKit.FindDeep(heroSelectPanel.transform, "HeroNameLabel")?.GetComponent<Text>();
        heroStyleLabel = MenuUiKit.FindDeep(heroSelectPanel.transform, "HeroStyleLabel")?.GetComponent<Text>();
        Transform portrait = MenuUiKit.FindDeep(heroSelectPanel.transform, "Portrait");
        if (portrait != null)
        {
            heroPortraitPlate = portrait.GetComponent<Image>();
            heroLockOverlay   = MenuUiKit.FindDeep(portrait, "LockBadge")?.gameObject;
            UiIcons.Apply(heroLockOverlay, "ui_lock", 10f);   // pixel-art lock badge over the placeholder
        }
        SwipeArea swipe = MenuUiKit.FindDeep(heroSelectPanel.transform, "SwipeArea")?.GetComponent<SwipeArea>();
        // The swipe reports a signed step that goes into the same wrapping logic as the arrow
        // buttons.
        if (swipe != null) swipe.OnSwipe = ChangeHero;

        // loading panel bonfire
        loadingLabel = MenuUiKit.FindDeep(loadingPanel.transform, "LoadingLabel")?.GetComponent<Text>();
        // This looks for an object named "Bonfire" across the whole active scene, not just under
        // the canvas. Inactive objects are not found.
        GameObject bf = GameObject.Find("Bonfire");
        if (bf != null) loaderFire = bf.GetComponent<LightController>();
    }

    /// <summary>Build the four code-built screens (Achievements/Records/Settings/Upgrades) once and wire
    /// their BACK buttons. The returned panels are filed into `panels` by AssemblePanelsAndHide.</summary>
    private void BuildDataScreens()
    {
        achievementsScreen = new AchievementsScreen();
        achievementsPanel = achievementsScreen.Build(canvasRoot, OnBackToHub);          // → Hub
        recordsScreen = new RecordsScreen();
        recordsPanel = recordsScreen.Build(canvasRoot, OnBackToHub);
        settingsScreen = new SettingsScreen();
        settingsPanel = settingsScreen.Build(canvasRoot, OnBackToHub);
        upgradesScreen = new UpgradesScreen();
        // The Upgrades shop is opened from hero select, so its BACK returns there and not to the
        // Hub.
        upgradesPanel = upgradesScreen.Build(canvasRoot, OnBackToHeroSelect);          // → Select-Hero (not the hub — shop is a select-hero overlay)
    }

    private void BuildAnalyticsConsentPanel()
    {
        // If MenuCanvas wasn't bound there is nowhere to parent the panel. It stays null and is
        // skipped everywhere else.
        if (canvasRoot == null) return;
        analyticsConsentPanel = MenuUiKit.Panel(canvasRoot, "AnalyticsConsentPanel", new Color(0.025f, 0.020f, 0.035f, 0.98f));
        var card = new GameObject("ConsentCard", typeof(RectTransform), typeof(Image));
        card.transform.SetParent(analyticsConsentPanel.transform, false);
        RectTransform crt = (RectTransform)card.transform;
        crt.pivot = crt.anchorMin = crt.anchorMax = new Vector2(0.5f, 0.5f);
        crt.sizeDelta = new Vector2(880f, 1250f);
        Image cardBg = card.GetComponent<Image>();
        Sprite frameSp = Resources.Load<Sprite>("Icons/UI/ui_panel_frame");
        if (frameSp != null) { cardBg.sprite = frameSp; cardBg.type = Image.Type.Sliced; cardBg.color = Color.white; }
        else cardBg.color = new Color(0.090f, 0.075f, 0.120f, 1f);
        MenuUiKit.Label(card.transform, "ПОМОЧЬ УЛУЧШИТЬ ИГРУ?", 0f, 450f, 720f, 100f, 44, FontStyle.Bold, MenuUiKit.Title);
        MenuUiKit.Label(card.transform,
            "Разрешить отправлять данные об устройстве и действиях в игре: длительность забегов, выбранные навыки, прогресс и покупки за игровую валюту.\n\nМы не отправляем имя, почту или содержимое файлов. Данные помогают находить сложные места и улучшать баланс.",
            0f, 150f, 720f, 380f, 30, FontStyle.Normal, MenuUiKit.Body);
        MenuUiKit.Button(card.transform, "РАЗРЕШИТЬ", 0f, -155f, 620f, 112f, new Color(0.30f, 0.19f, 0.08f, 1f), 34, OnAnalyticsConsentAccepted);
        MenuUiKit.Button(card.transform, "НЕ РАЗРЕШАТЬ", 0f, -305f, 620f, 100f, MenuUiKit.BackBtn, 30, OnAnalyticsConsentDeclined);
        MenuUiKit.Button(card.transform, "ПОЛИТИКА ДАННЫХ", 0f, -435f, 480f, 72f, new Color(0.10f, 0.09f, 0.13f, 1f), 24, UnityAnalyticsConsent.OpenPrivacyPolicy);
        MenuUiKit.Label(card.transform, "Выбор можно изменить в Настройках", 0f, -500f, 680f, 50f, 22, FontStyle.Normal, new Color(0.58f, 0.54f, 0.49f, 1f), TextAnchor.MiddleCenter, false);
    }

    /// <summary>Collect the authored panels (Splash/Hub/HeroSelect/Loading) and the code-built ones
    /// (Achievements/Records/Settings/Upgrades/AnalyticsConsent) into the ShowOnly list and hide them all.
    /// Called after BindStaticFromScene, BuildDataScreens and BuildAnalyticsConsentPanel.</summary>
    private void AssemblePanelsAndHide()
    {
        panels.Clear();
        panels.Add(splashPanel);
        panels.Add(hubPanel);
        panels.Add(heroSelectPanel);
        panels.Add(achievementsPanel);
        panels.Add(recordsPanel);
        panels.Add(settingsPanel);
        panels.Add(upgradesPanel);
        panels.Add(analyticsConsentPanel);
        panels.Add(loadingPanel);
        foreach (GameObject p in panels) if (p != null) p.SetActive(false);
    }

    /// <summary> Wire an authored button's OnClick to a callback (replaces existing listeners with the click SFX,
    /// then our handler). Safe to call with no panel → no-op; a missing button logs a warning.</summary>
    private static void WireButton(GameObject panel, string childName, UnityEngine.Events.UnityAction action)
    {
        if (panel == null) return;
        Transform t = MenuUiKit.FindDeep(panel.transform, childName);
        if (t == null) { Debug.LogWarning($"[MenuFlow] Authored button '{childName}' not found under '{panel.name}'."); return; }
        WireButton(t.gameObject, action);
    }

    /// <summary>Lower-level: wire an EXPLICIT UI Button GameObject (no name lookup) to the click-SFX +
    /// callback pair. Used for the CONTINUE and START buttons, and as the core for the
    /// name-based overload.</summary>
    private static void WireButton(GameObject buttonGO, UnityEngine.Events.UnityAction action)
    {
        if (buttonGO == null) return;
        Button b = buttonGO.GetComponent<Button>(); if (b == null) return;
        // Clearing the listeners drops any handlers authored in the scene, so a button is never
        // wired twice. The click sound is then added ahead of the action.
        b.onClick.RemoveAllListeners();
        b.onClick.AddListener(AudioManager.UiClick);
        b.onClick.AddListener(action);
    }

    private static void EnsureEventSystem()
    {
        // An EventSystem is created only when none is present, because duplicate EventSystems
        // conflict. The one created uses the Input System UI module.
        if (Object.FindAnyObjectByType<UnityEngine.EventSystems.EventSystem>() != null) return;
        var go = new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem), typeof(UnityEngine.InputSystem.UI.InputSystemUIInputModule));
        go.transform.SetParent(null);                               // kept at the scene root
    }
}
