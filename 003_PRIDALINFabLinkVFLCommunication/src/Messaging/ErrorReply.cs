namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
    using System.Runtime.InteropServices;
    using System.Xml.Serialization;

    /// <summary>
    /// The <see cref="ErrorReply"/> used to propagate remotely captured exceptions to the sending process.
    /// </summary>
    [ComVisible(false)]
    [XmlRoot]
    public class ErrorReply
    {
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        public uint ErrorCode { get; set; }
    }
}
