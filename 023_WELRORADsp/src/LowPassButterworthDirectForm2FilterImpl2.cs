/*
 * Butterworth low-pass applied in one forward pass. ApplyByFk designs coefficients from order and
 * w = 2 * fk and runs DspFilters2.df2 over the input. Apply converts the cutoff from Hz. The
 * settings are order and cutoff, and XML, equality, hash and cloning follow the same pattern as
 * the other filters.
 */
using WELRORA.UtilsManaged;
using System;
using System.Xml;
using System.Globalization;
using System.Text;
using System.ComponentModel;

namespace WELRORA.Dsp
{
    /// <summary>
    /// Summary description for LowPassButterworth.
    /// </summary>
    [Serializable()]
    public class LowPassButterworthDirectForm2FilterImpl2 : BaseDigitalFilter, ICloneable
    {
        /// <summary>
        /// Passed straight to the coefficient design; unlike the FiltFilt variant, order 0 gets no
        /// shortcut.
        /// </summary>
        public int order { get; set; }

        [Description("Cutoff frequency in Hz. Must be less then half the sampling frequency")]
        [System.Xml.Serialization.XmlElement("fkHz")]
        public double CutoffFrequency { get; set; }

        public LowPassButterworthDirectForm2FilterImpl2()
        {
        }

        /// <summary>
        /// Copies order and cutoff; the name is copied by the base constructor.
        /// </summary>
        private LowPassButterworthDirectForm2FilterImpl2(LowPassButterworthDirectForm2FilterImpl2 source) : base(source)
        {
            order = source.order;
            CutoffFrequency = source.CutoffFrequency;
        }

        public override object Clone()
        {
            return new LowPassButterworthDirectForm2FilterImpl2(this);
        }

        public override double[] Apply(double[] x, double sampleFrequency)
        {
            // fk is cutoff over sample rate: 25 Hz at 100 Hz gives 0.25, and anything above 0.5
            // throws.
            double fk = CutoffFrequency / sampleFrequency;
            if (fk > 0.5)
            {
                throw new CutoffFrequencyTooLargeException(string.Format("sample frequency ({0} [Hz]) should be > 2 * cutoff frequency ({1} [Hz])", sampleFrequency, CutoffFrequency));
            }

            return ApplyByFk(x, fk);
        }

        public override double[] ApplyByFk(double[] x, double fk)
        {
            // w is the cutoff relative to half the sample rate, so fk 0.25 gives w 0.5.
            double w = 2.0 * fk;

            double[] d2a, d2b;
            // The outputs come back as d2b then d2a, while df2 takes them as (d2a, d2b).
            DspFilters2.GetButterworthFilterCoefficients(order, w, true,
              out d2b, out d2a);

            return DspFilters2.df2(x, d2a, d2b);
        }

        /// <summary>
        /// base.Equals rejects null and compares names.
        /// </summary>
        public bool Equals(LowPassButterworthDirectForm2FilterImpl2 other)
        {
            if (!base.Equals(other))
            {
                return false;
            }
            return (
                order == other.order
                && CutoffFrequency == other.CutoffFrequency);
        }

        /// <summary>
        /// The loop ends on the first EndElement that Read reaches. Order or order is parsed as int
        /// and CutoffFrequency with invariant culture. The rest go to ReadXMLElement, and a
        /// FormatException is handed to Utils.HandleException.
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
            // Writes Name first, then Order and CutoffFrequency in round-trip "R" form with
            // invariant culture, to match ReadXml's parse.
            base.WriteXml(writer);
            writer.WriteElementString("Order", order.ToString());
            writer.WriteElementString("CutoffFrequency", CutoffFrequency.ToString("R", CultureInfo.InvariantCulture));
        }

        public override bool Equals(object other)
        {
            if (!(other is LowPassButterworthDirectForm2FilterImpl2))
            {
                return false;
            }
            return Equals((LowPassButterworthDirectForm2FilterImpl2)other); ;
        }

        public override int GetHashCode()
        {
            // Combines name, order and cutoff, the three values Equals compares.
            int result = base.GetHashCode() + 13 * order.GetHashCode() + 47 * CutoffFrequency.GetHashCode();
            return result;
        }

        public override string ToString()
        {
            var result = new StringBuilder();
            // fk= shows CutoffFrequency in Hz.
            result.AppendFormat(CultureInfo.InvariantCulture, "{0}(order={1}, fk={2} [Hz])", Name, order, CutoffFrequency);
            return result.ToString();
        }
    }
}
