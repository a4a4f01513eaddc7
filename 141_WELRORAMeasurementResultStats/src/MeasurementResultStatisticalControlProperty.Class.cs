/*
 * Describes one statistically controlled property: its names, test result type, SPC parameters,
 * control limit type and the chart series shown for it. It writes itself to XML and reads itself
 * back by hand. WriteXml writes the simple fields, then the optional SPCParameters and series
 * list, and hands each nested object the writer. ReadXml walks the elements in document order and
 * creates the list when its wrapper element appears. It passes the reader to each ChartSeriesData
 * and to SPCParameters, so they read their own parts. It stops at the closing
 * MeasurementResultStatisticalControlProperty element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using WELRORA.Statistics;
using WELRORA.CondorSigma;

namespace WELRORA.MeasurementResultStats
{
    public class MeasurementResultStatisticalControlProperty: IXmlSerializable
    {
        public string PropertyName { get; set; }

        public string ScreenName { get; set; }

        public List<ChartSeriesData> ListChartSeriesData { get; set; }

        public TestResultType TestResultType { get; set; }

        public SPCParameters SPCParameters { get; set; }

        public ENControlLimitTypes PropertyStatisticsType { get; set; }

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
                            case "PropertyName":
                                PropertyName = reader.ReadString();
                                break;
                            case "ScreenName":
                                ScreenName = reader.ReadString();
                                break;
                            case "TestResultType":
                                TestResultType type;
                                // With TryParse, unknown text is ignored, and the property keeps
                                // its previous value, which is the enum default on a new instance.
                                if (Enum.TryParse<TestResultType>(reader.ReadString(), out type))
                                    TestResultType = type;
                                break;
                            case "ListChartSeriesData":
                                // The list exists only once its wrapper element has been read, so
                                // ChartSeriesData items must come after it, as WriteXml writes
                                // them.
                                ListChartSeriesData = new List<ChartSeriesData>();
                                break;
                            case "ChartSeriesData":
                                ChartSeriesData chartSeriesData = new ChartSeriesData();
                                // The series object reads up to its own closing tag. Its ChartName
                                // and other child elements are therefore never seen by this loop.
                                chartSeriesData.ReadXml(reader);
                                ListChartSeriesData.Add(chartSeriesData);
                                break;
                            case "SPCParameters":
                                SPCParameters = new SPCParameters();
                                // Unlike a series, SPCParameters sits inside a wrapper element
                                // that this class writes, and its ReadXml gets the reader
                                // positioned on that wrapper.
                                SPCParameters.ReadXml(reader);                                                                                                
                                break;
                            case "PropertyStatisticsType":
                                // Enum.Parse throws ArgumentException on an unknown name, unlike
                                // the TryParse used for TestResultType.
                                PropertyStatisticsType = (ENControlLimitTypes)Enum.Parse(typeof(ENControlLimitTypes), reader.ReadString());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "MeasurementResultStatisticalControlProperty")
                            return;
                        break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(GetType().Name);

            writer.WriteElementString("PropertyName", this.PropertyName);
            writer.WriteElementString("ScreenName", this.ScreenName);
            writer.WriteElementString("TestResultType", this.TestResultType.ToString());

            // A null SPCParameters or list is simply left out. On reading, the property then stays
            // as it was, which is null on a new instance.
            if (SPCParameters != null)
            {
                writer.WriteStartElement("SPCParameters");
                SPCParameters.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (ListChartSeriesData != null)
            {
                writer.WriteStartElement("ListChartSeriesData");
                
                // Each series writes its own ChartSeriesData element, which ReadXml later finds
                // inside the wrapper.
                foreach (ChartSeriesData cSD in ListChartSeriesData)
                    cSD.WriteXml(writer);
                
                writer.WriteEndElement();
            }
                

            // This element is always written, whatever the nested parts contain. ReadXml matches
            // elements by name, so their order does not matter except for the list items.
            writer.WriteElementString("PropertyStatisticsType", PropertyStatisticsType.ToString());
             
            writer.WriteEndElement();
        }

        #endregion
    }
}
