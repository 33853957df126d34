/*
 * Declares the contract for custom geometry types: duplication, bounding boxes and in-place
 * transform, on top of preview, bake and serialization support. Also names the anchor points along
 * a section's base.
 */
using GH_IO;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace MiveMex.Architecture {
    #region DALRAVIO GEOMETRY TYPE

    public interface IDalravioGeometry<T> : IGH_PreviewMeshData, IGH_BakeAwareData, GH_ISerializable {
        T Duplicate();

        BoundingBox GetBoundingBox(bool isAccurate);

        BoundingBox GetBoundingBox(Transform xform);

        void Transform(Transform xform);
    }
    #endregion DALRAVIO GEOMETRY TYPE
    public enum PointPosition {
        BottomMiddle,
        BottomRight,
        BottomLeft
    }
}
