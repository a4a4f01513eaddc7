namespace PRIDALIN.FabLink.VFLCommunication
{
	using System.Runtime.InteropServices;

    /// <summary>
    /// Connection States State Machine and State Code
    /// </summary>
	[ComVisible(true)]
    public enum ConnectionState
    {
        #region Values
        /// <summary>
        /// Not Connected
        /// </summary>
        NotConnected = 0,

        /// <summary>
        /// Not Selected
        /// </summary>
        NotSelected = 1,

        /// <summary>
        /// Selected 
        /// </summary>
        Selected = 2
        #endregion
    }
}
