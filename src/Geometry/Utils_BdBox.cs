using System;
using Rhino.Geometry;

namespace MiveMex.Geometry
{
    public static class Utils_BdBox
    {
        /// <summary>
        /// Tests overlap in plan only, using X and Y. Z is ignored. Comparisons are strict, so
        /// boxes that only touch along an edge fail the corner tests.
        /// </summary>
        public static bool BdBoxIntersectsXY_a3d(this BoundingBox bdBox0,
                                                BoundingBox bdBox1)
        {
            var Xin0 = bdBox0.Min.X > bdBox1.Min.X & bdBox0.Min.X < bdBox1.Max.X;
            var Yin0 = bdBox0.Min.Y > bdBox1.Min.Y & bdBox0.Min.Y < bdBox1.Max.Y;

            if (Xin0 && Yin0) return true;

            var Xin1 = bdBox0.Max.X > bdBox1.Min.X & bdBox0.Max.X < bdBox1.Max.X;
            var Yin1 = bdBox0.Max.Y > bdBox1.Min.Y & bdBox0.Max.Y < bdBox1.Max.Y;


            if (Xin1 && Yin1) return true;


            // Overlap on both plan axes catches one box enclosing the other and cross-shaped
            // overlaps, where neither Min nor Max corner falls strictly inside.
            var Xover = Xin0 || Xin1 || bdBox1.Min.X >= bdBox0.Min.X & bdBox1.Min.X < bdBox0.Max.X;
            if (Xover && (Yin0 || Yin1 || bdBox1.Min.Y >= bdBox0.Min.Y & bdBox1.Min.Y < bdBox0.Max.Y)) return true;


            return false;
        }


    }
}
