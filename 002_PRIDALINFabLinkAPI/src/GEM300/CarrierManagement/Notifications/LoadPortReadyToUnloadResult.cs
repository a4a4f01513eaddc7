namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Result for a <see cref="LoadPortReadyToUnloadArguments"/> event.
    /// </summary>
    /// <seealso cref="ResponseWithErrorBase&lt;System.Boolean&gt;" />
    public class LoadPortReadyToUnloadResult : ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Acknowledge-only result.
        /// </summary>
        public LoadPortReadyToUnloadResult(bool acknowledge)
            : base(acknowledge)
        {
        }
    }
}
