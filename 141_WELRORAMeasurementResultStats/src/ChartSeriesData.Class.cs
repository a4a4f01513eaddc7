/*
 * Holds one chart series' name, the name of its chart and a visibility flag, and converts them to
 * and from XML by hand. WriteXml puts the three values as child elements inside one element.
 * ReadXml scans forward, matching those child names, until the closing ChartSeriesData element.
 * The element names in both methods must stay the same.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WELRORA.MeasurementResultStats
{
    public class ChartSeriesData: IXmlSerializable
    {
        public string ChartName { get; set; }

        public string ChartSeriesName { get; set; }

        public bool ChartSeriesIsVisible { get; set; }

        #region IXmlSerializable Implementation

        public XmlSchema GetSchema() { return null; }

        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "ChartName":
                                ChartName = reader.ReadString();
                                break;
                            case "ChartSeriesName":
                                ChartSeriesName = reader.ReadString();
                                break;
                            case "ChartSeriesIsVisible":
                                // bool.Parse accepts only "True" or "False" (in any case) and
                                // throws FormatException on anything else; WriteXml writes
                                // bool.ToString(), which gives one of those two.
                                ChartSeriesIsVisible = bool.Parse(reader.ReadString());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Returning on the closing tag lets a caller that handed over its reader
                        // carry on from just after this element.
                        if (reader.Name == "ChartSeriesData")
                            return;
                        break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // For this class the runtime type name is "ChartSeriesData", the same name ReadXml
            // waits for as its end.
            writer.WriteStartElement(GetType().Name);

            writer.WriteElementString("ChartName", this.ChartName);
            writer.WriteElementString("ChartSeriesName", this.ChartSeriesName);
            writer.WriteElementString("ChartSeriesIsVisible", ChartSeriesIsVisible.ToString());

            writer.WriteEndElement();
        }

        #endregion
    }
}
