/*
 * Adds nine raw encoder values to the base force graph sample, a count and a sine and cosine
 * reading for each of X, Y and Z, and carries them as XML attributes on the same element the base
 * class uses. ReadXml and WriteXml each call the base class first and then handle these
 * attributes. An attribute that is absent reads as 0, so a file written without raw position data
 * loads with all nine values zero. Invariant culture keeps the numbers free of locale separators
 * in both directions.
 */
using System.Globalization;
using System.Xml;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A sample that also holds the raw position encoder channels of the X, Y and Z axes (count
    /// and the sine and cosine signals), recorded when the tester sends raw position samples.
    /// </summary>
    public class ForceGraphDataExtended : ForceGraphData
    {
        /// <summary>
        /// Counts are int, but the sine and cosine values are short: a stored value outside
        /// -32768..32767 makes short.Parse throw OverflowException when the file is read.
        /// </summary>
        public int XPosCount { get; set; }
        public short XPosSin { get; set; }
        public short XPosCos { get; set; }
        public int YPosCount { get; set; }
        public short YPosSin { get; set; }
        public short YPosCos { get; set; }
        public int ZPosCount { get; set; }
        public short ZPosSin { get; set; }
        public short ZPosCos { get; set; }

        public override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);
            // GetAttribute returns null for a missing attribute, and the ?? turns that into "0".
            // An attribute that is present but not a number still throws FormatException.
            XPosCount = int.Parse(reader.GetAttribute("XPosCount") ?? "0", CultureInfo.InvariantCulture);
            XPosSin = short.Parse(reader.GetAttribute("XPosSin") ?? "0", CultureInfo.InvariantCulture);
            XPosCos = short.Parse(reader.GetAttribute("XPosCos") ?? "0", CultureInfo.InvariantCulture);
            YPosCount = int.Parse(reader.GetAttribute("YPosCount") ?? "0", CultureInfo.InvariantCulture);
            YPosSin = short.Parse(reader.GetAttribute("YPosSin") ?? "0", CultureInfo.InvariantCulture);
            YPosCos = short.Parse(reader.GetAttribute("YPosCos") ?? "0", CultureInfo.InvariantCulture);
            ZPosCount = int.Parse(reader.GetAttribute("ZPosCount") ?? "0", CultureInfo.InvariantCulture);
            ZPosSin = short.Parse(reader.GetAttribute("ZPosSin") ?? "0", CultureInfo.InvariantCulture);
            ZPosCos = short.Parse(reader.GetAttribute("ZPosCos") ?? "0", CultureInfo.InvariantCulture);
        }

        public override void WriteXml(XmlWriter writer)
        {
            // The base attributes are written first, then these nine in X, Y, Z order. ReadXml
            // finds them by name, so their order does not affect reading.
            base.WriteXml(writer);
            writer.WriteAttributeString("XPosCount", XPosCount.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("XPosSin", XPosSin.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("XPosCos", XPosCos.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("YPosCount", YPosCount.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("YPosSin", YPosSin.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("YPosCos", YPosCos.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ZPosCount", ZPosCount.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ZPosSin", ZPosSin.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ZPosCos", ZPosCos.ToString(CultureInfo.InvariantCulture));
        }
    }
}
