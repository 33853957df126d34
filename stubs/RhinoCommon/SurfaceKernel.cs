// Stands in for the Surface and NurbsSurface members of RhinoCommon that Rhino3dm lacks: extrusion, corner
// surfaces, closest point and pull-back onto planar surfaces.
using System;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>
    /// Surface and NurbsSurface members of RhinoCommon that Rhino3dm lacks.
    /// </summary>
    public static class SurfaceKernel
    {
        extension(Surface surface)
        {
            /// <summary>
            /// The surface parameters of the point closest to p: Newton steps from the nearest of a grid of samples.
            /// </summary>
            public bool ClosestPoint(Point3d p, out double u, out double v)
            {
                Interval du = surface.Domain(0), dv = surface.Domain(1);
                int nu = Math.Min(4 * surface.SpanCount(0), 400), nv = Math.Min(4 * surface.SpanCount(1), 400);
                var grid = from i in Enumerable.Range(0, nu + 1) from j in Enumerable.Range(0, nv + 1) select (du.ParameterAt(i / (double)nu), dv.ParameterAt(j / (double)nv));
                (u, v) = grid.OrderBy(x => surface.PointAt(x.Item1, x.Item2).DistanceTo(p)).First();
                for (int k = 0; k < 30; k++)
                {
                    surface.Evaluate(u, v, 1, out Point3d s, out Vector3d[] d);
                    Vector3d r = s - p;
                    double a = d[0] * d[0], b = d[0] * d[1], c = d[1] * d[1], e = r * d[0], f = r * d[1], det = a * c - b * b;
                    if (Math.Abs(det) < 1e-30)
                    {
                        break;
                    }
                    double su = (f * b - e * c) / det, sv = (e * b - f * a) / det;
                    u = Math.Max(du.Min, Math.Min(du.Max, u + su));
                    v = Math.Max(dv.Min, Math.Min(dv.Max, v + sv));
                    if (Math.Abs(su) + Math.Abs(sv) < 1e-12 * (du.Length + dv.Length))
                    {
                        break;
                    }
                }
                return true;
            }

            /// <summary>
            /// The curve in the parameter space of a planar surface; null on other surfaces.
            /// </summary>
            public Curve Pullback(Curve curve3d, double tol)
            {
                if (curve3d == null || !Affine(surface, out Transform toWorld) || !toWorld.TryGetInverse(out Transform toUv))
                {
                    return null;
                }
                Curve c = curve3d.DuplicateCurve();
                c.Transform(toUv);
                c.ChangeDimension(2);
                return c;
            }
        }

        extension(Surface)
        {
            /// <summary>
            /// The surface swept by moving a curve along a vector.
            /// </summary>
            public static Surface CreateExtrusion(Curve profile, Vector3d direction)
            {
                if (profile == null || !direction.IsValid || direction.IsTiny())
                {
                    return null;
                }
                Curve top = profile.DuplicateCurve();
                top.Translate(direction);
                return NurbsSurface.CreateRuledSurface(profile, top);
            }
        }

        extension(NurbsSurface)
        {
            /// <summary>
            /// The bilinear surface on four corners, domain [0,1] both ways.
            /// </summary>
            public static NurbsSurface CreateFromCorners(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4)
            {
                NurbsSurface s = NurbsSurface.Create(3, false, 2, 2, 2, 2);
                s.KnotsU[0] = s.KnotsV[0] = 0;
                s.KnotsU[1] = s.KnotsV[1] = 1;
                s.Points.SetPoint(0, 0, corner1);
                s.Points.SetPoint(1, 0, corner2);
                s.Points.SetPoint(1, 1, corner3);
                s.Points.SetPoint(0, 1, corner4);
                return s.IsValid ? s : null;
            }
        }

        /// <summary>
        /// Whether a surface is a plane evaluated affinely from its parameters, with the map from (u, v, w) to space
        /// (w along the unit normal).
        /// </summary>
        internal static bool Affine(Surface s, out Transform toWorld)
        {
            toWorld = Transform.Identity;
            if (s == null)
            {
                return false;
            }
            Interval u = s.Domain(0), v = s.Domain(1);
            Point3d p0 = s.PointAt(u.T0, v.T0);
            Vector3d eu = (s.PointAt(u.T1, v.T0) - p0) / u.Length, ev = (s.PointAt(u.T0, v.T1) - p0) / v.Length, n = Vector3d.CrossProduct(eu, ev);
            double size = (eu.Length * u.Length + ev.Length * v.Length) * 1e-9;
            if (!n.Unitize() || new[] { (1.0, 1.0), (0.5, 0.5), (0.2, 0.7) }.Any(x =>
                s.PointAt(u.ParameterAt(x.Item1), v.ParameterAt(x.Item2)).DistanceTo(p0 + eu * (u.ParameterAt(x.Item1) - u.T0) + ev * (v.ParameterAt(x.Item2) - v.T0)) > size))
            {
                return false;
            }
            Point3d o = p0 - eu * u.T0 - ev * v.T0;
            toWorld = new Transform(1)
            {
                M00 = eu.X, M01 = ev.X, M02 = n.X, M03 = o.X,
                M10 = eu.Y, M11 = ev.Y, M12 = n.Y, M13 = o.Y,
                M20 = eu.Z, M21 = ev.Z, M22 = n.Z, M23 = o.Z,
            };
            return true;
        }
    }
}
