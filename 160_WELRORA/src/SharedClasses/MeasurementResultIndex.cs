/*
 * A composite key of sample number, measurement number and result number, compared by value so
 * equal triples match in hash-based collections.
 */
using System;

namespace WELRORA.SharedClasses
{
    public class MeasurementResultIndex : IEquatable<MeasurementResultIndex>
    {
        /// <summary>
        /// The fields are public and writable. Changing one after the object has been stored as a
        /// hash key changes its hash code.
        /// </summary>
        public int _samplenr;
        public int _measnr;
        public byte _resultnr;

        public MeasurementResultIndex(int samplenr, int measnr, byte resultnr)
        {
            _samplenr = samplenr;
            _measnr = measnr;
            _resultnr = resultnr;
        }

        public bool Equals(MeasurementResultIndex other)
        {
            if (other == null)
                return false;
            return _samplenr == other._samplenr && _measnr == other._measnr && _resultnr == other._resultnr;
        }

        public override bool Equals(object other)
        {
            MeasurementResultIndex v;
            v = other as MeasurementResultIndex;
            if (v == null)
                return false;
            return Equals(v);
        }
        public override int GetHashCode()
        {
            // Combines the three values with XOR. For example, (1,2,0) and (2,1,0) both give 1^2^0
            // = 3, and Equals then separates such collisions.
            return _samplenr.GetHashCode() ^ _measnr.GetHashCode() ^ _resultnr.GetHashCode();
        }
    }
}
