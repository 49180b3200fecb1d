using System;
using System.Collections.Generic;
using UnityEngine;

/// Close-range frontal ARC sweep, pulsing on a fixed `cooldown` cadence. It damages
/// only the hero's FORWARD sector: enemies inside it are filtered in-range then by the angle
/// between the hero's facing and the direction to each enemy's planar position — `cosθ =
/// dot(facing, toEnemy)/|toEnemy|` must be `>= cos(arcAngle/2)` (this is the in/out
/// test). The arc's geometry (`arcAngle`, `arcRadius`) is OWNED by this component.
/// The centre is the hero's centre, pushed `forwardOffset` ahead along the facing. Facing comes
/// from the transform, falling back to `HeroMovement`'s facing.
/// `Swing()` rolls the two MELEE reactive procs based on this RUN's picked skills and tells
/// subscribers (`Swung`) which gameplay swing it is, so the visible attack clip matches what
/// actually happened:
///   * 'Круговой замах' (CircularAttack): the sector widens to a full 360°
///     for this swing (`Strike` ignores `arcAngle` when `circular`);
///   * 'Двойной замах' (DoubleSwing): the strike happens twice, the second
///     `doubleSwingDelay` seconds after the first on the same cooldown.
/// Range and cadence are untouched by the procs.
public class MeleeArcWeapon : WeaponBehaviour
{
    private HeroMovement movement;
    private float cdTimer;
    [Header("Arc shape (owned by THIS weapon)")]
    [Tooltip("Full opening angle of the frontal sector, degrees. Base 120; the 'Увеличение " +
             "угла атаки' node adds 20 per rank up to 180 — the attack animation follows in " +
             "the same 20° steps (Attack120..180).")]
    [SerializeField] private float arcAngle = 120f;
    [Tooltip("Reach of the arc in planar units.")]
    [SerializeField] private float arcRadius = 1.5f;
    [Tooltip("Seconds between swings. The arc pulses on this cadence regardless of enemies.")]
    [SerializeField] private float cooldown = 0.5f;
    [Tooltip("Seconds from the swing ANIMATION START to the moment damage lands, so the hit " +
             "coincides with the attack clip's contact frame instead of its first frame. Set it " +
             "to the time from the clip's first frame to its strike frame (≈ half the clip). " +
             "0 = hit on the same frame the animation starts.")]
    [SerializeField] private float hitDelay = 0.3f;
    [Tooltip("Shifts the arc's apex ahead of the hero. 0 = the attack area emanates from the hero's " +
             "centre (the sector sweeps outward from the pivot); positive values push it in front.")]
    [SerializeField] private float forwardOffset;

    [Header("Tree procs (the proc CHANCE lives on the skill asset's reactiveAmount)")]
    [Tooltip("Seconds between the FIRST and SECOND hit of a 'Двойной замах' swing. Match it " +
             "to the gap between the DoubleAttack clip's two strike frames (~0.17s for the " +
             "24-frame clip).")]
    [SerializeField] private float doubleSwingDelay = 0.17f;

    [Header("Slash arc (fiery crescent drawn along the swing)")]
    [Tooltip("Draw the fiery crescent slash that traces the blade across the sector.")]
    [SerializeField] private bool slashVfx = true;

    [Tooltip("Seconds the crescent takes to draw across the FULL arcAngle (the blade's sweep). " +
             "A 360° spin scales this up in proportion so the blade keeps a constant angular speed.")]
    [SerializeField] private float slashSweepSeconds = 0.22f;
    [Tooltip("Flip the sweep direction to match which way the weapon crosses in the attack clip.")]
    [SerializeField] private bool slashReverse;
    [Tooltip("Where the strike (contact) frame falls within the sweep, 0..1, timed off hitDelay so " +
             "the blade tip is front-and-centre exactly when damage lands. Lower = the slash leads " +
             "the hit, higher = trails.")]
    [Range(0f, 1f)]
    [SerializeField] private float slashContactBias = 0.5f;

