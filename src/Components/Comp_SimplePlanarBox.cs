/*
 * Builds one box brep in a reference plane from width, depth, a starting height and an extrusion
 * height. It wraps the box as a MaterialBrep with a material name, the document's unit scale
 * factor and tolerance, and an optional preview color. The box is centered on the plane origin in
 * X and Y and starts Zd above it along the plane normal.
 */
using Grasshopper.Kernel.Geometry;
using Rhino;
using Rhino.Geometry;
using System;
using Grasshopper.Kernel;
using MiveMex.Architecture;
using Brep = Rhino.Geometry.Brep;
using MiveMex.Parameters;
using Grasshopper.Kernel.Types;
using MiveMex.Geometry;
using Grasshopper.Kernel.Data;
using System.Drawing;

namespace MiveMex.Components
{
    public class Comp_SimplePlanarBox : GH_Component
    {
        public Comp_SimplePlanarBox()
          : base("Simple Box", "Box",
              "Model simple planar element",
              "MiveMex", "    Modelling Tools")
        {
        }

        public override Guid ComponentGuid => new Guid("0a8445ff-03d2-49ed-a505-baf9f891cf96");
        protected override Bitmap Icon => Properties.Resources.simpleBox_0;
        public override GH_Exposure Exposure => GH_Exposure.secondary | GH_Exposure.obscure;


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Appended to the plane input's description text.
            string axisOptionsText =  "0 = Minimum"
                                        + "\n1 = Middle"
                                        + "\n2 = Maximum";

            pManager.AddNumberParameter("X Dimension", "Xd", "X dimension of the vertical structural element.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Y Dimension", "Yd", "Y dimension of the vertical structural element.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Starting Height", "Zd", "Starting height of the vertical structural element.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Box Height", "H", "Total extrusion height of the vertical structural element.", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "Pl", $"Reference Plane for object orthogonal axis.\n{axisOptionsText}", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddTextParameter("Material Name", "M", "Material name for the vertical structural element.", GH_ParamAccess.item);
            pManager.AddColourParameter("Preview-Bake Color", "C", "Preview and bake color for this brep.", GH_ParamAccess.item);

            // Starting height, material and color are optional; the locals below hold their
            // fallbacks (0, MaterialDefaults.GenericMaterial and white).
            pManager[2].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialBrep(), "Box", "B", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double Xdim = 0;
            double Ydim = 0;
            double Zdim = 0;
            double Hdim = 0;
            Plane planeToDrawBox = Plane.WorldXY;
            string materialToUse = MaterialDefaults.GenericMaterial;
            System.Drawing.Color previewColor = System.Drawing.Color.White;

            DA.GetData(0, ref Xdim);
            DA.GetData(1, ref Ydim);
            DA.GetData(2, ref Zdim);
            DA.GetData(3, ref Hdim);
            DA.GetData(4, ref planeToDrawBox);
            DA.GetData(5, ref materialToUse);
            // The return value picks the MaterialBrep constructor, so an unplugged color is told
            // apart from an explicit white.
            bool hasPreviewColor = DA.GetData(6, ref previewColor);

            double modelTol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            double scaleFactor = DocSettings.UnitScaleFactorFromUnitSystem(RhinoDoc.ActiveDoc.ModelUnitSystem);

            // Half extents in X and Y center the box on the plane origin. Example on WorldXY with
            // Xd=4, Yd=2, Zd=1 and H=3: the corners are (-2,-1,1) and (2,1,4), a 4 by 2 by 3 box
            // lifted 1 above the plane.
            Vector3d planeX = (planeToDrawBox.XAxis * Xdim / 2);
            Vector3d planeY = (planeToDrawBox.YAxis * Ydim / 2);
            Vector3d planeZdim = planeToDrawBox.ZAxis * Zdim;
            // H is measured from the starting height, so the top sits at Zd+H along the plane
            // normal rather than at H.
            Vector3d planeTopH = planeToDrawBox.ZAxis * (Zdim + Hdim);

            Point3d bBoxStart = planeToDrawBox.Origin - planeX - planeY + planeZdim;
            Point3d bBoxTop = planeToDrawBox.Origin + planeX + planeY + planeTopH;

            // The box spans both corners in the plane's own coordinates, so corner order does not
            // matter.
            Brep boxBrep = new Box(planeToDrawBox, new Point3d[] { bBoxStart, bBoxTop }).ToBrep();

            // Without a color, the constructor that takes no color is used; with one, the color is
            // passed in alongside the material name.
            MaterialBrep mBox = hasPreviewColor ? 
                                new MaterialBrep(boxBrep, materialToUse, previewColor, scaleFactor, modelTol) :
                                new MaterialBrep(boxBrep, materialToUse, scaleFactor, modelTol);

            
            DA.SetData(0, mBox);
        }
    }
}
