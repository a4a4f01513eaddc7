using System.Xml;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
    /// <summary>
    /// Defines a SigmaTek server for inputs that have contact bounce and therefore need
    /// internal filtering to ignore or delay the external input signals.
    /// </summary>
    public class InputFilter : SigmaTekServer
    {
        /// <summary>
        /// The SigmaTekBase that should be used to update variables for this class.
        /// </summary>
        private readonly SigmaTekBase sigmaTek;

        public InputFilter(in SigmaTekBase sigmaTek)
        {
            this.sigmaTek = sigmaTek;
        }

        /// <summary>
        /// Gets the signal activation delay time.
        /// Zero means "no filtering". If input signal becomes true and is stable true for a
        /// duration longer than the activation delay, the actual signal becomes also true.
        /// If this duration is shorter than the activation delay, the input signal
        /// will be ignored (i.e. a contact bounce).
        /// </summary>
        public SigmaTekObjectUInt FilterTimeOn { get; private set; }

        /// <summary>
        /// Gets the signal deactivation delay time.
        /// Zero means "no filtering". If input signal becomes false and is stable false for a
        /// duration longer than the deactivation delay, the actual signal becomes also false.
        /// If this duration is shorter than the deactivation delay, the input signal
        /// will be ignored (i.e. a contact bounce).
        /// </summary>
        public SigmaTekObjectUInt FilterTimeOff { get; private set; }

        /// <summary>
        /// Reads the XML element and returns if parsing was succesful.
        /// </summary>
        /// <param name="elementName">The XML element name.</param>
        /// <param name="reader">The XML reader.</param>
        /// <returns>
        /// True if the element value was succesfully parsed, false if not.
        /// </returns>
        protected override bool ReadXMLElementAndUpdateServerChannel(string elementName, XmlReader reader)
        {
            // Both filter times are read back into the controller. Zero is a valid value and
            // switches filtering off for that edge.
            switch (elementName)
            {
                case "FilterTimeOn":
                    {
                        // uint.Parse throws on empty, negative or non-numeric text. The value is
                        // sent straight to the controller channel.
                        this.sigmaTek.UpdateServerChannel(this.FilterTimeOn, uint.Parse(reader.ReadString()));
                        return true;
                    }

                case "FilterTimeOff":
                    {
                        this.sigmaTek.UpdateServerChannel(this.FilterTimeOff, uint.Parse(reader.ReadString()));
                        return true;
                    }

                // Unknown elements are tolerated, and false tells the caller the element was not
                // handled here.
                default:
                {
                    XmlUtils.HandleUnhandledElement(reader, elementName, this.GetType(), throwException: false);
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes the part of this item in XML to the given XML writer.
        /// </summary>
        /// <param name="writer">The XML writer to write the XML to.</param>
        public override void WriteXml(XmlWriter writer)
        {
            // These names must match the case labels in ReadXMLElementAndUpdateServerChannel so
            // the saved filter times round-trip.
            writer.WriteElementString("FilterTimeOn", this.FilterTimeOn.Value.ToString());
            writer.WriteElementString("FilterTimeOff", this.FilterTimeOff.Value.ToString());
        }

        /// <summary>
        /// Changes the SigmaTekObject from which the variablename was given
        /// </summary>
        /// <param name="format">The format of the given value</param>
        /// <param name="variableName">The name of the variable</param>
        /// <param name="objectName">The name of the object</param>
        /// <param name="value">The value of the variable</param>
        public override void Parse(string format, string variableName, string objectName, uint value)
        {
            this.UpdateObject(this.sigmaTek, format, variableName, objectName, value);
        }
    }
}
