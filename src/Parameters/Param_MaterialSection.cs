/*
 * A Grasshopper parameter that holds material sections on the shared Dalravio3D base, with a
 * trimmed context menu. It keeps only enable, wire display, data tree, preview, bake and
 * internalise options, and it has no preview toggles.
 */
using System;
using System.Windows.Forms;

using Grasshopper.Kernel;
using MiveMex.GH_Custom;
using MiveMex.Architecture;

namespace MiveMex.Parameters
{
    public class Param_MaterialSection
        : Param_Dalravio3D<GH_MaterialSection, MaterialSection>
    {
        public override sealed GH_Exposure Exposure { get => GH_Exposure.secondary; }

        /// <summary>
        /// This Guid string is written as 32 hex digits without hyphens, a format the Guid
        /// constructor also accepts.
        /// </summary>
        public override sealed Guid ComponentGuid { get => new Guid("3aab65c4b37a4a279c715dbe443705e9"); }

        protected override sealed System.Drawing.Bitmap Icon { get => Properties.Resources.mSect_008; }

        public Param_MaterialSection() : base(new GH_InstanceDescription("Material Section", "MSection", "Section consisting of multiple Material Profile objects", "MiveMex", "Parameter Tools")) { }


        //Menu
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            // This menu has no runtime messages entry and no extra preview or bake items, unlike
            // the material object parameter.
            Menu_AppendEnableItem(menu);

            Menu_AppendWireDisplay(menu);
            Menu_AppendDisconnectWires(menu);
            Menu_AppendSeparator(menu);


            Menu_AppendFlattenParameter(menu);
            Menu_AppendGraftParameter(menu);
            Menu_AppendSimplifyParameter(menu);
            Menu_AppendSeparator(menu);

            Menu_AppendPreviewItem(menu);

            // Bake uses only the standard bake handler inherited from the base classes.
            Menu_AppendItem(menu, "Bake", BakeGeometry);

            Menu_AppendSeparator(menu);

            this.Menu_AppendInternaliseData(menu);
            this.Menu_AppendDestroyPersistent(menu);


            return true;
        }

    }



}
