/*
 * Builds Wall2d records for Grasshopper from base curves, per-layer thickness text, height,
 * materials, colors, a center offset and a segment length. SolveInstance reads the seven inputs by
 * index and parses thicknesses and materials through Wall2d. It then passes everything, with the
 * document tolerances and one shared Logger, to Wall2dSolver.ProduceWalls, whose list becomes the
 * only output. Intersections between walls are not solved here, as the output description states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using MiveMex.Utils;
using MiveMex.Geometry;
using MiveMex.Parameters;
using System.Drawing;
using MiveMex.GH_Custom;

namespace MiveMex.Components.Architecture
{
    /// <summary>
    /// Wall2d data constructor component for Grasshopper.
    /// </summary>
    public class Comp_Wall_Data_Construct : GH_Component
    {
        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Grasshopper finds this component in saved definitions by this GUID, so changing it stops
        /// files that already contain the component from loading it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("DF07C42C-6AB6-45CF-99B2-A598CA76F6B6");

        public Comp_Wall_Data_Construct()
            : base("Wall2d Construct", "Wall2d"
                 , "Construct Wall2d data from polyline, wall layer thicknesses and materials."
                 + " This version doesn't support curved walls yet."
                 + " It converts the curved segments in the provided polycurves into polylines"
                 + " and solves the wall later."
                 , "MiveMex", "      Architectural Elements")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Registration order fixes the input indices that SolveInstance reads: 0 curves, 1
            // thickness text, 2 height, 3 materials, 4 colors, 5 center, 6 segment length.
            pManager.AddCurveParameter(
                "Base Curve"
                , "C"
                , "Base polyline for wall path. If a curve is provided, it will be converted to a polyline to be used for wall offset curves."
                , GH_ParamAccess.list);
            pManager.AddTextParameter(
                "Thickness"
                , "T"
                , "One or more wall thicknesses for different wall layers. Wall thickness values can be separated from each other with comma"
                , GH_ParamAccess.list);
            pManager.AddNumberParameter("Wall Height", "H", "Wall height.", GH_ParamAccess.item, 0);
            pManager.AddTextParameter(
                "Material"
                , "M"
                , "One or more material names for different wall layers. The order of material names provided should match the thickness values."
                , GH_ParamAccess.list);
            pManager.AddColourParameter(
                "Color"
                , "Co"
                , "Colors for materials provided. The number and order of colors provided should match the material names."
                , GH_ParamAccess.list);
            pManager.AddNumberParameter("Wall Center", "Ce"
                , "Wall center location along the wall thickness. Negative values for wall offset towards left of the wall, 0 for center and positive values for right offset. Default is 0 (mid)."
                , GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Segment Length", "L"
                , "If there are any base curves which are not polylines, this length value is used to convert these non-linear segments into polylines."
                + " Default is 50. The default value is there to provide an initial number which is not too small to prevent Rhino from freezing"
                + " while trying to produce preview meshes for breps with too many faces."
                , GH_ParamAccess.item, 50);
            // Only inputs 0 and 1 stay required; the optional numeric inputs fall back to their
            // registered defaults of height 0, center 0 and segment length 50.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(
                new Param_Wall2d()
                , "Wall2d"
                , "W"
                , "2D wall geometries (intersections hasn't been solved yet.)"
                , GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These initial values remain only when the matching GetData call supplies nothing.
            var baseCurves = new List<Curve>();
            var thicknessTexts = new List<string>();
            var materials = new List<string>();
            var colors = new List<Color>();
            double centerValue = -1;
            double segmentLength = 50;
            double height = 0;

            DA.GetDataList(0, baseCurves);
            DA.GetDataList(1, thicknessTexts);
            DA.GetData(2, ref height);
            DA.GetDataList(3, materials);
            DA.GetDataList(4, colors);
            DA.GetData(5, ref centerValue);
            DA.GetData(6, ref segmentLength);

            // Tolerances come from the active Rhino document, so results follow that document's
            // model settings.
            var tol = new Tol(Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceDegrees);

            // One logger instance is shared by thickness parsing and wall production.
            Logger logger = new Logger();

            // Thickness strings are parsed against the center value into layer thicknesses and
            // offset distances; false means at least one entry could not be used.
            bool validThicknessValues = Wall2d.GetWallThicknesses(thicknessTexts, centerValue, out double[] layerThicknesses, out double[] offsetDistances, logger);
            // Materials are parsed before the thickness check, but the parsed list is only used
            // when the thicknesses are valid.
            materials = Wall2d.ParseMaterials(materials);
            if (!validThicknessValues)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There seems to be invalid thickness values provided.");
                // Returning here leaves the output empty for this solve, apart from the warning.
                return;
            }

            // centerValue is passed again even though offsetDistances were already derived from
            // it; segmentLength sets how non-polyline curves are broken into straight segments.
            var walls = Wall2dSolver.ProduceWalls(baseCurves, layerThicknesses, offsetDistances, height, centerValue, segmentLength, materials, colors, logger, tol);

            DA.SetDataList(0, walls);
        }

        protected override System.Drawing.Bitmap Icon => MiveMex.Properties.Resources.wallData_new;
    }
}
