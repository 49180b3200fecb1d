/*
 * A tracker is initialised per run: Init keeps the context, config and meta state, loads the
 * catalog, skill tree and blessings from Resources, and subscribes to skill-upgrade events on the
 * EventBus. The owner calls TrackRunStarted and TrackRunEnded, and each one starts from the shared
 * loadout properties. Perks, meta skills and run skills are all reported as nested name/lvl
 * dictionaries keyed by id. Display names fall back to raw ids when a catalog or tree lookup
 * fails. Dispose removes the subscription, and Init calls it first, so re-initialising never
 * stacks handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Observes one run and emits the run_start, run_skill_upgraded and run_end analytics events,
/// including the loadout (perks, meta skills) and the run's progress.
/// </summary>
public class RunAnalyticsTracker : IDisposable
{
    RunContext ctx;
    RunConfigSO runConfig;
    MetaState meta;
    MetaCatalog catalog;
    SkillTree skillTree;
    SkillNode[] blessings;
    /// <summary>
    /// Holds the exact delegate given to Subscribe so Dispose can remove it and tell whether a
    /// subscription exists.
    /// </summary>
    Action<RunSkillUpgraded> onSkillUpgraded;
    /// <summary>
    /// Reset by each Init; it stops a second TrackRunEnded in the same run from emitting another
    /// run_end.
    /// </summary>
    bool runEndTracked;

    public void Init(RunContext context, RunConfigSO config, MetaState metaState)
    {
        // Drops any previous subscription before re-subscribing, so each upgrade is tracked once.
        Dispose();
        ctx = context;
        runConfig = config;
        meta = metaState;
        // Any of these may be null or empty; the lookups below fall back to raw ids.
        catalog = Resources.Load<MetaCatalog>("MetaCatalog");
        skillTree = Resources.Load<SkillTree>("SkillTree");
        blessings = Resources.LoadAll<SkillNode>("Blessings");
        runEndTracked = false;
        onSkillUpgraded = TrackSkillUpgraded;
        EventBus.Subscribe(onSkillUpgraded);
    }

    /// <summary>Call once after the context and player services have completed their fresh/resume wiring.</summary>
    public void TrackRunStarted(string source)
    {
        var properties = BuildLoadoutProperties();
        // An empty source defaults to "fresh"; resume_survival_sec is the tracker's survival time
        // at this call, or 0 without a tracker.
        properties["source"] = string.IsNullOrEmpty(source) ? "fresh" : source;
        properties["hero_class"] = runConfig != null ? runConfig.HeroClass.ToString() : "";
        properties["resume_survival_sec"] = Round1(ctx != null && ctx.Tracker != null ? ctx.Tracker.SurvivalTime : 0f);
        AnalyticsService.Track("run_start", properties);
    }

    public void TrackRunEnded(RunPayout.Result payout, string reason = "death")
    {
        if (runEndTracked) return; // tracked once per run
        runEndTracked = true;

        var t = ctx != null ? ctx.Tracker : null;
        float survival = t != null ? t.SurvivalTime : 0f;
        float darkness = t != null ? t.TimeInDark : 0f;
        int kills = t != null ? t.Kills : 0;
        // With no tracker, every count is 0 except the wave, which reports 1.
        int wave = t != null ? t.Wave : 1;
        int wavesCompleted = t != null ? t.WavesCompleted : 0;

        var properties = BuildLoadoutProperties();
        properties["hero_class"] = runConfig != null ? runConfig.HeroClass.ToString() : "";
        properties["end_reason"] = string.IsNullOrEmpty(reason) ? "death" : reason;
        properties["survival_sec"] = Round1(survival);
        properties["run_length_bucket"] = AnalyticsService.TimeBucket(survival, 30);
        properties["time_in_dark_sec"] = Round1(darkness);
        properties["kills"] = kills;
        properties["waves"] = wave;
        properties["waves_completed"] = wavesCompleted;
        properties["chests_total"] = t != null ? t.ChestsTotal : 0;
        properties["chests_near"] = t != null ? t.ChestsNear : 0;
        properties["chests_mid"] = t != null ? t.ChestsMid : 0;
        properties["chests_far"] = t != null ? t.ChestsFar : 0;
        // These are the unscaled components plus the bonus; Total is their sum.
        properties["currency_waves"] = payout.Waves;
        properties["currency_chests"] = payout.Chests;
        properties["currency_bonus"] = payout.Bonus;
        properties["currency_earned"] = payout.Total;
        properties["skills"] = CapturedSkillsDictionary();
        AnalyticsService.Track("run_end", properties);
    }

    void TrackSkillUpgraded(RunSkillUpgraded e)
    {
        var node = e.Node;
        // Events without a node are ignored.
        if (node == null) return;

        var properties = new Dictionary<string, object>
        {
            ["skill_id"] = node.Id,
            ["skill"] = NamedLevel(node.DisplayName, e.Rank),
            ["skill_kind"] = node.Kind.ToString(),
            ["source"] = e.Source.ToString(),
            ["survival_sec"] = Round1(ctx != null && ctx.Tracker != null ? ctx.Tracker.SurvivalTime : 0f)
        };
        // Adds the one detail field that matches the node kind; other kinds get none.
        switch (node.Kind)
        {
            case SkillKind.Stat: properties["stat_type"] = node.StatType.ToString(); break;
            case SkillKind.WeaponParam: properties["weapon_param"] = node.WeaponParam.ToString(); break;
            case SkillKind.ReactiveEffect: properties["reactive_effect"] = node.ReactiveEffect.ToString(); break;
        }
        AnalyticsService.Track("run_skill_upgraded", properties);
    }

    Dictionary<string, object> BuildLoadoutProperties()
    {
        // Prefers the current meta state and falls back to the one passed to Init.
        var m = MetaState.Current ?? meta;
        return new Dictionary<string, object>
        {
            ["perks"] = PerksDictionary(m),
            ["perk_slots"] = m != null ? m.PerkSlots : 0,
            ["meta"] = MetaSkillsDictionary(m)
        };
    }

    Dictionary<string, object> CapturedSkillsDictionary()
    {
        var result = new Dictionary<string, object>();
        if (ctx == null || ctx.Skills == null) return result;
        // Reuse the skill snapshot captured for run resume.
        var ids = new List<string>();
        var levels = new List<int>();
        ctx.Skills.CaptureInto(ids, levels);
        // Pairs only the indices present in both lists, skipping empty ids and levels of 0 or
        // below.
        int count = Mathf.Min(ids.Count, levels.Count);
        for (int i = 0; i < count; i++)
        {
            if (string.IsNullOrEmpty(ids[i]) || levels[i] <= 0) continue;
            // For example, id "x" at level 2 becomes x → {name: display name or "x", lvl: "2"}.
            result[ids[i]] = NamedLevel(RunSkillName(ids[i]), levels[i]);
        }
        return result;
    }

    Dictionary<string, object> PerksDictionary(MetaState m)
    {
        var result = new Dictionary<string, object>();
        if (m == null || m.EquippedPerks.Count == 0) return result;
        // A sorted ordinal copy adds perks in a fixed, culture-independent order.
        var ids = new List<string>(m.EquippedPerks);
        ids.Sort(StringComparer.Ordinal);
        for (int i = 0; i < ids.Count; i++)
        {
            var id = ids[i];
            var perk = catalog != null ? catalog.FindPerk(id) : null;
            result[id] = NamedLevel(perk != null ? perk.DisplayName : id, m.PerkLevel(id));
        }
        return result;
    }

    Dictionary<string, object> MetaSkillsDictionary(MetaState m)
    {
        var result = new Dictionary<string, object>();
        if (m == null) return result;
        // With a catalog, every defined skill is reported, including level-0 ones; without it,
        // only the ids stored in MetaSkillLevels are reported, named by their raw id.
        if (catalog != null)
        {
            var definitions = catalog.Skills;
            for (int i = 0; i < definitions.Count; i++)
            {
                var skill = definitions[i];
                if (skill == null || string.IsNullOrEmpty(skill.Id)) continue;
                result[skill.Id] = NamedLevel(skill.DisplayName, m.SkillLevel(skill.Id));
            }
            return result;
        }
        if (m.MetaSkillLevels.Count == 0) return result;
        var ids = new List<string>(m.MetaSkillLevels.Keys);
        ids.Sort(StringComparer.Ordinal);
        for (int i = 0; i < ids.Count; i++)
        {
            string id = ids[i];
            result[id] = NamedLevel(id, m.MetaSkillLevels[id]);
        }
        return result;
    }

    string RunSkillName(string id)
    {
        // Falls back to the raw id when no tree node or blessing matches.
        var node = FindRunSkill(id);
        return node != null ? node.DisplayName : id;
    }

    /// <summary>
    /// Tree nodes are searched before blessings, and the first id match wins.
    /// </summary>
    SkillNode FindRunSkill(string id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        if (skillTree != null)
        {
            var nodes = skillTree.Nodes;
            for (int i = 0; i < nodes.Count; i++)
                if (nodes[i] != null && nodes[i].Id == id) return nodes[i];
        }
        if (blessings != null)
            for (int i = 0; i < blessings.Length; i++)
                if (blessings[i] != null && blessings[i].Id == id) return blessings[i];
        return null;
    }

    static Dictionary<string, string> NamedLevel(string name, int level) => NamedLevel(name, level.ToString());

    static Dictionary<string, string> NamedLevel(string name, string level)
    {
        // Null names or levels become empty strings.
        return new Dictionary<string, string>
        {
            ["name"] = name ?? "",
            ["lvl"] = level ?? ""
        };
    }

    /// <summary>
    /// Rounds to one decimal, e.g. 12.34 → 123.4 → 123 → 12.3.
    /// </summary>
    static float Round1(float value) => Mathf.Round(value * 10f) / 10f;

    public void Dispose()
    {
        // A second call does nothing, because the delegate is cleared after unsubscribing.
        if (onSkillUpgraded != null)
        {
            EventBus.Unsubscribe(onSkillUpgraded);
            onSkillUpgraded = null;
        }
    }
}
