/*
 * Pass-through filter whose Apply and ApplyByFk return the very array passed in, not a copy, so
 * later changes to either show in both. Its only state is Name, which also decides equality,
 * hashing and, through the inherited WriteXml, the XML output.
 */
using System;
using System.Xml;
using System.Text;

namespace WELRORA.Dsp
{
    /// <summary>
    /// NoFilter
    /// </summary>
    [Serializable()]
    public class NoFilter : BaseDigitalFilter, ICloneable
    {
        public NoFilter()
        {
        }

        /// <summary>
        /// Only the name is copied, by the base constructor.
        /// </summary>
        private NoFilter(NoFilter source)
            : base(source)
        {
        }

        public override double[] Apply(double[] source, double sampleFrequency)
        {
            return source;
        }

        public override double[] ApplyByFk(double[] source, double fk)
        {
            return source;
        }

        public override object Clone()
        {
            return new NoFilter(this);
        }

        public bool Equals(NoFilter other)
        {
            if (!base.Equals(other))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// With no settings of its own, every element goes to ReadXMLElement, so only Name is
        /// taken. Reading stops at the first EndElement that Read reaches, and a FormatException is
        /// passed to Utils.HandleException.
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

        public override bool Equals(object other)
        {
            if (!(other is NoFilter))
            {
                return false;
            }
            return Equals((NoFilter)other); ;
        }

        public override int GetHashCode()
        {
            // Only the name hash, matching name-only equality.
            int result = base.GetHashCode();
            return result;
        }

        public override string ToString()
        {
            var result = new StringBuilder();
            // Returns the Name, which defaults to "NoFilter" when none was set.
            result.Append(base.ToString());
            return result.ToString();
        }
    }
}
