using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// Interface for StatusInformationEventArgs
    /// </summary>
    [ComVisible(true)]
    [Guid("F187F01A-56EB-4CBD-8B8E-1FD4654BB706")]
    public interface IStatusInformationEventArgs
    {
        /// <summary>
        /// Gets the info.
        /// </summary>
        /// <value>The info.</value>
        StatusInformation Info { get; }
    }
}
