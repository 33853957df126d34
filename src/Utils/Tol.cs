namespace MiveMex.Utils;

public struct Tol
{
    public double dim;
    public double angle;
    public double param;
    public int digits;
    
    /// <summary>
    /// digits follows the same rules as Utils_Math.GetToleranceDigits, including the exceptions;
    /// param is fixed at 1e-6.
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
        var splitted = tol.ToString().Split('.')[1].ToCharArray();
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
