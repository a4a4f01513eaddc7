/*
 * A Dictionary that can round-trip through XmlSerializer by implementing IXmlSerializable itself.
 * WriteXml emits one item element per entry, each holding key and value children with the
 * XmlSerializer output for TKey and TValue, and ReadXml reads that same layout back with Add.
 * Static helpers copy any IDictionary into this type or render its entries as text. Equals
 * compares entry by entry, and ToString lists every pair.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WELRORA.UtilsManaged
{
    // http://www.codeproject.com/Articles/80144/Yet-Another-Serializable-Generic-Dictionary
    [Serializable]
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {

        #region IXmlSerializable Members
        public XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// The reader must be positioned on the wrapping element. It reads past that element,
        /// returns with nothing added if the element is empty, and otherwise consumes item elements
        /// until it reaches an EndElement node.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            bool wasEmpty = reader.IsEmptyElement;

            // Read moves past the wrapper, so IsEmptyElement has to be captured first; after this
            // call it describes the next node.
            reader.Read();

            if (wasEmpty)
            {
                return;
            }
            
            bool exitWhile = false;
            while (true)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.EndElement:
                        exitWhile = true;
                        break;
                    default:
                        reader.ReadStartElement("item");

                        reader.ReadStartElement("key");
                        TKey key = (TKey)keySerializer.Deserialize(reader);
                        reader.ReadEndElement();

                        reader.ReadStartElement("value");
                        TValue value = (TValue)valueSerializer.Deserialize(reader);
                        reader.ReadEndElement();

                        // Add throws ArgumentException on a repeated key, so XML that lists the
                        // same key twice fails instead of overwriting the earlier value.
                        this.Add(key, value);

                        reader.ReadEndElement();
                        // MoveToContent skips whitespace and comments, so the next NodeType check
                        // sees either the next item or the closing element.
                        reader.MoveToContent();
                        break;
                }
                if (exitWhile) {
                    break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            XmlSerializerNamespaces nameSpace = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the value serializer from
            // writing xsi and xsd declarations. The key serializer is not given this mapping.
            nameSpace.Add(string.Empty, string.Empty); //empty namespace

            foreach (TKey key in this.Keys)
            {
                // For an int-to-string entry 1 → "a", this writes
                // <item><key><int>1</int></key><value><string>a</string></value></item>.
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value, nameSpace);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
        #endregion

        // A bit tricky: create a new Serializable dictionary from the original dictionary
        public static SerializableDictionary<TKey, TValue> ToSerializableDictionary(IDictionary<TKey, TValue> org)
        {
            if (org == null) {
                throw new ArgumentNullException("org");
            }
            var dictionary = new SerializableDictionary<TKey, TValue>();
            foreach (var pair in org)
            {
                // Uses the indexer rather than Add, so copying never throws on a key that is
                // already present.
                dictionary[pair.Key] = pair.Value;
            }
            return dictionary;
        }

        /// <summary>
        /// Produces one line per entry in the form key -&gt; 'value'. Entries whose value is null
        /// are left out, and an empty dictionary yields an empty string.
        /// </summary>
        public static string Dictionary2a(IDictionary<TKey, TValue> dictionary) {
            if (dictionary == null) {
                throw new ArgumentNullException("dictionary");
            }
            var text = new StringBuilder();
            foreach (var pair in dictionary)
            {
                var val = pair.Value;
                if (val != null) {
                    text.AppendLine(string.Format("{0} -> '{1}'", pair.Key, val.ToString()));
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// Unlike the object overload, a null argument throws here instead of returning false. Two
        /// dictionaries are equal when they have the same count and every key of this one is found
        /// in the other with a value equal under object.Equals, so two null values compare equal.
        /// </summary>
        public bool Equals(SerializableDictionary<TKey, TValue> obj)
        {
            if (obj == null) {
                throw new ArgumentNullException("obj");
            }
            if (Count != obj.Count)
                return false;

            foreach (TKey key in this.Keys)
            {
                TValue otherValue;
                if (!obj.TryGetValue(key, out otherValue) || !Equals(this[key], otherValue))
                    return false;
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            var dictionary = obj as SerializableDictionary<TKey, TValue>;
            if (dictionary == null)
            {
                return false;
            }
            return Equals(dictionary);
        }

        public override int GetHashCode() {
            // Warning: If this method is called on a mutable object
            // such as the dictionary, or on an object that
            // returns an object from its Key Collection as it's GetHashCode
            // you will experience problems using it.
            return base.GetHashCode();
        }

        /// <summary>
        /// Unlike Dictionary2a, this includes entries with null values, which format as an empty
        /// string after the colon.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            foreach (var pair in this)
            {
                builder.AppendLine(string.Format(" {0}: {1}", pair.Key, pair.Value));
            }
            return builder.ToString();
        }
    }
}
