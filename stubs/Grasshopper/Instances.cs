// Stand-in for Grasshopper.Instances: the host's component server, canvas and editor.
using System.Collections.Generic;
using System.Drawing;

namespace Grasshopper.Instances
{
    /// <summary>The host's component server: keeps the category icons and symbols plug-ins register.</summary>
    public static class ComponentServer
    {
        public static readonly Dictionary<string, Bitmap> CategoryIcons = new Dictionary<string, Bitmap>();
        public static readonly Dictionary<string, char> CategorySymbols = new Dictionary<string, char>();

        public static void AddCategoryIcon(string category, Bitmap icon)
        {
            CategoryIcons[category] = icon;
        }

        public static void AddCategorySymbolName(string category, char symbol)
        {
            CategorySymbols[category] = symbol;
        }
    }
}
