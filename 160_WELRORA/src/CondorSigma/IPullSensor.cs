namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Marks a sensor built for pull (and peel) tests; methods test for it in IsSensorSuitable.
    /// </summary>
    public interface IPullSensor : ISensor
    {
    }
}
