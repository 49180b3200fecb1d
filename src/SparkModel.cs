using UnityEngine;

/// <summary>
/// Loads the imported Spark/Elements cinérama-drop (ONE minted ruby/light-source
/// marker for all loot — recolored pearl is renderer-side, NOT a second model) as a drop-in body
/// for LightSpark, replacing the grey primitive sphere.
///
/// ASSET CONTRACT — see Docs/Art/ASSET_CONTRACT.md: the model lives at
/// Assets/Resources/Spark/SparkBody.prefab (spec id: spark). Until that exists [Resources.Load]
/// returns null and this returns null, so the spawner falls back to its primitive sphere with no
/// console spam. Dropping the prefab in is the ENTIRE wiring — no serialized references to chase.
/// </summary>
public static class SparkModel
{
    const string ResourcePath = "Spark/SparkBody";
    static GameObject prefab;

    /// <summary>Instantiate the spark body under <paramref name="parent"/>, or null if the asset
    /// hasn't landed yet (caller falls back to its primitive + procedural nucleus).</summary>
    public static GameObject TryInstantiate(Transform parent)
    {
        // A null result isn't cached as a miss, so every call retries the load until the asset
        // exists.
        if (prefab == null) prefab = Resources.Load<GameObject>(ResourcePath); // cached once found
        if (prefab == null) return null;
        // worldPositionStays false keeps the prefab's own local pose under the parent.
        return Object.Instantiate(prefab, parent, false);
    }
}
