/*
 * Names five tracked quantities, mixing best values with accumulated totals.
 */
using UnityEngine;

public enum AchievementMetric
{
    BestSurvivalTime,
    TotalTimeInDark,
    DeepDarkContainers,
    BestDarkTimeInRun,
    TotalKills,
}
