using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Text;
using System.Globalization;

using WELRORA.UtilsManaged;

using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// This file contains non destructing testing whether the correct amount of 
    /// z force is applied on the leg of a device during testing.
    /// </summary>
    public class NonDestructParameters : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<NonDestructParameters>
    {
        /// <summary>
        /// Plain fields so that the setters can skip PropertyChanged when the value is unchanged.
        /// </summary>
        private double _errorThreshold;
        
        private double _forceMarginFactor;

        /// <summary>
        /// Parameters of PID algorithm
        /// </summary>
        public PIDParameters PidParameters { get; set; }

        /// <summary>
        /// error threshold of normal force in MilliNewton
        /// </summary>
        public double ErrorThreshold
        {
            get { return _errorThreshold; }
            set { if (_errorThreshold != value) { _errorThreshold = value; OnPropertyChanged("ErrorThreshold"); } }

        }

        /// <summary>
        /// 10% means a margin of -10% of the maximum force and +10%
        /// </summary>
        public double ForceMarginFactor
        {
            get { return _forceMarginFactor; }
            set { if (_forceMarginFactor != value) { _forceMarginFactor = value; OnPropertyChanged("ForceMarginFactor"); } }
        }

        /// <summary> 
        /// </summary>
        /// <returns>newly created instance filled in from the xml file</returns>
        public static NonDestructParameters FromXml(XmlReader reader)
        {
            // Leaves the reader positioned just after the closing element of this instance.
            // PidParameters stays null if the XML has no PidParameters element.
            NonDestructParameters nondestructparms = new NonDestructParameters();
            nondestructparms.ReadXml(reader);
            return nondestructparms;
        }

        /// <summary>
        /// Copy copies the contents of the source instance to this instance
        /// </summary>
        public void Copy(NonDestructParameters source)
        {
            // Each setter raises PropertyChanged only for values that actually change.
            this.ErrorThreshold = source.ErrorThreshold;
            this.ForceMarginFactor = source.ForceMarginFactor;

            // Copies into the existing PidParameters, creating one if this instance has none;
            // a source without PidParameters leaves this instance without one as well.
            if (source.PidParameters == null)
            {
                this.PidParameters = null;
            }
            else
            {
                if (this.PidParameters == null) { this.PidParameters = new PIDParameters(); }
                this.PidParameters.Copy(source.PidParameters);
            }
        }

        /// <summary>
        /// Needed to comply to the IXmlSerializable interface
        /// </summary>
        public XmlSchema GetSchema()
        {
            // Returning null is what the IXmlSerializable contract expects when there is no
            // schema.
            return null;
        }

        /// <summary>
        /// Reads xml into an instance of NonDestructParameters.
        /// More specific it reads from the reader from the current position until the end of the instance
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Reads until the first closing element that is not PidParameters, meaning the end of
            // this instance. If the stream runs out first, the loop just ends.
            while (reader.Read())
            {
                try
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Empty elements such as <ErrorThreshold/> are skipped, so the
                            // property keeps its current value instead of failing to parse an
                            // empty string.
                            if (!reader.IsEmptyElement)
                            {
                                switch (reader.Name)
                                {
                                    case "PidParameters":
                                        // A new PIDParameters replaces any existing one;
                                        // PIDParameters.ReadXml is expected to use up its own
                                        // content.
                                        this.PidParameters = new PIDParameters();
                                        this.PidParameters.ReadXml(reader);
                                        break;

                                    case "ErrorThreshold":
                                        // InvariantCulture matches the "R" format used in
                                        // WriteXml, so "0.5" reads the same on every locale.
                                        this.ErrorThreshold = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                        break;

                                    case "ForceMarginFactor":
                                        this.ForceMarginFactor = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                        break;

                                    default:
                                        break;
                                }
                            }
                            break;

                        case XmlNodeType.EndElement:
                            // The PidParameters end tag is passed over because it sits inside this
                            // instance; any other end tag closes the instance.
                            if (reader.Name != "PidParameters")
                            {
                                return;
                            }
                            break;

                        default:
                            break;
                    }
                }
                catch (Exception exception)
                {
                    // A value that will not parse is logged and the loop continues, so that
                    // property keeps its old value and reading goes on.
                    Utils.HandleException(exception, false);
                }
            }
        }

        /// <summary>
        /// Writes this instance as xml
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            // A null PidParameters writes no element; reading that back also leaves it null.
            if (this.PidParameters != null)
            {
                writer.WriteStartElement("PidParameters");
                this.PidParameters.WriteXml(writer);
                writer.WriteEndElement();
            }

            // "R" gives round-trip precision, so a written and re-read value stays equal under
            // Equals.
            writer.WriteElementString("ErrorThreshold", this.ErrorThreshold.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("ForceMarginFactor", this.ForceMarginFactor.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Overloading of object.Equals. Needed for it to function correctly in a Dictionary.
        /// </summary>
        /// <param name="other">other side of the eqality equation</param>
        /// <returns><code>true</code> iff this instance contains the same information than other</returns>
        public override bool Equals(object other)
        {
            // A null argument or another type returns false.
            if (!(other is NonDestructParameters)) { return false; }

            return Equals((NonDestructParameters)other);
        }

        /// <summary>
        /// Since I now override Equals, I'm obliged to override GetHashCode, otherwise the compiler will complain.
        /// </summary>
        /// <returns>the exclusive or of all member variable hashcodes</returns>
        public override int GetHashCode()
        {
            // XOR of the parts: equal instances get equal hashes, but swapping ErrorThreshold and
            // ForceMarginFactor gives the same hash.
            int result = 0;

            if (this.PidParameters != null)
            {
                result ^= this.PidParameters.GetHashCode();
            }

            result ^= this.ErrorThreshold.GetHashCode();
            result ^= this.ForceMarginFactor.GetHashCode();
            return result;
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("{");
            // PidParameters is left out of the text; two unequal instances can print the same.
            stringBuilder.AppendFormat("{0:F3}, {1:F3}", this.ErrorThreshold, this.ForceMarginFactor);
            stringBuilder.Append("}");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Overloading of NonDestructParameters.Equals. 
        /// </summary>
        /// <param name="other">other side of the eqality equation</param>
        /// <returns><code>true</code> iff this instance contains the same information than other</returns>
        public bool Equals(NonDestructParameters other)
        {
            if (other == null) { return false; }

            // Utils.Equals compares PidParameters, possibly including the case where both are
            // null.
            if (!Utils.Equals(this.PidParameters, other.PidParameters)) { return false; }

            // Exact double comparison: values that differ only by rounding count as unequal.
            if (this.ErrorThreshold != other.ErrorThreshold) { return false; }
            if (this.ForceMarginFactor != other.ForceMarginFactor) { return false; }

            return true;

        }
    }
}
