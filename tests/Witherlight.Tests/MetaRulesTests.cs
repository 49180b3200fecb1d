/*
 * Checks the meta rules directly on MetaState and the rule classes, without a scene: payout
 * rounding, record order, achievement unlocks, perk level pricing, purchases and slots, and the
 * loadout written into RunConfigSO. Perk builds a PerkSO from JSON so that level tables can be set
 * by hand; fields left out of the JSON keep their defaults.
 */
using UnityEngine;
using Xunit;

/// <summary>The meta rules the menu and the result screen rest on: payout, records, achievements, perks.</summary>
public class MetaRulesTests : GameTest
{
    static PerkSO Perk(string json)
    {
        var perk = ScriptableObject.CreateInstance<PerkSO>();
        JsonUtility.FromJsonOverwrite(json, perk);
        return perk;
    }

    /// <summary>
    /// When a levels array is present it decides prices and effects: the top-level price 999 and
    /// AttackFlat 9 never show up below, and the -5 entry is priced as 0.
    /// </summary>
    const string ThreeLevels = "{\"id\":\"p3\",\"coinPrice\":999,\"effects\":[{\"kind\":\"AttackFlat\",\"amount\":9}],\"levels\":[" +
        "{\"coinPrice\":10,\"effects\":[{\"kind\":\"MaxHpFlat\",\"amount\":1}]}," +
        "{\"coinPrice\":-5,\"effects\":[{\"kind\":\"MaxHpFlat\",\"amount\":2}]}," +
        "{\"coinPrice\":30,\"effects\":[{\"kind\":\"MaxHpFlat\",\"amount\":3}]}]}";

    [Fact]
    public void RunPayoutRoundsSharesBeforeBonusAndNeverPaysLess()
    {
        var rates = new RunPayout.Rates(5f, 2.4f, 0f, 10f);
        // 4 waves: 5 × (1+2+3+4) = 50; chests 2.4 + 10 = 12.4 → 12; (50 + 12) × 1.1 = 68.2 → 68.
        RunPayout.Result r = RunPayout.Compute(4, new RunPayout.ChestCounts(1, 3, 1), rates, 0.10f);
        Assert.Equal((50, 12, 6, 68), (r.Waves, r.Chests, r.Bonus, r.Total));

        // Negative waves earn 0, and a negative bonus gives 0 rather than a cut: one near chest at
        // 2.4 rounds to 2, which is the whole total.
        RunPayout.Result neg = RunPayout.Compute(-2, new RunPayout.ChestCounts(1, 0, 0), rates, -0.5f);
        Assert.Equal((0, 2, 0, 2), (neg.Waves, neg.Chests, neg.Bonus, neg.Total));
    }

    [Fact]
    public void SubmitRecordKeepsBestFirstWithWavesPaired()
    {
        var m = new MetaState();
        m.RecordTimes.Add(150f);                       // an older save: a time without its wave
        m.SubmitRecord(100f, 3);
        m.SubmitRecord(200f, 5);
        m.SubmitRecord(100f, 4);                       // a tie goes after the earlier run
        m.SubmitRecord(50f, 1);
        // Each time goes before the first smaller one: 200 leads, the old 150 stays second, and 50
        // goes last.
        Assert.Equal(new[] { 200f, 150f, 100f, 100f, 50f }, m.RecordTimes);
        // The old unpaired time reads as wave 0.
        Assert.Equal(new[] { 5, 0, 3, 4, 1 }, m.RecordWaves);
    }

    [Fact]
    public void AchievementsUnlockOnceAtThresholdAndOpenTheirPerk()
    {
        var catalog = Resources.Load<AchievementCatalog>("AchievementCatalog");
        PerkSO reward = Resources.Load<MetaCatalog>("MetaCatalog").FindPerk("dark_walker");
        var m = new MetaState { Coins = 1000 };
        string dark = AchievementMetrics.Key(AchievementMetric.TotalTimeInDark);

        // 59.9 s in the dark is just short of the 60 s goal.
        m.AddMetric(dark, 59.9f);
        Assert.Empty(AchievementEvaluator.Evaluate(m, catalog));
        Assert.False(MetaPurchases.IsUnlocked(m, reward));
        // A locked reward perk cannot be bought, even with 1000 coins.
        Assert.False(MetaPurchases.TryBuyPerk(m, reward));

        m.AddMetric(dark, 0.1f);
        m.BestSurvivalTime = 120f;                     // read from the best time, not a lifetime counter
        var unlocked = AchievementEvaluator.Evaluate(m, catalog).ConvertAll(a => a.Id);
        Assert.Equal(new[] { "survivor", "dark_wanderer" }, unlocked);
        Assert.True(MetaPurchases.IsUnlocked(m, reward));
        Assert.True(MetaPurchases.TryBuyPerk(m, reward));

        // Evaluate returns only new unlocks, so a second pass gives nothing.
        Assert.Empty(AchievementEvaluator.Evaluate(m, catalog));
        Assert.Equal(2, m.UnlockedAchievements.Count);
    }

