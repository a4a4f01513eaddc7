/*
 * Moving-average filter that delegates to DspFilters.ApplyMovingAverageFilter with filterSize and
 * lookAheadFactor; the sample rate and fk arguments are ignored. Both settings travel through XML
 * and take part in cloning, equality and hashing.
 */
using System;
using System.Xml;
using System.Text;
using System.Globalization;

namespace WELRORA.Dsp
{
    /// <summary>
    /// MovingAverageFilter
    /// </summary>
    [Serializable()]
    public class MovingAverageFilter : BaseDigitalFilter, ICloneable
    {
        /// <summary>
        /// Window length in samples; a value of 1 or less returns the input array unchanged.
        /// </summary>
        public int filterSize { get; set; }

        /// <summary>
        /// Where the window sits relative to each output: 0 is trailing, 1 leading, and 0.5 about
        /// centred; values outside [0, 1] act like the nearer end. With size 4 and factor 0.5,
        /// output i averages samples i - 1 to i + 2.
        /// </summary>
        public double lookAheadFactor { get; set; }

        public MovingAverageFilter()
        {
        }

        /// <summary>
        /// Copies both settings; the name comes through the base constructor.
        /// </summary>
        private MovingAverageFilter(MovingAverageFilter source)
            : base(source)
        {
            filterSize = source.filterSize;
            lookAheadFactor = source.lookAheadFactor;
        }

        public override object Clone()
        {
            return new MovingAverageFilter(this);
        }

        /// <summary>
        /// sampleFrequency plays no part; the result depends only on the window settings.
        /// </summary>
        public override double[] Apply(double[] source, double sampleFrequency)
        {
            return DspFilters.ApplyMovingAverageFilter(source, filterSize, lookAheadFactor);
        }

        public override double[] ApplyByFk(double[] source, double fk)
        {
            return DspFilters.ApplyMovingAverageFilter(source, filterSize, lookAheadFactor);
        }

        public bool Equals(MovingAverageFilter other)
        {
            if (!base.Equals(other))
            {
                return false;
            }
            return (
                filterSize == other.filterSize
                && lookAheadFactor == other.lookAheadFactor);
        }

        /// <summary>
        /// Accepts both capitalizations of each setting, and reading stops at the first EndElement
        /// that Read reaches. Name and unknown elements go to ReadXMLElement, and a FormatException
        /// is passed to Utils.HandleException.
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
                                case "FilterSize":
                                case "filterSize":
                                    filterSize = int.Parse(reader.ReadString());
                                    break;
                                case "LookAheadFactor":
                                case "lookAheadFactor":
                                    lookAheadFactor = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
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
                    WELRORA.UtilsManaged.Utils.HandleException(ex, false);
                }
            }
        }

        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            base.WriteXml(writer);
            writer.WriteElementString("FilterSize", filterSize.ToString());
            // Round-trip "R" form with invariant culture, so ReadXml's parse recovers the same
            // double.
            writer.WriteElementString("LookAheadFactor", lookAheadFactor.ToString("R", CultureInfo.InvariantCulture));
        }

        public override bool Equals(object other)
        {
            if (!(other is MovingAverageFilter))
            {
                return false;
            }
            return Equals((MovingAverageFilter)other); ;
        }

        public override int GetHashCode()
        {
            // Combines name, window size and look-ahead, the values Equals compares.
            int result = base.GetHashCode() + 13 * filterSize.GetHashCode() + 47 * lookAheadFactor.GetHashCode();
            return result;
        }

        public override string ToString()
        {
            var result = new StringBuilder();
            // lookAheadFactor is not shown; "MovingAverageFilter(filterSize=5)" is typical for an
            // unnamed filter.
            result.AppendFormat("{0}(filterSize={1})", Name, filterSize);
            return result.ToString();
        }
    }
}
