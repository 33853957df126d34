/*
 * Wraps one closed planar curve with its plane, material name and an optional custom colour, for
 * Grasshopper preview, baking and serialization. A constructor accepts a curve only if a plane can
 * be found for it, or, when a plane is passed in, only if the curve is closed and planar. An
 * accepted curve is stored after Utils_Curve.ReverseCurve, and isEmpty is cleared; otherwise the
 * profile stays empty with no curve. The profile draws only wires, never preview meshes, and bakes
 * its curve onto a layer named from the material.
 */
using System;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Display;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using MiveMex.GH_Custom;
using MiveMex.GH_Custom.Types;
using MiveMex.Geometry;
using System.Drawing;

namespace MiveMex.Architecture
{
    public class MaterialProfile : IDalravioGeometry<MaterialProfile>, IGH_PreviewMeshData, IGH_BakeAwareData, GH_IO.GH_ISerializable, IGH_PreviewData
    {
        public Curve ClosedPlanarCurve;

        #region custom color information

        private System.Drawing.Color m_color = Utils_Material.DalravioPreviewColor;
        /// <summary>
        /// Setting any colour, even one equal to the default, marks it as custom, and Duplicate and
        /// DrawViewportWires then use it.
        /// </summary>
        public System.Drawing.Color Color
        {
            get { return m_color; }
            set { m_color = value; isDefaultColor = false; }
        }

        #endregion

        /// <summary>
        /// Use this for clipping camera
        /// </summary>
        public BoundingBox ClippingBox
        {
            get { return GetBoundingBox(false); }
        }

        public string Version = "0.4.1";

        public Plane Plane = Plane.Unset;

        public string MaterialName = MaterialDefaults.GenericMaterial;

        /// <summary>
        /// Stays true when a constructor rejects the curve. Read recomputes it from whether a curve
        /// was loaded.
        /// </summary>
        public bool isEmpty = true;
        public bool isDefaultColor = true;

        #region constructors

        public MaterialProfile()
        {

        }

        /// <summary>
        /// The plane is derived from the curve. If that fails, the constructor returns before
        /// storing the curve, leaving Plane unset and isEmpty true.
        /// </summary>
        public MaterialProfile(Rhino.Geometry.Curve crv)
        {
            if (Utils_Curve.GetPlaneFromCurve(crv, out Plane plane))
            {
                this.Plane = plane;
            }
            else return;

            crv = Utils_Curve.ReverseCurve(crv);
            this.ClosedPlanarCurve = crv;

            isEmpty = false; // good to handle the geometry transpilers
        }

        public MaterialProfile(Rhino.Geometry.Curve crv, string material)
        {

            if (!Utils_Curve.GetPlaneFromCurve(crv, out Plane plane)) return;

            this.Plane = plane;
            crv = Utils_Curve.ReverseCurve(crv);
            this.ClosedPlanarCurve = crv;
            this.MaterialName = material;
            isEmpty = false; // good to handle the geometry transpilers
        }

        /// <summary>
        /// The given plane is stored as is and is not checked against the curve; only closedness
        /// and planarity are tested.
        /// </summary>
        public MaterialProfile(Rhino.Geometry.Curve crv, Plane plane)
        {

            if (!crv.IsClosed || !crv.IsPlanar()) { return; }

            crv = Utils_Curve.ReverseCurve(crv);
            this.ClosedPlanarCurve = crv;
            this.Plane = plane;
            isEmpty = false;

        }

        public MaterialProfile(Rhino.Geometry.Curve crv, string material, Plane plane)
        {
            if (!crv.IsClosed || !crv.IsPlanar()) { return; }

            crv = Utils_Curve.ReverseCurve(crv);
            this.ClosedPlanarCurve = crv;
            this.Plane = plane;
            this.MaterialName = material;
            isEmpty = false;

        }

        #endregion

        #region methods

        /// <summary>
        /// An empty profile has no ClosedPlanarCurve and gives an empty box.
        /// </summary>
        public BoundingBox GetBoundingBox(bool accurate)
        {
            return ClosedPlanarCurve?.GetBoundingBox(accurate) ?? BoundingBox.Empty;
        }

        public BoundingBox GetBoundingBox(Transform xform)
        {
            return ClosedPlanarCurve.GetBoundingBox(xform);
        }

        /// <summary>
        /// The layer name is ProfileLayerPrefix followed by the material name. Returns false, with
        /// an empty Guid, when there is no curve.
        /// </summary>
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = new Guid();

            if (ClosedPlanarCurve != null)
            {
                string material = MaterialName;
                string layername = MaterialDefaults.ProfileLayerPrefix + material;
                ObjectAttributes atts = Utils_Material.GetBakeAttributes(doc, layername, material);
                obj_guid = doc.Objects.AddCurve(ClosedPlanarCurve, atts);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Goes through the plane constructor, so the copy is re-checked and its curve reversed
        /// once more; the custom colour is only carried over if it was set. A profile without a
        /// curve copies as an empty one.
        /// </summary>
        public MaterialProfile Duplicate()
        {
            MaterialProfile dup = ClosedPlanarCurve == null ? new MaterialProfile() : new MaterialProfile(ClosedPlanarCurve.DuplicateCurve(), MaterialName, Plane);
            if (!isDefaultColor) dup.Color = Color;
            
            return dup;
        }

        /// <summary>
        /// The plane is transformed only when it is set, so an Unset plane stays Unset.
        /// </summary>
        public void Transform(Transform xform)
        {
            ClosedPlanarCurve.Transform(xform);
            if (Plane != Plane.Unset) Plane.Transform(xform);
        }

        /// <summary>
        /// There are no meshes, since profiles preview as curves only, and DrawViewportMeshes below
        /// does nothing.
        /// </summary>
        public Mesh[] GetPreviewMeshes()
        {
            return null;
        }
        public void DestroyPreviewMeshes(){}

        /// <summary>
        /// Stores only the curve, the plane and the material name. The custom colour is not
        /// written, so after Read it keeps whatever value the object already had.
        /// </summary>
        public bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            Serialization.Geometry_Write(ClosedPlanarCurve, writer, "ClosedPlanarCurve");
            Serialization.Plane_Write(Plane, writer, Serialization.Keys.Plane);
            writer.SetString("MaterialName", MaterialName);
            return true;
        }

        public bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            Serialization.Geometry_Read<Curve>(out ClosedPlanarCurve, reader, "ClosedPlanarCurve");
            Serialization.Plane_Read(out Plane, reader, Serialization.Keys.Plane);
            this.MaterialName = reader.GetString("MaterialName");
            isEmpty = ClosedPlanarCurve == null;
            return true;
        }

        /// <summary>
        /// Colour priority: the selection colour when the profile is selected, then a custom
        /// colour, then the viewport colour if the Dalravio preview is the document default, and
        /// otherwise DalravioWireColor.
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args)
        {

            Color wireColor;

            if (args.Color == Utils_Material.CurrentDocDefaultWireSelectionColor) // if it is selected
            {
                wireColor = args.Color;
            }
            else
            {
                if (!isDefaultColor) wireColor = Color;
                else
                {
                    if (Utils_Material.isDalravioPreviewDocDefault) wireColor = args.Color;
                    else wireColor = Utils_Material.DalravioWireColor;
                }
            }

            args.Pipeline.DrawCurve(ClosedPlanarCurve, wireColor);
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args){}

        #endregion
    }
}
