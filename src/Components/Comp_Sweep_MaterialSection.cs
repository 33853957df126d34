/*
 * Sweeps a material section profile along each of several rail curves and collects all resulting
 * material breps into one list. The required rails and profile are checked first, with a warning
 * for each one missing. The optional up vector falls back to world Z, and an optional plane
 * replaces the profile section's own plane before sweeping. Each rail goes through
 * Utils_Curve.CorrectRailCurve and then Sweep_CustomSegmented, whose returned collection is
 * appended to the output.
 */
using Grasshopper.Kernel.Geometry;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using MiveMex.Architecture;
using Brep = Rhino.Geometry.Brep;
using MiveMex.Parameters;
using Grasshopper.Kernel.Types;
using MiveMex.Geometry;
using System.Drawing;
using Grasshopper.Kernel.Special;
using Rhino.Render;

namespace MiveMex.Components
{
    public class Comp_Sweep_MaterialSection : GH_Component
    {
        public Comp_Sweep_MaterialSection()
            : base("Profile Orient-Sweep", "|Sweep|",
                  "Orient and sweep a material section object or profiles along rail curves",
                  "MiveMex", "    Modelling Tools")
        { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Rail Curve", "R", "Rail curve for the sweep operation", GH_ParamAccess.list);
            pManager.AddParameter(new Param_MaterialSection(), "Profile Curve", "C", "Profile data for sweep operation. Can be material Section, " +
                "material profile or a closed planar curve.", GH_ParamAccess.item);
            pManager.AddVectorParameter("Rail Curve Upward Vector", "V", "Vector which indicates the upward direction of the rail curve. Default is " +
                "Z axis.", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Profile Plane", "Pl", "Plane of profile curve to be used during orient operation." +
                "Default is Y axis.", GH_ParamAccess.item);

            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialBrep(), "Material Brep", "MB", "Material Brep object", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> railCurves = new List<Curve>();
            // This default instance is replaced by GetData when the profile input holds data.
            MaterialSection profileSection = new MaterialSection();
            Vector3d upVector = Vector3d.Unset;
            Plane profilePlane_input = Plane.Unset;

            bool hasRailCurves = DA.GetDataList(0, railCurves);
            bool profileOk = DA.GetData(1, ref profileSection);
            bool hasUpVector = DA.GetData(2, ref upVector);
            bool hasPlane = DA.GetData(3, ref profilePlane_input);

            bool shouldCont = true;
            // Both checks below run on their own, so if both inputs are missing two warnings
            // appear before the early return.
            if (!hasRailCurves || !profileOk)
            {
                shouldCont = false;
            }

            if (!hasRailCurves)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Rail Curve parameter is empty or not valid.");
            }

            if (!profileOk)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Profile parameter is empty or not valid.");
            }

            if (shouldCont == false) return;

            // PREPARE VALUES
            if (!hasUpVector)
            {
                // World Z becomes the default up direction for orienting the profile along each
                // rail.
                upVector = Vector3d.ZAxis;
            }

            if (hasPlane)
            {
                // Sets Plane on the profile instance read from input, so the override applies to
                // every rail in this solve.
                profileSection.Plane = profilePlane_input;
            }

            double modelTol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            double scaleFactor = DocSettings.UnitScaleFactorFromUnitSystem(RhinoDoc.ActiveDoc.ModelUnitSystem);

            // CREATE THE SWEEP-BREPS
            List<MaterialBrep> mBrepsOut = new List<MaterialBrep>();
            // The output is flat: breps from rail 0 come first, then rail 1, and so on, with no
            // grouping per rail.
            for (int n = 0; n < railCurves.Count; n++)
            {
                // The sweep receives the corrected curve, not the raw input.
                Curve railCurve = Utils_Curve.CorrectRailCurve(railCurves[n]);

                mBrepsOut.AddRange(Utils_Brep.Sweep_CustomSegmented(railCurve, upVector, profileSection, scaleFactor, modelTol));
            }
            DA.SetDataList(0, mBrepsOut);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.sweep0_anti;
        public override Guid ComponentGuid => new Guid("b6f95db2-8861-4930-9a1c-66ac3a5a6534");

    }
}
