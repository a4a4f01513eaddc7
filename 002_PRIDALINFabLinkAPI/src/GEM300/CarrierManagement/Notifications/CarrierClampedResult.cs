namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    ///     Resulting data for carrier clamped event.
    /// </summary>
    public class CarrierClampedResult : ResponseWithErrorBase<bool>
    {
        public CarrierClampedResult(bool acknowledge)
            : base(acknowledge)
        {
        }
    }
}
