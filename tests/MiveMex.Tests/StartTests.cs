/*
 * Loads the plugin from the host's default path and checks its name, its category icon and symbol,
 * how many components and parameters it creates, and that no two objects share a component GUID.
 */
using System.Linq;
using Example;
using Grasshopper.Instances;
using Xunit;

namespace MiveMex.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoadingThePluginRegistersItsCategoryAndCreatesItsObjects()
        {
            Host.Load(Host.DefaultPath);

            Assert.Equal("MiveMex", Host.Info.Name);
            Assert.NotNull(ComponentServer.CategoryIcons["MiveMex"]);
            Assert.Equal('A', ComponentServer.CategorySymbols["MiveMex"]);
            Assert.Equal(52, Host.Objects.OfType<Grasshopper.Kernel.GH_Component>().Count());
            Assert.Equal(16, Host.Objects.OfType<Grasshopper.Kernel.IGH_Param>().Count());
            Assert.Equal(Host.Objects.Count, Host.Objects.Select(o => o.ComponentGuid).Distinct().Count());
        }
    }
}
