/*
 * Advances its own run clock on each unpaused frame and turns it into spawn pressure for an
 * EnemySpawner: per-type pick weights, a minimum threat mass and a rank multiplier bonus. Init
 * must run before anything happens, because Update does nothing while ctx is null; it resets the
 * clock and one-shot flags, builds the type pool and hands it to the spawner. Each Step then
 * rewrites the weight array in place without calling SetSpawnPool again. Timed one-shot events
 * multiply the light decay rate and add to the fuel spawn offset held in the RunContext.
 */
using UnityEngine;

/// <summary>
/// The difficulty layer — encounters, not numbers. Advances its own run clock
/// and, from it, composes the pressures handed to the enemy spawner: the type mix
/// (pick weights for Normal / Fast / Tank, unlocked on a schedule), the threat-mass
/// floor (warm-up, linear growth, then t² acceleration, capped) and the rank
/// multiplier bonus. It also fires STEPPED events: faster light decay and deeper
/// fuel container spawns at fixed run times.
/// </summary>
public class DifficultyDirector : MonoBehaviour
{
    [Header("Enemy types (base configs — enhanced variants come from the config itself)")]
    [SerializeField] EnemyConfig normalConfig;
    /// <summary>
    /// WeightFor compares by reference, so if the same asset sits in two slots, the fast check wins
    /// first and a Normal entry sharing it gets the fast weight.
    /// </summary>
    [SerializeField] EnemyConfig fastConfig;
    [SerializeField] EnemyConfig tankConfig;

    [Header("Wiring (auto-found if left empty)")]
    [SerializeField] EnemySpawner spawner;

    [Header("Type unlock schedule")]
    [Tooltip("Run time (s) when Fast enemies start mixing in.")]
    [SerializeField] float fastAt = 60f;
    [Tooltip("Run time (s) when Tank enemies start mixing in.")]
    [SerializeField] float tankAt = 150f;

    [Header("Type pick weights (separate from SpawnWeight, which is the THREAT weight)")]
    [Tooltip("Constant pick weight for Normal — the baseline the field always carries.")]
    [SerializeField] float normalWeight = 1f;
    /// <summary>
    /// Example: at t = 100 the fast weight is 0.6 + 0.004 × 40 = 0.76, and it reaches maxTypeWeight
    /// 4 at t = 910; the tank weight reaches the cap at t = 3950.
    /// </summary>
    [SerializeField] float fastStartWeight = 0.6f;
    [SerializeField] float fastGrowthPerSec = 0.004f;
    [SerializeField] float tankStartWeight = 0.2f;
    [SerializeField] float tankGrowthPerSec = 0.001f;
    [Tooltip("Cap so a dangerous type's pick weight can't run away.")]
    [SerializeField] float maxTypeWeight = 4f;

    [Header("Darkness events — STEPPED (change the number, not smooth)")]
    [Tooltip("Run times (s) at which decay is multiplied by darkDecayMult. These steps are " +
             "what makes a no-fuel run unsustainable: kill-spark income alone holds the fire " +
             "only until the ratcheted decay overtakes it (~3rd minute), after which the " +
             "dark runs for fuel are the only way on.")]
    [SerializeField] float[] darkFasterAt = { 120f, 240f, 360f };
    /// <summary>
    /// The factor compounds on the current decay, so three steps give 1.4³ ≈ 2.74 times the
    /// starting rate.
    /// </summary>
    [SerializeField] float darkDecayMult = 1.4f;
    [Tooltip("Run times (s) at which the fuel container spawn offset deepens.")]
    [SerializeField] float[] containerDeeperAt = { 120f, 300f };
    /// <summary>
    /// Additive per step: the two default steps deepen the offset by 3.0 in total.
    /// </summary>
    [SerializeField] float containerDeeperAmount = 1.5f;

