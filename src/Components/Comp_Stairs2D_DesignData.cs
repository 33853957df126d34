using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino;
using System;
using MiveMex.GH_Custom;
using MiveMex.Parameters;
using MiveMex.Architecture;

namespace MiveMex.Components
{
    /// <summary>
    /// Collects staircase design rules into a Stairs2D_DesignData; only the values actually
    /// connected override the unit's defaults.
    /// </summary>
    public class Comp_Stairs2D_DesignData : GH_Component
    {
        public Comp_Stairs2D_DesignData()
          : base("Staircase 2D Design Data", "|StairData2D|", "Data necessary for staircase design", "MiveMex", "      Architectural Elements")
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
            // Unit
            pManager.AddTextParameter("Unit", "U", "Unit of dimensions. If a unit is given, and nothing else is passed in, then a default design data is constructed. Default is the Rhino Unit.", GH_ParamAccess.item);
            // Riser Height
            pManager.AddNumberParameter("Max Riser Height", "R", "Maximum allowable riser height for the stairs. Default is 18.", GH_ParamAccess.item);
            // Min Run Depth
            pManager.AddNumberParameter("Min Tread Width", "T", "Minimum required tread width for the stairs. Default is 27.", GH_ParamAccess.item);
            // Shortest Edge Length
            pManager.AddNumberParameter("Shortest Tread Edge Length", "S", "Minimum allowable tread width at the edges of each tread. Default is 10.", GH_ParamAccess.item);
            //Formula values
            pManager.AddNumberParameter("Formula Lower Limit", "L", "Change the lower limit of the function: \"2a + b\". Default is 60.", GH_ParamAccess.item);
            // The Unit input also uses the nickname "U"; the inputs are read by full name below,
            // so the shared nickname does not clash when reading.
            pManager.AddNumberParameter("Formula Upper Limit", "U", "Change the upper limit of the function: \"2a + b\". Default is 64.", GH_ParamAccess.item);
            //Ignore Formula option
            pManager.AddBooleanParameter("Ignore Formula", "F", "If \"2a + b\" formula should be ignored. Default is false.", GH_ParamAccess.item);
            //Offset Options
            pManager.AddParameter(new Param_OffsetOpts(), "Offset Options", "O", 
                "Options for offseting the base curve for staircase design. Chamfer is not executed as a default. " +
                "There are options for indicating whether or not to trim the curve ends when necessary and change the offset direction. " +
                "If a boolean parameter is plugged in to the offset options parameter directly, it will be used for changing the offset direction. " +
                "If a vector is plugged in to the offset options component which is plugged in here, this vector will be ignored and Z-axis will be used instead.", GH_ParamAccess.item);

            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            // Every input is optional, so with nothing connected the component still outputs
            // defaults, here for the Rhino document's unit.
            pManager[7].Optional = true;

        }
        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Stairs2D_DesignData());
        }
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Declare placeholder variables and assign initial invalid data.
            string stair_unit = RhinoDoc.ActiveDoc.ModelUnitSystem.ToString();
            // NaN marks "not supplied", so any real number, including 0, overrides a default and
            // only missing inputs keep the unit's defaults.
            var max_riser = double.NaN;
            var min_depth = double.NaN;
            var shortest_edge = double.NaN;
            var formula_LowerLimit = double.NaN;
            var formula_UpperLimit = double.NaN;
            var formula_Ignore = false;
            var offset_Opts = new GH_OffsetOpts();
            
            //  Get Data
            DA.GetData("Unit", ref stair_unit);
            DA.GetData("Max Riser Height", ref max_riser);
            DA.GetData("Min Tread Width", ref min_depth);
            DA.GetData("Shortest Tread Edge Length", ref shortest_edge);
            DA.GetData("Formula Lower Limit", ref formula_LowerLimit);
            DA.GetData("Formula Upper Limit", ref formula_UpperLimit);
            DA.GetData("Ignore Formula", ref formula_Ignore);
            DA.GetData("Offset Options", ref offset_Opts);

            // Text that doesn't parse as a unit name is an error and nothing is output.
            if (!DocSettings.UnitSystemFromString(stair_unit, out var design_unit))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Provided unit is not valid.");
                return;
            }

            //  Solve
            var stair_design_data = new Stairs2D_DesignData(design_unit);

            if (!double.IsNaN(max_riser)) { stair_design_data.MaxRiserHeight = max_riser; }
            if (!double.IsNaN(min_depth)) { stair_design_data.MinTreadWidth = min_depth; }
            if (!double.IsNaN(shortest_edge)) { stair_design_data.ShortestEdge = shortest_edge; }
            if (!double.IsNaN(formula_LowerLimit)) { stair_design_data.FormulaLowerLimit = formula_LowerLimit; }
            if (!double.IsNaN(formula_UpperLimit)) { stair_design_data.FormulaUpperLimit = formula_UpperLimit; }

            stair_design_data.IgnoreFormula = formula_Ignore;

            //Basic Option is that stair is going to offset at the given Z-coordinate
            offset_Opts.Value.OffsetPlaneNormal = Vector3d.ZAxis;
            stair_design_data.OffsetOptions = offset_Opts.Value;

            //  Output
            DA.SetData(0, stair_design_data);
        }
        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// You can add image files to your project resources and access them like this:
        /// return Resources.IconForThisComponent;
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources._stair2d_opts_001;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid => new Guid("8aee8fc8-df9d-4f1c-bdf7-a7e767bae58c");
    }
}
