// Stand-in of the Unity engine: UnityEngine.Texture2D, an image held as pixels in memory.
// Rows go from the bottom up, as in Unity.
namespace UnityEngine
{
    public sealed class Texture2D : Texture
    {
        internal Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
        }

        internal void Resize(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color32[width * height];
            for (int i = 0; i < m_Pixels.Length; i++)
                m_Pixels[i] = new Color32(205, 205, 205, 205);
        }

        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, m_Width - 1);
            y = Mathf.Clamp(y, 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }

        /// <summary>The pixels of a block, row by row from its bottom.</summary>
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                for (int col = 0; col < blockWidth; col++)
                    block[row * blockWidth + col] = m_Pixels[(y + row) * m_Width + x + col];
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < m_Pixels.Length && i < colors.Length; i++)
                m_Pixels[i] = colors[i];
        }

        /// <summary>Uploads to the GPU in Unity; the pixels here are already in place.</summary>
        public void Apply() { }
    }
}
