namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Measurement made by an ISimpleMethod, which needs no tester.
    /// </summary>
    public interface ISimpleMeasurement : IBasicMeasurement
    {
    }
}
