namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Changes the service state of a load port between IN_SERVICE and OUT_OF_SERVICE.
    /// </summary>
    public sealed class ChangeServiceStatusRequest
    {
        /// <summary>
        /// Neither value is checked; checking them is left to the equipment.
        /// </summary>
        public ChangeServiceStatusRequest(byte loadPortIdentifier, ServiceState serviceState)
        {
            LoadPortIdentifier = loadPortIdentifier;
            this.ServiceState = serviceState;
        }
        
        /// <summary>
        /// Load port where change service event occurred. Range 0-255
        /// </summary>
        public byte LoadPortIdentifier { get; }
        
        /// <summary>
        /// Desired service state to be set 
        /// </summary>
        public ServiceState ServiceState { get; }
    }
}
