using System;
using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// Interface for StatusInformation
    /// </summary>
    [ComVisible(true)]
    [Guid("20C8079B-C2F7-4542-A243-E2697703E017")]
    public interface IStatusInformation
    {
        /// <summary>
        /// Gets or sets the state of the connection.
        /// </summary>
        /// <value>The state of the connection.</value>
        ConnectionState ConnectionState { get; set; }

        /// <summary>
        /// Gets or sets the state of the communication.
        /// </summary>
        /// <value>The state of the communication.</value>
        CommunicationState CommunicationState { get; set; }

        /// <summary>
        /// Gets or sets the state of the control.
        /// </summary>
        /// <value>The state of the control.</value>
        ActualControlState ControlState { get; set; }

        /// <summary>
        /// Gets or sets the spool state.
        /// </summary>
        /// <value>The state of the spool.</value>
        SpoolState SpoolState { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether spool is full.
        /// </summary>
        /// <value><c>true</c> if spool full; otherwise, <c>false</c>.</value>
        bool SpoolFull { get; set; }

        /// <summary>
        /// Gets or sets the state of the error.
        /// </summary>
        /// <value>The state of the error.</value>
        byte ErrorState { get; set; }
    }
}
