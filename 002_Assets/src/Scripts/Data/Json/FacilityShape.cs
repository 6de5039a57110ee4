using UnityEngine;
using Utility;

namespace Data.Json
{
    // Shape template of a facility: one unit vector per wall segment, each segment as long as its dimension (feet).
    // The templates are the app's own (AppData); the picture of the dimensions is a blank placeholder.
    public class FacilityShape
    {
        public enum ShapeID
        {
            A,
            B,
            C,
            D
        }

        public ShapeID id { get; private set; }
        public Vector2[] vectors { get; private set; }
        public int[] triangles { get; private set; }
        public Vector2[] uvs { get; private set; }
        public bool isSymmetrical { get; private set; }
        public int userDimensionStartIndex { get; private set; }
        private float[] m_DefaultDimensions;
        private Sprite m_DimensionsSprite;

        public FacilityShape(ShapeID id, Vector2[] vectors, float[] defaultDimensions, int[] triangles, bool isSymmetrical, int userDimensionStartIndex)
        {
            this.id = id;
            this.vectors = vectors;
            this.triangles = triangles;
            this.isSymmetrical = isSymmetrical;
            this.userDimensionStartIndex = userDimensionStartIndex;
            m_DefaultDimensions = defaultDimensions;

            // Texture coordinates: the default outline in the unit square
            Vector2[] vertices = GetVertices(defaultDimensions);
            Rect bounds = MathUtility.GetBounds(vertices);
            uvs = new Vector2[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                uvs[i] = (vertices[i] - bounds.min) / bounds.size;
            }
        }

        public float[] GetDefaultDimensions()
        {
            return (float[])m_DefaultDimensions.Clone();
        }

        public float GetDefaultDimension(int index)
        {
            return m_DefaultDimensions[index];
        }

        // Segment i runs from vertex i to vertex i + 1; the outline is centred on the origin.
        public Vector2[] GetVertices(float[] dimensions)
        {
            Vector2[] vertices = new Vector2[vectors.Length];
            Vector2 point = Vector2.zero;
            for (int i = 0; i < vectors.Length; i++)
            {
                vertices[i] = point;
                point += vectors[i] * dimensions[i];
            }

            Rect bounds = MathUtility.GetBounds(vertices);
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] -= bounds.center;
            }
            return vertices;
        }

        public Sprite GetDimensionsSprite()
        {
            if (m_DimensionsSprite == null)
            {
                Texture2D texture = new Texture2D(1, 1);
                texture.SetPixels(new Color[] { Color.white });
                texture.Apply();
                m_DimensionsSprite = Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
            }
            return m_DimensionsSprite;
        }
    }
}
