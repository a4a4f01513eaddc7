namespace WELRORA.CondorSigma
{
    public partial class MeasurementGraphSettings
    {
        /// <summary>
        /// The force axis of the measurement graph follows the data (true), or runs from
        /// GraphMinimum to GraphMaximum (N); an infinite bound is left to the data.
        /// </summary>
        public bool AutoRange { get; set; } = true;
        public double GraphMinimum { get; set; } = double.NegativeInfinity;
        public double GraphMaximum { get; set; } = double.PositiveInfinity;
    }
}
