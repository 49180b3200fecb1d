/*
 * Plain value structs, each carrying the data of one gameplay occurrence: an enemy death, a fuel
 * pickup, damage dealt or taken, hero death, a level-up, a run skill upgrade, or a wave change.
 */
using UnityEngine;

public struct EnemyDied
{
    public Vector3     Position;
    public EnemyConfig Config;
}

public struct FuelCollected
{
    public Vector3 Position;
    public float   Depth;
    public bool    Special;
    public string  TypeName;
    public int     Tier;
}

public struct HeroDealtDamage
{
    public float Amount;
}

public struct HeroHit
{
    public float Amount;
}

/// <summary>
/// Raised once, when the hero's HP reaches 0.
/// </summary>
public struct HeroDied
{
}

public struct LevelUp
{
    public int Level;
}

public struct RunSkillUpgraded
{
    public SkillNode      Node;
    public int            Rank;
    /// <summary>
    /// Stays Unknown when left unset, because Unknown is the first and so the zero member of
    /// RunSkillSource.
    /// </summary>
    public RunSkillSource Source;
}

public struct WaveClearing
{
    public int Number;
}

public struct WaveRestStarted
{
    public int   Number;
    public float Duration;
}

public struct WaveStarted
{
    public int Number;
}
