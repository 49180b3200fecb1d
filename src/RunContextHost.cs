using System;
using UnityEngine;

/// <summary>
/// The run's start, in the Game scene. On Start it loads the RunConfig, builds the
/// <see cref="RunContext"/> from the scene's parts (found by type, so the scene needs no
/// references to this host), Inits every part, applies the config (hero class, base stats plus
/// meta bonuses, light bonuses), creates the skills and the trackers, and resumes the pending run
/// when the menu asked to continue. It also runs the tide: the fire holds for the opening beat,
/// then decays during waves and regrows during rests. It is the save system's run source and
/// restarts a run in place for the result screen.
/// </summary>
public class RunContextHost : MonoBehaviour, IRunSnapshotSource
{
    [Header("Tide")]
    [Tooltip("Seconds of game time the fire holds at its starting strength before the first wave's " +
             "darkness begins (the opening beat). No enemies spawn until then.")]
    [SerializeField] private float openingBeatSeconds = 2.5f;

    [Tooltip("The campfire's rest regrow per second as authored on LightController " +
             "(restRegrowPerSecond, 0.18). The meta LightRegenFlat bonus is added to it and the sum " +
             "handed to LightController.ConfigureRestRegrow.")]
    [SerializeField] private float baseRestRegrowPerSecond = 0.18f;

    private RunConfigSO config;
    private RunContext ctx;

    // The scene's parts, found once on Start.
    private Transform hero;
    private HeroHealth heroHealth;
    private HeroMovement heroMovement;
    private HeroCombat heroCombat;
    private LightController lightController;
    private LightTrafficLight traffic;
    private BoundaryRing boundaryRing;
    private ZoneLight zoneLight;
    private CameraFollow cameraFollow;
    private EnemyManager enemyManager;
    private EnemySpawner enemySpawner;
    private DifficultyDirector director;
    private SparkSpawner sparkSpawner;
    private FuelSpawner fuelSpawner;
    private GameHud gameHud;
    private LevelUpOverlay levelUpOverlay;
    private FuelPointerHud fuelPointerHud;
    private DebugHud debugHud;

    private Vector3 heroStartPosition;
    private Quaternion heroStartRotation;
    private HeroCombat.WeaponClass runClass;
    private float holdTimer;
    // True once the opening beat is over and the tide follows the waves.
    private bool decayArmed;

    private Action<WaveStarted> onWaveStarted;
    private Action<WaveRestStarted> onWaveRest;

    /// <summary>The live run's context; a new one after every <see cref="RestartRun"/>.</summary>
    public RunContext Context => ctx;

    private void Start()
    {
        config = Resources.Load<RunConfigSO>("RunConfig");
        if (config == null)
        {
            Debug.LogError("[RunContextHost] No Resources/RunConfig — running on the default values.");
            config = ScriptableObject.CreateInstance<RunConfigSO>();
        }
        FindParts();
        if (hero != null)
        {
            heroStartPosition = hero.position;
            heroStartRotation = hero.rotation;
        }

        onWaveStarted = _ => SetTide(LightController.TidePhase.Decaying);
        onWaveRest = _ => SetTide(LightController.TidePhase.Regrowing);
        EventBus.Subscribe(onWaveStarted);
        EventBus.Subscribe(onWaveRest);

        SaveData.RunSnapshot snapshot = null;
        var save = SaveSystem.Instance;
        if (save != null)
        {
            if (save.ContinueRequested && save.HasPendingRun) snapshot = save.ConsumePendingRun();
            else save.ClearPendingRun();
        }

        BeginRun(snapshot);
    }

    private void FindParts()
    {
        heroHealth = FindAnyObjectByType<HeroHealth>();
        heroMovement = FindAnyObjectByType<HeroMovement>();
        hero = heroHealth != null ? heroHealth.transform : heroMovement != null ? heroMovement.transform : null;
        heroCombat = hero != null ? hero.GetComponent<HeroCombat>() : null;
        lightController = FindAnyObjectByType<LightController>();
        traffic = FindAnyObjectByType<LightTrafficLight>();
        boundaryRing = FindAnyObjectByType<BoundaryRing>();
        zoneLight = FindAnyObjectByType<ZoneLight>();
        cameraFollow = FindAnyObjectByType<CameraFollow>();
        enemyManager = FindAnyObjectByType<EnemyManager>();
        enemySpawner = FindAnyObjectByType<EnemySpawner>();
        director = FindAnyObjectByType<DifficultyDirector>();
        sparkSpawner = FindAnyObjectByType<SparkSpawner>();
        fuelSpawner = FindAnyObjectByType<FuelSpawner>();
        gameHud = FindAnyObjectByType<GameHud>();
        levelUpOverlay = FindAnyObjectByType<LevelUpOverlay>();
        fuelPointerHud = FindAnyObjectByType<FuelPointerHud>();
        debugHud = FindAnyObjectByType<DebugHud>();
    }

