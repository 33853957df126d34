/*
 * Builds a solid 3D stair from a planar stair layout (Stairs2D) and hands it to Grasshopper for
 * preview, baking and serialization. The constructor runs a fixed pipeline. First it makes solid
 * treads and risers along with flat copies of them, and joins the flat copies into a stepped top
 * surface. It then lofts sloped bottom curves into an underside, lofts tall side walls that the
 * top surface cuts back, and joins these four parts into StairBrep. StairBrep alone is baked and
 * gives the bounds, while the preview draws the treads and risers beside it from mesh caches that
 * are rebuilt whenever they are null. Duplicate, Transform, Write and Read all walk the same set
 * of geometry fields.
 */
using static MiveMex.GH_Custom.Serialization;
using Grasshopper.Kernel;
using GH_IO;
using GH_IO.Serialization;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MiveMex.Geometry;
using MiveMex.GH_Architecture;

namespace MiveMex.Architecture
{
    /// <summary>
    /// Implements the Grasshopper preview, bake and serialization interfaces so an instance can
    /// travel through Grasshopper as a data item.
    /// </summary>
    public class Stairs3D : IDalravioGeometry<Stairs3D>, IGH_PreviewMeshData, IGH_BakeAwareData, GH_ISerializable, IGH_PreviewData
    {
        /// <summary>
        /// Side outlines built from the 2D base and offset curves: the Bottom pair follows the
        /// sloped underside and the Top pair follows the stepped outline at tread-underside level.
        /// </summary>
        public Curve BaseBottomCurve3D;
        public Curve OffsetBottomCurve3D;
        public Curve BaseTopCurve3D;
        public Curve OffsetTopCurve3D;

        /// <summary>
        /// The four parts that are joined into StairBrep; they are kept so they can be copied,
        /// transformed and serialized with it.
        /// </summary>
        public Brep BaseSideBrep;
        public Brep OffsetSideBrep;
        public Brep BottomBrep;
        public Brep TopBrep;
        public Brep StairBrep;

        /// <summary>
        /// Solid slabs 2 * ScaleFactor thick. They are drawn in the preview next to StairBrep but
        /// are never baked.
        /// </summary>
        public List<Brep> TreadBreps = new List<Brep>();
        public List<Brep> RiserBreps = new List<Brep>();

        /// <summary>
        /// Zero-thickness surfaces at tread-underside level that are joined into TopBrep;
        /// FlatRiserBreps leaves out the first riser.
        /// </summary>
        public List<Brep> FlatTreadBreps = new List<Brep>();
        public List<Brep> FlatRiserBreps = new List<Brep>();

        /// <summary>
        /// Each call to Populate_AllStairBreps adds StairBrep to these lists once; BakeGeometry
        /// reads the bake list.
        /// </summary>
        public List<Brep> AllStairBreps_forBake = new List<Brep>();
        public List<Brep> AllStairBreps_forPreview = new List<Brep>();
        /// <summary>
        /// Receives each side wall before it is trimmed, one per GetSingleSideBrep call.
        /// </summary>
        public List<Brep> TestBreps = new List<Brep>();

        /// <summary>
        /// Tolerance is passed to every RhinoCommon call here and multiplied by 10 where small gaps
        /// are expected. ScaleFactor multiplies every fixed length: 2 for slab thickness, 5 for
        /// depth under the steps and 100 for side-wall height.
        /// </summary>
        public double Tolerance = 0.1;
        public double ScaleFactor = 1.0;

        /// <summary>
        /// Changes only the tolerance used when the side walls are split against TopBrep.
        /// </summary>
        public bool IsCurved;

        /// <summary>
        /// Uses the fast, non-accurate box, so it can be looser than the geometry; it is Unset
        /// while StairBrep is null.
        /// </summary>
        public BoundingBox ClippingBox => GetBoundingBox(false);

        /// <summary>
        /// Cached preview meshes. Null means not built yet, and GetPreviewMeshes fills only the
        /// null ones.
        /// </summary>
        public Mesh PreviewMesh_Stairs;
        public Mesh[] PreviewMesh_Treads;
        public Mesh[] PreviewMesh_Risers;

        /// <summary>
        /// Leaves every geometry field null until the initializer in Duplicate or a call to Read
        /// fills it.
        /// </summary>
        public Stairs3D() { }

