// Stands in for RhinoCommon's sweeps and lofts, which Rhino3dm lacks: SweepOneRail, Brep.CreateFromSweep and
// Brep.CreateFromLoft, done for polyline rails and ruled lofts.
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>
    /// Sweeps a profile along one rail. The rail must be a polyline; the profile may be any curve.
    /// </summary>
    public class SweepOneRail
    {
        /// <summary>
        /// The swept brep: one face whose stations are the profile carried along the rail, mitred at each corner
        /// (projected along the segment onto the plane halving the corner). Empty when the rail is not a polyline.
        /// </summary>
        public Brep[] PerformSweep(Curve rail, Curve crossSection)
        {
            if (rail == null || crossSection == null || !rail.TryGetPolyline(out Polyline r))
            {
                return new Brep[0];
            }
            bool closed = rail.IsClosed;
            List<Point3d> R = BrepPoly.Clean(r.ToList(), 1e-9);
            int segs = closed ? R.Count : R.Count - 1;
            Vector3d T(int i) => BrepPoly.Unit(R[(i + 1) % R.Count] - R[i % R.Count]);
            Vector3d Mitre(int i) => !closed && i == 0 ? T(0) : !closed && i == R.Count - 1 ? T(i - 1) : BrepPoly.Unit(T((i + segs - 1) % segs) + T(i % segs));
            NurbsCurve cur = crossSection.ToNurbsCurve();
            if (closed)
            {
                cur = Project(cur, T(0), R[0], Mitre(0));
            }
            var sections = new List<NurbsCurve> { cur };
            for (int i = 0; i < segs; i++)
            {
                sections.Add(closed && i == segs - 1 ? sections[0] : cur = Project(cur, T(i), R[(i + 1) % R.Count], Mitre((i + 1) % R.Count)));
            }
            NurbsSurface s = NurbsSurface.Create(3, cur.IsRational, cur.Order, 2, cur.Points.Count, sections.Count);
            for (int i = 0; i < cur.Knots.Count; i++)
            {
                s.KnotsU[i] = cur.Knots[i];
            }
            for (int j = 0; j < sections.Count; j++)
            {
                s.KnotsV[j] = j == 0 ? 0 : s.KnotsV[j - 1] + R[(j - 1) % R.Count].DistanceTo(R[j % R.Count]);
                for (int i = 0; i < cur.Points.Count; i++)
                {
                    s.Points.SetControlPoint(i, j, sections[j].Points[i]);
                }
            }
            return new[] { s.ToBrep() };
        }

        /// <summary>
        /// The curve moved along t onto the plane through o with normal n.
        /// </summary>
        static NurbsCurve Project(NurbsCurve c, Vector3d t, Point3d o, Vector3d n)
        {
            double k = 1 / (t * n), on = (Vector3d)o * n;
            Transform xf = Transform.Identity;
            for (int r = 0; r < 3; r++)
            {
                for (int col = 0; col < 3; col++)
                {
                    xf[r, col] -= t[r] * n[col] * k;
                }
                xf[r, 3] = t[r] * on * k;
            }
            var d = (NurbsCurve)c.Duplicate();
            d.Transform(xf);
            return d;
        }
    }

    /// <summary>
    /// Brep sweeps and lofts of RhinoCommon that Rhino3dm lacks.
    /// </summary>
    public static class SweepKernel
    {
        extension(Brep)
        {
            /// <summary>
            /// Two-rail sweep where the second rail is the first one moved, which keeps the profile's attitude:
            /// the one-rail sweep along the first rail. Empty otherwise.
            /// </summary>
            public static Brep[] CreateFromSweep(Curve rail1, Curve rail2, Curve shape, bool closed, double tolerance)
            {
                if (rail1 == null || rail2 == null || !rail1.TryGetPolyline(out Polyline a) || !rail2.TryGetPolyline(out Polyline b) || a.Count != b.Count
                    || Enumerable.Range(0, a.Count).Any(i => (b[i] - a[i] - (b[0] - a[0])).Length > tolerance))
                {
                    return new Brep[0];
                }
                return new SweepOneRail().PerformSweep(rail1, shape);
            }

            /// <summary>
            /// Ruled loft through the curves: straight lofts, and normal lofts of two curves. Empty otherwise.
            /// </summary>
            public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed)
            {
                var cs = curves.Where(c => c != null).ToList();
                if (closed && cs.Count > 2)
                {
                    cs.Add(cs[0]);
                }
                if (cs.Count < 2 || (cs.Count > 2 && loftType != LoftType.Straight) || (loftType != LoftType.Straight && loftType != LoftType.Normal))
                {
                    return new Brep[0];
                }
                var faces = new List<Brep>();
                for (int i = 0; i + 1 < cs.Count; i++)
                {
                    NurbsSurface s = NurbsSurface.CreateRuledSurface(cs[i], cs[i + 1]);
                    if (s == null)
                    {
                        return new Brep[0];
                    }
                    faces.Add(s.ToBrep());
                }
                return faces.Count == 1 ? faces.ToArray() : Brep.JoinBreps(faces, BrepPoly.Tol);
            }
        }
    }
}
