namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
    using System.Xml.Serialization;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The message used to transfer the information via IPC.
    /// </summary>
    [ComVisible(false)]
    [XmlRoot]
    public class Message: MessageBase<Message>
    {
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        [XmlAttribute]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the dataId.
        /// </summary>
        [XmlAttribute]
        public uint DataId { get; set; }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        public object Content { get; set; }
    }
}
