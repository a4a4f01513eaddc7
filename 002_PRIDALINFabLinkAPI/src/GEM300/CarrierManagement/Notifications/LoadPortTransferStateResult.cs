namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Result for <see cref="LoadPortTransferStateArguments"/> event.
    /// </summary>
    /// <seealso cref="ResponseWithErrorBase&lt;System.Boolean&gt;" />
    public class LoadPortTransferStateResult : ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Acknowledge-only result.
        /// </summary>
        public LoadPortTransferStateResult(bool acknowledge)
            : base(acknowledge)
        {
        }
    }
}
