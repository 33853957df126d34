/*
 * Builds a roof over a closed curve by handling intersection events from the lowest upward. The
 * constructor makes one sloped RoofSegment per curve segment and one InterLine per vertex, then
 * finds their first InterCorners. ConstructRoof_MainLoop repeatedly takes the lowest corners,
 * merges those that coincide, clips their lines at the corner, starts new lines there and looks
 * for the corners those lines form. A segment whose open lines are all clipped becomes a face. The
 * open lines and the queue of pending corners are shared fields that the finalizing helpers edit
 * while the loop runs.
 */
using MiveMex.Components;
using MiveMex.Geometry;
using MiveMex.Utils;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiveMex.Architecture
{
    public partial class Roof
    {
        internal int segmentCount;
        public List<RoofSegment> RoofSegments = new List<RoofSegment>();
        List<InterLine> InterLines = new List<InterLine>();
        List<InterCorner> InterCorners = new List<InterCorner>();

        double tol = 0.1;
        double angle_tol = 0.001;

        /// <summary>
        /// Static; it is set to the current pass number on every iteration of the main loop.
        /// </summary>
        public static int index = -1;
        
        public Roof(Curve fixedCurve, double angleDegrees, List<RoofSegData> RoofSegDatas,
            double tol_dim, double tol_angle)
        {
            // The parameter is reused and holds radians from this point on.
            angleDegrees = RhinoMath.ToRadians(angleDegrees);
            tol = tol_dim;
            segmentCount = fixedCurve.DuplicateSegments().Count();

            RoofSegments = ProduceInitialRoofSegments(this, fixedCurve, angleDegrees, RoofSegDatas);
            InterLines = ProduceInitialInterLines(RoofSegments);
            // InterCorners is still empty here, so the existence checks in CheckProduceInterCorner
            // find nothing during this first pass.
            InterCorners = ProcessNewInterLines(InterLines);

            ConstructRoof_MainLoop();


            // Zero-angle segments leave only the result list. Lines still open after the loop are
            // detached from their segments' open lists.
            RoofSegments.RemoveAll(x => x.isAngle0);
            foreach (InterLine interLine in InterLines)
            {
                interLine.RoofSegs.ForEach(x => x.InfiniteInterLines.Remove(interLine));
            }

            // Debug output: the still-open lines, and the finalized lines of segments whose Brep
            // is missing or invalid, go to Comp_Debug, whose components are then expired so they
            // recompute.
            var openLines = InterLines.Select(y => new LineCurve(y.line)).ToList();

            var failedSegmentLines = RoofSegments
                .Where(x => x.Brep == null || x.Brep.Any(y => !y.IsValid))
                .SelectMany(x => x.FinalizedInterLines.Select(y => new LineCurve(y.line))).ToList();


            Comp_Debug.GeoBase0 = openLines.Select(x => (GeometryBase)x).ToList();
            Comp_Debug.GeoBase1 = failedSegmentLines.Select(x => (GeometryBase)x).ToList();
            Comp_Debug.DebugComps.ForEach(x => x.ExpireSolution(true));
        }

        /// <summary>
        /// Each pass handles all corners at the lowest Height together. Those corners leave the
        /// queue before finalizing; afterwards the newly started lines become open lines and their
        /// corners join the queue. Passes stop when the queue is empty or after Comp_Debug.index
        /// passes, which is 200 when that index is -1.
        /// </summary>
        private void ConstructRoof_MainLoop()
        {
            int max = Comp_Debug.index == -1 ? 200 : Comp_Debug.index;
            int count = 0;
            while (InterCorners.Any() && count < max)
            {
                count++;
                index = count;
                InterCorners = InterCorners.OrderBy(x => x.Height).ToList();
                var intCrnr = InterCorners.FirstOrDefault();
                // Compares the rounded Height by exact equality.
                var lowestInterCorners = InterCorners.Where(x => x.Height == intCrnr.Height).ToList();

                InterCorners = InterCorners.Except(lowestInterCorners).ToList();

                var mergedInterCorners = MergeInterCornersToBeFinalized(lowestInterCorners);
                var finalizedInterLines = FinalizeInterCorners(mergedInterCorners);

                var allNewInterCorners = ProcessNewInterLines(finalizedInterLines);


                // Lines clipped in this pass are dropped. finalizedInterLines holds the lines
                // started at the finalized corners, and these become open lines.
                InterLines = InterLines.Where(x => !x.isFinalized).ToList();
                InterLines.AddRange(finalizedInterLines);
                InterCorners.AddRange(allNewInterCorners);

            }
        }

        /// <summary>
        /// Segment i takes the angle of the first RoofSegData with index i, converted to radians;
        /// otherwise it uses the shared angle.
        /// </summary>
        private static List<RoofSegment> ProduceInitialRoofSegments(Roof roof, Curve crv, double angle, List<RoofSegData> roofSegDatas)
        {
            var roofSegs = new List<RoofSegment>();
            var crvs = crv.DuplicateSegments();
            for (int i = 0; i < crvs.Length; i++)
            {
                var roofSegData = roofSegDatas.FirstOrDefault(x => x.index == i);
                double ang = roofSegData != null ? RhinoMath.ToRadians(roofSegData.angle_degrees) : angle;
                RoofSegment roofSeg = new RoofSegment(roof, crvs[i], i, ang);
                roofSegs.Add(roofSeg);
            }
            return roofSegs;
        }

        /// <summary>
        /// Each vertex is the start of a segment and pairs that segment with the one before it,
        /// wrapping so that segment 0 pairs with the last one.
        /// </summary>
        private static List<InterLine> ProduceInitialInterLines(List<RoofSegment> RoofSegments)
        {
            var result = new List<InterLine>();
            var lastRoofSegment = RoofSegments.Last();
            foreach (RoofSegment roofSegment in RoofSegments)
            {
                InterLine interLine = new InterLine(roofSegment.line.From, lastRoofSegment, roofSegment);
                result.Add(interLine);
                lastRoofSegment = roofSegment;
            }
            return result;
        }

        /// <summary>
        /// For a new line on roofSeg, the neighbour heading the other way is the only line it is
        /// tested against on this face. The pair may form a corner. When their other segments lie
        /// apart around the polygon, the pair also forms a mid interval, and the segments facing it
        /// are searched for split corners.
        /// </summary>
        private void ProduceRoofSegmentIntersections(RoofSegment roofSeg, InterLine newInterLine, out List<InterCorner> AllNewInterCorners)
        {
            AllNewInterCorners = new List<InterCorner>();
            if (newInterLine == null) return;

            var otherInterLine = roofSeg.GetIntersectingInterLine(newInterLine);
            if (otherInterLine == null) return;

            InterLine increasingLine;
            InterLine decreasingLine;
            if (newInterLine.IsIncreasing[roofSeg])
            {
                increasingLine = newInterLine;
                decreasingLine = otherInterLine;
            }
            else
            {
                increasingLine = otherInterLine;
                decreasingLine = newInterLine;
            }

            var cornerProduced = CheckProduceInterCorner(newInterLine, otherInterLine, InterCorners, tol, angle_tol, out InterCorner newInterCorner);
            if (cornerProduced)
            {
                AllNewInterCorners.Add(newInterCorner);
            }
            // This check runs whether or not a new corner was made.
            var midIntervalProduced = MidInterval.CheckProduceMidInterval(roofSeg, increasingLine, decreasingLine, out MidInterval newMidInterval);
            if (midIntervalProduced)
            {
                roofSeg.MidIntervals.Add(newMidInterval);
                CheckProduceMidInterCorners_MainLoop(newMidInterval, this, out List<InterCorner> MidInterCorners);
                AllNewInterCorners.AddRange(MidInterCorners);
            }
        }

        /// <summary>
        /// All new lines are registered and sorted into their segments before any neighbour lookup,
        /// so lines started in the same batch can pair with each other. Each queued corner whose
        /// segments cover both of a line's segments also gains that line.
        /// </summary>
        private List<InterCorner> ProcessNewInterLines(List<InterLine> newInterLines)
        {
            var newInterCorners = new List<InterCorner>();

            foreach (InterLine newInterLine in newInterLines)
            {
                newInterLine.RoofSegs.ForEach(x => x.InfiniteInterLines.Add(newInterLine));
                newInterLine.RoofSegs.ForEach(x => x.SortInterLines());
                InterCorners.Where(x => !newInterLine.RoofSegs.Except(x.RoofSegs).Any()).ToList().ForEach(x => x.AddInterLine(newInterLine));
            }

            foreach (InterLine interLine in newInterLines)
            foreach (RoofSegment roofSeg in interLine.RoofSegs)
            {
                ProduceRoofSegmentIntersections(roofSeg, interLine, out List<InterCorner> newlyProducedInterCorners);
                newInterCorners.AddRange(newlyProducedInterCorners);
            }

            return newInterCorners;
        }
        /// <summary>
        /// Works on corners at one height. For each of their lines, the corners covering both of
        /// the line's segments are clustered by point within tol, and each cluster is merged into
        /// its first corner. The line goes to the cluster nearest the line's start and is taken
        /// from the others. Finally, each remaining corner gains every open roof line whose
        /// segments it covers.
        /// </summary>
        private List<InterCorner> MergeInterCornersToBeFinalized(List<InterCorner> InterCorners)
        {
            var AllInterCorners = new List<InterCorner>(InterCorners).Distinct().ToList();
            var AllInterLines = AllInterCorners.SelectMany(x => x.InterLines).Distinct().ToList();

            for (int i = 0; i < AllInterLines.Count; i++)
            {
                var interLine = AllInterLines[i];
                var interCorners = AllInterCorners.Where(x => !interLine.RoofSegs.Except(x.RoofSegs).Any()).ToArray();
                if (!interCorners.Any()) continue;

                var pts = interCorners.Select(x => x.pt).ToList();

                // Clusters greedily: each kept point removes the other points within tol and is
                // put back at its place, so pts ends with one point per cluster. Example with tol
                // 0.1: points at x 0, 0.05 and 1 reduce to 0 and 1.
                for (int k = 0; k < pts.Count; k++)
                {
                    var pt = pts[k];
                    pts.RemoveAt(k);
                    var toRemove = pts.Where(x => x.DistanceTo(pt) < tol).ToArray();
                    pts = pts.Except(toRemove).ToList();
                    pts.Insert(k, pt);
                }

                // With one cluster, every covering corner merges into the first one, which also
                // takes the line.
                if (pts.Count == 1)
                {
                    var mainInterCorner = interCorners[0];
                    var toMerge = interCorners.Skip(1).ToArray();
                    MergeInterCornerGroup(mainInterCorner, toMerge);
                    mainInterCorner.AddInterLine(interLine);
                    AllInterCorners = AllInterCorners.Except(toMerge).ToList();
                    continue;
                }

                pts = pts.OrderBy(x => interLine.line.From.DistanceTo(x)).ToList();
                var mainInterCorners = new List<InterCorner>();
                foreach (Point3d pt in pts)
                {
                    var group = interCorners.Where(x => x.pt.DistanceTo(pt) < tol).ToArray();
                    var mainInterCorner = group[0];
                    var toMerge = group.Skip(1).ToArray();
                    MergeInterCornerGroup(mainInterCorner, toMerge);
                    AllInterCorners = AllInterCorners.Except(toMerge).ToList();
                    mainInterCorners.Add(mainInterCorner);
                }

                // The line ends at the nearest cluster. The other corners lose the line and are
                // dropped if fewer than two segments remain, or if fewer than two lines and fewer
                // than three segments remain.
                mainInterCorners[0].AddInterLine(interLine);
                foreach (InterCorner otherInterCorner in mainInterCorners.Skip(1).ToArray())
                {
                    otherInterCorner.RemoveInterLine(interLine);
                    if (otherInterCorner.RoofSegs.Count < 2) AllInterCorners.Remove(otherInterCorner);
                    if (otherInterCorner.InterLines.Count < 2 && otherInterCorner.RoofSegs.Count < 3) AllInterCorners.Remove(otherInterCorner);
                }
            }



            foreach (InterCorner interCorner in AllInterCorners)
            {
                var whichInterLines = InterLines.Where(x => !x.RoofSegs.Except(interCorner.RoofSegs).Any()).ToArray();
                interCorner.AddInterLines(whichInterLines);
            }
            return AllInterCorners;
        }
        /// <summary>
        /// Adds the other corners' lines to interCorner; the other corners themselves are left
        /// unchanged.
        /// </summary>
        private static void MergeInterCornerGroup(InterCorner interCorner, InterCorner[] otherCorners)
        {
            if (otherCorners.Length == 0) return;
            var interLines = otherCorners.SelectMany(x => x.InterLines).Except(interCorner.InterLines).ToArray();
            interCorner.AddInterLines(interLines);
        }



        /// <summary>
        /// Processes the corners in order. The parameter shadows the InterCorners field, so the
        /// removals in FinalizeInterLine do not touch this list. Corners that share a line with the
        /// finalized corner are removed here instead, because that line is now clipped.
        /// </summary>
        private List<InterLine> FinalizeInterCorners(List<InterCorner> InterCorners)
        {
            var finalInterLines = new List<InterLine>();

            while (InterCorners.Any())
            {
                var interCorner = InterCorners[0];
                InterCorners.RemoveAt(0);

                var finalInterLine = FinalizeInterCorner(interCorner);

                // These segments may have just lost their last open line.
                interCorner.RoofSegs.ForEach(x => RemoveRoofSegIfFinalized(x));

                foreach (InterLine interLine in interCorner.InterLines)
                {
                    InterCorner[] ints = InterCorners.Where(x => x.InterLines.Contains(interLine)).ToArray();
                    InterCorners = InterCorners.Except(ints).ToList();
                }
                finalInterLines.AddRange(finalInterLine);
            }

            return finalInterLines;
        }
        /// <summary>
        /// Lines are sorted, then each is clipped at the corner point before any new line is made.
        /// A mid corner splits: its third segment meets both segments of the crossed line. A normal
        /// corner joins the two segments that its lines do not share. Multi and special corners
        /// walk the lines cyclically and start a line wherever consecutive lines share no segment;
        /// lines (1,2) and (3,4) give (4,1) and (2,3). Parallel corners start no line.
        /// </summary>
        private List<InterLine> FinalizeInterCorner(InterCorner interCorner)
        {
            var newlyProducedInterLines = new List<InterLine>();
            interCorner.SortInterLines();
            interCorner.InterLines.ForEach(x => FinalizeInterLine(x, interCorner.pt));

            if (interCorner.isMid)
            {
                var prevInterLine = interCorner.InterLines[0];
                var prevSeg = prevInterLine.RoofSegs[0];
                var nextSeg = prevInterLine.RoofSegs[1];
                var otherSeg = interCorner.RoofSegs.Except(interCorner.InterLines[0].RoofSegs).ToList().FirstOrDefault();

                var fromPrevInterLine = new InterLine(interCorner, otherSeg, prevSeg);
                var toNextInterLine = new InterLine(interCorner, otherSeg, nextSeg);

                newlyProducedInterLines.Add(fromPrevInterLine);
                newlyProducedInterLines.Add(toNextInterLine);
            }
            else if (interCorner.isNormal)
            {
                var firstSeg = interCorner.InterLines[0].RoofSegs.FirstOrDefault(x => !interCorner.InterLines[1].RoofSegs.Contains(x));
                var secondSeg = interCorner.InterLines[1].RoofSegs.FirstOrDefault(x => !interCorner.InterLines[0].RoofSegs.Contains(x));
                var newInterLine = new InterLine(interCorner, firstSeg, secondSeg);
                newlyProducedInterLines.Add(newInterLine);
            }
            else if (interCorner.isMulti || interCorner.isSpecial)
            {
                InterLine prevInterLine = interCorner.InterLines.Last();

                foreach (var currentInterLine in interCorner.InterLines)
                {
                    if (prevInterLine.RoofSegs[1] != currentInterLine.RoofSegs[0])
                    {
                        InterLine interLine = new InterLine(interCorner, prevInterLine.RoofSegs[1], currentInterLine.RoofSegs[0]);
                        newlyProducedInterLines.Add(interLine);
                    }

                    prevInterLine = currentInterLine;
                }
            }
            return newlyProducedInterLines;
        }

        /// <summary>
        /// Queued corners tied to the interval are dropped together with it.
        /// </summary>
        private void FinalizeMidInterval(MidInterval midInterval)
        {
            InterCorners.RemoveAll(x => x.MidIntervals.Contains(midInterval));
            midInterval.roofSeg.MidIntervals.Remove(midInterval);
        }
        /// <summary>
        /// Marks the line, drops queued corners that contain it, moves its end to pt, and hands the
        /// clipped curve to both segments.
        /// </summary>
        private void FinalizeInterLine(InterLine interLine, Point3d pt)
        {
            interLine.isFinalized = true;
            InterCorners.RemoveAll(x => x.InterLines.Contains(interLine));
            interLine.line.To = pt;
            var finalizedCurve = new LineCurve(interLine.line);
            interLine.RoofSegs.ForEach(x => x.FinalizeInterLine(interLine, finalizedCurve));
        }

        /// <summary>
        /// Colinear lines always give a new corner midway between their starts, before the
        /// existence check. Otherwise, if a queued corner already covers their segments, the
        /// missing line joins that corner and no new corner is returned. If not, the infinite lines
        /// must meet within tol at non-negative parameters, allowing a tiny negative, and the
        /// corner is placed on the first line.
        /// </summary>
        private static bool CheckProduceInterCorner(InterLine interLine0, InterLine interLine1,
            List<InterCorner> AllInterCorners, double tol, double angleTol, out InterCorner interCorner)
        {
            interCorner = null;
            var newlyProdInterLines = new List<InterLine> { interLine0, interLine1 };
            var roofSegs = GetDistinctRoofSegs(newlyProdInterLines);

            if (Utils_Vector3d.IsColinear(interLine0.line, interLine1.line, angleTol))
            {
                interCorner = new InterCorner(newlyProdInterLines, roofSegs);
                return true;
            }
            var cornerExists = DoesInterCornerExist(AllInterCorners, roofSegs, out interCorner);
            if (cornerExists)
            {
                var newInterLine = newlyProdInterLines.Except(interCorner.InterLines).FirstOrDefault();
                if (newInterLine != null)
                {
                    interCorner.AddInterLine(newInterLine);
                }
                return false;
            }
            if (roofSegs.Count > 3) return false;
            
            bool intersects = Intersection.LineLine(newlyProdInterLines[0].line, newlyProdInterLines[1].line, out double a, out double b, tol, false);
            if (!intersects) return false;
            if (a < -0.0000000001 || b < -0.0000000001) return false;
            

            interCorner = new InterCorner(newlyProdInterLines[0].line.PointAt(a), newlyProdInterLines, roofSegs);
            return true;
        }



        /// <summary>
        /// Walks the segments strictly inside the interval's relative range. Each unfinished
        /// segment that has its own mid interval facing back at roofSeg, and no corner yet tied to
        /// both intervals, is tested for corners.
        /// </summary>
        private static void CheckProduceMidInterCorners_MainLoop(MidInterval midInterval, Roof roof, out List<InterCorner> MidInterCorners)
        {
            MidInterCorners = new List<InterCorner>();

            for (int i = midInterval.relativeIndex0 + 1; i < midInterval.relativeIndex1; i++)
            {
                var roofSegIndex = midInterval.roofSeg.GetRealIndex(i);
                var otherRoofSeg = roof.RoofSegments[roofSegIndex];
                if (otherRoofSeg.IsFinalized) continue;

                bool hasMidInterval = otherRoofSeg.MidIntervalExists(midInterval.roofSeg, out MidInterval otherMidInterval);
                if (!hasMidInterval) continue;

                bool cornerAlreadyExists = roof.InterCorners.Any(x => x.MidIntervals.Contains(midInterval) &&  x.MidIntervals.Contains(otherMidInterval));
                if (cornerAlreadyExists) continue;

                CheckProduceMidInterCorners_Individual(
                    midInterval, otherMidInterval, roof.InterCorners, roof.tol, roof.angle_tol, out List<InterCorner> interCorners);

                MidInterCorners.AddRange(interCorners);
            }
        }
        /// <summary>
        /// The two planes meet along line0, which is flipped so its Z direction is not negative and
        /// parameters grow with height. Each interval gives the span of line0 inside its region. At
        /// each end of their common span, the recorded crossings at exactly that parameter decide
        /// the result: two crossings give a corner between those two lines, one gives a mid corner
        /// joining that line with the other segment, and none gives nothing.
        /// </summary>
        private static void CheckProduceMidInterCorners_Individual(MidInterval midInterval0, MidInterval midInterval1,
            List<InterCorner> AllInterCorners, double tol, double angleTol, out List<InterCorner> MidInterCorners)
        {
            MidInterCorners = new List<InterCorner>();

            RoofSegment roofSeg0 = midInterval0.roofSeg;
            RoofSegment roofSeg1 = midInterval1.roofSeg;
            Intersection.PlanePlane(roofSeg0.plane, roofSeg1.plane, out Line line0);

            if (line0.Direction.Z < 0) line0.Flip();


            var InterLineParams = new List<MidInterval.InterLineParam>();

            bool hasInterval0 = midInterval0.ProduceMidLineInterval(line0, roofSeg1, InterLineParams, tol, out Interval interval0);
            if (!hasInterval0) return;

            bool hasInterval1 = midInterval1.ProduceMidLineInterval(line0, roofSeg0, InterLineParams, tol, out Interval interval1);
            if (!hasInterval1) return;

            bool overlaps = Utils_Domain.IntervalIntersects(interval0, interval1, out Interval factorInterval);
            if (!overlaps) return;


            var Params = new List<double>();
            Params.Add(factorInterval[0]);
            Params.Add(factorInterval[1]);

            // Endpoints are compared by exact equality with the rounded parameters stored by
            // ProduceMidLineInterval, so an infinite end matches no entry.
            foreach (double param in Params.Distinct().ToList())
            {
                var paramsAtValue = InterLineParams.Where(x => x.param == param).ToList();

                if (paramsAtValue.Count == 2)
                {
                    var interLines = paramsAtValue.Select(x => x.interLine).ToList();
                    var roofSegs2 = interLines.SelectMany(x => x.RoofSegs).Distinct().ToList();

                    // An existing corner that covers these segments only gains the missing line.
                    // FirstOrDefault may yield null, which AddInterLine ignores.
                    bool cornerExists = DoesInterCornerExist(AllInterCorners, roofSegs2, out InterCorner interCorner);

                    if (cornerExists)
                    {
                        var newInterLine = interLines.Except(interCorner.InterLines).FirstOrDefault();
                        interCorner.AddInterLine(newInterLine);
                        continue;
                    }

                    bool intersects = Intersection.LineLine(interLines[0].line, interLines[1].line, out double a, out double b);
                    if (intersects)
                    {
                        interCorner = new InterCorner(interLines[0].line.PointAt(a), interLines, roofSegs2);
                        MidInterCorners.Add(interCorner);
                    }
                    continue;
                }

                if (paramsAtValue.Count == 1)
                {
                    var roofSeg = paramsAtValue[0].roofSeg;
                    var interLine = paramsAtValue[0].interLine;
                    var point = line0.PointAt(param);
                    // The corner's segments are the line's two segments plus the segment whose
                    // plane formed line0.
                    List<RoofSegment> cornerRoofSegs = new List<RoofSegment>(interLine.RoofSegs) { roofSeg };
                    bool cornerExists = DoesInterCornerExist(AllInterCorners, cornerRoofSegs, out InterCorner interCorner);

                    if (cornerExists)
                    {
                        interCorner.AddInterLine(interLine);
                        continue;
                    }

                    interCorner = new InterCorner(point, interLine, midInterval0, midInterval1);
                    MidInterCorners.Add(interCorner);
                    continue;
                }
            }
        }

        /// <summary>
        /// When the segment has no open line left, every roof line and queued corner touching it is
        /// dropped and its face is built.
        /// </summary>
        private void RemoveRoofSegIfFinalized(RoofSegment roofSeg)
        {
            if (!roofSeg.IsFinalized) return;
            InterLines.RemoveAll(x => x.RoofSegs.Contains(roofSeg));
            InterCorners.RemoveAll(y => y.RoofSegs.Contains(roofSeg));

            roofSeg.FinalizeSegment();
        }

        /// <summary>
        /// Finds the first corner whose segments include all the given ones; extra segments are
        /// allowed.
        /// </summary>
        private static bool DoesInterCornerExist(List<InterCorner> InterCorners, List<RoofSegment> RoofSegs, out InterCorner interCorner)
        {
            interCorner = InterCorners.Where(x => !RoofSegs.Except(x.RoofSegs).Any()).FirstOrDefault();
            return interCorner != null;
        }

        /// <summary>
        /// Returns the segments with duplicates removed, ordered by index.
        /// </summary>
        private static List<RoofSegment> GetDistinctRoofSegs(InterLine interLine, MidInterval midInterval0, MidInterval midInterval1)
        {
            return interLine.RoofSegs.Append(midInterval0.roofSeg).Append(midInterval1.roofSeg).Distinct().OrderBy(x => x.index).ToList();
        }

        private static List<RoofSegment> GetDistinctRoofSegs(List<InterLine> interLines)
        {
            return interLines.SelectMany(x => x.RoofSegs).Distinct().OrderBy(x => x.index).ToList();
        }
    }
}
