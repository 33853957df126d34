/*
 * Joins 2D wall outlines where they meet and reshapes their side curves before breps are built.
 * SolveIntersections runs three steps in a fixed order. First it handles mid intersections, where
 * a wall end lands on the middle of another wall. Next it joins free ends that meet at about the
 * same point, and last each wall builds its breps. The steps share state on each IWallEnd
 * (DoesIntersect, Reverse, TempPolySegmentsAtEnd) and on the PolySegment side curves that
 * PerformConnection changes in place. PrepareCurvesForIntersections and ProduceWalls turn raw
 * curves into the Wall2d list the solver takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiveMex.Utils;
using MiveMex.Geometry;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace MiveMex
{
    //-----------------------------------------------------------------------------
    #region Wall Solver

    public static class Wall2dSolver
    {
        #region Methods

        /// <summary>
        /// The order matters. Mid solving sets DoesIntersect on each end it joins, and the end step
        /// then skips those ends. ProduceBreps runs last so it sees the connected side curves and
        /// the pieces added to each end. A fresh Logger collects the messages of all three steps.
        /// </summary>
        public static Logger SolveIntersections(List<Wall2d> Wall2ds, Tol tol)
        {
            Logger logger = new Logger();
            SolveAllMidIntersections(Wall2ds, logger, tol);
            SolveAllEndIntersections(Wall2ds, logger, tol);
            Wall2ds.ForEach(x => x.ProduceBreps());
            return logger;
        }


        /// <summary>
        /// Curves is passed by ref because it is replaced by a null-free copy and then edited:
        /// split curves are removed and their pieces appended. Split points are gathered first from
        /// self crossings and then from pairwise crossings, and all splitting happens at the end.
        /// </summary>
        public static void PrepareCurvesForIntersections(ref List<Curve> Curves, Logger logger, double tol)
        {
            logger.AddLog(LogType.Success, 0, "Preparing curves for intersections:");

            //removes null keys
            Curves = Curves.Where(x => x is not null).ToList();

            //detects curve self intersections
            List<Curve> curvesToSplit = new();
            // Kept parallel to curvesToSplit, so entry i holds the split parameters of
            // curvesToSplit[i].
            List<double[]> splitParamsPerCurve = new();
            for (int i = 0; i < Curves.Count; i++)
            {
                Curve curve = Curves[i];
                // CurveSelf reports both parameters of each crossing on the same curve, so both
                // ParameterA and ParameterB are kept as split points.
                CurveIntersections curveIntersect = Intersection.CurveSelf(curve, tol);

                if (curveIntersect.Any())
                {
                    double[] parameters = curveIntersect.Select(x => x.ParameterA).Concat(curveIntersect.Select(x => x.ParameterB)).ToArray();
                    curvesToSplit.Add(curve);
                    splitParamsPerCurve.Add(parameters);
                }
            }

            //gets cross intersections
            foreach (IndexCouple indexCouple in Utils_List.GetSingleLoopIndexCouples(Curves.Count))
            {
                // Each unordered pair of curves is visited once by the index couples.
                Curve curve0 = Curves[indexCouple.index0];
                Curve curve1 = Curves[indexCouple.index1];

                // Hits at either domain end of either curve are dropped, so curves that only touch
                // end to end are not split there. The test is exact equality on the parameter.
                IntersectionEvent[] intersectionEvents = (Intersection.CurveCurve(curve0, curve1, tol, tol))
                    .Where(x => x.ParameterA != curve0.Domain[0] & x.ParameterA != curve0.Domain[1])
                    .Where(x => x.ParameterB != curve1.Domain[0] & x.ParameterB != curve1.Domain[1])
                    .ToArray();

                if (intersectionEvents.Length > 0)
                {
                    // A curve already queued, by a self crossing or an earlier pair, gets the new
                    // parameters appended to its array instead of a second entry, so it is split
                    // only once.
                    int index0 = curvesToSplit.IndexOf(curve0);
                    if (index0 == -1)
                    {
                        double[] parameters0 = intersectionEvents.Select(x=> x.ParameterA).ToArray();
                        curvesToSplit.Add(curve0);
                        splitParamsPerCurve.Add(parameters0);
                    }
                    else
                    {
                        splitParamsPerCurve[index0] = splitParamsPerCurve[index0].Concat(intersectionEvents.Select(x => x.ParameterA)).ToArray();
                    }

                    int index1 = curvesToSplit.IndexOf(curve1);
                    if (index1 == -1)
                    {
                        double[] parameters1 = intersectionEvents.Select(x => x.ParameterB).ToArray();
                        curvesToSplit.Add(curve1);
                        splitParamsPerCurve.Add(parameters1);
                    }
                    else
                    {
                        splitParamsPerCurve[index1] = splitParamsPerCurve[index1].Concat(intersectionEvents.Select(x => x.ParameterB)).ToArray();
                    }
                }
            }

            //splits curves at the intersections
            if (curvesToSplit.Any())
            {
                logger.AddLog(LogType.Success, 1, "Some curves will be split.");
            }
            
            // Each split sits in its own try, so one failure is logged and the rest still run.
            for (int i = 0; i < curvesToSplit.Count; i++)
            {
                try
                {
                    Curve curveToSplit = curvesToSplit[i];
                    // Duplicates are removed, for example the same parameter reported by two
                    // crossings. Domain ends are dropped and the rest are sorted ascending. On
                    // domain [0,4] the raw values {2, 0.5, 2, 0} become {0.5, 2}, which gives
                    // three pieces.
                    double[] splitParams = splitParamsPerCurve[i].
                        Distinct().Where(x => x != curveToSplit.Domain[0] & x != curveToSplit.Domain[1]).
                        OrderBy(x => x).ToArray();

                    //Split the curve; a failed split (null) goes to the catch below with the
                    //curve still in the list
                    Curve[] curveSplitted = curveToSplit.Split(splitParams) ?? throw new InvalidOperationException("Split failed.");

                    //Remove the split curve from the list and add the new curves
                    Curves.Remove(curveToSplit);
                    // The pieces are appended at the end of Curves, so the list order changes
                    // after a split.
                    Curves.AddRange(curveSplitted);
                }

                //Catch the exception if it happens and log it
                catch (Exception)
                {
                    // When a split throws or fails, the curve has not yet been removed, so the
                    // unsplit curve stays in Curves.
                    logger.AddLog(LogType.Warning, 1, "Some split operations failed!");
                }
            }
        }


        /// <summary>
        /// Builds one Wall2d per curve, passing the loop index i as the wall index. Curves rejected
        /// by ProduceWall2d are skipped, so a wall's position in the returned list can differ from
        /// i.
        /// </summary>
        public static List<Wall2d> ProduceWalls(List<Curve> curves, double[] thicknesses, double[] offsetDistances, double wallHeight, double centerLocation, double divideDistance,
            List<string> materials, List<System.Drawing.Color> colors,
            Logger logger, Tol tol)
        {
            logger.AddLog(LogType.Success, 0, "Starting wall production:");

            List<Wall2d> wall2ds = new();
            for (int i = 0; i < curves.Count; ++i)
            {
                // A false return means no usable wall came from this curve, and the out value is
                // not added.
                bool isValidWall = Wall2d.ProduceWall2d(curves[i], i, centerLocation, thicknesses, offsetDistances, wallHeight, divideDistance,
                    materials, colors,
                    out Wall2d wall2d, logger, tol);
                if (isValidWall)
                {
                    wall2ds.Add(wall2d);
                }
            }

            logger.AddLog(LogType.Success, 0, "Wall production has finished.");

            return wall2ds;
        }


        /// <summary>
        /// Each wall in turn acts as the cutting wall. The pool of candidate ends is shared across
        /// all walls. Once an end lies on a cutting wall's middle it leaves the pool, so no later
        /// wall can claim it. This happens even when its MidIntersection turns out invalid.
        /// </summary>
        private static void SolveAllMidIntersections(List<Wall2d> Wall2ds, Logger logger, Tol tol)
        {
            logger.AddLog(LogType.Success, 0, "MidIntersection Solution has started:");

            //init the pool of wallEnds that are valid and exist
            List<IWallEnd> availableWallEnds = Wall2ds.SelectMany(x => x.WallEnds).ToList();

            // A copy is used as a queue so the caller's list is not emptied. Every wall cuts
            // exactly once.
            List<Wall2d> wall2dsLeft = new(Wall2ds);
            while (wall2dsLeft.Any())
            {
                Wall2d cuttingWall = wall2dsLeft[0];
                wall2dsLeft.RemoveAt(0);

                List<MidIntersection> midIntersectionsOnLEFT = new();
                List<MidIntersection> midIntersectionsOnRIGHT = new();

                for (int i = 0; i < availableWallEnds.Count; i++)
                {
                    IWallEnd intersectingWallEnd = availableWallEnds[i];
                    // A wall's own ends never intersect its own middle.
                    bool wallCouldIntersect = !cuttingWall.WallEnds.Contains(intersectingWallEnd);
                    if (!wallCouldIntersect)
                        continue;

                    // The bounds test runs first, so only ends near the wall pay for the
                    // closest-parameter search.
                    bool insideCuttingBounds = cuttingWall.Bounds.IsPointInside((intersectingWallEnd.EndPoint));
                    if (!insideCuttingBounds)
                        continue;

                    // The same parameter feeds IsPointOnMid and then MidIntersection, which uses
                    // it to pick the side.
                    double param = Utils_Curve.ClosestParameter(cuttingWall.BaseCurve, intersectingWallEnd.EndPoint);
                    bool intersects = cuttingWall.IsPointOnMid(intersectingWallEnd.EndPoint, param);
                    if (!intersects)
                        continue;

                    // Decrementing i after RemoveAt keeps the loop on the element that has moved
                    // into slot i.
                    availableWallEnds.RemoveAt(i);
                    i--;
                
                    // The constructor already sets Reverse on the end and computes its connection
                    // args against the cutting wall.
                    MidIntersection midInter = new(cuttingWall, intersectingWallEnd, param, tol);
                    // An invalid intersection is only logged. Its end is already out of the pool,
                    // and Solve is not called for it, so this step does not set its DoesIntersect.
                    // The Reverse flag set in the constructor stays.
                    if (!midInter.IsValid(out string errorLog))
                    {
                        logger.AddLog(LogType.Warning, 1, errorLog);
                        continue;
                    }
                
                    // Ends on the left are later joined against the cutting wall's Curve_L, and
                    // ends on the right against Curve_R.
                    List<MidIntersection> intersectionListToAdd = midInter.IsOnLEFT ? midIntersectionsOnLEFT : midIntersectionsOnRIGHT;
                    intersectionListToAdd.Add(midInter);
                }

                int intersectionsFoundOnLEFT = midIntersectionsOnLEFT.Count;
                int intersectionsFoundOnRIGHT = midIntersectionsOnRIGHT.Count;

                if (intersectionsFoundOnRIGHT > 0)
                { logger.AddLog(LogType.Success, 1, intersectionsFoundOnRIGHT + " midIntersections were found on the right of wall " + cuttingWall.Index); }
                if (intersectionsFoundOnLEFT > 0)
                { logger.AddLog(LogType.Success, 1, intersectionsFoundOnLEFT + " midIntersections were found on the left of wall " + cuttingWall.Index); }

                // The two sides are solved independently of each other.
                MidIntersection.SolveIntersectionsOnWallSide(midIntersectionsOnLEFT, cuttingWall.Curve_L, logger, tol.dim);
                MidIntersection.SolveIntersectionsOnWallSide(midIntersectionsOnRIGHT, cuttingWall.Curve_R, logger, tol.dim);

                //log the content of each MidIntersection
                foreach (MidIntersection midInter in midIntersectionsOnLEFT)
                {
                    // Each MidIntersection keeps its own Logger, whose entries are copied into the
                    // main one.
                    logger.AddLogsFrom(midInter);
                }

                foreach (MidIntersection midInter in midIntersectionsOnRIGHT)
                {
                    logger.AddLogsFrom(midInter);
                }

            }

            logger.AddLog(LogType.Success, 0, "MidIntersection Solution has finished.");

        }

        private static void SolveAllEndIntersections(List<Wall2d> Wall2ds, Logger logger, Tol tol)
        {
            // Walls with closed base curves have no free ends and are left out. Ends already
            // joined mid-wall are also left out. Sorting by sortTotal, then sortX, puts ends at
            // nearly the same place next to each other, which the scan below depends on; sortTotal
            // alone would let an end elsewhere on the same X + Y line, such as (700,-700) beside
            // (0,0), fall between them.
            List<IWallEnd> wallEndsNotSolved =
                Wall2ds.Where(x => !x.BaseCurve.IsClosed).
                    SelectMany(x => x.WallEnds).Where(x => !x.DoesIntersect).
                    OrderBy(x => x.sortTotal).ThenBy(x => x.sortX).ToList();
            // Greedy grouping: the first unsolved end seeds a group, and the ends right after it
            // in sort order join while they stay within tolerance.
            while (wallEndsNotSolved.Any())
            {
                IWallEnd seedWallEnd = wallEndsNotSolved[0];
                wallEndsNotSolved.RemoveAt(0);

                List<IWallEnd> wallEndsToSolve = new();
                // There is no increment. A match is removed, so the next end moves into slot i,
                // and any miss ends the scan.
                for (int i = 0; i < wallEndsNotSolved.Count;)
                {
                    // Because the list is sorted by sortTotal, the scan stops at the first end
                    // that falls outside tol.dim on sortTotal or sortX. With tol.dim = 0.01, an
                    // end whose sortTotal differs from the seed end's by 0.02 stops the scan.
                    bool endLocationFoundToBeToFar = Math.Abs(seedWallEnd.sortTotal - wallEndsNotSolved[i].sortTotal) > tol.dim ||
                        Math.Abs(seedWallEnd.sortX - wallEndsNotSolved[i].sortX) > tol.dim;

                    if (endLocationFoundToBeToFar) 
                        break;

                    // The sort keys only pre-filter, and this is the real distance check. The scan
                    // also stops at the first end too far from the seed, leaving that end for a
                    // later seed.
                    if (seedWallEnd.EndPoint.DistanceTo(wallEndsNotSolved[i].EndPoint) > tol.dim) 
                        break;

                    wallEndsToSolve.Add(wallEndsNotSolved[i]);
                    wallEndsNotSolved.RemoveAt(i);
                }

                // A lone end with no partner within tolerance is left unjoined. The seed end is
                // put first, so its EndPoint becomes the joint's shared point.
                if (wallEndsToSolve.Any())
                {
                    wallEndsToSolve.Insert(0, seedWallEnd);
                    SolveEndIntersection(wallEndsToSolve, tol);
                }
            }
        }
        /// <summary>
        /// Joins a group of two or more ends at the seed's EndPoint. Each neighbouring pair, in
        /// angle order, has its left and right side curves connected, unless their tangents are
        /// reversed within 0.1 as AreReverse measures it. Where a side curve's end is not exactly
        /// at the shared point, a straight segment to that point is added to the end's
        /// TempPolySegmentsAtEnd.
        /// </summary>
        private static void SolveEndIntersection(List<IWallEnd> wallEnds, Tol tol)
        {
            Point3d pointAtEnd = wallEnds[0].EndPoint;

            // The ends are sorted by their angle from the X axis (0 to 360, counter-clockwise), so
            // neighbours in the list are the walls to be joined side to side around the joint.
            // Each end's left side is joined to the next end's right side. The last end's left
            // side is joined to the first end's right side to close the ring.
            List<IWallEnd> orderedCCWwallEnds = wallEnds.
                OrderBy(x => x.TangentAngularDir.XY_X).ToList();

            foreach (IWallEnd wallEnd in orderedCCWwallEnds)
            {
                wallEnd.DoesIntersect = true;
                // Every end in the group is marked joined, so later steps treat it as solved.
                // Reverse is taken from IsStart here, while the mid step chooses it by side.
                wallEnd.Reverse = wallEnd.IsStart;
            }

            // The closing pair (last end's left, first end's right) is handled before the loop.
            // With two ends, the loop's single pass joins first.L to last.R, and this block joins
            // last.L to first.R.
            IWallEnd lastWallEnd = orderedCCWwallEnds.Last();

            PolySegment finalPolyToAppend = null;
            IWallEnd firstWallEnd = orderedCCWwallEnds.First();

            AngularDirection2d tangentAng = firstWallEnd.TangentAngularDir;
            if (!tangentAng.AreReverse(lastWallEnd.TangentAngularDir, 0.1) && PolySegment.ConnectPolyCurvesAtEnds
                (lastWallEnd.Curve_L, firstWallEnd.Curve_R,
                lastWallEnd.IsStart, firstWallEnd.IsStart,
                tol.dim, out ConnectionArgs argsLast, out ConnectionArgs argsFirst))
            {
                firstWallEnd.Curve_R.PerformConnection(argsFirst, firstWallEnd.IsStart);
                lastWallEnd.Curve_L.PerformConnection(argsLast, lastWallEnd.IsStart);
            }

            // This reads PointAtRIGHT after the connection, which may have moved it, and compares
            // it exactly with the shared point.
            if (firstWallEnd.PointAtRIGHT != pointAtEnd)
            {
                LineSegment lineSeg = new LineSegment(firstWallEnd.PointAtRIGHT, pointAtEnd);
                PolySegment polyLine_R = new PolySegment(lineSeg);
                firstWallEnd.TempPolySegmentsAtEnd.Add(polyLine_R);
            }

            // The last end's left segment is held back and appended after the loop. That keeps its
            // list in the same order as every other end: the right-side segment (added in the
            // loop) first, then the left one.
            if (lastWallEnd.PointAtLEFT != pointAtEnd)
            {
                LineSegment lineSeg = new LineSegment(pointAtEnd, lastWallEnd.PointAtLEFT);
                finalPolyToAppend = new PolySegment(lineSeg);
            }

            for (int i = 0; i < orderedCCWwallEnds.Count - 1; i++)
            {
                IWallEnd wallEnd0 = orderedCCWwallEnds[i];
                IWallEnd wallEnd1 = orderedCCWwallEnds[i + 1];

                tangentAng = wallEnd0.TangentAngularDir;
                if (!tangentAng.AreReverse(wallEnd1.TangentAngularDir, 0.1) && PolySegment.ConnectPolyCurvesAtEnds
                    (wallEnd0.Curve_L, wallEnd1.Curve_R,
                    wallEnd0.IsStart, wallEnd1.IsStart,
                    tol.dim, out ConnectionArgs args0, out ConnectionArgs args1))
                {
                    wallEnd0.Curve_L.PerformConnection(args0, wallEnd0.IsStart);
                    wallEnd1.Curve_R.PerformConnection(args1, wallEnd1.IsStart);
                }

                // The segments run from the shared point to the left point, and from the right
                // point to the shared point. For every end, the right piece comes before the left
                // one in its list.
                if (wallEnd0.PointAtLEFT != pointAtEnd)
                {
                    LineSegment lineSeg = new LineSegment(pointAtEnd, wallEnd0.PointAtLEFT);
                    PolySegment polyLine_L = new PolySegment(lineSeg);
                    wallEnd0.TempPolySegmentsAtEnd.Add(polyLine_L);
                }

                if (wallEnd1.PointAtRIGHT != pointAtEnd)
                {
                    LineSegment lineSeg = new LineSegment(wallEnd1.PointAtRIGHT, pointAtEnd);
                    PolySegment polyLine_R = new PolySegment(lineSeg);
                    wallEnd1.TempPolySegmentsAtEnd.Add(polyLine_R);
                }
            }

            if (finalPolyToAppend != null)
            {
                lastWallEnd.TempPolySegmentsAtEnd.Add(finalPolyToAppend);
            }
        }

        #endregion Methods



        //-----------------------------------------------------------------------------
        #region Class

        public class MidIntersection : ILogger
        {
            #region Properties

            /// <summary>
            /// This is the intersecting end's own list, so pieces added here land in the list
            /// shared with that IWallEnd.
            /// </summary>
            private List<PolySegment> TempPolySegmentsAtEnd => _wallEnd.TempPolySegmentsAtEnd;

            public ConnectionArgs StartArgsOnCutting => _cuttingArgs_S;

            //---------------
            public Logger Logger => _logger;
            /// <summary>
            /// The side flag is reused as the trim-side argument for ConnectPolyCurve.
            /// </summary>
            private bool isNormalTrimSide => _isLEFT;

            public bool IsOnLEFT => _isLEFT;

            public bool IsStart => _wallEnd.IsStart;
            #endregion Properties

            #region Fields

            private Logger _logger = new Logger();

            /// <summary>
            /// On the left side, S is the end's left curve and E its right curve. On the right side
            /// they are swapped.
            /// </summary>
            private PolySegment _curve_S;
            private PolySegment _curve_E;

            private IWallEnd _wallEnd;

            /// <summary>
            /// These are positions on the cutting curve where the S and E curves meet it. The mid
            /// piece of the cutting curve runs between them, and _args_S/_args_E mark the matching
            /// points on the end's own curves.
            /// </summary>
            private ConnectionArgs _cuttingArgs_S;
            private ConnectionArgs _cuttingArgs_E;

            private ConnectionArgs _args_S;
            private ConnectionArgs _args_E;

            /// <summary>
            /// These flags stop Solve from connecting a side curve a second time after
            /// SolveAdjacentIntersectingMidIntersections has already done it.
            /// </summary>
            public bool IsSolved_S;
            public bool IsSolved_E;

            public bool DoesIntersect_S;
            public bool DoesIntersect_E;

            private bool _isLEFT;

            /// <summary>
            /// Set when an earlier intersection on the same side comes from the same wall. Solving
            /// it first recomputes the end's args from closest points.
            /// </summary>
            private bool _intersectionConflict;

            /// <summary>
            /// Set when the preceding intersection lay inside this one, so no piece was put at
            /// index 0 of this end's list.
            /// </summary>
            private bool _isSolvedWithoutPieceAtStart;

            private int _wallIndex;

            private Tol _tol;

            #endregion Fields

            #region Constructors
            /// <summary>
            /// The side is decided first because it chooses the S/E curves, the cutting side and
            /// Reverse. When S connects, the E connection is computed with _cuttingArgs_S as an
            /// extra input. Otherwise E is connected on its own.
            /// </summary>
            public MidIntersection(Wall2d cuttingWall, IWallEnd intersectingWallEnd, double param, Tol tol)
            {
                _wallEnd = intersectingWallEnd;
                _wallIndex = cuttingWall.Index;
                _tol = tol;

                _isLEFT = CheckIntersectionWallSide(cuttingWall, intersectingWallEnd, param);

                PolySegment cuttingCurve;

                //Evaluate left or right based on the trim curve
                if (_isLEFT)
                {
                    _curve_S = _wallEnd.Curve_L;
                    _curve_E = _wallEnd.Curve_R;
                    // Left gives Reverse = !IsStart and right gives Reverse = IsStart.
                    _wallEnd.Reverse = !IsStart;
                    cuttingCurve = cuttingWall.Curve_L;
                }

                else
                {
                    _curve_S = _wallEnd.Curve_R;
                    _curve_E = _wallEnd.Curve_L;
                    _wallEnd.Reverse = IsStart;
                    cuttingCurve = cuttingWall.Curve_R;
                }

                DoesIntersect_S = PolySegment.ConnectPolyCurve(_curve_S, cuttingCurve, intersectingWallEnd.IsStart, true, isNormalTrimSide,
                _tol.dim, out _args_S, out _cuttingArgs_S);

                if (DoesIntersect_S)
                {
                    DoesIntersect_E = PolySegment.ConnectPolyCurve(_curve_E, cuttingCurve, intersectingWallEnd.IsStart, isNormalTrimSide,
                    _cuttingArgs_S, true, _tol.dim, out _args_E, out _cuttingArgs_E);
                }

                else
                {
                    DoesIntersect_E = PolySegment.ConnectPolyCurve(_curve_E, cuttingCurve, intersectingWallEnd.IsStart, true, isNormalTrimSide,
                    _tol.dim, out _args_E, out _cuttingArgs_E);
                }

            }
            #endregion Constructors

            #region Methods
            /// <summary>
            /// Valid only when both sides reached the cutting curve. The message names E as failed
            /// whenever E is false, including when both fail. It names S only when E succeeded.
            /// </summary>
            public bool IsValid(out string errorLog)
            {
                errorLog = "";
                if (DoesIntersect_S && DoesIntersect_E)
                {
                    return true;
                }

                else
                {
                    string endName = IsStart ? " start" : " end";
                    string failedSideText = DoesIntersect_E ? " doesIntersect_S is false!" : " doesIntersect_E is false!";
                    errorLog = "Warning: A midIntersection between wall " + _wallIndex.ToString() + " and wall " +
                        (_wallEnd.Wall).Index.ToString() + endName + " was invalid." +
                        failedSideText + " _isOnLEFT = " + IsOnLEFT + ".";
                    
                    return false;
                }
            }


            #region Static Methods
            /// <summary>
            /// Decides whether two intersections, next to each other along the cutting curve,
            /// overlap. If midInter0's E arg is at or before midInter1's S arg, they don't.
            /// Otherwise the direction from midInter1's S point to midInter0's E point is measured
            /// against each end's tangent, and they overlap when midInter0's angle is the smaller.
            /// </summary>
            public static bool CheckMidMidIntersection(MidIntersection midInter0, MidIntersection midInter1, out string logMessage)
            {
                logMessage = "";
                string stringPlace0 = (midInter0.IsStart) ? "start" : "end";
                string stringPlace1 = (midInter1.IsStart) ? "start" : "end";
                string stringInter0 = "wall " + midInter0._wallIndex + " " + stringPlace0;
                string stringInter1 = "wall " + midInter1._wallIndex + " " + stringPlace1;
                
                if (midInter0._cuttingArgs_E.CompareTo(midInter1._cuttingArgs_S) <= 0)
                {
                    logMessage = "MidInters (" + stringInter0 + " + " + stringInter1 + ") don't intersect due to parameter.";
                    return false;
                }

                Point3d cuttingPoint_S = midInter1.IsStart ? midInter1._curve_S.PointAtStart : midInter1._curve_S.PointAtEnd;
                Point3d cuttingPoint_E = midInter0.IsStart ? midInter0._curve_E.PointAtStart : midInter0._curve_E.PointAtEnd;
                AngularDirection2d cuttingSegmentAngularDir = new(cuttingPoint_S, cuttingPoint_E);

                double angleOnCutting_S = AngularDirection2d.Angle_360(midInter0._wallEnd.TangentAngularDir,
                    cuttingSegmentAngularDir);
                double angleOnCutting_E = AngularDirection2d.Angle_360(midInter1._wallEnd.TangentAngularDir,
                    cuttingSegmentAngularDir);

                // On the left side both angles are mirrored so the same less-than test holds. For
                // example, 90 becomes 270 and 30 becomes 330, which reverses their order.
                if (midInter0._isLEFT)
                {
                    angleOnCutting_S = 360 - angleOnCutting_S;
                    angleOnCutting_E = 360 - angleOnCutting_E;
                }

                if (angleOnCutting_S < angleOnCutting_E)
                {
                    logMessage = "MidInters (" + stringInter0 + " + " + stringInter1 + ") intersect.";
                    return true;
                }

                else
                {
                    logMessage = "MidInters (" + stringInter0 + " + " + stringInter1 + ") don't intersect due to angle.";
                    return false;
                }

            }

            #endregion Static Methods

            /// <summary>
            /// Returns true when the cutting wall's curve lies to the left of the end's tangent,
            /// measured by Angle_360 below 180. At a corner of the base curve, the segments before
            /// and after the corner are both checked. If they disagree, for example 90 and 200, the
            /// corner's own inside or outside turn decides.
            /// </summary>
            public bool CheckIntersectionWallSide(Wall2d wall, IWallEnd wallEnd, double param)
            {
                int cornerIndex;
                bool result;
                if (Utils_Curve.IsParamAtCorner(wall.BaseCurve, param, out cornerIndex))
                {
                    // Segment cornerIndex ends at the corner and segment cornerIndex + 1 starts
                    // there.
                    Vector3d crvTangentStart = wall.BaseCurve.SegmentCurve(cornerIndex).TangentAtEnd;
                    Vector3d crvTangentEnd = wall.BaseCurve.SegmentCurve(cornerIndex + 1).TangentAtStart;

                    AngularDirection2d crvAngStart = new(crvTangentStart);
                    AngularDirection2d crvAngEnd = new(crvTangentEnd);

                    double angWallCrvStart = AngularDirection2d.Angle_360(wallEnd.TangentAngularDir, crvAngStart);
                    double angWallCrvEnd = AngularDirection2d.Angle_360(wallEnd.TangentAngularDir, crvAngEnd);

                    //calculate depending on outside or inside corner
                    bool pointStartOnLeft = angWallCrvStart < 180;
                    bool pointEndOnLeft = angWallCrvEnd < 180;

                    if (pointStartOnLeft == pointEndOnLeft)
                    {
                        result = pointStartOnLeft;
                    }
                    else
                    {
                        bool insideCorner = AngularDirection2d.Angle_360(crvAngEnd, crvAngStart) < 180;
                        result = !insideCorner;
                    }
                }

                else
                {
                    Vector3d tangent = wall.BaseCurve.TangentAt(param);
                    AngularDirection2d crvAngDir = new(tangent);
                    double angWallCrv = AngularDirection2d.Angle_360(wallEnd.TangentAngularDir, crvAngDir);
                    result = angWallCrv < 180;
                }

                return result;
            }

            /// <summary>
            /// Builds this end's mid piece from a duplicate of the cutting curve between the two
            /// cutting args. It connects any side curve not yet solved, inserts the mid piece into
            /// the end's list and marks the end joined. Any conflict is resolved first because it
            /// rewrites _args_S and _args_E.
            /// </summary>
            public void Solve(PolySegment cuttingCurve)
            {
                if (_intersectionConflict)
                {
                    SolveIntersectionConflict(cuttingCurve);
                }

                //Build the midPoly and reverse it if necessary
                PolySegment midPoly = cuttingCurve.PerformConnectionOnDuplicate(_cuttingArgs_S,
                    _cuttingArgs_E);

                // If the S side was already solved by SolveAdjacentIntersectingMidIntersections,
                // that call put a segment at index 0, unless the other end lay inside this one.
                // The mid piece then goes after it at index 1; otherwise it goes first.
                int newIndex = _isSolvedWithoutPieceAtStart ? 0 : 1;
                //Join both poly curves
                if (!IsSolved_S)
                {
                    _curve_S.PerformConnection(_args_S, IsStart);
                    IsSolved_S = true;
                    newIndex--;
                }

                // Worked cases. Fresh: 1 becomes 0, so the piece goes first. S solved by a
                // neighbour with its piece at 0: stays 1, so it goes after that piece. S solved
                // with no piece: 0 and no decrement, so it goes first.
                TempPolySegmentsAtEnd.Insert(newIndex, midPoly);

                if (!IsSolved_E)
                {
                    _curve_E.PerformConnection(_args_E, IsStart);
                    IsSolved_E = true;
                }

                _wallEnd.DoesIntersect = true;
            }
            /// <summary>
            /// Re-projects the cutting-curve points onto the end's own S and E curves to replace
            /// the args. It then clears the flag so this runs once.
            /// </summary>
            public void SolveIntersectionConflict(PolySegment cuttingCurve)
            {
                Point3d point_S = cuttingCurve.PointAtConnection(_cuttingArgs_S, true);
                Point3d point_E = cuttingCurve.PointAtConnection(_cuttingArgs_E, true);

                _curve_S.ClosestPoint(point_S, out _args_S);
                _curve_E.ClosestPoint(point_E, out _args_E);

                _intersectionConflict = false;
            }
            ///<summary> Midpoints are iterated "externally" adjacent products </summary>
            public static void SolveAdjacentIntersectingMidIntersections(MidIntersection midInter0, MidIntersection midInter1, PolySegment cuttingCurve, double tol)
            {
                // Handles two intersections that overlap on the cutting curve. It connects
                // midInter0's E curve to midInter1's S curve, projects the approximate meeting
                // point onto the cutting curve, and compares that projection with both cutting
                // args to pick one of three ways of joining.
                if (midInter0._intersectionConflict)
                {
                    //intersections are invalid because they are conflictual with the other intersections
                    midInter0.SolveIntersectionConflict(cuttingCurve);
                }

                if (midInter1._intersectionConflict)
                {
                    //intersections are invalid because they are conflictual with the other intersections
                    midInter1.SolveIntersectionConflict(cuttingCurve);
                }

                // Both ends' curves are joined at their ends. The resulting args become the new
                // connection points in the cases below.
                PolySegment.ConnectPolyCurvesAtEnds(midInter0._curve_E, midInter1._curve_S,
                midInter0.IsStart, midInter1.IsStart,
                tol, out ConnectionArgs args_endToStart0, out ConnectionArgs args_startToEnd1);

                Point3d midPointApproximated = midInter0._curve_E.PointAtConnection(args_endToStart0, true);
                Point3d approxIntersectionPoint = cuttingCurve.ClosestPoint(midPointApproximated, out ConnectionArgs argsAtCutting);

                // If the projection lies past midInter0's E arg, midInter1 lies inside midInter0.
                // Part of midInter0's E curve goes to the front of midInter1's list, and
                // midInter1's mid piece then starts at midInter0's E arg.
                if (midInter0._cuttingArgs_E.CompareTo(argsAtCutting) < 0)
                {
                    //midPoly from "I0" to "I1" is valid because "I1" is "internally" to "I0"
                    PolySegment polySegment_E0 = midInter0._curve_E.PerformConnectionOnDuplicate(args_endToStart0, midInter0._args_E);
                    if (midInter0.IsStart)
                        polySegment_E0.Reverse();

                    midInter1.TempPolySegmentsAtEnd.Insert(0, polySegment_E0);

                    midInter1._args_S = args_startToEnd1;
                    midInter1._cuttingArgs_S = midInter0._cuttingArgs_E;
                    midInter0._curve_E.PerformConnection(midInter0._args_E, midInter0.IsStart);
                    midInter1._curve_S.PerformConnection(midInter1._args_S, midInter1.IsStart);

                }

                else if (argsAtCutting.CompareTo(midInter1._cuttingArgs_S) < 0)
                {
                    //midPoly from "I1" to "I0" is valid because "I0" is "internally" to "I1"
                    PolySegment polySegment_S1 = midInter1._curve_S.PerformConnectionOnDuplicate(args_startToEnd1, midInter1._args_S);
                    // Otherwise, if the projection lies before midInter1's S arg, midInter0 lies
                    // inside midInter1. The piece goes to the back of midInter0's list, and the
                    // flag tells midInter1's Solve that index 0 is free.
                    if (!midInter1.IsStart)
                        polySegment_S1.Reverse();

                    midInter0.TempPolySegmentsAtEnd.Add(polySegment_S1);
                    midInter1._isSolvedWithoutPieceAtStart = true;

                    midInter0._args_E = args_endToStart0;
                    midInter0._cuttingArgs_E = midInter1._cuttingArgs_S;
                    midInter0._curve_E.PerformConnection(midInter0._args_E, midInter0.IsStart);
                    midInter1._curve_S.PerformConnection(midInter1._args_S, midInter1.IsStart);
                }

                else
                {
                    // Otherwise the meeting point lies between the two args. Two straight segments
                    // between the meeting point and its projection are added, one to each end.
                    // Both cutting args are set to the projection so the two mid pieces meet
                    // there.
                    midInter0._args_E = args_endToStart0;
                    midInter1._args_S = args_startToEnd1;

                    Line lineFrom_AtoB = new Line(approxIntersectionPoint, midPointApproximated);
                    Line lineTo_BtoA = new Line(midPointApproximated, approxIntersectionPoint);

                    LineSegment lineSeg_AtoB = new LineSegment(lineFrom_AtoB);
                    LineSegment lineSeg_BtoA = new LineSegment(lineTo_BtoA);

                    PolySegment polySeg_AtoB = new PolySegment([lineSeg_AtoB]);
                    PolySegment polySeg_BtoA = new PolySegment([lineSeg_BtoA]);

                    midInter0.TempPolySegmentsAtEnd.Add(polySeg_AtoB);
                    midInter1.TempPolySegmentsAtEnd.Insert(0, polySeg_BtoA);

                    midInter0._cuttingArgs_E = argsAtCutting;
                    midInter1._cuttingArgs_S = argsAtCutting;

                    midInter0._curve_E.PerformConnection(midInter0._args_E, midInter0.IsStart);
                    midInter1._curve_S.PerformConnection(midInter1._args_S, midInter1.IsStart);
                }

                // These sides are now connected, so Solve skips them. midInter0 is finished here,
                // and midInter1 is solved later, as the first of the next pair or as the last
                // entry.
                midInter0.IsSolved_E = true;
                midInter1.IsSolved_S = true;

                midInter0.Solve(cuttingCurve);
            }

            ///<summary> Wall2d is cutted one time at a time "externally" to "internally" from its mid line </summary>
            public static void SolveIntersectionsOnWallSide(List<MidIntersection> MidIntersectionsOnSide,
                PolySegment cuttingCurve, Logger logger, double tol)
            {
                // An empty side has nothing to do.
                if (!MidIntersectionsOnSide.Any())
                    return;

                logger.AddLog(LogType.Success, 1, "Solving midIntersections on wall " + MidIntersectionsOnSide.First()._wallIndex + ":");

                //Order Intersections "externally to cutting curve"
                MidIntersectionsOnSide = MidIntersectionsOnSide.OrderBy(x => x.StartArgsOnCutting).ToList();

                // Pairs of neighbours are walked in order of StartArgsOnCutting, which relies on
                // ConnectionArgs comparing. Every entry except the last is solved once in the
                // loop, either directly or through the adjacent solver, and the last after it. A
                // single entry skips the loop.
                for (int i = 0; i < MidIntersectionsOnSide.Count - 1; i++)
                {
                    MidIntersection midInter0 = MidIntersectionsOnSide[i];
                    MidIntersection midInter1 = MidIntersectionsOnSide[i + 1];

                    //CheckConflict for "midPreviousWalls" intersections
                    midInter1._intersectionConflict = MidIntersectionsOnSide.
                        Take(i + 1).Any(x => x._wallEnd.Wall == midInter1._wallEnd.Wall);

                    // Take(i + 1) covers entries 0 to i, so a conflict means an earlier entry on
                    // this side comes from the same wall as midInter1.
                    if (midInter1._intersectionConflict)
                    {
                        logger.AddLog(LogType.Warning, 2, "Warning: MidIntersection conflict (wall " + midInter1._wallIndex + ")");
                    }

                    bool isNotAdjacentIntersecting = !CheckMidMidIntersection(midInter0, midInter1, out string logMessage);

                    if (isNotAdjacentIntersecting)
                    {
                        logger.AddLog(LogType.Success, 2, logMessage);
                        midInter0.Solve(cuttingCurve);
                    }

                    else
                    {
                        logger.AddLog(LogType.Success, 2, logMessage);
                        SolveAdjacentIntersectingMidIntersections(midInter0, midInter1, cuttingCurve, tol);
                    }

                }

                //Last midPoly
                MidIntersectionsOnSide.Last().Solve(cuttingCurve);

            }
            #endregion Methods
        }
        #endregion Class
    }
    #endregion Wall Solver
}
