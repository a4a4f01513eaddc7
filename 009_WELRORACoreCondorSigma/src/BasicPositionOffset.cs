using System;
using System.Windows;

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
    public abstract class BasicPositionOffset : SimpleINotifyPropertyChangedImplementation, IEquatable<BasicPositionOffset>
    {
        private BaseXYVector _position;
        public BaseXYVector Position
        {
            get
            {
                return _position;
            }
            set
            {
                if (_position != value)
                {
                    _position = value;
                    OnPropertyChanged("Position");
                }
            }
        }

        private Point _offset;
        public Point Offset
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
        /// Position is compared with Utils.Equals, so one or both may be null. Offset is a Point
        /// value and is compared directly.
        /// </summary>
        public bool Equals(BasicPositionOffset other)
        {
            if (other == null)
            {
                return false;
            }
            if (!Utils.Equals(Position, other.Position))
            {
                return false;
            }
            if (Offset != other.Offset)
            {
                return false;
            }
            return true;
        }

        public override bool Equals(object other)
        {
            if (!(other is BasicPositionOffset))
                return false;
            return Equals((BasicPositionOffset)other);
        }

        /// <summary>
        /// XOR of the member hashes; a null Position contributes nothing. Equal objects produce
        /// equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            if (Position != null)
            {
                hash ^= Position.GetHashCode();
            }
            hash ^= Offset.GetHashCode();
            return hash;
        }
    }
}
