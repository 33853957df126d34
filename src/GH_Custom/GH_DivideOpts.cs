/*
 * Wraps Options_Divide so that curve division settings can travel through Grasshopper wires.
 * Duplicate goes through a copy constructor that builds a separate Options_Divide, while casts in
 * and out hand over the same object.
 */
using MiveMex.Geometry;
using Grasshopper.Kernel.Types;

namespace MiveMex.GH_Custom
{
    /// <summary>
    /// Grasshopper wrapper for Curve Divide Options.
    /// </summary>
    public class GH_DivideOpts
           : GH_Goo<Options_Divide>
    {

        /// <summary>
        /// Every wrapper counts as valid, even before a value is assigned.
        /// </summary>
        public override bool IsValid => true;

        public override string TypeName => "Curve Divide Options";

        public override string TypeDescription => "Options for dividing curve segments";

        public override Options_Divide Value
        {
            get { return base.Value; }
            set { base.Value = value; }
        }

        public GH_DivideOpts()
            : base()
        {
        }

        /// <summary>
        /// Copies each field into a new value of this instance, so the duplicate does not share the
        /// source's options object.
        /// </summary>
        public GH_DivideOpts(GH_DivideOpts gh_divOpts)
        {
            this.Value = new Options_Divide();
            this.Value._DivisionMethod = gh_divOpts.Value._DivisionMethod;
            this.Value._IncludeEnds = gh_divOpts.Value._IncludeEnds;
            this.Value._IncludeInnerCorners = gh_divOpts.Value._IncludeInnerCorners;
            this.Value._PointsAtFirstAndLastSegments = gh_divOpts.Value._PointsAtFirstAndLastSegments;
            this.Value._OffsetCurveEnds = gh_divOpts.Value._OffsetCurveEnds;
            this.Value._OffsetCurveInnerCorners = gh_divOpts.Value._OffsetCurveInnerCorners;
        }
        public override IGH_Goo Duplicate()
        {
            return new GH_DivideOpts(this);
        }

        public override string ToString()
        {
            // Each flag adds a line only in its notable state: ends and inner corners when they
            // are included, first and last segment points only when excluded; the two offsets are
            // always listed.
            string dm = this.Value._DivisionMethod.ToString() + "\n";
            string ie = this.Value._IncludeEnds ? "Including Ends\n" : "";
            string iic = this.Value._IncludeInnerCorners ? "Including Inner Corners\n" : "";
            string pfals = !this.Value._PointsAtFirstAndLastSegments ? "No Points At First And Last Segments\n" : "";
            string oce = "Offset From Curve Ends; " + this.Value._OffsetCurveEnds.ToString() + "\n";
            string occ = "Offset From Curve Inner Corners; " + this.Value._OffsetCurveInnerCorners.ToString();

            return "Curve Divide Options:\n" + dm + ie + iic + pfals + oce + occ;
        }

        public override bool CastFrom(object source)
        {
            if (source is Options_Divide opts)
            {
                // The incoming object is stored as is, not copied, so later changes to it show
                // through this wrapper.
                this.Value = opts;
                return true;
            }
            else
            {
                return false;
            }
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(Options_Divide))
            {
                // Returns the wrapped instance itself; any other target type is reset to its
                // default and the cast fails.
                target = (Q)(object)this.Value;
                return true;
            }
            else
            {
                target = default(Q);
                return false;
            }
        }
    }
}
