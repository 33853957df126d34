/*
 * Geometry helpers over RhinoCommon curves that split, join, trim, fillet, divide, orient and
 * offset curves, mostly by working segment by segment. Segments is the common starting point. It
 * sets each segment's domain to the parent curve's parameters at that segment's ends, so a
 * parameter found on the whole curve can be compared directly with segment domains in Split,
 * DivideCurve, ClosestPoint_GetBiggerParam and the offset code. Several methods change the curve
 * they are given in place, through Reverse or a seam change, instead of working on a copy. The
 * nested OffsetCurve class offsets a multi-segment curve in stages: it offsets each segment,
 * reconciles each neighbouring pair by forced intersection or a bridging line, joins the pieces,
 * cuts self-intersection loops, chamfers corners and optionally trims the ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace MiveMex.Geometry
{
    public static class Utils_Curve
    {
        #region Basics

        /// <summary>
        /// Reports whether a parameter lies exactly on a segment boundary of a polycurve, and which
        /// segment ends there. A parameter equal to its segment's domain end keeps that segment's
        /// index. One equal to the domain start reports the preceding segment, whose end is the
        /// same corner, except on segment 0, which keeps index 0. The tests use exact
        /// floating-point equality, so a parameter that differs from a boundary only by rounding is
        /// reported as not at a corner.
        /// </summary>
        public static bool IsParamAtCorner(PolyCurve curve, double paramOnCurve, out int segmentIndex)
        {
            segmentIndex = curve.SegmentIndex(paramOnCurve);
            Interval segmentDom = curve.SegmentDomain(segmentIndex);

            if (paramOnCurve == segmentDom[1])
            {
                return true; // crv is at corner
            }
            else if (paramOnCurve == segmentDom[0])
            {
                segmentIndex = segmentIndex == 0 ? segmentIndex : segmentIndex - 1; // if zero it's the first seg, else its the prev seg
                return true; // crv is at corner
            }
            return false; // crv is not at corner
        }
        /// <summary>
        /// Returns the parameter that Curve.ClosestPoint finds for pt, in the curve's own domain;
        /// pass it to PointAt to get the point itself.
        /// </summary>
        public static double ClosestParameter(Curve curve, Point3d pt)
        {
            curve.ClosestPoint(pt, out double closestParam);
            return closestParam;
        }
        /// <summary>
        /// Builds a closed loop from two side curves that run in the same direction: the left curve
        /// forwards, a line across the ends, the right curve backwards, and a line back across the
        /// starts. curveAtRight is reversed in place, so the caller's curve comes back with its
        /// direction flipped.
        /// </summary>
        public static PolyCurve ProduceClosedBoundaryCurves(Curve curveAtLeft, Curve curveAtRight)
        {
            // Curve at left and right direction match
            Curve line_Start = new LineCurve(curveAtRight.PointAtStart, curveAtLeft.PointAtStart);
            Curve line_End = new LineCurve(curveAtLeft.PointAtEnd, curveAtRight.PointAtEnd);
            // Curve at right direction currently does not match with curve at left
            curveAtRight.Reverse();
            // Produce PolyCurve to make it closed loop
            PolyCurve platformBoundaryCrv = new PolyCurve();
            // Both connecting lines are built above, before the Reverse call, while the right
            // curve's start and end still line up with the left curve's. Appending in this order
            // makes each piece start where the previous one ended: left start to left end, across
            // to the right end, back along the reversed right curve, then across to the left
            // start.
            platformBoundaryCrv.AppendSegment(curveAtLeft);
            platformBoundaryCrv.AppendSegment(line_End);
            platformBoundaryCrv.AppendSegment(curveAtRight);
            platformBoundaryCrv.AppendSegment(line_Start);
            return platformBoundaryCrv;
        }
        /// <summary>
        /// Resamples the curve into more spans of similar length. The average span length is the
        /// total length divided by SpanCount, and enough extra spans are added to cover
        /// extensionDist. For example, a curve 10 long with 5 spans has 2 per span, so
        /// extensionDist 3 adds ceil(1.5) = 2 spans, giving 7. DivideByCount with ends included
        /// then returns 8 parameters. Their points are evaluated on the original curve, and a curve
        /// of the original degree is interpolated through them, so every sample lies on the input
        /// shape.
        /// </summary>
        public static Curve RebuildExtendedCurve(Curve curve, double extensionDist, double tol)
        {
            double length = curve.GetLength(tol);
            double distPerSpan = length / curve.SpanCount;
            int new_spanCount = curve.SpanCount + (int)Math.Ceiling(extensionDist / distPerSpan);
            return Curve.CreateInterpolatedCurve(curve.DivideByCount(new_spanCount, true).Select(x => curve.PointAt(x)).ToArray(), curve.Degree);
        }
        /// <summary>
        /// True when Intersection.CurveSelf reports any event at all; overlap events count as well
        /// as crossing points, unlike in Trim_SelfIntersection, which skips overlaps.
        /// </summary>
        public static bool CheckSelfIntersection(Curve curve, double tol)
        {
            var Intersections = Intersection.CurveSelf(curve, tol);
            if (Intersections.Any())
            {
                return true; // there are self-intersections
            }
            return false; // there are no self-intersections
        }
        /// <summary>
        /// Distance from pt to the nearest point on the curve, found with ClosestPoint and
        /// evaluated with PointAt; Distance_PointCurve further down computes the same value.
        /// </summary>
        public static double DistanceTo(Curve curve, Point3d pt)
        {
            curve.ClosestPoint(pt, out double closestPtParam);
            Point3d closestPt = curve.PointAt(closestPtParam);
            return closestPt.DistanceTo(pt);
        }
        public static Vector3d TangentAtClosestPoint(Curve curve, Point3d pt)
        {
            curve.ClosestPoint(pt, out double closestPtParam);
            return curve.TangentAt(closestPtParam);
        }
        /// <summary>
        /// Horizontal unit normal at the start: tangent × Z points to the right of the travel
        /// direction seen from above, so a tangent along +X gives −Y. A vertical tangent makes the
        /// cross product zero, which Unitize cannot scale to unit length. UnitNormalAtEnd does the
        /// same with the end tangent.
        /// </summary>
        public static Vector3d UnitNormalAtStart(Curve curve)
        {
            Vector3d vector = Vector3d.CrossProduct(curve.TangentAtStart, Vector3d.ZAxis);
            vector.Unitize();
            return vector;
        }
        public static Vector3d UnitNormalAtEnd(Curve curve)
        {
            Vector3d vector = Vector3d.CrossProduct(curve.TangentAtEnd, Vector3d.ZAxis);
            vector.Unitize();
            return vector;
        }
        #endregion

        #region Split & Join & Trim

        /// <summary>
        /// Returns the curve's pieces with each domain set to the matching parameter range of the
        /// whole curve, so a parameter taken on the whole curve can be tested against segment
        /// domains. When DuplicateSegments yields nothing, the curve itself is the only entry.
        /// Zero-length pieces, such as those from repeated points, are dropped.
        /// </summary>
        public static List<Curve> Segments(this Curve curve)
        {
            List<Curve> curveSegments = curve.DuplicateSegments().ToList();
            // The following if is to use segments of PolyCurve in case a Curve is given
            if (!curveSegments.Any()) curveSegments.Add(curve);
            // Fix the parameters of all curve segments
            for (int i = 0; i < curveSegments.Count; i++)
            {
                Curve crvSegment = curveSegments[i];
                if (crvSegment.GetLength() == 0d) // remove duplicate points that create zero length curve
                {
                    curveSegments.RemoveAt(i);
                    // Stepping i back after RemoveAt makes the loop test the element that moved
                    // into slot i instead of skipping it.
                    i = i - 1;
                    continue;
                }
                // Each segment's start and end are mapped back onto the parent with ClosestPoint,
                // and those two parameters become its new domain. For a polyline of two unit
                // segments whose parent domain is [0, 2], the second segment gets [1, 2].
                curve.ClosestPoint(crvSegment.PointAtStart, out double tStart);
                curve.ClosestPoint(crvSegment.PointAtEnd, out double tEnd);
                crvSegment.Domain = new Interval(tStart, tEnd);
                curveSegments[i] = crvSegment;
            }
            return curveSegments;
        }

        /// <summary>
        /// Parameter at half the arc length. The length is measured with accuracy 0.1, and
        /// DivideByLength without ends returns the division points, the first of which is the
        /// midpoint; a curve 10 long gives the parameter at arc length 5. GetMidParam does the same
        /// with the default length accuracy.
        /// </summary>
        public static double CurveMidParam_a3d(this Curve curve)
        {
            var curveLength = curve.GetLength(0.1);
            return curve.DivideByLength(curveLength / 2, false)[0];
        }

        /// <summary>
        /// Finds the first segment whose start point (or end point, when fromStartPt is false)
        /// equals segmentCornerPt. Point3d == compares coordinates exactly, so the point must be an
        /// exact corner. Returns null when no segment matches.
        /// </summary>
        public static Curve Segment_FromCorner_a3d(this Curve curve, Point3d segmentCornerPt, bool fromStartPt)
        {
            List<Curve> Segments = Utils_Curve.Segments(curve);
            Curve[] TestCrvs_atSelPt = null;
            if (fromStartPt)
                TestCrvs_atSelPt = Segments.Where(x => x.PointAtStart == segmentCornerPt).ToArray();
            else
                TestCrvs_atSelPt = Segments.Where(x => x.PointAtEnd == segmentCornerPt).ToArray();

            if (!TestCrvs_atSelPt.Any())
                return null;
            return TestCrvs_atSelPt[0];
        }

        /// <summary>
        /// Merges consecutive pieces that continue in nearly the same direction, then appends every
        /// piece to one PolyCurve. That PolyCurve is returned even for a single piece, and an empty
        /// input yields an empty PolyCurve.
        /// </summary>
        public static Curve Join(this IEnumerable<Curve> Curves, double tol)
        {
            List<Curve> curves = Curves.ToList();
            // Fix the curves by joining togater connected line segments
            for (int i = 0; i < curves.Count - 1; i++)
            {
                Curve crvA = curves.ElementAt(i);
                Curve crvB = curves.ElementAt(i + 1);
                // connected compares crvA's start with crvB's end exactly. A merge happens only
                // when they differ and the tangent turn at the A-to-B junction is below the
                // threshold.
                bool connected = crvA.PointAtStart == crvB.PointAtEnd;
                double angleDeg = Utils_Vector3d.AngleBetweenVectors(crvA.TangentAtEnd, crvB.TangentAtStart, tol);
                // The angle is in degrees; turns under 1e-2 degrees are treated as straight.
                if (!connected && angleDeg < 1e-2) // is not connected and angleDeg is 0
                {
                    // JoinEnd2End replaces crvA with one line or with a two-piece polycurve, and
                    // crvB is removed. i is stepped back so the merged result is next compared
                    // with the piece that followed crvB; a run of three collinear lines therefore
                    // ends up as one line.
                    curves[i] = JoinEnd2End(crvA, crvB, angleDeg, tol);
                    curves.RemoveAt(i + 1);
                    i = i - 1;
                }

            }
            // Finalize and Join the curve
            PolyCurve polycrv = new PolyCurve();
            foreach (Curve c in curves)
            {
                polycrv.Append(c);
            }
            return polycrv;
        }
        /// <summary>
        /// Makes a closed curve clockwise by reversing it in place when it is counterclockwise,
        /// then merges neighbouring segments whose tangents match at their junction. When at least
        /// one merge happened, the pieces are rejoined with Curve.JoinCurves and the first result
        /// is returned; otherwise the input curve object itself comes back.
        /// </summary>
        public static Curve FixCurve(this Curve curve, double tol)
        {
            if (curve.ClosedCurveOrientation() == CurveOrientation.CounterClockwise)
            {
                curve.Reverse();
            }
            List<Curve> segments = curve.DuplicateSegments().ToList();
            // nOfSegments holds the count before merging; comparing the count with it afterwards
            // tells whether any merge took place.
            int nOfSegments = segments.Count;
            for (int i = 0; i < segments.Count - 1; i++)
            {
                // Tangents are compared with exact vector equality, so only segments that continue
                // in precisely the same direction are merged.
                if (segments[i].TangentAtEnd == segments[i + 1].TangentAtStart)
                {
                    // SetEndPoint moves the end of this duplicated segment to where the next
                    // segment ends, and the next one is then dropped from the list.
                    segments[i].SetEndPoint(segments[i + 1].PointAtEnd);
                    segments.RemoveAt(i + 1);
                }
            }
            // On a closed curve the wrap-around pair, last to first, is checked once after the loop.
            if (curve.IsClosed && segments.Last().TangentAtEnd == segments.First().TangentAtStart)
            {
                segments.Last().SetEndPoint(segments.First().PointAtEnd);
                segments.RemoveAt(0);
            }
            if (segments.Count != nOfSegments)
            {
                // when Lines are fixed reset and normally it returns exact the same Polyline
                return Curve.JoinCurves(segments, tol)[0];
            }
            else
            {
                return curve;
            }
        }
        /// <summary>
        /// Merges two pieces end to end. When both are straight within tol and the angle passed in
        /// is below tol, they are replaced by one line from crv0's start to crv1's end. That line's
        /// domain runs from crv0's domain start to crv1's domain end, so domains taken from
        /// Segments stay in the parent's range: pieces over [0, 1] and [1, 2] become one line over
        /// [0, 2]. Otherwise both pieces are appended unchanged to a new PolyCurve.
        /// </summary>
        public static Curve JoinEnd2End(this Curve crv0, Curve crv1, double angleBetween, double tol)
        {
            if (crv0.IsLinear(tol) & crv1.IsLinear(tol) & angleBetween < tol) // If Lines can be joined easy
            {
                Interval noGapDomain = new Interval(crv0.Domain[0], crv1.Domain[1]);
                Line line_crvAB = new Line(crv0.PointAtStart, crv1.PointAtEnd);
                Curve tmpCurve = line_crvAB.ToNurbsCurve();
                tmpCurve.Domain = noGapDomain;
                return tmpCurve;
            }
            else
            {
                PolyCurve pCurve = new PolyCurve();
                pCurve.Append(crv0);
                pCurve.Append(crv1);
                return pCurve;
            }
        }
        /// <summary>
        /// Cuts the curve at two parameters into three joined curves: the part before startParam,
        /// the part between, and the part after. The parameters are first snapped to nearby segment
        /// boundaries. Segments are then sorted into before, middle and after groups by their
        /// domains from Segments. The outer middle segments are cut, or moved to the neighbouring
        /// group, and each group goes through Join.
        /// </summary>
        public static List<Curve> Split(this Curve curve, double startParam, double endParam, double tol)
        {
            if (startParam > endParam) // if startParam and endParam are reversed, swap them
            {
                double tmpParam = startParam;
                startParam = endParam;
                endParam = tmpParam;
            }

            List<Curve> CurveSegments = Utils_Curve.Segments(curve);
            foreach (Curve seg in CurveSegments)
            {
                // The snap tolerance is one ten-thousandth of the segment's domain length. For a
                // segment over [2, 3] it is 0.0001, so a startParam of 2.00005 becomes exactly 2.
                // After snapping, the boundary tests below are exact, so a parameter at a corner
                // moves a whole segment instead of splitting off a sliver.
                double segParamTol = seg.Domain.Length / 10000;
                if (Math.Abs(seg.Domain[0] - startParam) < segParamTol) // forces closest parameters to be same
                {
                    startParam = seg.Domain[0];
                }
                else if (Math.Abs(seg.Domain[1] - startParam) < segParamTol)
                {
                    startParam = seg.Domain[1];
                }
                if (Math.Abs(seg.Domain[0] - endParam) < segParamTol)
                {
                    endParam = seg.Domain[0];
                }
                else if (Math.Abs(seg.Domain[1] - endParam) < segParamTol)
                {
                    endParam = seg.Domain[1];
                }
            }

            // Get the segments the are from start to the end
            List<Curve> MidCurveSegments =
                CurveSegments.Where(x => x.Domain[1] >= startParam).Where(x => x.Domain[0] <= endParam).ToList();

            // Get the start and the end Segments separate
            List<Curve> CurveAtStart = CurveSegments.Where(x => x.Domain[0] < startParam & !MidCurveSegments.Contains(x)).ToList();
            // Middle segments are those whose domains touch [startParam, endParam], ends included.
            // A segment that only meets startParam with its end, or endParam with its start, is
            // still in the middle list here and is moved out below. The before and after lists
            // take only segments that lie wholly outside that range.
            List<Curve> CurveAtEnd = CurveSegments.Where(x => x.Domain[1] > endParam & !MidCurveSegments.Contains(x)).ToList();
            
            // Split the segments that the startParam and endParam are in between
            int nEndSeg = MidCurveSegments.Count - 1;
            // The boundary tests on the first and last middle segments use the same
            // one-ten-thousandth tolerance, each on its own segment's domain length.
            double parHardTol0 = MidCurveSegments[0].Domain.Length / 10000;
            double parHardTol1 = MidCurveSegments[nEndSeg].Domain.Length / 10000;
            bool sp_is_atStart = Math.Abs(MidCurveSegments[0].Domain[0] - startParam) < parHardTol0;
            bool sp_is_atEnd = Math.Abs(MidCurveSegments[0].Domain[1] - startParam) < parHardTol0;

            bool ep_is_atStart = Math.Abs(MidCurveSegments[nEndSeg].Domain[0] - endParam) < parHardTol1;
            bool ep_is_atEnd = Math.Abs(MidCurveSegments[nEndSeg].Domain[1] - endParam) < parHardTol1;

            // Worked case: three unit segments over [0, 3], with startParam 0.5 and endParam 2.
            // All three touch [0.5, 2], so all start in the middle list. 0.5 lies inside the first
            // segment, which is split: [0, 0.5] goes to the before list and [0.5, 1] stays.
            // endParam equals the start of [2, 3], so that segment moves to the after list. The
            // result is [0, 0.5], [0.5, 2] and [2, 3].
            if (!sp_is_atStart & !sp_is_atEnd) // craete a new curve
            {
                // Curve.Split at one interior parameter gives two pieces: [0] before the parameter
                // and [1] after it.
                Curve[] splitCrvs_sp = MidCurveSegments.First().Split(startParam);
                MidCurveSegments.RemoveAt(0);
                MidCurveSegments.Insert(0, splitCrvs_sp[1]);
                CurveAtStart.Add(splitCrvs_sp[0]);
            }
            else if (sp_is_atEnd)
            {
                // startParam sits at the end of the first middle segment, so that whole segment
                // lies before the cut; it is appended after the segments already in the before
                // list, which keeps curve order.
                CurveAtStart.Add(MidCurveSegments[0]);
                MidCurveSegments.RemoveAt(0);
            }
            // The count is taken again because the start handling above may have removed the first
            // middle segment.
            nEndSeg = MidCurveSegments.Count - 1;
            if (!ep_is_atStart & !ep_is_atEnd)
            {
                Curve[] splitCrvs_ep = MidCurveSegments.Last().Split(endParam);
                MidCurveSegments.RemoveAt(nEndSeg);
                MidCurveSegments.Add(splitCrvs_ep[0]);
                // The piece after endParam goes to the front of the after list, ahead of the later
                // whole segments, to keep curve order.
                CurveAtEnd.Insert(0, splitCrvs_ep[1]);
            }
            else if (ep_is_atStart)
            {
                CurveAtEnd.Insert(0, MidCurveSegments[nEndSeg]);
                MidCurveSegments.RemoveAt(nEndSeg);
            }

            // Fix the curves by joining togater connected line segments
            Curve[] crvs = {
               Utils_Curve.Join(CurveAtStart,tol),
               Utils_Curve.Join(MidCurveSegments,tol),
               Utils_Curve.Join(CurveAtEnd,tol),
            };

            // The list always holds three curves, in the order before, middle, after; a group with
            // nothing in it becomes an empty PolyCurve from Join.
            return new List<Curve>(crvs);
        }

        /// <summary>
        /// Splits at one parameter into two curves. The point at param is compared with each
        /// segment's ends in turn. Within tol of a segment's start, the list is divided before that
        /// segment; within tol of its end, after it. A cut at a corner therefore never leaves a
        /// tiny piece. Example: with three segments and the point at the junction of the first two,
        /// the first segment's end test matches, giving [first] and [second, third], each joined. A
        /// point at the very start gives an empty PolyCurve first. Points away from all corners
        /// fall back to Curve.Split.
        /// </summary>
        public static List<Curve> Split(this Curve curve, double param, double tol) // Split at param
        {
            // check if param is close to any Segment Points and add param as a split point
            List<Curve> CurveSegments = Utils_Curve.Segments(curve);
            List<Curve> crvs4Join = new List<Curve>();
            Point3d ptParam = curve.PointAt(param);
            foreach (Curve seg in CurveSegments)
            {
                int segIndex = CurveSegments.IndexOf(seg);

                if (Utils_Curve.IsPointTooCloseToCurveStartOrEnd(seg, ptParam, tol, true))
                {
                    Curve[] crvsTmp0 = CurveSegments.Where(x => CurveSegments.IndexOf(x) < segIndex).ToArray();
                    Curve[] crvsTmp1 = CurveSegments.Where(x => CurveSegments.IndexOf(x) >= segIndex).ToArray();
                    crvs4Join.Add(Utils_Curve.Join(crvsTmp0, tol));
                    crvs4Join.Add(Utils_Curve.Join(crvsTmp1, tol));

                    return crvs4Join;
                }
                else if (Utils_Curve.IsPointTooCloseToCurveStartOrEnd(seg, ptParam,tol, false))
                {
                    Curve[] crvsTmp0 = CurveSegments.Where(x => CurveSegments.IndexOf(x) <= segIndex).ToArray();
                    Curve[] crvsTmp1 = CurveSegments.Where(x => CurveSegments.IndexOf(x) > segIndex).ToArray();
                    crvs4Join.Add(Utils_Curve.Join(crvsTmp0, tol));
                    crvs4Join.Add(Utils_Curve.Join(crvsTmp1, tol));
                    return crvs4Join;
                }
            }
            return curve.Split(param).ToList();
        }
        /// <summary>
        /// Keeps the middle of the three-way Split, which is the part of the curve between the two
        /// parameters, given in either order.
        /// </summary>
        public static Curve Trim(this Curve curve, double startParam, double endParam, double tol)
        {
            return Split(curve, startParam, endParam, tol)[1]; // GetMidCurve
        }
        /// <summary>
        /// With fromStart, the part before param is removed and the rest kept; without it, only the
        /// part before param is kept. Both cases use the one-parameter Split, so a param at a
        /// corner cuts cleanly there.
        /// </summary>
        public static Curve Trim(this Curve curve, double param, bool fromStart, double tol)
        {
            if (fromStart)
            {
                return Split(curve, param, tol)[1];
            }
            else
            {
                return Split(curve, param, tol)[0];
            }
        }
        /// <summary>
        /// Removes the small loops of a self-crossing curve. Each point crossing whose two curve
        /// points agree within tol / 100 splits the curve at its two parameters. The loop between
        /// them starts and ends at the crossing, so its chord is below that tolerance and it is
        /// dropped, along with any invalid pieces. Example: a crossing at parameters 2 and 3 gives
        /// pieces up to 2, from 2 to 3, and from 3 on; the middle one is the loop, and the other
        /// two are rejoined with Join.
        /// </summary>
        public static Curve Trim_SelfIntersection(this Curve curve, double tol)
        {
            double distTol = tol / 100;
            var SelfIntersections = Intersection.CurveSelf(curve, tol);
            // Taken from the curve end backwards, so removing a loop leaves the parameters of the
            // crossings before it unchanged on the re-joined curve.
            foreach (IntersectionEvent selfInter in SelfIntersections.OrderByDescending(x => Math.Max(x.ParameterA, x.ParameterB)))
            {
                if (!selfInter.IsPoint) continue; // Self intersections could be an overlap instead of a point
                if (selfInter.PointA.DistanceTo(selfInter.PointB) > distTol) continue; // they are not self intersection point
                // Curve.Split with an array of parameters returns the pieces between consecutive
                // cuts, in order along the curve.
                var crvs = curve.Split(new double[] { selfInter.ParameterA, selfInter.ParameterB }).ToList();
                int countBefore = crvs.Count;
                
                // Each removal steps i back so the element that shifted into slot i is tested as
                // well.
                for (int i = 0; i < crvs.Count; i++)
                {
                    if (crvs[i].PointAtStart.DistanceTo(crvs[i].PointAtEnd) < distTol)
                    { // remove vary small curve segments
                        crvs.RemoveAt(i);
                        i = i - 1;
                    }
                    else if (!crvs[i].IsValid)
                    { // remove invalid curve segments
                        crvs.RemoveAt(i);
                        i = i - 1;
                    }
                }
                int countAfter = crvs.Count;
                // countBefore and countAfter differ only when a piece was removed, and only then is
                // curve replaced.
                if (countBefore!=countAfter)
                {
                    // Join rebuilds one curve from the remaining pieces, and the later events in
                    // the loop are applied to this rebuilt curve.
                    curve = Join(crvs,tol);
                }
            }
            return curve;
        }
        #endregion

        #region Offset
        
        /// <summary>
        /// Offsets in the plane whose normal is relativeZVect and passes ch_direction on through
        /// the offset options; OffsetCurve.Offset does the work. The overload below leaves
        /// OffsetPlaneNormal unset in the options.
        /// </summary>
        public static Curve Offset(this Curve curve, Vector3d relativeZVect, double distance, bool ch_direction, double tol)
        {
            var offOpts = new Options_Offset { ChangeOffsetDirection = ch_direction, OffsetPlaneNormal = relativeZVect };
            return Utils_Curve.OffsetCurve.Offset(curve, distance, offOpts, tol);
        }
        public static Curve Offset(this Curve curve, double distance, bool ch_direction, double tol) // This one doesn't need vector because it is planar
        {
            var offOpts = new Options_Offset { ChangeOffsetDirection = ch_direction };
            return Utils_Curve.OffsetCurve.Offset(curve, distance, offOpts,tol);
        }
        #endregion

        #region offset-Fillet Curve

        /// <summary>
        /// Per-corner state for Fillet: the two segments meeting at the corner, the radius and
        /// tolerance, the bisector direction, and the half-angle used for setbacks. It also records
        /// whether each neighbouring segment is long enough for a circular fillet. The constructor
        /// does not set those two length flags; Fillet assigns them once every segment has been
        /// measured.
        /// </summary>
        public class FilletCorner
        {
            public double Radius;
            public double tolerance = 0.1;

            public bool isFilletCapable;
            public bool SegmentIsLong_1st;
            public bool SegmentIsLong_2nd;
            public double Angle;
            public Vector3d Vector;
            public double MathTangent;

            public Curve Curve0;
            public Curve Curve1;
            public FilletCorner(Curve aCurve, Curve bCurve, double radius, double tol)
            {
                tolerance = tol;
                GetCornerVectorAndAngle(aCurve, bCurve,ref Angle, ref Vector, ref MathTangent);
                Curve0 = aCurve;
                Curve1 = bCurve;
                Radius = radius;
                // A corner can be filleted only when the computed angle is nonzero and the two
                // tangents differ exactly; collinear segments fail both tests and are simply
                // joined.
                isFilletCapable = Angle != 0d && aCurve.TangentAtEnd != bCurve.TangentAtStart;
            }

            /// <summary>
            /// vector is the unit difference tB − tA of the two unit tangents, which runs along the
            /// corner's bisector into the turn. angle is measured between that vector and tB, which
            /// makes it half the interior angle at the corner. Example: tA = +X and tB = +Y give
            /// vector (−1, 1) normalized, an angle of 45° (π/4 in radians, as VectorAngle returns)
            /// and a tangent of 1.
            /// </summary>
            public static void GetCornerVectorAndAngle(Curve aCurve, Curve bCurve,ref double angle, ref Vector3d vector, ref double tangent)
            {
                vector = bCurve.TangentAtStart - aCurve.TangentAtEnd;
                angle = Vector3d.VectorAngle(vector, bCurve.TangentAtStart);
                tangent = Math.Tan(angle);
                vector.Unitize();
            }

            /// <summary>
            /// Chooses how the corner is resolved. Segments that meet straight are joined as they
            /// are. A corner whose two neighbours are both long enough gets a true arc of the
            /// requested radius. Any other corner gets an interpolated blend sized from the shorter
            /// original neighbour. TestCurves receives the pieces that the fillet methods produce.
            /// </summary>
            public Curve SolveFilletCorner(Curve aCurve, Curve bCurve, ref List<Curve> TestCurves)
            {
                Curve solvedCurves;
                if (!isFilletCapable)
                {
                    solvedCurves = Curve.JoinCurves(new Curve[] { aCurve, bCurve })[0];
                }
                else if (SegmentIsLong_1st & SegmentIsLong_2nd)
                {
                    solvedCurves = Utils_Curve.Fillet_Circular(aCurve, bCurve, this, Radius, ref TestCurves, tolerance);
                }
                else
                {
                    solvedCurves = Utils_Curve.Fillet_Interpolated(aCurve, bCurve, this,  ref TestCurves,tolerance);
                }
                return solvedCurves;
            }
        }
        /// <summary>
        /// Fillets every inner corner of a segmented curve and returns one joined curve; a
        /// single-segment curve is returned as it is. Corners exist only between consecutive list
        /// entries, so on a closed curve the corner at the seam stays sharp.
        /// </summary>
        public static Curve Fillet(this Curve curve, double radius, ref List<Curve> TestCurves, double tol)
        {
            List<Curve> Segs = Segments(curve);
            if (Segs.Count == 1) return curve; // The curve in discontinuous, Don't chhange it!

            int nSegs = Segs.Count();
            int nCorners = nSegs - 1;
            List<bool> segmentIsLong = new List<bool>(); // if segment is long enough to have filet radius worked on it
            List<FilletCorner> FilletCrnrs = new List<FilletCorner>(); // crvs Corners
            double sizeOfFillet;
            bool isSegmentLong;

            // prepare all segment corners variables
            for (int i = 0; i < nCorners; i++)
            {
                FilletCrnrs.Add(new FilletCorner(Segs[i], Segs[i+1], radius, tol));
            }
            //prepare the segments to be worked on
            sizeOfFillet = 0d;
            isSegmentLong = false;
            // Each segment must be longer than the setback its corners need, which is radius /
            // tan(half-angle) per corner; an end segment has one corner and an inner segment two.
            // With 90° corners and radius 1, each setback is 1 / tan 45° = 1, so an inner segment
            // needs a length over 2 and an end segment a length over 1.
            for (int i = 0; i < nSegs; i++)
            {
                if (i == 0)
                {
                    sizeOfFillet = radius / FilletCrnrs[i].MathTangent;
                    isSegmentLong = Segs[i].GetLength() > sizeOfFillet;
                    segmentIsLong.Add(isSegmentLong);
                    continue;
                }
                else if (i == (nSegs - 1))
                {
                    sizeOfFillet = radius / FilletCrnrs[nCorners - 1].MathTangent;
                    isSegmentLong = Segs[i].GetLength() > sizeOfFillet;
                    segmentIsLong.Add(isSegmentLong);
                    continue;
                }
                sizeOfFillet = radius / FilletCrnrs[i - 1].MathTangent;
                sizeOfFillet += radius / FilletCrnrs[i].MathTangent;
                isSegmentLong = Segs[i].GetLength() > sizeOfFillet;
                segmentIsLong.Add(isSegmentLong);
            }
            // prepare the corner for working on them
            for (int i = 0; i < nCorners; i++)
            {
                FilletCrnrs[i].SegmentIsLong_1st = segmentIsLong[i];
                FilletCrnrs[i].SegmentIsLong_2nd = segmentIsLong[i + 1];
            }
            //work on the corners
            for (int i = 0; i < nCorners; i++)
            {
                // Corners are solved from first to last. Each result, the joined curve up to and
                // including that fillet, replaces Segs[i + 1], and the next corner takes this
                // growing curve as its first input. The last slot therefore ends up holding the
                // whole filleted curve.
                Segs[i + 1] = FilletCrnrs[i].SolveFilletCorner(Segs[i], Segs[i + 1], ref TestCurves);
            }

            return Segs[nSegs-1];
        }

        /// <summary>
        /// Blends a corner that is too tight for an arc. A circle centred on the corner, with a
        /// radius of half the shorter original segment, cuts both sides. aCurve is cut at the last
        /// crossing in the event list and bCurve at the first, and a cubic interpolated curve
        /// matching both tangents spans the gap. Example: original segments 4 and 2 long give a
        /// radius of 1.
        /// </summary>
        public static Curve Fillet_Interpolated(this Curve aCurve, Curve bCurve, FilletCorner filletCorner, ref List<Curve> TestCurves, double tol)
        {
            // The lengths come from the corner's original segments, not from aCurve, which in
            // Fillet may already be the joined result of earlier corners.
            double halfLength0 = filletCorner.Curve0.GetLength() / 2d; // curvePropperFillet
            double halfLength1 = filletCorner.Curve1.GetLength() / 2d; // curvePropperFillet
            double circleRadius = halfLength0;
            if (halfLength1 < halfLength0)
            {
                circleRadius = halfLength1;
            }
            Curve circle = new Circle(bCurve.PointAtStart,circleRadius).ToNurbsCurve();
            var inter0 = Intersection.CurveCurve(aCurve, circle, tol, tol);
            var inter1 = Intersection.CurveCurve(bCurve, circle, tol, tol);
            IntersectionEvent i0 = inter0[inter0.Count - 1];
            IntersectionEvent i1 = inter1[0];
            aCurve = aCurve.Split(i0.ParameterA)[0];
            bCurve = bCurve.Split(i1.ParameterA)[1];

            Curve interpolated = Curve.CreateInterpolatedCurve(
                new Point3d[] { aCurve.PointAtEnd, bCurve.PointAtStart },
                3,
                CurveKnotStyle.Uniform,
                aCurve.TangentAtEnd,
                bCurve.TangentAtStart);

            Curve newCurve = Curve.JoinCurves(new Curve[] { aCurve, interpolated, bCurve }, tol)[0];

            TestCurves.AddRange(new Curve[] { aCurve, interpolated, bCurve });
            return newCurve;
        }
        /// <summary>
        /// Replaces a corner with an arc of the given radius. The centre lies on the bisector,
        /// radius / sin(half-angle) from the corner; for a 90° corner and radius 1 that is about
        /// 1.414, one unit from each side, so the circle touches both. aCurve is kept up to its
        /// touch point and bCurve from its touch point. Of the circle pieces between the two touch
        /// points, the one nearest the corner is kept.
        /// </summary>
        public static Curve Fillet_Circular(this Curve aCurve, Curve bCurve, FilletCorner filletCorner, double radius, ref List<Curve> TestCurves, double tol)
        {
            double centerDist = radius / Math.Sin(filletCorner.Angle);

            Curve newCircle = new Circle(bCurve.PointAtStart + (filletCorner.Vector * centerDist), radius).ToNurbsCurve();

            // get intersecions and collect the first
            var inter0 = Intersection.CurveCurve(newCircle, aCurve, tol, tol)[0];
            var inter1 = Intersection.CurveCurve(newCircle, bCurve, tol, tol)[0];
            Curve newACurve = aCurve.Split(inter0.ParameterB)[0];
            Curve newBCurve = bCurve.Split(inter1.ParameterB)[1];
            List<Curve> circleSegments = new List<Curve>();
            circleSegments.AddRange(newCircle.Split(new double[] { inter0.ParameterA, inter1.ParameterA }));
            // in the scenarios where the angle is more than 179deg there is a circle that needs to be eliminated// The shorter one has to be removed
            Curve newCrv = circleSegments[0];
            // Starting with the first circle piece, any other piece that lies closer to the corner
            // point replaces it. This keeps the short arc facing the corner rather than the long
            // way round.
            newCrv.ClosestPoint(bCurve.PointAtStart, out double closestPar);
            double closestDist =  new Vector3d(bCurve.PointAtStart - newCrv.PointAt(closestPar)).Length;

            circleSegments.RemoveAt(0);

            foreach (Curve crv in circleSegments)
            {
                crv.ClosestPoint(bCurve.PointAtStart, out closestPar);
                double currentDist = new Vector3d(bCurve.PointAtStart - crv.PointAt(closestPar)).Length;
                if (closestDist > currentDist)
                {
                    newCrv = crv;
                    closestDist = currentDist;
                }
            }
            TestCurves.AddRange(new Curve[] { newACurve, newBCurve, newCrv});

            return Curve.JoinCurves(new Curve[] { newACurve, newBCurve, newCrv })[0];
        }
        #endregion

        #region Transverse
        /// <summary>
        /// Returns sorted parameters where division points fall, spaced about distance apart. The
        /// curve may first be cut down, by dropping its outer segments or shortening its ends by an
        /// arc length. Each remaining segment is then handled on its own: corner parameters and
        /// corner setbacks are added, and the segment is divided by the method set in divOpts.
        /// Parameters arrive out of order from these steps, so they are sorted once at the end;
        /// duplicates are not removed.
        /// </summary>
        public static List<double> DivideCurve(this Curve curve, double distance, Options_Divide divOpts, double tol)
        {
            List<double> parameters = new List<double>();
            // A zero distance returns an empty list before any option is read.
            if (distance == 0d) return parameters;
            List<Curve> Segments4Corners = curve.Segments();
            // remove the first and last segment if it's a PolyLine and PointAtFirstAndLastSegments is False
            if (!divOpts._PointsAtFirstAndLastSegments && Segments4Corners.Count >= 2)
            {
                // Dropping the first and last segments and rejoining leaves the inner part; with
                // exactly two segments nothing remains, and the still-empty list is returned.
                Segments4Corners.RemoveAt(0);
                Segments4Corners.RemoveAt(Segments4Corners.Count - 1);
                curve = Segments4Corners.Join(tol);
                if (Segments4Corners.Count == 0) // if there are no segments left return
                    return parameters;
            }

            // include ends if include ends is true
            if (divOpts._IncludeEnds)
            {
                parameters.Add(curve.Domain[0]);
                parameters.Add(curve.Domain[1]);
            }
            // offset ends and add the new ends
            if (divOpts._OffsetCurveEnds != 0d)
            {
                // Offsets that meet or cross leave nothing between them to divide, so only the
                // ends already added are returned.
                if (2 * divOpts._OffsetCurveEnds >= curve.GetLength()) return parameters;
                // The end offset is an arc length. DivideByLength finds the parameter that far
                // from the start, and the curve keeps the part after it. Example: a straight curve
                // over [0, 10], length 10, with offset 2 is cut at 2 here.
                double offset_t = curve.DivideByLength(divOpts._OffsetCurveEnds, false)[0];
                curve = curve.Split(offset_t)[1];
                parameters.Add(curve.Domain[0]);
                Curve crv_r = curve.DuplicateCurve();
                crv_r.Reverse();
                // A reversed copy measures the same arc length from the end. Its parameter is
                // negated because Reverse turns the domain [a, b] into [−b, −a]. On the reversed
                // copy, over [−10, −2], the point 2 from the far end is at −8, so the curve is cut
                // at 8 and both 2 and 8 are added.
                offset_t = -crv_r.DivideByLength(divOpts._OffsetCurveEnds, false)[0];
                curve = curve.Split(offset_t)[0];
                parameters.Add(curve.Domain[1]);
            }

            // after we have cut the ends resegment!
            Segments4Corners = curve.Segments();

            // The segments are taken again from the trimmed curve, so corner handling sees only
            // what survived the end cuts.
            for (int i = 0; i < Segments4Corners.Count(); i++)
            {
                Curve crvSegment = Segments4Corners[i];

                // include corners is needed
                if (divOpts._IncludeInnerCorners & i != 0)
                {
                    // With inner corners requested, the start parameter of each segment after the
                    // first is the corner it shares with the previous segment.
                    parameters.Add(crvSegment.Domain[0]);
                }
                // offset segment corner points if needed
                if (divOpts._OffsetCurveInnerCorners != 0d && i != Segments4Corners.Count - 1)
                {
                    // A segment no longer than the corner offset lies wholly within it and gets
                    // no points; so does what the end offset leaves, at the start offset.
                    if (crvSegment.GetLength() <= divOpts._OffsetCurveInnerCorners) continue;
                    // Every segment except the last loses a piece of length
                    // _OffsetCurveInnerCorners at its end, measured on a reversed copy as for the
                    // curve ends above. Every segment except the first loses the same amount at
                    // its start.
                    Curve crv_r = crvSegment.DuplicateCurve();
                    crv_r.Reverse();
                    var offset_t = -crv_r.DivideByLength(divOpts._OffsetCurveInnerCorners, false)[0];
                    crvSegment = crvSegment.Split(offset_t)[0];
                }
                if (divOpts._OffsetCurveInnerCorners != 0d && i != 0)
                {
                    if (crvSegment.GetLength() <= divOpts._OffsetCurveInnerCorners) continue;
                    var offset_t = crvSegment.DivideByLength(divOpts._OffsetCurveInnerCorners, false)[0];
                    crvSegment = crvSegment.Split(offset_t)[1];
                    // The new start, set back from the corner, is added as a division point; the
                    // matching set-back end is added just below.
                    parameters.Add(crvSegment.Domain[0]);
                }

                if (i != Segments4Corners.Count() - 1 && divOpts._OffsetCurveInnerCorners != 0d)
                {
                    // After both trims, Domain[1] is the set-back point before the next corner.
                    // The last segment keeps its true end, which is not added here.
                    parameters.Add(crvSegment.Domain[1]);
                }

                // divide and add to the list
                double length = crvSegment.GetLength();
                // When the length is an exact floating-point multiple of distance, the segment is
                // divided at plain steps of distance in the else branch; every other length goes
                // through the chosen method.
                if (length % distance != 0)
                {
                    // rounnd number up
                    if (divOpts._DivisionMethod == DivisionMethod.RoundNumberUp)
                    {
                        // Rounding up makes more, shorter pieces; rounding down makes fewer,
                        // longer ones. DivideByCount without ends gives one parameter fewer than
                        // the count. Example: length 10 and distance 3 give 10 / 3 ≈ 3.33, so up
                        // makes 4 pieces of 2.5 with 3 interior points, and down makes 3 pieces of
                        // about 3.33 with 2.
                        int nOfPoints = Convert.ToInt32(Math.Ceiling(length / distance));
                        if (nOfPoints > 0)
                            parameters.AddRange(crvSegment.DivideByCount(nOfPoints, false));
                    }
                    // rounnd number down
                    else if (divOpts._DivisionMethod == DivisionMethod.RoundNumberDown)
                    {
                        int nOfPoints = Convert.ToInt32(Math.Floor(length / distance));
                        if (nOfPoints > 0)
                            parameters.AddRange(crvSegment.DivideByCount(nOfPoints, false));
                    }
                    // StartFromCorners OR StartFromMiddles
                    else if (divOpts._DivisionMethod == DivisionMethod.StartFromCorners)
                    {
                        #region Start From Corners
                        // Get Mid. Param.
                        double mid_param = crvSegment.DivideByLength(length / 2, false)[0];
                        // Points are stepped from both corners toward the middle: forward from the
                        // first half's start, and backward from the second half's end through
                        // DivideCurve_Reverse. The halves from Split keep the segment's
                        // parameters, so all values share one domain.
                        Curve[] halves = crvSegment.Split(mid_param);
                        Curve forward = halves[0];
                        Curve reverse = halves[1];
                        double forwardLength = forward.GetLength();
                        List<double> forwardParams = new List<double>();
                        List<double> reverseParams = new List<double>();
                        if (forwardLength >= distance)
                        {
                            forwardParams = forward.DivideByLength(distance, false).ToList();
                            reverseParams = reverse.DivideCurve_Reverse(distance).ToList();
                            // leftoverLength is the gap left in the middle between the innermost
                            // forward point and the innermost backward point. A gap under half a
                            // distance merges those two points into the midpoint; a gap over 1.5
                            // distances gets the midpoint added. Example: length 13 and distance 3
                            // give 3 and 6 forward and 10 and 7 backward. The gap is 1, so 6 and 7
                            // give way to 6.5, leaving 3, 6.5 and 10.
                            double leftoverLength = crvSegment.Split(new double[] { forwardParams.Last(), reverseParams.First() })[1].GetLength();
                            if (leftoverLength < distance / 2 && forwardParams.Any())
                            {
                                forwardParams.RemoveAt(forwardParams.Count - 1);
                                reverseParams.RemoveAt(0); // removes the mid param
                                parameters.Add(mid_param);
                            }
                            else if (leftoverLength < distance / 2 && !forwardParams.Any())
                            {
                                parameters.Add(mid_param);
                            }
                            else if (leftoverLength > distance * 1.5)
                            {//add an extra one if length is long
                                parameters.Add(mid_param);
                            }
                            parameters.AddRange(forwardParams);
                            parameters.AddRange(reverseParams);
                        }
                        else
                        {
                            // A segment shorter than twice the distance gets no stepped points. It
                            // gets the midpoint alone when its half is at least two thirds of
                            // distance, which means the whole segment is at least 4/3 of distance
                            // long.
                            if (forwardLength >= (2 * distance / 3)) // deceded this when compared the results by my eyes
                            {
                                parameters.Add(mid_param);
                            }
                        }
                        #endregion
                    }
                    // StartFrompoints Adaptive
                    else if (divOpts._DivisionMethod == DivisionMethod.StartFromCornersAdaptive)
                    {
                        // StartFromCorners Adaptive only differs from StartFromCorners
                        // 1)the first and last segments are too small (< distance / 3), delete and resegment
                        // 2)the first and last segments capable of having interpolar (> distance / 3 but < distance * 2 / 3), keep it as given
                        // 3)the first and last segments are too big to insert any point in it, add the mid point
                        #region Start From Corners Adaptive
                        double mid_param = crvSegment.DivideByLength(length / 2, false)[0];
                        Curve[] subCrvs = crvSegment.Split(mid_param);
                        Curve subCrv0 = subCrvs[0];
                        Curve subCrv1 = subCrvs[1];
                        double subCrv0Length = subCrv0.GetLength();
                        List<double> subCrv0Params = new List<double>();
                        List<double> subCrv1Params = new List<double>();
                        if (subCrv0Length >= distance)
                        {
                            subCrv0Params = subCrv0.DivideByLength(distance, false).ToList();
                            subCrv1Params = subCrv1.DivideCurve_Reverse(distance).ToList();
                        }
                        if (subCrv0Params.Count >= 1)
                        {
                            // checkLength is the gap from the last forward point to the midpoint.
                            // Under a third of distance, the innermost points on both sides are
                            // dropped and the midpoint is used. Between a third and two thirds,
                            // the points stay and no midpoint is added; otherwise the midpoint is
                            // added between them. Example: length 13 and distance 3 give a gap of
                            // 0.5, so the result is 3, 6.5 and 10. Length 15.5 gives a gap of 1.75
                            // and keeps 3, 6, 9.5 and 12.5.
                            double checkLength = subCrv0.Split(subCrv0Params[subCrv0Params.Count - 1])[1].GetLength();
                            if (checkLength < distance / 3)
                            {//- removes the last partition and resegment the entire subCrv0
                                //~ keeps the mid-param, since it's length / 2
                                subCrv0Params.RemoveAt(subCrv0Params.Count - 1);
                                subCrv1Params.RemoveAt(0);
                                parameters.AddRange(subCrv0Params);
                                // add mid-param as division point
                                if (length >= distance * 3 / 4)
                                { // but only if it is long enough
                                    parameters.Add(mid_param);
                                }
                                parameters.AddRange(subCrv1Params);
                            }
                            else if (checkLength > distance / 3 && checkLength < 2 * distance / 3)
                            {
                                parameters.AddRange(subCrv0Params);
                                parameters.AddRange(subCrv1Params);
                            }
                            else
                            {
                                parameters.AddRange(subCrv0Params);
                                // add mid-param as division point
                                if (length >= distance * 3 / 4)
                                { // but only if it is long enough
                                    parameters.Add(mid_param);
                                }
                                parameters.AddRange(subCrv1Params);
                            }
                        }
                        else
                        {
                            // No forward points means the half is shorter than distance; the
                            // midpoint alone is used when the whole segment exceeds two thirds of
                            // distance.
                            if (subCrv0Length < distance && length > 2 * distance / 3)
                            {
                                parameters.Add(mid_param);
                            }
                        }
                        #endregion
                    }
                    else if (divOpts._DivisionMethod == DivisionMethod.StartFromMiddle)
                    {
                        #region Start From Middle
                        // Get Mid. Param.
                        double mid_param = crvSegment.DivideByLength(length / 2, false)[0];
                        // Here stepping starts at the midpoint. The first half is divided backward
                        // from its end, which is the midpoint, and the second half forward from
                        // its start, so the leftover pieces fall at the two corners. Example:
                        // length 10 and distance 3 give 2 and 8 around the midpoint 5, leaving
                        // pieces of 2 at each end.
                        Curve[] halves = crvSegment.Split(mid_param);
                        Curve forward = halves[0];
                        Curve reverse = halves[1];
                        double forwardLength = forward.GetLength();
                        List<double> forwardParams = new List<double>();
                        List<double> reverseParams = new List<double>();
                        if (forwardLength >= distance)
                        {
                            forwardParams = forward.DivideCurve_Reverse(distance).ToList();
                            reverseParams = reverse.DivideByLength(distance, false).ToList();
                        }

                        parameters.AddRange(forwardParams);
                        parameters.AddRange(reverseParams);
                        // for longer distances to avoid small planks near edges
                        if (length >= distance * 3 / 4)
                        {
                            // A segment shorter than three quarters of distance gets no point at
                            // all, since its halves are also too short to step.
                            parameters.Add(mid_param);
                        }
                        #endregion
                    }
                    else if (divOpts._DivisionMethod == DivisionMethod.StartFromMiddleAdaptive)
                    {
                        #region Start From Middle Adaptive
                        // StartFromMiddle Adaptive only differs from StartFromMiddle
                        // 1)the first and last segments are too small (< distance / 3), delete and resegment
                        //		When the first segment is too small (< distance * 3 / 4),
                        //		preserve the mid-point, because it will be in between the small piece and the other piece.
                        //      If the first segment is a lot small,
                        //      ~ remove the first one from both sub lists
                        // 2)the first and last segments capable of having interpolar (> distance / 3 but < distance * 2 / 3), keep it as given
                        // 3)the first and last segments are too big to insert any point in it, add the mid point
                        double mid_param = crvSegment.DivideByLength(length / 2, false)[0];
                        Curve[] subCrvs = crvSegment.Split(mid_param);
                        Curve subCrv0 = subCrvs[0];
                        Curve subCrv1 = subCrvs[1];
                        double subCrv0Length = subCrv0.GetLength();
                        List<double> subCrv0Params = new List<double>();
                        List<double> subCrv1Params = new List<double>();
                        if (subCrv0Length >= distance)
                        {// make the first subdivision for checking
                            subCrv0Params = subCrv0.DivideCurve_Reverse(distance).ToList();
                            subCrv1Params = subCrv1.DivideByLength(distance, false).ToList();
                            // firstSubDivision is the end piece between the segment's start and
                            // the outermost point of the first half. Between a quarter and half a
                            // distance, that point is dropped and the end gap is split evenly at
                            // both ends. Under a quarter, the outermost point on each side is
                            // dropped, so the tiny piece merges into its neighbour. Example:
                            // length 14 and distance 3 give 1, 4, 7, 10, 13; the end piece 1 lies
                            // between 0.75 and 1.5, so 1 and 13 are replaced by 2 and 12.
                            double firstSubDivision = subCrv0.Split(subCrv0Params[0])[0].GetLength();
                            if (firstSubDivision < distance / 2 && firstSubDivision > distance / 4)
                            {
                                subCrv0Params.RemoveAt(0);
                                if (subCrv0Params.Any())
                                {
                                    // newCrvLength is the length from the segment's start to the
                                    // new outermost point. Half of it is placed in from each end;
                                    // DivideCurve_Reverse on the whole segment lists the point
                                    // that far before the end as its last entry.
                                    double newCrvLength = crvSegment.Split(subCrv0Params[0])[0].GetLength(); // The first hit is less than distance  
                                    subCrv0Params.Add(crvSegment.DivideByLength(newCrvLength / 2, false)[0]);
                                    subCrv1Params.RemoveAt(subCrv1Params.Count - 1);
                                    subCrv1Params.Add(crvSegment.DivideCurve_Reverse(newCrvLength / 2).Last());
                                }
                                else
                                {
                                    // With no first-half points left, the second half's entry
                                    // nearest the midpoint is dropped instead.
                                    subCrv1Params.RemoveAt(0);
                                }

                            }
                            else if (firstSubDivision < distance / 4)
                            {
                                subCrv0Params.RemoveAt(0);
                                subCrv1Params.RemoveAt(subCrv1Params.Count - 1);
                            }
                        }
                        parameters.AddRange(subCrv0Params);
                        // add mid-param as division point
                        if (length >= distance * 3 / 4)
                        {// but only if it is long enough
                            parameters.Add(mid_param);
                        }
                        parameters.AddRange(subCrv1Params);
                        #endregion
                    }
                }
                else
                {
                    // For exact multiples, DivideByLength without ends gives the inner points; for
                    // example, length 9 and distance 3 give points at 3 and 6.
                    parameters.AddRange(crvSegment.DivideByLength(distance, false));
                }
            }
            // Corner points, setback points and divided points were added segment by segment and
            // method by method, so an ascending sort puts them in curve order.
            parameters.Sort();
            return parameters;
        }
        /// <summary>
        /// Returns division points measured from the curve's end, as parameters of the curve in its
        /// original direction. The curve is reversed in place, divided, and reversed back, which
        /// restores both its direction and its domain. The negation undoes Reverse's mapping of [a,
        /// b] to [−b, −a]. Example: a straight curve over [0, 10] with distance 3 gives −7, −4 and
        /// −1 on the reversed curve, returned as 1, 4 and 7.
        /// </summary>
        public static List<double> DivideCurve_Reverse(this Curve curve, double distance)
        {
            curve.Reverse();
            double[] intermidiates = curve.DivideByLength(distance, false);
            List<double> reverseParameters = new List<double>();
            foreach (double intermidiate in intermidiates)
            {
                reverseParameters.Add(-intermidiate);
            }
            reverseParameters.Sort();
            curve.Reverse(); // for the curve to not to be Domain adjusted

            return reverseParameters;
        }
        #endregion

        #region Rotation Mechanics
        /// <summary>
        /// Reverses a closed curve only when its orientation matches the one named by the flag; by
        /// default clockwise curves are reversed, so the result is counterclockwise. The domain is
        /// put back after Reverse so parameters keep the same range. Open curves report an
        /// undefined orientation and are returned untouched. The curve is changed in place, and the
        /// same object is returned.
        /// </summary>
        public static Curve ReverseCurve(this Curve curve, bool trueIfCCW_falseIfCW = false)
        {
            CurveOrientation orientation = trueIfCCW_falseIfCW ? CurveOrientation.CounterClockwise : CurveOrientation.Clockwise;
            if (curve.ClosedCurveOrientation() == orientation)
            {
                var domain = curve.Domain;
                curve.Reverse();
                curve.Domain = domain;
            }
            return curve;
        }
        /// <summary>
        /// Corner points in order: the first segment's start, then every segment's end. On a closed
        /// curve the last end repeats the first start and is dropped, so a closed square gives 4
        /// points rather than 5.
        /// </summary>
        public static List<Point3d> GetCorners(this Curve curve)
        {
            var points = new List<Point3d>();
            var segments = curve.Segments();
            points.Add(segments[0].PointAtStart);
            foreach (Curve segment in segments)
            {
                points.Add(segment.PointAtEnd);
            }
            if (curve.IsClosed)
            {
                points.RemoveAt(points.Count - 1);
            }
            return points;
        }
        public static double GetMidParam(this Curve curve)
        {
            double crvLength = curve.GetLength();
            return curve.DivideByLength(crvLength / 2, false)[0];
        }
        public static Point3d GetMidPt(this Curve curve)
        {
            var midParam = GetMidParam(curve);
            return curve.PointAt(midParam);
        }
        /// <summary>
        /// Uses a fixed 0.1 limit on the distance between pt and its closest point on the curve,
        /// independent of any tolerance argument.
        /// </summary>
        public static bool isPointOnCurve(this Curve curve,Point3d pt)
        {
            curve.ClosestPoint(pt, out double closestParam);
            Point3d ptOnCrv = curve.PointAt(closestParam);
            if (ptOnCrv.DistanceTo(pt)< 0.1)
            {
                return true;
            }
            return false;
        }
        public static bool IsPointCloserToCurveStart(this Curve crv, Point3d pt)
        {
            double distStart = pt.DistanceTo(crv.PointAtStart);
            double distEnd = pt.DistanceTo(crv.PointAtEnd);
            return distStart < distEnd;
        }
        /// <summary>
        /// Both this method and the overload below use a strict less-than against tol, so a point
        /// exactly tol away does not count as close.
        /// </summary>
        public static bool IsPointTooCloseToCurveStartOrEnd(this Curve crv, Point3d pt,double tol)
        {
            bool tooCloseToStartPt = crv.PointAtStart.DistanceTo(pt) < tol;
            bool tooCloseToEndPt = crv.PointAtEnd.DistanceTo(pt) < tol;
            return tooCloseToStartPt || tooCloseToEndPt;
        }
        public static bool IsPointTooCloseToCurveStartOrEnd(this Curve crv, Point3d pt, double tol,bool toStart)
        {
            if (toStart)
                return crv.PointAtStart.DistanceTo(pt) < tol;
            else
                return crv.PointAtEnd.DistanceTo(pt) < tol;
        }
        /// <summary>
        /// Takes the closest parameter to pt on each segment; because of Segments, these are in the
        /// parent's domain. It returns the smallest one that is at least param, which is the next
        /// approach point along the curve from param onward. When no parameter reaches param,
        /// indexing the empty list throws.
        /// </summary>
        public static double ClosestPoint_GetBiggerParam(this Curve crv, Point3d pt,double param)
        {
            List<Curve> Segments = Utils_Curve.Segments(crv);
            List<double> closestParams = new List<double>();
            foreach (Curve seg in Segments)
            {
                seg.ClosestPoint(pt, out double closestParamTmp);
                closestParams.Add(closestParamTmp);
            }
            closestParams = closestParams.Where(x => x >= param).ToList();
            closestParams.Sort();
            return closestParams[0];
        }
        /// <summary>
        /// Walks along aCurve. Each call returns the closest point to bCurve on the segment whose
        /// parent parameter is nearest above checkParam, strictly greater. That parameter is
        /// written back to checkParam, so repeated calls advance along the curve. If no kept
        /// parameter exceeds checkParam, the indexing throws.
        /// </summary>
        public static Point3d ClosestPoint_BetweenCurves(this Curve aCurve, Curve bCurve, ref double checkParam)
        {
            List<Curve> Segments = Utils_Curve.Segments(aCurve);
            List<Point3d> CPoints = new List<Point3d>();
            List<double> aCurveParams = new List<double>();
            foreach (Curve seg in Segments)
            {
                seg.ClosestPoints(bCurve, out Point3d ptOnCrvTmp, out Point3d ptOnBCrvTmp);
                // ptOnCrvTmp lies on the segment. ClosestPoint maps it to a parameter of the whole
                // aCurve, and isEqual keeps the pair only when that parameter evaluates back to
                // the same point within 1e-4.
                aCurve.ClosestPoint(ptOnCrvTmp, out double closParam);

                bool isEqual = new Vector3d(ptOnCrvTmp - aCurve.PointAt(closParam)).Length < 1e-4;
                if (isEqual)
                {
                    aCurveParams.Add(closParam);
                    CPoints.Add(ptOnCrvTmp);
                }

            }
            double check = checkParam;
            List<double> filteredParams = aCurveParams.Where(x => x > check).ToList();
            filteredParams.Sort((x, y) => Math.Abs(check - x).CompareTo(Math.Abs(check - y)));
            checkParam = filteredParams[0];
            int index = aCurveParams.IndexOf(checkParam);
            return CPoints[index];
        }
        /// <summary>
        /// Tangent × Z without unitizing. Its length is the sine of the angle between the unit
        /// tangent and Z, so only a horizontal tangent gives a unit vector, and a vertical one
        /// gives zero.
        /// </summary>
        public static Vector3d GetNormalAtParam(this Curve crv, double param)
        {
            Vector3d tanAtCrv = crv.TangentAt(param);
            return Vector3d.CrossProduct(tanAtCrv, Vector3d.ZAxis);
        }
        public static Vector3d GetNormalAtParam(this Curve crv, Vector3d planeNormal, double param)
        {
            Vector3d tanAtCrv = crv.TangentAt(param);
            return Vector3d.CrossProduct(tanAtCrv, planeNormal);
        }
        /// <summary>
        /// Works on a copy projected onto the plane through the origin with normal upwardsVector,
        /// so a sloping curve gets its normal from its plan shape. The original point is matched to
        /// the projected copy with ClosestPoint. Crossing the projected unit tangent with
        /// upwardsVector gives a vector perpendicular to both, as long as upwardsVector.
        /// </summary>
        public static Vector3d GetNormalAtParam(this Curve crv, double param, Vector3d upwardsVector)
        {
            Transform planarTransform = Transform.PlanarProjection(new Plane(Point3d.Origin, upwardsVector));
            Curve projectedCurve = crv.DuplicateCurve();
            projectedCurve.Transform(planarTransform);
            Point3d pt = crv.PointAt(param);
            projectedCurve.ClosestPoint(pt, out double projectedParam);
            return Vector3d.CrossProduct(projectedCurve.TangentAt(projectedParam), upwardsVector);
        }
        /// <summary>
        /// Same as the single-parameter version, but the projection is done once for all
        /// parameters; the vectors come back in Params order.
        /// </summary>
        public static List<Vector3d> GetNormalAtParam(this Curve crv, IEnumerable<double> Params, Vector3d upwardsVector)
        {
            Transform planarTransform = Transform.PlanarProjection(new Plane(Point3d.Origin, upwardsVector));
            Curve projectedCurve = crv.DuplicateCurve();
            projectedCurve.Transform(planarTransform);
            List<Vector3d> vectors = new List<Vector3d>();
            foreach (var param in Params)
            {
                var pt = crv.PointAt(param);
                projectedCurve.ClosestPoint(pt, out double projectedParam);
                var vect = Vector3d.CrossProduct(projectedCurve.TangentAt(projectedParam), upwardsVector);
                vectors.Add(vect);
            }
            return vectors;
        }
        /// <summary>
        /// Succeeds only for a closed curve that is planar within 0.01 and yields a plane. The
        /// plane's origin is then moved to the curve's area centroid and its axes are kept.
        /// Otherwise plane is Plane.Unset and false is returned.
        /// </summary>
        public static bool GetPlaneFromCurve(this Curve curve, out Plane plane)
        {
            if (curve.IsClosed)
            {
                if (curve.IsPlanar(0.01) && curve.TryGetPlane(out plane, 0.01))
                {
                    AreaMassProperties areaProps = AreaMassProperties.Compute(curve);
                    plane.Origin = areaProps.Centroid;
                    return true;
                }
            }
            plane = Plane.Unset;
            return false;
        }
        /// <summary>
        /// Returns a NURBS copy flattened onto the plane; the input curve itself is not
        /// transformed.
        /// </summary>
        public static Curve ProjectDuplicateCurve(this Curve curve, Plane plane)
        {
            Transform crvPlanarTransform = Transform.PlanarProjection(plane);

            Curve projectedCrv = curve.DuplicateCurve();
            projectedCrv.Transform(crvPlanarTransform);
            return projectedCrv.ToNurbsCurve();
        }

        #endregion

        #region Extrusion Mechanics
        /// <summary>
        /// Extends the first segment at its start and the last segment at its end by straight
        /// lines. Each extended piece is then split into segments again, and everything is
        /// rejoined. With a single segment, both calls use the same list slot, so the second
        /// extends the result of the first.
        /// </summary>
        public static Curve ExtendLinear(this Curve curve, double extendDistStart, double extendDistEnd, double tol)
        {
            List<Curve> Segments = Utils_Curve.Segments(curve);
            int lastIndex = Segments.Count - 1;
            Segments[0] = Segments[0].Extend(CurveEnd.Start, extendDistStart, CurveExtensionStyle.Line);
            Segments[lastIndex] = Segments[lastIndex].Extend(CurveEnd.End, extendDistEnd, CurveExtensionStyle.Line);

            List<Curve> extendedSegments = new List<Curve>();
            foreach (Curve segment in Segments)
            {
                extendedSegments.AddRange(segment.Segments());
            }
            return extendedSegments.Join(tol);
        }
        /// <summary>
        /// Returns distance / cos 45°, the hypotenuse of a right isosceles triangle whose legs
        /// equal distance; 1 gives about 1.414.
        /// </summary>
        public static double Hypotenuse_45Degrees(this double distance) // Distance is the shorter edge
        {
            double degInRad = Rhino.RhinoMath.ToRadians(45);
            return distance / Math.Cos(degInRad);
        }
        /// <summary>
        /// Vector3d is a struct, so Unitize changes only this method's copy. The line runs from
        /// startPt for dist along that direction.
        /// </summary>
        public static LineCurve LineCurve(this Point3d startPt, Vector3d directionVect, double dist)
        {
            directionVect.Unitize();
            Point3d endPt = startPt + directionVect * dist;
            return new LineCurve(startPt, endPt);
        }
        public static double Distance_PointCurve(this Curve curve, Point3d pt)
        {
            curve.ClosestPoint(pt, out double closestPtParam);
            Point3d closestPt = curve.PointAt(closestPtParam);
            return closestPt.DistanceTo(pt);
        }
        /// <summary>
        /// With towardsPt true, the unit vector runs from pt to its closest point on the curve;
        /// with false, from the curve to pt. When pt lies on the curve the difference is zero, and
        /// Unitize cannot scale it.
        /// </summary>
        public static Vector3d Vector_WithCurveClosestPt(this Curve crv, Point3d pt, bool towardsPt)
        {
            crv.ClosestPoint(pt, out double closestPtParam);
            Point3d closestPt = crv.PointAt(closestPtParam);
            Vector3d Vector;
            if (towardsPt)
            {
                Vector = new Vector3d(closestPt - pt);
            }
            else
            {
                Vector = new Vector3d(pt - closestPt);
            }
            Vector.Unitize();
            return Vector;
        }
        #endregion

        #region Grasshopper specific curve functions
        /// <summary>
        /// Replaces the curve by a cubic interpolated through its start, its arc-length midpoint
        /// and its end. The end tangents are tilted along Z by smoothingTangentFactor, downward at
        /// the start and upward at the end; a factor of 0 keeps the original end tangents.
        /// </summary>
        public static Curve SmoothCurve(this Curve curve, double smoothingTangentFactor)
        {
            List<Point3d> Gevelles = curve.ToNurbsCurve().GrevillePoints().ToList();
            double midParam = curve.DivideByLength(curve.GetLength() / 2, false)[0];
            Point3d[] points = { curve.PointAtStart, curve.PointAt(midParam), curve.PointAtEnd };
            Vector3d crvStartTangent = curve.TangentAtStart - Vector3d.ZAxis * smoothingTangentFactor;
            Vector3d crvEndTangent = curve.TangentAtEnd + Vector3d.ZAxis * smoothingTangentFactor;
            return Curve.CreateInterpolatedCurve(points, 3, CurveKnotStyle.Uniform, crvStartTangent, crvEndTangent);
        }
        /// <summary>
        /// Moves the seam of a closed rail curve to a repeatable place; open curves are returned
        /// unchanged. The seam goes to the curve point nearest the segment midpoint with the lowest
        /// Y, then the lowest X, in a plane through the midpoints' average with normal Z. The curve
        /// is changed in place.
        /// </summary>
        public static Curve CorrectRailCurve(this Curve railCurve)
        {
            if (!railCurve.IsClosed)
            {
                return railCurve;
            }
            List<Curve> segments = Utils_Curve.Segments(railCurve);
            List<Point3d> midPoints = new List<Point3d> { };
            foreach (var segment in segments)
            {
                midPoints.Add(Utils_Curve.GetMidPt(segment));
            }
            Plane plane = new Plane(Utils_Point3d.AveragePoints(midPoints), Vector3d.ZAxis);
            List<Tuple<Point3d, Point3d>> PlanePts = new List<Tuple<Rhino.Geometry.Point3d, Rhino.Geometry.Point3d>>();
            foreach (var pt in midPoints)
            {
                plane.RemapToPlaneSpace(pt, out Point3d remappedPt);
                var tuple = new Tuple<Point3d, Point3d>(pt, remappedPt);
                PlanePts.Add(tuple);
            }
            // Item2 holds the plane coordinates used for ordering, and Item1 the world midpoint
            // used to place the seam.
            Point3d startIndPlanePt = PlanePts.OrderBy(x => x.Item2.Y).ThenBy(x => x.Item2.X).FirstOrDefault().Item1;
            railCurve.ClosestPoint(startIndPlanePt, out double seamParam);
            railCurve.ChangeClosedCurveSeam(seamParam);
            return railCurve;
        }
        #endregion

        #region Vector operations, Normals / Projections / Offsets
        /// <summary>
        /// Line from the curve point at param to that point plus tangent × planeNormal. Its length
        /// is the length of that cross product, which is 1 when planeNormal is a unit vector
        /// perpendicular to the tangent.
        /// </summary>
        public static Line NormalLineOnParam(this Curve curve, double param, Vector3d planeNormal)
        {
            Vector3d tanAtParam = curve.TangentAt(param);
            Point3d paramPt = curve.PointAt(param);
            Vector3d normalVect = Vector3d.CrossProduct(tanAtParam, planeNormal);
            Point3d endPt = paramPt + normalVect;
            return new Line(paramPt, endPt);
        }
        /// <summary>
        /// Same direction as the overload above, but the line starts from a point the caller
        /// supplies instead of the evaluated curve point.
        /// </summary>
        public static Line NormalLineOnParam(this Curve curve, Point3d ptOnParam, double param, Vector3d planeNormal)
        {
            Vector3d tanAtParam = curve.TangentAt(param);
            Vector3d normalVect = Vector3d.CrossProduct(tanAtParam, planeNormal);
            Point3d endPt = ptOnParam + normalVect;
            return new Line(ptOnParam, endPt);
        }
        /// <summary>
        /// Parameter distance, not arc length, from t to the domain start or end;
        /// IsParamCloserToStart compares the two.
        /// </summary>
        public static double ParamDistToCurveEnds(this Curve curve, double t, bool isStart)
        {
            if (isStart)
                return Math.Abs(curve.Domain[0] - t);
            return Math.Abs(curve.Domain[1] - t);
        }
        public static bool IsParamCloserToStart(this Curve curve, double t)
        {
            double distStart = Utils_Curve.ParamDistToCurveEnds(curve, t, true);
            double distEnd = Utils_Curve.ParamDistToCurveEnds(curve, t, false);
            return distStart < distEnd;
        }
        /// <summary>
        /// Returns sqrt(edge1² + edge2²); 3 and 4 give 5.
        /// </summary>
        public static double GetHypotenuse(double edge1, double edge2)
        {
            double x = Math.Pow(edge1, 2);
            double y = Math.Pow(edge2, 2);
            return Math.Sqrt(x + y);
        }
        /// <summary>
        /// The plane's normal is normalVect, flipped when changeOffsetDir is set.
        /// </summary>
        public static Plane GetOffsetPlane(Point3d origin, Vector3d normalVect, bool changeOffsetDir)
        {
            Vector3d direction = changeOffsetDir ? -normalVect : normalVect;
            return new Plane(origin, direction);
        }
        /// <summary>
        /// Builds the transform that moves objectPlane onto a plane at the curve point. That
        /// plane's X axis is tangent × railVector and its Y axis follows railVector. When the
        /// tangent equals railVector exactly the cross product would be zero, so the tangent of a
        /// copy projected along railVector is used instead.
        /// </summary>
        public static Transform GetOrientTransform_AtParam(this Curve railCurve, Vector3d railVector, double param, Plane objectPlane)
        {
            Vector3d tanAtPt = railCurve.TangentAt(param);
            Point3d pt = railCurve.PointAt(param);
            Vector3d normalAtPt;
            if (tanAtPt != railVector)
            {
                normalAtPt = Vector3d.CrossProduct(tanAtPt, railVector);
            }
            else
            {
                Transform planarTransform = Transform.PlanarProjection(new Plane(Point3d.Origin, railVector));
                Curve projectedCurve = railCurve.DuplicateCurve();
                projectedCurve.Transform(planarTransform);
                projectedCurve.ClosestPoint(pt, out double projectedParam);
                normalAtPt = Vector3d.CrossProduct(projectedCurve.TangentAt(projectedParam), railVector);
            }
            Plane railPlane = new Plane(pt, normalAtPt, railVector);
            return Transform.PlaneToPlane(objectPlane, railPlane);
        }
        /// <summary>
        /// Batch form of the method above. The projected copy is made once and is used only for
        /// parameters whose tangent equals railVector.
        /// </summary>
        public static List<Transform> GetOrientTransform_AtParam(this Curve railCurve, Vector3d railVector, IEnumerable<double> Params, Plane objectPlane)
        {
            Transform planarTransform = Transform.PlanarProjection(new Plane(Point3d.Origin, railVector));
            Curve projectedCurve = railCurve.DuplicateCurve();
            projectedCurve.Transform(planarTransform);
            List<Transform> transforms = new List<Transform>();
            foreach (var param in Params)
            {
                Vector3d tanAtPt = railCurve.TangentAt(param);
                Point3d pt = railCurve.PointAt(param);
                Vector3d normalAtPt;
                if (tanAtPt != railVector)
                {
                    normalAtPt = Vector3d.CrossProduct(tanAtPt, railVector);
                }
                else
                {
                    projectedCurve.ClosestPoint(pt, out double projectedParam);
                    normalAtPt = Vector3d.CrossProduct(projectedCurve.TangentAt(projectedParam), railVector);
                }
                Plane railPlane = new Plane(pt, normalAtPt, railVector);
                Transform transform = Transform.PlaneToPlane(objectPlane, railPlane);
                transforms.Add(transform);
            }
            return transforms;
        }
        #endregion

        #region Region checks
        /// <summary>
        /// Returns the points that lie on any planar region built from the closed curves at
        /// tolerance 0.1. A point counts when its closest point on a region brep is within 1e-5, so
        /// it must sit in the region's plane, boundary included. Accepted points are removed from
        /// the working list and i is stepped back, so each point is returned at most once, in input
        /// order.
        /// </summary>
        public static List<Point3d> GetPointsInsideRegions(IEnumerable<Curve> ClosedCurves, IEnumerable<Point3d> PointsToCheck)
        {
            Brep[] regionBreps = Brep.CreatePlanarBreps(ClosedCurves, 0.1);
            List<Point3d> ReturnPoints = new List<Point3d>();
            List<Point3d> points = PointsToCheck.ToList();
            for (int i = 0; i < points.Count; i++)
            {
                var pt = points[i];
                foreach (var brep in regionBreps)
                {
                    Point3d closestPt = brep.ClosestPoint(pt);
                    if (new Vector3d(closestPt - pt).Length < 1e-5)
                    {
                        ReturnPoints.Add(pt);
                        points.RemoveAt(i);
                        i--;
                        break;
                    }
                }
            }
            return ReturnPoints;
        }
        /// <summary>
        /// Returns each curve that lies inside at least one closed region, or, with acceptInters,
        /// also crosses a region's boundary. A planar brep is built per region. A curve counts as
        /// inside when the first piece of its intersection with that brep is geometrically equal to
        /// the whole curve. The break after acceptance keeps each curve in the result at most once.
        /// </summary>
        public static List<Curve> GetCurvesInsideRegions(IEnumerable<Curve> ClosedCurves, IEnumerable<Curve> CurvesToCheck, bool acceptInters, double tol)
        {
            List<Curve> ReturnCurves = new List<Curve>();
            for (int i = 0; i < CurvesToCheck.Count(); i++)
            {
                Curve curve = CurvesToCheck.ElementAt(i);
                foreach (var crv in ClosedCurves)
                {
                    // The null-conditional leaves brp null when CreatePlanarBreps returns null,
                    // and that region is then skipped.
                    Brep brp = Brep.CreatePlanarBreps(crv, tol)?[0];
                    Curve[] intersectionCurves = null;
                    if (brp != null)
                        Intersection.CurveBrep(curve, brp, tol, out intersectionCurves, out Point3d[] _, out double[] _);
                    if (intersectionCurves != null && intersectionCurves.Any())
                    {
                        if (GeometryBase.GeometryEquals(intersectionCurves[0], curve))
                        {
                            ReturnCurves.Add(curve); // No need for next iteration if the curve is inside
                            break;
                        }
                        if (acceptInters)
                        {
                            // This crossing test runs only when the curve already overlaps the
                            // region face, so a curve merely touching the boundary from outside is
                            // not accepted.
                            var inters = Intersection.CurveCurve(crv, curve, tol, tol);
                            if (inters != null && inters.Any())
                            {
                                ReturnCurves.Add(curve); // No need for next iteration if the curve is inside
                                break;
                            }
                        }
                    }
                }
            }
            return ReturnCurves;
        }
        #endregion

        #region Used in multiple component - OffsetCurves
        /// <summary>
        /// Builds a closed band around the curve. One offset goes distCW toward normal and one goes
        /// distCCW the other way. Lines join their start points and their end points, and the four
        /// pieces are joined at tol into one NURBS curve. For a straight curve with a perpendicular
        /// unit normal, the band is distCW + distCCW wide.
        /// </summary>
        public static NurbsCurve ProduceClosedOffsetCurve(this Curve curve,Vector3d normal, double distCW, double distCCW, double tol)
        {
            Curve offsetCurveCW = OffsetSingleSegmentCurve(curve, normal * distCW, distCW, tol);
            Curve offsetCurveCCW = OffsetSingleSegmentCurve(curve, normal * -distCCW, distCCW, tol);

            Curve start = new Line(offsetCurveCW.PointAtStart, offsetCurveCCW.PointAtStart).ToNurbsCurve();
            Curve end = new Line(offsetCurveCW.PointAtEnd, offsetCurveCCW.PointAtEnd).ToNurbsCurve();
            return Curve.JoinCurves(new List<Curve> { start, end, offsetCurveCW, offsetCurveCCW }, tol)[0].ToNurbsCurve();
        }

        public static Curve OffsetSingleSegmentCurve(this Curve curve, Vector3d dir, double dist, double tol)
        {
            if (dist == 0d) // if dist == 0d just copy the curve
            {
                return curve.DuplicateCurve();
            }
            // Curve.Offset with a direction point picks the side that contains curve start + dir,
            // so the distance is passed as an absolute value. The Z axis is the offset plane
            // normal, corners are sharp, and only the first result is kept; a zero distance
            // returns a copy instead.
            return curve.Offset(curve.PointAtStart + dir, Vector3d.ZAxis, Math.Abs(dist), tol, CurveOffsetCornerStyle.Sharp)[0];
        }
        #endregion

        /// <summary>
        /// Selects the division branch taken in DivideCurve.
        /// </summary>
        public enum DivisionMethod
        {
            RoundNumberUp, RoundNumberDown, StartFromCorners, StartFromCornersAdaptive, StartFromMiddle, StartFromMiddleAdaptive
        }
        /// <summary>
        /// Offsets multi-segment curves and repairs the corners that per-segment offsets leave open
        /// or overlapping, then applies chamfers and end trims according to Options_Offset.
        /// </summary>
        public static class OffsetCurve
        {
            public static Curve Offset(Curve curve, double distance, Options_Offset offOpts, double tol)
            {
                // The offset plane comes from the options at the curve's start point. Curve.Offset
                // uses it as the solution plane, so its normal together with the sign of distance
                // decides the side.
                Plane plane = offOpts.GetOffsetPlane(curve.PointAtStart);
                List<Curve> OffsetCurves;
                if (distance == 0d) // return the curve its self if distance == 0d
                    return curve;
                List<Curve> Segs = Utils_Curve.Segments(curve);
                if (Segs.Count() > 1)
                {
                    #region Offset All Segments
                    OffsetCurves = new List<Curve>();
                    // Each segment is offset separately, with no corner style and only the first
                    // result kept. The mismatches this leaves at corners, gaps on the outside of a
                    // turn and overlaps on the inside, are resolved pair by pair in the loop
                    // below.
                    Segs.ForEach(x => 
                    {
                        OffsetCurves.Add(x.Offset(plane,distance, tol, CurveOffsetCornerStyle.None)[0]);
                    });
                    for (var i = 0; i < OffsetCurves.Count - 1; i++)
                    {
                        Curve curve0 = OffsetCurves[i];
                        Curve curve1 = OffsetCurves[i + 1];

                        // ForceIntersectCurves takes both offsets by reference, so whatever it
                        // leaves in curve0 and curve1 is what AssignSegmentsAndRemoveIfInvalid
                        // writes back into the list.
                        CurveIntersections CurveInters = Utils_Intersection.ForceIntersectCurves(ref curve0, ref curve1, false, true, tol);
                        AssignSegmentsAndRemoveIfInvalid(ref OffsetCurves, ref i, curve0, curve1, CurveInters);

                        if (CurveInters.Any())
                            continue;
                        // Only pairs with no intersection event get a bridging segment, and the
                        // helper moves i past the bridge it inserts.
                        AddMiddleCurveIfNoIntersection(ref OffsetCurves, ref i, distance, tol);
                    }

                    // The pieces are joined before Trim_SelfIntersection because the loops formed
                    // by overlapping offsets are crossings of one curve with itself. Chamfering
                    // then works on the corners of the cleaned curve.
                    Curve offsetCurve = Utils_Curve.Join(OffsetCurves, tol);
                    offsetCurve = Utils_Curve.Trim_SelfIntersection(offsetCurve, tol);
                    ChamferOffsetCurveCornersIfNecessary_New(ref offsetCurve, curve, distance, offOpts, tol);

                    if (offOpts.TrimEndsWithCircularDistance_IfNecessary)
                        TrimOffsetEndsIfNecessary(ref offsetCurve, curve, distance, tol);
                    #endregion
                    return offsetCurve;
                }
                // A single segment has no corners to reconcile, so it goes straight to
                // Curve.Offset with sharp corners, keeping the first result.
                return curve.Offset(plane,distance, tol, CurveOffsetCornerStyle.Sharp)[0]; // normal offset if there is only one Seg
            }

            /// <summary>
            /// Chamfer pass that reads both limits straight from the options. A corner is chamfered
            /// when its angle is under the angle limit and its reverse-offset ray is longer than
            /// the distance limit, each limit applying only if set. The chamfer line is placed
            /// distance back from the ray's hit on the original curve. It is kept only when it
            /// meets both neighbouring segments inside their domains.
            /// </summary>
            public static void ChamferOffsetCurveCornersIfNecessary(ref Curve offsetCurve, Curve originalCurve, double distance, Options_Offset offOpts, double tol)
            {
                Vector3d relativeZVect = offOpts.GetUsefulNormal();
                double chamferIfAngleIsLessThan = offOpts.ChamferIfAngleAtCornerIsLessThan;
                double chamferIfDistIsMoreThan = offOpts.ChamferIfDistFromCornerIsMoreThan;
                // A limit equal to negative or positive infinity is treated as switched off; with
                // both off, the pass returns at once.
                bool angleLimitation = chamferIfAngleIsLessThan != double.NegativeInfinity;
                bool distanceLimitations = chamferIfDistIsMoreThan != double.PositiveInfinity;
                if (!angleLimitation & !distanceLimitations)
                    return;
                List<Curve> Segments = Utils_Curve.Segments(offsetCurve);
                for (var i = 0; i < Segments.Count - 1; i++)
                {
                    Curve crv0 = Segments[i];
                    Curve crv1 = Segments[i + 1];

                    // The angle is measured between the reversed end tangent of crv0 and the start
                    // tangent of crv1, which is the interior angle at the corner: 180° for a
                    // straight continuation and near 0 for a hairpin. Under tol the segments fold
                    // back onto each other, and the corner is skipped.
                    double angleBetween = Utils_Vector3d.AngleBetweenVectors(-crv0.TangentAtEnd, crv1.TangentAtStart, tol);
                    if (angleBetween < tol)
                        continue; // if the angle is zero skip this one

                    if (angleLimitation && angleBetween > chamferIfAngleIsLessThan) // if it not less than skip this one
                        continue;

                    Point3d ptOnCurve = crv0.PointAtEnd;
                    Vector3d cornerVect = GetCornerReverseOffsetVector(crv0, crv1, relativeZVect);
                    Curve lineCrv0 = new LineCurve(ptOnCurve, ptOnCurve + cornerVect);
                    // lineCrv0, a unit ray from the corner along the reverse-offset vector, is
                    // passed by reference to ForceIntersectCurves against the original curve. Its
                    // length afterwards is what the distance limit is tested against.
                    CurveIntersections CurveInters = Utils_Intersection.ForceIntersectCurves(ref lineCrv0, originalCurve, true, true, tol);
                    if (!CurveInters.Any())
                        continue;
                    List<IntersectionEvent> rayHits = CurveInters.ToList();
                    Utils_Intersection.RemoveInterEventsOutsideDomain(ref rayHits, originalCurve.Domain);
                    IntersectionEvent rayHit = Utils_Intersection.GetIntersection_ClosestToCurvesStart(lineCrv0, rayHits);

                    // Get the length of the normal
                    double normalLength = lineCrv0.GetLength();
                    bool matchingDistanceRequirement = normalLength > chamferIfDistIsMoreThan;

                    if (!distanceLimitations || matchingDistanceRequirement)
                    {
                        // The chamfer line passes through the point distance back from the hit
                        // toward the corner and runs perpendicular to the ray, so it lies distance
                        // from the hit point on the original curve.
                        Point3d ptOnCrv = rayHit.PointB - cornerVect * distance;
                        Vector3d nVectAtDist = Vector3d.CrossProduct(cornerVect, relativeZVect);
                        Curve nLine = new LineCurve(ptOnCrv, ptOnCrv + nVectAtDist);
                        var inters = Utils_Intersection.ForceIntersectCurves(ref crv0, ref nLine, false, true, tol);
                        if (inters.Any())
                        {
                            var hit0 = Utils_Intersection.GetIntersection_ClosestToCurvesStart(crv0, inters);
                            if (Utils_Domain.ParamWithinDomain(Segments[i].Domain, hit0.ParameterA))
                            {
                                inters = Utils_Intersection.ForceIntersectCurves(ref nLine, ref crv1, false, true, tol);
                                if (inters.Any())
                                {
                                    var hit1 = Utils_Intersection.GetIntersection_ClosestToCurvesStart(nLine, inters);
                                    if (Utils_Domain.ParamWithinDomain(Segments[i+1].Domain, hit1.ParameterB))
                                    {
                                        // On success, the force-intersected neighbours and the
                                        // chamfer line are stored, and i skips the inserted line
                                        // so the next pair is the second neighbour and the segment
                                        // after it.
                                        Segments[i] = crv0;
                                        Segments[i + 1] = crv1;
                                        Segments.Insert(i + 1, nLine);
                                        i = i+ 1;
                                    }
                                }
                            }
                        }
                    }
                }
                offsetCurve = Utils_Curve.Join(Segments, tol);
            }

            /// <summary>
            /// Chamfer pass used by Offset. For each corner it runs the angle test and the distance
            /// test, combines them as the options say, and calls ChamferCorner; all segments are
            /// rejoined at the end.
            /// </summary>
            public static void ChamferOffsetCurveCornersIfNecessary_New(ref Curve offsetCurve, Curve originalCurve, double distance, Options_Offset offOpts, double tol)
            {
                Vector3d relativeZVect = offOpts.GetUsefulNormal();
                if (offOpts.CheckNeither)
                    return;
                List<Curve> Segments4Corners = Utils_Curve.Segments(offsetCurve);
                for (var i = 0; i < Segments4Corners.Count - 1; i++)
                {
                    Curve crv0 = Segments4Corners[i];
                    Curve crv1 = Segments4Corners[i + 1];
                    bool skipThisOne = false;
                    Point3d ptOnCurve = Point3d.Unset;
                    Vector3d cornerVect = Vector3d.Unset;

                    // A corner is skipped, whatever the options say, when the angle test finds the
                    // segments folding back or the distance ray never reaches the original curve.
                    // The distance test also returns the hit point and ray direction that
                    // ChamferCorner needs.
                    bool isAngleAdaptive = CheckAngleForChamfer(crv0, crv1, offOpts.ChamferIfAngleAtCornerIsLessThan, ref skipThisOne, tol);
                    if (skipThisOne) continue;
                    bool isDistanceAdaptive = CheckDistanceForChamfer(crv0, crv1, originalCurve, relativeZVect, distance, offOpts.ChamferIfDistFromCornerIsMoreThan, ref skipThisOne, out ptOnCurve, out cornerVect, tol);
                    if (skipThisOne) continue;
                    // Unless ChamferIfAngleOrDistIsCorrect is set both tests must pass; with it set,
                    // either one is enough.
                    bool chamferWhenBothPass = !offOpts.ChamferIfAngleOrDistIsCorrect & isAngleAdaptive & isDistanceAdaptive;
                    bool chamferWhenEitherPasses = offOpts.ChamferIfAngleOrDistIsCorrect & (isAngleAdaptive || isDistanceAdaptive);
                    if (!(chamferWhenBothPass || chamferWhenEitherPasses)) continue;
                    // ChamferCorner moves i past any line it inserts, so the loop does not test
                    // the new line as a corner.
                    ChamferCorner(ref Segments4Corners, crv0, crv1, ref i, ptOnCurve, cornerVect, relativeZVect, distance, tol);
                }
                offsetCurve = Utils_Curve.Join(Segments4Corners, tol);
            }
            /// <summary>
            /// Returns whether the interior angle at the corner is below the limit. An angle under
            /// tol means the two segments fold back onto each other, so skipThisOne is set and
            /// false is returned. Example: a right-angle corner gives 90°, which passes a limit of
            /// 120 but not one of 60.
            /// </summary>
            public static bool CheckAngleForChamfer(Curve crv0, Curve crv1, double chamferIfAngleIsLessThan, ref bool skipThisOne, double tol)
            {
                bool isChamferAdaptive = false;
                double angleBetween = Utils_Vector3d.AngleBetweenVectors(-crv0.TangentAtEnd, crv1.TangentAtStart, tol);
                if (angleBetween < tol) // Angle should be creater than 0deg
                {
                    skipThisOne = true;
                    return isChamferAdaptive;
                }
                isChamferAdaptive = angleBetween < chamferIfAngleIsLessThan;
                return isChamferAdaptive;
            }

            /// <summary>
            /// Casts a unit ray from the offset corner along GetCornerReverseOffsetVector toward
            /// the original curve and measures it after ForceIntersectCurves has worked on it. The
            /// corner passes when that length exceeds both the option limit and the offset
            /// distance. At a 90° corner offset by 1, the offset corner sits √2 ≈ 1.414 from the
            /// original corner, so a ray ending there passes for limits below that.
            /// </summary>
            public static bool CheckDistanceForChamfer(Curve crv0, Curve crv1, Curve originalCurve, Vector3d relativeZVect, double distance, double chamferIfDistIsMoreThan, ref bool skipThisOne,out Point3d ptOnCurve, out Vector3d cornerVect, double tol)
            {
                bool isChamferAdaptive = false;

                ptOnCurve = crv0.PointAtEnd;
                cornerVect = GetCornerReverseOffsetVector(crv0, crv1, relativeZVect);
                Curve lineCrv0 = new LineCurve(ptOnCurve, ptOnCurve + cornerVect);
                CurveIntersections CurveInters = Utils_Intersection.ForceIntersectCurves(ref lineCrv0, originalCurve, true, true, tol);
                if (!CurveInters.Any())
                {
                    // Without a hit, skipThisOne is set and ptOnCurve is reset to Unset, and the
                    // caller then moves to the next corner without chamfering.
                    skipThisOne = true;
                    ptOnCurve = Point3d.Unset;
                    return isChamferAdaptive;
                }
                List<IntersectionEvent> rayHits = CurveInters.ToList();
                // Hits outside the original curve's domain are dropped, and of the rest, the one
                // nearest the ray's start is used; ptOnCurve becomes that hit's point on the ray.
                Utils_Intersection.RemoveInterEventsOutsideDomain(ref rayHits, originalCurve.Domain);
                IntersectionEvent rayHit = Utils_Intersection.GetIntersection_ClosestToCurvesStart(lineCrv0, rayHits);
                ptOnCurve = rayHit.PointA;

                // Get the length of the lineCrv0 to compare with the chamferIfDistIsMoreThan
                double normalLength = lineCrv0.GetLength();
                bool matchingDistanceRequirement = normalLength > chamferIfDistIsMoreThan;
                isChamferAdaptive = matchingDistanceRequirement && normalLength > distance;
                
                    
                return isChamferAdaptive;
            }

            /// <summary>
            /// Inserts a chamfer line at one corner. The line goes through the point distance back
            /// from ptOnCurve against cornerVect, in the direction cornerVect × relativeZVect. It
            /// is force-intersected first with crv0 and then with crv1, each taken by reference.
            /// Both hits must fall inside the domains of the list's segments at i and i + 1;
            /// otherwise false is returned and the list is not written.
            /// </summary>
            public static bool ChamferCorner(ref List<Curve> Segments4Corners, Curve crv0, Curve crv1, ref int i, Point3d ptOnCurve, Vector3d cornerVect, Vector3d relativeZVect, double distance, double tol)
            {
                bool succeed = false;
                Point3d ptOnCrv = ptOnCurve - cornerVect * distance;
                Vector3d crossProduct = Vector3d.CrossProduct(cornerVect, relativeZVect);
                Curve chamferCrv = new LineCurve(ptOnCrv, ptOnCrv + crossProduct);
                var intersection = Utils_Intersection.ForceIntersectCurves(ref crv0, ref chamferCrv, false, true, tol);
                if (!intersection.Any()) // skip if no intersection
                    return succeed;
                var closestIntersection4Side0 = Utils_Intersection.GetIntersection_ClosestToCurvesStart(crv0, intersection);
                if (!Utils_Domain.ParamWithinDomain(Segments4Corners[i].Domain, closestIntersection4Side0.ParameterA))
                    return succeed; // check if the intersection parameter is on the segment

                intersection = Utils_Intersection.ForceIntersectCurves(ref chamferCrv, ref crv1, false, true, tol);
                if (!intersection.Any())
                    return succeed;
                var closestIntersection_4Side1 = Utils_Intersection.GetIntersection_ClosestToCurvesStart(chamferCrv, intersection);
                if (!Utils_Domain.ParamWithinDomain(Segments4Corners[i+1].Domain, closestIntersection_4Side1.ParameterB))
                    return succeed; // check if the intersection parameter is on the segment

                Segments4Corners[i] = crv0;
                Segments4Corners[i + 1] = crv1;
                // Inserting at i + 1 puts the chamfer between the two neighbours, and setting i to
                // i + 1 makes the caller's next step pair crv1 with the segment after it.
                Segments4Corners.Insert(i + 1, chamferCrv);
                i = i + 1;
                succeed = true;
                return succeed;
            }

            /// <summary>
            /// Returns a unit vector along the corner's bisector, on the side opposite nAtCrv0 =
            /// tangent × relativeZVect. Comparing the lengths of nAtCrv0 + tanAtCrv1 and nAtCrv0 −
            /// tanAtCrv1 shows whether the second segment turns toward that normal. The tangent
            /// difference is then taken in the order whose component along the normal is not
            /// positive. Example with Z up: tA = +X gives normal −Y; tB = −Y gives (1, 1) and tB =
            /// +Y gives (−1, 1), both normalized.
            /// </summary>
            public static Vector3d GetCornerReverseOffsetVector(Curve offSeg0, Curve offSeg1, Vector3d relativeZVect)
            {
                Vector3d tanAtCrv0 = offSeg0.TangentAtEnd;
                Vector3d tanAtCrv1 = offSeg1.TangentAtStart;
                Vector3d nAtCrv0 = Vector3d.CrossProduct(tanAtCrv0, relativeZVect);

                // Identical tangents would make the difference zero, so the straight case returns
                // the reversed normal, which lies on the same side as the bisector results.
                if (tanAtCrv0 == tanAtCrv1) //There is no corner in straight lines
                {
                    return -nAtCrv0;
                }

                Vector3d sumVector = nAtCrv0 + tanAtCrv1;
                Vector3d subVector = nAtCrv0 - tanAtCrv1;
                Vector3d vector = (sumVector.Length > subVector.Length) ? tanAtCrv0 - tanAtCrv1 : tanAtCrv1 - tanAtCrv0;
                vector.Unitize();
                return vector;
            }

            /// <summary>
            /// Writes a reconciled pair back into the list and removes whichever of the two is
            /// invalid. If crv0 is removed, crv1 slides into slot index and index drops by one,
            /// which leaves crv1 at index + 1 again. If crv0 stays, crv1 is already at index + 1.
            /// Each removal lowers index by one, so the caller's increment revisits the shifted
            /// slot.
            /// </summary>
            public static void AssignSegmentsAndRemoveIfInvalid(ref List<Curve> Curves, ref int index, Curve crv0, Curve crv1)
            {
                Curves[index] = crv0;
                Curves[index + 1] = crv1;
                if (!crv0.IsValid)
                {
                    Curves.RemoveAt(index);
                    index = index - 1;
                }
                if (!crv1.IsValid)
                {
                    Curves.RemoveAt(index + 1); // not index + 2, remove the curves after the one before
                    index = index - 1;
                }
            }
            /// <summary>
            /// Same as the overload above, except that an end segment is dropped when the first
            /// intersection lies beyond it. At the first pair, a crv0 parameter before the first
            /// segment's domain start means the meeting point is behind the open start. At the last
            /// pair, a crv1 parameter past the last segment's domain end means it lies beyond the
            /// open end. Example: a first segment over [0, 1] with ParameterA −0.3 is removed.
            /// Otherwise the pair is written back as in the other overload.
            /// </summary>
            public static void AssignSegmentsAndRemoveIfInvalid(ref List<Curve> Curves, ref int index, Curve crv0, Curve crv1, CurveIntersections CurveInters)
            {
                bool endSegmentRemoved = false;
                // curves that are offset from the start/began are removed if the intersection was outside the range of the crv0 // works for bulidings
                if (CurveInters.Any())
                {
                    IntersectionEvent inter = CurveInters[0];
                    // check if the current index is for the crvs at the end of the curve
                    if ((index == 0) & (inter.ParameterA < Curves[index].Domain[0]))
                    {
                        Curves.RemoveAt(0);
                        // Lowering index to −1 makes the caller's loop restart at 0 with the
                        // remaining segments.
                        index = index - 1;
                        endSegmentRemoved = true;
                    }
                    // check if the curve is at the end of the curve for the segment which was passed first
                    else if (index == Curves.Count - 2 & inter.ParameterB > Curves[index + 1].Domain[1])
                    {
                        // Removing the last curve ends the caller's loop, because index then
                        // equals the new count minus one.
                        Curves.RemoveAt(Curves.Count - 1);
                        endSegmentRemoved = true;
                    }
                }
                

                if (!endSegmentRemoved)
                {
                    Curves[index] = crv0;
                    Curves[index + 1] = crv1;
                    if (!crv0.IsValid)
                    {
                        Curves.RemoveAt(index);
                        index = index - 1;
                    }
                    if (!crv1.IsValid)
                    {
                        Curves.RemoveAt(index + 1); // not index + 2, remove the curves after the one before
                        index = index - 1;
                    }
                }
            }

            /// <summary>
            /// Bridges two offsets that do not meet. Each is extended straight by distance toward
            /// the other, and a line joins the extended ends. The bridge is inserted between them
            /// and index moves past it, so the caller continues with the second curve and the one
            /// after it.
            /// </summary>
            public static void AddMiddleCurveIfNoIntersection(ref List<Curve> OffsetCurves, ref int index, double distance, double tol)
            {
                Curve crv0 = OffsetCurves[index];
                Curve crv1 = OffsetCurves[index + 1];
                #region Extending Curve Method
                Curve curveExt0End = Utils_Curve.ExtendLinear(crv0, 0, distance, tol);
                Curve curveExt1Start = Utils_Curve.ExtendLinear(crv1, distance, 0, tol);
                Curve intermediateCrv = new Line(curveExt0End.PointAtEnd, curveExt1Start.PointAtStart).ToNurbsCurve();

                OffsetCurves[index] = curveExt0End;
                OffsetCurves[index + 1] = curveExt1Start;
                OffsetCurves.Insert(index + 1, intermediateCrv);
                index = index + 1;
                #endregion
            }

            /// <summary>
            /// Cuts back an offset end that comes too close to the original curve's end. A circle
            /// of radius distance is centred on the original start or end. With fromStart, the
            /// crossing with the largest offset parameter is used and everything before it is
            /// removed; otherwise the crossing with the smallest parameter is used and everything
            /// after it is removed. With no crossing, the offset is left as it is.
            /// </summary>
            public static void TrimOffsetCurve_CircularDistance(ref Curve offsetCurve, Curve curve, double distance, bool fromStart, double tol)
            {
                Curve circle = new Circle(fromStart ? curve.PointAtStart : curve.PointAtEnd, distance).ToNurbsCurve();
                CurveIntersections inters = Rhino.Geometry.Intersect.Intersection.CurveCurve(offsetCurve, circle, tol, tol);
                if (inters.Any())
                {
                    List<IntersectionEvent> events = inters.ToList();
                    events.Sort((x, y) => x.ParameterA.CompareTo(y.ParameterA));
                    IntersectionEvent closestEvent = fromStart ? events.Last() : events.First();
                    offsetCurve = Utils_Curve.Trim(offsetCurve, closestEvent.ParameterA, fromStart, tol);
                }
            }
            private static void TrimOffsetEndsIfNecessary(ref Curve offsetCurve, Curve curve, double distance, double tol)
            {
                // Both gaps are measured between matching ends of the original and offset curves
                // before either trim runs. An end is trimmed when its gap falls short of distance
                // by more than tol. Example: distance 2 and a start gap of 1.2 leave a shortfall
                // of 0.8, so the start is cut at its last crossing with the circle of radius 2
                // around the original start.
                double startGap  = curve.PointAtStart.DistanceTo(offsetCurve.PointAtStart); 
                double endGap    = curve.PointAtEnd.DistanceTo(offsetCurve.PointAtEnd);
                if (distance - startGap > tol)
                    TrimOffsetCurve_CircularDistance(ref offsetCurve, curve, distance, true, tol);
                if (distance - endGap > tol)
                    TrimOffsetCurve_CircularDistance(ref offsetCurve, curve, distance, false, tol);
            }

        }
    }
}
