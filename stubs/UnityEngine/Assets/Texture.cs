// Stand-in of the Unity engine: UnityEngine.Texture, the base of images.
namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public int width => m_Width;

        public int height => m_Height;

        public TextureWrapMode wrapMode { get; set; }
    }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    /// <summary>
    /// Only four of Unity's formats exist here.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
}
