// Stand-in of the Unity engine: UnityEngine.Rect (floats) and RectInt (ints), x/y at the minimum corner.
namespace UnityEngine
{
    public struct Rect
    {
        float m_XMin;
        float m_YMin;
        float m_Width;
        float m_Height;

        public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }

        public float x { get => m_XMin; set => m_XMin = value; }
        public float y { get => m_YMin; set => m_YMin = value; }
        public float width { get => m_Width; set => m_Width = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public float xMin { get => m_XMin; set { float oldMax = xMax; m_XMin = value; m_Width = oldMax - m_XMin; } }
        public float yMin { get => m_YMin; set { float oldMax = yMax; m_YMin = value; m_Height = oldMax - m_YMin; } }
        public float xMax { get => m_XMin + m_Width; set => m_Width = value - m_XMin; }
        public float yMax { get => m_YMin + m_Height; set => m_Height = value - m_YMin; }

        public Vector2 size => new Vector2(m_Width, m_Height);

        public Vector2 center
        {
            get => new Vector2(m_XMin + m_Width / 2f, m_YMin + m_Height / 2f);
            set { m_XMin = value.x - m_Width / 2f; m_YMin = value.y - m_Height / 2f; }
        }

        public Vector2 min
        {
            get => new Vector2(xMin, yMin);
            set { xMin = value.x; yMin = value.y; }
        }

        public Vector2 max
        {
            get => new Vector2(xMax, yMax);
            set { xMax = value.x; yMax = value.y; }
        }

        public bool Overlaps(Rect other)
        {
            return other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
        }

        public override string ToString() => "(x:" + x.ToString("F2") + ", y:" + y.ToString("F2") + ", width:" + width.ToString("F2") + ", height:" + height.ToString("F2") + ")";
    }

    public struct RectInt
    {
        int m_XMin;
        int m_YMin;
        int m_Width;
        int m_Height;

        public int x { get => m_XMin; set => m_XMin = value; }
        public int y { get => m_YMin; set => m_YMin = value; }
        public int width { get => m_Width; set => m_Width = value; }
        public int height { get => m_Height; set => m_Height = value; }
        /// <summary>
        /// The min and max getters here return the stored corner and the corner plus the size as
        /// they are, so a negative width or height gives xMin above xMax. Unity's RectInt returns
        /// the smaller and the larger of the two edges.
        /// </summary>
        public int xMin { get => m_XMin; set { int oldMax = xMax; m_XMin = value; m_Width = oldMax - m_XMin; } }
        public int yMin { get => m_YMin; set { int oldMax = yMax; m_YMin = value; m_Height = oldMax - m_YMin; } }
        public int xMax { get => m_XMin + m_Width; set => m_Width = value - m_XMin; }
        public int yMax { get => m_YMin + m_Height; set => m_Height = value - m_YMin; }
    }
}
