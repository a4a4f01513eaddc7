using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Xceed.Wpf.DataGrid.Settings;

namespace WELRORA.XceedDatagridExtensions
{
    /// <summary>
    /// What is stored of a grid for a query or a method form: its layout (settingsrepository) and the values
    /// each column's auto-filter lets through (filterkeys). Filter values keep their type in the XML, so they
    /// come back as the same int, double, bool, ... that was stored.
    /// </summary>
    public class DataGridFilterSettings : IXmlSerializable
    {
        public SettingsRepository settingsrepository = new SettingsRepository();

        /// <summary>Column name with its filter values; null when no column is filtered.</summary>
        public List<KeyValuePair<string, IList>> filterkeys;

        XmlSchema IXmlSerializable.GetSchema() => null;

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("SettingsRepository");
            settingsrepository?.WriteXml(writer);
            writer.WriteEndElement();
            if (filterkeys == null)
                return;
            writer.WriteStartElement("FilterKeys");
            foreach (KeyValuePair<string, IList> filter in filterkeys)
            {
                writer.WriteStartElement("Filter");
                writer.WriteAttributeString("Key", filter.Key);
                foreach (object value in filter.Value ?? new object[0])
                {
                    if (value == null)
                        continue;
                    writer.WriteStartElement("Value");
                    writer.WriteAttributeString("type", value.GetType().FullName);
                    writer.WriteString(Convert.ToString(value, CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>Reads the element the reader stands on (or the first element it meets), whatever its name.</summary>
        public void ReadXml(XmlReader reader)
        {
            settingsrepository = new SettingsRepository();
            filterkeys = null;
            reader.MoveToContent();
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            int depth = reader.Depth;
            reader.Read();
            List<object> values = null;
            while (!reader.EOF && reader.Depth > depth)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }
                switch (reader.LocalName)
                {
                    case "SettingsRepository":
                        settingsrepository.ReadXml(reader);
                        continue;
                    case "FilterKeys":
                        filterkeys = new List<KeyValuePair<string, IList>>();
                        break;
                    case "Filter":
                        values = new List<object>();
                        filterkeys?.Add(new KeyValuePair<string, IList>(reader.GetAttribute("Key"), values));
                        break;
                    case "Value":
                        Type type = Type.GetType(reader.GetAttribute("type") ?? "");
                        if (type == null || !(type.IsPrimitive || type == typeof(decimal) || type == typeof(DateTime)))
                            type = typeof(string);
                        string text = reader.ReadElementContentAsString();
                        values?.Add(Convert.ChangeType(text, type, CultureInfo.InvariantCulture));
                        continue;
                }
                reader.Read();
            }
            if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                reader.Read();
        }
    }
}
