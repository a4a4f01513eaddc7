using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Acknowledge the sending of <see cref="BindRequest"/>.
    /// </summary>
    public sealed class BindResponse : ResponseWithErrorBase<CarrierAcknowledge>
    {
        /// <summary>
        /// ErrorList starts empty until the library fills it from the reply.
        /// </summary>
        public BindResponse(CarrierAcknowledge acknowledge) : base(acknowledge)
        {
        }
    }
}
