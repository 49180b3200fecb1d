/// <summary>
/// Run skill: a share of every <see cref="HeroDealtDamage"/> heals the hero.
/// Share = <c>rank * ctx.Skills.AmountOfEffect(Lifesteal)</c>, e.g. rank 2 at 0.03 heals 6% of
/// the damage dealt.
/// </summary>
public class LifestealEffect : RunEffect
{
    int rank;

    public override void Activate(RunContext context)
    {
        base.Activate(context);
        EventBus.Subscribe<HeroDealtDamage>(OnDealtDamage);
    }

    public override void Deactivate()
    {
        EventBus.Unsubscribe<HeroDealtDamage>(OnDealtDamage);
    }

    public override void OnRank(int rank) { this.rank = rank; }

    void OnDealtDamage(HeroDealtDamage e)
    {
        if (ctx == null || ctx.Health == null || ctx.Skills == null || ctx.Health.IsDead) return;
        float share = rank * ctx.Skills.AmountOfEffect(ReactiveEffectKind.Lifesteal);
        if (share > 0f) ctx.Health.Heal(e.Amount * share);
    }
}
