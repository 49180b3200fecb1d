using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The level-up overlay: subscribes <see cref="LevelUp"/>, draws random skill choices via <see cref="SkillSystem"/>,
/// and on choice applies the skill and resumes time (<c>Time.timeScale = 1</c>).
///
/// <para>Icons read plain — no round frame around the picture, just the icon on the card.</para></summary>
public class LevelUpOverlay : MonoBehaviour
{
    /// <summary>
    /// Card is a struct. Edits to a copy take effect only after writing it back into the array.
    /// </summary>
    private struct Card { public GameObject Root; public Button Button; public Image Icon; public Text Name; public Text Effect; public SkillNode Node; }

    private RunContext ctx;
    private GameObject panel;
    private Card[] cards;

    public void Init(RunContext context) => ctx = context;

    private void Awake()
    {
        EnsureEventSystem();
        BindUI();
        if (panel != null) panel.SetActive(false);
    }

    /// <summary>
    /// Subscribing in OnEnable and unsubscribing in OnDisable means a disabled overlay gets no
    /// LevelUp events and the bus keeps no handler after it.
    /// </summary>
    private void OnEnable() => EventBus.Subscribe<LevelUp>(OnLevelUp);
    private void OnDisable() => EventBus.Unsubscribe<LevelUp>(OnLevelUp);

    private void OnLevelUp(LevelUp evt)
    {
        // The panel is filled before it is shown, so it never flashes the previous choices.
        Populate();
        if (panel != null) panel.SetActive(true);
    }

    /// <summary>Draw fresh random choices and show them. Safe to call when there is no skill system (all rows are hidden
    /// then rather than crashing the level-up flow).</summary>
    private void Populate()
    {
        if (cards == null) return;

        // It asks for one choice per row; fewer may come back. With no skill system the list is
        // empty and every row hides.
        var chosen = ctx != null && ctx.Skills != null
            ? ctx.Skills.RollChoices(cards.Length)
            : new List<SkillNode>();

        for (int i = 0; i < cards.Length; i++)
        {
            Card c = cards[i];
            if (i < chosen.Count && chosen[i] != null)
            {
                SkillNode node = chosen[i];
                c.Node = node; // remembered per card so Choose() applies exactly the card that was shown
                if (c.Name != null)
                {
                    // Example: a skill already at rank 1 shows as level 2 with the suffix. A first
                    // pick shows the plain name.
                    int level = (ctx != null && ctx.Skills != null ? ctx.Skills.RanksOf(node) : 0) + 1;
                    c.Name.text = level >= 2
                        ? $"{node.DisplayName} (Ур. {level})" // name carries a "(Ур. N)" suffix from the second rank on
                        : node.DisplayName;
                }
                if (c.Effect != null) c.Effect.text = node.Description;
                if (c.Icon != null)
                {
                    if (node.Icon != null)
                    {
                        c.Icon.sprite = node.Icon;
                        c.Icon.preserveAspect = true;       // never stretch/squash the icon
                        c.Icon.color = Color.white;
                    }
                    else
                    {
                        c.Icon.sprite = null;               // no art yet — tinted per kind so skills still read differently
                        c.Icon.color = IconColor(node.Kind);
                    }
                }
                if (c.Root != null) c.Root.SetActive(true);
                // Write-back; without it the Node and text set above would be lost from the array.
                cards[i] = c;
            }
            else
            {
                // The node is cleared so a tap on a hidden row applies nothing.
                c.Node = null;
                if (c.Root != null) c.Root.SetActive(false); // pool smaller than the row count — hide extra rows
                cards[i] = c;
            }
        }
    }

    private void Choose(int index)
    {
        if (cards == null || index < 0 || index >= cards.Length) return;

        SkillNode node = cards[index].Node;
        if (node != null && ctx != null && ctx.Skills != null)
        {
            // A false result leaves skills unchanged, but the overlay still closes and time
            // resumes.
            bool applied = ctx.Skills.Apply(node, RunSkillSource.LevelUp);
            Debug.Log(applied
                ? $"[LevelUpOverlay] Chose '{node.DisplayName}' (kind={node.Kind}, rank now {ctx.Skills.RanksOf(node)}). Resuming."
                : $"[LevelUpOverlay] '{node.DisplayName}' was not applicable — nothing changed. Resuming.");
        }

        // These run even with no node or no skill system, so a level-up can't leave the run stuck.
        if (panel != null) panel.SetActive(false);
        Time.timeScale = 1f;
    }

    /// <summary>Kind-based tint for a skill card's icon when the node has no authored sprite.</summary>
    private static Color IconColor(SkillKind kind) => kind switch
    {
        SkillKind.WeaponParam => new Color(1f, 0.55f, 0.2f, 1f),    // warm orange: changes your shell
        SkillKind.ReactiveEffect => new Color(0.65f, 0.45f, 0.95f, 1f), // violet: something reacts to it
        _ => new Color(1f, 0.82f, 0.4f, 1f),                        // passives: gold
    };

