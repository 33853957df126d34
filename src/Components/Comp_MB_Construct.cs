/*
 * Turns a list of Breps, one material name and an optional colour into a list of MaterialBrep
 * values, one for each non-null Brep, all sharing that material and colour. SolveInstance reads
 * the three inputs and fetches the document's unit scale and tolerance once. It passes those two
 * numbers into every MaterialBrep it builds, and whether a colour was supplied decides which
 * constructor is called. The list goes out on the single output, which is registered as
 * Param_MaterialBrep.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using MiveMex.Architecture;
using MiveMex.Parameters;
using System.Drawing;
using MiveMex.Properties;
using Rhino.Geometry;

namespace MiveMex.Components
{
    public class Comp_MB_Construct : GH_Component
    {

        protected override System.Drawing.Bitmap Icon => Resources._brep_const_001;

        public override Guid ComponentGuid => new Guid("fc8e792f-351b-4584-a4d3-563dfea3c3b2");

        public override GH_Exposure Exposure => GH_Exposure.primary;

        public Comp_MB_Construct()
          : base("Material Brep Construct", "|MBrep|",
              "Assign material names to Breps",
              "MiveMex", "Object Tools")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Breps", "B", "Breps to add material", GH_ParamAccess.list);
            // When nothing is plugged in, MaterialDefaults.GenericMaterial is used as the material
            // name.
            pManager.AddTextParameter("Material", "M", "Add a material name to assign to the breps. This name is later used in the material name and layer name when baking this brep to Rhino.", GH_ParamAccess.item, MaterialDefaults.GenericMaterial);
            pManager.AddColourParameter("Preview-Bake Color", "C", "Preview and bake color for this brep. If no color will be given, default material preview colors will be used. If you want to change the default preview of material breps, you can change it with whe \"Change Material Preview Component\".", GH_ParamAccess.item);
            // The colour input is optional, so GetData on index 2 can return false; SolveInstance
            // uses that to pick the constructor without a colour.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialBrep(), "Material Breps", "MB", "Breps assigned with materials.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string materialName = "";
            List<Brep> breps = new List<Brep>();
            Color color = Color.White;
            // The result of GetDataList is not checked, so an empty Breps input produces an empty
            // output list.
            DA.GetDataList("Breps", breps);
            DA.GetData("Material", ref materialName);
            // hasColor is false when the colour input is empty; the White starting value is then
            // never passed on.
            bool hasColor = DA.GetData(2, ref color);

            double unitScale;
            double tolerance;
            // Scale and tolerance are read once before the loop, so every Brep in one solve gets
            // the same values.
            DocSettings.DocUnitScaleFactorAndTolerance(out unitScale, out tolerance);

            // Null entries are removed first, so no MaterialBrep is built from null; if every
            // entry is null, the output list is empty.
            breps.RemoveAll(x => x == null);

            List<MaterialBrep> materialBreps = new List<MaterialBrep>();
            foreach (Brep brep in breps)
            {
                MaterialBrep rc;
                if (hasColor)
                {
                    rc = new MaterialBrep(brep, materialName, color, unitScale, tolerance);

                }
                else
                {
                    rc = new MaterialBrep(brep, materialName, unitScale, tolerance);

                }
                materialBreps.Add(rc);
            }
            DA.SetDataList(0, materialBreps);
        }
    }
}
