/*
 * A named classification with an on/off flag that raises change notifications through its base
 * class. It writes itself to XML as Name and Enabled child elements and reads them back. Reading
 * consumes children until it reaches the enclosing element's end tag.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses.AutogradingSettings
{
    public class AutogradingClassification : SimpleINotifyPropertyChangedImplementation, IXmlSerializable
    {
        string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        bool enabled;
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    OnPropertyChanged("Enabled");
                }
            }
        }

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // ReadElementContentAsString already moves the reader to the next node. The positioned
            // flag therefore skips the loop's own Read, which would otherwise step over a
            // following sibling.
            bool positioned = false;
            while (positioned || reader.Read())
            {
                positioned = false;
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Empty elements such as <Name/> are skipped, so the property keeps its
                        // current value.
                        if (!reader.IsEmptyElement)
                        {
                            string elementName = reader.Name;
                            switch (elementName)
                            {
                                case "Name": Name = reader.ReadElementContentAsString(); positioned = true; break;
                                // Boolean.Parse accepts the "True"/"False" text that WriteXml
                                // produces, ignoring case. Any other text throws FormatException.
                                case "Enabled": Enabled = Boolean.Parse(reader.ReadElementContentAsString()); positioned = true; break;
                                default: XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true); break;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // The first end tag met belongs to the enclosing element, because child
                        // end tags are consumed by ReadElementContentAsString. The reader is left
                        // on that end tag for the caller.
                        return;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Name", Name);
            writer.WriteElementString("Enabled", Enabled.ToString());
        }
        #endregion
    }
}
