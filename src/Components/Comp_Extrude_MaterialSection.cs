/*
 * Extrudes each material profile of a section and returns one capped MaterialBrep per profile,
 * keeping the profile's material name and colour. SolveInstance takes the direction from the input
 * or from the section plane's Z axis and scales it to the total distance. It then picks the side:
 * down flips the vector, both shifts each profile back by half the vector so the solid straddles
 * the plane, and up leaves it unchanged. The active document's tolerance and unit scale factor go
 * into every MaterialBrep.
 */
using MiveMex.Architecture;
using MiveMex.Parameters;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Expressions;

using Rhino;
using Rhino.Geometry;

using System;
using System.Collections.Generic;

namespace MiveMex.Components
{
    public class Comp_Extrude_MaterialSection : GH_Component
    {
        public Comp_Extrude_MaterialSection() : base("Profile Extrude To Sides",
            "|Extrude|", "Extrude a profile to different sides (or both).", "MiveMex", "    Modelling Tools") { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialSection(), "Profile Curve", "C", "Profile data for sweep operation. " +
                "Can be material Section, material profile or a closed planar curve.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Total Extrude Distance", "D", "Total extrusion distance towards " +
                "the desired side.", GH_ParamAccess.item);
            pManager.AddVectorParameter("Extrusion Vector", "V", "Default is Z-Axis of the profile plane. " +
                "If profile plane doesn't exist and" +
                "it cannot be automatically calculated, Z-Axis of World XY-Plane will be used.", GH_ParamAccess.item);
            // The default of 1 means an unconnected side input extrudes to both sides.
            pManager.AddIntegerParameter("Extrusion Side", "S", "Which side to extrude the profile. \n" +
                "0 for down,\n" +
                "1 for both sides,\n" +
                "2 for up.\n" +
                "Default is both sides.",
                GH_ParamAccess.item, 1);

            // Only the vector is optional; when it is left Unset, it is replaced by the section
            // plane's Z axis below.
            pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialBrep(), "Material Brep", "MB", "Material Brep object", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MaterialSection materialSection = new MaterialSection();
            double totalDistance = double.NaN;
            Vector3d extrudeVector = Vector3d.Unset;
            int extrudeSide = 1;

            DA.GetData(0, ref materialSection);
            DA.GetData(1, ref totalDistance);
            DA.GetData(2, ref extrudeVector);
            DA.GetData(3, ref extrudeSide);

            // Set extrude side and extrude vector
            extrudeSide %= 3;
            extrudeVector = extrudeVector == Vector3d.Unset ?
                materialSection.Plane.ZAxis : extrudeVector;
            // Unitizing before scaling makes the final length equal totalDistance, whatever the
            // length of the supplied vector.
            extrudeVector.Unitize();

            Vector3d translationVector = Vector3d.Zero;

            // And add correct magnitude to it.
            extrudeVector *= totalDistance;

            // Flip the vector if the direction was DOWN.
            if (extrudeSide == 0)
            {
                extrudeVector = -extrudeVector;
            }
            if (extrudeSide == 1)
            {
                // Both sides: e.g. a distance of 10 moves each profile back 5 along the vector, so
                // the extrusion runs from -5 to +5 about the profile plane.
                translationVector = (extrudeVector * -1) / 2.0;
            }
            // Will be 2 otherwise.

            // Get Doc Settings
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            double scaleFactor = DocSettings.UnitScaleFactorFromUnitSystem(RhinoDoc.ActiveDoc.ModelUnitSystem);

            List<MaterialBrep> materialBreps = new List<MaterialBrep>();
            foreach (var profile in materialSection.MaterialProfiles)
            {
                // Create Curve
                Curve moved = profile.ClosedPlanarCurve.DuplicateCurve();
                moved.Translate(translationVector);

                // CapPlanarHoles adds end caps to the open extruded surface within the document
                // tolerance.
                Brep extruded = Surface.CreateExtrusion(moved, extrudeVector).
                    ToBrep().CapPlanarHoles(tol);

                // Add Output to list
                materialBreps.Add(new MaterialBrep(extruded, profile.MaterialName,
                    profile.Color, scaleFactor, tol));
            }
            DA.SetDataList(0, materialBreps);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.extrude5_1;

        public override Guid ComponentGuid => new Guid("3dedaa5f-4c05-46c0-a37a-1fa574bb4ca2");
    }
}
