/*
 * Grasshopper parameter for GH_GridPoint values wrapping GridPoint, listed under the MiveMex
 * Parameter Tools tab in a secondary, obscure panel section.
 */
using System;
using Grasshopper.Kernel;
using MiveMex.Architecture;
using MiveMex.GH_Custom;

namespace MiveMex.Parameters
{
    public class Param_GridPoint : Param_Dalravio3D<GH_GridPoint,GridPoint>
    {
        public Param_GridPoint() : base(new GH_InstanceDescription("Grid Point", "GridPoint",
            "Grid point at grid line intersections.", "MiveMex","Parameter Tools")) { }

        public override GH_Exposure Exposure => GH_Exposure.secondary | GH_Exposure.obscure;

        public override Guid ComponentGuid => new Guid("b43a39d4-c9e7-4c89-a43e-ba69a011376d");

        protected override System.Drawing.Bitmap Icon => Properties.Resources.grid_Point_2;
    }
}
