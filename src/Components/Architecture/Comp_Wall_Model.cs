/*
 * Turns a list of Wall2d records into planar wall breps with intersections solved and, for walls
 * with a height, into extruded 3D breps. SolveInstance first runs Wall2dSolver.SolveIntersections
 * on the whole list with the active document's tolerances, then reads each wall's BaseBreps. The
 * intersection step must therefore come before either output is built. Output 0 collects every
 * base brep; output 1 holds one extrusion per base brep of each wall whose Height is not zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using MiveMex.Utils;
using MiveMex.Geometry;
using MiveMex.Parameters;
using MiveMex.Architecture;
using System.Drawing;

namespace MiveMex.Components.Architecture
{
    /// <summary>
    /// Wall model component for Grasshopper.
    /// </summary>
    public class Comp_Wall_Model : GH_Component
    {
        public override GH_Exposure Exposure => GH_Exposure.primary;

        public Comp_Wall_Model()
            : base("Wall Model", "Wall"
                 , "This is the new algorithm for modelling walls. Although this is more restrictive than the older version, this is much faster (more than x50 in some cases) and generally more reliable and probably covers most of the realistic wall connections. Some of the restrictions of this algorithm include: "
                 + "\n* Works only on lines or polylines. (Curves can be input, but they will be converted to polylines.)"
                 + "\n* Works only on curves that are parallel to XY plane and which are planar."
                 + "\n* Can't solve wall connections from a wall end to a wall mid which are too close to a wall end."
                 + "\n* If a segment at end disappeares during wall intersection, that intersection can't be solved."
                 + "\n* Intersections between curve bodies (intersections where the intersection point on both of the curves are not at their ends) are also not solved."
                 , "MiveMex", "      Architectural Elements")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(
                new Param_Wall2d()
                , "WallData"
                , "WD"
                , "Wall data from the new Wall Data component."
                , GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Both outputs share the name Wall Breps and differ only in nickname and index: 0 is
            // 2D and 1 is 3D.
            pManager.AddParameter(
                new Param_MaterialBrep()
                , "Wall Breps"
                , "2D"
                , "2D wall geometries with intersections solved (With materials and colors applied if provided).)"
                , GH_ParamAccess.list);
            pManager.AddParameter(
                new Param_MaterialBrep()
                , "Wall Breps"
                , "3D"
                , "3D wall geometries with intersections solved (With materials and colors applied if provided).)"
                , GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var wallData = new List<Wall2d>();
            DA.GetDataList(0, wallData);

            var tol = new Tol(Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceDegrees);
            // Intersections are solved across the whole list at once, and BaseBreps are read only
            // afterwards, so both outputs reflect the solved geometry.
            Wall2dSolver.SolveIntersections(wallData, tol);

            var base2d = wallData.SelectMany(x => x.BaseBreps).ToList();

            var base3d = new List<MaterialBrep>();
            foreach (var wall in wallData)
            {
                // A zero height gives no 3D brep for that wall, while its 2D breps still appear in
                // output 0.
                if (wall.Height != 0)
                {
                    // The line from the origin to (0,0,Height) sets both the extrusion direction
                    // and its length; a negative height such as -3 extrudes downward, below the
                    // base plane.
                    LineCurve heightLine = new LineCurve(Point3d.Origin, new Point3d(0, 0, wall.Height));
                    foreach (var brep in wall.BaseBreps)
                    {
                        // Only the first face of each base brep is extruded, with caps; the
                        // material name, color, scale factor and tolerance are carried over from
                        // the 2D brep.
                        MaterialBrep extrudedBrep = new MaterialBrep(brep.Brep.Faces[0].CreateExtrusion(heightLine, true)
                            , brep.RhinoMaterialName, brep.Color, brep.scaleFactor, brep.tolerance);
                        base3d.Add(extrudedBrep);
                    }
                }
            }
            
            DA.SetDataList(0, base2d);
            DA.SetDataList(1, base3d);
        }

        protected override System.Drawing.Bitmap Icon => MiveMex.Properties.Resources.wall2d_new;

        public override Guid ComponentGuid => new Guid("665B00FE-EEEF-404C-A12F-AA3D104508A9");
    }
}
