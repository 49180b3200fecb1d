using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shared pixel-art frame (Resources "Icons/UI/ui_frame") on buttons: a sliced sprite tinted by
/// the button's own colour. Without the art the buttons keep their flat colour.
/// </summary>
public static class ButtonFrame
{
    private const string FramePath = "Icons/UI/ui_frame";

    /// <summary>Frames one button's Image. A null object, no Image or no art does nothing.</summary>
    public static void Apply(GameObject button)
    {
        if (button == null) return;
        Image img = button.GetComponent<Image>();
        if (img == null) return;
        Sprite frame = Resources.Load<Sprite>(FramePath);
        if (frame == null) return;
        img.sprite = frame;
        img.type = Image.Type.Sliced;
        img.pixelsPerUnitMultiplier = 2.6f;   // thinner borders on small buttons
    }

    /// <summary>Frames every Button under <paramref name="root"/>, inactive ones included.</summary>
    public static void ApplyAll(GameObject root)
    {
        if (root == null) return;
        foreach (Button b in root.GetComponentsInChildren<Button>(true))
            Apply(b.gameObject);
    }
}
