using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Acknowledge the sending of <see cref="CarrierReleaseRequest"/>. 
    /// </summary>
    public sealed class CarrierReleaseResponse : ResponseWithErrorBase<CarrierAcknowledge>
    {
        /// <summary>
        /// Acknowledge and errors for the release.
        /// </summary>
        public CarrierReleaseResponse(CarrierAcknowledge acknowledge) : base(acknowledge)
        {
        }
    }
}
