/*
 * Butterworth low-pass run forward and backward over the signal. Apply turns the cutoff in Hz into
 * fk and checks it. ApplyByFk designs coefficients through
 * DspFilters2.GetButterworthFilterCoefficients and takes one of three paths, chosen by extrapolate
 * and averageStartValues. Order and cutoff travel through XML, while clone, equality and hash
 * cover all four settings.
 */
using WELRORA.UtilsManaged;
using System;
using System.Xml;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.ComponentModel;

namespace WELRORA.Dsp
{
    /// <summary>
    /// Summary description for LowPassButterworth.
    /// </summary>
    [Serializable()]
    public class LowPassButterworthDirectForm2FiltFilt : BaseDigitalFilter, ICloneable
    {
        /// <summary>
        /// Order 0 makes ApplyByFk return the input array unchanged.
        /// </summary>
        public int order { get; set; }

        [Description("Cutoff frequency in Hz. Must be less then half the sampling frequency")]
        [System.Xml.Serialization.XmlElement("fkHz")]
        public double CutoffFrequency { get; set; }

        [Description("Experimental! If true the sample values will be extended by extrapolation. Attempt to get a better approach of the orignal signal")]
        public bool extrapolate { get; set; }

        /// <summary>
        /// Only read when extrapolate is true.
        /// </summary>
        [Description("Experimental!")]
        public bool averageStartValues { get; set; }

        public LowPassButterworthDirectForm2FiltFilt()
        {
        }

        /// <summary>
        /// Copies all four settings; the base constructor copies the name.
        /// </summary>
        private LowPassButterworthDirectForm2FiltFilt(LowPassButterworthDirectForm2FiltFilt source) : base(source)
        {
            order = source.order;
            CutoffFrequency = source.CutoffFrequency;
            extrapolate = source.extrapolate;
            averageStartValues = source.averageStartValues;
        }

        /// <summary>
        /// There is no range check on fk here; Apply performs the fk &gt; 0.5 check before calling.
        /// </summary>
        public override double[] ApplyByFk(double[] x, double fk)
        {
            if (order == 0)
            {
                Trace.WriteLine("order = 0");
                return x;
            }

            // Cutoff relative to half the sample rate: 10 Hz at 100 Hz gives fk 0.1 and w 0.2.
            double w = 2.0 * fk;
            double[] d2a, d2b;
            DspFilters2.GetButterworthFilterCoefficients(order, w, true, out d2b, out d2a);
            if (extrapolate)
            {
                if (averageStartValues)
                {
                    // Extends the signal by extrapolate(x, order), filters it, reverses, filters
                    // again, reverses back, and strips the extension with the same order.
                    // df1_with_averaged_start_values takes (d2a, d2b), the reverse of the (d2b,
                    // d2a) order that GeneralFiltFilt expects.
                    var firstPass = DspFilters.swapOverwrite(DspFilters2.df1_with_averaged_start_values(DspFilters2.extrapolate(x, this.order), d2a, d2b));
                    var secondPass = DspFilters2.df1_with_averaged_start_values(firstPass, d2a, d2b);
                    return DspFilters2.removeExtrapolation(DspFilters.swapOverwrite(secondPass), this.order);
                }
                else
                {              
                    // Uses the same extension and removal around the two GeneralFiltFilt steps,
                    // with no swapOverwrite calls of its own; the second step takes the first
                    // step's output.
                    var firstPass = GeneralFiltFilt.ApplyFirstFilter(DspFilters2.extrapolate(x, this.order), d2b, d2a);
                    var secondPass = GeneralFiltFilt.ApplySecondFilter(firstPass, d2b, d2a);

                    return DspFilters2.removeExtrapolation(secondPass, this.order);
                }
            }
            else
            {
                // Without extrapolation the two GeneralFiltFilt steps run directly on x.
                var firstPass = GeneralFiltFilt.ApplyFirstFilter(x, d2b, d2a);
                return GeneralFiltFilt.ApplySecondFilter(firstPass, d2b, d2a);
            }
        }

        public override object Clone()
        {
            return new LowPassButterworthDirectForm2FiltFilt(this);
        }

        public override double[] Apply(double[] x,  double sampleFrequency)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Applying \'{0:F0}\' filter with sampleFrequency = {1} [Hz]", ToString(), sampleFrequency));
            // Example: a 60 Hz cutoff at 100 Hz gives fk 0.6 and throws; exactly 0.5 is still
            // accepted.
            double fk = CutoffFrequency / sampleFrequency;
            if (fk > 0.5)
            {
                throw new CutoffFrequencyTooLargeException(string.Format("sample frequency ({0} [Hz]) should be > 2 * cutoff frequency ({1} [Hz])", sampleFrequency, CutoffFrequency));
            }

            return ApplyByFk(x, fk);
        }

        /// <summary>
        /// base.Equals rejects null before the settings are compared, so other is non-null below.
        /// </summary>
        public bool Equals(LowPassButterworthDirectForm2FiltFilt other)
        {
            if (!base.Equals(other))
            {
                return false;
            }
            return (
                order == other.order
                && CutoffFrequency == other.CutoffFrequency
                && extrapolate == other.extrapolate
                && averageStartValues == other.averageStartValues);
        }

        /// <summary>
        /// Reads child elements until Read lands on the first EndElement. Order (in either case)
        /// and CutoffFrequency are parsed; Name and unknown tags go through ReadXMLElement. A
        /// FormatException goes to Utils.HandleException, and if that returns, reading continues.
        /// extrapolate and averageStartValues are neither read nor written in XML.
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
            // Writes Name first, then Order and CutoffFrequency. The round-trip "R" format with
            // invariant culture lets ReadXml's invariant parse recover the same double.
            base.WriteXml(writer);
            writer.WriteElementString("Order", order.ToString());
            writer.WriteElementString("CutoffFrequency", CutoffFrequency.ToString("R", CultureInfo.InvariantCulture));
        }

        public override bool Equals(object other)
        {
            if (!(other is LowPassButterworthDirectForm2FiltFilt))
            {
                return false;
            }
            return Equals((LowPassButterworthDirectForm2FiltFilt)other); ;
        }

        public override int GetHashCode()
        {
            // Weighted sum over the name hash and all four settings that Equals compares.
            return base.GetHashCode() + 13 * order.GetHashCode() + 47 * CutoffFrequency.GetHashCode() + 59 * extrapolate.GetHashCode() + 61 * averageStartValues.GetHashCode();
        }

        public override string ToString()
        {
            var result = new StringBuilder();
            // The value after fk= is CutoffFrequency in Hz, not the normalized fk.
            result.AppendFormat(CultureInfo.InvariantCulture, "{0}(order={1}, fk={2} [Hz])", Name, order, CutoffFrequency);
            return result.ToString();
        }
    }
}
