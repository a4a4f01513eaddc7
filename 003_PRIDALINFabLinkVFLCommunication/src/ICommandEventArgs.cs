namespace PRIDALIN.FabLink.VFLCommunication
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Specifies the events arguments for a command event
    /// </summary>
	[ComVisible(true)]
    [Guid("081164AA-5472-4B83-9DEE-FB12E4D50CD3")]
    public interface ICommandEventArgs
    {
        #region Properties

        /// <summary>
        /// Gets the remote command of the command event
        /// </summary>
        RemoteCommand RCMD
        {
            // The remote command that raised the event, exposed read-only to COM clients.
            get;
        }

        #endregion
    }
}
