/*
 * Runs early in Grasshopper's load through GH_AssemblyPriority, giving the MiveMex category its
 * tab icon and symbol letter, then lets loading proceed.
 */
using Grasshopper.Kernel;
using Grasshopper.Instances;
using MiveMex.Properties;

namespace MiveMex
{
    public class MiveMex_Icon : GH_AssemblyPriority
    {
        public override GH_LoadingInstruction PriorityLoad()
        {
            ComponentServer.AddCategoryIcon("MiveMex", Resources.miveMex_wall_000);
            ComponentServer.AddCategorySymbolName("MiveMex", 'A');
            return GH_LoadingInstruction.Proceed;
        }
    }
}
