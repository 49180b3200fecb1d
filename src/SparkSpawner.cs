using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

/// <summary>
/// Pooled ember spawner: subscribes to <see cref="EnemyDied"/>, spawns a
/// <see cref="LightSpark"/> at the kill site (planar slide onto the ground is the spark's
/// own job), ticks active embers (drift, fade, magnet flight, collect), and feeds pickups
/// straight into <see cref="LightController"/> — the fire is the only light source in the
/// game, so a collected spark's worth IS new fire (never bypass the controller).
/// </summary>
public class SparkSpawner : MonoBehaviour
{
    [Header("Worth (feeds LightController.radius)")]
    [Tooltip("Radius a full, freshly-dropped spark is worth when collected immediately. Kept a TRICKLE on purpose: kills alone must not sustain the fire (kill counts accelerate over a run and would outrun any flat decay) — the real light income is the fuel run between waves.")]
    [SerializeField] float fullValue = 0.12f;
    [Tooltip("Seconds over which a spark's worth fades linearly from full to 0, then recycles.")]
    [SerializeField] float lifetime = 4f;

    [Header("Magnet pickup")]
    [Tooltip("Speed a spark flies toward the hero once it has entered magnet range, units/sec.")]
    [SerializeField] float magnetSpeed = 10f;
    [Tooltip("Planar distance to the hero at which a spark counts as collected.")]
    [SerializeField] float pickupRadius = 0.6f;

    [Header("Visual (built in code)")]
    [SerializeField] float sparkScale = 0.3f;                     // ~1.7 knee-high to the 3-unit hero
    [SerializeField] Color sparkColor = new Color(1f, 0.85f, 0.4f, 1f);
    [Tooltip("Multiplier on the base colour for the emission so sparks glow in the dark.")]
    [SerializeField] float emissionBoost = 3f;

    [Header("Glow light (per-spark)")]
    [Tooltip("Point-light size relative to the model: range = this × the model's world size at full scale, and it shrinks in lockstep as the spark shrinks. 2 = a light twice the size of the ember.")]
    [SerializeField] float lightSizeMultiplier = 2f;
    [Tooltip("Point-light intensity at full spark size; fades to 0 as the spark's worth fades. Set 0 to disable the light (e.g. if many on-screen sparks hurt performance).")]
    [SerializeField] float lightIntensity = 3f;

    [Header("Pool")]
    [SerializeField] int defaultPoolCapacity = 32;
    [SerializeField] int maxPoolSize = 256;

    readonly List<LightSpark> active = new List<LightSpark>(64);

    RunContext ctx;
    ObjectPool<LightSpark> pool;
    Transform poolRoot;        // inactive holder so stray sparks never render at the origin
    Material sparkMat;
    System.Action<EnemyDied> onEnemyDied;

    public int ActiveCount => active.Count;

    public void Init(RunContext context)
    {
        ctx = context;
        // The pool, material and root are created only on the first Init, so calling Init again
        // reuses them.
        if (poolRoot == null) poolRoot = new GameObject("SparkPool").transform;
        if (sparkMat == null) sparkMat = BuildSparkMaterial();
        if (pool == null)
        {
            pool = new ObjectPool<LightSpark>(
                CreateSpark, OnGet, OnReleaseSpark, OnDestroySpark,
                defaultCapacity: defaultPoolCapacity, maxSize: maxPoolSize);
        }
        // Re-Init (scene reload without play-mode domain reload): drop any stale actives.
        for (int i = active.Count - 1; i >= 0; i--) pool.Release(active[i]);
        active.Clear();
        // Unsubscribe the previous delegate first, so a repeated Init never leaves two handlers
        // that would spawn two embers per kill.
        if (onEnemyDied != null) EventBus.Unsubscribe(onEnemyDied);
        onEnemyDied = HandleEnemyDied;
        EventBus.Subscribe(onEnemyDied);
    }

    void HandleEnemyDied(EnemyDied evt) => Spawn(evt.Position);

    /// <summary>Spawn one ember at <paramref name="worldPos"/>. The body drifts after it, clear
    /// of the fresh corpse but still inside the kill's own light circle.</summary>
    public LightSpark Spawn(Vector3 worldPos)
    {
        if (pool == null) return null; // before Init
        var spark = pool.Get();
        spark.Init(worldPos, fullValue, lifetime, sparkScale, sparkColor,
            sparkColor * emissionBoost);
        active.Add(spark);
        return spark;
    }

    void Update()
    {
        if (ctx == null) return;
        float dt = Time.deltaTime;
        // A zero or negative delta, such as while paused, steps nothing, so sparks neither fade
        // nor move.
        if (dt <= 0f) return;
        StepSparks(dt);
    }

