using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Settings for the ADC component.
    /// Base class for the version of WELRORA.SigmaInterfaces, consisting of only the properties
    /// used by the program logic.   
    /// </summary>
    public class BaseADC : SimpleINotifyPropertyChangedImplementation, IXmlSerializable
    {
        /// <summary>
        /// The root element to use when the instance is serialized.
        /// </summary>
        public const string GenericRootElementName = "ADC";

        /// <summary>
        /// Backing field for CurrentValue. ReadXml never sets it and WriteXml never writes it, so a
        /// deserialized instance keeps the default of 0.
        /// </summary>
        private double _currentValue;

        /// <summary>
        /// Current value of the ADC in [V]
        /// </summary>
        public double CurrentValue
        {
            get { return _currentValue; }
            set
            {
                // Exact comparison on purpose: PropertyChanged is raised only when the stored
                // value really changes, so setting the same reading again causes no UI update.
                if (_currentValue != value)
                {
                    _currentValue = value;
                    OnPropertyChanged("CurrentValue");
                }
            }
        }

        /// <summary>
        /// XmlSerialization code  
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Xml serialization code
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            // An empty wrapping element has no content and no separate end tag, so the reader
            // is handed back on that element itself.
            if (reader.IsEmptyElement)
            {
                return;
            }

            // Reads forward until the first EndElement at this level. That end tag belongs to the
            // element that wraps this object, so returning there hands the reader back on it.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Empty elements such as <adcChannel/> are skipped. They have no content
                        // to consume and no end tag of their own that could stop the loop early.
                        if (!reader.IsEmptyElement)
                        {
                            string elementName = reader.Name;
                            switch (elementName)
                            {
                                case "adcChannel":
                                    // The channel value is read only to move past it and is then
                                    // discarded. The element stays accepted so that older files
                                    // still load.
                                    reader.ReadString();
                                    break;
                                default:
                                    // Values that are not serialized [Anymore] are neglected
                                    XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true);
                                    break;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Stops at the first end tag reached by Read. Nested unknown elements must
                        // be consumed fully by HandleUnhandledElement, or their end tag would end
                        // the read too early.
                        return;
                }
            }
        }

        /// <summary>
        /// Xml serialization code
        /// </summary>
        /// <param name="writer"></param>
        public virtual void WriteXml(XmlWriter writer)
        {
        }
    }
}
