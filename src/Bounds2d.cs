using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace MiveMex
{
    /// <summary>
    /// Plan test shape made of the two diagonals of a box; a line that crosses the box must cross
    /// at least one diagonal.
    /// </summary>
    public struct Bounds2d
    {
        public Line[] lines;

        public Bounds2d(Bounds bounds)
        {
            lines = new Line[2];

            lines[0] = new Line(bounds.min, bounds.max);
            // The second diagonal keeps the box's Z values like the first.
            lines[1] = new Line(new Point3d(bounds.min.X, bounds.max.Y, bounds.min.Z), new Point3d(bounds.max.X, bounds.min.Y, bounds.max.Z));
        }

        //Intersection in both lines
        public static bool DoesIntersectWithRay(Bounds2d bounds, Line line, double tol)
        {
            double lineParam, lineParam0;
            var hit0 = Intersection.LineLine(bounds.lines[0], line, out lineParam, out lineParam0, tol, false);
            // lineParam is on the diagonal and must lie on its segment; lineParam0 is on the ray
            // and must be at or past its start.
            bool isOnLine1 = 0 <= lineParam && lineParam <= 1;
            bool isOnLine0 = lineParam0 >= 0;

            if (hit0 && isOnLine0 && isOnLine1)
            {
                return true;
            }

            var hit1 = Intersection.LineLine(bounds.lines[1], line, out lineParam, out lineParam0, tol, false);
            isOnLine1 = 0 <= lineParam && lineParam <= 1;
            isOnLine0 = lineParam0 >= 0;
            return hit1 && isOnLine0 && isOnLine1;
        }

        //Intersection in negative both lines
        public static bool DoesIntersectWithRay_Negative(Bounds2d bounds, Line line, double tol)
        {
            double lineParam, lineParam0;
            var hit0 = Intersection.LineLine(bounds.lines[0], line, out lineParam, out lineParam0, tol, false);
            bool isOnLine1 = 0 <= lineParam && lineParam <= 1;
            // Same test on the backward half of the ray: the hit must be at or before the line
            // start.
            bool isOnLine0 = lineParam0 <= 0;

            if (hit0 && isOnLine0 && isOnLine1)
            {
                return true;
            }

            var hit1 = Intersection.LineLine(bounds.lines[1], line, out lineParam, out lineParam0, tol, false);
            isOnLine1 = 0 <= lineParam && lineParam <= 1;
            isOnLine0 = lineParam0 <= 0;
            return hit1 && isOnLine0 && isOnLine1;
        }
    }
}
