using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Linq;


// Files in this folder contain class definitions for components.
// This is the second layer of the conceptual structure of the plugin.

// A good way to think about components is this; A component will expose the basic
// functionality of a script as an individual unit, e.g. the component called "Reverse List"
// exposes the functionality of the .NET's "List.Reverse()" method. Taking this as an example,
// Notice how the method is larger in scope than the component, because it is designed for
// reversing all kinds of lists. The components at this layer are usually customised to be used 
// in Grasshopper's formal programming environment.

// "Components" should never be confused with "Parameters", as explained in the project assembly info.
// Conceptually, a "Component" is designed to make use of ins and outs of variables or no variables at all
// within a method called "SolveInstance()"

// More technically, a Grasshopper "Component" is a class that inherits "Grasshopper.Kernel.GH_Component".

// A component, just like a script, can be categorised into utilitanian methods, and architectural methods.
// A component method can also execute an IO operation or document management from this documentation:
// https://docs.mcneel.com/rhino/7/help/en-us/mac/working_with_systems/file_management.htm
// Or it might simply the internals of the plugin.
// >>Every component file should be sorted internally into two #region s: first #region File methods
// and second #region Architecture methods. Do not put any methods into any other #region s in
// the namespace "MiveMex.Components".
#region File methods

namespace MiveMex.Components
{
    public class Comp_AddRemovePoints : GH_Component
    {
        private bool pre_Add;
        private bool pre_New;
        private bool pre_Remove;
        private bool removeNulls, removeDups;

        // This component's keys
        string removeNullsKey = "nulls", removeDupsKey = "dups";

        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public Comp_AddRemovePoints()
          : base("Add Remove Points", "Point±", "Easily add or remove data to and from a point Parameter", "MiveMex", "Parameter Tools")
        {
        }

        // Component's Guid:
        public override Guid ComponentGuid => new Guid("85236CDB-0D9E-4FCD-BD0C-BACAE8D2E54B");

        /// <summary>
        /// The icon comes from the embedded resources and has to exist in Properties.Resources
        /// under this name.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.addRemovePts_2;

        /// <summary>
        /// Register all input parameters.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Tree access is used although data is never read from this input. Only the wired
            // source parameter is used.
            pManager.AddPointParameter("Point Parameter To Modify", "P", "The point parameter that's plugged in to this output, should not inherit from any other component or parameter and it should be a floating parameter because otherwise that would complicate how this parameter behaves.", GH_ParamAccess.tree);
            pManager[0].Optional = true;
        }


        /// <summary>
        /// Register all output parameters.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string recipe;

            // The component acts on the parameter wired into its input, not on data flowing
            // through it. When the check fails the recipe text is shown as a warning and nothing
            // is modified.
            bool paramIsProper = Parameters.Utils_Param.CheckParamIfOneSource_CheckSourceIfFloating_Type<Grasshopper.Kernel.Parameters.Param_Point>(Params.Input[0], out recipe);

