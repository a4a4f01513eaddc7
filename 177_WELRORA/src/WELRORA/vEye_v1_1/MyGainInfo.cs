/*
 * Holds one gain setting: which gain, whether it is supported, its value and its range, and raises
 * PropertyChanged only when a property actually changes. Equality and the hash rest on Gain and
 * Value alone, and the XML form reads and writes only those two, so Supported, Min and Max are
 * neither compared nor persisted. Value is written with the round-trip "R" format under the
 * invariant culture and parsed back under the same culture. FromXml creates an empty instance and
 * fills it through ReadXml from the reader's current position.
 */
namespace WELRORA.vEye_v1_1
{
    using System;
    using System.Dynamic;
    using System.Globalization;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using CommonVisiosens;


    using UtilsManaged;
    using UtilsManaged45;
    using VFU;

    // This class represents the format of the gain and the operations over the gain.
    public class MyGainInfo : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<MyGainInfo>
    {
        private Gain _gain;
        private bool _supported;
        private double _value;
        private double _min;
        private double _max;

        public Gain Gain
        {
            get
            {
                return _gain;
            }
            set
            {
                // Each setter compares before assigning, so assigning the current value raises no
                // PropertyChanged and bound controls are not refreshed needlessly.
                if (_gain != value)
                {
                    _gain = value;
                    OnPropertyChanged(nameof(Gain));
                }
            }
        }
        
        // The gain is supported
        public bool Supported
        {
            get
            {
                return _supported;
            }
            set
            {
                if (_supported != value)
                {
                    _supported = value;
                    OnPropertyChanged(nameof(Supported));
                }
            }
        }

        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                // For doubles the check is an exact != comparison; since NaN != NaN is true,
                // assigning NaN again raises the notification each time.
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public double Min
        {
            get
            {
                return _min;
            }
            set
            {
                if (_min != value)
                {
                    _min = value;
                    OnPropertyChanged(nameof(Min));
                }
            }
        }

        public double Max
        {
            get
            {
                return _max;
            }
            set
            {
                if (_max != value)
                {
                    _max = value;
                    OnPropertyChanged(nameof(Max));
                }
            }
        }

        public override bool Equals(object other)
        {
            // Null and objects of any other type return false here, before the cast hands off to
            // the typed Equals.
            if (!(other is MyGainInfo))
            {
                return false;
            }

            return Equals((MyGainInfo)other);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Min and Max are printed only when Supported is true, e.g. "<gain>, supported = True,
            // DefaultValue = 1.5, MinValue = 0, MaxValue = 10"; otherwise the text stops after the
            // supported flag.
            sb.AppendFormat("{0}, supported = {1}", Gain, Supported);
            if (Supported)
            {
                sb.AppendFormat(", DefaultValue = {0}, MinValue = {1}, MaxValue = {2}", Value, Min, Max);
            }

            return sb.ToString();
        }

        public override int GetHashCode()
        {
            // Combines only the two fields the typed Equals compares, so equal objects get equal
            // hashes; XOR with 0 leaves the result unchanged.
            return 0 ^ Gain.GetHashCode() ^ Value.GetHashCode();
        }

        public static MyGainInfo FromXml(XmlReader reader)
        {
            var result = new MyGainInfo();
            result.ReadXml(reader);
            return result;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // Returning null from GetSchema is the usual answer for IXmlSerializable
            // implementations.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // got an idea copied from http://www.codeproject.com/Articles/43237/How-to-Implement-IXmlSerializable-Correctly
            while (reader.Read())
            {
                // Each Read advances one node; elements are dispatched by name, and text,
                // whitespace and other node types fall through and are skipped.
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case nameof(Gain):
                                // Enum.Parse is case-sensitive here and throws when the text is
                                // neither a member name nor a number.
                                this.Gain = (Gain)Enum.Parse(typeof(Gain), reader.ReadString());
                                break;
                            case nameof(Value):
                                // The invariant culture makes a value written as "1.5" parse the
                                // same under any locale, matching WriteXml.
                                this.Value = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            default:
                                // Any element other than Gain or Value is handed to
                                // XmlUtils.HandleUnhandledElement together with its name and this
                                // type.
                                XmlUtils.HandleUnhandledElement(reader, reader.Name, this.GetType());
                                break;
                        }

                        break;
                    case XmlNodeType.EndElement:
                        // Reading stops at the first end tag the loop reaches; with no end tag it
                        // runs until Read returns false.
                        return;
                }
            }
        }


        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString(nameof(Gain), this.Gain.ToString());
            // Only the two child elements are written; the enclosing element comes from the caller
            // or the XmlSerializer.
            writer.WriteElementString(nameof(Value), this.Value.ToString("R", CultureInfo.InvariantCulture));
        }

        public bool Equals(MyGainInfo other)
        {
            if (other == null)
            {
                return false;
            }

            if (this.Gain != other.Gain)
            {
                return false;
            }

            // Doubles are compared exactly, so 0.1 + 0.2 and 0.3 count as different values.
            if (this.Value != other.Value)
            {
                return false;
            }

            return true;
        }
    }
}