    [Tooltip("Radius the crescent's SPINE rides at, as a fraction of arcRadius (1 = the " +
             "rim). The crescent hugs this arc; scales with the 'Длинный выпад' reach so a " +
             "deep swing's slash reaches further out.")]
    [Range(0.1f, 1f)]
    [SerializeField] private float slashRadiusFraction = 0.7f;
    [Tooltip("Radial half-thickness of the crescent at its fattest, as a fraction of " +
             "arcRadius, so a deeper reach throws a proportionally BIGGER crescent. Floored " +
             "by slashMinThickness.")]
    [SerializeField] private float slashThicknessFraction = 0.1f;
    [Tooltip("MINIMUM crescent half-thickness in world units — a floor so a base swing " +
             "still reads.")]
    [SerializeField] private float slashMinThickness = 0.14f;
    [Tooltip("Seconds the finished crescent lingers and fades after the blade completes its sweep.")]
    [SerializeField] private float slashFadeSeconds = 0.18f;
    [Tooltip("WORLD height of the crescent above the ground (y=0). Small positive so it floats just over the floor.")]
    [SerializeField] private float slashGroundHeight = 0.06f;
    [Tooltip("A swing counts as DEEP (dense crescent) once arcRadius has grown beyond its base by " +
             "this much — i.e. a 'Длинный выпад' rank was taken. At or below base reach the lighter " +
             "TWO-LINE slash is drawn instead.")]
    [SerializeField] private float slashDeepMargin = 0.3f;
    [Tooltip("Light (base) slash — half-width of the outer swoosh line that traces the blade TIP. " +
             "The inner line from mid-reach is drawn thinner (slashLineInnerScale).")]
    [SerializeField] private float slashLineWidth = 0.12f;
    [Tooltip("Inner (mid-reach) line's width as a fraction of the tip line — 'вторую потоньше'.")]
    [Range(0.1f, 1f)]
    [SerializeField] private float slashLineInnerScale = 0.6f;
    [Tooltip("Radius of the outer TIP line as a fraction of arcRadius (where the blade tip travels).")]
    [Range(0.1f, 1f)]
    [SerializeField] private float slashTipRadiusFraction = 0.95f;
    [Tooltip("Radius of the inner MID line as a fraction of arcRadius.")]
    [Range(0.1f, 1f)]
    [SerializeField] private float slashMidRadiusFraction = 0.5f;

    // Per-swing data for the slash VFX (arc animation + fading mesh). Set by BeginSlash.
    private float pendingHitTimer = -1f;   // >=0 while a hitDelay countdown is pending
    private bool pendingHitCircular;       // circular flag captured at the swing
    private float extraHitTimer = -1f;     // >=0 while a double-swing's 2nd hit is pending
    private float slashStartTimer = -1f;   // >=0 while waiting to draw the first stroke
    private float slashStartTimer2 = -1f;  // second stroke's start timer (double swing)
    private float slashSweepTimer = -1f;   // >=0 while a stroke's blade is sweeping across the sector
    private float slashSweepDur;           // seconds the current stroke takes to sweep its span
    private float slashSpanDeg;            // full sweep span of the current swing (360 circular, else arcAngle)
    private bool slashSweepReverse;        // resolved crossing direction for the current stroke
    private float slashFadeTimer = -1f;    // >=0 while the just-finished crescent lingers & fades
    private Transform slashObj;            // merged-crescent mesh child
    private Mesh slashMesh;                // rebuilt each frame the sweep draws
    private MeshRenderer slashRenderer;
    private bool slashFailed;              // shader/instantiation failed once — don't retry every swing
    private readonly List<Vector3> slashVerts = new();
    private readonly List<Color> slashCols = new();
    private readonly List<int> slashTris = new();

    // Reactive-skill procs tell subscribers WHICH gameplay swing happened, so the
    // visible attack clip matches the effect — announced ONCE PER REAL SWING (not once
    // per strike; a double swing is still one swing). Null when no subscriber exists.
    public event Action<MeleeSwingKind> Swung;

    /// Seconds between a double swing's first and second strike.
    public float DoubleSwingDelay => doubleSwingDelay;

