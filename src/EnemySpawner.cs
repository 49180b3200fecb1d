using UnityEngine;

/// <summary>
/// "The horde never stops".
///
/// Once the light enters <see cref="LightController.TidePhase.Decaying"/>,
/// enemies emerge from the dark around the light at a growing rate. Difficulty
/// is a rank escalation plus a rising pressure <b>floor</b>: the spawner keeps
/// the total alive "threat mass" (sum of <see cref="EnemyConfig.SpawnWeight"/>)
/// above <see cref="MinThreatMass"/> and tops it up — spawning extras off
/// cadence if needed — while it's below. Stepped, unbounded stat multipliers
/// and enhanced variants do the escalating.
///
/// Scene setup: create one empty
/// GameObject, e.g. "EnemySpawner". Add this component and fill Configs with
/// EnemyConfig assets; tune each type's maxHP/speed/contactDamage/spawnWeight.
/// </summary>
public class EnemySpawner : MonoBehaviour
{
    [Header("What")]
    [Tooltip("Enemy types available to spawn, picked equiprobably. Normal, Fast, Tank.")]
    [SerializeField] private EnemyConfig[] configs;

    [Header("Where")]
    [Tooltip("Enemies emerge from the dark just past the lit edge: spawn radius = current Light.Radius + this margin. So the ring tracks the light as it grows/shrinks instead of a fixed perimeter.")]
    [SerializeField] private float spawnMargin = 2.5f;

    [Tooltip("Lower bound on the spawn radius, so a tiny light never spawns enemies on top of the source.")]
    [SerializeField] private float minSpawnRadius = 4f;

    [Tooltip("World Y to place spawned enemies at (so they sit on the ground).")]
    [SerializeField] private float spawnHeight = 0.5f;

    [Header("Off-screen (never pop into view)")]
    [Tooltip("A spawn point must clear BOTH the light edge AND the camera view. This is how far past the visible edge (in viewport units) a point must sit to count as off-screen — a small buffer so enemies don't materialise right at the screen border.")]
    [SerializeField] private float screenEdgeBuffer = 0.06f;

    [Tooltip("If no angle on the light-edge ring is off-screen (e.g. the lit area is smaller than the view), the ring is pushed outward by this many world units and angles are retried, until it clears the screen.")]
    [SerializeField] private float screenClearStep = 3f;

    [Header("Threat floor")]
    [Tooltip("Minimum total threat mass (sum of live enemies' SpawnWeight) kept on the field. When the field dips below this, extra enemies spawn out of cadence — several at once — until it passes.")]
    [SerializeField] private float minThreatMass = 4f;

    [Header("Cadence")]
    [Tooltip("Delay before the very first spawn.")]
    [SerializeField] private float firstSpawnDelay = 1.5f;

    [Tooltip("Starting seconds between spawns.")]
    [SerializeField] private float startInterval = 1.55f;

    [Tooltip("Every this many seconds the interval is multiplied by intervalDecayMult.")]
    [SerializeField] private float intervalDecayEvery = 25f;

    [SerializeField] private float intervalDecayMult = 0.91f;

    [Tooltip("Interval never drops below this.")]
    [SerializeField] private float minInterval = 0.3f;

    [Tooltip("Regular cadence pauses while live threat is this far above the current floor. The floor top-up still works, so the early game gets breathing room without emptying the field.")]
    [SerializeField] private float cadenceThreatReserve = 4f;

    [Tooltip("Hard cap on enemies alive at once — don't spawn past it.")]
    [SerializeField] private int maxAlive = 50;

    [Header("Waves — breathing (спавн → зачистка → передышка)")]
    [Tooltip("Seconds of active SPAWNING per wave: cadence + threat floor work as usual. When it elapses, spawning stops but the wave is NOT over — it enters CLEARING and the rest only begins once the last mob is killed. 0 disables breathing — continuous pressure, as before.")]
    [SerializeField] private float waveDuration = 18f;

    [Tooltip("Seconds of rest AFTER the field is cleared (last mob killed): NO cadence spawns and NO floor top-up, and the darkness recedes / the campfire recovers. The window to dash into the dark for fuel. 0 disables breathing.")]
    [SerializeField] private float restDuration = 12f;

    [Tooltip("Extra rest seconds per completed wave (wave 1's rest is the base, wave 2's is base + this, ...). The light circle and the container depths both grow over a run, so later fuel runs are longer — the breather keeps pace so the deep container stays reachable. Capped at maxRestDuration.")]
    [SerializeField] private float restGrowthPerWave = 1f;

