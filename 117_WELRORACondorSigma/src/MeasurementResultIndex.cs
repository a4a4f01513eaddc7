/*
 * Serves as a value key made from a sample number, a measurement number and a result number.
 * Equality and hashing both use all three, so equal triples find the same entry in a hash-based
 * collection.
 */
using System;

namespace WELRORA.CondorSigma
{
    public class MeasurementResultIndex : IEquatable<MeasurementResultIndex>
    {

        /// <summary>
        /// The fields are public and writable. Changing one while an instance is a dictionary key
        /// changes its hash, and the entry can then no longer be found.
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
            if (other == null) return false;
            return (this._samplenr == other._samplenr && this._measnr == other._measnr && this._resultnr == other._resultnr);
        }
        public override bool Equals(Object other)
        {
            MeasurementResultIndex otherMeasurementResultIndex = other as MeasurementResultIndex;
            if (otherMeasurementResultIndex == null)
            {
                return false;
            }
            return Equals(otherMeasurementResultIndex);

        }
        public override int GetHashCode()
        {
            // The three hashes are XORed together. For example, (1,2,0) and (2,1,0) both hash to
            // 3, so they share a bucket, and Equals then tells them apart.
            return _samplenr.GetHashCode() ^ _measnr.GetHashCode() ^ _resultnr.GetHashCode();
        }
        
    }
}
