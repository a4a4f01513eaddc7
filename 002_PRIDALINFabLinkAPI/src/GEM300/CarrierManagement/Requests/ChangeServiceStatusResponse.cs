/*
 * Pairs the CarrierAcknowledge for a load port service state change with inherited reply errors.
 */
using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Acknowledge the sending of <see cref="ChangeServiceStatusRequest"/>.
    /// </summary>
    public sealed class ChangeServiceStatusResponse : ResponseWithErrorBase<CarrierAcknowledge>
    {
        /// <summary>
        /// Only the acknowledge is passed; ErrorList starts empty.
        /// </summary>
        public ChangeServiceStatusResponse(CarrierAcknowledge acknowledge) : base(acknowledge)
        {
        }
    }
}
