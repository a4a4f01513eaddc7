namespace WELRORA.CondorSigma
{
    public partial interface IMeasurementUnit
    {
        /// <summary>
        /// True when an external touchdown provider is in use and also measures the clamp
        /// distance (the automation then skips its own clamp distance check).
        /// </summary>
        bool TouchdownProviderMeasuresClampDistance { get; }
    }
}
