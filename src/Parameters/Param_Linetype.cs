/*
 * Hidden Grasshopper parameter for GH_Linetype values that also exposes its current data as a flat
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using MiveMex.GH_Custom;

namespace MiveMex.Parameters
{
    public class Param_Linetype : GH_Param<GH_Linetype>
    {
        public Param_Linetype() : base(new GH_InstanceDescription("Linetype", "Linetype", "", "MiveMex", "Parameter Tools")) { }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid => new Guid("a59c6396-5d2e-4e46-bd74-1c2400aaae9d");
        /// <summary>
        /// Flattens all branches, skipping nulls. Any item that is not a GH_Linetype becomes a null
        /// entry because of the as cast.
        /// </summary>
        public List<GH_Linetype> ParamGooData => VolatileData.AllData(true).Select(x => x as GH_Linetype).ToList();
    }
}
