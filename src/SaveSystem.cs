/*
 * Stores meta progress and any in-progress run in one JSON file. A self-created persistent
 * singleton reads the file once at startup into MetaState.Current and keeps any active run block
 * as a pending snapshot. Each write builds a fresh SaveData from MetaState and, when run data is
 * wanted, from the registered run source or else the pending snapshot. Writes happen on a realtime
 * timer while a run source is registered, on pause, on quit and at run end; ConsumePendingRun
 * hands the snapshot to whoever resumes the run.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SaveSystem : MonoBehaviour
{
    [Tooltip("Seconds between autosaves while a run is live. The disk is otherwise touched only on pause/quit.")]
    [SerializeField] private float autosaveInterval = 15f;

    [Tooltip("Save file name under Application.persistentDataPath.")]
    [SerializeField] private string fileName = "witherlight_save.json";

    public static SaveSystem Instance { get; private set; }

    private string FilePath => Path.Combine(Application.persistentDataPath, fileName);

    /// <summary>
    /// Needs a snapshot that exists and is marked active.
    /// </summary>
    public bool HasPendingRun => pendingRun != null && pendingRun.active;
    private SaveData.RunSnapshot pendingRun;
    private IRunSnapshotSource runSource;

    /// <summary>
    /// Menu intent: set when the player chose to resume the pending run.
    /// </summary>
    public bool ContinueRequested { get; set; }

    // ---- Autostart ---------------------------------------------------------

    /// <summary>
    /// A DontDestroyOnLoad root created before the first scene loads, with no
    /// asset or scene setup required.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Bootstrap()
    {
        if (Instance != null)
            return;

        var go = new GameObject("SaveSystem");
        DontDestroyOnLoad(go);
        // AddComponent runs Awake at once, so Instance is set and the save is read before the
        // first scene loads.
        go.AddComponent<SaveSystem>();
    }

    // ---- Lifecycle ---------------------------------------------------------

    private void Awake()
    {
        // Any later SaveSystem destroys its own GameObject, so the first instance stays the only
        // one.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // Reading before the loop starts means every autosave already sees the loaded meta and
        // pending run.
        ReadOnLaunch();
        StartCoroutine(AutosaveLoop());
    }

    // ---- RunSession integration --------------------------------------------

    public void RegisterRunSource(IRunSnapshotSource source)
    {
        // Only one source is held; registering another replaces it.
        runSource = source;
    }

    public void UnregisterRunSource(IRunSnapshotSource source)
    {
        // Only the current source can unregister, so an older source tearing down late does not
        // detach a newer one.
        if (runSource == source)
            runSource = null;
    }

    /// <summary>
    /// Hands the pending snapshot to the caller and clears it along with the
    /// continue intent.
    /// </summary>
    public SaveData.RunSnapshot ConsumePendingRun()
    {
        // Null when nothing was loaded or it was already taken.
        var snapshot = pendingRun;
        pendingRun = null;
        ContinueRequested = false;
        return snapshot;
    }

    /// <summary>
    /// Drops the pending run snapshot so later saves don't carry it forward.
    /// </summary>
    public void ClearPendingRun()
    {
        pendingRun = null;
    }

    /// <summary>
    /// Run over: drops the pending snapshot and writes meta without a run block.
    /// </summary>
    public void EndRunAndSave()
    {
        // Clearing first also keeps later pause or quit writes from putting the finished run's
        // snapshot back.
        pendingRun = null;
        WriteSnapshotInternal(includeRun: false);
    }

    // ---- Save / load -------------------------------------------------------

    private void ReadOnLaunch()
    {
        // Meta is filled in place on the shared MetaState object.
        var meta = MetaState.Current;

        try
        {
            // With no file, meta is left untouched and no pending run is set.
            if (!File.Exists(FilePath))
            {
                Debug.Log($"[SaveSystem] No save at {FilePath} — clean first run.");
                return;
            }

            SaveData data = JsonUtility.FromJson<SaveData>(File.ReadAllText(FilePath));

            if (data == null)
            {
                Debug.LogWarning("[SaveSystem] Save parsed to null — starting clean.");
                ResetMeta(meta);
                return;
            }

            // A newer file still supplies meta, but its run block is dropped, so no pending run is
            // offered.
            if (data.schemaVersion > SaveData.CurrentSchemaVersion)
            {
                Debug.LogWarning(
                    $"[SaveSystem] Save schema {data.schemaVersion} is newer than " +
                    $"{SaveData.CurrentSchemaVersion}; importing meta best-effort, dropping run block.");
                data.run = null;
            }
            else if (data.schemaVersion < SaveData.CurrentSchemaVersion)
            {
                Debug.Log(
                    $"[SaveSystem] Migrating save v{data.schemaVersion} → v{SaveData.CurrentSchemaVersion} (additive).");
            }

            ApplyMeta(data, meta);
            // Kept only when the run block exists and is marked active.
            pendingRun = data.run != null && data.run.active ? data.run : null;

            Debug.Log(
                $"[SaveSystem] Loaded ◇{meta.Coins}, record {meta.BestSurvivalTime:0.0}s, " +
                $"perks {meta.PurchasedPerks.Count}, pendingRun={HasPendingRun}.");
        }
        catch (System.Exception ex)
        {
            // A read, parse or apply failure resets meta to defaults and drops the pending run
            // instead of halting startup.
            Debug.LogWarning(
                $"[SaveSystem] Save unreadable ({ex.GetType().Name}) — starting clean: {ex.Message}");
            ResetMeta(meta);
            pendingRun = null;
        }
    }

    /// <summary>
    /// Writes meta + (when attached to a live run) the current run snapshot.
    /// Also serves as the single funnel for the autosave loop and app
    /// lifecycle hooks.
    /// </summary>
    public void WriteSnapshot()
    {
        WriteSnapshotInternal(includeRun: true);
    }

    private void WriteSnapshotInternal(bool includeRun)
    {
        // Each write starts from a new SaveData, so nothing carries over from an earlier write
        // except what is copied in here.
        var data = new SaveData();
        CaptureMeta(data, MetaState.Current);

        if (includeRun)
        {
            // Run block priority is a fresh capture from the live source, then the pending
            // snapshot; if neither applies, data.run keeps its default inactive block, which loads
            // back as no pending run.
            if (runSource != null)
            {
                var captured = new SaveData.RunSnapshot();
                // The snapshot is filled by the source and used only when TryCaptureRun returns
                // true.
                if (runSource.TryCaptureRun(captured))
                    data.run = captured;
                else if (HasPendingRun)
                    data.run = pendingRun;
            }
            else if (HasPendingRun)
            {
                data.run = pendingRun;
            }
        }

        try
        {
            // Written to a temporary file and then swapped in, so a kill or a full disk mid-write
            // leaves the previous save whole; a failed write is only logged and the game carries on.
            string tempPath = FilePath + ".tmp";
            File.WriteAllText(tempPath, JsonUtility.ToJson(data));
            // Replace swaps the temporary file over the existing save without keeping a backup; on
            // a first save, Move renames it into place.
            if (File.Exists(FilePath)) File.Replace(tempPath, FilePath, null);
            else File.Move(tempPath, FilePath);
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"[SaveSystem] Failed to write save ({ex.GetType().Name}): {ex.Message}");
        }
    }

    // ---- Autosave + app lifecycle ------------------------------------------

    private IEnumerator AutosaveLoop()
    {
        // The wait object is made once with an interval of at least 1 second, read only when the
        // loop starts; realtime waiting ignores Time.timeScale, so a paused timescale does not
        // stop autosaves.
        var wait = new WaitForSecondsRealtime(Mathf.Max(1f, autosaveInterval));
        while (true)
        {
            yield return wait;
            // Ticks without a registered run source write nothing.
            if (runSource != null)
                WriteSnapshot();
        }
    }

    private void OnApplicationPause(bool paused)
    {
        // Only going into pause writes; resuming does not.
        if (paused)
            WriteSnapshot();
    }

    private void OnApplicationQuit()
    {
        WriteSnapshot();
    }

    // ---- Meta apply / capture ----------------------------------------------

    private static void ApplyMeta(SaveData data, MetaState meta)
    {
        meta.Coins = data.coins;
        meta.BestSurvivalTime = data.bestSurvivalTime;

        // Perk slots never load below 1.
        meta.PerkSlots = Mathf.Max(1, data.perkSlots);
        meta.PurchasedPerks.Clear();
        if (data.purchasedPerks != null)
        {
            foreach (string id in data.purchasedPerks)
                meta.PurchasedPerks.Add(id);
        }

        meta.PerkLevels.Clear();
        if (data.perkLevelIds != null && data.perkLevels != null)
        {
            // Only as many pairs as the shorter list holds are read, so a length mismatch drops
            // trailing entries; negative levels load as 0.
            int pairs = Mathf.Min(data.perkLevelIds.Count, data.perkLevels.Count);
            for (int i = 0; i < pairs; i++)
                meta.SetPerkLevel(data.perkLevelIds[i], Mathf.Max(0, data.perkLevels[i]));
        }
        // Pre-level saves: purchased ids without a level count as level 1.
        if (data.purchasedPerks != null)
        {
            foreach (string id in data.purchasedPerks)
            {
                // Example: with perks a and b purchased and a stored level only for a at 3, a
                // loads as 3 and b as 1; a purchased id whose stored level is 0 is also raised to
                // 1.
                if (meta.PerkLevel(id) <= 0)
                    meta.SetPerkLevel(id, 1);
            }
        }

        meta.EquippedPerks.Clear();
        if (data.equippedPerks != null)
        {
            foreach (string id in data.equippedPerks)
                meta.EquippedPerks.Add(id);
        }

        meta.MetaSkillLevels.Clear();
        if (data.metaSkillIds != null && data.metaSkillLevels != null)
        {
            int pairs = Mathf.Min(data.metaSkillIds.Count, data.metaSkillLevels.Count);
            for (int i = 0; i < pairs; i++)
                meta.MetaSkillLevels[data.metaSkillIds[i]] = data.metaSkillLevels[i];
        }

        meta.UnlockedAchievements.Clear();
        if (data.unlockedAchievements != null)
        {
            foreach (string id in data.unlockedAchievements)
                meta.UnlockedAchievements.Add(id);
        }

        meta.LifetimeMetrics.Clear();
        if (data.metricKeys != null && data.metricValues != null)
        {
            int pairs = Mathf.Min(data.metricKeys.Count, data.metricValues.Count);
            // Same shorter-list pairing; a repeated key keeps its last value.
            for (int i = 0; i < pairs; i++)
                meta.LifetimeMetrics[data.metricKeys[i]] = data.metricValues[i];
        }

        meta.RecordTimes.Clear();
        meta.RecordWaves.Clear();
        if (data.recordTimes != null) meta.RecordTimes.AddRange(data.recordTimes);
        // A save with a best time but no record list gets that best time as its only record.
        if (meta.RecordTimes.Count == 0 && meta.BestSurvivalTime > 0f)
            meta.RecordTimes.Add(meta.BestSurvivalTime);
        // Waves are padded to match times: times 120 and 90 with waves [5] load as waves 5 and 0.
        for (int i = 0; i < meta.RecordTimes.Count; i++)
            meta.RecordWaves.Add(data.recordWaves != null && i < data.recordWaves.Count ? data.recordWaves[i] : 0);

        meta.MusicOn = data.musicOn;
        meta.SoundsOn = data.soundsOn;
        meta.VibrationOn = data.vibrationOn;
        meta.TutorialDone = data.tutorialDone;
    }

    private static void CaptureMeta(SaveData data, MetaState meta)
    {
        // Always stamps the current version, whatever version was loaded.
        data.schemaVersion = SaveData.CurrentSchemaVersion;

        data.coins = meta.Coins;
        data.bestSurvivalTime = meta.BestSurvivalTime;
        data.perkSlots = meta.PerkSlots;
        data.purchasedPerks = new List<string>(meta.PurchasedPerks);
        data.equippedPerks = new List<string>(meta.EquippedPerks);
        data.perkLevelIds.Clear();
        data.perkLevels.Clear();
        // Key and value are added in the same step, so the two lists stay aligned by index as
        // ApplyMeta reads them.
        foreach (var kv in meta.PerkLevels)
        {
            data.perkLevelIds.Add(kv.Key);
            data.perkLevels.Add(kv.Value);
        }
        data.metaSkillIds.Clear();
        data.metaSkillLevels.Clear();
        foreach (var kv in meta.MetaSkillLevels)
        {
            data.metaSkillIds.Add(kv.Key);
            data.metaSkillLevels.Add(kv.Value);
        }
        data.unlockedAchievements = new List<string>(meta.UnlockedAchievements);
        data.metricKeys.Clear();
        data.metricValues.Clear();
        foreach (var kv in meta.LifetimeMetrics)
        {
            data.metricKeys.Add(kv.Key);
            data.metricValues.Add(kv.Value);
        }
        data.recordTimes = new List<float>(meta.RecordTimes);
        data.recordWaves = new List<int>(meta.RecordWaves);
        data.musicOn = meta.MusicOn;
        data.soundsOn = meta.SoundsOn;
        data.vibrationOn = meta.VibrationOn;
        data.tutorialDone = meta.TutorialDone;
    }

    /// <summary>Clears meta to defaults so a torn or garbage file never blocks startup.</summary>
    private static void ResetMeta(MetaState meta)
    {
        // These match a fresh SaveData: one slot, music, sounds and vibration on, tutorial not
        // done.
        meta.Coins = 0;
        meta.BestSurvivalTime = 0f;
        meta.PerkSlots = 1;
        meta.PurchasedPerks.Clear();
        meta.PerkLevels.Clear();
        meta.EquippedPerks.Clear();
        meta.MetaSkillLevels.Clear();
        meta.UnlockedAchievements.Clear();
        meta.LifetimeMetrics.Clear();
        meta.RecordTimes.Clear();
        meta.RecordWaves.Clear();
        meta.MusicOn = true;
        meta.SoundsOn = true;
        meta.VibrationOn = true;
        meta.TutorialDone = false;
    }
}
