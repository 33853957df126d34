/*
 * Holds the settings for one 2D stair design: total height and width, curve length, limits on
 * riser height, tread width and edge length, a lower and upper formula bound, a correction count,
 * three flags and offset options. The unit-based constructor fills the limits with defaults scaled
 * to a unit system, Duplicate and MultiplyEachValue copy or rescale the data, and Write and Read
 * store and restore every field in a named Grasshopper chunk using the same keys.
 */
using GH_IO.Serialization;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;

namespace MiveMex.Architecture {
    public class Stairs2D_DesignData {
        public double StairHeight, StairWidth, CurveLength;
        public double MaxRiserHeight, MinTreadWidth, ShortestEdge;
        public double FormulaLowerLimit, FormulaUpperLimit;
        /// <summary>
        /// Starts at 1 for both constructors; Read replaces it with the stored value.
        /// </summary>
        public int CorrectionCount = 1;

        public bool ChangeDirection, IgnoreFormula, AllowCurveChange;
        public Geometry.Options_Offset OffsetOptions = new Geometry.Options_Offset();

        /// <summary>
        /// Every default length below is a fixed number times this factor, so it records which
        /// scale the lengths are in.
        /// </summary>
        public double scaleFactor = 1.0;

        /// <summary>
        /// Leaves every length at zero and scaleFactor at 1. Duplicate and Read use it and then set
        /// each field themselves.
        /// </summary>
        public Stairs2D_DesignData() { }

        public Stairs2D_DesignData(Rhino.UnitSystem unit) {
            // StairHeight, StairWidth and CurveLength stay zero here; only the limits get
            // defaults. With a factor of 10, MaxRiserHeight becomes 180 and FormulaUpperLimit 640.
            scaleFactor = DocSettings.UnitScaleFactorFromUnitSystem(unit);

            MaxRiserHeight = 18.0 * scaleFactor;
            MinTreadWidth = 27.0 * scaleFactor;
            ShortestEdge = 10.0 * scaleFactor;
            FormulaLowerLimit = 60.0 * scaleFactor;
            FormulaUpperLimit = 64.0 * scaleFactor;
        }
        public Stairs2D_DesignData Duplicate() {
            // The copy gets its own OffsetOptions, so a change to the duplicate's offset options
            // leaves the source as it is.
            return new Stairs2D_DesignData() {
                StairHeight = StairHeight,
                StairWidth = StairWidth,
                CurveLength = CurveLength,
                MaxRiserHeight = MaxRiserHeight,
                MinTreadWidth = MinTreadWidth,
                ShortestEdge = ShortestEdge,
                FormulaLowerLimit = FormulaLowerLimit,
                FormulaUpperLimit = FormulaUpperLimit,
                CorrectionCount = CorrectionCount,
                ChangeDirection = ChangeDirection,
                IgnoreFormula = IgnoreFormula,
                AllowCurveChange = AllowCurveChange,
                OffsetOptions = OffsetOptions.Duplicate(),
                scaleFactor = scaleFactor,
            };

        }

        /// <summary>
        /// Every length is scaled, CurveLength too, so they all keep the same units after a
        /// rescale; CorrectionCount and the flags are not scaled.
        /// </summary>
        public void MultiplyEachValue(double ratio) {
            StairHeight *= ratio;
            StairWidth *= ratio;
            CurveLength *= ratio;
            MaxRiserHeight *= ratio;
            MinTreadWidth *= ratio;
            ShortestEdge *= ratio;
            FormulaLowerLimit *= ratio;
            FormulaUpperLimit *= ratio;

            // The factor is scaled along with the lengths, so the defaults stay in proportion. For
            // example, a ratio of 0.5 on a factor of 10 gives 5, and a MaxRiserHeight of 180
            // becomes 90, which is still 18 times the factor.
            scaleFactor *= ratio;
        }

        #region I/O
        /// <summary>
        /// Everything goes into a child chunk named propertyName, so several design data objects
        /// can sit under one writer. The key strings must match the ones Read uses.
        /// </summary>
        public void Write(GH_IWriter writer, string propertyName) {
            GH_IWriter chunk = writer.CreateChunk(propertyName);

            chunk.SetDouble("StairHeight", StairHeight);
            chunk.SetDouble("StairWidth", StairWidth);
            chunk.SetDouble("CurveLength", CurveLength);

            chunk.SetDouble("MaxRiserHeight", MaxRiserHeight);
            chunk.SetDouble("MinTreadWidth", MinTreadWidth);
            chunk.SetDouble("ShortestEdge", ShortestEdge);

            chunk.SetDouble("FormulaLowerLimit", FormulaLowerLimit);
            chunk.SetDouble("FormulaUpperLimit", FormulaUpperLimit);
            chunk.SetDouble("scaleFactor", scaleFactor);

            chunk.SetInt32("CorrectionCount", CorrectionCount);

            chunk.SetBoolean("ChangeDirection", ChangeDirection);
            chunk.SetBoolean("IgnoreFormula", IgnoreFormula);
            chunk.SetBoolean("AllowCurveChange", AllowCurveChange);

            // The offset options are nested inside this chunk, which is why Read looks them up in
            // the chunk rather than in the reader.
            OffsetOptions.Write(chunk, "OffsetOptions");
        }
        public static Stairs2D_DesignData Read(GH_IReader reader, string propertyName) {
            // Read must be given the same propertyName that Write used. Values are fetched by key,
            // so their order here does not need to follow Write.
            GH_IReader chunk = reader.FindChunk(propertyName);

            return new Stairs2D_DesignData() {
                StairHeight = chunk.GetDouble("StairHeight"),
                StairWidth = chunk.GetDouble("StairWidth"),
                CurveLength = chunk.GetDouble("CurveLength"),
                MaxRiserHeight = chunk.GetDouble("MaxRiserHeight"),
                MinTreadWidth = chunk.GetDouble("MinTreadWidth"),
                ShortestEdge = chunk.GetDouble("ShortestEdge"),
                FormulaLowerLimit = chunk.GetDouble("FormulaLowerLimit"),
                FormulaUpperLimit = chunk.GetDouble("FormulaUpperLimit"),
                scaleFactor = chunk.GetDouble("scaleFactor"),
                CorrectionCount = chunk.GetInt32("CorrectionCount"),
                ChangeDirection = chunk.GetBoolean("ChangeDirection"),
                IgnoreFormula = chunk.GetBoolean("IgnoreFormula"),
                AllowCurveChange = chunk.GetBoolean("AllowCurveChange"),
                OffsetOptions = Geometry.Options_Offset.Read(chunk, "OffsetOptions"),
            };
        }
        #endregion

    }
}
