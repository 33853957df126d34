/*
 * Builds swept 3D wall solids from a base curve and a layered material section, and trims wall
 * ends where walls meet. Each Wall_old keeps its base curve, a copy flattened to plan, and two
 * plan offsets that follow the section's side faces. The nested Intersection gathers the wall ends
 * meeting at one point and orders them counter-clockwise. For each neighbouring pair it finds a
 * plan corner, raises both walls' end extension lengths, and extrudes a vertical cutting surface
 * that it adds to both walls. GetWallBrep must run after every joint is solved: it extends the
 * base curve, sweeps each profile, and splits each solid with the joined cutting surfaces, keeping
 * one piece.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.DocObjects;
using static MiveMex.Geometry.Utils_Curve;
using MiveMex.Geometry;

namespace MiveMex.Architecture
{
    /// <summary>
    /// One wall segment. Its geometry fields are filled in the constructor, while ExtendStart,
    /// ExtendEnd and the cutting-surface lists are written by Intersection.SolveIntersections
    /// before GetWallBrep reads them.
    /// </summary>
    public class Wall_old
    {
        #region Client fields
        /// <summary>
        /// The start tangent rotated 90 degrees clockwise in plan, (Ty, -Tx, 0), so it points to
        /// the right of the direction of travel; for a tangent (1,0,0) it is (0,-1,0). It alone
        /// decides which side each offset in OffsetCurves lies on.
        /// </summary>
        public Vector3d UnitNormalAtStart;
        /// <summary>
        /// The same clockwise plan rotation applied to the end tangent; used by ClosedOffsetCurve
        /// and GetSecondaryCuttingCurve for the end of the wall.
        /// </summary>
        public Vector3d UnitNormalAtEnd;
        /// <summary>
        /// Filled by GetWallBrep, one entry per material profile of the section, and replaced in
        /// place by the trimmed solids when cutting surfaces exist.
        /// </summary>
        public List<MaterialBrep> WallMBreps = new List<MaterialBrep>();
        public Curve BaseCurve;
        /// <summary>
        /// BaseCurve lengthened by ExtendStart and ExtendEnd; set by ExtendCurve and used as the
        /// sweep rail.
        /// </summary>
        public Curve BaseCurveExtended;
        public Curve BaseCurveXY;
        public Curve BaseCurveClosedXY;
        /// <summary>
        /// Plan offset on the side opposite UnitNormalAtStart, at distance -DomainX[0];
        /// GetCuttingCurve and GetInterCenter use it at a wall's start when the wall comes first in
        /// a pair, and at its end when it comes second.
        /// </summary>
        public Curve BaseCurveXY_OffsetCW;
        /// <summary>
        /// Plan offset on the UnitNormalAtStart side, at distance DomainX[1].
        /// </summary>
        public Curve BaseCurveXY_OffsetCCW;
        /// <summary>
        /// Set when DomainX[0] is 0, meaning the CW offset is just a plan copy of the base curve.
        /// </summary>
        public bool BaseCurveOnOffsetCW = false;
        public bool BaseCurveOnOffsetCCW = false;
        public List<Curve> BaseCurveListExtendedOffsetXY; // should be closed curve
        public MaterialSection Section;
        public List<Brep> IntersectingBreps = new List<Brep>();
        public List<Wall_old> IntersectingWalls = new List<Wall_old>();

        /// <summary>
        /// The four lists below are filled by Intersection.SolveIntersections. One cutting Brep is
        /// shared by the two walls of each pair.
        /// </summary>
        public bool DoesStartIntersect = false;
        public bool DoesEndIntersect = false;

        public List<Brep> CuttingSurfacesStart = new List<Brep>();
        public List<Brep> CuttingSurfacesEnd = new List<Brep>();

        public List<Brep> CuttingSurfacesAll = new List<Brep>();

        /// <summary>
        /// One entry is appended each time an Intersection is built with this wall, recording which
        /// end of the wall meets that joint.
        /// </summary>
        public List<IntersectionType> EndIntersects = new List<IntersectionType>();
        public List<IntersectionType> ToPrintList = new List<IntersectionType>();
        /// <summary>
        /// Extension lengths for the start and end of the base curve. GetCuttingCurve only ever
        /// raises them, so a wall end shared by two pairs keeps the larger value.
        /// </summary>
        public double ExtendStart = 0;
        public double ExtendEnd = 0;

        public int index;

        // Parameters
        public double tolerance = 0.1;
        /// <summary>
        /// Multiplies the fixed lengths used in sweeping and cutting, such as the 10-unit rail
        /// lift.
        /// </summary>
        public double scaleFactor = 1;

        /// <summary>
        /// Order matters: the normals must be set before OffsetCurves runs, because it reads
        /// UnitNormalAtStart.
        /// </summary>
        public Wall_old(Curve curve, MaterialSection section, double scalefactor, double tol)
        {
            tolerance = tol;
            scaleFactor = scalefactor;

            // Reparametrize the curve by its length
            Interval lengthDomain = new Interval(0, curve.GetLength());
            Curve nurbsCurve = curve.ToNurbsCurve();
            // Rescales the domain to run from 0 to the curve length, so Domain[1] equals the
            // length. On a non-uniform curve an inner parameter is still not exactly the distance
            // along it.
            nurbsCurve.Domain = lengthDomain;

            Section = section;

            // Both normals come from the length-domain curve, before the plan projection.
            UnitNormalAtStart = new Vector3d(nurbsCurve.TangentAtStart.Y, -nurbsCurve.TangentAtStart.X, 0);
            UnitNormalAtEnd = new Vector3d(nurbsCurve.TangentAtEnd.Y, -nurbsCurve.TangentAtEnd.X, 0);

            BaseCurve = nurbsCurve;

            // Flatten to plan
            Transform projection = Transform.PlanarProjection(Plane.WorldXY);
            Curve curveXY = nurbsCurve.DuplicateCurve();
            curveXY.Transform(projection);
            // The projection flattens Z to 0 but keeps the parametrisation. Intersection matches
            // tangents and circle crossings against this plan curve.
            BaseCurveXY = curveXY.ToNurbsCurve();

            // The 3D base curve is offset here, and OffsetCurves projects the results to plan
            // afterwards.
            OffsetCurves(BaseCurve, Section.Plane.Origin.X, Section.DomainX[0], Section.DomainX[1], out Curve offsetCW, out Curve offsetCCW);
            BaseCurveXY_OffsetCW = offsetCW;
            BaseCurveXY_OffsetCCW = offsetCCW;
        }

        /// <summary>
        /// Offsets the curve to both faces of the section, measuring the section's X domain from 0
        /// as the base-curve position. If a side has zero width, a copy of the curve is used
        /// instead and the matching BaseCurveOn flag is set.
        /// </summary>
        public void OffsetCurves(Curve curve, double ptX, double x1, double x2, out Curve offsetCurveXY_CW, out Curve offsetCurveXY_CCW)
        {
            // Example: DomainX = [-0.1, 0.2] gives 0.1 on the CW side and 0.2 on the CCW side.
            double offset2Dx1 = 0 - x1;
            double offset2Dx2 = x2 - 0;

            // Multiplying by -1 puts the direction point opposite the normal, on the left of
            // travel. The sign of offset2Dx1 also flips it when DomainX[0] is positive.
            Vector3d offsetVectorX1 = UnitNormalAtStart * offset2Dx1 * (-1); // also known as "CW" curve in plan
            Vector3d offsetVectorX2 = UnitNormalAtStart * offset2Dx2;

            // These points only tell Curve.Offset which side to offset toward. The distance comes
            // from Math.Abs of the offset value.
            Point3d startPoint_offset1 = curve.PointAtStart + offsetVectorX1;
            Point3d startPoint_offset2 = curve.PointAtStart + offsetVectorX2;

            // Only the first curve returned by Offset is kept.
            if(offset2Dx1 != 0)
                offsetCurveXY_CW = curve.Offset(startPoint_offset1, Vector3d.ZAxis, Math.Abs(offset2Dx1), tolerance, CurveOffsetCornerStyle.Sharp)[0];
            else // it's on the curve
            {
                offsetCurveXY_CW = curve.DuplicateCurve();
                BaseCurveOnOffsetCW = true;
            }
            if(offset2Dx2 != 0)
                offsetCurveXY_CCW = curve.Offset(startPoint_offset2, Vector3d.ZAxis, Math.Abs(offset2Dx2), tolerance, CurveOffsetCornerStyle.Sharp)[0];
            else
            {
                offsetCurveXY_CCW = curve.DuplicateCurve();
                BaseCurveOnOffsetCCW = true;
            }

            // Projects after offsetting, so a base curve with height changes still yields flat
            // offsets at Z = 0.
            Transform t = Transform.PlanarProjection(Plane.WorldXY);
            offsetCurveXY_CW.Transform(t);
            offsetCurveXY_CCW.Transform(t);

        }

        /// <summary>
        /// Builds one closed outline from the two side offsets and two straight end lines. It uses
        /// the start normal at the start and the end normal at the end, with offsets measured from
        /// ptX. Example: ptX 0 and X domain [-0.1, 0.2] give sides 0.1 opposite the normal and 0.2
        /// along it, joined into a loop.
        /// </summary>
        public NurbsCurve ClosedOffsetCurve(Curve curve, double ptX, double x1, double x2)
        {

            List<Curve> crvList = new List<Curve>();

            double offset2Dx1 = x1 - ptX; //CW
            double offset2Dx2 = x2 - ptX; // CCW

            // Offset along normal at start
            Vector3d offsetVectorX1 = UnitNormalAtStart * offset2Dx1;
            Vector3d offsetVectorX2 = UnitNormalAtStart * offset2Dx2;

            // Offset along normal at End
            Vector3d offsetVectorX1_End = UnitNormalAtEnd * offset2Dx1;
            Vector3d offsetVectorX2_End = UnitNormalAtEnd * offset2Dx2;

            Point3d startPoint_offset1 = curve.PointAtStart + offsetVectorX1;
            Point3d startPoint_offset2 = curve.PointAtStart + offsetVectorX2;

            // The end lines bridge the gap between the two offsets so the four pieces can join
            // into a closed curve; only the first joined curve is returned.
            Curve closeCurve_1 = new Line(startPoint_offset1, startPoint_offset2).ToNurbsCurve();
            Curve closeCurve_2 = new Line(curve.PointAtEnd + offsetVectorX1_End, curve.PointAtEnd + offsetVectorX2_End).ToNurbsCurve();

            Curve side1 = curve.Offset(startPoint_offset1, Vector3d.ZAxis, Math.Abs(offset2Dx1), tolerance, CurveOffsetCornerStyle.Sharp)[0];
            Curve side2 = curve.Offset(startPoint_offset2, Vector3d.ZAxis, Math.Abs(offset2Dx2), tolerance, CurveOffsetCornerStyle.Sharp)[0];

            crvList.Add(closeCurve_1);
            crvList.Add(closeCurve_2);
            crvList.Add(side1);
            crvList.Add(side2);

            return Curve.JoinCurves(crvList, tolerance)[0].ToNurbsCurve();
        }

        /// <summary>
        /// Uses CurveExtensionStyle.Line, so each end is continued straight along its tangent. A
        /// value of 0 leaves that end as it is.
        /// </summary>
        private void ExtendCurve()
        {
            var tempCrv = BaseCurve.DuplicateCurve();

            if (ExtendStart != 0)
                tempCrv = tempCrv.Extend(CurveEnd.Start, ExtendStart, CurveExtensionStyle.Line);
            if (ExtendEnd != 0)
                tempCrv = tempCrv.Extend(CurveEnd.End, ExtendEnd, CurveExtensionStyle.Line);


            BaseCurveExtended = tempCrv.ToNurbsCurve();
        }

        /// <summary>
        /// Sweeps every material profile along BaseCurveExtended to make one capped solid per
        /// profile.
        /// </summary>
        private List<MaterialBrep> SweepCurveSections()
        {
            var mbreps = new List<MaterialBrep>();

            Curve side2 = BaseCurveExtended.DuplicateCurve();
            // A second rail raised 10 * scaleFactor straight up holds the profile upright along
            // the whole sweep, so the section does not twist on curved walls.
            side2.Translate(10 * scaleFactor * Vector3d.ZAxis);

            // The orientation transform maps the section plane onto the start of the extended
            // curve. It is computed once and applied to each profile.
            Transform transform_0 = Utils_Curve.GetOrientTransform_AtParam(BaseCurveExtended, Vector3d.ZAxis, BaseCurveExtended.Domain[0], Section.Plane);

            // Section info
            foreach(MaterialProfile profile in Section.MaterialProfiles)
            {
                // Each profile is copied before it is transformed, so the section's own curves are
                // not moved.
                var profileCurve = profile.ClosedPlanarCurve.DuplicateCurve();
                profileCurve.Transform(transform_0);

                // Sweep
                var sweepResult = Brep.CreateFromSweep(BaseCurveExtended, side2, profileCurve, false, tolerance);

                // Cap
                var cappedBrep = sweepResult[0].CapPlanarHoles(tolerance);

                // Split Kink faces
                cappedBrep.Faces.SplitKinkyFaces(tolerance, true);

                // Add to list
                var matBrep = profile.isDefaultColor ?
                    new MaterialBrep(cappedBrep, profile.MaterialName, scaleFactor, tolerance) :
                    new MaterialBrep(cappedBrep, profile.MaterialName, profile.Color, scaleFactor, tolerance);

                // Only the first sweep result for each profile is capped and kept.
                mbreps.Add(matBrep);
            }

            return mbreps;
        }

        /// <summary>
        /// Joins the start and end cutting surfaces separately and appends the results to
        /// CuttingSurfacesAll; nothing shown clears that list between calls.
        /// </summary>
        private void JoinSplitSurfaces()
        {   
            // atStart
            if ( this.CuttingSurfacesStart.Count != 0)
                CuttingSurfacesAll.AddRange(Brep.JoinBreps(this.CuttingSurfacesStart, tolerance).ToList());
            // atEnd
            if (this.CuttingSurfacesEnd.Count != 0)
                CuttingSurfacesAll.AddRange(Brep.JoinBreps(this.CuttingSurfacesEnd, tolerance).ToList());
        }

        /// <summary>
        /// Splits one wall solid with every joined cutting surface and keeps the piece picked by
        /// the plan mid point of the base curve. The mid point lies away from both joints. If the
        /// split returns no pieces, the uncut copy is kept. Material name and colour carry over to
        /// the new MaterialBrep.
        /// </summary>
        private MaterialBrep SplitWallBrepJoined(MaterialBrep wallBrep)
        {
            Brep bWallBrep = wallBrep.Brep.DuplicateBrep();
            Point3d midPt = Utils_Curve.GetMidPt(BaseCurveXY);

            Brep[] splited = Utils_Brep.Split_Boolean_MultiTolerance(bWallBrep, CuttingSurfacesAll, tolerance);

            // FindClosest
            if (splited.Any())
                bWallBrep = Utils_Brep.GetSplitWallBrep(splited, midPt);

            // MergeIdealy
            bWallBrep.MergeCoplanarFaces(tolerance);

            //Add to list 
            return wallBrep.isDefaultColor ? 
                 new MaterialBrep(bWallBrep, wallBrep.RhinoMaterialName, scaleFactor, tolerance):
                 new MaterialBrep(bWallBrep, wallBrep.RhinoMaterialName, wallBrep.Color, scaleFactor, tolerance);
        }

        /// <summary>
        /// Must run after all joints are solved, since the extensions and cutting surfaces come
        /// from them. The base curve is extended first so that the swept solid reaches past each
        /// cut before it is trimmed.
        /// </summary>
        public void GetWallBrep()
        {
            // Extend in case of intersection
            this.ExtendCurve();

            var bWalls = SweepCurveSections();
            if(CuttingSurfacesEnd.Count != 0 || CuttingSurfacesStart.Count != 0)
                JoinSplitSurfaces();

            // Solids are appended to WallMBreps, and the loop below replaces every entry in the
            // list with its split version.
            WallMBreps.AddRange(bWalls);

            // With no cutting surfaces the wall keeps its uncut, extended solids.
            if (CuttingSurfacesEnd.Count == 0 && CuttingSurfacesStart.Count == 0)
                return;

            else
            {
                for(int i = 0; i < WallMBreps.Count; i++)
                {
                    WallMBreps[i] = SplitWallBrepJoined(WallMBreps[i]);
                }
            }
        }

        /// <summary>
        /// The height band of the wall at a base-curve parameter runs from that point's Z up by
        /// Section.Height. Example: Z 3 and height 2.8 give [3, 5.8].
        /// </summary>
        public Interval GetDomainZ_AtParam(double param)
        {
            Point3d parameterPt = BaseCurve.PointAt(param);

            double minZ = parameterPt.Z;
            double maxZ = minZ + Section.Height; // we always assume that basecurve is at zero level

            return new Interval(minZ, maxZ);
        }

        public Interval GetDomainZ_ClosestToPoint(Point3d pt)
        {
            double t;
            // Only the parameter t is used; the bool result of ClosestPoint is ignored.
            BaseCurve.ClosestPoint(pt, out t);
            return GetDomainZ_AtParam(t);
        }

        /// <summary>
        /// Returns the span from the smallest to the largest of the four endpoints. It also works
        /// for reversed intervals and for disjoint ones: [0,3] and [5,4] sort to 0,3,4,5 and give
        /// [0,5].
        /// </summary>
        public static Interval MergeDomains(Interval aInterval, Interval bInterval)
        {
            List<double> values = new List<double>() { aInterval[0], aInterval[1], bInterval[0], bInterval[1] };
            values.Sort();

            return new Interval(values.First(), values.Last());
        }

        /// <summary>
        /// ParameterA is read on aWall.BaseCurve and ParameterB on bWall.BaseCurve, so the event
        /// must come from intersecting those two curves in that order.
        /// </summary>
        public static bool IfZDomainsIntersect(Wall_old aWall, Wall_old bWall, IntersectionEvent interEvent)
        {
            var aIntervalZ = aWall.GetDomainZ_AtParam(interEvent.ParameterA);
            var bIntervalZ = bWall.GetDomainZ_AtParam(interEvent.ParameterB);

            return Utils_Domain.IntervalIntersects(aIntervalZ, bIntervalZ);
        }

        // Start = true, End=false
        public static bool IfZDomainsIntersect(Wall_old aWall, Wall_old bWall, bool aIsStart, bool bIsStart)
        {
            // Start maps to Domain[0] and End to Domain[1] of each base curve.
            double aParam = aIsStart ? aWall.BaseCurve.Domain[0] : aWall.BaseCurve.Domain[1];
            double bParam = bIsStart ? bWall.BaseCurve.Domain[0] : bWall.BaseCurve.Domain[1];

            var aIntervalZ = aWall.GetDomainZ_AtParam(aParam);
            var bIntervalZ = bWall.GetDomainZ_AtParam(bParam);

            return Utils_Domain.IntervalIntersects(aIntervalZ, bIntervalZ);
        }

        /// <summary>
        /// Which end of a wall takes part in a joint.
        /// </summary>
        public enum IntersectionType
        {
            Start,
            End,
        }

        #region Intersection
        /// <summary>
        /// This subclass contains information about the intersection between two or more walls
        /// </summary>
        public class Intersection
        {

            // Data
            public Point3d IntersectionPt;
            /// <summary>
            /// Average of the corner points from GetInterCenter; it becomes the start of every
            /// cutting curve.
            /// </summary>
            public Point3d NewInterPt;
            /// <summary>
            /// One corner point per neighbouring wall pair, filled by GetInterCenter.
            /// </summary>
            public List<Point3d> InterPts;
            /// <summary>
            /// Kept parallel to Walls: IntersectionTypes[i] is the end of Walls[i] that meets this
            /// joint.
            /// </summary>
            public List<IntersectionType> IntersectionTypes = new List<IntersectionType>();
            /// <summary>
            /// Cutting lines created by GetCuttingCurve, one per neighbouring pair.
            /// </summary>
            public List<Curve> Curves = new List<Curve>();
            public List<Wall_old> Walls = new List<Wall_old>();
            public Interval IntersectionZDomain = Interval.Unset;

            // Parameters (mostly for testing)
            public double scaleFactor = 0.01;
            /// <summary>
            /// Both parameters are overwritten by the full constructor.
            /// </summary>
            public double tolerance = 0.1;

            public Intersection() { } // for deserialization

            /// <summary>
            /// Collide a basic initialized intersection instance with some walls
            /// </summary>
            /// <param name="interPt">Intersection point</param>
            /// <param name="aWall"></param>
            /// <param name="bWall"></param>
            /// <param name="aIntersection"></param>
            /// <param name="bIntersection"></param>
            /// <param name="scaleFactor"></param>
            public Intersection(Point3d interPt, Wall_old aWall, Wall_old bWall, IntersectionType aIntersection, IntersectionType bIntersection, double scaleFactor, double tol)
            {
                // The constructor also appends the end types to each wall's EndIntersects, so
                // building an Intersection changes both walls.
                IntersectionPt = interPt;

                Walls.Add(aWall);
                Walls.Add(bWall);

                IntersectionTypes.Add(aIntersection);
                IntersectionTypes.Add(bIntersection);

                aWall.EndIntersects.Add(aIntersection);
                bWall.EndIntersects.Add(bIntersection);

                this.scaleFactor = scaleFactor;
                tolerance = tol;
            }

            /// <summary>
            /// Reports joints of more than two walls where some wall's section X domain does not
            /// strictly contain 0, meaning the base curve lies on or outside a section face. With
            /// strict checking, a domain such as [0, 0.2] also counts. Joints of exactly two walls
            /// are never reported.
            /// </summary>
            public static List<Intersection> AnyOutOfSectionDomainIntersections(List<Intersection> IntersectionList)
            {
                // optimization: no need in recursion here if we are have 3 walls in one point then the beam is too short
                List<Intersection> conflicts = new List<Intersection>();
                for (int i = 0; i < IntersectionList.Count; i++)
                {
                    if (IntersectionList[i].Walls.Count > 2)
                    {
                        foreach (Wall_old wall in IntersectionList[i].Walls)
                        {
                            if (!wall.Section.DomainX.IncludesParameter(0, true))
                            {
                                conflicts.Add(IntersectionList[i]);
                                // The break stops one joint from being added once per offending
                                // wall.
                                break;
                            }
                        }
                    }
                }

                return conflicts;
            }

            /// <summary>
            /// Drops two-wall joints whose walls run in line, using the first two entries of Walls
            /// and IntersectionTypes. The list is changed in place.
            /// </summary>
            public static void RemoveParallelIntersectionsBetweenTwoWalls(ref List<Intersection> IntersectionList, double tol)
            {
                for (int i = 0; i < IntersectionList.Count; i++)
                {
                    // we only want walls with two intersections
                    if (IntersectionList[i].Walls.Count != 2)
                        continue;

                    if (IsIntersectionParallel(IntersectionList[i], 0, 1, tol))
                    {
                        IntersectionList.RemoveAt(i);
                        // Stepping back keeps the element that moved into slot i from being
                        // skipped.
                        i--;
                    }
                }
            }

            /// <summary>
            /// NOTE: This method does not check if the intersectionList contains more than 2 walls 
            /// </summary>
            /// <param name="intersection"></param>
            /// <returns>Returns true if the intersection is parallel, or close within a tolerance rate</returns>
            public static bool IsIntersectionParallel(Intersection intersection, int firstWallIndex, int secondWallIndex, double tolerance)
            {
                // The indices must be valid for both Walls and IntersectionTypes, which are kept
                // parallel.
                var aWall = intersection.Walls[firstWallIndex];
                var bWall = intersection.Walls[secondWallIndex];

                var aWallInterType = intersection.IntersectionTypes[firstWallIndex];
                var bWallInterType = intersection.IntersectionTypes[secondWallIndex];

                // Check if the angle is close to zero
                return IsIntersectionParallel(aWall, bWall, aWallInterType, bWallInterType, tolerance);
            }

            /// <summary>
            /// Both vectors point in the same travel direction through the joint. A's points out of
            /// wall a past the joint, and b's points into wall b away from it. The cross product of
            /// unit plan tangents has length sin(angle), so a straight continuation and a fold-back
            /// both count. With tolerance 0.1 the limit is 0.001, about 0.057 degrees.
            /// </summary>
            public static bool IsIntersectionParallel(Wall_old aWall, Wall_old bWall, IntersectionType aWallInterType, IntersectionType bWallInterType, double tolerance)
            {
                // Getting tangents
                Vector3d aTangentVector;
                if (aWallInterType == IntersectionType.Start)
                    aTangentVector = -aWall.BaseCurveXY.TangentAtStart;
                else
                    aTangentVector = aWall.BaseCurveXY.TangentAtEnd;

                Vector3d bTangentVector;
                if (bWallInterType == IntersectionType.Start)
                    bTangentVector = bWall.BaseCurveXY.TangentAtStart;
                else
                    bTangentVector = -bWall.BaseCurveXY.TangentAtEnd;

                // Check if the angle is close to zero
                return (Vector3d.CrossProduct(aTangentVector, bTangentVector).Length < tolerance / 100);
            }

            /// <summary>
            /// For each wall, builds a vertical strip on the centre line of its section, placed at
            /// DomainY[0] and as tall as DomainY. A flat disc centred on the joint is added last.
            /// The disc radius is 1.35 times the largest distance between a section's centre line
            /// and its base curve. Example: centres at 0.1 and -0.15 give 0.15 * 1.35 = 0.2025.
            /// </summary>
            public List<Brep> GetProblemIntersectionBreps()
            {
                List<Brep> breps = new List<Brep>();
                List<double> depths = new List<double>();

                foreach (Wall_old wall in Walls)
                {
                    // Taking the depth of A/S
                    double DistDepth = (wall.Section.DomainX[0] + wall.Section.DomainX[1]) / 2;

                    // Offsetting curve
                    Curve cuttingCrv = Utils_Curve.Offset(wall.BaseCurve, DistDepth, false, tolerance);
                    cuttingCrv.Translate(wall.Section.DomainY[0] * Vector3d.ZAxis);
                    Brep cuttingBrep = Extrusion.Create(cuttingCrv, wall.Section.DomainY.Length, false).ToBrep();

                    breps.Add(cuttingBrep);

                    depths.Add(Math.Abs(DistDepth));
                }

                // Getting Biggest Depth
                depths.Sort();
                // With no walls, Last throws. When every section is centred on its base curve, the
                // radius is 0.
                double radius = depths.Last() * 1.35;

                // Creating a circle geometry
                var geometry = new Circle(IntersectionPt, (radius)).ToNurbsCurve();

                // Adding circle 
                var PlanarBrep = Brep.CreatePlanarBreps(geometry, this.tolerance);
                breps.Add(PlanarBrep[0]);

                return breps;
            }

            /// <summary>
            /// Gives the order of the walls around the joint. Each wall's plan curve is crossed
            /// with a small circle of radius scaleFactor around IntersectionPt, and the walls are
            /// sorted by the circle parameter of their first crossing. Every wall must reach the
            /// circle, or indexing interResult[0] throws. Example: crossings at 0.1, 0.4 and 0.8
            /// give a, b, c, a.
            /// </summary>
            private void SortAlongCurve(out List<Tuple<double, Wall_old.IntersectionType, Wall_old>> WallTuples)
            {
                WallTuples = new List<Tuple<double, Wall_old.IntersectionType, Wall_old>>();
                var circle_master = new Circle(this.IntersectionPt, 1 * this.scaleFactor); // we always take more or less a relation to the wall size

                NurbsCurve circle = circle_master.ToNurbsCurve();

                // The circle is forced counter-clockwise so that sorting by its parameter orders the
                // walls the same way at every joint, which the CW/CCW offset choice in the pairing
                // relies on.
                if (circle.ClosedCurveOrientation() == CurveOrientation.Clockwise)
                    circle.Reverse();

                // With the domain [0,1], a parameter is the fraction of a turn counter-clockwise
                // from the circle's seam.
                circle.Domain = new Interval(0, 1);

                foreach (Wall_old item in Walls)
                {
                    var currentWallCurve = item.BaseCurveXY;
                    var interResult = Rhino.Geometry.Intersect.Intersection.CurveCurve(circle, currentWallCurve, tolerance, tolerance);
                    // IndexOf finds the first matching wall, so each wall's type is read from its
                    // first slot.
                    var type = this.IntersectionTypes[Walls.IndexOf(item)];
                    WallTuples.Add(new Tuple<double, Wall_old.IntersectionType, Wall_old>(
                        interResult[0].ParameterA, // first Tangent
                        type,
                        item
                    ));

                }

                WallTuples.Sort((x, y) => x.Item1.CompareTo(y.Item1));

                // Repeating the first entry makes pairs (i, i+1) wrap around. With two walls the
                // pairs are (a, b) and (b, a), one on each side of the joint.
                WallTuples.Add(WallTuples[0]); // for easy looping
            }

            /// <summary>
            /// Finds the plan corner where the facing sides of two neighbouring walls meet. It
            /// raises both walls' end extensions so that their sweeps reach that corner. It returns
            /// a line from the joint centre through the corner to twice that distance, lowered
            /// below both walls.
            /// </summary>
            private NurbsCurve GetCuttingCurve(Tuple<double, Wall_old.IntersectionType, Wall_old> aWallTuple, Tuple<double, Wall_old.IntersectionType, Wall_old> bWallTuple, Point3d interCenter)
            {
                // items
                var aWall = aWallTuple.Item3;
                var bWall = bWallTuple.Item3;

                // Get the curves as offset lists as in a polygon
                var aWallBaseCurve = aWallTuple.Item2 == IntersectionType.Start ? aWall.BaseCurveXY_OffsetCW : aWall.BaseCurveXY_OffsetCCW;
                var bWallBaseCurve = bWallTuple.Item2 == IntersectionType.Start ? bWall.BaseCurveXY_OffsetCCW : bWall.BaseCurveXY_OffsetCW;

                // Get the intersection point between both
                var inter = Rhino.Geometry.Intersect.Intersection.CurveCurve(aWallBaseCurve, bWallBaseCurve, tolerance, tolerance);

                var interPt_Start = aWallTuple.Item2 == IntersectionType.Start ? aWall.BaseCurve.PointAtStart : aWall.BaseCurve.PointAtEnd;
                var interPt_End = bWallTuple.Item2 == IntersectionType.Start ? bWall.BaseCurve.PointAtStart : bWall.BaseCurve.PointAtEnd;

                // The bottom of each wall's section at its joint end, as end-point Z plus
                // DomainY[0].
                double interPtZ_1 = interPt_Start.Z + aWall.Section.DomainY[0];
                double interPtZ_2 = interPt_End.Z + bWall.Section.DomainY[0];

                double minZ = interPtZ_1 < interPtZ_2 ? interPtZ_1 : interPtZ_2; 

                // The cutting surfaces start 10 * scaleFactor below the lower of the two walls'
                // section bottoms, so the extrusion starts beneath both walls; e.g. bottoms at 0
                // and 0.5 with scaleFactor 1 put the base at -10.
                // Create cutting surface
                interCenter.Z = minZ - 10 * scaleFactor;

                #region Multiple Intersection
                Point3d cornerPt = Point3d.Unset;
                Point3d intPt = aWallTuple.Item2 == IntersectionType.Start ? aWallBaseCurve.PointAtStart : aWallBaseCurve.PointAtEnd;
                Point3d intPt_2 = bWallTuple.Item2 == IntersectionType.Start ? bWallBaseCurve.PointAtStart : bWallBaseCurve.PointAtEnd;

                // Three ways to find the corner: take the offset crossing nearest the centre; for
                // collinear walls, take the offset end farther from the joint; otherwise meet the
                // tangent lines at the offset ends.
                if (inter.Any())
                {
                    // There could be intersections, but we need to extract the closest
                    List<Tuple<double, Point3d>> DistPt_Pair = new List<Tuple<double, Point3d>>();


                    foreach (var item in inter)
                    {
                        if (!item.IsOverlap)
                        {
                            var candidatePt = item.PointA;
                            // Distances are measured to the lowered centre, but every candidate
                            // lies at Z 0, so the ranking is the same as in plan.
                            var vect = new Vector3d(candidatePt - interCenter);
                            double dist = vect.Length;
                            Tuple<double, Point3d> tempPair = new Tuple<double, Point3d>(dist, candidatePt);

                            DistPt_Pair.Add(tempPair);
                        }
                        else // if its an overlap, we need to know if the source curves is not the one from the Overlap
                        {
                            // For an overlap, the midpoint of its two ends on the first curve
                            // stands in as the candidate.
                            var candidatePt = (item.PointA + item.PointA2) / 2;
                            var vect = new Vector3d(candidatePt - interCenter);
                            double dist = vect.Length;
                            Tuple<double, Point3d> tempPair = new Tuple<double, Point3d>(dist, candidatePt); // we take the midPoint

                            DistPt_Pair.Add(tempPair);
                        }
                    }

                    // Sorting list via distance (first item)
                    DistPt_Pair.Sort((a, b) => a.Item1.CompareTo(b.Item1));

                    // Choosing the point closest to the Center as a source or 
                    var temPt = DistPt_Pair[0].Item2;
                    // A nearest point sharing exactly the centre's X or Y is replaced by the
                    // second nearest when there is one.
                    if (temPt.X == interCenter.X || temPt.Y == interCenter.Y)
                    {
                        if (DistPt_Pair.Count > 1)
                            temPt = DistPt_Pair[1].Item2;
                        // else ignore, we already saved it on top
                    }

                    cornerPt = temPt;

                }
                #endregion
                #region Parallel Intersection
                else if (Intersection.IsIntersectionParallel(aWall, bWall, aWallTuple.Item2, bWallTuple.Item2, tolerance))
                {

                    double aWallDist = intPt.DistanceTo(IntersectionPt);
                    double bWallDist = intPt_2.DistanceTo(IntersectionPt);

                    cornerPt = aWallDist > bWallDist ? intPt : intPt_2;
                }
                #endregion
                #region Tanget line intersection
                else
                {
                    Vector3d aEndTangent = aWallTuple.Item2 == IntersectionType.Start ?
                        aWallBaseCurve.TangentAtStart :
                        aWallBaseCurve.TangentAtEnd;

                    Vector3d bEndTangent = bWallTuple.Item2 == IntersectionType.Start ?
                        bWallBaseCurve.TangentAtStart :
                        bWallBaseCurve.TangentAtEnd;

                    var aTangentLine = new Line(intPt, intPt + aEndTangent);
                    var bTangentLine = new Line(intPt_2, intPt_2 + bEndTangent);

                    double aParam, bParam;
                    // LineLine works on the infinite lines, so the corner can lie beyond either
                    // segment. Its result flag is not checked.
                    Rhino.Geometry.Intersect.Intersection.LineLine(aTangentLine, bTangentLine, out aParam, out bParam);

                    cornerPt = aTangentLine.PointAt(aParam);
                }
                #endregion

                // we need to extend too
                double extendValue = new Vector3d(intPt - cornerPt).Length * 2;

                // A
                if (aWallTuple.Item2 == IntersectionType.Start && aWall.ExtendStart < extendValue)
                    aWall.ExtendStart = extendValue;
                else if (aWallTuple.Item2 == IntersectionType.End && aWall.ExtendEnd < extendValue)
                    aWall.ExtendEnd = extendValue;

                // B
                double extendValue2 = new Vector3d(intPt_2 - cornerPt).Length * 2;

                if (bWallTuple.Item2 == IntersectionType.Start && bWall.ExtendStart < extendValue2)
                    bWall.ExtendStart = extendValue2;
                else if (bWallTuple.Item2 == IntersectionType.End && bWall.ExtendEnd < extendValue2)
                    bWall.ExtendEnd = extendValue2;

                // The corner is dropped to the same base level as the centre so the cutting line
                // is horizontal.
                cornerPt.Z = minZ - 10 * scaleFactor;

                Vector3d toEndPtVector = cornerPt - interCenter;
                // Doubling the vector carries the line past the corner. Example: centre (0,0) and
                // corner (0.1,0.2) end the line at (0.2,0.4), so the cut reaches past the outer
                // faces.
                Point3d toEndPt = interCenter + toEndPtVector * 2;

                NurbsCurve curve = new Line(
                   interCenter,
                   toEndPt).ToNurbsCurve();

                this.Curves.Add(curve);

                return curve;
            }

            /// <summary>
            /// A line from IntersectionPt, 100 * scaleFactor long, along wall a's normal at its
            /// joint end. The start normal is negated. Example: scaleFactor 0.01 gives a length of
            /// 1.
            /// </summary>
            public NurbsCurve GetSecondaryCuttingCurve(Tuple<double, Wall_old.IntersectionType, Wall_old> aWallTuple, Tuple<double, Wall_old.IntersectionType, Wall_old> bWallTuple)
            {
                // items
                var aWall = aWallTuple.Item3;

                Vector3d a0NV = aWallTuple.Item2 == IntersectionType.Start ? -aWall.UnitNormalAtStart : aWall.UnitNormalAtEnd;
                Point3d otherPt = this.IntersectionPt + a0NV * 100 * scaleFactor;

                return new Line(this.IntersectionPt, otherPt).ToNurbsCurve();
            }

            /// <summary>
            /// Finds a corner point for each neighbouring pair, using the same offset sides as
            /// GetCuttingCurve, and averages them. Collinear pairs add IntersectionPt itself. Pairs
            /// whose offsets do not meet add the crossing of straight lines drawn outward from the
            /// offset ends. Otherwise the crossing nearest IntersectionPt is added.
            /// </summary>
            public Point3d GetInterCenter(List<Tuple<double, Wall_old.IntersectionType, Wall_old>> WallTuples)
            {
                //making a list of intersections in pairs == (a0,b0),(b1,c0),(c1,d0)
                List<Point3d> intersectionList = new List<Point3d>();
                // WallTuples carries the repeated first entry, so n walls give n pairs.
                for (int i = 0; i < WallTuples.Count - 1; i++)
                {

                    var aWallTuple = WallTuples[i];
                    var bWallTuple = WallTuples[i + 1];

                    var walla = aWallTuple.Item3;
                    var wallb = bWallTuple.Item3;


                    var offsetCurve0 = aWallTuple.Item2 == IntersectionType.Start ?
                    walla.BaseCurveXY_OffsetCW :
                    walla.BaseCurveXY_OffsetCCW;


                    var offsetCurve1 = bWallTuple.Item2 == IntersectionType.Start ?
                     wallb.BaseCurveXY_OffsetCCW :
                     wallb.BaseCurveXY_OffsetCW;


                    var inter = Rhino.Geometry.Intersect.Intersection.CurveCurve(offsetCurve0, offsetCurve1, tolerance, tolerance);

                    // The parallel test comes first, so a collinear pair never uses the curve
                    // intersection computed just before it.
                    if (Intersection.IsIntersectionParallel(walla, wallb, aWallTuple.Item2, bWallTuple.Item2, tolerance))
                    {
                        intersectionList.Add(IntersectionPt);
                    }
                    else if (!inter.Any())
                    {
                        // Both offset curves shoud be parallel and not intersect... 
                        // Get midish point
                        Point3d a0Pt = aWallTuple.Item2 == IntersectionType.Start ?
                            offsetCurve0.PointAtStart :
                            offsetCurve0.PointAtEnd;
                        Point3d b0Pt = bWallTuple.Item2 == IntersectionType.Start ?
                            offsetCurve1.PointAtStart :
                            offsetCurve1.PointAtEnd;


                        // Tangents are flipped at a start so both lines point outward past the
                        // wall ends, toward where the extended faces would meet.
                        Vector3d a0Vector = aWallTuple.Item2 == IntersectionType.Start ?
                            -offsetCurve0.TangentAtStart :
                            offsetCurve0.TangentAtEnd;

                        Vector3d b0Vector = bWallTuple.Item2 == IntersectionType.Start ?
                            -offsetCurve1.TangentAtStart :
                            offsetCurve1.TangentAtEnd;

                        var a0 = new Line(a0Pt, a0Pt + a0Vector);
                        var b0 = new Line(b0Pt, b0Pt + b0Vector);

                        double r_a0, r_b0;
                        Rhino.Geometry.Intersect.Intersection.LineLine(a0, b0, out r_a0, out r_b0);


                        intersectionList.Add(a0.PointAt(r_a0));
                    }
                    else
                    {   //pt is in a larger curve, thus if we are using a closed offsetcurve, then the intersection 
                        // has yet to be found, but already has two intersection points.
                        // we need to filter the points, by getting the closest one

                        List<Point3d> filterbyParamPoints = new List<Point3d>();


                        foreach (var item in inter)
                        {

                            Point3d candidatePt;
                            // I filter if its in an Overlap (points should be on top)
                            if (item.IsOverlap)
                            {
                                candidatePt = (item.PointA + item.PointA2) / 2;
                            }
                            else
                            {
                                candidatePt = item.PointA;
                            }

                            filterbyParamPoints.Add(candidatePt);

                        }

                        filterbyParamPoints.Sort((x, y) =>
                        x.DistanceTo(IntersectionPt).CompareTo(y.DistanceTo(IntersectionPt)));

                        intersectionList.Add(filterbyParamPoints[0]);
                    }
                }

                // taking the average of the made intersection pt point
                Point3d newInterPt = Point3d.Origin;


                intersectionList.ForEach(x =>
                {
                    newInterPt += x;
                });

                // Example: corners (0,0,0) and (0.2,0.4,0) average to (0.1,0.2,0).
                newInterPt /= intersectionList.Count;

                this.InterPts = intersectionList;
                this.NewInterPt = newInterPt;

                return newInterPt;
            }

            /// <summary>
            /// Orders the walls, finds the joint centre, then builds one cutting surface per
            /// neighbouring pair and adds it to the joint end of both walls. It must run for every
            /// joint before any wall's GetWallBrep, because it writes the extensions and cutting
            /// surfaces that method reads.
            /// </summary>
            public void SolveIntersections()
            {
                SortAlongCurve(out List<Tuple<double, Wall_old.IntersectionType, Wall_old>> WallTuples);

                Point3d interCenter = GetInterCenter(WallTuples);




                for (int i = 0; i < WallTuples.Count - 1; i++)
                {
                    var aWallTuple = WallTuples[i];
                    var bWallTuple = WallTuples[i + 1];

                    var aWall = aWallTuple.Item3;
                    var bWall = bWallTuple.Item3;

                    var curve = GetCuttingCurve(aWallTuple, bWallTuple, interCenter);

                    // Extrusion        
                    double height = aWall.Section.Height + bWall.Section.Height + 20 * scaleFactor;
                    var jointedBrep = Surface.CreateExtrusion(curve, Vector3d.ZAxis * height * 1.3).ToBrep();

                    // The same Brep instance goes into both walls' lists, on the side that matches
                    // each wall's joint end.
                    if (aWallTuple.Item2 == IntersectionType.Start)
                        aWall.CuttingSurfacesStart.Add(jointedBrep);
                    else
                        aWall.CuttingSurfacesEnd.Add(jointedBrep);

                    if (bWallTuple.Item2 == IntersectionType.Start)
                        bWall.CuttingSurfacesStart.Add(jointedBrep);
                    else
                        bWall.CuttingSurfacesEnd.Add(jointedBrep);
                }
            }
        }
        #endregion
    }
}
#endregion
