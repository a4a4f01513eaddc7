using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Acknowledge the sending of <see cref="CarrierReCreateRequest"/>.
    /// </summary>
    public sealed class CarrierReCreateResponse : ResponseWithErrorBase<CarrierAcknowledge>
    {
        /// <summary>
        /// Acknowledge and errors for the re-create.
        /// </summary>
        public CarrierReCreateResponse(CarrierAcknowledge acknowledge) : base(acknowledge)
        {
        }
    }
}