    [Tooltip("Upper bound on the grown rest, so late-game breathers never turn into downtime.")]
    [SerializeField] private float maxRestDuration = 20f;

    [Tooltip("Each wave's threat floor eases 0→full over these first seconds of the wave, so the pack walks in front-to-back instead of appearing as one full ring around the hero at once.")]
    [SerializeField] private float waveRampSeconds = 6f;

    [Header("Rank multiplier — stepped, UNBOUNDED (no plateau)")]
    [Tooltip("Every this many seconds the rank multiplier steps up by rankStepIncrement. The multiplier scales a spawned enemy's runtime hp & contactDamage (not speed) — the SO is never touched.")]
    [SerializeField] private float rankStepEverySeconds = 60f;

    [Tooltip("Multiplier growth per step (1.0 → 1.17 → 1.34 …). Keeps climbing forever, so there's no late plateau.")]
    [SerializeField] private float rankStepIncrement = 0.17f;

    [Header("Enhanced tier mixing")]
    [Tooltip("Share of a type's spawns that use its enhanced (\"+\") variant the moment it unlocks (at the type's TierUpTime).")]
    [SerializeField] private float enhancedStartShare = 0.10f;

    [Tooltip("How fast the enhanced share grows per second after unlock — the enhanced fraction keeps rising.")]
    [SerializeField] private float enhancedShareGrowthPerSec = 0.0011f;

    [Tooltip("Cap on the enhanced share so the BASE version never fully disappears.")]
    [SerializeField] private float enhancedShareMax = 0.85f;

    [Tooltip("Testing/tuning multiplier on every type's TierUpTime. 1 = as authored; set it small to make enhanced variants appear quickly while testing, then restore to 1.")]
    [SerializeField] private float tierUpTimeScale = 1f;

    [Header("Debug")]
    [Tooltip("Debug only: log each spawn's type and rank multiplier (and enhanced picks) to the Console. Off in normal play; turn on to verify the rank escalation.")]
    [SerializeField] private bool debugLogRanks;

    private RunContext ctx;
    private Camera cam;

    private float elapsed;
    private float timer;

    // Flat bonus added on top of the stepped rank multiplier of every spawn.
    private float rankMultBonus;

    // Nothing spawns until the light is in its decay phase. Timing starts at
    // that moment — with its own firstSpawnDelay.
    private bool darknessStarted;

    // Breathing (спавн → зачистка → передышка): a wave has three phases.
    // SPAWNING — cadence + floor work. CLEARING — active spawning is paused
    // after waveDuration, but the wave is NOT over: no rest begins until the
    // field is empty and the last mob is killed.
    // RESTING — quiet (no cadence, no floor top-up) until the next wave
    // opens.
    private enum WavePhase { Spawning, Clearing, Resting }
    private WavePhase phase = WavePhase.Spawning;
    private float phaseTime;

    // First mob of each wave always carries the spawn cue;
    // the rest roll ~30% each.
    private bool firstMobOfWave;

    // Wave number, published on WaveStarted/WaveClearing/WaveRestStarted.
    // Wave 1 is the opening set.
    private int waveNumber;

    // Weighted spawn pool. Null falls back to the inspector's configs.
    private EnemyConfig[] poolConfigs;
    private float[] poolWeights;

    /// <summary>The pressure floor: total threat mass (SpawnWeight sum) the
    /// field is kept above.</summary>
    public float MinThreatMass
    {
        get => minThreatMass;
        set => minThreatMass = value;
    }

    /// <summary>
    /// Flat bonus added to the rank multiplier of every spawned enemy
    /// (see <see cref="RankMultAt"/>). Reset to 0 by Init.
    /// </summary>
    public float RankMultBonus
    {
        get => rankMultBonus;
        set => rankMultBonus = value;
    }

    /// <summary>Replace the spawn pool with a weighted set of configs.
    /// Weights are matched to configs by index (see PickConfig).
    /// </summary>
    public void SetSpawnPool(EnemyConfig[] configs, float[] weights)
    {
        poolConfigs = configs;
        poolWeights = weights;
    }

    public void Init(RunContext context)
    {
        ctx = context;
        elapsed = 0f;
        // Init arms the timer, but Step re-arms it the moment darkness starts, so the first spawn
        // is firstSpawnDelay after decay begins.
        timer = firstSpawnDelay;
        rankMultBonus = 0f;
        phaseTime = 0f;
        phase = WavePhase.Spawning;
        waveNumber = 1;
        // Start timing only once the darkness has begun (light in Decaying phase).
        darknessStarted = false;
        firstMobOfWave = true;
    }

