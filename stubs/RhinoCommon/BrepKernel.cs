// Stands in for the Brep and BrepFaceList members of RhinoCommon's modelling kernel that Rhino3dm lacks. They do the
// real work for planar-faced breps and planar curves and return what Rhino returns on failure for anything else.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>
    /// Brep members of RhinoCommon that Rhino3dm lacks: planar breps, split, join, cap, merge, boolean difference,
    /// closest point and area.
    /// </summary>
    public static class BrepKernel
    {
        extension(Brep brep)
        {
            /// <summary>
            /// The pieces of this brep cut by the cutter, or an empty array when it is not cut.
            /// </summary>
            public Brep[] Split(Brep cutter, double tol)
            {
                List<BrepPolyFace> a = BrepPoly.From(brep, tol, false), b = BrepPoly.From(cutter, tol, false);
                if (a == null || b == null)
                {
                    return new Brep[0];
                }
                var cuts = new List<(Line seg, Vector3d n)>();
                List<BrepPolyFace> cells = BrepPoly.Cells(a, b, tol, cuts);
                var V = new List<Point3d>();
                List<List<List<int>>> L = BrepPoly.Index(cells, V, tol);
                var root = Enumerable.Range(0, cells.Count).ToArray();
                int Find(int x) => root[x] == x ? x : root[x] = Find(root[x]);
                // Which side of the cutting face a cell lies on, seen from the edge it leaves by.
                double Side(int f, int p, int q, Vector3d n) => Vector3d.CrossProduct(cells[f].N, BrepPoly.Unit(V[q] - V[p])) * n;
                var at = new Dictionary<(int, int), (int f, int p, int q)>();
                for (int i = 0; i < cells.Count; i++)
                {
                    foreach (var (p, q) in L[i].SelectMany(BrepPoly.Pairs))
                    {
                        var key = (Math.Min(p, q), Math.Max(p, q));
                        if (at.TryGetValue(key, out var o) && o.f != i)
                        {
                            Point3d mid = (V[p] + V[q]) / 2;
                            bool apart = cuts.Any(c => c.seg.DistanceTo(mid, true) < tol && Math.Abs(BrepPoly.Unit(c.seg.Direction) * BrepPoly.Unit(V[q] - V[p])) > 1 - 1e-6
                                && Side(i, p, q, c.n) * Side(o.f, o.p, o.q, c.n) < -1e-12);
                            if (!apart)
                            {
                                root[Find(i)] = Find(o.f);
                            }
                        }
                        at[key] = (i, p, q);
                    }
                }
                var pieces = Enumerable.Range(0, cells.Count).GroupBy(Find).ToList();
                if (pieces.Count < 2)
                {
                    return new Brep[0];
                }
                return pieces.Select(g => BrepPoly.Build(BrepPoly.Merge(g.Select(i => cells[i]).ToList(), (x, y) => x.Src == y.Src, tol), tol, false, false)[0]).ToArray();
            }

            /// <summary>
            /// A copy of this brep with its planar holes filled and joined, or null when none is filled.
            /// </summary>
            public Brep CapPlanarHoles(double tol)
            {
                Brep b = brep.DuplicateBrep();
                // A cap runs along a naked edge the other way from the face that has it.
                var naked = b.Edges.Where(e => e.Valence == EdgeAdjacency.Naked).Select(e => (e, fwd: b.Trims[e.TrimIndices()[0]].IsReversed())).ToList();
                int Head((BrepEdge e, bool fwd) x) => (x.fwd ? x.e.StartVertex : x.e.EndVertex).VertexIndex;
                int Tail((BrepEdge e, bool fwd) x) => (x.fwd ? x.e.EndVertex : x.e.StartVertex).VertexIndex;
                var loops = new List<(List<(BrepEdge e, bool fwd)> edges, Plane pl, List<Point3d> pts)>();
                while (naked.Count > 0)
                {
                    var loop = new List<(BrepEdge e, bool fwd)> { naked[0] };
                    naked.RemoveAt(0);
                    int k;
                    while (Tail(loop[loop.Count - 1]) != Head(loop[0]) && (k = naked.FindIndex(x => Head(x) == Tail(loop[loop.Count - 1]))) >= 0)
                    {
                        loop.Add(naked[k]);
                        naked.RemoveAt(k);
                    }
                    var curve = new PolyCurve();
                    foreach (var (e, fwd) in loop)
                    {
                        Curve c = e.DuplicateCurve();
                        if (!fwd)
                        {
                            c.Reverse();
                        }
                        curve.Append(c);
                    }
                    List<Point3d> pts = BrepPoly.Points(curve, tol, true);
                    if (Tail(loop[loop.Count - 1]) == Head(loop[0]) && pts.Count > 2 && new PolylineCurve(pts).TryGetPlane(out Plane pl, tol))
                    {
                        loops.Add((loop, pl, pts));
                    }
                }
                bool capped = false;
                foreach (var (edges, pl0, pts) in loops)
                {
                    var flat = loops.Select(l => l.pts.Select(p => BrepPoly.To2(pl0, p)).ToList()).ToList();
                    Point3d first = BrepPoly.To2(pl0, pts[0]);
                    bool Coplanar(List<Point3d> o) => o.All(p => Math.Abs(pl0.DistanceTo(p)) <= tol);
                    // Outer loops are those inside an even number of the other loops in their plane.
                    int Depth(int i) => loops.Where((l, j) => j != i && Coplanar(l.pts) && BrepPoly.In2(flat[j], flat[i][0])).Count();
                    int me = loops.FindIndex(l => l.pts == pts);
                    if (Depth(me) % 2 == 1)
                    {
                        continue;
                    }
                    var holes = Enumerable.Range(0, loops.Count).Where(j => j != me && Coplanar(loops[j].pts) && Depth(j) == Depth(me) + 1 && BrepPoly.In2(flat[me], flat[j][0])).ToList();
                    Plane pl = pl0;
                    if (BrepPoly.Newell(flat[me]).Z < 0)
                    {
                        pl.Flip();
                    }
                    var uv = loops.Where((l, j) => j == me || holes.Contains(j)).SelectMany(l => l.pts).Select(p => BrepPoly.To2(pl, p)).ToList();
                    BrepFace face = b.Faces.Add(b.AddSurface(new PlaneSurface(pl, new Interval(uv.Min(p => p.X) - 1, uv.Max(p => p.X) + 1), new Interval(uv.Min(p => p.Y) - 1, uv.Max(p => p.Y) + 1))));
                    foreach (int j in new[] { me }.Concat(holes))
                    {
                        BrepLoop loop = b.Loops.Add(j == me ? BrepLoopType.Outer : BrepLoopType.Inner, face);
                        foreach (var (e, fwd) in loops[j].edges)
                        {
                            Curve c = e.DuplicateCurve();
                            if (!fwd)
                            {
                                c.Reverse();
                            }
                            c.Transform(Transform.PlaneToPlane(pl, Plane.WorldXY));
                            c.ChangeDimension(2);
                            b.Trims.Add(e, !fwd, loop, b.AddTrimCurve(c)).SetTolerances(tol, tol);
                        }
                    }
                    capped = true;
                }
                if (!capped)
                {
                    return null;
                }
                b.SetTolerancesBoxesAndFlags(true, true, true, true, true, true, true, true);
                return b;
            }

            /// <summary>
            /// Merges neighbouring faces that lie in one plane; false when none is merged.
            /// </summary>
            public bool MergeCoplanarFaces(double tol)
            {
                List<BrepPolyFace> fs = BrepPoly.From(brep, tol, false);
                List<BrepPolyFace> merged = fs == null ? null : BrepPoly.Merge(fs, (a, b) => true, tol);
                if (merged == null || merged.Count >= brep.Faces.Count)
                {
                    return false;
                }
                BrepPoly.Replace(brep, BrepPoly.Build(merged, tol, false, false)[0]);
                return true;
            }

            /// <summary>
            /// The point on this brep closest to p; Point3d.Unset for curved faces.
            /// </summary>
            public Point3d ClosestPoint(Point3d p)
            {
                List<BrepPolyFace> fs = BrepPoly.From(brep, BrepPoly.Tol, true);
                return fs == null || fs.Count == 0 ? Point3d.Unset : fs.Select(f => BrepPoly.Closest(f, p)).OrderBy(q => q.DistanceTo(p)).First();
            }

            /// <summary>
            /// The area of the faces; 0 for curved faces.
            /// </summary>
            public double GetArea() => BrepPoly.From(brep, BrepPoly.Tol, true)?.Sum(BrepPoly.Area) ?? 0;
        }

        extension(Brep)
        {
            /// <summary>
            /// Planar breps bounded by a closed planar curve.
            /// </summary>
            public static Brep[] CreatePlanarBreps(Curve curve, double tol) => Brep.CreatePlanarBreps(new[] { curve }, tol);

            /// <summary>
            /// Planar breps bounded by closed planar curves: in each plane, a curve inside another is a hole of it
            /// and a curve inside a hole starts a new brep. Null when there is none.
            /// </summary>
            public static Brep[] CreatePlanarBreps(IEnumerable<Curve> curves, double tol)
            {
                var cs = curves.Where(c => c != null && c.IsClosed && c.TryGetPlane(out Plane _, tol)).ToList();
                var res = new List<Brep>();
                while (cs.Count > 0)
                {
                    cs[0].TryGetPlane(out Plane pl, tol);
                    if (pl.ZAxis * Vector3d.ZAxis < 0)
                    {
                        pl.Flip();
                    }
                    var group = cs.Where(c => c.IsInPlane(pl, tol)).ToList();
                    cs.RemoveAll(group.Contains);
                    var flat = group.Select(c => BrepPoly.Points(c, tol, true).Select(p => BrepPoly.To2(pl, p)).ToList()).ToList();
                    int Depth(int i) => flat.Where((f, j) => j != i && BrepPoly.In2(f, flat[i][0])).Count();
                    var uv = flat.SelectMany(f => f).ToList();
                    var ux = new Interval(uv.Min(p => p.X) - 1, uv.Max(p => p.X) + 1);
                    var vx = new Interval(uv.Min(p => p.Y) - 1, uv.Max(p => p.Y) + 1);
                    foreach (int i in Enumerable.Range(0, group.Count).Where(i => Depth(i) % 2 == 0))
                    {
                        var b = new Brep();
                        int face = b.Faces.Add(b.AddSurface(new PlaneSurface(pl, ux, vx))).FaceIndex;
                        b.Loops.AddPlanarFaceLoop(face, BrepLoopType.Outer, Segments(group[i]));
                        foreach (int j in Enumerable.Range(0, group.Count).Where(j => Depth(j) == Depth(i) + 1 && BrepPoly.In2(flat[i], flat[j][0])))
                        {
                            b.Loops.AddPlanarFaceLoop(face, BrepLoopType.Inner, Segments(group[j]));
                        }
                        b.SetTolerancesBoxesAndFlags(true, true, true, true, true, true, true, true);
                        res.Add(b);
                    }
                }
                return res.Count > 0 ? res.ToArray() : null;
            }

            /// <summary>
            /// A triangular planar brep on three corners.
            /// </summary>
            public static Brep CreateFromCornerPoints(Point3d a, Point3d b, Point3d c, double tol)
            {
                if (new Line(a, b).DistanceTo(c, false) <= tol || a.DistanceTo(b) <= tol)
                {
                    return null;
                }
                var face = new BrepPolyFace { N = BrepPoly.Unit(Vector3d.CrossProduct(b - a, c - a)), Loops = new List<List<Point3d>> { new List<Point3d> { a, b, c } } };
                return BrepPoly.Build(new List<BrepPolyFace> { face }, tol, false, false)[0];
            }

            /// <summary>
            /// Joins breps along shared edges into as few breps as possible. Breps with curved faces are passed
            /// through as they are.
            /// </summary>
            public static Brep[] JoinBreps(IEnumerable<Brep> breps, double tol)
            {
                var faces = new List<BrepPolyFace>();
                var rest = new List<Brep>();
                foreach (Brep b in breps.Where(x => x != null))
                {
                    List<BrepPolyFace> fs = BrepPoly.From(b, tol, false);
                    if (fs == null)
                    {
                        rest.Add(b.DuplicateBrep());
                    }
                    else
                    {
                        faces.AddRange(fs);
                    }
                }
                return BrepPoly.Build(faces, tol, true, true).Concat(rest).ToArray();
            }

            /// <summary>
            /// Each brep of the first set less every brep of the second: closed solids. Null when a brep is not a
            /// closed planar-faced solid.
            /// </summary>
            public static Brep[] CreateBooleanDifference(IEnumerable<Brep> firstSet, IEnumerable<Brep> secondSet, double tol)
            {
                List<Brep> res = firstSet.ToList();
                foreach (Brep b in secondSet)
                {
                    var next = new List<Brep>();
                    foreach (Brep a in res)
                    {
                        Brep[] d = Difference(a, b, tol);
                        if (d == null)
                        {
                            return null;
                        }
                        next.AddRange(d);
                    }
                    res = next;
                }
                return res.ToArray();
            }

            /// <summary>
            /// A brep on the surface with the trimming loops of the face; null unless the surface is planar.
            /// </summary>
            public static Brep CopyTrimCurves(BrepFace trimSource, Surface surfaceSource, double tol)
            {
                if (!SurfaceKernel.Affine(surfaceSource, out Transform toWorld))
                {
                    return null;
                }
                var pl = new Plane(toWorld * Point3d.Origin, toWorld * Vector3d.XAxis, toWorld * Vector3d.YAxis);
                var loops = trimSource.Loops.OrderBy(l => l.LoopType == BrepLoopType.Outer ? 0 : 1).Select(l =>
                {
                    Curve c = l.To2dCurve();
                    c.ChangeDimension(3);
                    c.Transform(toWorld);
                    return c;
                }).ToList();
                var uv = loops.SelectMany(c => BrepPoly.Points(c, tol, true)).Select(p => BrepPoly.To2(pl, p)).ToList();
                var b = new Brep();
                int face = b.Faces.Add(b.AddSurface(new PlaneSurface(pl, new Interval(uv.Min(p => p.X) - 1, uv.Max(p => p.X) + 1), new Interval(uv.Min(p => p.Y) - 1, uv.Max(p => p.Y) + 1)))).FaceIndex;
                for (int i = 0; i < loops.Count; i++)
                {
                    b.Loops.AddPlanarFaceLoop(face, i == 0 ? BrepLoopType.Outer : BrepLoopType.Inner, Segments(loops[i]));
                }
                b.SetTolerancesBoxesAndFlags(true, true, true, true, true, true, true, true);
                return b;
            }
        }

        /// <summary>
        /// The pieces of a curve between its kinks.
        /// </summary>
        internal static IEnumerable<Curve> Segments(Curve c)
        {
            if (c is PolyCurve pc)
            {
                return pc.Explode().SelectMany(Segments);
            }
            var ts = new List<double>();
            for (double t0 = c.Domain.T0; c.GetNextDiscontinuity(Continuity.G1_continuous, t0, c.Domain.T1, out double t) && t < c.Domain.T1; t0 = t)
            {
                ts.Add(t);
            }
            return ts.Count == 0 ? new[] { c.DuplicateCurve() } : c.Split(ts);
        }

        static Brep[] Difference(Brep a, Brep b, double tol)
        {
            List<BrepPolyFace> A = BrepPoly.From(a, tol, false), B = BrepPoly.From(b, tol, false);
            if (A == null || B == null || !a.IsSolid || !b.IsSolid)
            {
                return null;
            }
            // Rhino3dm cannot tell a solid's orientation, so inward solids come here unflipped.
            List<BrepPolyFace> Outward(List<BrepPolyFace> fs) => BrepPoly.Volume(fs) < 0 ? fs.Select(f => f.Flipped(f.Src)).ToList() : fs;
            (A, B) = (Outward(A), Outward(B));
            // What stays: a outside b (or on it, facing the other way) and, turned over, b inside a.
            var keep = new List<BrepPolyFace>();
            foreach (BrepPolyFace c in BrepPoly.Cells(A, B, tol, null))
            {
                int w = BrepPoly.Where(BrepPoly.Interior(c), c.N, B, tol, out bool same);
                if (w < 0 || (w == 0 && !same))
                {
                    keep.Add(c);
                }
            }
            foreach (BrepPolyFace c in BrepPoly.Cells(B, A, tol, null))
            {
                if (BrepPoly.Where(BrepPoly.Interior(c), c.N, A, tol, out bool _) > 0)
                {
                    keep.Add(c.Flipped(c.Src + A.Count));
                }
            }
            List<Brep> shells = BrepPoly.Build(BrepPoly.Merge(keep, (x, y) => x.Src == y.Src, tol), tol, false, true);
            // An inward-facing shell is a void of the solid around it.
            var solids = shells.Where(s => BrepPoly.Volume(BrepPoly.From(s, tol, false)) > 0).ToList();
            foreach (Brep v in shells.Except(solids))
            {
                solids.FirstOrDefault(s => BrepPoly.Where(v.Vertices[0].Location, Vector3d.ZAxis, BrepPoly.From(s, tol, false), tol, out bool _) > 0)?.Append(v);
            }
            return solids.ToArray();
        }
    }

    /// <summary>
    /// BrepFaceList members of RhinoCommon that Rhino3dm lacks. They live in Rhino.Geometry, which the callers
    /// import, rather than in Rhino.Geometry.Collections, which they do not.
    /// </summary>
    public static class BrepFaceListKernel
    {
        extension(BrepFaceList faces)
        {
            /// <summary>
            /// Splits faces at their kinks: a face on a degree-1 surface becomes one face per planar part. Planar
            /// faces have no kink; false when a curved face has one.
            /// </summary>
            public bool SplitKinkyFaces(double tol) => faces.SplitKinkyFaces(tol, true);

            /// <summary>
            /// See SplitKinkyFaces(double).
            /// </summary>
            public bool SplitKinkyFaces(double tol, bool compact)
            {
                if (faces.Count == 0)
                {
                    return true;
                }
                Brep brep = faces[0].Brep;
                List<BrepPolyFace> fs = BrepPoly.From(brep, tol, false);
                if (fs == null)
                {
                    return !faces.Any(f => !f.IsPlanar(tol) && Enumerable.Range(0, 2).Any(d => f.GetNextDiscontinuity(d, Continuity.G1_continuous, f.Domain(d).T0, f.Domain(d).T1, out double _)));
                }
                List<BrepPolyFace> split = BrepPoly.Merge(fs, (a, b) => a.Src == b.Src, tol);
                if (split.Count > brep.Faces.Count)
                {
                    BrepPoly.Replace(brep, BrepPoly.Build(split, tol, false, false)[0]);
                }
                return true;
            }
        }
    }
}
