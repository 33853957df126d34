/*
 * Gathers the labeling and display settings for a structural grid into one GridPreview value for
 * the grid component to read. SolveInstance fills locals with the same values as the input
 * defaults, overwrites them from inputs that hold data, and corrects zero starting numbers. It
 * then copies every setting into a new GridPreview, which is emitted on the single output. No
 * geometry is made here. The options only take effect when passed to Grid From Grid Lines, which
 * uses them to sort lines, number tree paths and request label texts.
 */
using System;
using System.Drawing;
using System.Linq;

using MiveMex;
using MiveMex.Architecture;
using MiveMex.Parameters;
using MiveMex.GH_Custom;

using Grasshopper.Kernel;

using Rhino;
using Rhino.Geometry;

namespace MiveMex.Components
{
    public class Comp_GridPreviewOpts : GH_Component
    {
        public Comp_GridPreviewOpts() : base(
            "Grid Preview Options Construct",
            "GridPreview",
            "Construct Grid Preview Options to be used in Structural Grid Component and modify options such as labeling, linetype etc.",
            "MiveMex",
            "     Structure Tools")
        {

        }



        public override Guid ComponentGuid { get { return new Guid("f3dc4e71-0aef-4c62-b7d7-5355088cad32"); } }



        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }



        protected override Bitmap Icon { get { return Properties.Resources.gridPreview_0; } }



