/// <summary>
/// Enumerations that classify skills, their reactive effects, what granted a run upgrade, which
/// weapon parameter a skill tunes, and the style of a melee swing.
/// </summary>
public enum SkillKind
{
    Stat,
    WeaponParam,
    ReactiveEffect,
}

public enum ReactiveEffectKind
{
    KillBurst,
    Lifesteal,
    ThornsAura,
    RegenInDark,
    Counter,
    DoubleSwing,
    CircularAttack,
    RegenInLight,
    Reflect,
}

public enum RunSkillSource
{
    Unknown,
    LevelUp,
    Blessing,
    Debug,
}

public enum WeaponParamType
{
    ArcAngle,
    ArcRadius,
    ChainTargets,
    PierceCount,
}

public enum MeleeSwingKind
{
    Normal,
    Circular,
    Double,
}