        public Stairs3D(Stairs2D stair2D, double tol)
        {
            IsCurved = stair2D.IsCurved;
            ScaleFactor = stair2D.ScaleFactor;
            Tolerance = tol;

            // The steps must run in this order: the flat treads and risers must exist before
            // GetTopBrep joins them, the bottom curves before the bottom and side breps, and
            // TopBrep before GetSideBreps trims against it. GetStairBreps needs all four parts.
            GetTreadBreps(stair2D);
            GetRiserBreps(stair2D);
            // The 5 * ScaleFactor depth sets how far the underside sits below the steps. This call
            // shifts stair2D's BasePts and OffsetPts in place, so running a second constructor on
            // the same Stairs2D would lower them twice.
            GetBottomCurves3D(stair2D, 5.0 * ScaleFactor);

            GetTopCurves3D(stair2D);

            GetBottomBrep();
            GetTopBrep();
            GetSideBreps();

            GetStairBreps();

            Populate_AllStairBreps();
            // All three caches are still null at this point, so every preview mesh is built up
            // front.
            GetPreviewMeshes();
        }

        public void Populate_AllStairBreps()
        {
            // Appends without clearing, so each call adds one more reference to the same
            // StairBrep. The lists hold the brep itself, not a copy, so they follow it through
            // Transform.
            AllStairBreps_forBake.Add(StairBrep);

            AllStairBreps_forPreview.Add(StairBrep);
        }

        /// <summary>
        /// Gets the Tread Breps
        /// </summary>
        /// <param name="stair2D"></param>
        private void GetTreadBreps(Stairs2D stair2D)
        {
            // The tread brep doesn't extend over the entire riser,  
            // so we won't add the edge treads until we get the Point3Ds
            double treadElevation = stair2D.StairData.RiserHeight - 2.0 * ScaleFactor;

            // Worked example with RiserHeight 18 and ScaleFactor 1: the first step curve is raised
            // to 16 and extruded 2 up to 18, and the next goes from 34 to 36. Each tread top
            // therefore lands on a whole multiple of the riser height.
            foreach (Curve planarCurve in stair2D.StepCurves)
            {
                // copy the planar crv & translate it
                Curve elevatedCrv = planarCurve.DuplicateCurve();
                elevatedCrv.Translate(Vector3d.ZAxis * treadElevation);

                // make a flat brep
                Brep flatTreadBrep = Brep.CreatePlanarBreps(elevatedCrv, Tolerance)[0];
                // Only the first planar brep is kept. The flat tread lies at the tread underside,
                // which is the level the stepped TopBrep is built at.
                FlatTreadBreps.Add(flatTreadBrep);

                // make a 3d brep
                Brep treadBrep = Surface.CreateExtrusion(elevatedCrv, Vector3d.ZAxis * 2.0 * ScaleFactor).ToBrep();
                // The extrusion is an open side surface: kinks are split into separate faces, and
                // planar caps then close the top and bottom into a solid slab.
                treadBrep.Faces.SplitKinkyFaces(Tolerance);
                treadBrep = treadBrep.CapPlanarHoles(Tolerance);
                TreadBreps.Add(treadBrep);

                // So, the treads are constrained by the riser height
                // Now we bump up the planar crv so that it becomes the next elevation
                treadElevation += stair2D.StairData.RiserHeight;
            }
        }

        /// <summary>
        /// Gets the Riser Breps
        /// </summary>
        /// <param name="stair2D"></param>
        private void GetRiserBreps(Stairs2D stair2D)
        {
            // Risers are a little different than treads
            // They are aligned with their tread's edge
            // The ZEdge brep is also constained by the riser height
            double riserIncrement = 0;
            // Trace with RiserHeight 18 and ScaleFactor 1: i = 0 spans 0 to 16, i = 1 starts at 18
            // - 2 = 16 and spans 16 to 34, and i = 2 spans 34 to 52. Each flat riser therefore
            // runs from one tread underside to the next and meets the flat treads at 16, 34 and so
            // on.
            double flatRiserElevation = 0;
            double riserElevationOrigin = 0;

            // Stops one short, so the last curve in RiserCurves gets no riser; MiddleParams needs
            // at least Count - 1 entries.
            for (int i = 0; i < stair2D.RiserCurves.Count - 1; i++)
            {
                // the first riser gets special treatment, 
                // as it does not meet the constraint of 
                // being similar to all other risers
                riserIncrement = i == 0 ? stair2D.StairData.RiserHeight - 2.0 * ScaleFactor :
                                          stair2D.StairData.RiserHeight;

                // the first riser is elevated differently as well
                flatRiserElevation = i == 0 ? riserElevationOrigin :
                                          riserElevationOrigin - 2.0 * ScaleFactor;

                // for the flat breps, I want to elevate them from the view of their
                // plan location
                // Also, for the first riser brep, we don't want a flat riser brep
                // because it intersects the floor and causes problems downstream
                Curve flatRiserCurve = stair2D.RiserCurves[i].DuplicateCurve();
                flatRiserCurve.Translate(Vector3d.ZAxis * flatRiserElevation);

                // The flat riser is a vertical face standing on the riser's plan curve, with a
                // height of riserIncrement.
                Brep flatRiserBrep = Surface.CreateExtrusion(flatRiserCurve, Vector3d.ZAxis * riserIncrement).ToBrep();
                flatRiserBrep.Faces.SplitKinkyFaces(Tolerance);

                if (i != 0)
                {
                    FlatRiserBreps.Add(flatRiserBrep);
                }

                // To get the riser, we basically extrude the ZEdge of the flatRiserBrep
                Curve zEdge = Curve.JoinCurves(flatRiserBrep.Edges)[0];
                // zEdge is the first curve that comes from joining all edges of the flat riser
                // face, which for a four-edged face is its closed outline. The origin then moves
                // up one full riser height for the next step.
                riserElevationOrigin += stair2D.StairData.RiserHeight;

                // the axis of the extrusion is according to the midcurve's tangent
                Vector3d midCurveTangent = stair2D.MiddleCurve.TangentAt(stair2D.MiddleParams[i]) * ScaleFactor;

                // TangentAt gives a unit tangent, so the riser slab is 2 * ScaleFactor thick and
                // is pushed along the middle curve's direction at this riser's parameter. Capping
                // closes the two open ends of the extruded loop.
                Brep riserBrep = Surface.CreateExtrusion(zEdge, midCurveTangent * 2.0).ToBrep();
                riserBrep.Faces.SplitKinkyFaces(Tolerance);
                riserBrep = riserBrep.CapPlanarHoles(Tolerance);
                RiserBreps.Add(riserBrep);
            }
        }

