using UnityEngine;

/// <summary>
/// The hero's HP. MaxHP is the <see cref="StatType.MaxHP"/> stat. A contact hit from an enemy goes
/// through <see cref="TakeHit"/>: the invulnerability window, a parry roll (ParryChance; with the
/// Counter skill the parry strikes the attacker back), the Reflect skill's share thrown back at
/// the attacker, then Armor. Standing outside the light burns HP over time (times the dark
/// multiplier, less DarkResist); standing in it regenerates by the light regen bonus. HP 0 →
/// <see cref="HeroDied"/>, once.
/// </summary>
public class HeroHealth : MonoBehaviour
{
    [Header("Hits")]
    [Tooltip("Seconds after a landed hit during which further contact hits are ignored, so a pack " +
             "in contact can't drain the hero in a single frame.")]
    [SerializeField] private float invulnerabilityWindow = 0.3f;

    [Header("Darkness")]
    [Tooltip("HP lost per second while the hero stands outside the light, before the dark " +
             "multiplier (RegenInDark skill) and DarkResist.")]
    [SerializeField] private float darkDamagePerSecond = 4f;

    private RunContext ctx;
    private float invulnerableTimer;
    private float darkDotMultiplier = 1f;
    private float lightRegenBonus;
    private bool dead;

    public float CurrentHP { get; private set; }

    public float MaxHP => ctx != null && ctx.Stats != null ? ctx.Stats.Value(StatType.MaxHP) : 0f;

    public bool IsDead => dead;

    /// <summary>Joins the run at full HP, alive, with no skill bonuses.</summary>
    public void Init(RunContext context)
    {
        ctx = context;
        dead = false;
        invulnerableTimer = 0f;
        darkDotMultiplier = 1f;
        lightRegenBonus = 0f;
        CurrentHP = MaxHP;
    }

    /// <summary>Sets HP from a resumed run's snapshot, capped at MaxHP.</summary>
    public void RestoreHP(float hp)
    {
        CurrentHP = Mathf.Clamp(hp, 0f, MaxHP);
    }

    /// <summary>Scales the dark's damage over time (RegenInDark sets 0.5, and 1 when removed).</summary>
    public void SetDarkDotMultiplier(float multiplier) => darkDotMultiplier = Mathf.Max(0f, multiplier);

    /// <summary>HP per second regenerated while the hero stands in the light (RegenInLight).</summary>
    public void SetLightRegenBonus(float perSecond) => lightRegenBonus = Mathf.Max(0f, perSecond);

    /// <summary>A contact hit of <paramref name="amount"/> from <paramref name="attacker"/>.</summary>
    public void TakeHit(float amount, Enemy attacker)
    {
        if (dead || ctx == null || amount <= 0f) return;
        if (invulnerableTimer > 0f) return;

        Vector3 heroPos = transform.position;
        Vector3 incoming = attacker != null ? heroPos - attacker.transform.position : Vector3.zero;
        bool attackerAlive = attacker != null && !attacker.IsDead;

        // Parry: the whole hit is turned aside. With the Counter skill the parry also strikes the
        // attacker for Counter's amount × Attack.
        float parryChance = ctx.Stats != null ? ctx.Stats.Value(StatType.ParryChance) : 0f;
        if (parryChance > 0f && Random.value < parryChance)
        {
            float counter = ctx.Skills != null ? ctx.Skills.AmountOfEffect(ReactiveEffectKind.Counter) : 0f;
            if (counter > 0f && attackerAlive)
            {
                ParryVfx.EmitCounter(heroPos, incoming);
                attacker.TakeDamage(counter * ctx.Stats.Value(StatType.Attack));
            }
            else
            {
                ParryVfx.Emit(heroPos, incoming);
            }
            return;
        }

        // Reflect: its share (0..1) of the hit goes back to the attacker and is not taken.
        float reflectShare = ctx.Skills != null ? Mathf.Clamp01(ctx.Skills.AmountOfEffect(ReactiveEffectKind.Reflect)) : 0f;
        if (reflectShare > 0f && attackerAlive)
        {
            float reflected = amount * reflectShare;
            attacker.TakeDamage(reflected);
            attacker.PlayReflectVfx(reflected);
            amount -= reflected;
        }

        // Example: a hit of 8 with 30% reflected and Armor 2 → 8 − 2.4 − 2 = 3.6 taken.
        float armor = ctx.Stats != null ? ctx.Stats.Value(StatType.Armor) : 0f;
        float taken = Mathf.Max(0f, amount - armor);
        invulnerableTimer = invulnerabilityWindow;
        if (taken <= 0f) return;

        EventBus.Publish(new HeroHit { Amount = taken });
        Damage(taken);
    }

    /// <summary>Adds HP, capped at MaxHP. A dead hero is not healed.</summary>
    public void Heal(float amount)
    {
        if (dead || amount <= 0f) return;
        CurrentHP = Mathf.Min(MaxHP, CurrentHP + amount);
    }

    private void Update()
    {
        if (ctx == null || dead) return;
        float dt = Time.deltaTime;
        if (dt <= 0f) return;

        if (invulnerableTimer > 0f) invulnerableTimer -= dt;

        bool lit = ctx.Light == null || ctx.Light.IsLit(transform.position);
        if (!lit)
        {
            float resist = ctx.Stats != null ? Mathf.Clamp01(ctx.Stats.Value(StatType.DarkResist)) : 0f;
            Damage(darkDamagePerSecond * darkDotMultiplier * (1f - resist) * dt);
        }
        else if (lightRegenBonus > 0f)
        {
            Heal(lightRegenBonus * dt);
        }
    }

    private void Damage(float amount)
    {
        if (dead || amount <= 0f) return;
        CurrentHP = Mathf.Max(0f, CurrentHP - amount);
        if (CurrentHP <= 0f)
        {
            dead = true;
            EventBus.Publish(new HeroDied());
        }
    }
}
