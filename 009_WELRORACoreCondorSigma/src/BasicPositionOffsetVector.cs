/*
 * Holds one position-and-offset pair with a text label, and raises PropertyChanged when either
 * vector is replaced. It also provides helpers that build or pad a list of four such pairs. Get4
 * creates four entries with new default-constructed vectors, and Sanitize tops up a shorter list
 * to four. Both then call InitDescription to label indices 0 to 3. Equality and hashing look only
 * at the two vectors.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Collections.Generic;

using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// This class has a base class to be derived from 
    ///   because a serializable WCF version will be created with other serializable classes too, 
    ///   but this class couldn't be a member of that other class,
    ///   even if the classess have nothing more than similar fields of the WCF version.
    /// Instead, the other serializable classes will be assumed to be derived from this class.
    /// </summary>
    [Serializable]
    public class BasicPositionOffsetVector : SimpleINotifyPropertyChangedImplementation, IEquatable<BasicPositionOffsetVector>
    {
        /// <summary>
        /// Plain auto-property: it raises no change notification and plays no part in Equals or
        /// GetHashCode, so two entries with equal vectors but different labels are equal.
        /// </summary>
        public string Description { get; set; }

        private BasePELVILIAVector _position;
        public BasePELVILIAVector Position
        {
            get
            {
                return _position;
            }
            set
            {
                // Only a value that differs by != from the current one raises PropertyChanged;
                // assigning the current instance again does nothing.
                if (_position != value)
                {
                    _position = value;
                    OnPropertyChanged("Position");
                }
            }
        }

        private BaseXYVector _offset;
        public BaseXYVector Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                if (_offset != value)
                {
                    _offset = value;
                    OnPropertyChanged("Offset");
                }
            }
        }

        /// <summary>
        /// Each of the four entries gets its own Position and Offset instances, so no vector is
        /// shared between entries; the order LL, LR, UL, UR comes from InitDescription.
        /// </summary>
        internal static ObservableCollection<BasicPositionOffsetVector> Get4()
        {
            ObservableCollection<BasicPositionOffsetVector> toolToCameraOffsets =
                new ObservableCollection<BasicPositionOffsetVector>()
                {
                    new BasicPositionOffsetVector(){Position=new BasePELVILIAVector(), Offset=new BaseXYVector()},
                    new BasicPositionOffsetVector(){Position=new BasePELVILIAVector(), Offset=new BaseXYVector()},
                    new BasicPositionOffsetVector(){Position=new BasePELVILIAVector(), Offset=new BaseXYVector()},
                    new BasicPositionOffsetVector(){Position=new BasePELVILIAVector(), Offset=new BaseXYVector()}
                };
            InitDescription(toolToCameraOffsets);
            return toolToCameraOffsets;
        }

        /// <summary>
        /// Pads the caller's list in place. For example, Count 2 adds entries at indices 2 and 3;
        /// Count 4 or more adds nothing. Items past index 3 are kept but not relabelled.
        /// </summary>
        internal static void Sanitize(IList<BasicPositionOffsetVector> toolToCameraOffsets)
        {
            for (var count = toolToCameraOffsets.Count; count < 4; ++count)
            {
                toolToCameraOffsets.Add(new BasicPositionOffsetVector() { Position = new BasePELVILIAVector(), Offset = new BaseXYVector() });
            }
            InitDescription(toolToCameraOffsets);
        }

        /// <summary>
        /// Requires at least four entries, which both callers ensure beforehand; any labels already
        /// at indices 0 to 3 are overwritten.
        /// </summary>
        private static void InitDescription(IList<BasicPositionOffsetVector> toolToCameraOffsets)
        {
            toolToCameraOffsets[0].Description = "LL";
            toolToCameraOffsets[1].Description = "LR";
            toolToCameraOffsets[2].Description = "UL";
            toolToCameraOffsets[3].Description = "UR";
        }

        public bool Equals(BasicPositionOffsetVector other)
        {
            if (other == null)
            {
                return false;
            }
            if (!Utils.Equals(Position, other.Position))
            {
                return false;
            }
            if (!Utils.Equals(Offset, other.Offset))
            {
                return false;
            }
            return true;
        }

        public override bool Equals(object other)
        {
            // Null and objects of any other type give false; an instance of a derived type passes
            // the check and is compared by its vectors only.
            if (!(other is BasicPositionOffsetVector))
                return false;
            return Equals((BasicPositionOffsetVector)other);
        }

        public override int GetHashCode()
        {
            // XORs in the hash of each non-null vector, so an entry with both vectors null hashes
            // to 0.
            int hash = 0;
            if (Position != null)
            {
                hash ^= Position.GetHashCode();
            }
            if (Offset != null)
            {
                hash ^= Offset.GetHashCode();
            }
            return hash;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(Description);
            builder.Append(": ");
            builder.Append("Position: ");
            // Both vectors are dereferenced here, so both must be non-null. A null Description
            // appends nothing, giving text that starts with ": Position: ".
            builder.Append(Position.ToString());
            builder.Append(", Offset: ");
            builder.Append(Offset.ToString());
            return builder.ToString();
        }
    }
}
