using System;

using WELRORA.SigmaInterfaces;

namespace WELRORA.SecsGemDataStructures
{
    /// <summary>
    /// Bincode data is the data used to write the bincode to the wafer map file
    /// </summary>
    public class BincodeData : IBincodeData
    {
        /// <summary>
        /// Identifies if this bin code corresponds to a position where a TestSites was in contact with a wafer
        /// </summary>
        public bool IsTested { get; set; }

        /// <summary>
        /// Bincode, correspond to the value of the bin assigned to the die.
        /// </summary>
        public Char Bincode { get; set; }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // Any object that is not a BincodeData, including a subclass of another type or null,
            // compares unequal.
            BincodeData bincodeData = obj as BincodeData;
            if (null != bincodeData)
            {
                if (IsTested != bincodeData.IsTested)
                {
                    return false;
                }
                if (Bincode != bincodeData.Bincode)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures.</returns>
        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal instances always hash alike; a tested
            // and an untested die with the same code still hash differently.
            return IsTested.GetHashCode()
                ^ Bincode.GetHashCode()
                ;
        }
    }
}