    void StepSparks(float dt)
    {
        // With no hero the sparks home toward the world origin.
        Vector2 heroPlanar = ctx.Hero != null
            ? new Vector2(ctx.Hero.position.x, ctx.Hero.position.z)
            : Vector2.zero;
        // Reads the same live magnet stat the player's Collector level drives.
        float magnet = ctx.Stats != null ? ctx.Stats.Value(StatType.MagnetRadius) : 1.5f;

        // Iterate backwards because ReleaseAt removes from the list during the loop.
        for (int i = active.Count - 1; i >= 0; i--)
        {
            var spark = active[i];
            var result = spark.Tick(dt, heroPlanar, magnet, magnetSpeed, pickupRadius);
            if (result == LightSpark.TickResult.Collected)
            {
                // LIGHT IS THE RESOURCE: a collect is fuel back in the fire.
                if (ctx.Light != null) ctx.Light.Radius += spark.CurrentValue;
                AudioManager.Ignition(0.2f);
                ReleaseAt(i);
            }
            else if (result == LightSpark.TickResult.Faded)
            {
                ReleaseAt(i);
            }
            // Pending: still drifting — nothing to do.
        }
    }

    void OnDestroy()
    {
        if (onEnemyDied != null) EventBus.Unsubscribe(onEnemyDied);
    }

    // --- Pool callbacks ---

    /// <summary>Instanced cinerama drop (imported Spark/Elements model, minted
    /// asset) when its prefab carries the <c>spark</c> spec id in Resources; primitive sphere
    /// fallback otherwise (ONE marker for all loot, recolored pearl is renderer-side).
    /// The soft GLOW nucleus stays procedural in both paths = the UV-fog-hidden light marker.</summary>
    LightSpark CreateSpark()
    {
        var root = SparkModel.TryInstantiate(poolRoot);
        MeshRenderer r;
        if (root != null)
        {
            root.name = "LightSpark";
            r = root.GetComponentInChildren<MeshRenderer>(true);
        }
        else
        {
            root = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            root.name = "LightSpark";
            root.transform.SetParent(poolRoot);
            // The primitive comes with a collider, which is removed so sparks take no physics
            // hits.
            Destroy(root.GetComponent<Collider>()); // fog is the gate; no random ground hits
            r = root.GetComponent<MeshRenderer>();
            if (sparkMat != null) r.sharedMaterial = sparkMat;
        }
        // Scale is set before the bounds are read below, so the light range reflects the scaled
        // model.
        root.transform.localScale = Vector3.one * sparkScale;
        if (r != null)
        {
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
        }

        // Size the light off the model's actual footprint (never assume a primitive), so a model
        // swap in the Inspector keeps the light proportioned without a code change.
        float modelSize = r != null
            ? Mathf.Max(r.bounds.size.x, r.bounds.size.z)
            : sparkScale;
        // Degenerate bounds, such as an empty mesh, fall back to sparkScale so the light range
        // never becomes 0.
        if (modelSize <= 0.0001f) modelSize = sparkScale;
        // With the defaults (multiplier 2, sphere scale 0.3) this gives a range of 0.6.
        float lightRange = lightSizeMultiplier * modelSize;
        var glow = new GameObject("Glow");
        glow.transform.SetParent(root.transform, false);           // rides the ember, scales with it
        var pl = glow.AddComponent<Light>();
        pl.type = LightType.Point;
        pl.color = sparkColor;
        pl.shadows = LightShadows.None;                            // many on-screen sparks: cheap
        pl.renderMode = LightRenderMode.Auto;
        pl.range = lightRange;
        pl.intensity = lightIntensity;

        // Little flame burning on the ember (starts stopped; the spark turns it on while visible).
        var fire = SparkFire.Build(root.transform);

        var spark = root.AddComponent<LightSpark>();
        spark.Bind(r, pl, fire, lightRange, lightIntensity);
        // Created inactive; the pool's OnGet turns it on.
        root.SetActive(false);
        return spark;
    }

    void OnGet(LightSpark s) => s.gameObject.SetActive(true);
    void OnReleaseSpark(LightSpark s) => s.gameObject.SetActive(false);
    /// <summary>
    /// The pool calls this when a release would go past maxSize; a null check covers an object that
    /// was already destroyed.
    /// </summary>
    void OnDestroySpark(LightSpark s) { if (s != null) Destroy(s.gameObject); }

    void ReleaseAt(int index)
    {
        var spark = active[index];
        active.RemoveAt(index);
        pool.Release(spark);
    }

    /// <summary>Lit warm emissive URP material for the fallback sphere body.
    /// URP/Lit ignores flat emission on its own, so the keyword + realtime GI are enabled here.</summary>
    Material BuildSparkMaterial()
    {
        var shader = Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard");
        var m = new Material(shader) { name = "SparkMat" };
        if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", sparkColor);
        if (m.HasProperty("_Color")) m.SetColor("_Color", sparkColor);
        m.EnableKeyword("_EMISSION");
        // Marked realtime emissive so the emission feeds realtime GI.
        m.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
        if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", sparkColor * emissionBoost);
        return m;
    }
}
