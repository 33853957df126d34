// Stands in for RhinoCommon's curve evaluation kernel: it splits any Rhino3dm curve into lines, arcs and NURBS spans
// (on the curve's own parameters) that the Curve* and Intersection* stand-ins measure, project and intersect.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    /// <summary>One line, arc or NURBS span of a curve, on the curve's parameters [T0, T1].</summary>
    internal sealed class CurvePiece
    {
        static readonly double[] GaussX = { -0.9602898564975363, -0.7966664774136267, -0.5255324099163290, -0.1834346424956498, 0.1834346424956498, 0.5255324099163290, 0.7966664774136267, 0.9602898564975363 };
        static readonly double[] GaussW = { 0.1012285362903763, 0.2223810344533745, 0.3137066458778873, 0.3626837833783620, 0.3626837833783620, 0.3137066458778873, 0.2223810344533745, 0.1012285362903763 };

        public Line Line;
        public Arc Arc;
        public bool IsArc;
        public Curve Source;
        public double T0, T1, S0, S1;

        public bool IsSpan => Source != null;

        public Point3d Start => At(T0);

        public Point3d End => At(T1);

        /// <summary>Point, first and second derivative with respect to the curve parameter.</summary>
        public void Eval(double t, out Point3d p, out Vector3d d1, out Vector3d d2)
        {
            double g = 1.0 / (T1 - T0), f = (t - T0) * g;
            if (IsSpan)
            {
                g *= S1 - S0;
                Vector3d[] d = Source.DerivativeAt(S0 + f * (S1 - S0), 2);
                p = new Point3d(d[0]);
                d1 = d[1] * g;
                d2 = d[2] * (g * g);
            }
            else if (IsArc)
            {
                double a0 = Arc.StartAngle, w = (Arc.EndAngle - a0) * g, a = a0 + f * (Arc.EndAngle - a0), r = Arc.Radius;
                Vector3d x = Arc.Plane.XAxis, y = Arc.Plane.YAxis;
                p = Arc.Plane.Origin + r * Math.Cos(a) * x + r * Math.Sin(a) * y;
                d1 = (r * w) * (-Math.Sin(a) * x + Math.Cos(a) * y);
                d2 = (r * w * w) * (-Math.Cos(a) * x - Math.Sin(a) * y);
            }
            else
            {
                p = Line.PointAt(f);
                d1 = Line.Direction * g;
                d2 = Vector3d.Zero;
            }
        }

        public Point3d At(double t)
        {
            Eval(t, out Point3d p, out _, out _);
            return p;
        }

        public Vector3d Tangent(double t)
        {
            Eval(t, out _, out Vector3d d, out _);
            d.Unitize();
            return d;
        }

        /// <summary>Arc length from T0 to t: exact for lines and arcs, adaptive Gauss-Legendre for spans.</summary>
        public double LengthTo(double t, double frac = 1e-10)
        {
            if (!IsSpan)
            {
                return (t - T0) / (T1 - T0) * (IsArc ? Arc.Length : Line.Length);
            }
            return Gauss(T0, t, frac, 0);
        }

        double Gauss(double a, double b, double frac, int depth)
        {
            double whole = Quad(a, b), m = 0.5 * (a + b), halves = Quad(a, m) + Quad(m, b);
            if (depth > 10 || Math.Abs(whole - halves) <= frac * Math.Abs(halves) + 1e-14)
            {
                return halves;
            }
            return Gauss(a, m, frac, depth + 1) + Gauss(m, b, frac, depth + 1);
        }

        double Quad(double a, double b)
        {
            double s = 0, h = 0.5 * (b - a);
            for (int i = 0; i < 8; i++)
            {
                Eval(a + h * (GaussX[i] + 1), out _, out Vector3d d, out _);
                s += GaussW[i] * d.Length;
            }
            return s * h;
        }

        /// <summary>Integral of f(point, derivative) dt over the piece, for area sums.</summary>
        public double Integrate(Func<Point3d, Vector3d, double> f)
        {
            int n = IsSpan ? 8 : IsArc ? (int)Math.Ceiling(Arc.Angle / (Math.PI / 8)) : 1;
            double s = 0, h = (T1 - T0) / n / 2;
            for (int k = 0; k < n; k++)
            {
                for (int i = 0; i < 8; i++)
                {
                    Eval(T0 + h * (2 * k + GaussX[i] + 1), out Point3d p, out Vector3d d, out _);
                    s += GaussW[i] * f(p, d) * h;
                }
            }
            return s;
        }

        /// <summary>Parameter at arc length s from T0.</summary>
        public double AtLength(double s)
        {
            double len = LengthTo(T1), t = T0 + (T1 - T0) * Math.Max(0, Math.Min(1, s / len));
            if (!IsSpan)
            {
                return t;
            }
            double lo = T0, hi = T1;
            for (int i = 0; i < 60; i++)
            {
                double e = LengthTo(t) - s;
                if (Math.Abs(e) < 1e-12 * len)
                {
                    break;
                }
                if (e > 0) hi = t; else lo = t;
                Eval(t, out _, out Vector3d d, out _);
                double n = t - e / d.Length;
                t = n > lo && n < hi ? n : 0.5 * (lo + hi);
            }
            return t;
        }

        /// <summary>Parameter of the point of the piece closest to p.</summary>
        public double Closest(Point3d p)
        {
            if (!IsSpan && !IsArc)
            {
                return Line.Length == 0 ? T0 : T0 + (T1 - T0) * Math.Max(0, Math.Min(1, Line.ClosestParameter(p)));
            }
            if (IsArc)
            {
                Vector3d v = p - Arc.Plane.Origin;
                double a = Math.Atan2(v * Arc.Plane.YAxis, v * Arc.Plane.XAxis), a0 = Arc.StartAngle, span = Arc.EndAngle - a0;
                a = a0 + ((a - a0) % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI);
                if (a - a0 > span)
                {
                    a = a - a0 - span < a0 + 2 * Math.PI - a ? a0 + span : a0;
                }
                return T0 + (T1 - T0) * (a - a0) / span;
            }
            double best = T0;
            for (int i = 1; i <= 16; i++)
            {
                double t = T0 + (T1 - T0) * i / 16;
                best = At(t).DistanceToSquared(p) < At(best).DistanceToSquared(p) ? t : best;
            }
            for (int i = 0; i < 30; i++)
            {
                Eval(best, out Point3d q, out Vector3d d1, out Vector3d d2);
                Vector3d r = q - p;
                double h = d1 * d1 + r * d2, n = Math.Max(T0, Math.Min(T1, h > 0 ? best - (r * d1) / h : best));
                bool done = Math.Abs(n - best) <= 1e-15 * (T1 - T0);
                best = n;
                if (done)
                {
                    break;
                }
            }
            return best;
        }

        /// <summary>Parameters of a polygon through the piece, with the largest chord deviation.</summary>
        public double[] Polygon(out double sag)
        {
            int n = IsSpan ? 12 : IsArc ? Math.Max(1, (int)Math.Ceiling(Arc.Angle / (Math.PI / 8))) : 1;
            var ts = new double[n + 1];
            for (int i = 0; i <= n; i++) ts[i] = T0 + (T1 - T0) * i / n;
            sag = IsArc ? Arc.Radius * (1 - Math.Cos(Arc.Angle / n / 2)) : 0;
            for (int i = 0; IsSpan && i < n; i++)
            {
                Point3d a = At(ts[i]), b = At(ts[i + 1]);
                sag = Math.Max(sag, 2 * new Line(a, b).DistanceTo(At(0.5 * (ts[i] + ts[i + 1])), false));
            }
            return ts;
        }

        /// <summary>Newton descent on the distance between a(s) and b(t), each clamped to its piece.</summary>
        public static void Refine(CurvePiece a, ref double s, CurvePiece b, ref double t)
        {
            for (int i = 0; i < 50; i++)
            {
                a.Eval(s, out Point3d pa, out Vector3d da, out Vector3d dda);
                b.Eval(t, out Point3d pb, out Vector3d db, out Vector3d ddb);
                Vector3d r = pa - pb;
                double g1 = r * da, g2 = -(r * db), h12 = -(da * db);
                double h11 = da * da + r * dda, h22 = db * db - r * ddb, det = h11 * h22 - h12 * h12;
                if (h11 <= 0 || det <= 1e-12 * (da * da) * (db * db))
                {
                    h11 = da * da;
                    h22 = db * db;
                    det = h11 * h22 - h12 * h12;
                }
                if (det <= 1e-12 * h11 * h22)
                {
                    return;
                }
                double ns = s - (h22 * g1 - h12 * g2) / det, nt = t - (h11 * g2 - h12 * g1) / det;
                double cs = Math.Max(a.T0, Math.Min(a.T1, ns)), ct = Math.Max(b.T0, Math.Min(b.T1, nt));
                if (cs != ns && ct == nt) ct = b.Closest(a.At(cs));
                else if (ct != nt && cs == ns) cs = a.Closest(b.At(ct));
                bool done = Math.Abs(cs - s) <= 1e-14 * (a.T1 - a.T0) && Math.Abs(ct - t) <= 1e-14 * (b.T1 - b.T0);
                s = cs;
                t = ct;
                if (done)
                {
                    return;
                }
            }
        }
    }

    /// <summary>A curve as its list of pieces, with the length sums the arc-length members use.</summary>
    internal sealed class CurveShape
    {
        public readonly List<CurvePiece> Pieces = new List<CurvePiece>();
        public readonly bool Closed;
        double[] sums;

        public CurveShape(Curve curve)
        {
            Closed = curve.IsClosed;
            Add(curve, 1, 0);
            if (Pieces.Count == 0)
            {
                Pieces.Add(new CurvePiece { Line = new Line(curve.PointAtStart, curve.PointAtEnd), T0 = curve.Domain.T0, T1 = curve.Domain.T1 });
            }
        }

        public CurveShape(Line line, double t0, double t1)
        {
            Pieces.Add(new CurvePiece { Line = new Line(line.PointAt(t0), line.PointAt(t1)), T0 = t0, T1 = t1 });
        }

        void Add(Curve c, double m, double k)
        {
            Interval d = c.Domain;
            if (c is PolyCurve pc)
            {
                for (int i = 0; i < pc.SegmentCount; i++)
                {
                    Curve s = pc.SegmentCurve(i);
                    Interval sd = pc.SegmentDomain(i), own = s.Domain;
                    double ms = sd.Length / own.Length;
                    Add(s, m * ms, m * (sd.T0 - ms * own.T0) + k);
                }
            }
            else if (c is LineCurve lc)
            {
                AddLine(lc.Line.From, lc.Line.To, d.T0 * m + k, d.T1 * m + k);
            }
            else if (c is PolylineCurve pl)
            {
                for (int i = 0; i + 1 < pl.PointCount; i++)
                {
                    AddLine(pl.Point(i), pl.Point(i + 1), pl.Parameter(i) * m + k, pl.Parameter(i + 1) * m + k);
                }
            }
            else if (c is ArcCurve ac)
            {
                Pieces.Add(new CurvePiece { Arc = ac.Arc, IsArc = true, T0 = d.T0 * m + k, T1 = d.T1 * m + k });
            }
            else if (c is NurbsCurve nc && nc.Degree == 1 && !nc.IsRational)
            {
                for (int i = 0; i + 1 < nc.Points.Count; i++)
                {
                    AddLine(nc.Points[i].Location, nc.Points[i + 1].Location, nc.Knots[i] * m + k, nc.Knots[i + 1] * m + k);
                }
            }
            else
            {
                for (int i = 0; i < c.SpanCount; i++)
                {
                    Interval s = c.SpanDomain(i);
                    Pieces.Add(new CurvePiece { Source = c, S0 = s.T0, S1 = s.T1, T0 = s.T0 * m + k, T1 = s.T1 * m + k });
                }
            }
        }

        void AddLine(Point3d a, Point3d b, double t0, double t1)
        {
            if (t1 > t0 && a.DistanceTo(b) > 0)
            {
                Pieces.Add(new CurvePiece { Line = new Line(a, b), T0 = t0, T1 = t1 });
            }
        }

        public double T0 => Pieces[0].T0;

        public double T1 => Pieces[Pieces.Count - 1].T1;

        public int IndexAt(double t)
        {
            int i = 0;
            while (i + 1 < Pieces.Count && t >= Pieces[i + 1].T0) i++;
            return i;
        }

        public Point3d At(double t) => Pieces[IndexAt(t)].At(t);

        double[] Sums()
        {
            if (sums == null)
            {
                sums = new double[Pieces.Count + 1];
                for (int i = 0; i < Pieces.Count; i++) sums[i + 1] = sums[i] + Pieces[i].LengthTo(Pieces[i].T1);
            }
            return sums;
        }

        public double Length => Sums()[Pieces.Count];

        public double LengthAt(double t)
        {
            int i = IndexAt(t);
            return Sums()[i] + Pieces[i].LengthTo(Math.Max(Pieces[i].T0, Math.Min(Pieces[i].T1, t)));
        }

        public double ParamAtLength(double s)
        {
            double[] l = Sums();
            int i = 0;
            while (i + 1 < Pieces.Count && s > l[i + 1]) i++;
            return Pieces[i].AtLength(s - l[i]);
        }

        public double Closest(Point3d p)
        {
            double best = T0;
            foreach (CurvePiece c in Pieces)
            {
                double t = c.Closest(p);
                best = c.At(t).DistanceToSquared(p) < At(best).DistanceToSquared(p) ? t : best;
            }
            return best;
        }
    }
}
