namespace WELRORA.CondorSigma
{
    public abstract partial class BaseMethod
    {
        /// <summary>
        /// Number of measurements of the current work sample whose values passed.
        /// </summary>
        public int PassedMeasurements { get; private set; }

        /// <summary>
        /// Counts a measurement whose values passed.
        /// </summary>
        public void AddPassedMeasurements()
        {
            PassedMeasurements++;
        }

        /// <summary>
        /// The count of passed measurements starts again with a new sample.
        /// </summary>
        public virtual void NewSampleStarted()
        {
            PassedMeasurements = 0;
        }
    }
}
