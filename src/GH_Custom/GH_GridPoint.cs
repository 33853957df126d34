/*
 * Wraps GridPoint for Grasshopper, casting to and from GridPoint, GH_Point and Point3d and leaving
 * persistence to GridPoint. Unlike DuplicateGeometry, the GridPoint casts pass the same instance
 * rather than a copy.
 */
using MiveMex.Architecture_GH;
using MiveMex.Architecture;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;

namespace MiveMex.GH_Custom
{
    /// <summary>
    /// Grasshopper wrapper for grid point.
    /// </summary>
    public class GH_GridPoint
        : GH_Dalravio3D<GridPoint>, IGH_PreviewData, IGH_BakeAwareData
    {
        public override string TypeName => "GH_GridPoint";

        public override string TypeDescription => "GH_Geometric_Goo wrapper for Grid Point object";

        public override string ToString() { return "Grid Point at" + Value.Point.ToString(); }

        public GH_GridPoint() { }

        public GH_GridPoint(GridPoint gPoint)
        {
            this.Value = gPoint;
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new GH_GridPoint(this.Value.Duplicate());
        }

        public override bool CastFrom(object source)
        {
            if (source is GridPoint gp)
            {
                this.Value = gp;
                return true;
            }
            else if (source is GH_Point ghPoint)
            {
                // A referenced point that is not loaded is loaded first, and then only its
                // location is copied into a new GridPoint.
                if (!ghPoint.IsGeometryLoaded) ghPoint.LoadGeometry();
                gp = new GridPoint();
                gp.Point = ghPoint.Value;
                this.Value = gp;
                return true;
            }
            return false;
        }

        public override bool CastTo<TQ>(ref TQ target)
        {
            if (typeof(TQ) == typeof(GridPoint))
            {
                // The wrapped instance itself is returned, so edits made through the target also
                // affect this wrapper.
                target = (TQ)(object)this.Value;
                return true;
            }
            else if (typeof(TQ) == typeof(GH_Point))
            {
                target = (TQ)(object)new GH_Point(this.Value.Point);
                return true;
            }
            else if (typeof(TQ) == typeof(Point3d))
            {
                target = (TQ)(object)this.Value.Point;
                return true;
            }

            target = default(TQ);
            return false;
        }

        public override bool Write(GH_IWriter writer)
        {
            return Value.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // Reading always starts from a new GridPoint and discards the current value.
            this.Value = new GridPoint();
            return Value.Read(reader);
        }
    }
}
