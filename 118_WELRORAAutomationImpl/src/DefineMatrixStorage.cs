/*
 * Holds a pattern number, row and column counts and a list whose entries are either single
 * CheckedXYElement objects or groups of them, and converts all of it to and from XML. WriteXml
 * emits the counts, then a RandomizedList element in which each group becomes a
 * CheckedXYElementList wrapper and each single element is written directly. ReadXml walks the same
 * layout and rebuilds the nesting by tracking the group that is currently open. The outer element
 * takes the runtime type name, which for this class is the DefineMatrixStorage end tag that
 * ReadXml stops on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WELRORA.AutomationImpl
{
    public class DefineMatrixStorage : IXmlSerializable
    {
        public int PatternNr { get; set; }

        public int Rows { get; set; }

        public int Columns { get; set; }

        /// <summary>
        /// Mixed list: an entry is either a CheckedXYElement or a List&lt;CheckedXYElement&gt;, and
        /// WriteXml writes entries of only these two exact types. ReadXml sets it only when it
        /// meets a RandomizedList element.
        /// </summary>
        public List<object> RandomizedList { get; set; }

        public XmlSchema GetSchema()
        {
            // Returns null because the XML layout is defined only by ReadXml and WriteXml.
            return null;
        }

        /// <summary>
        /// Reads until the DefineMatrixStorage end tag and ignores unknown elements. A
        /// "CheckedXYElementList" or "CheckedXYElement" element that comes before
        /// "RandomizedList" finds RandomizedList null and throws.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Null means the top level; any other value is the group that new CheckedXYElement
            // entries go into.
            List<CheckedXYElement> currentGroup = null;
            while (reader.Read())
            {
                switch (reader.NodeType)  
                {  
                    case XmlNodeType.Element: // The node is an element.
                        switch (reader.Name)  
                        {  
                            case "PatternNr":
                                // ReadString returns the element's text, and Convert.ToInt32
                                // throws FormatException when it is not an integer, for example
                                // "3.5".
                                PatternNr = Convert.ToInt32(reader.ReadString());
                                break;  
                            case "Rows":
                                Rows = Convert.ToInt32(reader.ReadString());
                                break;  
                            case "Columns":
                                Columns = Convert.ToInt32(reader.ReadString());
                                break;
                            case "RandomizedList":
                                // A second RandomizedList element would replace the list and drop
                                // the entries read so far.
                                RandomizedList = new List<object>();
                                break;
                            case "CheckedXYElementList":
                                // Opens a new group. The CheckedXYElement entries that follow are
                                // added to this group until the group's end tag.
                                currentGroup = new List<CheckedXYElement>();
                                RandomizedList.Add(currentGroup as object);
                                break;
                            case "CheckedXYElement":
                                var element = new CheckedXYElement();
                                // The element's own ReadXml is given the shared reader and
                                // continues from this position.
                                element.ReadXml(reader);
                                // An element goes into the group that is currently open. If no
                                // group is open, the element goes into the
                                // top-level list as a single entry.
                                var currentList = currentGroup;
                                if (currentList == null)
                                {
                                    RandomizedList.Add(element);
                                }
                                else
                                {
                                    currentList.Add(element);
                                }
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement: //Gets if the node is an EndElement node.
                        if (reader.Name == "DefineMatrixStorage")
                        {
                            return;
                        }
                        if (reader.Name == "CheckedXYElementList")
                        {
                            // Closing the group sends later CheckedXYElement entries back to the
                            // top level, so a group holding A and B followed by a single C reads
                            // back as [[A, B], C].
                            currentGroup = null;
                        }
                        break;
                }  
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(GetType().Name);
            writer.WriteElementString("PatternNr", PatternNr.ToString());
            writer.WriteElementString("Rows", Rows.ToString());
            writer.WriteElementString("Columns", Columns.ToString());
            if (RandomizedList != null)
            {
                writer.WriteStartElement("RandomizedList");
                foreach (var listitem in RandomizedList)
                {
                    // This is an exact type match, so a subclass of CheckedXYElement is not
                    // written by this branch.
                    if (listitem.GetType() == typeof(CheckedXYElement))
                    {
                        var item = listitem as CheckedXYElement;
                        if (item != null)
                        {
                            item.WriteXml(writer);
                        }
                    } else if (listitem.GetType() == typeof(List<CheckedXYElement>))
                    {
                        var itemList = (List<CheckedXYElement>)listitem;
                        // An empty group is not written, so it is lost on a round trip: [[], A]
                        // reads back as [A].
                        if (itemList != null &&
                            itemList.Count > 0)
                        {
                            writer.WriteStartElement("CheckedXYElementList");
                            foreach (var item in itemList)
                            {
                                item.WriteXml(writer);
                            }
                            writer.WriteEndElement();
                        }
                    }
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
