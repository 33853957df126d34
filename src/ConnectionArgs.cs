/*
 * Carries one connection result: a parameter Value on a line, whether that point trims, and an
 * optional index, sorting by index first and then by Value. A default instance has isInitialized
 * false, which LineSegment.PerformConnection reads as leaving that end unchanged.
 */
using System;

namespace MiveMex
{
    public struct ConnectionArgs : IComparable<ConnectionArgs>
    {
        public double Value;
        public bool isTrim;
        public bool isInitialized;
        public int index;

        public ConnectionArgs (double param, bool is_trim)
        {
            this.Value = param;
            this.isTrim = is_trim;
            this.isInitialized = true;
            // -1 marks no index; such entries sort before any entry with a non-negative index.
            this.index = -1;
        }

        public ConnectionArgs (double param, bool is_trim, int index)
        {
            this.Value = param;
            this.isTrim = is_trim;
            this.isInitialized = true;
            this.index = index;
        }

        public int CompareTo(ConnectionArgs other)
        {
            if (this.index < other.index)
            {
                return -1;
            }
            if (this.index > other.index)
            {
                return 1;
            }
            if (this.Value < other.Value)
            {
                return -1;
            }
            if (this.Value > other.Value)
            {
                return 1;
            }
            return 0;
        }
    }
}
