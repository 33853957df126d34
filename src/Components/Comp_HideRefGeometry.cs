using MiveMex.Properties;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace MiveMex.Components
{
    /// <summary>
    /// Hides or shows referenced Rhino objects behind the geometry input, and can also toggle the
    /// preview of the parameters wired into that input. It has no outputs and works only through
    /// side effects on the active document and canvas.
    /// </summary>
    public class Comp_HideRefGeometry : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        /// 
        public Comp_HideRefGeometry()
          : base("Show/Hide Reference Geometry", "Hide", "Hide reference geometry in the parameter from Rhino viewport.", "MiveMex", "Preview Tools")
        {

        }
        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// You can add image files to your project resources and access them like this:
        /// return Resources.IconForThisComponent;
        /// </summary>
        /// 
        public override Guid ComponentGuid
        {
            // This GUID identifies the component in saved definitions, so changing it breaks
            // existing files that use it.
            get { return new Guid("36514bb8-98e0-4755-8a04-709542314ef9"); }
        }
        protected override System.Drawing.Bitmap Icon => Resources.hideShowGEO_1;
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry to Show/Hide", "G", "Geometry with reference data to hide from Rhino Viewport.", GH_ParamAccess.list);
            // The geometry toggle defaults to true, so with nothing wired the component hides.
            pManager.AddBooleanParameter("Hide/Show Geo", "HG?", "True for hide, false for show.", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Hide/Show Param", "HP?", "True for hide, false for show.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Ignore Layer State", "L?", "True if hide whether or not the layer which the object is on is hidden, false for otherwise.", GH_ParamAccess.item, true);

            // The parameter toggle has no default; it is optional so that leaving it unwired means
            // "don't touch parameter previews" rather than forcing a value.
            pManager[2].Optional = true;

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<IGH_GeometricGoo> geometryList = new List<IGH_GeometricGoo>();
            bool hideGeometry = true;
            bool hideParams = true;
            bool ignoreHiddenLayers = true;

            //Don't forget, data access indexes start from 0
            if (!DA.GetDataList(0, geometryList)) return;
            DA.GetData(1, ref hideGeometry);
            // Whether this input was actually supplied decides if parameter previews are changed
            // at all; the local default of true is never applied on its own.
            bool paramInputSet = DA.GetData(2, ref hideParams);
            DA.GetData(3, ref ignoreHiddenLayers);

            //Checks if the data that's plugged in, is referenced data (not baked!)
            if (geometryList.First().IsReferencedGeometry)
            {
                //Action for each element in the list
                foreach (IGH_GeometricGoo geometry in geometryList)
                {
                    // The lookup goes by reference ID in the active document.
                    var rhinoObject = RhinoDoc.ActiveDoc.Objects.FindId(geometry.ReferenceID);
                    // Internalised items and deleted Rhino objects have nothing to hide or show.
                    if (rhinoObject == null)
                    {
                        continue;
                    }
                    // The current hidden state is checked first, so Hide is only called on visible
                    // objects and Show only on hidden ones.
                    if (hideGeometry && !rhinoObject.IsHidden)
                    {
                        RhinoDoc.ActiveDoc.Objects.Hide(geometry.ReferenceID, ignoreHiddenLayers);

                    }
                    else if (!hideGeometry && rhinoObject.IsHidden)
                    {
                        RhinoDoc.ActiveDoc.Objects.Show(geometry.ReferenceID, ignoreHiddenLayers);

                    }
                }
            }
            if (paramInputSet)
            {
                // This walks the sources wired into the geometry input, not the geometry itself,
                // so their canvas preview is set to match the HP? value.
                foreach (var source in this.Params.Input[0].Sources)
                {
                    (source as IGH_PreviewObject).Hidden = hideParams;
                }
            }
        }
    }
}
