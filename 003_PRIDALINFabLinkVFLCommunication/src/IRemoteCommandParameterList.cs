using System;
using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// Generated list abstraction for RemoteCommandParameter.
    /// </summary>
    [ComVisible(true)]
    [Guid("CA035F63-BB1C-441D-AA3D-C8C3DCBD86E4")]
    public interface IRemoteCommandParameterList
    {
        /// <summary>
        /// Gets the number of items in the list.
        /// </summary>
        /// <value>The number of items.</value>
        int Count { get; }

        /// <summary>
        /// Gets the <see cref="PRIDALIN.FabLink.VFLCommunication.RemoteCommandParameter"/> with the
        /// specified index.
        /// </summary>
        /// <value></value>
        RemoteCommandParameter this[int index] { get; }
    }
}