    /// Current (upgradeable) arc opening angle. Read-only accessor for the view.
    public float ArcAngle => arcAngle;
    // Base geometry captured on Awake so Init can restore it (the arc's reach is a
    // per-RUN parameter; the run's starter must not inherit an upgraded reach).
    private float initialArcAngle;
    private float initialArcRadius;
    private bool capturedInitial;
    private void Awake() { CaptureInitial(); }

    private void OnDestroy()
    {
        // The slash mesh and material are made at runtime, so they go with the weapon.
        if (slashMesh != null) Destroy(slashMesh);
        if (slashRenderer != null && slashRenderer.sharedMaterial != null) Destroy(slashRenderer.sharedMaterial);
    }
    private void CaptureInitial()
    {
        if (capturedInitial) return;
        initialArcAngle = arcAngle;
        initialArcRadius = arcRadius;
        capturedInitial = true;
    }

    public override void Init(RunContext context)
    {
        base.Init(context);
        // Init can run before Awake. Capturing here guarantees the base values exist before they
        // are restored below.
        CaptureInitial();
        movement = GetComponent<HeroMovement>() ?? GetComponentInParent<HeroMovement>();
        cdTimer = 0f;
        pendingHitTimer = -1f;
        extraHitTimer = -1f;
        // Restore per-run defaults so an upgraded starter doesn't carry its rank between runs.
        arcAngle = initialArcAngle;
        arcRadius = initialArcRadius;
        // Pending hits and strokes from a previous run are cancelled so nothing lands or draws
        // after a restart or a deselect.
        StopSlash();
    }


    public override void Tick(RunContext ctx, float dt)
    {
        UpdateSlash(dt);

        if (pendingHitTimer >= 0f)
        {
            pendingHitTimer -= dt;
            if (pendingHitTimer <= 0f)
            {
                pendingHitTimer = -1f;
                Strike(pendingHitCircular);
            }
        }

        // 'Двойной замах' second strike — the same sector.
        if (extraHitTimer >= 0f)
        {
            extraHitTimer -= dt;
            // The second strike always tests the normal arc. A circular swing never gets here
            // because the two procs are exclusive.
            if (extraHitTimer < 0f)
                Strike(false);
        }

        cdTimer -= dt;
        if (cdTimer > 0f) return;

        // With nothing alive, cdTimer is pinned at 0 instead of going negative. The first enemy to
        // appear is swung at immediately, with no built-up cooldown and no backlog of swings.
        if (ctx.Enemies == null || ctx.Enemies.AliveCount == 0)
        {
            cdTimer = 0f; // don't bank cooldown while nothing is alive to hit
            return;
        }

        // The cooldown starts at the swing, not when the damage lands, so hitDelay does not
        // stretch the cadence.
        cdTimer = cooldown;
        Swing();
    }

    private void Swing()
    {
        // A hit already in flight is delivered now BEFORE a new swing can rewrite the
        // single pending slot: falling through would overwrite the flag and silently
        // re-time it. Only reachable when the cooldown is shorter than the hit delays.
        if (pendingHitTimer >= 0f)
        {
            pendingHitTimer = -1f;
            Strike(pendingHitCircular);
        }
        if (extraHitTimer >= 0f)
        {
            extraHitTimer = -1f;
            Strike(false);
        }

        // Tree melee burst: proc rates come from THIS RUN's picked skills.
        // The decision is fixed at swing time so the visual matches the gameplay.
        MeleeSwingKind kind = MeleeSwingKind.Normal;
        if (ctx.Skills != null)
        {
            float circularRate = ctx.Skills.AmountOfEffect(ReactiveEffectKind.CircularAttack);
            if (circularRate > 0f && UnityEngine.Random.value < circularRate)
            {
                kind = MeleeSwingKind.Circular;
            }
            else
            {
                float doubleRate = ctx.Skills.AmountOfEffect(ReactiveEffectKind.DoubleSwing);
                if (doubleRate > 0f && UnityEngine.Random.value < doubleRate)
                    kind = MeleeSwingKind.Double;
            }
        }
        // The swing is announced before any damage or VFX is scheduled, so listeners start the
        // clip on the same frame that hitDelay starts counting.
        Swung?.Invoke(kind);
        // Slash VFX: schedule the crescent stroke(s) against hitDelay.
        BeginSlash(kind);

        // Damage lands on the clip's contact frame.
        if (hitDelay > 0f)
        {
            pendingHitTimer = hitDelay;
            pendingHitCircular = kind == MeleeSwingKind.Circular;
        }
        else
        {
            Strike(kind == MeleeSwingKind.Circular);
        }

        // 'Двойной замах' second strike: the delay measures from the FIRST strike landing.
        if (kind == MeleeSwingKind.Double)
            extraHitTimer = Mathf.Max(0f, hitDelay) + doubleSwingDelay;
    }

