using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

/// <summary>
/// The enemy pool. The SINGLE implementation of <see cref="INeighborQuery"/>:
/// hands the spatial query to enemies as their ctx's Enemies.
///
/// Scene setup: create one empty GameObject, e.g.
/// "EnemyManager". Add this component and drag the Enemy
/// prefab (Scripts/Combat/Enemies/) into Enemy Prefab. EnemySpawner acquires
/// enemies through Spawn(); dead or far-away enemies are returned to their pool
/// in Step().
/// Pooling makes creation cheap (Instantiate once, SetActive toggled from there),
/// which matters because the spawner cadence accelerates over a run.
/// </summary>
public class EnemyManager : MonoBehaviour, INeighborQuery
{
    [Header("Pool")]
    [Tooltip("Default pooled enemy prefab (carries the Enemy component + its serialized tuning). Used for any type whose EnemyConfig.ModelPrefab is null — e.g. the Normal type reuses this base prefab.")]
    [SerializeField] private Enemy enemyPrefab;

    [SerializeField] private int defaultPoolCapacity = 50;
    [SerializeField] private int maxPoolSize = 200;

    [Header("Despawn")]
    [Tooltip("An enemy past this planar radius from the centre is returned to the pool (safety cleanup). Acts as a floor: the effective radius also stays a margin beyond the lit edge so enemies that spawn just outside a large light aren't culled the instant they appear.")]
    [SerializeField] private float despawnRadius = 18f;

    [Tooltip("Effective despawn radius is at least Light.Radius + this, so it never falls inside the spawn ring.")]
    [SerializeField] private float despawnLightMargin = 8f;

    private RunContext ctx;

    // One pool per prefab (lazy): only the prefabs actually used get a pool, so
    // a type with its own ModelPrefab just adds its own pool alongside the base.
    private readonly Dictionary<Enemy, ObjectPool<Enemy>> pools = new Dictionary<Enemy, ObjectPool<Enemy>>();

    // Remembers which pool each live enemy came from so the release callback can
    // return it to the right pool (Enemy can't know its own origin).
    private readonly Dictionary<Enemy, ObjectPool<Enemy>> poolOf = new Dictionary<Enemy, ObjectPool<Enemy>>();

    /// <summary>
    /// Holds every enemy handed out by Spawn and not yet released, in spawn order; Step walks it
    /// backwards so removal during iteration is safe.
    /// </summary>
    private readonly List<Enemy> alive = new List<Enemy>(64);

    public int AliveCount => alive.Count;

    /// <summary>Sum of <see cref="EnemyConfig.SpawnWeight"/> over live enemies —
    /// the "threat mass" the spawn floor keeps above a minimum.</summary>
    public float AliveThreatMass
    {
        get
        {
            float mass = 0f;
            for (int i = 0; i < alive.Count; i++)
            {
                Enemy e = alive[i];
                // Null entries or configs add nothing, so the mass is a lower bound rather than an
                // exception.
                if (e != null && e.Config != null) mass += e.Config.SpawnWeight;
            }
            return mass;
        }
    }
    public IReadOnlyList<Enemy> Alive => alive;

    /// <summary>
    /// AI target acquisition: the nearest LIVE enemy within <paramref name="maxRange"/>
    /// of <paramref name="fromPlanar"/> (ground XZ), or null. O(n) over the alive
    /// list. A non-positive range means "anywhere".
    /// </summary>
    public Enemy FindNearest(Vector2 fromPlanar, float maxRange)
    {
        // A non-positive range becomes float.MaxValue, so any live enemy qualifies.
        float limitSq = maxRange > 0f ? maxRange * maxRange : float.MaxValue;
        Enemy best = null;
        for (int i = 0; i < alive.Count; i++)
        {
            Enemy e = alive[i];
            if (e == null || e.IsDead) continue;
            float d = (e.PlanarPos - fromPlanar).sqrMagnitude;
            if (d < limitSq)
            {
                // Shrinking the limit to the best distance found so far makes later candidates
                // beat the current nearest, not just the range.
                limitSq = d;
                best = e;
            }
        }
        return best;
    }

    public void Init(RunContext context)
    {
        ctx = context;
        // Release in reverse before clearing so a repeated Init returns every leftover enemy from
        // the previous run to its pool.
        for (int i = alive.Count - 1; i >= 0; i--)
        {
            ReleaseToOrigin(alive[i]);
        }
        alive.Clear();
        // Pools are kept across Init; only the per-enemy origin map is reset, after every entry in
        // it has been released.
        poolOf.Clear();
    }

