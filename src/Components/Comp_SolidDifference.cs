/*
 * Subtracts negative breps from material breps while keeping each result's material name.
 * Negatives come from every MaterialObject's NegativeBreps plus any extra breps supplied directly.
 * Nothing is computed until the D? toggle is true; until then the masses pass straight through. An
 * explicit tolerance selects a single-tolerance difference; otherwise the document tolerance seeds
 * the multi-tolerance variant. The material objects are passed through to the second output in
 * every case.
 */
using Grasshopper.Kernel.Geometry;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using MiveMex.Architecture;
using Brep = Rhino.Geometry.Brep;
using Curve = Rhino.Geometry.Curve;
using Vector3d = Rhino.Geometry.Vector3d;
using System.Linq;
using MiveMex.Parameters;
using MiveMex.Geometry;

namespace MiveMex.Components
{
    public class Comp_SolidDifference : GH_Component, IGH_PreviewObject
    {
        public Comp_SolidDifference()
            : base("Object Difference", "|Diff|",
                  "Remove the negative breps of Material Objects and/or any provided brep from some material breps",
                  "MiveMex", "    Modelling Tools")
        { }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialBrep(), "Material Breps", "MB", "Perform a BooleanDifference operation between some breps (or material breps) and the negative breps of some custom objects", GH_ParamAccess.list);
            pManager.AddParameter(new Param_MaterialObject(), "Material Objects", "O", "Material objects with negative breps to remove from the material breps", GH_ParamAccess.list);
            pManager.AddBrepParameter("Additional Negative Breps", "NB", "Additional negative breps to subtract from the main material breps.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Tolerance", "Tol", "Difference operation is highly dependent on the Rhino tolerance. " +
                "If the operation fails for Rhino's absolute tolerance and there a tolerance value isn't plugged in to this parameter, the same operation is " +
                "repeated with 10 times the previous tolerance value at each step and can be repeated up to 5 times.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Perform Difference", "D?", "Perform the operation when \"True\" is provided to this parameter. " +
                "This is done this way to allow the users to change upstream components without having to wait for the difference operation to be completed " +
                "before the design is finalized.", GH_ParamAccess.item, false);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialBrep(), "Material Breps", "MB", "Material breps after BooleanDifference operation", GH_ParamAccess.list);
            pManager.AddParameter(new Param_MaterialObject(), "Material Objects", "MO", "Unchanged material objects for easy access from downstream components.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<MaterialBrep> masses = new List<MaterialBrep>();
            List<MaterialObject> objects = new List<MaterialObject>();
            List<Brep> negatives = new List<Brep>();
            // -1 only marks that no tolerance was given; tolGiven, not this value, decides which
            // path runs.
            double tolInput = -1;
            bool performDif = false;

            DA.GetDataList(0, masses);
            DA.GetDataList(1, objects);
            DA.GetDataList(2, negatives);
            bool tolGiven = DA.GetData(3, ref tolInput);
            DA.GetData(4, ref performDif);

            // DIFFERENCE
            List<MaterialBrep> differenceBreps = new List<MaterialBrep>();
            // With the toggle off, the input list is returned as is, so upstream edits stay fast
            // and downstream components still receive the masses.
            if (!performDif)
            {
                differenceBreps = masses;
            }
            else
            {
                if (!tolGiven)
                {
                    tolInput = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                }
                // The scale factor comes from the Rhino model unit system and is stored on each
                // resulting MaterialBrep.
                double scaleFactor = DocSettings.UnitScaleFactorFromUnitSystem(RhinoDoc.ActiveDoc.ModelUnitSystem);

                // COLLECT ALL NEGATIVE BREPS
                // GO THROUGH ALL MATERIAL OBJECTS AND ADD ALL NEGATIVE BREPS
                foreach (MaterialObject obj in objects)
                {
                    // Object negatives are appended to the list that already holds the directly
                    // supplied breps. Only the object negatives pass through
                    // PrepareBrepForOperation here.
                    for (int n = 0; n < obj.NegativeBreps.Count; n++)
                    {
                        Brep negBrep = obj.NegativeBreps[n];
                        // The ref parameter lets the call hand back a replacement brep; the list
                        // receives whatever negBrep holds afterwards.
                        Utils_Brep.PrepareBrepForOperation(ref negBrep, tolInput);
                        negatives.Add(negBrep);
                    }
                }

                // PERFORM DIFFERENCE
                foreach (MaterialBrep dBrep in masses)
                {
                    var massBrep = dBrep.Brep;
                    Utils_Brep.PrepareBrepForOperation(ref massBrep, tolInput);

                    Brep[] difOutBreps;
                    // A user tolerance is applied as given. Only when none was supplied does the
                    // multi-tolerance call start from the document tolerance.
                    if (tolGiven)
                    {
                        difOutBreps = Utils_Brep.BooleanDifference(massBrep, negatives, tolInput);
                    }
                    else
                    {
                        difOutBreps = Utils_Brep.BooleanDifference_MultiTolerance(massBrep, negatives, tolInput);
                    }

                    // One difference can split a mass into several pieces, and each becomes its
                    // own MaterialBrep. A null result drops that mass from the output and adds a
                    // warning.
                    if (difOutBreps != null)
                    {
                        foreach (var difBrep in difOutBreps)
                        {
                            // Results are rebuilt from the parent's material name, scale factor
                            // and the tolerance used. No color argument is passed.
                            differenceBreps.Add(new MaterialBrep(difBrep, dBrep.RhinoMaterialName, scaleFactor, tolInput));
                        }
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Some of the difference operations were not successful!");
                    }
                }
            }
            DA.SetDataList(0, differenceBreps);
            DA.SetDataList(1, objects);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources._obj_dif_001;
        public override Guid ComponentGuid => new Guid("08b07ff0-b6d9-40f7-8a1d-3754b39c7af7");

    }
}
