using UnityEngine;

/// <summary>
/// The shared little flame that burns on every fallen ember (LightSpark).
/// A few fire-coloured sparks drifting upward with a soft additive glow — the "small light" in the
/// melee-as-engine-of-light loop. Everything is built in code (shape + emission + colour
/// over lifetime + a small additive soft-dot texture) so no VFX graph is required; one instance
/// per ember, pooled together so we only pay for a particle system while ignition is live.
/// </summary>
public static class SparkFire
{
    static Material sharedMat;
    static Texture2D dotTex;

    /// <summary>
    /// Add a fire particle system under <paramref name="parent"/> (position it yourself —
    /// local zero = the parent's origin, which for a spark sits just above the ground).
    /// Starts STOPPED: the spark turns it on via <see cref="ParticleSystem.Play(bool)"/> only while
    /// clearly visible, so a recycled spark doesn't keep a burning flame.
    /// </summary>
    public static ParticleSystem Build(Transform parent)
    {
        var go = new GameObject("Fire");
        go.transform.SetParent(parent, false);
        go.transform.localPosition = Vector3.zero;

        var ps = go.AddComponent<ParticleSystem>();
        // Stop right after AddComponent so the system is idle before it is configured; playOnAwake
        // is off, so re-enabling the object does not start it and the spark decides when it plays.
        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        var main = ps.main;
        main.loop = true;
        main.playOnAwake = false;
        main.simulationSpace = ParticleSystemSimulationSpace.Local; // the flame rides the spark
        main.scalingMode = ParticleSystemScalingMode.Hierarchy;     // follows the spark's shrinking scale
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.4f, 0.7f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.9f, 1.6f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(1.1f, 1.9f);
        main.startColor = Color.white; // colour comes from the gradients over lifetime
        // Random initial spin across a full turn in radians, so the round soft dots don't all line
        // up.
        main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
        main.gravityModifier = new ParticleSystem.MinMaxCurve(-0.2f); // a gentle buoyant lift = flame
        // At 36 per second and at most 0.7 s of life, about 26 particles are alive at once, so the
        // cap of 64 is never the limit.
        main.maxParticles = 64;

        var emission = ps.emission;
        emission.enabled = true;
        emission.rateOverTime = 36f;

        var shape = ps.shape;
        shape.enabled = true;
        shape.shapeType = ParticleSystemShapeType.Cone;
        shape.angle = 10f; // a narrow upward cone = a flame, not a fountain
        shape.radius = 0.38f;
        // Tilting the cone by -90 degrees on X turns its local +Z axis to local +Y, so emission
        // goes upward.
        shape.rotation = new Vector3(-90f, 0f, 0f); // emit straight up (cone's axis is local +Z)

        // Rush upward a little (flame), no lateral spread (the spark is a static object).
        var velo = ps.velocityOverLifetime;
        velo.enabled = true;
        velo.space = ParticleSystemSimulationSpace.Local;
        // Both bounds are zero, so there is no sideways drift; only the upward Y rush gets added
        // to the start speed.
        velo.x = new ParticleSystem.MinMaxCurve(0f, 0f);
        velo.y = new ParticleSystem.MinMaxCurve(1.2f, 2f);
        velo.z = new ParticleSystem.MinMaxCurve(0f, 0f);

        // Hot white-yellow -> orange -> dark red over its life, fading to nothing at the end.
        var col = ps.colorOverLifetime;
        col.enabled = true;
        var grad = new Gradient();
        grad.SetKeys(
            new[]
            {
                new GradientColorKey(new Color(1f, 0.95f, 0.60f), 0f),
                new GradientColorKey(new Color(1f, 0.55f, 0.15f), 0.5f),
                new GradientColorKey(new Color(0.70f, 0.15f, 0.05f), 1f)
            },
            new[]
            {
                new GradientAlphaKey(0f, 0f),
                new GradientAlphaKey(1f, 0.2f),
                new GradientAlphaKey(0f, 1f)
            });
        // Alpha starts at 0, so a particle fades in over the first fifth of its life instead of
        // popping, and it ends at 0 so it never vanishes abruptly.
        col.color = new ParticleSystem.MinMaxGradient(grad);

        // Tiny grow-in then shrink to nothing over the particle's life.
        var sov = ps.sizeOverLifetime;
        sov.enabled = true;
        // Size goes linearly from 1x to 0.2x, so a 1.6 start size ends at 0.32.
        sov.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0.2f));

        // Additive soft-dot sparks that still fog on the ash floor (fog over particles is the
        // default and it keeps the UV-hidden fact readable). The render queue is forced
        // transparent with everything else off — the default Lit material copy would otherwise
        // drag in the ground's opaque render queue.
        var renderer = go.GetComponent<ParticleSystemRenderer>();
        renderer.sharedMaterial = SharedMaterial();
        renderer.renderMode = ParticleSystemRenderMode.Billboard;
        renderer.alignment = ParticleSystemRenderSpace.View;
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;

        return ps;
    }

    /// <summary>
    /// Built once and shared by every spark's renderer, so changing this material changes all
    /// flames at once.
    /// </summary>
    static Material SharedMaterial()
    {
        if (sharedMat != null) return sharedMat;
        // Falls back through the shaders in order; Sprites/Default covers a build without the URP
        // particle shaders.
        var shader = Shader.Find("Universal Render Pipeline/Particles/Unlit")
                     ?? Shader.Find("Universal Render Pipeline/Unlit")
                     ?? Shader.Find("Sprites/Default");
        sharedMat = new Material(shader) { name = "SparkFireMat" };
        var tex = SoftDot();
        if (sharedMat.HasProperty("_BaseMap")) sharedMat.SetTexture("_BaseMap", tex);
        if (sharedMat.HasProperty("_MainTex")) sharedMat.SetTexture("_MainTex", tex);
        if (sharedMat.HasProperty("_BaseColor")) sharedMat.SetColor("_BaseColor", Color.white);
        // Unlit transparent + ADDITIVE by hand on the copy: a Lit copy keeps _Surface=Opaque and
        // an Opaque RenderType/queue, so the alpha gradient is ignored and particles render as
        // opaque squares depth-testing against the ash floor.
        if (sharedMat.HasProperty("_Surface")) sharedMat.SetFloat("_Surface", 1f);       // Transparent
        if (sharedMat.HasProperty("_Blend")) sharedMat.SetFloat("_Blend", 2f);           // Additive
        sharedMat.SetOverrideTag("RenderType", "Transparent");
        // The blend factors are set on every path, not only when the property exists: SrcAlpha and
        // One add the colour weighted by alpha, which gives the additive glow.
        sharedMat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        sharedMat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.One);
        // Writing no depth stops overlapping sparks from cutting square holes in each other.
        sharedMat.SetInt("_ZWrite", 0);
        sharedMat.DisableKeyword("_ALPHATEST_ON");
        sharedMat.DisableKeyword("_ALPHAMODULATE_ON");
        sharedMat.DisableKeyword("_SURFACE_TYPE_OPAQUE");
        sharedMat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
        sharedMat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
        return sharedMat;
    }

    /// <summary>
    /// A 32x32 radial alpha mask built once and cached, shared by all sparks.
    /// </summary>
    static Texture2D SoftDot()
    {
        if (dotTex != null) return dotTex;
        var tex = new Texture2D(32, 32, TextureFormat.RGBA32, false) { name = "SparkFireDot" };
        var px = new Color[32 * 32];
        // 15.5 is the exact centre of pixels 0 to 31, so the dot is symmetric and d reaches 1 at
        // the mid-edge.
        const float c = 15.5f;
        for (int y = 0; y < 32; y++)
        for (int x = 0; x < 32; x++)
        {
            float d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c;
            float a = Mathf.Clamp01(1f - d);
            // Squaring the falloff makes it steeper: at half radius, 0.5 becomes 0.25.
            a *= a; // soft falloff -> additive sparks with a hot core and airy edge
            px[y * 32 + x] = new Color(1f, 1f, 1f, a);
        }
        tex.SetPixels(px);
        tex.Apply();
        // Clamping keeps the edge pixels, which have alpha 0, from wrapping into the opposite
        // side.
        tex.wrapMode = TextureWrapMode.Clamp;
        dotTex = tex;
        return dotTex;
    }
}
