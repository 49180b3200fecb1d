using UnityEngine;

/// <summary>
/// "The face burns away" death effect.
///
/// Scene setup: on ONE always-active object
/// (e.g. the PersistentEventBus):
/// 1. Add a ParticleSystem configured for rising embers (Shape = Sphere with a
///    tiny radius, Start Color = additive orange/red, Gravity Modifier slightly
///    negative, Simulation Space = World so embers linger in place).
/// 2. Add this EnemyDeathVfx. Drag the ParticleSystem into it (or leave the
///    field null — it self-wires via GetComponent).
/// The EnemyManager publishes EnemyDied for every dead enemy, so this component
/// alone turns it into a burst.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class EnemyDeathVfx : MonoBehaviour
{
    [Header("Wiring (auto-found if left empty)")]
    [SerializeField] private ParticleSystem ps;

    [Header("Burst")]
    [Tooltip("Ember count for a SizeScale-1 enemy; bigger types burst proportionally more.")]
    [SerializeField] private int burstPerUnitScale = 22;

    [Tooltip("Embers spawn inside this radius around the body centre (× the type's SizeScale).")]
    [SerializeField] private float burstRadius = 0.45f;

    [Tooltip("Upward ember speed range — the 'burning away' rise.")]
    [SerializeField] private float riseSpeedMin = 1.2f;
    [SerializeField] private float riseSpeedMax = 2.6f;

    [Tooltip("Max sideways drift so the plume spreads instead of forming a column.")]
    [SerializeField] private float driftSpeed = 1.1f;

    [Header("Colour")]
    [Tooltip("Fire tone the type tint is mixed toward — keeps every burst reading as 'burning'.")]
    [SerializeField] private Color emberColor = new Color(1f, 0.55f, 0.15f, 1f);

    [Tooltip("0 = pure type tint, 1 = pure fire. Randomised ±0.25 per ember for a lively mix.")]
    [Range(0f, 1f), SerializeField] private float emberMix = 0.55f;

    private void Awake()
    {
        // RequireComponent guarantees a ParticleSystem on this object, so the fallback always
        // finds one unless it is removed at runtime.
        if (ps == null) ps = GetComponent<ParticleSystem>();
    }

    private void OnEnable()
    {
        // Subscription is paired with OnDisable, so a disabled object gets no bursts and never
        // leaves a stale handler behind.
        EventBus.Subscribe<EnemyDied>(OnEnemyDied);
    }

    private void OnDisable()
    {
        EventBus.Unsubscribe<EnemyDied>(OnEnemyDied);
    }

    private void OnEnemyDied(EnemyDied e)
    {
        // Ignore the event rather than throw if no particle system is wired.
        if (ps == null) return;

        // A death published without a config still bursts at unit scale in white.
        float scale = e.Config != null ? e.Config.SizeScale : 1f;
        Color baseColor = e.Config != null ? e.Config.Tint : Color.white;

        // Ember count scales with body size but never falls below 8; e.g. 22 × 0.8 = 17.6 rounds
        // to 18, and 22 × 0.3 = 6.6 would give 7, raised to 8.
        int count = Mathf.Max(8, Mathf.RoundToInt(burstPerUnitScale * scale));
        // Lift the origin to roughly mid-body, half the type's scale above the death position.
        Vector3 origin = e.Position + Vector3.up * (0.5f * scale);

        var emit = default(ParticleSystem.EmitParams);
        for (int i = 0; i < count; i++)
        {
            // Spawn anywhere in a sphere around the body centre.
            Vector3 offset = Random.insideUnitSphere * (burstRadius * scale);
            emit.position = origin + offset;

            // Drift radially outward (planar) + a strong upward rise.
            Vector3 planar = new Vector3(offset.x, 0f, offset.z);
            // An offset straight above or below the centre has no planar direction; skip
            // normalising so a zero vector stays zero instead of becoming NaN.
            if (planar.sqrMagnitude > 1e-6f) planar.Normalize();
            // Drift speed is random in [0, driftSpeed] along the outward direction; the rise is
            // always upward.
            emit.velocity = planar * (driftSpeed * Random.value)
                          + Vector3.up * Random.Range(riseSpeedMin, riseSpeedMax);

            // Mix the type tint toward fire, with per-ember jitter.
            float mix = Mathf.Clamp01(emberMix + Random.Range(-0.25f, 0.25f));
            // With the default mix 0.55 ± 0.25, each ember sits between 30% and 80% of the way
            // from the type tint to the fire colour.
            emit.startColor = Color.Lerp(baseColor, emberColor, mix);

            // Emit one particle at a time so each gets its own position, velocity and colour from
            // the reused EmitParams.
            ps.Emit(emit, 1);
        }
    }
}
