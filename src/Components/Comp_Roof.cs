using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using MiveMex.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MiveMex.Geometry;
using MiveMex.Architecture;
using GH_IO.Serialization;

using MiveMex.GH_Custom;
using Panel = System.Windows.Forms.Panel;
using Label = System.Windows.Forms.Label;

namespace MiveMex.Components
{
    /// <summary>
    /// Grasshopper component that builds roof breps from a closed outline, one pitch for all
    /// segments plus optional per-segment overrides, and can draw each segment's index at its
    /// midpoint in the viewport.
    /// </summary>
    public class Comp_Roof : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public Comp_Roof()
          : base(displayName: "Model Roof", nickname: "|Roof|", description: "Model a simple roof from a closed polyline curve and a single roof pitch.", 
                category: "MiveMex", subCategory: "      Architectural Elements")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        public override Guid ComponentGuid => new Guid("83F19A07-7E05-45B6-A115-4BC361EDD24C");


        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
            // Closed Polyline
            pManager.AddCurveParameter("Curve", "C", "A closed polyline curve made up of linear segments.", GH_ParamAccess.item);
            // Angle of the roof segments
            pManager.AddNumberParameter("Angle", "A", "Angle of roof segments.", GH_ParamAccess.item, 0);
            // RoofData
            pManager.AddParameter(new Param_RoofSegData(),
                "RoofSegData", "R", "Roof segment angles for individual roof segments.", GH_ParamAccess.list);
            // The per-segment data is optional, so with nothing connected the roof is built from
            // the single angle alone and the list stays empty.
            pManager[2].Optional = true;
		}

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Roof Geometry
            pManager.AddBrepParameter("Breps", "B", "Roof Breps", GH_ParamAccess.list);
        }
        /// <summary>
        /// Display state for the index overlay; showIndices and indexSize are written to the file
        /// in Write and restored in Read under the two keys below.
        /// </summary>
        private bool showIndices;
        private ToolStripMenuItem showIndicesMenuItem;
        private Panel panel;
        private List<int> Indices = new List<int>();
        private List<Point3d> IndexLocations = new List<Point3d>();
        /// <summary>
        /// These keys are the names stored in saved documents, so renaming them means files saved
        /// earlier lose the setting.
        /// </summary>
        private readonly string showIndicesKey = "showIndices";
        private readonly string indexSizeKey = "indexSize";
        private int indexSize = 1;

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Declare placeholder variables and assign initial invalid data.
            Curve curve = null;
            double roofAngle = 0;
            var roofSegData_goo = new List<GH_RoofSegData>();

            // Attempt to fetch data
            DA.GetData(0, ref curve);
            // Angle defaults to 0 when nothing is connected, because the parameter was registered
            // with a default of 0.
            DA.GetData(1, ref roofAngle);
            DA.GetDataList(2, roofSegData_goo);

            // Tolerances
            var absoluteTol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            var radianTol = RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
            var degreeTol = RhinoDoc.ActiveDoc.ModelAngleToleranceDegrees;

            // Convert list of GH_Roof to list of normal roof segment
            var roofSegData = roofSegData_goo.ConvertAll(x => x.Value);

            // Solving section
            // Create the roof geometry by calling the function that creates a list of breps associated with a roof
            List<Brep> roofBreps = new List<Brep>();
            // Make sure the curve is closed first
            if (!curve.IsClosed)
            {
                // An open outline cannot bound a roof, so the solve stops here with no output
                // rather than passing it on to Roof.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Curve is not closed!");
                return;
            }

            // The curve is repaired before the indices are taken, so the numbers shown in the
            // viewport match the segments that Roof receives.
            curve = Utils_Curve.FixCurve(curve, absoluteTol);
            // Refreshes the overlay data on every solve, so the labels follow the current curve
            // even while they are hidden.
            GetSegmentPtsIndices(curve);

            // Generate roof and its segments
            var roof = new Roof(curve, roofAngle, roofSegData, absoluteTol, degreeTol);
            // Segments whose Brep is null are filtered out below, so a segment that failed to
            // build just produces no geometry instead of stopping the others.
            var roof_segments = roof.RoofSegments;

            // Getting the roof breps out
            roofBreps = roof_segments
                .Where(x => x.Brep != null)
                .SelectMany(x => x.Brep)
                .ToList();

            // Output section
            DA.SetDataList(0, roofBreps);
        }
        /// <summary>
        /// Numbers the segments from 0 in the order DuplicateSegments returns them; these are the
        /// indices a RoofSegData entry refers to. Both lists are replaced, never appended, so they
        /// always have the same length.
        /// </summary>
        private void GetSegmentPtsIndices(Curve curve)
        {
            var curves = curve.DuplicateSegments();
            Indices = new List<int>();
            IndexLocations = new List<Point3d>();
            for (int i = 0; i < curves.Length; i++)
            {
                Indices.Add(i);
                IndexLocations.Add(curves[i].GetMidPt());
            }
        }
        /// <summary>
        /// Adds the "Show Indices" toggle and the size panel to the component's right-click menu.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);

            showIndicesMenuItem = Menu_AppendItem(menu, "Show Indices", ShowIndicesMenuItem_Click, true, showIndices);
            // The panel is built once and reused; ProducePanel reads showIndicesMenuItem for its
            // sizing, so it has to run after the item is appended.
            if (panel == null) { ProducePanel(); }
            Menu_AppendCustomItem(menu, panel);
        }
        /// <summary>
        /// Builds a label and a numeric box sized from the menu item's height so the row lines up
        /// with the other menu entries. The box's starting value is not set from indexSize.
        /// </summary>
        private void ProducePanel()
        {
            panel = new Panel();

            var label = new Label();
            var control = new NumericUpDown();

            panel.Controls.Add(label);
            panel.Controls.Add(control);

            panel.Height = showIndicesMenuItem.Height + 1;
            panel.BackColor = System.Drawing.Color.White;

            label.AutoSize = false;
            label.Width = 80;
            label.Height = showIndicesMenuItem.Height - 1;
            label.Dock = DockStyle.Left;
            label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            label.Font = showIndicesMenuItem.Font;
            label.Text = "Index Size:";
            label.BackColor = System.Drawing.Color.White;

            control.AutoSize = false;
            control.Width = 80;
            control.Height = showIndicesMenuItem.Height - 5;
            control.Dock = DockStyle.Right;
            control.TextAlign = HorizontalAlignment.Center;
            control.BorderStyle = BorderStyle.FixedSingle;
            control.ValueChanged += NumericTextBox_ValueChanged;
        }
        private void NumericTextBox_ValueChanged(object sender, EventArgs e)
        {
            if (!(sender is NumericUpDown control)) { return; }

            // The decimal value is truncated to an int and used as the text height in
            // DrawViewportWires.
            indexSize = (int)control.Value;
            // Only the preview is redrawn; the geometry is not recomputed.
            ExpirePreview(true);
        }
        private void ShowIndicesMenuItem_Click(object sender, EventArgs e)
        {
            // Flips the flag and keeps the menu checkmark in step with it.
            showIndices = !showIndices;
            showIndicesMenuItem.Checked = showIndices;

            ExpirePreview(true);
        }
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);

            if (!showIndices) { return; }

            // Relies on Indices and IndexLocations having equal length, which GetSegmentPtsIndices
            // guarantees.
            for (int i = 0; i < Indices.Count; i++)
            {
                var index = Indices[i];
                var location = IndexLocations[i];

                args.Display.Draw2dText(index.ToString(), StaticMaterials.Diffuse, location, true, indexSize);
            }
        }
        public override bool Write(GH_IWriter writer)
        {
            var success = base.Write(writer);

            GH_Custom.Serialization.Write.Boolean(writer, showIndices, showIndicesKey);
            writer.SetInt32(indexSizeKey, indexSize);

            return success;
        }
        public override bool Read(GH_IReader reader)
        {
            var success = base.Read(reader);

            showIndices = GH_Custom.Serialization.Read.Boolean(reader, showIndicesKey);
            // GetInt32 is called without checking that the key exists, so a file that lacks
            // indexSize may not load this value.
            indexSize = reader.GetInt32(indexSizeKey);

            return success;
        }
        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// You can add image files to your project resources and access them like this:
        /// return Resources.IconForThisComponent;
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.roof_4;
    }
}
