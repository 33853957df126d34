/*
 * A Grasshopper parameter base that holds persistent Dalravio geometry items, previews them in
 * Rhino viewports and bakes them into a Rhino document. Each item draws and bakes itself, while
 * the parameter supplies the display colours and the selection-dependent wire colour or shade
 * material, and it skips null items throughout. After volatile data is collected, the parameter
 * rebuilds a clipping box from every non-null item's box, and ClippingBox exposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.HTML;

using Rhino;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;

using MiveMex.Architecture_GH;
using MiveMex.Architecture;

namespace MiveMex.Parameters
{
    public abstract class Param_Dalravio3D<T, Q> : Grasshopper.Kernel.GH_PersistentGeometryParam<T>, IGH_PreviewObject, IGH_BakeAwareObject
        where T : GH_Dalravio3D<Q> where Q : IDalravioGeometry<Q>
    {
        /// <summary>
        /// Starts Empty and is reset each time data is collected, so extents from earlier data
        /// never linger.
        /// </summary>
        protected Rhino.Geometry.BoundingBox _clippingBox = Rhino.Geometry.BoundingBox.Empty;
        
        protected bool _hidden;

        public override abstract Guid ComponentGuid { get; }
        public BoundingBox ClippingBox { get => _clippingBox; }
        public bool Hidden { get => _hidden; set => _hidden = value; }
        public bool IsPreviewCapable { get => true; }
        public bool IsBakeCapable { get => true; }

        public Param_Dalravio3D(GH_InstanceDescription description) : base(description)
        { }

        /// <summary>
        /// Both prompt overrides return cancel, so asking the user to pick values yields no data.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<T> values) => GH_GetterResult.cancel;

        protected override GH_GetterResult Prompt_Singular(ref T value) => GH_GetterResult.cancel;

        /// <summary>
        /// This has an event-handler signature. It bakes into the active document with default
        /// attributes and discards the collected ids.
        /// </summary>
        protected virtual void BakeGeometry(object sender, EventArgs e)
        {
            RhinoDoc rhinoDoc = RhinoDoc.ActiveDoc;
            ObjectAttributes att = rhinoDoc.CreateDefaultAttributes();
            BakeGeometry(rhinoDoc, att, new List<Guid>());
        }

        public virtual void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            // A null doc falls back to the active document before attributes are created.
            RhinoDoc rhinoDoc = doc ?? RhinoDoc.ActiveDoc;
            ObjectAttributes att = rhinoDoc.CreateDefaultAttributes();
            BakeGeometry(rhinoDoc, att, obj_ids);
        }

        public virtual void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            // This loops over a copy of the data list. Each non-null item bakes itself, and its id
            // is appended to obj_ids in item order.
            foreach(T goo in m_data.ToArray())
            {
                if (goo is null) continue;
                goo.BakeGeometry(doc, att, out Guid id);
                obj_ids.Add(id);
            }
        }

        public virtual void DrawViewportWires(IGH_PreviewArgs args)
        {
            Utils_Material.SetCurrentDocColors(args.Document);
            // Display colours are refreshed before this early return, so they update even when
            // nothing is drawn.
            // Wires are drawn in every display mode, wireframe included; only meshes need shading.
            if (_hidden) return;

            RhinoViewport viewport = args.Viewport;
            DisplayPipeline display = args.Display;
            int defaultCrvThick = args.DefaultCurveThickness;
            // Only the colour depends on selection; the curve thickness is always the viewport
            // default.
            GH_PreviewWireArgs previewWArgs = (Attributes.Selected == false) ?
                new GH_PreviewWireArgs(viewport, display, args.WireColour, defaultCrvThick) :
                new GH_PreviewWireArgs(viewport, display, args.WireColour_Selected, defaultCrvThick);

            // Null items are skipped, as in baking and box collection.
            foreach (T goo in m_data.ToArray()) goo?.DrawViewportWires(previewWArgs);
        }

        public virtual void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            Utils_Material.SetCurrentDocColors(args.Document);
            // In display modes without shading, no meshes are drawn, though colours were already
            // refreshed above.
            if (!args.Display.SupportsShading) return;
            if (_hidden) return;

            RhinoViewport viewport = args.Viewport;
            DisplayPipeline display = args.Display;
            MeshingParameters meshPars = args.MeshingParameters;
            GH_PreviewMeshArgs previewMArgs = (Attributes.Selected == false) ? 
                new GH_PreviewMeshArgs(viewport, display, args.ShadeMaterial, meshPars) : 
                new GH_PreviewMeshArgs(viewport, display, args.ShadeMaterial_Selected, meshPars);

            foreach (T goo in m_data.ToArray()) goo?.DrawViewportMeshes(previewMArgs);
        }

        protected override void OnVolatileDataCollected()
        {
            // The base call runs first so that m_data already holds the newly collected items
            // before the box is rebuilt.
            base.OnVolatileDataCollected();
            List<T> allItems = m_data.Where(x => x is not null).ToList();
            // The box is reset before the union, so with no non-null items it stays Empty.
            _clippingBox = Rhino.Geometry.BoundingBox.Empty;
            allItems.ForEach(x => _clippingBox.Union(x.ClippingBox));
        }
    }
}
