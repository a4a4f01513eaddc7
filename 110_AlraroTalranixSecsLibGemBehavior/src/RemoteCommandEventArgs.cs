/*
 * Wraps a host command message for handlers, which report their verdict in Result. Both are
 * written to XML as the serialized message followed by a Result element.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Data;

namespace Alraro.Talranix.SecsLib.Gem.Behavior
{
    public class RemoteCommandEventArgs : SerializeEventArgs
    {
        public HostCommandSendMessage RemoteCommand
        {
            get;
            private set;
        }
        public HostCommandAcknowledge Result { get; set; }

        public RemoteCommandEventArgs()
        {

        }

        public RemoteCommandEventArgs(HostCommandSendMessage msg)
        {
            // Result starts as CAnowNotEnough and stays that way unless a handler replaces it.
            this.Result = HostCommandAcknowledge.CAnowNotEnough;
            this.RemoteCommand = msg;
        }

        public override void ReadXml(XmlReader reader)
        {
            // Steps past the current node before the message element is deserialized.
            reader.Read();
            XmlSerializer xml = new XmlSerializer(typeof(HostCommandSendMessage));
            RemoteCommand = (HostCommandSendMessage)xml.Deserialize(reader);
            Result = (HostCommandAcknowledge)Int32.Parse(reader.ReadElementString("Result"));
        }

        public override void WriteXml(XmlWriter writer)
        {
            XmlSerializer xml = new XmlSerializer(typeof(HostCommandSendMessage));
            xml.Serialize(writer, RemoteCommand);
            // Result is written as its integer code padded to two digits, so 5 becomes "05", which
            // Int32.Parse in ReadXml reads back as 5.
            writer.WriteElementString("Result", ((int)Result).ToString("00"));
        }
    }
}
