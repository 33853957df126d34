/*
 * Holds vector and line helpers, mostly extension methods, for measuring angles, building
 * horizontal normals and sloped directions, and normalizing line directions.
 */
using Rhino;
using Rhino.Geometry;
using System;
using MiveMex.Utils;

namespace MiveMex.Geometry
{
    public static class Utils_Vector3d
    {
        public static double AngleBetweenVectors(this Vector3d firstVect, Vector3d secondVect, double tol)
        {

            // The cross product serves as the plane normal, so the angle is measured about the
            // pair's own normal; a result of 360 degrees is reported as 0.
            var zVector = Vector3d.CrossProduct(firstVect, secondVect);
            firstVect.Unitize();
            secondVect.Unitize();
            zVector.Unitize();
            double angle = RhinoMath.ToDegrees(Vector3d.VectorAngle(firstVect, secondVect, zVector));

            if (angle == 360)
                angle = 0;
            return angle;
        }
        #region Normal,Slope/Pitch produce 

        public static Vector3d ProduceNormal(this Vector3d tangent, bool CW)
        {
            // Rotates the XY part a quarter turn and drops Z: tangent (1,0,0) gives (0,-1,0) with
            // CW and (0,1,0) without.
            Vector3d output = CW ? new Vector3d(tangent.Y, -tangent.X, 0) : new Vector3d(-tangent.Y, tangent.X, 0);
            output.Unitize();
            return output;
        }
        public static Vector3d ProduceSlope(this Vector3d normal, double angleRadian, bool ignoreAngleForNormalDirection)
        {
            if (angleRadian == Utils_Math.OrthoRadian)
                return Vector3d.ZAxis;
            Vector3d output;
            if (!ignoreAngleForNormalDirection)
                output = angleRadian < Utils_Math.OrthoRadian ? normal : -normal;
            else
                output = normal;
            // Keeps the chosen X and Y, sets Z to the absolute tangent, then unitizes. Normal
            // (1,0,0) at 45 degrees becomes (1,0,1), then about (0.707,0,0.707).
            output.Z = Math.Abs(Math.Tan(angleRadian));
            output.Unitize();

            return output;
        }
        #endregion

        public static Vector3d ProjectDupVectorOnXY(this Vector3d vect)
        {
            var newVect = vect;
            newVect.Z = 0;
            return newVect;
        }
        public static Line CorrectLine(this Line line, Point3d fromPt)
        {
            // Flips the direction so its Z, after FixDecimalNumber, is not negative. The returned
            // line starts at fromPt and has unit length.
            Vector3d direction = Utils_Math.FixDecimalNumber(line.Direction.Z) < 0 ? -line.Direction : line.Direction;
            direction.Unitize();
            line.From = fromPt;
            line.To = fromPt + direction;
            return line;
        }
        public static bool IsColinear(this Line line0, Line line1, double angle_tol)
        {
            // IsParallelTo returns 0 only for non-parallel directions, so lines pointing opposite
            // ways still pass. The offset check then measures line1.From against infinite line0
            // with a fixed 1e-05 limit.
            if (line0.Direction.IsParallelTo(line1.Direction, angle_tol) == 0)
            {
                return false;
            }
            if (line0.ClosestPoint(line1.From, false).DistanceTo(line1.From) > 1e-05)
            {
                return false;
            }
            return true;
        }

    }
}
