/*
 * Collects six optional settings into an Options_Offset value for the Offset Curve component.
 * SolveInstance seeds each setting with a default that applies when its input is unconnected, then
 * reads the inputs in order. It copies them onto a new Options_Offset and outputs it as a single
 * item. The angle and distance defaults are negative and positive infinity.
 */
using System;

using Grasshopper.Kernel;
using Grasshopper.Documentation;

using Rhino;
using Rhino.Geometry;
using Rhino.Display;

using MiveMex.Geometry;
using MiveMex.Parameters;
using MiveMex.GH_Custom;

namespace MiveMex.Components
{
    public class Comp_OffsetOpts : GH_Component
    {
        public Comp_OffsetOpts() : base("Offset Curve Options", "OffsetOpts", "Offset curve options.", 
            "MiveMex", "    Modelling Tools")
        { }

        public override GH_Exposure Exposure => GH_Exposure.primary | GH_Exposure.obscure;

        // Display
        protected override System.Drawing.Bitmap Icon => Properties.Resources._curveOffsetOpts_005;
        public override Guid ComponentGuid => new Guid("ed2227e8-0b8d-4b2e-9d43-f1404cfacc7f");
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Chamfer If Angle or Distance", "Ch", 
                "If values are passed in to both the angle parameter and the distance parameter of offset options, " +
                "make this parameter true if the corner should be chamfered while only one of " +
                "the measures is correct and false if the corner should be chamfered only when both of the criterions are fulfilled. " +
                "Default is true.",
                GH_ParamAccess.item);
            pManager.AddNumberParameter("Max Angle for Chamfer", "A",
                "Maximum angle (in degrees) between two segments for chamfer.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Min Dist for Chamfer", "D",
                "Maximum distance from offset corner before chamfer operation is done.", GH_ParamAccess.item);
            // Input order differs from property order: index 3 is the plane normal and index 4 the
            // trim flag, and SolveInstance reads them by these indices.
            pManager.AddVectorParameter("Offset Plane Normal", "V",
                "Normal vector for offset plane. Default offset plane is XY-Plane, and normal vector is Z-Axis.",
                GH_ParamAccess.item);
            pManager.AddBooleanParameter("Trim Ends", "T", 
                "Trim ends of offset curve with circular if start point is closer than the offset distance.",
                GH_ParamAccess.item);
            pManager.AddBooleanParameter("Change Offset Direction", "Cd",
                "Change the direction of offset.",
                GH_ParamAccess.item);

            // All six inputs are optional, so the component yields options even with nothing
            // connected.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_OffsetOpts(),
                "Offset Options", "O", "Offset curve options", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool chamferIfAngleOrDist = true;
            // Defaults: chamfer when either test passes, angle limit negative infinity, distance
            // limit positive infinity, trim ends on, direction unchanged, and offset plane normal
            // along world Z.
            double maxAngleChamfer = double.NegativeInfinity;
            double minDistForChamfer = double.PositiveInfinity;
            bool trimEndsWithCircular = true;
            bool reverse = false;
            Vector3d offsetPlaneNormal = Vector3d.ZAxis;

            // Get
            DA.GetData(0, ref chamferIfAngleOrDist);
            // The angle input is described in degrees and is passed to
            // ChamferIfAngleAtCornerIsLessThan unchanged, with no conversion here.
            DA.GetData(1, ref maxAngleChamfer);
            DA.GetData(2, ref minDistForChamfer);
            DA.GetData(3, ref offsetPlaneNormal);
            DA.GetData(4, ref trimEndsWithCircular);
            DA.GetData(5, ref reverse);

            // A new Options_Offset is filled on every solve, so no settings carry over between
            // runs.
            var optionsOffset = new Options_Offset();
            optionsOffset.ChamferIfAngleOrDistIsCorrect = chamferIfAngleOrDist;
            optionsOffset.ChamferIfAngleAtCornerIsLessThan = maxAngleChamfer;
            optionsOffset.ChamferIfDistFromCornerIsMoreThan = minDistForChamfer;
            optionsOffset.TrimEndsWithCircularDistance_IfNecessary = trimEndsWithCircular;
            // The reverse flag is copied to ChangeOffsetDirection; a boolean toggle on this input
            // flips the offset side, as the Offset Curve options input describes.
            optionsOffset.ChangeOffsetDirection = reverse;
            optionsOffset.OffsetPlaneNormal = offsetPlaneNormal;

            // Set
            DA.SetData(0, optionsOffset);
        }
    }
}