    private void Update()
    {
        if (ctx == null || ctx.Enemies == null) return;
        float dt = Time.deltaTime;
        if (dt <= 0f) return;
        Step(dt);
    }

    private void Step(float dt)
    {
        if (!darknessStarted)
        {
            // With no light at all, darkness counts as started immediately.
            bool lightDecaying = ctx.Light == null || ctx.Light.CurrentTidePhase == LightController.TidePhase.Decaying;
            if (!lightDecaying) return;   // campfire still lit — darkness hasn't started
            darknessStarted = true;
            timer = firstSpawnDelay;
            // The wave clock starts from zero at the onset of darkness, not at Init.
            phaseTime = 0f;
        }

        // Elapsed counts only time since darkness began, so cadence decay, rank steps and tier
        // unlocks are all measured from there.
        elapsed += dt;

        // Breathing phase machine (timed off the same clock as everything else).
        UpdateWavePhase(dt);

        // Cadence tick (paces the onslaught — hard-capped by maxAlive). Only
        // spawns while the wave is SPAWNING.
        timer -= dt;
        float floor = CurrentFloor();
        // Regular cadence waits until the field is below floor + reserve. This
        // spaces mobs out inside each wave without letting the field under-deliver.
        bool canCadence = phase == WavePhase.Spawning;
        // The timer is re-armed even when the spawn is skipped, so a blocked tick waits a full
        // interval before the next try.
        if (timer <= 0f)
        {
            // Three gates: wave phase, the hard head-count cap, and threat below floor + reserve;
            // e.g. floor 4 and reserve 4 let cadence spawns continue until live mass reaches 8.
            if (canCadence && ctx.Enemies.AliveCount < maxAlive && ctx.Enemies.AliveThreatMass < floor + cadenceThreatReserve)
            {
                SpawnOne();
            }
            timer = CurrentInterval();
        }

        // Threat floor: keep total threat mass above the floor —
        // spawning extras off cadence while the field is short. After the
        // first-spawn delay so the pack always walks in, not pops in around
        // the hero at once. During a wave the floor EASES in (waveRampSeconds).
        if (canCadence && elapsed >= firstSpawnDelay)
        {
            // The guard bounds the loop even if a spawn adds no mass, e.g. when SpawnOne finds no
            // config or the manager returns null.
            int guard = maxAlive;                       // can't spawn past the cap anyway
            while (ctx.Enemies.AliveThreatMass < floor && ctx.Enemies.AliveCount < maxAlive && guard-- > 0)
            {
                SpawnOne();
            }
        }
    }

    /// <summary>
    /// Breather is on when both lengths are positive. False → the wave stays a
    /// continuous spawn window, as before.
    /// </summary>
    private bool BreathingEnabled => waveDuration > 0f && restDuration > 0f;

    /// <summary>
    /// SPAWNING → CLEARING when waveDuration elapses; CLEARING → RESTING only
    /// once the field is EMPTY; RESTING → SPAWNING
    /// when the rest elapses, opening the next wave.
    /// </summary>
    private void UpdateWavePhase(float dt)
    {
        // With breathing off the phase is pinned to Spawning, so CurrentFloor stays at full
        // strength the whole run.
        if (!BreathingEnabled) { phase = WavePhase.Spawning; return; }

        phaseTime += dt;
        switch (phase)
        {
            case WavePhase.Spawning:
                // phaseTime is not reset here; in Clearing it keeps counting but is not read until
                // it is zeroed on entering Resting.
                if (phaseTime >= waveDuration)
                {
                    phase = WavePhase.Clearing;
                    EventBus.Publish(new WaveClearing { Number = waveNumber });
                    Debug.Log($"[EnemySpawner] Wave {waveNumber} spawns done — clearing " +
                              $"(t={elapsed:0}s, alive={ctx.Enemies.AliveCount})");
                }
                break;
            case WavePhase.Clearing:
                // The rest is only EARNED by a cleared field — the wave ends with
                // the last mob's death.
                if (ctx.Enemies.AliveCount == 0)
                {
                    phase = WavePhase.Resting;
                    phaseTime = 0f;
                    float dur = CurrentRestDuration();
                    EventBus.Publish(new WaveRestStarted { Number = waveNumber, Duration = dur });
                    Debug.Log($"[EnemySpawner] Wave {waveNumber} cleared — rest {dur:0}s (t={elapsed:0}s)");
                }
                break;
            case WavePhase.Resting:
                // Re-evaluated every frame with the current wave number, which does not change
                // during a rest.
                if (phaseTime >= CurrentRestDuration())
                {
                    phase = WavePhase.Spawning;
                    phaseTime = 0f;
                    // The wave number increments only when a new wave opens, so rest events carry
                    // the number of the wave just cleared.
                    waveNumber++;
                    firstMobOfWave = true;
                    EventBus.Publish(new WaveStarted { Number = waveNumber });
                    Debug.Log($"[EnemySpawner] Wave {waveNumber} incoming (t={elapsed:0}s)");
                }
                break;
        }
    }