            if (!paramIsProper)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, recipe);
                return;
            }

            // In the case of this component; we've already checked if "Params.Input[0]" is null
            var targetParam = Params.Input[0].Sources[0] as Grasshopper.Kernel.Parameters.Param_Point;

            bool isDataReference = Parameters.Utils_Param.CheckParamDataRef<GH_Point>(targetParam);

            // The method "Parameters.Utils_Param.RemoveNulls()" accepts a "GH_PersistentGeometryParam<GH_Point>"
            var persistentParam = targetParam as GH_PersistentGeometryParam<GH_Point>;

            /// bool to get determine if the following operations of the component affect the component's output
            bool affectsOutput = false;

            // Null removal is done before duplicate removal and before any points are added or
            // removed. The later steps therefore work on data without nulls when the option is on.
            if (removeNulls)
            {
                affectsOutput = Parameters.Utils_Param.RemoveNulls(ref persistentParam);
            }

            if (removeDups)
            {
                // this component requires "GH_Point", so use parameter which is made up of items of that type.
                affectsOutput |= Parameters.Utils_Param.RemoveDuplicates_GhPoints(ref targetParam);
            }

            // pre_Add, pre_New and pre_Remove are one-shot requests set from the context menu.
            // Each is reset inside its own block so the action happens on a single solve only,
            // while removeNulls and removeDups stay on until toggled.
            if (pre_Add) // add points
            {
                var targetData = Parameters.Utils_Param.GetGhPoints(isDataReference);

                // The append is skipped when nothing was returned, for example if picking was
                // cancelled. The flag is still cleared and the source is still refreshed.
                if (targetData.Any())
                {
                    targetParam.PersistentData.AppendRange(targetData);
                }

                pre_Add = false;
                affectsOutput = true;
            }

            if (pre_New) // new points
            {
                var targetData = Parameters.Utils_Param.NewGhPoints(isDataReference);

                if (targetData.Any())
                {
                    targetParam.PersistentData.AppendRange(targetData);
                }

                pre_New = false;
                affectsOutput = true;
            }

            if (pre_Remove) // remove points
            {
                Parameters.Utils_Param.RemovePoints(ref targetParam);

                pre_Remove = false;
                affectsOutput = true;
            }

            // The reference table of the source's document is cleared and the source is expired
            // with recompute. This lets the modified persistent data take effect in its downstream
            // solution.
            if (affectsOutput)
            {
                targetParam.OnPingDocument().ClearReferenceTable();
                targetParam.ExpireSolution(true);
            }
        }

        

        #region UI methods, and button methods

        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            Menu_AppendSeparator(menu);

            AddPointMethodsMenu(menu);

            Menu_AppendSeparator(menu);

            AddSwitchRemoveOptionsMenu(menu);
        }

        
        /// <summary>
        /// These handlers only set a flag or flip an option, then expire this component. The actual
        /// change to the linked parameter happens in the SolveInstance that follows.
        /// </summary>
        public void _AddPoints(object sender, EventArgs e)
        {
            pre_Add = true;

            ExpireSolution(true);
        }

        public void _NewPoints(object sender, EventArgs e)
        {
            pre_New = true;

            ExpireSolution(true);
        }

        public void _RemovePoints(object sender, EventArgs e)
        {
            pre_Remove = true;

            ExpireSolution(true);
        }

        public void _SwitchRemoveNulls(object sender, EventArgs e)
        {
            removeNulls = !removeNulls;

            ExpireSolution(true);
        }

        public void _SwitchRemoveDuplicates(object sender, EventArgs e)
        {
            removeDups = !removeDups;

            ExpireSolution(true);
        }

        public void AddPointMethodsMenu(System.Windows.Forms.ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "Add Existing Points", _AddPoints);
            Menu_AppendItem(menu, "Add New Points", _NewPoints);
            Menu_AppendItem(menu, "Remove Points", _RemovePoints);
        }

        /// <summary>
        /// The check marks are set from the current fields each time the menu is built, so they
        /// show the state saved in the file or last toggled.
        /// </summary>
        public void AddSwitchRemoveOptionsMenu(System.Windows.Forms.ToolStripDropDown menu)
        {
            var removeNullsItem = Menu_AppendItem(menu, "Remove Nulls", _SwitchRemoveNulls);
            var removeDupsItem = Menu_AppendItem(menu, "Remove Duplicates", _SwitchRemoveDuplicates);

            removeDupsItem.Checked = removeDups;
            removeNullsItem.Checked = removeNulls;
        }

        #endregion
        #region Save state methods

        /// <summary>
        /// Only the two persistent options are written. The one-shot action flags are not stored,
        /// so a reopened file never replays an add or remove.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            var rc = base.Write(writer);

            // Write booleans
            GH_Custom.Serialization.Write.Boolean(writer, removeNulls, removeNullsKey);
            GH_Custom.Serialization.Write.Boolean(writer, removeDups, removeDupsKey);

            return rc;
        }

        /// <summary>
        /// The keys must match the ones used in Write, or saved option states are not restored.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            var rc = base.Read(reader);

            // Read booleans
            removeNulls = GH_Custom.Serialization.Read.Boolean(reader, removeNullsKey);
            removeDups = GH_Custom.Serialization.Read.Boolean(reader, removeDupsKey);

            return rc;
        }

        #endregion

    }


    public class Comp_AddRemove_Curve_DRAFT
    {

        public Comp_AddRemove_Curve_DRAFT()
        {
            
        }
    }

    public class Comp_GetCurvePaths : GH_Component
    {

        private bool pre_Select;

        // These are GH Components that the plugin provides selection functionality in.
        public List<Grasshopper.Kernel.Parameters.Param_StructurePath> PathParams = new List<Grasshopper.Kernel.Parameters.Param_StructurePath>();
        /// <summary>
        /// This holds the Param_Integer objects that receive the selected indices. It mirrors
        /// PathParams one list per output.
        /// </summary>
        public List<Grasshopper.Kernel.Parameters.Param_Integer> IntegerParams = new List<Grasshopper.Kernel.Parameters.Param_Integer>();

        public Comp_GetCurvePaths()
          : base("Get Curve Paths", "CurvePaths", "Get the paths of the selected curves into a seperate parameter.", "MiveMex", "Parameter Tools")
        {
        }

        // Component's Guid:
        public override Guid ComponentGuid => new Guid("52CC395A-7BCD-445E-8466-644729692520");

        protected override System.Drawing.Bitmap Icon => Properties.Resources.getCurvePaths_3;

        /// <summary>
        /// Register all input parameters.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Curves to get paths from.", GH_ParamAccess.tree);
            // The region input is optional. With no curves here the region search still runs over
            // an empty list of regions.
            pManager.AddCurveParameter("Closed Planar Curves", "CC", "Closed planar curves for selecting curve groups which are contained or intersected by these curves.", GH_ParamAccess.list);
            // This defaults to true, so curves crossed by a region count as selected unless the
            // input is set to false.
            pManager.AddBooleanParameter("Accept Intersecting Curves", "AI?", "Accept curves which are intersected by these closed curves.", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Select Geometry", "S?", "Initialize selecting operation. If the curve tree that's provided to the Curves parameter of this component is made up of non-referenced curves, the curves inside this parameter are baked to Rhino before selection, and then removed after the selection.", GH_ParamAccess.item, false);
            pManager[1].Optional = true;
        }
        

        /// <summary>
        /// Register all output parameters.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPathParameter("Paths", "P", "Paths of selected curves", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Indices", "I", "Indices of the selected curves inside the paths.", GH_ParamAccess.tree);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Index 3 is the "Select Geometry" boolean. It is the input the button check looks at,
            // so it must follow any reordering of the inputs registered above.
            if (!Parameters.Utils_Param.CheckAllButtonParams(this, new List<int> { 3 }, out List<string> recipes))
            {
                foreach (string recipe in recipes)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, recipe);
                }
                return;
            }

            bool acceptIntersections = false;
            bool runSelection = false;

            List<Rhino.Geometry.Curve> regions = new List<Rhino.Geometry.Curve>();

            Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Curve> ghCurves;

            DA.GetDataTree(0, out ghCurves);
            DA.GetDataList(1, regions);
            DA.GetData(2, ref acceptIntersections);
            DA.GetData(3, ref runSelection);

            // if user wants to select
            if (!pre_Select & runSelection)
            {
                pre_Select = runSelection;
                return;
            }

            // Get curve tree first:
            var absoluteTol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // The paths and indices trees are filled by GetCurvePaths through ref. The selecting
            // block passes the same trees again, adding to the result of the first call.
            var indices = new Grasshopper.DataTree<int>();
            var paths = new Grasshopper.DataTree<Grasshopper.Kernel.Data.GH_Path>();

            Grasshopper.DataTree<Rhino.Geometry.Curve> geometries = Parameters.Param_DataStructure.DataTreeFromStructure<Rhino.Geometry.Curve>(ghCurves);

            // The model's absolute tolerance of the active Rhino document is passed on for the
            // containment and intersection tests.
            var selectedCurves = Geometry.Utils_Curve.GetCurvesInsideRegions(regions, geometries.AllData(), acceptIntersections, absoluteTol);
            Parameters.Param_DataStructure.GetCurvePaths(ref paths, ref indices, selectedCurves, geometries);

            // only execute the following if user wants it:
            if (pre_Select & !runSelection)
            {
                // The flag is cleared here so the block runs once per press. A later solve with
                // the input still false falls through to plain output.
                pre_Select = runSelection;

                // get all referenced geometry from document
                List<Rhino.Geometry.Curve> collection = Parameters.Utils_Param.GetGhCurves(ghCurves, true);

                Parameters.Param_DataStructure.GetCurvePaths(ref paths, ref indices, collection, geometries);


                var pathStructure = Parameters.Param_DataStructure.PathTreeToStructurePath(paths);
                var indexStructure = Parameters.Param_DataStructure.StructureFromDataTree(indices);

                // The paths and indices are pushed into canvas parameters kept in PathParams and
                // IntegerParams. Those lists are passed by ref so the helper can add to them. They
                // persist on the component between solves, which is why the message below calls
                // this component's own output temporary.
                MiveMex.Architecture.DocMethods.RefreshOrAddParameters(ref PathParams, Params.Output[0], pathStructure, true, 60f);
                MiveMex.Architecture.DocMethods.RefreshOrAddParameters(ref IntegerParams, Params.Output[1], indexStructure, true, 60f);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Data output after selecting curves is temporary. After the component refreshes, selected curves will be removed from this component's output but will remainin the Path Parameter object on the Grasshopper canvas.");
            }

            // in other cases show data:
            DA.SetDataTree(0, paths);
            DA.SetDataTree(1, indices);
        }

        /// <summary>
        /// Every parameter collected in PathParams and IntegerParams is expired after each solve,
        /// so they recompute against the data written during the selection pass.
        /// </summary>
        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();

            // Refresh the path parameters:
            PathParams.ForEach(x => x.ExpireSolution(true));
            IntegerParams.ForEach(x => x.ExpireSolution(true));
        }
    }

    public class Comp_GetPointPaths : GH_Component
    {

        private bool pre_Select;

        // These are GH Components that the plugin provides selection functionality in.
        public List<Grasshopper.Kernel.Parameters.Param_StructurePath> PathParams = new List<Grasshopper.Kernel.Parameters.Param_StructurePath>();
        public List<Grasshopper.Kernel.Parameters.Param_Integer> IntegerParams = new List<Grasshopper.Kernel.Parameters.Param_Integer>();

        public Comp_GetPointPaths()
          : base("Get Point Paths", "PointPaths", "Get the paths of the selected points into a seperate parameter.", "MiveMex", "Parameter Tools")
        {
        }

        // Component's Guid:
        public override Guid ComponentGuid => new Guid("FF09BED9-A4AC-49EF-9920-FDF210051E65");

        protected override System.Drawing.Bitmap Icon => Properties.Resources.getPointPaths_2;

        /// <summary>
        /// Register all input parameters.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Points to get paths.", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Closed Planar Curves", "C", "Closed planar curves for selecting point groups which are contained by the curves.", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Select Points", "S", "Initialize selecting operation. If the point tree that's provided to the Points parameter of this component is made up of non-referenced points, the points inside this parameter are baked to Rhino before selection, and then removed after the selection.", GH_ParamAccess.item, false);
        }


        /// <summary>
        /// Register all output parameters.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Paths are registered with list access here, while the curve component uses tree
            // access for the same output.
            pManager.AddPathParameter("Paths", "P", "Paths of selected points", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Indices", "I", "Indices of the selected points inside the paths.", GH_ParamAccess.tree);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            #region Part One: Get inputs, parse them, and validate.

            // Index 2 is the "Select Points" boolean. It is the input the button check looks at,
            // so it must follow any reordering of the inputs registered above.
            if (!Parameters.Utils_Param.CheckAllButtonParams(this, new List<int> { 2 }, out List<string> recipes))
            {
                foreach (string recipe in recipes)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, recipe);

                return;
            }

            Parameters.Utils_Param.CheckParamType<Grasshopper.Kernel.Parameters.Param_Point>(Params.Input[0]);

            bool runSelection = false;

            List<Rhino.Geometry.Curve> regions = new List<Rhino.Geometry.Curve>();

            Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Point> ghPoints;

            DA.GetDataTree(0, out ghPoints);
            DA.GetDataList(1, regions);
            DA.GetData(2, ref runSelection);

            // if user wants to select
            if (!pre_Select & runSelection)
            {
                pre_Select = runSelection;
                return;
            }

            #endregion

            #region Part Two: Read inputs and execute method.

            // The point tree is rebuilt as Point3d values. Its paths and item order are what
            // GetPointPaths uses to report paths and indices.
            Grasshopper.DataTree<Rhino.Geometry.Point3d> geometries = Parameters.Param_DataStructure.PointTreeFromStructure(ghPoints);

            var selectedPoints = Geometry.Utils_Curve.GetPointsInsideRegions(regions, geometries.AllData());
            var indices = new Grasshopper.DataTree<int>();
            var paths = new Grasshopper.DataTree<Grasshopper.Kernel.Data.GH_Path>();

            Parameters.Param_DataStructure.GetPointPaths(ref paths, ref indices, selectedPoints, geometries);

            // only execute the following if user wants it:
            if (pre_Select & !runSelection)
            {
                pre_Select = runSelection;

                // get all referenced geometry from document
                List<Rhino.Geometry.Point3d> collection = Parameters.Utils_Param.GetGhPoints(ghPoints, true);

                Parameters.Param_DataStructure.GetPointPaths(ref paths, ref indices, collection, geometries);

                var pathStructure = Parameters.Param_DataStructure.PathTreeToStructurePath(paths);
                var indexStructure = Parameters.Param_DataStructure.StructureFromDataTree(indices);

                MiveMex.Architecture.DocMethods.RefreshOrAddParameters(ref PathParams, Params.Output[0], pathStructure, true, 60f);
                MiveMex.Architecture.DocMethods.RefreshOrAddParameters(ref IntegerParams, Params.Output[1], indexStructure, true, 60f);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Data output after selecting points is temporary. After the component refreshes, selected points will be removed from this component's output but will remainin the Path Parameter object on the Grasshopper canvas.");
            }

            #endregion

            #region Part Three: Set the output

            DA.SetDataTree(0, paths);
            DA.SetDataTree(1, indices);
            #endregion
        }

        /// <summary>
        /// The same as in the curve component, every collected path and index parameter is expired
        /// after each solve of this component.
        /// </summary>
        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();

            // Get the path parameters:
            PathParams.ForEach(x => x.ExpireSolution(true));
            IntegerParams.ForEach(x => x.ExpireSolution(true));
        }
    }

    public class Comp_InternaliseBakePoints : GH_Component
    {
        private bool pre_Internalise;
        private bool pre_BakeRef;
        private bool removeDups;
        private bool removeReferenceWhenInternalising;
        private bool disablePreviewWhenInternalising;

        // This component's keys
        private string removeDupsKey = "dups";

        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public Comp_InternaliseBakePoints()
          : base("Internalise-Bake Point", "PointIB", "Bake-Reference or Internalise-Delete-Hide data inside a point parameter.", "MiveMex", "Parameter Tools")
        {
        }

        // Component's Guid:
        public override Guid ComponentGuid => new Guid("A1740E10-8DC5-4309-A446-E79B02BACDB9");

        protected override System.Drawing.Bitmap Icon => Properties.Resources.refInternPts_2;

        /// <summary>
        /// Register all input parameters.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Point Parameter To Modify", "P", "The point parameter that's plugged in to this output, should not inherit from any other component or parameter and it should be a floating parameter because otherwise that would complicate how this parameter behaves.", GH_ParamAccess.tree);
            pManager[0].Optional = true;
        }


        /// <summary>
        /// Register all output parameters.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string recipe;

            bool paramIsProper = Parameters.Utils_Param.CheckParamIfOneSource_CheckSourceIfFloating_Type<Grasshopper.Kernel.Parameters.Param_Point>(Params.Input[0], out recipe);

            if (!paramIsProper)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, recipe);
                return;
            }

            // In the case of this component; we've already checked if "Params.Input[0]" is null
            var targetParam = Params.Input[0].Sources[0] as Grasshopper.Kernel.Parameters.Param_Point;

            // The method "Parameters.Utils_Param.RemoveNulls()" accepts a "GH_PersistentGeometryParam<GH_Point>"
            var persistentParam = targetParam as GH_PersistentGeometryParam<GH_Point>;

            /// bool to get determine if the following operations of the component affect the component's output
            bool affectsOutput = false;

            // In this component null removal is not behind an option. It is attempted on every
            // solve before internalising or baking.
            affectsOutput = Parameters.Utils_Param.RemoveNulls(ref persistentParam);

            // Internalise and bake-reference are one-shot requests from the menu. Both flags are
            // cleared after all steps below, whether or not they ran.
            if (pre_Internalise)
            {
                affectsOutput |= Parameters.Utils_Param.InternaliseAllData(ref targetParam, removeReferenceWhenInternalising);


                // The source parameter is hidden only when an internalise request is handled, so
                // toggling the option alone does not hide it.
                if (disablePreviewWhenInternalising)
                {
                    targetParam.Hidden = true;
                }
            }

            if (pre_BakeRef)
            {
                affectsOutput |= Parameters.Utils_Param.BakeAndRefData(ref targetParam);
            }

            // Duplicate removal comes after internalising and baking, so it sees the data those
            // steps produced.
            if (removeDups)
            {
                // this component requires "GH_Point", so use parameter which is made up of items of that type.
                affectsOutput |= Parameters.Utils_Param.RemoveDuplicates_GhPoints(ref targetParam);
            }

            // The flags are cleared here rather than inside each block, so both requests are
            // dropped even if an earlier step returns early inside the helpers.
            pre_Internalise = false;
            pre_BakeRef = false;

            // As in the add/remove component, the source's reference table is cleared and the
            // source is expired so its new persistent data is recomputed.
            if (affectsOutput)
            {
                targetParam.OnPingDocument().ClearReferenceTable();
                targetParam.ExpireSolution(true);
            }
        }

        #region UI methods, and button methods

        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            Menu_AppendSeparator(menu);

            Menu_AppendItem(menu, "Internalise-Delete", _Internalise);
            Menu_AppendItem(menu, "Bake-Reference", _BakeRef);

            Menu_AppendSeparator(menu);

            var removeDupsItem = Menu_AppendItem(menu, "Remove Duplicates", _SwitchRemoveDuplicates);
            var removeReferencesItem = Menu_AppendItem(menu, "Remove References When Internalising", _SwitchRemoveReferenceWhenInternalising);
            var disablePreviewItem = Menu_AppendItem(menu, "Disable Preview When Internalising", _SwitchHideParam);

            removeDupsItem.Checked = removeDups;
            removeReferencesItem.Checked = removeReferenceWhenInternalising;
            disablePreviewItem.Checked = disablePreviewWhenInternalising;
        }

        public void _SwitchRemoveDuplicates(object sender, EventArgs e)
        {
            removeDups = !removeDups;

            ExpireSolution(true);
        }

        public void _SwitchHideParam(object sender, EventArgs e)
        {
            disablePreviewWhenInternalising = !disablePreviewWhenInternalising;

            ExpireSolution(true);
        }

        public void _SwitchRemoveReferenceWhenInternalising(object sender, EventArgs e)
        {
            removeReferenceWhenInternalising = !removeReferenceWhenInternalising;

            ExpireSolution(true);
        }

        public void _Internalise(object sender, EventArgs e)
        {
            pre_Internalise = true;

            ExpireSolution(true);
        }

        public void _BakeRef(object sender, EventArgs e)
        {
            pre_BakeRef = true;

            ExpireSolution(true);
        }
        #endregion
        #region Save state methods

        /// <summary>
        /// Only removeDups is saved. removeReferenceWhenInternalising and
        /// disablePreviewWhenInternalising go back to false when a file is reopened.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            var rc = base.Write(writer);

            // Write booleans
            GH_Custom.Serialization.Write.Boolean(writer, removeDups, removeDupsKey);

            return rc;
        }

        /// <summary>
        /// The key must match the one used in Write.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            var rc = base.Read(reader);

            // Read booleans
            removeDups = GH_Custom.Serialization.Read.Boolean(reader, removeDupsKey);

            return rc;
        }

        #endregion

    }

    public class Comp_InternaliseBake_Curve_DRAFT
    {
        public Comp_InternaliseBake_Curve_DRAFT()
        {
        }
    }
}
#endregion
