using System;
using UnityEngine;

/// <summary>
/// The hero's level and XP for one run (ctx.Progress). Every kill grants its
/// <see cref="EnemyConfig.XpReward"/> times (1 + the meta XP bonus). Filling a level freezes time
/// and publishes <see cref="LevelUp"/>; <see cref="LevelUpOverlay"/> shows the skill choice and
/// resumes time. XP past the threshold carries into the next level.
/// </summary>
public class RunProgress : IDisposable
{
    /// <summary>XP needed for level 1 → 2; each further level needs <see cref="XpGrowthPerLevel"/> more.</summary>
    private const int FirstLevelXp = 2;
    private const int XpGrowthPerLevel = 3;

    private readonly RunContext ctx;
    private readonly float xpBonusPercent;
    private readonly Action<EnemyDied> onEnemyDied;
    // Kept fractional, so a +10% bonus on 1-XP kills still adds up.
    private float xp;

    public int Level { get; private set; } = 1;
    public int XpIntoLevel => Mathf.FloorToInt(xp);
    public int XpForNextLevel { get; private set; } = FirstLevelXp;

    /// <param name="xpBonusPercent">The RunConfig's XpBonusPercent as a fraction (0.10 = +10%).</param>
    public RunProgress(RunContext context, float xpBonusPercent)
    {
        ctx = context;
        this.xpBonusPercent = xpBonusPercent;
        onEnemyDied = OnEnemyDied;
        EventBus.Subscribe(onEnemyDied);
    }

    /// <summary>Level curve: 2, 5, 8, … XP.</summary>
    private static int XpFor(int level) => FirstLevelXp + XpGrowthPerLevel * (level - 1);

    private void OnEnemyDied(EnemyDied e)
    {
        if (e.Config == null) return;
        // A kill landing after the hero's death (same frame) grants nothing: no level-up over the
        // result screen.
        if (ctx != null && ctx.Health != null && ctx.Health.IsDead) return;
        xp += e.Config.XpReward * (1f + xpBonusPercent);
        // One level per kill; any surplus waits for the next kill, so one choice is shown at a time.
        if (xp >= XpForNextLevel)
        {
            xp -= XpForNextLevel;
            Level++;
            XpForNextLevel = XpFor(Level);
            Time.timeScale = 0f;
            EventBus.Publish(new LevelUp { Level = Level });
        }
    }

    /// <summary>Sets the values of a resumed run's snapshot.</summary>
    public void Restore(int level, int xpIntoLevel, int xpForNextLevel)
    {
        Level = Mathf.Max(1, level);
        xp = Mathf.Max(0, xpIntoLevel);
        XpForNextLevel = xpForNextLevel > 0 ? xpForNextLevel : XpFor(Level);
    }

    public void Dispose()
    {
        EventBus.Unsubscribe(onEnemyDied);
    }
}
