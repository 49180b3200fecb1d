/*
 * Builds the smoke wisps that rise over a chest. Build adds a child particle system and sets up
 * its emission, cone shape, upward motion, fade and growth, then gives its renderer a material.
 * That material and its soft dot texture are kept in static fields, so the first Build creates
 * them and every later chest reuses the same pair. SharedMaterial uses an authored Resources asset
 * when one loads, and otherwise builds a transparent material around SoftDot.
 */
using UnityEngine;

/// <summary>
/// Runtime-built ambient smoke wisps over the chest lid.
/// </summary>
public static class ChestSmoke
{
    private static Material sharedMat;
    private static Texture2D dotTex;

    public static ParticleSystem Build(Transform parent)
    {
        var go = new GameObject("Smoke");
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(0f, 0.2f, 0f);   // local to the chest

        var ps = go.AddComponent<ParticleSystem>();
        // Constructed active — park it before configuring anything.
        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        var main = ps.main;
        main.loop = true;
        main.playOnAwake = true;
        main.simulationSpace = ParticleSystemSimulationSpace.Local;   // rides the chest transform
        // Lifetimes of 1.8–2.6 s at 20 particles a second keep about 36–52 wisps alive at once,
        // under the 96 cap.
        main.startLifetime = new ParticleSystem.MinMaxCurve(1.8f, 2.6f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.4f, 0.75f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(0.6f, 1f);   // along local +Z before the cone rotation
        main.startColor = Color.white;                                // tint lives in colorOverLifetime
        main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
        main.gravityModifier = 0f;
        main.maxParticles = 96;

        var emission = ps.emission;
        emission.enabled = true;
        emission.rateOverTime = 20f;

        // The cone emits from a disc of radius 0.5, and the 11° angle limits how far the 0.6–1
        // start speed spreads sideways as particles climb.
        var shape = ps.shape;
        shape.enabled = true;
        shape.shapeType = ParticleSystemShapeType.Cone;
        shape.angle = 11f;                                            // gentle climb above the lid
        shape.radius = 0.5f;
        shape.rotation = new Vector3(-90f, 0f, 0f);                   // cone axis → local +Y

        var vel = ps.velocityOverLifetime;
        vel.enabled = true;
        vel.space = ParticleSystemSimulationSpace.Local;
        vel.x = new ParticleSystem.MinMaxCurve(0f, 0f);
        // This adds to the start speed, so wisps climb at roughly 1.3–2.2 units a second; X and Z
        // stay zero, so there is no sideways drift.
        vel.y = new ParticleSystem.MinMaxCurve(0.7f, 1.2f);           // extra upward drift while it lives
        vel.z = new ParticleSystem.MinMaxCurve(0f, 0f);

        var col = ps.colorOverLifetime;
        col.enabled = true;
        var grad = new Gradient();
        // Alpha goes from 0 at birth to 0.55 at 30% of the lifetime and back to 0 at death, so
        // each wisp fades in and out rather than popping.
        grad.SetKeys(
            new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
            new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.55f, 0.3f), new GradientAlphaKey(0f, 1f) });
        col.color = grad;

        var size = ps.sizeOverLifetime;
        size.enabled = true;
        // The curve multiplies start size from 0.8× up to 1.8× over the lifetime: a 0.5 wisp
        // starts at 0.4 and ends at 0.9.
        size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.8f, 1f, 1.8f));

        var r = go.GetComponent<ParticleSystemRenderer>();
        r.sharedMaterial = SharedMaterial();
        r.renderMode = ParticleSystemRenderMode.Billboard;
        r.alignment = ParticleSystemRenderSpace.View;   // billboard faces the top-down camera
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        r.receiveShadows = false;

        return ps;
    }

    private static Material SharedMaterial()
    {
        if (sharedMat != null)
            return sharedMat;

        // Prefer an authored material when one ships in Resources.
        sharedMat = Resources.Load<Material>("Chest/ChestSmoke");
        if (sharedMat != null)
            return sharedMat;

        var mat = new Material(Shader.Find("Universal Render Pipeline/Particles/Unlit")
            ?? Shader.Find("Universal Render Pipeline/Unlit")
            ?? Shader.Find("Sprites/Default"));
        mat.name = "ChestSmokeMat";
        var tex = SoftDot();
        // Each set is guarded by HasProperty because the three candidate shaders name their
        // texture and color slots differently; the dot goes into whichever slot exists.
        if (mat.HasProperty("_BaseMap")) mat.SetTexture("_BaseMap", tex);
        if (mat.HasProperty("_MainTex")) mat.SetTexture("_MainTex", tex);
        if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", Color.white);
        // Transparent alpha-blend setup is set explicitly on the material.
        if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f);
        if (mat.HasProperty("_Blend")) mat.SetFloat("_Blend", 0f);
        mat.SetOverrideTag("RenderType", "Transparent");
        mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        mat.SetInt("_ZWrite", 0);
        mat.DisableKeyword("_ALPHATEST_ON");
        mat.DisableKeyword("_ALPHAMODULATE_ON");
        mat.DisableKeyword("_SURFACE_TYPE_OPAQUE");
        mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
        mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
        sharedMat = mat;
        return sharedMat;
    }

    // 32×32 soft-edged white dot — built once, shared by every chest.
    private static Texture2D SoftDot()
    {
        if (dotTex != null)
            return dotTex;

        var tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
        tex.name = "ChestSmokeDot";
        const int n = 32;
        var pixels = new Color[n * n];
        // c is 15.5, halfway between pixels 15 and 16, and also the divisor that maps distance
        // from the centre to the 0..1 range.
        float c = (n - 1) * 0.5f;
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++)
            {
                // Centre pixel (15,15) gives d ≈ 0.046 and alpha ≈ 0.91; edge pixel (0,15) gives d
                // just over 1, which clamps to alpha 0, as do all corners.
                float d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c;
                float a = Mathf.Clamp01(1f - d);
                // Squaring softens the falloff: at d = 0.5 alpha is 0.25 instead of 0.5.
                a *= a;
                pixels[y * n + x] = new Color(1f, 1f, 1f, a);
            }
        tex.SetPixels(pixels);
        tex.Apply();
        tex.wrapMode = TextureWrapMode.Clamp;
        dotTex = tex;
        return dotTex;
    }
}
