using System;
using Rhino;
using Rhino.Geometry;

namespace MiveMex.Utils;

public static class Utils_Math
{

    public static readonly double OrthoRadian = RhinoMath.ToRadians(90);

    // Value correction params.
    private static readonly double decimalCorrectionFactor = 10e5;
    /// <summary>
    /// Four-decimal approximations, not Math.PI values.
    /// </summary>
    public static readonly double HalfPi = 1.5708;
    public static readonly double Pi = 3.1416;

    public static double FixDecimalNumber(this double decimalToFix)
    {
        return Math.Round(decimalToFix * decimalCorrectionFactor) / decimalCorrectionFactor;
    }

    public static double FixDecimalNumber(this double decimalToFix, int digitCount)
    {
        double factor = Math.Pow(10, digitCount);
        return Math.Round(decimalToFix * factor) / factor;
    }

    public static void GetMinMaxValues(double value0, double value1, out double min, out double max)
    {
        if (value0 < value1) { min = value0; max = value1; }
        else { min = value1; max = value0; }
    }

    public static bool AreEqualWithTolerance(double value0, double value1, double tol)
    {
        // Strict comparison: a difference exactly equal to tol is not equal.
        return Math.Abs(value0 - value1) < tol;
    }

    /// <summary>
    /// Counts decimals up to the first non-zero digit: 0.001 and 0.0015 give 3, 1e-5 gives 5 and a
    /// whole number gives 0, in any culture.
    /// </summary>
    public static int GetToleranceDigits(double tol)
    {
        // Fixed-point text in the invariant culture, so 1e-5 reads 0.00001 and a whole number has
        // no decimals at all.
        var parts = tol.ToString("0.###############", System.Globalization.CultureInfo.InvariantCulture).Split('.');
        var splitted = parts.Length > 1 ? parts[1].ToCharArray() : new char[0];
        int digits = 0;
        int index = 0;
        while (splitted.Length > 0)
        {
            if (splitted[index] != '0')
            {
                digits = index + 1;
                break;
            }
            ++index;
        }
        return digits;
    }
}
