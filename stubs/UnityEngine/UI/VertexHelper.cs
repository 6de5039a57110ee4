// Stand-in of the Unity engine: UnityEngine.UI.VertexHelper, the mesh a Graphic fills in OnPopulateMesh.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's VertexHelper, this stub only gathers vertices and indices and has no FillMesh
    /// or other way to build a Mesh.
    /// </summary>
    public class VertexHelper
    {
        private readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        private readonly List<int> m_Indices = new List<int>();

        public int currentVertCount => m_Vertices.Count;

        public void Clear()
        {
            m_Vertices.Clear();
            m_Indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            m_Vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0 });
        }

        public void AddVert(UIVertex v)
        {
            m_Vertices.Add(v);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        /// <summary>Adds four vertices and the two triangles of the quad they make.</summary>
        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int startIndex = currentVertCount;
            for (int i = 0; i < 4; i++)
                AddVert(verts[i]);
            AddTriangle(startIndex, startIndex + 1, startIndex + 2);
            AddTriangle(startIndex + 2, startIndex + 3, startIndex);
        }
    }
}
