using System;
using System.Globalization;
using System.Xml;

namespace WELRORA.Calibration
{
    /// <summary>
    /// Text forms and element walking shared by the XML of the calibration data: numbers and times
    /// are written culture-invariant; elements a reader does not know are skipped and elements a
    /// file lacks keep their defaults, so files of older and newer versions can be read.
    /// </summary>
    internal static class CalibrationXml
    {
        public static string ToText(double value) => value.ToString("R", CultureInfo.InvariantCulture);

        public static string ToText(DateTime value) => value.ToString("o", CultureInfo.InvariantCulture);

        public static double ToDouble(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        public static DateTime ToDateTime(string text) => DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

        /// <summary>
        /// Reads the child elements from the reader's position up to the end tag of their parent,
        /// which is left unread. readElement reads the element it knows and returns true.
        /// </summary>
        public static void ReadContent(XmlReader reader, Func<XmlReader, bool> readElement)
        {
            reader.MoveToContent();
            while (!reader.EOF && reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.NodeType != XmlNodeType.Element)
                    reader.Read();
                else if (!readElement(reader))
                    reader.Skip();
            }
        }

        /// <summary>
        /// Reads the element the reader is on, with its children, and moves past it.
        /// </summary>
        public static void ReadChildren(XmlReader reader, Func<XmlReader, bool> readElement)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.ReadStartElement();
            ReadContent(reader, readElement);
            reader.ReadEndElement();
        }
    }
}
