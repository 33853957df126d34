using System;
using System.Linq;

using Rhino.Collections;
using Rhino.Geometry;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;



namespace MiveMex
{
    /// <summary>
    /// Direction in the XY plane, stored as degrees counterclockwise from the X axis in the range 0
    /// to 360; Z is ignored.
    /// </summary>
    public struct AngularDirection2d
    {
        private double _XY_X;

        public double XY_X
        {
            get { return _XY_X; }
        }

        public AngularDirection2d(Vector3d vect)
        {
            // Z is dropped so that the angle is measured in plan only.
            Vector3d vt = new Vector3d(vect.X, vect.Y, 0);

            // VectorAngle only gives 0 to 180, so the side of the X axis is taken from the sign of
            // Y.
            _XY_X = Rhino.RhinoMath.ToDegrees(Vector3d.VectorAngle(vt, Vector3d.XAxis));

            //when the angle between a vector and the x axis is more then 180 i.e. between XAxis and -XAxis
            if (vect.Y < 0)
            {
                // A vector below the X axis maps to the other half turn, e.g. (1,-1) gives 45 from
                // VectorAngle and 315 here.
                _XY_X = 360 - XY_X;
            }
            //else will be the same
        }

        public AngularDirection2d(Point3d startPt, Point3d endPt)
        {
            var vect = endPt - startPt;

            var vt = new Vector3d(vect.X, vect.Y, 0);

            _XY_X = Rhino.RhinoMath.ToDegrees(Vector3d.VectorAngle(vt, Vector3d.XAxis));

            //when the angle between a vector and the x axis is more then 180 i.e. between XAxis and -XAxis
            if (vect.Y < 0)
            {
                _XY_X = 360 - XY_X;
            }
            //else will be the same
        }

        /// <summary>
        /// Keeps the result in range after adding. A single wrap of +360 is applied, so an angle
        /// below -360 stays negative; exactly 360 is left as 360.
        /// </summary>
        public void Add(double angle)
        {
            _XY_X += angle;

            if (_XY_X < 0)
            {
                _XY_X += 360;
            }
            else if (_XY_X > 360)
            {
                _XY_X %= 360;
            }
        }

        //Angle from zero to 360
        public static double Angle_360 (AngularDirection2d angleDir0, AngularDirection2d angleDir1)
        {
            // The result is measured from dir1 to dir0 counterclockwise, e.g. 10 minus 350 gives
            // -340, then 20.
            double angle = angleDir0.XY_X - angleDir1.XY_X;

            if (angle < 0)
            {
                angle += 360;
            }

            return  angle;
        }

        /// <summary>
        /// Returns the smaller angle between the two directions, so it is never above 180, e.g. 10
        /// and 350 give 20.
        /// </summary>
        public static double Angle_180(AngularDirection2d angleDir0, AngularDirection2d angleDir1)
        {
            double angle = angleDir0.XY_X - angleDir1.XY_X;

            if (angle < 0)
            {
                angle += 360;
            }

            if (angle > 180)
            {
                angle = 360 - angle;
            }

            return angle;
        }

        /// <summary>
        /// Folds the direction about the X axis so it lies in 0..180, e.g. 270 becomes 90; the
        /// returned copy loses the below-axis sense.
        /// </summary>
        public static AngularDirection2d MapAngleTo180(AngularDirection2d angleDir)
        {
            AngularDirection2d newAngleDir = angleDir;
            if (angleDir.XY_X > 180)
            {
                newAngleDir._XY_X = 360 - angleDir.XY_X;
            }
            //Else will be the same

            return newAngleDir;
        }

        public static double MapAngleTo180 (double angle)
        {
            if (angle > 180)
            {
                angle = 360 - angle;
            }
            //Else will be the same

            return angle;
        }

        /// <summary>
        /// Only values above 360 are wrapped; negative input is returned unchanged.
        /// </summary>
        public static double RemapAngleTo360(double angle)
        {
            if (angle > 360)
            {
                return angle % 360;
            }

            return angle;
        }

        /// <summary>
        /// Builds the unit vector from the cosine and sine of the angle, so every direction from 0
        /// to 360 comes back pointing its own way.
        /// </summary>
        public static Vector3d VectorFromAngularDirection2d(AngularDirection2d angular)
        {
            var degree = angular.XY_X;
            double degree_rad = Rhino.RhinoMath.ToRadians(degree);
            var degree_vect = new Vector3d(Math.Cos(degree_rad), Math.Sin(degree_rad), 0.0);
            degree_vect.Unitize();
            return degree_vect;
        }

        public bool AreParallel(AngularDirection2d otherDir, double tol)
        {
            return AreParallel(this, otherDir, tol);
        }
        /// <summary>
        /// Compares raw degrees, so 359 and 1 are not treated as parallel.
        /// </summary>
        public static bool AreParallel(AngularDirection2d angularDir0, AngularDirection2d angularDir1, double tol)
        {
            if (Math.Abs(angularDir0.XY_X - angularDir1.XY_X) > tol)
            {
                return false;
            }

            return true;
        }

        public bool AreReverse(AngularDirection2d otherDir, double tol)
        {
            return AreReverse(this, otherDir, tol);
        }
        public static bool AreReverse(AngularDirection2d angularDir0, AngularDirection2d angularDir1, double tol)
        {
            // True when the directions differ by 180 within tol, in either order.
            if (Math.Abs(Math.Abs(angularDir0.XY_X - angularDir1.XY_X) - 180) > tol)
            {
                return false;
            }

            return true;
        }

        public void Reverse()
        {
            // Keeps the value in 0..360 while turning it half a turn, e.g. 200 becomes 20.
            this._XY_X = (this.XY_X < 180) ? this.XY_X + 180 : this.XY_X - 180;
        }
    }

}
