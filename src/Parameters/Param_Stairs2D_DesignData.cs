/*
 * A hidden Grasshopper parameter that carries stair design data, built on the generic Grasshopper
 * parameter.
 */
using System;
using Grasshopper.Kernel;
using MiveMex.GH_Custom;

namespace MiveMex.Parameters
{
    public class Param_Stairs2D_DesignData  
        : GH_Param<GH_Stairs2D_DesignData>
    {
       
        public override sealed GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        public override sealed Guid ComponentGuid { get { return new Guid("006a0a62-0ff1-4df0-becf-748a06286292"); } }

        /// <summary>
        /// The nickname is the single letter D, which is the short label shown on the parameter.
        /// </summary>
        public Param_Stairs2D_DesignData() : base(new GH_InstanceDescription(
             "Stair Design Data",
             "D",
              "Necessary data for staircase design",
              "MiveMex",
              "Parameter Tools")) { }
    }
}
