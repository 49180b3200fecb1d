/*
 * Builds and refreshes a records screen inside a menu canvas. Build finds a panel authored in the
 * scene and takes its content area, hero label and back button from a ScreenFrameView. It restyles
 * them and adds a title divider and a best-run block. Refresh then clears the content and creates
 * one row per recorded time from MetaState.Current, or a single empty-row prefab when there are
 * none. Rows read time and wave by the same index, and Build must run before Refresh, which does
 * nothing until panel and content are set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Экран Records. Поверхность рейтинга (панель, шапка, BACK) — той же
/// рамой «Рейтинг», что у Start: RecordsPanel собран как ScreenFrameView
/// (content / summary-hero / backButton).
/// Рекорд (время прохождения) + лучшая волна — с иконкой песочных часов
/// и «Волна N». Фон строк нейтральный, время — золотое.
/// </summary>
public class RecordsScreen
{
    /// <summary>
    /// TimeColor colours the times of rows after the first; GoldRank colours both the rank and the
    /// time of the first row.
    /// </summary>
    static readonly Color TimeColor = new Color(1f, 0.68f, 0.28f, 1f);
    static readonly Color GoldRank  = new Color(1f, 0.82f, 0.38f, 1f);

    /// <summary>
    /// Built-in legacy font given to every label that NewText creates.
    /// </summary>
    static readonly Font LegacyFont =
        Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

    GameObject panel;
    RectTransform content;
    Text bestLabel;
    /// <summary>
    /// Created by BuildBestBlock rather than taken from the frame; it stays null when there is no
    /// hero label, and Refresh then skips it.
    /// </summary>
    Text bestWave;
    GameObject rowPrefab, emptyPrefab;

    const float RowHeight = 112f;
    const float BadgeW = 88f, BadgeH = 72f;

    /// <summary>
    /// Read on each access rather than cached, so every Refresh sees whatever MetaState.Current
    /// holds at that moment.
    /// </summary>
    MetaState Meta { get { return MetaState.Current; } }

    // ── Build ──────────────────────────────────────────────

    public GameObject Build(Transform canvasRoot, UnityEngine.Events.UnityAction onBack)
    {
        // If either load returns null, Refresh later builds no rows, or no empty row, and reports
        // nothing.
        rowPrefab = Resources.Load<GameObject>("UI/Rows/RecordRow");
        emptyPrefab = Resources.Load<GameObject>("UI/Rows/RecordEmptyRow");

        Transform panelTransform = MenuUiKit.FindDeep(canvasRoot, "RecordsPanel");
        panel = panelTransform != null ? panelTransform.gameObject : null;
        // Without the panel no other field is set, so every later Refresh returns at once.
        if (panel == null)
        {
            Debug.LogError("[RecordsScreen] No 'RecordsPanel' under MenuCanvas — author it in Menu.unity.");
            return null;
        }

        // ScreenFrameView donates its refs.
        ScreenFrameView frame = panel.GetComponent<ScreenFrameView>();
        content = frame != null ? frame.content : null;
        bestLabel = frame != null ? frame.heroValue : null;
        if (frame != null && frame.backButton != null)
        {
            // Clearing first keeps repeated Build calls from stacking duplicate click-sound and
            // onBack handlers.
            frame.backButton.onClick.RemoveAllListeners();
            frame.backButton.onClick.AddListener(AudioManager.UiClick);
            frame.backButton.onClick.AddListener(onBack);
            UiIcons.Apply(frame.backButton.gameObject, "ui_back", 6f);
        }
        // The content's parent acts as the visible viewport: it gets the framed sprite, and its
        // mask is inset so rows clip inside the frame.
        if (content != null && content.parent != null)
        {
            ApplySliced(content.parent.GetComponent<Image>(), "ui_panel_frame");
            RectMask2D mask = content.parent.GetComponent<RectMask2D>();
            // RectMask2D padding runs left, bottom, right, top, so the mask is inset 44 px at the
            // sides and 34 px at the top and bottom.
            if (mask != null) mask.padding = new Vector4(44f, 34f, 44f, 34f);

            // Only the horizontal insets change; the existing vertical offsets are kept.
            content.offsetMin = new Vector2(40f, content.offsetMin.y);
            content.offsetMax = new Vector2(-40f, content.offsetMax.y);
            VerticalLayoutGroup group = content.GetComponent<VerticalLayoutGroup>();
            if (group != null)
            {
                group.padding = new RectOffset(12, 12, 40, 40);
                // With height control on, the group sizes each row from its LayoutElement, which
                // BuildRow sets to 112.
                group.childControlHeight = true;
            }
        }

        AddTitleDivider();

        BuildBestBlock();
        return panel;
    }

    /// <summary>Rebuild the rows from MetaState.RecordTimes (best first).</summary>
    public void Refresh()
    {
        // Also guards against a Refresh made before a successful Build.
        if (panel == null || content == null) return;
        MenuUiKit.ClearChildren(content);

        List<float> times = Meta.RecordTimes;
        if (bestLabel != null)
            bestLabel.text = times.Count > 0 ? MenuUiKit.FormatTime(times[0]) : "—";
        if (bestWave != null)
        {
            int w = Meta.RecordWave(0);
            // Wave text appears only when there is at least one time and wave 0 is positive;
            // otherwise the label is blanked.
            bestWave.text = (times.Count > 0 && w > 0) ? ("Волна " + w) : "";
        }

        if (times.Count == 0)
        {
            if (emptyPrefab != null)
                Object.Instantiate(emptyPrefab, content, false);
            return;
        }
        // If there are times but no row prefab, the list stays empty while the hero still shows
        // the best time.
        if (rowPrefab == null) return;

        for (int i = 0; i < times.Count; i++)
            BuildRow(i);
    }

    void BuildRow(int i)
    {
        // Only index 0 gets the gold rank and time and the highlighted fallback background.
        bool first = i == 0;
        GameObject go = Object.Instantiate(rowPrefab, content, false);
        RecordRowView view = go.GetComponent<RecordRowView>();
        // A row without RecordRowView stays exactly as the prefab made it, with no rank, wave or
        // time filled in.
        if (view == null) return;

        LayoutElement le = go.GetComponent<LayoutElement>();
        if (le != null) le.preferredHeight = RowHeight;

        ApplySliced(view.background, "ui_row");
        // The flat colour applies only when no sprite ended up on the background, for example when
        // ui_row could not be loaded and the prefab had none.
        if (view.background != null && view.background.sprite == null)
            view.background.color = first ? MenuUiKit.RowDone : MenuUiKit.RowColor;

        // Номер — слева, с отступом (иначе он лезет в подпись «Волна N»).
        GameObject badge = new GameObject("Badge", typeof(RectTransform));
        // The badge is anchored at the left middle with a left pivot, so it spans x 22 to 110; the
        // wave label starts at 132, which leaves a 22 px gap.
        badge.transform.SetParent(go.transform, false);
        RectTransform br = (RectTransform)badge.transform;
        br.anchorMin = br.anchorMax = new Vector2(0f, 0.5f);
        br.pivot = new Vector2(0f, 0.5f);
        br.anchoredPosition = new Vector2(22f, 0f);
        br.sizeDelta = new Vector2(BadgeW, BadgeH);

        if (view.rank != null)
        {
            view.rank.transform.SetParent(badge.transform, false);
            // Ranks are 1-based: i = 0 shows "1".
            view.rank.text = (i + 1).ToString();
            view.rank.color = first ? GoldRank : MenuUiKit.Bright;
            view.rank.alignment = TextAnchor.MiddleCenter;
            view.rank.fontSize = 34;
            RectTransform rr = view.rank.rectTransform;
            rr.anchorMin = Vector2.zero; rr.anchorMax = Vector2.one;
            // The rank fills the badge, with a 2 px inset at the top and bottom.
            rr.offsetMin = new Vector2(0f, 2f); rr.offsetMax = new Vector2(0f, -2f);
        }

        // Подпись пройденной волны — справа от номера.
        int wave = Meta.RecordWave(i);
        // The wave label covers the left 66% of the row from 132 px, and the time covers 62% to
        // 100%. A non-positive wave shows a dash.
        RectTransform wr = NewText(go.transform,
            wave > 0 ? ("Волна " + wave) : "Волна —", 30, FontStyle.Normal, MenuUiKit.Body,
            TextAnchor.MiddleLeft).rectTransform;
        wr.anchorMin = new Vector2(0f, 0f);
        wr.anchorMax = new Vector2(0.66f, 1f);
        wr.offsetMin = new Vector2(132f, 0f);
        wr.offsetMax = new Vector2(0f, 0f);

        // Time — крупно, справа.
        if (view.time != null)
        {
            // Indexes RecordTimes directly with the same i that Refresh loops over.
            view.time.text = MenuUiKit.FormatTime(Meta.RecordTimes[i]);
            view.time.color = first ? GoldRank : TimeColor;
            view.time.alignment = TextAnchor.MiddleRight;
            view.time.fontSize = 46;
            RectTransform tr = view.time.rectTransform;
            tr.anchorMin = new Vector2(0.62f, 0f);
            tr.anchorMax = new Vector2(1f, 1f);
            tr.offsetMin = new Vector2(0f, 0f);
            // The right-aligned time ends 28 px short of the row's right edge.
            tr.offsetMax = new Vector2(-28f, 0f);
        }
    }

    /// <summary>Лучшая волна под баннером РЕКОРД: часы и «Волна N».</summary>
    void BuildBestBlock()
    {
        // With no hero label, no best block is built and bestWave stays null.
        if (bestLabel == null) return;

        RectTransform hr = bestLabel.rectTransform;
        // The base height is captured before the label moves. The label then sits at +16, the
        // hourglass at +6 and the wave line at −44 from it.
        float baseY = hr.anchoredPosition.y;

        bestLabel.alignment = TextAnchor.MiddleLeft;
        hr.pivot = new Vector2(0f, 0.5f);
        hr.sizeDelta = new Vector2(320f, hr.sizeDelta.y);
        hr.anchoredPosition = new Vector2(-14f, baseY + 16f);

        // The hourglass is optional; without its sprite, only the label and the wave line are
        // placed.
        Sprite sand = Records("record_hourglass");
        if (sand != null)
        {
            GameObject go = new GameObject("BestHourglass",
                typeof(RectTransform), typeof(Image));
            go.transform.SetParent(hr.parent, false);
            RectTransform r = (RectTransform)go.transform;
            r.anchorMin = hr.anchorMin;
            r.anchorMax = hr.anchorMax;
            // The right pivot puts the icon's right edge at x −40, so its 132 px extend leftward,
            // beside the label, which starts at −14 with a left pivot.
            r.pivot = new Vector2(1f, 0.5f);
            r.anchoredPosition = new Vector2(-40f, baseY + 6f);
            r.sizeDelta = new Vector2(132f, 132f);
            Image im = go.GetComponent<Image>();
            im.sprite = sand;
            im.preserveAspect = true;
            im.raycastTarget = false;
        }

        // Created empty; Refresh fills it with the first wave.
        bestWave = NewText(hr.parent, "", 30, FontStyle.Bold,
            MenuUiKit.Body, TextAnchor.MiddleLeft);
        RectTransform ww = bestWave.rectTransform;
        ww.anchorMin = hr.anchorMin;
        ww.anchorMax = hr.anchorMax;
        ww.pivot = new Vector2(0f, 0.5f);
        ww.sizeDelta = new Vector2(320f, 42f);
        ww.anchoredPosition = new Vector2(-8f, baseY - 44f);
    }

    // ── Helpers ────────────────────────────────────────────

    static Sprite Art(string name)
    {
        // Loads a UI sprite by name; callers treat a null result as "leave as authored".
        return Resources.Load<Sprite>("Icons/UI/" + name);
    }

    static Sprite Records(string name)
    {
        return Resources.Load<Sprite>("Icons/Records/" + name);
    }

    static void ApplySliced(Image img, string spriteName)
    {
        // No-op when the image or sprite is missing, so the prefab's own look remains. A white
        // tint shows the sprite in its own colours.
        if (img == null) return;
        Sprite sprite = Art(spriteName);
        if (sprite == null) return;
        img.sprite = sprite;
        img.type = Image.Type.Sliced;
        img.color = Color.white;
        img.pixelsPerUnitMultiplier = 1f;
    }

    /// <summary>Ornate rule under the caption that starts with «РЕКОРД».</summary>
    void AddTitleDivider()
    {
        // The divider is skipped entirely when its sprite is unavailable; the sprite is loaded
        // again at assignment.
        if (Art("ui_divider") == null) return;

        Text title = null;
        // Inactive texts are searched too, and the first text in hierarchy order that begins with
        // «РЕКОРД» is used.
        foreach (Text t in panel.GetComponentsInChildren<Text>(true))
        {
            if (t.text != null && t.text.StartsWith("РЕКОРД"))
            { title = t; break; }
        }
        if (title == null) return;

        GameObject go = new GameObject("TitleDivider",
            typeof(RectTransform), typeof(Image));
        go.transform.SetParent(title.transform.parent, false);
        RectTransform tr = title.rectTransform;
        RectTransform r = (RectTransform)go.transform;
        r.anchorMin = tr.anchorMin;
        r.anchorMax = tr.anchorMax;
        r.pivot = new Vector2(0.5f, 0.5f);
        // Offsets down from the title's anchored position by half its height plus 6; for a 60 px
        // tall title, that is 36 px.
        r.anchoredPosition = tr.anchoredPosition + new Vector2(0f, -(tr.rect.height * 0.5f) - 6f);
        r.sizeDelta = new Vector2(480f, 28f);
        Image im = go.GetComponent<Image>();
        im.sprite = Art("ui_divider");
        im.preserveAspect = true;
        im.raycastTarget = false;
    }

    static Text NewText(Transform parent, string text, int fontSize,
                        FontStyle style, Color color, TextAnchor align)
    {
        // Labels ignore raycasts and overflow both ways, so text neither wraps nor clips at the
        // rect bounds.
        GameObject go = new GameObject("Label", typeof(RectTransform), typeof(Text));
        go.transform.SetParent(parent, false);
        Text t = go.GetComponent<Text>();
        t.font = LegacyFont;
        t.text = text;
        t.fontSize = fontSize;
        t.fontStyle = style;
        t.alignment = align;
        t.color = color;
        t.raycastTarget = false;
        t.horizontalOverflow = HorizontalWrapMode.Overflow;
        t.verticalOverflow = VerticalWrapMode.Overflow;
        return t;
    }
}