    /// <summary>LevelUpCanvas is authored in the Game scene: card rows <c>Choice0..N</c> pre-built under <c>Panel/</c>,
    /// rows beyond the pool hidden at level-up time. Starts hidden.</summary>
    private void BindUI()
    {
        var root = transform.Find("LevelUpCanvas");
        if (root == null)
        {
            Debug.LogError("[LevelUpOverlay] No 'LevelUpCanvas' child — author it in the Game scene.");
            // An empty array, not null, lets Populate and StyleOverlay run as no-ops.
            cards = new Card[0];
            return;
        }

        panel = root.Find("Panel")?.gameObject;
        if (panel == null)
        {
            Debug.LogError("[LevelUpOverlay] 'LevelUpCanvas' has no 'Panel'.");
            cards = new Card[0];
            return;
        }

        var built = new List<Card>();
        // Rows are read in order from Choice0. The first missing index ends the scan, so rows
        // after a gap are ignored.
        for (int i = 0; ; i++)
        {
            var row = panel.transform.Find($"Choice{i}");
            if (row == null) break;
            var card = new Card { Root = row.gameObject, Button = row.GetComponent<Button>(), Icon = row.Find("Icon")?.GetComponent<Image>(), Name = row.Find("Name")?.GetComponent<Text>(), Effect = row.Find("Effect")?.GetComponent<Text>(), Node = null };
            // A C# for variable is shared across iterations; capturing i would send every card the
            // final index.
            int captured = i;
            if (card.Button != null)
            {
                card.Button.onClick.RemoveAllListeners();
                card.Button.onClick.AddListener(AudioManager.UiClick);
                card.Button.onClick.AddListener(() => Choose(captured));
            }
            built.Add(card);
        }
        cards = built.ToArray();
        if (cards.Length == 0) Debug.LogWarning("[LevelUpOverlay] Prefab has no Choice* rows.");

        StyleOverlay();
        EnableAutoFit(); // long skill Effect lines must never visually overflow their small card rect
    }

    /// <summary>Every text under the overlay gets shrink-to-fit: best fit on, keeping its current size as the maximum.</summary>
    private void EnableAutoFit()
    {
        if (panel == null) return;
        foreach (var txt in panel.GetComponentsInChildren<Text>(true))
        {
            if (txt == null) continue;
            // Example: fontSize 28 with best fit off becomes a 1..28 range, so text only ever
            // shrinks.
            int maxSize = txt.resizeTextForBestFit ? txt.resizeTextMaxSize : txt.fontSize;
            txt.resizeTextForBestFit = true;
            // This guards against a zero size producing an empty best-fit range.
            txt.resizeTextMaxSize = Mathf.Max(1, maxSize);
            txt.resizeTextMinSize = 1;
        }
    }

    /// <summary>Puts the shared panel frame sprite on the choice cards, shifts the cards down, and adds a divider under
    /// the hint line.</summary>
    private void StyleOverlay()
    {
        var frame = Resources.Load<Sprite>("Icons/UI/ui_panel_frame");
        if (frame != null && cards != null)
        {
            foreach (var card in cards)
            {
                var img = card.Root != null ? card.Root.GetComponent<Image>() : null;
                if (img == null) continue;
                img.sprite = frame;
                img.type = Image.Type.Sliced;
                img.color = Color.white;
                // Multiplier 2 draws the frame borders at half the thickness of the HUD confirm
                // card's multiplier 1.
                img.pixelsPerUnitMultiplier = 2f;
            }
        }

        // Shift the cards 60px down.
        if (cards != null)
        {
            foreach (var card in cards)
            {
                if (card.Root == null) continue;
                var rt = card.Root.transform as RectTransform;
                // The shift is relative and applies on every call. BindUI runs only from Awake, so
                // it happens once.
                if (rt != null) rt.anchoredPosition += new Vector2(0f, -60f);
            }
        }

        // Decorative divider under the hint line; not a raycast target.
        var divider = Resources.Load<Sprite>("Icons/UI/ui_divider");
        if (divider != null)
        {
            Text hint = null;
            foreach (var txt in panel.GetComponentsInChildren<Text>(true))
            {
                // The hint is found by its text prefix, not by name. Changing that text in the
                // scene drops the divider.
                if (txt.text != null && txt.text.StartsWith("выбери")) { hint = txt; break; }
            }
            // The name check keeps repeat styling from adding a second divider.
            if (hint != null && hint.transform.parent.Find("HintDivider") == null)
            {
                var go = new GameObject("HintDivider", typeof(RectTransform), typeof(Image));
                go.transform.SetParent(hint.transform.parent, false);
                var hintRt = hint.rectTransform;
                var rt = (RectTransform)go.transform;
                rt.anchorMin = hintRt.anchorMin;
                rt.anchorMax = hintRt.anchorMax;
                rt.pivot = new Vector2(0.5f, 0.5f);
                // Example: a 40px-tall hint puts the divider's center 28px below the hint's center
                // (20 + 8).
                rt.anchoredPosition = hintRt.anchoredPosition + new Vector2(0f, -(hintRt.rect.height * 0.5f) - 8f);
                rt.sizeDelta = new Vector2(460f, 26f);
                var img = go.GetComponent<Image>();
                img.sprite = divider;
                img.preserveAspect = true;
                // Without this, the divider would block taps on anything beneath it.
                img.raycastTarget = false;
            }
        }
    }

    private static void EnsureEventSystem()
    {
        if (FindAnyObjectByType<UnityEngine.EventSystems.EventSystem>() != null) return;
        var go = new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem),
            typeof(UnityEngine.InputSystem.UI.InputSystemUIInputModule));
        // A null parent keeps the EventSystem at the scene root.
        go.transform.SetParent(null);
    }
}
