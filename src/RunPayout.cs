using UnityEngine;

/// <summary>
/// Gold earned by ending a run — pure math, no Unity objects. Callers read the run's facts off
/// RunTracker and apply the result as one MetaState.AddCurrency(result.Total).
/// Waves pay PerWave × n(n+1)/2, chests pay per near/mid/far category; both shares are rounded
/// BEFORE the bonus: total = round((waves + chests) × (1 + bonus)), never below waves + chests.
/// </summary>
public static class RunPayout
{
    /// <param name="wavesCleared">RunTracker.WavesCompleted at run end.</param>
    /// <param name="coinBonusPercent">
    /// Flat fractional bonus (e.g. 0.10 = +10%). The bonus slice is folded into Total;
    /// waves/chests components stay unscaled (callers read them off the returned Result).
    /// </param>
    public static Result Compute(int wavesCleared, in ChestCounts chests, in Rates rates, float coinBonusPercent)
    {
        wavesCleared = Mathf.Max(0, wavesCleared);
        // Triangular growth: 4 waves at PerWave 5 pay 5 × 10 = 50.
        float rawWaves = rates.PerWave * (wavesCleared * (wavesCleared + 1) * 0.5f);
        float rawChests = rates.Near * chests.Near + rates.Mid * chests.Mid + rates.Far * chests.Far;

        // Each share is rounded alone before the bonus, so the bonus applies to whole coins.
        int waves = Mathf.Max(0, Mathf.RoundToInt(rawWaves));
        int pickups = Mathf.Max(0, Mathf.RoundToInt(rawChests));
        int total = waves + pickups;
        float mult = 1f + Mathf.Max(0f, coinBonusPercent);
        // The Max keeps rounding from ever leaving the total below the unbonused sum.
        int scaled = Mathf.Max(total, Mathf.RoundToInt(total * mult));
        // Example: 50 waves + 7 chests at 0.10 bonus gives round(62.7) = 63, so Bonus is 6.
        return new Result(waves, pickups, scaled - total);
    }

    /// <summary>Per-category chest counts collected by a run.</summary>
    public readonly struct ChestCounts
    {
        public readonly int Near, Mid, Far;

        public ChestCounts(int near, int mid, int far)
        {
            Near = Mathf.Max(0, near); Mid = Mathf.Max(0, mid); Far = Mathf.Max(0, far);
        }

        public int Count => Near + Mid + Far;
    }

    /// <summary>Tunable coin rates, one slot per payout category.</summary>
    public readonly struct Rates
    {
        public readonly float PerWave, Near, Mid, Far;

        public Rates(float perWave, float near, float mid, float far)
        {
            PerWave = Mathf.Max(0f, perWave); Near = Mathf.Max(0f, near); Mid = Mathf.Max(0f, mid); Far = Mathf.Max(0f, far);
        }
    }

    /// <summary>End-of-run gold breakdown; Total is the amount to hand to MetaState.AddCurrency.</summary>
    public readonly struct Result
    {
        public readonly int Waves, Chests, Bonus, Total;

        public Result(int waves, int chests, int bonus)
        {
            // Total always equals the three parts, which the analytics event reports separately.
            Waves = waves; Chests = chests; Bonus = bonus; Total = waves + chests + bonus;
        }
    }
}
