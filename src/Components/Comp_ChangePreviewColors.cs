/*
 * Lets one component per Grasshopper document override the preview colors used for material
 * geometry. SolveInstance registers this instance's ID against the document ID in the shared
 * Doc_Library.GHDocument_PreviewComponent map. It rejects any second instance in the same
 * document, then reads up to four optional colors and writes them into static fields on
 * Utils_Material. Finally it expires the display so previews redraw. RemovedFromDocument drops the
 * registration only if this instance had claimed it, and returns the preview to the document
 * default.
 */
using Grasshopper.Kernel.Geometry;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using MiveMex.Architecture;
using Brep = Rhino.Geometry.Brep;
using MiveMex.Parameters;
using Grasshopper.Kernel.Types;
using MiveMex.Geometry;
using System.Drawing;
using Rhino.Render;

namespace MiveMex.Components
{
    public class Comp_ChangePreviewColors : GH_Component
    {
        /// <summary>
        /// Set once this instance holds the document's registry entry. RemovedFromDocument checks
        /// it so that removing a rejected duplicate does not delete the entry held by the working
        /// instance.
        /// </summary>
        private bool firstOne = false;
        /// <summary>
        /// Cached on each solve so RemovedFromDocument can still find the registry key while the
        /// component is being taken out of the document.
        /// </summary>
        private Guid m_docID = System.Guid.Empty;

        public Comp_ChangePreviewColors()
            : base("Default Material Preview", "Preview",
                  "Change default preview colors for Material Geometry to be able to distinguish with native Grasshopper Geometry " +
                  "without assigning individual colors.",
                  "MiveMex", "Preview Tools")
        { }

        protected override Bitmap Icon => Properties.Resources.change_preview_2;
        public override Guid ComponentGuid => new Guid("5924E56A-E74C-4683-B231-2D2DA16793D6");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddColourParameter("Default Brep Color", "B", "Preview color for default Material Brep breps.", GH_ParamAccess.item);
            pManager.AddColourParameter("Default Wire Color", "W", "Preview color for default Material Brep wires.", GH_ParamAccess.item);
            pManager.AddColourParameter("Default Negative Color", "N", "Preview color for default negative breps inside Material Objects.", GH_ParamAccess.item);
            pManager.AddColourParameter("Default Negative Wire Color", "NW", "Preview color for default negative brep wires inside Material Objects.", GH_ParamAccess.item);

            // SetOptionality
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // document ID
            m_docID = OnPingDocument().DocumentID; // UPDATE DOC_ID

            // The registry maps a document ID to the single instance allowed to drive the shared
            // colors. A second copy finds the key owned by another InstanceGuid and stops with an
            // error, leaving the statics as the first copy set them.
            if (Doc_Library.GHDocument_PreviewComponent.ContainsKey(m_docID))
            {
                // IF NOT THE FIRST PREVIEW OBJECT TO BE ADDED
                if (Doc_Library.GHDocument_PreviewComponent[m_docID] != InstanceGuid) {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "There shouldn't be more than one of this component!");
                    return;
                }
                firstOne = true;
            }
            else
            {
                Doc_Library.GHDocument_PreviewComponent.Add(m_docID, InstanceGuid);
                firstOne = true;
            }
            
            // CHECK IF INPUT IS DEFAULT
            bool hasAtMostOneBrepColor = Params.Input[0].VolatileDataCount < 2;
            bool hasAtMostOneWireColor = Params.Input[1].VolatileDataCount < 2;
            bool hasAtMostOneNegativeColor = Params.Input[2].VolatileDataCount < 2;
            bool hasAtMostOneNegativeWireColor = Params.Input[3].VolatileDataCount < 2;

            if(hasAtMostOneBrepColor == false || hasAtMostOneWireColor == false || hasAtMostOneNegativeColor == false || hasAtMostOneNegativeWireColor == false)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "There shouldn't be more than one color in each of the input parameters!");
                return;
            }

            // These seeds are the fallbacks: GetData leaves the ref value untouched when an
            // optional input is empty, so unplugged inputs keep them.
            Color pBrep = Utils_Material.CurrentDocDefaultPreviewColor;
            Color pWire = Utils_Material.CurrentDocDefaultWirePreviewColor;
            Color pNBrep = MaterialDefaults.DefaultDalravioNegativeColor;
            Color pNWire = MaterialDefaults.DefaultNegativeWireColor;

            // Only an empty brep color input sets the document-default flag; the other three
            // inputs just keep their seed colors.
            if (!DA.GetData(0,ref pBrep))
            {
                Utils_Material.isDalravioPreviewDocDefault = true;
            }

            DA.GetData(1, ref pWire);
            DA.GetData(2, ref pNBrep);
            DA.GetData(3, ref pNWire);

            // Static assignments shared by every instance; the change shows in the viewport only
            // once the display is expired below.
            Utils_Material.DalravioPreviewColor = pBrep;
            Utils_Material.DalravioWireColor = pWire;
            Utils_Material.DalravioNegativeColor = pNBrep;
            Utils_Material.DalravioNegativeWireColor = pNWire;

            // Forces a redraw so previews pick up the new colors without any geometry changing.
            OnDisplayExpired(true);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            base.RemovedFromDocument(document);

            // A rejected duplicate never sets firstOne, so it cannot remove the entry that belongs
            // to the registered instance.
            if (firstOne)
            {
                if (Doc_Library.GHDocument_PreviewComponent.ContainsKey(m_docID))
                {
                    Doc_Library.GHDocument_PreviewComponent.Remove(m_docID);
                }
            }

            // RESET TO DOCUMENT DEFAULT PREVIEW
            Utils_Material.isDalravioPreviewDocDefault = true;
            OnDisplayExpired(true);
        }

    }
}
