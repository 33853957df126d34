/*
 * Grasshopper parameter holding GH_DivideOpts values, hidden from the toolbar and built with an
 * empty instance description.
 */
using System;
using Grasshopper.Kernel;
using MiveMex.GH_Custom;

namespace MiveMex.Parameters
{
    public class Param_DivideOpts : GH_Param<GH_DivideOpts>
    {
        public Param_DivideOpts() : base(new GH_InstanceDescription()) { }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid => new Guid("5d57471907164f36a317fe7c91781e25");
    }
}
