/*
 * Holds one virtual joystick button as a bindable value object that can be written to and read
 * from XML. Equals, GetHashCode and ToString all rest on Button alone. FromXml creates an instance
 * and fills it through ReadXml. GetMapping lists a sequence of these objects as a text table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    public class JoystickButtonMappingToFunction : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<JoystickButtonMappingToFunction>
    {
        private VirtualJoystickButtons _button;

        public VirtualJoystickButtons Button
        {
            get => _button;
            set
            {
                if (_button != value)
                {
                    _button = value;
                    OnPropertyChanged(nameof(Button));
                }
            }
        }

        public static JoystickButtonMappingToFunction FromXml(XmlReader reader)
        {
            var retval = new JoystickButtonMappingToFunction();
            retval.ReadXml(reader);
            return retval;
        }

        /// <summary>
        /// The header has a Button column and a Command description column, each padded to 21
        /// characters. Each row, however, writes only the button name padded to 21 and then a line
        /// break, with no '|' after it. A null sequence gives just the header and both separator
        /// lines.
        /// </summary>
        public static string GetMapping(IEnumerable<JoystickButtonMappingToFunction> JoystickButtonMappingsToFunctions)
        {
            var mappingBuilder = new StringBuilder();

            mappingBuilder.Append($"{"Button",-21}");
            mappingBuilder.Append('|');
            mappingBuilder.AppendLine($"{"Command description",-21}");

            mappingBuilder.AppendLine("---------------------+------------------------");

            if (JoystickButtonMappingsToFunctions != null)
            {
                foreach (var joystickButtonMappingsToFunction in JoystickButtonMappingsToFunctions)
                {
                    mappingBuilder.AppendLine($"{joystickButtonMappingsToFunction.Button,-21}");
                }
            }

            // The table ends without a newline, because Append is used here instead of AppendLine.
            mappingBuilder.Append("---------------------+------------------------");

            return mappingBuilder.ToString();
        }

        #region Standard overrides

        public bool Equals(JoystickButtonMappingToFunction other)
        {
            if (other is null)
            {
                return false;
            }

            if (Button != other.Button)
            {
                return false;
            }

            return true;
        }

        public override bool Equals(object other)
        {
            if (!(other is JoystickButtonMappingToFunction))
            {
                return false;
            }
            return Equals((JoystickButtonMappingToFunction)other);
        }

        public override int GetHashCode()
        {
            return Button.GetHashCode();
        }

        public override string ToString()
        {
            var result = new StringBuilder();

            result.Append(Button.ToString());
            return result.ToString();
        }
        #endregion Standard overrides

        #region Xml and IXmlSerializable members

        public XmlSchema GetSchema() { return null; }

        /// <summary>
        /// Reads child elements until an EndElement node appears. ReadEndElement consumes that node
        /// before returning, so the reader ends past that end tag. Empty elements are skipped and
        /// leave Button unchanged.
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
                                // The text of a CommandDescription element is read and discarded.
                                // WriteXml never writes this element, so it does not survive a
                                // write followed by a read.
                                case "CommandDescription":
                                    reader.ReadString();
                                    break;

                                case nameof(Button):
                                    // Enum.Parse throws for a name that is not a
                                    // VirtualJoystickButtons member, and nothing here catches it.
                                    Button = (VirtualJoystickButtons)Enum.Parse(typeof(VirtualJoystickButtons), reader.ReadString());
                                    break;

                                default:
                                    XmlUtils.HandleUnhandledElement(reader, tag, GetType());
                                    break;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        reader.ReadEndElement();
                        return;
                }
            }
        }

        /// <summary>
        /// Writes only the Button element, under the same name that ReadXml switches on.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString(nameof(Button), Button.ToString());
        }
        #endregion
    }
}
