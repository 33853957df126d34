using System.Collections.Generic;
using System.Linq;
using Example;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace MiveMex.Tests
{
    /// <summary>What a solved definition's objects give: the values on an output, the messages of an object.</summary>
    internal static class Outputs
    {
        public static List<T> Out<T>(Definition def, string port)
        {
            return def.Port(port, false).VolatileData.AllData(true).Select(g => ((GH_Goo<T>)g).Value).ToList();
        }

        public static IList<string> Messages(Definition def, string id, GH_RuntimeMessageLevel level)
        {
            return ((GH_ActiveObject)def.Find(id)).RuntimeMessages(level);
        }
    }
}
