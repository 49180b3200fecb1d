using UnityEngine;

/// <summary>
/// The game's sound effects: each call plays its clip from Resources/Audio through one shared
/// <see cref="AudioSource"/> (created on the first sound, kept across scenes), and only while the
/// Sounds setting is on. A missing clip plays nothing.
/// </summary>
public static class AudioManager
{
    /// <summary>Beyond this distance from the camera a spawn is not heard; nearer ones grow louder.</summary>
    private const float SpawnHearingRange = 30f;

    private static AudioSource source;

    /// <summary>Button tap (added to every button's onClick).</summary>
    public static void UiClick() => Play("Audio/ui_click", 1f);

    /// <summary>An enemy took damage and lives.</summary>
    public static void EnemyHurt() => Play("Audio/enemy_hurt", 0.6f);

    /// <summary>An enemy emerged from the dark at <paramref name="position"/>; quieter far from the camera.</summary>
    public static void EnemySpawn(Vector3 position)
    {
        Camera cam = Camera.main;
        float volume = cam != null
            ? 1f - Mathf.Clamp01(Vector3.Distance(cam.transform.position, position) / SpawnHearingRange)
            : 1f;
        Play("Audio/enemy_spawn", volume);
    }

    /// <summary>The fire caught new fuel (a spark or a chest), at <paramref name="volume"/> (0..1).</summary>
    public static void Ignition(float volume) => Play("Audio/ignition", volume);

    private static void Play(string path, float volume)
    {
        if (!MetaState.Current.SoundsOn || volume <= 0f) return;
        AudioClip clip = Resources.Load<AudioClip>(path);
        if (clip == null) return;

        if (source == null)
        {
            var go = new GameObject("AudioManager");
            Object.DontDestroyOnLoad(go);
            source = go.AddComponent<AudioSource>();
            source.playOnAwake = false;
        }
        source.PlayOneShot(clip, Mathf.Clamp01(volume));
    }
}
