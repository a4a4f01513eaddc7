/*
 * Holds the settings for one joystick axis: which axis it is, what it maps to, a direction flag, a
 * zero point, a dead-zone fraction and four double values f3 to f0. The object round-trips through
 * XML via WriteXml and ReadXml. Doubles are written in round-trip form and parsed under the
 * invariant culture, so values survive any system locale. Clone gives an independent copy, because
 * every field declared here is a value type. getUiElementEditProperies passes this same instance
 * to a UserControlJoystickProperties as its DataContext, so edits made there change this object
 * directly.
 */
using System;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml;
using System.Windows;
using System.Text;
using System.Globalization;

namespace WELRORA.CoreCondorSigma
{
    public class JoystickParameters : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<JoystickParameters>, ICloneable
    {
        #region Properties

        public JoystickAxes JoystickAxis { get; set; }

        public JoystickMapping JoystickMapping { get; set; }

        public bool UpAndRightIncrements { get; set; }

        /// <summary>
        /// The backing field is public, so writing it directly skips the change notification that
        /// the ZeroPoint setter raises.
        /// </summary>
        public ushort _zeroPoint;
        /// <summary>
        /// Only ZeroPoint raises PropertyChanged; the other properties are auto-properties and
        /// notify nothing when set.
        /// </summary>
        public ushort ZeroPoint
        {
            get => _zeroPoint;
            set
            {
                if (_zeroPoint != value)
                {
                    _zeroPoint = value;
                    OnPropertyChanged(nameof(ZeroPoint));
                }
            }
        }

        public double DeadZoneFractionOfJoystickAxisRange { get; set; }

        public double f3 { get; set; }
        public double f2 { get; set; }
        public double f1 { get; set; }
        public double f0 { get; set; }
        #endregion Properties

        #region Methods

        #region standard overrides

        /// <summary>
        /// MemberwiseClone copies every field, and the fields declared here are all enums, bools, a
        /// ushort or doubles, so the copy shares no mutable state with the source.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion standard overrides

        public UIElement getUiElementEditProperies()
        {
            return new UserControlJoystickProperties(this);
        }

        public static JoystickParameters FromXml(XmlReader reader)
        {
            var retval = new JoystickParameters();
            retval.ReadXml(reader);
            return retval;
        }
        #endregion Methods

        #region standard overrides/etc.

        /// <summary>
        /// Joins axis, mapping, flag, dead zone and f3 to f0 with ';', formatting the doubles in
        /// invariant form, and leaves ZeroPoint out. For example, a dead zone of 0.1 prints as
        /// "0.1", never as "0,1".
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder();

            result.Append(JoystickAxis.ToString()); result.Append(';');
            result.Append(JoystickMapping.ToString()); result.Append(';');
            result.Append(UpAndRightIncrements); result.Append(';');
            result.Append(DeadZoneFractionOfJoystickAxisRange.ToString(CultureInfo.InvariantCulture)); result.Append(';');
            result.Append(f3.ToString(CultureInfo.InvariantCulture)); result.Append(';');
            result.Append(f2.ToString(CultureInfo.InvariantCulture)); result.Append(';');
            result.Append(f1.ToString(CultureInfo.InvariantCulture)); result.Append(';');
            result.Append(f0.ToString(CultureInfo.InvariantCulture));
            
            return result.ToString();
        }

        /// <summary>
        /// Compares every property except ZeroPoint, so two instances that differ only in ZeroPoint
        /// are equal. Doubles are compared exactly: 0.1 and 0.1000000001 differ, and a NaN in any
        /// double makes Equals false even against the same object.
        /// </summary>
        public bool Equals(JoystickParameters other)
        {
            if (other is null)
            {
                return false;
            }

            if (JoystickAxis != other.JoystickAxis)
            {
                return false;
            }

            if (JoystickMapping != other.JoystickMapping)
            {
                return false;
            }

            if (UpAndRightIncrements != other.UpAndRightIncrements)
            {
                return false;
            }

            if (DeadZoneFractionOfJoystickAxisRange != other.DeadZoneFractionOfJoystickAxisRange)
            {
                return false;
            }

            if (f3 != other.f3)
            {
                return false;
            }

            if (f2 != other.f2)
            {
                return false;
            }

            if (f1 != other.f1)
            {
                return false;
            }

            if (f0 != other.f0)
            {
                return false;
            }
            
            return true;
        }

