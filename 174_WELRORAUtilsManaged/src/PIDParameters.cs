using System;
using System.Globalization;
using System.Xml;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Gains of a PID control loop and the error threshold above which the loop reports an error.
    /// Stored as XML elements pGain, iGain, dGain and errorThreshold.
    /// </summary>
    public class PIDParameters : IEquatable<PIDParameters>
    {
        public double pGain { get; set; }
        public double iGain { get; set; }
        public double dGain { get; set; }
        public double errorThreshold { get; set; }

        public PIDParameters()
        {
        }

        public PIDParameters(PIDParameters other)
        {
            Copy(other);
        }

        public void Copy(PIDParameters other)
        {
            pGain = other.pGain;
            iGain = other.iGain;
            dGain = other.dGain;
            errorThreshold = other.errorThreshold;
        }

        public static PIDParameters FromXml(XmlReader reader)
        {
            var pid = new PIDParameters();
            pid.ReadXml(reader);
            return pid;
        }

        /// <summary>
        /// Reads the child elements of the element the reader stands on and consumes its end tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement();
            while (reader.NodeType != XmlNodeType.EndElement && !reader.EOF)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }
                string name = reader.Name;
                double value = double.Parse(reader.ReadElementContentAsString(), CultureInfo.InvariantCulture);
                switch (name)
                {
                    case nameof(pGain): pGain = value; break;
                    case nameof(iGain): iGain = value; break;
                    case nameof(dGain): dGain = value; break;
                    case nameof(errorThreshold): errorThreshold = value; break;
                }
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes the values as child elements of the element the caller opened.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString(nameof(pGain), pGain.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(iGain), iGain.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(dGain), dGain.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(errorThreshold), errorThreshold.ToString("R", CultureInfo.InvariantCulture));
        }

        public bool Equals(PIDParameters other) =>
            other != null && pGain == other.pGain && iGain == other.iGain && dGain == other.dGain && errorThreshold == other.errorThreshold;

        public override bool Equals(object obj) => Equals(obj as PIDParameters);

        public override int GetHashCode() =>
            pGain.GetHashCode() ^ iGain.GetHashCode() ^ dGain.GetHashCode() ^ errorThreshold.GetHashCode();
    }
}
