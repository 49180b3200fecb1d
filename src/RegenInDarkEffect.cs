/// <summary>
/// Run skill: sets the shared <see cref="HeroHealth"/> dark damage-over-time multiplier to
/// <see cref="DotMultiplier"/> while active and restores it to 1 on deactivation.
/// </summary>
public class RegenInDarkEffect : RunEffect
{
    /// <summary>
    /// Halves dark damage-over-time while active.
    /// </summary>
    const float DotMultiplier = 0.5f;

    public override void Activate(RunContext context)
    {
        base.Activate(context);
        ctx?.Health?.SetDarkDotMultiplier(DotMultiplier);
    }

    public override void Deactivate()
    {
        // Resets to 1 rather than a stored value, so another multiplier set meanwhile is
        // overwritten.
        ctx?.Health?.SetDarkDotMultiplier(1f);
    }
}
