using System.Collections.Generic;
using UnityEngine;

/// A straight-line shot on the XZ plane with its own range, pierce budget and a list of
/// enemies already hit during this flight.
public class Projectile : MonoBehaviour
{
    private Vector2 dir;
    private float speed;
    private float maxDistance;
    private float travelled;
    private int pierceRemaining;

    /// Planar XZ position of this projectile (projectile movement lives in X/Z).
    public Vector2 PlanarPos => new Vector2(transform.position.x, transform.position.z);

    public int PierceRemaining => pierceRemaining;

    /// <summary>
    /// This holds enemies already hit on this flight, presumably so the caller can avoid damaging
    /// the same enemy twice. It is cleared on every Init for pooled reuse.
    /// </summary>
    public readonly List<Enemy> HitThisFlight = new List<Enemy>(4);

    public void Init(Vector3 origin, Vector2 direction, float projectileSpeed, float range, int pierce)
    {
        transform.position = origin;
        // A zero direction falls back to +Y in the plane, which is world +Z, so the shot never has
        // a NaN heading.
        dir = direction.sqrMagnitude > 0.000001f ? direction.normalized : Vector2.up;
        speed = projectileSpeed;
        maxDistance = range;
        travelled = 0f;
        // A negative pierce is treated as 0, meaning the shot is recycled on its first hit.
        pierceRemaining = Mathf.Max(0, pierce);
        HitThisFlight.Clear();
        if (dir.sqrMagnitude > 0.000001f)
            transform.rotation = Quaternion.LookRotation(new Vector3(dir.x, 0f, dir.y), Vector3.up);
    }

    /// Advance along the XZ plane. Returns false once the per-projectile range is exceeded.
    public bool Advance(float dt)
    {
        float step = speed * dt;
        travelled += step;
        Vector3 p = transform.position;
        transform.position = new Vector3(p.x + dir.x * step, p.y, p.z + dir.y * step);
        // The distance counts the requested step even past maxDistance. With range 10 and a step
        // of 0.4 at 9.8, the shot moves to 10.2 and then reports false.
        return travelled < maxDistance;
    }

    /// Decrement pierce for a new enemy contact. Returns true if the projectile is now finished
    /// (used by the caller to know it can be recycled after this hit).
    public bool RegisterHitAndShouldRecycle()
    {
        // The pierce count is spent one per hit, and the hit that finds it at 0 recycles the shot.
        // With pierce 2, the shot passes two enemies and stops on the third.
        if (pierceRemaining <= 0) return true;
        pierceRemaining--;
        return false;
    }
}
