// Stand-in for Unity's Canvas and CanvasScaler: value holders. A root canvas's RectTransform
// spans the screen (see RectTransform.rect); nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }

        /// <summary>Layout is computed on demand here, so there is nothing to flush.</summary>
        public static void ForceUpdateCanvases() { }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UnityEngine.EventSystems.UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0 }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
    }
}
