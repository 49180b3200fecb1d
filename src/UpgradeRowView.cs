/*
 * Sizes a UI row's height to fit its text. It keeps the LayoutElement's min and preferred height
 * and the RectTransform's vertical size at the largest of a 160-unit floor and the height needed
 * by each of the title, sub and buttonLabel texts, given their anchors. RefreshPreferredHeight
 * resizes at once and also queues a pass for the next LateUpdate. LateUpdate resizes when a pass
 * is queued or when the row width differs from lastKnownWidth.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeRowView : MonoBehaviour
{
    private const float BasePreferredHeight = 160f;
    private const float AnchoredTextInsetHeight = 16f;

    public Image background;
    public GameObject icon;
    public Text title;
    public Text sub;
    public Image buttonBackground;
    public Button button;
    public Text buttonLabel;

    private LayoutElement layoutElement;
    private bool refreshQueued;

    private void Awake()
    {
        layoutElement = GetComponent<LayoutElement>();
    }

    public void RefreshPreferredHeight()
    {
        // The flag makes the next LateUpdate measure again, after any pending layout has run.
        refreshQueued = true;
        ApplyPreferredHeight();
    }

    private void LateUpdate()
    {
        var rt = transform as RectTransform;
        float width = rt != null ? rt.rect.width : -1f;
        // Wrapped text needs a different height at a new width, so an unchanged width with nothing
        // queued means no work.
        if (!refreshQueued && Mathf.Approximately(width, lastKnownWidth))
        {
            return;
        }

        refreshQueued = false;
        ApplyPreferredHeight();
    }

    private void ApplyPreferredHeight()
    {
        if (layoutElement == null)
        {
            layoutElement = GetComponent<LayoutElement>();
        }

        if (layoutElement == null)
        {
            return;
        }

        var rt = transform as RectTransform;
        if (rt == null)
        {
            return;
        }

        // Makes rect width and text preferredHeight reflect the current layout before they are
        // measured.
        Canvas.ForceUpdateCanvases();
        lastKnownWidth = rt.rect.width;

        float height = BasePreferredHeight;
        height = Mathf.Max(height, HeightForAnchoredText(title));
        height = Mathf.Max(height, HeightForAnchoredText(sub));
        height = Mathf.Max(height, HeightForAnchoredText(buttonLabel));
        height = Mathf.Ceil(height);

        layoutElement.minHeight = height;
        layoutElement.preferredHeight = height;
#pragma warning disable CS0618
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
#pragma warning restore CS0618

        // Marking the parent too lets its layout group pick up the new height.
        LayoutRebuilder.MarkLayoutForRebuild(rt);
        RectTransform parentRt = transform.parent as RectTransform;
        if (parentRt != null)
        {
            LayoutRebuilder.MarkLayoutForRebuild(parentRt);
        }
    }

    private float lastKnownWidth = -1f;

    private float HeightForAnchoredText(Text text)
    {
        if (text == null)
        {
            return BasePreferredHeight;
        }

        RectTransform rt = text.rectTransform;
        float anchorHeightFrac = HeightAnchorSpanToRow(rt);
        // A near-zero span would divide into an enormous height, so such text only gets the floor.
        if (anchorHeightFrac <= 0.01f)
        {
            return BasePreferredHeight;
        }

        float slack = Mathf.Abs(rt.sizeDelta.y) + AnchoredTextInsetHeight;
        // Example: preferredHeight 40 and sizeDelta.y -20 give (40+20+16)/0.5 = 152 for a 0.5
        // span, so the floor wins; a 0.25 span needs 304.
        return (text.preferredHeight + slack) / anchorHeightFrac;
    }

    private float HeightAnchorSpanToRow(RectTransform rt)
    {
        float span = 1f;
        // Multiplies the vertical anchor spans from the text up to the row, e.g. 0.5 inside 0.5
        // gives 0.25.
        while (rt != null && rt.transform != transform)
        {
            span *= Mathf.Abs(rt.anchorMax.y - rt.anchorMin.y);
            rt = rt.parent as RectTransform;
        }

        return span;
    }
}
