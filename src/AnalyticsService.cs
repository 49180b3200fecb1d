using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// Game analytics events. The analytics SDK and its upload cannot be had here, so its local queue
/// is the whole service: with the player's consent each event is appended as one JSON line
/// ({"event", "time", "properties"}) to analytics_events.jsonl in persistentDataPath; without consent
/// nothing is written.
/// </summary>
public static class AnalyticsService
{
    private const string FileName = "analytics_events.jsonl";

    private static readonly JsonSerializerOptions Json = new JsonSerializerOptions
    {
        // Russian names stay readable in the file.
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    /// <summary>Records one event with its properties (nested dictionaries allowed) when consent is given.</summary>
    public static void Track(string name, Dictionary<string, object> properties)
    {
        if (!UnityAnalyticsConsent.IsEnabled) return;
        var record = new Dictionary<string, object>
        {
            ["event"] = name,
            ["time"] = DateTime.UtcNow.ToString("o"),
            ["properties"] = properties ?? new Dictionary<string, object>()
        };
        File.AppendAllText(Path.Combine(Application.persistentDataPath, FileName),
            JsonSerializer.Serialize(record, Json) + "\n");
    }

    /// <summary>The bucket a duration falls in, <paramref name="step"/> seconds wide: 45 s at step 30 → "30-60".</summary>
    public static string TimeBucket(float seconds, int step)
    {
        step = Mathf.Max(1, step);
        int low = Mathf.FloorToInt(Mathf.Max(0f, seconds) / step) * step;
        return $"{low}-{low + step}";
    }
}
