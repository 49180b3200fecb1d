using System;

/// <summary>
/// The run's counters (ctx.Tracker) for the result screen, analytics and achievements: time
/// survived, time spent outside the light, kills, the wave reached and the waves cleared, and the
/// chests picked up per tier. Counts only while the hero lives. Created by
/// <see cref="RunContextHost"/>, which ticks it every frame and sets the counters back from a
/// resumed run's snapshot.
/// </summary>
public class RunTracker : IDisposable
{
    private readonly RunContext ctx;
    private Action<EnemyDied> onEnemyDied;
    private Action<WaveStarted> onWaveStarted;
    private Action<WaveRestStarted> onWaveRest;
    private Action<FuelCollected> onFuelCollected;

    public float SurvivalTime { get; set; }
    public float TimeInDark { get; set; }
    public int Kills { get; set; }
    /// <summary>The wave in progress; the first wave is 1 (the spawner announces only the later ones).</summary>
    public int Wave { get; set; } = 1;
    public int WavesCompleted { get; set; }
    public int ChestsNear { get; set; }
    public int ChestsMid { get; set; }
    public int ChestsFar { get; set; }
    public int ChestsTotal => ChestsNear + ChestsMid + ChestsFar;

    public RunTracker(RunContext context)
    {
        ctx = context;
        onEnemyDied = _ => { if (HeroAlive) Kills++; };
        // Counted, not copied from the event: a resumed run keeps its wave while the spawner
        // numbers its waves from 1 again.
        onWaveStarted = _ => { if (HeroAlive) Wave++; };
        onWaveRest = _ => { if (HeroAlive) WavesCompleted++; };
        onFuelCollected = OnFuelCollected;
        EventBus.Subscribe(onEnemyDied);
        EventBus.Subscribe(onWaveStarted);
        EventBus.Subscribe(onWaveRest);
        EventBus.Subscribe(onFuelCollected);
    }

    private bool HeroAlive => ctx == null || ctx.Health == null || !ctx.Health.IsDead;

    /// <summary>Per frame, with game time (nothing counts while paused).</summary>
    public void Tick(float dt)
    {
        if (dt <= 0f || !HeroAlive) return;
        SurvivalTime += dt;
        if (ctx != null && ctx.Light != null && ctx.Hero != null && !ctx.Light.IsLit(ctx.Hero.position))
            TimeInDark += dt;
    }

    /// <summary>Tier 0 = near, 1 = mid, 2 = far.</summary>
    private void OnFuelCollected(FuelCollected e)
    {
        if (!HeroAlive) return;
        if (e.Tier <= 0) ChestsNear++;
        else if (e.Tier == 1) ChestsMid++;
        else ChestsFar++;
    }

    public void Dispose()
    {
        EventBus.Unsubscribe(onEnemyDied);
        EventBus.Unsubscribe(onWaveStarted);
        EventBus.Unsubscribe(onWaveRest);
        EventBus.Unsubscribe(onFuelCollected);
    }
}
