/*
 * A Grasshopper parameter that holds material profiles, built on the shared Dalravio3D parameter
 * base, with its own description, identifier, icon and secondary toolbar placement.
 */
using System;

using Grasshopper.Kernel;
using MiveMex.GH_Custom;
using MiveMex.Architecture;

using MiveMex;
using Rhino;
using Grasshopper.Kernel.Types;

namespace MiveMex.Parameters
{
    public class Param_MaterialProfile
        : Param_Dalravio3D<GH_MaterialProfile, MaterialProfile>
    {
        /// <summary>
        /// The last two strings give the category and subcategory under which the parameter is
        /// listed.
        /// </summary>
        public Param_MaterialProfile()
            : base(new GH_InstanceDescription("Material Profile", "MProfile", "Profile data on XY plane, with material and a ref point", "MiveMex", "Parameter Tools"))
        {

        }


        public override sealed GH_Exposure Exposure { get => GH_Exposure.secondary; }

        public override sealed Guid ComponentGuid { get => new Guid("73dc3377-9df1-4e3d-aa55-3250b71417d7"); }

        protected override sealed System.Drawing.Bitmap Icon { get => Properties.Resources._profil_001; }

    }
}
