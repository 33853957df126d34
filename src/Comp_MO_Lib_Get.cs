/*
 * Declares a class with no members, so it carries no state or behaviour.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;

using OW_tools;
using System.Windows.Forms;
using Rhino.UI;

using MiveMex.Properties;

namespace MiveMex
{
    public class Comp_MO_Lib_Get
    {
    }

}
