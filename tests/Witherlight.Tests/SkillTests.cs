/*
 * These tests cover the run's skills: XP from kills, the level-up card choice, applying each kind
 * of skill-tree node, and capturing and restoring ranks. Node looks up a tree entry by id and Ctx
 * reads the current RunContext. Apply returns false when the node is refused, and RunSkillUpgraded
 * events let a test check the order of upgrades and their sources. After RestartRun, Ctx points at
 * a new context whose skills start empty until Restore replays the captured ranks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>XP, level-ups and the run's skills: the cards, applying each kind of node and
/// restoring them from a snapshot.</summary>
public class SkillTests : GameTest
{
    static RunContext Ctx => Find<RunContextHost>().Context;

    static SkillNode Node(string id) => Resources.Load<SkillTree>("SkillTree").Nodes.First(n => n.Id == id);

    [Fact]
    public void KillsGiveXpAndALevelUpOffersCardsThatApplyTheSkill()
    {
        Boot("Game");
        RunContext ctx = Ctx;
        var normal = Resources.Load<EnemyConfig>("Enemies/Normal");
        // A Normal placed 1 unit ahead of the idle hero is killed by the first swing and gives 1
        // XP.
        ctx.Enemies.Spawn(normal, ctx.Hero.position + new Vector3(0f, 0f, 1f));
        Run(0.4f);
        Assert.Equal(1, ctx.Progress.XpIntoLevel);
        Assert.Equal(1, ctx.Progress.Level);
        Assert.Null(FindButton("Choice0"));

        ctx.Enemies.Spawn(normal, ctx.Hero.position + new Vector3(0f, 0f, 1f));
        Run(0.5f);   // the next swing comes 0.5 s after the first
        Assert.Equal(2, ctx.Progress.Level);
        // Cards pause the game by setting timeScale to 0, which is why the hero's position stays
        // fixed through the next 0.5 s.
        Assert.Equal(0f, Time.timeScale);
        var names = new List<string>();
        for (int i = 0; i < 3; i++)
            names.Add(FindButton("Choice" + i).transform.Find("Name").GetComponent<Text>().text);
        Assert.Equal(3, names.Distinct().Count());
        Vector3 frozen = ctx.Hero.position;
        Run(0.5f);
        Assert.Equal(frozen, ctx.Hero.position);

        // The tapped card is matched to its node by display name, so the three names must be
        // distinct.
        SkillNode picked = Resources.Load<SkillTree>("SkillTree").Nodes.First(n => n.DisplayName == names[1]);
        Tap("Choice1");
        Assert.Equal(1, ctx.Skills.RanksOf(picked));
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(FindButton("Choice0"));
    }

    [Fact]
    public void ApplyingEachKindOfNodeAndRestoringThemFromASnapshot()
    {
        Boot("Game");
        RunContext ctx = Ctx;
        Find<EnemySpawner>().enabled = false;
        var melee = Find<MeleeArcWeapon>();
        var upgrades = new List<string>();
        Action<RunSkillUpgraded> onUpgrade = e => upgrades.Add($"{e.Node.Id}:{e.Rank}:{e.Source}");
        EventBus.Subscribe(onUpgrade);
        try
        {
            // Ranks stack: two applications give rank 2 and two events.
            Assert.True(ctx.Skills.Apply(Node("attack_up"), RunSkillSource.LevelUp));
            Assert.True(ctx.Skills.Apply(Node("attack_up"), RunSkillSource.LevelUp));
            Assert.Equal(39f, ctx.Stats.Value(StatType.Attack), 3);   // 30 × (1 + 2 × 0.15)
            Assert.True(ctx.Skills.Apply(Node("arc_angle"), RunSkillSource.LevelUp));
            // arc_angle widens the melee arc from its base of 120 to 140 degrees.
            Assert.Equal(140f, melee.ArcAngle);
            Assert.False(ctx.Skills.Apply(Node("chain_targets"), RunSkillSource.LevelUp));   // not a melee lever
            Assert.Equal(0, ctx.Skills.RanksOf(Node("chain_targets")));
            Assert.True(ctx.Skills.Apply(Node("reflect"), RunSkillSource.Blessing));
            Assert.False(ctx.Skills.Apply(Node("reflect"), RunSkillSource.Blessing));   // max rank 1
            Assert.Equal(0.3f, ctx.Skills.AmountOfEffect(ReactiveEffectKind.Reflect));
            Assert.True(ctx.Skills.Apply(Node("regen_in_light"), RunSkillSource.LevelUp));
            Assert.True(ctx.Skills.Apply(Node("regen_in_light"), RunSkillSource.LevelUp));
            ctx.Health.TakeHit(50f, null);
            Run(1f);
            // Down to 50 after the 50 hit, then 2 ranks × 0.5 HP a second for 1 s in the light
            // gives 51.
            Assert.Equal(51f, ctx.Health.CurrentHP, 1);   // rank 2 × 0.5 HP a second in the light
            Assert.Equal(new[] { "attack_up:1:LevelUp", "attack_up:2:LevelUp", "arc_angle:1:LevelUp",
                "reflect:1:Blessing", "regen_in_light:1:LevelUp", "regen_in_light:2:LevelUp" }, upgrades);

            // A large roll lists every node that could still be offered, without duplicates.
            var offered = ctx.Skills.RollChoices(100).Select(n => n.Id).ToList();
            Assert.Contains("attack_up", offered);
            Assert.DoesNotContain("reflect", offered);         // maxed
            Assert.DoesNotContain("pierce_count", offered);    // the melee weapon refuses it
            Assert.Equal(offered.Count, offered.Distinct().Count());

            var ids = new List<string>();
            var ranks = new List<int>();
            ctx.Skills.CaptureInto(ids, ranks);
            // Ids come out in order of first application, each paired with its rank; the refused
            // chain_targets is absent.
            Assert.Equal(new[] { "attack_up", "arc_angle", "reflect", "regen_in_light" }, ids);
            Assert.Equal(new[] { 2, 1, 1, 2 }, ranks);

            Find<RunContextHost>().RestartRun();
            RunContext fresh = Ctx;
            Assert.Equal(30f, fresh.Stats.Value(StatType.Attack));
            // The melee weapon found before the restart is the same object, and its arc returns to
            // 120 with the new run.
            Assert.Equal(120f, melee.ArcAngle);
            fresh.Health.TakeHit(50f, null);
            Run(1f);
            Assert.Equal(50f, fresh.Health.CurrentHP);   // the old run's regen is gone

            fresh.Skills.Restore(ids, ranks);
            Assert.Equal(2, fresh.Skills.RanksOf(Node("attack_up")));
            Assert.Equal(2, fresh.Skills.RanksOf(Node("regen_in_light")));
            Assert.Equal(39f, fresh.Stats.Value(StatType.Attack), 3);
            Assert.Equal(140f, melee.ArcAngle);
            Assert.Equal(0.3f, fresh.Skills.AmountOfEffect(ReactiveEffectKind.Reflect));
            Run(1f);
            Assert.Equal(51f, fresh.Health.CurrentHP, 1);
            // Restore reapplies the ranks but publishes no RunSkillUpgraded events.
            Assert.Equal(6, upgrades.Count);   // a restore announces nothing
        }
        finally
        {
            EventBus.Unsubscribe(onUpgrade);
        }
    }

    [Fact]
    public void KillBurstHitsNeighboursAndLifestealHealsFromDamageDealt()
    {
        Boot("Game");
        RunContext ctx = Ctx;
        Find<EnemySpawner>().enabled = false;
        var still = ScriptableObject.CreateInstance<EnemyConfig>();
        // maxHP 100, zero speed and zero XP keep the enemies in place and stop any level-up.
        JsonUtility.FromJsonOverwrite("{\"maxHP\":100,\"speed\":0,\"xpReward\":0}", still);
        Enemy victim = ctx.Enemies.Spawn(still, new Vector3(5f, 0f, 0f));
        // 1.5 from the victim, inside a burst radius of 2; the third enemy, at 4, is outside it.
        Enemy neighbour = ctx.Enemies.Spawn(still, new Vector3(6.5f, 0f, 0f));   // inside the burst's 2
        ctx.Enemies.Spawn(still, new Vector3(9f, 0f, 0f));                        // outside it
        ctx.Skills.Apply(Node("kill_burst"), RunSkillSource.Debug);
        ctx.Skills.Apply(Node("lifesteal"), RunSkillSource.Debug);
        var dealt = new List<float>();
        Action<HeroDealtDamage> onDealt = e => dealt.Add(e.Amount);
        EventBus.Subscribe(onDealt);
        try
        {
            ctx.Health.TakeHit(50f, null);
            victim.TakeDamage(100f);
            Run(0.1f);
            Assert.Equal(new[] { 100f, 10f }, dealt);                 // the kill, then the burst on one neighbour
            Assert.False(neighbour.IsDead);
            // 100 from the kill plus 10 from the burst is 110 dealt; 3% of it, 3.3, is healed on
            // top of 50.
            Assert.Equal(53.3f, ctx.Health.CurrentHP, 2);             // 3% of 110 dealt comes back
        }
        finally
        {
            EventBus.Unsubscribe(onDealt);
        }
    }
}
