/*
 * Wraps a Brep with a material name and colors so Grasshopper can draw it, bake it onto a layer
 * named after the material, and store it in a file. Fields derived from Color (WireColor,
 * PreviewMaterial, RhinoMaterial, isDefaultColor) are only refreshed by AssignMaterials, which the
 * colored constructor and Read call. The preview mesh is built lazily on first draw and kept until
 * DestroyPreviewMeshes clears it. Drawing falls back to the viewport's own material or color when
 * the object is selected or still uses the default color. MaterialDefaults supplies the shared
 * names, layer prefixes, colors and display materials.
 */
using System;
using System.Drawing;
using System.Linq;

using Rhino;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Collections;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types.Transforms;

using GH_IO;
using GH_IO.Serialization;

using MiveMex.Geometry;
using MiveMex.GH_Custom;

namespace MiveMex.Architecture
{
  public class MaterialBrep : IDalravioGeometry<MaterialBrep>, IGH_PreviewMeshData, IGH_BakeAwareData, GH_ISerializable, IGH_PreviewData
  {
    public Brep Brep;
    /// <summary>
    /// Cache filled by GetPreviewMeshes on first use and set back to null by DestroyPreviewMeshes.
    /// </summary>
    public Mesh PreviewMesh;

    public string Version = "0.4.1";

    /// <summary>
    /// Uses the fast, non-accurate bounding box of the Brep.
    /// </summary>
    public BoundingBox ClippingBox => GetBoundingBox(false);

    public DisplayMaterial PreviewMaterial = Utils_Material.CurrentDocDefaultPreviewMaterial;
    public DisplayMaterial RhinoMaterial = MaterialDefaults.DefaultRhinoMaterial;
    public string RhinoMaterialName = MaterialDefaults.GenericMaterial;

    public Color Color = Utils_Material.CurrentDocDefaultPreviewColor;
    public Color WireColor = Utils_Material.CurrentDocDefaultWirePreviewColor;

    /// <summary>
    /// Stays true until AssignMaterials sees a Color other than the document default. While true,
    /// drawing ignores PreviewMaterial and WireColor.
    /// </summary>
    public bool isDefaultColor = true;
    public double tolerance = 0.1;
    public double scaleFactor = 1;

    public MaterialBrep() { }

    public MaterialBrep(Brep brep, double scalefactor, double tolerance)
    {
      Brep = brep;
    }

    public MaterialBrep(Brep brep, string material, double scalefactor, double tolerance)
    {
      Brep = brep;
      RhinoMaterialName = material;
    }

    public MaterialBrep(Brep brep, string material, Color previewColor, double scalefactor, double tolerance)
    {
      Brep = brep;
      RhinoMaterialName = material;

      // Returning here leaves Color at the document default and isDefaultColor true, so this
      // object draws with the default material.
      if (previewColor == Utils_Material.DalravioPreviewColor) { return; }

      Color = previewColor;
      AssignMaterials();
    }

    public void AssignMaterials()
    {
      // When Color still equals the document default, nothing changes and the default drawing path
      // stays in use.
      if (Color != Utils_Material.CurrentDocDefaultPreviewColor)
      {
        // Only the generic name is replaced, so an explicit material name keeps its own layer when
        // baked.
        if (RhinoMaterialName == MaterialDefaults.GenericMaterial) { RhinoMaterialName = "Custom Color"; }

        // Alpha is forced to 255, so wires stay opaque: a Color with alpha 100 gives a wire color
        // with alpha 255 and the same RGB.
        WireColor = Color.FromArgb(255, Color);
        // The preview material is given Color.A and so keeps the color's transparency. The Rhino
        // material is built without an alpha argument.
        PreviewMaterial = Utils_Material.DisplayMaterialFromColor(Color, Color.A, true);
        RhinoMaterial = Utils_Material.DisplayMaterialFromColor(Color, true);

        isDefaultColor = false;
      }
    }

    #region Interface Methods

    public Box GetAlignedBox(Plane plane)
    {
      Box box;
      Brep.GetBoundingBox(plane, out box);
      return box;
    }

