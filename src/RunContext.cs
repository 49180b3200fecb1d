using UnityEngine;

/// <summary>
/// The run's shared state, built by <see cref="RunContextHost"/> from the Game scene's parts and
/// handed to every <c>Init(RunContext)</c>. Parts read each other through it, never through scene
/// look-ups.
/// </summary>
public class RunContext
{
    public Transform           Hero;
    public HeroHealth          Health;
    public HeroStats           Stats;
    public LightController     Light;
    public LightTrafficLight   Traffic;
    public FuelSpawner         Fuel;
    public RunProgress         Progress;
    /// <summary>Set by <see cref="GameHud.Init"/>.</summary>
    public GameHud             Hud;
    public EnemyManager        Enemies;
    public SkillSystem         Skills;
    public RunTracker          Tracker;
    public AchievementTracker  Achievements;
    public RunAnalyticsTracker Analytics;
}