        /// <summary>
        /// Gets the Bottom 3D Curves
        /// </summary>
        /// <param name="stair2D"></param>
        /// <param name="stairDepth"></param>
        private void GetBottomCurves3D(Stairs2D stair2D, double stairDepth)
        {
            // With RiserHeight 18 and stairDepth 5, point 0 moves by -23, point 1 by -5, point 2
            // by +13 and point 3 by +31. Each point sits one riser height above the previous one,
            // which gives the underside the slope of the steps.
            double bottomElevation = -stairDepth - stair2D.StairData.RiserHeight;

            // taking each element of the list and
            // incrementing it for each point
            for (int i = 0; i < stair2D.MiddlePts.Count; i++)
            {
                // Writes back into stair2D's own lists, so the caller's points stay elevated
                // afterwards; BasePts and OffsetPts must be at least as long as MiddlePts.
                stair2D.BasePts[i] = stair2D.BasePts[i] + Vector3d.ZAxis * bottomElevation;
                stair2D.OffsetPts[i] = stair2D.OffsetPts[i] + Vector3d.ZAxis * bottomElevation;

                bottomElevation += stair2D.StairData.RiserHeight;
            }

            // Each side is rebuilt from its own curve, elevated points and parameters, and these
            // three must be index-aligned.
            BaseBottomCurve3D = BottomCurve3DMethods_StairCurveFromElevatedPts(
                stair2D,
                stair2D.BaseCurve,
                stair2D.BasePts,
                stair2D.BaseParams);

            OffsetBottomCurve3D = BottomCurve3DMethods_StairCurveFromElevatedPts(
                stair2D,
                stair2D.OffsetCurve,
                stair2D.OffsetPts,
                stair2D.OffsetParams);
    }

