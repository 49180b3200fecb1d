using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The shared grunt shell every enemy type wears: one planar
/// chaser, MASS-based SOFT separation, one contact hit per interval
/// while in range. Types differ ONLY by EnemyConfig values — speed/HP/damage/mass/
/// size/tint.
///
/// Distances are PLANAR (XZ). BODY-RADIUS CONTACT + ARRIVAL SETTLE — each enemy
/// carries a planar body radius (scaled by the config's SizeScale); homing ramps down
/// over the band just outside the contact ring, so they ring up around the hero's body
/// while separation spreads them.
/// </summary>
public class Enemy : MonoBehaviour
{
    // Shared scratch buffer for neighbour queries.
    static readonly List<Enemy> neighborBuffer = new List<Enemy>(32);

    [Header("Body (2D, XZ)")]
    [Tooltip("Planar body radius AT UNIT SCALE — multiplied by the config's SizeScale at " +
             "Init to get the effective radius, so bigger types (tanks) automatically " +
             "space and hit from farther out.")]
    [SerializeField] float bodyRadius = 0.5f;

    [Tooltip("The hero's body radius, so enemies ring up around the hero instead of " +
             "piling on its centre. OVERRIDDEN at Init by the hero's CapsuleCollider " +
             "radius (the visual capsule is the single source of truth for the hero's " +
             "footprint); this value is only the fallback if no collider exists.")]
    [SerializeField] float heroBodyRadius = 0.5f;

    [Header("Separation (soft)")]
    [Tooltip("Neighbours within this planar radius are considered for separation, AT UNIT " +
             "SCALE. The effective query radius grows with the body (see Tick) — a fixed " +
             "radius smaller than two bodies' desired spacing would blind big enemies to " +
             "the very neighbours they overlap.")]
    [SerializeField] float separationRadius = 1f;

    [Tooltip("Strength of the soft separation push (units/sec at full overlap). Smoothed by dt.")]
    [SerializeField] float separationStrength = 3f;

    [Tooltip("Caps the raw separation push so it never overpowers homing — keeps the ring jitter-free.")]
    [SerializeField] float maxSeparationPush = 1f;

    [Header("Arrival")]
    [Tooltip("Over this band just outside the contact ring, homing ramps from full speed " +
             "down to 0 so enemies settle into a ring around the hero instead of " +
             "pressing into its centre.")]
    [SerializeField] float arriveBand = 0.5f;

    [Header("Look")]
    [Tooltip("How strongly the type tint colours the body (0 = raw texture, 1 = old fully-tinted look). The " +
             "textured model is dark — a full-strength dark tint crushes all texture detail.")]
    [SerializeField] float tintStrength = 0.45f;

    [Tooltip("Emission brightness for the type glow. The material's emission map is the body " +
             "texture, so the glow carries the texture detail instead of painting a flat silhouette.")]
    [SerializeField] float emissionStrength = 1.1f;

    static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
    static readonly int EmissionColorId = Shader.PropertyToID("_EmissionColor");

    RunContext ctx;
    INeighborQuery neighbors;
    Transform heroTf;
    HeroHealth heroHealth;
    Renderer bodyRenderer;
    static MaterialPropertyBlock mpb;

    public event Action Attacked;

    EnemyConfig config;
    float speed;
    float contactDamage;
    float attackTimer;
    float pendingHitDamage;
    float currentHP;
    float maxHP;
    float radius;                        // EFFECTIVE body radius (bodyRadius × SizeScale)
    float mass;
    Color typeTint = Color.white;
    float reflectFlashTimer;
    float reflectFlashPower;

    [Header("Reflect VFX")]
    [Tooltip("Short flash colour when Reflect throws damage back at this enemy.")]
    [SerializeField] Color reflectFlashColor = new Color(0.55f, 0.9f, 1f, 1f);
    [Tooltip("Seconds the enemy stays lit after a reflected hit.")]
    [SerializeField] float reflectFlashDuration = 0.28f;
    [Tooltip("Emission multiplier used at the peak of the reflect flash.")]
    [SerializeField] float reflectFlashEmissionBoost = 3.6f;

