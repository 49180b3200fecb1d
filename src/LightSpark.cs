using UnityEngine;

/// <summary>
/// One FLOOR spark. Its value decays proportionally toward zero over its lifetime, and the mesh,
/// tint, emission and its own point light all shrink and dim in lock-step with that value. Once
/// the hero comes within the magnet radius the spark chases the hero; within the pickup radius
/// it reads as collected.
/// </summary>
public class LightSpark : MonoBehaviour
{
    /// <summary>The outcome of one Tick.</summary>
    public enum TickResult
    {
        Alive,
        Faded,
        Collected,
    }

    // The mesh's BASE-tint and EMISSION property ids — cached once at class load so ApplyVisual
    // (called every tick, for every spark) doesn't re-hash the same two strings each frame.
    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
    private static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");

    // Smallest fraction of the base scale (and of the glow's full range) a decaying spark shrinks to.
    private const float ScaleMin = 0.4f;

    private float fullValue;        // the value at full charge
    private float lifetime;
    private float age;
    private float baseScale;        // remembered at Init, so decay scales it back down from here
    private bool attracting;
    private Color baseColor;        // tint the visual fades from (at full charge)
    private Color emissionColor;    // glow colour; ApplyVisual fades its intensity with the value too
    private MeshRenderer rend;
    private MaterialPropertyBlock mpb;
    private Light glow;             // per-spark point light
    private ParticleSystem fire;    // per-spark fire particles, restarted on every Init

    /// <summary>Where this spark now stands, ground-plane only.</summary>
    public Vector2 PlanarPos => new Vector2(transform.position.x, transform.position.z);

    /// <summary>The spark's CURRENT value. Starts at the authored 'fullValue' and decays
    /// proportionally toward zero over its lifetime. Clamped at 0 so an overshoot past
    /// 'lifetime' doesn't read as a negative value.</summary>
    public float CurrentValue => Mathf.Max(0f, fullValue * (1f - age / lifetime));

    /// <summary>Binds the mesh renderer, the spark's own point light, its fire particles and the
    /// glow's full-charge range and intensity.</summary>
    public void Bind(MeshRenderer renderer, Light glowLight, ParticleSystem fireParticles, float fullRange, float fullIntensity)
    {
        rend = renderer;
        glow = glowLight;
        fire = fireParticles;
        lightFullRange = Mathf.Max(0f, fullRange);
        lightFullIntensity = Mathf.Max(0f, fullIntensity);
    }
    private float lightFullRange;
    private float lightFullIntensity;

    /// <summary>Arms the spark at 'pos' with its full value, lifetime, scale and colours, and
    /// restarts its glow and fire at full charge.</summary>
    public void Init(Vector3 pos, float value, float life, float scale, Color tint, Color emission)
    {
        transform.position = pos;
        fullValue = Mathf.Max(0f, value);
        // The 0.01 floor keeps CurrentValue from dividing by zero when a lifetime of 0 or less is
        // passed in.
        lifetime = Mathf.Max(0.01f, life);
        age = 0f;
        baseScale = scale;
        attracting = false;
        baseColor = tint;
        emissionColor = emission;
        if (rend == null)
        {
            // No renderer bound — grab it off a descendant.
            rend = GetComponentInChildren<MeshRenderer>(true);
        }
        if (mpb == null) mpb = new MaterialPropertyBlock();
        transform.localScale = Vector3.one * baseScale;      // a pooled spark may carry a faded scale
        ApplyVisual(1f);                                     // full charge, on arming
        if (glow != null)
        {
            glow.color = tint;
            glow.range = lightFullRange;
            glow.intensity = lightFullIntensity;
        }
        if (fire != null)
        {
            // Clearing before Play means a pooled spark doesn't carry leftover particles from its
            // previous life into the new position.
            fire.Clear(true);
            fire.Play(true);
        }
    }

    /// <summary>Advances this spark one step: ages it, chases the hero once the hero is within
    /// 'magnetRadius', and decides its fate. Returns:
    ///   .Alive     — value remains
    ///   .Faded     — value hit zero; the caller despawns it.
    ///   .Collected — within pickup radius of the hero.</summary>
    public TickResult Tick(float dt, Vector2 heroPos, float magnetRadius, float magnetSpeed, float pickupRadius)
    {
        age += dt;
        float remaining = CurrentValue;
        // Fading is checked before any movement or pickup, so a spark whose value has reached zero
        // can never be collected, even if it sits on the hero.
        if (remaining <= 0f) return TickResult.Faded;

        Vector2 pos = PlanarPos;
        float dist = (heroPos - pos).magnitude;
        // Once the spark is latched on, it stays in pursuit even if the hero moves back out past
        // magnetRadius. Only Init clears the latch.
        if (dist <= magnetRadius) attracting = true;

        // The distance floor avoids dividing by a near-zero length when the spark is already on
        // the hero.
        if (attracting && dist > 0.0001f)
        {
            // One step toward the hero's CURRENT planar position each call (the hero moves
            // between calls — a chase, not a single straight line). When the step would carry
            // the spark past the hero, it lands on the hero exactly.
            float step = magnetSpeed * dt;
            Vector2 next = step >= dist ? heroPos : pos + (heroPos - pos) / dist * step;
            Vector3 p = transform.position;
            transform.position = new Vector3(next.x, p.y, next.y);
            // Pickup is tested against the distance after this frame's move, so a spark can be
            // collected on the same tick it closes in.
            dist = (heroPos - next).magnitude;
        }

        if (dist <= pickupRadius) return TickResult.Collected;

        // fullValue is greater than 0 here, because a zero fullValue makes remaining 0 and returns
        // Faded earlier. So t lies in (0, 1].
        float t = remaining / fullValue;
        // Example: t = 0.5 gives a scale factor of 0.7. Size never drops below 40% of baseScale,
        // while colour and intensity fade linearly all the way to zero.
        float scaleT = Mathf.Lerp(ScaleMin, 1f, t);
        transform.localScale = Vector3.one * (baseScale * scaleT);
        ApplyVisual(t);
        // The glow decays IN LOCK-STEP with value, exactly like the mesh. Range drops to
        // ScaleMin × full at worst (same floor as the mesh shrink) so it stays a disc on the ground.
        if (glow != null)
        {
            glow.range = lightFullRange * scaleT;
            glow.intensity = lightFullIntensity * t;
        }
        return TickResult.Alive;
    }

    /// <summary>Fades the BASE tint AND the EMISSION together by 't' (0..1) via a property block
    /// — the visual dims as the spark decays. Scaling by t drops brightness without flipping
    /// the hue.</summary>
    private void ApplyVisual(float t)
    {
        if (rend == null) return;
        // The existing block is read back first, so other per-renderer overrides survive. Only
        // these two colours are replaced.
        rend.GetPropertyBlock(mpb);
        mpb.SetColor(BaseColorId, baseColor * t);    // "_BaseColor" is URP Lit's colour property
        mpb.SetColor(EmissionId, emissionColor * t);
        rend.SetPropertyBlock(mpb);
    }
}
