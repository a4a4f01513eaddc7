namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Common base of every measurement, whether made by a bond tester or by a simple method.
    /// </summary>
    public interface IBasicMeasurement
    {
    }
}
