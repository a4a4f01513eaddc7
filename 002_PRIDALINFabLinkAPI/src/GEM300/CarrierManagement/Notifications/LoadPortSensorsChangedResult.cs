namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Result for a <see cref="LoadPortSensorsChangedArguments"/> event.
    /// </summary>
    /// <seealso cref="ResultWithErrorBase" />
    public class LoadPortSensorsChangedResult : ResultWithErrorBase
    {
        /// <summary>
        /// Acknowledge-only result.
        /// </summary>
        public LoadPortSensorsChangedResult(bool acknowledge)
            : base(acknowledge)
        {
        }
    }
}
