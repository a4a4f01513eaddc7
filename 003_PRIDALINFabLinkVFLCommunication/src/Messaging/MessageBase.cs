using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
    /// <summary>
    /// Base class for the message classes.
    /// </summary>
    /// <typeparam name="T">The type of the concrete message class.</typeparam>
    [ComVisible(false)]
    public abstract class MessageBase<T>
    {
        #region Save/Load Methods

        /// <summary>
        /// The xml serializer for the concrete message class.
        /// </summary>
        private static volatile XmlSerializer serializer;

        /// <summary>
        /// The xml serializer object for the concrete message class.
        /// </summary>
        [XmlIgnore]
        protected static XmlSerializer Serializer
        {
            get
            {
                // Two threads may both see null and each build a serializer. The last assignment
                // wins, and either one is usable.
                if (serializer == null)
                {
                    serializer = new XmlSerializer(typeof(T));
                }

                return serializer;
            }

            set => serializer = value;
        }

        /// <summary>
        /// Deserializes an xml-serialized string into an object of the concrete message class.
        /// </summary>
        /// <param name="xml">The serialized string</param>
        /// <returns>The deserialized object</returns>
        public static T Deserialize(string xml)
        {
            // A null serializer makes the deserialization fall back to the static Serializer for
            // T.
            return Deserialize((XmlSerializer) null, xml);
        }

        /// <summary>
        /// Deserializes an xml-serialized string to an object of the concrete message class.
        /// </summary>
        /// <param name="serializerInstance">The xml serializer instance of the class</param>
        /// <param name="xml">The serialized string</param>
        /// <returns>The deserialized object</returns>
        public static T Deserialize(XmlSerializer serializerInstance, string xml)
        {
            using (StringReader stringReader = new StringReader(xml))
            {
                return Deserialize(serializerInstance, GetXmlReader(stringReader));
            }
        }

        /// <summary>
        /// Serializes the current object to an xml-serialized string
        /// </summary>
        /// <returns>The xml-serialized string</returns>
        public virtual string Serialize()
        {
            return Serialize(Serializer);
        }

        /// <summary>
        /// Serializes the current object to an xml-serialized string with additional xml serializer instance
        /// </summary>
        /// <param name="serializerInstance">The xml serializer instance</param>
        /// <returns>The xml-serialized string</returns>
        public virtual string Serialize(XmlSerializer serializerInstance)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Serialize(serializerInstance, stream, this);
                // The stream is rewound because the writer leaves the position at the end of the
                // XML. The StreamReader detects the UTF-8 BOM written by Serialize.
                stream.Seek(0, SeekOrigin.Begin);

                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Returns the xml-serialized message as a string
        /// </summary>
        /// <returns>The xml-serialized message as a string</returns>
        public override string ToString()
        {
            return this.Serialize();
        }

        /// <summary>
        /// Checks whether a stream can be deserialized to an object of the concrete message class
        /// </summary>
        /// <param name="serializerInstance">The xml serializer instance</param>
        /// <param name="stream">The stream with the xml serialized message</param>
        /// <returns>If the stream could be deserialized to a message</returns>
        protected static bool CanDeserialize(XmlSerializer serializerInstance, Stream stream)
        {
            bool result = serializerInstance == null
                ? Serializer.CanDeserialize(GetXmlReader(stream))
                : serializerInstance.CanDeserialize(GetXmlReader(stream));
            // The position is reset so the same stream can be deserialized after this check. The
            // stream must therefore be seekable.
            stream.Position = 0;
            return result;
        }

        /// <summary>
        /// Deserializes a xml-serialized stream to an object of the concrete message class.
        /// </summary>
        /// <param name="serializerInstance">The xml serializer instance</param>
        /// <param name="xmlStream">The stream with the xml-serialized object</param>
        /// <returns>The deserialized object</returns>
        protected static T Deserialize(XmlSerializer serializerInstance, Stream xmlStream)
        {
            return Deserialize(serializerInstance, GetXmlReader(xmlStream));
        }

        protected static T Deserialize(XmlSerializer serializerInstance, XmlReader xmlReader)
        {
            return serializerInstance == null
                ? (T) Serializer.Deserialize(xmlReader)
                : (T) serializerInstance.Deserialize(xmlReader);
        }

        protected virtual void Serialize(XmlSerializer serializerInstance, Stream stream, object message)
        {
            // The writer is neither flushed nor disposed here. Serialize is expected to flush it,
            // and disposing it would close the caller's stream.
            XmlTextWriter writer = new XmlTextWriter(stream, Encoding)
            {
                Formatting = Formatting.Indented,
                Indentation = 2
            };

            if (serializerInstance == null)
            {
                Serializer.Serialize(writer, message, XmlNs);
            }
            else
            {
                serializerInstance.Serialize(writer, message, XmlNs);
            }
        }

        private static XmlReader GetXmlReader(Stream stream)
        {
            XmlTextReader textReader = new XmlTextReader(stream)
            {
                WhitespaceHandling = WhitespaceHandling.Significant, DtdProcessing = DtdProcessing.Prohibit
            };

            return textReader;
        }

        private static XmlReader GetXmlReader(TextReader textReader)
        {
            XmlTextReader reader = new XmlTextReader(textReader)
            {
                WhitespaceHandling = WhitespaceHandling.Significant, DtdProcessing = DtdProcessing.Prohibit
            };

            return reader;
        }

        #endregion

        #region Date Time / Encoding

        protected MessageBase()
        {
            // The UTF-8 encoding emits a BOM, and every serialized message begins with it.
            Encoding = new UTF8Encoding(true);
            XmlNs = new XmlSerializerNamespaces();
            // An empty prefix mapped to an empty namespace stops the default xsi and xsd namespace
            // declarations from being written on the root.
            XmlNs.Add(string.Empty, string.Empty);
        }

        /// <summary>
        /// A function to convert a date/time object to a string
        /// </summary>
        protected Func<DateTime, string> DateTimeToString { get; private set; }

        /// <summary>
        /// The encoding object
        /// </summary>
        [XmlIgnore]
        public Encoding Encoding { get; set; }

        /// <summary>
        /// Namespaces for XML serialize
        /// </summary>
        protected XmlSerializerNamespaces XmlNs { get; set; }

        #endregion
    }
}
