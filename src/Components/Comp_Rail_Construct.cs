/*
 * Models railings along one or more rail curves. Balusters are placed by dividing each curve and
 * copying the baluster object to each division parameter, and each curve is swept with the profile
 * section to form the rails. Inputs are read by parameter name rather than index. The baluster
 * object's plane is the reference frame every copy is oriented from, so a missing plane ends the
 * solution before any geometry is made. Both outputs are flat lists covering all rail curves in
 * input order.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using MiveMex.Architecture;
using MiveMex.Geometry;
using MiveMex.Parameters;
using Rhino;

namespace MiveMex.Components
{
    public class Comp_Rail_Construct : GH_Component
    {
        public Comp_Rail_Construct()
          : base("Model Railings", "|Railing|",
              "Model railings from path curve and baluster object.",
              "MiveMex", "      Architectural Elements")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Rail Curve", "C", "Rail Curve. Can be multiple curves.", GH_ParamAccess.list);
            pManager.AddVectorParameter("Railing Upwards Vector", "V", "Upwards vector of the railings for orientation operation.", GH_ParamAccess.item);
            pManager.AddParameter(new Param_MaterialSection(), "Profile Curves", "P", "Profile curves to sweep along the rail curve. " +
                "Material Section or material profile with a reference plane would be the best option. " +
                "If you will pass in a plane, this plane will be used instead of the plane data inside the .If a Material Profile or closed planar curve or a material section without a plane is passed in, you need to pass in a plane to the profile plane parameter.", GH_ParamAccess.item);
            pManager.AddParameter(new Param_MaterialObject(), "Baluster Objects", "MO", "Material Object to copy along the path curve. " +
                "Material Object with a reference plane would be the best option. " +
                "If you will pass in a plane, this plane will be used instead of the plane data inside the material object." +
                "If a Material Brep or an ordinary brep or a material object without a plane is passed in, you need to pass in a plane to the baluster plane parameter.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Distance", "D", "Distance to divide the rail curve with.", GH_ParamAccess.item);
            pManager.AddParameter(new Param_DivideOpts(), "Divide Curve Options", "O", "Distance to copy baluster breps.", GH_ParamAccess.item);
            // Without divide options the curve is divided with RhinoCommon's DivideByLength
            // instead of the plug-in's own divide routine.
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialBrep(), "Railing Breps", "RB", "Railing Breps.", GH_ParamAccess.list);
            pManager.AddParameter(new Param_MaterialBrep(), "Baluster Breps", "BB", "Baluster Breps.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var railCurves = new List<Curve> ();
            var railUpVec = Vector3d.ZAxis;
            var profileSection = new MaterialSection();
            var balusterObject = new MaterialObject();
            // Distance starts as NaN and is only replaced through the required Distance input.
            double distToDividePoints = double.NaN;
            var divOpts = new Geometry.Options_Divide();

            DA.GetDataList("Rail Curve", railCurves);
            DA.GetData("Railing Upwards Vector", ref railUpVec);
            DA.GetData("Profile Curves", ref profileSection);
            DA.GetData("Baluster Objects", ref balusterObject);
            DA.GetData("Distance", ref distToDividePoints);
            // The return value of this optional read decides which division path is taken for
            // every curve.
            bool hasDivOpts = DA.GetData("Divide Curve Options", ref divOpts);

            // Check all inputs
            if (balusterObject.Plane == Plane.Unset)
            {
                // Only the baluster plane is checked here; without it there is no reference frame
                // to orient the copies from.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The material object plugged in should have a plane data inside. If you have directly plugged in a material brep or a normal brep, you should first construct a material object instead.");
                return;
            }

            // Operation
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            double unitScale = DocSettings.UnitScaleFactorFromUnitSystem(RhinoDoc.ActiveDoc.ModelUnitSystem);
            // Model baluster breps
            List<MaterialBrep> balusterBreps = new List<MaterialBrep>();
            foreach (Curve crv in railCurves)
            {
                List<double> ts = new List<double>();
                // Both branches yield curve parameters, not points, which the orient step then
                // consumes; the true flag of DivideByLength asks for the curve ends to be
                // included.
                if (hasDivOpts)
                {
                    ts = Utils_Curve.DivideCurve(crv, distToDividePoints, divOpts, tol);
                }
                else
                {
                    // DivideByLength returns null when the curve cannot be divided, for example
                    // when it is shorter than the distance; such a curve gets no balusters.
                    ts = crv.DivideByLength(distToDividePoints, true)?.ToList() ?? ts;
                }

                foreach (double tp in ts)
                {
                    // One transform per division parameter is built from the curve, the up vector
                    // and the baluster plane, and shared by all breps of the object.
                    Transform orient = Utils_Curve.GetOrientTransform_AtParam(crv, railUpVec, tp, balusterObject.Plane);

                    // The transform goes onto a Duplicate rather than onto matBrep, so one
                    // object's breps serve every point: 5 parameters and 2 breps give 10 baluster
                    // breps.
                    foreach (MaterialBrep matBrep in balusterObject.MBreps)
                    {
                        MaterialBrep dupMBrep = matBrep.Duplicate();
                        dupMBrep.Brep.Transform(orient);
                        balusterBreps.Add(dupMBrep);
                    }
                }
            }

            // Model sweeped rail breps
            List<MaterialBrep> railBreps = new List<MaterialBrep>(); // Add below
            // Each rail curve is swept with the same profile section and up vector, and its breps
            // are appended in curve order.
            foreach (Curve crv in railCurves)
            {
                Transform profileOr1 = Utils_Curve.GetOrientTransform_AtParam(crv, railUpVec, crv.Domain[0], balusterObject.Plane);
                railBreps.AddRange(Utils_Brep.Sweep_CustomSegmented(crv, railUpVec, profileSection, unitScale, tol));
            }
            
            // Rails go to output 0 and balusters to output 1, each as one flat list.
            DA.SetDataList(0, railBreps);
            DA.SetDataList(1, balusterBreps);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.railings1;
        public override Guid ComponentGuid => new Guid("{3b9bb7b6-c34f-45bd-8ffe-aedc5ffe816c}");
    }
}
