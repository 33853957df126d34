/*
 * Grasshopper component that takes one Stairs3D value and exposes its stored geometry on eleven
 * outputs. Five outputs are single Breps: the whole stair, the top, the bottom and the two sides.
 * Two outputs are Brep lists for the flat risers and treads, and four are 3D curves along the top
 * and bottom of each side. Nothing is computed here, because every output reads an existing
 * property of the input. The registration order in RegisterOutputParams fixes the indexes that
 * SolveInstance writes to, so adding or reordering an output means changing both methods together.
 */
using MiveMex.Architecture;
using MiveMex.Properties;
using MiveMex.Parameters;

using Grasshopper.Kernel;

namespace MiveMex.Components
{
    public class Comp_Stairs3D_Deconstruct : GH_Component
    {
        public Comp_Stairs3D_Deconstruct() : base(
            "Staircase 3D Model Deconstruct",
            "|Stair3D|",
            "",
            "MiveMex",
            "      Architectural Elements")
        { }

        public override System.Guid ComponentGuid
        {
            get { return new System.Guid("fb749967-7120-4f26-8152-bd9c11d7883a"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Item access, so Grasshopper runs one solve per incoming Stairs3D, and a list input
            // gives one set of outputs for each stair.
            pManager.AddParameter(new Param_Stairs3D(), "Stairs3D", "3D", "Stairs 3D to deconstruct.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Stair Brep", "S", "", GH_ParamAccess.item);
            pManager.AddBrepParameter("Top Brep", "T", "", GH_ParamAccess.item);
            pManager.AddBrepParameter("Bottom Brep", "B", "", GH_ParamAccess.item);

            pManager.AddBrepParameter("Base Side Brep", "BS", "", GH_ParamAccess.item);
            pManager.AddBrepParameter("Offset Side Brep", "OS", "", GH_ParamAccess.item);

            pManager.AddBrepParameter("Flat Riser Breps", "RB", "", GH_ParamAccess.list);
            pManager.AddBrepParameter("Flat Tread Breps", "TB", "", GH_ParamAccess.list);

            pManager.AddCurveParameter("Base Side Top Curve", "BTC", "", GH_ParamAccess.item);
            pManager.AddCurveParameter("Base Side Bottom Curve", "BBC", "", GH_ParamAccess.item);
            pManager.AddCurveParameter("Offset Side Top Curve", "OTC", "", GH_ParamAccess.item);
            pManager.AddCurveParameter("Offset Side Bottom Curve", "OBC", "", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // This instance only gives the ref argument a starting value. If GetData finds no
            // data, the method returns before any output is set, and all eleven outputs stay
            // empty.
            Stairs3D stairs = new Stairs3D();

            if (!DA.GetData(0, ref stairs)) { return; }

            // Indexes 0 to 10 here must line up with the order of the Add calls in
            // RegisterOutputParams. Item outputs use SetData, and the two list outputs at 5 and 6
            // use SetDataList.
            DA.SetData(0, stairs.StairBrep);
            DA.SetData(1, stairs.TopBrep);
            DA.SetData(2, stairs.BottomBrep);
            DA.SetData(3, stairs.BaseSideBrep);
            DA.SetData(4, stairs.OffsetSideBrep);

            DA.SetDataList(5, stairs.FlatRiserBreps);
            DA.SetDataList(6, stairs.FlatTreadBreps);

            DA.SetData(7, stairs.BaseTopCurve3D);
            DA.SetData(8, stairs.BaseBottomCurve3D);
            DA.SetData(9, stairs.OffsetTopCurve3D);
            DA.SetData(10, stairs.OffsetBottomCurve3D);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources._stair3d_deconst; }
        }
    }
}
