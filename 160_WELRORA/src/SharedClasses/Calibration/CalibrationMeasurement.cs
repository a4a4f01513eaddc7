/*
 * Holds one calibration point (setpoint, comparer reading, compensation factor, plus weight set,
 * lift number, ADC and temperature readings) and moves it to and from XML by hand. WriteXml wraps
 * the fields in an element named after the runtime type. ReadXml reads child elements until the
 * matching end element, so both sides must see the same type. The two scaled values are computed
 * on every get and are never stored or written.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

using System.Globalization;

namespace WELRORA.SharedClasses.Calibration
{
    public class CalibrationMeasurement : IXmlSerializable
    {
        public double setpoint { get; set; }
        public double comparer { get; set; }
        public double compensation { get; set; }

        /// <summary>
        /// Comparer scaled by compensation: comparer 2.5 with compensation 0.98 gives 2.45, and
        /// with the default compensation of 1.0 it equals comparer.
        /// </summary>
        public double compvalue
        {
            get
            {
                return comparer * compensation;
            }
        }

        /// <summary>
        /// Setpoint scaled the same way, so setpoint 10 with compensation 0.98 gives 9.8.
        /// </summary>
        public double setpointvalue
        {
            get
            {
                return setpoint * compensation;
            }
        }

        public string weightset { get; set; }
        public int liftnr { get; set; }
        public double ADC { get; set; }
        public double temperature { get; set; }
        public double temperatureADC { get; set; }

        /// <summary>
        /// Returning null is the usual IXmlSerializable answer when no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Compensation is reset to 1.0 first, so XML without a compensation element leaves the
            // scaled values equal to the raw ones.
            compensation = 1.0;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Elements with any other name match no case and are ignored.
                        switch (reader.Name)
                        {
                            // A weight element fills both comparer and setpoint; a later setpoint
                            // or comparer element overrides only the one it names, and a later
                            // weight overrides both.
                            case "weight":
                                var v = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                comparer = v;
                                setpoint = v;
                                break;
                            case "setpoint":
                                setpoint = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "comparer":
                                comparer = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "compensation":
                                compensation = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case "weightset":
                                weightset = reader.ReadString();
                                break;
                            case "liftnr":
                                // The lift number is parsed without an explicit culture, matching
                                // the plain ToString used for it in WriteXml.
                                liftnr = int.Parse(reader.ReadString());
                                break;
                            case "ADC":
                                ADC = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "temperature":
                                temperature = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "temperatureADC":
                                temperatureADC = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                        }
                        break;

                    case XmlNodeType.EndElement:
                        // Reading stops at the end element named after the runtime type, which is
                        // the wrapper WriteXml emits; other end elements are passed over.
                        if (reader.Name == this.GetType().Name)
                        {
                            return;
                        }
                        break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(this.GetType().Name);

            // The "R" round-trip format with the invariant culture lets double.Parse in ReadXml
            // recover the same value.
            writer.WriteElementString("comparer", comparer.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("setpoint", setpoint.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("compensation", compensation.ToString("R", CultureInfo.InvariantCulture));

            writer.WriteElementString("weightset", weightset);
            writer.WriteElementString("liftnr", liftnr.ToString());
            writer.WriteElementString("ADC", ADC.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("temperature", temperature.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("temperatureADC", temperatureADC.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