    public MaterialBrep Duplicate()
    {
      // DuplicateBrep copies the geometry, but the DisplayMaterial objects are shared with the
      // source. PreviewMesh is not copied, so the copy meshes again on its first draw.
      return new MaterialBrep(this.Brep.DuplicateBrep(), this.scaleFactor, this.scaleFactor)
      {
        Color = this.Color,
        WireColor = this.WireColor,
        PreviewMaterial = this.PreviewMaterial,
        RhinoMaterial = this.RhinoMaterial,
        RhinoMaterialName = this.RhinoMaterialName,
        isDefaultColor = this.isDefaultColor
      };
    }

    public void Transform(Transform xform)
    {
      Brep.Transform(xform);
    }

    public BoundingBox GetBoundingBox(bool isAccurate)
    {
      return Brep.GetBoundingBox(isAccurate);
    }

    public BoundingBox GetBoundingBox(Transform xform)
    {
      // The accurate box is transformed as a box, so the result encloses the transformed corners
      // and can be larger than a box fitted to the transformed Brep.
      BoundingBox box = this.GetBoundingBox(true);
      box.Transform(xform);
      return box;
    }

    #endregion

    # region Preview Data

    public Mesh[] GetPreviewMeshes()
    {
      if (PreviewMesh == null)
      {
        // Meshed once with default meshing parameters. Later draws reuse this mesh until
        // DestroyPreviewMeshes runs.
        PreviewMesh = Utils_Mesh.MeshFromBrep(Brep, MeshingParameters.Default);
      }
      return new Mesh[] { PreviewMesh };
    }

    public void DestroyPreviewMeshes()
    {
      Utils_Mesh.DestroyMesh(PreviewMesh);
      PreviewMesh = null;
    }

    public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
    {
      obj_guid = Guid.Empty;

      if (Brep == null) return false;

      // Naming
      string subLayerName = RhinoMaterialName;
      // For example, the generic material gives the layer "Brep Generic Material", with the
      // material name as the sublayer name.
      string fullLayerName = MaterialDefaults.BrepLayerPrefix + subLayerName;

      ObjectAttributes attributes = Utils_Material.AttributeFrom_NameColor(doc, fullLayerName, subLayerName, Color);

      obj_guid = doc.Objects.AddBrep(Brep, attributes);

      return true;
    }


    public void DrawViewportMeshes(GH_PreviewMeshArgs args)
    {
      if (Brep == null) { return; }

      if (!args.Pipeline.SupportsShading) { return; }

      // Selection is inferred by comparing the material Grasshopper passes in with the default
      // selection material.
      bool vpSelected = Utils_Material.AreMaterialsSimilar(args.Material, Utils_Material.DefaultSelectionMaterial);

      DisplayMaterial meshMaterial;
      // Selected objects use args.Material. Default-colored objects use args.Material when the
      // Dalravio preview is the document default, and DalravioPreviewMaterial otherwise.
      // Custom-colored, unselected objects use their own PreviewMaterial.
      if (this.isDefaultColor || vpSelected) { meshMaterial = vpSelected || Utils_Material.isDalravioPreviewDocDefault ? args.Material : Utils_Material.DalravioPreviewMaterial; }
      else { meshMaterial = this.PreviewMaterial; }

      foreach (var mesh in GetPreviewMeshes())
      {
        args.Pipeline.DrawMeshShaded(mesh, meshMaterial);
      }
    }

    public void DrawViewportWires(GH_PreviewWireArgs args)
    {
      if (Brep == null) { return; }

      // Selection is inferred by comparing the wire color passed in with the default selection
      // wire color.
      bool vpSelected = args.Color == Utils_Material.CurrentDocDefaultWireSelectionColor;

      Color wireColor;
      if (this.isDefaultColor || vpSelected) { wireColor = vpSelected || Utils_Material.isDalravioPreviewDocDefault ? args.Color : Utils_Material.DalravioWireColor; }
      else { wireColor = this.WireColor; }

      Curve[] brepEdges = Brep.Edges.ToArray();

      foreach (var edge in brepEdges)
      {
        args.Pipeline.DrawCurve(edge, wireColor, 0);
      }
    }

