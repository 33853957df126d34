using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Rhino;
using Rhino.Geometry;
using MiveMex.Architecture;
using MiveMex.Architecture_GH;

namespace MiveMex.GH_Custom
{
    /// <summary>
    /// Goo wrapper shared by the architectural types: casts, duplicates and serialization all go
    /// through the wrapped value's own members, always on copies.
    /// </summary>
    public abstract class GH_DalravioGoo<T> : GH_Dalravio3D<T>
        where T : class, IDalravioGeometry<T>, new()
    {
        public override string TypeName => "GH_" + typeof(T).Name;

        public override string TypeDescription => "GH_GeometricGoo wrapper for " + typeof(T).Name;

        public override string ToString()
        {
            return typeof(T).Name + " object";
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            var goo = (GH_DalravioGoo<T>)MemberwiseClone();
            goo.Value = Value?.Duplicate();
            return goo;
        }

        public override bool CastFrom(object source)
        {
            T value = source is T same ? same.Duplicate() : From(source);
            if (value == null)
            {
                return false;
            }
            Value = value;
            return true;
        }

        /// <summary>
        /// The wrapped type made from the other kinds of input its parameter accepts; null when
        /// the source is none of them.
        /// </summary>
        protected internal virtual T From(object source)
        {
            return null;
        }

        public override bool CastTo<TQ>(ref TQ target)
        {
            if (typeof(TQ) == typeof(T))
            {
                target = (TQ)(object)Value.Duplicate();
                return true;
            }
            target = default;
            return false;
        }

        public override bool Write(GH_IWriter writer)
        {
            return Value.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            Value = new T();
            return Value.Read(reader);
        }
    }

    /// <summary>Goo wrapper for MaterialBrep; an ordinary brep comes in with the generic material.</summary>
    public class GH_MaterialBrep : GH_DalravioGoo<MaterialBrep>
    {
        protected internal override MaterialBrep From(object source)
        {
            return source is Brep brep ? new MaterialBrep(brep.DuplicateBrep(), 1, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance) : null;
        }
    }

    /// <summary>
    /// Goo wrapper for MaterialObject; its plane is the object's own datum plane. A material brep
    /// or an ordinary brep comes in as an object without a plane.
    /// </summary>
    public class GH_MaterialObject : GH_DalravioGoo<MaterialObject>, IObjectWithPlane
    {
        public Plane Plane => Value.Plane;

        protected internal override MaterialObject From(object source)
        {
            MaterialBrep mBrep = source as MaterialBrep ?? new GH_MaterialBrep().From(source);
            var tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            var unitScale = DocSettings.UnitScaleFactorFromUnitSystem(RhinoDoc.ActiveDoc.ModelUnitSystem);
            return mBrep == null ? null : new MaterialObject(mBrep.Duplicate(), "Unnamed", unitScale, tolerance);
        }
    }

    /// <summary>Goo wrapper for MaterialProfile; its plane is the profile's own plane. A closed planar curve comes in as a profile.</summary>
    public class GH_MaterialProfile : GH_DalravioGoo<MaterialProfile>, IObjectWithPlane
    {
        public Plane Plane => Value.Plane;

        protected internal override MaterialProfile From(object source)
        {
            var profile = source is Curve curve ? new MaterialProfile(curve.DuplicateCurve()) : null;
            return profile == null || profile.isEmpty ? null : profile;
        }
    }

    /// <summary>
    /// Goo wrapper for MaterialSection; its plane is the section's own plane. A material profile or
    /// a closed planar curve comes in as a section of one profile.
    /// </summary>
    public class GH_MaterialSection : GH_DalravioGoo<MaterialSection>, IObjectWithPlane
    {
        public Plane Plane => Value.Plane;

        protected internal override MaterialSection From(object source)
        {
            MaterialProfile profile = source as MaterialProfile ?? new GH_MaterialProfile().From(source);
            return profile == null ? null : new MaterialSection(profile.Duplicate());
        }
    }

    /// <summary>Goo wrapper for Stairs2D.</summary>
    public class GH_Stairs2D : GH_DalravioGoo<Stairs2D>
    {
    }

    /// <summary>Goo wrapper for Stairs3D.</summary>
    public class GH_Stairs3D : GH_DalravioGoo<Stairs3D>
    {
    }
}

namespace MiveMex.GH_Custom.Types
{
}

namespace MiveMex.GH_Architecture
{
}

namespace OW_tools
{
}
