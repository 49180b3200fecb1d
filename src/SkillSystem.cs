using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The run's picked skills (ctx.Skills): rolls level-up choices from the <see cref="SkillTree"/>,
/// applies a node rank by rank (stat modifier, weapon parameter or reactive effect), keeps the
/// ranks for the run snapshot and ticks the active effects.
/// </summary>
public class SkillSystem
{
    private RunContext ctx;
    private SkillTree tree;
    /// <summary>Taken nodes in the order they were first taken, with their ranks.</summary>
    private readonly List<SkillNode> taken = new List<SkillNode>();
    private readonly Dictionary<SkillNode, int> ranks = new Dictionary<SkillNode, int>();
    private readonly Dictionary<SkillNode, RunEffect> effects = new Dictionary<SkillNode, RunEffect>();
    private readonly List<RunEffect> active = new List<RunEffect>();

    public void Init(RunContext context)
    {
        ctx = context;
        tree = Resources.Load<SkillTree>("SkillTree");
        if (tree == null) Debug.LogError("[SkillSystem] No Resources/SkillTree — level-ups offer nothing.");
    }

    /// <summary>Up to <paramref name="count"/> distinct nodes that can still rank up and apply to
    /// this hero, picked at random.</summary>
    public List<SkillNode> RollChoices(int count)
    {
        var pool = new List<SkillNode>();
        if (tree != null)
        {
            var nodes = tree.Nodes;
            for (int i = 0; i < nodes.Count; i++)
                if (nodes[i] != null && RanksOf(nodes[i]) < nodes[i].MaxRank && Applies(nodes[i]))
                    pool.Add(nodes[i]);
        }
        // Partial shuffle: the first `count` slots get a random pick from what is left.
        int n = Mathf.Min(Mathf.Max(0, count), pool.Count);
        for (int i = 0; i < n; i++)
        {
            int j = Random.Range(i, pool.Count);
            (pool[i], pool[j]) = (pool[j], pool[i]);
        }
        pool.RemoveRange(n, pool.Count - n);
        return pool;
    }

    public int RanksOf(SkillNode node)
    {
        return node != null && ranks.TryGetValue(node, out int rank) ? rank : 0;
    }

    /// <summary>Adds one rank of <paramref name="node"/>. False (and nothing changes) when it is
    /// maxed or does not apply, e.g. a weapon parameter the active weapon refuses.</summary>
    public bool Apply(SkillNode node, RunSkillSource source) => ApplyRank(node, source, true);

    /// <summary>The taken node's per-rank amount for this effect; 0 when not taken.</summary>
    public float AmountOfEffect(ReactiveEffectKind kind)
    {
        var node = TakenEffect(kind);
        return node != null ? node.Amount : 0f;
    }

    /// <summary>The taken node's second parameter for this effect; 0 when not taken.</summary>
    public float AmountOfEffect2(ReactiveEffectKind kind)
    {
        var node = TakenEffect(kind);
        return node != null ? node.Amount2 : 0f;
    }

    /// <summary>Clears both lists and fills them with the taken nodes' ids and ranks.</summary>
    public void CaptureInto(List<string> nodeIds, List<int> nodeRanks)
    {
        nodeIds.Clear();
        nodeRanks.Clear();
        for (int i = 0; i < taken.Count; i++)
        {
            nodeIds.Add(taken[i].Id);
            nodeRanks.Add(RanksOf(taken[i]));
        }
    }

    /// <summary>Re-applies a snapshot's nodes rank by rank, so stats, weapon and effects come back.
    /// Publishes nothing: these ranks were already counted when they were taken.</summary>
    public void Restore(List<string> nodeIds, List<int> nodeRanks)
    {
        if (nodeIds == null || nodeRanks == null) return;
        int count = Mathf.Min(nodeIds.Count, nodeRanks.Count);
        for (int i = 0; i < count; i++)
        {
            var node = FindNode(nodeIds[i]);
            if (node == null)
            {
                Debug.LogWarning($"[SkillSystem] Snapshot skill '{nodeIds[i]}' is not in the tree — skipped.");
                continue;
            }
            for (int r = 0; r < nodeRanks[i]; r++)
                ApplyRank(node, RunSkillSource.Unknown, false);
        }
    }

    public void Tick(float dt)
    {
        for (int i = 0; i < active.Count; i++) active[i].Tick(dt);
    }

    /// <summary>Deactivates every active effect (end of run, restart).</summary>
    public void Shutdown()
    {
        for (int i = 0; i < active.Count; i++) active[i].Deactivate();
        active.Clear();
        effects.Clear();
    }

    private bool ApplyRank(SkillNode node, RunSkillSource source, bool publish)
    {
        if (node == null || ctx == null) return false;
        int rank = RanksOf(node);
        if (rank >= node.MaxRank) return false;

        switch (node.Kind)
        {
            case SkillKind.Stat:
                if (ctx.Stats == null) return false;
                ctx.Stats.AddModifier(node.StatType, ModSource.Tree, node.ModType, node.Amount);
                break;
            case SkillKind.WeaponParam:
                var weapon = ActiveWeapon();
                if (weapon == null || !weapon.TryApplyWeaponParam(node.WeaponParam, node.Amount)) return false;
                break;
        }

        // The rank is recorded before the effect activates, so it already reads its own amounts.
        rank++;
        if (rank == 1) taken.Add(node);
        ranks[node] = rank;

        if (node.Kind == SkillKind.ReactiveEffect)
        {
            if (rank == 1)
            {
                // Kinds with no behaviour give null: the rank still counts.
                var effect = RunEffect.Create(node.ReactiveEffect);
                if (effect != null)
                {
                    effects[node] = effect;
                    active.Add(effect);
                    effect.Activate(ctx);
                }
            }
            if (effects.TryGetValue(node, out var e)) e.OnRank(rank);
        }

        if (publish) EventBus.Publish(new RunSkillUpgraded { Node = node, Rank = rank, Source = source });
        return true;
    }

    /// <summary>Weapon parameters only where the active weapon delivers them; the melee swing
    /// procs only for a melee weapon, the one that rolls them.</summary>
    private bool Applies(SkillNode node)
    {
        switch (node.Kind)
        {
            case SkillKind.WeaponParam:
                var weapon = ActiveWeapon();
                return weapon != null && weapon.SupportsWeaponParam(node.WeaponParam);
            case SkillKind.ReactiveEffect:
                if (node.ReactiveEffect == ReactiveEffectKind.DoubleSwing
                    || node.ReactiveEffect == ReactiveEffectKind.CircularAttack)
                    return ActiveWeapon() is MeleeArcWeapon;
                return true;
            default:
                return true;
        }
    }

    private WeaponBehaviour ActiveWeapon()
    {
        if (ctx == null || ctx.Hero == null) return null;
        var combat = ctx.Hero.GetComponent<HeroCombat>();
        return combat != null ? combat.ActiveWeapon : null;
    }

    private SkillNode TakenEffect(ReactiveEffectKind kind)
    {
        for (int i = 0; i < taken.Count; i++)
            if (taken[i].Kind == SkillKind.ReactiveEffect && taken[i].ReactiveEffect == kind) return taken[i];
        return null;
    }

    private SkillNode FindNode(string id)
    {
        if (tree == null || string.IsNullOrEmpty(id)) return null;
        var nodes = tree.Nodes;
        for (int i = 0; i < nodes.Count; i++)
            if (nodes[i] != null && nodes[i].Id == id) return nodes[i];
        return null;
    }
}
