/*
 * Cuts a plan drawing. The breps are sliced with a horizontal plane at the given point, the cut
 * curves of the joined set become planar wall breps and the areas enclosed by them, and the
 * results are moved from the cutting plane onto the drawing plane. Both brep inputs go through the
 * same cutting call, but only the joined set feeds the wall and area steps, while the unjoined set
 * goes straight to output after orientation. One orientation transform is built and applied to
 * each list before it is set.
 */
using static MiveMex.Architecture.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using MiveMex.Parameters;
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using Rhino.UI;

namespace MiveMex.Components
{
    public class Comp_Plan : GH_Component
    {
        public Comp_Plan()
          : base("Plan Drawing", "|Plan|",
              "Get horizontal cutting lines of multiple breps. " +
              "(In this version, the Plan Component only gives the intersection parts of the geometry provided. " +
              "Doesn't get objects that are below the intersection plane.)",
              "MiveMex", "  Drawing Tools")
        {
        }

        public override GH_Exposure Exposure =>  GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Breps to Join", "B2J", "Breps that are seperate but should actually be joined together in the drawings. " +
                "(Such as some of the walls etc.)", GH_ParamAccess.list);
            pManager.AddBrepParameter("Unjoined Breps", "BXJ", "Breps that are seperate and should remain seperate in the drawings as well. " +
                "(Such as windows and doors etc.)", GH_ParamAccess.list);
            pManager.AddPointParameter("Cutting Plane Location Point", "Pt", "The cutting plane location point.", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Drawing Location Plane", "Pl", "Location of the drawing. This input is a plane. " +
                "But if you will place the drawing on the XY-Plane, you can pass in a point.", GH_ParamAccess.item);
            // Both brep inputs are optional, but SolveInstance stops with an error when neither
            // has data.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Joined Brep Curves", "JC", "Joined brep curves oriented to the plane.", GH_ParamAccess.list);
            pManager.AddCurveParameter("Seperate Curves", "SC", "Seperate brep curves oriented to the plane.", GH_ParamAccess.list);
            pManager.AddBrepParameter("Joined Breps (Walls?)", "W", "Wall breps oriented to the plane.", GH_ParamAccess.list);
            pManager.AddBrepParameter("Area Breps (Rooms?)", "A", "Area breps oriented to the plane.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Point3d planCutLocation = Point3d.Origin;
            // drawingPlane starts as Plane.Unset, and input 3 is not optional, so the orientation
            // transform relies on a plane actually being supplied.
            Plane drawingPlane = Plane.Unset;

            GH_Structure<GH_Brep> brepTreeToJoin;
            // Brep inputs are read as trees and flattened to plain lists, so any branch structure
            // is dropped.
            bool hasJoinInput = DA.GetDataTree(0, out brepTreeToJoin);
            GH_Structure<GH_Brep> brepTreeToXJoin;
            bool hasXJoinInput = DA.GetDataTree(1, out brepTreeToXJoin);
            DA.GetData(2, ref planCutLocation);
            DA.GetData(3, ref drawingPlane);

            List<Brep> brepsToJoin = Param_DataStructure.ValueListFromStructure<Brep>(brepTreeToJoin);
            List<Brep> brepsToXJoin = Param_DataStructure.ValueListFromStructure<Brep>(brepTreeToXJoin);

            // The non-short-circuit & evaluates both flags; the solution stops only when both
            // reads report no data.
            if(!hasJoinInput & !hasXJoinInput)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Plug in at least some breps.");
                return;
            }
            
            // The cutting plane is horizontal through the given point, with the world Z axis as
            // its normal.
            Plane planCutPlane = new Plane(planCutLocation, Vector3d.ZAxis);
            // PlaneToPlane maps the cutting plane's frame onto the drawing plane, so the cut point
            // itself lands on the drawing plane's origin and the cut height drops to the drawing
            // plane.
            Transform orientDwg = Transform.PlaneToPlane(planCutPlane, drawingPlane);
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            List<Curve> joinedBrepCurvesCut = MiveMex.Architecture.Drawing.Plan.CutBrepsPlane_JoinedCurves(
                brepsToJoin, planCutPlane, tol);
            List<Curve> seperateBrepCurvesCut = MiveMex.Architecture.Drawing.Plan.CutBrepsPlane_JoinedCurves(
                brepsToXJoin, planCutPlane, tol);

            // Walls come only from the joined set's cut curves; AreaBreps then works from those
            // walls and also hands back the curves sent to output 0.
            List<Brep> wallBreps = MiveMex.Architecture.Drawing.Plan.JoinedPlanarBreps(joinedBrepCurvesCut, tol);
            List<Brep> areaBreps = MiveMex.Architecture.Drawing.Plan.AreaBreps(wallBreps, out List<Curve> joinAreaCurves, tol); // Also joins the areas inside the walls

            // joinedBrepCurvesCut stays in model space; only the lists that reach the outputs are
            // oriented.
            seperateBrepCurvesCut.ForEach(x => x.Transform(orientDwg));
            joinAreaCurves.ForEach(x => x.Transform(orientDwg));
            wallBreps.ForEach(x => x.Transform(orientDwg));
            areaBreps.ForEach(x => x.Transform(orientDwg));

            // Since areabreps return infinite quantity for multiple seperate areas in grasshopper, do a comparison below for the quantity.
            areaBreps.Sort( (x,y) => x.GetArea().CompareTo(y.GetArea()) );
            // Sorting is ascending by area, so the removed last item is the largest: areas 4, 10
            // and 250 leave 4 and 10. The count check keeps an empty list from throwing.
            if (areaBreps.Count > 0)
                areaBreps.RemoveAt(areaBreps.Count - 1);


            DA.SetDataList(0, joinAreaCurves);
            DA.SetDataList(1, seperateBrepCurvesCut);
            DA.SetDataList(2, wallBreps);
            DA.SetDataList(3, areaBreps);
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources._plan_001;
        public override Guid ComponentGuid => new Guid("{f242340a-81e0-4c18-9afa-4f311a7a92f1}");
    }
}
