/*
 * Grasshopper parameter carrying GH_GridPreview options between components, hidden from the
 * toolbar.
 */
using System;
using Grasshopper.Kernel;
using MiveMex.GH_Custom;

namespace MiveMex.Parameters
{
    public class Param_GridPreview : GH_Param<GH_GridPreview>
    {
        public Param_GridPreview() : base(new GH_InstanceDescription("Grid Preview Options", "GridPreview",
            "Options for grid preview.", "MiveMex", "Parameter Tools")) { }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid => new Guid("08ce2c7c-33ee-4656-8262-fe21d30b1858");
    }
}
