using System.Collections.Generic;
using UnityEngine;

/// <summary>All achievements (Resources/AchievementCatalog), in the order the achievements screen lists them.</summary>
[CreateAssetMenu(fileName = "AchievementCatalog", menuName = "Witherlight/Achievement Catalog")]
public class AchievementCatalog : ScriptableObject
{
    [SerializeField] private List<AchievementSO> achievements = new List<AchievementSO>();

    public IReadOnlyList<AchievementSO> Achievements => achievements;
}