    /// <summary>
    /// The wave's threat floor right now: full strength while SPAWNING (eased in
    /// over waveRampSeconds), 0 otherwise — CLEARING and RESTING both add
    /// nothing.
    /// </summary>
    private float CurrentFloor()
    {
        if (!BreathingEnabled) return minThreatMass;
        if (phase != WavePhase.Spawning) return 0f;
        // e.g. 3 s into a wave with a 6-second ramp and minThreatMass 4, the floor is 4 × 0.5 = 2.
        float ramp = waveRampSeconds > 0f ? Mathf.Clamp01(phaseTime / waveRampSeconds) : 1f;
        return minThreatMass * ramp;
    }

    /// <summary>
    /// Rest grows with the wave number — the light circle and the container
    /// depths both grow over a run, so a longer trip to fuel needs a longer
    /// breather. Capped at maxRestDuration.
    /// </summary>
    private float CurrentRestDuration()
    {
        // e.g. base 12 and +1 per wave gives wave 1 → 12 s and wave 5 → 16 s, capped at 20 from
        // wave 9 on.
        return Mathf.Min(maxRestDuration, restDuration + restGrowthPerWave * Mathf.Max(0, waveNumber - 1));
    }

    private float CurrentInterval()
    {
        // Stepped, not smooth: e.g. at 60 s with decay every 25 s there are 2 steps, so 1.55 ×
        // 0.91² ≈ 1.28 s, never below minInterval.
        int steps = intervalDecayEvery > 0f ? Mathf.FloorToInt(elapsed / intervalDecayEvery) : 0;
        float t = startInterval * Mathf.Pow(intervalDecayMult, steps);
        return Mathf.Max(minInterval, t);
    }

    /// <summary>
    /// Spawn one enemy of a picked type. Once a type's TierUpTime has elapsed
    /// an increasing share (~10% → toward 85%) of its spawns use its ENHANCED
    /// variant ALONGSIDE the base. An enhanced spawn's rank mult is computed for
    /// the time SINCE its tier unlocked, so enhanced enemies start from rank 1.
    /// </summary>
    private void SpawnOne()
    {
        EnemyConfig baseCfg = PickConfig();
        if (baseCfg == null) return;

        EnemyConfig cfg = baseCfg;
        float tierT = 0f;
        if (baseCfg.HasEnhanced)
        {
            float tierUpAt = baseCfg.TierUpTime * tierUpTimeScale;
            if (elapsed >= tierUpAt)
            {
                // Enhanced share grows the longer the tier has been unlocked,
                // capped so the base version never fully disappears.
                float since = elapsed - tierUpAt;
                float share = Mathf.Min(enhancedShareMax, enhancedStartShare + enhancedShareGrowthPerSec * since);
                // The share only rises after unlock: e.g. 100 s after unlock it is 0.10 + 0.0011 ×
                // 100 = 0.21, and it reaches the 0.85 cap about 682 s after unlock.
                if (Random.value < share)
                {
                    cfg = baseCfg.EnhancedVariant;
                    // For an enhanced pick the rank clock starts at the unlock time; base picks
                    // keep tierT 0 and use the full elapsed time.
                    tierT = tierUpAt;
                }
            }
        }

        float mult = RankMultAt(elapsed - tierT);
        Vector3 pos = PickSpawnPosition();
        // The spawner ignores the returned enemy, so a null result from the manager just means
        // nothing was placed.
        ctx.Enemies.Spawn(cfg, pos, mult);
        // Spawn stinger: always on the first mob of a wave, otherwise ~30%.
        if (firstMobOfWave || Random.value < 0.3f)
            AudioManager.EnemySpawn(pos);
        // Cleared after any spawn, so only the first spawn of each wave is guaranteed the cue.
        firstMobOfWave = false;

        if (debugLogRanks)
        {
            Debug.Log($"[EnemySpawner] t={elapsed:0.0}s spawn {cfg.TypeName} rankMult={mult:0.00} " +
                      $"hp={cfg.MaxHP * mult:0} dmg={cfg.ContactDamage * mult:0}" +
                      (cfg != baseCfg ? " (ENHANCED)" : ""));
        }
    }

