/*
 * Base for a measured point that pairs a stage position vector with a 2D offset. Each setter
 * raises a property change only when it gets a different value. Equality is defined over exactly
 * these two members, and derived types extend it.
 */
using System.Windows;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.TableMapSetupWizard.Models
{
    public abstract class BasicPositionOffset : SimpleINotifyPropertyChangedImplementation, System.IEquatable<BasicPositionOffset>
    {
        BaseXYZPVector _position;

        Point _offset;

        public BaseXYZPVector Position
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
                    OnPropertyChanged();
                }
            }
        }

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
                    OnPropertyChanged();
                }
            }
        }
        
        /// <summary>
        /// Position is compared through Utils.Equals rather than !=, while Offset, a Point struct,
        /// is compared by its X and Y values.
        /// </summary>
        public bool Equals(BasicPositionOffset other)
        {
            if (other == null) return false;

            if (!Utils.Equals(Position, other.Position)) return false;

            if (Offset != other.Offset) return false;

            return true;
        }

        public override bool Equals(object other)
        {
            // The type test also turns a null argument into false.
            if (!(other is BasicPositionOffset)) return false;

            return Equals((BasicPositionOffset)other);
        }

        /// <summary>
        /// XOR of the member hashes. A null Position adds nothing, so two objects with a null
        /// Position and the same Offset hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;

            if (Position != null) hashCode ^= Position.GetHashCode();

            hashCode ^= Offset.GetHashCode();

            return hashCode;
        }
    }
}