        /// <summary>
        /// This function outputs the entire curve elevated at the correct stair
        /// slope when input the partial curve, its points, and its associated parameters
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="curvePts"></param>
        /// <param name="curveParams"></param>
        /// <returns></returns>
        private Curve BottomCurve3DMethods_StairCurveFromElevatedPts(
            Stairs2D stair2d,
            Curve curve,
            List<Point3d> CurvePts,
            List<double> CurveParams
            )
        {
            // split the curve into its orginal segments
            List<Curve> curveSegments = Utils_Curve.Segments(curve);

            // Each original segment of the curve becomes its own elevated curve. Its points are an
            // interpolated start point, the stored elevated points whose parameters fall strictly
            // inside the segment, and an interpolated end point. CurveParams must be ascending and
            // aligned with CurvePts, because indices found by IndexOf are reused as point indices.
            List<Curve> elevatedCurve = new List<Curve>();
            List<Point3d> Points3d = new List<Point3d>();

            foreach (var segment in curveSegments)
            {
                // get the sublists of numbers that are within the segment,
                // all less than it, and all greater than it
                List<double> ParamsWithinSegment =
                    CurveParams.Where(x => x > segment.Domain[0]).Where(x => x < segment.Domain[1]).ToList();
                // All comparisons are strict, so a parameter lying exactly on a segment boundary
                // lands in none of the three lists.
                List<double> ParamsBeforeSegment =
                    CurveParams.Where(x => x < segment.Domain[0]).ToList();
                List<double> ParamsAfterSegment =
                    CurveParams.Where(x => x > segment.Domain[1]).ToList();

                // CREATING THE START POINT
                Point3d startPt = ElevateCurveStartPt_NoSpecialCaseForNoParamsOnSegment(CurveParams, CurvePts,
                    ParamsBeforeSegment, curve, segment, stair2d.StairData.RiserHeight);
                if (startPt != Point3d.Unset) { Points3d.Add(startPt); }

                // CREATING THE PARAMS WITHIN SEGMENTS
                // get the sublist of CurvePts within the Cutoffs
                if (ParamsWithinSegment.Count != 0)
                {
                    // In an ascending list the parameters inside the segment form one contiguous
                    // run, so the first one's index plus the count selects the matching elevated
                    // points.
                    int StartingIndex = CurveParams.IndexOf(ParamsWithinSegment[0]);
                    int NumToTake = ParamsWithinSegment.Count;

                    Points3d.AddRange(CurvePts.GetRange(StartingIndex, NumToTake));
                }

                // CREATING THE END POINT
                Point3d endPt = ElevateCurveEndPt_NoSpecialCaseForNoParamsOnSegment(CurveParams, CurvePts,
                    ParamsAfterSegment, curve, segment, stair2d.StairData.RiserHeight);
                if (endPt != Point3d.Unset) { Points3d.Add(endPt); }

                // DETERMINE IF POLYLINE
                Curve newCurve;
                // Straight plan segments get a degree-3 control-point curve, which the points only
                // pull on and which stays in the segment's vertical plane. Curved segments are
                // interpolated so that the curve passes through every point.
                if (segment.IsLinear(Tolerance))
                {
                    newCurve = Curve.CreateControlPointCurve(Points3d, 3);
                }
                else
                {
                    newCurve = Curve.CreateInterpolatedCurve(Points3d, 3);
                }

                elevatedCurve.Add(newCurve);
                // Cleared so the next segment starts with a fresh list; the end point of one
                // segment and the start point of the next are computed separately.
                Points3d.Clear();
            }

            // combine the curve into a polycurve
            PolyCurve result = new PolyCurve();
            foreach (var ecurve in elevatedCurve)
            {
                // Pieces are appended in segment order, so each one must end where the next one
                // begins.
                result.Append(ecurve);
            }
            return result;
        }

        private Point3d ElevateCurveStartPt_NoSpecialCaseForNoParamsOnSegment(
        List<double> CurveParams,
        List<Point3d> CurvePts,
        List<double> ParamsBeforeSegment,
        Curve curve,
        Curve segment,
        double riserHeight
        )
        {
            // With no parameter before the segment, the first elevated point is used unchanged,
            // including its own plan position.
            if (!ParamsBeforeSegment.Any())
            {
                return CurvePts.First();
            }

            // Elevation is interpolated by arc length between the last parameter before the
            // segment and the one after it. Example: if that piece of curve is 30 long, the
            // segment starts 10 along it and RiserHeight is 18, the start rises 10 / 30 * 18 = 6
            // above the earlier point. A following parameter must exist, or index + 1 runs past
            // the list.
            int indexOfParamBefore = CurveParams.IndexOf(ParamsBeforeSegment.Last());
            double curvePieceLength = CurveLParams.GetCurvePieceLength(curve, CurveParams[indexOfParamBefore],
                    CurveParams[indexOfParamBefore + 1], Tolerance);
            double distancePriorSegment = CurveLParams.GetCurvePieceLength(curve, CurveParams[indexOfParamBefore],
                    segment.Domain[0], Tolerance);
            double elevation = distancePriorSegment / curvePieceLength * riserHeight;

            // X and Y come from the segment start so that neighbouring segments meet in plan; only
            // Z is interpolated.
            return new Point3d(segment.PointAtStart.X, segment.PointAtStart.Y, CurvePts[indexOfParamBefore].Z + elevation);
        }

        private Point3d ElevateCurveEndPt_NoSpecialCaseForNoParamsOnSegment(
        List<double> CurveParams,
        List<Point3d> CurvePts,
        List<double> ParamsAfterSegment,
        Curve curve,
        Curve segment,
        double riserHeight
        )
        {

            if (!ParamsAfterSegment.Any())
            {
                return CurvePts.Last();
            }

            // Mirrors the start case by measuring back from the first parameter after the segment.
            // Example: on a 30-long piece with the segment ending 12 before that parameter and
            // RiserHeight 18, the end sits 12 / 30 * 18 = 7.2 below that point. The index found
            // must be at least 1.
            int indexOfParamAfter = CurveParams.IndexOf(ParamsAfterSegment.First());
            double curvePieceLength = CurveLParams.GetCurvePieceLength(curve, CurveParams[indexOfParamAfter - 1],
                    CurveParams[indexOfParamAfter], Tolerance);
            double distanceAfterSegment = CurveLParams.GetCurvePieceLength(curve, segment.Domain[1],
                    CurveParams[indexOfParamAfter], Tolerance);
            double elevation = distanceAfterSegment / curvePieceLength * riserHeight;

            return new Point3d(segment.PointAtEnd.X, segment.PointAtEnd.Y, CurvePts[indexOfParamAfter].Z - elevation);
        }

