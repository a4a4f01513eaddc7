namespace PRIDALIN.FabLink.VFLCommunication
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The HSMS link and the control state the equipment asks the FabLink server for.
    /// </summary>
    [DataContract]
    public class ControlInformation : IControlInformation
    {
        [DataMember]
        public string IPAddress { get; set; }

        [DataMember]
        public ushort IPPort { get; set; }

        [DataMember]
        public ControlState RequestedControlState { get; set; }

        [DataMember]
        [Obsolete("use ControlState property instead")]
        public bool ConnectionEnable { get; set; }

        [DataMember]
        [Obsolete("use ControlState property instead")]
        public bool CommEnable { get; set; }

        [DataMember]
        [Obsolete("use ControlState property instead")]
        public bool ControlStateOnline { get; set; }

        [DataMember]
        [Obsolete("use ControlState property instead")]
        public bool ControlStateRemote { get; set; }

        [DataMember]
        public ConnectionMode RequestedConnectionMode { get; set; }

        /// <summary>
        /// Control information that leaves the HSMS connection mode to the server. The requested
        /// control state follows the flags: not online is Offline, online and remote is
        /// OnlineRemote, online only is OnlineLocal.
        /// </summary>
#pragma warning disable 618
        public static ControlInformation Unspecified(string ipAddress, ushort ipPort, bool connectionEnable, bool commEnable, bool controlStateOnline, bool controlStateRemote)
        {
            return new ControlInformation
            {
                IPAddress = ipAddress,
                IPPort = ipPort,
                ConnectionEnable = connectionEnable,
                CommEnable = commEnable,
                ControlStateOnline = controlStateOnline,
                ControlStateRemote = controlStateRemote,
                RequestedControlState = !controlStateOnline ? ControlState.Offline : controlStateRemote ? ControlState.OnlineRemote : ControlState.OnlineLocal,
                RequestedConnectionMode = ConnectionMode.Unspecified,
            };
        }
#pragma warning restore 618
    }
}
