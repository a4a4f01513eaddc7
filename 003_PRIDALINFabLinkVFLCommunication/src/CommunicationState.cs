namespace PRIDALIN.FabLink.VFLCommunication
{
	using System.Runtime.InteropServices;
    
    /// <summary>
    /// Communication State
    /// </summary>
	[ComVisible(true)]
    public enum CommunicationState
    {
        #region Values
        /// <summary>
        /// The Communication state is undefined
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// DISABLED
        /// </summary>
        Disabled = 1,

        /// <summary>
        /// WAITING FOR A SELECT REQUEST FROM HOST
        /// </summary>
        WaitCRFromHost = 2,

        /// <summary>
        /// WAITING FOR A COMMUNICATION REQUEST ACKNOWLEDGEMENT
        /// </summary>
        WaitCRA = 3,

        /// <summary>
        /// WAITING FOR THE COMMUNICATION REQUEST TIMEOUT
        /// </summary>
        WaitDelay = 4,

        /// <summary>
        /// COMMUNICATING
        /// </summary>
        Communicating = 5,

        // Name of the same state in newer FabLink versions.
        CONNECTED = Communicating,
        #endregion
    }
}
