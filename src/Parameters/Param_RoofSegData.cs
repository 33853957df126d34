/*
 * A hidden Grasshopper parameter that carries roof segment data between components, built on the
 * generic Grasshopper parameter rather than the Dalravio3D base.
 */
using System;
using Grasshopper.Kernel;
using MiveMex.GH_Custom;
using Rhino.Geometry;
using GH_IO.Serialization;

namespace MiveMex.Parameters
{
    public class Param_RoofSegData 
        : GH_Param<GH_RoofSegData>
    {
        /// <summary>
        /// Hidden exposure keeps it off the toolbar, so it appears only where components create it.
        /// </summary>
        public override sealed GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        public override sealed Guid ComponentGuid { get { return new Guid("937B9130-3D6E-4EF5-B875-04A067B46C19"); } }

        public Param_RoofSegData()
            : base(new GH_InstanceDescription(
                 "Roof Segment Data",
                 "RoofSegData",
                  "Roof Segment data for producing roof geometries",
                  "MiveMex", "Parameter Tools")) { }
    }

}
