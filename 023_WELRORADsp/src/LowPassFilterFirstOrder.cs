/*
 * First-order low-pass wrapping DspFilters.LowPass1; its only setting besides Name is
 * CutoffFrequency in Hz. Apply converts the cutoff to fk by dividing by the sample rate. Both
 * Apply and ApplyByFk throw CutoffFrequencyTooLargeException when fk is above 0.5. XML, cloning
 * and equality cover name and cutoff.
 */
using System;
using System.Xml;
using System.Text;
using System.Globalization;
using System.ComponentModel;

namespace WELRORA.Dsp
{
    /// <summary>
    /// 1st order IIR-Filter from p.76 "Handbuch der Signalverarbeitung" (Beier/Spindler)
    /// </summary>
    [Serializable()]
    public class LowPassFilterFirstOrder : BaseDigitalFilter, ICloneable
    {
        [Description("Cutoff frequency in Hz. Must be less then half the sampling frequency")]
        [System.Xml.Serialization.XmlElement("fkHz")]
        public double CutoffFrequency { get; set; }

        public LowPassFilterFirstOrder()
        {
        }

        /// <summary>
        /// Copies the cutoff; the base constructor copies the name.
        /// </summary>
        private LowPassFilterFirstOrder(LowPassFilterFirstOrder source) : base(source)
        {
            CutoffFrequency = source.CutoffFrequency;
        }

        public override double[] Apply(double[] source, double sampleFrequency)
        {
            // Example: 10 Hz at 80 Hz gives fk 0.125.
            double fk = CutoffFrequency / sampleFrequency;
            if (fk > 0.5)
            {
                throw new CutoffFrequencyTooLargeException(string.Format("sample frequency ({0} [Hz]) should be > 2 * cutoff frequency ({1} [Hz])", sampleFrequency, CutoffFrequency));
            }
            return ApplyByFk(source, fk);
        }

        public override double[] ApplyByFk(double[] source, double fk)
        {
            // Repeats the check so direct callers get the same exception. An fk of 0 or below is
            // not rejected, and LowPass1 then returns the input array unchanged.
            if (fk > 0.5)
            {
                throw new CutoffFrequencyTooLargeException(string.Format("{0}: fk ({1}) should be < 0.5", GetType(), fk));
            }
            // At fk 0.125, LowPass1 uses feedback 0.4142 and input weight 0.2929, which gives
            // unity gain at DC.
            return DspFilters.LowPass1(fk, source);
        }

        public bool Equals(LowPassFilterFirstOrder other)
        {
            if (!base.Equals(other))
            {
                return false;
            }
            return (
                CutoffFrequency == other.CutoffFrequency);
        }

        public override object Clone()
        {
            return new LowPassFilterFirstOrder(this);
        }

        /// <summary>
        /// Reads until Read lands on the first EndElement. Only CutoffFrequency is parsed here,
        /// with invariant culture; Name and any other element go to ReadXMLElement. A
        /// FormatException is passed to Utils.HandleException.
        /// </summary>
        public override void ReadXml(System.Xml.XmlReader reader)
        {
            while (reader.Read())
            {
                try
                {
                    switch (reader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            if (reader.Name == "CutoffFrequency")
                            {
                                CutoffFrequency = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                ReadXMLElement(reader.Name, reader);
                            }
                            break;
                        case System.Xml.XmlNodeType.EndElement:
                        {
                            return;
                        }
                    }
                }
                catch (FormatException ex)
                {
                    WELRORA.UtilsManaged.Utils.HandleException(ex, false);
                }
            }
        }

        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            // Writes Name from the base first, then the cutoff in round-trip "R" form with
            // invariant culture.
            base.WriteXml(writer);
            writer.WriteElementString("CutoffFrequency", CutoffFrequency.ToString("R", CultureInfo.InvariantCulture));
        }

        public override bool Equals(object other)
        {
            if (!(other is LowPassFilterFirstOrder))
            {
                return false;
            }
            return Equals((LowPassFilterFirstOrder)other); ;
        }

        public override int GetHashCode()
        {
            // Name hash plus 13 times the cutoff hash, matching the two values Equals compares.
            int result = base.GetHashCode() + 13 * CutoffFrequency.GetHashCode();
            return result;
        }

        public override string ToString()
        {
            var result = new StringBuilder();
            // Yields e.g. "LowPassFilterFirstOrder(fk=10 [Hz])", where the number is the cutoff in
            // Hz.
            result.AppendFormat(CultureInfo.InvariantCulture, "{0}(fk={1} [Hz])", Name, CutoffFrequency);
            return result.ToString();
        }
    }
}
