/*
 * Wraps a Rhino Linetype for Grasshopper preview and bake, keeping cached lists of segment lengths
 * and solid flags that SetValue rebuilds whenever a usable linetype is assigned. The cached lists
 * drive ProducePreviewCurves, which cuts a curve into the solid dashes of the repeating pattern,
 * and CalculateLinetypeOffset, which finds where the pattern stands at the curve's end. Static
 * factories build dashed linetypes from numbers, and Write and Read store the name and per-segment
 * values under indexed keys. AddOverwrite_LinetypeToRhino links the wrapper to a document linetype
 * matched by name.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;
using MiveMex.Geometry;

namespace MiveMex.GH_Custom
{
    /// <summary>
    /// Grasshopper wrapper for linetypes.
    /// </summary>
    public class GH_Linetype
          : GH_Goo<Linetype>
    {
        /// <summary>
        /// These keys name the archive entries, and segment lengths and flags are written once per
        /// index under the same key, so renaming a key stops earlier files from being read.
        /// </summary>
        public static readonly string key_name = "linetype name";
        public static readonly string key_segCount = "segment count";
        public static readonly string key_segLength = "segment length";
        public static readonly string key_segSolid = "segment solid";

        private int m_segmentCount;
        private Linetype m_value;
        /// <summary>
        /// Value is read-only here; assignments go through SetValue so that the cached lists stay
        /// in step with it.
        /// </summary>
        public override Linetype Value => m_value;

        private List<double> m_segmentLengths = new List<double>();
        public List<double> SegmentLengths => m_segmentLengths;

        private List<bool> m_areSegmentsSolid = new List<bool>();
        public List<bool> AreSegmentsSolid => m_areSegmentsSolid;

        public int SegmentCount => m_segmentCount;

        public string Name => m_value.Name;


        public GH_Linetype() { }

        public GH_Linetype(Linetype linetype)
        {
            SetValue(linetype);
        }

        public void SetValue(Linetype linetype)
        {
            // A null or segmentless linetype is ignored, which leaves the previous value and the
            // cached lists untouched.
            if (linetype != null && linetype.SegmentCount != 0)
            {
                m_value = linetype;
                // The out parameters replace all three cached fields with new lists, so lists
                // obtained earlier from SegmentLengths or AreSegmentsSolid keep their old values.
                LinetypePropertiesToLists(out m_segmentLengths, out m_areSegmentsSolid, out m_segmentCount);
            }
        }

        public bool SetLinetypeIndex(int newLinetypeIndex)
        {
            if (IsValid)
            {
                m_value.LinetypeIndex = newLinetypeIndex;
                // The index is read back after it is set, and success is reported only if the
                // linetype holds that value.
                if (m_value.LinetypeIndex == newLinetypeIndex) return true;
                else return false;
            }
            return false;
        }

        private void LinetypePropertiesToLists(out List<double> SegmentLengths, out List<bool> IsSegmentSolid, out int segmentCount)
        {
            SegmentLengths = new List<double>();
            IsSegmentSolid = new List<bool>();
            segmentCount = Value == null ? 0 : Value.SegmentCount;
            for (var i = 0; i < segmentCount; i++)
            {
                Value.GetSegment(i, out double length, out bool isSolid);
                SegmentLengths.Add(length);
                IsSegmentSolid.Add(isSolid);
            }
        }

        public override bool IsValid => Value != null;

        public override string TypeName => "Linetype for Grasshopper preview and object bake attributes.";

        public override string TypeDescription => "Linetype object for Grasshopper preview or (if it is added to Rhino) for Bake attributes.";

        public override string ToString()
        {
            return Value.Name;
        }

        public override IGH_Goo Duplicate()
        {
            // The duplicate wraps the same Linetype instance and builds its own cached lists from
            // it.
            return new GH_Linetype(Value);
        }

        public bool IsAddedToRhino
        {
            get
            {
                if (Value == null) return false;

                // Presence is decided by name alone, compared against the active document's
                // linetypes.
                return RhinoDoc.ActiveDoc.Linetypes.Any(x => x.Name == Value.Name);
            }
        }

        public override bool CastFrom(object source)
        {
            // A non-zero number becomes a dash of that length followed by a gap of half that
            // length; zero gives no linetype, so the cast fails.
            if (source is GH_Number ghNum)
            {
                if (ghNum.Value != 0)
                {
                    // The pattern is created through NewLinetype, and only its Linetype is kept.
                    SetValue(NewLinetype(ghNum.Value, "Linetype from number").Value);
                    return true;
                }
                else
                {
                    // SetValue ignores null, so casting zero leaves any earlier linetype in place
                    // and reports failure.
                    SetValue(null);
                    return false;
                }
            }

            return base.CastFrom(source);
        }

        public override bool Write(GH_IWriter writer)
        {
            // Each segment is written under the shared keys with its index, matching the indexed
            // reads in Read.
            writer.SetString(key_name, Value.Name);
            writer.SetInt32(key_segCount, Value.SegmentCount);
            for (int i = 0; i < Value.SegmentCount; i++)
            {
                Value.GetSegment(i, out double length, out bool isSolid);
                writer.SetDouble(key_segLength, i, length);
                writer.SetBoolean(key_segSolid, i, isSolid);
            }
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            var linetype = new Linetype();

            linetype.Name = reader.GetString(key_name);
            int count = reader.GetInt32(key_segCount);
            for (int i = 0; i < count; i++)
            {
                double length = reader.GetDouble(key_segLength, i);
                bool isSolid = reader.GetBoolean(key_segSolid, i);
                linetype.AppendSegment(length, isSolid);
            }
            // A stored count of zero gives a segmentless linetype, which SetValue ignores, so the
            // current value stays.
            SetValue(linetype);

            return true;
        }

        public List<Curve> ProducePreviewCurves(Curve curve, double tol)
        {
            var previewCurves = new List<Curve>();
            if (this.SegmentCount == 0) return previewCurves; //Early exit if segment count is 0.

            int j = 0; //Linetype segment index.
            double currentCurveLength = 0.0; //Current length value on the curve segment.
            double length = curve.GetLength(); //The length of the curve segment.


            //Keep looping until the accumulated linetype length is equal or larger than the whole curve length.
            while (length > currentCurveLength)
            {
                // j cycles through the pattern; for example, lengths [2 solid, 1 gap] on a curve
                // of length 5 give dashes over 0–2 and 3–5.
                double currentSegmentLength = this.SegmentLengths[j];
                if (this.AreSegmentsSolid[j]) //If it is a solid line segment then generate curve for that segment.
                {
                    // Both parameters come from the first point that DivideByLength places at the
                    // accumulated length; the end snaps to the domain end when the dash would
                    // reach within tol of the curve length, as 3+2 does on length 5.
                    double t1 = currentCurveLength == 0.0 ? curve.Domain[0] : curve.DivideByLength(currentCurveLength, false)[0];
                    double t2 = currentCurveLength + currentSegmentLength < length - tol ?
                                curve.DivideByLength(currentCurveLength + currentSegmentLength, false)[0] : curve.Domain[1];

                    // Index 1 of the pieces that Utils_Curve.Split returns for t1 and t2 is taken
                    // as the dash.
                    Curve generatedCurve = Utils_Curve.Split(curve, t1, t2, tol)[1];
                    previewCurves.Add(generatedCurve);
                }
                currentCurveLength += currentSegmentLength;
                j = j == this.SegmentCount - 1 ? 0 : j + 1;
            }
            return previewCurves;
        }

        /// <summary>
        /// Walks the repeating pattern from the curve start until it reaches the segment containing
        /// the curve's end, then returns how much of that segment remains and whether it is solid.
        /// For lengths [2 solid, 1 gap] and a curve length of 5, the bounds run 2, 3, 5, 6. Length
        /// 5 falls in the gap from 5 to 6, so offsetDist is 1 and offsetSolid is false.
        /// </summary>
        public void CalculateLinetypeOffset(Curve curve, out double offsetDist, out bool offsetSolid)
        {
            var length = curve.GetLength();
            offsetDist = 0;
            offsetSolid = false; //Will be changed to true if that is the result.

            if (length == 0) return; //Early exit if there is no length to offset with.

            double accumulatedLength = 0.0; //Keeps track of the accumulated length for curve point starts.
            // j wraps to 0 after the last segment, so the loop ends only through the break.
            for (int j = 0; j < this.SegmentCount; j = j == this.SegmentCount - 1 ? 0 : j + 1)
            {
                double nextSegmentLength = accumulatedLength + this.SegmentLengths[j];
                if (length >= accumulatedLength && length < nextSegmentLength)
                {
                    offsetDist = nextSegmentLength - length;
                    offsetSolid = this.AreSegmentsSolid[j];
                    break;
                }
                accumulatedLength = nextSegmentLength;
            }
        }

        public static GH_Linetype DefaultLinetypeFromMinDists(double rowsMinDist, double columnsMinDist)
        {
            Linetype linetype = new Linetype();
            linetype.Name = "Dashed linetype for grid";
            // The smaller of the two spacings sets the unit, giving a dash of 2/11 and a gap of
            // 1/11 of it; spacings of 22 and 33 give a dash of 4 and a gap of 2.
            double value = rowsMinDist < columnsMinDist ? rowsMinDist / 11.0 : columnsMinDist / 11.0;
            linetype.AppendSegment(value * 2, true);
            linetype.AppendSegment(value, false);
            return new GH_Linetype(linetype);
        }

        public static GH_Linetype NewLinetype(double lineTypeDist, string name)
        {
            Linetype linetype = new Linetype();
            linetype.Name = name;
            // One dash of the given length is followed by a gap of half that length, so 4 gives a
            // dash of 4 and a gap of 2.
            linetype.AppendSegment(lineTypeDist, true);
            linetype.AppendSegment(lineTypeDist * 0.5, false);

            return new GH_Linetype(linetype);
        }

        public static GH_Linetype NewLinetype(IEnumerable<double> LinetypeSegmentDists, IEnumerable<bool> SolidBooleans, string name)
        {
            // A single length falls back to the dash-and-half-gap pattern, and the flags are
            // ignored.
            if (LinetypeSegmentDists.Count() == 1) return NewLinetype(LinetypeSegmentDists.ElementAt(0), name);

            Linetype linetype = new Linetype();
            linetype.Name = name;
            int count = LinetypeSegmentDists.Count();
            List<bool> isSolids = SolidBooleans.ToList(); //This is copy if already a list or a new list from an IEnumerable.
            // The flags repeat to cover every length; with no flags at all, segments alternate solid and empty.
            while (isSolids.Count<bool>() < LinetypeSegmentDists.Count<double>()) isSolids.AddRange(isSolids.Any() ? isSolids : new List<bool> { true, false });

            // For example, flags [true] with three lengths grow to [true, true, true, true], and
            // all three segments are solid; flags beyond the number of lengths are unused.
            for (int i = 0; i < count; i++) linetype.AppendSegment(LinetypeSegmentDists.ElementAt(i), isSolids[i]);

            return new GH_Linetype(linetype);
        }

        public static void AddOverwrite_LinetypeToRhino(ref GH_Linetype ghlinetype)
        {
            var linetypeName = ghlinetype.Value.Name;
            var rhinoLinetypes = RhinoDoc.ActiveDoc.Linetypes.Where(x => x.Name == linetypeName).ToArray();
            if (rhinoLinetypes.Any()) //Found linetype with the same Name. Overwrite it.
            {
                Linetype rhinoLinetype = rhinoLinetypes[0];
                // The wrapper first takes the existing document index so that Modify overwrites
                // that entry in place rather than adding a second linetype with the same name.
                ghlinetype.SetLinetypeIndex(rhinoLinetype.LinetypeIndex);
                RhinoDoc.ActiveDoc.Linetypes.Modify(ghlinetype.Value, rhinoLinetype.LinetypeIndex, true);
            }
            else
            {
                // The index returned by Add becomes the wrapper's linetype index.
                ghlinetype.SetLinetypeIndex(RhinoDoc.ActiveDoc.Linetypes.Add(ghlinetype.Value));
            }
        }
    }
}
