// Stands in for RhinoCommon's Curve members that Rhino3dm lacks (length, division, closest points, segments,
// extension, interpolation), GeometryBase.GeometryEquals and the AreaMassProperties class.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Intersect;

namespace Rhino.Geometry
{
    /// <summary>Arc-length, closest-point, segment and interpolation members of Curve.</summary>
    public static class CurveMath
    {
        extension(Curve curve)
        {
            public double GetLength() => new CurveShape(curve).Length;

            public double GetLength(double fractionalTolerance)
            {
                return new CurveShape(curve).Pieces.Sum(p => p.LengthTo(p.T1, Math.Max(fractionalTolerance, 1e-12)));
            }

            public bool LengthParameter(double segmentLength, out double t)
            {
                var shape = new CurveShape(curve);
                t = shape.ParamAtLength(segmentLength);
                return segmentLength >= 0 && segmentLength <= shape.Length * (1 + 1e-12);
            }

            public double[] DivideByCount(int segmentCount, bool includeEnds)
            {
                if (segmentCount < 1)
                {
                    return null;
                }
                var shape = new CurveShape(curve);
                var ts = new List<double>();
                if (includeEnds) ts.Add(shape.T0);
                for (int i = 1; i < segmentCount; i++) ts.Add(shape.ParamAtLength(shape.Length * i / segmentCount));
                if (includeEnds && !curve.IsClosed) ts.Add(shape.T1);
                return ts.ToArray();
            }

            public double[] DivideByLength(double segmentLength, bool includeEnds)
            {
                var shape = new CurveShape(curve);
                double total = shape.Length;
                if (segmentLength <= 0 || segmentLength > total * (1 + 1e-12))
                {
                    return null;
                }
                int n = (int)Math.Floor(total / segmentLength + 1e-9);
                var ts = new List<double>();
                if (includeEnds) ts.Add(shape.T0);
                for (int i = 1; i <= n; i++)
                {
                    bool end = Math.Abs(i * segmentLength - total) <= 1e-9 * total;
                    if (!end) ts.Add(shape.ParamAtLength(i * segmentLength));
                    else if (includeEnds && !curve.IsClosed) ts.Add(shape.T1);
                }
                return ts.ToArray();
            }

            public double[] DivideByLength(double segmentLength, bool includeEnds, out Point3d[] points)
            {
                double[] ts = curve.DivideByLength(segmentLength, includeEnds);
                points = ts?.Select(curve.PointAt).ToArray();
                return ts;
            }

            public bool ClosestPoint(Point3d testPoint, out double t)
            {
                t = new CurveShape(curve).Closest(testPoint);
                // In this stub the method always reports success. RhinoCommon's Curve.ClosestPoint
                // returns false when it cannot find a closest point.
                return true;
            }

            public bool ClosestPoints(Curve otherCurve, out Point3d pointOnThisCurve, out Point3d pointOnOtherCurve)
            {
                var a = new CurveShape(curve);
                var b = new CurveShape(otherCurve);
                var cands = new List<(double d, CurvePiece pa, double s, CurvePiece pb, double t)>();
                foreach (CurvePiece pa in a.Pieces)
                {
                    foreach (CurvePiece pb in b.Pieces)
                    {
                        double[] sa = pa.Polygon(out _), sb = pb.Polygon(out _);
                        for (int i = 0; i + 1 < sa.Length; i++)
                        {
                            for (int j = 0; j + 1 < sb.Length; j++)
                            {
                                double d = CurveIntersector.SegmentSegment(pa.At(sa[i]), pa.At(sa[i + 1]), pb.At(sb[j]), pb.At(sb[j + 1]), out double u, out double v);
                                cands.Add((d, pa, sa[i] + u * (sa[i + 1] - sa[i]), pb, sb[j] + v * (sb[j + 1] - sb[j])));
                            }
                        }
                    }
                }
                double best = double.MaxValue;
                pointOnThisCurve = pointOnOtherCurve = Point3d.Unset;
                foreach (var c in cands.OrderBy(x => x.d).Take(8))
                {
                    double s = c.s, t = c.t;
                    CurvePiece.Refine(c.pa, ref s, c.pb, ref t);
                    Point3d p = c.pa.At(s), q = c.pb.At(t);
                    if (p.DistanceTo(q) < best)
                    {
                        best = p.DistanceTo(q);
                        pointOnThisCurve = p;
                        pointOnOtherCurve = q;
                    }
                }
                return best < double.MaxValue;
            }

