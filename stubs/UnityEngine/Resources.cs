// Stand-in for Unity's Resources: reads Resources/<path>.json beside the program. A prefab file
// gives an inactive template, an asset file a filled ScriptableObject; the same path gives the
// same object until EngineLoop.Reset. Missing files (all art) give null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            path = path.Replace('\\', '/').Trim('/');
            if (!cache.TryGetValue(path, out Object obj))
            {
                string file = Path.Combine(Root, path + ".json");
                if (!File.Exists(file)) return null;
                using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), SceneLoader.Options);
                JsonElement root = doc.RootElement;
                if (root.TryGetProperty("components", out _) || root.TryGetProperty("children", out _))
                {
                    obj = SceneLoader.BuildPrefab(root.Clone(), path, true);
                    cache[path] = obj;
                }
                else
                    obj = SceneLoader.LoadAsset(root, type, path, so => cache[path] = so);
                if (obj == null) return null;
            }
            if (type.IsInstanceOfType(obj)) return obj;
            if (obj is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        /// <summary>Every loadable file of type T under the folder (subfolders included), in name order.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var result = new List<T>();
            string dir = Path.Combine(Root, path ?? "");
            if (!Directory.Exists(dir)) return result.ToArray();
            var files = new List<string>(Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories));
            files.Sort(StringComparer.Ordinal);
            foreach (string f in files)
            {
                string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
                if (Load(rel.Substring(0, rel.Length - 5), typeof(T)) is T t) result.Add(t);
            }
            return result.ToArray();
        }

        /// <summary>Built-in engine resources (fonts) do not exist here.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object => null;

        /// <summary>The prefab file a template was built from (Instantiate rebuilds from it).</summary>
        internal static JsonElement? PrefabNode(string path)
        {
            string file = Path.Combine(Root, path + ".json");
            if (!File.Exists(file)) return null;
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), SceneLoader.Options);
            return doc.RootElement.Clone();
        }

        internal static void ClearCache()
        {
            foreach (Object o in cache.Values)
                if (o is GameObject go) EngineLoop.DestroyNow(go);
                else o.destroyed = true;
            cache.Clear();
        }
    }
}
