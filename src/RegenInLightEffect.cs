/// <summary>
/// Run skill: regeneration in lit areas.
/// <para>
/// Contract: <c>bonus = rank * ctx.Skills.AmountOfEffect(RegenInLight)</c>
/// (rank = this node's reactive level, pushed via <see cref="OnRank"/>), handed to
/// <see cref="HeroHealth"/> as the light regeneration bonus.
/// </para>
/// <para>
/// On Deactivate the light bonus is cleared so a removed node never leaves its regen behind.
/// </para>
/// </summary>
public class RegenInLightEffect : RunEffect
{
    public override void OnRank(int rank)
    {
        // Without context or skills the amount is 0, so the bonus is set to zero rather than left
        // stale.
        float amount = ctx != null && ctx.Skills != null
            ? ctx.Skills.AmountOfEffect(ReactiveEffectKind.RegenInLight)
            : 0f;
        // Example: rank 3 with an effect amount of 0.5 gives a light regen bonus of 1.5.
        ctx?.Health?.SetLightRegenBonus(rank * amount);
    }

    public override void Deactivate()
    {
        ctx?.Health?.SetLightRegenBonus(0f);
    }
}
