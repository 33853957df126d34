/*
 * Grasshopper component that turns a list of Stairs2D designs into Stairs3D models within one
 * solve. The absolute tolerance of the active Rhino document is read once and passed to every
 * Stairs3D constructor. No retry loop runs in this method, so any repeated attempt with a larger
 * tolerance happens inside that constructor. Designs whose HasStairDesign is false are skipped,
 * which means the output list can be shorter than the input and its indexes need not match the
 * input's.
 */
using System;
using System.Collections.Generic;

using MiveMex.Architecture;
using MiveMex.Properties;
using MiveMex.Parameters;

using Grasshopper.Kernel;

using Rhino;

namespace MiveMex.Components
{
    public class Comp_Stairs3D_Model : GH_Component
    {
        public Comp_Stairs3D_Model() : base(
            "Staircase 3D Model",
            "|Stairs3D|",
            "Model Staircase from a 2D staircase design. For curved staircases; this operation is highly dependent on the Rhino tolerance. If the operation fails for Rhino's absolute tolerance, the same operation is repeated with 10 times the previous tolerance value at each step and can be repeated up to 5 times.",
            "MiveMex",
            "      Architectural Elements")
        { }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Stairs2D(), "Stairs2D", "2D", "Staircase design, with curves and staircase property data.", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Stairs3D(), "Stairs3D", "3D", "Staircase 3D geometry.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Stairs2D> stairsList = new List<Stairs2D>();

            // The return value is not checked. With no input, the list stays empty and an empty
            // list is set on the output.
            DA.GetDataList(0, stairsList);

            List<Stairs3D> stairs3DList = new List<Stairs3D>();

            
            // Read from RhinoDoc.ActiveDoc on every solve, so changing the document tolerance
            // changes the result the next time the component runs.
            double absoluteTol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            foreach (Stairs2D stairs in stairsList)
            {
                // Only designs that report a stair design are modelled. For example, three inputs
                // with one lacking a design give two outputs, and the output at index 1 then comes
                // from the third input.
                if(stairs.HasStairDesign)
                {
                    stairs3DList.Add(new Stairs3D(stairs, absoluteTol));
                }
            }
            

            DA.SetDataList(0, stairs3DList);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.stair_grad_blackSill; }
        }

        public override Guid ComponentGuid => new Guid("1b239256-ecc2-43d3-97fe-1fd6066c1f90");
    }
}
