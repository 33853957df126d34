/*
 * Builds an Options_Divide value from six optional inputs, so curve division behaviour can be set
 * once and wired into Divide Curve Segments. SolveInstance starts every setting from a default and
 * overwrites each one whose input is connected. It converts the division method text to a
 * Utils_Curve.DivisionMethod and emits the filled options object as a single item.
 */
using MiveMex.Geometry;
using MiveMex.Parameters;

using Grasshopper.Kernel;

using Rhino;
using Rhino.Geometry;

using System;

namespace MiveMex.Components
{
    public class Comp_DivideOpts : GH_Component
    {
        public Comp_DivideOpts() : base("Divide Curve Options", "|DivideOpt|", "Options for curve division by segments.",
            "MiveMex", "    Modelling Tools")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary | GH_Exposure.obscure;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The method input is text, and SolveInstance parses it with Enum.Parse, which accepts
            // either a member name or a numeric string.
            string inputTxt =
                "An integer parameter for different division methods options:\n" +
                "0 = RoundNumberUp\n" +
                "1 = RoundNumberDown\n" +
                "2 = StartFromCorners\n" +
                "3 = StartFromCornersAdaptive\n" +
                "4 = StartFromMiddle\n" +
                "5 = StartFromMiddleAdaptive\n" +
                "Default is 0.";

            pManager.AddTextParameter("Division Method", "M", inputTxt,
                GH_ParamAccess.item);
            pManager.AddBooleanParameter("Include Ends", "E",
                "Whether or not to include the start and end points of the input curve.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Include Inner Corners", "C",
                "Whether or not to include the inner corners of the input curve.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Points on First and Last Segments", "S",
                "Whether or not to divide the first and the last segments of the input curve.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Offset From Ends", "Oe", "Offset the points from the ends of the input curves.",
                GH_ParamAccess.item);
            pManager.AddNumberParameter("Offset From Inner Corners", "Oc",
                "Offset the points from the inner corners of the input curves.", GH_ParamAccess.item);

            // Every input is optional; an unconnected one leaves its default from SolveInstance in
            // place.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_DivideOpts(), "Curve Divide Options", "O",
                "Options to use during curve division.", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Defaults used when an input is unconnected: method "0", ends excluded, inner corners
            // included, first and last segments divided, and no offsets from ends or corners.
            string divisionMethodStr = "0";
            bool includeEnds = false;
            bool includeInnerCorners = true;
            bool divideFirstAndLastSeg = true;
            double offsetEnds = 0.0;
            double offsetInnerCorners = 0.0;

            DA.GetData(0, ref divisionMethodStr);
            DA.GetData(1, ref includeEnds);
            DA.GetData(2, ref includeInnerCorners);
            DA.GetData(3, ref divideFirstAndLastSeg);
            DA.GetData(4, ref offsetEnds);
            DA.GetData(5, ref offsetInnerCorners);

            // Enum.Parse is case-sensitive here and throws for text that matches no member name
            // and is not a number; a numeric string such as the default "0" is converted directly
            // to the enum value it names.
            Options_Divide opts = new Options_Divide();
            opts._DivisionMethod = (Utils_Curve.DivisionMethod)Enum.Parse(
                typeof(Utils_Curve.DivisionMethod),
                divisionMethodStr);
            opts._IncludeEnds = includeEnds;
            opts._IncludeInnerCorners = includeInnerCorners;
            opts._PointsAtFirstAndLastSegments = divideFirstAndLastSeg;
            opts._OffsetCurveEnds = offsetEnds;
            opts._OffsetCurveInnerCorners = offsetInnerCorners;

            DA.SetData(0, opts);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.curveDivideOpts0_anti;

        public override Guid ComponentGuid => new Guid("99000c5d-66cd-48e7-b265-f1f466fd91bd");
    }
}
