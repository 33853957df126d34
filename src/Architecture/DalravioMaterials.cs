/*
 * Keeps the preview colors and display materials shared across components, and turns colors into
 * display materials, render materials and bake attributes for a Rhino document. StaticMaterials
 * holds fixed display flags and a snapshot of the default preview material. Utils_Material keeps
 * mutable static colors and materials: its color properties rebuild the matching material on every
 * assignment, and SetCurrentDocColors refreshes the fields taken from a document. Render materials
 * are looked up by name in the document's table and then reused, added or replaced, and the layer
 * helpers pair them with a named layer to build ObjectAttributes for baking.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Render;
using ObjectAttributes = Rhino.DocObjects.ObjectAttributes;

namespace MiveMex.Architecture
{
	/// <summary>
	/// Create static class to initialize and hold Material in memory for a preview.
	/// </summary>
	public static class StaticMaterials
	{
		/// <summary>
		/// As const values these flags are compiled into every caller, so changing one means
		/// rebuilding the code that reads it.
		/// </summary>
		public const bool _DepthWriting = false;
		public const bool _DepthTesting = false;
		public const bool _WireDepthWriting = false;
		public const bool _WireDepthTesting = false;

		public const bool _ClippingPlanes = false;

		public const bool _Lighting = false;

		public const bool _ColorWriting = true;

		public const bool _FrontAndBack = true;
		public const bool _OnlyFront = false;
		public const bool _OnlyBack = false;

		public const bool _MakeColorsSame = false;

		public const DepthMode _DepthMode = DepthMode.Neutral;

		public const ZBiasMode _ZBiasMode = ZBiasMode.Neutral;

		/// <summary>
		/// These fields are read once from MaterialDefaults.DefaultPreviewMaterial when the type is
		/// initialized. Colors and doubles are value types, so later changes to that source do not
		/// reach them.
		/// </summary>
		public static readonly System.Drawing.Color BackDiffuse = MaterialDefaults.DefaultPreviewMaterial.BackDiffuse;

		public static readonly System.Drawing.Color BackEmission =
			MaterialDefaults.DefaultPreviewMaterial.BackEmission;

		public static readonly System.Drawing.Color BackSpecular =
			MaterialDefaults.DefaultPreviewMaterial.BackSpecular;

		public static readonly double BackShine = MaterialDefaults.DefaultPreviewMaterial.BackShine;

		public static readonly double BackTransparency = MaterialDefaults.DefaultPreviewMaterial.BackTransparency;

		public static readonly System.Drawing.Color Diffuse = MaterialDefaults.DefaultPreviewMaterial.Diffuse;

		public static readonly System.Drawing.Color Emission = MaterialDefaults.DefaultPreviewMaterial.Emission;

		public static readonly System.Drawing.Color Specular = MaterialDefaults.DefaultPreviewMaterial.Specular;

		public static readonly double Shine = MaterialDefaults.DefaultPreviewMaterial.Shine;

		public static readonly double Transparency = MaterialDefaults.DefaultPreviewMaterial.Transparency;

		public static readonly bool IsTwoSided = MaterialDefaults.DefaultPreviewMaterial.IsTwoSided;

		public static readonly DisplayMaterial DisplayMaterial = MaterialDefaults.DefaultPreviewMaterial;
	}

	/// <summary>
	/// Helpers for preview colors, display materials, render materials and bake layers.
	/// </summary>
	public class Utils_Material
	{
		#region FIELDS

		public static System.Drawing.Color CurrentDocDefaultSelectionColor = GH_Document.DefaultSelectedPreviewColour;
		public static System.Drawing.Color CurrentDocDefaultPreviewColor = GH_Document.DefaultPreviewColour;
		/// <summary>
		/// FromArgb(255, c) keeps the RGB of c and forces full opacity, so the wire colors are
		/// always opaque.
		/// </summary>
		public static System.Drawing.Color CurrentDocDefaultWirePreviewColor = System.Drawing.Color.FromArgb(255, GH_Document.DefaultPreviewColour);
		public static System.Drawing.Color CurrentDocDefaultWireSelectionColor = System.Drawing.Color.FromArgb(255, GH_Document.DefaultSelectedPreviewColour);

		/// <summary>
		/// Backing fields for the two color properties. Assign through the properties, because
		/// writing these fields directly leaves the matching material out of step.
		/// </summary>
		private static System.Drawing.Color _dalravioPreviewColor = MaterialDefaults.DefaultDalravioPreviewColor;
		private static System.Drawing.Color _dalravioNegativeColor = MaterialDefaults.DefaultNegativeColor;

		public static System.Drawing.Color DalravioWireColor = MaterialDefaults.DefaultDalravioWireColor;
		public static System.Drawing.Color DalravioNegativeWireColor = MaterialDefaults.DefaultNegativeWireColor;

		public static DisplayMaterial DalravioPreviewMaterial = MaterialDefaults.DefaultDalravioPreviewMaterial;
		public static DisplayMaterial DalravioNegativeMaterial = MaterialDefaults.DefaultDalravioNegativeMaterial;
		public static DisplayMaterial DefaultSelectionMaterial = GH_Material.CreateStandardMaterial(GH_Document.DefaultSelectedPreviewColour);
		public static DisplayMaterial CurrentDocDefaultPreviewMaterial = GH_Material.CreateStandardMaterial(GH_Document.DefaultPreviewColour);

		/// <summary>
		/// Cleared by the DalravioPreviewColor setter; this class never sets it back to true.
		/// </summary>
		public static bool isDalravioPreviewDocDefault = true;

		#endregion FIELDS

		#region PROPERTIES

		public static System.Drawing.Color DalravioPreviewColor
		{
			get { return _dalravioPreviewColor; }
			// Every assignment, even of the same color, rebuilds the material and marks the
			// preview as no longer the document default.
			set
			{
				_dalravioPreviewColor = value;
				DalravioPreviewMaterial = GH_Material.CreateStandardMaterial(_dalravioPreviewColor);
				isDalravioPreviewDocDefault = false;
			}
		}

		public static System.Drawing.Color DalravioNegativeColor
		{
			get { return _dalravioNegativeColor; }
			set
			{
				_dalravioNegativeColor = value;
				DalravioNegativeMaterial = GH_Material.CreateStandardMaterial(_dalravioNegativeColor);
			}
		}

		#endregion PROPERTIES

		#region DISPLAY MATERIALS

		/// <summary>
		/// Copies one document's preview and selection colors into the static fields and rebuilds
		/// both materials. Because the fields are static, the last document passed in applies to
		/// every caller.
		/// </summary>
		public static void SetCurrentDocColors(GH_Document ghDoc)
		{
			CurrentDocDefaultPreviewColor = ghDoc.PreviewColour;
			CurrentDocDefaultPreviewMaterial = GH_Material.CreateStandardMaterial(ghDoc.PreviewColour);
			CurrentDocDefaultWirePreviewColor = System.Drawing.Color.FromArgb(255, ghDoc.PreviewColour);
			CurrentDocDefaultWireSelectionColor = System.Drawing.Color.FromArgb(255, ghDoc.PreviewColourSelected);
			CurrentDocDefaultSelectionColor = ghDoc.PreviewColourSelected;
			DefaultSelectionMaterial = GH_Material.CreateStandardMaterial(ghDoc.PreviewColourSelected);
		}

		/// <summary>
		/// Transparency comes from the alpha unless ignoreAlpha is set, in which case it is 0:
		/// alpha 255 gives 0, and alpha 128 gives about 0.498. The result is then made two-sided.
		/// </summary>
		public static DisplayMaterial DisplayMaterialFromColor(System.Drawing.Color color, bool ignoreAlpha)
		{
			var transparency = ignoreAlpha ? 0 : TransparencyFromAlpha(color.A);
			var displayMaterial = new DisplayMaterial(color, transparency);
			MakeDisplayMaterialTwoSided(ref displayMaterial);
			return displayMaterial;
		}

		/// <summary>
		/// transparency is read as an alpha (0–255) when isAlpha is true, otherwise as a 0–1
		/// factor. Values at or beyond either end of the range, including 0, fall back to
		/// MaterialDefaults.DefaultTransparency. The (int) cast truncates, so 127.9 acts as 127.
		/// This overload does not make the material two-sided.
		/// </summary>
		public static DisplayMaterial DisplayMaterialFromColor(System.Drawing.Color color, double transparency, bool isAlpha)
		{
			var isAlphaOutOfRange = isAlpha && (transparency <= 0 || transparency >= 255);
			var isFactorOutOfRange = !isAlpha && (transparency <= 0 || transparency >= 1);
			var displayMaterial = GH_Material.CreateStandardMaterial(color);
			if (!isAlphaOutOfRange && !isFactorOutOfRange)
			{
				displayMaterial.Transparency = isAlpha ? TransparencyFromAlpha((int)transparency) : transparency;
			}
			else
			{
				displayMaterial.Transparency = MaterialDefaults.DefaultTransparency;
			}
			return displayMaterial;
		}

		/// <summary>
		/// Copies the current front-face settings to the back face; later changes to the front are
		/// not mirrored.
		/// </summary>
		public static void MakeDisplayMaterialTwoSided(ref DisplayMaterial displayMaterial)
		{
			displayMaterial.BackDiffuse = displayMaterial.Diffuse;
			displayMaterial.BackTransparency = displayMaterial.Transparency;
			displayMaterial.BackEmission = displayMaterial.Emission;
			displayMaterial.BackSpecular = displayMaterial.Specular;
			displayMaterial.BackShine = displayMaterial.Shine;
			displayMaterial.IsTwoSided = true;
		}

		#endregion DISPLAY MATERIALS

		#region RENDER MATERIALS

		/// <summary>
		/// Returns the first material with exactly this name. If there is none, it adds a basic one
		/// built from a default Material, so repeat calls with the same name reuse it.
		/// </summary>
		public static RenderMaterial RenderMaterialFromMaterialName(RhinoDoc doc, string materialName)
		{
			var renderMaterial = doc.RenderMaterials.Where(x => x.Name == materialName).FirstOrDefault();
			if (renderMaterial != null)
			{
				return renderMaterial;
			}

			renderMaterial = RenderMaterial.CreateBasicMaterial(new Material(), doc);
			renderMaterial.Name = materialName;
			doc.RenderMaterials.Add(renderMaterial);
			return renderMaterial;
		}

		/// <summary>
		/// Compares the stored diffuse with the given color, alpha included;
		/// RenderMaterialFromColor passes an opaque color here.
		/// </summary>
		public static bool isColorSameAsRenderMaterial(System.Drawing.Color color, RenderMaterial renderMaterial)
		{
			var diffuse = ((IConvertible)renderMaterial.GetParameter("diffuse")).ToColor4f().AsSystemColor();
			return color == diffuse;
		}

		/// <summary>
		/// An existing material with this name is returned unchanged when its diffuse already
		/// matches the opaque color or overwrite is false. So overwrite only replaces a material of
		/// a different color. The alpha is dropped, so half-transparent red and opaque red produce
		/// the same material.
		/// </summary>
		public static RenderMaterial RenderMaterialFromColor(System.Drawing.Color color, RhinoDoc doc, string materialName, bool overwrite, bool add2Rhino)
		{
			var opaqueColor = System.Drawing.Color.FromArgb(255, color);
			var existing = doc.RenderMaterials.FirstOrDefault(x => x.Name == materialName);
			if (existing != null)
			{
				if (isColorSameAsRenderMaterial(opaqueColor, existing) || !overwrite)
				{
					return existing;
				}

				doc.RenderMaterials.Remove(existing);
				existing.Dispose();
			}

			var material = GH_Material.CreateRhinoMaterial(opaqueColor);
			material.Transparency = 0;
			var renderMaterial = RenderMaterial.CreateBasicMaterial(material, doc);
			renderMaterial.Name = materialName;
			doc.RenderMaterials.Add(renderMaterial);
			return renderMaterial;
		}

		/// <summary>
		/// Only the diffuse color is carried over. When the name exists and overwrite is set, the
		/// old material is removed, and the new one is added only if add2Rhino is set. When the
		/// name does not exist, the new one is added only if add2Rhino is set. Otherwise it is
		/// returned without being added.
		/// </summary>
		public static RenderMaterial RenderMaterialFromDisplayMaterial(DisplayMaterial displayMaterial, RhinoDoc doc, string materialName, bool overwrite, bool add2Rhino)
		{
			var material = GH_Material.CreateRhinoMaterial(displayMaterial.Diffuse);
			var renderMaterial = doc.RenderMaterials.Where(x => x.Name == materialName).FirstOrDefault();
			var exists = renderMaterial != null;
			if (exists && overwrite)
			{
				doc.RenderMaterials.Remove(renderMaterial);
			}

			renderMaterial = RenderMaterial.CreateBasicMaterial(material, doc);
			renderMaterial.Name = materialName;
			if ((!exists && add2Rhino) || (overwrite && exists && add2Rhino))
			{
				doc.RenderMaterials.Add(renderMaterial);
			}
			return renderMaterial;
		}

		#endregion RENDER MATERIALS

		#region LAYERS AND ATTRIBUTES

		/// <summary>
		/// Reuses the layer found by name, otherwise adds an empty layer with that name.
		/// </summary>
		public static int AddLayerToRhinoDoc(RhinoDoc doc, string layerName)
		{
			var layerIndex = -1;
			var layer = doc.Layers.FindName(layerName);
			if (layer != null)
			{
				layerIndex = layer.Index;
			}
			else
			{
				layer = new Layer();
				layer.Name = layerName;
				layerIndex = doc.Layers.Add(layer);
			}
			return layerIndex;
		}

		/// <summary>
		/// The layer gets the opaque color and a render material holding it, created or replaced as
		/// needed. The returned attributes keep rhinoColor, with its alpha, as the object color.
		/// </summary>
		public static ObjectAttributes AttributeFrom_NameColor(RhinoDoc doc, string layerName, string materialName, System.Drawing.Color rhinoColor)
		{
			var renderMaterial = RenderMaterialFromColor(rhinoColor, doc, materialName, true, true);
			var layerIndex = AddLayerToRhinoDoc(doc, layerName);
			var layer = doc.Layers.FindName(layerName);
			layer.Color = System.Drawing.Color.FromArgb(255, rhinoColor);
			layer.RenderMaterial = renderMaterial;
			return new ObjectAttributes { LayerIndex = layerIndex, ObjectColor = rhinoColor };
		}

		/// <summary>
		/// Links the named render material, created blank if missing, to the named layer; the
		/// attributes set only the layer index.
		/// </summary>
		public static ObjectAttributes GetBakeAttributes(RhinoDoc doc, string layerName, string materialName)
		{
			var renderMaterial = RenderMaterialFromMaterialName(doc, materialName);
			var layerIndex = AddLayerToRhinoDoc(doc, layerName);
			var attributes = new ObjectAttributes();
			doc.Layers[layerIndex].RenderMaterial = renderMaterial;
			attributes.LayerIndex = layerIndex;
			return attributes;
		}

		#endregion LAYERS AND ATTRIBUTES

		#region HELPERS

		/// <summary>
		/// Alpha 255 gives 0 and alpha 0 gives 1. Values above 255 wrap by remainder, so 300
		/// becomes 45 and gives about 0.824. A negative alpha gives a value above 1.
		/// </summary>
		public static double TransparencyFromAlpha(int alpha)
		{
			if (alpha > 255)
			{
				alpha %= 255;
			}
			return 1.0 - alpha / 255.0;
		}

		private static Material DocMaterialFromDisplayMaterial(DisplayMaterial displayMaterial)
		{
			return new Material
			{
				DiffuseColor = displayMaterial.Diffuse,
				SpecularColor = displayMaterial.Specular,
				Shine = displayMaterial.Shine,
				EmissionColor = displayMaterial.Emission,
				Transparency = displayMaterial.Transparency
			};
		}

		/// <summary>
		/// Only the front diffuse and transparency are compared, and transparency uses exact double
		/// equality.
		/// </summary>
		public static bool AreMaterialsSimilar(DisplayMaterial aMaterial, DisplayMaterial bMaterial)
		{
			var isSameDiffuse = aMaterial.Diffuse == bMaterial.Diffuse;
			var isSameTransparency = aMaterial.Transparency == bMaterial.Transparency;
			return isSameDiffuse && isSameTransparency;
		}

		#endregion HELPERS
	}
}
