using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A meta skill bought with ◇ in the upgrades screen's skills tab. Unlike a perk it needs no slot:
/// every level bought applies to every run. Each level has its price and its effects (the totals
/// at that level).
/// </summary>
[CreateAssetMenu(fileName = "MetaSkill", menuName = "Witherlight/Meta Skill")]
public class MetaSkillSO : ScriptableObject
{
    private static readonly List<MetaEffect> None = new List<MetaEffect>();

    [Header("Identity")]
    [SerializeField] private string id = "skill";
    [SerializeField] private string displayName = "Навык";
    [TextArea][SerializeField] private string description = "";

    [Header("Levels")]
    [Tooltip("One entry per level: the price to reach it and the effects at that level.")]
    [SerializeField] private List<PerkSO.PerkLevel> levels = new List<PerkSO.PerkLevel>();

    public string Id => id;
    public string DisplayName => displayName;
    public string Description => description;
    public int MaxLevel => levels != null ? levels.Count : 0;

    /// <summary>Price of the next level from the current one; past the last level, the last price.</summary>
    public int PriceAt(int currentLevel)
    {
        if (MaxLevel == 0) return 0;
        int i = Mathf.Clamp(currentLevel, 0, levels.Count - 1);
        return levels[i] != null ? levels[i].CoinPrice : 0;
    }

    /// <summary>Effects at a level (1-based); level 0 has none.</summary>
    public IReadOnlyList<MetaEffect> EffectsAtLevel(int level)
    {
        if (level <= 0 || MaxLevel == 0) return None;
        var entry = levels[Mathf.Min(level, levels.Count) - 1];
        return entry != null ? entry.Effects : None;
    }
}
