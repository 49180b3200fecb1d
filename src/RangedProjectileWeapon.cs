using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

// The Range / Projectile weapon: a small sphere primitive fired at the nearest enemy in range.
//
// The weapon owns its own shot. The range, projectile speed, cooldown and hit
// radius below are THIS weapon's tunables, read only by this component. No context / tag / tree
// level reaches in here to change how this weapon fires — only the two opt-in tree levers (Chain
// Targets / Pierce Count) which SupportsWeaponParam declares it handles.
//
// Every hit is routed through the shared ComputeDamage. Nothing branches per
// weapon inside the projectile.
//
// Pool policy: default capacity 32, max size 128. Projectiles are small tinted spheres without
// colliders, parented under a dedicated "ProjectilePool" root GameObject created lazily on first Init.
public class RangedProjectileWeapon : WeaponBehaviour
{
    /// <summary>
    /// Shot tunables are read only by this component; the tree can change only chain and pierce,
    /// through TryApplyWeaponParam.
    /// </summary>
    [Header("Shot shape (owned by THIS weapon)")]
    [Tooltip("Projectile travel speed, units/sec.")]
    [SerializeField] private float projectileSpeed = 12f;
    [Tooltip("Firing/flight range in planar units. No target in range → no shot.")]
    [SerializeField] private float range = 4.5f;
    [Tooltip("Seconds between shots.")]
    [SerializeField] private float cooldown = 0.4f;
    [Tooltip("Planar radius within which a flying shot counts as hitting an enemy.")]
    [SerializeField] private float hitRadius = 0.4f;
    [Tooltip("Extra enemies a shot jumps to after a hit (form modifier added by the tree later).")]
    [SerializeField] private int chainTargets = 0;
    [Tooltip("Extra enemies a shot passes through before recycling (form modifier added by the tree later).")]
    [SerializeField] private int pierceCount = 0;

    [Header("Projectile visual (built in code)")]
    [SerializeField] private float projectileScale = 0.35f;
    [SerializeField] private Color projectileColor = new Color(1f, 0.70f, 0.25f, 1f);

    [Header("Pool")]
    [SerializeField] private int defaultPoolCapacity = 32;
    [SerializeField] private int maxPoolSize = 128;

    /// <summary>
    /// Holds only the shots currently in flight; every entry came from the pool and goes back
    /// through ReleaseAt or OnDeselected.
    /// </summary>
    private readonly List<Projectile> active = new List<Projectile>(32);
    private ObjectPool<Projectile> pool;
    private Transform poolRoot;
    private Material projectileMat;
    private float cdTimer;
    private int initialChain;
    private int initialPierce;
    /// <summary>
    /// Guards CaptureInitial so the inspector values are read once, before any tree level has
    /// changed chainTargets or pierceCount.
    /// </summary>
    private bool capturedInitial;

    // Capture the inspector defaults once so every Init restarts from the prefab values, not
    // whatever tree levels the previous activation applied.
    private void Awake()
    {
        CaptureInitial();
    }

    private void CaptureInitial()
    {
        // Init may run before Awake, or again after tree levels were applied, so a second capture
        // would store the modified values as the baseline.
        if (capturedInitial) return;
        initialChain = chainTargets;
        initialPierce = pierceCount;
        capturedInitial = true;
    }

    public override void Init(RunContext context)
    {
        base.Init(context);
        CaptureInitial();
        cdTimer = 0f;
        // Reset to the captured baseline so levels applied in an earlier activation don't stack
        // onto this one.
        chainTargets = initialChain;
        pierceCount = initialPierce;
        // Re-equip safety: drop shots in flight so nothing stranded from a previous activation
        // lingers in the scene; the pool itself is built only once.
        if (pool != null) OnDeselected();
        if (pool == null)
        {
            // The root persists across re-Inits so pooled spheres keep one parent.
            if (poolRoot == null) poolRoot = new GameObject("ProjectilePool").transform;
            // Built before the pool so CreateProjectile can assign the shared material to every
            // sphere.
            projectileMat = BuildProjectileMaterial();
            pool = new ObjectPool<Projectile>(
                createFunc: CreateProjectile,
                actionOnGet: OnGet,
                actionOnRelease: OnReleaseProjectile,
                actionOnDestroy: OnDestroyProjectile,
                collectionCheck: true,
                defaultCapacity: defaultPoolCapacity,
                maxSize: maxPoolSize);
        }
    }

    public override void Tick(RunContext ctx, float dt)
    {
        // Shots advance before the cooldown check, so flying shots keep moving and hitting while
        // the weapon cools down.
        TickProjectiles(dt);

        cdTimer -= dt;
        if (cdTimer > 0f) return; // cooling down — in-flight shots still travel
        Vector2 hero = HeroPlanar();
        Enemy target = ctx.Enemies != null ? ctx.Enemies.FindNearest(hero, range) : null;
        if (target == null) return; // nothing in range — tick no-ops
        // The cooldown restarts only when a shot is actually fired, so the weapon fires at once
        // when a target enters range.
        cdTimer = cooldown;
        FireAt(hero, target.PlanarPos);
    }

    // Fires one shot from the hero toward a planar aim point with this weapon's speed, range and
    // pierce count; damage is computed on hit.
    private void FireAt(Vector2 heroPos, Vector2 targetPos)
    {
        if (pool == null) return; // defensive: Tick runs only between Init and OnDeselected
        Projectile p = pool.Get(); // OnGet activates it
        // Spawn at the hero's position, or at body height above the planar point without a hero.
        Vector3 spawn = ctx.Hero != null ? ctx.Hero.position : new Vector3(heroPos.x, 1f, heroPos.y);
        // Direction is unnormalized target minus hero; a zero vector arises when the target sits
        // on the hero.
        p.Init(spawn, targetPos - heroPos, projectileSpeed, range, pierceCount);
        active.Add(p);
    }

