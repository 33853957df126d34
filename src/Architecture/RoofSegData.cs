/*
 * Pairs an integer index with an angle in degrees, both stored into public, mutable fields by the
 * constructor.
 */
using Rhino.Geometry;

namespace MiveMex.Architecture
{
    public class RoofSegData
    {
        public int index;
        /// <summary>
        /// Kept exactly as passed in, with no range check or conversion to radians.
        /// </summary>
        public double angle_degrees;

        public RoofSegData(int index, double angle_degrees)
        {
            this.index = index;
            this.angle_degrees = angle_degrees;
        }
    }
}
