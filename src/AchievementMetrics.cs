/// <summary>Maps each <see cref="AchievementMetric"/> to its key in MetaState.LifetimeMetrics.</summary>
public static class AchievementMetrics
{
    /// <summary>The metric's enum name, so saved keys stay stable as long as the names do.</summary>
    public static string Key(AchievementMetric metric)
    {
        return metric.ToString();
    }
}
