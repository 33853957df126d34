// Stand-in for Grasshopper namespaces the plug-in only imports: a namespace exists only through a type, so each holds an internal marker.
namespace Grasshopper.Documentation
{
    internal static class NamespaceMarker
    {
    }
}

namespace Grasshopper.GUI.Base
{
    internal static class NamespaceMarker
    {
    }
}

namespace Grasshopper.GUI.HTML
{
    internal static class NamespaceMarker
    {
    }
}

namespace Grasshopper.Kernel.Expressions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Grasshopper.Kernel.Geometry
{
    internal static class NamespaceMarker
    {
    }
}

namespace Grasshopper.Kernel.Parameters.Hints
{
    internal static class NamespaceMarker
    {
    }
}

namespace Grasshopper.Kernel.Types.Transforms
{
    internal static class NamespaceMarker
    {
    }
}
