namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Requests information about a port.
    /// </summary>
    public sealed class GetLoadPortInfoRequest
    {
        /// <summary>
        /// Any byte is accepted as the port.
        /// </summary>
        public GetLoadPortInfoRequest(byte loadPortIdentifier)
        {
            LoadPortIdentifier = loadPortIdentifier;
        }
        
        /// <summary>
        /// Port ID. Range 0-255
        /// </summary>
        public byte LoadPortIdentifier { get; }
    }
}