    [Fact]
    public void PerkPricesAndEffectsClampToLevels()
    {
        PerkSO p = Perk(ThreeLevels);
        // MaxLevel is the number of level entries.
        Assert.Equal(3, p.MaxLevel);
        // PriceAt takes the level owned and prices the next one, clamped to the table: -1 and 0
        // both give the first 10, 1 gives the -5 entry as 0, and 2 and 7 give the last 30.
        Assert.Equal(new[] { 10, 10, 0, 30, 30 }, new[] { p.PriceAt(-1), p.PriceAt(0), p.PriceAt(1), p.PriceAt(2), p.PriceAt(7) });
        // EffectsAtLevel is offset by one from PriceAt and clamped: level 0 reads the first entry,
        // 2 the second and 9 the last.
        Assert.Equal(1f, p.EffectsAtLevel(0)[0].Amount);
        Assert.Equal(2f, p.EffectsAtLevel(2)[0].Amount);
        Assert.Equal(3f, p.EffectsAtLevel(9)[0].Amount);

        // Without a levels array a perk has one level, with its top-level price at any level and
        // its top-level effects.
        PerkSO legacy = Perk("{\"id\":\"old\",\"coinPrice\":70,\"effects\":[{\"kind\":\"AttackFlat\",\"amount\":4}]}");
        Assert.Equal(1, legacy.MaxLevel);
        Assert.True(legacy.CanLevelUp(0));
        Assert.False(legacy.CanLevelUp(1));
        Assert.Equal(70, legacy.PriceAt(3));
        Assert.Equal(4f, legacy.EffectsAtLevel(1)[0].Amount);
    }

    [Fact]
    public void PurchasesRespectCoinsLevelsAndSlots()
    {
        PerkSO p = Perk(ThreeLevels), legacy = Perk("{\"id\":\"old\",\"coinPrice\":20}");
        var m = new MetaState { Coins = 9 };
        // 9 coins are short of the 10 for level 1, so nothing changes.
        Assert.False(MetaPurchases.TryBuyPerk(m, p));
        Assert.Equal(9, m.Coins);
        Assert.Empty(m.PurchasedPerks);

        m.Coins = 60;
        Assert.True(MetaPurchases.TryBuyPerk(m, p));   // level 1 for 10
        Assert.True(MetaPurchases.TryBuyPerk(m, p));   // level 2 for 0
        Assert.True(MetaPurchases.TryBuyPerk(m, p));   // level 3 for 30
        Assert.False(MetaPurchases.TryBuyPerk(m, p));  // max level
        Assert.Equal((20, 3), (m.Coins, m.PerkLevel("p3")));
        Assert.Equal(new[] { "p3" }, m.PurchasedPerks);

        Assert.False(MetaPurchases.TryEquipPerk(m, legacy));   // not bought
        Assert.True(MetaPurchases.TryBuyPerk(m, legacy));
        Assert.True(MetaPurchases.TryEquipPerk(m, p));
        Assert.False(MetaPurchases.TryEquipPerk(m, p));        // already worn
        // A fresh MetaState has one perk slot.
        Assert.False(MetaPurchases.TryEquipPerk(m, legacy));   // the one slot is taken
        m.PerkSlots = 2;
        Assert.True(MetaPurchases.TryEquipPerk(m, legacy));
        Assert.True(MetaPurchases.UnequipPerk(m, "p3"));
        Assert.Equal(new[] { "old" }, m.EquippedPerks);
    }

    [Fact]
    public void LoadoutSumsEquippedPerksAtTheirLevelsIntoRunConfig()
    {
        var catalog = Resources.Load<MetaCatalog>("MetaCatalog");
        var config = ScriptableObject.CreateInstance<RunConfigSO>();
        // The bonus from an earlier loadout must be gone after the apply.
        config.AddMetaBonus(MetaEffectKind.MaxHpFlat, 99f);    // a previous loadout is replaced
        var m = new MetaState { PerkSlots = 3 };
        m.PurchasedPerks.AddRange(new[] { "ember_heart", "greedy_flame", "sharp_edge" });
        m.SetPerkLevel("ember_heart", 2);
        m.SetPerkLevel("greedy_flame", 1);
        m.SetPerkLevel("sharp_edge", 3);                       // bought but not worn
        // An equipped id that is missing from the catalog is skipped, and sharp_edge adds nothing
        // because it is bought but not equipped.
        m.EquippedPerks.AddRange(new[] { "ember_heart", "greedy_flame", "gone" });
        m.MetaSkillLevels["fire_keeper"] = 2;

        MetaLoadout.ApplyToRunConfig(m, catalog, config);
        // These amounts come from the MetaCatalog asset's perk and skill entries at the levels set
        // above.
        Assert.Equal(30f, config.MetaBonus(MetaEffectKind.MaxHpFlat), 4);
        Assert.Equal(0.1f, config.CoinBonusPercent, 4);
        Assert.Equal(0f, config.MetaBonus(MetaEffectKind.AttackFlat));
        Assert.Equal(0.1f, config.MetaBonus(MetaEffectKind.DecayReductionPercent), 4);

        MetaLoadout.ApplyToRunConfig(m, catalog, null);        // nothing to write into: no throw
    }
}
