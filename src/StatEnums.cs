/// <summary>
/// Enumerations for character stats, the origin and arithmetic kind of a stat modifier, and the
/// kinds of meta progression effect.
/// </summary>
public enum StatType
{
    Attack,
    MaxHP,
    Armor,
    MoveSpeed,
    MagnetRadius,
    DarkDamageMult,
    DarkResist,
    ParryChance,
}

public enum ModSource
{
    /// <summary>
    /// Base is the zero member, so an unset ModSource reads as Base.
    /// </summary>
    Base,
    Meta,
    Tree,
    Temporary,
}

public enum ModType
{
    Flat,
    PercentAdd,
    PercentMult,
}

public enum MetaEffectKind
{
    AttackFlat,
    MaxHpFlat,
    ArmorFlat,
    MoveSpeedFlat,
    MagnetRadiusFlat,
    DarkDamageFlat,
    DarkResistFlat,
    StartRadiusBonus,
    DecayReductionPercent,
    CoinBonusPercent,
    XpBonusPercent,
    LightRegenFlat,
}
