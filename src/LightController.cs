using UnityEngine;

/// <summary>
/// The campfire's light radius. Radius is the SOURCE OF TRUTH for "how safe is the player"; the
/// visual Light.range is purely cosmetic and follows it.
///
/// The radius follows the tide: it decays proportionally while a wave is on, regrows (capped at
/// the authored radius) during a rest, holds still during the opening beat, and flares whenever
/// a wave is cleared (via EventBus).
///
/// Radius is NEVER derived from Light.range; the visual is fed from Radius on Update.
/// </summary>
[RequireComponent(typeof(Light))]
public class LightController : MonoBehaviour
{
    // ------ Tuning ------
    [Header("Visual")]
    [Tooltip("The point light whose range is driven by 'radius'. Auto-found if left empty. This is the warm fire glow at the base; the even zone illumination comes from the overhead ZoneLight.")]
    [SerializeField] private Light visualLight;

    // ------ State ------
    private RunContext ctx;
    private System.Action<WaveRestStarted> onWaveRest;

    // The authored circle the light breathes between — captured ONCE so a regrow can never
    // out-grow what level design intended (only the REST recovery is capped here).
    private float initialRadius;
    private float initialDecay;
    private bool capturedInitial;

    /// <summary>The light radius. GAMEPLAY-FACING — every system asks this, never Light.range.</summary>
    public float Radius
    {
        get => radius;
        set => radius = value;
    }

    /// <summary>
    /// How far the lit ground ACTUALLY reaches — NOT the same as Radius. A Unity point light fades
    /// to near-zero well before its range edge, so the disc the player SEES ends inside the
    /// authored radius. Gameplay still keys off the full Radius.
    /// </summary>
    public float VisibleRadius => radius * litRadiusFraction;

    public float DecayPerSecond
    {
        get => decayPerSecond;
        set => decayPerSecond = value;
    }

    /// <summary>Wires shared run state in, resets the radius and decay to their authored values,
    /// puts the tide on Holding and hooks the wave-clear flare.</summary>
    public void Init(RunContext context)
    {
        ctx = context;
        CaptureInitial();
        // The radius is reset to the authored values captured on first Awake or Init, so a second
        // Init restores the starting circle, not whatever the previous run ended on.
        radius = initialRadius;
        decayPerSecond = initialDecay;
        tidePhase = TidePhase.Holding;
        // Dropping any earlier handler first means a repeated Init leaves exactly one
        // subscription, so a single wave clear never flares twice.
        UnsubscribeBus();
        onWaveRest = OnWaveCleared;
        EventBus.Subscribe(onWaveRest);
    }

    private void OnDestroy() => UnsubscribeBus();

    private void UnsubscribeBus()
    {
        if (onWaveRest != null)
        {
            EventBus.Unsubscribe(onWaveRest);
            onWaveRest = null;
        }
    }

    /// <summary>
    /// Wave cleared → the campfire flares with the victory, a LARGER prize for each successive
    /// (stronger) wave: Δradius = wavePercent × radius × (1 + growthPerWave × (waveNumber − 1)).
    /// Additive growth (wave 1 = base, wave 2 = +growth, wave 3 = +2×growth …) — a soft,
    /// predictable ramp rather than compounding runaway. 0% disables the flare.
    /// </summary>
    private void OnWaveCleared(WaveRestStarted evt)
    {
        if (waveClearLightPercent <= 0f) return;
        // evt.Number is the wave entering its rest — i.e. the wave that was just cleared, so
        // wave 1 → factor 1 → base bonus.
        float waveFactor = 1f + Mathf.Max(0f, waveClearLightGrowthPerWave) * Mathf.Max(0, evt.Number - 1);
        // Worked example: radius 5, percent 0.06, growth 0.1, wave 3 gives a factor of 1.2 and a
        // gain of 5 × 0.06 × 1.2 = 0.36, so the radius becomes 5.36. The flare applies in any tide
        // phase and is not capped at the authored radius.
        radius += waveClearLightPercent * radius * waveFactor;   // the gift, scaled by the wave number
    }

    // ------ Lifecycle ------
    private void Awake()
    {
        if (visualLight == null) visualLight = GetComponent<Light>();
        // This is captured in Awake as well, so a controller that never receives Init still
        // regrows toward its inspector radius.
        CaptureInitial();
    }

    private void CaptureInitial()
    {
        // Init may run before or after Awake. Whichever call comes first records the inspector
        // values, and later calls must not capture a radius that has already decayed or flared.
        if (capturedInitial) return;        // first captured values win — don't recapture later
        initialRadius = radius;
        initialDecay = decayPerSecond;
        capturedInitial = true;
    }

    /// <summary>Which way the tide currently runs. HOLDING is the opening beat — the fire waits,
    /// the run begins on a lit table rather than a dying ember.</summary>
    public enum TidePhase
    {
        Decaying,    // a wave: darkness ADVANCES — the fire burns down
        Holding,     // the fire waits, at the arena's starting strength
        Regrowing,   // a rest: the fire recovers between waves
    }

