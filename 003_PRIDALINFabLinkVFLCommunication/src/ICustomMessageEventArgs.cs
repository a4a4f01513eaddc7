namespace PRIDALIN.FabLink.VFLCommunication
{
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Specifies the events arguments for a custom message event
    /// </summary>
	[ComVisible(true)]
    [Guid("7C154316-6205-4318-A301-C92B6F6B4937")]
    public interface ICustomMessageEventArgs
    {
        #region Properties

        /// <summary>
        /// Gets the content of the custom message
        /// </summary>       
        string MessageContent
        {
            // Read-only content of the custom message as received.
            get;
        }

        #endregion
    }
}
