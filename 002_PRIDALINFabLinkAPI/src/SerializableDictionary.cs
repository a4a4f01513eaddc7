/*
 * Lets the XmlSerializer store a Dictionary by implementing IXmlSerializable. WriteXml emits one
 * item element per entry, with the key and the value each serialized by an XmlSerializer for its
 * type, and ReadXml walks the same layout back into the dictionary. Both methods build fresh
 * serializers on each call.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PRIDALIN.FabLink.API
{
    /// <summary>
    /// A dictionary the XmlSerializer can store (the persistent storage keeps objects as XML):
    /// &lt;item&gt;&lt;key&gt;…&lt;/key&gt;&lt;value&gt;…&lt;/value&gt;&lt;/item&gt; for each entry.
    /// </summary>
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));
            // IsEmptyElement must be read before Read moves past the start tag; an empty element
            // such as <RecipeParameters /> then leaves the dictionary unchanged.
            bool isEmpty = reader.IsEmptyElement;
            reader.Read();
            if (isEmpty)
            {
                return;
            }
            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                var key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                var value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadEndElement();
                // The indexer is used, so a key that occurs twice keeps its last value instead of
                // throwing as Add would.
                this[key] = value;
                reader.MoveToContent();
            }
            // Consumes the end tag of the enclosing element, which WriteXml leaves to the
            // serializer that calls it.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));
            foreach (var pair in this)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, pair.Key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                valueSerializer.Serialize(writer, pair.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