        /// <summary>
        /// Creates the BaseTopCurves and OffsetTopCurves
        /// This is actually pretty easy, based on where the riser fall,
        /// we add the height and make sure the param is closed
        /// </summary>
        /// <param name="stair2D"></param>
        private void GetTopCurves3D(Stairs2D stair2D)
        {
            List<Curve> BaseIntegralSegments = new List<Curve>();
            List<Curve> OffsetIntegralSegments = new List<Curve>();

            List<Curve> BaseTopCurves = new List<Curve>();
            List<Curve> OffsetTopCurves = new List<Curve>();

            // split the curves to the integral parts that need the extra Z
            for (int i = 0; i < stair2D.BaseParams.Count - 1; i++)
            {
                // Index 1 of each split result is taken as the stretch between two consecutive
                // parameters, so n parameters give n - 1 tread outlines per side.
                BaseIntegralSegments.Add(Utils_Curve.Split(stair2D.BaseCurve, stair2D.BaseParams[i], stair2D.BaseParams[i + 1], Tolerance)[1]);
                OffsetIntegralSegments.Add(Utils_Curve.Split(stair2D.OffsetCurve, stair2D.OffsetParams[i], stair2D.OffsetParams[i + 1], Tolerance)[1]);
            }

            double riserIncrement = stair2D.StairData.RiserHeight;
            // Tread outlines start at RiserHeight - 2 * ScaleFactor, the underside of the solid
            // treads. With RiserHeight 18 this gives tread 0 at 16, a vertical line from 16 to 34
            // at its end, then tread 1 at 34, tracing the same steps as the flat treads and
            // risers.
            double treadHeight = stair2D.StairData.RiserHeight - 2.0 * ScaleFactor;

            // add the Z axis and the rise to it
            for (int i = 0; i < BaseIntegralSegments.Count; i++)
            {
                Curve BaseElevTreadCurve = BaseIntegralSegments[i].DuplicateCurve();
                Curve OffsetElevTreadCurve = OffsetIntegralSegments[i].DuplicateCurve();

                BaseElevTreadCurve.Translate(Vector3d.ZAxis * treadHeight);
                OffsetElevTreadCurve.Translate(Vector3d.ZAxis * treadHeight);

                Curve BaseRiserLine = new Line(BaseElevTreadCurve.PointAtEnd, BaseElevTreadCurve.PointAtEnd + (Vector3d.ZAxis * riserIncrement)).ToNurbsCurve();
                Curve OffsetRiserLine = new Line(OffsetElevTreadCurve.PointAtEnd, OffsetElevTreadCurve.PointAtEnd + (Vector3d.ZAxis * riserIncrement)).ToNurbsCurve();

                treadHeight += riserIncrement;

                BaseTopCurves.Add(BaseElevTreadCurve);
                // No riser line is added after the last tread, so each outline ends flat on the
                // top step.
                if (i != BaseIntegralSegments.Count - 1)
                {
                    BaseTopCurves.Add(BaseRiserLine);
                }
                OffsetTopCurves.Add(OffsetElevTreadCurve);
                if (i != BaseIntegralSegments.Count - 1)
                {
                    OffsetTopCurves.Add(OffsetRiserLine);
                }
            }

            // Pieces alternate tread, riser, tread in order, and each must start where the
            // previous one ends for the appends to chain.
            PolyCurve BasePolyCurve = new PolyCurve();
            PolyCurve OffsetPolyCurve = new PolyCurve();
            foreach (Curve curve in BaseTopCurves)
            {
                BasePolyCurve.Append(curve);
            }
            foreach (Curve curve in OffsetTopCurves)
            {
                OffsetPolyCurve.Append(curve);
            }

            BaseTopCurve3D = BasePolyCurve;
            OffsetTopCurve3D = OffsetPolyCurve;
        }

        private void GetBottomBrep()
        {
            // The straight loft gives a ruled surface between the two sloped side curves, and only
            // the first loft result is kept.
            List<Curve> bottomCurves = new List<Curve>() { BaseBottomCurve3D, OffsetBottomCurve3D };
            // use loft to blend between the curves
            BottomBrep = Brep.CreateFromLoft(bottomCurves, Point3d.Unset, Point3d.Unset, LoftType.Straight, false)[0];
        }

