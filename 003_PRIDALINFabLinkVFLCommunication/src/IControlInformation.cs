using System;
using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// interface to connection information
    /// </summary>
	[ComVisible(true)]
    [Guid("D4E1ECDB-7146-4A5A-A9DE-CB7E9004EFD3")]
    public interface IControlInformation
    {
        #region Properties
        #region Public

       
        /// <summary>
        /// Gets or sets the HSMS ip address
        /// </summary>        
        string IPAddress
        {
            // Address and port are kept as separate members; the port is a ushort, limited to 0 to
            // 65535.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HSMS ip port
        /// </summary>       
        ushort IPPort
        {
            get;
            set;
        }

        /// <summary>
        /// The Requested Control State 
        /// </summary>        
        ControlState RequestedControlState
        {
            // This is the replacement for the four obsolete flag properties below.
            get;
            set;
        }

        /// <summary>
        /// Enable HSMS connection [ConnectionEnable] <br />
        /// "true" = Communications Enabled  <br />
        /// "false" = Communications Disabled
        /// </summary>
        [Obsolete("use ControlState property instead")]
        bool ConnectionEnable
        {
            // Kept for older COM clients; new code is directed to the control state instead.
            get;
            set;
        }

        /// <summary>
        /// Enable SECS communication [CommEnable] <br/>
        ///  "true" = SECS Communications Enabled <br />
        ///  "false" = SECS Communications Disabled
        /// </summary>
        [Obsolete("use ControlState property instead")]
        bool CommEnable
        {
            get;
            set;
        }

        /// <summary>
        /// Control State Online [ControlStateOnline]
        /// </summary>
        [Obsolete("use ControlState property instead")]
        bool ControlStateOnline
        {
            get;
            set;
        }

        /// <summary>
        /// Control State Remote [ControlStateRemote]
        /// </summary>
        [Obsolete("use ControlState property instead")]
        bool ControlStateRemote
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HSMS connection mode
        /// </summary>
        ConnectionMode RequestedConnectionMode
        {
            // Unspecified (0) is the default value, meaning no mode has been chosen.
            get;
            set;
        }

        #endregion
        #endregion
    }
}
