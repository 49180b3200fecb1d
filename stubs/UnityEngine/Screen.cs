// Stand-in for Unity's Screen: a fixed portrait phone screen, 1080×1920, no notch.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
        public static Rect safeArea => new Rect(0f, 0f, width, height);
    }
}
