/*
 * Builds a rectangular structural grid on a plane. Two sets of parallel grid lines are made by
 * offsetting, every row line is intersected with every column line, and the results go out as data
 * trees. The grid preview options set the corner the first row and column start from, the starting
 * row and column numbers, and the labels. Intersection points are stored on both lines they lie on
 * before the lines are finalized, so the finalize and label pass must follow the intersection
 * pass. Both passes count rows and columns from the same starting numbers, so point paths and line
 * branch paths share one numbering.
 */
using Grasshopper;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino;
using Grasshopper.Kernel.Data;
using MiveMex.Architecture;
using Rhino.Geometry;
using System.Windows.Forms;
using MiveMex.Parameters;

namespace MiveMex.Components
{
    public class Comp_Grid_FromPlane : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the Comp_Grid_FromPlane class.
        /// </summary>
        public Comp_Grid_FromPlane()
          : base("Grid From Plane", "Grid_P",
              "Grid from a plane, row-column counts and distances.",
              "MiveMex", "     Structure Tools")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Row lines run along the plane's X axis and are spaced along its Y axis, and column
            // lines the other way round, as the vectors built in SolveInstance show.
            pManager.AddIntegerParameter("Row Count", "Rc", "Number of row grid lines.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Row Distance", "Rd", "Distance between row grid lines.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Column Count", "Cc", "Number of column grid lines.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Column Distance", "Cd", "Distance between column grid lines.", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Grid Plane", "P", "Plane for row and column positions and directions.", GH_ParamAccess.item);
            pManager.AddParameter(new Parameters.Param_GridPreview(), "Grid Preview Options", "O", "Grid preview options for grid.", GH_ParamAccess.item);
            // When no options are plugged in, SolveInstance keeps the default GridPreview it
            // creates before reading inputs.
            pManager[5].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_GridPoint(), "Grid Intersection Points", "P", "The intersection points between the row and column grid lines. " +
                "These points are grouped into different paths. Each path number corresponds to a grid line in the grid.", GH_ParamAccess.tree);
            pManager.AddParameter(new Param_GridLine(), "Organized Grid Lines", "L", "Grid lines which are organized and adjusted according to the final structural grid.", GH_ParamAccess.tree);
            pManager.AddCurveParameter("GridLine Circles", "C", "", GH_ParamAccess.tree);
            pManager.AddBrepParameter("Number Breps", "N", "", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // INPUTS
            int rowAmount = 0;
            int columnAmount = 0;
            double rowDist = 0.0;
            double colDist = 0.0;
            Plane plane = Plane.WorldXY;
            GridPreview preview = new GridPreview();

            DA.GetData(0, ref rowAmount);
            DA.GetData(1, ref rowDist);
            DA.GetData(2, ref columnAmount);
            DA.GetData(3, ref colDist);
            DA.GetData(4, ref plane);
            DA.GetData(5, ref preview);

            // OPTIONS
            double rowStart = preview.FirstRowMinY ? 0.0 : (rowAmount - 1) * rowDist;
            // rowStart and columnStart are the far extents of the grid. With 4 rows 5 apart and
            // FirstRowMinY false, rowStart is (4-1)*5 = 15, so row lines start 15 along Y and step
            // back toward the plane origin; with the flag true the start is 0.
            double columnStart = preview.FirstColumnMinX ? 0.0 : (columnAmount - 1) * colDist;
            // The shift runs along the plane axes, so the flipped first row or column lands on
            // the far side of the grid in any plane.
            plane.Origin += plane.XAxis * columnStart + plane.YAxis * rowStart;
            // Each line direction and its offset direction flip together with the origin shift, so
            // the lines still cover the span the shift moved past.
            Vector3d rowVec = preview.FirstColumnMinX ? plane.XAxis : -plane.XAxis;
            Vector3d colVec = preview.FirstRowMinY ? plane.YAxis : -plane.YAxis;
            Vector3d rowOffsetVec = preview.FirstRowMinY ? plane.YAxis : -plane.YAxis;
            Vector3d colOffsetVec = preview.FirstColumnMinX ? plane.XAxis : -plane.XAxis;

            // OPERATIONS
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            double unitScale = DocSettings.UnitScaleFactorFromUnitSystem(RhinoDoc.ActiveDoc.ModelUnitSystem);
            // The base point is set back one direction vector from the shifted origin, against the
            // direction the line runs.
            List<GridLine> rowLines = GridLine.GridLinesByVectorOffset(rowVec, plane.Origin - rowVec,
                rowOffsetVec, rowDist, rowAmount, false, true, unitScale, tol);
            List<GridLine> columnLines = GridLine.GridLinesByVectorOffset(colVec, plane.Origin - colVec,
                colOffsetVec, colDist, columnAmount, false, true, unitScale, tol);

            int row = preview.StartingRowNumber;
            int column = preview.StartingColumnNumber;
            var pointTree = new DataTree<GridPoint>();

            // Every row line is tested against every column line, so an R by C grid makes R×C
            // tests.
            foreach (GridLine rowLine in rowLines)
            {
                column = preview.StartingColumnNumber;
                foreach (GridLine colLine in columnLines)
                {
                    GridPoint intPoint = GridLine.GridPointAtGridlineGridLine(rowLine, colLine, tol);
                    // A pair with no intersection gives an unset point, and the column counter
                    // still advances so later points keep their grid position in the path numbers.
                    if (intPoint.Point == Point3d.Unset)
                    {
                        column++;
                        continue;
                    }
                    rowLine.GridPoints.Add(intPoint);
                    colLine.GridPoints.Add(intPoint);
                    // Points are filed under {row;column} counted from the starting numbers:
                    // starting at 1 and 1, the point on the second row and third column goes to
                    // {2;3}.
                    var pth = new GH_Path(row, column);
                    pointTree.Add(intPoint, pth);
                    column++;
                }
                row++;
            }

            // Grid Lines
            preview.GetGridLabelList(rowLines.Count, columnLines.Count, out List<string> rowLabels, out List<string> columnLabels);
            var gridLines = new DataTree<GridLine>();
            var gridLineSegments = new DataTree<GridLine>();
            var labelCurves = new DataTree<Curve>();
            var labelTextBreps = new DataTree<Brep>();

            // row is reset because the point loop left it one past the last row.
            row = preview.StartingRowNumber;
            for (int i = 0; i < rowLines.Count; i++)
            {
                GridLine rowLine = rowLines[i];
                rowLine.FinalizeGridLine(preview);
                // Row lines go to branches {row;0} and column lines below to {0;column}; the label
                // lists are indexed by i in step with the line lists.
                var branchPth = new GH_Path(row, 0);
                // The text size is read from the line's own options after FinalizeGridLine has
                // run, and labels are made only when it is non-zero.
                if (rowLine.GridPreviewOpts.TextSize != 0.0)
                {
                    rowLine.ProduceLabels(rowLabels[i], out Brep[] labBreps, out Curve labCurve);
                    labelTextBreps.AddRange(labBreps, branchPth);
                    labelCurves.Add(labCurve, branchPth);
                }
                gridLines.Add(rowLine, branchPth);
                List<GridLine> lineSegments = rowLine.GridLinesFromCurveSegments();
                gridLineSegments.AddRange(lineSegments, branchPth);
                row++;
            }
            column = preview.StartingColumnNumber;
            for (int i = 0; i < columnLines.Count; i++)
            {
                GridLine colLine = columnLines[i];
                colLine.FinalizeGridLine(preview);
                var branchPth = new GH_Path(0, column);
                if (colLine.GridPreviewOpts.TextSize != 0.0)
                {
                    colLine.ProduceLabels(columnLabels[i], out Brep[] labBreps, out Curve labCurve);
                    labelTextBreps.AddRange(labBreps, branchPth);
                    labelCurves.Add(labCurve, branchPth);
                }
                gridLines.Add(colLine, branchPth);
                List<GridLine> lineSegments = colLine.GridLinesFromCurveSegments();
                gridLineSegments.AddRange(lineSegments, branchPth);
                column++;
            }

            // The gridLineSegments tree is filled above but is never assigned to an output.
            DA.SetDataTree(0, pointTree);
            // Output indices follow the registration order, with the label curves on 2 and the
            // label breps on 3.
            DA.SetDataTree(1, gridLines);
            DA.SetDataTree(2, labelCurves);
            DA.SetDataTree(3, labelTextBreps);
        }
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.grid_planar_1;
        public override Guid ComponentGuid => new Guid("{ec6eb90e-33dc-48eb-9ffe-c70f4124509c}");
    }
}
