/*
 * Splits one MaterialBrep into its Brep, its Rhino material name and the diffuse colour of its
 * preview material, and writes them to three item outputs in that order.
 */
using System;

using Grasshopper.Kernel;
using MiveMex.Parameters;
using MiveMex.Architecture;

using MiveMex.Properties;

namespace MiveMex.Components
{
    public class Comp_MB_Deconstruct : GH_Component
    {
        protected override System.Drawing.Bitmap Icon => Resources._brep_deconst_001;

        public override Guid ComponentGuid => new Guid("a783ea61-b6e0-47f9-b410-33db0291b01f");

        public Comp_MB_Deconstruct()
          : base("Material Brep Deconstruct", "|MBrep|",
              "Get the material data and the brep inside a Material Brep.",
              "MiveMex", "Object Tools")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialBrep(), "Material Brep", "MB", "Material and geometry data inside a material brep.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

            pManager.AddBrepParameter("Brep", "B", "Brep inside material brep object.", GH_ParamAccess.item);
            pManager.AddTextParameter("Material", "M", "Material name inside the material brep object.", GH_ParamAccess.item);
            pManager.AddColourParameter("Preview-Bake Color", "C", "Preview color for this brep.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The default instance gives mBrep a non-null starting value for the ref read below.
            MaterialBrep mBrep = new MaterialBrep();
            DA.GetData(0, ref mBrep);
            // The output indices follow the order used in RegisterOutputParams: Brep, then
            // material name, then colour.
            DA.SetData(0, mBrep.Brep);
            DA.SetData(1, mBrep.RhinoMaterialName);
            // Only the Diffuse colour of PreviewMaterial is sent out; no other property of the
            // preview material appears on an output.
            DA.SetData(2, mBrep.PreviewMaterial.Diffuse);
        }
    }
}
