/*
 * Turns a geometry's bounding box into one interval per axis, then tests, intersects or merges
 * intervals by reading their two endpoints by index. The tests assume each interval runs from its
 * smaller to its larger value, as the intervals GetDomain builds do.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace MiveMex.Geometry
{
      public static  class Utils_Domain
    {
        public static void GetDomain(GeometryBase geo, out Interval DomainX, out Interval DomainY, out Interval DomainZ)
        {
            BoundingBox bb = geo.GetBoundingBox(true);

            Point3d minCorner = bb.Corner(true, true, true);
            Point3d maxCorner = bb.Corner(false, false, false);

            DomainX = new Interval(minCorner.X, maxCorner.X);
            DomainY = new Interval(minCorner.Y, maxCorner.Y);
            DomainZ = new Interval(minCorner.Z, maxCorner.Z);

        }

        public static bool ParamWithinDomain (Interval domain, double param)
        {
            // Both ends are excluded: with domain 0 to 10, a param of 0 or 10 gives false and 5
            // gives true.
            if (domain[0] < param && domain[1] > param)
                return true;
            return false;
        }
        public static bool IntervalIntersects (this Interval interval0, Interval interval1)
        {
            bool first_BeginningAfter_SecondEnd = interval0[1] < interval1[0];
            bool second_BeginningAfter_FirstEnd = interval1[1] < interval0[0];
            // Touching ends count as intersecting, so 0 to 2 and 2 to 5 return true.
            return !(first_BeginningAfter_SecondEnd || second_BeginningAfter_FirstEnd);
        }
        public static bool IntervalIntersects(this Interval interval0, Interval interval1, out Interval interval)
        {
            // When the intervals do not meet, the caller receives this 0 to 1 value, so check the
            // return value before using it.
            interval = new Interval(0, 1);
            bool first_BeginningAfter_SecondEnd = interval0[1] < interval1[0];
            bool second_BeginningAfter_FirstEnd = interval1[1] < interval0[0];
            if (first_BeginningAfter_SecondEnd || second_BeginningAfter_FirstEnd)
                return false;

            List<double> allParams = new List<double> { interval0[0], interval0[1], interval1[0], interval1[1] };
            allParams.Sort();
            // The middle two of the four sorted ends bound the overlap: 0 to 5 and 3 to 8 sort to
            // 0, 3, 5, 8 and give 3 to 5.
            interval = new Interval(allParams[1], allParams[2]);
            return true;
        }
        public static Interval MergeDomains (Interval aInterval, Interval bInterval)
        {
            List<double> allParams = new List<double> { aInterval[0], aInterval[1], bInterval[0], bInterval[1] };
            allParams.Sort();
            // The result also spans any gap between the inputs: 0 to 1 and 5 to 6 give 0 to 6.
            return new Interval(allParams.First(), allParams.Last());
        }

    }

}
