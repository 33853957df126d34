/*
 * Moves geometry by a single translation built from distances along the axes of a chosen plane.
 * SolveInstance scales the plane's X, Y and Z axes by the three offsets and sums them into one
 * vector. It applies that transform to a duplicate of each input object, keeping the input order.
 * With no plane, the world XY plane is used, and any offset left unconnected defaults to zero.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Documentation;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.Geometry;

using MiveMex.Geometry;
using MiveMex.Architecture;

namespace MiveMex.Components
{
    public class Comp_OffsetObjectPlanar : GH_Component
    {
        public Comp_OffsetObjectPlanar() : base(
            "Offset Geometry Planar", "OffsetGeo", "Move the object on a plane parallel to its axes.", "MiveMex", "   Placement Tools")
        { }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        public override Guid ComponentGuid => new Guid("c62417e5-1583-4ee7-a682-22cdfedef68e");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.offsetGEO_3;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Geometry to move planarly.", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Plane", "P", "Plane for move vectors.", GH_ParamAccess.item);

            // Move Vectors
            pManager.AddNumberParameter("X Offset Distance", "X", "Distance to move in the plane X direction", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Y Offset Distance", "Y", "Distance to move in the plane Y direction", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Z Offset Distance", "Z", "Distance to move in the plane Z direction", GH_ParamAccess.item, 0);

            // Plane and offsets are optional; only the geometry list must be connected.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Moved geometry.", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<IGH_GeometricGoo> objRefs = new List<IGH_GeometricGoo>();
            // WorldXY stays if no plane is supplied, so the offsets then act along world X, Y and
            // Z.
            Plane plane = Plane.WorldXY;
            double xOff = 0.0;
            double yOff = 0.0;
            double zOff = 0.0;

            DA.GetDataList(0, objRefs);
            DA.GetData(1, ref plane);
            DA.GetData(2, ref xOff);
            DA.GetData(3, ref yOff);
            DA.GetData(4, ref zOff);

            // With WorldXY and offsets X 2, Y 0, Z 3, the three scaled axes sum to the vector
            // (2,0,3).
            var xAxisVec = plane.XAxis * xOff;
            var yAxisVec = plane.YAxis * yOff;
            var zAxisVec = plane.ZAxis * zOff;

            // One transform serves every object, so all objects move by exactly the same vector.
            Transform translation = Transform.Translation(xAxisVec + yAxisVec + zAxisVec);

            List<IGH_GeometricGoo> objRefsOutput = new List<IGH_GeometricGoo>();
            foreach (var objRef in objRefs)
            {
                // Transform returns the moved goo, so the list can be rebuilt with the output in
                // the same order as the input. A duplicate is moved, so the input stays unchanged.
                objRefsOutput.Add(objRef.DuplicateGeometry().Transform(translation));
            }

            DA.SetDataList(0, objRefsOutput);
        }
    }
}
