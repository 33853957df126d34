/*
 * Registers the 2D stairs parameter with its fixed identifier, hidden exposure and description,
 * and adds no behaviour of its own.
 */
using System;
using Grasshopper.Kernel;
using MiveMex.GH_Custom;
using MiveMex.Architecture;

namespace MiveMex.Parameters
{
    /// <summary>
    /// Hidden parameter for 2D staircase designs, using the shared Dalravio3D parameter base.
    /// </summary>
    public class Param_Stairs2D 
        : Param_Dalravio3D<GH_Stairs2D, Stairs2D>
    {
        /// <summary>
        /// The Guid identifies this parameter in saved definitions, so changing it stops existing
        /// files from finding it.
        /// </summary>
        public override sealed Guid ComponentGuid { get { return new Guid("b828ce5c-4dce-4da4-a745-7bcf80c8cd3b"); } }

        public override sealed GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        public Param_Stairs2D() : base(new GH_InstanceDescription(
             "Stairs 2D",
             "Stairs2D",
              "2D staircase design",
              "MiveMex", "Parameter Tools"))
        { }

    }
}
