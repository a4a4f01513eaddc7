namespace PRIDALIN.FabLink.API.GEM300.EquipmentPerformanceTracking.Notifications
{
    /// <summary>
    /// Represents a result of the module busy notification.
    /// </summary>
    public class ModuleBusyResult : Common.ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Creates an instance of the <see cref="ModuleBusyResult"/> class.
        /// </summary>
        /// <param name="acknowledge">Acknowledge or Reject.</param>
        public ModuleBusyResult(bool acknowledge) : base(acknowledge)
        {
        }
    }
}
