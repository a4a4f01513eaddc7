/*
 * Wraps a list of shapes for XML round-tripping through a string, as used for image metadata. The
 * constructor keeps only types marked [Serializable], and both directions use a serializer that
 * knows Ellipse, Line and Rectangle as derived Shape types.
 */
namespace ImageMeasurementTool.Shapes
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    
    [Serializable]
    public class SerializableShapeList
    {
        public List<Shape> Shapes { get; set; }

        public SerializableShapeList() { }

        public SerializableShapeList(IEnumerable<Shape> shapes)
        {
            Shapes = shapes.Where(s => s.GetType().IsSerializable).ToList();
        }

        public string Serialize()
        {
            var serializer = GetSerializer();

            var settings = new XmlWriterSettings { Indent = false };
            using ( var stringWriter = new StringWriter() )
            {
                using ( var writer = XmlWriter.Create(stringWriter, settings) )
                {
                    serializer.Serialize(writer, this);
                }
                return stringWriter.ToString();
            }
        }

        public static SerializableShapeList Deserialize(string xml)
        {
            var serializer = GetSerializer();

            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            // The XML from Serialize declares utf-16 because it was written to a StringWriter, so
            // the string is re-encoded as UTF-16 bytes for the reader; a DTD in the input makes
            // the reader throw instead of processing it.
            using ( var stream = new MemoryStream(Encoding.Unicode.GetBytes(xml)) )
            using ( var reader = XmlReader.Create(stream, readerSettings) )
            {
                // Returns null if the root deserializes to some other type.
                return serializer.Deserialize(reader) as SerializableShapeList;
            }
        }

        private static XmlSerializer GetSerializer()
        {
            return new XmlSerializer(
                typeof(SerializableShapeList), new[]
                {
                    typeof(Ellipse),
                    typeof(Line),
                    typeof(Rectangle)
                }
            );
        }
    }
}