        private void GetTopBrep()
        {
            // The flat risers (without the first) and the flat treads are joined into the stepped
            // top surface. Only the first joined piece is kept, so any face that fails to join is
            // left out of the solid.
            List<Brep> topBreps = new List<Brep>();
            topBreps.AddRange(FlatRiserBreps);
            topBreps.AddRange(FlatTreadBreps);

            // Join them into a single brep
            TopBrep = Brep.JoinBreps(topBreps, Tolerance)[0];
        }

        private void GetSideBreps()
        {
            // The side walls are lofted 100 units (scaled) upward and then trimmed by TopBrep.
            BaseSideBrep = GetSingleSideBrep(BaseBottomCurve3D, 100.0 * ScaleFactor);
            OffsetSideBrep = GetSingleSideBrep(OffsetBottomCurve3D, 100.0 * ScaleFactor);
        }

        private Brep GetSingleSideBrep(Curve sideCurve, double extrusionDist)
        {
            // The wall is a straight loft between the side curve and a copy raised by
            // extrusionDist, which gives a surface that TopBrep can cut across.
            Curve upperCurve = sideCurve.DuplicateCurve();
            upperCurve.Translate(Vector3d.ZAxis * extrusionDist);

            List<Curve> crvs = new List<Curve>() { sideCurve, upperCurve };

            Brep sideBrep = Brep.CreateFromLoft(crvs, Point3d.Unset, Point3d.Unset, LoftType.Straight, false)[0];
            sideBrep.Faces.SplitKinkyFaces(Tolerance);

            // note the multi tolerance function, some shapes require an increased tolerance
            // here, when the boundary of the sidebrep is exactly the same location as the 
            // boundry of the topbrep
            Brep[] splitBrep;
            if (IsCurved)
            {
                splitBrep = Utils_Brep.Split_Normal_MultiTolerance(sideBrep, TopBrep, Tolerance * 10);
            }
            else
            {
                splitBrep = Utils_Brep.Split_Normal_MultiTolerance(sideBrep, TopBrep, Tolerance);
            }

            // create the split brep
            Brep result = sideBrep;

            // get the closest brep to the sidecurve start pt
            if (splitBrep.Any())
            {
                // The side curve's start lies on the wall's lower edge, so the nearest split piece
                // is taken as the wall below the top surface. If the split returns nothing, the
                // whole uncut wall is kept.
                result = Utils_Brep.ClosestBrep(splitBrep, sideCurve.PointAtStart);
            }

            // Receives the uncut wall, not the trimmed result.
            TestBreps.Add(sideBrep);

            return result;
        }

        private void GetStairBreps()
        {
            // join the top, bottom, and side breps into one brep
            List<Brep> stairBreps = new List<Brep>();
            stairBreps.Add(TopBrep);
            stairBreps.Add(BottomBrep);
            stairBreps.Add(BaseSideBrep);
            stairBreps.Add(OffsetSideBrep);

            // Only the first piece of the join is kept, so any part that does not meet the others
            // within Tolerance is dropped from StairBrep.
            Brep stairBrep = Brep.JoinBreps(stairBreps, Tolerance)[0];

            // the brep needs the cracks to be closed
            // we raise the tolerance in case there is a small gap
            Brep cappedBrep = stairBrep.CapPlanarHoles(Tolerance * 10);
            // CapPlanarHoles can return null, and in that case the uncapped join is kept.
            if (cappedBrep != null)
            {
                stairBrep = cappedBrep;
            }

            // An inward-facing solid is flipped so its normals point outward; open breps are left
            // as they are.
            if (stairBrep.IsSolid && stairBrep.SolidOrientation == BrepSolidOrientation.Inward)
            {
                stairBrep.Flip();
            }

            // return the final brep
            StairBrep = stairBrep;
        }

        /// <summary>
        /// Geometry is deep-copied so transforming the copy leaves this instance unchanged. The
        /// bake/preview lists are rebuilt on the copy, as Read does.
        /// </summary>
        public Stairs3D Duplicate()
        {
            // Preview meshes and TestBreps are not copied, so the copy builds its meshes the first
            // time it is drawn.
            var copy = new Stairs3D
            {
                BaseBottomCurve3D = BaseBottomCurve3D.DuplicateCurve(),
                OffsetBottomCurve3D = OffsetBottomCurve3D.DuplicateCurve(),
                BaseTopCurve3D = BaseTopCurve3D.DuplicateCurve(),
                OffsetTopCurve3D = OffsetTopCurve3D.DuplicateCurve(),

                TreadBreps = TreadBreps.Select(x => x.DuplicateBrep()).ToList(),
                RiserBreps = RiserBreps.Select(x => x.DuplicateBrep()).ToList(),

                FlatTreadBreps = FlatTreadBreps.Select(x => x.DuplicateBrep()).ToList(),
                FlatRiserBreps = FlatRiserBreps.Select(x => x.DuplicateBrep()).ToList(),

                BaseSideBrep = BaseSideBrep.DuplicateBrep(),
                OffsetSideBrep = OffsetSideBrep.DuplicateBrep(),
                BottomBrep = BottomBrep.DuplicateBrep(),
                TopBrep = TopBrep.DuplicateBrep(),
                StairBrep = StairBrep.DuplicateBrep(),

                Tolerance = Tolerance,
                ScaleFactor = ScaleFactor,
                IsCurved = IsCurved,
            };
            copy.Populate_AllStairBreps();
            return copy;
        }

