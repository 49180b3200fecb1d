using UnityEngine;

/// <summary>
/// One fuel chest waiting in the dark: its tier (0 near, 1 mid, 2 far), whether it is the special
/// far kind, the light it is worth, and its body (the chest model, or a primitive box without it)
/// with ambient smoke over the lid. <see cref="FuelSpawner"/> places, collects and removes it.
/// </summary>
public class FuelContainer : MonoBehaviour
{
    /// <summary>Kind names by index: the three tiers, then the special chest.</summary>
    internal static readonly string[] Kinds = { "near", "mid", "far", "special" };

    /// <summary>Pointer colours in the order of <see cref="Kinds"/>: the deeper, the hotter.</summary>
    internal static readonly Color[] PointerColors =
    {
        new Color(1f, 0.85f, 0.4f, 1f),
        new Color(1f, 0.55f, 0.2f, 1f),
        new Color(1f, 0.3f, 0.25f, 1f),
        new Color(0.7f, 0.45f, 1f, 1f),
    };

    /// <summary>Index into <see cref="Kinds"/>: the tier, or 3 for the special chest.</summary>
    private int kind;

    /// <summary>0 near, 1 mid, 2 far (the payout's categories).</summary>
    public int Tier { get; private set; }

    public bool Special { get; private set; }

    /// <summary>Light radius this chest adds to the fire when collected.</summary>
    public float Gain { get; private set; }

    public string TypeName => Kinds[kind];

    public Vector3 WorldPos => transform.position;

    /// <summary>The edge pointer's colour for this chest's kind.</summary>
    public Color PointerColor => PointerColors[kind];

    /// <summary>Builds a chest at <paramref name="position"/> under <paramref name="parent"/>.</summary>
    public static FuelContainer Create(Transform parent, Vector3 position, int tier, bool special, float gain)
    {
        var go = new GameObject("FuelChest");
        go.transform.SetParent(parent, false);
        go.transform.position = position;

        var chest = go.AddComponent<FuelContainer>();
        chest.Tier = tier;
        chest.Special = special;
        chest.Gain = gain;
        chest.kind = special ? 3 : tier;

        if (ChestModel.TryInstantiate(go.transform) == null)
        {
            // No chest prefab in Resources: a plain box stands in for the body.
            GameObject box = GameObject.CreatePrimitive(PrimitiveType.Cube);
            box.name = "Body";
            box.transform.SetParent(go.transform, false);
            box.transform.localPosition = new Vector3(0f, 0.3f, 0f);
            box.transform.localScale = new Vector3(0.9f, 0.6f, 0.6f);
            // Pickup is a distance check, so the primitive's collider is removed.
            Destroy(box.GetComponent<Collider>());
        }

        // ChestSmoke leaves its system stopped; the chest is live, so it starts now.
        ChestSmoke.Build(go.transform).Play(true);
        return chest;
    }
}
