using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using MiveMex.Parameters;
using MiveMex.Architecture;

namespace MiveMex.Components
{
    /// <summary>
    /// Splits a Stairs2D into its curves, points and parameters, one output each.
    /// </summary>
    public class Comp_Stairs2D_Deconstruct : GH_Component
    {

        public Comp_Stairs2D_Deconstruct()
          : base("Staircase 2D Design Deconstruct", "|Stair2D|", "", "MiveMex", "      Architectural Elements")
        {
        }
        public override Guid ComponentGuid => new Guid("ffa54f61-764e-42d8-a5be-8e2b9f22cfaf");
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            //Input structure:
            //-INPUTS
            pManager.AddParameter(new Param_Stairs2D(), "Stairs2D", "2D", "Stairs2D to deconstruct.", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            //Output structure:
            //-OUTPUTS
            pManager.AddCurveParameter("Middle Curve", "MC", "", GH_ParamAccess.item);
            pManager.AddCurveParameter("Offset Curve", "OC", "", GH_ParamAccess.item);
            pManager.AddCurveParameter("Riser Curves", "RCs", "", GH_ParamAccess.list);
            pManager.AddCurveParameter("Step Curves", "SCs", "", GH_ParamAccess.list);
            pManager.AddPointParameter("Base Curve Pts", "BPts", "", GH_ParamAccess.list);
            pManager.AddPointParameter("Middle Curve Pts", "MPts", "", GH_ParamAccess.list);
            pManager.AddPointParameter("Offset Curve Pts", "OPts", "", GH_ParamAccess.list);
            pManager.AddNumberParameter("Base Point Params", "BPas", "", GH_ParamAccess.list);
            pManager.AddNumberParameter("Middle Point Params", "MPas", "", GH_ParamAccess.list);
            pManager.AddNumberParameter("Offset Point Params", "OPas", "", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Declare placeholder variables and assign initial invalid data.
            // This way, if the input parameters fail to supply valid data, we know when to abort.
            Stairs2D designed_stair = new Stairs2D();

            // Stops when there is no input, so every output stays empty rather than showing the
            // placeholder's values.
            if (!DA.GetData(0, ref designed_stair))
            {
                return;
            }

            // Solving section
            // Middle curve of the curve is the base curve.
            DA.SetData(0, designed_stair.MiddleCurve);
            // Outputs 4–9 come in parallel Base/Middle/Offset groups of points and then
            // parameters; inserting an output shifts these fixed indices.
            DA.SetData(1, designed_stair.OffsetCurve);
            DA.SetDataList(2, designed_stair.RiserCurves);
            DA.SetDataList(3, designed_stair.StepCurves);
            DA.SetDataList(4, designed_stair.BasePts);
            DA.SetDataList(5, designed_stair.MiddlePts);
            DA.SetDataList(6, designed_stair.OffsetPts);
            DA.SetDataList(7, designed_stair.BaseParams);
            DA.SetDataList(8, designed_stair.MiddleParams);
            DA.SetDataList(9, designed_stair.OffsetParams);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// You can add image files to your project resources and access them like this:
        /// return Resources.IconForThisComponent;
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources._stair2d_deconst_000;
    }
}