    /// <summary>Builds a new context, Inits every part and starts a run — fresh, or from
    /// <paramref name="snapshot"/> when resuming.</summary>
    private void BeginRun(SaveData.RunSnapshot snapshot)
    {
        if (snapshot != null) config.HeroClass = (HeroCombat.WeaponClass)snapshot.heroClass;
        runClass = config.HeroClass;

        ctx = new RunContext
        {
            Hero = hero,
            Health = heroHealth,
            Stats = new HeroStats(),
            Light = lightController,
            Traffic = traffic,
            Fuel = fuelSpawner,
            Enemies = enemyManager,
        };
        ApplyStats(ctx.Stats);
        ctx.Tracker = new RunTracker(ctx);
        ctx.Progress = new RunProgress(ctx, config.MetaBonus(MetaEffectKind.XpBonusPercent));
        ctx.Skills = new SkillSystem();

        // The light first: the ring, the zone light, the spawner and the HUD all read it.
        if (lightController != null)
        {
            lightController.Init(ctx);
            lightController.Radius += config.MetaBonus(MetaEffectKind.StartRadiusBonus);
            lightController.DecayPerSecond *= 1f - Mathf.Clamp01(config.MetaBonus(MetaEffectKind.DecayReductionPercent));
            lightController.ConfigureRestRegrow(baseRestRegrowPerSecond + config.MetaBonus(MetaEffectKind.LightRegenFlat));
        }
        // Light.Init put the tide on Holding: the opening beat starts now.
        holdTimer = openingBeatSeconds;
        decayArmed = false;

        if (traffic != null) traffic.Init(ctx);
        if (boundaryRing != null) boundaryRing.Init(ctx);
        if (zoneLight != null) zoneLight.Init(ctx);
        if (cameraFollow != null) cameraFollow.Init(ctx);
        if (enemyManager != null) enemyManager.Init(ctx);
        if (enemySpawner != null) enemySpawner.Init(ctx);
        // After the spawner: the director hands it the spawn pool.
        if (director != null) director.Init(ctx);
        if (sparkSpawner != null) sparkSpawner.Init(ctx);
        if (fuelSpawner != null) fuelSpawner.Init(ctx);

        if (heroHealth != null) heroHealth.Init(ctx);
        if (heroMovement != null) heroMovement.Init(ctx);
        if (heroCombat != null) heroCombat.Init(ctx, runClass);

        // GameHud first: it registers ctx.Hud, whose canvas FuelPointerHud draws on.
        if (gameHud != null) gameHud.Init(ctx);
        if (levelUpOverlay != null) levelUpOverlay.Init(ctx);
        if (fuelPointerHud != null) fuelPointerHud.Init(ctx);
        if (debugHud != null) debugHud.Init(ctx);

        // After the hero's parts: restored skills set stat modifiers and health bonuses on them.
        ctx.Skills.Init(ctx);
        if (snapshot != null) Restore(snapshot);

        ctx.Achievements = new AchievementTracker();
        ctx.Achievements.Init(ctx);
        // After the restore, so restored skills are not reported as new upgrades.
        ctx.Analytics = new RunAnalyticsTracker();
        ctx.Analytics.Init(ctx, config, MetaState.Current);

        if (SaveSystem.Instance != null) SaveSystem.Instance.RegisterRunSource(this);
        ctx.Analytics.TrackRunStarted(snapshot != null ? "resume" : "fresh");
    }

    /// <summary>Base stats from the RunConfig, plus the meta loadout's flat bonuses as Meta modifiers.</summary>
    private void ApplyStats(HeroStats stats)
    {
        foreach (StatType stat in Enum.GetValues(typeof(StatType)))
            stats.SetBase(stat, config.BaseStat(stat));
        AddMeta(stats, StatType.Attack, MetaEffectKind.AttackFlat);
        AddMeta(stats, StatType.MaxHP, MetaEffectKind.MaxHpFlat);
        AddMeta(stats, StatType.Armor, MetaEffectKind.ArmorFlat);
        AddMeta(stats, StatType.MoveSpeed, MetaEffectKind.MoveSpeedFlat);
        AddMeta(stats, StatType.MagnetRadius, MetaEffectKind.MagnetRadiusFlat);
        AddMeta(stats, StatType.DarkDamageMult, MetaEffectKind.DarkDamageFlat);
        AddMeta(stats, StatType.DarkResist, MetaEffectKind.DarkResistFlat);
    }

    private void AddMeta(HeroStats stats, StatType stat, MetaEffectKind kind)
    {
        float amount = config.MetaBonus(kind);
        if (amount != 0f) stats.AddModifier(stat, ModSource.Meta, ModType.Flat, amount);
    }

