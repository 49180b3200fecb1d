/*
 * These tests drive whole runs through the engine loop and check the rules of the light tide, the
 * waves, the difficulty director and the hero's stats. Most tests boot a scene, then read the live
 * RunContext through Ctx and step frames with Run, EngineLoop.Step or RunHealed. Subscribers added
 * to the global EventBus are always removed in a finally block, so a failed assertion leaves no
 * handler recording events in later tests. RunHealed keeps the hero alive while time passes, and
 * with a set it also notes and clears enemies so the spawner keeps choosing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The run: starting and continuing one, the light tide and the waves; the rules of the
/// light, the spawner, the director and the hero's stats.</summary>
public class RunTests : GameTest
{
    /// <summary>
    /// Read again on every use rather than cached, so after RunContextHost.RestartRun each access
    /// returns the new run's context.
    /// </summary>
    static RunContext Ctx => Find<RunContextHost>().Context;

    /// <summary>Steps frames for <paramref name="seconds"/>, healing the hero each frame (the test
    /// is not about health); with <paramref name="seen"/>, notes every enemy type that appears and
    /// clears the field every 15 frames so the spawner keeps picking.</summary>
    static void RunHealed(float seconds, HashSet<string> seen = null)
    {
        // Frames are counted at 60 per second, so 0.1 s gives 6 steps and 17 s gives 1020 steps.
        for (int i = Mathf.RoundToInt(seconds * 60f); i > 0; i--)
        {
            Ctx.Health.Heal(1000f);
            EngineLoop.Step();
            if (seen == null) continue;
            foreach (Enemy e in Ctx.Enemies.Alive) seen.Add(e.Config.TypeName);
            // Counting down from the frame total, so the first clear comes on the first frame
            // whose remaining count is divisible by 15.
            if (i % 15 == 0) foreach (Enemy e in Ctx.Enemies.Alive) e.TakeDamage(1e4f);
        }
    }

    [Fact]
    public void StartFromMenuBuildsTheRunWithTheMenuClassAndEquippedPerk()
    {
        // Set to Ranged on purpose: the melee weapon found below can only come from START
        // overwriting this field.
        Resources.Load<RunConfigSO>("RunConfig").HeroClass = HeroCombat.WeaponClass.Ranged;
        BootToHub();
        MetaState.Current.PurchasedPerks.Add("ember_heart");
        MetaState.Current.SetPerkLevel("ember_heart", 1);
        MetaState.Current.EquippedPerks.Add("ember_heart");
        Tap("Btn_ИГРАТЬ");
        Tap("Btn_СТАРТ");
        Run(0.1f);

        RunContext ctx = Ctx;
        Assert.NotNull(ctx);
        // The menu's only unlocked hero is the melee one: START wrote it into the RunConfig.
        Assert.IsType<MeleeArcWeapon>(ctx.Hero.GetComponent<HeroCombat>().ActiveWeapon);
        // ember_heart is bought, levelled and equipped before the tap, and the run starts with 15
        // extra HP at full health.
        Assert.Equal(115f, ctx.Health.MaxHP);   // 100 + ember_heart level 1
        Assert.Equal(115f, ctx.Health.CurrentHP);
        Assert.Equal(30f, ctx.Stats.Value(StatType.Attack));
    }

    [Fact]
    public void ContinueRestoresTheSavedRun()
    {
        // Builds a save by hand with an active run snapshot, so that Continue has something to
        // rebuild from.
        var data = new SaveData();
        SaveData.RunSnapshot s = data.run;
        s.active = true;
        s.radius = 4.2f; s.decayPerSecond = 0.05f; s.lightDecayArmed = true;
        s.hp = 63f; s.level = 3; s.xpIntoLevel = 1; s.xpForNextLevel = 8;
        s.wave = 2; s.wavesCompleted = 1; s.kills = 7; s.survivalTime = 40f; s.timeInDark = 6f;
        s.chestsNear = 2; s.chestsMid = 1; s.chestsFar = 1;
        s.heroX = 1f; s.heroZ = 2f;
        s.nodeIds.AddRange(new[] { "attack_up", "max_hp_up" });
        s.nodeRanks.AddRange(new[] { 2, 1 });
        // Written before BootToHub, so the hub reads this file at boot.
        File.WriteAllText(SavePath, JsonUtility.ToJson(data));

        BootToHub();
        Tap("Btn_ПРОДОЛЖИТЬ");
        Run(0.1f);

        RunContext ctx = Ctx;
        Assert.Equal(63f, ctx.Health.CurrentHP);
        // Only the max_hp_up rank in the snapshot can raise the maximum above 100, and the stored
        // HP of 63 is kept rather than refilled.
        Assert.Equal(120f, ctx.Health.MaxHP);
        // lightDecayArmed brings the run back already decaying, so 0.1 s at 0.05 a second takes
        // 4.2 a little lower, to about 4.18.
        Assert.InRange(ctx.Light.Radius, 4.15f, 4.2f);
        Assert.Equal(LightController.TidePhase.Decaying, ctx.Light.CurrentTidePhase);
        Assert.Equal(3, ctx.Progress.Level);
        Assert.Equal(1, ctx.Progress.XpIntoLevel);
        Assert.Equal(8, ctx.Progress.XpForNextLevel);
        Assert.InRange(ctx.Tracker.SurvivalTime, 40f, 40.2f);
        Assert.InRange(ctx.Tracker.TimeInDark, 6f, 6.2f);
        Assert.Equal(new[] { 2, 1, 1 }, new[] { ctx.Tracker.ChestsNear, ctx.Tracker.ChestsMid, ctx.Tracker.ChestsFar });
        Assert.Equal(2, ctx.Tracker.Wave);
        Assert.Equal(1, ctx.Tracker.WavesCompleted);
        Assert.Equal(7, ctx.Tracker.Kills);
        Assert.Equal(new Vector3(1f, 0f, 2f), ctx.Hero.position);
        // Two ranks of attack_up reapplied from nodeIds and nodeRanks.
        Assert.Equal(39f, ctx.Stats.Value(StatType.Attack), 3);   // 30 × (1 + 2 × 0.15)
        var tree = Resources.Load<SkillTree>("SkillTree");
        Assert.Equal(2, ctx.Skills.RanksOf(tree.Nodes.First(n => n.Id == "attack_up")));
    }

    [Fact]
    public void LightHoldsThenDecaysThenRegrowsInTheRestAndTheViewsFollow()
    {
        Boot("Game");
        LightController light = Ctx.Light;
        Run(2f);
        Assert.Equal(LightController.TidePhase.Holding, light.CurrentTidePhase);
        Assert.Equal(5f, light.Radius);
        Run(3f);
        Assert.Equal(LightController.TidePhase.Decaying, light.CurrentTidePhase);
        float decayed = light.Radius;
        // Darkness starts at 2.5 s, so by 5 s the radius has decayed for about 2.5 s at 0.04 a
        // second, from 5 to roughly 4.52.
        Assert.InRange(decayed, 4.3f, 4.95f);

        Assert.Equal(decayed, light.GetComponent<Light>().range, 3);
        // The ring is drawn at 0.72 of the radius, the same visible edge that IsLit uses in the
        // later test.
        Assert.Equal(decayed * 0.72f, Find<BoundaryRing>().transform.localScale.x, 3);
        // The zone spotlight's half-angle has a tangent of 1.05 × radius over 8, so the cone
        // widens and narrows with the light.
        float half = Mathf.Atan2(decayed * 1.05f, 8f) * Mathf.Rad2Deg;
        Assert.Equal(half * 2f, Find<ZoneLight>().GetComponent<Light>().spotAngle, 2);

        // A rest starting switches the tide to Regrowing and flares the radius at once, before any
        // frame runs.
        EventBus.Publish(new WaveRestStarted { Number = 1, Duration = 12f });
        Assert.Equal(LightController.TidePhase.Regrowing, light.CurrentTidePhase);
        float flared = light.Radius;
        Run(1f);
        // Regrowth is linear: 0.18 a second, added on top of the flare.
        Assert.Equal(flared + 0.18f, light.Radius, 2);
        Assert.Equal(light.Radius, light.GetComponent<Light>().range, 3);
    }

    [Fact]
    public void WavesSpawnInTheDarkThenRestThenTheNextWaveOpens()
    {
        Boot("Game");
        RunContext ctx = Ctx;
        ctx.Progress.Dispose();   // no level-up pauses: this test is about the waves
        var started = new List<int>();
        var rests = new List<int>();
        Action<WaveStarted> onStart = e => started.Add(e.Number);
        Action<WaveRestStarted> onRest = e => rests.Add(e.Number);
        EventBus.Subscribe(onStart);
        EventBus.Subscribe(onRest);
        try
        {
            Run(2f);
            Assert.Equal(0, ctx.Enemies.AliveCount);   // the opening beat: nothing comes
            // Steps at most 300 frames, until the first enemy exists.
            for (int i = 0; i < 300 && ctx.Enemies.AliveCount == 0; i++) EngineLoop.Step();
            Assert.Equal(LightController.TidePhase.Decaying, ctx.Light.CurrentTidePhase);
            foreach (Enemy e in ctx.Enemies.Alive) Assert.True(e.PlanarPos.magnitude > ctx.Light.Radius);

            // The wait to the first enemy adds about 1.5 s, so the run is near 21 s, past the 2.5
            // + 18 s spawning window.
            RunHealed(17f);   // darkness began at 2.5 s: its 18 s of spawning are over
            Assert.Empty(rests);   // the rest waits for a cleared field
            // The idle hero swings only ahead: the player finishes the pack around it.
            foreach (Enemy e in ctx.Enemies.Alive) e.TakeDamage(1000f);
            RunHealed(0.1f);
            Assert.Equal(new[] { 1 }, rests);
            Assert.Equal(0, ctx.Enemies.AliveCount);
            Assert.Equal(LightController.TidePhase.Regrowing, ctx.Light.CurrentTidePhase);
            Assert.Equal(1, ctx.Tracker.WavesCompleted);

            // The rest lasts 12 s: nothing starts within 11.5 s, and wave 2 opens within the next
            // second.
            RunHealed(11.5f);
            Assert.Empty(started);
            Assert.Equal(0, ctx.Enemies.AliveCount);   // the rest is quiet
            RunHealed(1f);
            Assert.Equal(new[] { 2 }, started);
            Assert.Equal(2, ctx.Tracker.Wave);
            Assert.Equal(LightController.TidePhase.Decaying, ctx.Light.CurrentTidePhase);
        }
        finally
        {
            EventBus.Unsubscribe(onStart);
            EventBus.Unsubscribe(onRest);
        }
    }

    [Fact]
    public void LightTideRulesAndTheWaveClearFlare()
    {
        Boot("Game");
        LightController light = Ctx.Light;
        Find<EnemySpawner>().enabled = false;
        Run(3f);   // past the opening beat; the phases are set by hand from here
        // Decay is multiplicative per frame: each of 60 frames keeps 1 − 0.04/60 of the radius,
        // about 0.9608 a second.
        float perSecond = Mathf.Pow(1f - 0.04f / 60f, 60f);

        light.SetTidePhase(LightController.TidePhase.Decaying);
        light.Radius = 10f;
        Run(1f);
        // 10 decays to about 9.608 and 2 to about 1.922, the same factor for both.
        Assert.Equal(10f * perSecond, light.Radius, 3);
        light.Radius = 2f;
        Run(1f);
        Assert.Equal(2f * perSecond, light.Radius, 3);   // proportional to the radius

        light.SetTidePhase(LightController.TidePhase.Holding);
        light.Radius = 4f;
        Run(1f);
        Assert.Equal(4f, light.Radius);

        light.SetTidePhase(LightController.TidePhase.Regrowing);
        light.Radius = 3f;
        Run(1f);
        // 3 + 0.18 a second, independent of the radius.
        Assert.Equal(3.18f, light.Radius, 3);
        light.Radius = 4.95f;
        Run(1f);
        Assert.Equal(5f, light.Radius);   // capped at the authored radius
        light.Radius = 6f;
        Run(0.5f);
        Assert.Equal(6f, light.Radius);   // above it: left alone

        light.Radius = 5f;
        EventBus.Publish(new WaveRestStarted { Number = 3 });
        // The flare adds 6% of the radius, 10% more for each wave past the first: wave 3 gives 5 ×
        // 0.06 × 1.2 = 0.36.
        Assert.Equal(5.36f, light.Radius, 4);   // 5 × 0.06 × (1 + 0.1 × 2)
        EventBus.Publish(new WaveRestStarted { Number = 1 });
        Assert.Equal(5.36f * 1.06f, light.Radius, 4);

        light.Radius = 5f;
        // Radius 5 gives a lit edge of 5 × 0.72 = 3.6, so 3.59 is inside it and 3.61 is outside.
        Assert.True(light.IsLit(new Vector3(0f, 9f, 3.59f)));   // planar: the height does not count
        Assert.False(light.IsLit(new Vector3(3.61f, 0f, 0f)));   // past the visible edge: dark
    }

    [Fact]
    public void SpawnerWavePhasesRestGrowthAndRankMultiplier()
    {
        Boot("Game");
        RunContext ctx = Ctx;
        ctx.Progress.Dispose();
        Find<DifficultyDirector>().enabled = false;
        var spawner = Find<EnemySpawner>();
        // Overwrites the spawner's serialized tuning: 3 s waves, a 2 s rest that grows by 1 s each
        // wave, and a rank step of +0.5 every 2 s of darkness.
        JsonUtility.FromJsonOverwrite("{\"waveDuration\":3,\"restDuration\":2,\"restGrowthPerWave\":1," +
            "\"rankStepEverySeconds\":2,\"rankStepIncrement\":0.5}", spawner);
        spawner.RankMultBonus = 0f;
        var events = new List<string>();
        Action<WaveClearing> onClear = e => events.Add("clearing" + e.Number);
        Action<WaveRestStarted> onRest = e => events.Add($"rest{e.Number}:{e.Duration}");
        Action<WaveStarted> onStart = e => events.Add("wave" + e.Number);
        EventBus.Subscribe(onClear);
        EventBus.Subscribe(onRest);
        EventBus.Subscribe(onStart);
        try
        {
            // Darkness starts at 2.5 s; spawns from 1.5 s after it. Each new enemy's HP shows its
            // rank multiplier: 1 before 2 s of darkness, 1.5 from 2 s.
            var hpByTime = new List<(float t, float hp)>();
            // 300 single-frame steps cover 0 to 5 s. Every live enemy is probed as it appears, and
            // the probe kills it, so each HP is recorded once, at spawn rank.
            for (int frame = 1; frame <= 300; frame++)
            {
                RunHealed(1f / 60f);
                foreach (Enemy e in ctx.Enemies.Alive.ToArray())
                    if (!e.IsDead) hpByTime.Add((frame / 60f, ProbeHP(e)));
            }
            // Spawns begin at 4.0 s and the rank step comes at 4.5 s, so HP 25 appears before it
            // and 25 × 1.5 = 37.5 after it.
            Assert.Contains(hpByTime, x => x.t < 4.4f && x.hp == 25f);
            Assert.Contains(hpByTime, x => x.t > 4.6f && x.hp == 37.5f);
            Assert.DoesNotContain(hpByTime, x => x.hp != 25f && x.hp != 37.5f);
            Assert.Empty(events);
            // The wave ends at 2.5 + 3 = 5.5 s; 5.6 s is just past that.
            RunHealed(0.6f);
            Assert.Equal(new[] { "clearing1" }, events);   // 3 s of spawning are over
            RunHealed(1f);
            Assert.Equal(new[] { "clearing1" }, events);   // no rest while the field is not empty
            foreach (Enemy e in ctx.Enemies.Alive) e.TakeDamage(1000f);
            RunHealed(0.1f);
            Assert.Equal("rest1:2", events.Last());
            RunHealed(1.8f);
            Assert.Equal(0, ctx.Enemies.AliveCount);
            RunHealed(0.2f);
            Assert.Equal("wave2", events.Last());
            // Wave 2 spawns for 3 s, then its rest lasts 2 + 1 × 1 = 3 s, shown as rest2:3.
            RunHealed(3.1f);
            foreach (Enemy e in ctx.Enemies.Alive) e.TakeDamage(1000f);
            RunHealed(0.1f);
            Assert.Equal(new[] { "clearing1", "rest1:2", "wave2", "clearing2", "rest2:3" }, events);
        }
        finally
        {
            EventBus.Unsubscribe(onClear);
            EventBus.Unsubscribe(onRest);
            EventBus.Unsubscribe(onStart);
        }
    }

    /// <summary>The enemy's HP in steps of 12.5 (kills it): the largest damage it survives.</summary>
    static float ProbeHP(Enemy e)
    {
        // Hits in steps of 12.5 until the enemy dies and returns the total dealt: HP 37.5 dies on
        // the third hit and returns 37.5.
        float dealt = 0f;
        while (!e.IsDead) { e.TakeDamage(12.5f); dealt += 12.5f; }
        return dealt;
    }

    [Fact]
    public void DirectorUnlocksTypesAndStepsTheDarknessOverTime()
    {
        Boot("Game");
        RunContext ctx = Ctx;
        var director = Find<DifficultyDirector>();
        var spawner = Find<EnemySpawner>();
        float offset0 = ctx.Fuel.SpawnOffset;
        ctx.Progress.Dispose();
        var seen = new HashSet<string>();
        // RunHealed passes the set, so every enemy type that appears is recorded and the field is
        // cleared every 15 frames.
        RunHealed(4.5f, seen);   // the director's clock: 271 frames
        float t = 271f / 60f;
        Assert.Equal(new[] { "Normal" }, seen);
        // At 4.5 s only Normal has appeared; the threat floor is (5 + 0.055t)·t / 65 and the rank
        // bonus is 0.003 per second.
        Assert.Equal((5f + 0.055f * t) * t / 65f, spawner.MinThreatMass, 3);   // warming up
        Assert.Equal(0.003f * t, spawner.RankMultBonus, 4);

        JsonUtility.FromJsonOverwrite("{\"testTimeScale\":20}", director);
        // testTimeScale speeds up the director's clock 20 times, so 5.5 s counts as 110 s and t is
        // near 114.5 s. That is past 60 s but short of both darkness steps and Tanks.
        RunHealed(5.5f, seen);   // + 110 s: Fast mixes in from 60 s
        Assert.Contains("Fast", seen);
        Assert.DoesNotContain("Tank", seen);
        Assert.Equal(0.04f, ctx.Light.DecayPerSecond, 4);
        Assert.Equal(offset0, ctx.Fuel.SpawnOffset);

        JsonUtility.FromJsonOverwrite("{\"testTimeScale\":100}", director);
        // At 100 times, 0.5 s adds 50 s, so t is near 164.5 s: the decay rate gains its first ×1.4
        // and the spawn offset its first +1.5.
        RunHealed(0.5f, seen);   // + 50 s: the first darkness step at 120 s
        Assert.Equal(0.04f * 1.4f, ctx.Light.DecayPerSecond, 4);
        Assert.Equal(offset0 + 1.5f, ctx.Fuel.SpawnOffset, 4);

        // 1.6 s × 100 adds 160 s, bringing t to 271/60 + 320 ≈ 324.5 s.
        RunHealed(1.6f, seen);   // + 160 s: Tanks from 150 s, decay at 240 s, deeper at 300 s
        t += 320f;
        Assert.Contains("Tank", seen);
        Assert.Equal(0.04f * 1.4f * 1.4f, ctx.Light.DecayPerSecond, 4);
        Assert.Equal(offset0 + 3f, ctx.Fuel.SpawnOffset, 4);
        // Past 180 s a quadratic term joins both growth curves, measured from 180 s.
        float eff = t - 180f;
        Assert.Equal(5f + 0.055f * t + 0.00012f * eff * eff, spawner.MinThreatMass, 1);
        Assert.Equal(0.003f * t + 0.000006f * eff * eff, spawner.RankMultBonus, 2);
    }

    [Fact]
    public void StatModifiersCombineByType()
    {
        var s = new HeroStats();
        s.SetBase(StatType.Attack, 30f);
        s.SetBase(StatType.MaxHP, 100f);
        s.AddModifier(StatType.Attack, ModSource.Meta, ModType.Flat, 5f);
        s.AddModifier(StatType.Attack, ModSource.Tree, ModType.PercentAdd, 0.1f);
        s.AddModifier(StatType.Attack, ModSource.Tree, ModType.PercentAdd, 0.1f);
        s.AddModifier(StatType.Attack, ModSource.Tree, ModType.PercentMult, 0.2f);
        s.AddModifier(StatType.Attack, ModSource.Meta, ModType.PercentMult, 0.5f);
        s.AddModifier(StatType.MaxHP, ModSource.Tree, ModType.Flat, 20f);
        // Flat adds first (30 + 5 = 35), PercentAdd entries sum into one factor (1.2), and each
        // PercentMult multiplies separately (×1.2, ×1.5), giving 75.6.
        Assert.Equal(35f * 1.2f * 1.2f * 1.5f, s.Value(StatType.Attack), 3);
        Assert.Equal(120f, s.Value(StatType.MaxHP));
    }
}
