// Stand-in for Unity's Light: holds type, colour, range, intensity, spot angles and shadow mode.
namespace UnityEngine
{
    /// <summary>
    /// Unity also has Directional = 1 and area light types; only these two exist here.
    /// </summary>
    public enum LightType { Spot = 0, Point = 2 }
    public enum LightShadows { None = 0 }
    public enum LightRenderMode { Auto = 0 }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
        public float intensity { get; set; } = 1f;
        public float spotAngle { get; set; } = 30f;
        public float innerSpotAngle { get; set; } = 21.8f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public LightRenderMode renderMode { get; set; } = LightRenderMode.Auto;
    }
}
