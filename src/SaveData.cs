/*
 * Serializable save document written with JsonUtility: meta progress, settings and an optional
 * in-progress run snapshot, stamped with a schema version.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SaveData
{
    /// <summary>
    /// Written into every save; on load, a file with a higher number keeps its meta but loses its
    /// run block.
    /// </summary>
    public const int CurrentSchemaVersion = 6;

    public int schemaVersion = CurrentSchemaVersion;

    public int coins;
    public float bestSurvivalTime;
    public List<string> purchasedPerks = new List<string>();
    public int perkSlots = 1;
    public List<string> equippedPerks = new List<string>();
    // Parallel arrays — JsonUtility handles neither Dictionary<,> nor nested
    // class-keyed collections.
    public List<string> perkLevelIds = new List<string>();
    /// <summary>
    /// Entry i here belongs to entry i of perkLevelIds; the skill, metric and record lists below
    /// pair up by index in the same way.
    /// </summary>
    public List<int> perkLevels = new List<int>();
    public List<string> metaSkillIds = new List<string>();
    public List<int> metaSkillLevels = new List<int>();
    public List<string> unlockedAchievements = new List<string>();
    public List<string> metricKeys = new List<string>();
    public List<float> metricValues = new List<float>();
    public List<float> recordTimes = new List<float>();
    public List<int> recordWaves = new List<int>();
    public bool musicOn = true;
    public bool soundsOn = true;
    public bool vibrationOn = true;

    public bool tutorialDone;

    /// <summary>
    /// Starts with active false, so a save written without a live run still holds a run block, and
    /// that block loads as no pending run.
    /// </summary>
    public RunSnapshot run = new RunSnapshot();

    [Serializable]
    public class RunSnapshot
    {
        public bool active;

        // Identity
        public int heroClass;          // HeroClass enum as int

        // Light
        public float radius;
        public float decayPerSecond;
        public bool lightDecayArmed;

        // Hero
        public float hp;
        public int level;
        public int xpIntoLevel;
        public int xpForNextLevel;

        // Tracker
        public float survivalTime;
        public float timeInDark;
        public int kills;
        public int wave;
        public int wavesCompleted;
        public int chestsNear;
        public int chestsMid;
        public int chestsFar;

        // World
        public float heroX;
        public float heroY;
        public float heroZ;

        /// <summary>
        /// Paired with nodeRanks by index.
        /// </summary>
        public List<string> nodeIds = new List<string>();
        public List<int> nodeRanks = new List<int>();
    }
}
