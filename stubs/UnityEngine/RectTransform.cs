// Stand-in for Unity's RectTransform: anchors, pivot, anchoredPosition, sizeDelta, offsets,
// and rect computed from the parent's rect (a root canvas's rect is the screen).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Stored apart from the Transform's localPosition here, so neither moves the other. In
        /// Unity, setting anchoredPosition also moves localPosition, and the other way round.
        /// </summary>
        public Vector2 anchoredPosition { get; set; } = Vector2.zero;
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }

        /// <summary>Size of the parent's rect; the screen when there is no RectTransform parent (root canvas).</summary>
        Vector2 ParentSize =>
            m_parent is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);

        public Rect rect
        {
            get
            {
                Vector2 size = m_parent is RectTransform
                    ? Vector2.Scale(ParentSize, anchorMax - anchorMin) + sizeDelta
                    : ParentSize;
                return new Rect(-Vector2.Scale(pivot, size), size);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 span = Vector2.Scale(ParentSize, anchorMax - anchorMin);
            Vector2 sd = sizeDelta;
            if (axis == Axis.Horizontal) sd.x = size - span.x;
            else sd.y = size - span.y;
            sizeDelta = sd;
        }
    }
}
