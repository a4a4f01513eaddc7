namespace PRIDALIN.FabLink.VFLCommunication
{
	using System.Runtime.InteropServices;
    
    /// <summary>
    ///  Control State
    /// </summary>
	[ComVisible(true)]
    public enum ActualControlState
    {
        #region Values
        /// <summary>
        /// The control state is undefined
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Equipment Offline
        /// </summary>
        EquipmentOffline = 1,

        /// <summary>
        /// Attempt Online
        /// </summary>
        AttemptOnline = 2,

        /// <summary>
        ///  Host-Initiated Offline
        /// </summary>
        HostOffline = 3,

        /// <summary>
        /// On-Line Local
        /// </summary>
        OnlineLocal = 4,

        /// <summary>
        /// On-Line Remote
        /// </summary>
        OnlineRemote = 5,

        // Names of the same states in newer FabLink versions.
        ON_LINE_LOCAL = OnlineLocal,
        ON_LINE_REMOTE = OnlineRemote,
        ONLINE_REMOTE = OnlineRemote,
        #endregion
    }
}
