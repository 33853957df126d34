/*
 * Assembles a structural grid from two groups of grid lines, rows and columns. It outputs
 * intersection points, the finished lines, their segments and label geometry as data trees. Both
 * groups are first sorted using the preview's first-at-minimum flags, then every row is
 * intersected with every column and each result is stored on both lines. Only after all
 * intersections exist is each line finalized with the preview options, labeled when its text size
 * is nonzero, and split into segments. Tree paths encode position: points at {row;column}, row
 * items at {row;0} and column items at {0;column}, counted from the preview's starting numbers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using MiveMex.Architecture;
using MiveMex.Geometry;
using MiveMex.Parameters;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

using Rhino;
using Rhino.Geometry;

namespace MiveMex.Components
{
    public class Comp_Grid_FromGridLines : GH_Component
    {
        public Comp_Grid_FromGridLines() : base(
            "Grid From Grid Lines",
            "Grid",
            "Grid from grid lines.",
            "MiveMex",
            "     Structure Tools")
        {
        }



        public override Guid ComponentGuid { get { return new Guid("15a64629-eedc-4fa6-b2cc-49959c584eb8"); } }



        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }



        protected override Bitmap Icon { get { return Properties.Resources.grid_1; } }



        /// <summary>
        /// Lines are intersected only row against column, never within the same group. The preview
        /// input is optional.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(
                new Param_GridLine(),
                "Rows",
                "R",
                "Grid lines for structural grid rows. The grid lines that are in the same group (rows or columns) won't be intersected with each other and they will be labeled together.",
                GH_ParamAccess.list);

            pManager.AddParameter(
                new Param_GridLine(),
                "Columns",
                "C",
                "Grid lines for structural grid columns. The grid lines that are in the same group (rows or columns) won't be intersected with each other and they will be labeled together.",
                GH_ParamAccess.list);

            pManager.AddParameter(
                new Param_GridPreview(),
                "Grid Preview Options",
                "O",
                "",
                GH_ParamAccess.item);

            pManager[2].Optional = true;
        }



        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(
                new Param_GridPoint(),
                "Grid Intersection Points",
                "P",
                "The intersection points between the row and column grid lines. These points are grouped into different paths. Each path number corresponds to a grid line in the grid.",
                GH_ParamAccess.tree);

            pManager.AddParameter(
                new Param_GridLine(),
                "Organized Grid Lines",
                "L",
                "Grid lines which are organized and adjusted according to the final structural grid.",
                GH_ParamAccess.tree);

            pManager.AddParameter(
               new Param_GridLine(),
               "Grid Line Segments",
               "S",
               "Grid lines which are organized and adjusted according to the final structural grid.",
               GH_ParamAccess.tree);

            pManager.AddCurveParameter(
                "GridLine Circles",
                "C",
                "",
                GH_ParamAccess.tree);

            pManager.AddBrepParameter(
                "Number Breps",
                "N",
                "",
                GH_ParamAccess.tree);
        }



        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GridLine> rGridLines = new List<GridLine>();
            List<GridLine> cGridLines = new List<GridLine>();
            // The preview starts as a new GridPreview and is kept when the optional input is
            // empty, so its own defaults then drive sorting, numbering and labels.
            GridPreview gridPreview = new GridPreview();

            DA.GetDataList(0, rGridLines);
            DA.GetDataList(1, cGridLines);
            DA.GetData(2, ref gridPreview);

            // The second argument differs between the groups, false for rows and true for columns,
            // and the third picks whether the first line sits at the low or high end. Sorting
            // comes before numbering, so path indices and labels follow the sorted order.
            GridLine.SortGridLines(ref rGridLines, false, gridPreview.FirstRowMinY);
            GridLine.SortGridLines(ref cGridLines, true, gridPreview.FirstColumnMinX);

            int rIterator = gridPreview.StartingRowNumber;
            int cIterator = gridPreview.StartingColumnNumber;
            double absTol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            DataTree<GridPoint> gridPoints = new DataTree<GridPoint>();
            // Every row is tested against every column: 3 rows and 4 columns make 12 calls to
            // GridPointAtGridlineGridLine.
            foreach (GridLine rLine in rGridLines)
            {
                // Column numbering restarts for each row, so every row uses the same column
                // indices.
                cIterator = gridPreview.StartingColumnNumber;
                foreach (GridLine cLine in cGridLines)
                {
                    GridPoint tempPoint = GridLine.GridPointAtGridlineGridLine(rLine, cLine, absTol);
                    // The point is stored on both lines before the unset check. Each line's
                    // GridPoints therefore gains one entry per line of the other group, in sorted
                    // order, misses included. This happens for every line before the finalize
                    // loops below run.
                    rLine.GridPoints.Add(tempPoint);
                    cLine.GridPoints.Add(tempPoint);
                    // A miss adds no tree item but still advances the column counter, so later
                    // points keep their true column index. For example, if row 1 misses column 2,
                    // path {1;2} is absent while {1;3} still exists.
                    if (tempPoint.Point == Point3d.Unset)
                    {
                        cIterator++;
                        continue;
                    }

                    GH_Path ghPath = new GH_Path(rIterator, cIterator);
                    gridPoints.Add(tempPoint, ghPath);
                    cIterator++;
                }

                rIterator++;
            }

            DataTree<GridLine> gridLines = new DataTree<GridLine>();
            DataTree<GridLine> gridLineSegments = new DataTree<GridLine>();

            DataTree<Curve> lineCircles = new DataTree<Curve>();
            DataTree<Brep> numberBreps = new DataTree<Brep>();

            List<string> rStringLabels;
            List<string> cStringLabels;
            // One label per line is requested for each group; the loops below pick them by
            // position j or i, which matches the sorted order.
            gridPreview.GetGridLabelList(rGridLines.Count, cGridLines.Count, out rStringLabels, out cStringLabels);

            rIterator = gridPreview.StartingRowNumber;
            for (int j = 0; j < rGridLines.Count; j++)
            {
                GridLine rLine = rGridLines[j];
                rLine.FinalizeGridLine(gridPreview);

                // Row lines, their segments and their label geometry share the branch {row;0};
                // with StartingRowNumber 1 the second row lands at {2;0}.
                GH_Path rPath = new GH_Path(rIterator, 0);

                // Label geometry is built only when the finalized line's preview has a nonzero
                // text size; otherwise the circle and number brep trees get no branch for this
                // line.
                if (rLine.GridPreviewOpts.TextSize != 0)
                {
                    Brep[] tempNumberBreps;
                    Curve circle;
                    rLine.ProduceLabels(rStringLabels[j], out tempNumberBreps, out circle);
                    numberBreps.AddRange(tempNumberBreps, rPath);
                    lineCircles.Add(circle, rPath);
                }

                gridLines.Add(rLine, rPath);
                // All segments of one line go into that line's branch, in the order they are
                // returned.
                List<GridLine> lineSegments = rLine.GridLinesFromCurveSegments();
                gridLineSegments.AddRange(lineSegments, rPath);
                rIterator++;
            }

            cIterator = gridPreview.StartingColumnNumber;
            for (int i = 0; i < cGridLines.Count; i++)
            {
                GridLine cLine = cGridLines[i];
                cLine.FinalizeGridLine(gridPreview);
                // Columns mirror the row loop with their index in the second slot. Rows and
                // columns share the output trees and collide only if a row and a column both take
                // index 0.
                GH_Path cPath = new GH_Path(0, cIterator);

                if (cLine.GridPreviewOpts.TextSize != 0)
                {
                    Brep[] tempNumberBreps;
                    Curve circle;
                    cLine.ProduceLabels(cStringLabels[i], out tempNumberBreps, out circle);
                    numberBreps.AddRange(tempNumberBreps, cPath);
                    lineCircles.Add(circle, cPath);
                }

                gridLines.Add(cLine, cPath);
                List<GridLine> lineSegments = cLine.GridLinesFromCurveSegments();
                gridLineSegments.AddRange(lineSegments, cPath);
                cIterator++;
            }

            // Outputs are set in the order they were registered: points, lines, segments, circles
            // and number breps.
            DA.SetDataTree(0, gridPoints);
            DA.SetDataTree(1, gridLines);
            DA.SetDataTree(2, gridLineSegments);
            DA.SetDataTree(3, lineCircles);
            DA.SetDataTree(4, numberBreps);
        }
    }
}
