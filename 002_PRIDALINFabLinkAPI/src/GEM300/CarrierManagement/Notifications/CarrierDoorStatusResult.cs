namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Result for carrier door status change.
    /// </summary>
    public class CarrierDoorStatusResult : ResponseWithErrorBase<bool>
    {
        public CarrierDoorStatusResult(bool acknowledge)
            : base(acknowledge)
        {
        }
    }
}
