/*
 * Records one temperature reading as a measurement event holding raw ADC counts and degrees
 * Celsius. The two values are appended after the base event's fields both in table output, where
 * headers and row values use the same order, and in XML, where elements this class does not know
 * go to the base class reader. Equality and hashing add both values to the base comparison.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using WELRORA.UtilsManaged;
using System.Globalization;

namespace WELRORA.CondorSigma
{
    public class TemperatureEntry : MeasurementEvent, IXmlSerializable, IEquatable<TemperatureEntry>
    {
        #region Properties
        public ushort TemperatureInADCounts { get; set; }
        public double TemperatureInCelsius { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Constructor
        /// </summary>
        public TemperatureEntry()
        {
            // Set here so that each new entry is tagged as a temperature measurement.
            MeasurementEventType = MeasurementEventType.TemperatureMeasurement;
        }

        /// <summary>
        /// Base columns come first, then the two temperature columns; GetArrayOfStrings must append
        /// its values in the same order to stay aligned with these headers.
        /// </summary>
        public override string[] GetHeaders()
        {
            List<string> headers = new List<string>(base.GetHeaders());
            headers.Add("T [ADCounts]");
            headers.Add("T [°C]");

            return headers.ToArray();
        }

        public override string[] GetArrayOfStrings()
        {
            List<string> values = new List<string>(base.GetArrayOfStrings());
            values.Add(this.TemperatureInADCounts.ToString());
            // Celsius is formatted with the invariant culture so the decimal separator does not
            // follow the machine locale.
            values.Add(this.TemperatureInCelsius.ToString(NumberFormatInfo.InvariantInfo));

            return values.ToArray();
        }

        #region IXmlSerializable Members

        /// <summary>
        /// Reads until the first end element the loop reaches; the class's own elements may come in
        /// any order and each is parsed from its text.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            string elementName = reader.Name;
                            switch (elementName)
                            {
                                case "TemperatureInCelsius":
                                    this.TemperatureInCelsius = Double.Parse(reader.ReadString(), NumberFormatInfo.InvariantInfo);
                                    break;
                                case "TemperatureInADCounts":
                                    // UInt16.Parse throws for text that is not a number or lies
                                    // outside 0 to 65535.
                                    this.TemperatureInADCounts = UInt16.Parse(reader.ReadString());
                                    break;
                                default:
                                    // Any other element, including base fields, is handed to the
                                    // base class element reader.
                                    base.ReadXMLElement(elementName, reader);
                                    break;
                            }
                            break;
                        }
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // Base fields are written first, then Celsius in the round-trip format and the counts.
            base.WriteXml(writer);
            writer.WriteElementString("TemperatureInCelsius", this.TemperatureInCelsius.ToString("R", NumberFormatInfo.InvariantInfo));
            writer.WriteElementString("TemperatureInADCounts", this.TemperatureInADCounts.ToString());
        }
        #endregion

        #region IEquatable<TemperatureEntry> Members

        /// <summary>
        /// Null gives false; otherwise base fields and both temperatures must match, Celsius by
        /// exact double comparison.
        /// </summary>
        public bool Equals(TemperatureEntry other)
        {
            // handle simple equality
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // check base-class members
            if (!base.Equals(other))
            {
                return false;
            }

            // check class-members
            if (this.TemperatureInCelsius != other.TemperatureInCelsius)
            {
                return false;
            }

            if (this.TemperatureInADCounts != other.TemperatureInADCounts)
            {
                return false;
            }

            // got here, means all that could be checked, was equal
            return true;
        }


        public override bool Equals(Object other)
        {
            return (other is TemperatureEntry) && this.Equals((TemperatureEntry)other);
        }

        public override int GetHashCode()
        {
            // not very good hash, but it should suffice
            return base.GetHashCode() ^ this.TemperatureInCelsius.GetHashCode() ^ this.TemperatureInADCounts.GetHashCode();
        }
        #endregion

        #endregion
    }
}