    [Header("Contact damage")]
    [Tooltip("Extra slack added to (bodyRadius + heroBodyRadius) so the ring distance still deals contact damage.")]
    [SerializeField] float contactPadding = 0.15f;

    [Tooltip("Seconds between DISCRETE contact hits. Hit damage = ContactDamage × this " +
             "interval, so the average DPS is unchanged vs the old per-frame DoT — but each hit " +
             "is a real event the hero can parry/counter/reflect.")]
    [SerializeField] float attackInterval = 0.8f;

    [Tooltip("Seconds from the lunge ANIMATION START to the moment the contact hit lands, so the " +
             "damage coincides with the MIDDLE of the lunge instead of its first frame (≈ half the " +
             "attack clip). 0 = hit on the same frame the animation starts (old behaviour).")]
    [SerializeField] float hitDelay = 0.3f;

    float pendingHitTimer = -1f;   // < 0 = no hit pending; ≥ 0 = counting down to the lunge-middle hit

    void Awake()
    {
        bodyRenderer = GetComponentInChildren<Renderer>();
    }

    public EnemyConfig Config => config;

    public void Init(EnemyConfig cfg, RunContext context, float statMult = 1f)
    {
        config = cfg;
        ctx = context;
        neighbors = context.Enemies;
        heroTf = context.Hero;
        heroHealth = context.Health;

        // Enemies ring up against the hero's ACTUAL body, so use the visual
        // capsule's radius (times the hero's lossy XZ scale) as the hero body
        // radius. Fallback (no collider, or no hero): keep the serialized
        // heroBodyRadius.
        if (heroTf != null)
        {
            var cap = heroTf.GetComponent<CapsuleCollider>();
            if (cap != null)
            {
                Vector3 s = heroTf.lossyScale;
                // The larger planar scale axis is used, so a hero scaled non-uniformly still keeps
                // enemies outside its widest side.
                heroBodyRadius = cap.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
            }
        }
        speed = cfg.Speed;
        contactDamage = cfg.ContactDamage * statMult;
        // The first contact hit comes after 40% of the interval (0.32 s by default), not a full
        // interval.
        attackTimer = attackInterval * 0.4f; // first hit lands early in the contact
        // Clears any hit that was still pending when a pooled enemy was reused.
        pendingHitTimer = -1f;                   // no hit queued for a fresh/pooled enemy
        currentHP = cfg.MaxHP * statMult;
        // Floored at 0.01 so the ratio of reflected damage to max HP never divides by zero.
        maxHP = Mathf.Max(0.01f, currentHP);
        mass = Mathf.Max(0.01f, cfg.Mass);
        radius = bodyRadius * cfg.SizeScale;
        reflectFlashTimer = 0f;
        reflectFlashPower = 0f;
        transform.localScale = Vector3.one * cfg.SizeScale;
        ApplyTint(cfg.Tint);
    }

    void ApplyTint(Color tint)
    {
        typeTint = tint;
        ApplyBodyVisual(0f);
    }

    /// <summary>
    /// flash runs from 0 to 1 and is scaled by reflectFlashPower. One property block is shared by
    /// every enemy and reloaded from this renderer before each write.
    /// </summary>
    void ApplyBodyVisual(float flash)
    {
        if (bodyRenderer == null) return;
        if (mpb == null) mpb = new MaterialPropertyBlock();
        float power = Mathf.Clamp01(flash * reflectFlashPower);
        Color texturedTint = Color.Lerp(Color.white, typeTint, tintStrength);
        Color flashedTint = Color.Lerp(texturedTint, reflectFlashColor, 0.85f);
        Color emission = Color.Lerp(typeTint * emissionStrength,
                                    reflectFlashColor * reflectFlashEmissionBoost,
                                    power);
        bodyRenderer.GetPropertyBlock(mpb);
        mpb.SetColor(BaseColorId, Color.Lerp(texturedTint, flashedTint, power));
        mpb.SetColor(EmissionColorId, emission);
        bodyRenderer.SetPropertyBlock(mpb);
    }

