/*
 * Takes one MaterialProfile and writes its closed planar curve, plane, material name and colour to
 * four item outputs. These outputs mirror the inputs of the profile construct component.
 */
using System;

using Grasshopper.Kernel;
using MiveMex.Parameters;
using MiveMex.Architecture;

using MiveMex.Properties;

namespace MiveMex.Components
{
    public class Comp_MP_Deconstruct : GH_Component
    {
        public Comp_MP_Deconstruct()
          : base("Material Profile Deconstruct", "|MProfile|",
              "Get the material data and the brep inside a Material Profile.",
              "MiveMex", "Object Tools")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialProfile(), "Material Profile", "MP", "Material and geometry data inside a material profile.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Closed Planar Curve", "CC", "Closed planar curve inside material profile object.", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Reference Plane", "Pl", "Reference Plane data inside the material profile object.", GH_ParamAccess.item);
            pManager.AddTextParameter("Material", "M", "Material name inside the material profile object.", GH_ParamAccess.item);
            pManager.AddColourParameter("Preview-Bake Color", "C", "Preview color for this Material Profile.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The default instance gives matProf a non-null starting value for the ref read below.
            MaterialProfile matProf = new MaterialProfile();
            DA.GetData(0, ref matProf);

            // Output indices 0 to 3 follow the order in RegisterOutputParams: curve, plane,
            // material, colour.
            DA.SetData(0, matProf.ClosedPlanarCurve);
            DA.SetData(1, matProf.Plane);
            DA.SetData(2, matProf.MaterialName);
            // The profile's Color property is the value the construct component overwrites when
            // its colour input is connected.
            DA.SetData(3, matProf.Color);
        }
        protected override System.Drawing.Bitmap Icon => Resources._profile_deconst_anti;
        public override Guid ComponentGuid => new Guid("3158d711-4e14-4755-b9d7-1c964488826a");
    }
}
