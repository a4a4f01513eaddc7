/*
 * Holds one force and current pair of a motor current table, and keeps it in step with bound views
 * and XML files. Each property setter stores the value and raises a change notification, and
 * ReadXml fills the object through those setters, so loading also notifies. WriteXml writes a
 * Force and a Current child element in invariant round-trip format, which ReadXml parses back to
 * the same doubles. Equals and GetHashCode both use the two values, so equal entries hash alike.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Class for Sigma motor current table.
    /// </summary>
    public class MotorCurrentEntry : UtilsManaged45.SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<MotorCurrentEntry>
    {
        #region factory

        /// <summary>
        /// Leaves Force and Current at 0; XML serialization needs this constructor to create the
        /// instance before ReadXml fills it.
        /// </summary>
        public MotorCurrentEntry()
        {
        }

        #endregion

        #region XmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads node by node until the first end element, which it leaves unconsumed. Non-empty
        /// Force or Current children are parsed, while empty or unknown children are skipped and
        /// keep their current value.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                try
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (!reader.IsEmptyElement)
                            {
                                switch (reader.Name)
                                {
                                    case nameof(Force):
                                        Force = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                        break;
                                    case nameof(Current):
                                        Current = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                        break;
                                }
                            }
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
                catch (Exception ex)
                {
                    // A parse error is only logged, and the loop goes on with the next node, so
                    // one bad value does not stop the other from loading.
                    Utils.HandleException(ex, false);
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString(nameof(Force), Force.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(Current), Current.ToString("R", CultureInfo.InvariantCulture));
        }

        #endregion

        #region equals

        /// <summary>
        /// Compares both values with exact inequality and no tolerance; a null argument gives
        /// false.
        /// </summary>
        public bool Equals(MotorCurrentEntry other)
        {
            if (other is null)
                return false;

            if (Force != other.Force)
                return false;

            if (Current != other.Current)
                return false;

            return true;
        }

        public override bool Equals(object other)
        {
            if (other is not MotorCurrentEntry)
                return false;

            return Equals((MotorCurrentEntry)other);
        }

        public override int GetHashCode()
        {
            // XOR of the two hashes: the entries (1, 2) and (2, 1) get the same hash but are not
            // Equal, which hashing allows.
            return Force.GetHashCode() ^ Current.GetHashCode();
        }

        /// <summary>
        /// Rounds to two decimals for display, unlike the lossless XML form: Force 12.5 and Current
        /// 0.25 give "12.50;0.25".
        /// </summary>
        public override string ToString()
        {
            StringBuilder s = new();
            s.Append(Force.ToString("F2", CultureInfo.InvariantCulture));
            s.Append(';');
            s.Append(Current.ToString("F2", CultureInfo.InvariantCulture));
            return s.ToString();
        }

        #endregion

        #region properties

        private double _force;
        /// <summary>
        /// Force of motor in force unit.
        /// </summary>
        public double Force
        {
            get => _force;
            // Notifies on every assignment, even when the value is unchanged.
            set
            {
                _force = value;
                OnPropertyChanged(nameof(Force));
            }
        }

        private double _current;
        /// <summary>
        /// Motor current in A
        /// </summary>
        public double Current
        {
            get => _current;
            set
            {
                _current = value;
                OnPropertyChanged(nameof(Current));
            }
        }

        #endregion
    }
}
