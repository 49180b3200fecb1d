using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds and aims the edge pointers of <see cref="FuelPointerHud"/>. A pin is the chest marker
/// with an arrow on its outer side aimed at the chest and the distance on its inner side, so the
/// label never leaves the screen.
/// </summary>
public static class PointerPinKit
{
    /// <summary>Marker size (reference px); <see cref="EdgePosition"/> keeps the whole marker inside the margins.</summary>
    private const float Size = 96f;
    private const float ArrowSize = 28f;

    /// <summary>Chest marker art by <see cref="FuelContainer.Kinds"/> index, loaded once (null entries without art).</summary>
    private static Sprite[] chestSprites;

    /// <summary>One pointer: its root, the chest marker, the arrow and the distance label.</summary>
    public class Pin
    {
        public RectTransform group;
        public Image icon;
        public RectTransform arrow;
        public Text distance;
    }

    /// <summary>Builds a pin under <paramref name="parent"/>, anchored at its centre.</summary>
    public static Pin Build(Transform parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var group = (RectTransform)go.transform;
        group.pivot = group.anchorMin = group.anchorMax = new Vector2(0.5f, 0.5f);
        group.sizeDelta = new Vector2(Size, Size);

        var pin = new Pin { group = group };
        // Without art the arrow is a small square, turned by Aim so a corner points at the chest.
        pin.arrow = Child<Image>(group, "Arrow", new Vector2(ArrowSize, ArrowSize)).rectTransform;
        pin.icon = Child<Image>(group, "Icon", new Vector2(Size, Size));
        pin.icon.preserveAspect = true;

        var label = Child<Text>(group, "Distance", new Vector2(120f, 40f));
        label.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        label.fontSize = 26;
        label.color = new Color(1f, 0.92f, 0.78f, 1f);
        label.alignment = TextAnchor.MiddleCenter;
        pin.distance = label;
        return pin;
    }

    private static T Child<T>(RectTransform parent, string name, Vector2 size) where T : Graphic
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(T));
        go.transform.SetParent(parent, false);
        T g = go.GetComponent<T>();
        // Pointers only show; they must not block taps on the HUD beneath.
        g.raycastTarget = false;
        RectTransform rt = g.rectTransform;
        rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = size;
        return g;
    }

    /// <summary>The chest marker art for a pointer colour (one per chest kind); null without art.</summary>
    public static Sprite ChestFor(Color pointerColor)
    {
        if (chestSprites == null)
        {
            chestSprites = new Sprite[FuelContainer.Kinds.Length];
            for (int i = 0; i < chestSprites.Length; i++)
                chestSprites[i] = Resources.Load<Sprite>("Icons/Fuel/chest_" + FuelContainer.Kinds[i]);
        }
        for (int i = 0; i < FuelContainer.PointerColors.Length; i++)
        {
            if (FuelContainer.PointerColors[i].Equals(pointerColor)) return chestSprites[i];
        }
        return null;
    }

    /// <summary>
    /// The anchored point (from the canvas centre) where a ray toward <paramref name="dir"/> meets
    /// the canvas edge, pulled in so the whole marker stays <paramref name="edgeMargin"/> from the
    /// sides and bottom and its top <paramref name="topInset"/> below the top. The distance does
    /// not move the pin; it is taken for the caller's form.
    /// </summary>
    public static Vector2 EdgePosition(Canvas canvas, Vector2 dir, float dist, float edgeMargin, float topInset)
    {
        Rect r = ((RectTransform)canvas.transform).rect;
        float half = Size * 0.5f;
        float side = Mathf.Max(0f, r.width * 0.5f - edgeMargin - half);
        float top = Mathf.Max(0f, r.height * 0.5f - topInset - half);
        float bottom = Mathf.Max(0f, r.height * 0.5f - edgeMargin - half);

        Vector2 d = dir.normalized;
        // The ray leaves the box through whichever edge it reaches first.
        float tx = Mathf.Abs(d.x) > 0.0001f ? side / Mathf.Abs(d.x) : float.MaxValue;
        float ty = Mathf.Abs(d.y) > 0.0001f ? (d.y > 0f ? top : bottom) / Mathf.Abs(d.y) : float.MaxValue;
        return d * Mathf.Min(tx, ty);
    }

    /// <summary>Puts the arrow on the pin's side toward <paramref name="dir"/>, turned to it, and shows the distance in metres.</summary>
    public static void Aim(Pin pin, Vector2 dir, float dist)
    {
        Vector2 d = dir.normalized;
        float angle = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
        pin.arrow.anchoredPosition = d * (Size * 0.5f + ArrowSize * 0.5f);
        // A square's corner sits 45° off its axis, so this turns a corner toward the chest.
        pin.arrow.localEulerAngles = new Vector3(0f, 0f, angle - 45f);
        pin.distance.rectTransform.anchoredPosition = -d * (Size * 0.5f + 22f);
        pin.distance.text = $"{Mathf.RoundToInt(dist)}м";
    }
}
