using System;
using System.Collections.Generic;

/// <summary>
/// The hero's stats for one run (ctx.Stats). Base values come from the RunConfig; modifiers are
/// kept per <see cref="ModSource"/> (Meta from the loadout, Tree from run skills) so one source can
/// be dropped without touching the others.
/// Value = (base + ΣFlat) × (1 + ΣPercentAdd) × Π(1 + PercentMult).
/// </summary>
public class HeroStats
{
    private struct Modifier
    {
        public StatType  Stat;
        public ModSource Source;
        public ModType   Type;
        public float     Amount;
    }

    private readonly float[] baseValues = new float[Enum.GetValues(typeof(StatType)).Length];
    private readonly List<Modifier> modifiers = new List<Modifier>();

    /// <summary>The stat's current value with every modifier applied.</summary>
    public float Value(StatType stat)
    {
        float flat = 0f, percentAdd = 0f, percentMult = 1f;
        for (int i = 0; i < modifiers.Count; i++)
        {
            Modifier m = modifiers[i];
            if (m.Stat != stat) continue;
            switch (m.Type)
            {
                case ModType.Flat:        flat += m.Amount; break;
                case ModType.PercentAdd:  percentAdd += m.Amount; break;
                case ModType.PercentMult: percentMult *= 1f + m.Amount; break;
            }
        }
        // Example: base 30, +5 flat, +10% and +10% add, one +20% mult → 35 × 1.2 × 1.2 = 50.4.
        return (baseValues[(int)stat] + flat) * (1f + percentAdd) * percentMult;
    }

    public void SetBase(StatType stat, float value)
    {
        baseValues[(int)stat] = value;
    }

    /// <summary>Percent amounts are fractions (0.10 = +10%).</summary>
    public void AddModifier(StatType stat, ModSource source, ModType type, float amount)
    {
        modifiers.Add(new Modifier { Stat = stat, Source = source, Type = type, Amount = amount });
    }
}
