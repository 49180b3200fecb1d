using System.Collections.Generic;

/// <summary>
/// Everything that outlives a run: coins, perks and their levels, meta skill levels, achievements,
/// lifetime metrics, the records table and the settings. SaveSystem fills it on launch and writes
/// it back; the menu, the result screen and the trackers read and change it.
/// </summary>
public class MetaState
{
    /// <summary>The session's meta state. Never null; tests may replace it with a fresh one.</summary>
    public static MetaState Current { get; set; } = new MetaState();

    public int Coins;
    public float BestSurvivalTime;
    public int PerkSlots = 1;
    public List<string> PurchasedPerks = new List<string>();
    public Dictionary<string, int> PerkLevels = new Dictionary<string, int>();
    public List<string> EquippedPerks = new List<string>();
    public Dictionary<string, int> MetaSkillLevels = new Dictionary<string, int>();
    public List<string> UnlockedAchievements = new List<string>();
    /// <summary>Achievement counters by <see cref="AchievementMetrics.Key"/>.</summary>
    public Dictionary<string, float> LifetimeMetrics = new Dictionary<string, float>();

    /// <summary>Survival times of past runs, best first; <see cref="RecordWaves"/> is paired by index.</summary>
    public List<float> RecordTimes = new List<float>();
    public List<int> RecordWaves = new List<int>();

    public bool MusicOn = true;
    public bool SoundsOn = true;
    public bool VibrationOn = true;
    public bool TutorialDone;

    /// <summary>Level of a perk; 0 when it was never bought.</summary>
    public int PerkLevel(string id)
    {
        return id != null && PerkLevels.TryGetValue(id, out int level) ? level : 0;
    }

    public void SetPerkLevel(string id, int level)
    {
        PerkLevels[id] = level;
    }

    /// <summary>Level of a meta skill; 0 when it was never bought.</summary>
    public int SkillLevel(string id)
    {
        return id != null && MetaSkillLevels.TryGetValue(id, out int level) ? level : 0;
    }

    /// <summary>Adds to a lifetime total.</summary>
    public void AddMetric(string key, float amount)
    {
        LifetimeMetrics.TryGetValue(key, out float value);
        LifetimeMetrics[key] = value + amount;
    }

    /// <summary>Keeps the larger of the stored value and this one (a best-of metric).</summary>
    public void MaxMetric(string key, float value)
    {
        if (!LifetimeMetrics.TryGetValue(key, out float stored) || value > stored)
            LifetimeMetrics[key] = value;
    }

    /// <summary>Wave reached by the i-th record; 0 when there is none.</summary>
    public int RecordWave(int i)
    {
        return i >= 0 && i < RecordWaves.Count ? RecordWaves[i] : 0;
    }

    /// <summary>
    /// Puts a finished run into the records table in order, best first, its wave beside its time.
    /// A tie goes after the earlier run with the same time.
    /// </summary>
    public void SubmitRecord(float time, int wave)
    {
        // Older saves may carry fewer waves than times; pad so the pairs stay aligned.
        while (RecordWaves.Count < RecordTimes.Count)
            RecordWaves.Add(0);

        int i = 0;
        while (i < RecordTimes.Count && RecordTimes[i] >= time)
            i++;
        RecordTimes.Insert(i, time);
        RecordWaves.Insert(i, wave);
    }
}
