/*
 * Holds one polygon edge of the roof as a sloped plane and collects the boundary that edge's face
 * ends up with. The constructor derives the plane from the edge and its angle. As Roof processes
 * corners, open lines are kept sorted in InfiniteInterLines and then moved to FinalizedInterLines,
 * with their clipped curves added to FinalizedEdges. Once no open line remains, the edges are
 * joined into planar Breps. Relative indexes count steps forward around the polygon and drive the
 * interline sort keys and the mid interval lookups.
 */
using MiveMex.Geometry;
using MiveMex.Utils;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiveMex.Architecture
{
    public partial class Roof
    {
        public class RoofSegment
        {
            internal Roof roof;
            internal int index;

            internal double Angle;

            internal Point3d MidPt;
            internal Vector3d Normal;
            internal Vector3d Slope;
            internal Plane plane;
            internal Line line;

            internal AngularDirection AngularDir;

            public Curve[] FinalCurveSegments;
            public Brep[] Brep;

            internal bool isAngle0;
            internal bool IsFinalized => !InfiniteInterLines.Any();

            internal List<Curve> FinalizedEdges = new List<Curve>();
            internal List<InterLine> FinalizedInterLines = new List<InterLine>();
            internal List<InterLine> InfiniteInterLines = new List<InterLine>();
            internal List<MidInterval> MidIntervals = new List<MidInterval>();

            public RoofSegment(Roof roof, Curve curve, int i, double angleRadian)
            {
                this.roof = roof;
                index = i;
                // An angle of exactly zero marks the segment. Its Angle is replaced by
                // Utils_Math.OrthoRadian, while the normal still uses the original value, and Roof
                // drops such segments from RoofSegments at the end.
                isAngle0 = angleRadian == 0;

                FinalCurveSegments = new Curve[] { curve };
                line = new Line(curve.PointAtStart, curve.PointAtEnd);
                FinalizedEdges.Add(curve);

                Angle = !isAngle0 ? angleRadian : Utils_Math.OrthoRadian;
                MidPt = curve.PointAt(curve.CurveMidParam_a3d());
                Normal = Utils_Vector3d.ProduceNormal(line.Direction, angleRadian < Utils_Math.OrthoRadian);
                Slope = Utils_Vector3d.ProduceSlope(Normal, Angle, true);
                AngularDir = new AngularDirection(Slope);

                // Plane through the edge midpoint, spanned by the edge direction and the slope;
                // every plane-plane intersection uses it.
                plane = new Plane(MidPt, line.Direction, Slope);
            }

            /// <summary>
            /// Mid intervals bounded by this line are finalized first, which also removes the
            /// queued corners tied to them.
            /// </summary>
            internal void FinalizeInterLine(InterLine interLine, Curve finalizedEdge)
            {
                var finalizedMidIntervals = MidIntervals.Where(x => x.InterLines.Contains(interLine)).ToList();
                finalizedMidIntervals.ForEach(x => roof.FinalizeMidInterval(x));

                InfiniteInterLines.Remove(interLine);
                FinalizedInterLines.Add(interLine);
                FinalizedEdges.Add(finalizedEdge);
            }
            /// <summary>
            /// Any exception is caught and ignored, which leaves Brep as it was. The Roof
            /// constructor lists segments whose Brep is null or invalid.
            /// </summary>
            public void FinalizeSegment()
            {
                try
                {
                    FinalCurveSegments = Curve.JoinCurves(FinalizedEdges, roof.tol);
                    Brep = Rhino.Geometry.Brep.CreatePlanarBreps(FinalCurveSegments, roof.tol);
                }
                catch
                {

                }
            }

            /// <summary>
            /// Returns the neighbour in the sorted open lines in the line's increasing direction.
            /// It returns null at either end of the list, or when the neighbour heads the same way,
            /// because only opposite lines are paired.
            /// </summary>
            internal InterLine GetIntersectingInterLine(InterLine interLine)
            {
                var index = InfiniteInterLines.IndexOf(interLine);

                index = interLine.IsIncreasing[this] ? index + 1 : index - 1;
                if (index >= InfiniteInterLines.Count || index < 0) return null;

                if (InfiniteInterLines[index].IsIncreasing[this] == interLine.IsIncreasing[this]) return null;

                return InfiniteInterLines[index];
            }

            /// <summary>
            /// Wraps once: with 6 segments, index 4 and offset 3 give 7 - 6 = 1, so offsets are
            /// expected to stay below the segment count.
            /// </summary>
            public int GetRealIndex(int offset)
            {
                int realIndex = this.index + offset;
                if (realIndex < roof.RoofSegments.Count) return realIndex;
                return realIndex - roof.RoofSegments.Count;
            }
            /// <summary>
            /// Forward distance around the polygon: with 6 segments, going from 4 to 1 is 6 + 1 - 4
            /// = 3, and going from 1 to 4 is also 3.
            /// </summary>
            public int GetRelativeIndex(RoofSegment otherSeg)
            {
                if (this.index <= otherSeg.index) return otherSeg.index - this.index;
                return roof.RoofSegments.Count + otherSeg.index - this.index;
            }
            /// <summary>
            /// Finds the first mid interval whose open range of relative indexes contains otherSeg,
            /// meaning otherSeg faces that region.
            /// </summary>
            internal bool MidIntervalExists(RoofSegment otherSeg, out MidInterval midInterval)
            {
                var relativeIndex = GetRelativeIndex(otherSeg);
                midInterval = MidIntervals.FirstOrDefault(x => relativeIndex > x.relativeIndex0 && relativeIndex < x.relativeIndex1);
                return midInterval != null;
            }


            /// <summary>
            /// Every line here needs a key for this segment, which holds because lines are added
            /// only to their own two segments.
            /// </summary>
            internal void SortInterLines()
            {
                InfiniteInterLines.Sort((x, y) => x.SortValues[this].CompareTo(y.SortValues[this]));
            }
            /// <summary>
            /// Requires slope directions parallel within 0.00001 and the other edge's midpoint
            /// within 0.001 of this plane.
            /// </summary>
            internal bool DoPlanesCoincide(RoofSegment roofSeg)
            {
                if (!this.AngularDir.AreParallel(roofSeg.AngularDir, 0.00001)) return false;
                if (Math.Abs(plane.DistanceTo(roofSeg.MidPt)) > 0.001) return false;
                return true;
            }
        }
    }

}
