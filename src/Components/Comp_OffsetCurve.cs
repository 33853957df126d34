/*
 * Offsets each curve in a list by one distance, using shared offset options, and returns the
 * results in the same order. SolveInstance reads the curves, the distance and the optional
 * options, and takes the active document's absolute tolerance. It then calls
 * Utils_Curve.OffsetCurve.Offset once per curve with options.Value.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;
using MiveMex.GH_Custom;
using MiveMex.Parameters;
using MiveMex.Geometry;

namespace MiveMex.Components
{
    public class Comp_OffsetCurve : GH_Component
    {
        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources._curveOffset_002;
        public override Guid ComponentGuid => new Guid("0d420924-b424-462c-9bf9-4f773794d075");

        public Comp_OffsetCurve() : base("Offset Curve", "Offset", "Custom component for offseting curves", "MiveMex", "    Modelling Tools")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter(
                "Curve", "C",
                "Curve to offset.",
                GH_ParamAccess.list);
            pManager.AddNumberParameter(
                "Distance", "D",
                "Offset distance. (Only add one number to this parameter.)",
                GH_ParamAccess.item);
            // This is the parameter type that Offset Curve Options outputs, so that component can
            // be wired straight into this input.
            pManager.AddParameter(new Param_OffsetOpts(),
                "Offset Options", "O",
                "Offset options for offset operation. Insert a boolean toggle to quickly change the " +
                "direction of offset.",
                GH_ParamAccess.item);

            // The options input is optional; when it is unconnected, the GH_OffsetOpts created in
            // SolveInstance is used as it is.
            pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter(
                "Curve", "C",
                "Curve to offset.",
                GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> curves = new List<Curve>();
            double dist = double.NaN;
            GH_OffsetOpts options = new GH_OffsetOpts();

            DA.GetDataList(0, curves);
            DA.GetData(1, ref dist);
            DA.GetData(2, ref options);

            // Tolerance comes from the active Rhino document, so offsets follow that document's
            // model tolerance.
            double tol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            List<Curve> offsetCurves = new List<Curve>();
            foreach (var crv in curves)
            {
                // One output curve is added per input curve, so output index i always corresponds
                // to input curve i.
                offsetCurves.Add(Utils_Curve.OffsetCurve.Offset(crv, dist, options.Value, tol));
            }

            DA.SetDataList(0, offsetCurves);
        }
    }
}