    private ObjectPool<Enemy> PoolFor(Enemy prefab)
    {
        if (!pools.TryGetValue(prefab, out ObjectPool<Enemy> pool))
        {
            // Capture the prefab so each pool creates instances of its own kind.
            pool = new ObjectPool<Enemy>(
                createFunc: () => CreateEnemy(prefab),
                actionOnGet: OnGet,
                actionOnRelease: OnRelease,
                actionOnDestroy: OnDestroyEnemy,
                collectionCheck: true,
                defaultCapacity: defaultPoolCapacity,
                maxSize: maxPoolSize);
            pools[prefab] = pool;
        }
        return pool;
    }

    private Enemy CreateEnemy(Enemy prefab)
    {
        // Parent under the manager so pooled instances live in one place in the hierarchy.
        Enemy e = Instantiate(prefab, transform);
        // Start inactive; the pool's OnGet activates it when it is handed out.
        e.gameObject.SetActive(false);
        return e;
    }

    private void OnGet(Enemy e) { e.gameObject.SetActive(true); }
    private void OnRelease(Enemy e) { e.gameObject.SetActive(false); }
    private void OnDestroyEnemy(Enemy e)
    {
        // Instances past maxPoolSize are destroyed on release instead of kept; the null check
        // covers objects already destroyed by the engine.
        if (e != null) Destroy(e.gameObject);
    }

    private void ReleaseToOrigin(Enemy e)
    {
        // Enemies not in the map are ignored, so releasing an unknown or already-released enemy
        // does nothing.
        if (poolOf.TryGetValue(e, out ObjectPool<Enemy> pool))
        {
            poolOf.Remove(e);
            pool.Release(e);
        }
    }

    /// <summary>
    /// Acquire an enemy for <paramref name="cfg"/> and place it. <paramref name="statMult"/>
    /// is the runtime rank multiplier handed to Enemy.Init; the SO is
    /// never modified.
    /// </summary>
    public Enemy Spawn(EnemyConfig cfg, Vector3 worldPos, float statMult = 1f)
    {
        if (cfg == null) return null;

        // Each type can carry its OWN rigged character model; the pool is keyed
        // on that prefab. A null ModelPrefab falls back to the base Enemy prefab
        // (how the plain Normal type reuses it).
        Enemy prefab = cfg.ModelPrefab != null ? cfg.ModelPrefab : enemyPrefab;
        // With no type prefab and no default prefab assigned, nothing spawns and callers get null.
        if (prefab == null) return null;

        ObjectPool<Enemy> pool = PoolFor(prefab);
        Enemy e = pool.Get();
        // Record the origin before Init so the enemy can always be returned to the pool it came
        // from.
        poolOf[e] = pool;
        e.transform.position = worldPos;
        // Position is set before Init, so Init sees the spawn point.
        e.Init(cfg, ctx, statMult);
        alive.Add(e);
        return e;
    }

    private void Update()
    {
        if (ctx == null) return;
        float dt = Time.deltaTime;
        // A paused game (time scale 0) freezes all enemy ticks and despawn checks.
        if (dt <= 0f) return;
        Step(dt);
    }

    private void Step(float dt)
    {
        float lightRadius = ctx.Light != null ? ctx.Light.Radius : 0f;
        // Cull past despawnRadius or past Light.Radius + despawnLightMargin,
        // whichever is larger.
        float effectiveRadius = Mathf.Max(despawnRadius, lightRadius + despawnLightMargin);
        float maxSq = effectiveRadius * effectiveRadius;

        // Reverse iteration because ReleaseAt removes the current index.
        for (int i = alive.Count - 1; i >= 0; i--)
        {
            Enemy e = alive[i];
            // Tick first so a death or move caused this frame is handled in the same frame.
            e.Tick(dt);

            if (e.IsDead)
            {
                // Only deaths publish EnemyDied; enemies culled for distance leave with no event,
                // so no ember burst and no XP.
                EventBus.Publish(new EnemyDied { Position = e.transform.position, Config = e.Config });
                ReleaseAt(i);
            }
            else if (e.PlanarPos.sqrMagnitude > maxSq)
            {
                ReleaseAt(i);
            }
        }
    }

    private void ReleaseAt(int index)
    {
        Enemy e = alive[index];
        alive.RemoveAt(index);
        ReleaseToOrigin(e);
    }

    // INeighborQuery — the only implementation. Linear scan over the alive
    // list with a 2D (XZ) squared-distance cut.
    public int QueryNeighbors(Enemy self, Vector2 planarPos, float radius, List<Enemy> buffer)
    {
        // The caller's buffer is reused; its previous contents are always discarded.
        buffer.Clear();
        float rSq = radius * radius;
        for (int i = 0; i < alive.Count; i++)
        {
            Enemy other = alive[i];
            // Reference comparison excludes the querying enemy itself; every other live enemy is
            // tested.
            if (other == self) continue;
            if ((other.PlanarPos - planarPos).sqrMagnitude < rSq) buffer.Add(other);
        }
        return buffer.Count;
    }
}
