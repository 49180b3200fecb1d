using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sizeable full-color ember-tinted aura around the hero — non-contact, independent of combat.
/// Each second it deals `skills.tree["thorns_aura"].amount` damage to every alive enemy within
/// its radius. Keyed by ReactiveEffectKind (engine param in EnemyArchetype.ReactivePerk).
///
/// Damage loop: iterates ctx.Enemies.Alive per Tick — Deactivate is a pure visual teardown, no
/// handler to unwire, nothing damages outside the run.
/// </summary>
public class ThornsAuraEffect : RunEffect
{
    /// <summary>Ember at ~0.35 alpha — the synergy pillar fire color, kept loose
    /// so the hero's coherent warm predator-light read stays intact.</summary>
    static readonly Color AuraColor = new Color(1f, 0.28f, 0.22f, 0.35f);

    GameObject visual;
    MeshRenderer ringRenderer;
    float radius = 1.4f;
    float pulse;

    public override void Activate(RunContext context)
    {
        base.Activate(context);
        // Radius has no tree line of its own, so it rides a secondary engine param on
        // the SAME node record — read via the generic leaf reader. 0/absent = default radius.
        float r = ctx != null && ctx.Skills != null
            ? ctx.Skills.AmountOfEffect2(ReactiveEffectKind.ThornsAura) : 0f;
        // A zero or negative radius from the tree falls back to 1.4.
        radius = r > 0f ? r : 1.4f;
        BuildVisual();
    }

    public override void Deactivate()
    {
        // Only the visual is torn down, with the disc mesh and material made for it; the damage
        // loop runs from Tick, so there is nothing to unhook.
        if (visual != null)
        {
            Object.Destroy(visual.GetComponent<MeshFilter>().sharedMesh);
            if (ringRenderer.sharedMaterial != null) Object.Destroy(ringRenderer.sharedMaterial);
            Object.Destroy(visual);
        }
        visual = null;
        ringRenderer = null;
    }

    public override void Tick(float dt)
    {
        if (ctx == null || ctx.Enemies == null || ctx.Hero == null) return;

        // Deliberately gentle per-frame visual pulse, only when present.
        if (ringRenderer != null)
        {
            pulse += dt;
            // The alpha swings from 0.18 to 0.42, with a period of about 1.57 s.
            SetAlpha(0.3f + 0.12f * Mathf.Sin(pulse * 4f));
        }

        float damagePerSecond = ctx.Skills != null
            ? ctx.Skills.AmountOfEffect(ReactiveEffectKind.ThornsAura) : 0f;

        Vector3 heroPos = ctx.Hero.position;
        Vector2 heroPlanar = new Vector2(heroPos.x, heroPos.z);
        float rSq = radius * radius; // planar squared — same gameplay-is-planar rule as TargetUtil
        // Damage is scaled by the frame time, so amount is damage per second; at 10 and dt 0.016
        // each enemy takes 0.16 this frame.
        float frameDamage = damagePerSecond * dt;
        IReadOnlyList<Enemy> alive = ctx.Enemies.Alive;
        for (int i = 0; i < alive.Count; i++)
        {
            Enemy e = alive[i];
            if (e == null || e.IsDead) continue;
            // The comparison is on squared planar distance, so height is ignored and no square
            // root is taken.
            if ((e.PlanarPos - heroPlanar).sqrMagnitude > rSq) continue;
            e.TakeDamage(frameDamage);
        }
    }

    // ------------------------------------------------------------------
    // Visual — built in code; a FULL flat disc (no center pole: the
    // pixel-art stand-in reads clearly circular from the top-down camera),
    // unlit translucent so it's visible in the dark without competing with
    // the fire for focus. If the shader can't be found, degrade to
    // invisible rather than a magenta error quad.
    // ------------------------------------------------------------------
    void BuildVisual()
    {
        if (ctx == null || ctx.Hero == null) return;

        visual = new GameObject("ThornsAura");
        visual.transform.SetParent(ctx.Hero, false);
        // Flush to the ground: the hero's origin is ~0.88 up (COMBAT.md body rule), so the
        // ring follows the zone instead of floating over the abyss.
        visual.transform.localPosition = new Vector3(0f, -0.88f, 0f);
        // Explicit identity facing (its transform chain has been observed off-facing).
        visual.transform.localRotation = Quaternion.identity;

        var mf = visual.AddComponent<MeshFilter>();
        ringRenderer = visual.AddComponent<MeshRenderer>();
        ringRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        ringRenderer.receiveShadows = false;

        mf.sharedMesh = BuildDiscMesh(radius, 36);

        var mat = BuildAuraMaterial();
        ringRenderer.sharedMaterial = mat;
        if (mat == null) ringRenderer.enabled = false; // no shader = invisible, not broken
    }

    /// <summary>Flat triangle-fan disc in the local XZ plane.</summary>
    static Mesh BuildDiscMesh(float radius, int seg)
    {
        // At least 8 segments, so a tiny count still reads as a circle.
        seg = Mathf.Max(8, seg);
        // The centre vertex plus seg+1 rim vertices; the last rim vertex repeats the first at
        // angle 2π, which closes the fan.
        var verts = new Vector3[seg + 2];
        var tris = new int[seg * 3];
        verts[0] = Vector3.zero; // fan center = hero position
        for (int i = 0; i <= seg; i++)
        {
            float a = (i / (float)seg) * Mathf.PI * 2f;
            verts[i + 1] = new Vector3(Mathf.Cos(a) * radius, 0f, Mathf.Sin(a) * radius);
        }
        for (int i = 0; i < seg; i++)
        {
            tris[i * 3] = 0;
            tris[i * 3 + 1] = i + 1;
            tris[i * 3 + 2] = i + 2;
        }
        var mesh = new Mesh
        {
            name = "ThornsAura",
            vertices = verts,
            triangles = tris
        };
        mesh.RecalculateBounds();
        return mesh;
    }

    static Material BuildAuraMaterial()
    {
        var shader = Shader.Find("Universal Render Pipeline/Unlit")
                     ?? Shader.Find("Sprites/Default")
                     ?? Shader.Find("Unlit/Color");
        if (shader == null)
        {
            // Degrade: no shader available → aura stays invisible (damage still applies).
            Debug.LogWarning("[ThornsAuraEffect] No unlit shader in this build — aura visual disabled (damage unaffected).");
            return null;
        }

        var mat = new Material(shader) { name = "ThornsAuraMat" };
        if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", AuraColor);
        if (mat.HasProperty("_Color")) mat.SetColor("_Color", AuraColor);
        // Transparent + alpha blend, unlit (no _MainLight in the URP
        // Unlit shader — must NOT use the Lit input struct per CURRENT.md).
        if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1f); // 1 = Transparent (URP)
        if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
        if (mat.HasProperty("_DstBlend")) mat.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        if (mat.HasProperty("_ZWrite")) mat.SetFloat("_ZWrite", 0f);
        // Culling is off, so the disc shows from either side whatever its winding.
        if (mat.HasProperty("_Cull")) mat.SetFloat("_Cull", (float)UnityEngine.Rendering.CullMode.Off);
        mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
        mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
        return mat;
    }

    void SetAlpha(float a)
    {
        // This writes the shared material, which belongs only to this aura's visual because it is
        // created per BuildVisual.
        var mat = ringRenderer != null ? ringRenderer.sharedMaterial : null;
        if (mat == null) return;
        Color c = AuraColor;
        c.a = a;
        if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", c);
        if (mat.HasProperty("_Color")) mat.SetColor("_Color", c);
    }
}