        public void Transform(Transform xform)
        {
            // Every stored curve and brep is moved in place. The bake and preview lists follow
            // because they hold StairBrep itself, while the cached preview meshes are left as they
            // are.
            BaseBottomCurve3D.Transform(xform);
            OffsetBottomCurve3D.Transform(xform);
            BaseTopCurve3D.Transform(xform);
            OffsetTopCurve3D.Transform(xform);

            TreadBreps.ForEach(x => x.Transform(xform));
            RiserBreps.ForEach(x => x.Transform(xform));

            FlatTreadBreps.ForEach(x => x.Transform(xform));
            FlatRiserBreps.ForEach(x => x.Transform(xform));

            BaseSideBrep.Transform(xform);
            OffsetSideBrep.Transform(xform);
            BottomBrep.Transform(xform);
            TopBrep.Transform(xform);
            StairBrep.Transform(xform);
        }

        public BoundingBox GetBoundingBox(bool isAccurate)
        {
            // Falls back to Unset when no solid has been built or read.
            if (StairBrep != null)
            {
                return StairBrep.GetBoundingBox(isAccurate);
            }
            else
                return BoundingBox.Unset;
        }

        public BoundingBox GetBoundingBox(Transform xform)
        {
            // As in the other overload, only StairBrep's box is used.
            return StairBrep.GetBoundingBox(xform);
        }

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes attr, out Guid obj_guid)
        {
            // obj_guid is always the empty Guid, even when breps are added, and true is returned
            // whatever AddBrep does.
            obj_guid = new Guid();
            List<Brep> allStairBreps = AllStairBreps_forBake;
            // Null attributes add each brep with the document defaults; otherwise every brep gets
            // the same attributes.
            if (attr == null)
            {
                foreach (Brep b in allStairBreps)
                {
                    doc.Objects.AddBrep(b);
                }
            }
            else
            {
                foreach (Brep b in allStairBreps)
                {
                    doc.Objects.AddBrep(b, attr);
                }
            }

            return true;
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            if (StairBrep == null)
            {
                return;
            }

            // Meshes missing after a copy or a read are built here; all are drawn in the preview
            // material.
            GetPreviewMeshes();
            args.Pipeline.DrawMeshShaded(PreviewMesh_Stairs, args.Material);

            // Risers and then treads are drawn over the solid using the same preview material.
            foreach (var mesh in PreviewMesh_Risers)
            {
                args.Pipeline.DrawMeshShaded(mesh, args.Material);
            }

            foreach (var mesh in PreviewMesh_Treads)
            {
                args.Pipeline.DrawMeshShaded(mesh, args.Material);
            }
        }
        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (StairBrep == null)
            {
                return;
            }

            // Wires are the brep edges, read again on every redraw, and the solid, tread and riser
            // edges all use the one preview colour.
            Curve[] wireCurves = StairBrep.Edges.ToArray();

            foreach (Curve crv in wireCurves)
            {
                args.Pipeline.DrawCurve(crv, args.Color);
            }

            foreach (Brep b in TreadBreps)
            {
                wireCurves = b.Edges.ToArray();

                foreach (Curve crv in wireCurves)
                {
                    args.Pipeline.DrawCurve(crv, args.Color);
                }
            }

