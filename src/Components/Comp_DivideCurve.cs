/*
 * Divides a curve one segment at a time at a target length and returns both the curve parameters
 * and the matching points. SolveInstance reads the curve, the length and the division options. It
 * passes them, with the active document's absolute tolerance, to Utils_Curve.DivideCurve. It then
 * evaluates each returned parameter on the same input curve, so the two outputs line up index for
 * index.
 */
using MiveMex.Geometry;
using MiveMex.Parameters;

using Grasshopper.Documentation;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

using Rhino;
using Rhino.Geometry;

using System;
using System.Collections.Generic;

namespace MiveMex.Components
{
    public class Comp_DivideCurve : GH_Component
    {
        public Comp_DivideCurve() : base("Divide Curve Segments", "|Divide|", "Divide curve segments individually.",
            "MiveMex", "    Modelling Tools")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Curve to divide each segment seperately.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Division Length", "L", "", GH_ParamAccess.item);
            // This is the same parameter type that the Divide Curve Options component outputs, so
            // that component can feed this input directly.
            pManager.AddParameter(new Param_DivideOpts(), "Curve Division Options", "O",
                "Curve division options for situations like when the segments can't be divided equally with the given distance etc.",
                GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Params", "t", "Parameters on Curve", GH_ParamAccess.list);
            pManager.AddPointParameter("Points", "Pt", "Points on Curve", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve inputCrv = null;
            double divLen = double.NaN;
            Options_Divide divOpts = new Options_Divide();

            DA.GetData(0, ref inputCrv);
            DA.GetData(1, ref divLen);
            DA.GetData(2, ref divOpts);

            // Tolerance is read from the active Rhino document, so the division follows that
            // document's model tolerance setting.
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            List<double> dividedParams = Utils_Curve.DivideCurve(inputCrv, divLen, divOpts, tol);
            List<Point3d> points = new List<Point3d>();
            foreach (double param in dividedParams)
            {
                // Points are evaluated on inputCrv, the same curve that was divided, so each point
                // sits at the parameter with the same index in dividedParams.
                points.Add(inputCrv.PointAt(param));
            }

            DA.SetDataList(0, dividedParams);
            DA.SetDataList(1, points);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.curveDivide11_anti;
        public override Guid ComponentGuid => new Guid("27c11882-d43f-42e0-b9c4-b13e3f5599a5");
    }
}
