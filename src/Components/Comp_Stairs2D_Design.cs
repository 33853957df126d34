using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using MiveMex.Parameters;
using MiveMex.Architecture;

namespace MiveMex.Components
{
    /// <summary>
    /// Builds one Stairs2D per input curve from a shared height, width and design data.
    /// </summary>
    public class Comp_Stairs2D_Design : GH_Component
    {
        public Comp_Stairs2D_Design()
          : base("Staircase 2D Design", "|Stairs2D|", "Design Staircase from side curve and design data.", "MiveMex", "      Architectural Elements")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            //Input structure:
            //-INPUTS
            //-Side Curve
            pManager.AddCurveParameter("Stair Curves", "C", "", GH_ParamAccess.list);
            //-Stair Height
            pManager.AddNumberParameter("Staircase Height", "H", "These dimensions should be compatible with both the curve provided and the unit system in Rhino document.", GH_ParamAccess.item);
            // Neither height nor width goes through any unit conversion, so both have to be given
            // in the document's units.
            pManager.AddNumberParameter("Staircase Width", "W", "These dimensions should be compatible with both the curve provided and the unit system in Rhino document.", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Stairs2D_DesignData());
            // With no design data connected, the defaults built for the document's unit system are
            // used.
            pManager[3].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Stairs2D(), "Stairs2D", "2D", "Staircase design, with curves and staircase property data.", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Declare placeholder variables and assign initial invalid data.
            var base_curves = new List<Curve>();
            var stair_Height = 0.0;
            var stair_Width = 0.0;
            var stair_Data = new MiveMex.Architecture.Stairs2D_DesignData(Rhino.RhinoDoc.ActiveDoc.ModelUnitSystem);

            DA.GetDataList(0, base_curves);
            DA.GetData(1, ref stair_Height);
            DA.GetData(2, ref stair_Width);
            DA.GetData(3, ref stair_Data);

            //Set stair dimension data
            stair_Data.StairHeight = stair_Height;
            stair_Data.StairWidth = stair_Width;

            //  Solve
            var absTol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            var designed_stairs = new List<Stairs2D>();
            bool unitRelevance_error = false;

            foreach (var curve in base_curves)
            {
                var stair = new Stairs2D(curve, stair_Data, absTol, out var unitRelevant);

                // A stair whose dimensions don't fit the curve and unit is left out instead of
                // output, so the output list can be shorter than the input list.
                if (unitRelevant) { designed_stairs.Add(stair); }

                else if (!unitRelevance_error)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, 
                        "One or more of the stairs couldn't be produced due to incompatible design dimensions. " +
                        "Be sure to check the Rhino unit and make sure that the curve length and the stair properties make sense.");
                    // The flag makes the warning appear once per solve, however many stairs fail.
                    unitRelevance_error = true;
                }
            }

            //  Output
            DA.SetDataList(0, designed_stairs);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// You can add image files to your project resources and access them like this:
        /// return Resources.IconForThisComponent;
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources._stair_2d_003;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid => new Guid("044c1107-c62a-4950-aadd-dfd6ca9de2cd");
    }
}
