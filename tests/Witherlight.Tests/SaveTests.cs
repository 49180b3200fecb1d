/*
 * These tests check that the save file feeds MetaState at launch and is written back on quit,
 * along with how unreadable and old-schema files are handled. LaunchWith writes the JSON, resets
 * the engine loop and MetaState, then boots the menu so the file is read the way a cold start
 * reads it. Each test then reads what the boot put into MetaState.Current or SaveSystem.Instance.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The save file: read on launch into MetaState, written back on quit, and its migrations.</summary>
public class SaveTests : GameTest
{
    /// <summary>Writes the save file, then starts the app on it (fresh engine and meta).</summary>
    MetaState LaunchWith(string json)
    {
        File.WriteAllText(SavePath, json);
        // Without the reset, the boot could reuse the previous test's loaded state instead of
        // reading the file.
        EngineLoop.Reset();
        MetaState.Current = new MetaState();
        Boot("Menu");
        return MetaState.Current;
    }

    [Fact]
    public void LaunchLoadsSaveAndQuitWritesChangesBack()
    {
        MetaState m = LaunchWith("{\"schemaVersion\":6,\"coins\":345,\"bestSurvivalTime\":200," +
            "\"recordTimes\":[200,95],\"recordWaves\":[7,3],\"purchasedPerks\":[\"ember_heart\"]," +
            "\"perkLevelIds\":[\"ember_heart\"],\"perkLevels\":[2],\"equippedPerks\":[\"ember_heart\"]," +
            "\"perkSlots\":2,\"musicOn\":false}");
        Assert.Equal(345, m.Coins);
        Assert.Equal(new[] { 200f, 95f }, m.RecordTimes);
        Assert.Equal(new[] { 7, 3 }, m.RecordWaves);
        Assert.Equal(2, m.PerkLevel("ember_heart"));
        Assert.Equal(new[] { "ember_heart" }, m.EquippedPerks);
        Assert.Equal(2, m.PerkSlots);
        Assert.False(m.MusicOn);

        m.Coins -= 45;
        // Quitting is what writes the save; the reset and the new MetaState that follow prove the
        // 300 coins came back from the file.
        EngineLoop.SendApplicationQuit();
        EngineLoop.Reset();
        MetaState.Current = new MetaState();
        Boot("Menu");
        Assert.Equal(300, MetaState.Current.Coins);
        Assert.Equal(2, MetaState.Current.PerkLevel("ember_heart"));
        Assert.False(MetaState.Current.MusicOn);
    }

    [Theory]
    [InlineData(6, true)]
    [InlineData(99, false)]
    public void NewerSchemaDropsRunBlockButKeepsMeta(int schema, bool runKept)
    {
        // The same run block is kept under schema 6 and dropped under schema 99, while the coins
        // load in both cases.
        MetaState m = LaunchWith($"{{\"schemaVersion\":{schema},\"coins\":50,\"run\":{{\"active\":true,\"wave\":4}}}}");
        Assert.Equal(50, m.Coins);
        Assert.Equal(runKept, SaveSystem.Instance.HasPendingRun);
    }

    [Theory]
    [InlineData("{\"coins\": 12, oops")]
    [InlineData("null")]
    public void UnreadableSaveStartsCleanWithDefaults(string json)
    {
        File.WriteAllText(SavePath, json);
        EngineLoop.Reset();
        // Values other than the defaults are set before boot, so the assertions show that a broken
        // or literal null save resets MetaState itself.
        MetaState m = MetaState.Current = new MetaState { Coins = 77, PerkSlots = 3, MusicOn = false };
        m.RecordTimes.Add(10f);
        Boot("Menu");
        Assert.Equal(0, m.Coins);
        Assert.Equal(1, m.PerkSlots);
        Assert.True(m.MusicOn);
        Assert.Empty(m.RecordTimes);
        Assert.False(SaveSystem.Instance.HasPendingRun);
    }

    [Fact]
    public void OlderSavesMigrate()
    {
        // Pre-level perks count as level 1, no slots still give one, a missing wave reads 0.
        MetaState m = LaunchWith("{\"schemaVersion\":2,\"purchasedPerks\":[\"light_step\",\"ember_heart\"]," +
            "\"perkLevelIds\":[\"ember_heart\"],\"perkLevels\":[3],\"perkSlots\":0,\"recordTimes\":[100,80],\"recordWaves\":[5]}");
        Assert.Equal(1, m.PerkLevel("light_step"));
        Assert.Equal(3, m.PerkLevel("ember_heart"));
        Assert.Equal(1, m.PerkSlots);
        Assert.Equal(new[] { 5, 0 }, m.RecordWaves);

        // A best time from before the records table becomes its single record.
        m = LaunchWith("{\"schemaVersion\":1,\"bestSurvivalTime\":90.5}");
        Assert.Equal(new[] { 90.5f }, m.RecordTimes);
        Assert.Equal(new[] { 0 }, m.RecordWaves);
    }
}