    public void TakeDamage(float amount)
    {
        if (amount <= 0f) return;
        currentHP = Mathf.Max(0f, currentHP - amount);
        // Announce the damage dealt. An enemy dying to this very hit is not
        // "hurt" — it gets no hurt voice.
        EventBus.Publish(new HeroDealtDamage { Amount = amount });
        // Damage is published even when this hit kills the enemy; only the hurt sound is skipped.
        if (!IsDead) AudioManager.EnemyHurt();
    }

    public bool IsDead => currentHP <= 0f;

    /// <summary>Effective planar body radius (SizeScale applied).</summary>
    public float BodyRadius => radius;

    public float Mass => mass;

    public void PlayReflectVfx(float reflectedDamage)
    {
        if (reflectedDamage <= 0f) return;
        float pct = Mathf.Clamp01(reflectedDamage / maxHP);
        float duration = Mathf.Max(0.01f, reflectFlashDuration);
        // Overlapping reflects keep the stronger flash and the longer timer. Example: 20% of max
        // HP gives a power of 0.55 + 0.28 = 0.83.
        reflectFlashPower = Mathf.Max(reflectFlashPower, Mathf.Clamp01(0.55f + pct * 1.4f));
        reflectFlashTimer = Mathf.Max(reflectFlashTimer, duration);
        ApplyBodyVisual(1f);
        float sizeScale = config != null ? config.SizeScale : 1f;
        ReflectSparkVfx.Emit(transform.position, radius, sizeScale, typeTint, pct);
    }

    /// <summary>Planar position — everything in the game runs on XZ; the node's Y is the model's height.</summary>
    public Vector2 PlanarPos => new Vector2(transform.position.x, transform.position.z);

    public void Tick(float dt)
    {
        if (ctx == null) return;
        TickReflectFlash(dt);

        Vector2 myPos = PlanarPos;
        Vector2 heroPos = heroTf != null
            ? new Vector2(heroTf.position.x, heroTf.position.z)
            : myPos;
        Vector2 toHero = heroPos - myPos;
        float centreDist = toHero.magnitude;

        // Body-contact standoff: ring up at hero.bodyRadius + own radius, press
        // the contact trigger at that distance + padding (both radii so any
        // type's config shifts them automatically).
        Vector2 vel = Vector2.zero;
        if (centreDist > 1e-6f)
        {
            float ringDist = radius + heroBodyRadius;
            // Linear ramp across the band. Halfway through the band the enemy moves at half speed,
            // and it stops at the contact ring.
            float proximity = arriveBand > 0f
                ? Mathf.Clamp01((centreDist - ringDist) / arriveBand)
                : 1f;
            vel = (toHero / centreDist) * (speed * proximity);
        }
        vel += ComputeSeparation(myPos, heroPos);

        Vector2 newPos = myPos + vel * dt;
        Vector3 p = transform.position;
        transform.position = new Vector3(newPos.x, p.y, newPos.y);

        // Face the hero. LookRotation(fwd, Vector3.up) is XZ-natural — no 2D trick needed.
        if (centreDist > 0.0001f)
        {
            transform.rotation = Quaternion.LookRotation(new Vector3(toHero.x, 0f, toHero.y), Vector3.up);
        }

        // The padding grows with body size. For radius 1 it is max(0.15, 0.35) = 0.35, so big
        // types hit from farther out.
        float contactRangeXZ = radius + heroBodyRadius + Mathf.Max(contactPadding, radius * 0.35f);
        // Uses the position after this frame's move.
        bool inContact = heroHealth != null && (heroPos - newPos).sqrMagnitude <= contactRangeXZ * contactRangeXZ;

        // Discrete contact: while in contact, tick attackTimer DOWN every frame and deal a real
        // TakeHit each time it wraps — TakeHit's own invulnerability window decides whether the hit
        // actually lands. The per-hit damage is ContactDamage × attackInterval, so the average DPS
        // matches the old per-frame accumulator.
        if (inContact)
        {
            attackTimer -= dt;
            if (attackTimer <= 0f)
            {
                // The lunge begins NOW (its animation plays from this frame); with hitDelay == 0 the
                // damage lands right here too.
                Attacked?.Invoke();
                // Example: contact damage 10 × 0.8 s gives a hit of 8, which averages to 10 per
                // second.
                float hit = attackInterval > 0f ? contactDamage * attackInterval : contactDamage;
                if (hitDelay > 0f)
                {
                    // A new wrap before an earlier pending hit lands replaces it.
                    pendingHitTimer = hitDelay;
                    pendingHitDamage = hit;
                }
                else
                {
                    heroHealth.TakeHit(hit, this);
                }
                // Resets only when a hit is taken. Leaving contact keeps the remaining time, so
                // re-entering does not restart the countdown.
                attackTimer = Mathf.Max(0.01f, attackInterval);
            }
        }

        // Lunge-middle hit: counts down from the wrap (set above, so the hit lands hitDelay after the
        // animation starts) and still TICKS while out of contact — a pending hit lands even if the
        // enemy inches out of body range mid-lunge.
        if (pendingHitTimer >= 0f)
        {
            pendingHitTimer -= dt;
            if (pendingHitTimer <= 0f)
            {
                pendingHitTimer = -1f;
                if (heroHealth != null) heroHealth.TakeHit(pendingHitDamage, this);
            }
        }
    }

