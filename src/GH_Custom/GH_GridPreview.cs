/*
 * Wraps GridPreview, a set of grid display options such as linetype, text size, label offset,
 * numbering direction and label prefixes, for Grasshopper. Duplicate copies each field into a new
 * GridPreview and duplicates the linetype wrapper. Casts pass the same GridPreview object, and
 * other types fall back to the base GH_Goo casts.
 */
using MiveMex.Architecture;
using Grasshopper.Kernel.Types;

namespace MiveMex.GH_Custom
{
    public class GH_GridPreview
        : GH_Goo<GridPreview>
    {
        public GH_GridPreview() { }

        /// <summary>
        /// A wrapper that holds no GridPreview reports itself as invalid.
        /// </summary>
        public override bool IsValid => this.Value != null;

        public override string TypeName => "Grid Preview Options";

        public override string TypeDescription => "Grid Preview Options";

        public override IGH_Goo Duplicate()
        {
            // The copy writes through dup.Value, so a new GridPreview is given to it first.
            var dup = new GH_GridPreview { Value = new GridPreview() };

            // The linetype wrapper is duplicated through GH_Linetype.Duplicate; the remaining
            // fields are assigned directly.
            dup.Value.GH_Linetype = this.Value.GH_Linetype.Duplicate() as GH_Linetype;
            dup.Value.TextSize = this.Value.TextSize;
            dup.Value.OffsetDist = this.Value.OffsetDist;
            dup.Value.IsRowNumbers = this.Value.IsRowNumbers;
            dup.Value.IsColumnNumbers = this.Value.IsColumnNumbers;
            dup.Value.FirstRowMinY = this.Value.FirstRowMinY;
            dup.Value.FirstColumnMinX = this.Value.FirstColumnMinX;
            dup.Value.StartingRowNumber = this.Value.StartingRowNumber;
            dup.Value.StartingColumnNumber = this.Value.StartingColumnNumber;
            dup.Value.AreLabelsRepeated = this.Value.AreLabelsRepeated;
            dup.Value.AreLabelsParallelToGrid = this.Value.AreLabelsParallelToGrid;
            dup.Value.PrefixRow = this.Value.PrefixRow;
            dup.Value.PrefixColumn = this.Value.PrefixColumn;
            dup.Value.SuffixRow = this.Value.SuffixRow;
            dup.Value.SuffixColumn = this.Value.SuffixColumn;

            return dup;
        }

        public override string ToString()
        {
            string gpPreview = "Grid Preview Options:\n";
            // The ?. guard gives an empty name when the wrapper holds no Linetype, so the line
            // reads " Linetype,".
            gpPreview += this.Value.GH_Linetype.Value?.Name + " Linetype,\n";
            gpPreview += this.Value.GH_Linetype.IsAddedToRhino ? "(Linetype is added to Rhino)\n" : "";
            gpPreview += "Text Size is " + this.Value.TextSize.ToString() + ",\n";
            gpPreview += "Offset Distance is " + this.Value.OffsetDist.ToString() + ",\n";
            // Only the linetype, text size, offset and the four numbering and orientation flags
            // are listed; start numbers, label repetition, label alignment, prefixes and suffixes
            // are left out.
            gpPreview += this.Value.IsRowNumbers ? "Rows are numbered,\n" : "Rows are lettered,\n";
            gpPreview += this.Value.IsColumnNumbers ? "Columns are numbered,\n" : "Columns are lettered,\n";
            gpPreview += this.Value.FirstRowMinY ? "First row is at minimum Y,\n" : "First row is at maximum Y,\n";
            gpPreview += this.Value.FirstColumnMinX ? "First column is at minimum X,\n" : "First column is at maximum X,\n";
            return gpPreview;
        }

        public override bool CastFrom(object source)
        {
            if (source is GridPreview gpr)
            {
                this.Value = gpr;
                return true;
            }
            return base.CastFrom(source);
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(GridPreview))
            {
                target = (Q)(object)this.Value;
                return true;
            }
            return base.CastTo(ref target);
        }
    }
}