    /// Strike the sector. `circular` = the 'Круговой замах' proc: the same reach test
    /// with the opening angle opened to a full 360°.
    private void Strike(bool circular)
    {
        var heroPos = HeroPlanar();
        // Facing comes from the transform; fall back to HeroMovement's facing, else +Y.
        var fwd3 = transform.forward;
        Vector2 facing = new Vector2(fwd3.x, fwd3.z);
        // A near-zero planar forward happens when the transform points straight up or down, so the
        // facing has to come from somewhere else.
        if (facing.sqrMagnitude < 0.0001f)
            facing = movement != null && movement.FacingDir.sqrMagnitude > 0.0001f ? movement.FacingDir : Vector2.up;
        facing = facing.normalized;

        var center = heroPos + facing * forwardOffset;
        // cosHalf is the cosine of half the opening, so a 120° arc gives cos 60° = 0.5, and an
        // enemy counts when its direction is within 60° of facing. A circular swing uses 360° and
        // gives cos 180° = -1, which every direction passes.
        float cosHalf = Mathf.Cos((circular ? 360f : arcAngle) * 0.5f * Mathf.Deg2Rad);
        float radiusSqr = arcRadius * arcRadius;

        var enemies = ctx.Enemies != null ? ctx.Enemies.Alive : null;
        if (enemies == null) return;
        // The loop runs backwards, presumably so that enemies removed from Alive by TakeDamage
        // during the loop don't shift the ones still to be visited.
        for (int i = enemies.Count - 1; i >= 0; i--)
        {
            var e = enemies[i];
            if (e == null || e.IsDead) continue;
            var toEnemy = e.PlanarPos - center;
            float distSqr = toEnemy.sqrMagnitude;
            // The squared reach is compared with the squared distance, so only in-range enemies
            // pay for the square root below.
            if (distSqr > radiusSqr) continue;
            // Zero-distance enemies (e.g. sitting exactly on the centre) count as in-arc.
            if (distSqr < 0.000001f) { e.TakeDamage(ComputeDamage(e.transform.position)); continue; }
            float cos = Vector2.Dot(facing, toEnemy) / Mathf.Sqrt(distSqr);
            if (cos >= cosHalf) e.TakeDamage(ComputeDamage(e.transform.position));
        }
    }

    public override void OnDeselected()
    {
        pendingHitTimer = -1f;
        extraHitTimer = -1f;
        StopSlash();
    }

    public override bool SupportsWeaponParam(WeaponParamType type) =>
        type == WeaponParamType.ArcAngle || type == WeaponParamType.ArcRadius;

    public override bool TryApplyWeaponParam(WeaponParamType type, float amount)
    {
        switch (type)
        {
            case WeaponParamType.ArcAngle:
                // The arc angle stays within 1..360°, and the radius stays at 0.1 or more,
                // whatever the sign or size of the amount applied.
                arcAngle = Mathf.Clamp(arcAngle + amount, 1f, 360f);
                return true;
            case WeaponParamType.ArcRadius:
                arcRadius = Mathf.Max(0.1f, arcRadius + amount);
                return true;
            default:
                return false;
        }
    }

    // ---------------------------------------------------------- slash arc VFX
    // A fading fiery crescent drawn along each stroke's arc, sized by how DEEP the swing
    // reached: a base swing draws a lighter TWO-LINE slash (tip + mid), a 'Длинный выпад'
    // (deep) swing draws one fatter, depth-scaled crescent.

