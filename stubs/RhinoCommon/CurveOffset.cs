// Stands in for RhinoCommon's Curve.Offset (planar curves made of lines and arcs) and Curve.CreateBooleanUnion
// (planar closed curves, through Clipper2), which Rhino3dm lacks.
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using Rhino.Geometry.Intersect;

namespace Rhino.Geometry
{
    /// <summary>Offset and planar boolean union of Curve.</summary>
    public static class CurveOffset
    {
        /// <summary>A line (A to B) or an arc (centre C, radius R, angles A0 to A0 + Sweep, signed) in plane coordinates.</summary>
        sealed class Seg
        {
            public bool IsArc;
            public Point3d A, B, C;
            public double R, A0, Sweep;

            public static Seg Arc(Point3d c, double r, double a0, double sweep)
            {
                return new Seg { IsArc = true, C = c, R = r, A0 = a0, Sweep = sweep, A = Polar(c, r, a0), B = Polar(c, r, a0 + sweep) };
            }

            public Vector3d TanA => IsArc ? Math.Sign(Sweep) * new Vector3d(-Math.Sin(A0), Math.Cos(A0), 0) : Unit(B - A);

            public Vector3d TanB => IsArc ? Math.Sign(Sweep) * new Vector3d(-Math.Sin(A0 + Sweep), Math.Cos(A0 + Sweep), 0) : Unit(B - A);

            /// <summary>Positive d goes to the right of the direction (tangent x normal).</summary>
            public Seg Offset(double d)
            {
                if (IsArc)
                {
                    double r = R + Math.Sign(Sweep) * d;
                    return r > 0 ? Arc(C, r, A0, Sweep) : null;
                }
                Vector3d t = TanA, n = new Vector3d(t.Y, -t.X, 0) * d;
                return new Seg { A = A + n, B = B + n };
            }

            /// <summary>The same carrier line or circle between new ends.</summary>
            public Seg With(Point3d a, Point3d b)
            {
                if (!IsArc)
                {
                    return new Seg { A = a, B = b };
                }
                double a0 = Angle(C, a), s = Math.Sign(Sweep), sw = ((s * (Angle(C, b) - a0)) % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI);
                return Arc(C, R, a0, s * (sw < 1e-12 && a.DistanceTo(b) < 1e-12 ? 2 * Math.PI : sw));
            }

            /// <summary>True when the trimmed segment runs backwards compared with this one.</summary>
            public bool Inverted(Seg trimmed)
            {
                if (!IsArc)
                {
                    return (trimmed.B - trimmed.A) * (B - A) <= 0;
                }
                double o = Math.Abs(Sweep), n = Math.Abs(trimmed.Sweep);
                return n > o + (2 * Math.PI - o) / 2;
            }
        }

        static Point3d Polar(Point3d c, double r, double a) => new Point3d(c.X + r * Math.Cos(a), c.Y + r * Math.Sin(a), 0);

        static double Angle(Point3d c, Point3d p) => Math.Atan2(p.Y - c.Y, p.X - c.X);

        static Vector3d Unit(Vector3d v)
        {
            v.Unitize();
            return v;
        }

        static Point3d Flat(Plane pl, Point3d p)
        {
            pl.RemapToPlaneSpace(p, out Point3d q);
            return new Point3d(q.X, q.Y, 0);
        }

        /// <summary>Lines and arcs of the curve in plane coordinates; false for anything else.</summary>
        static bool Flatten(Curve c, Plane pl, double tol, List<Seg> segs)
        {
            if (c is PolyCurve pc)
            {
                return Enumerable.Range(0, pc.SegmentCount).All(i => Flatten(pc.SegmentCurve(i), pl, tol, segs));
            }
            if (c.TryGetPolyline(out Polyline poly))
            {
                for (int i = 0; i + 1 < poly.Count; i++)
                {
                    if (poly[i].DistanceTo(poly[i + 1]) > 0)
                    {
                        segs.Add(new Seg { A = Flat(pl, poly[i]), B = Flat(pl, poly[i + 1]) });
                    }
                }
                return true;
            }
            if (!c.TryGetArc(out Arc arc, tol) || Math.Abs(arc.Plane.ZAxis * pl.ZAxis) < 1 - 1e-9)
            {
                return false;
            }
            Point3d centre = Flat(pl, arc.Center);
            segs.Add(Seg.Arc(centre, arc.Radius, Angle(centre, Flat(pl, arc.StartPoint)), arc.Angle * Math.Sign(arc.Plane.ZAxis * pl.ZAxis)));
            return true;
        }

