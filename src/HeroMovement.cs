using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Moves the hero on the ground plane (XZ) from the keyboard — W/A/S/D or the arrow keys — at
/// <c>Stats.Value(MoveSpeed)</c> world units per second, and turns the hero to face where it
/// moves. <see cref="FacingDir"/> keeps the last direction while the hero stands still.
/// </summary>
public class HeroMovement : MonoBehaviour
{
    private RunContext ctx;

    /// <summary>Planar facing (x = world X, y = world Z), unit length. Starts facing +Z.</summary>
    public Vector2 FacingDir { get; private set; } = Vector2.up;

    public void Init(RunContext context)
    {
        ctx = context;
        FacingDir = Vector2.up;
    }

    private void Update()
    {
        if (ctx == null || ctx.Stats == null) return;
        float dt = Time.deltaTime;
        // A paused run (time scale 0) and a dead hero stand still.
        if (dt <= 0f || (ctx.Health != null && ctx.Health.IsDead)) return;

        Vector2 input = ReadInput();
        if (input.sqrMagnitude < 0.0001f) return;
        // Normalised, so a diagonal is no faster than a straight line.
        Vector2 dir = input.normalized;
        FacingDir = dir;

        float step = ctx.Stats.Value(StatType.MoveSpeed) * dt;
        transform.position += new Vector3(dir.x, 0f, dir.y) * step;
        transform.rotation = Quaternion.LookRotation(new Vector3(dir.x, 0f, dir.y), Vector3.up);
    }

    private static Vector2 ReadInput()
    {
        Keyboard kb = Keyboard.current;
        if (kb == null) return Vector2.zero;
        float x = 0f, y = 0f;
        if (kb.dKey.isPressed || kb.rightArrowKey.isPressed) x += 1f;
        if (kb.aKey.isPressed || kb.leftArrowKey.isPressed)  x -= 1f;
        if (kb.wKey.isPressed || kb.upArrowKey.isPressed)    y += 1f;
        if (kb.sKey.isPressed || kb.downArrowKey.isPressed)  y -= 1f;
        return new Vector2(x, y);
    }
}
