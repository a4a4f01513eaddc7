/*
 * Holds per-error override settings (severity, message box, buzzer, stacklight state, operator
 * level needed to clear) and reads and writes them as XML. WriteConfigFile wraps a string-keyed
 * dictionary of overrides in the lookupTableErrorOverrides root element and has a
 * SerializableDictionary write the entries. ReadConfigFile reverses this. ReadXml gives
 * XmlUtils.ReadXml the ReadXmlElement method as its per-element handler, which sets each property
 * by element name. WriteXml writes the elements in a fixed order and omits the stacklight element
 * when the state cannot serialize itself.
 */
using StacklightState;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    public class ErrorOverrides : IXmlSerializable
    {
        private const string rootElement = "lookupTableErrorOverrides";
        public ErrorSeverity ErrorSeverity { get; set; }
        public bool ShowInMessageBox { get; set; }
        public bool SoundBuzzer { get; set; }
        public IStacklightState StacklightState { get; set; }
        public EnOperatorLevel MinimumOperatorLevelToClear { get; set; }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // Returns null because this type provides no schema.
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            XmlUtils.ReadXml(reader, ReadXmlElement);
        }

        private void ReadXmlElement(XmlReader reader, string elementName)
        {
            switch (elementName)
            {
                case "ErrorSeverity":
                    // Enum.Parse is case-sensitive and throws on unknown names or empty text, so
                    // the text must match an ErrorSeverity member name as written by ToString in
                    // WriteXml.
                    ErrorSeverity = (ErrorSeverity)Enum.Parse(typeof(ErrorSeverity), reader.ReadString());
                    break;
                case "ShowInMessageBox":
                    // bool.Parse accepts the True/False text that bool.ToString writes, ignoring
                    // case, and throws on anything else.
                    ShowInMessageBox = bool.Parse(reader.ReadString());
                    break;
                case "SoundBuzzer":
                    SoundBuzzer = bool.Parse(reader.ReadString());
                    break;
                case "StacklightState":
                    //was using IXmlSerializable in order to round trip the actual descriptions saved.

                    //so even though it's not in IStacklightState, get the actual class type here StacklightState.StacklightState
                    var stacklightState = new global::StacklightState.StacklightState();
                    stacklightState.ReadXml(reader);

                    StacklightState = stacklightState;
                    break;
                case "MinimumOperatorLevelToClear":
                    MinimumOperatorLevelToClear = (EnOperatorLevel)Enum.Parse(typeof(EnOperatorLevel), reader.ReadString());
                    break;
                default:
                    // Any other element name is passed to XmlUtils.HandleUnhandledElement together
                    // with this type.
                    XmlUtils.HandleUnhandledElement(reader, elementName, GetType());
                    break;
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("ErrorSeverity", ErrorSeverity.ToString());
            writer.WriteElementString("ShowInMessageBox", ShowInMessageBox.ToString());
            writer.WriteElementString("SoundBuzzer", SoundBuzzer.ToString());
            // A null state, or one that does not implement IXmlSerializable, writes no
            // StacklightState element, so reading the file back leaves the property unset.
            var xmlSerializableInterface = StacklightState as IXmlSerializable;
            if (xmlSerializableInterface != null)
            {
                writer.WriteStartElement("StacklightState");
                xmlSerializableInterface.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteElementString("MinimumOperatorLevelToClear", MinimumOperatorLevelToClear.ToString());
        }

        /// <summary>
        /// The dictionary is converted to a SerializableDictionary so it can write itself inside
        /// the root element. XmlWriter.Create creates or overwrites the file at path using the
        /// settings from Utils.MyXmlWriterSettings.
        /// </summary>
        public static void WriteConfigFile(string path, in IDictionary<string, ErrorOverrides> dictionary)
        {
            var serializableDictionary =
            SerializableDictionary<string, ErrorOverrides>.ToSerializableDictionary(dictionary);
            using (var xmlWriter = XmlWriter.Create(path, Utils.MyXmlWriterSettings))
            {
                xmlWriter.WriteStartElement(rootElement);
                serializableDictionary.WriteXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }
        }

        public static SerializableDictionary<string, ErrorOverrides> ReadConfigFile(string path)
        {
            var dictionary = new SerializableDictionary<string, ErrorOverrides>();
            using (var reader = XmlReader.Create(path))
            {
                // ReadStartElement throws XmlException if the document does not start with the
                // expected root, so such a file fails before any entry is read.
                reader.ReadStartElement(rootElement);
                dictionary.ReadXml(reader);
                // A failure on the closing root tag goes to Utils.HandleExpectedException instead
                // of propagating, so the entries already read are still returned.
                try
                {
                    reader.ReadEndElement();
                }
                catch (XmlException ex)
                {
                    Utils.HandleExpectedException(ex);
                }
            }
            return dictionary;
        }
    }
}
