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
        return Utils_Math.GetToleranceDigits(tol);
    }

    
}