    private TidePhase tidePhase;

    /// <summary>The tide just turned — a wave (decay), a hold, or a rest (regrow).</summary>
    public void SetTidePhase(TidePhase phase) => tidePhase = phase;

    public TidePhase CurrentTidePhase => tidePhase;

    /// <summary>The campfire's wick is renewable: 'perSecond' relights it (capped at the authored
    /// starting radius) while the dark is receding — between waves, the quiet that lets you catch
    /// your breath. 0 = off (radius just holds still).</summary>
    public void ConfigureRestRegrow(float perSecond) => restRegrowPerSecond = Mathf.Max(0f, perSecond);

    /// <summary>On-ground query: is a world position inside the firelit circle (the planar — XZ —
    /// distance from the campfire to 'worldPos' is within the VISIBLE lit radius)? Measured in the
    /// ground plane, so a tall prop can't clear its own base and "light itself".
    /// </summary>
    public bool IsLit(Vector3 worldPos)
    {
        float dx = worldPos.x - transform.position.x;
        float dz = worldPos.z - transform.position.z;
        float vis = VisibleRadius;
        // The strict comparison puts a point exactly on the edge in the dark. Comparing squared
        // distances avoids a square root. With radius 5 and fraction 0.72, the lit disc ends at
        // 3.6.
        return dx * dx + dz * dz < vis * vis;
    }

    private void Update() => Step(Time.deltaTime);

    // The per-frame radius update.
    private void Step(float dt)
    {
        switch (tidePhase)
        {
            case TidePhase.Decaying:
                // A wave is on: the darkness ADVANCES — fire consumes itself, PROPORTIONAL to the
                // current radius. A big fire burns fuel faster, so income can't compound the
                // circle upward, and a small fire dims gently instead of blinking out.
                radius = Mathf.Max(0f, radius - decayPerSecond * radius * dt);
                break;
            case TidePhase.Regrowing:
                // A rest: self-relight, capped at the authored circle, so the regrow never
                // overgrows the run's intended light budget.
                if (radius < initialRadius)
                    radius = Mathf.Min(initialRadius, radius + restRegrowPerSecond * dt);
                break;
            // Holding: the opening beat — the circle keeps its authored size.
        }
        // The visual always follows the full Radius, not VisibleRadius. This holds in every phase,
        // including Holding, so a direct write to Radius still shows up next frame.
        if (visualLight != null) visualLight.range = radius;
    }

    // ------ Light = number ------
    [Header("Light = number")]
    [Tooltip("The lit radius in 2D units. Source of truth — visual Light.range follows this.")]
    [SerializeField] private float radius = 5f;

    // ------ Decay ------
    [Header("Decay")]
    [Tooltip("FRACTION of the CURRENT radius lost per second while the darkness is ADVANCING (a wave) — " +
             "0.04 = 4%/s. Proportional on purpose: a big fire burns fuel faster, so kill-spark " +
             "income can't compound the circle into the stratosphere, and a small fire fades " +
             "gently instead of snapping to zero. The no-chest equilibrium sits low; fuel runs " +
             "are what push above it.")]
    [SerializeField] private float decayPerSecond = 0.04f;

    // ------ Tide: wave / rest breathing ------
    [Header("Tide — breathing cycle (wave = advance, rest = recede)")]
    [Tooltip("While the darkness is RECEDING (the rest window between waves) the radius does NOT decay " +
             "and instead recovers at this rate — the campfire catches its breath after the field is " +
             "cleared. Capped at the authored starting radius so the rest only reclaims lost ground, never " +
             "overgrows (fuel collects can still push past it). 0 = rest just halts decay with no recovery.")]
    [SerializeField] private float restRegrowPerSecond = 0.18f;

    [Header("Wave-clear reward — a stronger wave feeds the fire more")]
    [Tooltip("On CLEARING a wave the campfire flares: its radius gains this FRACTION of the current " +
             "radius. 0 disables the wave-clear light gift.")]
    [SerializeField] private float waveClearLightPercent = 0.06f;
    [Tooltip("Each successive (stronger) wave's flare is this much LARGER — 0.1 = +10% per wave " +
             "(wave 1 = base, wave 2 = base×1.1, wave 3 = base×1.2, …), so surviving a harder wave is worth more light.")]
    [SerializeField] private float waveClearLightGrowthPerWave = 0.1f;

    [Tooltip("Fraction of 'radius' that actually READS as lit ground. A point light fades to near-zero " +
             "before it reaches its range, so the visibly-lit disc is smaller than the radius — the gap " +
             "grows on a big circle. The boundary ring and the darkness haze sit at radius × this so the " +
             "visible EDGE lands on the visible light, not the invisible outer range. 1 = the old " +
             "behaviour (edge at the full radius). Purely cosmetic — the gameplay lit test uses radius.")]
    [SerializeField, Range(0.3f, 1f)] private float litRadiusFraction = 0.72f;
}
