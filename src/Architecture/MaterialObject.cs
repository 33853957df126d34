/*
 * Groups a list of material breps, a separate list of negative breps, a local plane and a
 * direction arrow brep, and lets Grasshopper preview, bake, transform and serialize them as one
 * object. The plane picks the geometric path: WorldXY uses world bounding boxes, while any other
 * plane builds a box aligned to it and works in its local coordinates. GetDirectionGeometry
 * derives the arrow from that box, and Transform moves breps, plane and arrow together. The
 * DrawDirection and DrawNegative mesh methods rebuild their preview meshes on every call before
 * drawing them. Write stores counts before indexed chunks so Read can find each chunk again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Display;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using MiveMex.GH_Custom;
using MiveMex.GH_Custom.Types;
using MiveMex.Geometry;

namespace MiveMex.Architecture
{
    /// <summary>
    /// Each mesh transpiller will convert their geometry to OpenNURBS, which will be class "Material Brep".
    /// The MaterialBrep list is the core data structure for geometry within Dalravio.
    /// Dalravio class library also hold several custom Grasshopper classes that will make the access to that information easier. 
    /// </summary>
    public class MaterialObject : IDalravioGeometry<MaterialObject>, IGH_PreviewMeshData, IGH_BakeAwareData, GH_IO.GH_ISerializable, IGH_PreviewData
    {
        public const string NegativeBrepsLayerName = "Negative_Breps";
        public const string NegativeBrepsMaterialName = "Negative_Breps";
        public const string NegativeBrepsKey = "Negative_Breps";

        /// <summary>
        /// Preview caches filled by GetDirectionPreviewMeshes, GetNegativePreviewMeshes and
        /// GetPreviewMeshes. They stay null until first built, and DestroyPreviewMeshes releases
        /// the direction and negative ones.
        /// </summary>
        public Mesh PreviewMesh_Direction;
        public Mesh[] PreviewMeshes_Negative;
        public Mesh[] PreviewMeshes;

        public BoundingBox ClippingBox 
        {
            get { return GetBoundingBox(false); }
        }

        public string Version = "0.4.1";

        public string ObjectName = "Unnamed";

        /// <summary>
        /// Unset until a constructor or Read sets it. WorldXY sends GetAlignedBox and
        /// GetDirectionGeometry down the world-axis path; any other value takes the plane-local
        /// path.
        /// </summary>
        public Plane Plane = Plane.Unset;

        /// <summary>
        /// Hold material information
        /// </summary>
        public List<MaterialBrep> MBreps = new List<MaterialBrep>();

        /// <summary>
        /// Kept apart from MBreps: left out of bounding boxes and BakeGeometry, and drawn only
        /// through the DrawNegative methods.
        /// </summary>
        public List<Brep> NegativeBreps = new List<Brep>();

        /// <summary>
        /// tolerance / 1000 is the match distance when GetDirectionGeometry picks box corners, and
        /// scaleFactor multiplies the 150-unit arrow height.
        /// </summary>
        public double tolerance = 0.1;
        public double scaleFactor = 1d;

        /// <summary>
        /// Arrow strip made by GetDirectionGeometry. It starts as an empty Brep, and if it is set
        /// to null, Transform rebuilds it before moving anything.
        /// </summary>
        public Brep DirectionGeometry = new Brep();

        #region constructors

        public MaterialObject()
        {

        }

        /// <summary>
        /// Takes the given list itself rather than a copy, so later edits to MBrepList show up in
        /// MBreps.
        /// </summary>
        public MaterialObject
            (
            List<MaterialBrep> MBrepList,
            string objectName,
            double scalefactor,
            double tol
            )
        {
            tolerance = tol;
            scaleFactor = scalefactor;
            MBreps = MBrepList;
            ObjectName = objectName;
        }

        public MaterialObject
            (
            List<MaterialBrep> MBrepList,
            string objectName,
            Plane plane,
            double scalefactor,
            double tol
            )
        {
            tolerance = tol;
            scaleFactor = scalefactor;
            MBreps = MBrepList;
            ObjectName = objectName;
            Plane = plane;
        }

        public MaterialObject
            (
            MaterialBrep mBrep,
            string objectName,
            double scalefactor,
            double tol
            )
        {
            tolerance = tol;
            scaleFactor = scalefactor;
            MBreps.Add(mBrep);
            ObjectName = objectName;
        }

        public MaterialObject
            (
            MaterialBrep mBrep,
            string objectName,
            Plane plane,
            double scalefactor,
            double tol
            )
        {
            tolerance = tol;
            scaleFactor = scalefactor;
            MBreps.Add(mBrep);
            ObjectName = objectName;
            Plane = plane;

        }

        /// <summary>
        /// Copies the MBreps list but keeps the same MaterialBrep items, and shares the
        /// NegativeBreps list and DirectionGeometry with mObj, so transforming either object moves
        /// the shared geometry of both. Duplicate gives separate breps instead.
        /// </summary>
        public MaterialObject(MaterialObject mObj, double scalefactor, double tol)
        {
            tolerance = tol;
            scaleFactor = scalefactor;
            MBreps.AddRange(mObj.MBreps);
            ObjectName = mObj.ObjectName;
            Plane = mObj.Plane;
            DirectionGeometry = mObj.DirectionGeometry;
            NegativeBreps = mObj.NegativeBreps;
        }

        #endregion

        #region methods
        /// <summary>
        /// Duplicates each material brep, each negative brep, the plane and a non-null arrow. If
        /// the arrow is null, the copy keeps the empty Brep its constructor made.
        /// </summary>
        public MaterialObject Duplicate()
        {
            List<MaterialBrep> mbreps_dup = new List<MaterialBrep>();
            foreach (var MBrep in MBreps) { mbreps_dup.Add(MBrep.Duplicate()); }

            List<Brep> negativebreps_dup = new List<Brep>();
            foreach (var brep in NegativeBreps) { negativebreps_dup.Add(brep.DuplicateBrep()); }

            Plane plane_dup = new Plane(Plane);

            MaterialObject dup = new MaterialObject(mbreps_dup, ObjectName, plane_dup, scaleFactor, tolerance);

            dup.NegativeBreps = negativebreps_dup;
            if (DirectionGeometry != null)
            {
                dup.DirectionGeometry = DirectionGeometry.DuplicateBrep();
            }

            return dup;
        }

        public void Transform(Transform xform)
        {
            // A missing arrow is rebuilt before anything moves, so the one transform below
            // places it with the breps and the plane.
            if (DirectionGeometry == null)
            {
                DirectionGeometry = GetDirectionGeometry();
            }

            for (int i=0; i < MBreps.Count; i++)
            {
                MBreps[i].Brep.Transform(xform);
            }
            for (int i = 0; i < NegativeBreps.Count; i++)
            {
                NegativeBreps[i].Transform(xform);
            }

            Plane.Transform(xform);
            DirectionGeometry.Transform(xform);
        }

        /// <summary>
        /// Unions each material brep's box, starting from Empty. Negative breps and the arrow are
        /// left out, and an empty MBreps gives BoundingBox.Empty. ClippingBox uses the fast (false)
        /// form.
        /// </summary>
        public BoundingBox GetBoundingBox(bool isAccurate)
        {
            BoundingBox bb = BoundingBox.Empty;

            foreach (var mBrep in MBreps)
            {
                bb.Union(mBrep.Brep.GetBoundingBox(isAccurate));
            }
            return bb;
        }

        public BoundingBox GetBoundingBox(Transform xform)
        {
            BoundingBox bb = BoundingBox.Empty;

            foreach (var mBrep in MBreps)
            {
                bb.Union(mBrep.Brep.GetBoundingBox(xform));
            }
            return bb;
        }

        /// <summary>
        /// For a non-world plane, starts from the first material brep's box in Plane and grows it
        /// by every corner of the others' boxes, so the result stays aligned to Plane. For example,
        /// two breps side by side along the plane's X give one box spanning both. For WorldXY, the
        /// accurate world bounding box is wrapped as a Box.
        /// </summary>
        public Box GetAlignedBox()
        {
            if (Plane != Plane.WorldXY)
            {
                // Works on a copy so that RemoveAt(0) leaves MBreps itself intact.
                List<MaterialBrep> mBreps_isolated = new List<MaterialBrep>(MBreps);
                Box box = mBreps_isolated[0].GetAlignedBox(Plane);
                mBreps_isolated.RemoveAt(0);
                foreach (var m_brep in mBreps_isolated)
                {
                    Box otherBox = m_brep.GetAlignedBox(Plane);

                    foreach (Point3d point in otherBox.GetCorners())
                    {
                        box.Union(point);
                    }
                }
                return box;
            }
            else
            {
                BoundingBox bb = GetBoundingBox(true);
                return new Box(bb);
            }
        }

        /// <summary>
        /// Builds a flat strip standing 150 * scaleFactor tall along the plane's normal. Its base
        /// is the edge of the object's box at the lowest local Y and Z, running along X and pulled
        /// into Plane. Only the strip's length and placement matter to the preview.
        /// </summary>
        public Brep GetDirectionGeometry()
        {
            if (Plane != Plane.WorldXY)
            {
                // get points in local space
                Box box = GetAlignedBox();
                // The plane origin is added so that the box, and the corners taken from it, also
                // cover the origin.
                box.Union(Plane.Origin);
                List<Point3d> pointList = box.GetCorners().ToList();
                List<Point3d> points_in_plane = new List<Point3d>();

                foreach (var point in pointList)
                {
                    Plane.RemapToPlaneSpace(point, out Point3d point_in_plane);
                    points_in_plane.Add(point_in_plane);

                }

                // This unsorted copy keeps the corner order matching pointList, so IndexOf below
                // maps a chosen local point back to its world corner.
                List<Point3d> points_in_plane_dup = new List<Point3d>(points_in_plane);

                // sort points by Y then by Z, so we can get the points on the corners
                points_in_plane.Sort((x, y) => x.Y.CompareTo(y.Y));
                // Read here, before the next sort replaces the Y order with Z order.
                double lowestY = points_in_plane[0].Y;
                points_in_plane.Sort((x, y) => x.Z.CompareTo(y.Z));
                double lowestZ = points_in_plane[0].Z;

                // For example, tolerance 0.1 gives 0.0001. Corners that differ by less than this
                // in both Y and Z from the lowest values count as lying on the wanted edge.
                double positionTolerance = tolerance / 1000;

                List<Point3d> firstAndLastPoints = points_in_plane
                    .Where(x =>
                        Math.Abs(x.Y - lowestY) < positionTolerance 
                        && Math.Abs(x.Z - lowestZ) < positionTolerance
                    )
                    .ToList();


                // Of the box corners, this filter normally leaves the two at the ends of that
                // edge. Sorting by X makes the first and last entries its two ends.
                firstAndLastPoints.Sort((x, y) => x.X.CompareTo(y.X));

                // IndexOf compares exact values, which match because both lists hold the same
                // remapped points.
                int firstCornerIndex = points_in_plane_dup.IndexOf(firstAndLastPoints[0]);
                int lastCornerIndex = points_in_plane_dup.IndexOf(firstAndLastPoints[firstAndLastPoints.Count - 1]);

                // get points in world space back

                Point3d pointA = pointList[firstCornerIndex];
                Point3d pointB = pointList[lastCornerIndex];
                // The world corners are projected into the object's plane.
                Point3d pointA_inside = Plane.ClosestPoint(pointA); // this is to discount the offset of Z since the points must be in plane
                Point3d pointB_inside = Plane.ClosestPoint(pointB);

                Line lineProjection = new Line(pointA_inside, pointB_inside);

                // we are interested only how long the arrow/cylinder will be, so we use line to create a surface and again a brep out of it
                return Surface.CreateExtrusion(lineProjection.ToNurbsCurve(), Plane.ZAxis * 150d * scaleFactor).ToBrep();
            }
            else
            {
                // The flags of Corner are (minX, minY, minZ), so pointA is (minX, minY, maxZ) and
                // pointB is (maxX, minY, maxZ); both then drop to the plane origin's Z. For
                // example, a box from (0,0,0) to (4,2,3) with origin Z 0 and scaleFactor 1 gives a
                // strip from (0,0,0) to (4,0,0) rising 150 in Z.
                BoundingBox bb = GetBoundingBox(true);

                Point3d pointA = bb.Corner(true, true, false);
                Point3d pointB = bb.Corner(false, true, false);

                Point3d pointA_inside = new Point3d(pointA.X, pointA.Y, Plane.Origin.Z);

                Point3d pointB_inside = new Point3d(pointB.X, pointB.Y, Plane.Origin.Z);

                Line lineProjection = new Line(pointA_inside, pointB_inside);

                // we are interested only how long the arrow/cylinder will be, so we use line to create a surface and again brep out of it
                return Surface.CreateExtrusion(lineProjection.ToNurbsCurve(), Vector3d.ZAxis * 150d * scaleFactor).ToBrep();

            }

        }

        /// <summary>
        /// Rebuilds PreviewMeshes_Negative from scratch on each call. A null parameter falls back
        /// to MeshingParameters.Default, and breps that mesh to null are skipped, so the array can
        /// be shorter than NegativeBreps.
        /// </summary>
        public void GetNegativePreviewMeshes(MeshingParameters meshingParameters)
        {
            if (meshingParameters == null)
            {
                meshingParameters = MeshingParameters.Default;
            }

            List<Mesh> meshes = new List<Mesh>();

            foreach (var brep in NegativeBreps)
            {
                Mesh mesh = Utils_Mesh.MeshFromBrep(brep, meshingParameters);
                if (mesh != null) meshes.Add(mesh);
            }

            PreviewMeshes_Negative = meshes.ToArray();
        }

        public void GetDirectionPreviewMeshes(MeshingParameters meshingParameters)
        {
            if (meshingParameters == null)
            {
                meshingParameters = MeshingParameters.Default;
            }
            // May store null; DrawDirectionMeshes checks for that before drawing.
            PreviewMesh_Direction = Utils_Mesh.MeshFromBrep(DirectionGeometry, meshingParameters);
        }

        /// <summary>
        /// Meshes the arrow again on every draw call, using the viewport's meshing parameters.
        /// </summary>
        public void DrawDirectionMeshes(IGH_PreviewArgs args, DisplayMaterial displayMaterial)
        {
            GetDirectionPreviewMeshes(args.MeshingParameters);

            if (PreviewMesh_Direction != null) args.Display.DrawMeshShaded(PreviewMesh_Direction, displayMaterial);
        }

        public void DrawNegativeMeshes(IGH_PreviewArgs args, DisplayMaterial displayMaterial)
        {
            GetNegativePreviewMeshes(args.MeshingParameters);

            // GetNegativePreviewMeshes, called just above, always leaves a non-null array here,
            // though it may be empty.
            foreach (var mesh in PreviewMeshes_Negative)
            {
                args.Display.DrawMeshShaded(mesh, displayMaterial);
            }

        }

        public void DrawDirectionWires(IGH_PreviewArgs args, System.Drawing.Color previewColor)
        {
            if (DirectionGeometry == null) return;

            args.Display.DrawBrepWires(DirectionGeometry, previewColor, 0);
        }

        public void DrawNegativeWires(IGH_PreviewArgs args, System.Drawing.Color previewColor)
        {
            if (!NegativeBreps.Any()) return;

            foreach (var brep in NegativeBreps)
            {
                args.Display.DrawBrepWires(brep, previewColor, 0);
            }
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            // Wireframe-only displays skip the meshes here; the wires are still drawn.
            if (!args.Pipeline.SupportsShading) return;
            foreach (var mbrep in MBreps) { mbrep.DrawViewportMeshes(args); }
        }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            foreach (var mbrep in MBreps) { mbrep.DrawViewportWires(args); }
        }

        /// <summary>
        /// Builds one mesh per material brep by appending all of that brep's preview meshes, so
        /// index i matches MBreps[i]. The array is also kept in PreviewMeshes.
        /// </summary>
        public Mesh[] GetPreviewMeshes()
        {
            PreviewMeshes = new Mesh[MBreps.Count];
            for (int i=0; i < MBreps.Count; i++)
            {
                Mesh[] tempMeshes = MBreps[i].GetPreviewMeshes();
                Mesh mesh = new Mesh();
                foreach (Mesh m in tempMeshes)
                {
                    mesh.Append(m);
                }
                PreviewMeshes[i] = mesh;
            }
            return PreviewMeshes;
        }

        public void DestroyPreviewMeshes()
        {
            foreach (var mbrep in MBreps)
            {
                mbrep.DestroyPreviewMeshes();
            }

            // The negative meshes only exist after GetNegativePreviewMeshes has run, for example
            // through DrawNegativeMeshes, so a null array is skipped.
            if (PreviewMeshes_Negative != null)
            {
                foreach (var mesh in PreviewMeshes_Negative)
                {
                    Utils_Mesh.DestroyMesh(mesh);
                }
            }
            Utils_Mesh.DestroyMesh(PreviewMesh_Direction);
        }

        /// <summary>
        /// Each material brep bakes itself. obj_guid ends as the id from the last bake, or an empty
        /// Guid when MBreps is empty, and the result is true either way. Negative breps and the
        /// arrow are not baked.
        /// </summary>
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = new Guid();

            foreach (var MBrep in MBreps)
            {
                MBrep.BakeGeometry(doc, att, out obj_guid);
            }

            return true;
        }

        /// <summary>
        /// Counts are written before the chunks so that Read knows how many indexed MBrep and NBrep
        /// chunks to look up, with chunk index i being the list position. DirectionGeometry,
        /// scaleFactor and tolerance are not written.
        /// </summary>
        public bool Write(GH_IWriter writer)
        {
            writer.SetString(Serialization.Keys.Version, Version);


            int MBreps_Count = this.MBreps.Count;
            int NegativeBreps_Count = this.NegativeBreps.Count;

            writer.SetInt32(Serialization.Keys.MBrepCount, MBreps_Count);
            writer.SetInt32(Serialization.Keys.NBrepCount, NegativeBreps_Count);
            writer.SetString(Serialization.Keys.ObjectName, ObjectName);

            Serialization.Write.Plane(writer, this.Plane);


            for (int i = 0; i < MBreps_Count; i++)
            {
                MaterialBrep mBrep = this.MBreps[i];
                GH_IWriter chunk = writer.CreateChunk(Serialization.Keys.MBrep, i);
                mBrep.Write(chunk);
            }

            for (int i = 0; i < NegativeBreps_Count; i++)
            {
                Brep nBrep = this.NegativeBreps[i];
                Serialization.Write.Brep(writer.CreateChunk(Serialization.Keys.NBrep, i), nBrep);
            }

            return true;
        }

        /// <summary>
        /// The stored Version is not read. Both lists are built locally and replace MBreps and
        /// NegativeBreps only after every chunk has been read, and DirectionGeometry is left as it
        /// was.
        /// </summary>
        public bool Read(GH_IReader reader)
        {
            // for now we are not able to load some custom scale and tolerance
            DocSettings.DocUnitScaleFactorAndTolerance(out scaleFactor, out tolerance);

            this.ObjectName = reader.GetString(Serialization.Keys.ObjectName);

            this.Plane = Serialization.Read.Plane(reader);

            List<MaterialBrep> materialBreps = new List<MaterialBrep>();
            int mBrepCount = reader.GetInt32(Serialization.Keys.MBrepCount);
            for (int i = 0; i < mBrepCount; i++)
            {
                GH_IReader chunk = reader.FindChunk(Serialization.Keys.MBrep, i);

                MaterialBrep mBrep = new MaterialBrep();
                mBrep.Read(chunk);

                materialBreps.Add(mBrep);
            }

            List<Brep> negativeBreps = new List<Brep>();
            int negativeBrepsCount = reader.GetInt32(Serialization.Keys.NBrepCount);
            for (int i = 0; i < negativeBrepsCount; i++)
            {
                GH_IReader chunk = reader.FindChunk(Serialization.Keys.NBrep, i);
                negativeBreps.Add(Serialization.Read.Brep(chunk));
            }

            this.MBreps = materialBreps;
            this.NegativeBreps = negativeBreps;

            return true;
        }

        #endregion

    }
}
