/*
 * A plain Grasshopper parameter that carries offset option values, kept off the toolbar by its
 * hidden exposure.
 */
using Grasshopper.Kernel;
using MiveMex.GH_Custom;
using System;

namespace MiveMex.Parameters
{
    public class Param_OffsetOpts 
        : GH_Param<GH_OffsetOpts>
    {

        /// <summary>
        /// It is built from a default instance description, so no name, nickname or category is
        /// supplied here.
        /// </summary>
        public Param_OffsetOpts() : base(new GH_InstanceDescription()) { }

        public override sealed Guid ComponentGuid
        {
            get
            {
                return new Guid("d4f6a514-0057-4adf-8f6a-6ddd705ada3b");
            }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }
    }
}
