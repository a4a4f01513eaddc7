using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.TesterInterface;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Will tell all the times the general purpose input sensed a level change
    /// </summary>
    public class MeasurementEventGeneralPurposeInput
        : MeasurementEvent,
          IXmlSerializable,
          IEquatable<MeasurementEventGeneralPurposeInput>
    {
        #region Public properties

        
        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        public Boolean State { get; set; }

        /// <summary>
        /// Gets or sets the GPIN-port
        /// </summary>
        /// <value>The GPIN_port.</value>
        public GPIN_port GpIn_port { get; set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasurementEventGeneralPurposeInput"/> class.
        /// </summary>
        public MeasurementEventGeneralPurposeInput() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasurementEventGeneralPurposeInput"/> class.
        /// </summary>
        /// <param name="sampleIndex">Index of the sample.</param>
        /// <param name="gpIn_port">The GPIN-port.</param>
        /// <param name="state">The state.</param>
        public MeasurementEventGeneralPurposeInput(
            UInt32 sampleIndex,
            GPIN_port gpIn_port,
            Boolean state
            ) : base(sampleIndex, MeasurementEventType.GeneralPurposeInputEvent, null)
        {
            this.GpIn_port = gpIn_port;
            this.State = state;
        }

        /// <summary>
        /// Filters the specified list.
        /// </summary>        
        /// <param name="measurementEvents">The list.</param>
        /// <param name="gpIn_port">The gpIn_port number</param>
        /// <returns></returns>
        public static List<MeasurementEventGeneralPurposeInput> Filter(IList<IMeasurementEvent> measurementEvents, GPIN_port gpIn_port)
        {
            // Narrows to this event type first, then to the requested port; order is preserved and
            // an empty input yields an empty list.
            List<MeasurementEventGeneralPurposeInput> basicList = MeasurementEvent.Filter<MeasurementEventGeneralPurposeInput>(measurementEvents);
            List<MeasurementEventGeneralPurposeInput> result = new List<MeasurementEventGeneralPurposeInput>();

            foreach (MeasurementEventGeneralPurposeInput item in basicList)
            {
                if (item.GpIn_port == gpIn_port)
                    result.Add(item);
            }

            return result;
        }

        #region IXmlSerializable 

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
                        switch (reader.Name)
                        {
                            case "GpIn_port":
                                // Port names are parsed case-sensitively and must be defined
                                // GPIN_port members, or Enum.Parse throws.
                                this.GpIn_port = (GPIN_port)Enum.Parse(typeof(GPIN_port), reader.ReadString());
                                break;
                            case "State":
                                // Boolean.Parse accepts "True"/"False" in any case, which matches
                                // the output of bool.ToString.
                                this.State = Boolean.Parse(reader.ReadString());
                                break;

                            default:
                                base.ReadXMLElement(reader.Name, reader);
                                break;
                        }

                        break;
                    case XmlNodeType.EndElement:
                        // The closing tag is consumed here, as in the force event, unlike the base
                        // ReadXml.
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
            // Written after the base fields; reading matches by element name, so order does not
            // matter for ReadXml.
            writer.WriteElementString("GpIn_port", this.GpIn_port.ToString());
            writer.WriteElementString("State", this.State.ToString());
        }

        #endregion

        #region IEquatable<MeasurementEventGeneralPurposeInput> Members

        /// <summary>
        /// Equalses the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        public bool Equals(MeasurementEventGeneralPurposeInput other)
        {
            if (other == null)
            {
                return false;
            }

            // Type is not part of base equality, so this also matches on port and level only
            // beyond the shared fields.
            if (!base.Equals(other))
            {
                return false;
            }

            if (this.GpIn_port != other.GpIn_port)
            {
                return false;
            }

            if (this.State != other.State)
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
            if (!(other is MeasurementEventGeneralPurposeInput))
            {
                return false;
            }

            return this.Equals((MeasurementEventGeneralPurposeInput)other);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Combines the port and state with the base hash, in step with Equals.
            return base.GetHashCode() ^ this.GpIn_port.GetHashCode() ^ this.State.GetHashCode() ;
        }

        #endregion
    }
}
