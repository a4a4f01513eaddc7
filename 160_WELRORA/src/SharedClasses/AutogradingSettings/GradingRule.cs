/*
 * A single grading rule: a result code index plus text rows keyed by their position from 0.
 * ReadXml replaces the row dictionary and numbers the rows in document order. WriteXml writes the
 * index and then each row value. WriteXml needs GradingRulesDictionary to be set, and it stays
 * null on a new instance until ReadXml runs or a caller sets it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses.AutogradingSettings
{
    public class GradingRule : IXmlSerializable
    {
        public int ResulcodeIndex { get; set; }
        public Dictionary<int, string> GradingRulesDictionary { get; set; }

        #region IXmlSerializable
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            GradingRulesDictionary = new Dictionary<int, string>();
            int i = 0;
            // ReadElementContentAsInt and ReadElementContentAsString already advance the reader,
            // so the positioned flag skips the extra Read that would step over the next sibling.
            bool positioned = false;
            while (positioned || reader.Read())
            {
                positioned = false;
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement)
                        {
                            string elementName = reader.Name;
                            switch (elementName)
                            {
                                case "ResulcodeIndex": ResulcodeIndex = reader.ReadElementContentAsInt(); positioned = true; break;
                                // The counter i only grows on rows, so three GradingRuleRow
                                // elements get keys 0, 1 and 2 whatever other elements lie between
                                // them.
                                case "GradingRuleRow": GradingRulesDictionary.Add(i, reader.ReadElementContentAsString()); i++; positioned = true; break;
                                default: XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true); break;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // The first end tag met belongs to the wrapper, and the reader is left on
                        // it for the caller.
                        return;
                }
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("ResulcodeIndex", ResulcodeIndex.ToString());

            // Only the values are written. On reading back, the keys are renumbered from 0 in the
            // order the rows appear.
            foreach (string s in GradingRulesDictionary.Values.ToArray())
            {
                writer.WriteElementString("GradingRuleRow", s);
            }
        }
        #endregion
    }
}
