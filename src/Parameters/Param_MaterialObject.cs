/*
 * A Grasshopper parameter for material objects that adds optional viewport previews of negative
 * breps, direction geometry and reference points, plus extra bake commands. Three private flags,
 * switched from the context menu, decide which extra geometry DrawViewportMeshes and
 * DrawViewportWires draw after the base preview. Each switch expires the preview so the viewport
 * redraws at once. Write and Read store the data mapping and the direction and negative brep flags
 * next to the base data, so the reference point flag starts off again after each load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using Rhino.Display;
using Rhino.DocObjects;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using MiveMex.GH_Custom;
using MiveMex.Architecture;
using Rhino;

namespace MiveMex.Parameters
{
    public class Param_MaterialObject 
        :Param_Dalravio3D<GH_MaterialObject, MaterialObject>
        , IGH_PreviewObject
        , IGH_BakeAwareObject
    {
        public override sealed GH_Exposure Exposure { get => GH_Exposure.secondary; }
         
        public override sealed Guid ComponentGuid { get => new Guid("548c375f-ed91-452b-92fe-b0bd2d53fbb4"); }

        protected override sealed System.Drawing.Bitmap Icon { get => Properties.Resources._obj_003; }

        /// <summary>
        /// Saved by Write and restored by Read; it stays Flatten for new instances and for files
        /// that lack the saved keys.
        /// </summary>
        private GH_DataMapping m_dataMapping = GH_DataMapping.Flatten;

        /// <summary>
        /// All three flags default to false, so the extra previews stay off until switched on from
        /// the menu.
        /// </summary>
        bool _previewNegativeBrepOn;
        bool _previewRefPtOn;
        bool _previewDirectionOn;

        public Param_MaterialObject()
            : base(new GH_InstanceDescription("Material Object", "MObject", "Material Object of multiple material brep objects", "MiveMex", "Parameter Tools"))
        {

        }

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {

            // Mesh drawing needs a shaded display, so in wireframe modes this returns before even
            // the base meshes are drawn.
            if (!args.Display.SupportsShading)
            {
                return;
            }

            // Refreshed on every mesh draw call, before the base and extra meshes are drawn.
            Architecture.Utils_Material.SetCurrentDocColors(args.Document);

            base.Preview_DrawMeshes(args);

            // The reference point flag only affects wires, so the mesh pass ends here unless a
            // mesh-related flag is on.
            if (!_previewNegativeBrepOn && !_previewDirectionOn)
                return;

          

            DisplayMaterial displayMaterial;
            // A selected parameter uses Grasshopper's selected shade, and an unselected one uses
            // the shared negative material; negative and direction meshes share the choice.
            if (base.Attributes.Selected)
            {
                displayMaterial = args.ShadeMaterial_Selected;
            }
            else
            {
                displayMaterial = Architecture.Utils_Material.DalravioNegativeMaterial;

            }

            // All branches are flattened into one list because drawing does not depend on the tree
            // path; null items are skipped.
            List<GH_MaterialObject> materialObjects = m_data.Branches.SelectMany(x => x).Where(x => x != null).ToList();

            // Both checks are independent, so negative and direction meshes can both be drawn in
            // one pass.
            if(_previewNegativeBrepOn)
                materialObjects.ForEach(x => x.Value.DrawNegativeMeshes(args, displayMaterial));

            if(_previewDirectionOn)
                materialObjects.ForEach(x => x.Value.DrawDirectionMeshes(args, displayMaterial));


        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {

            // Wires are drawn in every display mode, wireframe included; only meshes need shading.

            Architecture.Utils_Material.SetCurrentDocColors(args.Document);

            base.Preview_DrawWires(args);

            if (!_previewNegativeBrepOn && !_previewDirectionOn && !_previewRefPtOn)
                return;

          

            // An alpha of 200 out of 255 keeps the preview lines partly see-through in both cases.
            Color previewColor;
            if (base.Attributes.Selected)
            {
                previewColor = Color.FromArgb(200, args.WireColour_Selected);
            }
            else
            {
                previewColor = Color.FromArgb(200, Architecture.Utils_Material.DalravioNegativeWireColor);
            }


            // Enumerating the data structure directly yields the items of every branch, the same
            // set the mesh pass builds by flattening.
            List<GH_MaterialObject> materialObjects = m_data.Where(x => x != null).ToList();


            if(_previewNegativeBrepOn)
                materialObjects.ForEach(x => x.Value.DrawNegativeWires(args, previewColor));

            if(_previewDirectionOn)
                materialObjects.ForEach(x => x.Value.DrawDirectionWires(args, previewColor));

            // Each reference point is drawn as an X marker of size 5 at the origin of the item's
            // plane.
            if(_previewRefPtOn)
                materialObjects.ForEach(x => args.Display.DrawPoint(x.Value.Plane.Origin, PointStyle.X, 5f, previewColor));

        }



        //Bake
        public void BakeNegativeBreps(object sender, EventArgs e)
        {
            // The layer name is the prefix joined with the negative material name, and both names
            // are used to build the bake attributes.
            string layerName = MaterialDefaults.BrepLayerPrefix + MaterialDefaults.NegativeBrepMaterialName;
            string materialName = MaterialDefaults.NegativeBrepMaterialName;
            ObjectAttributes objAttributes = Utils_Material.GetBakeAttributes(RhinoDoc.ActiveDoc, layerName, materialName);

            // Every negative brep of every non-null item is added to the active document, not
            // necessarily the one the definition belongs to.
            m_data.Where(x => x != null).SelectMany(x => x.Value.NegativeBreps).ToList()
                .ForEach(y => RhinoDoc.ActiveDoc.Objects.AddBrep(y, objAttributes));

        }

        /// <summary>
        /// Adds one point per non-null item at its plane origin, with no attributes passed, into
        /// the active document.
        /// </summary>
        public void BakeRefPt(object sender, EventArgs e)
        {
            m_data.ToArray().ToList()
                .ForEach(data => 
                    {
                        if (data != null)
                            RhinoDoc.ActiveDoc.Objects.AddPoint(data.Value.Plane.Origin);
                    }
                    );
        }



        //Menu
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            // Items appear in the order they are appended, with separators grouping them.
            Menu_AppendRuntimeMessages(menu);

            Menu_AppendEnableItem(menu);
            Menu_AppendSeparator(menu);

            Menu_AppendWireDisplay(menu);
            Menu_AppendDisconnectWires(menu);
            Menu_AppendSeparator(menu);


            Menu_AppendFlattenParameter(menu);
            Menu_AppendGraftParameter(menu);
            Menu_AppendSimplifyParameter(menu);
            Menu_AppendSeparator(menu);

            Menu_AppendPreviewItem(menu);

            // The last argument shows the current flag as a check mark, and clicking runs the
            // matching switch method.
            Menu_AppendItem(menu, "Show NegativeBreps", SwitchNegativeBrepBoolean, true, _previewNegativeBrepOn);
            Menu_AppendItem(menu, "Show RefPoint", SwitchRefPtBool, true, _previewRefPtOn);
            Menu_AppendItem(menu, "Show DirectionBrep", SwitchDirectionBrepBoolean, true, _previewDirectionOn);

            Menu_AppendSeparator(menu);

            Menu_AppendItem(menu, "Bake", BakeGeometry);
            Menu_AppendItem(menu, "Bake NegativeBreps", BakeNegativeBreps);
            Menu_AppendItem(menu, "Bake RefPoint", BakeRefPt);

            Menu_AppendSeparator(menu);

            this.Menu_AppendInternaliseData(menu);
            this.Menu_AppendDestroyPersistent(menu);


            return true;
        }

        /// <summary>
        /// Each switch flips one flag and expires the preview so the new state is drawn
        /// immediately.
        /// </summary>
        public void SwitchRefPtBool(object sender, EventArgs e)
        {
            _previewRefPtOn = !_previewRefPtOn;
            ExpirePreview(true);
        }

        public void SwitchNegativeBrepBoolean(object sender, EventArgs e)
        {
            _previewNegativeBrepOn = !_previewNegativeBrepOn;
            ExpirePreview(true);
        }

        public void SwitchDirectionBrepBoolean(object sender, EventArgs e)
        {
            _previewDirectionOn = !_previewDirectionOn;
            ExpirePreview(true);
        }



        //Read Write
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The base data is written first; the result reflects only the base write.
            bool result = base.Write(writer);
            writer.SetInt32(Param_DataStructure.DataMappingKey, (int)m_dataMapping);
            writer.SetBoolean(Param_DataStructure.DirectionBrepPreviewKey, _previewDirectionOn);
            writer.SetBoolean(Param_DataStructure.NegativeBrepPreviewKey, _previewNegativeBrepOn);

            return result;
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            bool result = base.Read(reader);

            // A file without the negative brep key keeps all defaults; if that key is present, the
            // mapping and direction keys are read without their own checks.
            if (!reader.ItemExists(Param_DataStructure.NegativeBrepPreviewKey))
                return result;

            // The stored integer is cast back to the enum written by Write.
            m_dataMapping = (GH_DataMapping)reader.GetInt32(Param_DataStructure.DataMappingKey);
            _previewDirectionOn = reader.GetBoolean(Param_DataStructure.DirectionBrepPreviewKey);
            _previewNegativeBrepOn = reader.GetBoolean(Param_DataStructure.NegativeBrepPreviewKey);

            return result;
        }

    }
}
