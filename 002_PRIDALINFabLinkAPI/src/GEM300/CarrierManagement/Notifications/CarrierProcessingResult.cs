/*
 * Carries only the boolean acknowledge for a processing notification, handed straight to
 * ResultWithErrorBase.
 */
namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Result for carrier processing change.
    /// </summary>
    public sealed class CarrierProcessingResult : ResultWithErrorBase
    {
        public CarrierProcessingResult(bool acknowledge)
            : base(acknowledge)
        {
        }
    }
}
