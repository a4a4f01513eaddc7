namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Cancels all carrier actions and the present carrier at a load port. 
    /// </summary>
    public sealed class CancelCarrierAtPortRequest
    {
        /// <summary>
        /// Any byte is accepted here; checking the port is left to the equipment.
        /// </summary>
        public CancelCarrierAtPortRequest(byte loadPortIdentifier)
        {
            LoadPortIdentifier = loadPortIdentifier;
        }
        
        /// <summary>
        /// Load port where cancel request was made.
        /// </summary>
        public byte LoadPortIdentifier { get; }
    }
}
