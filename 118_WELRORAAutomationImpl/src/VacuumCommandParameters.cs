using System;
using System.Xml;
using WELRORA.UtilsManaged;

namespace WELRORA.AutomationImpl
{
    /// <summary>
    /// Parameters to enable or disable the vacuum.
    /// </summary>
    public class VacuumCommandParameters : BaseAutomationCommandParameters, IVacuumCommandParameters,
        IEquatable<VacuumCommandParameters>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public VacuumCommandParameters()
        {
            // A new object reports itself as a vacuum command before any XML is read; ReadXml may
            // still overwrite CommandType from its "CommandType" element.
            CommandType = ENAutomationCommandTypes.Vacuum;
        }

        #region "Command specific"

        private bool _EnableVacuum1;

        /// <summary>
        /// First vacuum enable.
        /// </summary>
        public bool EnableVacuum1
        {
            get => _EnableVacuum1;
            set
            {
                // Notification is raised only on a real change, so assigning the current value
                // fires no PropertyChanged event. EnableVacuum2 follows the same rule.
                if (value != _EnableVacuum1)
                {
                    _EnableVacuum1 = value;
                    OnPropertyChanged("EnableVacuum1");
                }
            }
        }

        private bool _EnableVacuum2;

        /// <summary>
        /// Second vacuum enable,
        /// </summary>
        public bool EnableVacuum2
        {
            get => _EnableVacuum2;
            set
            {
                if (value != _EnableVacuum2)
                {
                    _EnableVacuum2 = value;
                    OnPropertyChanged("EnableVacuum2");
                }
            }
        }

        #endregion

        #region "XmlIO"

        /// <summary>
        /// Method used to read XML data into the object. This method should be written in such a way that you can read XML data into
        /// the class without needing to know who many or how few new XML elements (tags) have been added or removed since the last
        /// reading was done. Will be called by ReadXml on derived class, when child element name is found, or on end element of parent.
        /// </summary>
        /// <param name="reader">Data reader.</param>
        public override void ReadXml(XmlReader reader)
        {
            // Reads until the end element named GenericRootElementName. Unknown elements are
            // passed over and absent ones keep their current values. Boolean.Parse takes "True" or
            // "False" in any case, as WriteXml writes them; any other text throws FormatException.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "CommandType":
                                CommandType = ParseCommandTypes(reader.ReadString());
                                break;
                            case "EnableVacuum1":
                                EnableVacuum1 = Boolean.Parse(reader.ReadString());
                                break;
                            case "EnableVacuum2":
                                EnableVacuum2 = Boolean.Parse(reader.ReadString());
                                break;
                        }

                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Name == GenericRootElementName)
                            return;
                        break;
                } // switch(reader.NodeType)
            } // while(reader.Read())
        }

        /// <summary>
        /// Method used to write XML data to disk.
        /// </summary>
        /// <param name="writer">Data writer.</param>
        public override void WriteXml(XmlWriter writer)
        {
            // The child element names here must match the cases in ReadXml. The wrapper element
            // carries the runtime type name, so a derived class writes a different wrapper.
            writer.WriteStartElement(GetType().Name);
            writer.WriteElementString("CommandType", CommandType.ToString());
            writer.WriteElementString("EnableVacuum1", EnableVacuum1.ToString());
            writer.WriteElementString("EnableVacuum2", EnableVacuum2.ToString());
            writer.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// Display as text.
        /// </summary>
        /// <returns>Return value.</returns>
        public override string ToString()
        {
            return $"Vacuum parameter, vacuum 1: {EnableVacuum1} , vacuum 2: {EnableVacuum2}";
        }

        #region "Accept and Reject"

        /// <summary>
        /// Compare with other value.
        /// Equality test used for deep check, the ReferenceEquals will do the trivial check first.
        /// </summary>
        /// <param name="other">Another object to compare with.</param>
        /// <returns>True if values are the same.</returns>
        public bool Equals(VacuumCommandParameters other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Only the two enable flags are compared; CommandType and base class members are not.
            if (EnableVacuum1 != other.EnableVacuum1) return false;
            if (EnableVacuum2 != other.EnableVacuum2) return false;

            return true;
        }

        #endregion
    }
}
