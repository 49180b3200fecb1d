using System;
using UnityEngine;

/// <summary>
/// Run-scoped source for run- and lifetime-metric achievements. Counts what
/// RunTracker cannot see (containers by depth) and, at run end, flushes the
/// run counters into MetaState and evaluates the catalog.
/// </summary>
public class AchievementTracker : IDisposable
{
    /// <summary>
    /// Containers picked up at a Depth of 2 or more count toward the deep-dark metric.
    /// </summary>
    private const float DeepDarkDepth = 2f;

    private RunContext ctx;
    private Action<FuelCollected> onFuelCollected;
    private int deepDarkContainers;
    private bool flushed;

    public void Init(RunContext context)
    {
        // Reset here so one tracker can be reused for a new run.
        ctx = context;
        deepDarkContainers = 0;
        flushed = false;

        onFuelCollected = OnFuelCollected;
        EventBus.Subscribe(onFuelCollected);
    }

    private void OnFuelCollected(FuelCollected e)
    {
        // Special pickups count as deep-dark regardless of depth.
        if (e.Special || e.Depth >= DeepDarkDepth)
            deepDarkContainers++;
    }

    /// <summary>
    /// Publishes the run counters, ticks the deep-dark metric, and evaluates
    /// the catalog. Safe to call twice (flush happens once).
    /// </summary>
    public void FlushAndEvaluate(MetaState meta, AchievementCatalog catalog)
    {
        // The flag makes a second call a no-op, so the run's counters are never added twice.
        if (flushed || meta == null)
            return;
        flushed = true;

        // With no tracker, only the deep-dark count is recorded before evaluation.
        var tracker = ctx != null ? ctx.Tracker : null;
        if (tracker != null)
        {
            meta.AddMetric(AchievementMetrics.Key(AchievementMetric.TotalTimeInDark), tracker.TimeInDark);
            meta.AddMetric(AchievementMetrics.Key(AchievementMetric.TotalKills), tracker.Kills);
            // A maximum, not a sum: this stores the most dark time reached in any single run.
            meta.MaxMetric(AchievementMetrics.Key(AchievementMetric.BestDarkTimeInRun), tracker.TimeInDark);
        }
        meta.AddMetric(AchievementMetrics.Key(AchievementMetric.DeepDarkContainers), deepDarkContainers);

        // Runs after the metrics are written, so this run's numbers count toward unlocks.
        var newlyUnlocked = AchievementEvaluator.Evaluate(meta, catalog);
        if (newlyUnlocked.Count > 0)
        {
            for (int i = 0; i < newlyUnlocked.Count; i++)
                Debug.Log($"[AchievementTracker] Unlocked '" +
                    $"{newlyUnlocked[i].DisplayName}'" +
                    (newlyUnlocked[i].HasReward
                        ? $" → opened perk '{newlyUnlocked[i].RewardPerkId}'."
                        : "."));
        }
    }

    public void Dispose()
    {
        if (onFuelCollected != null)
        {
            EventBus.Unsubscribe(onFuelCollected);
            // Cleared so a second Dispose does not unsubscribe again.
            onFuelCollected = null;
        }
    }
}