    /// <summary>Puts a resumed run's snapshot back: skills first (they may raise MaxHP), then HP,
    /// light, level, counters and the hero's place.</summary>
    private void Restore(SaveData.RunSnapshot s)
    {
        ctx.Skills.Restore(s.nodeIds, s.nodeRanks);
        if (heroHealth != null) heroHealth.RestoreHP(s.hp);

        if (lightController != null)
        {
            lightController.Radius = s.radius;
            lightController.DecayPerSecond = s.decayPerSecond;
        }
        if (s.lightDecayArmed)
        {
            // The opening beat was already over: the darkness resumes at once.
            decayArmed = true;
            holdTimer = 0f;
            if (lightController != null) lightController.SetTidePhase(LightController.TidePhase.Decaying);
        }

        ctx.Progress.Restore(s.level, s.xpIntoLevel, s.xpForNextLevel);

        RunTracker t = ctx.Tracker;
        t.SurvivalTime = s.survivalTime;
        t.TimeInDark = s.timeInDark;
        t.Kills = s.kills;
        t.Wave = s.wave;
        t.WavesCompleted = s.wavesCompleted;
        t.ChestsNear = s.chestsNear;
        t.ChestsMid = s.chestsMid;
        t.ChestsFar = s.chestsFar;

        if (hero != null) hero.position = new Vector3(s.heroX, s.heroY, s.heroZ);
    }

    public bool TryCaptureRun(SaveData.RunSnapshot into)
    {
        if (ctx == null || into == null || heroHealth == null || heroHealth.IsDead) return false;

        into.active = true;
        into.heroClass = (int)runClass;

        if (lightController != null)
        {
            into.radius = lightController.Radius;
            into.decayPerSecond = lightController.DecayPerSecond;
        }
        into.lightDecayArmed = decayArmed;

        into.hp = heroHealth.CurrentHP;
        into.level = ctx.Progress.Level;
        into.xpIntoLevel = ctx.Progress.XpIntoLevel;
        into.xpForNextLevel = ctx.Progress.XpForNextLevel;

        RunTracker t = ctx.Tracker;
        into.survivalTime = t.SurvivalTime;
        into.timeInDark = t.TimeInDark;
        into.kills = t.Kills;
        into.wave = t.Wave;
        into.wavesCompleted = t.WavesCompleted;
        into.chestsNear = t.ChestsNear;
        into.chestsMid = t.ChestsMid;
        into.chestsFar = t.ChestsFar;

        Vector3 p = hero != null ? hero.position : Vector3.zero;
        into.heroX = p.x;
        into.heroY = p.y;
        into.heroZ = p.z;

        into.nodeIds.Clear();
        into.nodeRanks.Clear();
        ctx.Skills.CaptureInto(into.nodeIds, into.nodeRanks);
        return true;
    }

    private void Update()
    {
        if (ctx == null) return;
        float dt = Time.deltaTime;

        // The opening beat: the fire holds, then the first wave's darkness begins.
        if (!decayArmed)
        {
            holdTimer -= dt;
            if (holdTimer <= 0f) SetTide(LightController.TidePhase.Decaying);
        }

        ctx.Skills.Tick(dt);
        ctx.Tracker.Tick(dt);
    }

    private void SetTide(LightController.TidePhase phase)
    {
        decayArmed = true;
        if (lightController != null) lightController.SetTidePhase(phase);
    }

    /// <summary>
    /// A fresh run in the same scene: time runs again, the hero is healed and back at the start,
    /// enemies, sparks and fuel are cleared (the parts' Init does it), skills and trackers are new,
    /// and the fire holds for the opening beat again.
    /// </summary>
    public void RestartRun()
    {
        Time.timeScale = 1f;
        EndRun();
        if (hero != null)
        {
            hero.position = heroStartPosition;
            hero.rotation = heroStartRotation;
        }
        if (fuelSpawner != null) fuelSpawner.ClearAll();
        BeginRun(null);
    }

    /// <summary>Drops the run's skill effects and tracker subscriptions.</summary>
    private void EndRun()
    {
        if (ctx == null) return;
        ctx.Skills?.Shutdown();
        ctx.Tracker?.Dispose();
        ctx.Progress?.Dispose();
        ctx.Achievements?.Dispose();
        ctx.Analytics?.Dispose();
    }

    private void OnDestroy()
    {
        if (SaveSystem.Instance != null) SaveSystem.Instance.UnregisterRunSource(this);
        EndRun();
        if (onWaveStarted != null) EventBus.Unsubscribe(onWaveStarted);
        if (onWaveRest != null) EventBus.Unsubscribe(onWaveRest);
    }
}
