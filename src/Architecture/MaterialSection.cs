/*
 * Models a section as a list of planar material profiles sharing a reference plane, with a derived
 * height and X/Y domains. The filling constructors add profiles, set Plane, then compute Height
 * and the domains. The domain step reads the instance's own Plane and profiles, so it has to come
 * after both. Bounds, transforms, wire drawing and baking are forwarded to each profile. Write and
 * Read store only the plane and profiles, and Read rebuilds height and domains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using static Rhino.RhinoMath;

namespace MiveMex.Architecture {
	public class MaterialSection : IDalravioGeometry<MaterialSection> {
		#region FIELDS

		/// <summary>
		/// Copied by Duplicate but not written by Write, so a section that is read keeps this
		/// default.
		/// </summary>
		public string Version = "0.4.1";
		public List<MaterialProfile> MaterialProfiles = new List<MaterialProfile>();
		/// <summary>
		/// Unset and NaN mark values that have not been computed yet.
		/// </summary>
		public Plane Plane = Plane.Unset;
		public Interval DomainX = Interval.Unset;
		public Interval DomainY = Interval.Unset;
		public string SectionName = "Unnamed";
		public double Height = double.NaN;

		#endregion FIELDS

		#region PROPERTIES
		/// <summary>
		/// Recomputed from the profiles on each access, not cached.
		/// </summary>
		public BoundingBox ClippingBox => GetBoundingBox(false);
		#endregion PROPERTIES

		#region OBJECT CONSTRUCTORS
		public MaterialSection() {

		    }

		 #region CLONE CONSTRUCTOR

		    /// <summary>
		    /// Shares the source's list instead of copying it, so adding, removing or transforming
		    /// profiles affects both sections. SectionName and Version keep their defaults. Use
		    /// Duplicate for independent profiles.
		    /// </summary>
		    public MaterialSection(MaterialSection materialSection) {
		        MaterialProfiles = materialSection.MaterialProfiles;
		        Height = materialSection.Height;
		        DomainX = materialSection.DomainX;
		        DomainY = materialSection.DomainY;
		        Plane = materialSection.Plane;
		    }
		    #endregion

		    #region OPEN CURVE CONSTRUCTORS
		    /// <summary>
		    /// Allow any shaped planar profile
		    /// </summary>
		    /// <param name="crv"></param> 
		    public MaterialSection(Curve crv) {
		        var materialProfile = new MaterialProfile(crv);

		        MaterialProfiles.Add(materialProfile);
		        Plane = materialProfile.Plane;
		        Height = GetSectionHeight(MaterialProfiles);
		        GetSectionDomains(MaterialProfiles, out DomainX, out DomainY);
		    }

		    /// <summary>
		    /// A non-planar curve makes the constructor return early, leaving no profiles, an Unset
		    /// plane and domains, and a NaN height.
		    /// </summary>
		    public MaterialSection(Curve crv, Plane plane) {
		        if (!crv.IsPlanar()) {
		            return;
		        }

		        var materialProfile = new MaterialProfile(crv, plane);

		        MaterialProfiles.Add(materialProfile);
		        Height = GetSectionHeight(MaterialProfiles);
		        Plane = plane;
		        GetSectionDomains(MaterialProfiles, out DomainX, out DomainY);
		    }
		    #endregion

		    #region MATERIAL PROFILE CONSTRUCTORS
		    /// <summary>
		    /// Allow any shaped planar profile
		    /// </summary>
		    /// <param name="materialProfile"></param>
		    public MaterialSection(MaterialProfile materialProfile) {
		        MaterialProfiles.Add(materialProfile);
		        Plane = materialProfile.Plane;
		        Height = GetSectionHeight(MaterialProfiles);
		        GetSectionDomains(MaterialProfiles, out DomainX, out DomainY);
		    }

		    public MaterialSection(MaterialProfile materialProfile, Plane plane) {
		        MaterialProfiles.Add(materialProfile);
		        Plane = plane;
		        Height = GetSectionHeight(MaterialProfiles);
		        GetSectionDomains(MaterialProfiles, out DomainX, out DomainY);
		    }
		    #endregion

		    #region COLLECTION OF PROFILES CONSTRUCTORS

		    /// <summary>
		    /// Each profile is built from its curve alone; the given plane is stored only on the
		    /// section.
		    /// </summary>
		    public MaterialSection(IEnumerable<Curve> CrvEnum, Plane plane) {
		        foreach (Curve crv in CrvEnum) {
		            MaterialProfiles.Add(new MaterialProfile(crv));
		        }

		        Plane = plane;
		        Height = GetSectionHeight(MaterialProfiles);
		        GetSectionDomains(MaterialProfiles, out DomainX, out DomainY);
		    }

		    public MaterialSection(IEnumerable<MaterialProfile> materialProfiles, Plane plane) {
		        MaterialProfiles.AddRange(materialProfiles);
		        Plane = plane;
		        Height = GetSectionHeight(MaterialProfiles);
		        GetSectionDomains(MaterialProfiles, out DomainX, out DomainY);
		    }
		    #endregion

		    #region COLLECTION OF SECTIONS CONSTRUCTOR
		    /// <summary>
		    /// The merged profiles are the same objects as in the source sections, not duplicates.
		    /// </summary>
		    public MaterialSection(IEnumerable<MaterialSection> MaterialSectionList, Plane plane) {
		        foreach (MaterialSection materialSection in MaterialSectionList) {
		            MaterialProfiles.AddRange(materialSection.MaterialProfiles);
		        }

		        Plane = plane;
		        Height = GetSectionHeight(MaterialProfiles);
		        GetSectionDomains(MaterialProfiles, out DomainX, out DomainY);
		    }
			#endregion
		#endregion OBJECT CONSTRUCTORS
		#region GEOMETRY METHODS

		/// <summary>
		/// Measures the world Y extent of the union of accurate profile boxes, whatever Plane is.
		/// Corner(true,false,true) is the max-Y corner and Corner(true,true,true) the min-Y corner.
		/// For profiles spanning Y 0–3 and 2–5, the height is 5.
		/// </summary>
		public double GetSectionHeight(IEnumerable<MaterialProfile> materialProfiles) {
			var bbox = BoundingBox.Empty;
			foreach (var materialProfile in materialProfiles) {
				bbox.Union(materialProfile.ClosedPlanarCurve.GetBoundingBox(true));
			}

			var max = bbox.Corner(true, false, true).Y;
			var min = bbox.Corner(true, true, true).Y;
			return max - min;
		}

		public List<Curve> GetProfileCurves() {
			var Curves = new List<Curve>();
			this.MaterialProfiles.ForEach(x => Curves.Add(x.ClosedPlanarCurve));
			return Curves;
		}

		/// <summary>
		/// Uses this instance's profiles and Plane rather than the materialProfiles argument,
		/// fitting a box aligned to Plane and deriving DomainX and DomainY from it.
		/// </summary>
		public void GetSectionDomains(IEnumerable<MaterialProfile> materialProfiles, out  Interval DomainX, out  Interval DomainY) {
			var bbox = Geometry.Utils_Box.GetAlignedBox(GetProfileCurves(), Plane);
			Geometry.Utils_Box.GetAlignedIntervalsFromBox(bbox, Plane, out DomainX, out DomainY);
		}

		public BoundingBox GetBoundingBox(bool isAccurate) {
			var bbox = BoundingBox.Empty;
			foreach (var materialProfile in MaterialProfiles) {
				bbox.Union(materialProfile.GetBoundingBox(isAccurate));
			}
			return bbox;
		}

		public BoundingBox GetBoundingBox(Transform xform) {
			var bbox = BoundingBox.Empty;
			foreach (var materialProfile in MaterialProfiles) {
				bbox.Union(materialProfile.GetBoundingBox(xform));
			}
			return bbox;
		}

		/// <summary>
		/// BottomLeft gives the origin and BottomRight gives (thick, 0, 0). Any other value gives
		/// half of thick, so 0.3 becomes 0.15.
		/// </summary>
		public static Point3d PointLocation(double thick, double height, PointPosition ptLoc) {
			Point3d pt;
			if (ptLoc == PointPosition.BottomLeft) {
				pt = Point3d.Origin;
			} else if (ptLoc == PointPosition.BottomRight) {
				pt = new Point3d(thick, 0, 0);
			} else {
				pt = new Point3d(thick / 2, 0, 0);
			}

			return pt;
		}

		/// <summary>
		/// Copies each profile, unlike the clone constructor.
		/// </summary>
		public MaterialSection Duplicate() {
			var NewList = new List<MaterialProfile>();
			foreach (var materialProfile in MaterialProfiles) {
				NewList.Add(materialProfile.Duplicate());
			}
			return new MaterialSection { MaterialProfiles = NewList, Plane = Plane, DomainX = DomainX, DomainY = DomainY, Height = Height, SectionName = SectionName , Version = Version};
		}

		/// <summary>
		/// Moves the profiles and the Plane field in place; Height and the domains are not
		/// recomputed here.
		/// </summary>
		public void Transform(Transform xform) {
			foreach (var materialProfile in MaterialProfiles) {
				materialProfile.Transform(xform);
			}

			Plane.Transform(xform);
		}
		#endregion

		#region GRASSHOPPER PREVIEW METHODS

		public Mesh[] GetPreviewMeshes() => new Mesh[] { };

		public void DestroyPreviewMeshes() {

			}
		#endregion

		#region BAKING METHODS

		/// <summary>
		/// Every profile is baked with the same attributes. obj_guid ends up holding the last
		/// profile's id, or an empty Guid when there are no profiles. True is returned whatever the
		/// profiles report.
		/// </summary>
		public bool BakeGeometry(RhinoDoc doc, Rhino.DocObjects.ObjectAttributes att, out Guid obj_guid) {
			obj_guid = new Guid();
			foreach (var materialProfile in MaterialProfiles) {
				materialProfile.BakeGeometry(doc, att, out obj_guid);
			}
			return true;
		}

		#endregion

		#region I/O METHODS
		/// <summary>
		/// Stores the plane, the count and one indexed "MaterialProfiles" chunk per profile; Read
		/// uses the same keys in the same order.
		/// </summary>
		public bool Write(GH_IWriter writer) {
			GH_Custom.Serialization.Plane_Write(Plane, writer, GH_Custom.Serialization.Keys.Plane);
			writer.SetInt32("Count", MaterialProfiles.Count);
			for (var i = 0; i < MaterialProfiles.Count; i++) {
				var materialProfile = MaterialProfiles[i];
				var chunk = writer.CreateChunk("MaterialProfiles", i);
				materialProfile.Write(chunk);
			}
			return true;
		}

		/// <summary>
		/// Appends the read profiles to the current list, marking each as non-empty. The plane is
		/// read first, because the domain step that follows depends on it.
		/// </summary>
		public bool Read(GH_IReader reader) {
			GH_Custom.Serialization.Plane_Read(out Plane, reader, GH_Custom.Serialization.Keys.Plane);
			var count = reader.GetInt32("Count");
			for (var i = 0; i < count; i++) {
				var chunk = reader.FindChunk("MaterialProfiles", i);
				var materialProfile = new MaterialProfile();
				materialProfile.Read(chunk);
				materialProfile.isEmpty = false;
				MaterialProfiles.Add(materialProfile);
			}

			Height = GetSectionHeight(MaterialProfiles);
			GetSectionDomains(MaterialProfiles, out DomainX, out DomainY);
			
			return true;
		}
		#endregion

		#region GRASSHOPPER PREVIEW
		/// <summary>
		/// Wires are the only preview: GetPreviewMeshes returns no meshes and DrawViewportMeshes
		/// draws nothing.
		/// </summary>
		public void DrawViewportWires(GH_PreviewWireArgs args) {
			foreach (var materialProfile in MaterialProfiles) {
				materialProfile.DrawViewportWires(args);
			}
		}

		public void DrawViewportMeshes(GH_PreviewMeshArgs args) {

			}
		#endregion GRASSHOPPER PREVIEW
	}
}
