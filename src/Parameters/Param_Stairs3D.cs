/*
 * A hidden parameter for 3D stairs on the shared Dalravio3D base that adds no members beyond its
 * identifier, exposure and description.
 */
using System;
using Grasshopper.Kernel;
using MiveMex.GH_Custom;
using MiveMex.Architecture;

namespace MiveMex.Parameters
{
    /// <summary>
    /// The preview and bake interfaces are listed again here, but this class adds no preview or
    /// bake code of its own.
    /// </summary>
    public class Param_Stairs3D 
        : Param_Dalravio3D<GH_Stairs3D, Stairs3D>
        ,IGH_BakeAwareObject,IGH_PreviewObject 
    {
        
        public override sealed Guid ComponentGuid { get { return new Guid("b50b8774-273b-4a6f-a0fb-0cb414827463"); } }

        public override sealed GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        public Param_Stairs3D() : base(new GH_InstanceDescription("Stairs 3D", "Stairs3D","Model staircase 3D","MiveMex", "Parameter Tools")) { }

    }
}