        public override bool Equals(object other)
        {
            if (!(other is JoystickParameters))
            {
                return false;
            }
            return Equals((JoystickParameters)other);
        }

        /// <summary>
        /// XORs the hashes of the same members that Equals compares, so equal instances get equal
        /// hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return JoystickAxis.GetHashCode() ^
                JoystickMapping.GetHashCode() ^
                UpAndRightIncrements.GetHashCode() ^
                DeadZoneFractionOfJoystickAxisRange.GetHashCode() ^
                f3.GetHashCode() ^
                f2.GetHashCode() ^
                f1.GetHashCode() ^
                f0.GetHashCode();
        }
        #endregion standard overrides/etc.

        #region Xml and IXmlSerializable members

        public XmlSchema GetSchema() { return null; }

        /// <summary>
        /// Reads child elements until the end tag named JoystickParameters; any other end tag is
        /// passed over. Empty elements are skipped and leave their property unchanged. A malformed
        /// value makes the Parse call throw out of the method.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement)
                        {
                            string tag = reader.Name;
                            switch (tag)
                            {
                                case nameof(JoystickAxis):
                                    JoystickAxis = (JoystickAxes)Enum.Parse(typeof(JoystickAxes), reader.ReadString());
                                    break;

                                case nameof(JoystickMapping):
                                    JoystickMapping = (JoystickMapping)Enum.Parse(typeof(JoystickMapping), reader.ReadString());
                                    break;

                                case nameof(UpAndRightIncrements):
                                    UpAndRightIncrements = bool.Parse(reader.ReadString());
                                    break;

                                case nameof(ZeroPoint):
                                    // ushort.Parse rejects values outside 0 to 65535, such as "-1"
                                    // or "70000", with an exception.
                                    ZeroPoint = ushort.Parse(reader.ReadString());
                                    break;

                                case nameof(DeadZoneFractionOfJoystickAxisRange):
                                    // InvariantCulture matches the format that WriteXml uses, so
                                    // "0.05" is read as five hundredths under any system locale.
                                    DeadZoneFractionOfJoystickAxisRange = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;

                                case nameof(f3):
                                    f3 = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;

                                case nameof(f2):
                                    f2 = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;

                                case nameof(f1):
                                    f1 = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;

                                case nameof(f0):
                                    f0 = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;

                                default:
                                    XmlUtils.HandleUnhandledElement(reader, tag, GetType());
                                    break;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == nameof(JoystickParameters))
                        {
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The "R" format writes each double with enough digits to parse back to the same value, so
        /// ReadXml restores the object exactly after a write.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString(nameof(JoystickAxis), JoystickAxis.ToString());
            writer.WriteElementString(nameof(JoystickMapping), JoystickMapping.ToString());
            writer.WriteElementString(nameof(UpAndRightIncrements), UpAndRightIncrements.ToString());
            // ZeroPoint uses plain ToString, which gives only digits for a ushort, matching the
            // ushort.Parse in ReadXml.
            writer.WriteElementString(nameof(ZeroPoint), ZeroPoint.ToString());
            writer.WriteElementString(nameof(DeadZoneFractionOfJoystickAxisRange), DeadZoneFractionOfJoystickAxisRange.ToString("R", CultureInfo.InvariantCulture));

            writer.WriteElementString(nameof(f3), f3.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(f2), f2.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(f1), f1.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(f0), f0.ToString("R", CultureInfo.InvariantCulture));
        }
        #endregion Xml and IXmlSerializable members
    }
}
