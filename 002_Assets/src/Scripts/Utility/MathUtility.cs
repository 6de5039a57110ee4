using System;
using UnityEngine;

namespace Utility
{
	// Plane geometry of the facility floor plan (feet).
	public static class MathUtility
	{
		/// <summary>
		/// Clipper works on integer points: coordinates are multiplied by this on the way in and divided on the way out.
		/// </summary>
		public const float CLIPPER_SCALE = 1000f;

		/// <summary>
		/// Where the line through p1 and p2 meets the line through p3 and p4; false if they are parallel.
		/// </summary>
		public static bool LinesIntersect(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, out Vector2 intersection)
		{
			Vector2 d1 = p2 - p1;
			Vector2 d2 = p4 - p3;
			float denominator = Cross(d1, d2);
			if (Math.Abs(denominator) < float.Epsilon)
			{
				intersection = Vector2.zero;
				return false;
			}

			float t = Cross(p3 - p1, d2) / denominator;
			intersection = p1 + d1 * t;
			return true;
		}

		/// <summary>
		/// Where the segment p1-p2 meets the segment p3-p4; false if they don't meet (or are parallel).
		/// </summary>
		public static bool LineSegmentsIntersect(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, out Vector2 intersection)
		{
			Vector2 d1 = p2 - p1;
			Vector2 d2 = p4 - p3;
			intersection = Vector2.zero;
			float denominator = Cross(d1, d2);
			if (Math.Abs(denominator) < float.Epsilon)
			{
				return false;
			}

			float t = Cross(p3 - p1, d2) / denominator;
			float u = Cross(p3 - p1, d1) / denominator;
			if (t < 0f || t > 1f || u < 0f || u > 1f)
			{
				return false;
			}

			intersection = p1 + d1 * t;
			return true;
		}

		/// <summary>
		/// True if any part of the segment lies in the rectangle.
		/// </summary>
		public static bool LineSegmentToRectIntersect(Vector2 start, Vector2 end, Rect rect)
		{
			if (Contains(rect, start) || Contains(rect, end))
			{
				return true;
			}

			Vector2 bottomLeft = new Vector2(rect.xMin, rect.yMin);
			Vector2 topLeft = new Vector2(rect.xMin, rect.yMax);
			Vector2 topRight = new Vector2(rect.xMax, rect.yMax);
			Vector2 bottomRight = new Vector2(rect.xMax, rect.yMin);
			Vector2 point;
			return LineSegmentsIntersect(start, end, bottomLeft, topLeft, out point)
				|| LineSegmentsIntersect(start, end, topLeft, topRight, out point)
				|| LineSegmentsIntersect(start, end, topRight, bottomRight, out point)
				|| LineSegmentsIntersect(start, end, bottomRight, bottomLeft, out point);
		}

		/// <summary>
		/// The distance between the segments a1-a2 and b1-b2, and the points of each that are closest to the other.
		/// </summary>
		public static float GetClosestPointsBetweenSegments(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, out Vector2 closestA, out Vector2 closestB)
		{
			Vector2 intersection;
			if (LineSegmentsIntersect(a1, a2, b1, b2, out intersection))
			{
				closestA = intersection;
				closestB = intersection;
				return 0f;
			}

			// Segments that don't cross are closest at an end point of one of them.
			closestA = a1;
			closestB = GetClosestPointOnSegment(a1, b1, b2);
			float distance = Vector2.Distance(closestA, closestB);

			Vector2 onB = GetClosestPointOnSegment(a2, b1, b2);
			if (Vector2.Distance(a2, onB) < distance)
			{
				closestA = a2;
				closestB = onB;
				distance = Vector2.Distance(a2, onB);
			}

			Vector2 onA = GetClosestPointOnSegment(b1, a1, a2);
			if (Vector2.Distance(onA, b1) < distance)
			{
				closestA = onA;
				closestB = b1;
				distance = Vector2.Distance(onA, b1);
			}

			onA = GetClosestPointOnSegment(b2, a1, a2);
			if (Vector2.Distance(onA, b2) < distance)
			{
				closestA = onA;
				closestB = b2;
				distance = Vector2.Distance(onA, b2);
			}

			return distance;
		}

		public static float GetClosestDistanceToSegment(Vector2 point, Vector2 start, Vector2 end)
		{
			return Vector2.Distance(point, GetClosestPointOnSegment(point, start, end));
		}

		/// <summary>
		/// The area of a polygon given as a triangle list over its vertices.
		/// </summary>
		public static float GetAreaFromPolygon(Vector2[] vertices, int[] triangles)
		{
			float area = 0f;
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				Vector2 a = vertices[triangles[i]];
				Vector2 b = vertices[triangles[i + 1]];
				Vector2 c = vertices[triangles[i + 2]];
				area += Math.Abs(Cross(b - a, c - a)) * 0.5f;
			}
			return area;
		}

		/// <summary>
		/// The smallest rectangle holding all the vertices.
		/// </summary>
		public static Rect GetBounds(Vector2[] vertices)
		{
			Vector2 min = vertices[0], max = vertices[0];
			for (int i = 1; i < vertices.Length; i++)
			{
				min = new Vector2(Mathf.Min(min.x, vertices[i].x), Mathf.Min(min.y, vertices[i].y));
				max = new Vector2(Mathf.Max(max.x, vertices[i].x), Mathf.Max(max.y, vertices[i].y));
			}
			return new Rect() { min = min, max = max };
		}

		private static Vector2 GetClosestPointOnSegment(Vector2 point, Vector2 start, Vector2 end)
		{
			Vector2 direction = end - start;
			float lengthSquared = direction.x * direction.x + direction.y * direction.y;
			if (lengthSquared < float.Epsilon)
			{
				return start;
			}

			Vector2 toPoint = point - start;
			float t = (toPoint.x * direction.x + toPoint.y * direction.y) / lengthSquared;
			return start + direction * Math.Max(0f, Math.Min(1f, t));
		}

		private static bool Contains(Rect rect, Vector2 point)
		{
			return point.x >= rect.xMin && point.x <= rect.xMax && point.y >= rect.yMin && point.y <= rect.yMax;
		}

		private static float Cross(Vector2 a, Vector2 b)
		{
			return a.x * b.y - a.y * b.x;
		}
	}
}
