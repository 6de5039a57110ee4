using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Generic
{
	// A UI graphic filling a polygon (an entity's shape, a facility's floor) given as vertices and triangles,
	// textured through its uvs and tinted with its colour.
	public class PolygonRenderer : MaskableGraphic
	{
		private Vector2[] m_Vertices = new Vector2[0];
		private int[] m_Triangles = new int[0];
		private Vector2[] m_UVs = new Vector2[0];
		private Texture m_Texture;
		private Vector2 m_Offset;
		private Vector2? m_CustomOffset;

		// Where the vertices are moved to be drawn: the centre of their bounds on the graphic's pivot,
		// unless a custom offset was given
		public Vector2 offset
		{
			get { return m_CustomOffset ?? m_Offset; }
		}

		// The texture given to Initialize, else the graphic's own (white)
		public override Texture mainTexture
		{
			get { return m_Texture != null ? m_Texture : base.mainTexture; }
		}

		/// <summary>
		/// The setter is write-only. Marking the vertices dirty makes the new offset apply at the
		/// next mesh rebuild.
		/// </summary>
		public Vector2 customOffset
		{
			set
			{
				m_CustomOffset = value;
				SetVerticesDirty();
			}
		}

		public void Initialize(Vector2[] vertices, int[] triangles, Vector2[] uvs, Texture texture = null)
		{
			m_Vertices = vertices;
			m_Triangles = triangles;
			m_UVs = uvs;
			m_Texture = texture;

			// With no vertices, min and max stay zero, so the offset is zero.
			Vector2 min = vertices.Length > 0 ? vertices[0] : Vector2.zero;
			Vector2 max = min;
			foreach (Vector2 vertex in vertices)
			{
				min = new Vector2(Mathf.Min(min.x, vertex.x), Mathf.Min(min.y, vertex.y));
				max = new Vector2(Mathf.Max(max.x, vertex.x), Mathf.Max(max.y, vertex.y));
			}
			// Vertices spanning x 10..30 and y 0..20 give an offset of (-20, -10).
			m_Offset = -(min + max) / 2f;

			SetAllDirty();
		}

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
			for (int i = 0; i < m_Vertices.Length; i++)
			{
				// A vertex without a matching uv gets (0, 0).
				vh.AddVert(m_Vertices[i] + offset, color, i < m_UVs.Length ? m_UVs[i] : Vector2.zero);
			}
			// Trailing indices that do not form a full triple are ignored.
			for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
			{
				vh.AddTriangle(m_Triangles[i], m_Triangles[i + 1], m_Triangles[i + 2]);
			}
		}
	}
}
