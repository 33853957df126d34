/*
 * Compares, remaps and summarizes Rhino points. The distance helpers build on DistsBetweenPts,
 * which measures only between neighbours in the given order, so their minimum and maximum refer to
 * consecutive gaps, not all pairs.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiveMex.Geometry
{
    public class Utils_Point3d
    {
        /// <summary>
        /// Checks X and Y separately against tol and ignores Z, so the test is a square. With tol
        /// 1, points (0,0) and (1,1) count as close although they are about 1.41 apart.
        /// </summary>
        public static bool ArePointsClose2d(Point3d pt0, Point3d pt1, double tol)
        {
            if (Math.Abs(pt0.X - pt1.X) > tol)
                return false;
            if (Math.Abs(pt0.Y - pt1.Y) > tol)
                return false;
            return true;
        }

        /// <summary>
        /// The returned point holds plane coordinates: X and Y within the plane, Z along its
        /// normal.
        /// </summary>
        public static Point3d RemapToPlane(Point3d point, Plane plane)
        {
            Point3d PlanePt;
            plane.RemapToPlaneSpace(point, out PlanePt);
            return PlanePt;
        }
        #region Points
        public static Point3d AveragePoints(IEnumerable<Point3d> Points)
        {
            Point3d value = Point3d.Origin;
            foreach (Point3d item in Points)
            {
                value += item;
            }
            return value / Points.Count();
        }

        /// <summary>
        /// Gives one distance per consecutive pair: n minus 1 values for n points, and none for
        /// fewer than two.
        /// </summary>
        public static List<double> DistsBetweenPts(IEnumerable<Point3d> Points)
        {
            var output = new List<double>();
            for (int i = 0, count = Points.Count() - 1; i < count; i++)
            {
                var Dist = Points.ElementAt(i).DistanceTo(Points.ElementAt(i + 1));
                output.Add(Dist);
            }
            return output;
        }
        public static List<double> SortedDistsBetweenPts(IEnumerable<Point3d> Points)
        {
            var output = DistsBetweenPts(Points);
            output.Sort();
            return output;

        }
        /// <summary>
        /// Needs at least two points. With fewer, the distance list is empty and First or Last
        /// throws.
        /// </summary>
        public static double MinOrMaxDistBetweenPts(IEnumerable<Point3d> Points, bool getMin)
        {
            var sortedDists = SortedDistsBetweenPts(Points);
            if (getMin)
                return sortedDists.First();
            else
                return sortedDists.Last();
        }
        public static void MinOrMaxDistBetweenPts(IEnumerable<Point3d> Points, out double minDist, out double maxDist)
        {
            var sortedDists = SortedDistsBetweenPts(Points);
            minDist = sortedDists.First();
            maxDist = sortedDists.Last();
        }
        public static bool ClosestPtFromMultiple(IEnumerable<Point3d> Pts, Point3d checkPt, out Point3d closestPt)
        {
            closestPt = Point3d.Unset;
            if (Pts.Any() == false)
            {
                return false;
            }
            double closestDist = double.PositiveInfinity;
            foreach (var eachPt in Pts)
            {
                double Dist = eachPt.DistanceTo(checkPt);
                // The strict comparison keeps the first of several equally distant points. An
                // empty input returns false with Point3d.Unset.
                if (Dist < closestDist)
                {
                    closestDist = Dist;
                    closestPt = eachPt;
                }
            }
            return true;
        }
        #endregion
    }
}
