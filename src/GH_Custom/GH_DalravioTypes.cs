using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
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
            if (source is T value)
            {
                Value = value.Duplicate();
                return true;
            }
            return false;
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

    /// <summary>Goo wrapper for MaterialBrep.</summary>
    public class GH_MaterialBrep : GH_DalravioGoo<MaterialBrep>
    {
    }

    /// <summary>Goo wrapper for MaterialObject; its plane is the object's own datum plane.</summary>
    public class GH_MaterialObject : GH_DalravioGoo<MaterialObject>, IObjectWithPlane
    {
        public Plane Plane => Value.Plane;
    }

    /// <summary>Goo wrapper for MaterialProfile; its plane is the profile's own plane.</summary>
    public class GH_MaterialProfile : GH_DalravioGoo<MaterialProfile>, IObjectWithPlane
    {
        public Plane Plane => Value.Plane;
    }

    /// <summary>Goo wrapper for MaterialSection; its plane is the section's own plane.</summary>
    public class GH_MaterialSection : GH_DalravioGoo<MaterialSection>, IObjectWithPlane
    {
        public Plane Plane => Value.Plane;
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
