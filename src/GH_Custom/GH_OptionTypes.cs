using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using MiveMex.Architecture;
using MiveMex.Geometry;

namespace MiveMex.GH_Custom
{
    /// <summary>
    /// Goo wrapper shared by the option and data types: valid while it holds a value, and cast from
    /// and to that value as it is.
    /// </summary>
    public abstract class GH_DataGoo<T> : GH_Goo<T> where T : class
    {
        protected GH_DataGoo()
        {
        }

        protected GH_DataGoo(T value)
        {
            Value = value;
        }

        public override bool IsValid => Value != null;

        public override string ToString()
        {
            return TypeName;
        }

        public override bool CastFrom(object source)
        {
            if (source is T value)
            {
                Value = value;
                return true;
            }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(T))
            {
                target = (Q)(object)Value;
                return true;
            }
            target = default(Q);
            return false;
        }
    }

    /// <summary>
    /// Grasshopper wrapper for offset options. A new wrapper holds the default options; a boolean
    /// cast in gives default options with that offset direction.
    /// </summary>
    public class GH_OffsetOpts : GH_DataGoo<Options_Offset>
    {
        public GH_OffsetOpts()
            : base(new Options_Offset())
        {
        }

        public GH_OffsetOpts(Options_Offset options)
            : base(options)
        {
        }

        public override string TypeName => "Offset Options";

        public override string TypeDescription => "Options for offsetting curves";

        public override IGH_Goo Duplicate()
        {
            return new GH_OffsetOpts(Value.Duplicate());
        }

        public override string ToString()
        {
            return "Offset Options:\nChange Offset Direction; " + Value.ChangeOffsetDirection
                + "\nOffset Plane Normal; " + Value.OffsetPlaneNormal;
        }

        public override bool CastFrom(object source)
        {
            if (source is bool changeDirection)
            {
                Value = new Options_Offset { ChangeOffsetDirection = changeDirection };
                return true;
            }
            return base.CastFrom(source);
        }

        public override bool Write(GH_IWriter writer)
        {
            Value.Write(writer, "OffsetOptions");
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            Value = Options_Offset.Read(reader, "OffsetOptions");
            return true;
        }
    }

    /// <summary>
    /// Grasshopper wrapper for the data of one roof segment: its index and pitch.
    /// </summary>
    public class GH_RoofSegData : GH_DataGoo<RoofSegData>
    {
        public GH_RoofSegData()
        {
        }

        public GH_RoofSegData(RoofSegData data)
            : base(data)
        {
        }

        public override string TypeName => "Roof Segment Data";

        public override string TypeDescription => "Index and angle of a roof segment";

        public override IGH_Goo Duplicate()
        {
            return new GH_RoofSegData(new RoofSegData(Value.index, Value.angle_degrees));
        }

        public override string ToString()
        {
            return "Roof Segment " + Value.index + ": " + Value.angle_degrees + " degrees";
        }
    }

    /// <summary>
    /// Grasshopper wrapper for the design data of a staircase. A copy is handed on, so the
    /// receiver can set its stair dimensions without changing this data.
    /// </summary>
    public class GH_Stairs2D_DesignData : GH_DataGoo<Stairs2D_DesignData>
    {
        public GH_Stairs2D_DesignData()
        {
        }

        public GH_Stairs2D_DesignData(Stairs2D_DesignData data)
            : base(data)
        {
        }

        public override string TypeName => "Stair Design Data";

        public override string TypeDescription => "Necessary data for staircase design";

        public override IGH_Goo Duplicate()
        {
            return new GH_Stairs2D_DesignData(Value.Duplicate());
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(Stairs2D_DesignData))
            {
                target = (Q)(object)Value.Duplicate();
                return true;
            }
            return base.CastTo(ref target);
        }

        public override bool Write(GH_IWriter writer)
        {
            Value.Write(writer, "DesignData");
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            Value = Stairs2D_DesignData.Read(reader, "DesignData");
            return true;
        }
    }

    /// <summary>
    /// Grasshopper wrapper for the wall data of the old wall tools.
    /// </summary>
    public class GH_WallData : GH_DataGoo<WallData_old>
    {
        public GH_WallData()
        {
        }

        public GH_WallData(WallData_old data)
            : base(data)
        {
        }

        public override string TypeName => "Wall Data";

        public override string TypeDescription => "Wall properties for producing wall geometries";

        public override IGH_Goo Duplicate()
        {
            return new GH_WallData(Value.Duplicate());
        }
    }
}