    [Header("Threat-mass floor — climbs, no plateau (accelerates with t^2 past accelStartAt)")]
    [SerializeField] float baseThreatMass = 5f;
    [SerializeField] float threatGrowthPerSec = 0.055f;
    [SerializeField] float threatAccelPerSec2 = 0.00012f;
    [SerializeField] float maxThreatMass = 60f;
    [Tooltip("Opening ramp: the threat-mass floor scales 0→1 over these first seconds so enemies " +
             "trickle in via the normal cadence instead of the floor dumping a full pack at once on " +
             "spawn. Set 0 to disable the warm-up and use the full floor immediately.")]
    [SerializeField] float threatWarmupSeconds = 65f;
    [Tooltip("Run time (s) the quadratic accel terms start counting from — the opening (before this) " +
             "grows linearly, then the no-plateau t² pressure kicks in. Both the threat-mass floor and " +
             "the rank bonus use it: their accel terms scale (t - accelStartAt)², not t². 0 = accelerate from spawn.")]
    [SerializeField] float accelStartAt = 180f;

    [Header("Rank multiplier bonus — climbs, no plateau (accelerates with t^2 past accelStartAt)")]
    [SerializeField] float rankBonusPerSec = 0.003f;
    [SerializeField] float rankBonusAccelPerSec2 = 0.000006f;
    [SerializeField] float maxRankBonus = 10f;

    [Header("Debug")]
    [Tooltip("Multiplies the director's clock so milestones come sooner while testing. " +
             "1 = real time. Affects ONLY this director's timeline " +
             "(type mix + darkness/threat milestones).")]
    [SerializeField] float testTimeScale = 1f;

    RunContext ctx;
    /// <summary>
    /// Run time in scaled seconds (rawDt × testTimeScale), not real time.
    /// </summary>
    float t;
    EnemyConfig[] poolConfigs;
    float[] poolWeights;
    bool fastFired, tankFired;
    /// <summary>
    /// Parallel to darkFasterAt and containerDeeperAt, so each schedule entry fires at most once
    /// per Init.
    /// </summary>
    bool[] darkFired, containerFired;

    public void Init(RunContext context)
    {
        ctx = context;
        t = 0f;
        fastFired = tankFired = false;
        darkFired = new bool[darkFasterAt != null ? darkFasterAt.Length : 0];
        containerFired = new bool[containerDeeperAt != null ? containerDeeperAt.Length : 0];

        if (spawner == null) spawner = FindAnyObjectByType<EnemySpawner>();
        BuildPool();
        if (spawner != null)
        {
            spawner.SetSpawnPool(poolConfigs, poolWeights);
            // Seeds the full base floor, but the first Step multiplies by a warm-up factor near 0,
            // so the floor drops back almost to zero and then climbs.
            spawner.MinThreatMass = baseThreatMass;
            spawner.RankMultBonus = 0f;
        }
        else
        {
            Debug.LogWarning("[DifficultyDirector] No EnemySpawner found — type mixing/threat ramp disabled.");
        }
    }

    /// <summary>
    /// Compacts the non-null configs in Normal, Fast, Tank order; weights stay 0 until the first
    /// Step fills them, and with no configs both arrays are empty.
    /// </summary>
    void BuildPool()
    {
        EnemyConfig[] all = { normalConfig, fastConfig, tankConfig };
        int n = 0;
        for (int i = 0; i < all.Length; i++) if (all[i] != null) n++;
        poolConfigs = new EnemyConfig[n];
        poolWeights = new float[n];
        int k = 0;
        for (int i = 0; i < all.Length; i++) if (all[i] != null) poolConfigs[k++] = all[i];
    }

    void Update()
    {
        if (ctx == null) return;
        float dt = Time.deltaTime;
        // Also stops the clock while Time.timeScale is 0.
        if (dt <= 0f) return;         // paused — nothing advances
        Step(dt);
    }

