/*
 * Describes one test result: its type, whether it is filtered, a free-text description and
 * optional SPC parameters, with property-change notification, XML round-tripping and value
 * equality. The three notifying properties raise PropertyChanged only on a real change, while
 * SPCParameters is a plain property that raises nothing. WriteXml and ReadXml mirror each other:
 * the type and the flag are stored as their ToString text, which Enum.TryParse and bool.Parse read
 * back. SPCParameters is nested in its own element only when it is set. Equality and hashing use
 * all four members.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    ///     Test result definition.
    /// </summary>
    public class TestResultDefinition : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<TestResultDefinition>
    {
        private TestResultType _testResultType;

        /// <summary>
        ///     Test result type (x-force, y-force, height or scanning).
        /// </summary>
        public TestResultType TestResultType
        {
            get { return _testResultType; }
            set
            {
                if (_testResultType != value)
                {
                    _testResultType = value;
                    OnPropertyChanged("TestResultType");
                }
            }
        }

        private bool _filterResult;

        /// <summary>
        ///     True, then filter test result against deviation and offset definitions.
        /// </summary>
        public bool FilterResult
        {
            get { return _filterResult; }
            set
            {
                if (_filterResult != value)
                {
                    _filterResult = value;
                    OnPropertyChanged("FilterResult");
                }
            }
        }

        private string _description;

        /// <summary>
        ///     Description for this test result.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public SPCParameters SPCParameters { get; set; }

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects the reader on the enclosing start tag and returns at the first end tag the loop
        /// reaches. Empty elements are skipped, so a null Description, which WriteXml writes as an
        /// empty element, stays unchanged rather than becoming an empty string.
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
                            var elementName = reader.Name;
                            switch (elementName)
                            {
                                case "TestResultType":
                                    // TryParse keeps the current type when the text names no
                                    // member; it also accepts a numeric string.
                                    var isParsed = Enum.TryParse(reader.ReadString(), out TestResultType testResultType);
                                    if (isParsed)
                                        this.TestResultType = testResultType;
                                    break;
                                case "FilterResult":
                                    // bool.Parse accepts True or False in any letter case and
                                    // throws on anything else.
                                    FilterResult = bool.Parse(reader.ReadString());
                                    break;
                                case "Description":
                                    Description = reader.ReadString();
                                    break;
                                case "SPCParameters":
                                    // A fresh instance reads its own children from the
                                    // SPCParameters start tag, so values from an earlier object
                                    // never carry over.
                                    SPCParameters sPCParameters = new SPCParameters();
                                    sPCParameters.ReadXml(reader);
                                    this.SPCParameters = sPCParameters;
                                    break;
                                default:
                                    XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false);
                                    break;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("TestResultType", TestResultType.ToString());
            writer.WriteElementString("FilterResult", FilterResult.ToString());
            writer.WriteElementString("Description", Description);

            // Omitted when null; ReadXml then keeps whatever SPCParameters the object already had,
            // which is null on a new object.
            if (SPCParameters != null)
            {
                writer.WriteStartElement("SPCParameters");
                this.SPCParameters.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
        #endregion

        #region IEquatable<TestResultDefinition> Members

        /// <summary>
        /// Description is compared by string value, and SPCParameters through Utils.Equals.
        /// </summary>
        public bool Equals(TestResultDefinition other)
        {
            if (TestResultType != other.TestResultType) return false;
            if (FilterResult != other.FilterResult) return false;
            if (Description != other.Description) return false;
            if (!Utils.Equals(SPCParameters, other.SPCParameters)) return false;
            return true;
        }
        #endregion

        public override bool Equals(object other)
        {
            if (!(other is TestResultDefinition)) return false;
            return Equals((TestResultDefinition)other);
        }

        public override int GetHashCode()
        {
            // XOR of the member hashes; null members are skipped, so a missing description or
            // SPCParameters adds nothing.
            int hashCode = TestResultType.GetHashCode();
            hashCode ^= FilterResult.GetHashCode();
            if (Description != null) hashCode ^= Description.GetHashCode();
            if (SPCParameters != null) hashCode ^= SPCParameters.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(TestResultType.ToString());
            sb.Append(", ");
            sb.Append(FilterResult.ToString());
            sb.Append(Description);
            if (SPCParameters != null)
            { 
                sb.Append(", ");
                sb.Append(SPCParameters.ToString());
            }
            return sb.ToString();
        }
    }
}
