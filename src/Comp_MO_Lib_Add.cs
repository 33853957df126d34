/*
 * Declares a class with no members, so it holds no state or behaviour.
 */
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper;
using Rhino;
using Rhino.Geometry;
using OW_tools;
using MiveMex.Properties;

namespace MiveMex
{
    public class Comp_MO_Lib_Add
    {

    }
}
