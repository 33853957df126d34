/*
 * Builds old-style wall data from base curves and a wall section supplied as one or more
 * MaterialSection inputs. When a reference plane is given, all input sections are combined into
 * one MaterialSection on that plane. Without a plane, a single input section that already has a
 * set plane is used as it is. Any other case ends with a warning and no output. Each base curve is
 * broken into segments, and one WallData_old is created per segment, all using the same section.
 */
using System;
using System.Collections.Generic;

using MiveMex.Architecture;
using MiveMex.Properties;
using MiveMex.Geometry;
using MiveMex.Parameters;

using Grasshopper.Kernel;

using Rhino.Geometry;


namespace MiveMex.Components
{
    public class Comp_WallData_fromSection_OBSOLETE : GH_Component
    {
        public Comp_WallData_fromSection_OBSOLETE() : base(
            "Wall Data from Wall Section (OLD)",
            "WallData",
            "This is the old component for constructing wall data from section curves and base curves.",
            "MiveMex",
            "      Architectural Elements")
        { }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.obscure; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Base Wall Curves", "W", "Wall curves used for sweeping the section curves", GH_ParamAccess.list);
            pManager.AddParameter(new Param_MaterialSection(), "Section on XY", "MS", "Closed planar curve (or curves) on XY plane for the wall section. Material Section or Material Profile objects can also be used.", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Reference Plane", "Pl", "Reference plane for the wall section. Origin point will be used in orient operations. Y-Axis should be the relative upwards vector of the profile curves.", GH_ParamAccess.item);

            // Only the plane is optional, and its presence decides which branch builds the section
            // below.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_WallData(), "Wall Data", "WD", "Wall data for producing wall geometry.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> curves = new List<Curve>();
            List<MaterialSection> inputSections = new List<MaterialSection>();
            Plane plane = Plane.Unset;

            // Both list inputs are required. If either gives no data, the method returns before
            // any output is set.
            if (!DA.GetDataList(0, curves)) { return; }
            if (!DA.GetDataList(1, inputSections)) { return; }

            MaterialSection ms;
            // A supplied plane always wins, even for a single section that carries its own plane,
            // and all input sections are merged on it.
            if (DA.GetData(2, ref plane))
            {
                ms = new MaterialSection(inputSections, plane);
            }
            else
            {
                // Without a plane, a lone section is usable only if it has its own plane. Zero
                // sections, two or more sections, or one section with Plane.Unset all reach the
                // warning and return with no output.
                if (inputSections.Count == 1 && inputSections[0].Plane != Plane.Unset)
                {
                    ms = inputSections[0];
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "You need to plug in a plane if there are more than 1 Material Section object.");
                    return;
                }
            }


            List<WallData_old> wallData = new List<WallData_old>();


            foreach (Curve curve in curves)
            {
                // Each segment of each base curve becomes its own wall, so a polyline with three
                // segments gives three WallData_old entries sharing ms.
                foreach (Curve seg in curve.Segments())
                {
                    wallData.Add(new WallData_old(seg, ms));
                }
            }

            DA.SetDataList(0, wallData);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources._data_grad_blackSill; }
        }


        public override Guid ComponentGuid => new Guid("d51f746f-baef-4947-bf8c-b6aab46cf6f2");
    }
}
