/*
 * Turns each input curve into a family of parallel grid lines spaced Distance apart and outputs
 * them as GridLine values. SolveInstance reads all inputs once, then builds Count copies of every
 * curve at offsets 0, D, 2D and so on. Each copy is made either by a true curve offset or by a
 * rigid sideways move. Every copy is wrapped in a GridLine together with the start and end
 * infinite flags and the active document's absolute tolerance and unit scale factor.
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
    public class Comp_GridLineFromCurve : GH_Component
    {
        public Comp_GridLineFromCurve() : base(
            "Grid Line From Curve",
            "GridLine",
            "Construct a grid line to be used in the construction of a grid system.",
            "MiveMex",
            "     Structure Tools")
        {

        }



        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }



        public override Guid ComponentGuid { get { return new Guid("1f20ea8c-8056-4341-84f7-e4160571bce7"); } }



        protected override Bitmap Icon { get { return Properties.Resources.gridLine_Curve_0; } }



        /// <summary>
        /// Only the curve list is required. Start Infinite and End Infinite are optional and have
        /// no default, so when left empty GetData leaves their locals at false.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter(
                "Curve",
                "C",
                "A curve for a grid line.",
                GH_ParamAccess.list);
            pManager.AddNumberParameter(
                "Distance",
                "D",
                "Grid line distance.",
                GH_ParamAccess.item,
                0);
            pManager.AddIntegerParameter(
                "Count",
                "C",
                "Grid line count.",
                GH_ParamAccess.item,
                1);
            pManager.AddBooleanParameter(
                "Start Infinite",
                "S?",
                "",
                GH_ParamAccess.item);
            pManager.AddBooleanParameter(
                "End Infinite",
                "E?",
                "",
                GH_ParamAccess.item);
            pManager.AddBooleanParameter(
                "Change Offset Direction",
                "O?",
                "Change the offset direction of the grids.",
                GH_ParamAccess.item,
                false);
            pManager.AddBooleanParameter(
                "Move of Offset Curve",
                "M?",
                "Move or offset the curve.",
                GH_ParamAccess.item,
                false);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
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
            List<Curve> crvs = new List<Curve>();
            double dist = 0;
            int count = 0;
            bool startInf = false;
            bool endInf = false;
            bool isChangeDir = false;
            bool isMove = false;

            DA.GetDataList(0, crvs);
            DA.GetData(1, ref dist);
            DA.GetData(2, ref count);
            DA.GetData(3, ref startInf);
            DA.GetData(4, ref endInf);
            DA.GetData(5, ref isChangeDir);
            DA.GetData(6, ref isMove);

            // Both values come from whichever Rhino document is active at solve time, and every
            // GridLine built below receives them unchanged.
            double absTol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            double unitScaleFactor = DocSettings.UnitScaleFactorFromUnitSystem(RhinoDoc.ActiveDoc.ModelUnitSystem);

            List<GridLine> outLines = new List<GridLine>();

            // The output list is flat: all copies of the first curve come before those of the
            // second, in input order.
            foreach (Curve crv in crvs)
            {
                // tempDist restarts at 0 for each curve, so the first copy of every curve lies on
                // the curve itself. With Distance 3 and Count 3 the copies sit at 0, 3 and 6; a
                // Count of 0 or less yields nothing for that curve.
                double tempDist = 0;
                for (int i = 0; i < count; i++)
                {
                    Curve offsetCrv;

                    if (!isMove)
                    {
                        offsetCrv = Utils_Curve.Offset(
                       crv,
                       tempDist,
                       isChangeDir,
                       absTol);
                    }
                    else
                    {
                        // The side step is perpendicular to the straight chord from start to end,
                        // crossed with world Z, so it is horizontal. A chord along +X gives X × Z
                        // = (0,-1,0), which moves copies toward -Y. A chord parallel to Z, or of
                        // zero length, gives a zero cross product.
                        Vector3d direction = (crv.PointAtEnd - crv.PointAtStart);
                        direction.Unitize();
                        Vector3d normal = Vector3d.CrossProduct(direction, Vector3d.ZAxis);
                        normal.Unitize();

                        // The copy is translated rather than the input, since Translate changes
                        // the curve it is called on.
                        offsetCrv = crv.DuplicateCurve();
                        offsetCrv.Translate(normal * tempDist);

                    }

                    outLines.Add(new GridLine(
                        offsetCrv,
                        startInf,
                        endInf,
                        unitScaleFactor,
                        absTol));
                    // The distance accumulates after each copy is added, so the i-th copy
                    // (counting from 0) sits at i × Distance.
                    tempDist += dist;
                }
            }

            DA.SetDataList(0, outLines);
        }
    }
}
