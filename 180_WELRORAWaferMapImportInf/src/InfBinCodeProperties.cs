/*
 * Pairs an integer bin code with a WPF color and round-trips lists of such pairs through XML. Each
 * property setter raises a change notification. The static WriteXml wraps each entry in a
 * BinCodeProperties element inside one BinCodesProperties root. The static ReadXml walks those
 * wrappers and hands each one to the instance ReadXml, which fills BinCode and Color from its
 * child elements until the wrapper closes. Equality and hashing both use the two fields, and the
 * two other static helpers supply a fixed starting palette or turn a list into System.Drawing
 * brushes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

using media = System.Windows.Media;


namespace WELRORA.WaferMapImportInf
{
    /// <summary>
    /// Properties for one BinCode
    /// </summary>
    public class InfBinCodeProperties : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<InfBinCodeProperties>
    {

        #region private members
        private int _binCode;
        private media.Color _color;
        #endregion

        #region Properties

        public int BinCode
        {
            get { return _binCode; }
            set { _binCode = value;  OnPropertyChanged("BinCode");}
        }

        public media.Color Color
        {
            get { return _color; }
            set { _color = value; OnPropertyChanged("Color"); }
        }
        #endregion

        /// <summary>
        /// Copies each WPF color channel by channel, alpha included, into a System.Drawing color
        /// and keys a solid brush by bin code. Assigning through the indexer means a repeated bin
        /// code does not throw; the later entry's color replaces the earlier one.
        /// </summary>
        public static Dictionary<int, Brush> GetDefaultsBrushDictionary(IEnumerable<InfBinCodeProperties> bincodesProperties)
        {
            Dictionary<int, Brush> dictionary = new Dictionary<int, Brush>();

            foreach (InfBinCodeProperties bincodeElement in bincodesProperties)
            {
                media.Color mColor = bincodeElement.Color;
                System.Drawing.Color drawingColor = System.Drawing.Color.FromArgb(mColor.A, mColor.R, mColor.G, mColor.B);
                dictionary[bincodeElement.BinCode] = new SolidBrush(drawingColor);
            }
            return dictionary;
        }

        /// <summary>
        /// Builds new instances on every call, so a caller can edit the returned entries without
        /// changing later defaults.
        /// </summary>
        public static List<InfBinCodeProperties> GetDefaultBinCodeProperties()
        {
            return new List<InfBinCodeProperties>()
            {
                 new InfBinCodeProperties(){BinCode = 0, Color = media.Colors.Yellow}
                ,new InfBinCodeProperties(){BinCode = 1, Color = media.Colors.Yellow}
                ,new InfBinCodeProperties(){BinCode = 2, Color = media.Colors.IndianRed}
                ,new InfBinCodeProperties(){BinCode = 3, Color = media.Colors.MediumVioletRed}
                ,new InfBinCodeProperties(){BinCode = 6, Color = media.Colors.RosyBrown}
                ,new InfBinCodeProperties(){BinCode = 7, Color = media.Colors.Azure}
                ,new InfBinCodeProperties(){BinCode = 8, Color = media.Colors.OrangeRed}
                ,new InfBinCodeProperties(){BinCode = 11, Color = media.Colors.PaleVioletRed}
                ,new InfBinCodeProperties(){BinCode = 14, Color = media.Colors.Violet}
                ,new InfBinCodeProperties(){BinCode = 110, Color = media.Colors.Brown}
                ,new InfBinCodeProperties(){BinCode = 112, Color = media.Colors.BlueViolet}
                ,new InfBinCodeProperties(){BinCode = 114, Color = media.Colors.AliceBlue}
                ,new InfBinCodeProperties(){BinCode = 116, Color = media.Colors.SaddleBrown}
                ,new InfBinCodeProperties(){BinCode = 135, Color = media.Colors.Beige}
                ,new InfBinCodeProperties(){BinCode = 152, Color = media.Colors.Red}
                ,new InfBinCodeProperties(){BinCode = 157, Color = media.Colors.Blue}
                ,new InfBinCodeProperties(){BinCode = 164, Color = media.Colors.LightBlue}
                ,new InfBinCodeProperties(){BinCode = 178, Color = media.Colors.Salmon}
                ,new InfBinCodeProperties(){BinCode = 255, Color = media.Colors.Red}
            };

        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects the reader to be on an entry's start element; each Read then steps into its
        /// children. Empty child elements are skipped and leave the property unchanged. ReadString
        /// stops on the child's end tag, and the loop's next Read steps over it, so the EndElement
        /// case is reached by the entry's own closing tag. An exception on one node goes to
        /// HandleException and reading continues with the next node.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            #region Read Node
            while (reader.Read())
            {
                try
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (!reader.IsEmptyElement)
                            {
                                string elementName = reader.Name;
                                switch (elementName)
                                {
                                    case "BinCode":
                                        BinCode = int.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                        break;
                                    case "Color":
                                        // ColorConverter accepts either a named color or a hex
                                        // string such as "#FFFF0000", which is the form WriteXml
                                        // produces.
                                        Color = (media.Color)(media.ColorConverter.ConvertFromString(reader.ReadString()));
                                        break;
                                    default:
                                        XmlUtils.HandleUnhandledElement(reader, elementName, this.GetType());
                                        break;
                                }
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // Consumes the entry's closing tag so the reader rests on the next
                            // unread node; the static ReadXml depends on this position.
                            reader.ReadEndElement();
                            return;
                    }

                }
                catch (Exception ex) { Utils.HandleException(ex); }
            }
            #endregion

        }

        public void WriteXml(XmlWriter writer)
        {
            // These element names must match the cases in ReadXml, or the values would go to
            // HandleUnhandledElement when read back.
            writer.WriteElementString("BinCode", this.BinCode.ToString());
            writer.WriteElementString("Color", this.Color.ToString());
            return;
        }
        #endregion

        #region IEquatable<InfBinCodeProperties> Members

        /// <summary>
        /// Two entries are equal only when the bin code and all four color channels match.
        /// </summary>
        public bool Equals(InfBinCodeProperties other)
        {
            if (BinCode != other.BinCode)
            {
                return false;
            }
            if (Color != other.Color)
            {
                return false;
            }
            return true;
        }

        #endregion


        public override bool Equals(object other)
        {
            if (!(other is InfBinCodeProperties)) { return false; }
            return this.Equals((InfBinCodeProperties)other);
        }

        public override int GetHashCode()
        {
            // XOR of both field hashes keeps equal entries at equal hashes, as Equals compares the
            // same two fields.
            return BinCode.GetHashCode() ^ Color.GetHashCode();
        }


        /// <summary>
        /// For bin code 255 with red, this gives "255, #FFFF0000".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}", BinCode);
            sb.AppendFormat(", {0}", Color);
            return sb.ToString();
        }

        /// <summary>
        /// Appends every BinCodeProperties entry it meets to the given list; other elements, such
        /// as the BinCodesProperties root itself, are passed over without action.
        /// </summary>
        public static void ReadXml(List<InfBinCodeProperties> binCodesProperties, XmlReader reader)
        {
            bool advance = true;
            // When advance is false the reader already sits on an unread node left there by the
            // entry's ReadXml, so calling Read again would skip it, for example the next
            // BinCodeProperties element.
            while (!advance || reader.Read())
            {
                advance = true;
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "BinCodeProperties")
                        {
                            InfBinCodeProperties entryProperties = new InfBinCodeProperties();
                            entryProperties.ReadXml(reader);
                            binCodesProperties.Add(entryProperties);
                            // The entry's ReadXml already moved past its closing tag.
                            advance = false;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // The first end tag reached at this level, normally the root's, ends the
                        // list.
                        reader.ReadEndElement();
                        return;
                }

            }
        }

        /// <summary>
        /// Produces the exact layout the static ReadXml expects: the root, then a wrapper per entry
        /// holding its BinCode and Color children.
        /// </summary>
        public static void WriteXml(IEnumerable<InfBinCodeProperties> binCodesProperties, XmlWriter writer)
        {
            writer.WriteStartElement("BinCodesProperties");
            foreach (InfBinCodeProperties entryProperties in binCodesProperties)
            {
                writer.WriteStartElement("BinCodeProperties");
                entryProperties.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

    }
}