    void Step(float rawDt)
    {
        // Preserve prior ordering: t advances BEFORE the weight/threat/event updates.
        t += rawDt * testTimeScale;
        // All four updates read the newly advanced t.
        UpdateTypeWeights();
        UpdateThreatAndRank();
        FireTypeUnlocks();
        FireDarknessEvents();
    }

    void UpdateTypeWeights()
    {
        if (poolConfigs == null) return;
        for (int i = 0; i < poolConfigs.Length; i++)
            poolWeights[i] = WeightFor(poolConfigs[i]);
    }

    float WeightFor(EnemyConfig cfg)
    {
        if (cfg == fastConfig)
        {
            if (t < fastAt) return 0f;
            return Mathf.Min(maxTypeWeight, fastStartWeight + fastGrowthPerSec * (t - fastAt));
        }
        if (cfg == tankConfig)
        {
            if (t < tankAt) return 0f;
            return Mathf.Min(maxTypeWeight, tankStartWeight + tankGrowthPerSec * (t - tankAt));
        }
        return normalWeight; // Normal (and any unknown type) is always in the mix
    }

    void UpdateThreatAndRank()
    {
        if (spawner == null) return;
        // Example: at t = 30 the factor is 30/65 ≈ 0.46, so mass 6.65 becomes a floor of about
        // 3.07.
        float warm = threatWarmupSeconds > 0f ? Mathf.Clamp01(t / threatWarmupSeconds) : 1f;
        // Zero until accelStartAt, so the quadratic term adds nothing in the opening phase.
        float eff = Mathf.Max(0f, t - accelStartAt);
        float mass = baseThreatMass + threatGrowthPerSec * t + threatAccelPerSec2 * eff * eff;
        // The warm-up scales the whole mass, base included, and the cap is applied after it.
        spawner.MinThreatMass = Mathf.Min(maxThreatMass, mass * warm);
        // No warm-up and no base term here; at t = 300 the bonus is 0.9 + 0.0864 ≈ 0.99.
        spawner.RankMultBonus = Mathf.Min(maxRankBonus,
            rankBonusPerSec * t + rankBonusAccelPerSec2 * eff * eff);
    }

    void FireTypeUnlocks()
    {
        // Only logs the unlock; the weight itself comes from WeightFor whether or not this has
        // fired.
        if (!fastFired && t >= fastAt && fastConfig != null)
        {
            fastFired = true;
            Debug.Log($"[DifficultyDirector] Veha: fast enemies (t={t:0}s)");
        }
        if (!tankFired && t >= tankAt && tankConfig != null)
        {
            tankFired = true;
            Debug.Log($"[DifficultyDirector] Veha: tank enemies (t={t:0}s)");
        }
    }

    void FireDarknessEvents()
    {
        // While Light is null the flags stay false, so every step already passed fires in one
        // frame once Light appears.
        if (darkFasterAt != null && ctx.Light != null)
        {
            for (int i = 0; i < darkFasterAt.Length; i++)
            {
                // One large frame that crosses several thresholds fires each of them in that
                // frame.
                if (!darkFired[i] && t >= darkFasterAt[i])
                {
                    darkFired[i] = true;
                    ctx.Light.DecayPerSecond *= darkDecayMult;
                    Debug.Log($"[DifficultyDirector] Veha: dark faster (t={t:0}s, decay={ctx.Light.DecayPerSecond:0.00}/s)");
                }
            }
        }
        if (containerDeeperAt != null && ctx.Fuel != null)
        {
            for (int i = 0; i < containerDeeperAt.Length; i++)
            {
                if (!containerFired[i] && t >= containerDeeperAt[i])
                {
                    containerFired[i] = true;
                    ctx.Fuel.SpawnOffset += containerDeeperAmount;
                    Debug.Log($"[DifficultyDirector] Veha: containers deeper (t={t:0}s, offset={ctx.Fuel.SpawnOffset:0.0})");
                }
            }
        }
    }
}
