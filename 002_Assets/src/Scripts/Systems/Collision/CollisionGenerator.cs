using System;
using System.Collections.Generic;
using UnityEngine;

namespace Systems.Collision
{
	// Collision outline of a top-view image: for each column (x, along the body) the lowest and highest pixel
	// of the shape, joined into one polygon and simplified. Coordinates from the bottom left corner, the image
	// spanning 0 to scale.
	public static class CollisionGenerator
	{
		// Points closer than this (in pixels) to the simplified outline are dropped.
		private const float k_Tolerance = 1f;

		public static Vector2[] GetEdges(Texture2D texture, Vector2 scale, EdgeDetection edgeDetection)
		{
			if (texture == null)
			{
				return new Vector2[0];
			}

			int width = texture.width;
			int height = texture.height;
			Color[] pixels = texture.GetPixels(0, 0, width, height);

			var bottom = new List<Vector2>();
			var top = new List<Vector2>();
			for (int x = 0; x < width; ++x)
			{
				int minY = -1;
				int maxY = -1;
				for (int y = 0; y < height; ++y)
				{
					if (IsSolid(pixels[y * width + x], edgeDetection))
					{
						if (minY < 0)
						{
							minY = y;
						}
						maxY = y;
					}
				}

				if (minY < 0)
				{
					continue;
				}

				bottom.Add(new Vector2(x, minY));
				bottom.Add(new Vector2(x + 1, minY));
				top.Add(new Vector2(x, maxY + 1));
				top.Add(new Vector2(x + 1, maxY + 1));
			}

			top.Reverse();
			bottom.AddRange(top);
			List<Vector2> outline = Simplify(bottom);

			var edges = new Vector2[outline.Count];
			for (int i = 0; i < edges.Length; ++i)
			{
				edges[i] = new Vector2(outline[i].x / width * scale.x, outline[i].y / height * scale.y);
			}
			return edges;
		}

		private static bool IsSolid(Color pixel, EdgeDetection edgeDetection)
		{
			if (edgeDetection == EdgeDetection.Luminance)
			{
				return 0.299f * pixel.r + 0.587f * pixel.g + 0.114f * pixel.b < 0.9f;
			}
			return pixel.a >= 0.5f;
		}

		// Douglas-Peucker over the closed outline, split at its first point and the point farthest from it.
		private static List<Vector2> Simplify(List<Vector2> points)
		{
			if (points.Count < 4)
			{
				return points;
			}

			int far = 0;
			for (int i = 1; i < points.Count; ++i)
			{
				if (Vector2.Distance(points[0], points[i]) > Vector2.Distance(points[0], points[far]))
				{
					far = i;
				}
			}

			var keep = new bool[points.Count];
			keep[0] = keep[far] = true;
			MarkKept(points, 0, far, keep);
			MarkKept(points, far, points.Count, keep);

			var simplified = new List<Vector2>();
			for (int i = 0; i < points.Count; ++i)
			{
				if (keep[i])
				{
					simplified.Add(points[i]);
				}
			}
			return simplified;
		}

		// Keeps the point between first and last (index last wraps to the start) farthest from their line, if
		// it is farther than the tolerance, and goes on with both halves.
		private static void MarkKept(List<Vector2> points, int first, int last, bool[] keep)
		{
			Vector2 a = points[first];
			Vector2 b = points[last % points.Count];
			int farthest = -1;
			float farthestDistance = k_Tolerance;
			for (int i = first + 1; i < last; ++i)
			{
				float distance = DistanceToLine(points[i], a, b);
				if (distance > farthestDistance)
				{
					farthest = i;
					farthestDistance = distance;
				}
			}

			if (farthest < 0)
			{
				return;
			}

			keep[farthest] = true;
			MarkKept(points, first, farthest, keep);
			MarkKept(points, farthest, last, keep);
		}

		private static float DistanceToLine(Vector2 point, Vector2 a, Vector2 b)
		{
			Vector2 direction = b - a;
			float length = direction.magnitude;
			if (length < float.Epsilon)
			{
				return Vector2.Distance(point, a);
			}
			return Math.Abs(direction.x * (point.y - a.y) - direction.y * (point.x - a.x)) / length;
		}
	}
}