    private bool SlashOn => slashVfx;

    // Radial half-thickness of the crescent, depth-scaled by arcRadius (floored by
    // slashMinThickness).
    private float SlashHalfThickness() =>
        Mathf.Max(slashMinThickness, arcRadius * Mathf.Max(0f, slashThicknessFraction));

    /// Schedules the stroke(s) so the blade reaches `slashContactBias` of its sweep when
    /// the hit lands; a double swing gets a second, reversed stroke for its second hit.
    private void BeginSlash(MeleeSwingKind kind)
    {
        if (!SlashOn) return;
        slashSpanDeg = kind == MeleeSwingKind.Circular ? 360f : arcAngle;
        // The sweep time scales with span / arcAngle to keep a constant angular speed. At 120° and
        // 0.22s, a 360° spin takes 0.66s. The result is never shorter than 0.02s.
        slashSweepDur = Mathf.Max(0.02f, slashSweepSeconds * slashSpanDeg / Mathf.Max(1f, arcAngle));
        float hitAt = Mathf.Max(0f, hitDelay);
        float lead = slashContactBias * slashSweepDur;
        // The stroke starts early so the blade is bias-way through when the hit lands. With
        // hitDelay 0.3, bias 0.5 and a 0.22s sweep, the lead is 0.11, so the stroke starts at
        // 0.19s and the second stroke at 0.3 + 0.17 - 0.11 = 0.36s.
        slashStartTimer = Mathf.Max(0f, hitAt - lead);
        slashStartTimer2 = kind == MeleeSwingKind.Double
            ? Mathf.Max(0f, hitAt + Mathf.Max(0f, doubleSwingDelay) - lead)
            : -1f;
    }

    private void UpdateSlash(float dt)
    {
        if (!SlashOn)
        {
            if (slashRenderer != null) slashRenderer.enabled = false;
            return;
        }
        // The mesh child is created lazily on the first tick. If the shader lookup failed,
        // slashObj stays null and the rest is skipped.
        EnsureSlash();
        if (slashObj == null) return;

        if (slashStartTimer >= 0f)
        {
            slashStartTimer -= dt;
            if (slashStartTimer < 0f) LaunchStroke(false);
        }
        if (slashStartTimer2 >= 0f)
        {
            slashStartTimer2 -= dt;
            // The second stroke is launched with reverse set, so it crosses back the other way
            // from the first.
            if (slashStartTimer2 < 0f) LaunchStroke(true);
        }

        // Only one stroke is animated at a time. Launching the second restarts the sweep and
        // cancels any fade of the first.
        if (slashSweepTimer >= 0f)
        {
            slashSweepTimer += dt;
            float p = Mathf.Clamp01(slashSweepTimer / Mathf.Max(0.001f, slashSweepDur));
            RebuildCrescent(p, 1f);
            if (slashSweepTimer >= slashSweepDur)
            {
                slashSweepTimer = -1f;
                slashFadeTimer = 0f;
            }
        }
        else if (slashFadeTimer >= 0f)
        {
            slashFadeTimer += dt;
            float fade = 1f - Mathf.Clamp01(slashFadeTimer / Mathf.Max(0.001f, slashFadeSeconds));
            RebuildCrescent(1f, fade);
            if (slashFadeTimer >= slashFadeSeconds)
            {
                slashFadeTimer = -1f;
                HideSlash();
            }
        }
    }

    private void LaunchStroke(bool reverse)
    {
        // The per-stroke direction is XORed with the inspector flip, so slashReverse mirrors both
        // strokes of a double swing.
        slashSweepReverse = reverse ^ slashReverse;
        slashSweepTimer = 0f;
        slashFadeTimer = -1f;
        RebuildCrescent(0f, 1f);
    }

    /// <summary>
    /// The depth is judged against the reach captured at start, so only radius added by upgrades
    /// beyond slashDeepMargin switches to the fat crescent.
    /// </summary>
    private bool SlashIsDeep => arcRadius > initialArcRadius + slashDeepMargin;

