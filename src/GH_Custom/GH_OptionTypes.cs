using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using MiveMex.Architecture;
using MiveMex.Geometry;

namespace MiveMex.GH_Custom
{
    /// <summary>
    /// Grasshopper wrapper for offset options. A new wrapper holds the default options; a boolean
    /// cast in gives default options with that offset direction.
    /// </summary>
    public class GH_OffsetOpts : GH_Goo<Options_Offset>
    {
        public GH_OffsetOpts()
        {
            Value = new Options_Offset();
        }

        public GH_OffsetOpts(Options_Offset options)
        {
            Value = options;
        }

        public override bool IsValid => Value != null;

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
            if (source is Options_Offset options)
            {
                Value = options;
                return true;
            }
            if (source is bool changeDirection)
            {
                Value = new Options_Offset { ChangeOffsetDirection = changeDirection };
                return true;
            }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(Options_Offset))
            {
                target = (Q)(object)Value;
                return true;
            }
            target = default(Q);
            return false;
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
    public class GH_RoofSegData : GH_Goo<RoofSegData>
    {
        public GH_RoofSegData()
        {
        }

        public GH_RoofSegData(RoofSegData data)
        {
            Value = data;
        }

        public override bool IsValid => Value != null;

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

        public override bool CastFrom(object source)
        {
            if (source is RoofSegData data)
            {
                Value = data;
                return true;
            }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(RoofSegData))
            {
                target = (Q)(object)Value;
                return true;
            }
            target = default(Q);
            return false;
        }
    }

    /// <summary>
    /// Grasshopper wrapper for the design data of a staircase.
    /// </summary>
    public class GH_Stairs2D_DesignData : GH_Goo<Stairs2D_DesignData>
    {
        public GH_Stairs2D_DesignData()
        {
        }

        public GH_Stairs2D_DesignData(Stairs2D_DesignData data)
        {
            Value = data;
        }

        public override bool IsValid => Value != null;

        public override string TypeName => "Stair Design Data";

        public override string TypeDescription => "Necessary data for staircase design";

        public override IGH_Goo Duplicate()
        {
            return new GH_Stairs2D_DesignData(Value.Duplicate());
        }

        public override string ToString()
        {
            return "Stair Design Data";
        }

        public override bool CastFrom(object source)
        {
            if (source is Stairs2D_DesignData data)
            {
                Value = data;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A copy is handed on, so the receiver can set its stair dimensions without changing this
        /// data.
        /// </summary>
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(Stairs2D_DesignData))
            {
                target = (Q)(object)Value.Duplicate();
                return true;
            }
            target = default(Q);
            return false;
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
    public class GH_WallData : GH_Goo<WallData_old>
    {
        public GH_WallData()
        {
        }

        public GH_WallData(WallData_old data)
        {
            Value = data;
        }

        public override bool IsValid => Value != null;

        public override string TypeName => "Wall Data";

        public override string TypeDescription => "Wall properties for producing wall geometries";

        public override IGH_Goo Duplicate()
        {
            return new GH_WallData(Value.Duplicate());
        }

        public override string ToString()
        {
            return "Wall Data";
        }

        public override bool CastFrom(object source)
        {
            if (source is WallData_old data)
            {
                Value = data;
                return true;
            }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(WallData_old))
            {
                target = (Q)(object)Value;
                return true;
            }
            target = default(Q);
            return false;
        }
    }
}
