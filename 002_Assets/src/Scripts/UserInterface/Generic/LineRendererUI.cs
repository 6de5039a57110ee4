using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Generic
{
	// A UI graphic drawing line segments (walls, doors, grids, outlines) as quads of their thickness.
	public class LineRendererUI : MaskableGraphic
	{
		// Which side of a line, seen from its start to its end, its thickness lies on
		public enum ThicknessDirection
		{
			Right,
			Left,
			Center
		}

		public struct Line
		{
			public Vector2 start;
			public Vector2 end;
			public float thickness;

			public Line(Vector2 start, Vector2 end, float thickness)
			{
				this.start = start;
				this.end = end;
				this.thickness = thickness;
			}
		}

		public ThicknessDirection thicknessDirection = ThicknessDirection.Center;
		// The thickness stays the same on screen whatever the zoom
		public bool constantThickness = false;
		// Moves every line along its normal
		public float normalOffset = 0f;

		private Line[] m_Lines = new Line[0];
		private Rect m_Bounds;
		private Vector2? m_CustomOffset;

		// Replaces the offset that centres the lines' bounds on the graphic
		public Vector2 customOffset
		{
			set
			{
				m_CustomOffset = value;
				SetVerticesDirty();
			}
		}

		public void Initialize(Line[] lines)
		{
			m_Lines = lines;
			m_Bounds = GetBounds(lines);
			SetVerticesDirty();
		}

		// The closed outline through the vertices
		public void Initialize(Vector2[] vertices, float thickness = 1f)
		{
			Line[] lines = new Line[vertices.Length];
			for (int i = 0; i < vertices.Length; i++)
			{
				lines[i] = new Line(vertices[i], vertices[(i + 1) % vertices.Length], thickness);
			}
			Initialize(lines);
		}

		// Centres these bounds instead of the lines' own (e.g. doors drawn over their facility's outline)
		public void SetBounds(Rect bounds)
		{
			m_Bounds = bounds;
			SetVerticesDirty();
		}

		private static Rect GetBounds(Line[] lines)
		{
			if (lines.Length == 0)
			{
				return new Rect();
			}
			Vector2 min = lines[0].start;
			Vector2 max = lines[0].start;
			foreach (Line line in lines)
			{
				foreach (Vector2 point in new[] { line.start, line.end })
				{
					min = new Vector2(Mathf.Min(min.x, point.x), Mathf.Min(min.y, point.y));
					max = new Vector2(Mathf.Max(max.x, point.x), Mathf.Max(max.y, point.y));
				}
			}
			return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
		}

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
			Vector2 offset = m_CustomOffset ?? -m_Bounds.center;
			float side = thicknessDirection == ThicknessDirection.Right ? -1f : thicknessDirection == ThicknessDirection.Left ? 1f : 0f;
			foreach (Line line in m_Lines)
			{
				Vector2 direction = (line.end - line.start).normalized;
				Vector2 normal = new Vector2(-direction.y, direction.x);
				Vector2 outer = normal * (normalOffset + line.thickness * (side + 1f) / 2f);
				Vector2 inner = normal * (normalOffset + line.thickness * (side - 1f) / 2f);
				int first = vh.currentVertCount;
				vh.AddVert(line.start + inner + offset, color, Vector2.zero);
				vh.AddVert(line.start + outer + offset, color, Vector2.up);
				vh.AddVert(line.end + outer + offset, color, Vector2.one);
				vh.AddVert(line.end + inner + offset, color, Vector2.right);
				vh.AddTriangle(first, first + 1, first + 2);
				vh.AddTriangle(first + 2, first + 3, first);
			}
		}
	}
}