    /// <summary>
    /// An off-screen spawn point: pick a random angle on the light-edge ring;
    /// while the point is on-screen, push it outward along that angle (up to a
    /// fixed number of steps).
    /// </summary>
    private Vector3 PickSpawnPosition()
    {
        if (cam == null) cam = Camera.main;

        // With no light, the ring falls back to minSpawnRadius + margin, which is also at least
        // minSpawnRadius.
        float lightRadius = ctx.Light != null ? ctx.Light.Radius : minSpawnRadius;
        float baseRadius = Mathf.Max(minSpawnRadius, lightRadius + spawnMargin);

        float angle = Random.value * Mathf.PI * 2f;
        float cosA = Mathf.Cos(angle);
        float sinA = Mathf.Sin(angle);

        float radius = baseRadius;
        // The ring is centred on the world origin, the same centre the manager culls from.
        Vector3 candidate = new Vector3(cosA * radius, spawnHeight, sinA * radius);

        // Expand outward until a point clears BOTH the light edge and the camera
        // view. A weak early light gets pushed out a few steps instead of
        // spawning enemies in plain sight.
        for (int attempt = 0; attempt <= 12; attempt++)
        {
            // With no main camera, the first ring point is used as is.
            if (cam == null || IsOffScreen(candidate)) return candidate;
            radius += screenClearStep;
            candidate = new Vector3(cosA * radius, spawnHeight, sinA * radius);
        }
        // If every point is still on screen, the furthest candidate is used anyway rather than
        // skipping the spawn.
        return candidate;
    }

    /// <summary>True when the world point's viewport position is outside the
    /// visible rect (with an edge buffer) or behind the camera.</summary>
    private bool IsOffScreen(Vector3 worldPos)
    {
        Vector3 vp = cam.WorldToViewportPoint(worldPos);
        // A non-positive viewport depth means the point is at or behind the camera plane and
        // cannot be seen.
        if (vp.z <= 0f) return true; // behind the camera
        float b = screenEdgeBuffer;
        return vp.x < -b || vp.x > 1f + b || vp.y < -b || vp.y > 1f + b;
    }

    /// <summary>
    /// Stepped, UNBOUNDED rank multiplier: 1 through the first
    /// rankStepEverySeconds, then +rankStepIncrement per step, climbing forever;
    /// <see cref="RankMultBonus"/> is added on top.
    /// </summary>
    private float RankMultAt(float localTime)
    {
        float mult = 1f;
        if (localTime > 0f && rankStepEverySeconds > 0f)
            mult = 1f + rankStepIncrement * Mathf.FloorToInt(localTime / rankStepEverySeconds);
        // The bonus is added even when no step has passed, so it also lifts fresh enhanced spawns.
        return mult + rankMultBonus;
    }

    /// <summary>Weighted-pool pick: each pool entry is picked in
    /// proportion to its weight; null configs and non-positive weights are
    /// skipped. Falls back to the inspector's configs when no pool was set.
    /// </summary>
    private EnemyConfig PickConfig()
    {
        if (poolConfigs != null && poolWeights != null && poolConfigs.Length > 0)
        {
            float total = 0f;
            for (int k = 0; k < poolConfigs.Length; k++)
            {
                // Weights are read by the same index as configs, so the weights array must be at
                // least as long as configs or this throws.
                if (poolConfigs[k] != null && poolWeights[k] > 0f)
                    total += poolWeights[k];
            }
            if (total > 0f)
            {
                float r = Random.value * total;
                for (int k = 0; k < poolConfigs.Length; k++)
                {
                    if (poolConfigs[k] == null || poolWeights[k] <= 0f) continue;
                    r -= poolWeights[k];
                    // Subtracting each eligible weight walks the cumulative total; e.g. weights 1
                    // and 3 pick the first entry when r ≤ 1, a 25% chance.
                    if (r <= 0f) return poolConfigs[k];
                }
            }
        }

        // Inspector fallback (no pool set).
        if (configs == null || configs.Length == 0) return null;
        // Starting at a random index and taking the first non-null entry; a null slot hands its
        // turn to the next entry, so picks are equal only when no entries are null.
        int start = Random.Range(0, configs.Length);
        for (int i = 0; i < configs.Length; i++)
        {
            EnemyConfig c = configs[(start + i) % configs.Length];
            if (c != null) return c;
        }
        return null;
    }
}
