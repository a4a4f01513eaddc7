namespace PRIDALIN.FabLink.API.GEM300.EquipmentPerformanceTracking.Notifications
{
    /// <summary>
    /// Represents a result of the module idle notification.
    /// </summary>
    public class ModuleIdleResult : Common.ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Creates an instance of the <see cref="ModuleIdleResult"/> class.
        /// </summary>
        /// <param name="acknowledge">Acknowledge or Reject.</param>
        public ModuleIdleResult(bool acknowledge) : base(acknowledge)
        {
        }
    }
}
