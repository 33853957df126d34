/*
 * Builds the lines where two sloped roof planes meet, and the regions used to find split corners.
 * An InterLine starts at a polygon vertex or at a finalized InterCorner, and for each of its two
 * segments it stores a sort key and a direction flag. RoofSegment.SortInterLines orders a
 * segment's open lines by that key, and GetIntersectingInterLine pairs a line with its neighbour
 * heading the other way. A MidInterval records such a pair on one segment when the pair's other
 * segments lie apart around the polygon. ProduceMidLineInterval finds where another plane's
 * intersection line crosses that region and feeds Roof.CheckProduceMidInterCorners_Individual.
 */
using MiveMex.Geometry;
using MiveMex.Utils;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiveMex.Architecture
{
    public partial class Roof
    {
        internal class InterLine
        {
            internal Line line;
            internal Roof.InterCorner fromInterCorner;
            internal bool isFinalized = false;

            /// <summary>
            /// Kept ordered by segment index, so RoofSegs[0] is the lower index whatever the
            /// argument order. InterCorner.SortInterLines may later reverse this order.
            /// </summary>
            internal List<Roof.RoofSegment> RoofSegs = new List<Roof.RoofSegment>() { Capacity = 2 };
            /// <summary>
            /// Both dictionaries are keyed by each of the line's two segments. SortValues places
            /// the line within that segment's InfiniteInterLines, and IsIncreasing says which
            /// neighbour in that order, next or previous, the line can meet.
            /// </summary>
            internal Dictionary<RoofSegment, double> SortValues = new Dictionary<RoofSegment, double>();
            internal Dictionary<RoofSegment, bool> IsIncreasing = new Dictionary<RoofSegment, bool>();

            /// <summary>
            /// Line started at a corner. otherSeg is the first corner segment not on this line, and
            /// it gives the fractional tie-break in each sort key. When the two planes coincide
            /// there is no intersection line, so the line runs up roofSeg0's slope from the corner
            /// instead.
            /// </summary>
            internal InterLine(Roof.InterCorner fromInterCorner, Roof.RoofSegment roofSeg0, Roof.RoofSegment roofSeg1)
            {
                RoofSegs.Add(roofSeg0);
                RoofSegs.Add(roofSeg1);
                RoofSegs.Sort((x, y) => x.index.CompareTo(y.index));

                var otherSeg = fromInterCorner.RoofSegs.Except(this.RoofSegs).FirstOrDefault();
                CalculateDictValues(roofSeg0, otherSeg);
                CalculateDictValues(roofSeg1, otherSeg);

                Intersection.PlanePlane(roofSeg0.plane, roofSeg1.plane, out Line planeIntersection);

                if (roofSeg0.DoPlanesCoincide(roofSeg1))
                {
                    line = new Line(fromInterCorner.pt, roofSeg0.Slope);
                }
                else line = planeIntersection.CorrectLine(fromInterCorner.pt);

                // Must run last because it reads IsIncreasing and the final line direction.
                CorrectLineIfParallel();
            }
            /// <summary>
            /// Line at a polygon vertex, between the segment ending there (prevSeg) and the segment
            /// starting there (nextSeg). Key 0 puts it first on prevSeg. Key segmentCount puts it
            /// after every corner-started line on nextSeg, because those keys stay below
            /// segmentCount.
            /// </summary>
            internal InterLine(Point3d fromPt, Roof.RoofSegment prevSeg, Roof.RoofSegment nextSeg)
            {
                Intersection.PlanePlane(prevSeg.plane, nextSeg.plane, out Line line);

                this.line = line.CorrectLine(fromPt);

                RoofSegs.Add(prevSeg);
                RoofSegs.Add(nextSeg);
                RoofSegs.Sort((x, y) => x.index.CompareTo(y.index));

                SortValues.Add(prevSeg, 0);
                SortValues.Add(nextSeg, nextSeg.roof.segmentCount);
                IsIncreasing.Add(prevSeg, true);
                IsIncreasing.Add(nextSeg, false);
            }

            /// <summary>
            /// Uses the segment with the largest Angle. Vector3d.IsParallelTo gives 1 for parallel
            /// and -1 for antiparallel directions. When the line runs along that segment's edge in
            /// the direction that contradicts its IsIncreasing flag, the line is reversed about
            /// From with its length kept. Lines not parallel to the edge are left unchanged.
            /// </summary>
            private void CorrectLineIfParallel()
            {
                var roofSeg = RoofSegs.OrderBy(x => x.Angle).LastOrDefault();
                int parallelism = line.Direction.IsParallelTo(roofSeg.line.Direction);

                if (IsIncreasing[roofSeg] && parallelism == 1 || !IsIncreasing[roofSeg] && parallelism == -1)
                {
                    var dir = line.Direction;
                    dir.Reverse();
                    line.To = line.From + dir;
                }
            }

            /// <summary>
            /// The key's integer part is the relative index of the line's other segment as seen
            /// from roofSeg. Its fraction is the corner segment's relative index divided by
            /// segmentCount. Example with 6 segments: roofSeg 2, other segment 4 (relative 2) and
            /// corner segment 5 (relative 3) give a key of 2 + 3/6 = 2.5, and IsIncreasing is 3
            /// &lt; 2, which is false. Dictionary.Add requires that each segment is processed once.
            /// </summary>
            private void CalculateDictValues(Roof.RoofSegment roofSeg, Roof.RoofSegment cornerSeg)
            {
                int cornerSegRelIndex = roofSeg.GetRelativeIndex(cornerSeg);
                int otherSegRelIndex = GetRelativeIndex(roofSeg);

                SortValues.Add(roofSeg, otherSegRelIndex + (double)cornerSegRelIndex / roofSeg.roof.segmentCount);
                IsIncreasing.Add(roofSeg, cornerSegRelIndex < otherSegRelIndex);
            }
            /// <summary>
            /// Counts how many steps forward around the polygon, with wrapping, the line's other
            /// segment lies from roofSeg.
            /// </summary>
            internal int GetRelativeIndex(Roof.RoofSegment roofSeg)
            {
                var otherSeg = this.GetOtherSeg(roofSeg);
                return roofSeg.GetRelativeIndex(otherSeg);
            }
            /// <summary>
            /// Returns RoofSegs[0] for any argument that is not RoofSegs[0], including a segment
            /// that is not on this line.
            /// </summary>
            internal Roof.RoofSegment GetOtherSeg(Roof.RoofSegment roofSeg)
            {
                if (RoofSegs[0] == roofSeg) return RoofSegs[1];
                return RoofSegs[0];
            }
            public string GetString()
            {
                string text = "";
                text += string.Format("interLine.RoofSegs[0].index = {0}\n", RoofSegs[0].index);
                text += string.Format("interLine.RoofSegs[1].index = {0}\n", RoofSegs[1].index);
                return text;
            }
        }

        /// <summary>
        /// Region on roofSeg between an increasing and a decreasing open line, whose other segments
        /// sit at relativeIndex0 &lt; relativeIndex1. Segments whose relative index lies strictly
        /// between those two face this region.
        /// </summary>
        internal class MidInterval
        {
            internal Roof.RoofSegment roofSeg;
            internal Line endLine;
            internal List<InterLine> InterLines = new List<InterLine>();


            /// <summary>
            /// Parameters along each line where the two lines meet ahead of their starts. They stay
            /// infinite when the lines are parallel or meet behind a start.
            /// </summary>
            internal double upperLim0 = double.PositiveInfinity;
            internal double upperLim1 = double.PositiveInfinity;

            internal int relativeIndex0;
            internal int relativeIndex1;

            /// <summary>
            /// True exactly when upperLim0 stayed infinite, that is, when the two bounding lines do
            /// not meet ahead of their starts.
            /// </summary>
            bool hasNormalInterCorner => upperLim0 == double.PositiveInfinity;

            private MidInterval(Roof.RoofSegment roofSeg, int rel0, int rel1, InterLine increasingLine, InterLine decreasingLine)
            {
                InterLines.Add(increasingLine);
                InterLines.Add(decreasingLine);

                this.roofSeg = roofSeg;
                relativeIndex0 = rel0;
                relativeIndex1 = rel1;

                // Joins the two start points, which closes the region on its start side;
                // ProduceMidLineInterval tests the mid line against this segment.
                endLine = new Line(increasingLine.line.From, decreasingLine.line.From);

                bool intersects = Intersection.LineLine(increasingLine.line, decreasingLine.line, out double a, out double b);
                if (intersects && a >= 0 && b >= 0)
                {
                    upperLim0 = a;
                    upperLim1 = b;
                }
            }

            /// <summary>
            /// Requires rel0 &lt; rel1, because equal or reversed indexes leave no segment in
            /// between. Example with 6 segments: roofSeg is 1, the increasing line's other segment
            /// is 2 (relative 1) and the decreasing line's other segment is 0 (relative 5). The
            /// interval then covers relatives 2 to 4, which are segments 3, 4 and 5.
            /// </summary>
            internal static bool CheckProduceMidInterval(Roof.RoofSegment roofSeg, InterLine increasingLine, InterLine decreasingLine, out MidInterval midInterval)
            {
                midInterval = null;
                var rel0 = increasingLine.GetRelativeIndex(roofSeg);
                var rel1 = decreasingLine.GetRelativeIndex(roofSeg);

                if (rel0 > rel1 || rel0 == rel1) return false;

                midInterval = new MidInterval(roofSeg, rel0, rel1, increasingLine, decreasingLine);

                return true;
            }

            /// <summary>
            /// midLine is where roofSeg's plane meets otherSeg's plane. The method collects midLine
            /// parameters in this order: crossings of the two bounding lines strictly within their
            /// limits, then a crossing of the edge strictly inside it. If fewer than two are found
            /// but midLine crosses endLine, it adds crossings of roofSeg's finalized and other open
            /// lines. Two or more parameters give the span from the smallest to the largest. A
            /// single parameter gives a span open to infinity, but only when the bounding lines do
            /// not meet.
            /// </summary>
            internal bool ProduceMidLineInterval(Line midLine, RoofSegment otherSeg, List<InterLineParam> InterLineParams, double tol, out Interval interval)
            {
                interval = Interval.Unset;
                var inters = new List<double>();

                var hitsLine0 = IsInterLineParamBetweenBounds(midLine, InterLines[0].line, 0, upperLim0, tol, out double mainParam0);
                var hitsLine1 = IsInterLineParamBetweenBounds(midLine, InterLines[1].line, 0, upperLim1, tol, out double mainParam1);

                // Crossings of the bounding lines are also appended to the shared InterLineParams
                // list, tagged with otherSeg, even when this method later returns false. The
                // caller matches corner parameters against these entries.
                if (hitsLine0)
                {
                    var x = new InterLineParam(InterLines[0], otherSeg, mainParam0);
                    InterLineParams.Add(x);
                    inters.Add(mainParam0);
                }

                if (hitsLine1)
                {
                    var x = new InterLineParam(InterLines[1], otherSeg, mainParam1);
                    InterLineParams.Add(x);
                    inters.Add(mainParam1);
                }

                if (hitsLine0 && hitsLine1 && hasNormalInterCorner && !inters.Any()) return false;

                if (IsInterLineParamBetweenBounds(midLine, roofSeg.line, 0, 1, tol, out double otherSegParam))
                {
                    inters.Add(otherSegParam);
                }

                if (inters.Count < 2 && IsInterLineParamBetweenOrEqualToBounds(midLine, endLine, 0, 1, tol, out otherSegParam))
                {
                    foreach (InterLine interLine in roofSeg.FinalizedInterLines)
                    {
                        bool hits = IsInterLineParamBetweenOrEqualToBounds(midLine, interLine.line, 0, 1, tol, out otherSegParam);
                        if (hits)
                        {
                            inters.Add(otherSegParam);
                        }
                    }

                    // Open lines are tested over [0, infinity) because their end is not fixed yet;
                    // finalized lines are tested only within their clipped length.
                    var otherOpenLines = roofSeg.InfiniteInterLines.Where(x => !InterLines.Contains(x));
                    foreach (InterLine interLine in otherOpenLines)
                    {
                        var hits = IsInterLineParamBetweenOrEqualToBounds(midLine, interLine.line, 0, double.PositiveInfinity, tol, out otherSegParam);
                        if (hits)
                        {
                            inters.Add(otherSegParam);
                        }
                    }
                }




                inters.Sort();
                if (inters.Count >= 2)
                {
                    interval = new Interval(inters.First(), inters.Last());
                }
                else if (inters.Count == 1 && hasNormalInterCorner)
                {
                    interval = new Interval(inters.First(), double.PositiveInfinity);
                }
                else
                {
                    return false;
                }
            
                return true;
            }

            /// <summary>
            /// Intersects the two lines as infinite lines within tol. factor is the rounded midLine
            /// parameter, and the other line's rounded parameter must lie within the closed bounds.
            /// </summary>
            private bool IsInterLineParamBetweenOrEqualToBounds(Line midLine, Line line, double lowerBound, double upperBound, double tol, out double factor)
            {
                var intersects = Intersection.LineLine(midLine, line, out factor, out double otherFactor, tol, false);
                if (intersects)
                {
                    factor = Utils_Math.FixDecimalNumber(factor);
                    var roundedOtherFactor = Utils_Math.FixDecimalNumber(otherFactor);
                    if (roundedOtherFactor >= lowerBound && roundedOtherFactor <= upperBound)
                    {
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// Same test with open bounds, so a crossing exactly at a line's start or at its limit
            /// is not counted.
            /// </summary>
            private bool IsInterLineParamBetweenBounds(Line midLine, Line line, double lowerBound, double upperBound, double tol, out double factor)
            {
                var intersects = Intersection.LineLine(midLine, line, out factor, out double otherFactor, tol, false);
                if (intersects)
                {
                    factor = Utils_Math.FixDecimalNumber(factor);
                    var roundedOtherFactor = Utils_Math.FixDecimalNumber(otherFactor);
                    if (roundedOtherFactor > lowerBound && roundedOtherFactor < upperBound)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Records a bounding line crossed by the mid line, the crossing's parameter on the mid
            /// line, and the segment whose plane formed that mid line with the interval's segment.
            /// </summary>
            internal class InterLineParam
            {
                internal InterLine interLine;
                internal double param;
                internal RoofSegment roofSeg;

                internal InterLineParam(InterLine interLine, RoofSegment roofSeg, double param)
                {
                    this.interLine = interLine;
                    this.param = param;
                    this.roofSeg = roofSeg;
                }
            }
        }
    }
}
