/*
 * Moves material breps from one brep onto another by building a source plane and a target plane
 * and mapping between them. The anchor points Pf and Pt pick the closest source material brep and
 * the closest target brep. The planes come either from the closest face points and their normals,
 * or from where a line through both anchors crosses each brep. One plane-to-plane transform is
 * applied to duplicates, so the inputs are not moved in place. The construction line and both
 * planes are output for checking.
 */
using Grasshopper.Kernel.Geometry;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using MiveMex.Architecture;
using Brep = Rhino.Geometry.Brep;
using System.Linq;
using MiveMex.Parameters;
using Grasshopper.Kernel.Types;
using MiveMex.Geometry;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;

namespace MiveMex.Components
{
    public class Comp_PlaceOnBrepWithPoints : GH_Component
    {
        public Comp_PlaceOnBrepWithPoints()
            : base("Place on Breps with Points", "PlacePoints",
                  "Place breps on the plane at a Line | Brep intersection point.",
                  "MiveMex", "   Placement Tools")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        public override Guid ComponentGuid => new Guid("847c5ad6-5d59-4673-abaa-6a9c4532d6c0");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.placeOnBreps_Pts_1;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialBrep(), "Breps to Place (From)", "Fr", "Breps to place onto the other brep/breps.", GH_ParamAccess.list);
            pManager.AddBrepParameter("Breps for Placement (To)", "To", "Breps to place on.", GH_ParamAccess.list);
            pManager.AddPointParameter("Points Close to Breps to Place (From)", "Pf", "Anchor points for rays.", GH_ParamAccess.item);
            pManager.AddPointParameter("Points Close to Breps to Place on (To)", "Pt", "Anchor points for rays.", GH_ParamAccess.item);
            
            pManager.AddBooleanParameter("Place Only From Intersecting Breps", "F?", "" +
                "If true, then only the breps (from the \"Breps to Place\" parameter) that are intersecting with a brep in the \"Breps for Placement\" parameter will be placed.", 
                GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("To Closest Point on Brep or To Linear Intersection", "C?", "" +
                "Place the breps on the \"To Point\" itself, or place them on the intersection point between the line (made up of \"From Point\" and \"To Point\") and the breps (which the points are closest to). " +
                "Being able to place the breps to the closest points, allow easier placement to back sides of the breps. True for closest points, false for intersection points.",
                GH_ParamAccess.item, true);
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
            List<MaterialBrep> FromBreps = new List<MaterialBrep>();
            List<Brep> ToBreps = new List<Brep>();

            Point3d FromPoint = Point3d.Unset;
            Point3d ToPoint = Point3d.Unset;

            bool placeOnlyFromIntersectingBreps = true;
            // Both flags start true, matching the registered defaults, and keep that value if
            // GetData finds nothing.
            bool shouldPlaceToClosestPoints = true;

            DA.GetDataList(0, FromBreps);
            DA.GetDataList(1, ToBreps);
            DA.GetData(2, ref FromPoint);
            DA.GetData(3, ref ToPoint);
            DA.GetData(4, ref placeOnlyFromIntersectingBreps);
            DA.GetData(5, ref shouldPlaceToClosestPoints);


            // Taken from the active Rhino document; only the intersection branch uses it.
            double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            // Only the brep closest to each anchor point takes part in building the planes, even
            // when many breps are supplied.
            MaterialBrep clFromBrep = Utils_Brep.ClosestMBrep(FromBreps, FromPoint);
            Brep clToBrep = Utils_Brep.ClosestBrep(ToBreps, ToPoint);

            Curve intersectionLine;

            Plane fromPlane;
            Plane toPlane;
            List<MaterialBrep> placedBreps = new List<MaterialBrep>();

            if (shouldPlaceToClosestPoints)
            {
                var fromBrepFace = Utils_Brep.ClosestBrepFace(clFromBrep.Brep, FromPoint);
                var toBrepFace = Utils_Brep.ClosestBrepFace(clToBrep, ToPoint);

                Utils_Brep.FaceNormalAtClosestPoint(fromBrepFace, FromPoint, out Point3d cpFrom, out Vector3d nvFrom);
                Utils_Brep.FaceNormalAtClosestPoint(toBrepFace, ToPoint, out Point3d cpTo, out Vector3d nvTo);
                // The source plane is built on the negated face normal while the target keeps its
                // own normal. With Z along those vectors, the mapped source face points back
                // toward the target face instead of into it. World X is passed as the source
                // reference axis, and the target reuses fromPlane.XAxis so the in-plane rotation
                // carries over.
                fromPlane = Utils_Brep.PlaneWithAxisPlanarWithVector(cpFrom, -nvFrom, Vector3d.XAxis, true);
                toPlane = Utils_Brep.PlaneWithAxisPlanarWithVector(cpTo, nvTo, fromPlane.XAxis, true);

                intersectionLine = new Line(cpFrom, cpTo).ToNurbsCurve();
            }
            else
            {
                // The combined box of both chosen breps bounds the ray. Extending the line through
                // it makes the line long enough to cross both breps, even when the anchors sit
                // outside or between them.
                BoundingBox combinedBBX = BoundingBox.Empty;
                combinedBBX.Union(clFromBrep.GetBoundingBox(true));
                combinedBBX.Union(clToBrep.GetBoundingBox(true));

                Line intLine = new Line(FromPoint, ToPoint);
                intLine.ExtendThroughBox(combinedBBX);
                Curve lineCurve = intLine.ToNurbsCurve();

                // The boolean argument is true for the source and false for the target. The target
                // again takes the source plane's X axis to keep the orientation consistent.
                Utils_Brep.BrepPlacementPlaneAtIntersection(clFromBrep.Brep, lineCurve, Vector3d.XAxis, true, out fromPlane, tolerance);
                Utils_Brep.BrepPlacementPlaneAtIntersection(clToBrep, lineCurve, fromPlane.XAxis, false, out toPlane, tolerance);

                // Joins the two plane origins, which are the points actually used, not the raw
                // anchor points.
                intersectionLine = new Line(fromPlane.Origin, toPlane.Origin).ToNurbsCurve();
            }

            // Example: with fromPlane at origin (0,0,0), toPlane at (5,0,2) and the same axes, the
            // result is a pure translation by (5,0,2).
            Transform trP2P = Transform.PlaneToPlane(fromPlane, toPlane);

            // When the flag is false, every input brep is moved by the transform derived from the
            // closest one, keeping their layout relative to it. When it is true, only the closest
            // brep is placed.
            if (!placeOnlyFromIntersectingBreps)
            {
                List<MaterialBrep> FromAllBrepsDup = new List<MaterialBrep>();
                // Duplicates are transformed, so the input objects are not moved in place.
                FromBreps.ForEach(x => FromAllBrepsDup.Add(x.Duplicate()));
                foreach (var brep in FromAllBrepsDup)
                {
                    brep.Transform(trP2P);
                }

                placedBreps.AddRange(FromAllBrepsDup);
            }
            else
            {
                MaterialBrep onlyBrep = clFromBrep.Duplicate();
                onlyBrep.Transform(trP2P);
                placedBreps.Add(onlyBrep);
            }

            DA.SetDataList(0, placedBreps);
            DA.SetData(1, intersectionLine);
            DA.SetData(2, fromPlane);
            DA.SetData(3, toPlane);
        }
    }
}
