/*
 * Fills a field of the given size with small translucent circles that rise slowly and sway
 * sideways. Awake creates every mote as a child Image and stores its motion values in the motes
 * array. Update then moves each mote up, recomputes its sway, and wraps it back below the bottom
 * once it leaves the top. All instances share the static circle sprite.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class DarknessMotes : MonoBehaviour
{
    private struct Mote
    {
        public RectTransform Rt;
        public float BaseX;
        public float SwaySpeed;
        public float Phase;
        public float Rise;
        public float Size;
    }

    [Tooltip("How many motes drift in the field.")]
    [SerializeField]
    private int count = 30;

    [Tooltip("Field size in reference pixels (motes wrap within this).")]
    [SerializeField]
    private Vector2 area = new Vector2(1080f, 1920f);

    [SerializeField]
    private float minSize = 4f;
    [SerializeField]
    private float maxSize = 13f;

    [Tooltip("Upward drift speed in reference px/sec.")]
    [SerializeField]
    private float riseSpeed = 16f;

    [Tooltip("Sideways sway amplitude in reference px.")]
    [SerializeField]
    private float swayAmplitude = 26f;

    [SerializeField]
    private Color color = new Color(0.24f, 0.2f, 0.33f, 0.5f);

    private Mote[] motes;
    private static Sprite circleSprite;

    private void Awake()
    {
        if (circleSprite == null)
        {
            circleSprite = MenuUiKit.CircleSprite;
        }

        // A negative count gives an empty array, so no motes are built and Update loops over
        // nothing.
        motes = new Mote[Mathf.Max(0, count)];
        for (int i = 0; i < motes.Length; i++)
        {
            float size = Random.Range(minSize, maxSize);
            // Bigger motes are a little more visible against the dark field.
            float brightness = Mathf.Lerp(0.55f, 1f, Mathf.InverseLerp(minSize, maxSize, size));

            GameObject go = new GameObject($"Mote_{i}", typeof(Image));
            go.transform.SetParent(transform, false);
            Image img = go.GetComponent<Image>();
            img.sprite = circleSprite;
            // Alpha scales with brightness: with the defaults, a mote of size 8.5 gets brightness
            // 0.775 and alpha 0.5 × 0.775 = 0.3875.
            img.color = new Color(color.r, color.g, color.b, color.a * brightness);
            img.raycastTarget = false;

            RectTransform rt = img.rectTransform;
            // Centered anchors make anchoredPosition an offset from the parent's center, which
            // matches the ±area/2 spawn ranges.
            rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(size, size);

            float baseX = Random.Range(-area.x * 0.5f, area.x * 0.5f);
            float y = Random.Range(-area.y * 0.5f, area.y * 0.5f);
            rt.anchoredPosition = new Vector2(baseX, y);

            motes[i] = new Mote
            {
                Rt = rt,
                BaseX = baseX,
                SwaySpeed = Random.Range(0.15f, 0.5f),
                Phase = Random.Range(0f, Mathf.PI * 2f),
                Rise = riseSpeed * Random.Range(0.6f, 1.4f),
                Size = size,
            };
        }
    }

    private void Update()
    {
        if (motes == null)
        {
            return;
        }

        // Unscaled time keeps the motes drifting even when Time.timeScale is zero.
        float t = Time.unscaledTime;
        float dt = Time.unscaledDeltaTime;
        float halfY = area.y * 0.5f;

        for (int i = 0; i < motes.Length; i++)
        {
            Mote m = motes[i];
            if (m.Rt == null)
            {
                continue;
            }

            Vector2 p = m.Rt.anchoredPosition;
            p.y += m.Rise * dt;
            // Adding Size lets a mote clear the edge before it jumps: with halfY 960 and size 10,
            // it wraps above 970 and restarts at −970.
            if (p.y > halfY + m.Size)
            {
                // Wrap to below the bottom edge with a fresh random column.
                p.y = -halfY - m.Size;
                m.BaseX = Random.Range(-area.x * 0.5f, area.x * 0.5f);
                // m is a struct copy, so the new column must be written back into the array or it
                // is lost on the next frame.
                motes[i].BaseX = m.BaseX;
            }
            // x is recomputed from BaseX each frame rather than accumulated, so it stays within
            // ±swayAmplitude of the column.
            p.x = m.BaseX + (Mathf.Sin(t * m.SwaySpeed + m.Phase) * swayAmplitude);
            m.Rt.anchoredPosition = p;
        }
    }
}
