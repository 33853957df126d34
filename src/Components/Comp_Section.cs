using System;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using MiveMex.Parameters;
using static MiveMex.Architecture.Drawing;
using Grasshopper.Kernel.Data;
using MiveMex.Geometry;
using Grasshopper.Kernel.Types;

namespace MiveMex.Components
{
    /// <summary>
    /// Cuts a set of breps with a plane taken from a line and returns the projected curves, the
    /// section faces moved to a drawing point, and the cutting brep with its direction breps.
    /// </summary>
    public class Comp_Section : GH_Component
    {
        public Comp_Section()
          : base(displayName: "Section Drawing", nickname: "|Section|", description: "Produce section drawings of multiple Breps. " +
                "(In the current version of Section Component, curve that are blocked by other geometry aren't trimmed.)"
                , category: "MiveMex", subCategory: "  Drawing Tools")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Object Breps", "B", "Breps for section", GH_ParamAccess.tree);
            pManager.AddLineParameter("Section Line", "L", "Line where the section will be calculated", GH_ParamAccess.tree);
            pManager.AddPointParameter("Drawing Location", "Pt", "Point for drawing placement", GH_ParamAccess.tree);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Section Curves", "C", "Resulting section curves.", GH_ParamAccess.list);
            pManager.AddBrepParameter("Section Breps", "B", "Breps on section plane, oriented to location.", GH_ParamAccess.list);
            pManager.AddBrepParameter("Cutting Brep", "S", "Cutting brep", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Brep> breps; DA.GetDataTree(0, out breps);
            GH_Structure<GH_Line> lines; DA.GetDataTree(1, out lines);
            GH_Structure<GH_Point> pts; DA.GetDataTree(2, out pts);

            // All three trees are flattened; only the first line and the first point are used
            // below, whatever the branch structure.
            var brepsList = Param_DataStructure.ValueListFromStructure<Brep>(breps);
            var linesList = Param_DataStructure.ValueListFromStructure<Line>(lines);
            var ptsList = Param_DataStructure.PointListFromStructure(pts);

            // Preprocess
            var absoluteTol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // An empty line or point input makes [0] throw, so at least one of each is needed.
            var sectionPlane = Utils_Plane.PlaneFromLine(linesList[0]);
            var alignedBox = Utils_Box.GetAlignedBox(brepsList, sectionPlane);
            // The plane origin is moved to the center of the box aligned to it, so the cutting
            // brep and the drawing transform below both use that center.
            Section.AlignPlaneOriginWithAlignedBoxCenter(ref sectionPlane, alignedBox);

            var cuttingBrep = Section.GetCuttingBrep(brepsList, sectionPlane, alignedBox, absoluteTol);

            // Ordering is fixed: the side breps come out of GetBrepsAtSectionSide, which also
            // fills facebreps; those breps then go to GetFaceBreps, and the resulting curves are
            // projected relative to the first point.
            var curves = Section.GetProjectedSectionCurves(
                Section.GetFaceBreps(
                Section.GetBrepsAtSectionSide(cuttingBrep, brepsList, sectionPlane, out var facebreps, absoluteTol), 
                sectionPlane, absoluteTol), 
                    sectionPlane, ptsList[0]);

            // Make sure the resulting breps lie on the XY plane.
            var XYPlane = new Plane(ptsList[0], Vector3d.ZAxis);
            // Maps the section plane onto a horizontal plane at the drawing point, so the faces
            // are laid flat at that point for drawing.
            var toXYTransform = Transform.PlaneToPlane(sectionPlane, XYPlane);
            facebreps.ForEach(x => x.Transform(toXYTransform));

            var directionbreps = MiveMex.Architecture.Drawing.Section.GetDirectionBreps(cuttingBrep, sectionPlane, absoluteTol);
            // The cutting brep goes first, so output S puts it at index 0 with the direction breps
            // after it.
            directionbreps.Insert(0, cuttingBrep);

            // Solve Output
            DA.SetDataList(0, curves);
            DA.SetDataList(1, facebreps);
            DA.SetDataList(2, directionbreps);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// You can add image files to your project resources and access them like this:
        /// return Resources.IconForThisComponent;
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources._section_000;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid => new Guid("c7e9c8ef-6bde-4038-9ca4-b7ee30b42d35");
    }
}