    // Advances every in-flight shot, resolves the first enemy whose planar position lies within
    // hitRadius of the shot (damaged via the shared formula), and recycles shots
    // that spent their pierce budget or ran out of flight range.
    // Iterated back to front so a same-frame hit + recycle never disturbs unvisited entries.
    private void TickProjectiles(float dt)
    {
        for (int i = active.Count - 1; i >= 0; i--)
        {
            Projectile p = active[i];
            bool alive = p.Advance(dt);
            // A hit is checked even on the step that spent the range, so a shot can still land on
            // its last frame.
            Enemy hit = FindHit(p);
            if (hit != null)
            {
                hit.TakeDamage(ComputeDamage(hit.transform.position));
                // Recording the hit keeps this enemy from being struck again by the same shot
                // while it passes through.
                p.HitThisFlight.Add(hit);
                // continue skips the range check below, which would otherwise release the same
                // index a second time.
                if (p.RegisterHitAndShouldRecycle()) { ReleaseAt(i); continue; }
            }
            if (!alive) ReleaseAt(i); // flight range spent
        }
    }

    // The nearest living enemy whose planar position is within hitRadius of the shot and that it
    // has not already struck this flight. Null when the shot is clear.
    private Enemy FindHit(Projectile pr)
    {
        IReadOnlyList<Enemy> alive = ctx.Enemies != null ? ctx.Enemies.Alive : null;
        if (alive == null) return null;
        Vector2 sp = pr.PlanarPos;
        // Squared distances avoid a square root; e.g. hitRadius 0.4 compares against 0.16.
        float rSqr = hitRadius * hitRadius;
        Enemy best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < alive.Count; i++)
        {
            Enemy e = alive[i];
            if (e == null || e.IsDead || pr.HitThisFlight.Contains(e)) continue;
            float dSqr = (e.PlanarPos - sp).sqrMagnitude; // world (x,z) ~ planar (x,y)
            // Strict >= keeps the first-found enemy when two are at equal distance.
            if (dSqr > rSqr || dSqr >= bestDist) continue;
            bestDist = dSqr;
            best = e;
        }
        return best;
    }

    // --- type-keyed params: ChainTargets / PierceCount only ------------------------------------
    public override bool SupportsWeaponParam(WeaponParamType type)
    {
        return type == WeaponParamType.ChainTargets || type == WeaponParamType.PierceCount;
    }

    public override bool TryApplyWeaponParam(WeaponParamType type, float amount)
    {
        switch (type)
        {
            // Amounts are rounded to whole enemies and the total never drops below zero, e.g. 0 +
            // (-1.4) stays 0.
            case WeaponParamType.ChainTargets: chainTargets = Mathf.Max(0, chainTargets + Mathf.RoundToInt(amount)); return true;
            case WeaponParamType.PierceCount: pierceCount = Mathf.Max(0, pierceCount + Mathf.RoundToInt(amount)); return true;
        }
        return false;
    }

    // Drops every in-flight shot back into the pool the instant this weapon loses its slot, so
    // nothing keeps flying after the switch.
    public override void OnDeselected()
    {
        // Released back to front, then cleared in one step instead of removing one by one.
        for (int i = active.Count - 1; i >= 0; i--) pool.Release(active[i]);
        active.Clear();
    }

    // --- pooling -------------------------------------------------------------------------------
    private Projectile CreateProjectile()
    {
        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        go.name = "Projectile";
        go.transform.SetParent(poolRoot);
        go.transform.localScale = Vector3.one * projectileScale;
        // Hits come from FindHit distance checks, so the primitive's collider is removed.
        Destroy(go.GetComponent<Collider>()); // data-driven hits — no physics objects in play
        MeshRenderer mr = go.GetComponent<MeshRenderer>();
        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        mr.receiveShadows = false;
        if (projectileMat != null) mr.sharedMaterial = projectileMat;
        Projectile p = go.AddComponent<Projectile>();
        // Created inactive so shots sitting in the pool are never drawn or updated.
        go.SetActive(false); // pooled = inactive; OnGet activates
        return p;
    }

    private void OnGet(Projectile p) => p.gameObject.SetActive(true);
    private void OnReleaseProjectile(Projectile p) => p.gameObject.SetActive(false);
    private void OnDestroyProjectile(Projectile p) { if (p != null) Destroy(p.gameObject); }

    // Removes an in-flight shot from the active list and releases it to the pool. The RemoveAt
    // shifts every later index down one, so callers walk the list back to front.
    private void ReleaseAt(int index)
    {
        Projectile p = active[index];
        active.RemoveAt(index);
        pool.Release(p);
    }

    // Warm emissive material in the projectile color.
    private Material BuildProjectileMaterial()
    {
        // Falls back to the built-in shader when the URP one is absent; both color property names
        // are set for that reason.
        Shader s = Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard");
        Material m = new Material(s) { name = "ProjectileMat" };
        if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", projectileColor);
        if (m.HasProperty("_Color")) m.SetColor("_Color", projectileColor);
        m.EnableKeyword("_EMISSION");
        m.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
        // Emission is 2.5× the base color so shots stand out against the scene.
        if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", projectileColor * 2.5f);
        return m;
    }
}