            /// <summary>Explodes polycurves, polylines and other curves at their kinks; a curve without kinks is duplicated.</summary>
            public Curve[] DuplicateSegments()
            {
                var list = new List<Curve>();
                if (curve is PolyCurve pc)
                {
                    for (int i = 0; i < pc.SegmentCount; i++)
                    {
                        Curve s = pc.SegmentCurve(i);
                        Curve[] sub = s.DuplicateSegments();
                        list.AddRange(sub.Length > 0 ? sub : new[] { s.DuplicateCurve() });
                    }
                }
                else if (curve is PolylineCurve pl)
                {
                    for (int i = 0; i + 1 < pl.PointCount; i++)
                    {
                        list.Add(new LineCurve(new Line(pl.Point(i), pl.Point(i + 1)), pl.Parameter(i), pl.Parameter(i + 1)));
                    }
                }
                else
                {
                    list.AddRange(BrepKernel.Segments(curve));
                }
                return list.ToArray();
            }

            /// <summary>Line style appends tangent lines and keeps the curve's own parameters; other styles fail.</summary>
            public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style)
            {
                if (style != CurveExtensionStyle.Line || curve.IsClosed || side == CurveEnd.None)
                {
                    return null;
                }
                bool atStart = side != CurveEnd.End, atEnd = side != CurveEnd.Start;
                Interval dom = curve.Domain;
                if (curve is LineCurve lc)
                {
                    Line ln = lc.Line;
                    Vector3d dir = ln.Direction / ln.Length;
                    double k = dom.Length / ln.Length, a = atStart ? length : 0, b = atEnd ? length : 0;
                    return new LineCurve(new Line(ln.From - dir * a, ln.To + dir * b), dom.T0 - a * k, dom.T1 + b * k);
                }
                if (curve is PolylineCurve pl)
                {
                    var r = new PolylineCurve(pl);
                    foreach (int i in new[] { atStart ? 0 : -1, atEnd ? r.PointCount - 1 : -1 }.Where(i => i >= 0))
                    {
                        int j = i == 0 ? 1 : i - 1;
                        Vector3d dir = r.Point(i) - r.Point(j);
                        double dt = (r.Parameter(i) - r.Parameter(j)) / dir.Length * length;
                        r.SetPoint(i, r.Point(i) + dir / dir.Length * length);
                        r.SetParameter(i, r.Parameter(i) + dt);
                    }
                    return r;
                }
                var result = new PolyCurve();
                Vector3d[] d0 = curve.DerivativeAt(dom.T0, 1), d1 = curve.DerivativeAt(dom.T1, 1);
                if (atStart)
                {
                    Point3d p = curve.PointAtStart;
                    double k = length / d0[1].Length;
                    result.Append(new LineCurve(new Line(p - d0[1] * k, p), dom.T0 - k, dom.T0));
                }
                result.Append(curve.DuplicateCurve());
                if (atEnd)
                {
                    Point3d p = curve.PointAtEnd;
                    double k = length / d1[1].Length;
                    result.Append(new LineCurve(new Line(p, p + d1[1] * k), dom.T1, dom.T1 + k));
                }
                return result;
            }
        }

        extension(Curve)
        {
            public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree)
            {
                return Curve.CreateInterpolatedCurve(points, degree, CurveKnotStyle.Uniform, Vector3d.Unset, Vector3d.Unset);
            }

