// Stand-in of the Unity engine: UnityEngine.ScreenCapture; nothing is drawn, so the capture is a blank screen.
namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static Texture2D CaptureScreenshotAsTexture()
        {
            // Every pixel is white, whatever the scene holds, unlike Unity, which captures the
            // rendered screen.
            Texture2D texture = new Texture2D(Screen.width, Screen.height);
            Color[] white = new Color[Screen.width * Screen.height];
            for (int i = 0; i < white.Length; i++)
                white[i] = Color.white;
            texture.SetPixels(white);
            return texture;
        }
    }
}
