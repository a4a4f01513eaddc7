using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses.AutogradingSettings
{
    /// <summary>
    /// An autograding output slot with a description, a name and an integer Result, each raising
    /// change notifications. Only Discription and Name are written to XML and read back, so Result
    /// keeps its default of 0 after a round trip.
    /// </summary>
    public class AutogradingResult : SimpleINotifyPropertyChangedImplementation, IXmlSerializable
    {
        string _discription;
        string _value;
        int _result;

        public string Discription
        {
            get => _discription;
            set
            {
                if (_discription != value)
                {
                    _discription = value;
                    OnPropertyChanged("Discription");
                }
            }
        }

        /// <summary>
        /// Name is stored in the field _value.
        /// </summary>
        public string Name
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public int Result
        {
            get => _result;
            set
            {
                if (_result != value)
                {
                    _result = value;
                    OnPropertyChanged("Result");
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
            // The first Read moves past the enclosing start tag, so the loop begins on the first
            // child node.
            reader.Read();
            while (!reader.EOF)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement)
                        {
                            string elementName = reader.Name;
                            switch (elementName)
                            {
                                // The continue skips the Read at the bottom of the loop, because
                                // ReadElementContentAsString has already advanced to the next
                                // node.
                                case "Discription": Discription = reader.ReadElementContentAsString(); continue;
                                case "Name": Name = reader.ReadElementContentAsString(); continue;
                                // After the default handler, break leads to the Read at the bottom
                                // of the loop. Empty elements go the same way without being
                                // handled.
                                default: XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true); break;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Reading stops on the enclosing end tag, or at end of input if no end tag
                        // comes.
                        return;
                }
                reader.Read();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Discription", Discription);
            writer.WriteElementString("Name", Name);
        }
        #endregion
    }
}
