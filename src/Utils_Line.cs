/*
 * Tests whether one line lies on the infinite extension of another by projecting its start point,
 * with an overload that also checks whether the projected span reaches the second line's extent.
 */
using Rhino;
using Rhino.Geometry;

namespace MiveMex;

public static class Utils_Line
{
    public static bool AreParallelLinesColinear(Line line0, Line line1, out double from0onLine1, out double to0onLine1)
    {
        // Is Line 0 on line 1?
        from0onLine1 = line1.ClosestParameter(line0.From);
        to0onLine1 = line1.ClosestParameter(line0.To);

        // Only line0.From is tested and any nonzero distance fails, so the lines must already be
        // parallel.
        if (line1.PointAt(from0onLine1).DistanceTo(line0.From) > 0)
            return false;

        return true;
    }

    public static bool AreParallelLinesColinear(Line line0, Line line1, out double line0From_onLine1, out double line0To_onLine1, out bool doLinesIntersect)
    {
        // Is Line 0 on line 1?
        line0From_onLine1 = line1.ClosestParameter(line0.From);
        line0To_onLine1 = line1.ClosestParameter(line0.To);

        double distanceFrom = line1.PointAt(line0From_onLine1).DistanceTo(line0.From);
        doLinesIntersect = false;

        if (distanceFrom > 0)
            return false;

        // Parameters 0 to 1 cover line1 itself; projections at 1.5 and 2 both fall outside, so the
        // method returns false.
        bool isFromOutside = line0From_onLine1 > 1 || line0From_onLine1 < 0;
        bool isToOutside = line0To_onLine1 > 1 || line0To_onLine1 < 0;

        if (isFromOutside && isToOutside)
            return false;

        doLinesIntersect = true;
        return true;
    }
}
