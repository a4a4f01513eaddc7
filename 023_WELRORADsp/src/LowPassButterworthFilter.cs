/*
 * Butterworth low-pass that hands all filtering to DspFilters2.bwlp with the configured order and
 * w = 2 * fk. Apply converts the cutoff from Hz and rejects fk above 0.5. ApplyByFk can be called
 * directly with a normalized cutoff. XML, cloning and equality cover order, cutoff and name.
 */
using WELRORA.UtilsManaged;
using System;
using System.Xml;
using System.Globalization;
using System.ComponentModel;

namespace WELRORA.Dsp
{
    /// <summary>
    /// Summary description for LowPassButterworth.
    /// </summary>
    [Serializable()]
    public class LowPassButterworthFilter : BaseDigitalFilter, ICloneable
    {
        /// <summary>
        /// Passed unchanged to DspFilters2.bwlp.
        /// </summary>
        public int order { get; set; }

        [Description("Cutoff frequency in Hz. Must be less then half the sampling frequency")]
        [System.Xml.Serialization.XmlElement("fkHz")]
        public double CutoffFrequency { get; set; }

        public LowPassButterworthFilter() 
        {
        }

        /// <summary>
        /// Copies order and cutoff; the name comes through the base constructor.
        /// </summary>
        private LowPassButterworthFilter(LowPassButterworthFilter source) : base(source)
        {
            order = source.order;
            CutoffFrequency = source.CutoffFrequency;
        }

        public override object Clone()
        {
            return new LowPassButterworthFilter(this);
        }

        /// <summary>
        /// Applies the Butterworth Low-Pass-Filter with the defined filter-frequency.
        /// </summary>
        /// <param name="source">the data that need to be filtered</param>
        /// <param name="sampleFrequency">the frequency of one source element</param>
        /// <returns>the filtered signal</returns>
        public override double[] Apply(double[] source, double sampleFrequency)
        {
            // Example: 30 Hz at 200 Hz gives fk 0.15, while 120 Hz at 200 Hz gives 0.6 and throws.
            double fk = CutoffFrequency / sampleFrequency;
            if (fk > 0.5)
            {
                throw new CutoffFrequencyTooLargeException(string.Format("sample frequency ({0} [Hz]) should be > 2 * cutoff frequency ({1} [Hz])", sampleFrequency, CutoffFrequency));
            }
            return ApplyByFk(source, fk);
        }

        /// <summary>
        /// Applies the Butterworth Low-Pass-Filter with the defined filter-frequency normed on frequency one.
        /// </summary>
        /// <param name="source">the data that need to be filtered</param>
        /// <returns>the filtered signal</returns>
        public override double[] ApplyByFk(double[] source, double fk)
        {
            // Relative to half the sample rate, fk 0.15 becomes w 0.3; fk is not range-checked on
            // this path.
            double w = 2.0 * fk;
            return DspFilters2.bwlp(source, this.order, w, true);
        }

        /// <summary>
        /// Reads until Read reaches the first EndElement. Order or order is parsed as int and
        /// CutoffFrequency with invariant culture. Everything else, including Name, goes through
        /// ReadXMLElement, and a FormatException is passed to Utils.HandleException.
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
                            switch (reader.Name)
                            {
                                case "Order":
                                case "order":
                                    order = int.Parse(reader.ReadString());
                                    break;
                                case "CutoffFrequency":
                                    CutoffFrequency = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                default:
                                    ReadXMLElement(reader.Name, reader);
                                    break;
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
                    Utils.HandleException(ex, false);
                }
            }
        }

        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            // The base writes Name first. CutoffFrequency uses round-trip "R" form and invariant
            // culture, so ReadXml restores the exact double.
            base.WriteXml(writer);
            writer.WriteElementString("Order", order.ToString());
            writer.WriteElementString("CutoffFrequency", CutoffFrequency.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// base.Equals rejects null and a name mismatch before order and cutoff are compared.
        /// </summary>
        public bool Equals(LowPassButterworthFilter other)
        {
            if (!base.Equals(other))
            {
                return false;
            }
            return (
                order == other.order
                && CutoffFrequency == other.CutoffFrequency);
        }

        public override bool Equals(object other)
        {
            if (!(other is LowPassButterworthFilter))
            {
                return false;
            }
            return Equals((LowPassButterworthFilter)other); ;
        }

        public override int GetHashCode()
        {
            // Combines name and cutoff only; filters that are equal under Equals share both, so
            // equal objects still hash alike.
            int result = base.GetHashCode() + 13 * CutoffFrequency.GetHashCode();
            return result;
        }

        public override string ToString()
        {
            var result = new System.Text.StringBuilder();
            // fk= shows CutoffFrequency in Hz, e.g. "LowPassButterworthFilter(order=2, fk=30
            // [Hz])" for an unnamed filter.
            result.AppendFormat(CultureInfo.InvariantCulture, "{0}(order={1}, fk={2} [Hz])", Name, order, CutoffFrequency);
            return result.ToString();
        }
    }
}