            /// <summary>Global interpolation (knots by averaging); cubic with both end tangents puts knots at the points.</summary>
            public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots, Vector3d startTangent, Vector3d endTangent)
            {
                Point3d[] q = points.ToArray();
                int n = q.Length, p = Math.Min(degree, n - 1);
                // Periodic knot styles give null in this stub. RhinoCommon builds a closed
                // periodic curve from them.
                if (n < 2 || p < 1 || knots > CurveKnotStyle.ChordSquareRoot)
                {
                    return null;
                }
                var u = new double[n];
                for (int i = 1; i < n; i++)
                {
                    double d = q[i].DistanceTo(q[i - 1]);
                    u[i] = u[i - 1] + (knots == CurveKnotStyle.Uniform ? 1 : knots == CurveKnotStyle.Chord ? d : Math.Sqrt(d));
                }
                bool tangents = p == 3 && startTangent.IsValid && endTangent.IsValid && !startTangent.IsZero && !endTangent.IsZero;
                int m = tangents ? n + 2 : n;
                var kv = new double[m + p + 1];
                for (int i = 0; i <= p; i++)
                {
                    kv[i] = u[0];
                    kv[m + i] = u[n - 1];
                }
                for (int j = 1; j < m - p; j++)
                {
                    if (tangents) kv[j + p] = u[j];
                    else kv[j + p] = Enumerable.Range(j, p).Average(i => u[i]);
                }
                var a = new double[m, m];
                var rhs = new Vector3d[m];
                int row = 0;
                for (int k = 0; k < n; k++, row++)
                {
                    int span = p;
                    while (span < m - 1 && u[k] >= kv[span + 1]) span++;
                    double[] nb = Basis(kv, span, u[k], p);
                    for (int i = 0; i <= p; i++) a[row, span - p + i] = nb[i];
                    rhs[row] = new Vector3d(q[k]);
                }
                if (tangents)
                {
                    double speed = q.Zip(q.Skip(1), (x, y) => x.DistanceTo(y)).Sum() / (u[n - 1] - u[0]);
                    startTangent.Unitize();
                    endTangent.Unitize();
                    double c0 = p / (kv[p + 1] - kv[1]), c1 = p / (kv[m + p - 1] - kv[m - 1]);
                    a[row, 0] = -c0;
                    a[row, 1] = c0;
                    rhs[row++] = startTangent * speed;
                    a[row, m - 2] = -c1;
                    a[row, m - 1] = c1;
                    rhs[row] = endTangent * speed;
                }
                Vector3d[] ctrl = Solve(a, rhs);
                var nc = new NurbsCurve(3, false, p + 1, m);
                for (int i = 1; i < kv.Length - 1; i++) nc.Knots[i - 1] = kv[i];
                for (int i = 0; i < m; i++) nc.Points.SetPoint(i, new Point3d(ctrl[i]));
                return nc;
            }
        }

        /// <summary>The p+1 non-zero B-spline basis values at u in the given span (Cox-de Boor).</summary>
        static double[] Basis(double[] kv, int span, double u, int p)
        {
            var nb = new double[p + 1];
            var left = new double[p + 1];
            var right = new double[p + 1];
            nb[0] = 1;
            for (int j = 1; j <= p; j++)
            {
                left[j] = u - kv[span + 1 - j];
                right[j] = kv[span + j] - u;
                double saved = 0;
                for (int r = 0; r < j; r++)
                {
                    double tmp = nb[r] / (right[r + 1] + left[j - r]);
                    nb[r] = saved + right[r + 1] * tmp;
                    saved = left[j - r] * tmp;
                }
                nb[j] = saved;
            }
            return nb;
        }

        /// <summary>Gaussian elimination with partial pivoting, for vector right-hand sides.</summary>
        static Vector3d[] Solve(double[,] a, Vector3d[] b)
        {
            int n = b.Length;
            for (int c = 0; c < n; c++)
            {
                int piv = c;
                for (int r = c + 1; r < n; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[piv, c])) piv = r;
                for (int k = 0; k < n; k++) (a[c, k], a[piv, k]) = (a[piv, k], a[c, k]);
                (b[c], b[piv]) = (b[piv], b[c]);
                for (int r = c + 1; r < n; r++)
                {
                    double f = a[r, c] / a[c, c];
                    for (int k = c; k < n; k++) a[r, k] -= f * a[c, k];
                    b[r] -= f * b[c];
                }
            }
            var x = new Vector3d[n];
            for (int r = n - 1; r >= 0; r--)
            {
                Vector3d s = b[r];
                for (int k = r + 1; k < n; k++) s -= a[r, k] * x[k];
                x[r] = s / a[r, r];
            }
            return x;
        }
    }

    /// <summary>Structural equality of geometry.</summary>
    public static class CurveGeometryEquals
    {
        extension(GeometryBase)
        {
            /// <summary>Same type and same geometric data (compared by the data checksum).</summary>
            public static bool GeometryEquals(GeometryBase first, GeometryBase second)
            {
                if (ReferenceEquals(first, second))
                {
                    return true;
                }
                return first != null && second != null && first.GetType() == second.GetType() && first.DataCRC(0) == second.DataCRC(0);
            }
        }
    }

    /// <summary>Area and area centroid of a closed planar curve.</summary>
    public class AreaMassProperties
    {
        /// <summary>Area centroid.</summary>
        public Point3d Centroid { get; private set; }

        /// <summary>Green's theorem over the curve's pieces in its plane; null unless closed and planar.</summary>
        public static AreaMassProperties Compute(Curve closedPlanarCurve)
        {
            if (!closedPlanarCurve.IsClosed || !closedPlanarCurve.TryGetPlane(out Plane pl))
            {
                return null;
            }
            double area = 0, mu = 0, mv = 0;
            foreach (CurvePiece c in new CurveShape(closedPlanarCurve).Pieces)
            {
                area += c.Integrate((p, d) => (p - pl.Origin) * pl.XAxis * (d * pl.YAxis));
                mu += c.Integrate((p, d) => 0.5 * Math.Pow((p - pl.Origin) * pl.XAxis, 2) * (d * pl.YAxis));
                mv -= c.Integrate((p, d) => 0.5 * Math.Pow((p - pl.Origin) * pl.YAxis, 2) * (d * pl.XAxis));
            }
            // Only the centroid is filled in here. RhinoCommon's AreaMassProperties also exposes
            // the area, its error estimate and the moments.
            return new AreaMassProperties { Centroid = pl.Origin + pl.XAxis * (mu / area) + pl.YAxis * (mv / area) };
        }
    }
}
