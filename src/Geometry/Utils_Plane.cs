/*
 * Builds a plane at the line's start, with X along the line and the Y argument taken from world Z.
 */
using Rhino.Geometry;

namespace MiveMex.Geometry
{
    public static class Utils_Plane
    {
        public static Plane PlaneFromLine(Line line)
        {
            var Origin = line.From;
            var XVect = line.To - line.From;
            XVect.Unitize();
            return new Plane(Origin, XVect, Vector3d.ZAxis);
        }
    }
}
