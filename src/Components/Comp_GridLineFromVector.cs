/*
 * Builds grid lines from one direction vector and a set of anchor points, repeating each anchor
 * Count times at Distance spacing to the side of the direction. A single step vector is computed
 * once from the direction, the flip flag and the distance. That step is then added again for each
 * further copy. Every resulting point is paired with the same direction in a GridLine, along with
 * the infinite flags and the active document's absolute tolerance and unit scale factor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using MiveMex.Architecture;
using MiveMex.Geometry;
using MiveMex.Parameters;

using Grasshopper.Kernel;

using Rhino;
using Rhino.Geometry;

namespace MiveMex.Components
{
    public class Comp_GridLineFromVector : GH_Component
    {
        public Comp_GridLineFromVector() : base(
            "Grid Line From Vector",
            "GridLine",
            "Construct a grid line to be used in the construction of a grid system.",
            "MiveMex",
            "     Structure Tools")
        {

        }



        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }



        public override Guid ComponentGuid { get { return new Guid("f0660c73-1fc5-4d64-81f6-babfe5d1ee24"); } }



        protected override Bitmap Icon { get { return Properties.Resources.gridLine_Vector_0; } }



        /// <summary>
        /// Direction and Anchor Points are required. Distance, Count and Change Offset Direction
        /// are optional, and the two infinite flags carry defaults of a finite start and an
        /// infinite end.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddVectorParameter(
                "Direction",
                "D",
                "A linear curve for a grid line",
                GH_ParamAccess.item);
            pManager.AddPointParameter(
                "Anchor Points",
                "P",
                "A linear curve for a grid line",
                GH_ParamAccess.list);
            pManager.AddNumberParameter(
                "Distance",
                "D",
                "Grid line distance",
                GH_ParamAccess.item,
                0);
            pManager.AddIntegerParameter(
                "Count",
                "C",
                "Grid line count",
                GH_ParamAccess.item,
                1);
            pManager.AddBooleanParameter(
                "Start Infinite",
                "S?",
                "",
                GH_ParamAccess.item,
                false);
            pManager.AddBooleanParameter(
                "End Infinite",
                "E?",
                "",
                GH_ParamAccess.item,
                true);
            pManager.AddBooleanParameter(
                "Change Offset Direction",
                "O?",
                "Change the offset direction of the grids.",
                GH_ParamAccess.item,
                false);
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[6].Optional = true;
        }



        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(
                new Param_GridLine(),
                "Grid Lines",
                "G",
                "Grid Lines for grid construction.",
                GH_ParamAccess.list);
        }



        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Vector3d direction = Vector3d.Unset;
            List<Point3d> anchors = new List<Point3d>();
            double dist = 0;
            int count = 0;
            bool startInf = false;
            bool endInf = false;
            bool isChangeDir = false;

            DA.GetData(0, ref direction);
            DA.GetDataList(1, anchors);
            DA.GetData(2, ref dist);
            DA.GetData(3, ref count);
            DA.GetData(4, ref startInf);
            DA.GetData(5, ref endInf);
            DA.GetData(6, ref isChangeDir);

            List<GridLine> outLines = new List<GridLine>();

            // Both document values are read once per solve and shared by every GridLine produced.
            double absTol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            double unitScaleFactor = DocSettings.UnitScaleFactorFromUnitSystem(RhinoDoc.ActiveDoc.ModelUnitSystem);

            // Z cross direction gives the horizontal perpendicular to step along; it is
            // unitized, so the spacing is Distance whatever the length or slope of Direction.
            Vector3d moveVec = Vector3d.CrossProduct(Vector3d.ZAxis, direction);
            moveVec.Unitize();
            // The unit step is negated before it is scaled, so flipping changes only the side, not
            // the spacing. For example, direction (1,0,0) gives Z × X = (0,1,0), so copies move
            // toward +Y, or toward -Y with the flag set. A Distance of 5 then makes the step
            // (0,5,0). A vertical direction gives a zero cross product.
            moveVec = isChangeDir == true ? -moveVec : moveVec;
            moveVec *= dist;

            foreach (Point3d point in anchors)
            {
                // tempMove resets for each anchor, so the first line of every anchor passes
                // through the anchor itself. With step (0,5,0) and Count 3, an anchor at the
                // origin gives lines through (0,0,0), (0,5,0) and (0,10,0). A Count of 0 or less
                // gives none.
                Vector3d tempMove = Vector3d.Zero;
                for (int i = 0; i < count; i++)
                {
                    Point3d newPoint = point + tempMove;

                    // All lines share the input direction vector; only the point each passes
                    // through changes.
                    outLines.Add(new GridLine(
                        direction,
                        newPoint,
                        startInf,
                        endInf,
                        unitScaleFactor,
                        absTol));

                    tempMove += moveVec;
                }
            }

            DA.SetDataList(0, outLines);
        }
    }
}
