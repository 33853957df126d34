/*
 * Creates a MaterialProfile from a curve and picks one of four constructors, depending on whether
 * a plane and a material name were supplied. For example, material "Steel" with no plane calls
 * MaterialProfile(curve, material). If a colour is given, it is assigned to the finished profile,
 * whichever branch built it. The profile goes out on one item output.
 */
using System;

using Grasshopper.Kernel;
using System.Linq;
using MiveMex.Parameters;
using MiveMex.Properties;
using Rhino.Geometry;
using MiveMex.Architecture;
using System.Drawing;

namespace MiveMex.Components
{
    public class Comp_MP_Construct : GH_Component
    {
        public Comp_MP_Construct()
          : base("Material Profile Construct", "MProfile",
              "Construct new Material Profile",
              "MiveMex", "Object Tools")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Only the curve input is required; inputs 1 to 3 are marked optional below.
            pManager.AddCurveParameter("Closed Planar Curve on XY", "CC", "Closed Curve Planar on XY to construct Material Profile", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Reference Plane", "Pl", "Plane for operations like sweep and orientation.", GH_ParamAccess.item);
            pManager.AddTextParameter("Material Name", "M", "Material to construct Material Profile", GH_ParamAccess.item);
            pManager.AddColourParameter("Preview-Bake Color", "C", "Preview and bake color for this Material Profile.", GH_ParamAccess.item);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialProfile(), "Material Profile", "MP", "Curve with material", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Define data variables
            Curve curve = null;
            Plane plane = Plane.Unset;
            string material = string.Empty;
            Color color = Color.White;

            //Get data from inputs
            DA.GetData(0, ref curve);
            // Each has* flag is true only when its optional input delivered data, and the four
            // flags together drive the branch choice below.
            var hasPlane = DA.GetData(1, ref plane);
            var hasMaterial = DA.GetData(2, ref material);
            var hasColor = DA.GetData(3, ref color);

            // This default instance is always replaced by one of the four branches below.
            MaterialProfile matProf = new MaterialProfile();

            // & on two bools here gives the same result as &&, because both flags are already
            // evaluated. The four branches cover each combination of hasMaterial and hasPlane
            // exactly once.
            if (!hasMaterial & !hasPlane) //If no material and no plane is existing
            {
                matProf = new MaterialProfile(curve);
            }
            else if (hasMaterial & !hasPlane) //If there's a material but no plane
            {
                matProf = new MaterialProfile(curve, material);
            }
            else if (!hasMaterial & hasPlane) //If there's a plane but no material         
            {
                matProf = new MaterialProfile(curve, plane);
            }
            else // If material and plane are existing
            {
                matProf = new MaterialProfile(curve, material, plane);
            }

            // The colour is set after construction, so it applies to the profile from whichever
            // branch ran; without a colour input the profile keeps the colour its constructor gave
            // it.
            if (hasColor) //Apply color of diffuse material if there's any input..
            {
                matProf.Color = color;
            }

            DA.SetData(0, matProf);


        }
        protected override System.Drawing.Bitmap Icon => Resources._profile_const_anti_5___Copy;
        public override Guid ComponentGuid => new Guid("9f89b0ac-2242-402d-a249-a3e339feb182");
    }
}
