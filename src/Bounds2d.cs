/*
 * Represents a box in plan by its two diagonals and tests whether a line, treated as a ray from
 * its From point, crosses either of them. Each test reads both diagonals, so lines must hold two
 * entries as the Bounds constructor sets; a default Bounds2d has lines null.
 */
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace MiveMex
{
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
            double diagonalParam, rayParam;
            // With finiteSegments false both lines are taken as infinite and the out values are
            // the parameters of their closest points; a nonzero tol makes the call true only when
            // those points lie within tol.
            var hit0 = Intersection.LineLine(bounds.lines[0], line, out diagonalParam, out rayParam, tol, false);
            // The hit must lie on the diagonal segment and at or past the start of the ray.
            bool isOnDiagonal = 0 <= diagonalParam && diagonalParam <= 1;
            bool isOnRay = rayParam >= 0;

            if (hit0 && isOnRay && isOnDiagonal)
            {
                return true;
            }

            var hit1 = Intersection.LineLine(bounds.lines[1], line, out diagonalParam, out rayParam, tol, false);
            isOnDiagonal = 0 <= diagonalParam && diagonalParam <= 1;
            isOnRay = rayParam >= 0;
            return hit1 && isOnRay && isOnDiagonal;
        }

        //Intersection in negative both lines
        public static bool DoesIntersectWithRay_Negative(Bounds2d bounds, Line line, double tol)
        {
            double diagonalParam, rayParam;
            var hit0 = Intersection.LineLine(bounds.lines[0], line, out diagonalParam, out rayParam, tol, false);
            bool isOnDiagonal = 0 <= diagonalParam && diagonalParam <= 1;
            // Here the hit must be at or behind From, on the backward extension of the line.
            bool isOnRay = rayParam <= 0;

            if (hit0 && isOnRay && isOnDiagonal)
            {
                return true;
            }

            var hit1 = Intersection.LineLine(bounds.lines[1], line, out diagonalParam, out rayParam, tol, false);
            isOnDiagonal = 0 <= diagonalParam && diagonalParam <= 1;
            isOnRay = rayParam <= 0;
            return hit1 && isOnRay && isOnDiagonal;
        }
    }
}
