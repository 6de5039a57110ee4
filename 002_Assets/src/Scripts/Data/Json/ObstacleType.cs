using System;
using UnityEngine;
using Utility;

namespace Data.Json
{
    // Shape template of an obstacle (app data): the outline runs along one unit vector per edge, each edge as
    // long as its dimension (feet). Its pictures are not part of the app data: blank placeholders stand for them.
    [Serializable]
    public class ObstacleType
    {
        public int id;
        public string name;
        public Vector2[] vectors;
        public int[] triangles;
        public Vector2[] uvs;
        public float[] defaultDimensions;
        public bool isSymmetrical;
        public int userDimensionStartIndex;
        public int autoConnectStartIndex;

        [SerializeField] private Vector2[] collisionVertices;

        [NonSerialized] private Texture2D m_Texture;
        [NonSerialized] private Sprite m_Sprite;

        public float[] GetDefaultDimensions()
        {
            float[] dimensions = new float[defaultDimensions.Length];
            Array.Copy(defaultDimensions, dimensions, dimensions.Length);
            return dimensions;
        }

        public float GetDefaultDimension(int index)
        {
            return defaultDimensions[index];
        }

        public Vector2[] GetVertices(float[] dimensions)
        {
            Vector2[] vertices = new Vector2[vectors.Length];
            Vector2 point = Vector2.zero;
            for (int i = 0; i < vectors.Length; i++)
            {
                vertices[i] = point;
                int dimIndex = (i - userDimensionStartIndex + dimensions.Length) % dimensions.Length;
                point += vectors[i] * dimensions[dimIndex];
            }

            // Centre the outline on the origin
            Rect bounds = MathUtility.GetBounds(vertices);
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] -= bounds.center;
            }
            return vertices;
        }

        public Vector2[] GetCollisionVertices(float[] dimensions)
        {
            Vector2[] vertices = GetVertices(dimensions);
            if (collisionVertices == null || collisionVertices.Length == 0)
            {
                return vertices;
            }

            // Stored collision vertices are in the unit range, origin at the centre: scale them to the outline
            Vector2 size = MathUtility.GetBounds(vertices).size;
            Vector2[] verts = new Vector2[collisionVertices.Length];
            for (int i = 0; i < verts.Length; i++)
            {
                verts[i] = collisionVertices[i] * size;
            }
            return verts;
        }

        public Texture GetTexture()
        {
            if (m_Texture == null)
            {
                m_Texture = new Texture2D(1, 1);
                m_Texture.SetPixels(new Color[] { Color.white });
                m_Texture.Apply();
            }
            return m_Texture;
        }

        public Texture GetDimensionsTexture()
        {
            return GetTexture();
        }

        public Sprite GetSprite()
        {
            if (m_Sprite == null)
            {
                m_Sprite = Sprite.Create((Texture2D)GetTexture(), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
            }
            return m_Sprite;
        }

        public Sprite GetDimensionsSprite()
        {
            return GetSprite();
        }
    }
}
