using System.Collections.Generic;

/// <summary>
/// Checks the achievements against MetaState's metrics and records the ones newly reached. A
/// reward perk needs no extra step: its unlock is the achievement, so recording the achievement
/// opens it for purchase (<see cref="MetaPurchases.IsUnlocked"/>).
/// </summary>
public static class AchievementEvaluator
{
    /// <summary>Current value of the achievement's metric.</summary>
    public static float Progress(MetaState meta, AchievementSO achievement)
    {
        if (meta == null || achievement == null) return 0f;
        if (achievement.Metric == AchievementMetric.BestSurvivalTime) return meta.BestSurvivalTime;
        meta.LifetimeMetrics.TryGetValue(AchievementMetrics.Key(achievement.Metric), out float value);
        return value;
    }

    /// <summary>Unlocks every achievement whose metric reached its threshold; returns the newly unlocked ones.</summary>
    public static List<AchievementSO> Evaluate(MetaState meta, AchievementCatalog catalog)
    {
        var unlocked = new List<AchievementSO>();
        if (meta == null || catalog == null) return unlocked;

        foreach (AchievementSO a in catalog.Achievements)
        {
            if (a == null || string.IsNullOrEmpty(a.Id) || meta.UnlockedAchievements.Contains(a.Id)) continue;
            if (Progress(meta, a) < a.Threshold) continue;
            meta.UnlockedAchievements.Add(a.Id);
            unlocked.Add(a);
        }
        return unlocked;
    }
}
