/// <summary>
/// The meta shop's rules: what is unlocked, what can be bought or levelled up with ◇, and what
/// fits into the perk slots.
/// </summary>
public static class MetaPurchases
{
    /// <summary>True when some unlocked perk or some meta skill can take its next level with the coins held.</summary>
    public static bool CanAffordAnyUpgrade(MetaState meta, MetaCatalog catalog)
    {
        if (meta == null || catalog == null) return false;

        foreach (PerkSO perk in catalog.Perks)
        {
            if (perk == null || !IsUnlocked(meta, perk)) continue;
            int level = meta.PerkLevel(perk.Id);
            if (perk.CanLevelUp(level) && perk.PriceAt(level) <= meta.Coins) return true;
        }

        foreach (MetaSkillSO skill in catalog.Skills)
        {
            if (skill == null) continue;
            int level = meta.SkillLevel(skill.Id);
            if (level < skill.MaxLevel && skill.PriceAt(level) <= meta.Coins) return true;
        }
        return false;
    }

    /// <summary>
    /// A coin perk is always on sale; an achievement perk opens once its achievement is unlocked.
    /// </summary>
    public static bool IsUnlocked(MetaState meta, PerkSO perk)
    {
        if (meta == null || perk == null) return false;
        if (perk.Unlock == PerkSO.UnlockKind.Coins) return true;
        return !string.IsNullOrEmpty(perk.AchievementId) && meta.UnlockedAchievements.Contains(perk.AchievementId);
    }

    /// <summary>Buys level 1 or the next level of a perk for PriceAt(current level). False when it cannot.</summary>
    public static bool TryBuyPerk(MetaState meta, PerkSO perk)
    {
        if (!IsUnlocked(meta, perk)) return false;
        int level = meta.PerkLevel(perk.Id);
        if (!perk.CanLevelUp(level)) return false;
        int price = perk.PriceAt(level);
        if (meta.Coins < price) return false;

        meta.Coins -= price;
        if (!meta.PurchasedPerks.Contains(perk.Id)) meta.PurchasedPerks.Add(perk.Id);
        meta.SetPerkLevel(perk.Id, level + 1);
        return true;
    }

    /// <summary>Puts a bought perk into a free slot. False when it is not bought, already worn or no slot is free.</summary>
    public static bool TryEquipPerk(MetaState meta, PerkSO perk)
    {
        if (meta == null || perk == null) return false;
        if (!meta.PurchasedPerks.Contains(perk.Id) || meta.EquippedPerks.Contains(perk.Id)) return false;
        if (meta.EquippedPerks.Count >= meta.PerkSlots) return false;
        meta.EquippedPerks.Add(perk.Id);
        return true;
    }

    /// <summary>Takes a perk out of its slot. False when it was not equipped.</summary>
    public static bool UnequipPerk(MetaState meta, string id)
    {
        return meta != null && meta.EquippedPerks.Remove(id);
    }

    /// <summary>Buys the next level of a meta skill for PriceAt(current level). False when it cannot.</summary>
    public static bool TryBuySkill(MetaState meta, MetaSkillSO skill)
    {
        if (meta == null || skill == null) return false;
        int level = meta.SkillLevel(skill.Id);
        if (level >= skill.MaxLevel) return false;
        int price = skill.PriceAt(level);
        if (meta.Coins < price) return false;

        meta.Coins -= price;
        meta.MetaSkillLevels[skill.Id] = level + 1;
        return true;
    }
}
