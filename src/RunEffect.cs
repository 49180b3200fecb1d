/// <summary>
/// Base class for run-skill behaviours attached to the hero. Concrete effects override the
/// virtual hooks they need; <see cref="Create"/> maps a reactive effect kind to its effect.
/// <para>
/// Effects are told when their reactive level changes (<see cref="OnRank"/>) so that flat-amount
/// models (e.g. regen per second) can be recalculated in one obvious place.
/// </para>
/// </summary>
public abstract class RunEffect
{
    protected RunContext ctx;

    /// <summary>
    /// Overrides must call this first so ctx is set before they read it.
    /// </summary>
    public virtual void Activate(RunContext context) { ctx = context; }
    public virtual void Deactivate() { }

    /// <summary>Called once per frame while this effect is active.</summary>
    public virtual void Tick(float dt) { }

    /// <summary>Called with the node's current reactive level every time it changes.</summary>
    public virtual void OnRank(int rank) { }

    /// <summary>
    /// Returns null for kinds with no behaviour, so callers must check the result.
    /// </summary>
    public static RunEffect Create(ReactiveEffectKind kind)
    {
        switch (kind)
        {
            case ReactiveEffectKind.KillBurst:      return new KillBurstEffect();
            case ReactiveEffectKind.Lifesteal:      return new LifestealEffect();
            case ReactiveEffectKind.ThornsAura:     return new ThornsAuraEffect();
            case ReactiveEffectKind.RegenInDark:    return new RegenInDarkEffect();
            case ReactiveEffectKind.Counter:        return new CounterEffect();
            case ReactiveEffectKind.DoubleSwing:    return new DoubleSwingEffect();
            case ReactiveEffectKind.CircularAttack: return new CircularAttackEffect();
            case ReactiveEffectKind.RegenInLight:   return new RegenInLightEffect();
            case ReactiveEffectKind.Reflect:        return new ReflectEffect();
            default: return null;
        }
    }
}
