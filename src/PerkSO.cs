/*
 * Perk asset with identity, an unlock rule, and either one flat price and effect list or a list of
 * levels, each with its own price and effects. When levels is empty the perk acts as a single
 * level, and PriceAt and EffectsAtLevel fall back to the top-level coinPrice and effects.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Perk", menuName = "Witherlight/Perk")]
public class PerkSO : ScriptableObject
{
    public enum UnlockKind { Coins, Achievement }

    [System.Serializable]
    public class PerkLevel
    {
        [Min(0)]
        [SerializeField] private int coinPrice = 50;
        [SerializeField] private List<MetaEffect> effects = new List<MetaEffect>();

        /// <summary>
        /// A negative authored price reads as 0.
        /// </summary>
        public int CoinPrice => Mathf.Max(0, coinPrice);
        public IReadOnlyList<MetaEffect> Effects => effects;
    }

    [Header("Identity")]
    [SerializeField] private string id = "perk";
    [SerializeField] private string displayName = "Перк";
    [TextArea][SerializeField] private string description = "";
    [Tooltip("Icon shown on the Перки row and equipped-slot.")]
    [SerializeField] private Sprite icon;

    [Header("Unlock")]
    [SerializeField] private UnlockKind unlock = UnlockKind.Coins;
    [Tooltip("Price in ◇ when unlock = Coins.")]
    [SerializeField] private int coinPrice = 50;
    [Tooltip("Achievement id that unlocks this perk when unlock = Achievement.")]
    [SerializeField] private string achievementId = "";

    [Header("Effect (applied to the run's starting values)")]
    [SerializeField] private List<MetaEffect> effects = new List<MetaEffect>();

    [Header("Levels (optional; empty = legacy single-level perk)")]
    [SerializeField] private List<PerkLevel> levels = new List<PerkLevel>();

    public string Id => id;
    public string DisplayName => displayName;
    public string Description => description;
    public Sprite Icon => icon;
    public UnlockKind Unlock => unlock;
    public int CoinPrice => coinPrice;
    public string AchievementId => achievementId;
    public IReadOnlyList<MetaEffect> Effects => effects;

    /// <summary>
    /// Never below 1, because an empty or null levels list still counts as one level.
    /// </summary>
    public int MaxLevel => levels != null && levels.Count > 0 ? levels.Count : 1;
    public bool CanLevelUp(int currentLevel) => currentLevel < MaxLevel;

    public int PriceAt(int currentLevel)
    {
        if (levels == null || levels.Count == 0)
        {
            return Mathf.Max(0, coinPrice);
        }

        // currentLevel is the level already owned, so it picks the price of the next one; with
        // prices 50, 100 and 200, levels 0, 2 and 5 give 50, 200 and 200.
        int i = Mathf.Clamp(currentLevel, 0, levels.Count - 1);
        return levels[i] != null ? levels[i].CoinPrice : 0;
    }

    public IReadOnlyList<MetaEffect> EffectsAtLevel(int level)
    {
        if (levels == null || levels.Count == 0)
        {
            return effects;
        }

        // Levels are 1-based here, so level 1 reads levels[0], 0 or less reads the first entry and
        // values past the end read the last; a null entry falls back to the top-level effects.
        int i = Mathf.Clamp(level - 1, 0, levels.Count - 1);
        return levels[i] != null ? levels[i].Effects : effects;
    }
}
