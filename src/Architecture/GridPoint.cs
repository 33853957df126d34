/*
 * Holds one grid node: a point plus row and column direction vectors. It plugs into Grasshopper's
 * preview, bake and serialization interfaces. The bounding box, the preview X marker and baking
 * use only the point. Transform, Duplicate and Write/Read carry all three values.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using GH_IO;
using GH_IO.Serialization;
using IO = GH_IO.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using MiveMex.Parameters;
using MiveMex.Architecture;
using MiveMex.GH_Custom;

namespace MiveMex.Architecture
{
    public class GridPoint : IDalravioGeometry<GridPoint>, IGH_PreviewMeshData, IGH_BakeAwareData, GH_ISerializable, IGH_PreviewData
    {
        /// <summary>
        /// All three values start Unset; BakeGeometry checks Point against Unset before adding
        /// anything.
        /// </summary>
        public Point3d Point = Point3d.Unset;
        public Vector3d Vector_Row = Vector3d.Unset;
        public Vector3d Vector_Col = Vector3d.Unset;

        public BoundingBox ClippingBox
        {
            get
            {
                // The accuracy flag has no effect: every bounding-box overload comes down to a box
                // around the point alone.
                return GetBoundingBox(false);
            }
        }

        public BoundingBox GetBoundingBox()
        {
            BoundingBox clippingBox = BoundingBox.Empty;
            clippingBox.Union(Point);

            return clippingBox;
        }

        public GridPoint Duplicate()
        {
            return new GridPoint
            {
                Point = Point,
                Vector_Col = Vector_Col,
                Vector_Row = Vector_Row,
            };
        }

        /// <summary>
        /// The fields are structs changed in place, so the xform applies to this instance only.
        /// </summary>
        public void Transform(Transform xform)
        {
            Point.Transform(xform);
            Vector_Col.Transform(xform);
            Vector_Row.Transform(xform);
        }

        public Plane GetPlane(Vector3d normalVector, bool isParallelToRow)
        {
            Vector3d planeXAxis = isParallelToRow ? Vector_Row : Vector_Col;
            // The Y axis is the normal crossed with the chosen grid vector, so it lies across that
            // grid line; for example, the row vector (1,0,0) with the world Z normal gives
            // (0,1,0).
            Vector3d planeYAxis = Vector3d.CrossProduct(normalVector, planeXAxis);
            planeYAxis.Unitize();

            return new Plane(Point, planeXAxis, planeYAxis);
        }

        public Plane GetPlane(bool isParallelToRow)
        {
            return GetPlane(Vector3d.ZAxis, isParallelToRow);
        }

        public BoundingBox GetBoundingBox(bool isAccurate)
        {
            return GetBoundingBox();
        }
        
        public BoundingBox GetBoundingBox(Transform xform)
        {
            BoundingBox bBox = GetBoundingBox();
            bBox.Transform(xform);

            return bBox;
        }

        public Mesh[] GetPreviewMeshes()
        {
            return null;
        }

        public void DestroyPreviewMeshes()
        {
        }

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            // The guid stays empty and the result is false when Point is Unset.
            obj_guid = new Guid();

            if (Point != Point3d.Unset)
            {
                obj_guid = doc.Objects.AddPoint(Point);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Vectors are written as 3D points under fixed keys, and Read uses the same keys.
        /// </summary>
        public bool Write(GH_IWriter writer)
        {
            IO.GH_Point3D pt = new IO.GH_Point3D(Point.X, Point.Y, Point.Z);
            IO.GH_Point3D vecCol = new IO.GH_Point3D(Vector_Col.X, Vector_Col.Y, Vector_Col.Z);
            IO.GH_Point3D vecRow = new IO.GH_Point3D(Vector_Row.X, Vector_Row.Y, Vector_Row.Z);

            writer.SetPoint3D("Point", pt);
            writer.SetPoint3D("Vector_Col", vecCol);
            writer.SetPoint3D("Vector_Row", vecRow);

            return true;
        }

        public bool Read(GH_IReader reader)
        {
            IO.GH_Point3D pt = reader.GetPoint3D("Point");
            IO.GH_Point3D vecCol = reader.GetPoint3D("Vector_Col");
            IO.GH_Point3D vecRow = reader.GetPoint3D("Vector_Row");

            Point = new Point3d(pt.x, pt.y, pt.z);
            Vector_Col = new Vector3d(vecCol.x, vecCol.y, vecCol.z);
            Vector_Row = new Vector3d(vecRow.x, vecRow.y, vecRow.z);

            return true;
        }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            // The marker size is 5 scaled by DpiScale, so it looks the same on high-DPI screens.
            args.Pipeline.DrawPoint(Point, PointStyle.X, args.Pipeline.DpiScale * 5f, args.Color);
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
        }
    }
}