        /// <summary>Where the carriers (lines or circles) of s and t meet, nearest to m; null if they do not.</summary>
        static Point3d? Meet(Seg s, Seg t, Point3d m)
        {
            var pts = new List<Point3d>();
            if (!s.IsArc && !t.IsArc)
            {
                Vector3d d1 = s.B - s.A, d2 = t.B - t.A;
                double den = d1.X * d2.Y - d1.Y * d2.X;
                if (Math.Abs(den) > 1e-12 * d1.Length * d2.Length)
                {
                    Vector3d w = t.A - s.A;
                    pts.Add(s.A + d1 * ((w.X * d2.Y - w.Y * d2.X) / den));
                }
            }
            else if (s.IsArc != t.IsArc)
            {
                Seg line = s.IsArc ? t : s, circle = s.IsArc ? s : t;
                Vector3d d = Unit(line.B - line.A), f = line.A - circle.C;
                double b = f * d, disc = b * b - (f * f - circle.R * circle.R);
                for (int k = -1; disc >= 0 && k <= 1; k += 2) pts.Add(line.A + d * (-b + k * Math.Sqrt(disc)));
            }
            else
            {
                Vector3d v = t.C - s.C;
                double dist = v.Length, a = (s.R * s.R - t.R * t.R + dist * dist) / (2 * dist), h2 = s.R * s.R - a * a;
                if (dist > 0 && h2 >= 0)
                {
                    Point3d p = s.C + v * (a / dist);
                    Vector3d n = new Vector3d(-v.Y, v.X, 0) * (Math.Sqrt(h2) / dist);
                    pts.Add(p + n);
                    pts.Add(p - n);
                }
            }
            return pts.Count == 0 ? (Point3d?)null : pts.OrderBy(p => p.DistanceTo(m)).First();
        }

        extension(Curve curve)
        {
            /// <summary>Offsets by distance toward the side of directionPoint, in the plane with the given normal.</summary>
            public Curve[] Offset(Point3d directionPoint, Vector3d normal, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
            {
                var shape = new CurveShape(curve);
                double t = shape.Closest(directionPoint);
                Vector3d side = Vector3d.CrossProduct(shape.Pieces[shape.IndexAt(t)].Tangent(t), normal);
                double d = (directionPoint - shape.At(t)) * side < 0 ? -distance : distance;
                return curve.Offset(new Plane(curve.PointAtStart, normal), d, tolerance, cornerStyle);
            }

            /// <summary>
            /// Positive distance offsets to the right of the curve direction seen from the plane normal (tangent x normal).
            /// Gaps at outer corners are closed by the corner style, overlaps at inner corners are trimmed, and segments
            /// that turn over are dropped. Only lines and arcs in the plane; anything else gives null.
            /// </summary>
            public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
            {
                var segs = new List<Seg>();
                if (!Flatten(curve, plane, tolerance, segs) || segs.Count == 0 || distance == 0)
                {
                    return null;
                }
                bool closed = curve.IsClosed;
                List<Seg> offs = segs.Select(s => s.Offset(distance)).ToList();
                if (offs.Contains(null))
                {
                    return null;
                }
                int n = offs.Count;
                Point3d[] starts = offs.Select(s => s.A).ToArray(), ends = offs.Select(s => s.B).ToArray();
                var bridges = new Seg[n];
                for (int i = 0; i < (closed ? n : n - 1); i++)
                {
                    int j = (i + 1) % n;
                    Point3d e = offs[i].B, s = offs[j].A, v = segs[i].B;
                    if (e.DistanceTo(s) <= tolerance)
                    {
                        ends[i] = starts[j] = e;
                        continue;
                    }
                    double turn = Vector3d.CrossProduct(segs[i].TanB, segs[j].TanA).Z;
                    bool outer = turn * distance > 0;
                    Point3d? meet = Meet(offs[i], offs[j], 0.5 * (e + s));
                    if (outer && (cornerStyle == CurveOffsetCornerStyle.Round || cornerStyle == CurveOffsetCornerStyle.Smooth))
                    {
                        double a0 = Angle(v, e), sw = ((Math.Sign(turn) * (Angle(v, s) - a0)) % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI);
                        bridges[i] = Seg.Arc(v, Math.Abs(distance), a0, Math.Sign(turn) * sw);
                    }
                    else if ((outer && cornerStyle == CurveOffsetCornerStyle.Chamfer) || meet == null)
                    {
                        bridges[i] = new Seg { A = e, B = s };
                    }
                    else
                    {
                        ends[i] = starts[j] = meet.Value;
                    }
                }
                List<Seg> trimmed = offs.Select((s, i) => s.With(starts[i], ends[i])).ToList();
                if (Enumerable.Range(0, n).All(i => offs[i].Inverted(trimmed[i])))
                {
                    return null;
                }
                var result = new List<Seg>();
                for (int i = 0; i < n; i++)
                {
                    result.Add(trimmed[i]);
                    if (bridges[i] != null) result.Add(bridges[i]);
                }
                Curve c = Unloop(Build(result, plane, (curve.PointAtStart - plane.Origin) * plane.ZAxis, closed), tolerance);
                return closed && Area(c, plane) * Area(curve, plane) <= 0 ? null : new[] { c };
            }
        }

