/*
 * Takes one MaterialObject and sends its MaterialBreps, reference plane, name and negative Breps
 * to four outputs. Index 0 and index 3 are lists and the other two are single items.
 * DirectionGeometry is not output.
 */
using System;

using Grasshopper.Kernel;
using MiveMex.Parameters;
using MiveMex.Architecture;

using MiveMex.Properties;

namespace MiveMex.Components
{
    public class Comp_MO_Deconstruct : GH_Component
    {
        public Comp_MO_Deconstruct()
          : base("Material Object Deconstruct", "|MObject|",
              "Get elements of a Material Object",
              "MiveMex", "Object Tools")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialObject(), "Material Object", "MO", "Material Object to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialBrep(), "Material Breps", "MB", "MaterialBreps", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Reference Plane", "Pl", "Reference plane to use for placing the material object", GH_ParamAccess.item);
            pManager.AddTextParameter("Material Object Name", "N", "Name of the material object", GH_ParamAccess.item);
            pManager.AddBrepParameter("Negative Brep", "NB", "Negative Breps for solid difference operations", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The default instance gives materialObject a non-null starting value for the ref read
            // below.
            MaterialObject materialObject = new MaterialObject();
            DA.GetData(0, ref materialObject);

            //Gets all the elements in the material object.
            var materialBreps = materialObject.MBreps;
            // The properties are read in a different order from the outputs; the SetData indices
            // below are what match RegisterOutputParams.
            var objNegBreps = materialObject.NegativeBreps;
            var objName = materialObject.ObjectName;
            var objPlane = materialObject.Plane;

            // MBreps and NegativeBreps are lists, so they go out through SetDataList; the plane
            // and the name use SetData.
            DA.SetDataList(0, materialBreps);
            DA.SetData(1, objPlane);
            DA.SetData(2, objName);
            DA.SetDataList(3, objNegBreps);
        }

        protected override System.Drawing.Bitmap Icon => Resources._obj_deconst_000;

        public override Guid ComponentGuid => new Guid("26dc09d9-b273-4e24-a207-e887a787c6af");
    }
}
