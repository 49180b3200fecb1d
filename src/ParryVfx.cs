/*
 * Shows short spark bursts at parry points, all drawn by one world-space particle system that is
 * created on first use and shared by every call. Emit and EmitCounter differ only in the colour
 * pair they pass to the private Emit. That method calls EnsureSystem first, so the system and its
 * material exist before any particle is pushed. The system's own emission and shape modules are
 * off, so particles appear only through these manual Emit calls. If no shader is found, the
 * renderer keeps its default material and the bursts still play.
 */
using UnityEngine;

/// Spark burst shown where a hit is parried, with a separate tint for counter-parries.
public static class ParryVfx
{
    /// <summary>
    /// Particles are spaced evenly around a ring: 2π/24 puts each base angle 15° apart, and each
    /// one gets a jitter of ±0.08 rad.
    /// </summary>
    private const int BurstCount = 24;

    private static ParticleSystem ps;
    private static Material material;

    public static void Emit(Vector3 position, Vector3 incomingDirection) => Emit(position, incomingDirection, CoreColor, EdgeColor);
    public static void EmitCounter(Vector3 position, Vector3 incomingDirection) => Emit(position, incomingDirection, CounterCoreColor, CounterEdgeColor);

    private static void Emit(Vector3 position, Vector3 incomingDirection, Color coreColor, Color edgeColor)
    {
        EnsureSystem();
        if (ps == null) return;

        // The burst is lifted 0.65 units above the given point.
        Vector3 center = position + Vector3.up * 0.65f;
        // The reversed incoming direction, flattened to the ground plane, pushes every spark back
        // toward where the hit came from. A vertical or zero direction falls back to world
        // forward.
        Vector3 inward = -incomingDirection; inward.y = 0f;
        if (inward.sqrMagnitude < 0.001f) inward = Vector3.forward;
        inward.Normalize();

        // This one EmitParams is reused for every particle. The fields set in each pass override
        // the main module's start values for that particle.
        var p = new ParticleSystem.EmitParams();
        for (int i = 0; i < BurstCount; i++)
        {
            float angle = i * Mathf.PI * 2f / BurstCount + Random.Range(-0.08f, 0.08f);
            // The ring vector is unit length across XZ with a small vertical jitter, so sparks fly
            // mostly outward along the ground.
            Vector3 ring = new Vector3(Mathf.Cos(angle), Random.Range(-0.12f, 0.18f), Mathf.Sin(angle));
            p.position = center + ring * Random.Range(0.08f, 0.2f);
            p.velocity = ring.normalized * Random.Range(2.2f, 3.8f) + inward * Random.Range(0.2f, 0.8f);
            p.startLifetime = Random.Range(0.18f, 0.34f);
            p.startSize = Random.Range(0.055f, 0.12f);
            // The colour stays near the core colour: it moves at most 45% of the way toward the
            // edge colour.
            p.startColor = Color.Lerp(coreColor, edgeColor, Random.Range(0f, 0.45f));
            ps.Emit(p, 1);
        }
    }

    private static void EnsureSystem()
    {
        if (ps != null) return;
        var go = new GameObject("ParryVfx");
        ps = go.AddComponent<ParticleSystem>();
        // Stops and clears the system so nothing plays before the first manual burst.
        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        var main = ps.main;
        main.loop = false;
        main.playOnAwake = false;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.maxParticles = 128;
        // The start speed is zero because each particle's velocity comes from its EmitParams.
        main.startSpeed = 0f;

        var emission = ps.emission; emission.enabled = false;
        var shape = ps.shape; shape.enabled = false;

        // Alpha fades from 1 to 0 over each particle's life. The colour keys are white, so the
        // tint comes only from startColor.
        var color = ps.colorOverLifetime; color.enabled = true;
        var g = new Gradient();
        g.SetKeys(
            new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
            new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
        color.color = new ParticleSystem.MinMaxGradient(g);

        var size = ps.sizeOverLifetime; size.enabled = true;
        // Size starts at 35%, peaks at 22% of the particle's life, then shrinks to zero.
        size.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
            new Keyframe(0f, 0.35f), new Keyframe(0.22f, 1f), new Keyframe(1f, 0f)));

        var renderer = ps.GetComponent<ParticleSystemRenderer>();
        renderer.renderMode = ParticleSystemRenderMode.Billboard;
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        material = BuildMaterial();
        if (material != null) renderer.sharedMaterial = material;
    }

    private static Material BuildMaterial()
    {
        var shader = Shader.Find("Universal Render Pipeline/Particles/Unlit")
                  ?? Shader.Find("Particles/Standard Unlit")
                  ?? Shader.Find("Sprites/Default")
                  ?? Shader.Find("Unlit/Color");
        if (shader == null)
        {
            Debug.LogWarning("[ParryVfx] No particle shader found; using Unity's fallback material.");
            return null;
        }

        var m = new Material(shader) { name = "ParryVfxMat" };
        if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", Color.white);
        if (m.HasProperty("_Color")) m.SetColor("_Color", Color.white);
        // URP transparent surface with additive blending (SrcAlpha, One), no depth writes.
        if (m.HasProperty("_Surface")) m.SetFloat("_Surface", 1f);
        if (m.HasProperty("_SrcBlend")) m.SetFloat("_SrcBlend", 5f);
        if (m.HasProperty("_DstBlend")) m.SetFloat("_DstBlend", 1f);
        if (m.HasProperty("_ZWrite")) m.SetFloat("_ZWrite", 0f);
        m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
        // 3000 is the Transparent render queue.
        m.renderQueue = 3000;
        return m;
    }

    private static readonly Color CoreColor = new Color(0.72f, 0.94f, 1f, 1f);
    private static readonly Color EdgeColor = new Color(1f, 0.78f, 0.28f, 1f);
    // Counter-parry burst: red to violet.
    private static readonly Color CounterCoreColor = new Color(1f, 0.22f, 0.12f, 1f);
    private static readonly Color CounterEdgeColor = new Color(0.82f, 0.16f, 1f, 1f);
}
