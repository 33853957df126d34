/*
 * Filters a list of material breps down to those whose Rhino material name matches any of the
 * given names, ignoring case. Both sides are lowercased before comparison, and the breps keep
 * their input order in the output.
 */
using Grasshopper.Kernel.Geometry;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using MiveMex.Architecture;
using System.Drawing;
using MiveMex.Parameters;

namespace MiveMex.Components
{
    public class Comp_GetMaterialBrep : GH_Component
    {
        public Comp_GetMaterialBrep()
            : base("Get Material Breps", "MBreps",
                  "Get Material Breps with materials with the given name.",
                  "MiveMex", "Preview Tools")
        { }

        public override GH_Exposure Exposure => GH_Exposure.primary | GH_Exposure.obscure;

        public override Guid ComponentGuid => new Guid("0d3f9caf-5dec-47ce-9ccb-5405c9ec4d5c");

        protected override Bitmap Icon => Properties.Resources.getMaterialBreps_2;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialBrep(), "Material Breps", "MB", "Material breps with a material name.", GH_ParamAccess.list);
            pManager.AddTextParameter("Material Name", "M", "Material names to get from the provided Material Breps.", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialBrep(), "Material Breps", "MB", "Material breps with the given material name.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<MaterialBrep> materialBreps = new List<MaterialBrep>();
            List<string> specificMaterialNames = new List<string>();
            DA.GetDataList(0, materialBreps);
            DA.GetDataList(1, specificMaterialNames);

            // NAMING CORRECTIONS
            for(int i = 0; i < specificMaterialNames.Count; i++)
            {
                // Lowercasing here and on each brep's name below makes the match case-insensitive.
                // For example, "Concrete" matches a brep whose material is named "CONCRETE".
                specificMaterialNames[i] = specificMaterialNames[i].ToLower();
            }

            // LOOK FOR BREPS
            List<MaterialBrep> specificMBreps = new List<MaterialBrep>();
            // Breps that match no name are dropped, so an empty name list yields an empty output.
            for(int i = 0;  i < materialBreps.Count; i++)
            {
                var mBrep = materialBreps[i];
                var correctName = mBrep.RhinoMaterialName.ToLower();
                // Contains is a linear scan, so cost grows with breps times names. A brep is added
                // at most once, even if its name appears several times in the name list.
                if (specificMaterialNames.Contains(correctName))
                {
                    specificMBreps.Add(mBrep);
                }
            }

            if(specificMBreps != null)
            {
                DA.SetDataList(0, specificMBreps);
            }
        }
    }
}
