using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in's state is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: its own data folder, a clean engine, fresh meta state and a fixed Random
/// seed; helpers to load a scene, run frames and tap buttons as a finger would.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string DataPath;

    protected GameTest()
    {
        DataPath = Path.Combine(Path.GetTempPath(), "witherlight-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
        EngineLoop.Reset();
        MetaState.Current = new MetaState();
        UnityEngine.Random.InitState(12345);
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        MetaState.Current = new MetaState();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }

    protected string SavePath => Path.Combine(DataPath, "witherlight_save.json");

    /// <summary>Boots the engine with the game on <paramref name="scene"/> and runs its first frame.</summary>
    protected static void Boot(string scene)
    {
        EngineLoop.Boot(scene);
        EngineLoop.Step();
    }

    protected static void Run(float seconds) => EngineLoop.Run(seconds);

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindAnyObjectByType<T>();

    /// <summary>Clicks the first active, interactable button of that name, then runs a few frames.</summary>
    protected static void Tap(string name)
    {
        Button button = FindButton(name);
        Assert.True(button != null, $"no active, interactable button '{name}'");
        button.onClick.Invoke();
        for (int i = 0; i < 3; i++) EngineLoop.Step();
    }

    protected static Button FindButton(string name)
    {
        foreach (Button b in UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None))
            if (b.name == name && b.interactable && b.isActiveAndEnabled) return b;
        return null;
    }

    /// <summary>Every active text on screen, one a line, in hierarchy order.</summary>
    protected static string ScreenText()
    {
        var lines = new List<string>();
        foreach (Text t in UnityEngine.Object.FindObjectsByType<Text>(FindObjectsSortMode.None))
            if (t.isActiveAndEnabled && !string.IsNullOrWhiteSpace(t.text)) lines.Add(t.text);
        return string.Join("\n", lines);
    }

    /// <summary>Menu from a clean start: splash, consent decided, hub shown.</summary>
    protected static void BootToHub()
    {
        Boot("Menu");
        Run(2.5f);
        if (FindButton("РАЗРЕШИТЬ") != null) Tap("РАЗРЕШИТЬ");
    }
}
