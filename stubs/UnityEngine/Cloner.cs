// Stand-in for Unity's Instantiate: a clone of a prefab (or of an object built from one) is
// rebuilt from its prefab file, then gets Awake/OnEnable once its whole hierarchy is in place.
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3 pos, Quaternion rot)? pose)
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null || original.destroyed)
            {
                Debug.LogError($"Instantiate: cannot clone '{original}'");
                return null;
            }

            // The prefab root the source belongs to, and the way down from it.
            var path = new List<int>();
            GameObject root = src;
            while (root.prefabPath == null && root.transform.parent != null)
            {
                path.Insert(0, root.transform.GetSiblingIndex());
                root = root.transform.parent.gameObject;
            }
            JsonElement? node = root.prefabPath != null ? Resources.PrefabNode(root.prefabPath) : null;
            if (node == null)
            {
                Debug.LogError($"Instantiate: '{src.name}' was not built from a prefab file");
                return null;
            }

            GameObject copyRoot;
            bool prev = GameObject.building;
            GameObject.building = true;
            GameObject copy;
            try
            {
                copyRoot = SceneLoader.BuildPrefab(node.Value, root.prefabPath, false);
                copy = copyRoot;
                foreach (int i in path) copy = copy.transform.GetChild(i).gameObject;
                if (copy != copyRoot)
                {
                    // Only the requested part of the prefab is cloned.
                    copy.transform.SetParent(null, false);
                    copy.prefabPath = null;
                }
                copy.name = src.name + "(Clone)";
                Transform t = copy.transform;
                if (parent != null) t.SetParent(parent, false);
                if (pose != null) { t.position = pose.Value.pos; t.rotation = pose.Value.rot; }
                else if (worldPositionStays || parent == null) { t.position = src.transform.position; t.rotation = src.transform.rotation; }
            }
            finally { GameObject.building = prev; }

            if (!prev)
            {
                if (parent == null) EngineLoop.AddRoot(copy);
                EngineLoop.SyncHierarchy(copy);
            }

            if (original is GameObject) return copy;
            int index = src.components.IndexOf((Component)original);
            return index >= 0 && index < copy.components.Count ? copy.components[index] : null;
        }
    }
}
