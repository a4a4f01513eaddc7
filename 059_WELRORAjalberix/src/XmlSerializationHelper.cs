/*
 * This helper writes and reads a list of objects of differing concrete types as XML. WriteXml
 * wraps the list in one element. Each instance becomes a child element carrying a "type" attribute
 * with its runtime type's full name, followed by the instance's own WriteXml output.
 * ReadAllInstances finds those children, and ReadInstance resolves the type, constructs it through
 * ConstructObject and lets it read itself. Every concrete type therefore needs to implement
 * IXmlSerializable. An entry that fails to load is traced and skipped, and the rest of the list is
 * still read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;


namespace WELRORA.jalberix
{



    /// <summary>
    /// Helps to serialize instances of a class that implements "IXmlSerializable"
    /// 
    /// The concrete types of T may be different anyway (as long as they share 
    /// the XML tag <see cref="elementNameSingleInstance"/>)
    /// </summary>
    /// <typeparam name="T">Usually an "interface" type that other types implement</typeparam>
    class XmlSerializationHelper<T>
    {
        private readonly string elementNameMultipleInstances;
        private readonly string elementNameSingleInstance;

        public XmlSerializationHelper(string elementNameMultipleInstances, string elementNameSingleInstance)
        {
            this.elementNameMultipleInstances = elementNameMultipleInstances;
            this.elementNameSingleInstance = elementNameSingleInstance;
        }

        /// <summary>
        /// Reads the type name, constructs an instance of that type
        /// and calls its "ReadXml"
        /// </summary>
        public static T ReadInstance(XmlReader reader)
        {
            string typeName = WELRORA.UtilsManaged.XmlUtils.ReadTypeName(reader);
            // The full name is written without an assembly, and Type.GetType resolves such a name
            // only in the calling assembly or the core library; otherwise it returns null.
            Type type = Type.GetType(typeName);
            object obj = WELRORA.UtilsManaged.Utils.ConstructObject(type);
            // A type that does not implement IXmlSerializable makes this cast throw;
            // ReadAllInstances catches that and skips the entry.
            IXmlSerializable iXmlSerializable = (IXmlSerializable)obj;
            iXmlSerializable.ReadXml(reader);
            return (T)obj;
        }

        /// <summary>
        /// Reads instances until having read "</XmlTagAll>" ("elementNameMultipleInstances")
        /// </summary>
        public List<T> ReadAllInstances(XmlReader reader)
        {
            var r = new List<T>();

            // Reading stops at the wrapper's end tag; if input ends first, whatever has been read
            // so far is returned.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == elementNameSingleInstance)
                        {
                            try
                            {
                                T instance = XmlSerializationHelper<T>.ReadInstance(reader);
                                r.Add(instance);
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(ex));
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == elementNameMultipleInstances)
                        {
                            return r;
                        }
                        break;
                }
            }
            return r;
        }
        public void WriteXml(XmlWriter writer, List<T> listOfInstances)
        {
            writer.WriteStartElement(elementNameMultipleInstances);
            {
                // A null list still produces an empty wrapper element, which reads back as an
                // empty list.
                if (listOfInstances != null)
                    foreach (T instance in listOfInstances)
                    {
                        IXmlSerializable serializableCustomerPage = (IXmlSerializable)instance;
                        writer.WriteStartElement(elementNameSingleInstance);
                        // The runtime type is recorded, not T, so ReadInstance can rebuild each
                        // subclass.
                        writer.WriteAttributeString("type", serializableCustomerPage.GetType().FullName);
                        serializableCustomerPage.WriteXml(writer);
                        writer.WriteEndElement();
                    }
            }
            writer.WriteEndElement();
        }
    }
}
