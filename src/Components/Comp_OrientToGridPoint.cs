/*
 * Places copies of the input geometry on one grid point of a structural grid. Each object's source
 * plane is either the plane wired to input 1 or the plane the object carries. It is mapped by a
 * plane-to-plane transform onto a target plane at the grid point, whose X axis is the point's row
 * or column vector. The Y axis comes from the optional Y input or, without one, is derived per
 * object from its source plane's Z axis. Each placed object is then copied once per height value,
 * offset along that Y vector.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using MiveMex.Architecture;
using MiveMex.GH_Custom;
using MiveMex.Parameters;

namespace MiveMex.Components
{
    /// <summary>
    /// Component for placing a structural vertical element to a column & row network 
    /// of grid points. Grid points hold information about which columns and rows it is 
    /// placed. This information is used to orient the structural element accordingly.
    /// </summary>
    public class Comp_OrientToGridPoint : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the Comp_OrientToGridPoint class.
        /// </summary>
        public Comp_OrientToGridPoint()
          : base("Orient to Grid Point", "OrientGridPt", "Copy and orient a vertical structural element (as a Material Object) to grid points on a structural grid.", "MiveMex", "   Placement Tools")
        {
        }
        /// <summary>
        /// Grasshopper finds the component in saved definitions by this id, so changing it orphans
        /// existing instances.
        /// </summary>
        public override Guid ComponentGuid => new Guid("fd9793a8-e511-4af8-b3e7-aa228d56624d");
        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources._obj_ori_gridpoints_0;

        /// <summary>
        /// Indexes here must match the GetData calls in SolveInstance. Inputs 1 and 3 may be left
        /// empty, which SolveInstance detects from the false result of GetData. Input 4 then stays
        /// an empty list, and no height copies are made.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Geometry to orient to provided Z vector and the X vector produced from the given points.", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Geometry Plane", "Pl", "Plane to use as the base plane for the provided geometry. If the geometry provided is a Material Object or a Material Section with a plane data, the plane data inside can be used.", GH_ParamAccess.item);
            pManager.AddParameter(new Param_GridPoint(), "Grid Points", "G", "", GH_ParamAccess.item);
            pManager.AddVectorParameter("New Y-Axis", "Y'", "Y vector of the orientation plane. If nothing no vector is plugged in, then the geometry will only be moved and rotated around it's Z-Axis. But if a vector is provided, then the geometry will be oriented accordingly.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Copy Objects to Height", "U", "Copy and move objects to different heights from the given placement points. Upwards direction is the new Y-Axis of the plane.", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Parallel to Row?", "P", "If true geometry is oriented paralell to the row vector data inside the grid point. If false, it is oriented to column vector.", GH_ParamAccess.item, true);
            pManager[1].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Oriented Geometry", "G", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // 1. DECLARE VARIABLES AND OUTPUT
            var geos = new List<IGH_GeometricGoo>();
            var geoPl = Plane.Unset;
            GridPoint gridPt = null;
            var yVect = Vector3d.ZAxis;
            List<double> zs = new List<double>();
            bool isParallelToRow = true;

            // 2. ACCESS AND VALIDATE INPUT
            DA.GetDataList(0, geos);
            // The result records whether a plane was wired, and it decides below whether that
            // plane or each object's own plane is the source plane.
            bool isGeoPlaneInput = DA.GetData(1, ref geoPl);
            DA.GetData(2, ref gridPt);
            bool isYVectForNewAxis = DA.GetData(3, ref yVect);
            DA.GetDataList(4, zs);
            DA.GetData(5, ref isParallelToRow);
            // Unitized so the height offsets below are in model units.
            yVect.Unitize();

            var orientedGeo = new List<IGH_GeometricGoo>();
            bool doAllHavePlanes = ObjectWithPlane.DoAllHavePlanes(geos);
            bool isAllObjectsWithPlanes = false;
            if (!isGeoPlaneInput && !doAllHavePlanes)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Some of the geometry provided doesn't have plane data inside and a plane is not provided to the \"Geometry Plane\" Parameter. \nFor the orient operation to succeed, either all the geometry should have plane data or a plane should be provided to the \"Geometry Plane\" Parameter.");
                return;
            }
            // A wired plane takes precedence. Embedded planes are read only when no plane was
            // supplied, and by then the check above has shown that every object carries one.
            isAllObjectsWithPlanes = !isGeoPlaneInput;
            var planeVector = (isParallelToRow) ? gridPt.Vector_Row : gridPt.Vector_Col;
            // 3. EXPRESS THE VARIABLE
            foreach (IGH_GeometricGoo geo in geos)
            {
                var geoPlane = (isAllObjectsWithPlanes) ? (geo as IObjectWithPlane).Plane : geoPl;

                // Z cross X gives the Y of a right-handed frame, so the target Z becomes the
                // source Z with any part along the grid vector removed. Example: source plane
                // world XY and row vector (1,0,0) give Y = (0,1,0), so the target plane is
                // parallel to XY at the grid point.
                if (!isYVectForNewAxis) yVect = Vector3d.CrossProduct(geoPlane.ZAxis, planeVector);
                // Rhino keeps X along the first vector and turns the second into a perpendicular Y
                // in the same plane, so Y only has to be non-parallel to the grid vector.
                var targetPlane = new Plane(gridPt.Point, planeVector, yVect);

                var geoTransform = Transform.PlaneToPlane(geoPlane, targetPlane);
                var movedGeo = geo.DuplicateGeometry().Transform(geoTransform);
                orientedGeo.Add(movedGeo);
                // if there are other copies to make
                foreach (double zTranslation in zs)
                {
                    // Offsets run along the target Y axis, not world Z. For example, heights 3 and
                    // 6 with two input objects give six outputs, each placed object followed by
                    // its two raised copies.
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
