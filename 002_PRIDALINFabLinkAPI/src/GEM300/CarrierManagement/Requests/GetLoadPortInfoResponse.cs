using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Acknowledge the sending of <see cref="GetLoadPortInfoRequest"/>. 
    /// </summary>
    public sealed class GetLoadPortInfoResponse : ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Acknowledge tells whether the request succeeded; if it is false the other properties
        /// stay at their defaults.
        /// </summary>
        public GetLoadPortInfoResponse(bool acknowledge) : base(acknowledge)
        {
        }
        
        /// <summary>
        /// Carrier transfer state 
        /// </summary>
        public LoadPortTransferState TransferState { get; set; }
        
        /// <summary>
        /// Present carrier's logical number, if any 
        /// </summary>
        public string Carrier { get; set; } = string.Empty;
        
        /// <summary>
        /// Association state 
        /// </summary>
        public LoadPortAssociationState AssociationState { get; set; }
        
        /// <summary>
        /// Reservation state of the load port. 
        /// </summary>
        public LoadPortReservationState ReservationState { get; set; }

        /// <summary>
        /// Access mode of the port, MANUAL or AUTO; it is left at the enum default if never set.
        /// </summary>
        public LoadPortAccessMode AccessMode { get; set; }
        
        /// <summary>
        /// Indicates whether or not a reader is available for carrier id reads. 
        /// </summary>
        public bool IsReaderAvailable { get; set; }
    }
}
