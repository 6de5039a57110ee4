// Stand-in for the ClipperLib names of Angus Johnson's Clipper 6 library (polygon offsetting) that
// Data.Json.UserEntity uses; the work is handed on to the Clipper2 package (Clipper2Lib).
using System.Collections.Generic;

namespace ClipperLib
{
    public struct IntPoint
    {
        public long X;
        public long Y;

        public IntPoint(double x, double y)
        {
            X = (long)x;
            Y = (long)y;
        }
    }

    /// <summary>
    /// Clipper 6 also has square and miter joins and open or line ends.
    /// </summary>
    public enum JoinType
    {
        jtRound = Clipper2Lib.JoinType.Round
    }

    public enum EndType
    {
        etClosedPolygon = Clipper2Lib.EndType.Polygon
    }

    public class ClipperOffset
    {
        // Clipper 6's defaults: miter limit 2, arc tolerance 0.25.
        private readonly Clipper2Lib.ClipperOffset m_Offset = new Clipper2Lib.ClipperOffset(2.0, 0.25);

        public void AddPath(List<IntPoint> path, JoinType joinType, EndType endType)
        {
            var path64 = new Clipper2Lib.Path64(path.Count);
            foreach (var point in path)
                path64.Add(new Clipper2Lib.Point64(point.X, point.Y));
            m_Offset.AddPath(path64, (Clipper2Lib.JoinType)joinType, (Clipper2Lib.EndType)endType);
        }

        public void Execute(ref List<List<IntPoint>> solution, double delta)
        {
            var paths64 = new Clipper2Lib.Paths64();
            m_Offset.Execute(delta, paths64);
            solution.Clear();
            foreach (var path64 in paths64)
            {
                var path = new List<IntPoint>(path64.Count);
                foreach (var point in path64)
                    path.Add(new IntPoint { X = point.X, Y = point.Y });
                solution.Add(path);
            }
        }
    }
}
