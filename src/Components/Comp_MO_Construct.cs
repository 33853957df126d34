/*
 * Builds one MaterialObject from a list of MaterialBreps, a reference plane, an optional name and
 * optional negative Breps. SolveInstance reads the inputs and takes the model tolerance and unit
 * scale factor from the active Rhino document. It passes them into the MaterialObject constructor.
 * After construction it assigns NegativeBreps and then DirectionGeometry, which the finished
 * object computes for itself, and outputs the object.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using MiveMex.Architecture;
using MiveMex.Parameters;
using Rhino.Geometry;
using Rhino;
using MiveMex.Properties;

//MaterialObject constructor

namespace MiveMex.Components
{
    public class Comp_MO_Construct : GH_Component
    {
        public Comp_MO_Construct()
          : base("Material Object Construct", "|MObject|",
              "New Material Object from Material Breps",
              "MiveMex", "Object Tools")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialBrep(), "Material Breps", "MB", "A list of Material Breps. Ordinary Breps could also be plugged in but their material would be set to \"Generic Material\".", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Reference Plane", "Pl", "Reference Plane for the object. Plane origin location is also important. If the object is on the XY plane, the origin point is enough.", GH_ParamAccess.item);
            pManager.AddTextParameter("Object Name", "N", "Name of the object", GH_ParamAccess.item);
            // Negative Breps go to the object as they are, with no null filtering.
            pManager.AddBrepParameter("Negative Breps", "NB", "Breps used for cutting other solids.", GH_ParamAccess.list);
            
            //Optionals parameters
            pManager[2].Optional = true;
            // When NB is not connected, negativeBreps stays an empty list, and that empty list is
            // assigned to the object.
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialObject(), "Material Object", "MO", "Custom Object with multiple Material Breps", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<MaterialBrep> brepMats = new List<MaterialBrep>();
            // Grasshopper's GetData leaves the variable unchanged when the input has no data, so
            // "Unnamed" is the name used when N is not connected.
            string objectName = "Unnamed";
            // Plane.Unset is the value that reaches the constructor if the plane input yields no
            // data.
            Plane plane = Plane.Unset;
            List<Brep> negativeBreps = new List<Brep>();

            DA.GetDataList(0, brepMats);
            DA.GetData(1, ref plane);
            DA.GetData(2, ref objectName);
            DA.GetDataList(3, negativeBreps);

            var tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // The unit scale comes from the document's model unit system through the DocSettings
            // helper, and the tolerance from the same document.
            var unitScale = DocSettings.UnitScaleFactorFromUnitSystem(RhinoDoc.ActiveDoc.ModelUnitSystem);

            MaterialObject materialObject = new MaterialObject(brepMats, objectName, plane, unitScale, tolerance);
            // Negative Breps are not a constructor argument, so they are set on the object after
            // it is created.
            materialObject.NegativeBreps = negativeBreps;
            
            //Calculating the direction geometry
            materialObject.DirectionGeometry = materialObject.GetDirectionGeometry();

            DA.SetData(0, materialObject);
        }

        protected override System.Drawing.Bitmap Icon => Resources._obj_const_010;

        public override Guid ComponentGuid => new Guid("b3a81a8d-63f1-4bfe-a567-4003415584c7");
    }
}
