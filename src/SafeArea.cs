using UnityEngine;

// Phone safe-area for a root Canvas. Put it on a canvas's CHILD "Safe" RectTransform and author the UI under
// it; the canvas itself stays full-screen so the dim/background still bleeds to the edges. The child is
// re-anchored into Screen.safeArea (whenever it changes — notch, rotation). Runs in edit mode too.
[RequireComponent(typeof(RectTransform))]
[DisallowMultipleComponent]
[ExecuteAlways]
public class SafeArea : MonoBehaviour
{
    RectTransform rt;
    Rect lastSafe; int lastW, lastH;

    /// <summary>
    /// Zeroing the last size forces Update to keep calling Apply until one call succeeds.
    /// </summary>
    void OnEnable() { rt = (RectTransform)transform; lastW = lastH = 0; Apply(); }
    void Update() { if (Screen.safeArea != lastSafe || Screen.width != lastW || Screen.height != lastH) Apply(); }

    void Apply()
    {
        if (rt == null) rt = (RectTransform)transform;
        int w = Screen.width, h = Screen.height;
        // A zero size would divide by zero in the normalisation below.
        if (w <= 0 || h <= 0) return;
        var safe = Screen.safeArea;       // pixels, bottom-left origin
        var min = safe.position; var max = safe.position + safe.size;
        // For example, a 1080×2340 screen with the safe top at 2250 gives an anchorMax.y of about
        // 0.96.
        min.x /= w; min.y /= h; max.x /= w; max.y /= h;   // normalise to 0..1 anchors
        if (min.x < 0 || min.y < 0 || max.x > 1 || max.y > 1) return;   // edit-mode garbage — keep the last good rect
        if (max.x <= min.x || max.y <= min.y) return;                   // a safe rect that gives the content no room
        rt.anchorMin = min; rt.anchorMax = max;
        // Zero offsets make the rect match the anchors exactly.
        rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
        // Recorded only on success, so a rejected rect is retried on the next Update.
        lastSafe = safe; lastW = w; lastH = h;
    }
}