    #endregion

    #region I/O

    /// <summary>
    /// Color and WireColor are stored, but the display materials are not. Read rebuilds them from
    /// Color through AssignMaterials.
    /// </summary>
    public bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
      // Version Control
      writer.SetString(Serialization.Keys.Version, Version);

      // Materials
      writer.SetString(Serialization.Keys.Material, RhinoMaterialName);

      // Brep
      Serialization.Write.Brep(writer, Brep);

      // Appearance
      writer.SetDrawingColor("Color", Color);
      writer.SetDrawingColor("WireColor", WireColor);

      return true;
    }

    /// <summary>
    /// Scale factor and tolerance are taken from the active Rhino document, not from the stored
    /// data.
    /// </summary>
    public bool Read(GH_IO.Serialization.GH_IReader reader)
    {
      // Scale Factor and Tolerance
      DocSettings.DocUnitScaleFactorAndTolerance(out scaleFactor, out tolerance);

      // Materials
      RhinoMaterialName = reader.GetString(Serialization.Keys.Material);

      // Brep
      Brep = Serialization.Read.Brep(reader);

      // Appearance
      Color = reader.GetDrawingColor("Color");
      // The stored WireColor is overwritten again by AssignMaterials when Color differs from the
      // document default.
      WireColor = reader.GetDrawingColor("WireColor");

      // Update Materials
      AssignMaterials();

      return true;
    }

    #endregion
  }

  public static class MaterialDefaults
  {
    //Material Names
    public static readonly string NegativeBrepMaterialName = "Negative Material";
    public static readonly string GenericMaterial = "Generic Material";
    public static readonly string AdaptiveMaterial = "Adaptive Material";
    public static readonly string AdaptiveInteriorMaterial = "Interior Adaptive Material";

    //Material Layer Parts
    public static readonly string BrepLayerPrefix = "Brep ";
    public static readonly string ProfileLayerPrefix = "Profile ";

    // Core Rhino Colors
    public static readonly Color DefaultRhinoColor = Color.FromArgb(255, 255, 255, 255);

    // GH Colors
    public static readonly Color DefaultNegativeColor = Color.FromArgb(30, 180, 180, 160);
    public static readonly Color DefaultNegativeWireColor = Color.FromArgb(30, 180, 180, 160);

    public static readonly double DefaultTransparency = 0.6078431372549020;

    // Grasshopper Default Materials and Colors
    public static readonly DisplayMaterial DefaultPreviewMaterial = GH_Material.CreateStandardMaterial(GH_Document.DefaultPreviewColour);
    public static readonly DisplayMaterial DefaultSelectedMaterial = GH_Material.CreateStandardMaterial(GH_Document.DefaultSelectedPreviewColour);
    public static readonly DisplayMaterial DefaultRhinoMaterial = GH_Material.CreateStandardMaterial(DefaultRhinoColor);

    // Dalravio Materials
    public static readonly Color DefaultDalravioPreviewColor = Color.FromArgb(100, 157, 165, 173);
    public static readonly Color DefaultDalravioWireColor = Color.FromArgb(255, 58, 97, 120);
    public static readonly Color DefaultDalravioNegativeColor = Color.FromArgb(30, 180, 180, 160);

    private static DisplayMaterial InitialNegativeMaterial()
    {
      var mat = GH_Material.CreateStandardMaterial(DefaultDalravioNegativeColor);
      // 30 is the alpha of DefaultDalravioNegativeColor, so the transparency is 1 - 30/255 ≈
      // 0.882, which matches that color's near-invisibility.
      mat.Transparency = 1.0 - 30 / 255.0;

      return mat;
    }

    public static DisplayMaterial DefaultDalravioPreviewMaterial = GH_Material.CreateStandardMaterial(DefaultDalravioPreviewColor);
    /// <summary>
    /// Built through InitialNegativeMaterial so that the transparency is set, unlike the preview
    /// material above.
    /// </summary>
    public static DisplayMaterial DefaultDalravioNegativeMaterial = (InitialNegativeMaterial());
  }

}