        /// <summary>Cuts out the loops that inner corners leave, at the curve's self-intersections.</summary>
        static Curve Unloop(Curve c, double tol)
        {
            for (int k = 0; k < 50; k++)
            {
                IntersectionEvent e = Intersection.CurveSelf(c, tol).FirstOrDefault();
                if (e == null)
                {
                    break;
                }
                Interval d = c.Domain;
                Curve inner = c.Trim(e.ParameterA, e.ParameterB);
                Curve[] outer = new[] { c.Trim(d.T0, e.ParameterA), c.Trim(e.ParameterB, d.T1) }.Where(x => x != null).ToArray();
                Curve joined = outer.Length == 0 ? null : Curve.JoinCurves(outer, tol).FirstOrDefault();
                c = c.IsClosed && inner != null && (joined == null || inner.GetLength() > joined.GetLength()) ? inner : joined ?? c;
            }
            return c;
        }

        /// <summary>Signed area in the plane (positive counter-clockwise about its normal).</summary>
        static double Area(Curve c, Plane pl)
        {
            return new CurveShape(c).Pieces.Sum(p => p.Integrate((q, d) => (q - pl.Origin) * pl.XAxis * (d * pl.YAxis)));
        }

        /// <summary>A polyline, a line or arc, or a polycurve of them, lifted back from plane coordinates.</summary>
        static Curve Build(List<Seg> segs, Plane pl, double z, bool closed)
        {
            Point3d Up(Point3d p) => pl.PointAt(p.X, p.Y, z);
            if (segs.All(s => !s.IsArc))
            {
                if (segs.Count == 1)
                {
                    return new LineCurve(Up(segs[0].A), Up(segs[0].B));
                }
                var pts = segs.Select(s => Up(s.A)).ToList();
                pts.Add(closed ? pts[0] : Up(segs[segs.Count - 1].B));
                return new PolylineCurve(pts);
            }
            var pc = new PolyCurve();
            foreach (Seg s in segs)
            {
                if (!s.IsArc)
                {
                    pc.Append(new LineCurve(Up(s.A), Up(s.B)));
                    continue;
                }
                Vector3d x = pl.XAxis * Math.Cos(s.A0) + pl.YAxis * Math.Sin(s.A0), y = Math.Sign(s.Sweep) * Vector3d.CrossProduct(pl.ZAxis, x);
                pc.Append(new ArcCurve(new Arc(new Plane(Up(s.C), x, y), s.R, Math.Abs(s.Sweep))));
            }
            return segs.Count == 1 ? pc.SegmentCurve(0).DuplicateCurve() : pc;
        }

        extension(Curve)
        {
            /// <summary>Union of the regions of planar closed curves (arcs sampled within tolerance); empty on failure.</summary>
            public static Curve[] CreateBooleanUnion(IEnumerable<Curve> curves, double tolerance)
            {
                List<Curve> list = curves.ToList();
                if (list.Count == 0 || !list.All(c => c.IsClosed) || !list[0].TryGetPlane(out Plane pl, tolerance))
                {
                    return new Curve[0];
                }
                var paths = new PathsD();
                foreach (Curve c in list)
                {
                    var path = new PathD();
                    foreach (CurvePiece p in new CurveShape(c).Pieces)
                    {
                        int n = p.IsSpan ? 16 : p.IsArc ? (int)Math.Ceiling(p.Arc.Angle / (2 * Math.Acos(1 - Math.Min(1, tolerance / p.Arc.Radius)))) : 1;
                        for (int k = 0; k < n; k++)
                        {
                            Point3d q = Flat(pl, p.At(p.T0 + (p.T1 - p.T0) * k / n));
                            path.Add(new PointD(q.X, q.Y));
                        }
                    }
                    if (!Clipper.IsPositive(path)) path.Reverse();
                    paths.Add(path);
                }
                int digits = Math.Max(0, Math.Min(8, (int)Math.Ceiling(-Math.Log10(tolerance)) + 2));
                // The union always comes back as polylines in this stub. Free-form spans are
                // sampled at a fixed 16 points, whatever the tolerance. RhinoCommon's
                // Curve.CreateBooleanUnion returns curves that keep arcs and free-form segments.
                return Clipper.Union(paths, new PathsD(), FillRule.NonZero, digits)
                    .Select(r => (Curve)new PolylineCurve(r.Concat(new[] { r[0] }).Select(q => pl.PointAt(q.x, q.y))))
                    .ToArray();
            }
        }
    }
}
