/*
 * Emit builds the shared particle system on its first call, then pushes a computed number of
 * particles one at a time, each with its own random position, velocity, lifetime, size and tint.
 * The system and its material live in static fields and are reused by every later call. The system
 * never emits on its own, so particles appear only through Emit. Built-in modules then fade each
 * particle's alpha to zero and shrink it over its life.
 */
using UnityEngine;

/// <summary>
/// Emits one tiny radial feedback pop when the player's Reflect ward deflects a missile.
/// A single shared <see cref="ParticleSystem"/> is lazily created and only ever asked to emit.
/// </summary>
public static class ReflectSparkVfx
{
    static readonly Color SparkColor = new Color(0.55f, 0.92f, 1f, 1f);
    static readonly Color WarmFleckColor = new Color(1f, 0.82f, 0.35f, 1f);
    /// <summary>
    /// Rebuilt by EnsureSystem whenever this compares null, including after Unity destroys its
    /// GameObject.
    /// </summary>
    static ParticleSystem ps;
    /// <summary>
    /// Kept across rebuilds of the system; it stays null when no shader is found, and the renderer
    /// then keeps its default material.
    /// </summary>
    static Material mat;

    // Emits a small contained burst around 'position', scaled by the hit missile's current radius,
    // shown damage share, and the reflect effect scale. 'typeTint' carries the original enemy/projectile
    // color identity without recoloring the source hit.
    public static void Emit(Vector3 position, float radius, float sizeScale, Color typeTint, float damage01)
    {
        EnsureSystem();
        // No particles are emitted if the system could not be created.
        if (ps == null) return;

        // Floors keep a tiny or zero radius and scale from collapsing the burst to a point.
        radius = Mathf.Max(0.2f, radius);
        sizeScale = Mathf.Max(0.4f, sizeScale);
        damage01 = Mathf.Clamp01(damage01);
        // A damage share of 0 gives intensity 0.45, and any share from about 0.42 upward saturates
        // to 1.
        float intensity = Mathf.Clamp01(0.45f + damage01 * 1.3f);
        // With damage01 0 and sizeScale 1: lerp(8,16,0.45) = 11.6, which rounds to 12 particles;
        // with intensity 1 and sizeScale 2 (clamped to 1.8): 16 × 1.8 = 28.8, which rounds to 29.
        int count = Mathf.RoundToInt(Mathf.Lerp(8f, 16f, intensity) * Mathf.Clamp(sizeScale, 0.75f, 1.8f));
        Vector3 center = position + Vector3.up * (0.45f * sizeScale);

        var emit = new ParticleSystem.EmitParams();
        for (int i = 0; i < count; i++)
        {
            Vector2 unit = Random.insideUnitCircle;
            Vector3 offset = new Vector3(unit.x * radius,
                Random.Range(-0.15f, 0.45f) * sizeScale,
                unit.y * radius);
            // Reusing the same disc point makes each particle fly away from the centre along its
            // own offset, with an added upward lift.
            Vector3 outward = new Vector3(unit.x, Random.Range(0.2f, 0.65f), unit.y);
            if (outward.sqrMagnitude > 0.000001f) outward.Normalize();

            emit.position = center + offset;
            emit.velocity = outward * (Random.Range(0.8f, 2.1f) * Mathf.Lerp(0.85f, 1.3f, intensity));
            emit.startLifetime = Random.Range(0.18f, 0.42f);
            emit.startSize = Random.Range(0.045f, 0.11f) * Mathf.Lerp(0.9f, 1.3f, intensity)
                * Mathf.Clamp(sizeScale, 0.7f, 1.5f);
            // The colour is moved 28% toward the source tint, then a random 0–22% further toward
            // the warm fleck; alpha rises with intensity from 0.75 to 1.
            Color color = Color.Lerp(SparkColor, typeTint, 0.28f);
            color = Color.Lerp(color, WarmFleckColor, Random.Range(0f, 0.22f));
            color.a = Mathf.Lerp(0.75f, 1f, intensity);
            emit.startColor = color;
            // Per-particle EmitParams override the main-module start values set in EnsureSystem.
            ps.Emit(emit, 1);
        }
    }

    static void EnsureSystem()
    {
        if (ps != null) return;

        var go = new GameObject("ReflectSparkVfx");
        ps = go.AddComponent<ParticleSystem>();
        // Stopping and clearing right after creation means particles only ever come from explicit
        // Emit calls.
        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        var main = ps.main;
        main.loop = false;
        main.playOnAwake = false;
        // World space keeps emitted particles where they were placed, independent of this
        // GameObject's transform.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        // Particles emitted beyond this cap are dropped, which bounds overlapping bursts.
        main.maxParticles = 256;
        main.startSpeed = 0f;
        main.startLifetime = 0.3f;
        main.startSize = 0.08f;

        // Emission and shape are disabled because Emit supplies every position and velocity
        // itself.
        var em = ps.emission; em.enabled = false;
        var sh = ps.shape;    sh.enabled = false;

        var col = ps.colorOverLifetime;
        col.enabled = true;
        var g = new Gradient();
        // White colour keys leave each particle's start colour unchanged, while the alpha keys
        // fade it from 1 to 0 over its life.
        g.SetKeys(
            new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
            new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
        col.color = new ParticleSystem.MinMaxGradient(g);

        var size = ps.sizeOverLifetime;
        size.enabled = true;
        // Scales each particle from full size down to 15% of it, easing in and out.
        size.size = new ParticleSystem.MinMaxCurve(1f,
            AnimationCurve.EaseInOut(0f, 1f, 1f, 0.15f));

        var pr = ps.GetComponent<ParticleSystemRenderer>();
        pr.renderMode = ParticleSystemRenderMode.Billboard;
        pr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        pr.receiveShadows = false;
        if (mat == null) mat = BuildMaterial();
        if (mat != null) pr.sharedMaterial = mat;
    }

    static Material BuildMaterial()
    {
        // Tries render-pipeline and built-in particle shaders in order and takes the first one
        // that exists.
        var shader = Shader.Find("Universal Render Pipeline/Particles/Unlit")
            ?? Shader.Find("Particles/Standard Unlit")
            ?? Shader.Find("Sprites/Default")
            ?? Shader.Find("Unlit/Color");
        if (shader == null)
        {
            Debug.LogWarning("[ReflectSparkVfx] No particle shader found; reflect sparks use Unity's fallback material.");
            return null;
        }

        var m = new Material(shader) { name = "ReflectSparkMat" };
        if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", Color.white);
        if (m.HasProperty("_Color")) m.SetColor("_Color", Color.white);
        // Each property is set only if the found shader has it; together they set up alpha
        // blending with no depth writes in the transparent queue.
        if (m.HasProperty("_Surface")) m.SetFloat("_Surface", 1f);
        if (m.HasProperty("_SrcBlend")) m.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
        if (m.HasProperty("_DstBlend")) m.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        if (m.HasProperty("_ZWrite")) m.SetFloat("_ZWrite", 0f);
        m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
        m.renderQueue = 3000;
        return m;
    }
}
