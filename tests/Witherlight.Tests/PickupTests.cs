/*
 * Checks the light pickups: sparks dropped by kills, which fade and latch onto the hero, and fuel
 * chests placed past the light's edge at each rest. The scene tests boot Game, move the hero by
 * setting its position and then step a frame. The LightSpark and achievement tests run without a
 * scene, calling Tick and the tracker's flush directly. Distances are measured on the ground
 * plane, x and z, through Planar.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PickupTests : RunTest
{
    [Fact]
    public void KilledEnemyDropsASparkTheHeroPicksUp()
    {
        Boot("Game");
        var sparks = Find<SparkSpawner>();
        // Plays until the first spark exists, which comes with the first kill.
        Play(20f, () => sparks.ActiveCount > 0);
        Assert.Equal(1, Ctx.Tracker.Kills);
        float radius = Ctx.Light.Radius;
        // The hero stands still; the spark reaches it on its own within 0.2 s and grows the
        // radius.
        Run(0.2f);
        Assert.Equal(0, sparks.ActiveCount);
        Assert.True(Ctx.Light.Radius > radius + 0.05f, $"{radius} → {Ctx.Light.Radius}");
    }

    [Fact]
    public void RestPlacesChestsPastTheEdgeWithPointersAndTheHeroTakesOne()
    {
        Boot("Game");
        Run(1f);
        EventBus.Publish(new WaveRestStarted { Number = 1, Duration = 12 });
        Run(0.1f);
        LightController light = Ctx.Light;
        // One rest places four chests.
        Assert.Equal(4, Ctx.Fuel.Active.Count);
        // Every chest starts beyond the visible radius on the ground plane.
        Assert.All(Ctx.Fuel.Active, c => Assert.True(Planar(c.WorldPos).magnitude > light.VisibleRadius));
        var pins = Ctx.Hud.Canvas.GetComponentsInChildren<RectTransform>()
            .Where(r => r.name.StartsWith("FuelPin")).ToList();
        Assert.NotEmpty(pins);

        float radius = light.Radius;
        FuelContainer chest = Ctx.Fuel.Active[0];
        Ctx.Hero.position = chest.WorldPos;
        EngineLoop.Step();
        Assert.Equal(3, Ctx.Fuel.Active.Count);
        // The radius grows by at least the chest's Gain, within 0.01.
        Assert.True(light.Radius >= radius + chest.Gain - 0.01f);
        // Only the counter for the chest's tier goes up.
        Assert.Equal(1, chest.Tier == 0 ? Ctx.Tracker.ChestsNear : chest.Tier == 1 ? Ctx.Tracker.ChestsMid : Ctx.Tracker.ChestsFar);
        Assert.Equal(1, Ctx.Tracker.ChestsTotal);
    }

    [Fact]
    public void SparkValueDecaysAndTheMagnetLatches()
    {
        var spark = new GameObject("spark").AddComponent<LightSpark>();
        // A spark of value 1 with a 4 s life; after 1 s it holds 0.75.
        spark.Init(new Vector3(10f, 0f, 0f), 1f, 4f, 0.3f, Color.white, Color.white);
        Vector2 far = new Vector2(-10f, 0f);
        // The hero is 20 away, outside the 1.5 magnet, so the spark stays at x 10.
        Assert.Equal(LightSpark.TickResult.Alive, spark.Tick(1f, far, 1.5f, 10f, 0.6f));
        Assert.Equal(0.75f, spark.CurrentValue, 3);
        Assert.Equal(new Vector2(10f, 0f), spark.PlanarPos);

        // Within the magnet: one step of speed × dt toward the hero, not yet picked up.
        Assert.Equal(LightSpark.TickResult.Alive, spark.Tick(0.05f, new Vector2(8.6f, 0f), 1.5f, 10f, 0.6f));
        // The hero at 8.6 is 1.4 away, inside 1.5: a step of 10 × 0.05 = 0.5 brings it to x 9.5.
        Assert.Equal(9.5f, spark.PlanarPos.x, 3);
        // Latched: it keeps chasing a hero who stepped back out of the magnet.
        spark.Tick(0.1f, new Vector2(5f, 0f), 1.5f, 10f, 0.6f);
        // The hero at 5 is 4.5 away, yet the spark moves 10 × 0.1 = 1 to x 8.5.
        Assert.Equal(8.5f, spark.PlanarPos.x, 3);
        // Lands on the hero when the step would overshoot, and counts as collected.
        Assert.Equal(LightSpark.TickResult.Collected, spark.Tick(0.5f, new Vector2(7.9f, 0f), 1.5f, 10f, 0.6f));
        // A step of 10 × 0.5 = 5 would pass the hero 0.6 away, so the spark stops on 7.9.
        Assert.Equal(7.9f, spark.PlanarPos.x, 3);

        // Expired: faded even sitting on the hero, never collected.
        spark.Init(Vector3.zero, 1f, 4f, 0.3f, Color.white, Color.white);
        // 4.01 s outlives the 4 s life.
        Assert.Equal(LightSpark.TickResult.Faded, spark.Tick(4.01f, Vector2.zero, 1.5f, 10f, 0.6f));
        Assert.Equal(0f, spark.CurrentValue);
    }

    [Fact]
    public void SpawnerFeedsTheDecayedValueAndRecyclesFadedSparks()
    {
        Boot("Game");
        Run(0.5f);
        var sparks = Find<SparkSpawner>();
        sparks.Spawn(new Vector3(0f, 0f, 8f));
        Run(4.1f);
        // Left alone, the first spark fades after its 4 s and leaves the active set.
        Assert.Equal(0, sparks.ActiveCount);

        LightSpark spark = sparks.Spawn(new Vector3(0f, 0f, 8f));
        Run(2f); // the fire holds through the opening beat, then decays a little
        float value = spark.CurrentValue;
        Assert.InRange(value, 0.05f, 0.07f);
        float radius = Ctx.Light.Radius;
        Ctx.Hero.position = new Vector3(0f, 0f, 8f);
        EngineLoop.Step();
        Assert.Equal(0, sparks.ActiveCount);
        // The radius grows by the decayed value, not the starting one, so by less than 0.1.
        Assert.Equal(radius + value, Ctx.Light.Radius, 1);
        Assert.True(Ctx.Light.Radius < radius + 0.1f);
    }

    [Fact]
    public void ChestDepthByTierDeepensWithOffsetAndCollectionReportsIt()
    {
        Boot("Game");
        Run(0.5f);
        FuelSpawner fuel = Ctx.Fuel;
        LightController light = Ctx.Light;
        // Depth past the visible radius for tiers 0, 1 and 2; SpawnOffset adds to both ends, so an
        // offset of 3 moves the far band to 9–11.
        var bands = new[] { (1f, 2.5f), (3f, 5f), (6f, 8f) };
        for (int offset = 0; offset <= 3; offset += 3)
        {
            fuel.SpawnOffset = offset;
            // Each rest replaces the chests in Active: two near, one mid, one far.
            EventBus.Publish(new WaveRestStarted { Number = 1, Duration = 12 });
            Assert.Equal(new[] { 0, 0, 1, 2 }, fuel.Active.Select(c => c.Tier).OrderBy(x => x));
            foreach (FuelContainer c in fuel.Active)
                Assert.InRange(Planar(c.WorldPos).magnitude - light.VisibleRadius,
                    bands[c.Tier].Item1 + offset, bands[c.Tier].Item2 + offset);
        }

        var got = new List<FuelCollected>();
        System.Action<FuelCollected> onFuel = got.Add;
        EventBus.Subscribe(onFuel);
        FuelContainer far = fuel.Active.First(c => c.Tier == 2);
        // The depth is measured before pickup, to compare with the one in the event.
        float depth = Planar(far.WorldPos).magnitude - light.VisibleRadius;
        Ctx.Hero.position = far.WorldPos;
        EngineLoop.Step();
        EventBus.Unsubscribe(onFuel);

        FuelCollected e = Assert.Single(got);
        Assert.Equal(2, e.Tier);
        Assert.Equal(far.Special ? "special" : "far", e.TypeName);
        Assert.Equal(depth, e.Depth, 2);
        Assert.Equal(far.WorldPos, e.Position);
        Assert.Equal((0, 0, 1), (Ctx.Tracker.ChestsNear, Ctx.Tracker.ChestsMid, Ctx.Tracker.ChestsFar));

        // The next wave clears any chests left over.
        EventBus.Publish(new WaveStarted { Number = 2 });
        Assert.Empty(fuel.Active);
    }

    [Fact]
    public void AchievementFlushCountsDeepDarkOnce()
    {
        // No scene: a hand-built context whose tracker already holds 4 kills and 7 s in the dark.
        var ctx = new RunContext { Tracker = new RunTracker(null) };
        ctx.Tracker.Kills = 4;
        ctx.Tracker.TimeInDark = 7f;
        var tracker = new AchievementTracker();
        tracker.Init(ctx);
        // Four pickups at varied depths, one of them special; the expected deep-dark count below
        // is 3.
        EventBus.Publish(new FuelCollected { Depth = 2f });
        EventBus.Publish(new FuelCollected { Depth = 1.9f });
        EventBus.Publish(new FuelCollected { Depth = 0.5f, Special = true });
        EventBus.Publish(new FuelCollected { Depth = 6f });
        var meta = new MetaState();
        meta.LifetimeMetrics[AchievementMetrics.Key(AchievementMetric.BestDarkTimeInRun)] = 10f;
        var catalog = Resources.Load<AchievementCatalog>("AchievementCatalog");

        tracker.FlushAndEvaluate(meta, catalog);
        // A second flush must add nothing: the sums and the deep_diver unlock stay as they were
        // after the first.
        tracker.FlushAndEvaluate(meta, catalog);
        tracker.Dispose();
        ctx.Tracker.Dispose();

        Assert.Equal(3f, meta.LifetimeMetrics[AchievementMetrics.Key(AchievementMetric.DeepDarkContainers)]);
        Assert.Equal(4f, meta.LifetimeMetrics[AchievementMetrics.Key(AchievementMetric.TotalKills)]);
        Assert.Equal(7f, meta.LifetimeMetrics[AchievementMetrics.Key(AchievementMetric.TotalTimeInDark)]);
        // This stays 10 even though this run had 7 s in the dark.
        Assert.Equal(10f, meta.LifetimeMetrics[AchievementMetrics.Key(AchievementMetric.BestDarkTimeInRun)]);
        Assert.Equal(new[] { "deep_diver" }, meta.UnlockedAchievements);
    }

    /// <summary>
    /// Drops the height: x and z make up the ground plane.
    /// </summary>
    private static Vector2 Planar(Vector3 p) => new Vector2(p.x, p.z);
}
