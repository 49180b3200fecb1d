/*
 * Shows a small top-left text readout of hero HP, light radius and, when available, level and XP.
 * Awake builds its own overlay canvas and label, Init then supplies the run context, and after
 * that Update rewrites the text every frame. HeroHealth is looked up only in Init, so if the hero
 * is missing at that moment, HP keeps reading zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugHud : MonoBehaviour
{
    private RunContext ctx;
    private HeroHealth health;
    private Text label;

    public void Init(RunContext context)
    {
        ctx = context;
        if (ctx.Hero != null)
        {
            health = ctx.Hero.GetComponent<HeroHealth>();
        }
    }

    private void Awake()
    {
        BuildUI();
    }

    private void Update()
    {
        if (label == null || ctx == null)
        {
            // Until Init runs, the placeholder text set in BuildUI stays on screen.
            return;
        }

        // Missing components read as zero instead of stopping the readout.
        float hp = health != null ? health.CurrentHP : 0f;
        float maxHp = health != null ? health.MaxHP : 0f;
        float radius = ctx.Light != null ? ctx.Light.Radius : 0f;
        string levelLine = ctx.Progress != null
            ? $"\nlevel {ctx.Progress.Level}  XP {ctx.Progress.XpIntoLevel}/{ctx.Progress.XpForNextLevel}"
            : string.Empty;

        label.text = $"HP {hp:0} / {maxHp:0}\nradius {radius:0.00}{levelLine}";
    }

    private void BuildUI()
    {
        GameObject canvasGo = new GameObject("DebugHudCanvas", typeof(Canvas), typeof(CanvasScaler));
        canvasGo.transform.SetParent(transform, false);
        Canvas canvas = canvasGo.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 90;   // below the fuel pointer HUD
        CanvasScaler scaler = canvasGo.GetComponent<CanvasScaler>();
        // Constant pixel size keeps the font size and the 20 px offset in real screen pixels at
        // any resolution.
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;

        GameObject textGo = new GameObject("DebugText", typeof(Text));
        textGo.transform.SetParent(canvasGo.transform, false);
        label = textGo.GetComponent<Text>();
        label.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        label.fontSize = 28;
        label.color = new Color(1f, 0.92f, 0.78f, 0.9f);
        label.alignment = TextAnchor.UpperLeft;
        label.raycastTarget = false;
        label.text = "HP -- / --\nradius --";

        RectTransform textRt = label.rectTransform;
        textRt.anchorMin = new Vector2(0f, 1f);
        textRt.anchorMax = new Vector2(0f, 1f);
        textRt.pivot = new Vector2(0f, 1f);
        textRt.anchoredPosition = new Vector2(20f, -20f);
        textRt.sizeDelta = new Vector2(400f, 130f);
    }
}
