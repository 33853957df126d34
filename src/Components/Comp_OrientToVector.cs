/*
 * Orients copies of the input geometry to a single point and X direction. Each object's source
 * plane, the wired plane or the one it carries, is mapped onto a target plane at the location
 * point with X along the X input. When a Y vector is wired, the target plane is built once and
 * shared by every object. Without one, Y is derived per object from its source plane's Z axis, and
 * the target plane is rebuilt. Every placed object is followed by copies offset along Y by each
 * height value.
 */
using System;
using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System.Collections.Generic;
using MiveMex.GH_Custom;

namespace MiveMex.Components
{
    /// <summary>
    /// Component for orienting material objects to a target plane based on the
    /// given plane, target point locations and orientation vectors.
    /// </summary>
    public class Comp_OrientToVector : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the Comp_OrientToVector class.
        /// </summary>
        public Comp_OrientToVector()
          : base("Orient to Vector", "OrientVect", "Orient the material object to a vector and a point.", "MiveMex", "   Placement Tools")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        public override Guid ComponentGuid => new Guid("6d784bf5-f870-4579-b18c-d9d72462ed3e");

        protected override System.Drawing.Bitmap Icon => Properties.Resources._obj_ori_001;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Geometry to orient to provided Z vector and the X vector produced from the given points.", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Geometry Plane", "Pl", "Plane to use as the base plane for the provided geometry. If the geometry provided is a Material Object or a Material Section with a plane data, the plane data inside can be used.", GH_ParamAccess.item);
            pManager.AddPointParameter("Location Point", "P", "Point for object location. These points need to be located on the XY plane, otherwise, their Z values will be removed.", GH_ParamAccess.item);
            // Not marked optional, unlike the Y input, and it fixes the target X axis for every
            // object.
            pManager.AddVectorParameter("New X-Axis", "X'", "X vector of the orientation plane.", GH_ParamAccess.item);
            pManager.AddVectorParameter("New Y-Axis", "Y'", "Y vector of the orientation plane. If nothing no vector is plugged in, then the geometry will only be moved and rotated around it's Z-Axis. But if a vector is provided, then the geometry will be oriented accordingly.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Copy Objects to Height", "U", "Copy and move objects to different heights from the given placement points.", GH_ParamAccess.list);


            // Inputs 1 and 4 may be empty, which is detected through the GetData result. An empty
            // input 5 just yields no height copies.
            pManager[1].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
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
            var pointOnXY = Point3d.Unset;

            var xVect = Vector3d.XAxis;
            // When Y is not wired, this default never reaches a placement, since Y and the target
            // plane are then recomputed for each object.
            var yVect = Vector3d.ZAxis;
            List<double> zs = new List<double>();


            // 2. ACCESS AND VALIDATE INPUT
            DA.GetDataList(0, geos);
            bool isGeoPlaneInput = DA.GetData(1, ref geoPl);
            DA.GetData(2, ref pointOnXY);
            DA.GetData(3, ref xVect);
            bool isYVectForNewAxis = DA.GetData(4, ref yVect);
            DA.GetDataList(5, zs);

            var orientedGeo = new List<IGH_GeometricGoo>();
            bool doAllHavePlanes = ObjectWithPlane.DoAllHavePlanes(geos);
            bool isAllObjectsWithPlane = false;
            if (!isGeoPlaneInput && !doAllHavePlanes)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Some of the geometry provided doesn't have plane data inside and a plane is not provided to the \"Geometry Plane\" Parameter. \nFor the orient operation to succeed, either all the geometry should have plane data or a plane should be provided to the \"Geometry Plane\" Parameter.");
                return;
            }
            // A wired plane wins over embedded planes; only without one are the objects' own
            // planes read, and the check above guarantees each has one then.
            isAllObjectsWithPlane = (isGeoPlaneInput) ? false : true;
            xVect.Unitize();
            yVect.Unitize();
            // The target plane is built once, before the loop, from the input Y axis. Without
            // one it is rebuilt below for each object from that object's computed Y.
            var targetPlane = new Plane(pointOnXY, xVect, yVect);
            // 3. EXPRESS THE VARIABLE
            foreach (IGH_GeometricGoo geo in geos)
            {
                var geoPlane = (isAllObjectsWithPlane) ? (geo as IObjectWithPlane).Plane : geoPl;

                // Example: source plane world XY and X input (1,1,0), unitized to (0.707,0.707,0),
                // give Y = (-0.707,0.707,0). The result is a plane parallel to XY, turned 45
                // degrees.
                if (!isYVectForNewAxis) yVect = Vector3d.CrossProduct(geoPlane.ZAxis, xVect);
                // So without a Y input the object is only moved and turned about its own Z axis.
                if (!isYVectForNewAxis) targetPlane = new Plane(pointOnXY, xVect, yVect);
                // The source plane is taken per object, so objects with different embedded planes
                // all land on the same target when Y is wired.
                var geoTransform = Transform.PlaneToPlane(geoPlane, targetPlane);
                var movedGeo = geo.DuplicateGeometry().Transform(geoTransform);
                orientedGeo.Add(movedGeo);
                foreach (double zTranslation in zs)
                {
                    // Uses this object's final Y, so with a wired Y every copy moves the same way.
                    // A height of 0 yields an unmoved duplicate.
                    var zMove = Transform.Translation(yVect * zTranslation);
                    var heightCopy = movedGeo.DuplicateGeometry().Transform(zMove);
                    orientedGeo.Add(heightCopy);
                }
            }
            // 4. SET THE OUTPUT
            DA.SetDataList(0, orientedGeo);
        }
    }
}
