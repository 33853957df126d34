using Grasshopper.Kernel;
using MiveMex.Parameters;
using System;
using MiveMex.Architecture;
using MiveMex.GH_Custom;
using System.Collections.Generic;

namespace MiveMex.Components
{
    /// <summary>
    /// Wraps one index/angle pair as a one-item RoofSegData list for the roof's segment-data input.
    /// </summary>
    public class Comp_RoofSegData : GH_Component
    {
        public override Guid ComponentGuid => m_guid;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.roofSegData_4;
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        private Guid m_guid = new Guid("2C52FD57-34EA-4B73-B15F-2F782E31E475");
        public Comp_RoofSegData()
          : base("Roof Segment Data", "|SegmentData|", "Individual roof segment data of a roof.", "MiveMex", "      Architectural Elements")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The index counts from 0 in segment order, the same numbers the roof component shows
            // in the viewport.
            pManager.AddIntegerParameter("Index", "i", "Index of the roof segment which should have a different angle than the other segments.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Angle(Deg.)", "A", "Angle of the roof segment.", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

            pManager.AddParameter(new Param_RoofSegData(), "RoofSegData", "R", "Roof segment angles for individual roof segments.", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Declare placeholder variables and assign initial invalid data.
            int roofSegIndex = 0;
            // Both inputs are required, so with either one missing Grasshopper skips the solve and
            // these zero defaults are not output.
            double roofSegAngle = 0;

            // Attempt to fetch data
            DA.GetData(0, ref roofSegIndex);
            DA.GetData(1, ref roofSegAngle);

            // Convert and output
            var roofSegData = new GH_RoofSegData(new RoofSegData(roofSegIndex, roofSegAngle));
            DA.SetDataList(0, new List<GH_RoofSegData> { roofSegData });
        }
    }
}
