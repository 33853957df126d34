/*
 * Measures the extents of geometry relative to a plane. GetAlignedBox merges geometry into one box
 * aligned to a plane. The GetAlignedIntervalsFromBox overloads turn such a box into ranges along
 * the plane's X, Y or normal direction, and GetAlignedIntervalToPlaneY reads the Y range straight
 * from geometry. Each range runs from the smallest to the largest value found over box corners. A
 * plane equal to WorldXY takes a shortcut through world-axis bounding boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Collections;
using Rhino.Geometry;

namespace MiveMex.Geometry
{
    public static class Utils_Box
    {
        public static Box GetAlignedBox(IEnumerable<GeometryBase> GeometryEnumerable, Plane plane)
        {
            // This is a value comparison, so a plane equal to WorldXY uses the world bounding
            // boxes, while any other plane, even one parallel with a different origin, takes the
            // oriented path.
            if (plane != Plane.WorldXY)
            {
                var geos = new List<GeometryBase>(GeometryEnumerable);

                // The first geometry seeds the box so the result keeps the given plane; the
                // sequence must hold at least one item or geos[0] throws.
                Box lBox;
                geos[0].GetBoundingBox(plane, out lBox);
                geos.RemoveAt(0);


                foreach (var g in geos)
                {
                    Box tBox;
                    g.GetBoundingBox(plane, out tBox);


                    // Growing by all eight corners of each oriented box makes lBox enclose that
                    // whole box.
                    foreach (var c in tBox.GetCorners())
                    {
                        lBox.Union(c);
                    }


                }


                return lBox;
            }
            else
            {
                var lBdBox = BoundingBox.Empty;

                foreach (var g in GeometryEnumerable)
                {
                    // Accurate boxes are used; unioning into BoundingBox.Empty leaves just the
                    // first box.
                    lBdBox.Union(g.GetBoundingBox(true));
                }


                return new Box(lBdBox);
            }

        }
        public static void GetAlignedIntervalsFromBox(Box box, Plane plane, bool ifX, out Interval domain)
        {
            var corners = box.GetCorners().ToList();

            var Values = new List<double>();


            foreach (var corner in corners)
            {
                double u;
                double v;
                // u and v are the corner's coordinates projected onto the plane, along its X and Y
                // axes.
                plane.ClosestParameter(corner, out u, out v);

                double value = ifX ? u : v;

                Values.Add(value);
            }

            // Sorting puts the minimum first and the maximum last, e.g. u values -2, 5, 1 give the
            // interval -2 to 5.
            Values.Sort();

            domain = new Interval(Values[0], Values.Last());

        }
        public static void GetAlignedIntervalsFromBox(Box box, Plane plane, out Interval domainZ)
        {
            var corners = box.GetCorners().ToList();

            var Values = new List<double>();


            corners.ForEach(x =>
            {
                // The distance is signed, so corners below the plane give negative values and the
                // interval spans the box's height relative to the plane.
                Values.Add(plane.DistanceTo(x));
            });

            Values.Sort();

            domainZ = new Interval(Values.First(), Values.Last());

        }
        public static void GetAlignedIntervalsFromBox(Box box, Plane plane, out Interval domainX, out Interval domainY)
        {
            var corners = box.GetCorners().ToList();

            var ValuesSortedX = new List<double>();
            var ValuesSortedY = new List<double>();

            foreach (var corner in corners)
            {
                double u;
                double v;
                plane.ClosestParameter(corner, out u, out v);

                ValuesSortedX.Add(u);
                ValuesSortedY.Add(v);
            }

            ValuesSortedX.Sort();
            ValuesSortedY.Sort();

            domainX = new Interval(ValuesSortedX[0], ValuesSortedX.Last());
            domainY = new Interval(ValuesSortedY[0], ValuesSortedY.Last());

        }

        public static Interval GetAlignedIntervalToPlaneY<T>(IEnumerable<T> GeometryEnumerable, Plane plane)
            where T : GeometryBase
        {
            if (plane != Plane.WorldXY)
            {
                // With YAxis as the normal and the same origin, each signed distance is the
                // coordinate along plane.YAxis, e.g. a point 3 units along YAxis from the origin
                // gives 3.
                var refPlane = new Plane(plane.Origin, plane.YAxis);

                var geos = new List<T>(GeometryEnumerable);

                var Dists = new List<double>();


                foreach (var g in geos)
                {
                    Box tBox;
                    g.GetBoundingBox(plane, out tBox);

                    var corners = tBox.GetCorners().ToList();

                    corners.ForEach(x =>
                    {
                        Dists.Add(refPlane.DistanceTo(x));
                    });
                }

                Dists.Sort();

                return new Interval(Dists[0], Dists.Last());
            }
            else
            {
                var lBdBox = BoundingBox.Empty;

                foreach (T t in GeometryEnumerable)
                {
                    lBdBox.Union(t.GetBoundingBox(true));
                }



                // Corner(minX, minY, minZ) and Corner(minX, maxY, minZ) give the world Y minimum
                // and maximum.
                return new Interval(lBdBox.Corner(true, true, true).Y, lBdBox.Corner(true, false, true).Y);
            }
        }
    }
}