            foreach (Brep b in RiserBreps)
            {
                wireCurves = b.Edges.ToArray();

                foreach (Curve crv in wireCurves)
                {
                    args.Pipeline.DrawCurve(crv, args.Color);
                }
            }
        }

        public Mesh[] GetPreviewMeshes(MeshingParameters meshingParameters)
        {
            if (meshingParameters == null)
            {
                // Null parameters fall back to Rhino's default meshing settings.
                meshingParameters = MeshingParameters.Default;
            }

            // Only caches that were null are built, and only those meshes go into the result, so
            // the array is empty when all three are already cached.
            List<Mesh> meshes = new List<Mesh>();

            if (PreviewMesh_Stairs == null)
            {
                PreviewMesh_Stairs = Utils_Mesh.MeshFromBrep(StairBrep, meshingParameters);
                meshes.Add(PreviewMesh_Stairs);
            }

            if (PreviewMesh_Treads == null)
            {
                PreviewMesh_Treads = Utils_Mesh.MeshFromBrep(TreadBreps, meshingParameters);
                meshes.AddRange(PreviewMesh_Treads);
            }

            if (PreviewMesh_Risers == null)
            {
                PreviewMesh_Risers = Utils_Mesh.MeshFromBrep(RiserBreps, meshingParameters);
                meshes.AddRange(PreviewMesh_Risers);
            }

            return meshes.ToArray();
        }

        public Mesh[] GetPreviewMeshes()
        {
            // Drawing calls this each frame; it does work only when caches are null, as on a copy,
            // a read instance or after DestroyPreviewMeshes.
            return GetPreviewMeshes(null);
        }

        public void DestroyPreviewMeshes()
        {
            // The fields are nulled after the meshes are destroyed, so the next GetPreviewMeshes
            // builds them again.
            Utils_Mesh.DestroyMesh(PreviewMesh_Stairs);
            Utils_Mesh.DestroyMesh(PreviewMesh_Treads);
            Utils_Mesh.DestroyMesh(PreviewMesh_Risers);
            PreviewMesh_Stairs = null;
            PreviewMesh_Treads = null;
            PreviewMesh_Risers = null;
        }

        public bool Write(GH_IWriter writer)
        {
            // Keys are the field names, which Read uses too. Preview meshes, TestBreps and the
            // bake and preview lists are not written.
            Geometry_Write(BaseBottomCurve3D, writer, nameof(BaseBottomCurve3D));
            Geometry_Write(OffsetBottomCurve3D, writer, nameof(OffsetBottomCurve3D));
            Geometry_Write(BaseTopCurve3D, writer, nameof(BaseTopCurve3D));
            Geometry_Write(OffsetTopCurve3D, writer, nameof(OffsetTopCurve3D));

            RhinoList_Write(TreadBreps, writer, nameof(TreadBreps));
            RhinoList_Write(RiserBreps, writer, nameof(RiserBreps));

            RhinoList_Write(FlatTreadBreps, writer, nameof(FlatTreadBreps));
            RhinoList_Write(FlatRiserBreps, writer, nameof(FlatRiserBreps));

            Geometry_Write(BaseSideBrep, writer, nameof(BaseSideBrep));
            Geometry_Write(OffsetSideBrep, writer, nameof(OffsetSideBrep));
            Geometry_Write(BottomBrep, writer, nameof(BottomBrep));
            Geometry_Write(TopBrep, writer, nameof(TopBrep));
            Geometry_Write(StairBrep, writer, nameof(StairBrep));

            // The three scalars use fixed string keys that must match those in Read.
            writer.SetBoolean("IsCurved", IsCurved);
            writer.SetDouble("Tolerance", Tolerance);
            writer.SetDouble("ScaleFactor", ScaleFactor);

            return true;
        }

        public bool Read(GH_IReader reader)
        {
            // The out parameters assign the fields directly, so any geometry already on the
            // instance is replaced.
            Geometry_Read(out BaseBottomCurve3D, reader, nameof(BaseBottomCurve3D));
            Geometry_Read(out OffsetBottomCurve3D, reader, nameof(OffsetBottomCurve3D));
            Geometry_Read(out BaseTopCurve3D, reader, nameof(BaseTopCurve3D));
            Geometry_Read(out OffsetTopCurve3D, reader, nameof(OffsetTopCurve3D));

            RhinoList_Read(out TreadBreps, reader, nameof(TreadBreps));
            RhinoList_Read(out RiserBreps, reader, nameof(RiserBreps));

            RhinoList_Read(out FlatTreadBreps, reader, nameof(FlatTreadBreps));
            RhinoList_Read(out FlatRiserBreps, reader, nameof(FlatRiserBreps));

            Geometry_Read(out BaseSideBrep, reader, nameof(BaseSideBrep));
            Geometry_Read(out OffsetSideBrep, reader, nameof(OffsetSideBrep));
            Geometry_Read(out BottomBrep, reader, nameof(BottomBrep));
            Geometry_Read(out TopBrep, reader, nameof(TopBrep));
            Geometry_Read(out StairBrep, reader, nameof(StairBrep));

            IsCurved = reader.GetBoolean("IsCurved");
            Tolerance = reader.GetDouble("Tolerance");
            ScaleFactor = reader.GetDouble("ScaleFactor");

            // Rebuilds the bake and preview lists from the StairBrep just read. Because it
            // appends, reading into an instance whose lists are already filled keeps the earlier
            // entries.
            Populate_AllStairBreps();

            return true;
        }
    }
}
