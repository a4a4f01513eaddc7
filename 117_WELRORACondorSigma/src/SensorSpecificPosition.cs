using System;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.MoveApi;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Named sensor position made of a 3-component vector and an enabled flag, stored as Name,
    /// Enabled and Vector elements.
    /// </summary>
    public class SensorSpecificPosition : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<SensorSpecificPosition>
    {
        #region Constructor

        /// <summary>
        /// Creates a position with the given name and an empty vector.
        /// </summary>
        public SensorSpecificPosition(string name)
        {
            this.Name = name;
            this.Vector = new BasePELVILIAVector();
        }

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Determines whether this instance has default value.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if the specified settings has default value; otherwise, <c>false</c>.
        /// </returns>
        internal bool HasDefaultValue()
        {
            // A fresh instance gives the reference defaults; Name is ignored, so any name with
            // Enabled false and an empty vector counts as default.
            SensorSpecificPosition defaultValue = new SensorSpecificPosition(null);

            if (this.Enabled != defaultValue.Enabled)
                return false;
            if (!this.Vector.Equals(defaultValue.Vector))
                return false;

            return true;
        }

        #endregion

        #endregion

        #region Properties

        #region Auto

        /// <summary>
        /// Gets or sets the name of the position.
        /// <para>Used on the GUI to display the name of Sensor Position Settings.</para>
        /// </summary>
        public string Name { get; set; }

        #endregion

        /// <summary>
        /// Uses basePELVILIAVector to describe a three component position.
        /// </summary>
        public BasePELVILIAVector Vector { get; set; }

        private bool _enabled;

        /// <summary>
        /// Gets or sets whether this position is enabled.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                // Raise a change only on a real change, so setting the same value does not refresh
                // bindings.
                if (_enabled != value)
                {
                    _enabled = value;
                    OnPropertyChanged("Enabled");
                }
            }
        }
        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// GetSchema.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// End tag that stops ReadXml; null when the one-argument overload is called directly.
        /// </summary>
        string endElement;
        /// <summary>
        /// Used by PropertyGroup to be able to serialize children.
        /// </summary>
        public void ReadXml(XmlReader reader, string endElement)
        {
            this.endElement = endElement;
            this.ReadXml(reader);
            this.endElement = null;
        }

        /// <summary>
        /// Reads the XML.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void ReadXml(XmlReader reader)
        {
            // Reads node by node until the end tag given in endElement; when it is null, the loop
            // stops at the end tag of the element the reader starts on.
            int startDepth = reader.NodeType == XmlNodeType.Element ? reader.Depth : -1;
            if (endElement == null && startDepth >= 0 && reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            // Set when the vector has read its end tag and left the reader on the next node.
            bool onNextNode = false;
            while (onNextNode || reader.Read())
            {
                onNextNode = false;
                try
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:

                            // An empty element such as <Name/> is skipped and keeps its current
                            // value.
                            if (reader.IsEmptyElement)
                                break;

                            string elementName = reader.Name;

                            switch (elementName)
                            {
                                case "Name":
                                    // ReadString moves past the text, so the next Read lands past
                                    // the element's content.
                                    this.Name = reader.ReadString();
                                    break;
                                case "Enabled":
                                    // Boolean.Parse throws on anything but "True" or "False" in
                                    // any case; the catch reports it and reading goes on with the
                                    // old value.
                                    this.Enabled = Boolean.Parse(reader.ReadString());
                                    break;
                                case "Vector":
                                    // Assumes Vector is not null, as the constructor ensures;
                                    // the vector reads through its own end tag.
                                    this.Vector.ReadXml(reader);
                                    onNextNode = true;
                                    break;
                                default:
                                    // HandleUnhandledElement means we are backwards compatible.
                                    XmlUtils.HandleUnhandledElement(
                                        reader,
                                        elementName,
                                        GetType(),
                                        false,
                                        true);
                                    break;
                            }

                            break;
                        // Every end tag that doesn't match is consumed as well, so nested closings
                        // don't stop the loop.
                        case XmlNodeType.EndElement:
                            if (reader.Name == endElement || (endElement == null && reader.Depth <= startDepth))
                            {
                                reader.ReadEndElement();
                                return;
                            }
                            else
                                reader.ReadEndElement();

                            break;


                    }
                }
                catch (Exception ex)
                {
                    // One bad element is reported and skipped; the rest of the position still
                    // loads.
                    Utils.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Write all the data to XML.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Name", Name);
            // Bool.ToString gives "True" or "False", which Boolean.Parse reads back.
            writer.WriteElementString("Enabled", Enabled.ToString());
            writer.WriteStartElement("Vector");
            this.Vector.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion

        #region IEquatable<SensorSpecificPosition> Members

        /// <summary>
        /// Reliably compares this instance to other instance.
        /// </summary>
        /// <param name="other">The other.</param>
        public bool Equals(SensorSpecificPosition other)
        {
            // Throws on a null argument; Vector is compared with object.Equals, so two null
            // vectors count as equal.
            if (Name != other.Name) return false;
            if (Enabled != other.Enabled) return false;
            if (!object.Equals(Vector, other.Vector)) return false;
            return true;
        }

        #endregion

        #region Object overrides

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
        /// </returns>
        public override bool Equals(object other)
        {
            if (!(other is SensorSpecificPosition)) return false;
            return Equals((SensorSpecificPosition)other);
        }

        /// <summary>
        /// Helper method to make this class composite for hashing and equality use.
        /// </summary>
        public override int GetHashCode()
        {
            // Combines the same three fields that Equals compares, so equal objects give equal
            // hashes.
            int retval = Enabled.GetHashCode();

            if (Name != null) retval ^= Name.GetHashCode();
            if (Vector != null) retval ^= Vector.GetHashCode();
            return retval;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Name);
            sb.Append(';');
            // Pads Enabled to width 5 so "True" and "False" line up in columns.
            sb.AppendFormat("{0,-5}", Enabled);
            sb.Append(';');
            // Throws when Vector is null.
            sb.Append(Vector.ToString());
            return sb.ToString();
        }
        #endregion
    }
}
