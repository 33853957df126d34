/*
 * Places copies of material breps where a ray meets other breps. The ray from the point along the
 * vector is stretched through the bounding box of all input breps. Only source and target breps
 * that the stretched line actually hits are kept. For each hit target, a placement plane is found
 * on it and a matching plane on each hit source, and a plane-to-plane transform moves source
 * copies from one to the other. The outputs also list each plane pair used and a line between
 * their origins.
 */
using Grasshopper.Kernel;
using Rhino.Geometry.Intersect;
using Rhino.Geometry;
using System;
using System.Linq;
using System.Collections.Generic;
using MiveMex.Architecture;
using MiveMex.Parameters;
using MiveMex.Geometry;

namespace MiveMex.Components
{
    /// <summary>
    /// Component for placing material breps to plane intersections of other material breps.
    /// </summary>
    public class Comp_PlaceOnBrepVector : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the Comp_PlaceOnBrepVector class.
        /// </summary>
        public Comp_PlaceOnBrepVector()
          : base("Place on Breps with Vector", "PlaceVect", "Place breps on the plane at a Line | Brep intersection point.", "MiveMex", "   Placement Tools")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;
        public override Guid ComponentGuid => new Guid("a2a18f4f-c961-4464-9460-bb603539da3e");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.placeOnBreps_Vect_0;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialBrep(), "Breps to Place (From)", "Fr", "Breps to place onto the other brep/breps.", GH_ParamAccess.list);
            pManager.AddBrepParameter("Breps for Placement (To)", "To", "Breps to place on.", GH_ParamAccess.list);
            pManager.AddPointParameter("Points for Ray", "P", "Anchor points for rays.", GH_ParamAccess.item);
            pManager.AddVectorParameter("Vectors for Ray", "V", "Direction vectors for rays.", GH_ParamAccess.item);
            // Chooses between two modes: moving each hit source brep by its own transform, or
            // moving the whole source list together by one transform per target.
            pManager.AddBooleanParameter("Place Only From Intersecting Breps", "F?", "If true, then only the breps (from the \"Breps to Place\" parameter) that are intersecting with a brep in the \"Breps for Placement\" parameter will be placed.", GH_ParamAccess.item, true);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialBrep(), "Placed Breps", "B", "", GH_ParamAccess.list);
            pManager.AddCurveParameter("Intersection Line", "L", "", GH_ParamAccess.item);
            pManager.AddPlaneParameter("From Planes", "FP", "", GH_ParamAccess.list);
            pManager.AddPlaneParameter("To Planes", "TP", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // 1. DECLARE VARIABLES AND OUTPUT
            var fromBreps = new List<MaterialBrep>();
            var toBreps = new List<Brep>();
            Point3d point = Point3d.Unset;
            Vector3d vect = Vector3d.Unset;
            bool isOnlyIntersectingFromBreps = true;

            // 2. ACCESS AND VALIDATE INPUT
            DA.GetDataList(0, fromBreps);
            DA.GetDataList(1, toBreps);
            DA.GetData(2, ref point);
            DA.GetData(3, ref vect);
            DA.GetData(4, ref isOnlyIntersectingFromBreps);

            // Extended through the box of all breps below, so the vector's length does not limit
            // which breps it reaches.
            var line = new Line(point, point + vect);
            // The active document's absolute tolerance is used for every intersection and plane
            // search below.
            double tolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            var boundingAll = BoundingBox.Empty;

            foreach (var fromBrep in fromBreps) boundingAll.Union(fromBrep.GetBoundingBox(true));
            foreach (var toBrep in toBreps) boundingAll.Union(toBrep.GetBoundingBox(true));

            line.ExtendThroughBox(boundingAll);

            var intersectionLine = line.ToNurbsCurve();
            // 3. EXPRESS THE VARIABLE

            // A. Filter From Breps if they are intersecting with Line Line
            var intersectingFromBreps = new List<MaterialBrep>();

            foreach (var fromB in fromBreps)
            {
                // Only the intersection points decide the filter; the returned flag is ignored.
                Rhino.Geometry.Intersect.Intersection.CurveBrep(intersectionLine, fromB.Brep, tolerance, out Curve[] _, out Point3d[] intPts);

                // A brep touched only along an overlap curve, with no intersection points, is left
                // out of the hit list.
                if (intPts.Any()) intersectingFromBreps.Add(fromB);
            }

            // B. Filter To Breps if they are intersecting with Line Line
            var intersectingToBreps = new List<Brep>();

            foreach (var toB in toBreps)
            {
                Rhino.Geometry.Intersect.Intersection.CurveBrep(intersectionLine, toB, tolerance, out Curve[] _, out Point3d[] intPts);

                if (intPts.Any()) intersectingToBreps.Add(toB);
            }


            // C. Place Only Intersecting From Breps to To Breps

            var movedBreps = new List<MaterialBrep>();
            var movingLines = new List<Curve>();
            var fromPlanes = new List<Plane>();
            var toPlanes = new List<Plane>();

            // Outer loop over targets and inner loop over sources, so outputs are grouped by
            // target. If no source was hit, nothing is placed in either mode.
            foreach (var toBrep in intersectingToBreps)
            {
                // World X is the reference direction for the target plane; a target without a
                // plane is skipped.
                bool hasToPlane = Utils_Brep.BrepPlacementPlaneAtIntersection(toBrep, intersectionLine, Vector3d.XAxis, false, out var toPlane, tolerance);

                if (!hasToPlane) continue;

                foreach (var fromB in intersectingFromBreps)
                {
                    // The source plane takes the target plane's X axis as its reference direction.
                    bool hasFromPlane = Utils_Brep.BrepPlacementPlaneAtIntersection(fromB.Brep, intersectionLine, toPlane.XAxis, true, out var fromPlane, tolerance);

                    if (!hasFromPlane) continue;

                    var geoTransform = Transform.PlaneToPlane(fromPlane, toPlane);
                    fromPlanes.Add(fromPlane);
                    toPlanes.Add(toPlane);
                    movingLines.Add(new Line(fromPlane.Origin, toPlane.Origin).ToNurbsCurve());
                    // This branch duplicates every source brep, hit or not, and moves the
                    // duplicates by the transform of the first hit source that yields a plane. The
                    // break then gives each target one plane pair. Example: 4 sources, 3 of them
                    // hit, and 2 targets give 8 breps and 2 plane pairs here, against 6 breps and
                    // 6 plane pairs in the other mode.
                    if (!isOnlyIntersectingFromBreps)
                    {
                        var FromAllBrepsDup = new List<MaterialBrep>();
                        fromBreps.ForEach(x => FromAllBrepsDup.Add(x.Duplicate()));
                        foreach (var fromBDup in FromAllBrepsDup)
                        {
                            fromBDup.Transform(geoTransform);
                        }
                        movedBreps.AddRange(FromAllBrepsDup);
                        break;
                    }
                    else
                    {
                        // Each hit source moves by its own transform, so sources hit at different
                        // spots all end on the same target plane.
                        var movedGeo = fromB.Duplicate();
                        movedGeo.Transform(geoTransform);
                        movedBreps.Add(movedGeo);
                    }
                   
                }
            }
            // 4. SET THE OUTPUT
            DA.SetDataList(0, movedBreps);
            DA.SetDataList(1, movingLines);
            DA.SetDataList(2, fromPlanes);
            DA.SetDataList(3, toPlanes);
        }     
    }
}
