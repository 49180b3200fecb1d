using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pixel-art icons (Resources "Icons/UI/&lt;name&gt;") laid over the placeholder glyphs of authored or
/// code-built buttons. Without the art nothing changes, so the placeholders stay as the fallback.
/// </summary>
public static class UiIcons
{
    /// <summary>Puts the icon on <paramref name="target"/> as a "UiIcon" child drawn on top, <paramref name="inset"/> px in
    /// from each edge. Repeated calls reuse the child. A null target or missing art does nothing.</summary>
    public static void Apply(GameObject target, string icon, float inset = 0f)
    {
        if (target == null || string.IsNullOrEmpty(icon)) return;
        Sprite sprite = Resources.Load<Sprite>("Icons/UI/" + icon);
        if (sprite == null) return;

        Transform existing = target.transform.Find("UiIcon");
        Image img = existing != null ? existing.GetComponent<Image>() : null;
        if (img == null)
        {
            GameObject go = new GameObject("UiIcon", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(target.transform, false);
            RectTransform rt = (RectTransform)go.transform;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(inset, inset); rt.offsetMax = new Vector2(-inset, -inset);
            img = go.GetComponent<Image>();
            // Taps pass through to the button underneath.
            img.raycastTarget = false;
            img.preserveAspect = true;
        }
        img.sprite = sprite;
        img.color = Color.white;
        // Last sibling draws over the placeholder glyph.
        img.transform.SetAsLastSibling();
    }
}
