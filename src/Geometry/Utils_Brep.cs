/*
 * Builds, splits, subtracts and sweeps Rhino Breps. Planar faces are assembled by hand from
 * outline curves with ProducePlanarBrep, inner loops are added with AddHole, and
 * Get2DCurveIsoStatus tags each trim. The split and difference routines first drop duplicate
 * cutters with RemoveDuplicateBreps and keep only those that meet the host, using
 * GetAllIntersectingBreps. They then cut, rejoin the matching cutter pieces and tidy faces with
 * SplitKinkyFaces. The _MultiTolerance wrappers rerun an operation at each tolerance from
 * ProduceMultiToleranceList until CheckResult_MultiToleranceLoop accepts a result that is
 * non-empty and differs from the input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiveMex.Architecture;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using MiveMex.Utils;

namespace MiveMex.Geometry {
    public static class Utils_Brep {
        /// <summary>
        /// Absolute tolerance used by Get2DCurveIsoStatus when comparing 2D trim coordinates with
        /// the surface domain ends. It is separate from the model tolerance passed to each method,
        /// which only decides whether the trim is linear. Being public and static, it is shared by
        /// every caller.
        /// </summary>
        public static double paramTol = 1E-06;

        #region Create

        /// <summary>
        /// Builds a one-face Brep by filling in its vertex, 3D curve, edge, surface, loop and trim
        /// tables directly. It returns the Brep without calling IsValid, so a bad outline yields a
        /// Brep that Rhino may later reject. The outline is reversed in place when it is clockwise,
        /// so the caller's curve changes.
        /// </summary>
        public static Brep ProducePlanarBrep(Curve outerEdges, double tol) {
            if (!outerEdges.IsClosed) {
                throw new Exception("(ProducePlanarBrep method) The outer edge curves provided are not closed!");
            }

            // The outer loop must run counter-clockwise; AddHole relies on this and gives inner
            // loops the opposite, clockwise direction.
            if (outerEdges.ClosedCurveOrientation() == CurveOrientation.Clockwise) {
                outerEdges.Reverse();
            }

            Brep brep = new Brep();

            // Each segment adds one vertex at its start and one 3D curve. Vertex i and curve i
            // therefore share an index, which the edge loop below depends on.
            Curve[] crvs = outerEdges.DuplicateSegments();
            foreach (Curve crv in crvs) {
                brep.Vertices.Add(crv.PointAtStart, tol);
                brep.Curves3D.Add(crv);
            }

            int CrvsLength = crvs.Length;
            int lastIndex = CrvsLength - 1;

            // Edge p runs from vertex p to vertex p+1 over curve p. For a four-segment rectangle
            // this adds edges 0→1, 1→2 and 2→3 here, and the line after the loop adds 3→0 to close
            // the ring.
            for (int p = 0; p < CrvsLength - 1; p++) {
                brep.Edges.Add(p, p + 1, p, tol);
            }

            brep.Edges.Add(lastIndex, 0, lastIndex, tol);

            // The face surface is a flat rectangle spanning the outline's X and Y extent at the
            // box's lowest Z, so the outline is expected to lie in a horizontal plane.
            BoundingBox bb = outerEdges.GetBoundingBox(true);
            Surface surf = NurbsSurface.CreateFromCorners(bb.Corner(true, true, true),
                    bb.Corner(false, true, true),
                    bb.Corner(false, false, true),
                    bb.Corner(true, false, true));

            int surfIndex = brep.AddSurface(surf);

            BrepFace brepface = brep.Faces.Add(surfIndex);
            BrepLoop loop = brep.Loops.Add(BrepLoopType.Outer, brepface);

            // Edge i was built from segment i, so brep.Edges[i] pairs with the pulled-back segment
            // i. Surfaces[0] is the surface added above, since this Brep started empty.
            for (int i = 0; i < CrvsLength; i++) {
                Curve c2d = surf.Pullback(crvs[i], tol);

                int c2dIndex = brep.Curves2D.Add(c2d);
                BrepEdge edge = brep.Edges[i];
                // The trim is not reversed, so it follows the counter-clockwise edge direction
                // that an outer loop needs.
                BrepTrim trim = brep.Trims.Add(edge, false, loop, c2dIndex);
                trim.IsoStatus = Get2DCurveIsoStatus(c2d, brep.Surfaces[0], tol);

                trim.TrimType = BrepTrimType.Boundary;
                trim.SetTolerances(tol, tol);
            }

            return brep;
        }
        /// <summary>
        /// Adds an inner trimming loop to the only face of an existing Brep. The Brep is changed in
        /// place, and the ref parameter is never reassigned. The hole curve should lie inside the
        /// outer loop on the face's plane; nothing here checks that.
        /// </summary>
        public static void AddHole(ref Brep brep, Curve curve, double tol) {
            if (brep.Faces.Count != 1) { throw new Exception("Brep to add hole, doesn't have 1 face. (It has more or less faces!)"); }
            if (!curve.IsClosed) { throw new Exception("Hole curve isn't closed!"); }
            // Inner loops run clockwise, opposite to the counter-clockwise outer loop made by
            // ProducePlanarBrep.
            if (curve.ClosedCurveOrientation() == CurveOrientation.CounterClockwise) { curve.Reverse(); }

            Curve[] segments = curve.DuplicateSegments();
            int lastIndex = segments.Length - 1;
            // The Brep already holds outer-loop vertices, curves and edges, so the indices
            // returned by each Add are kept rather than assumed to start at zero.
            int[] curveIndices = new int[segments.Length];
            int[] vertexIndices = new int[segments.Length];
            int[] edgeIndices = new int[segments.Length];

            for (int i = 0; i < segments.Length; i++) {
                int vertexIndex = brep.Vertices.Add(segments[i].PointAtStart, tol).VertexIndex;
                int curveIndex = brep.Curves3D.Add(segments[i]);

                vertexIndices[i] = vertexIndex;
                curveIndices[i] = curveIndex;
            }
            for (int i = 0; i < segments.Length - 1; i++) {
                int edgeIndex = brep.Edges.Add(vertexIndices[i], vertexIndices[i + 1], curveIndices[i], tol).EdgeIndex;
                edgeIndices[i] = edgeIndex;
            }

            // The closing edge joins the last vertex back to the first, completing the ring in the
            // same way as the outer loop.
            int lastEdgeIndex = brep.Edges.Add(vertexIndices[lastIndex], vertexIndices[0], curveIndices[lastIndex], tol).EdgeIndex;
            edgeIndices[lastIndex] = lastEdgeIndex;

            BrepLoop loop = brep.Loops.Add(BrepLoopType.Inner, brep.Faces[0]);
            for (int i = 0; i < segments.Length; i++) {
                // The hole segments are projected onto the face's surface to get 2D trim curves.
                // Surfaces[0] is taken as the face's surface, which holds for a Brep built by
                // ProducePlanarBrep.
                Curve trimCurve = brep.Surfaces[0].Pullback(segments[i], tol);

                int trimCurveIndex = brep.AddTrimCurve(trimCurve);
                BrepEdge edge = brep.Edges[edgeIndices[i]];
                BrepTrim trim = brep.Trims.Add(edge, false, loop, trimCurveIndex);
                trim.IsoStatus = Get2DCurveIsoStatus(trimCurve, brep.Surfaces[0], tol);

                trim.TrimType = BrepTrimType.Boundary;
                trim.SetTolerances(tol, tol);
            }
        }
        /// <summary>
        /// Classifies a 2D trim curve by where it lies in the surface's UV domain. A linear trim
        /// with constant V is South at the V minimum, North at the V maximum and Y elsewhere. One
        /// with constant U is West, East or X in the same way. Any other curve stays None. For
        /// example, with a V domain of [0, 10], a trim from (0, 0) to (5, 0) is South, and one from
        /// (0, 4) to (5, 4) is Y.
        /// </summary>
        public static IsoStatus Get2DCurveIsoStatus(Curve edge2d, Surface surface, double tol) {
            Interval uDomain = surface.Domain(0);
            Interval vDomain = surface.Domain(1);

            IsoStatus isoStatus = IsoStatus.None;

            if (edge2d.IsLinear(tol)) {
                // Constant V is checked first, so a degenerate trim whose start and end coincide
                // is tagged South, North or Y, never West, East or X.
                if (Utils_Math.AreEqualWithTolerance(edge2d.PointAtStart.Y, edge2d.PointAtEnd.Y, paramTol)) {
                    if (Utils_Math.AreEqualWithTolerance(edge2d.PointAtStart.Y, vDomain[0], paramTol)) {
                        isoStatus = IsoStatus.South;
                    } else if (Utils_Math.AreEqualWithTolerance(edge2d.PointAtStart.Y, vDomain[1], paramTol)) {
                        isoStatus = IsoStatus.North;
                    } else {
                        isoStatus = IsoStatus.Y;
                    }
                } else if (Utils_Math.AreEqualWithTolerance(edge2d.PointAtStart.X, edge2d.PointAtEnd.X, paramTol)) {
                    if (Utils_Math.AreEqualWithTolerance(edge2d.PointAtStart.X, uDomain[0], paramTol)) {
                        isoStatus = IsoStatus.West;
                    } else if (Utils_Math.AreEqualWithTolerance(edge2d.PointAtStart.X, uDomain[1], paramTol)) {
                        isoStatus = IsoStatus.East;
                    } else {
                        isoStatus = IsoStatus.X;
                    }
                }
            }
            return isoStatus;
        }

        #endregion

        #region Split

        /// <summary>
        /// Splits brep2split with a single cutter and rebuilds closed pieces. The host pieces are
        /// joined with the one piece of the cutter that lies nearest the intersection. When the two
        /// do not intersect, the result is empty instead of the input.
        /// </summary>
        public static Brep[] Split_Boolean(Brep brep2split, Brep splitBrep, double tolerance) {
            List<Brep> splitedWallProcessList = new List<Brep>();

            Intersection.BrepBrep(brep2split, splitBrep, tolerance, out Curve[] intCurves, out Point3d[] intPoints);

            if (intCurves.Any())
                {
                    // sameFamilyWallBreps are the cutter's pieces cut by the host, and
                    // doorSplittedBreps are the host's pieces cut by the cutter; the names run the
                    // other way from the roles.
                    List<Brep> sameFamilyWallBreps = splitBrep.Split(brep2split, tolerance).ToList();
                    List<Brep> doorSplittedBreps = brep2split.Split(splitBrep, tolerance).ToList();
                    // When splitBrep does not split there is no piece to join, so the result is empty.
                    if (!sameFamilyWallBreps.Any()) { return splitedWallProcessList.ToArray(); }

                    // The average of every intersection curve's end points is projected onto the
                    // cutter, giving a reference point on the cutter near the cut.
                    List<Point3d> curvesPtns = new List<Point3d>();
                    foreach (Curve crv in intCurves)
                    {
                        curvesPtns.Add(crv.PointAtStart);
                        curvesPtns.Add(crv.PointAtEnd);
                    }

                    Point3d allcurves_avgpt = Utils_Point3d.AveragePoints(curvesPtns);
                    Point3d doorBrepClosestPt_INtoWallBrep = splitBrep.ClosestPoint(allcurves_avgpt);

                    List<double> sameFamilyWallDistances = new List<double>();
                    foreach (Brep wallBrep in sameFamilyWallBreps)
                    {
                        Point3d closestPt = wallBrep.ClosestPoint(doorBrepClosestPt_INtoWallBrep);

                        double dist = closestPt.DistanceTo(doorBrepClosestPt_INtoWallBrep);
                        sameFamilyWallDistances.Add(dist);
                    }

                    // The unsorted copy keeps the original order, so IndexOf finds the first
                    // cutter piece at the minimum distance. On ties the earlier piece wins.
                    List<double> compareList = new List<double>(sameFamilyWallDistances);
                    sameFamilyWallDistances.Sort();
                    int minIndex = compareList.IndexOf(sameFamilyWallDistances[0]);

                    Brep sameFamilyWallMinDist = sameFamilyWallBreps[minIndex];

                    foreach (Brep wallBrep in doorSplittedBreps)
                    {
                        // Every host piece is joined with the same nearest cutter piece, closing
                        // the open side left by the split. JoinBreps can return several Breps, and
                        // all of them are kept.
                        Brep[] joinedSolidBreps = Brep.JoinBreps(new Brep[] { wallBrep, sameFamilyWallMinDist }, tolerance);
                        splitedWallProcessList.AddRange(joinedSolidBreps);
                    }
                }

                for (int i = 0; i < splitedWallProcessList.Count; i++)
                {
                    // SplitKinkyFaces breaks faces at sharp creases left by the join; the Brep is
                    // changed in place.
                    splitedWallProcessList[i].Faces.SplitKinkyFaces(tolerance, true);
                }

                return splitedWallProcessList.ToArray();
            }

        /// <summary>
        /// Uses <see cref="Utils_Brep.GetAllIntersectingBreps"/> method first, so the boolean operation occurs only between the Brep and the Breps that intersect!
        /// Accepts only Brep lists that are closed...
        /// Possibility that this method will not return anything! (Because of tolerance issues...)
        /// </summary>
        public static Brep[] Split_Boolean(Brep brep2split, IEnumerable<Brep> SplitingBrepsEnum, double tol) {

            // hostBrep is the working list of pieces. Each split replaces one entry with its
            // pieces, so it grows as the cutters are applied.
            List<Brep> hostBrep = new List<Brep>() { brep2split };
            Brep[] splitingBreps = RemoveDuplicateBreps(SplitingBrepsEnum);
            Brep[] intersectingBreps = GetAllIntersectingBreps(brep2split, splitingBreps, tol);

            // When no cutter meets the host, the unchanged input is returned as a one-element
            // array.
            if (!intersectingBreps.Any()) { return new Brep[] { brep2split }; }

            List<Brep> intersectingListBrep = intersectingBreps.ToList();
            // Each intersecting cutter is applied in turn to the pieces produced so far, so later
            // cutters act on the results of earlier ones.
            for (int i = 0; i < intersectingListBrep.Count; i++) {
                Brep splittingBrep = intersectingListBrep[i];

                for (int j = 0; j < hostBrep.Count; j++) {
                    Brep hostCurrentBrep = hostBrep[j];

                    Intersection.BrepBrep(hostCurrentBrep, splittingBrep, tol, out Curve[] intCurves, out Point3d[] intPoints);

                    if (intCurves.Any()) {
                        // Intersection segments are joined so that each closed or continuous cut
                        // is handled once, by the inner foreach.
                        Curve[] joinedIntCurves = Curve.JoinCurves(intCurves, tol);

                        List<Brep> sameFamilyBreps = hostCurrentBrep.Split(splittingBrep, tol).ToList();
                        List<Brep> splittedBreps = splittingBrep.Split(hostCurrentBrep, tol).ToList();

                        foreach (Curve joinedCrv in joinedIntCurves) {
                            // A reference point on the cutter is made by averaging the joined
                            // curve's corners and projecting that average onto the cutter. The
                            // host pieces matched are those within tol of the curve's start point,
                            // so they touch that cut.
                            Point3d avgIntCrvPts = Utils_Point3d.AveragePoints(Utils_Curve.GetCorners(joinedCrv));
                            Point3d splittingBrepClosestPt = splittingBrep.ClosestPoint(avgIntCrvPts);
                            Point3d intCrvPt = joinedCrv.PointAtStart;

                            Brep[] sameFamilyBrepsIntCrvClosestPt = sameFamilyBreps.Where(x => intCrvPt.DistanceTo(x.ClosestPoint(intCrvPt)) < tol).ToArray();
                            // This takes the first match. If no splitter piece lies within tol of
                            // the point, as when the splitter did not split, nothing is joined.
                            Brep closestBrepToIntCrv = splittedBreps.Where(x => splittingBrepClosestPt.DistanceTo(x.ClosestPoint(splittingBrepClosestPt)) < tol).FirstOrDefault();
                            if (closestBrepToIntCrv == null) { continue; }

                            // Each matching host piece is replaced by the first Brep that
                            // JoinBreps returns for it and the cutter piece. Any further Breps
                            // from the join are dropped.
                            foreach (Brep wallSameFamily in sameFamilyBrepsIntCrvClosestPt) {
                                int index = sameFamilyBreps.IndexOf(wallSameFamily);
                                sameFamilyBreps[index] = Brep.JoinBreps(new Brep[] { sameFamilyBreps[index], closestBrepToIntCrv }, tol)[0];
                            }
                        }

                        // The split host is swapped for its pieces at the same position. Adding
                        // the list count pushes j past the end, so the inner loop stops after this
                        // host. Remaining hosts are not tested against this cutter, and the next
                        // cutter starts over from index 0.
                        hostBrep.RemoveAt(j);
                        hostBrep.InsertRange(j, sameFamilyBreps);
                        j += hostBrep.Count;
                    }
                }
            }

            // Faces are split at creases only once, after every cutter has been applied.
            for (int i = 0; i < hostBrep.Count; i++) {
                hostBrep[i].Faces.SplitKinkyFaces(tol, true);
            }

            return hostBrep.ToArray();
        }
        /// <summary>
        /// Works like the single-host overload but starts from several hosts. The cutters are
        /// chosen by testing each host against each cutter, so a cutter that meets several hosts
        /// appears once for each of them.
        /// </summary>
        public static Brep[] Split_Boolean(IEnumerable<Brep> Breps2SplitEnumerable, IEnumerable<Brep> SplitBrepsEnumerable, double tol) {

            List<Brep> hostBrep = new List<Brep>(Breps2SplitEnumerable);
            Brep[] splitingBreps = RemoveDuplicateBreps(SplitBrepsEnumerable);
            Brep[] intersectingBreps = GetAllIntersectingBreps(Breps2SplitEnumerable, splitingBreps, tol);

            // When no cutter meets any host, all the input hosts are returned unchanged.
            if (!intersectingBreps.Any()) { return Breps2SplitEnumerable.ToArray(); }

            List<Brep> intersectingListBrep = intersectingBreps.ToList();
            for (int i = 0; i < intersectingListBrep.Count; i++) {
                Brep splittingBrep = intersectingListBrep[i];

                for (int j = 0; j < hostBrep.Count; j++) {
                    Brep hostCurrentBrep = hostBrep[j];

                    Intersection.BrepBrep(hostCurrentBrep, splittingBrep, tol, out Curve[] intCurves, out Point3d[] intPoints);

                    // The body below is the same as in the single-host overload: split both ways,
                    // join the cutter piece found near each cut, and replace the host with its
                    // pieces.
                    if (intCurves.Any()) {
                        Curve[] joinedIntCurves = Curve.JoinCurves(intCurves, tol);

                        List<Brep> sameFamilyBreps = hostCurrentBrep.Split(splittingBrep, tol).ToList();
                        List<Brep> splittedBreps = splittingBrep.Split(hostCurrentBrep, tol).ToList();

                        foreach (Curve joinedCrv in joinedIntCurves) {
                            Point3d avgIntCrvPts = Utils_Point3d.AveragePoints(Utils_Curve.GetCorners(joinedCrv));
                            Point3d splittingBrepClosestPt = splittingBrep.ClosestPoint(avgIntCrvPts);
                            Point3d intCrvPt = joinedCrv.PointAtStart;

                            Brep[] sameFamilyBrepsIntCrvClosestPt = sameFamilyBreps.Where(x => intCrvPt.DistanceTo(x.ClosestPoint(intCrvPt)) < tol).ToArray();
                            Brep closestBrepToIntCrv = splittedBreps.Where(x => splittingBrepClosestPt.DistanceTo(x.ClosestPoint(splittingBrepClosestPt)) < tol).FirstOrDefault();
                            if (closestBrepToIntCrv == null) { continue; }

                            foreach (Brep wallSameFamily in sameFamilyBrepsIntCrvClosestPt) {
                                int index = sameFamilyBreps.IndexOf(wallSameFamily);
                                sameFamilyBreps[index] = Brep.JoinBreps(new Brep[] { sameFamilyBreps[index], closestBrepToIntCrv }, tol)[0];
                            }
                        }

                        hostBrep.RemoveAt(j);
                        hostBrep.InsertRange(j, sameFamilyBreps);
                        j += hostBrep.Count;
                    }
                }
            }

            for (int i = 0; i < hostBrep.Count; i++) {
                hostBrep[i].Faces.SplitKinkyFaces(tol, true);
            }

            return hostBrep.ToArray();
        }

        /// <summary>
        /// Uses <see cref="Utils_Brep.GetAllIntersectingBreps"/> method first, so the boolean operation occurs only between the Brep and the Breps that intersect!
        /// Accepts only Brep lists that are closed... 
        /// If the function doesn't work just change slightly the Brep2split parameter!
        /// Possibility that this method will not return anything! (Because of tolerance issues...)
        /// </summary>
        public static Brep Split_Boolean_GetOneBrep(Brep brep2split, IEnumerable<Brep> SplitingBrepsEnum, Point3d checkClosestPoint, double tol) {
            // Cuts the host and returns only one piece, the one nearest checkClosestPoint, closed
            // off with the cutter pieces that bound it. When no cutter intersects, the input is
            // returned as it is.
            Brep[] splitingBreps = RemoveDuplicateBreps(SplitingBrepsEnum);
            Brep[] intersectingBreps = GetAllIntersectingBreps(brep2split, splitingBreps, tol);

            if (!intersectingBreps.Any()) { return brep2split; }

            /** Perform a first check algorithm, so the boolean operation will occur between the closest... **/

            List<Brep> intersectingListBrep = intersectingBreps.ToList();
            List<Brep> intersectingListGoodForBoolean = new List<Brep>();
            // First pass: each intersecting cutter trims brep2split down to its piece nearest
            // checkClosestPoint, so the host shrinks cutter by cutter. Cutters that split nothing,
            // or no longer meet the shrinking host, are left out of the second pass.
            for (int i = 0; i < intersectingListBrep.Count; i++) {
                Brep splittingBrep = intersectingListBrep[i];

                Intersection.BrepBrep(brep2split, splittingBrep, tol, out Curve[] intCurves, out Point3d[] intPoints);

                if (intCurves.Any()) {
                    List<Brep> hostBrepSplittedSorted = brep2split.Split(splittingBrep, tol).ToList();
                    if (!hostBrepSplittedSorted.Any()) { continue; }
                    // Pieces are ordered by their distance to checkClosestPoint, so the nearest
                    // piece is put first.
                    hostBrepSplittedSorted.Sort((x, y) => {
                        Vector3d reference = new Vector3d(checkClosestPoint - x.ClosestPoint(checkClosestPoint));
                        double distReference = reference.Length;

                        Vector3d vect2 = new Vector3d(checkClosestPoint - y.ClosestPoint(checkClosestPoint));
                        double dist2 = vect2.Length;

                        return distReference.CompareTo(dist2);
                    });

                    brep2split = hostBrepSplittedSorted[0];
                    intersectingListGoodForBoolean.Add(splittingBrep);
                }
            }

            /** Perform the actual boolean operation .**/

            for (int i = 0; i < intersectingListGoodForBoolean.Count; i++) {
                Brep splittingBrep = intersectingListGoodForBoolean[i];

                Intersection.BrepBrep(brep2split, splittingBrep, tol, out Curve[] intCurves, out Point3d[] intPoints);

                if (intCurves.Any()) {
                    Curve[] joinedIntCurves = Curve.JoinCurves(intCurves, tol);

                    // Only the cutter is split here, against the trimmed host; the host itself is
                    // not cut again.
                    Brep[] splittedBreps = splittingBrep.Split(brep2split, tol);

                    foreach (Curve joinedCrv in joinedIntCurves) {
                        Point3d avgIntCrvPts = Utils_Point3d.AveragePoints(Utils_Curve.GetCorners(joinedCrv));
                        Point3d pointOnSplittingBrep = splittingBrep.ClosestPoint(avgIntCrvPts);

                        // The splitter piece lying at the averaged corner point of the
                        // intersection curve is the one joined to the host. If nothing is within
                        // tol, as when the splitter did not split, nothing is joined.
                        Brep closestBrepToIntCrv = splittedBreps.Where(x => new Vector3d(pointOnSplittingBrep - x.ClosestPoint(pointOnSplittingBrep)).Length < tol).FirstOrDefault();
                        if (closestBrepToIntCrv == null) { continue; }

                        // The first Brep from JoinBreps replaces the host, so later joins build on
                        // it.
                        brep2split = Brep.JoinBreps(new Brep[] { brep2split, closestBrepToIntCrv }, tol)[0];
                    }
                }
            }

            // The other split routines pass true as a second argument to SplitKinkyFaces; this
            // call uses one argument only.
            brep2split.Faces.SplitKinkyFaces(tol);
            return brep2split;
        }

        /// <summary>
        /// Retries Split_Boolean with the tolerances from ProduceMultiToleranceList, and stops at
        /// the first result that is non-empty and differs from the inputs. If no tolerance passes,
        /// the result of the last, largest tolerance is returned with null entries removed. The
        /// inputs are returned only when that last result is null.
        /// </summary>
        public static Brep[] Split_Boolean_MultiTolerance(IEnumerable<Brep> Breps2Diff0, IEnumerable<Brep> Breps2Diff1, double startingTolerance) {

            Brep[] Split_BooleanResults = null;
            foreach (double item in ProduceMultiToleranceList(startingTolerance)) {
                Split_BooleanResults = Split_Boolean(Breps2Diff0, Breps2Diff1, item);
                if (CheckResult_MultiToleranceLoop(Breps2Diff0, Split_BooleanResults)) { break; }
            }

            if (Split_BooleanResults == null) { return Breps2Diff0.ToArray(); } else { return Split_BooleanResults.Where(x => x != null).ToArray(); }

        }
        /// <summary>
        /// Single-host form of the wrapper above. The host is wrapped in an array so the check can
        /// compare the result with it. When no cutter intersects, every attempt returns the input,
        /// so all four tolerances are tried and the input comes back.
        /// </summary>
        public static Brep[] Split_Boolean_MultiTolerance(Brep brep2Diff0, IEnumerable<Brep> Breps2Diff1, double startingTolerance) {

            Brep[] Split_BooleanResults = null;
            Brep[] initialRes = new Brep[] { brep2Diff0 };
            foreach (double item in ProduceMultiToleranceList(startingTolerance)) {
                Split_BooleanResults = Split_Boolean(brep2Diff0, Breps2Diff1, item);
                if (CheckResult_MultiToleranceLoop(initialRes, Split_BooleanResults)) { break; }
            }

            if (Split_BooleanResults == null) { return initialRes; } else { return Split_BooleanResults.Where(x => x != null).ToArray(); }

        }

        /// <summary>
        /// Retries Split_Boolean_GetOneBrep with rising tolerances. A result that equals the input,
        /// which is what comes back when nothing intersects, fails the check and triggers the next
        /// tolerance.
        /// </summary>
        public static Brep Split_Boolean_MultiTolerance_GetOneBrep(Brep brep2Diff, IEnumerable<Brep> Breps2Diff1, Point3d checkClosestPoint, double startingTolerance) {
            Brep Split_Boolean_GetOneBrepRes = null;
            Brep[] initialRes = new Brep[] { brep2Diff };
            foreach (double item in ProduceMultiToleranceList(startingTolerance)) {
                Split_Boolean_GetOneBrepRes = Split_Boolean_GetOneBrep(brep2Diff, Breps2Diff1, checkClosestPoint, item);

                Brep[] results = new Brep[] { Split_Boolean_GetOneBrepRes };
                if (CheckResult_MultiToleranceLoop(initialRes, results)) { break; }
            }

            if (Split_Boolean_GetOneBrepRes == null) { return brep2Diff; } else { return Split_Boolean_GetOneBrepRes; }
        }

        /// <summary>
        /// Custom boolean difference between a Brep and Breps that intersect. It is mostly a curve to brep intersection.
        /// Accepts only Brep lists that are closed... 
        /// Possibility that this method will not return anything! (Because of tolerance issues...)
        /// </summary>
        public static Brep[] Split_Custom(Brep brep2split, IEnumerable<Brep> SplitBreps, double tolerance) {
            //Convert Breeps to list
            List<Brep> hostBrep = new List<Brep>() { brep2split };
            // Plain splitting with no rejoining: each cutter cuts the current pieces, and the
            // pieces are returned as they are, so they stay open where they were cut.
            List<Brep> splitBrepList = SplitBreps.ToList();

            for (int j = 0; j < splitBrepList.Count; j++) {
                Brep splitBrep = splitBrepList[j];

                // Pieces from one cutter are only cut by later cutters. The i += hostBrep.Count
                // step ends the pass after the first host this cutter meets.
                for (int i = 0; i < hostBrep.Count; i++) {
                    Intersection.BrepBrep(hostBrep[i], splitBrep, tolerance, out Curve[] intCurves, out Point3d[] intPoints);

                    if (intCurves.Any()) {
                        List<Brep> splitedWallProcessList = hostBrep[i].Split(splitBrep, tolerance).ToList();
                        hostBrep.RemoveAt(i);
                        hostBrep.InsertRange(i, splitedWallProcessList);
                        i += hostBrep.Count;
                    }
                }
            }

            for (int i = 0; i < hostBrep.Count; i++) {
                hostBrep[i].Faces.SplitKinkyFaces(tolerance, true);
            }

            return hostBrep.ToArray();
        }
        /// <summary>
        /// Runs Brep.Split directly at rising tolerances and keeps the first result that is
        /// non-empty and differs from the input. If every attempt fails, the last result is
        /// returned with nulls removed.
        /// </summary>
        public static Brep[] Split_Normal_MultiTolerance(Brep brep2Diff, Brep brep2Extract, double startingTolerance) {

            Brep[] Split_BooleanResults = null;
            Brep[] initialRes = new Brep[] { brep2Diff };
            foreach (double item in ProduceMultiToleranceList(startingTolerance)) {
                Split_BooleanResults = brep2Diff.Split(brep2Extract, item);
                if (CheckResult_MultiToleranceLoop(initialRes, Split_BooleanResults)) { break; }
            }

            if (Split_BooleanResults == null) { return initialRes; } else { return Split_BooleanResults.Where(x => x != null).ToArray(); }

        }
        /// <summary>
        /// The same retry loop as above, wrapped around Split_Custom, so its open, unjoined pieces
        /// are what come back.
        /// </summary>
        public static Brep[] Split_Custom_MultiTolerance(Brep brep2Diff, IEnumerable<Brep> Breps2Extract, double startingTolerance) {

            Brep[] Split_BooleanResults = null;
            Brep[] initialRes = new Brep[] { brep2Diff };
            foreach (double item in ProduceMultiToleranceList(startingTolerance)) {
                Split_BooleanResults = Split_Custom(brep2Diff, Breps2Extract, item);
                if (CheckResult_MultiToleranceLoop(initialRes, Split_BooleanResults)) { break; }
            }

            if (Split_BooleanResults == null) { return initialRes; } else { return Split_BooleanResults.Where(x => x != null).ToArray(); }

        }

        /// <summary>
        /// Apply a custom boolean difference for the Brep and the curve
        /// </summary>
        public static Brep[] Split_Custom_Curve(Brep brep2Split, Curve splitCrv, double tolerance) {
            //Produce sweep

            double tol10 = tolerance * 10;

            // Crossing the start tangent with world Z gives a horizontal vector at right angles to
            // the curve. The profile line runs tol10 to either side of the curve's start, so it is
            // 20 × tolerance long: 0.02 for a tolerance of 0.001.
            Vector3d offsetPerpendVect = Vector3d.CrossProduct(splitCrv.TangentAtStart, Vector3d.ZAxis);
            offsetPerpendVect.Unitize();

            Point3d startPt = splitCrv.PointAtStart + offsetPerpendVect * tol10;
            Point3d endPt = splitCrv.PointAtStart - offsetPerpendVect * tol10;
            Curve profileCurve = new Line(startPt, endPt).ToNurbsCurve();

            // Sweeping the short line along the curve gives a thin ribbon, capped where
            // Sweep_OneRail can, and this ribbon is used as the cutter.
            Brep splitWallWithSweepBrep = Sweep_OneRail(profileCurve, splitCrv, tolerance);

            //Split the two breps
            return brep2Split.Split(splitWallWithSweepBrep, tolerance);
        }
        /// <summary>
        /// Same as the overload above, but the swept cutter is also handed back through splitBrep
        /// so the caller can reuse or show it.
        /// </summary>
        public static Brep[] Split_Custom_Curve(Brep brep2Split, Curve splitCrv, out Brep splitBrep, double tolerance) {
            //Produce sweep

            double tol10 = tolerance * 10;

            Vector3d offsetPerpendVect = Vector3d.CrossProduct(splitCrv.TangentAtStart, Vector3d.ZAxis);
            offsetPerpendVect.Unitize();

            Point3d startPt = splitCrv.PointAtStart + offsetPerpendVect * tol10;
            Point3d endPt = splitCrv.PointAtStart - offsetPerpendVect * tol10;
            Curve profileCurve = new Line(startPt, endPt).ToNurbsCurve();

            splitBrep = Sweep_OneRail(profileCurve, splitCrv, tolerance);

            //Split the two breps
            return brep2Split.Split(splitBrep, tolerance);
        }

        /// <summary>
        /// Sweeps every material profile of a section along one rail and returns one MaterialBrep
        /// per profile, in the order of MaterialProfiles. A closed clockwise rail is reversed in
        /// place, which also changes the caller's curve.
        /// </summary>
        public static List<MaterialBrep> Sweep_CustomSegmented(Curve railCurve, Vector3d railVector, MaterialSection materialSection, double scaleFactor, double tol) {
            if (railCurve.ClosedCurveOrientation() == CurveOrientation.Clockwise) {
                railCurve.Reverse();
            }
            // A single transform is computed at the rail's start parameter from the section plane
            // and railVector, and it places every profile. This keeps the profiles in the same
            // relative position they have in the section.
            Transform orientTransform = Utils_Curve.GetOrientTransform_AtParam(railCurve, railVector, railCurve.Domain[0], materialSection.Plane);

            List<MaterialBrep> sweptMaterials = new List<MaterialBrep>();
            foreach (MaterialProfile matProfile in materialSection.MaterialProfiles) {
                // The profile curve is copied before it is transformed, so the section's stored
                // profiles keep their position.
                Curve planarMatCurve = matProfile.ClosedPlanarCurve.DuplicateCurve();
                planarMatCurve.Transform(orientTransform);

                Brep railMatBrep = Sweep_OneRail(planarMatCurve, railCurve, tol);
                // Creases are split and coplanar faces merged so each swept solid keeps a small
                // face count before it is wrapped with its material name, colour and scale factor.
                railMatBrep.Faces.SplitKinkyFaces(tol, true);
                railMatBrep.MergeCoplanarFaces(tol);

                sweptMaterials.Add(new MaterialBrep(railMatBrep, matProfile.MaterialName, matProfile.Color, scaleFactor, tol));
            }
            return sweptMaterials;
        }
        /// <summary>
        /// Only the first Brep from PerformSweep is used. If capping the open ends fails and
        /// returns null, the uncapped sweep is returned.
        /// </summary>
        public static Brep Sweep_OneRail(Curve profileCurve, Curve sweepCurve, double tol) {
            SweepOneRail sweep = new SweepOneRail();
            Brep sweepCrvBrep = sweep.PerformSweep(sweepCurve, profileCurve)[0];

            return sweepCrvBrep.CapPlanarHoles(tol) ?? sweepCrvBrep;
        }

        #endregion

        #region Boolean

        #region Multi-Tolerance

        /// <summary>
        /// Starts from <see cref="startingTolerance"/> tolerance and increases it 3 times (one by one).
        /// </summary>
        public static double[] ProduceMultiToleranceList(double startingTolerance) {
            // Gives four values: the start, then the start times 10, 100 and 1000. For a start of
            // 0.001 this is 0.001, 0.01, 0.1 and 1.
            List<double> tolList = new List<double>();
            tolList.Add(startingTolerance);

            for (int i = 1; i < 4; i++) {
                double increase = Math.Pow(10, i);
                tolList.Add(startingTolerance * increase);
            }

            return tolList.ToArray();
        }
        /// <summary>
        /// Checks if the <see cref="ResultBreps"/> are null, contains null and if they are the same with the <see cref="InitialBreps"/> are...
        /// </summary>
        public static bool CheckResult_MultiToleranceLoop(IEnumerable<Brep> InitialBreps, Brep[] ResultBreps) {
            // A result is accepted only if it is non-null, has at least one Brep and is not the
            // same set as the input. Null entries inside an accepted array are not checked here;
            // the wrappers filter them afterwards.
            if (ResultBreps == null) { return false; }
            if (!ResultBreps.Any()) { return false; }
            if (AreBrepsSame(InitialBreps, ResultBreps)) { return false; }

            return true;
        }
        /// <summary>
        /// Produces true is it finds one Brep that is the same from Breps1, exists in Breps2
        /// </summary>
        public static bool AreBrepsSame(IEnumerable<Brep> Breps1, IEnumerable<Brep> Breps2) {
            // Two sets count as the same when they have equal counts and every Brep in Breps1
            // matches some Brep in Breps2 by GeometryEquals. The matching is not one-to-one, so
            // {A, A} against {A, B} also counts as the same.
            if (Breps1 == null || Breps2 == null) { return false; }
            if (Breps1.Count() != Breps2.Count()) { return false; }

            foreach (Brep brep in Breps1) {
                bool found = Breps2.Any(x => Brep.GeometryEquals(brep, x));
                if (!found) { return false; }
            }

            return true;
        }
        /// <summary>
        /// Checks if the Brep is Solid and then the SolidOrientation is Outward. Otherwise it tries to fix it.
        /// <para>Ref: Boolean operations: https://discourse.mcneel.com/t/boolean-operation-algorithms/87766/6</para>
        /// </summary>
        public static void PrepareBrepForOperation(ref Brep brep, double tolerance) {
            // An open Brep is capped with a tenth of the tolerance. If capping fails, brep becomes
            // null through the ref parameter and the method returns early, so callers must check
            // for null.
            if (!brep.IsSolid) { brep = brep.CapPlanarHoles(tolerance / 10); }
            if (brep == null) { return; }

            // Flipping an inward-facing solid makes its normals point outward, the orientation
            // Rhino's Boolean operations expect.
            if (brep.SolidOrientation == BrepSolidOrientation.Inward) { brep.Flip(); }
        }

        #endregion

        #region Planar

        /// <summary>
        /// It uses the extrusion of the profile curve in order to produce a Brep
        /// </summary>
        public static Brep ExtrudeBrep(Curve profileCurve, double extrusionDist, double tolerance) {
            // The profile is copied so the caller's curve is neither moved nor changed.
            Curve profileCurveClone = profileCurve.DuplicateCurve();

            Plane plane;
            profileCurveClone.TryGetPlane(out plane);

            // Moving the profile back by half the distance makes the solid symmetric about the
            // original plane. For a distance of 0.3 it spans from -0.15 to +0.15 along the plane
            // normal.
            profileCurveClone.Translate(-((plane.ZAxis) * (extrusionDist / 2)));  //moves curve to the middle of the extrusion

            // The plane's Z axis sets the extrusion direction, and the open ends are capped into a
            // closed solid.
            Brep extrudedBrep = Surface.CreateExtrusion(profileCurveClone, plane.ZAxis * extrusionDist).ToBrep().CapPlanarHoles(tolerance);
            extrudedBrep.Faces.SplitKinkyFaces(tolerance);

            return extrudedBrep;
        }
        /// <summary>
        /// Retries BooleanDifference with rising tolerances, subtracting the single Brep brepDiff1.
        /// BooleanDifference gives back the input when nothing intersects or the Boolean fails, so
        /// such results fail the check and the next tolerance is tried.
        /// </summary>
        public static Brep[] PlanarDifference_MultiTolerance(Brep brepDiff0, Brep brepDiff1, double startingTolerance) {

            Brep[] BooleanDifferenceResults = null;
            Brep[] initialRes = new Brep[] { brepDiff0 };
            Brep[] middleRes = new Brep[] { brepDiff1 };
            foreach (double item in ProduceMultiToleranceList(startingTolerance)) {
                BooleanDifferenceResults = BooleanDifference(brepDiff0, middleRes, item);
                if (CheckResult_MultiToleranceLoop(initialRes, BooleanDifferenceResults)) { break; }
            }

            if (BooleanDifferenceResults == null) { return initialRes; } else { return BooleanDifferenceResults.Where(x => x != null).ToArray(); }
        }

        /// <summary>
        /// Performs the boolean difference of the Brep <see cref="brep"/> and the Breps <see cref="NBreps"/>
        /// Uses <see cref="Utils_Brep.GetAllIntersectingBreps"/> method first, so the boolean operation occurs only between the Brep and the Breps that intersect!
        /// Accepts only Brep lists that are closed... 
        /// </summary>
        public static Brep[] BooleanDifference(Brep brep, IEnumerable<Brep> NBreps, double tolerance) {
            // The host goes into a list because CreateBooleanDifference takes collections on both
            // sides.
            List<Brep> initBrepList = new List<Brep>() { brep };
            Brep[] DiffsBreps = RemoveDuplicateBreps(NBreps);
            Brep[] interBrepFromDiff = GetAllIntersectingBreps(brep, DiffsBreps, tolerance);

            Brep[] boolRes = null;
            // With no intersecting cutter the input is returned without running the Boolean.
            if (!interBrepFromDiff.Any()) { return new Brep[] { brep }; }

            // A negative tolerance returns null straight away and skips the Boolean.
            if (tolerance < 0) { return boolRes; }
            boolRes = Brep.CreateBooleanDifference(initBrepList, interBrepFromDiff, tolerance);

            if (boolRes != null && !boolRes.Any()) {  //the result is there but it is empty => union happened
                boolRes = initBrepList.ToArray();
            }
            // A failed Boolean, which comes back as null, also falls back to the input. This
            // method only returns null for a negative tolerance.
            if (boolRes == null) {
                boolRes = initBrepList.ToArray();
            }
            return boolRes;
        }
        /// <summary>
        /// Starts at startingTolerance and multiplies it by 10 up to six times, so 0.01 gives 0.01
        /// up to 1000. It can return null if every attempt fails.
        /// </summary>
        public static Brep[] BooleanDifference_MultiTolerance(Brep brep, List<Brep> NBreps, double startingTolerance) {

            // The intersecting cutters are chosen once, at the starting tolerance, and that same
            // set is used for every retry.
            List<Brep> initBrepList = new List<Brep>() { brep };
            Brep[] DiffsBreps = RemoveDuplicateBreps(NBreps);
            Brep[] interBrepFromDiff = GetAllIntersectingBreps(brep, DiffsBreps, startingTolerance);

            Brep[] boolRes = null;
            if (!interBrepFromDiff.Any()) { return new Brep[] { brep }; }

            int maxLoopN = 7;
            int count = 1;
            // The tolerance starts at a tenth of the start value because it is multiplied by 10
            // before each try, so the first attempt uses startingTolerance itself.
            double goodTolerance = startingTolerance / 10;
            while (boolRes == null && count < maxLoopN) {
                goodTolerance *= 10;
                count++;

                // The loop stops at the first non-null result. An empty result is replaced by the
                // input, which also ends the loop.
                boolRes = Brep.CreateBooleanDifference(initBrepList, interBrepFromDiff, goodTolerance);

                if (boolRes != null && !boolRes.Any()) {  //the result is there but it is empty => union happened
                    boolRes = initBrepList.ToArray();
                }
            }
            return boolRes;
        }

        /// <summary>
        /// Get all the Breps that exist inside the <paramref name="Breps"/> that intersect the <paramref name="brep"/>.
        /// </summary>
        public static Brep[] GetAllIntersectingBreps(Brep brep, IEnumerable<Brep> Breps, double tolerance) {
            // A Brep counts as intersecting only when the intersection yields curves; a contact at
            // points alone does not count.
            List<Brep> intList = new List<Brep>();

            foreach (Brep nBrep in Breps) {
                Intersection.BrepBrep(brep, nBrep, tolerance, out Curve[] intCurves, out Point3d[] intPoints);
                if (intCurves != null && intCurves.Any()) { intList.Add(nBrep); }
            }

            return intList.ToArray();
        }
        /// <summary>
        /// Get all the Breps that exist inside the <see cref="ConstantBreps"/> that intersect the <see cref="BrepsToCheck"/>.
        /// </summary>
        public static Brep[] GetAllIntersectingBreps(IEnumerable<Brep> ConstantBreps, IEnumerable<Brep> BrepsToCheck, double tolerance) {
            // A cutter is added once for every constant Brep it meets, so the result can hold the
            // same cutter more than once.
            List<Brep> intList = new List<Brep>();

            foreach (Brep cBrep in ConstantBreps) {
                foreach (Brep nBrep in BrepsToCheck) {
                    Intersection.BrepBrep(cBrep, nBrep, tolerance, out Curve[] intCurves, out Point3d[] intPoints);
                    if (intCurves != null && intCurves.Any()) { intList.Add(nBrep); }
                }
            }
            return intList.ToArray();
        }
        /// <summary>
        /// Removes the Breps that are like another Brep, these are duplicates...
        /// </summary>
        public static Brep[] RemoveDuplicateBreps(IEnumerable<Brep> Breps) {
            // The method works on a copy, so the caller's collection is left unchanged.
            List<Brep> brepList = Breps.ToList();

            // Each Brep is taken out, every later GeometryEquals match is removed, and the Brep is
            // put back in its place. The first of each group of duplicates is kept, in its
            // original order.
            for (int i = 0; i < brepList.Count; i++) {
                Brep brep = brepList[i];
                brepList.RemoveAt(i);

                List<Brep> sameBrep = brepList.Where(x => Brep.GeometryEquals(brep, x)).ToList();
                foreach (Brep item in sameBrep) {
                    brepList.Remove(item);
                }

                brepList.Insert(i, brep);  //insert brep back to original position
            }

            return brepList.ToArray();
        }

        #endregion

        #endregion

        /// <summary>
        /// Checks the intersection between Brep and LINEAR(lines, polylines,rectangle) curve. 
        /// <para>Calculates the PLANE that is placed at the intersection</para>
        /// <para>ORIGIN : Intersection Point</para>
        /// <para>X - AXIS : Planar Vector</para>
        /// <para>Z - AXIS : Brep closest Face Normal</para>
        /// </summary>
        public static bool BrepPlacementPlaneAtIntersection(Brep brep, Curve curve, Vector3d planarVect, bool isNormalReverse, out Plane plane, double tol) {
            // plane stays Plane.Unset when the method returns false.
            plane = Plane.Unset;

            // Only the point hits are used; overlap curves are ignored.
            Intersection.CurveBrep(curve, brep, tol, out Curve[] ovelapCrvs, out Point3d[] pts);
            // The check point is the curve end farther from the Brep's box centre. The chosen hit
            // is therefore the one nearest that far end, the side the curve enters from.
            Point3d checkPt = IsBrepCloserToLinearCurveStart(brep, curve) ? curve.PointAtEnd : curve.PointAtStart;
            if (!Utils_Point3d.ClosestPtFromMultiple(pts, checkPt, out Point3d intPt)) {
                return false;
            }

            // The face nearest the hit supplies the normal. The normal is taken at the projected
            // point, and that projected point becomes the plane's origin.
            BrepFace brepFace = ClosestBrepFace(brep, intPt);
            FaceNormalAtClosestPoint(brepFace, intPt, out Point3d curFacePt, out Vector3d normalVect);
            normalVect = isNormalReverse ? -normalVect : normalVect;

            // The plane's X axis is planarVect with its part along the normal removed, and the
            // normal becomes the plane's Z.
            plane = PlaneWithAxisPlanarWithVector(curFacePt, normalVect, planarVect, true);
            return true;
        }

        #region Misc

        public static Brep ClosestBrep(IEnumerable<Brep> Breps, Point3d checkPt) {
            // First() throws on an empty collection. The strict < keeps the earliest Brep when
            // several are equally close.
            Brep chosenOne = Breps.First();
            double closestDist = double.PositiveInfinity;

            foreach (Brep brep in Breps) {
                Point3d closestPt = brep.ClosestPoint(checkPt);
                double dist = closestPt.DistanceTo(checkPt);

                if (dist < closestDist) {
                    chosenOne = brep;
                    closestDist = dist;
                }
            }

            return chosenOne;
        }
        public static MaterialBrep ClosestMBrep(IEnumerable<MaterialBrep> MBreps, Point3d checkPt) {
            // Same search as ClosestBrep, but it measures each MaterialBrep's Brep and returns the
            // wrapper.
            MaterialBrep chosenOne = MBreps.First();
            double closestDist = double.PositiveInfinity;

            foreach (MaterialBrep mbrep in MBreps) {
                Point3d closestPt = mbrep.Brep.ClosestPoint(checkPt);
                double dist = closestPt.DistanceTo(checkPt);

                if (dist < closestDist) {
                    chosenOne = mbrep;
                    closestDist = dist;
                }
            }

            return chosenOne;
        }

        /// <summary>
        /// Closest Face to Point. The <see cref="BrepFace.ClosestPoint"/> is not reliable...
        /// </summary>
        public static BrepFace ClosestBrepFace(Brep brep, Point3d pt) {
            // Brep.Faces[0] requires at least one face. Distance is measured from the point to the
            // face surface at its closest UV parameters, and the first face wins a tie.
            BrepFace chosenBrepFace = brep.Faces[0];
            double closestDist = double.PositiveInfinity;

            foreach (BrepFace face in brep.Faces) {
                face.ClosestPoint(pt, out double u, out double v);
                Point3d ptOnFace = face.PointAt(u, v);
                double dist = ptOnFace.DistanceTo(pt);

                if (dist < closestDist) {
                    closestDist = dist;
                    chosenBrepFace = face;
                }
            }

            return chosenBrepFace;
        }
        public static void FaceNormalAtClosestPoint(BrepFace brepFace, Point3d ptCheck, out Point3d ptOnFace, out Vector3d faceNormalAtPt) {
            // The normal is the face's NormalAt at the projected UV parameters, so it follows the
            // face's orientation.
            brepFace.ClosestPoint(ptCheck, out double u, out double v);
            ptOnFace = brepFace.PointAt(u, v);
            faceNormalAtPt = brepFace.NormalAt(u, v);
        }
        public static bool IsBrepCloserToLinearCurveStart(Brep brep, Curve linearCurve) {
            // The bounding box is aligned to a plane at right angles to the curve's start tangent.
            // The ends are then compared by their distance to the box centre.
            Plane plane = new Plane(Point3d.Origin, linearCurve.TangentAtStart);

            brep.GetBoundingBox(plane, out Box bb);
            double distStart = linearCurve.PointAtStart.DistanceTo(bb.Center);
            double distEnd = linearCurve.PointAtEnd.DistanceTo(bb.Center);

            return (distStart < distEnd);
        }
        public static Plane PlaneWithAxisPlanarWithVector(Point3d origin, Vector3d planeNormal, Vector3d planarVect, bool isPlanarVectX) {
            Plane placementPlane;

            // For X: Y = n × v, then X = Y × n, which gives v's direction with its component along
            // n removed. With n = (0, 0, 1) and v = (1, 1, 5), Y = (-1, 1, 0) and X = (1, 1, 0).
            if (isPlanarVectX) {
                //planar vector we are looking to be the directionVect - X - axis
                Vector3d yAxis = Vector3d.CrossProduct(planeNormal, planarVect);
                Vector3d XAxis = Vector3d.CrossProduct(yAxis, planeNormal);
                placementPlane = new Plane(origin, XAxis, yAxis);
            } else {
                //planar vector we are looking to be the directionVect - Y - axis
                Vector3d XAxis = Vector3d.CrossProduct(planarVect, planeNormal);
                Vector3d yAxis = Vector3d.CrossProduct(planeNormal, XAxis);
                placementPlane = new Plane(origin, XAxis, yAxis);
            }

            return placementPlane;
        }
        /// <summary>
        /// Returns the Brep nearest WallCurveMidPt, the first one if several tie. An empty input
        /// throws when the sorted list is indexed.
        /// </summary>
        public static Brep GetSplitWallBrep(IEnumerable<Brep> SplitBreps, Point3d WallCurveMidPt) {
            Brep[] splittedWallProcessListArray = SplitBreps.ToArray();

            List<double> splittedWallsDistanceList = new List<double>();  //find shortest wall so we can do the boolean difference

            foreach (Brep splittedWall in splittedWallProcessListArray) {
                Point3d wallMidPtBrepClosestPt = splittedWall.ClosestPoint(WallCurveMidPt);
                splittedWallsDistanceList.Add(wallMidPtBrepClosestPt.DistanceTo(WallCurveMidPt));  //compare to curve midpoint
            }

            // Sorting a copy and then looking up the minimum in the unsorted list gives the index
            // of the first Brep at the smallest distance.
            List<double> splittedWallsDistanceListForCompare = new List<double>(splittedWallsDistanceList);
            splittedWallsDistanceList.Sort();

            int indexOfShortestDist = splittedWallsDistanceListForCompare.IndexOf(splittedWallsDistanceList[0]);

            return splittedWallProcessListArray[indexOfShortestDist];
        }

        /// <summary>
        /// Returns the first Brep in list order that lies within tol of pt, which need not be the
        /// nearest one. It returns null when none is close enough.
        /// </summary>
        public static Brep GetClosestBrep(List<Brep> Breps, Point3d pt, double tol) {
            Brep resultBrep = null;
            foreach (Brep brep in Breps) {
                if (brep.ClosestPoint(pt).DistanceTo(pt) <= tol) {
                    resultBrep = brep;
                    break;
                }
            }
            return resultBrep;
        }

        #endregion
    }
}
