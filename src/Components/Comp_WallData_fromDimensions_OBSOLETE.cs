/*
 * Builds old-style wall data from a rectangular section, given by height and thickness, and a list
 * of base curves. A closed rectangle that is thickness wide and height tall is drawn on the world
 * XY plane. A reference point on it, chosen by the origin text, becomes the origin of the section
 * plane. The rectangle is wrapped as a MaterialProfile with a material name and optional colour,
 * and that profile is placed in one MaterialSection. Each base curve is then split into segments,
 * and one WallData_old is produced per segment, all built with that section.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MiveMex.Architecture;
using MiveMex.Geometry;
using MiveMex.Properties;
using MiveMex.Parameters;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

using Rhino;
using Rhino.Geometry;

namespace MiveMex.Components
{
    public class Comp_WallData_fromDimensions_OBSOLETE : GH_Component
    {
        public Comp_WallData_fromDimensions_OBSOLETE() : base(
            "Wall Data from Dimensions (OLD)",
            "WallData",
            "This is the old component for constructing wall data from section dimensions and base curves.",
            "MiveMex",
            "      Architectural Elements")
        { }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.obscure; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The input is text and is parsed below by Enum.Parse against PointPosition. It must
            // therefore be a PointPosition name such as BottomMiddle or a numeric string; any
            // other text makes Enum.Parse throw.
            string originOptionsText = "An integer parameter for different division methods options:\n0 = BottomMiddle\n1 = BottomRight\n2 = BottomLeft\nDefault is 0.";

            pManager.AddCurveParameter("Base Wall Curves", "W", "Wall curves used for sweeping the section curves", GH_ParamAccess.list);
            pManager.AddNumberParameter("Height", "H", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("Thickness", "T", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Plane Origin of Curve Section", "L", originOptionsText, GH_ParamAccess.item, "BottomMiddle");
            pManager.AddTextParameter("Material", "M", "", GH_ParamAccess.item, MaterialDefaults.GenericMaterial);
            pManager.AddColourParameter("Preview-Bake Color", "C", "Preview and bake color for this Material Profile.", GH_ParamAccess.item);

            // Only material and colour are optional. The origin text has its own default, and
            // material falls back to MaterialDefaults.GenericMaterial.
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_WallData(), "Wall Data", "WD", "Wall data for producing wall geometry.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> baseWallCurves = new List<Curve>();
            double height = double.NaN, thickness = double.NaN;
            string origStr = "BottomMiddle";
            string materialName = MaterialDefaults.GenericMaterial;
            System.Drawing.Color col = System.Drawing.Color.White;


            DA.GetDataList(0, baseWallCurves);
            DA.GetData(1, ref height);
            DA.GetData(2, ref thickness);
            DA.GetData(3, ref origStr);
            DA.GetData(4, ref materialName);
            // colGiven records whether the colour input had data. The White starting value is
            // never copied onto the profile; when no colour is given, the profile keeps whatever
            // colour MaterialProfile sets itself.
            bool colGiven = DA.GetData(5, ref col);

            // Corners at the origin and at (thickness, height, 0) make X span the thickness and Y
            // span the height. For example, T = 0.2 and H = 3 give a 0.2 by 3 rectangle.
            Curve baseSecCurve = new Rectangle3d(Plane.WorldXY, Point3d.Origin, new Point3d(thickness, height, 0)).ToNurbsCurve().ReverseCurve(false);
            PointPosition origPos = (PointPosition)Enum.Parse(typeof(PointPosition), origStr);
            // MaterialSection.PointLocation picks the point on the thickness-by-height rectangle
            // for the chosen position. The plane built from it below has that point as its origin
            // and the world Z axis as its normal.
            Point3d botRefPt = MaterialSection.PointLocation(thickness, height, origPos);
            

            MaterialProfile baseSecProfile = new MaterialProfile(baseSecCurve, materialName);
            if (colGiven)
            {
                baseSecProfile.Color = col; 
            }
            // This one section is passed to every WallData_old created in the loop, so all walls
            // from this solve share its profile and plane.
            MaterialSection wallSection = new MaterialSection(baseSecProfile, new Plane(botRefPt, Vector3d.ZAxis));


            List<WallData_old> wallData = new List<WallData_old>();


            foreach (Curve wallBase in baseWallCurves)
            {
                // Polylines and polycurves break into their pieces; for example, a closed
                // four-sided polyline yields four walls. When DuplicateSegments returns no pieces,
                // the else branch uses the whole base curve as a single wall.
                Curve[] curveSegments = wallBase.DuplicateSegments();
                if(curveSegments.Any())
                {
                    foreach (Curve baseSegment in curveSegments)
                    {
                        wallData.Add(new WallData_old(baseSegment, wallSection));
                    }
                }
                else
                {
                    wallData.Add(new WallData_old(wallBase, wallSection));
                }
            }


            DA.SetDataList(0, wallData);
            
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources._dim_grad_blackSill; }
        }


        public override Guid ComponentGuid => new Guid("80b2c708-9e0c-4071-93b9-6c6c831c6e28");
    }
}
