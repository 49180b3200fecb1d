/*
 * Plays the Game scene as a player would, checking pause, the result screen, payout credit,
 * autosave, analytics consent and the debug HUD. RunTest holds the shared steps: Play advances
 * frames and takes the first card at each level-up, Die hits until the hero dies, RestAndTakeChest
 * starts a rest and walks onto a chest, and LoadSave reads the save back. All of them need a
 * booted scene that has a RunContextHost.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Xunit;

/// <summary>Base of the run tests: the live run's context, playing on through level-ups, a death,
/// a fuel run and the save file.</summary>
public abstract class RunTest : GameTest
{
    /// <summary>
    /// Looked up again on each read, so after a restart it gives the new run's context; keep a
    /// local copy (t, ctx) to compare with the old one.
    /// </summary>
    protected static RunContext Ctx => Find<RunContextHost>().Context;

    /// <summary>Plays frames for <paramref name="seconds"/> (or until <paramref name="until"/>),
    /// taking the first card at every level-up.</summary>
    protected static void Play(float seconds, Func<bool> until = null)
    {
        // Sixty frames per second of play, rounded: 15.5 s gives 930 frames.
        for (int frames = Mathf.RoundToInt(seconds * 60f); frames > 0; frames--)
        {
            // The card is taken before until is tested, so a condition that needs the choice made,
            // such as Level >= 2 with timeScale above zero, can pass on the same loop.
            if (FindButton("Choice0") != null) Tap("Choice0");
            // A condition that is already true plays no frame at all.
            if (until != null && until()) return;
            EngineLoop.Step();
        }
    }

    /// <summary>Contact hits until the hero dies (each hit waits out the invulnerability window).</summary>
    protected static void Die()
    {
        for (int i = 0; i < 60 && !Ctx.Health.IsDead; i++)
        {
            Ctx.Health.TakeHit(1000f, null);
            EngineLoop.Step();
        }
        // One more frame after death before the tests read the result screen.
        EngineLoop.Step();
    }

    /// <summary>A rest begins, then the hero walks onto its first chest; returns that chest's gain.</summary>
    protected static FuelContainer RestAndTakeChest()
    {
        // Published directly instead of waiting for a wave; the chests are already in Fuel.Active
        // when Publish returns.
        EventBus.Publish(new WaveRestStarted { Number = 1, Duration = 12 });
        FuelContainer chest = Ctx.Fuel.Active[0];
        // The pickup happens in the next step; the returned chest's Tier can still be read
        // afterwards.
        Ctx.Hero.position = chest.WorldPos;
        EngineLoop.Step();
        return chest;
    }

    /// <summary>
    /// File.ReadAllText throws while no save has been written yet.
    /// </summary>
    protected SaveData LoadSave() => JsonUtility.FromJson<SaveData>(File.ReadAllText(SavePath));
}

public class FlowTests : RunTest
{
    [Fact]
    public void PauseSettingsAndExitToHub()
    {
        Boot("Game");
        Run(1f);
        Tap("PauseButton");
        // Pausing sets timeScale to 0, and survival time stops.
        Assert.Equal(0f, Time.timeScale);
        float t = Ctx.Tracker.SurvivalTime;
        Run(1f);
        Assert.Equal(t, Ctx.Tracker.SurvivalTime);

        Tap("Btn_Настройки");
        Assert.NotNull(FindButton("Toggle_Звуки"));
        Tap("Btn_‹");
        Assert.Null(FindButton("Toggle_Звуки"));
        Tap("Btn_Продолжить");
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(FindButton("Btn_Продолжить"));
        Run(1f);
        Assert.True(Ctx.Tracker.SurvivalTime > t + 0.9f);

        Tap("PauseButton");
        Tap("Btn_Выйти в хаб");
        // The hub exit from pause only asks; nothing is saved until Btn_Выйти confirms.
        Assert.False(File.Exists(SavePath));
        Tap("Btn_Выйти");
        Assert.NotNull(Find<MenuFlow>());
        Assert.Null(Find<RunContextHost>());
        Assert.Equal(1f, Time.timeScale);
        Assert.False(LoadSave().run.active); // the run is over: saved without a run block
    }

    [Fact]
    public void DeathShowsResultThenRestartAndHub()
    {
        Boot("Game");
        Run(1f);
        FuelContainer chest = RestAndTakeChest();
        Play(1f);
        Die();
        RunTracker t = Ctx.Tracker;
        // Coins for chest tiers 0, 1 and 2; with the one wave worth 5, a tier-2 chest makes +13.
        int chestCoins = new[] { 2, 4, 8 }[chest.Tier];
        string screen = ScreenText();
        Assert.Contains("СВЕТ ПОГАС", screen);
        // Assumes a run under ten seconds: Run(1f), Play(1f) and a few dying frames give about 2
        // s, shown as 0:02.
        Assert.Contains($"0:0{(int)t.SurvivalTime}", screen);
        Assert.Contains("Волны: 1", screen);
        Assert.Contains("Сундуки: 1", screen);
        Assert.Contains($"Итого  +{5 + chestCoins} ◇", screen);
        Assert.Equal(5 + chestCoins, MetaState.Current.Coins);
        Assert.Equal(new[] { t.SurvivalTime }, MetaState.Current.RecordTimes);
        SaveData save = LoadSave();
        Assert.Equal(5 + chestCoins, save.coins);
        Assert.Equal(t.SurvivalTime, save.bestSurvivalTime);
        Assert.False(save.run.active);

        Tap("Заново");
        Assert.Equal(1f, Time.timeScale);
        Assert.NotSame(t, Ctx.Tracker);
        Assert.Equal(0, Ctx.Tracker.Kills);
        Assert.Equal(Ctx.Health.MaxHP, Ctx.Health.CurrentHP);
        Assert.Null(FindButton("Заново"));

        Die();
        Tap("В хаб");
        Assert.NotNull(Find<MenuFlow>());
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ResultPayoutIsCreditedOnce()
    {
        Boot("Game");
        Run(1f);
        EventBus.Publish(new WaveRestStarted { Number = 1, Duration = 12 });
        Die();
        Assert.Equal(5, MetaState.Current.Coins);
        // A hit after death, a second of play, an application quit and the hub exit all follow the
        // payout, and none of them may credit it again.
        Ctx.Health.TakeHit(1000f, null);
        Run(1f);
        EngineLoop.SendApplicationQuit();
        Tap("В хаб");
        Assert.Equal(5, MetaState.Current.Coins);
        Assert.Equal(5, LoadSave().coins);
    }

    [Fact]
    public void AutosaveAndPauseWriteTheRunThenDeathDropsIt()
    {
        Boot("Game");
        Play(15.5f);
        Assert.True(LoadSave().run.active, "the 15 s autosave holds the live run");

        // An application pause writes the save at once, so it matches the live context.
        EngineLoop.SendApplicationPause(true);
        SaveData.RunSnapshot run = LoadSave().run;
        RunContext ctx = Ctx;
        Assert.True(run.active);
        Assert.Equal(ctx.Tracker.SurvivalTime, run.survivalTime);
        Assert.Equal(ctx.Tracker.Kills, run.kills);
        Assert.Equal(ctx.Health.CurrentHP, run.hp);
        Assert.Equal(ctx.Light.Radius, run.radius);
        Assert.Equal(ctx.Progress.Level, run.level);
        Assert.Equal(ctx.Hero.position.z, run.heroZ);
        Assert.True(run.kills > 0 && run.lightDecayArmed);

        Tap("Btn_Продолжить");
        Die();
        Assert.False(Find<RunContextHost>().TryCaptureRun(new SaveData.RunSnapshot()));
        Run(16f); // another autosave after death
        Assert.False(LoadSave().run.active);
    }

    [Fact]
    public void AnalyticsWritesRunEventsWithConsent()
    {
        UnityAnalyticsConsent.SetEnabled(true);
        Boot("Game");
        // Stops once the first level-up card is taken and play resumes.
        Play(20f, () => Ctx.Progress.Level >= 2 && Time.timeScale > 0f);
        Die();
        var events = File.ReadAllLines(Path.Combine(DataPath, "analytics_events.jsonl"))
            .Select(l => JsonDocument.Parse(l).RootElement).ToList();
        Assert.Equal("run_start", events[0].GetProperty("event").GetString());
        Assert.Equal("fresh", events[0].GetProperty("properties").GetProperty("source").GetString());
        Assert.Equal("run_skill_upgraded", events[1].GetProperty("event").GetString());
        Assert.Equal("LevelUp", events[1].GetProperty("properties").GetProperty("source").GetString());
        JsonElement end = events[^1].GetProperty("properties");
        Assert.Equal("run_end", events[^1].GetProperty("event").GetString());
        Assert.Equal("death", end.GetProperty("end_reason").GetString());
        Assert.Equal(Ctx.Tracker.Kills, end.GetProperty("kills").GetInt32());
        // Start, one upgrade, end: no other run event may appear in this span.
        Assert.Equal(3, events.Count);
    }

    [Fact]
    public void AnalyticsWritesNothingWithoutConsent()
    {
        UnityAnalyticsConsent.SetEnabled(false);
        Boot("Game");
        Play(20f, () => Ctx.Progress.Level >= 2 && Time.timeScale > 0f);
        Die();
        // Without consent the file is never even created.
        Assert.False(File.Exists(Path.Combine(DataPath, "analytics_events.jsonl")));
    }

    [Fact]
    public void DebugHudFollowsTheRun()
    {
        Boot("Game");
        Run(0.5f);
        var label = Find<DebugHud>().transform.Find("DebugHudCanvas/DebugText").GetComponent<UnityEngine.UI.Text>();
        // Start values: full 100 HP, radius 5 with two decimals, level 1 with 0 of 2 XP.
        Assert.Equal("HP 100 / 100\nradius 5.00\nlevel 1  XP 0/2", label.text);
        Ctx.Health.TakeHit(30f, null);
        Run(4f);
        // After the 30-point hit and four seconds, HP reads 70 and the radius has moved off 5.00.
        Assert.StartsWith("HP 70 / 100\nradius ", label.text);
        Assert.Contains($"radius {Ctx.Light.Radius:0.00}", label.text);
        Assert.DoesNotContain("radius 5.00", label.text);
    }
}
