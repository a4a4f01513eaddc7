using System;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Will tell all the times the force has exceeded a given limit.
    /// </summary>
    public class MeasurementEventForceExceeded
        : MeasurementEvent,
          IXmlSerializable,
          IEquatable<MeasurementEventForceExceeded>
    {
        #region Public properties
        /// <summary>
        /// Gets or sets the force.
        /// </summary>
        /// <value>The force.</value>
        public double Force { get; set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasurementEventForceExceeded"/> class.
        /// </summary>
        public MeasurementEventForceExceeded() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasurementEventForceExceeded"/> class.
        /// </summary>
        /// <param name="sampleIndex">Index of the sample.</param>
        /// <param name="force">The force.</param>
        public MeasurementEventForceExceeded(UInt32 sampleIndex, double force)
            : base(sampleIndex, MeasurementEventType.GeneralPurposeInputEvent, null)
        {
            // This constructor sets the type to GeneralPurposeInputEvent and leaves Description
            // null.
            this.Force = force;
        }

        #region IXmlSerializable Members

        /// <summary>
        /// Reads the XML.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "Force")
                        {
                            // Force is parsed with the invariant culture to match the "R"
                            // invariant text written in WriteXml; other cultures could read "1,5"
                            // differently.
                            this.Force = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            // Every other element goes to the base parser, which also handles
                            // unknown names.
                            base.ReadXMLElement(reader.Name, reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Unlike the base ReadXml, this consumes the closing tag before returning,
                        // so the reader ends up past the element.
                        reader.ReadEndElement();
                        return;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            // "R" round-trip format writes enough digits that the parsed double equals the
            // original exactly, which Equals relies on after a reload.
            writer.WriteElementString("Force", this.Force.ToString("R", CultureInfo.InvariantCulture));
        }

        #endregion

        #region IEquatable<MeasurementEventForceExceeded> Members

        /// <summary>
        /// Equalses the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        public bool Equals(MeasurementEventForceExceeded other)
        {
            if (other == null)
            {
                return false;
            }

            // The base check covers SampleIndex, Time and Description; only Force is compared
            // here.
            if (!base.Equals(other))
            {
                return false;
            }

            // Exact double comparison, so any rounding in Force makes the events unequal.
            if (this.Force != other.Force)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="T:System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="T:System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object other)
        {
            if (!(other is MeasurementEventForceExceeded))
            {
                return false;
            }

            return this.Equals((MeasurementEventForceExceeded)other);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Combines the base hash with Force so that it stays consistent with Equals.
            return base.GetHashCode() ^ this.Force.GetHashCode();
        }

        #endregion
    }
}
