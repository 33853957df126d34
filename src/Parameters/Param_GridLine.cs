/*
 * Grasshopper parameter for GH_GridLine values wrapping GridLine, listed under the MiveMex
 * Parameter Tools tab in a secondary, obscure panel section.
 */
using System;
using Grasshopper.Kernel;
using MiveMex.Architecture;
using MiveMex.GH_Custom;

namespace MiveMex.Parameters
{
    public class Param_GridLine : Param_Dalravio3D<GH_GridLine, GridLine>
    {
        public Param_GridLine() : base(new GH_InstanceDescription("Grid Line", "GridLine",
            "Grid line used for constructing grid systems.", "MiveMex","Parameter Tools")) { }

        public override GH_Exposure Exposure => GH_Exposure.secondary | GH_Exposure.obscure;

        public override Guid ComponentGuid => new Guid("25f2b248-e156-41cb-a055-b165dd877d48");

        protected override System.Drawing.Bitmap Icon => Properties.Resources.gridLine_0;
    }
}
