using UnityEngine;

/// <summary>
/// Drives a type's character model from its actual movement: the Animator's <c>Speed</c> float tracks the
/// enemy's planar travel speed, so the authored walk cycle plays FASTER for a fast type, slower for a tank, and
/// freezes while one stands still. Each discrete contact attack (the enemy's <c>Attacked</c> event) fires the
/// Animator's <c>Attack</c> trigger once.
///
/// Lives on the enemy root; the Animator sits on the character model below it. Each frame the model mount's local Y
/// is adjusted so the feet sit on the ground. Facing is NOT handled here — <c>Enemy.Tick</c> already rotates the whole
/// root toward the hero, which carries the model along.
/// </summary>
public class EnemyAnimator : MonoBehaviour
{
    static readonly int SpeedHash = Animator.StringToHash("Speed");
    static readonly int AttackHash = Animator.StringToHash("Attack");

    [Header("Wiring (auto-found if left empty)")]
    [Tooltip("Animator on the character model (a child of the enemy root).")]
    [SerializeField] Animator animator;
    [Tooltip("The model MOUNT node whose local Y is adjusted every frame so the feet sit on the ground " +
             "(the root is spawned at spawnHeight and scaled per type, so the offset is dynamic). Must NOT be " +
             "the Animator's own transform — the baked clips write that one every frame.")]
    [SerializeField] Transform model;
    [Tooltip("Distance from the model's pivot DOWN to its feet, in the model child's parent units (bind pose). " +
             "Measured and set by EnemyCharacterSetup from the mesh bounds.")]
    [SerializeField] float feetOffset;

    [Header("Tuning")]
    [Tooltip("Planar speed (units/sec) at which the walk clip plays at 1× — the clip's authored ground speed. " +
             "Types faster than this play the cycle faster; a stopped enemy freezes it.")]
    [SerializeField] float referenceWalkSpeed = 2.5f;
    [Tooltip("How quickly the Speed parameter eases toward the measured value (smaller = snappier).")]
    [SerializeField] float speedDamping = 0.08f;
    [Tooltip("Cap on the Speed parameter so an extreme type can't play the walk absurdly fast.")]
    [SerializeField] float maxSpeedParam = 2.5f;

    Enemy enemy;
    Vector3 lastPos;
    float smoothedSpeed;
    bool snapNextFrame;

    void Awake()
    {
        enemy = GetComponent<Enemy>();
        if (animator == null) animator = GetComponentInChildren<Animator>(true);
        // The Animator's own transform is never used as the model, because its clips overwrite it
        // every frame.
        if (model == null && animator != null && animator.transform.parent != transform)
            model = animator.transform.parent;
        // Subscribed once in Awake and removed in OnDestroy, so pooling with OnEnable does not
        // double the subscription.
        if (enemy != null) enemy.Attacked += OnAttacked;
    }

    void OnDestroy()
    {
        if (enemy != null) enemy.Attacked -= OnAttacked;
    }

    void OnEnable()
    {
        // Reused from the pool at a new spot — re-baseline so the first frame doesn't read a giant
        // jump as running speed, and so the walk cycle eases in instead of starting at full speed.
        smoothedSpeed = 0f;
        snapNextFrame = true;
    }

    void Update()
    {
        float dt = Time.deltaTime;
        if (animator == null || dt <= 0f) return;

        // Runs before the snap-frame return, so feet are grounded even on the first frame after
        // reuse.
        DropFeetToGround();

        Vector3 pos = transform.position;
        if (snapNextFrame)
        {
            lastPos = pos;
            snapNextFrame = false;
            return;
        }

        Vector3 moved = pos - lastPos;
        moved.y = 0f;                        // planar only — Y is just the model's stand-height
        lastPos = pos;

        // Normalised by the reference speed. 5 units/s against 2.5 gives 2×, capped at
        // maxSpeedParam.
        float measured = Mathf.Min(maxSpeedParam, (moved.magnitude / dt) / Mathf.Max(0.01f, referenceWalkSpeed));
        // Frame-rate-independent easing: after one speedDamping interval about 63% of the gap has
        // closed.
        smoothedSpeed = Mathf.Lerp(smoothedSpeed, measured, 1f - Mathf.Exp(-dt / Mathf.Max(0.001f, speedDamping)));
        animator.SetFloat(SpeedHash, smoothedSpeed);
    }

    void DropFeetToGround()
    {
        if (model == null) return;
        float scaleY = Mathf.Max(0.0001f, transform.lossyScale.y);
        // Cancels the root's height in the mount's local units, then adds the pivot-to-feet
        // distance. Example: a root at y 1 with scale 2 gives -0.5 + feetOffset.
        float targetY = -transform.position.y / scaleY + feetOffset;
        Vector3 local = model.localPosition;
        if (!Mathf.Approximately(local.y, targetY))
            model.localPosition = new Vector3(local.x, targetY, local.z);
    }

    void OnAttacked()
    {
        if (animator != null) animator.SetTrigger(AttackHash);
    }
}
