/*
 * Holds the closed-loop tuning of an axis: acceleration and velocity feed-forward gains, settling
 * time, settling margin and a nested PIDParameters object. Each setter raises a change
 * notification only when the value actually changes. WriteXml writes one child element per value,
 * and ReadXml reads them back by element name, so the names in both methods must stay identical.
 * Equality and the hash code use the two gains, and Equals also compares the PID parameters; the
 * settling values take no part in either.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// class to hold the closed-loop feedforward and PID parameters with public properties
    /// </summary>
    public class ClosedLoopFeedForwardAndPIDParameters : SimpleINotifyPropertyChangedImplementation, IXmlSerializable,
                                                         IEquatable<ClosedLoopFeedForwardAndPIDParameters>
    {
        public PIDParameters AxisPidParameters
        {
            get => _axisPidParameters;

            set
            {
                if (_axisPidParameters != value)
                {
                    _axisPidParameters = value;
                    OnPropertyChanged("AxisPidParameters");
                }
            }
        }


        public double AccelerationGain
        {
            get => _accelerationGain;

            set
            {
                // The != test skips the notification when the same value is assigned again; NaN
                // never equals itself, so assigning NaN always notifies.
                if (_accelerationGain != value)
                {
                    _accelerationGain = value;
                    OnPropertyChanged("AccelerationGain");
                }
            }
        }


        public double VelocityGain
        {
            get => _velocityGain;

            set
            {
                if (_velocityGain != value)
                {
                    _velocityGain = value;
                    OnPropertyChanged("VelocityGain");
                }
            }
        }


        public double SettlingTime
        {
            get => _settlingTime;

            set
            {
                if (_settlingTime != value)
                {
                    _settlingTime = value;
                    OnPropertyChanged("SettlingTime");
                }
            }
        }


        public double SettlingMargin
        {
            // Backed by _settlingMarginInM; both the XML element and the notification use the
            // shorter name SettlingMargin.
            get => _settlingMarginInM;

            set
            {
                if (_settlingMarginInM != value)
                {
                    _settlingMarginInM = value;
                    OnPropertyChanged("SettlingMargin");
                }
            }
        }


        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            // No schema is offered; the XML layout is defined only by ReadXml and WriteXml below.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Walks the nodes after the current one and sets properties by child element name,
            // passing over unknown names. The loop ends at the first end tag it stops on.
            while (reader.Read())
            {
                // The try sits inside the loop, so a bad value such as "abc" failing double.Parse
                // is reported through Utils.HandleException. Reading then goes on with the next
                // node, and that property keeps its earlier value.
                try
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Empty elements such as <VelocityGain/> carry no text and are
                            // skipped, so the property keeps its default (0.8 for the velocity
                            // gain).
                            if (!reader.IsEmptyElement)
                            {
                                switch (reader.Name)
                                {
                                    case "AccelerationGain":
                                        // Invariant culture matches WriteXml, so "0.02" parses the
                                        // same on a machine whose culture uses a decimal comma.
                                        AccelerationGain = double.Parse(reader.ReadString(),
                                            CultureInfo.InvariantCulture);
                                        break;

                                    case "VelocityGain":
                                        VelocityGain = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                        break;

                                    case "SettlingTime":
                                        SettlingTime = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                        break;

                                    case "SettlingMargin":
                                        SettlingMargin = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                        break;

                                    case "AxisPidParameters":
                                        // The nested element is handed to PIDParameters.FromXml
                                        // with the reader positioned on its start tag.
                                        AxisPidParameters = PIDParameters.FromXml(reader);
                                        break;
                                }
                            }

                            break;

                        case XmlNodeType.EndElement:
                            // Consumes the end tag so that whatever reads next starts after this
                            // object's content.
                            reader.ReadEndElement();
                            return;
                    }
                }
                catch (Exception e)
                {
                    Utils.HandleException(e, false);
                }
            }
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            // Round-trip format "R" with invariant culture gives a string that double.Parse in
            // ReadXml turns back into the same double.
            writer.WriteElementString("AccelerationGain",
                AccelerationGain.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("VelocityGain", VelocityGain.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("SettlingTime", SettlingTime.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("SettlingMargin", SettlingMargin.ToString("R", CultureInfo.InvariantCulture));
            // A null PID object writes no element at all, and reading such XML back keeps the
            // default PID values rather than null.
            if (AxisPidParameters != null)
            {
                // The wrapper element is written here, and PIDParameters.WriteXml fills in its
                // content.
                writer.WriteStartElement("AxisPidParameters");
                AxisPidParameters.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        public override bool Equals(object obj)
        {
            var o = obj as ClosedLoopFeedForwardAndPIDParameters;
            if (o == null)
            {
                return false;
            }

            return Equals(o);
        }

        public override int GetHashCode()
        {
            // XOR of the two gains' hashes. Objects that are equal under Equals share both gains,
            // so they hash alike; objects with gains 0.02 and 0.8 but different PID values also
            // collide.
            return AccelerationGain.GetHashCode() ^ VelocityGain.GetHashCode();
        }

        public bool Equals(ClosedLoopFeedForwardAndPIDParameters other)
        {
            if (other == null)
            {
                return false;
            }

            // Gains are compared exactly, so any rounding difference makes objects unequal, and a
            // NaN gain makes an object unequal even to itself.
            if (AccelerationGain != other.AccelerationGain)
            {
                return false;
            }

            if (VelocityGain != other.VelocityGain)
            {
                return false;
            }

            // The PID objects are compared through Utils.Equals; SettlingTime and SettlingMargin
            // are not checked in this method.
            if (!Utils.Equals(AxisPidParameters, other.AxisPidParameters))
            {
                return false;
            }

            return true;
        }
        #endregion

        // -0.4|0|20 = closed-loop axis PID parameters ("D-gain|I-gain|P-gain") for camera and tool axes
        PIDParameters _axisPidParameters = new PIDParameters
            {dGain = -0.4, iGain = 0, pGain = 20d};

        /// <summary>
        /// Default acceleration feed-forward gain, kept when ReadXml finds no usable
        /// AccelerationGain element.
        /// </summary>
        private double _accelerationGain = 0.02d;

        // 0.8 = rough velocity feed-forward gain
        private double _velocityGain = 0.8d;

        // convergence time
        private double _settlingTime = 0.1d;

        // maximal deviation allowed between target position and actual position for mechanical movement being counted as finished
        private double _settlingMarginInM = 0.36e-6;
    }
}
