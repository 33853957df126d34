using MiveMex.GH_Custom;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MiveMex.Components
{
    /// <summary>
    /// Builds a linetype from alternating segment lengths and solid flags, and can write it into
    /// the Rhino document.
    /// </summary>
    public class Comp_Linetype_Construct : GH_Component
    {
        #region Properties
        /// <summary>
        /// The exposure of this component in the ribbon
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        /// <summary>
        /// The icon of the component
        /// </summary>
        protected override Bitmap Icon => Properties.Resources.linetype;

        /// <summary>
        /// Unique ID of this component
        /// </summary>
        public override Guid ComponentGuid => new Guid("{372b69f2-d850-4cd8-adf8-c3af2a1bdbc6}");
        #endregion Properties

        /// <summary>
        /// Initializes a new instance of the Comp_Linetype_Construct class.
        /// </summary>
        public Comp_Linetype_Construct()
          : base("Linetype Construct", "Linetype",
              "Construct a linetype to change the preview of multiple curves in Grasshopper. " +
              "You can also add it to Rhino and useit as a bake attribute of those curves.",
              "MiveMex", "     Structure Tools")
        {
        }
        /// <summary>
        /// Keeps the last seen value of the Add button between solutions, so the add runs once on
        /// release instead of on every recompute.
        /// </summary>
        bool pre_AddLinetype = false;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Segment Length List", "L", "Lengths of each sequential solid and empty segments in the linetype.", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Segment Type List", "T", "Whether or not each segment is solid.", GH_ParamAccess.list);
            pManager.AddTextParameter("Linetype Name", "N", "Name of the linetype.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Add To Rhino", "A?", "Add linetype to Rhino. (Overwrite if already exists.)", GH_ParamAccess.item, false);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Parameters.Param_Linetype(), "Linetype", "LT", "Linetype", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Create new linetype
            var segmentLengths = new List<double>();
            var segmentTypes = new List<bool>();
            string lineName = "MiveMex Linetype";
            bool doAdd = false;

            DA.GetDataList(0, segmentLengths);
            DA.GetDataList(1, segmentTypes);
            DA.GetData(2, ref lineName);
            DA.GetData(3, ref doAdd);


            List<string> warnings;
            // Input 3 is checked as a button parameter, and if the check fails the component
            // reports errors and sets no output.
            if (!Parameters.Utils_Param.CheckAllButtonParams(this, new List<int>() { 3 }, out warnings))
            {
                foreach (string warning in warnings)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, warning);
                return;
            }

            GH_Linetype linetype = GH_Linetype.NewLinetype(segmentLengths, segmentTypes, lineName);

            // On the press (false to true) the state is only recorded, and the method returns
            // without setting any output for this solution.
            if (!pre_AddLinetype & doAdd) // If changed by user
            {
                pre_AddLinetype = doAdd;
                return;
            }
            // On the release (true to false) the linetype is added, overwriting any existing one
            // with the same name. pre_AddLinetype is reset here, so later solutions with the
            // button off leave Rhino's linetype alone.
            if (pre_AddLinetype & !doAdd) // If changed by user
            {
                GH_Linetype.AddOverwrite_LinetypeToRhino(ref linetype);
                pre_AddLinetype = false;
            }
            // A later solution takes the index of the linetype of the same name in Rhino, so its
            // output still bakes with it.
            else if (linetype.IsAddedToRhino)
            {
                linetype.SetLinetypeIndex(RhinoDoc.ActiveDoc.Linetypes.First(x => x.Name == linetype.Name).LinetypeIndex);
            }

            DA.SetData(0, linetype);
        }
    }
}
