// Stand-in for Unity's PlayerPrefs: int keys kept in playerprefs.json in persistentDataPath
// (written on every change; re-read when persistentDataPath points elsewhere).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, int> ints;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Dictionary<string, int> Data
        {
            get
            {
                string f = FilePath;
                if (ints == null || loadedFrom != f)
                {
                    loadedFrom = f;
                    ints = File.Exists(f)
                        ? JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(f)) ?? new Dictionary<string, int>()
                        : new Dictionary<string, int>();
                }
                return ints;
            }
        }

        public static bool HasKey(string key) => Data.ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out int v) ? v : defaultValue;

        /// <summary>
        /// Writes the file on every set, whereas Unity keeps changes in memory until Save or quit.
        /// </summary>
        public static void SetInt(string key, int value) { Data[key] = value; Save(); }

        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
    }
}