        /// <summary>
        /// Only the linetype input is marked optional; every other input carries a default, so the
        /// component can solve with nothing connected.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(
                new Param_Linetype(),
                "Linetype",
                "L",
                "Linetype for grid preview. If a linetype won't be plugged in, a default linetype will be assigned (only for Grasshopper Preview). If a false boolean will be plugged in, no linetype will be applied.",
                GH_ParamAccess.item);

            // Text Size defaults to 0. Grid From Grid Lines checks each finalized line's preview
            // options and builds label circles and text breps only when TextSize is nonzero, so at
            // the default no labels are produced.
            pManager.AddNumberParameter(
                "Text Size",
                "T",
                "Size of the label texts on the grid.",
                GH_ParamAccess.item,
                0);

            pManager.AddNumberParameter(
                "Offset Distance",
                "O",
                "Offset distances of the label texts from the grid boundaries.",
                GH_ParamAccess.item,
                0);

            // In Grid From Grid Lines the starting numbers become path indices: intersection
            // points go to {row;column}, row lines to {row;0} and column lines to {0;column}. With
            // both starting at 1, a two-by-two grid puts points at {1;1} to {2;2}, rows at {1;0}
            // and {2;0}, and columns at {0;1} and {0;2}.
            pManager.AddIntegerParameter(
                "Starting Row Number",
                "R",
                "Starting row number for grid segment and point paths and row labeling. This can not be 0, because path with 0 index is used for non-intersecting grid lines.",
                GH_ParamAccess.item,
                1);

            pManager.AddIntegerParameter(
                "Starting Column Number",
                "C",
                "Starting column number for grid segment and point paths and column labeling. This can not be 0, because path with 0 index is used for non-intersecting grid lines.",
                GH_ParamAccess.item,
                1);

            pManager.AddBooleanParameter(
                "Is Row Numbers",
                "Rn?",
                "Should the row labeling be from numbers or letters. True if numbers, false if labels.",
                GH_ParamAccess.item,
                true);

            pManager.AddBooleanParameter(
                "Is Column Numbers",
                "Cn?",
                "Should the column labeling be from numbers or letters. True if numbers, false if labels.",
                GH_ParamAccess.item,
                false);

            // These two flags are passed straight into the sort calls of Grid From Grid Lines,
            // which decide which line becomes the first row or column.
            pManager.AddBooleanParameter(
                "First Row At Minimum Y",
                "Ry?",
                "Should the first row be at minimum Y or maximum Y. True if minimum Y, false if maximum Y.",
                GH_ParamAccess.item,
                true);

            pManager.AddBooleanParameter(
                "First Column At Minimum X",
                "Cx?",
                "Should the first column be at minimum X or maximum X. True if minimum X, false if maximum X.",
                GH_ParamAccess.item,
                true);

            pManager.AddBooleanParameter(
                "Are Labels Repeated",
                "R?",
                "If labels aren't numbered, then there are two options for formatting the lettered labels. First is repeated letters, such as: AA, BB, CC,... The second is incremented letters, such as: AA, AB, AC,...",
                GH_ParamAccess.item,
                true);

            pManager.AddTextParameter(
                "Prefix to Add To Rows",
                "pR",
                "Text to add in front of the row labels.",
                GH_ParamAccess.item,
                string.Empty);

            pManager.AddTextParameter(
                "Prefix to Add To Columns",
                "pC",
                "Text to add in front of the column labels.",
                GH_ParamAccess.item,
                string.Empty);

            pManager.AddTextParameter(
                "Suffix to Add To Rows",
                "sR",
                "Text to add to the back of the row labels.",
                GH_ParamAccess.item,
                string.Empty);

            pManager.AddTextParameter(
                "Suffix to Add To Columns",
                "sC",
                "Text to add to the back of the column labels.",
                GH_ParamAccess.item,
                string.Empty);

            pManager[0].Optional = true;
        }



        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(
                new Param_GridPreview(),
                "Grid Preview Options",
                "O",
                "Grid Preview Options",
                GH_ParamAccess.item);
        }



        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A fresh GH_Linetype is what reaches GridPreview when the optional Linetype input is
            // empty, because GetData leaves the local untouched when it finds no data.
            GH_Linetype linetype = new GH_Linetype();
            double textSize = 0;
            double offsetDist = 0;
            // The remaining locals repeat the input defaults, so they only matter when GetData
            // cannot read an input.
            int rStart = 1;
            int cStart = 1;
            bool rIsNum = true;
            bool cIsNum = false;
            bool rYMin = true;
            bool cXMin = true;
            bool areRepeated = true;
            string rStr = string.Empty;
            string cStr = string.Empty;
            string rEndStr = string.Empty;
            string cEndStr = string.Empty;
            DA.GetData(0, ref linetype);
            DA.GetData(1, ref textSize);
            DA.GetData(2, ref offsetDist);
            DA.GetData(3, ref rStart);
            DA.GetData(4, ref cStart);
            DA.GetData(5, ref rIsNum);
            DA.GetData(6, ref cIsNum);
            DA.GetData(7, ref rYMin);
            DA.GetData(8, ref cXMin);
            DA.GetData(9, ref areRepeated);
            DA.GetData(10, ref rStr);
            DA.GetData(11, ref cStr);
            DA.GetData(12, ref rEndStr);
            DA.GetData(13, ref cEndStr);

            // Only exactly 0 is replaced with 1 and a warning; a negative starting number passes
            // through unchanged. In Grid From Grid Lines, a 0 in one slot of a line path places
            // the line in the other group's slot pattern: rows are {row;0} and columns are
            // {0;column}. A start of 0 would put a line at {0;0}, where that pattern no longer
            // tells a row from a column.
            if (rStart == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, @"Starting row number can not be 0, because path with 0 index is used for non-intersecting grid lines.");
                rStart = 1;
            }
            if (cStart == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, @"Starting column number can not be 0, because path with 0 index is used for non-intersecting grid lines.");
                cStart = 1;
            }



            // Each setting is copied by name, so one GridPreview carries the linetype, sizes,
            // numbering, ordering and label text options together.
            GridPreview gridPreview = new GridPreview()
            {
                GH_Linetype = linetype,
                TextSize = textSize,
                OffsetDist = offsetDist,
                StartingRowNumber = rStart,
                StartingColumnNumber = cStart,
                IsRowNumbers = rIsNum,
                IsColumnNumbers = cIsNum,
                FirstRowMinY = rYMin,
                FirstColumnMinX = cXMin,
                AreLabelsRepeated = areRepeated,
                PrefixRow = rStr,
                PrefixColumn = cStr,
                SuffixRow = rEndStr,
                SuffixColumn = cEndStr
            };

            DA.SetData(0, gridPreview);
        }
    }
}
