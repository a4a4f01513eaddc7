/*
 * XML helpers in two groups: XmlSerializer-based calls for ordinary types (read from a string,
 * saved to a file), and calls for IXmlSerializable types that drive their own ReadXml and WriteXml
 * against byte arrays and files. The s-prefixed readers create a new T, while the others fill an
 * instance the caller supplies. The writers use Utils.MyXmlWriterSettings.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace WELRORA.UtilsManaged {
    public static class UtilsXmlSerializer {
        public static T CreateInstance<T>(string serializedType) where T : new() {
            var deserializer = new XmlSerializer(typeof(T));
            var doc = new XmlDocument();
            // The whole string is parsed into a DOM first, so malformed XML throws XmlException
            // before deserialization starts.
            doc.LoadXml(serializedType);
            using (var reader = new XmlNodeReader(doc)) {
                return (T)deserializer.Deserialize(reader);
            }
        }

        public static void SaveInstance<T>(T t, string fileName) where T : new() {
            var file = new FileInfo(fileName);
            // Creates the parent folder when the file does not yet exist. An existing file is
            // overwritten by the writer.
            if (!file.Exists) {
                file.Directory.Create();
            }

            var serializer = new XmlSerializer(typeof(T));
            using (var writer = new XmlTextWriter(fileName, Encoding.UTF8)) {
                serializer.Serialize(writer, t);
            }
        }

        public static T sFromByteArray<T>(byte[] bytes) where T : IXmlSerializable, new() {
            using (var ms = new MemoryStream(bytes)) {
                using (var xmlReader = XmlReader.Create(ms)) {
                    var t = new T();
                    // XmlReader.Create leaves the reader before the first node, so T's ReadXml has
                    // to position itself from that initial state.
                    t.ReadXml(xmlReader);
                    return t;
                }
            }
        }

        public static void FromByteArray<T>(T o, byte[] bytes) where T : IXmlSerializable {
            using (var ms = new MemoryStream(bytes)) {
                using (var xmlReader = XmlReader.Create(ms)) {
                    o.ReadXml(xmlReader);
                }
            }
        }

        public static byte[] ToBytesArray<T>(T o) where T : IXmlSerializable {
            using (var ms = new MemoryStream()) {
                using (var xmlWriter = XmlWriter.Create(ms, Utils.MyXmlWriterSettings))
                {
                    o.WriteXml(xmlWriter);
                }
                // ToArray is called after the XmlWriter's using block, so the writer has flushed
                // everything into the stream.
                return ms.ToArray();
            }
        }

        public static T sFromFile<T>(string path) where T : IXmlSerializable, new() {
            using (var xmlReader = XmlReader.Create(path)) {
                var t =new T();
                t.ReadXml(xmlReader);
                return t;
            }
        }

        public static void FromFile<T>(T o, string path) where T : IXmlSerializable {
            using (var xmlReader = XmlReader.Create(path)) {
                o.ReadXml(xmlReader);
            }
        }

        public static void ToFile<T>(T o, string path) where T : IXmlSerializable {
            using (var xmlWriter = XmlWriter.Create(path, Utils.MyXmlWriterSettings))
            {
                o.WriteXml(xmlWriter);
            }
            Trace.WriteLine("Wrote '" + path + "'");
        }

        /// <summary>
        /// Wraps WriteXml's output in one root element named elementName, for example around a
        /// SerializableDictionary's item elements. Unlike the other overload, this one writes no
        /// Trace line.
        /// </summary>
        public static void ToFile<T>(T o, string path, string elementName) where T : IXmlSerializable {
            using (var xmlWriter = XmlWriter.Create(path, Utils.MyXmlWriterSettings))
            {
                xmlWriter.WriteStartElement(elementName);
                o.WriteXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }
        }
    }
}
