/*
 * Wraps the boolean acknowledge that answers a material availability change, with no data of its
 * own; it is not sealed, so it can be subclassed.
 */
namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    ///   Result of <see cref="CarrierManager.NotifyMaterialAvailabilityChanged"/>.
    /// </summary>
    /// <seealso cref="ResultWithErrorBase" />
    public class MaterialAvailabilityChangedResult : ResultWithErrorBase
    {
        public MaterialAvailabilityChangedResult(bool acknowledge)
            : base(acknowledge)
        {
        }
    }
}
