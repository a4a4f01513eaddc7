/*
 * Holds the switch, the scale and offset values for temperature and humidity correction, and a
 * zero correction factor, and stores them as XML. Unlike the table entry types, its properties are
 * plain auto-properties without change notification. ZeroScale starts at 1.0, while the other
 * numbers start at 0 and Enabled at false. ReadXml hands each element to ReadXMLElement, which
 * parses it by name, and WriteXml writes the same six elements in invariant round-trip format.
 * Parse errors are not caught here and reach the caller.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Parameters for temperature/humidity correction.
    /// </summary>
    public class TemperatureCorrectionParameters : IXmlSerializable, IEquatable<TemperatureCorrectionParameters>
    {
        #region XmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Consumes the closing end element with ReadEndElement before returning. The reader
        /// therefore ends after this object's XML, not on its end tag as in the entry types.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // There is no empty-element check here: an empty known element yields an
                        // empty string, which the parse calls reject with a FormatException.
                        ReadXMLElement(reader.Name, reader);
                        break;
                    case XmlNodeType.EndElement:
                        reader.ReadEndElement();
                        return;
                }
            }
        }

        /// <summary>
        /// Returns true when the name is one of the six known properties. Any other element is
        /// passed to XmlUtils.HandleUnhandledElement and gives false. ReadXml ignores this result.
        /// </summary>
        protected bool ReadXMLElement(string elementName, XmlReader reader)
        {
            switch (elementName)
            {
                case nameof(Enabled):
                    Enabled = bool.Parse(reader.ReadString());
                    return true;
                case nameof(TemperatureScale):
                    TemperatureScale = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    return true;
                case nameof(TemperatureOffset):
                    TemperatureOffset = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    return true;
                case nameof(HumidityScale):
                    HumidityScale = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    return true;
                case nameof(HumidityOffset):
                    HumidityOffset = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    return true;
                case nameof(ZeroScale):
                    ZeroScale = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    return true;
                default:
                    XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true);
                    return false;
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Enabled is written as True or False, which bool.Parse reads back regardless of case.
            writer.WriteElementString(nameof(Enabled), Enabled.ToString());
            writer.WriteElementString(nameof(TemperatureScale), TemperatureScale.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(TemperatureOffset), TemperatureOffset.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(HumidityScale), HumidityScale.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(HumidityOffset), HumidityOffset.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(ZeroScale), ZeroScale.ToString("R", CultureInfo.InvariantCulture));
        }

        #endregion

        #region equals

        /// <summary>
        /// Compares all six values exactly and stops at the first difference; null gives false.
        /// </summary>
        public bool Equals(TemperatureCorrectionParameters other)
        {
            if (other is null)
                return false;

            if (Enabled != other.Enabled)
                return false;

            if (TemperatureScale != other.TemperatureScale)
                return false;

            if (TemperatureOffset != other.TemperatureOffset)
                return false;

            if (HumidityScale != other.HumidityScale)
                return false;

            if (HumidityOffset != other.HumidityOffset)
                return false;

            if (ZeroScale != other.ZeroScale)
                return false;

            return true;
        }

        #endregion

        #region properties

        /// <summary>
        /// <para><c>true</c>=correction is enabled</para>
        /// <para><c>false</c>=correction is disabled</para>
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Temperature scale factor.
        /// </summary>
        public double TemperatureScale { get; set; }

        /// <summary>
        /// Temperature in °C.
        /// </summary>
        public double TemperatureOffset { get; set; }

        /// <summary>
        /// Humidity scale factor.
        /// </summary>
        public double HumidityScale { get; set; }

        /// <summary>
        /// Humidity in % relative humidity.
        /// </summary>
        public double HumidityOffset { get; set; }

        /// <summary>
        /// Factor for zero correction.
        /// </summary>
        public double ZeroScale { get; set; } = 1.0;

        #endregion
    }
}
