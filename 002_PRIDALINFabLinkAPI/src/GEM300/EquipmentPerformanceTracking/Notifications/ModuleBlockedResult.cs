namespace PRIDALIN.FabLink.API.GEM300.EquipmentPerformanceTracking.Notifications
{
    /// <summary>
    /// Represents a result of the module blocked notification.
    /// </summary>
    public class ModuleBlockedResult : Common.ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Creates an instance of the <see cref="ModuleBlockedResult"/> class.
        /// </summary>
        /// <param name="acknowledge">Acknowledge or Reject.</param>
        public ModuleBlockedResult(bool acknowledge) : base(acknowledge)
        {
        }
    }
}
