// Stand-in of the Unity engine: UnityEngine.Screen, a fixed 1920x1080 screen.
namespace UnityEngine
{
    public sealed class Screen
    {
        /// <summary>
        /// Always 1920, unlike Unity, where it is the current window's width in pixels.
        /// </summary>
        public static int width => 1920;

        public static int height => 1080;
    }
}
