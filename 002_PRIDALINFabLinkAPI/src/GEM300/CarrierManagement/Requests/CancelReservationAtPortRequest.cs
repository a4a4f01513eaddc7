namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Clears all reservations on the equipment.
    /// </summary>
    public sealed class CancelReservationAtPortRequest
    {
        /// <summary>
        /// Any byte is accepted; checking the range is left to the equipment.
        /// </summary>
        public CancelReservationAtPortRequest(byte loadPortIdentifier)
        {
            LoadPortIdentifier = loadPortIdentifier;
        }
        
        /// <summary>
        /// Load port where cancel event occurred. Range 0-255
        /// </summary>
        public byte LoadPortIdentifier { get; }
    }
}