    /// Draw the crescent out to sweep progress `p`, with its alpha scaled by `fade`. Zero
    /// per-frame allocation — the lists are reused and the mesh is uploaded via SetVertices
    /// (MarkDynamic).
    private void RebuildCrescent(float p, float fade)
    {
        if (slashObj == null || slashMesh == null) return;
        slashVerts.Clear(); slashCols.Clear(); slashTris.Clear();

        if (SlashIsDeep)
        {
            // Deep swing: one fat crescent, depth-scaled by arcRadius.
            AppendBand(arcRadius * Mathf.Clamp01(slashRadiusFraction), SlashHalfThickness(), p, fade);
        }
        else
        {
            // Base swing: a tip line plus a thinner mid-reach line.
            AppendBand(arcRadius * Mathf.Clamp01(slashTipRadiusFraction), slashLineWidth, p, fade);
            AppendBand(arcRadius * Mathf.Clamp01(slashMidRadiusFraction),
                slashLineWidth * Mathf.Clamp01(slashLineInnerScale), p, fade);
        }
        // The mesh is cleared before upload so that a shorter index list never refers to vertices
        // from the previous frame.
        slashMesh.Clear();
        slashMesh.SetVertices(slashVerts); slashMesh.SetColors(slashCols); slashMesh.SetTriangles(slashTris, 0);
        // The renderer is hidden once the fade reaches zero, so a fully transparent mesh is not
        // drawn.
        slashRenderer.enabled = slashVerts.Count > 0 && fade > 0f;
    }

    /// Append one crescent band centred on the spine radius `spineR`, at most
    /// `halfThickMax` thick on each side, swept out to progress `p`. The spine carries an
    /// ember gradient along the sweep; both edges are fully transparent so the band reads
    /// as a soft streak. `fade` scales the alpha while the finished crescent lingers.
    private void AppendBand(float spineR, float halfThickMax, float p, float fade)
    {
        float halfSweep = slashSpanDeg * 0.5f;
        float start = slashSweepReverse ? halfSweep : -halfSweep;
        float end   = slashSweepReverse ? -halfSweep : halfSweep;
        float currentEnd = Mathf.Lerp(start, end, p);
        // There is one slice per 4° of the swept part, clamped to 1..90. A full 120° sweep uses 30
        // slices, and a 360° spin hits the cap of 90.
        int slices = Mathf.Clamp(Mathf.CeilToInt(Mathf.Abs(currentEnd - start) / 4f), 1, 90);
        // The mesh child is scaled by the inverse hero scale, so its local units are world units.
        // The crescent stays at slashGroundHeight above y = 0 whatever the hero's height or scale.
        float groundLocal = slashGroundHeight - transform.position.y;
        int baseVert = slashVerts.Count;

        for (int i = 0; i <= slices; i++)
        {
            float t = (float)i / slices;
            float a = Mathf.Lerp(start, currentEnd, t);
            // The taper is measured against the full sweep, not the drawn part. While the stroke
            // is still growing, the leading tip stays fat and the tail is already pointed.
            float u = Mathf.Clamp01(Mathf.InverseLerp(start, end, a));
            float shape = Mathf.Max(0f, Mathf.Sin(u * Mathf.PI));
            shape = Mathf.Pow(shape, 0.6f);                // fattest mid-sweep; the two tips taper to a point
            float half = halfThickMax * shape;
            float rad = a * Mathf.Deg2Rad;
            float sin = Mathf.Sin(rad), cos = Mathf.Cos(rad);
            // The angle is measured from local +Z, with sin on X, so 0° is straight ahead. Points
            // are offset by forwardOffset to match the damage centre.
            Vector3 inner = new Vector3(sin * (spineR - half), groundLocal, forwardOffset + cos * (spineR - half));
            Vector3 spineV = new Vector3(sin * spineR,         groundLocal, forwardOffset + cos * spineR);
            Vector3 outer = new Vector3(sin * (spineR + half), groundLocal, forwardOffset + cos * (spineR + half));
            slashVerts.Add(inner); slashVerts.Add(spineV); slashVerts.Add(outer);

            // Ember tint along the sweep: dark red → orange, then orange → gold at the end.
            Color spineCol = t < 0.82f
                ? Color.Lerp(new Color(0.5f, 0.07f, 0.02f), new Color(1f, 0.36f, 0.05f), t / 0.82f)
                : Color.Lerp(new Color(1f, 0.36f, 0.05f), new Color(1f, 0.82f, 0.35f), (t - 0.82f) / 0.18f);
            float alpha = 0.72f * fade;
            Color edgeCol = spineCol;
            edgeCol.a = 0f;
            spineCol.a = alpha;
            slashCols.Add(edgeCol); slashCols.Add(spineCol); slashCols.Add(edgeCol);
        }

        for (int i = 0; i < slices; i++)
        {
            // Each slice contributes three vertices: inner, spine and outer. Two quads join
            // neighbouring slices, from inner to spine and from spine to outer.
            int a = baseVert + i * 3, b = baseVert + (i + 1) * 3;
            slashTris.Add(a); slashTris.Add(a + 1); slashTris.Add(b + 1);
            slashTris.Add(a); slashTris.Add(b + 1); slashTris.Add(b);
            slashTris.Add(a + 1); slashTris.Add(a + 2); slashTris.Add(b + 2);
            slashTris.Add(a + 1); slashTris.Add(b + 2); slashTris.Add(b + 1);
        }
    }

