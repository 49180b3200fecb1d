using System;
using UnityEngine;

/// <summary>
/// The run's starting values (Resources/RunConfig). The menu writes <see cref="HeroClass"/> and
/// <see cref="MetaLoadout"/> writes the meta bonuses before the Game scene loads;
/// <see cref="RunContextHost"/> reads both when the run starts. The same asset object lives for the
/// whole session, so those writes reach the Game scene.
/// </summary>
[CreateAssetMenu(fileName = "RunConfig", menuName = "Witherlight/Run Config")]
public class RunConfigSO : ScriptableObject
{
    [Header("Hero")]
    [Tooltip("Weapon class of the run's hero. Written by the menu's START.")]
    [SerializeField] private HeroCombat.WeaponClass heroClass = HeroCombat.WeaponClass.Melee;

    [Header("Base stats (HeroStats, source Base)")]
    [Tooltip("The universal damage scale: Melee 1.0 = 30 at Attack 30.")]
    [SerializeField] private float attack = 30f;
    [SerializeField] private float maxHP = 100f;
    [Tooltip("Flat damage taken off each contact hit.")]
    [SerializeField] private float armor = 0f;
    [Tooltip("World units per second.")]
    [SerializeField] private float moveSpeed = 4f;
    [Tooltip("Radius within which sparks fly to the hero.")]
    [SerializeField] private float magnetRadius = 1.5f;
    [Tooltip("Damage multiplier against targets outside the light (clamped 0..1 by the weapons).")]
    [SerializeField] private float darkDamageMult = 0.5f;
    [Tooltip("Fraction of the dark's damage over time that is resisted.")]
    [SerializeField] private float darkResist = 0f;
    [Tooltip("Chance (0..1) to parry a contact hit.")]
    [SerializeField] private float parryChance = 0f;

    /// <summary>
    /// Meta bonuses by <see cref="MetaEffectKind"/>, summed by MetaLoadout. Kept in memory only: the
    /// loadout rewrites them before every run. Percent kinds are fractions (0.10 = +10%).
    /// </summary>
    [NonSerialized] private float[] metaBonuses;

    public HeroCombat.WeaponClass HeroClass
    {
        get => heroClass;
        set => heroClass = value;
    }

    /// <summary>Fractional coin bonus, as <see cref="RunPayout.Compute"/> takes it.</summary>
    public float CoinBonusPercent => MetaBonus(MetaEffectKind.CoinBonusPercent);

    public float BaseStat(StatType stat)
    {
        switch (stat)
        {
            case StatType.Attack:         return attack;
            case StatType.MaxHP:          return maxHP;
            case StatType.Armor:          return armor;
            case StatType.MoveSpeed:      return moveSpeed;
            case StatType.MagnetRadius:   return magnetRadius;
            case StatType.DarkDamageMult: return darkDamageMult;
            case StatType.DarkResist:     return darkResist;
            case StatType.ParryChance:    return parryChance;
            default: return 0f;
        }
    }

    public float MetaBonus(MetaEffectKind kind)
    {
        return metaBonuses != null ? metaBonuses[(int)kind] : 0f;
    }

    public void ClearMetaBonuses()
    {
        metaBonuses = new float[Enum.GetValues(typeof(MetaEffectKind)).Length];
    }

    public void AddMetaBonus(MetaEffectKind kind, float amount)
    {
        if (metaBonuses == null) ClearMetaBonuses();
        metaBonuses[(int)kind] += amount;
    }
}
