using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Acknowledge the sending of <see cref="CarrierTagReadDataRequest"/>. 
    /// </summary>
    public sealed class CarrierTagReadDataResponse : ResponseWithErrorBase<CarrierAcknowledge>
    {
        /// <summary>
        /// Data is stored as given and may be null or empty when the read fails.
        /// </summary>
        public CarrierTagReadDataResponse(CarrierAcknowledge acknowledge, string data) : base(acknowledge)
        {
            Data = data;
        }
        
        /// <summary>
        /// Carrier tag data. 
        /// </summary>
        public string Data { get; }
    }
}
