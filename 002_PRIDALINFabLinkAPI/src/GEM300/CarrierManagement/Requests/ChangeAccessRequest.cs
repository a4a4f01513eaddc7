namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Changes the state of the access mode to either MANUAL or AUTO.
    /// </summary>
    public sealed class ChangeAccessRequest
    {
        /// <summary>
        /// Creates a new instance of <see cref="ChangeAccessRequest"/>
        /// </summary>
        /// <param name="loadPortIdentifier">Load port where change mode event occurred. Range 0-255</param>
        /// <param name="accessMode"> Desired access mode to be set</param>
        public ChangeAccessRequest(byte loadPortIdentifier, LoadPortAccessMode accessMode)
        {
            // Any byte and any LoadPortAccessMode value are accepted without a check.
            LoadPortIdentifier = loadPortIdentifier;
            AccessMode = accessMode;
        }
        
        /// <summary>
        /// Load port where change mode event occurred. Range 0-255
        /// </summary>
        public byte LoadPortIdentifier { get; }
        
        /// <summary>
        /// Desired access mode to be set
        /// </summary>
        public LoadPortAccessMode AccessMode { get; }
    }
}
