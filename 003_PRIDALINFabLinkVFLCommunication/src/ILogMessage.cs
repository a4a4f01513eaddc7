using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// The Guid fixes the COM identity; changing it breaks COM clients already built against this
    /// interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("DDD6337B-3D0B-4E73-9F15-AD4CB4E097CE")]
    public interface ILogMessage
    {
        /// <summary>
        /// Gets the serialized log message.
        /// </summary>
        /// <value>The serialized log message.</value>
        [XmlIgnore]
        string SLogMessage { get; }
    }
}
