using UnityEngine;

/// <summary>
/// The ALWAYS-ON downward light that fills the whole opened zone at full brightness, REPLACING the
/// removed pixel-art cavern background. Pairs with <see cref="FireHeroLight"/> (the radius-driven
/// fire cone on the hero) for the torch read.
///
/// The light is identity-pointed straight DOWN (local +Z aimed at world down); its OUTER cone
/// angle is re-derived every LateUpdate from the gameplay light radius and the light's live height,
/// so the cone floor exactly matches the ~6 u gameplay disc — there are no bare-floor spots
/// a hidden enemy or an unclaimed spark could hide in.
///
/// <para>
/// WHY a cone, not a point light: a point light inverse-square-attenuates to ~0 by ~2 u under a
/// medium (3500-cd) light, so the outer ring of the disc collapses to dim purple and the floor has
/// visible dark patches. Two earlier grass mitigations both regressed — cranking the intensity
/// (the abyss read as EVERYWHERE-lit) and lifting the secondary floors (the whole zone washed warm
/// grey) — because lowering the directional light to compensate also pulled the purple zone colour
/// down. The DESIGNED fill is a LIMITED cone: reach covers the disc, the angular edge confines the
/// footprint, and the abyss stays dark BY DESIGN.
/// </para>
///
/// <para>
/// The range is deliberately generous (height + gameplay radius): distance attenuation only kills
/// light past the configured range, and the URP intensity-unit setting differs between assets, so
/// the ANGLE is the single authoritative geometry: every floor point with planar distance d from
/// the cone axis, at height h, sits at ATAN(d/h) off the cone — the cone covers the gameplay disc
/// whenever the outer angle is ≥ ATAN(radius/height).
/// </para>
///
/// Pure view: reads <see cref="LightController.Radius"/> only; writes no gameplay
/// state and uses no physics (trigger domain intact).
/// </summary>
[RequireComponent(typeof(Light))]
public class ZoneLight : MonoBehaviour
{
    [Tooltip("Fraction of the gameplay radius the light cone should reach on the ground. 1 = " +
             "exactly the ring; slightly above 1 keeps the very edge lit (the outer-cone falloff " +
             "lands just PAST the ring).")]
    [SerializeField] float edgeCoverage = 1.05f;
    [Tooltip("Inner cone as a fraction of the outer cone angle. Light is full inside the inner " +
             "cone and fades to zero at the outer — closer to 1 = harder edge, lower = softer rim.")]
    [Range(0f, 1f)] [SerializeField] float innerConeFraction = 0.85f;
    [Tooltip("Extra range margin on top of the geometric slant reach, so the URP distance-window " +
             "never darkens the rim before the angular cutoff does.")]
    [SerializeField] float rangeMargin = 1.1f;

    RunContext ctx;
    Light zoneLight;

    public void Init(RunContext context)
    {
        ctx = context;
    }

    void Awake()
    {
        zoneLight = GetComponent<Light>();
        // Forced to Spot in code, so a Point light set in the Inspector is overridden.
        zoneLight.type = LightType.Spot;
        // Straight down: local +Z (the Spot forward) aimed at world down.
        transform.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
    }

    void LateUpdate()
    {
        if (ctx == null || ctx.Light == null || zoneLight == null) return;

        // Height above the ground (ground at Y=0); guard against a degenerate zero height.
        float height = Mathf.Max(0.1f, transform.position.y);
        float coverage = Mathf.Max(0f, ctx.Light.Radius * Mathf.Max(0f, edgeCoverage));
        // Half-angle subtended at the light's height by the coverage radius.
        float halfAngle = Mathf.Atan2(coverage, height) * Mathf.Rad2Deg; // radians → deg
        // Unity takes the full cone angle, so the half-angle is doubled and clamped to 1..179.
        zoneLight.spotAngle = Mathf.Clamp(halfAngle * 2f, 1f, 179f);
        zoneLight.innerSpotAngle = zoneLight.spotAngle * Mathf.Clamp01(innerConeFraction);

        // A point on the rim of the disc is at slant ≈ √(h² + r²) from the light. Generous margin
        // on top so only the angular cutoff is visible at the zone's edge.
        zoneLight.range = Mathf.Sqrt(height * height + coverage * coverage)
                          * Mathf.Max(1f, rangeMargin);
    }
}
