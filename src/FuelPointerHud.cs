using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Pointers at the screen edge to every active fuel chest that is outside the camera's view.
// Each pin shows the chest marker at the edge, aimed at the chest. Distance is the flat XZ
// distance from the camera.
public class FuelPointerHud : MonoBehaviour
{
    [Header("Layout")]
    [Tooltip("Gap (reference px) kept between the marker's outer edge and the screen edge — its own size is already accounted for, so this is pure breathing room.")]
    [SerializeField]
    private float edgeMargin = 36f;

    [Tooltip("Keep the marker's top this far (reference px) below the top edge, so it doesn't ride under the HUD bars.")]
    [SerializeField]
    private float topInsetRef = 150f;

    // Pooled, one pin per active chest.
    private readonly List<PointerPinKit.Pin> pins = new List<PointerPinKit.Pin>(4);

    /// <summary>
    /// Scratch list reused every frame to avoid allocating.
    /// </summary>
    private readonly List<FuelContainer> targets = new List<FuelContainer>(4);

    private RunContext ctx;
    private Canvas canvas;

    public void Init(RunContext context)
    {
        ctx = context;
        canvas = ctx != null && ctx.Hud != null ? ctx.Hud.Canvas : null;
        if (canvas == null)
        {
            // No HUD canvas available: build our own.
            BuildFallbackCanvas();
        }
    }

    private void LateUpdate()
    {
        // With no context, fuel source, canvas or camera, every pin is hidden so none is left
        // frozen at a stale position.
        if (ctx == null || ctx.Fuel == null || canvas == null)
        {
            HideFrom(0);
            return;
        }

        Camera cam = Camera.main;
        if (cam == null)
        {
            HideFrom(0);
            return;
        }

        targets.Clear();
        IReadOnlyList<FuelContainer> active = ctx.Fuel.Active;
        for (int i = 0; i < active.Count; i++)
        {
            targets.Add(active[i]);
        }

        // The pool only ever grows, and pins beyond the current chest count are deactivated in the
        // loop below.
        EnsurePins(targets.Count);

        Vector2 screenCenter = new Vector2(Screen.width, Screen.height) * 0.5f;
        // This is the camera's position, not the hero's, so the distance is measured from the
        // camera on the XZ plane.
        Vector2 camFlat = new Vector2(cam.transform.position.x, cam.transform.position.z);

        for (int p = 0; p < pins.Count; p++)
        {
            if (p >= targets.Count)
            {
                pins[p].group.gameObject.SetActive(false);
                continue;
            }

            FuelContainer f = targets[p];
            Vector3 pos = f.WorldPos;
            Vector3 sp = cam.WorldToScreenPoint(pos);

            // "In the player's view": in front of the camera and inside the screen rect.
            bool behind = sp.z < 0f;
            // Points with negative z can still project inside the screen rect, so the behind test
            // must come first.
            bool inView = !behind
                && sp.x >= 0f && sp.x <= Screen.width
                && sp.y >= 0f && sp.y <= Screen.height;
            if (inView)
            {
                pins[p].group.gameObject.SetActive(false);
                continue;
            }

            // Direction from screen center toward the chest's screen position, mirrored when it
            // projects from behind the camera.
            Vector2 toChest = new Vector2(sp.x, sp.y) - screenCenter;
            if (behind)
            {
                // A point behind the camera projects mirrored through the centre, so the vector is
                // flipped to point the right way.
                toChest = -toChest;
            }
            if (toChest.sqrMagnitude < 0.0001f)
            {
                // A chest projecting exactly onto the centre would have no direction, so straight
                // up is used instead.
                toChest = Vector2.up;
            }

            float dist = Vector2.Distance(camFlat, new Vector2(pos.x, pos.z));

            PointerPinKit.Pin pin = pins[p];
            pin.group.gameObject.SetActive(true);
            pin.icon.sprite = PointerPinKit.ChestFor(f.PointerColor);
            pin.group.anchoredPosition = PointerPinKit.EdgePosition(
                canvas, toChest, dist, edgeMargin, topInsetRef);
            PointerPinKit.Aim(pin, toChest, dist);
        }
    }

    private void HideFrom(int index)
    {
        for (int i = index; i < pins.Count; i++)
        {
            pins[i].group.gameObject.SetActive(false);
        }
    }

    private void EnsurePins(int count)
    {
        while (pins.Count < count)
        {
            // Pins are parented to whichever canvas Init chose, so that canvas must exist before
            // the first call.
            PointerPinKit.Pin pin = PointerPinKit.Build(canvas.transform, $"FuelPin{pins.Count}");
            pin.group.gameObject.SetActive(false);
            pins.Add(pin);
        }
    }

    // Fallback when there is no HUD canvas: a minimal full-screen overlay on top.
    private void BuildFallbackCanvas()
    {
        GameObject canvasGo = new GameObject("FuelPointerCanvas", typeof(Canvas), typeof(CanvasScaler));
        canvasGo.transform.SetParent(transform, false);
        canvas = canvasGo.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Sort order 110 places the fallback above the debug overlay, which uses 90.
        canvas.sortingOrder = 110;
        CanvasScaler scaler = canvasGo.GetComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
    }
}
