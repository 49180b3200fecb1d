using UnityEngine;

/// <summary>
/// The hero's hand: picks the run's weapon by class (Melee → <see cref="MeleeArcWeapon"/>,
/// Ranged → <see cref="RangedProjectileWeapon"/>, both components on the Hero), Inits it, stands
/// the other one down, and ticks the active one every frame. Skills reach the weapon through
/// <see cref="ActiveWeapon"/>.
/// </summary>
public class HeroCombat : MonoBehaviour
{
    public enum WeaponClass
    {
        Melee,
        Ranged,
    }

    private RunContext ctx;

    /// <summary>The weapon of this run's class; null before Init or when the Hero lacks it.</summary>
    public WeaponBehaviour ActiveWeapon { get; private set; }

    public void Init(RunContext context, WeaponClass weaponClass)
    {
        ctx = context;
        WeaponBehaviour melee = GetComponent<MeleeArcWeapon>();
        WeaponBehaviour ranged = GetComponent<RangedProjectileWeapon>();
        WeaponBehaviour other = weaponClass == WeaponClass.Ranged ? melee : ranged;
        if (other != null) other.OnDeselected();
        ActiveWeapon = weaponClass == WeaponClass.Ranged ? ranged : melee;
        if (ActiveWeapon != null) ActiveWeapon.Init(ctx);
    }

    private void Update()
    {
        if (ctx == null || ActiveWeapon == null) return;
        float dt = Time.deltaTime;
        // Paused (level-up, pause menu, result screen) or dead: the weapon does nothing.
        if (dt <= 0f || (ctx.Health != null && ctx.Health.IsDead)) return;
        ActiveWeapon.Tick(ctx, dt);
    }
}
