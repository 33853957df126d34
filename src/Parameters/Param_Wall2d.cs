/*
 * Declares two hidden wall parameters. One holds 2D walls on the shared Dalravio3D base and has
 * its own icon. The other carries wall data on the generic Grasshopper parameter and has no icon
 * override.
 */
using System;
using Grasshopper.Kernel;
using MiveMex.Architecture_GH;

namespace MiveMex.Parameters
{
    public class Param_Wall2d 
        : Param_Dalravio3D<GH_Wall2d, Wall2d>
    {
        /// <summary>
        /// This icon is overridden with an expression body, and only the wall 2D parameter has one.
        /// </summary>
        protected override sealed System.Drawing.Bitmap Icon => Properties.Resources.wallData_new;

        public override sealed Guid ComponentGuid => new Guid("8FD7852F-D5C4-4363-A38D-6264FB78CC35");

        public override sealed GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        public Param_Wall2d() : base(new GH_InstanceDescription("Wall 2D","Wall2D","Wall2D Parameter","MiveMex","Parameter Tools")) { }
    }

    /// <summary>
    /// This class is built on the generic parameter and uses the wall data type from the GH_Custom
    /// namespace.
    /// </summary>
    public class Param_WallData 
        : GH_Param<GH_Custom.GH_WallData>
    {
        public override sealed Guid ComponentGuid { get { return new Guid("a7e0d348-020d-461e-bde7-8b3b8004017c"); } }

        public override sealed GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        public Param_WallData()
            : base(new GH_InstanceDescription("Wall Data","Wall Data","Wall properties for producing wall geometries","MiveMex","Parameter Tools")) { }
    }
}
