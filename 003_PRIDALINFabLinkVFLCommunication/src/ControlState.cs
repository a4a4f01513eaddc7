namespace PRIDALIN.FabLink.VFLCommunication
{
    using System.Runtime.Serialization;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Control State Online or Remote
    /// </summary>
	[ComVisible(true)]
	[Guid("FDCE4CFB-9F8B-453D-8504-A2E9DD2F8A78")]
	[DataContract]
	public enum ControlState
    {
        #region Values
        /// <summary>
        /// Offline
        /// </summary>
		[EnumMember]
        Offline = 0,

        /// <summary>
        /// On Line Local
        /// </summary>
        [EnumMember]
        OnlineLocal = 1,

        /// <summary>
        /// On Line Remote
        /// </summary>
        [EnumMember]
        OnlineRemote = 2,

        // Names of the same states in newer FabLink versions.
        OffLine = Offline,
        OnLine_Local = OnlineLocal,
        OnLine_Remote = OnlineRemote,
        #endregion
    }
}
