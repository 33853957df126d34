/*
 * Wraps GridLine for Grasshopper as geometric goo. It casts in from curves and lines, casts out to
 * curves, lines and vectors, and leaves persistence to GridLine itself. Incoming GridLine objects
 * are duplicated, and outgoing GridLine casts return copies, so the wrapper keeps its own
 * instance.
 */
using MiveMex.Architecture_GH;
using MiveMex.Architecture;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;

namespace MiveMex.GH_Custom
{
    /// <summary>
    /// Grasshopper wrapper for axis line cruve.
    /// </summary>
    public class GH_GridLine
        : GH_Dalravio3D<GridLine>
    {
        public override string TypeName => "GH_GridLine";

        public override string TypeDescription => "GH_Geometric_Goo wrapper for Grid Line object";

        public override string ToString() { return Value.IsInfiniteDescription + "Grid Line"; }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new GH_GridLine(Value.Duplicate());
        }

        public GH_GridLine() { }

        public GH_GridLine(GridLine gLine)
        {
            this.Value = gLine;
        }

        public override bool CastFrom(object source)
        {
            // The document scale factor and tolerance are read up front but used only by the curve
            // and line branches.
            DocSettings.DocUnitScaleFactorAndTolerance(out double scaleFactor, out double tol);

            if (source is GridLine)
            {
                this.Value = ((GridLine)source).Duplicate();
                return true;
            }
            else if (source is GH_Curve ghCrv)
            {
                // Referenced geometry that is not yet loaded is loaded from the active document
                // before its value is read.
                if (!ghCrv.IsGeometryLoaded) ghCrv.LoadGeometry(RhinoDoc.ActiveDoc);
                // Generic curves are built with both flags false, while the line branch below
                // passes true for both.
                this.Value = new GridLine(ghCrv.Value, false, false, scaleFactor, tol);
                return true;
            }
            else if (source is GH_Line ghLine)
            {
                if (!ghLine.IsGeometryLoaded) ghLine.LoadGeometry(RhinoDoc.ActiveDoc);
                this.Value = new GridLine(ghLine.Value, true, true, scaleFactor, tol);
                return true;
            }
            return false;
        }

        public override bool CastTo<TQ>(ref TQ target)
        {
            if (typeof(TQ) == typeof(GridLine))
            {
                target = (TQ)(object)this.Value.Duplicate();
                return true;
            }
            else if (typeof(TQ) == typeof(GH_Curve))
            {
                target = (TQ)(object)new GH_Curve(this.Value.Curve);
                return true;
            }
            else if (typeof(TQ) == typeof(GH_Line) && this.Value.IsStartInfinite && this.Value.IsEndInfinite)
            {
                Line line = new Line(this.Value.Curve.PointAtStart, this.Value.Curve.PointAtEnd);
                target = (TQ)(object)new GH_Line(line);
                return true;
            }
            else if (typeof(TQ) == typeof(GH_Vector) && (this.Value.IsStartInfinite || this.Value.IsEndInfinite))
            {
                target = (TQ)(object)new GH_Vector(this.Value.Direction);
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
            // A fresh GridLine is created before reading, so the previous value is replaced rather
            // than merged.
            this.Value = new GridLine();
            return Value.Read(reader);
        }
    }
}
