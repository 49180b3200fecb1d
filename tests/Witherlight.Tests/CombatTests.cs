/*
 * Combat tests boot the Game scene through GameTest, reach the run's state through the scene's
 * RunContextHost, place enemies relative to the hero and advance the engine loop with Run before
 * checking positions, HP, kill counts and deaths. Damage is observed by subscribing to EventBus
 * events (HeroDealtDamage, HeroHit, HeroDied) around the run being measured and unsubscribing
 * afterwards. Skill effects are applied directly through the run's skill system with
 * RunSkillSource.Debug, and stat changes through flat Tree modifiers. Boot must come before
 * anything that uses Ctx.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>The hero in the fight: moving, the two weapons, health; the rules of the melee arc,
/// enemy contact hits and separation.</summary>
public class CombatTests : GameTest
{
    /// <summary>
    /// Only valid after Boot; with no RunContextHost in the scene, Find returns null and reading
    /// Context throws NullReferenceException.
    /// </summary>
    static RunContext Ctx => Find<RunContextHost>().Context;

    /// <summary>An enemy of <paramref name="config"/> (default Normal) at the hero's position plus
    /// <paramref name="offset"/>.</summary>
    static Enemy SpawnNearHero(Vector3 offset, float mult = 1f, EnemyConfig config = null) =>
        Ctx.Enemies.Spawn(config ?? Resources.Load<EnemyConfig>("Enemies/Normal"), Ctx.Hero.position + offset, mult);

    /// <summary>A still enemy type of the given HP that gives no XP (no level-up pause), for
    /// placing targets exactly.</summary>
    static EnemyConfig StillConfig(float hp)
    {
        // CreateInstance already runs Awake and OnEnable, so anything those compute sees the
        // default fields, not the JSON below.
        var cfg = ScriptableObject.CreateInstance<EnemyConfig>();
        // Doubled braces are literal braces; for example StillConfig(100f) gives
        // {"maxHP":100,"speed":0,"xpReward":0,"sizeScale":0.5}.
        JsonUtility.FromJsonOverwrite($"{{\"maxHP\":{hp},\"speed\":0,\"xpReward\":0,\"sizeScale\":0.5}}", cfg);
        return cfg;
    }

    [Fact]
    public void HeroWalksAndTurnsThenTheMeleeArcKillsAheadNotBehind()
    {
        Boot("Game");
        RunContext ctx = Ctx;
        Vector3 start = ctx.Hero.position;
        // Holding D moves and turns the hero toward +X; releasing it before spawning keeps that
        // facing for the swing.
        Keyboard.SetHeld("D");
        Run(0.5f);
        Keyboard.SetHeld("");
        Assert.Equal(start.x + 2f, ctx.Hero.position.x, 3);   // MoveSpeed 4
        Assert.Equal(start.z, ctx.Hero.position.z, 4);
        Assert.Equal(new Vector2(1f, 0f), Find<HeroMovement>().FacingDir);

        // Both targets are 1 unit away, so the swing's facing alone decides which one dies.
        Enemy ahead = SpawnNearHero(new Vector3(1f, 0f, 0f));
        Enemy behind = SpawnNearHero(new Vector3(-1f, 0f, 0f));
        Run(0.4f);
        Assert.True(ahead.IsDead);
        Assert.False(behind.IsDead);
        Assert.Equal(1, ctx.Tracker.Kills);
        Assert.Contains(behind, ctx.Enemies.Alive);
    }

    [Fact]
    public void RangedHeroShootsAndKillsAnEnemy()
    {
        // The game reads this cached RunConfig asset at boot, so the class has to be set before
        // Boot.
        Resources.Load<RunConfigSO>("RunConfig").HeroClass = HeroCombat.WeaponClass.Ranged;
        Boot("Game");
        RunContext ctx = Ctx;
        Assert.IsType<RangedProjectileWeapon>(Find<HeroCombat>().ActiveWeapon);
        var damage = new List<float>();
        Action<HeroDealtDamage> onDamage = e => damage.Add(e.Amount);
        EventBus.Subscribe(onDamage);
        // Placed 4 units along +Z, the direction the hero faces after boot.
        Enemy target = SpawnNearHero(new Vector3(0f, 0f, 4f));
        // After 0.2 s at least one projectile should be in flight.
        Run(0.2f);
        Assert.NotEmpty(UnityEngine.Object.FindObjectsByType<Projectile>(FindObjectsSortMode.None));
        // Together 1.5 s, long enough for three 12-damage shots to land and kill.
        Run(1.3f);
        EventBus.Unsubscribe(onDamage);
        Assert.True(target.IsDead);
        Assert.Equal(1, ctx.Tracker.Kills);
        // Attack 30 × the ranged weapon's damageScale 0.4 (its tooltip): three shots for a Normal.
        Assert.Equal(new[] { 12f, 12f, 12f }, damage);
    }

    [Fact]
    public void HeroHealthTakesHitsBurnsInTheDarkAndDiesOnce()
    {
        Boot("Game");
        RunContext ctx = Ctx;
        HeroHealth health = ctx.Health;
        var hits = new List<float>();
        int deaths = 0;
        Action<HeroHit> onHit = e => hits.Add(e.Amount);
        Action<HeroDied> onDied = _ => deaths++;
        EventBus.Subscribe(onHit);
        EventBus.Subscribe(onDied);
        try
        {
            // Contact damage 8 × mult 4 = 32, so one bite takes the hero from 100 to 68.
            Enemy enemy = SpawnNearHero(new Vector3(0f, 0f, 0.9f), 4f);   // HP 100, hits of 32
            // 0.7 s covers exactly one bite, which lands about 0.62 s after contact begins.
            Run(0.7f);
            Assert.Equal(new[] { 32f }, hits);
            Assert.Equal(68f, health.CurrentHP);
            // Killing the enemy stops further bites, so later HP changes come only from explicit
            // hits and the dark.
            enemy.TakeDamage(1000f);
            health.TakeHit(10f, null);   // inside the invulnerability window
            Assert.Equal(68f, health.CurrentHP);

            // Waits out the invulnerability window so the next hit counts.
            Run(0.4f);
            ctx.Stats.AddModifier(StatType.Armor, ModSource.Tree, ModType.Flat, 4f);
            health.TakeHit(10f, null);
            // Armor 4 reduces the hit by a flat amount: 10 − 4 = 6, and 68 − 6 = 62.
            Assert.Equal(62f, health.CurrentHP);
            Assert.Equal(6f, hits[1]);

            ctx.Hero.position = new Vector3(0f, 0f, -6f);   // outside the light
            Run(1f);
            // One second at 4 HP a second: 62 − 4 = 58.
            Assert.Equal(58f, health.CurrentHP, 1);          // 4 HP a second

            Run(0.4f);
            // Kills the hero; the second lethal hit 0.5 s later must neither raise another
            // HeroDied nor change HP.
            health.TakeHit(1000f, null);
            Run(0.5f);
            health.TakeHit(1000f, null);
            Assert.True(health.IsDead);
            Assert.Equal(0f, health.CurrentHP);
            Assert.Equal(1, deaths);
            // Death freezes time and shows the death caption.
            Assert.Equal(0f, Time.timeScale);
            Assert.Contains("СВЕТ ПОГАС", ScreenText());
        }
        finally
        {
            // Unsubscribing in finally keeps a failed assert from leaving handlers subscribed.
            EventBus.Unsubscribe(onHit);
            EventBus.Unsubscribe(onDied);
        }
    }

    [Fact]
    public void ReflectThrowsPartOfAHitBackAndACounterParryStrikes()
    {
        Boot("Game");
        RunContext ctx = Ctx;
        // With the spawner off, the still attacker is the only enemy.
        Find<EnemySpawner>().enabled = false;
        // At 5 units with speed 0, the attacker never reaches the hero, so every hit below is
        // explicit.
        Enemy attacker = SpawnNearHero(new Vector3(5f, 0f, 0f), config: StillConfig(100f));
        var tree = Resources.Load<SkillTree>("SkillTree");
        var dealt = new List<float>();
        Action<HeroDealtDamage> onDealt = e => dealt.Add(e.Amount);
        EventBus.Subscribe(onDealt);
        try
        {
            ctx.Skills.Apply(tree.Nodes.First(n => n.Id == "reflect"), RunSkillSource.Debug);
            ctx.Health.TakeHit(10f, attacker);
            // Worked through: 10 × 0.3 = 3 is reflected and 10 − 3 = 7 is taken, so HP goes 100 →
            // 93.
            Assert.Equal(93f, ctx.Health.CurrentHP, 3);        // 30% went back to the attacker
            Assert.Equal(3f, dealt[0], 3);

            // Passes the invulnerability window left by the previous hit.
            Run(0.4f);
            // A parry chance of 1 makes the parry certain.
            ctx.Stats.AddModifier(StatType.ParryChance, ModSource.Tree, ModType.Flat, 1f);
            ctx.Skills.Apply(tree.Nodes.First(n => n.Id == "counter"), RunSkillSource.Debug);
            ctx.Health.TakeHit(10f, attacker);
            Assert.Equal(93f, ctx.Health.CurrentHP, 3);        // parried
            Assert.Equal(30f, dealt[1], 3);                    // the counter strikes for Attack
        }
        finally
        {
            EventBus.Unsubscribe(onDealt);
        }
    }

    [Fact]
    public void MeleeArcHitsInsideTheAngleAndReachAndAllRoundOnACircularSwing()
    {
        Boot("Game");
        RunContext ctx = Ctx;
        // With HP 1, any swing that reaches a target kills it, so death shows exactly which
        // targets were inside the arc.
        EnemyConfig still = StillConfig(1f);
        Enemy At(float degrees, float dist)   // angle from the hero's facing (+Z), to the right
        {
            float a = degrees * Mathf.Deg2Rad;
            // Sin and cos of the angle give X and Z, so 0° is straight ahead (+Z) and 90° is (1,
            // 0, 0).
            return SpawnNearHero(new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a)) * dist, 1f, still);
        }
        // The pairs straddle the arc's edge (59° inside, −61° outside, at reach) and its reach
        // (1.45 inside, 1.55 outside).
        Enemy inEdge = At(59f, 1.4f), outEdge = At(-61f, 1.0f);
        Enemy inReach = At(0f, 1.45f), outReach = At(-30f, 1.55f), behind = At(180f, 1f);
        Run(0.4f);   // the first swing lands 0.3 s after it starts
        Assert.True(inEdge.IsDead);
        Assert.True(inReach.IsDead);
        Assert.False(outEdge.IsDead);
        Assert.False(outReach.IsDead);
        Assert.False(behind.IsDead);

        var circular = ScriptableObject.CreateInstance<SkillNode>();
        JsonUtility.FromJsonOverwrite("{\"id\":\"always_circular\",\"kind\":\"ReactiveEffect\"," +
            "\"reactiveEffect\":\"CircularAttack\",\"amount\":1}", circular);
        // Apply returns true when the hand-built node is accepted.
        Assert.True(ctx.Skills.Apply(circular, RunSkillSource.Debug));
        // The next swing is circular, so angle no longer matters but reach still does.
        Run(0.5f);
        Assert.True(behind.IsDead);
        Assert.True(outEdge.IsDead);
        Assert.False(outReach.IsDead);   // the reach is unchanged
    }

    [Fact]
    public void EnemyContactHitsOnItsCadenceAndSeparationSpreadsThePack()
    {
        Boot("Game");
        RunContext ctx = Ctx;
        // With combat off, the biter survives and keeps biting for the whole run.
        Find<HeroCombat>().enabled = false;   // the hero does not fight back here
        var hits = new List<(float at, float amount)>();
        Action<HeroHit> onHit = e => hits.Add((Time.time, e.Amount));
        EventBus.Subscribe(onHit);
        // Taken before spawning, so hit times are measured from contact.
        float t0 = Time.time;
        Enemy biter = SpawnNearHero(new Vector3(0f, 0f, 0.9f));
        // Two overlapping enemies far out on the other side.
        Enemy a = SpawnNearHero(new Vector3(0f, 0f, -8f));
        // The two enemies start 0.05 apart, so separation alone has to spread them.
        Enemy b = SpawnNearHero(new Vector3(0.05f, 0f, -8f));
        Run(0.5f);
        float spread = (a.PlanarPos - b.PlanarPos).magnitude;
        // 2.4 s in total: bites land at 0.62, 1.42 and 2.22 s, and the fourth at 3.02 s falls
        // outside.
        Run(1.9f);
        EventBus.Unsubscribe(onHit);

        Assert.True(spread > 0.5f, $"overlapping enemies still {spread} apart");
        // First hit 0.32 s into contact plus the 0.3 s lunge, then one every 0.8 s: 8 each (10 × 0.8).
        Assert.Equal(3, hits.Count);
        Assert.All(hits, h => Assert.Equal(8f, h.amount));
        Assert.Equal(0.62f, hits[0].at - t0, 1);
        Assert.Equal(0.8f, hits[1].at - hits[0].at, 1);
        Assert.Equal(0.8f, hits[2].at - hits[1].at, 1);
        // The biter rings up on the hero's body (0.4 + 0.5) instead of its centre.
        Vector2 hero = new Vector2(ctx.Hero.position.x, ctx.Hero.position.z);
        // The biter stays about 0.9 from the hero's centre rather than overlapping it.
        Assert.InRange((biter.PlanarPos - hero).magnitude, 0.85f, 0.95f);
    }
}
