using UnityEngine;

/// <summary>
/// Strategy for an equipped weapon. The two concrete strategies differ ONLY in delivery
/// shape (melee arc / ranged projectile) — never in the damage layers below:
/// finalDamage = Attack(=BaseHealth) * damageScale, times the dark multiplier for targets
/// outside the light. Attack is the single universal damage scale;
/// damageScale is just this weapon's relative power (Melee 1.0 = 30 at Attack 30,
/// Ranged 0.4 = 12 — the shipped 30/12 base split).
/// </summary>
public abstract class WeaponBehaviour : MonoBehaviour
{
    [Header("Damage (base lives in HeroStats.Attack — NOT here)")]
    [Tooltip("Relative power of THIS weapon (a shape parameter, not the base damage). " +
             "finalDamage = HeroStats.Value(Attack) * damageScale * darkMult. Melee 1.0 (=30 at Attack 30), " +
             "Ranged 0.4 (=12) — the 30/12 base split.")]
    [SerializeField] protected float damageScale = 1f;

    protected RunContext ctx;

    /// <summary>One attack-decision tick while this weapon is the hero's "hand" (the Hotbar
    /// active weapon or the Use leg — either may be null for the cleared half). MUST
    /// stand down unconditionally whenever either the equipped SLOT or the Use leg declines service
    /// (the Drill's mining, a busy forge, a disarmed Use-Ability) by returning early, so a
    /// ticked-but-passive weapon never slaughters what the player is plainly doing.</summary>
    public abstract void Tick(RunContext ctx, float dt);

    public virtual void Init(RunContext context) { ctx = context; }

    /// <summary>Called when this weapon's slot (or the Use leg) stops being the hand. Base is a no-op
    /// — every persistent hand weapon (Melee sword, Ranged wand, Drill) runs off <see cref="Tick"/>
    /// alone — so only an effect that outlives being the hand overrides it (OrbitalWeapon
    /// cleanup).</summary>
    public virtual void OnDeselected() { }

    /// <summary>True only if this weapon delivers the given weapon parameter — the
    /// generic seam <c>WeaponParamApplyEffect</c> uses to target a weapon without naming
    /// a concrete type. Array lifecycle (spawn/despawn by count cap, per DESIGN.md's Orbital
    /// decision) lives in the subclass that declares support.</summary>
    public virtual bool SupportsWeaponParam(WeaponParamType type) { return false; }

    /// <summary>Apply one row's <paramref name="amount"/> of a supported weapon parameter
    /// — a weapon re-reads its own live constants every Tick, so "applying" is
    /// just shifting them, immediately, per purchase. Returns false (and changes nothing) for any
    /// <paramref name="type"/> this weapon doesn't support — lets upgrade leaf logic run against
    /// every equipped weapon without ever crashing on a mismatch.</summary>
    public virtual bool TryApplyWeaponParam(WeaponParamType type, float amount) { return false; }

    /// <summary>finalDamage = Attack(=BaseHealth) * damageScale, times the dark multiplier
    /// when the target stands outside the light.</summary>
    protected float ComputeDamage(Vector3 targetWorldPos)
    {
        // This assumes Stats is non-null; unlike Light it has no guard.
        float damage = ctx.Stats.Value(StatType.Attack) * damageScale;
        // Without a light controller every target counts as lit, so the full damage applies.
        bool targetInDark = ctx.Light != null && !ctx.Light.IsLit(targetWorldPos);
        // The dark multiplier is clamped to 0..1, so fighting in the dark can weaken damage but
        // never boost it.
        float darkMult = Mathf.Clamp01(ctx.Stats.Value(StatType.DarkDamageMult));
        return damage * (targetInDark ? darkMult : 1f);
    }

    protected Vector2 HeroPlanar()
    {
        Vector3 p = ctx.Hero != null ? ctx.Hero.position : Vector3.zero;
        return new Vector2(p.x, p.z);
    }
}
