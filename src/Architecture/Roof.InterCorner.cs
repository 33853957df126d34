/*
 * Represents a point where roof intersection lines meet, which is the event that the Roof main
 * loop processes in order of Height. Each corner holds the lines that end at it and the roof
 * segments around it. The counts of lines and segments classify it as mid, normal, special,
 * parallel or multi, and that class decides which lines Roof.FinalizeInterCorner starts from it.
 * Before a corner is finalized, it is merged and extended through AddInterLine, AddInterLines and
 * RemoveInterLine, and SortInterLines must run first so the lines chain around the point.
 */
using MiveMex.Utils;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiveMex.Architecture
{
    public partial class Roof
    {
        public class InterCorner
        {
            internal Point3d pt;
            internal List<InterLine> InterLines;
            internal List<RoofSegment> RoofSegs;
            /// <summary>
            /// Holds pt.Z fixed to two decimals by Utils_Math.FixDecimalNumber. The main loop
            /// orders corners by this value and groups the lowest ones by exact equality, so nearly
            /// level corners finalize in the same pass.
            /// </summary>
            internal double Height;

            public bool isMulti => InterLines.Count > 2;
            public bool isMid => InterLines.Count == 1;
            public bool isNormal => InterLines.Count == 2 && RoofSegs.Count == 3;
            public bool isSpecial => InterLines.Count == 2 && RoofSegs.Count == 4;
            public bool isParallel => InterLines.Count == 2 && RoofSegs.Count == 2;

            /// <summary>
            /// Filled only by the mid-corner constructor. Roof.FinalizeMidInterval drops every
            /// queued corner whose list contains the finalized interval, and adding lines clears
            /// this list, which detaches the corner from that removal.
            /// </summary>
            internal List<MidInterval> MidIntervals = new List<MidInterval>();

            internal InterCorner(Point3d point, List<InterLine> interLines, List<RoofSegment> roofSegs)
            {
                pt = point;
                InterLines = new List<InterLine>(interLines);
                RoofSegs = new List<RoofSegment>(roofSegs);
                Height = Utils_Math.FixDecimalNumber(pt.Z, 2);
            }
            /// <summary>
            /// Used for colinear lines: the corner sits midway between the start points of the two
            /// lowest-starting lines.
            /// </summary>
            internal InterCorner(List<InterLine> interLines, List<RoofSegment> roofSegs)
            {
                // The sort only decides which two start points are averaged; the reordered list is
                // stored, not the caller's list.
                interLines = interLines.OrderBy(x => x.line.FromZ).ToList();
                pt = (interLines[0].line.From + interLines[1].line.From) / 2;
                InterLines = new List<InterLine>(interLines);
                RoofSegs = new List<RoofSegment>(roofSegs);
                Height = Utils_Math.FixDecimalNumber(pt.Z, 2);
            }
            /// <summary>
            /// Mid corner, where one line crosses the space between two facing mid intervals. Its
            /// segments are the line's two segments plus each interval's segment, with duplicates
            /// removed and ordered by index.
            /// </summary>
            internal InterCorner(Point3d pt, InterLine interLine, MidInterval midInterval0, MidInterval midInterval1)
            {
                this.pt = pt;
                InterLines = new List<InterLine>() { interLine };
                MidIntervals.Add(midInterval0);
                MidIntervals.Add(midInterval1);
                RoofSegs = GetDistinctRoofSegs(interLine, midInterval0, midInterval1);
                Height = Utils_Math.FixDecimalNumber(this.pt.Z, 2);
            }

            /// <summary>
            /// Orders the lines so that consecutive ones share a segment around the point, which
            /// the multi and special branch of Roof.FinalizeInterCorner relies on. Example with
            /// segments 4, 5 and 0: lines (0,5) and (4,5) sort to (0,5),(4,5). Because 5 &gt; 4,
            /// the first line is reversed to (5,0) and moved last, which gives (4,5),(5,0).
            /// </summary>
            internal void SortInterLines()
            {
                if (InterLines.Count < 2) return;
                InterLines.Sort((x, y) => x.RoofSegs[0].index.CompareTo(y.RoofSegs[0].index));
                // Only the first two lines are compared. Reverse changes the InterLine's own
                // RoofSegs list, so every holder of that line sees the new order.
                if (InterLines[0].RoofSegs[1].index > InterLines[1].RoofSegs[0].index)
                {
                    var firstLine = InterLines[0];
                    firstLine.RoofSegs.Reverse();
                    InterLines.RemoveAt(0);
                    InterLines.Add(firstLine);
                }
            }

            /// <summary>
            /// When the last line is removed, RoofSegs keeps its previous value. Otherwise RoofSegs
            /// is rebuilt from the remaining lines alone, which drops segments that only mid
            /// intervals contributed.
            /// </summary>
            internal void RemoveInterLine(InterLine interLine)
            {
                if (interLine == null) return;
                if (!InterLines.Contains(interLine)) return;

                InterLines.Remove(interLine);
                if (!InterLines.Any()) return;
                RoofSegs = InterLines.SelectMany(x => x.RoofSegs).Distinct().ToList();
            }
            internal void AddInterLine(InterLine interLine)
            {
                if (interLine == null) return;
                if (InterLines.Contains(interLine)) return;
                RoofSegs = RoofSegs.Concat(interLine.RoofSegs).Distinct().ToList();
                // Once the corner gains a line, Roof.FinalizeMidInterval no longer removes it.
                MidIntervals.Clear();
                InterLines.Add(interLine);
            }
            internal void AddInterLines(InterLine[] interLines)
            {
                // Except drops lines already held and duplicates within the argument. An array of
                // known lines therefore leaves the corner, including MidIntervals, untouched.
                interLines = interLines.Except(InterLines).ToArray();
                if (interLines.Length == 0) return;
                var roofSegs = interLines.SelectMany(x => x.RoofSegs).ToArray();
                RoofSegs = RoofSegs.Concat(roofSegs).Distinct().ToList();
                MidIntervals.Clear();
                InterLines.AddRange(interLines);
            }


            /// <summary>
            /// Builds debug text; the offsetCount label prints Height, and each line is expected to
            /// hold two segments.
            /// </summary>
            public string GetString(int i)
            {
                string text = "";

                text += string.Format("index = {0}\n", i);
                text += string.Format("offsetCount = {0}\n", Height);
                foreach (var item in InterLines)
                {
                    text += string.Format("InterLine[{0}].RoofSegs[0].index = {1}\n",
                          InterLines.IndexOf(item), item.RoofSegs[0].index);
                    text += string.Format("InterLine[{0}].RoofSegs[1].index = {1}\n",
                         InterLines.IndexOf(item), item.RoofSegs[1].index);
                }
                text += string.Format("RoofSegs.Count = {0}\n", RoofSegs.Count);
                foreach (var item in RoofSegs)
                {
                    text += string.Format("RoofSeg[{0}].index = {1}\n", RoofSegs.IndexOf(item), item.index);
                }
                text += string.Format("isParallel = {0}\n", isParallel);
                text += string.Format("isMid = {0}\n", isMid);
                text += string.Format("isNormal = {0}\n", isNormal);
                text += "\n";
                return text;
            }
        }
    }
}
