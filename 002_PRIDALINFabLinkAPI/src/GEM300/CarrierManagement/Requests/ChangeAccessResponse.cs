using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Acknowledge the sending of <see cref="ChangeAccessRequest"/>.
    /// </summary>
    public sealed class ChangeAccessResponse : ResponseWithErrorBase<CarrierAcknowledge>
    {
        /// <summary>
        /// Acknowledge and errors for the access change.
        /// </summary>
        public ChangeAccessResponse(CarrierAcknowledge acknowledge) : base(acknowledge)
        {
        }
    }
}
