using UnityEngine;

/// <summary>
/// The light boundary made visible: a thin overlay circle at the effective
/// VisibleRadius, recolored by the traffic light. Drawn with a LineRenderer
/// (unit circle built once, scaled per frame).
/// </summary>
[ExecuteAlways]
[RequireComponent(typeof(LineRenderer))]
public class BoundaryRing : MonoBehaviour
{
    [Header("Shape")]
    [Tooltip("Number of segments around the circle. Higher = smoother, more verts.")]
    [SerializeField] private int segments = 72;

    [Tooltip("Constant world-space thickness of the ring line.")]
    [SerializeField] private float lineWidth = 0.08f;

    [Tooltip("Small lift above the ground (Y) so the line doesn't z-fight the plane.")]
    [SerializeField] private float groundLift = 0.02f;

    private RunContext ctx;
    private LineRenderer line;

    /// <summary>The ring reads the live radius every frame.</summary>
    public void Init(RunContext context)
    {
        // With no context or light, LateUpdate leaves the ring as it is.
        ctx = context;
    }

    private void Awake()
    {
        line = GetComponent<LineRenderer>();
        BuildUnitCircle();
    }

    private void BuildUnitCircle()
    {
        // Local space lets transform scale set the radius without rewriting any points.
        line.useWorldSpace = false;      // circle lives in this transform's local space
        line.loop = true;                // seamless closed hoop
        line.widthMultiplier = lineWidth;
        // Without corner or cap vertices, the line stays a plain segment strip.
        line.numCornerVertices = 0;
        line.numCapVertices = 0;
        line.alignment = LineAlignment.View;
        line.textureMode = LineTextureMode.Stretch;
        line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        line.receiveShadows = false;

        // A simple shader with per-vertex color so we tint via
        // line.startColor/endColor rather than material color.
        if (line.sharedMaterial == null)
        {
            Shader s = Shader.Find("Sprites/Default");
            if (s != null)
                line.material = new Material(s);
        }

        // At least three points, so even a bad segments value draws a closed shape; 72 gives a
        // 5-degree step.
        int count = Mathf.Max(3, segments);
        line.positionCount = count;
        for (int i = 0; i < count; i++)
        {
            // Step i lies at angle i/count of a full turn; i = count is not added, since loop
            // closes the hoop.
            float a = (i / (float)count) * Mathf.PI * 2f;
            line.SetPosition(i, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)));
        }
    }

    private void LateUpdate()
    {
        if (ctx == null || ctx.Light == null)
            return;

        // Scale the unit circle to the light's live VisibleRadius.
        float r = ctx.Light.VisibleRadius;
        // Y scale stays 1 so the flat circle and its lift are not stretched.
        transform.localScale = new Vector3(r, 1f, r);

        // Lift slightly above the ground to avoid z-fighting.
        Vector3 p = transform.position;
        // Overwrites world Y every frame, so any height set on the object or its parent is
        // ignored.
        transform.position = new Vector3(p.x, groundLift, p.z);

        if (ctx.Traffic != null)
        {
            Color c = ctx.Traffic.CurrentColor;
            line.startColor = c;
            line.endColor = c;
        }
    }
}
