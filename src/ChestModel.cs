using UnityEngine;

/// <summary>
/// Loads the chest body prefab from Resources (once) and instantiates it
/// under the given parent.
/// </summary>
public static class ChestModel
{
    private const string ResourcePath = "Chest/ChestBody";

    /// <summary>
    /// Cached after the first successful load; a failed load is tried again on the next call.
    /// </summary>
    private static GameObject prefab;

    public static GameObject TryInstantiate(Transform parent)
    {
        if (prefab == null)
            prefab = Resources.Load<GameObject>(ResourcePath);
        // Callers must handle null when the prefab is missing from Resources.
        if (prefab == null)
            return null;

        // false keeps the prefab's local pose relative to the parent.
        GameObject go = Object.Instantiate(prefab, parent, false);
        go.name = "Body";
        return go;
    }
}
