using System.Collections.Generic;

/// <summary>
/// Writes the meta loadout into the run's starting values: the equipped perks at their levels and
/// every meta skill at its level, summed into the RunConfig's meta bonuses before the Game scene
/// loads.
/// </summary>
public static class MetaLoadout
{
    /// <summary>Replaces the config's meta bonuses with the loadout's. A null config or catalog does nothing.</summary>
    public static void ApplyToRunConfig(MetaState meta, MetaCatalog catalog, RunConfigSO config)
    {
        if (config == null || catalog == null || meta == null) return;
        config.ClearMetaBonuses();

        foreach (string id in meta.EquippedPerks)
        {
            // An equipped id the catalog no longer holds gives nothing.
            PerkSO perk = catalog.FindPerk(id);
            if (perk != null) Add(config, perk.EffectsAtLevel(meta.PerkLevel(id)));
        }

        foreach (MetaSkillSO skill in catalog.Skills)
        {
            if (skill != null) Add(config, skill.EffectsAtLevel(meta.SkillLevel(skill.Id)));
        }
    }

    private static void Add(RunConfigSO config, IReadOnlyList<MetaEffect> effects)
    {
        if (effects == null) return;
        for (int i = 0; i < effects.Count; i++)
            if (effects[i] != null) config.AddMetaBonus(effects[i].Kind, effects[i].Amount);
    }
}
