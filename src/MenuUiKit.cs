using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Shared kit for the code-built UI (menu screens, result overlay, settings): the palette, lookups
/// over authored hierarchies and small builders for panels, labels and buttons. Positions are in
/// the reference canvas (1080×1920), measured from the parent's centre.
/// </summary>
public static class MenuUiKit
{
    /// <summary>Warm gold for headings and key numbers.</summary>
    public static readonly Color Title = new Color(1f, 0.78f, 0.42f, 1f);
    /// <summary>Muted parchment for body copy.</summary>
    public static readonly Color Body = new Color(0.80f, 0.74f, 0.66f, 1f);
    /// <summary>Near-white for values and button captions.</summary>
    public static readonly Color Bright = new Color(1f, 0.95f, 0.86f, 1f);
    /// <summary>Dark slate for BACK / secondary buttons.</summary>
    public static readonly Color BackBtn = new Color(0.16f, 0.14f, 0.18f, 1f);
    /// <summary>Neutral list row.</summary>
    public static readonly Color RowColor = new Color(0.12f, 0.10f, 0.11f, 0.92f);
    /// <summary>Highlighted row (done, equipped, best).</summary>
    public static readonly Color RowDone = new Color(0.30f, 0.22f, 0.08f, 0.95f);

    private static readonly Font LegacyFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
    private static Sprite circleSprite;

    /// <summary>A soft-edged white disc, generated once and shared (tint it through the Image colour).</summary>
    public static Sprite CircleSprite
    {
        get
        {
            if (circleSprite != null) return circleSprite;
            const int Size = 64;
            Texture2D t = new Texture2D(Size, Size, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear };
            Color[] px = new Color[Size * Size];
            float c = (Size - 1) * 0.5f, r = Size * 0.5f - 1f;
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                {
                    float d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c));
                    // Alpha falls from 1 to 0 over the last 1.5 px, so the edge is anti-aliased.
                    px[y * Size + x] = new Color(1f, 1f, 1f, Mathf.Clamp01((r - d) / 1.5f));
                }
            t.SetPixels(px); t.Apply();
            circleSprite = Sprite.Create(t, new Rect(0, 0, Size, Size), new Vector2(0.5f, 0.5f), 100f);
            return circleSprite;
        }
    }

    /// <summary>Depth-first search below <paramref name="root"/> for a child of that name, inactive ones included.</summary>
    public static Transform FindDeep(Transform root, string name)
    {
        if (root == null) return null;
        foreach (Transform child in root)
        {
            if (child.name == name) return child;
            Transform hit = FindDeep(child, name);
            if (hit != null) return hit;
        }
        return null;
    }

    /// <summary>Seconds as "m:ss", e.g. 125.7 → "2:05". Negative times read as 0:00.</summary>
    public static string FormatTime(float seconds)
    {
        int total = Mathf.FloorToInt(Mathf.Max(0f, seconds));
        return $"{total / 60}:{total % 60:00}";
    }

    /// <summary>Destroys every child of <paramref name="parent"/> (they go at the end of the frame).</summary>
    public static void ClearChildren(Transform parent)
    {
        if (parent == null) return;
        for (int i = parent.childCount - 1; i >= 0; i--)
            Object.Destroy(parent.GetChild(i).gameObject);
    }

    /// <summary>A full-screen panel under <paramref name="parent"/>: stretched to its rect, a flat Image of <paramref name="color"/>
    /// that does not take raycasts (set raycastTarget to block what lies beneath).</summary>
    public static GameObject Panel(Transform parent, string name, Color color)
    {
        GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image));
        go.transform.SetParent(parent, false);
        RectTransform rt = (RectTransform)go.transform;
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
        Image img = go.GetComponent<Image>();
        img.color = color;
        img.raycastTarget = false;
        return go;
    }

    /// <summary>A text box of w×h centred at (x, y) from the parent's centre. With <paramref name="wrap"/> off the text
    /// runs past the box instead of wrapping.</summary>
    public static Text Label(Transform parent, string text, float x, float y, float w, float h, int fontSize,
        FontStyle style, Color color, TextAnchor align = TextAnchor.MiddleCenter, bool wrap = true)
    {
        GameObject go = new GameObject("Label", typeof(RectTransform), typeof(Text));
        go.transform.SetParent(parent, false);
        RectTransform rt = (RectTransform)go.transform;
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(w, h);
        Text t = Style(go.GetComponent<Text>(), text, fontSize, style, color, align);
        if (!wrap) t.horizontalOverflow = HorizontalWrapMode.Overflow;
        return t;
    }

    /// <summary>A text stretched between two anchors of <paramref name="parent"/> (no offsets), centred.</summary>
    public static Text StretchLabel(RectTransform parent, string text, Vector2 anchorMin, Vector2 anchorMax,
        int fontSize, FontStyle style, Color color)
    {
        GameObject go = new GameObject("Label", typeof(RectTransform), typeof(Text));
        go.transform.SetParent(parent, false);
        RectTransform rt = (RectTransform)go.transform;
        rt.anchorMin = anchorMin; rt.anchorMax = anchorMax;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
        return Style(go.GetComponent<Text>(), text, fontSize, style, color, TextAnchor.MiddleCenter);
    }

    /// <summary>A w×h button centred at (x, y) with a flat <paramref name="color"/> and a bold caption. The object is
    /// named by the caption itself (so "РАЗРЕШИТЬ" is tapped as РАЗРЕШИТЬ); a tap plays the click, then
    /// <paramref name="onClick"/> (may be null).</summary>
    public static GameObject Button(Transform parent, string label, float x, float y, float w, float h, Color color,
        int fontSize, UnityAction onClick)
    {
        GameObject go = new GameObject(label, typeof(RectTransform), typeof(Image), typeof(UnityEngine.UI.Button));
        go.transform.SetParent(parent, false);
        RectTransform rt = (RectTransform)go.transform;
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(w, h);
        go.GetComponent<Image>().color = color;
        StretchLabel(rt, label, Vector2.zero, Vector2.one, fontSize, FontStyle.Bold, Bright);
        UnityEngine.UI.Button b = go.GetComponent<UnityEngine.UI.Button>();
        b.onClick.AddListener(AudioManager.UiClick);
        if (onClick != null) b.onClick.AddListener(onClick);
        return go;
    }

    private static Text Style(Text t, string text, int fontSize, FontStyle style, Color color, TextAnchor align)
    {
        t.font = LegacyFont;
        t.text = text;
        t.fontSize = fontSize;
        t.fontStyle = style;
        t.color = color;
        t.alignment = align;
        // Labels never catch taps; the button or panel beneath them does.
        t.raycastTarget = false;
        return t;
    }
}
