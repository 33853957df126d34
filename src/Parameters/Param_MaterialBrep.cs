/*
 * Grasshopper parameter for breps tagged with a material name. It has a custom context menu that
 * adds a Bake item, and it saves and restores its data mapping under
 * Param_DataStructure.DataMappingKey.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using GH_IO.Serialization;
using MiveMex.Architecture;
using MiveMex.GH_Custom;
using System.Drawing;

namespace MiveMex.Parameters
{
    public class Param_MaterialBrep : Param_Dalravio3D<GH_MaterialBrep,MaterialBrep>
    {   
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public override Guid ComponentGuid => new Guid("0eb0b5ab-4451-40dc-b679-f66b24c39c77");

        protected override Bitmap Icon => Properties.Resources._brep_000;

        /// <summary>
        /// Defaults to Flatten, so incoming trees are flattened unless the user changes the
        /// setting.
        /// </summary>
        private GH_DataMapping _dataMapping = GH_DataMapping.Flatten;

        public Param_MaterialBrep() : base(new GH_InstanceDescription("Material Brep", "MBrep",
            "Breps assigned with a material name", "MiveMex","Parameter Tools"))
        {
            DataMapping = _dataMapping;
        }

        /// <summary>
        /// Rebuilds the full context menu: enable, wire and tree-shaping items, then preview with
        /// Bake, then internalise and destroy. Returns true.
        /// </summary>
        public override bool AppendMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            Menu_AppendEnableItem(menu);
            Menu_AppendWireDisplay(menu);
            Menu_AppendDisconnectWires(menu);
            Menu_AppendSeparator(menu);
            Menu_AppendFlattenParameter(menu);
            Menu_AppendGraftParameter(menu);
            Menu_AppendSimplifyParameter(menu);
            Menu_AppendSeparator(menu);
            Menu_AppendPreviewItem(menu);
            Menu_AppendItem(menu, "Bake", BakeGeometry);
            Menu_AppendSeparator(menu);
            Menu_AppendInternaliseData(menu);
            Menu_AppendDestroyPersistent(menu);

            return true;
        }

        public override bool Write(GH_IWriter writer)
        {
            var write = base.Write(writer);
            // Saved as an int after the base data, and read back by casting to GH_DataMapping in
            // Read.
            writer.SetInt32(Param_DataStructure.DataMappingKey, (int)_dataMapping);
            return write;
        }

        public override bool Read(GH_IReader reader)
        {
            var read = base.Read(reader);
            // Files without this chunk leave the field at its Flatten default.
            if (reader.ChunkExists(Param_DataStructure.DataMappingKey)) 
                _dataMapping = (GH_DataMapping)reader.GetInt32(Param_DataStructure.DataMappingKey);
            return read;
        }
    }
}
