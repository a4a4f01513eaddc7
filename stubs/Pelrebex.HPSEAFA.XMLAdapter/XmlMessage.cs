// Stand-in for Pelrebex.HPSEAFA.XMLAdapter's message envelopes: the XML envelope around every
// IFX/HPS message and the envelope of an error the other side reports, written from their callers.
using System.IO;
using System.Xml.Serialization;

namespace Pelrebex.HPSEAFA.XMLAdapter
{
    public class XmlMessage
    {
        public bool ACKNeeded { get; set; }
        public string Equipment { get; set; }
        public bool IsAsynchronous { get; set; }
        public string Operation { get; set; }
        public string RequestID { get; set; }
        /// <summary>The message itself, an XML document as text.</summary>
        public string Message { get; set; }

        public static string SerializeToXml(XmlMessage message) => Xml.Write(message);

        public static XmlMessage DeserializeFromXml(string xml) => Xml.Read<XmlMessage>(xml);
    }

    public class XmlExceptionMessage
    {
        public string ExceptionMessage { get; set; }

        public static string SerializeToXml(XmlExceptionMessage message) => Xml.Write(message);

        public static XmlExceptionMessage DeserializeFromXml(string xml) => Xml.Read<XmlExceptionMessage>(xml);
    }

    internal static class Xml
    {
        internal static string Write<T>(T value)
        {
            var text = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(text, value);
            return text.ToString();
        }

        internal static T Read<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }
    }
}
