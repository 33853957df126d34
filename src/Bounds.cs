/*
 * Holds an axis-aligned box as its min, max and mid corners plus its diagonal length, built from a
 * point set, a RhinoCommon BoundingBox or two corners. Every constructor sets isInitialized, while
 * a default(Bounds) leaves it false. Union widens the box in X and Y only. The intersect tests
 * compare only X and Y, and touching edges count as contact. The IBounds overloads read each
 * object's Bounds once and work on that copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;

namespace MiveMex
{
    public struct Bounds
    {
        /// <summary>
        /// A zero-size box at the origin, made through the two-point constructor, so its
        /// isInitialized is true; the overlap test hands it back through its out value when it
        /// returns false.
        /// </summary>
        public static Bounds Empty = new Bounds(Point3d.Origin, Point3d.Origin);
        public Point3d min;
        public Point3d mid;
        public Point3d max;

        public double diagonal;

        public bool isInitialized;

        /// <summary>
        /// Sorts each coordinate on its own, so min and max take per-axis extremes and need not be
        /// input points: (0,5,0) and (3,1,2) give min (0,1,0), max (3,5,2) and mid (1.5,3,1). An
        /// empty sequence makes First throw.
        /// </summary>
        public Bounds(IEnumerable<Point3d> pts)
        {
            var xs = from x in pts select x.X;
            var ys = from x in pts select x.Y;
            var zs = from x in pts select x.Z;
            double[] xsArr = xs.OrderBy(x => x).ToArray();
            double[] ysArr = ys.OrderBy(x => x).ToArray();
            double[] zsArr = zs.OrderBy(x => x).ToArray();

            min = new Point3d(xsArr.First(), ysArr.First(), zsArr.First());
            max = new Point3d(xsArr.Last(), ysArr.Last(), zsArr.Last());
            mid = (min + max) / 2;
            diagonal = (new Vector3d(min - max)).Length;

            isInitialized = true;
        }

        public Bounds(BoundingBox bdBox)
        {
            min = bdBox.Min;
            max = bdBox.Max;

            mid = bdBox.Center;

            diagonal = (new Vector3d(min - max)).Length;

            isInitialized = true;
        }

        /// <summary>
        /// Orders each axis separately, so the two points may be any opposite corners given in any
        /// order.
        /// </summary>
        public Bounds(Point3d pt1, Point3d pt2)
        {

            var xMin = Math.Min(pt1.X, pt2.X);
            var yMin = Math.Min(pt1.Y, pt2.Y);
            var zMin = Math.Min(pt1.Z, pt2.Z);
            
            var xMax = Math.Max(pt1.X, pt2.X);
            var yMax = Math.Max(pt1.Y, pt2.Y);
            var zMax = Math.Max(pt1.Z, pt2.Z);

            min = new Point3d(xMin, yMin, zMin);
            max = new Point3d(xMax, yMax, zMax);
            mid = (min + max) / 2;
            diagonal = (new Vector3d(min - max)).Length;

            isInitialized = true;
        }

        /// <summary>
        /// Only X and Y are widened; min.Z and max.Z keep this box's values, and mid and diagonal
        /// are then recomputed from the new corners.
        /// </summary>
        public void Union(Bounds bounds)
        {
            if (min.X > bounds.min.X)
            {
                min.X = bounds.min.X;
            }

            if(min.Y > bounds.min.Y)
            {
                min.Y = bounds.min.Y;
            }

            if (max.X < bounds.max.X)
            {
                max.X = bounds.max.X;
            }

            if (max.Y < bounds.max.Y)
            {
                max.Y = bounds.max.Y;
            }

            mid = (min + max) / 2;

            diagonal = min.DistanceTo(max);
        }


        public bool IsPointInside(Point3d pt)
        {
            return IsPointInside(this, pt);
        }
        /// <summary>
        /// Limits are inclusive on all three axes, so a point lying on a face counts as inside.
        /// </summary>
        public static bool IsPointInside(Bounds bounds, Point3d pt)
        {
            if (pt.X < bounds.min.X || pt.X > bounds.max.X)
            {
                return false;
            }

            if (pt.Y < bounds.min.Y || pt.Y > bounds.max.Y)
            {
                return false;
            }

            if (pt.Z < bounds.min.Z || pt.Z > bounds.max.Z)
            {
                return false;
            }

            //else
            return true;
        }

        //Check boundary values only for x & y
        public static bool DoBoundsIntersect(IBounds iBounds, Bounds bounds)
        {
            Bounds iBoundBounds = iBounds.Bounds;
            if (iBoundBounds.max.X < bounds.min.X) { return false; }
            if (iBoundBounds.min.X > bounds.max.X) { return false; }
            if (iBoundBounds.max.Y < bounds.min.Y) { return false; }
            if (iBoundBounds.min.Y > bounds.max.Y) { return false; }

            //else
            return true;
        }


        /// <summary>
        /// Returns false, with Empty as the out value, when the X or Y ranges lie apart; Z is never
        /// tested.
        /// </summary>
        public static bool DoBoundsIntersect(IBounds iBounds0, IBounds iBounds1, out Bounds intersectionBounds)
        {
            intersectionBounds = Bounds.Empty;

            Bounds bound0 = iBounds0.Bounds;
            Bounds bound1 = iBounds1.Bounds;

            if (bound0.max.X < bound1.min.X) { return false; }
            if (bound0.min.X > bound1.max.X) { return false; }
            if (bound0.max.Y < bound1.min.Y) { return false; }
            if (bound0.min.Y > bound1.max.Y) { return false; }

            //else
            var selectedMinMax = new double[] { bound0.min.X, bound0.max.X, bound1.min.X, bound1.max.X };
            // Sorting the four ends of one axis and taking the second and third gives the shared
            // range when the ranges overlap: X ranges 0..4 and 2..6 sort to 0,2,4,6, so the
            // overlap is 2..4. Y and Z are handled the same way.
            var orderedMinMax = selectedMinMax.OrderBy(x => x);
            double xMinMax0 = orderedMinMax.ToArray()[1];
            double xMinMax1 = orderedMinMax.ToArray()[2];

            selectedMinMax = new double[] { bound0.min.Y, bound0.max.Y, bound1.min.Y, bound1.max.Y };
            orderedMinMax = selectedMinMax.OrderBy(x => x);
            double yMinMax0 = orderedMinMax.ToArray()[1];
            double yMinMax1 = orderedMinMax.ToArray()[2];

            selectedMinMax = new double[] { bound0.min.Z, bound0.max.Z, bound1.min.Z, bound1.max.Z };
            orderedMinMax = selectedMinMax.OrderBy(x => x);
            double zMinMax0 = orderedMinMax.ToArray()[1];
            double zMinMax1 = orderedMinMax.ToArray()[2];

            var intersectMin = new Point3d(xMinMax0, yMinMax0, zMinMax0);
            var intersectMax = new Point3d(xMinMax1, yMinMax1, zMinMax1);
            intersectionBounds = new Bounds(intersectMin, intersectMax);
            return true;
        }

    }
}
