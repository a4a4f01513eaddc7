/*
 * Holds the HSMS connection settings: mode, local and remote endpoints, and the T3 and T5 to T8
 * timeouts in milliseconds. The timeout and mode setters silently ignore values outside their
 * allowed range and keep the previous value. WriteXml stores each setting as a param element with
 * name and value attributes. ReadXml walks those elements and hands each pair to ConvertValue,
 * which maps the name back to a setting. Because timeouts and mode go through the setters on load,
 * a file with an out-of-range value leaves that setting at its current value instead of failing.
 */
using System;

using Alraro.Talranix.SecsLib.Data.Transaction;
using System.Xml;
using System.Xml.Serialization;
using Alraro.Talranix.SecsLib.Communication.Hsms.Enums;

namespace Alraro.Talranix.SecsLib.Communication.Hsms
{
    [Serializable]
    public class HsmsProtocolParameters : IProtocolParameters, IXmlSerializable
    {
        #region Variables
        /// <summary>
        /// The setter accepts 1000 to 120000 inclusive. Setting 500 is ignored, and the value stays
        /// 45000.
        /// </summary>
        private uint replyTo = (uint)45000; // T3 timer in msec (Reply timeout)
        public uint ReplyTo
        {
            get { return replyTo; }
            set {
                if (value >= 1000 && value <= 120000)
                {
                    replyTo = value;
                }
            }
        }

        /// <summary>
        /// The setter accepts 1000 to 240000 inclusive and ignores anything else.
        /// </summary>
        private uint seperationTo = (uint)10000; // T5 timer in msec (Connection Seperation timeout)
        public uint SeperationsTo
        {
            get { return seperationTo; }
            set {
                if (value >= 1000 && value <= 240000)
                {
                    seperationTo = value;
                }
            }
        }

        private uint controlTo = (uint)5000; // T6 timer in msec (Control Transaction timeout)
        public uint ControlTo
        {
            get { return controlTo; }
            set {
                if (value >= 1000 && value <= 240000)
                {
                    controlTo = value;
                }
            }
        }

        /// <summary>
        /// The range is the same as T5 and T6: 1000 to 240000 inclusive.
        /// </summary>
        private uint notSelectedTo = 10000; // T7 timer in msec (Not Selected timeout)
        public uint NotSelectedTo
        {
            get { return notSelectedTo; }
            set {
                if (value >= 1000 && value <= 240000)
                {
                    notSelectedTo = value;
                }
            }
        }

        /// <summary>
        /// The upper limit here is 120000, the same as T3, not 240000.
        /// </summary>
        private uint interChrTo = 5000; // T8 timer in msec (Network Intercharacter timeout)
        public uint InterChrTo
        {
            get { return interChrTo; }
            set {
                if (value >= 1000 && value <= 120000)
                {
                    interChrTo = value;
                }
            }
        }

        private ConnectMode connectMode = ConnectMode.PASSIVE; // HSMS Connection Mode
        public ConnectMode ConnectMd
        {
            get { return connectMode; }
            set {
                // Only the two defined members are accepted. An out-of-range cast such as
                // (ConnectMode)5 is ignored.
                if (value.Equals(ConnectMode.ACTIVE) || value.Equals(ConnectMode.PASSIVE))
                {
                    connectMode = value;
                }
            }
        }

        /// <summary>
        /// The ports and remote address have no validation, so any value is stored as given.
        /// </summary>
        private int localPort = 5000;
        public int LocalPort
        {
            get { return localPort; }
            set { localPort = value; }
        }

        private string remoteIp = "192.168.100.198";
        public string RemoteIp
        {
            get { return remoteIp; }
            set { remoteIp = value; }
        }

        private int remotePort = 2000;
        public int RemotePort
        {
            get { return remotePort; }
            set { remotePort = value; }
        }
        #endregion Variables
        #region Serialize

        /// <summary>
        /// The name strings written here must match those tested in ConvertValue. The mode is
        /// written as its enum name, which Enum.Parse reads back.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("param");
            writer.WriteAttributeString("name", "ip");
            writer.WriteAttributeString("value", RemoteIp);
            writer.WriteEndElement();

            writer.WriteStartElement("param");
            writer.WriteAttributeString("name", "localport");
            writer.WriteAttributeString("value", LocalPort.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("param");
            writer.WriteAttributeString("name", "remoteport");
            writer.WriteAttributeString("value", RemotePort.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("param");
            writer.WriteAttributeString("name", "mode");
            writer.WriteAttributeString("value", ConnectMd.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("param");
            writer.WriteAttributeString("name", "T3");
            writer.WriteAttributeString("value", ReplyTo.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("param");
            writer.WriteAttributeString("name", "T5");
            writer.WriteAttributeString("value", SeperationsTo.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("param");
            writer.WriteAttributeString("name", "T6");
            writer.WriteAttributeString("value", ControlTo.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("param");
            writer.WriteAttributeString("name", "T7");
            writer.WriteAttributeString("value", NotSelectedTo.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("param");
            writer.WriteAttributeString("name", "T8");
            writer.WriteAttributeString("value", InterChrTo.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Assumes every child is a self-closing param element. Whitespace, comments or nested
        /// content would reach ConvertValue with null attributes. An empty wrapper has no end
        /// element; the reader is left on it.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }
            // Moves from the wrapper element to its first child.
            reader.Read();

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                string name = reader.GetAttribute("name");
                string value = reader.GetAttribute("value");

                ConvertValue(name, value);
                // Advances to the next sibling. The loop stops on the wrapper's end element and
                // leaves the reader positioned on it.
                reader.Read();
            }
        }

        /// <summary>
        /// Unknown names are ignored. int.Parse and uint.Parse throw on non-numeric text, which
        /// aborts the rest of ReadXml.
        /// </summary>
        private void ConvertValue(string name, string value)
        {
            if (name == "ip")
            {
                RemoteIp = value;
            }
            else if (name == "remoteport")
            {
                // This writes the field directly. The property setter does not validate either, so
                // the result is the same.
                remotePort = int.Parse(value);
            }
            else if (name == "localport")
            {
                localPort = int.Parse(value);
            }
            else if (name == "mode")
            {
                // Parsing ignores case, so "active" yields ACTIVE. A numeric string such as "7"
                // parses to an undefined value, which the ConnectMd setter then ignores.
                ConnectMd = (ConnectMode)Enum.Parse(typeof(ConnectMode), value, true);
            }
            else if (name == "T3")
            {
                ReplyTo = uint.Parse(value);
            }
            else if (name == "T5")
            {
                SeperationsTo = uint.Parse(value);
            }
            else if (name == "T6")
            {
                ControlTo = uint.Parse(value);
            }
            else if (name == "T7")
            {
                NotSelectedTo = uint.Parse(value);
            }
            else if (name == "T8")
            {
                InterChrTo = uint.Parse(value);
            }
        }

        /// <summary>
        /// Returning null is the expected result for IXmlSerializable.GetSchema.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }
        #endregion Serialize
    }
}
