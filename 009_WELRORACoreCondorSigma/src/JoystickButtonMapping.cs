/*
 * Pairs one physical joystick button with one virtual button as a bindable value object. Each
 * setter raises PropertyChanged only when the value actually changes. Equals and GetHashCode
 * compare both buttons, and ToString gives a one-line form. FromXml builds an instance through
 * ReadXml, which reads the PhysicalButton and VirtualButton child elements that WriteXml writes.
 * GetMapping renders a sequence of mappings as a two-column text table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    public class JoystickButtonMapping : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<JoystickButtonMapping>
    {
        private TesterInterface.JoystickButtons _physicalButton;
        private VirtualJoystickButtons _virtualButton;

        public TesterInterface.JoystickButtons PhysicalButton
        {
            get => _physicalButton;
            set
            {
                if (_physicalButton != value)
                {
                    _physicalButton = value;
                    OnPropertyChanged(nameof(PhysicalButton));
                }
            }
        }

        public VirtualJoystickButtons VirtualButton
        {
            get => _virtualButton;
            set
            {
                if (_virtualButton != value)
                {
                    _virtualButton = value;
                    OnPropertyChanged(nameof(VirtualButton));
                }
            }
        }

        public static JoystickButtonMapping FromXml(XmlReader reader)
        {
            var retval = new JoystickButtonMapping();
            retval.ReadXml(reader);
            return retval;
        }

        /// <summary>
        /// Builds a fixed-width table in which each column is left-aligned and padded to 16
        /// characters, matching the 16 dashes on each side of the '+' separator. A row is the
        /// physical button name padded to 16, then '|', then the virtual button name padded to 16.
        /// Names longer than 16 characters are not cut, so they push the '|' to the right. A null
        /// sequence gives only the header between the two separator lines.
        /// </summary>
        public static string GetMapping(IEnumerable<JoystickButtonMapping> joystickButtonMappings)
        {
            var mappingBuilder = new StringBuilder();
            
            mappingBuilder.Append($"{"Physical",-16}");
            mappingBuilder.Append('|');
            mappingBuilder.AppendLine($"{"Virtual",-16}");
            
            mappingBuilder.AppendLine("----------------+----------------");

            if (joystickButtonMappings != null)
            {
                foreach (var joystickButtonMapping in joystickButtonMappings)
                {
                    mappingBuilder.Append($"{joystickButtonMapping.PhysicalButton,-16}");
                    mappingBuilder.Append('|');
                    mappingBuilder.AppendLine($"{joystickButtonMapping.VirtualButton,-16}");
                }
            }

            // The closing separator uses Append, not AppendLine, so the returned text has no
            // trailing newline.
            mappingBuilder.Append("----------------+----------------");

            return mappingBuilder.ToString();
        }

        #region Standard overrides

        public bool Equals(JoystickButtonMapping other)
        {
            if (other is null)
            {
                return false;
            }

            if (PhysicalButton != other.PhysicalButton)
            {
                return false;
            }
            
            if (VirtualButton != other.VirtualButton)
            {
                return false;
            }
            
            return true;
        }

        public override bool Equals(object other)
        {
            if (!(other is JoystickButtonMapping))
            {
                return false;
            }
            return Equals((JoystickButtonMapping)other);
        }

        /// <summary>
        /// XOR of both hashes keeps equal mappings at equal hashes, because Equals compares exactly
        /// these two members.
        /// </summary>
        public override int GetHashCode()
        {
            return PhysicalButton.GetHashCode() ^ VirtualButton.GetHashCode();
        }

        /// <summary>
        /// Gives the two enum names joined by ';', physical button first.
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder();

            result.Append(PhysicalButton.ToString()); result.Append(';');
            result.Append(VirtualButton);
            
            return result.ToString();
        }
        #endregion Standard overrides

        #region Xml and IXmlSerializable members

        public XmlSchema GetSchema() { return null; }

        /// <summary>
        /// Reads child elements until the first EndElement node the loop reaches, then returns with
        /// the reader still on that node. Empty elements are skipped, so their property keeps its
        /// current value.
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
                                case nameof(PhysicalButton):
                                    // Enum.Parse throws on a name that is not a JoystickButtons
                                    // member, and nothing here catches that exception, so the
                                    // whole read fails.
                                    PhysicalButton = (TesterInterface.JoystickButtons)Enum.Parse(typeof(TesterInterface.JoystickButtons), reader.ReadString());
                                    break;

                                case nameof(VirtualButton):
                                    // An unknown VirtualButton name does not stop the read: the
                                    // ArgumentException is reported, and VirtualButton falls back
                                    // to the enum value 0.
                                    try
                                    {
                                        VirtualButton = (VirtualJoystickButtons)Enum.Parse(typeof(VirtualJoystickButtons), reader.ReadString());
                                    }
                                    catch(ArgumentException ex)
                                    {
                                        Utils.HandleException(ex);
                                        VirtualButton = 0;
                                    }
                                    break;

                                default:
                                    // Any other element name goes to the shared handler, with this
                                    // type passed for context.
                                    XmlUtils.HandleUnhandledElement(reader, tag, GetType());
                                    break;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Writes only the two child elements, under the names ReadXml switches on; under
        /// IXmlSerializable the enclosing element belongs to the caller.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString(nameof(PhysicalButton), PhysicalButton.ToString());
            writer.WriteElementString(nameof(VirtualButton), VirtualButton.ToString());
        }
        #endregion
    }
}
