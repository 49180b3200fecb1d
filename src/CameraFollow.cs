using UnityEngine;

/// <summary>
/// Top-down camera that follows the hero on the X/Z plane while keeping a
/// fixed height (Y) and the rotation it has in the scene.
/// </summary>
public class CameraFollow : MonoBehaviour
{
    [Tooltip("How quickly the camera catches up to the hero (smaller = snappier).")]
    [SerializeField] private float smoothTime = 0.18f;

    [SerializeField] private Transform target;

    /// <summary>
    /// Taken once in Start from the height the camera is placed at.
    /// </summary>
    private float fixedHeight;
    private Vector3 velocity;
    private bool   snapped;

    /// <summary>The target is resolved at runtime.</summary>
    public void Init(RunContext ctx)
    {
        if (ctx != null && ctx.Hero != null)
            target = ctx.Hero;

        // The next LateUpdate jumps to the hero, so a new target does not pull the camera across
        // the map.
        snapped = false;   // re-snap on the next frame
    }

    private void Start()
    {
        // Keep whatever height the camera was authored at; only X/Z position
        // is driven at runtime.
        fixedHeight = transform.position.y;

        // Lazy fallback so a bare scene still works if Init() wasn't called.
        if (target == null)
        {
            // Looked up by name, so a hero object named anything else is not found.
            GameObject hero = GameObject.Find("Hero");
            if (hero != null)
                target = hero.transform;
        }
    }

    private void LateUpdate()
    {
        if (target == null)
            return;

        Vector3 goal = new Vector3(target.position.x, fixedHeight, target.position.z);

        // First frame after (re)init: jump straight to the goal instead of
        // smoothing in from the previous position.
        if (!snapped)
        {
            transform.position = goal;
            // Velocity reset so SmoothDamp does not carry speed from before the snap.
            velocity = Vector3.zero;
            snapped = true;
            return;
        }

        transform.position = Vector3.SmoothDamp(transform.position, goal, ref velocity, smoothTime);
    }
}
