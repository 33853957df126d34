/*
 * Orients copies of the input geometry onto pairs of points. Points are taken two at a time, and
 * each pair gives an X direction from its first point to its second, plus an anchor. The two
 * boolean inputs flip that direction, move the anchor to the other point, or both. For each pair,
 * every object is mapped from its source plane (the wired plane or its own embedded plane) onto a
 * target plane at the anchor. It is then copied once per height value along the target Y vector.
 * Output is grouped by pair, then by object.
 */
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using MiveMex.GH_Custom;


namespace MiveMex.Components
{
    /// <summary>
    /// Component for orienting material objects to an orientation plane where the X-axis
    /// is defined with a pair of points and the Y-Axis is provided with from an extra input.
    /// </summary>
    public class Comp_OrientToPoints : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the Comp_OrientToPoints class.
        /// </summary>
        public Comp_OrientToPoints()
          : base("Orient to Points", "Orient2Pt", "Orient material objects from their original plane to a derived plane from 2 points.", "MiveMex", "   Placement Tools")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Geometry to orient to provided Z vector and the X vector produced from the given points.", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Geometry Plane", "Pl", "Plane to use as the base plane for the provided geometry. If the geometry provided is a Material Object or a Material Section with a plane data, the plane data inside can be used.", GH_ParamAccess.item);
            // Consecutive points form pairs in list order, so the order decides which point starts
            // each X direction.
            pManager.AddPointParameter("Placement Points on XY", "Pt", "Even number of points for determining the X-axis of the orientation plane. These points need to be located on the XY plane, otherwise, their Z values will be removed.", GH_ParamAccess.list);
            pManager.AddVectorParameter("New Y-Axis", "Y'", "Y vector of the orientation plane. If nothing is plugged in, then the geometry will only be moved and rotated around it's Z-Axis. But if a vector is provided, then the geometry will be oriented accordingly.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Copy Objects to Height", "U", "Copy and move objects to different heights from the given placement points. Upwards direction is the new Y-Axis of the plane.", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Change Direction in Place", "D?", "Change the directions of Material Objects and change the position points to the second point in the point couple.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Change Position Point", "P?", "Change the point (from the point couple) which the material objects are placed on without changing the direction.", GH_ParamAccess.item, false);
            pManager[1].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Oriented Geometry", "G", "Oriented geometry.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // 1. DECLARE VARIABLES AND OUTPUT
            var geos = new List<IGH_GeometricGoo>();
            var geoPl = Plane.Unset;
            var pointsOnXY = new List<Point3d>();
            List<double> zs = new List<double>();
            var yVect = Vector3d.ZAxis;
            bool isOppositeDir = false;
            bool isChangePos = false;

            // 2. ACCESS AND VALIDATE INPUT
            DA.GetDataList(0, geos);
            // True only when a plane is wired, and that plane then overrides the planes carried by
            // the objects.
            bool isGeoPlaneInput = DA.GetData(1, ref geoPl);
            DA.GetDataList(2, pointsOnXY);
            bool isYVectForNewAxis = DA.GetData(3, ref yVect);
            DA.GetDataList(4, zs);
            DA.GetData(5, ref isOppositeDir);
            DA.GetData(6, ref isChangePos);
            yVect.Unitize();

            var orientedGeo = new List<IGH_GeometricGoo>();
            bool doAllHavePlanes = ObjectWithPlane.DoAllHavePlanes(geos);
            bool isAllObjectsWithPlane = false;
            if (!isGeoPlaneInput && !doAllHavePlanes)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Some of the geometry provided doesn't have plane data inside and a plane is not provided to the \"Geometry Plane\" Parameter. \nFor the orient operation to succeed, either all the geometry should have plane dataor a plane should be provided to the \"Geometry Plane\" Parameter.");
                return;
            }
            // Embedded planes are used only without a wired plane; the check above has already
            // shown every object has one in that case.
            isAllObjectsWithPlane = !isGeoPlaneInput;
            // A pair needs two points, so zero or one point stops with a warning and sets no
            // output.
            if (pointsOnXY.Count < 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There are not enough points. There needs to be at least 2 points.");
                return;
            }

            // 3. EXPRESS THE VARIABLE
            for (int i = 0; i + 1 < pointsOnXY.Count; i += 2)
            {
                var pt1 = pointsOnXY[i];
                var pt2 = pointsOnXY[i + 1];

                // Taken before any flip, always from the first point of the pair to the second.
                var lineDir = pt2 - pt1;
                var anchorPt = pt1;

                // Both booleans are checked together, giving four cases. Reversed only: the X axis
                // flips and the anchor becomes pt1 + (pt2 - pt1) = pt2, so the object keeps its
                // place on the pair. Moved only: the object sits on pt2 facing the same way.
                // Both: it stays on pt1 with a flipped X axis.
                if (isOppositeDir & !isChangePos)
                {
                    anchorPt = pt1 + lineDir;
                    lineDir.Reverse();
                }
                else if(!isOppositeDir & isChangePos)
                {
                    anchorPt = pt2;
                }
                else if (isOppositeDir & isChangePos)
                {
                    lineDir.Reverse();
                }
                // Unitized after the flip cases so the target plane gets a unit X. With both
                // booleans false, none of the branches run: the anchor stays at pt1 and the
                // direction runs from pt1 to pt2.
                lineDir.Unitize();

                foreach (IGH_GeometricGoo geo in geos)
                {
                    var geoPlane = (isAllObjectsWithPlane) ? ((geo as IObjectWithPlane).Plane) : geoPl;

                    // Without a wired Y this is recomputed for every object and every pair, so it
                    // follows each pair's direction. Example: a world XY source plane with
                    // direction (0,1,0) gives Y = (0,0,1) × (0,1,0) = (-1,0,0). The target plane
                    // then has Z = (0,0,1) and is the source turned a quarter about Z.
                    if (!isYVectForNewAxis) yVect = Vector3d.CrossProduct(geoPlane.ZAxis, lineDir);

                    // DERIVE THE ORIENTATION PLANE
                    var targetPlane = new Plane(anchorPt, lineDir, yVect);

                    // PlaneToPlane maps the source plane's origin and axes onto the target, so the
                    // object's position relative to its own plane is kept at the anchor.
                    var geoTransform = Transform.PlaneToPlane(geoPlane, targetPlane);
                    var movedGeo = geo.DuplicateGeometry().Transform(geoTransform);
                    orientedGeo.Add(movedGeo);
                    // if there are other copies to make
                    foreach (double zTranslation in zs)
                    {
                        // Offsets follow the target Y. For example, four points (two pairs), three
                        // objects and one height give 2 × 3 × 2 = 12 outputs.
                        var upwardsMove = Transform.Translation(yVect * zTranslation);
                        var heightCopy = movedGeo.DuplicateGeometry().Transform(upwardsMove);
                        orientedGeo.Add(heightCopy);
                    }
                }
            }
            // 4. SET THE OUTPUT
            DA.SetDataList(0, orientedGeo);
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources._obj_ori_points_001;
        public override Guid ComponentGuid => new Guid("0b66bec9-9f5f-4f0b-a1aa-f7b2d296b5a1");
    }
}
