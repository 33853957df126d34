namespace MiveMex.Utils;

public struct Tol
{
    public double dim;
    public double angle;
    public double param;
    public int digits;
    
    /// <summary>
    /// digits follows the same rules as Utils_Math.GetToleranceDigits; param is fixed at 1e-6.
    /// </summary>
    public Tol(double tolerance, double angle)
    {
        this.dim = tolerance;
        this.angle = angle;
        digits = GetToleranceDigits(tolerance);
        param = 1e-6;
    }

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
