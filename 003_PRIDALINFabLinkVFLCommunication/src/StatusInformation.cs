namespace PRIDALIN.FabLink.VFLCommunication
{
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;


    /// <summary>
    /// The current connection states
    /// </summary>
    [DataContract]
    [ComVisible(true)]
    [Guid("2A8383A0-77DB-47EA-99BA-7381FB7525DE")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IStatusInformation))]
    public class StatusInformation : IStatusInformation
    {
        /// <summary>
        /// Default Ctor of class
        /// </summary>
        public StatusInformation() { }

        /// <summary>
        /// Ctor of class to initialize properties
        /// </summary>
        /// <param name="connectionState">Current connection state</param>
        /// <param name="communicationState">Current communication state</param>
        /// <param name="controlState">Current control state</param>
        /// <param name="spoolState">Current spool state</param>
        /// <param name="spoolFull">True if spooling is full</param>
        /// <param name="errorState">Current error code</param>
        public StatusInformation(ConnectionState connectionState, CommunicationState communicationState, ActualControlState controlState, SpoolState spoolState, bool spoolFull, byte errorState)
        {
            // All six states are set together so one snapshot describes a single moment.
            this.ConnectionState = connectionState;
            this.CommunicationState = communicationState;
            this.ControlState = controlState;
            this.SpoolState = spoolState;
            this.SpoolFull = spoolFull;
            // The error code is a single byte, 0 to 255, taken as given with no range check.
            this.ErrorState = errorState;
        }

        /// <summary>
        /// Get or set the current connection state
        /// </summary>
        [DataMember]
        public ConnectionState ConnectionState { get; set; }

        /// <summary>
        /// Gets or sets the current communication state
        /// </summary>
        [DataMember]
        public CommunicationState CommunicationState { get; set; }

        /// <summary>
        /// Gets or sets the current control state
        /// </summary>
        [DataMember]
        public ActualControlState ControlState { get; set; }

        /// <summary>
        /// Gets or sets the current spool state
        /// </summary>
        [DataMember]
        public SpoolState SpoolState { get; set; }

        /// <summary>
        /// True if spooling is full
        /// </summary>
        [DataMember]
        public bool SpoolFull { get; set; }

        /// <summary>
        /// Gets or sets the current error state
        /// </summary>
        [DataMember]
        public byte ErrorState { get; set; }
    }
}