    Vector2 ComputeSeparation(Vector2 myPos, Vector2 heroPos)
    {
        Vector2 sep = Vector2.zero;
        // The query radius grows with size. A radius of 1 gives max(1, 2.2) = 2.2, wide enough to
        // see same-size overlapping neighbours.
        float queryRadius = Mathf.Max(separationRadius, radius * 2.2f);
        int neighborCount = neighbors != null
            ? neighbors.QueryNeighbors(this, myPos, queryRadius, neighborBuffer)
            : 0;
        for (int n = 0; n < neighborCount; n++)
        {
            Enemy other = neighborBuffer[n];
            Vector2 away = myPos - other.PlanarPos;
            float dist = away.magnitude;
            // Touching/overlapping enemies (sum of effective radii — each scaled by its own type's
            // SizeScale) push off, scaled by MASS and penetration depth.
            float combined = radius + other.BodyRadius;
            // Exactly coincident enemies are skipped because they have no direction to push apart
            // in.
            if (dist < combined && dist > 0.0001f)
            {
                // Heavier pushes lighter: 2m/(mine+theirs) is 1.0 when equal, >1 when the neighbour is heavier.
                float massWeight = 2f * other.Mass / (mass + other.Mass);
                float penetration = (combined - dist) / combined;
                sep += (away / dist) * (penetration * massWeight);
            }
        }

        // Also separate from the hero — we ring up around its body ((myR + heroR) - dist).
        Vector2 awayFromHero = myPos - heroPos;
        float dh = awayFromHero.magnitude;
        float heroCombined = radius + heroBodyRadius;
        if (dh < heroCombined && dh > 0.0001f)
        {
            sep += (awayFromHero / dh) * ((heroCombined - dh) / heroCombined);
        }

        // In a tight pack the summed push can grow large, which (unbounded) would fling a cluster
        // member off the hero's body. Cap the raw push BEFORE the strength scaling so no one member
        // overpowers homing.
        if (sep.sqrMagnitude > maxSeparationPush * maxSeparationPush)
            sep = sep.normalized * maxSeparationPush;

        return sep * separationStrength;
    }

    void TickReflectFlash(float dt)
    {
        if (reflectFlashTimer <= 0f) return;
        reflectFlashTimer -= dt;
        if (reflectFlashTimer <= 0f)
        {
            reflectFlashTimer = 0f;
            reflectFlashPower = 0f;
            ApplyBodyVisual(0f);
            return;
        }
        // Quadratic fade: halfway through the flash the intensity is 0.25.
        float t = reflectFlashTimer / Mathf.Max(0.01f, reflectFlashDuration);
        ApplyBodyVisual(t * t);
    }
}