    private void HideSlash()
    {
        if (slashRenderer != null) slashRenderer.enabled = false;
        if (slashMesh != null) slashMesh.Clear();
    }

    private void StopSlash()
    {
        slashStartTimer = slashStartTimer2 = slashSweepTimer = slashFadeTimer = -1f;
        HideSlash();
    }

    private Vector3 InvHeroScale()
    {
        var s = transform.lossyScale;
        return new Vector3(1f / Mathf.Max(0.0001f, s.x), 1f / Mathf.Max(0.0001f, s.y), 1f / Mathf.Max(0.0001f, s.z));
    }

    private void EnsureSlash()
    {
        if (slashObj != null || slashFailed) return;
        var mat = BuildSlashMaterial();
        // slashFailed stops the shader lookup from being repeated every frame once it has failed.
        if (mat == null) { slashFailed = true; return; }   // no usable shader → quiet no-op forever
        var go = new GameObject("MeleeSlashArc");
        go.transform.SetParent(transform, false);
        // The inverse lossy scale cancels the hero's scale, so the crescent's local units are
        // world units.
        go.transform.localScale = InvHeroScale();
        go.transform.localRotation = Quaternion.identity;
        slashObj = go.transform;

        var mf = go.AddComponent<MeshFilter>();
        slashMesh = new Mesh { name = "MeleeSlashArc" };
        slashMesh.MarkDynamic();                    // rebuilt every frame during the sweep
        mf.sharedMesh = slashMesh;
        slashRenderer = go.AddComponent<MeshRenderer>();
        slashRenderer.sharedMaterial = mat;
        slashRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        slashRenderer.receiveShadows = false;
        slashRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        slashRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        slashRenderer.enabled = false;
    }

    private Material BuildSlashMaterial()
    {
        // Sprites/Default honours vertex colours. Fall back gracefully so the VFX can never
        // break the build on an unexpected pipeline.
        var shader = Shader.Find("Sprites/Default")
                  ?? Shader.Find("Universal Render Pipeline/Unlit")
                  ?? Shader.Find("Unlit/Color");
        if (shader == null)
        {
            // Developer-facing: a missing shader is a build defect; slashFailed stops retries.
            Debug.LogWarning("[MeleeArcWeapon] No usable shader found — slash VFX disabled (gameplay unaffected).");
            return null;
        }

        var m = new Material(shader) { name = "MeleeSlashArcMat" };
        // The material colour is set to white, so the vertex colours alone decide tint and alpha.
        if (m.HasProperty("_Color")) m.SetColor("_Color", Color.white);   // vertex colour carries the tint
        // The transparent queue lets the alpha-edged band blend over the ground instead of being
        // sorted with opaque geometry.
        m.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
        return m;
    }
}
