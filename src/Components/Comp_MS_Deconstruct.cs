/*
 * Takes one MaterialSection and outputs its profile list, its shared reference plane and its
 * section name, mirroring the section construct component.
 */
using System;

using Grasshopper.Kernel;

using MiveMex.Parameters;
using MiveMex.Architecture;
using MiveMex.Properties;

namespace MiveMex.Components
{
    public class Comp_MS_Deconstruct : GH_Component
    {
        public Comp_MS_Deconstruct()
          : base("Material Section Deconstruct", "|MSection|",
              "Get the material data and the brep inside a Material Section.",
              "MiveMex", "Object Tools")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override System.Drawing.Bitmap Icon => Resources.mSect_deconst_008;

        public override Guid ComponentGuid => new Guid("7b704e2d-e3ff-439d-988d-638c1ef1194e");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialSection(), "Material Section", "MS", "Material and geometry data inside a material section.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialProfile(), "Material Profiles", "MP", "Material Profile objects inside a material section object.", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Reference Plane", "Pl", "Reference Plane data inside the material profile section.", GH_ParamAccess.item);
            pManager.AddTextParameter("Section Name", "N", "Name of the material section object.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The default instance gives matSect a non-null starting value for the ref read below.
            MaterialSection matSect = new MaterialSection();
            DA.GetData(0, ref matSect);

            // The profiles go out as a list through SetDataList, and the section-wide plane goes
            // to index 1, separate from any plane the individual profiles hold.
            DA.SetDataList(0, matSect.MaterialProfiles);
            DA.SetData(1, matSect.Plane);
            // The name output is at index 2, matching the order in RegisterOutputParams.
            DA.SetData(2, matSect.SectionName);
        }
    }
}
