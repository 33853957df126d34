/*
 * Finds intersections between curves, and when there are none, keeps lengthening the curves until
 * they meet or ten passes are spent. The ForceIntersectCurves overload that takes both curves by
 * ref does the extending and writes the grown curves back. The other overloads duplicate their
 * inputs to choose which caller variables receive results, and the trimEnds overloads cut the
 * extended curves at a found intersection through Trim_ForceIntersectionCurves. Further helpers
 * pick the event nearest a curve's start or end, filter events by domain, and intersect curves
 * with lines one segment at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace MiveMex.Geometry
{
    public class Utils_Intersection
    {
        /// <summary>
        /// Both curves arrive by value, so the caller's variables keep their original curves, while
        /// the returned events carry parameters on the extended curves.
        /// </summary>
        public static List<IntersectionEvent> ForceIntersectCurves (Curve aCurve, Curve bCurve, bool oneSide, double tol)
        {
            Curve aCurveDup = aCurve.DuplicateCurve();
            Curve bCurveDup = bCurve.DuplicateCurve();
            var inters = ForceIntersectCurves(ref aCurve, ref bCurve, oneSide, tol);
            aCurve = aCurveDup;
            bCurve = bCurveDup;
            return inters.ToList();
        }
        /// <summary>
        /// Only aCurve comes back to the caller, extended; bCurve stays as given. The overload
        /// below is the mirror case, where only bCurve comes back.
        /// </summary>
        public static List<IntersectionEvent> ForceIntersectCurves(ref Curve aCurve, Curve bCurve, bool oneSide, double tol)
        {
            Curve bCurveDup = bCurve.DuplicateCurve();
            var inters = ForceIntersectCurves(ref aCurve, ref bCurve, oneSide, tol);
            bCurve = bCurveDup;
            return inters.ToList();
        }
        public static List<IntersectionEvent> ForceIntersectCurves(Curve aCurve, ref Curve bCurve, bool oneSide, double tol)
        {
            Curve aCurveDup = aCurve.DuplicateCurve();
            var inters = ForceIntersectCurves(ref aCurve, ref bCurve, oneSide, tol);
            aCurve = aCurveDup;
            return inters.ToList();
        }
        /// <summary>
        /// Each pass replaces both ref curves with longer ones, so the extensions add up. They
        /// remain in the caller's variables even when all ten passes find nothing and an empty
        /// result is returned.
        /// </summary>
        public static CurveIntersections ForceIntersectCurves(ref Curve aCurve, ref Curve bCurve, bool oneSide, double tol)
        {
            var inters = Intersection.CurveCurve(aCurve, bCurve, tol, tol);
            if (!(inters.Any()))
            {
                int loopCount = 0;
                // The step grows with the tolerance: tol 0.001 gives 1000 units per pass.
                double Extension = tol * 1000 * 1000;
                do
                {
                    // With oneSide set, each curve gets a nonzero length in only one of
                    // ExtendLinear's two length arguments: the second for aCurve and the first for
                    // bCurve.
                    if (!(oneSide))
                    {
                        aCurve = Utils_Curve.ExtendLinear(aCurve, Extension, Extension, tol);
                        bCurve = Utils_Curve.ExtendLinear(bCurve, Extension, Extension, tol);
                    }
                    else
                    {
                        aCurve = Utils_Curve.ExtendLinear(aCurve, 0, Extension, tol);
                        bCurve = Utils_Curve.ExtendLinear(bCurve, Extension, 0, tol);
                    }
                    inters = Intersection.CurveCurve(aCurve, bCurve, tol, tol);
                    loopCount++;
                } while (!(inters.Any()) && loopCount < 10);
            }

            return inters;
        }


        /// <summary>
        /// Extends duplicates, so when nothing is found the early return leaves both caller curves
        /// unchanged. Otherwise the caller receives either the trimmed curves or the whole extended
        /// duplicates.
        /// </summary>
        public static CurveIntersections ForceIntersectCurves(ref Curve aCurve, ref Curve bCurve, bool oneSide, bool trimEnds, double tol)
        {
            Curve aCurveDup = aCurve.DuplicateCurve();
            Curve bCurveDup = bCurve.DuplicateCurve();
            var inters = ForceIntersectCurves(ref aCurveDup, ref bCurveDup, oneSide, tol);
            if (!(inters.Any()))
                return inters;

            if (trimEnds)
            {
                Trim_ForceIntersectionCurves(ref aCurve, ref bCurve, aCurveDup, bCurveDup, inters, oneSide, tol);
            }
            else if (!(trimEnds))
            {
                aCurve = aCurveDup;
                bCurve = bCurveDup;
            }

            return inters;
        }
        /// <summary>
        /// Reads curveInters[0] directly, so it needs at least one event; the ForceIntersectCurves
        /// callers return early on an empty result. The cuts are made on the extended curves, while
        /// the comparisons use the domains of aCurve and bCurve as passed in.
        /// </summary>
        public static void Trim_ForceIntersectionCurves(ref Curve aCurve, ref Curve bCurve, Curve aCurveExtended, Curve bCurveExtended, CurveIntersections curveInters, bool oneSide, double tol)
        {
            // Without oneSide, only the first event is used. For an aCurve with domain 0 to 10, a
            // ParameterA of -3 keeps -3 to 10, and a ParameterA of 4 keeps 0 to 4.
            if (!(oneSide))
            {
                //Trim curves if their intersections are outside the curves

                if (curveInters[0].ParameterA < aCurve.Domain[0])
                    aCurve = Utils_Curve.Trim(aCurveExtended, curveInters[0].ParameterA, aCurve.Domain[1], tol);
                else
                    aCurve = Utils_Curve.Trim(aCurveExtended, aCurve.Domain[0], curveInters[0].ParameterA, tol);

                // bCurve is handled the other way round: a ParameterB past its end keeps start to
                // intersection, while one inside its domain keeps intersection to end.
                if (curveInters[0].ParameterB > bCurve.Domain[1])
                    bCurve = Utils_Curve.Trim(bCurveExtended, bCurve.Domain[0], curveInters[0].ParameterB, tol);
                else
                    bCurve = Utils_Curve.Trim(bCurveExtended, curveInters[0].ParameterB, bCurve.Domain[1], tol);
            }
            else
            {
                // Picks the event nearest aCurve's start among those after it. If none lies after
                // the start, the default event returned by GetIntersection_ClosestToCurvesStart is
                // used.
                var intersEvent = GetIntersection_ClosestToCurvesStart(aCurve, curveInters);
                aCurve = Utils_Curve.Trim(aCurveExtended, intersEvent.ParameterA, false, tol);
                bCurve = Utils_Curve.Trim(bCurveExtended, intersEvent.ParameterB, true, tol);
            }
        }
        /// <summary>
        /// Only aCurve goes back to the caller; bCurve is passed by value, so its extension and
        /// trimming stay local.
        /// </summary>
        public static CurveIntersections ForceIntersectCurves(ref Curve aCurve, Curve bCurve, bool oneSide, bool trimEnds, double tol)
        {
            Curve bCurveDup = bCurve.DuplicateCurve();
            Curve aCurveDup = aCurve.DuplicateCurve();
            Curve bCurveExt = bCurve.DuplicateCurve();
            var inters = ForceIntersectCurves(ref aCurveDup, ref bCurveExt, oneSide, tol);
            if (!(inters.Any()))
                return inters;

            if (trimEnds)
            {
                Trim_ForceIntersectionCurves(ref aCurve, ref bCurve, aCurveDup, bCurveExt, inters, oneSide, tol);
            }
            else if (!(trimEnds))
            {
                aCurve = aCurveDup;
                bCurve = bCurveExt;
            }
            bCurve = bCurveDup;
            return inters;
        }

        /// <summary>
        /// Keeps the events whose ParameterA lies before the domain end and returns the one nearest
        /// that end. With domain 0 to 10 and parameters 3, 8 and 12, 12 is dropped and 8 is
        /// returned. When no event qualifies, including empty input, a default-constructed event
        /// comes back.
        /// </summary>
        public static IntersectionEvent GetIntersection_ClosestToCurvesEnd(Curve crv, CurveIntersections CurveInters)
        {
            if (CurveInters.Any())
            {
                List<IntersectionEvent> eventsList = CurveInters.ToList();
                eventsList = eventsList.Where(x => x.ParameterA < crv.Domain[1]).ToList();
                eventsList.Sort((x, y) => (Math.Abs((x.ParameterA - crv.Domain[1]))).CompareTo(Math.Abs((y.ParameterA - crv.Domain[1]))));
                if (eventsList.Any())
                    return eventsList.First();
            }

            return new IntersectionEvent();
        }
        public static IntersectionEvent GetIntersection_ClosestToCurvesStart(Curve crv, CurveIntersections CurveInters)
        {
            List<IntersectionEvent> eventsList = CurveInters.ToList();
            return GetIntersection_ClosestToCurvesStart(crv, eventsList);
        }

        /// <summary>
        /// Mirrors the end-based lookup, measuring from the domain start and keeping only
        /// parameters strictly after it. Where builds a new list, so the caller's list is neither
        /// filtered nor reordered.
        /// </summary>
        public static IntersectionEvent GetIntersection_ClosestToCurvesStart(Curve crv, List<IntersectionEvent> CurveInters)
        {
            if (CurveInters.Any())
            {
                CurveInters = CurveInters.Where(x => x.ParameterA > crv.Domain[0]).ToList();
                CurveInters.Sort((x, y) => (Math.Abs((x.ParameterA - crv.Domain[0]))).CompareTo(Math.Abs((y.ParameterA - crv.Domain[0]))));
                if (CurveInters.Any())
                    return CurveInters.First();
            }

            return new IntersectionEvent();
        }

        /// <summary>
        /// Tests each event's ParameterB with both domain ends excluded, so an event exactly on a
        /// domain end is removed as well.
        /// </summary>
        public static void RemoveInterEventsOutsideDomain(ref List<IntersectionEvent> InterEvents, Interval domain)
        {
            // Use ParameterA for Main curve and ParametersB for collision curves
            for (int i = 0; i < InterEvents.Count; i++)
            {
                IntersectionEvent eventA = InterEvents[i];

                if (!Utils_Domain.ParamWithinDomain(domain, eventA.ParameterB))
                {
                    InterEvents.RemoveAt(i);
                    // Stepping back after RemoveAt makes the next pass read the element that
                    // shifted into slot i.
                    i--;
                }
            }
        }

        /// <summary>
        /// Collects the hits of the line with each segment, then returns the one with the smallest
        /// ParameterA strictly greater than compareParam: hits at 1, 4 and 7 with compareParam 3
        /// give 4. On false, param is NaN and pt is Point3d.Unset.
        /// </summary>
        public static bool CurveLineIntersection_PtParam_Bigger(Curve curve, Line line, double compareParam, out Point3d pt, out double param, double tol)
        {
            List<Curve> crvSegments = Utils_Curve.Segments(curve);
            List<IntersectionEvent> events = new List<IntersectionEvent>();
            foreach (Curve crvSeg in crvSegments)
            {
                events.AddRange(Rhino.Geometry.Intersect.Intersection.CurveLine(crvSeg, line, tol, tol).ToArray());
            }
            var LengthToStartParams = new List<CurveLParams>();
            foreach (IntersectionEvent item in events)
            {
                LengthToStartParams.Add(new CurveLParams(curve, compareParam, item.ParameterA, tol));
            }
            LengthToStartParams.Sort((x, y) => x.Length.CompareTo(y.Length));

            events = events.Where(x => x.ParameterA > compareParam).ToList();
            events.Sort((x, y) => x.ParameterA.CompareTo(y.ParameterA));

            param = double.NaN;
            pt = Point3d.Unset;
            if (!(events.Any()))
                return false;

            param = events[0].ParameterA;
            pt = events[0].PointA;
            return true;
        }
        public static List<PointParam> CurveLineIntersection_ToPointParam(Curve curve, Line line, double tol)
        {
            List<PointParam> output = new List<PointParam>();
            List<Curve> crvSegments = Utils_Curve.Segments(curve);
            Curve infLine = line.ToNurbsCurve();
            double Extension = tol * 1000 * 1000;
            // Passes tol times a million as both extension lengths, so the line reaches well past
            // its original ends before the segments are tested.
            infLine = Utils_Curve.ExtendLinear(infLine, Extension, Extension, tol);
            foreach (Curve curveSegment in crvSegments)
            {
                IntersectionEvent[] events = Rhino.Geometry.Intersect.Intersection.CurveCurve(curveSegment, infLine, tol, tol).ToArray();
                foreach (IntersectionEvent anEvent in events)
                {
                    // An overlap contributes both of its ends, each paired with its own parameter
                    // and point.
                    if (anEvent.IsOverlap)
                    {
                        output.Add(new PointParam(anEvent.OverlapA[0], anEvent.PointA));
                        output.Add(new PointParam(anEvent.OverlapA[1], anEvent.PointA2));
                    }
                    else
                        output.Add(new PointParam(anEvent));

                }
            }
            output.Sort((x, y) => x.Parameter.CompareTo(y.Parameter));
            return output;
        }

        /// <summary>
        /// Each parameter is kept or dropped for its own curve, so ParametersA and ParametersB can
        /// differ in length, and equal indexes need not refer to the same intersection.
        /// </summary>
        public static void IntersectionEventsToLists_ExcludingEndParams(Curve aCurve, Curve bCurve, out List<double> ParametersA, out List<double> ParametersB, double tol)
        {
            ParametersA = new List<double>();
            ParametersB = new List<double>();
            CurveIntersections AandBInter = Intersection.CurveCurve(aCurve, bCurve, tol, tol);
            if (AandBInter.Count == 0)
                return;

            foreach (var event0 in AandBInter)
            {
                if (!(Utils_Curve.IsPointTooCloseToCurveStartOrEnd(aCurve, event0.PointA, tol)))
                    ParametersA.Add(event0.ParameterA);

                if (!(Utils_Curve.IsPointTooCloseToCurveStartOrEnd(bCurve, event0.PointB, tol)))
                    ParametersB.Add(event0.ParameterB);
            }
        }      
         

    }
}
