using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Acknowledge the sending of <see cref="CancelBindRequest"/>.
    /// </summary>
    public sealed class CancelBindResponse : ResponseWithErrorBase<CarrierAcknowledge>
    {
        /// <summary>
        /// The acknowledge value says whether the host accepted the cancel bind.
        /// </summary>
        public CancelBindResponse(CarrierAcknowledge acknowledge) : base(acknowledge)
        {
        }
    }
}
