namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Marks a sensor built for shear tests; methods test for it in IsSensorSuitable.
    /// </summary>
    public interface IShearSensor : ISensor
    {
    }
}
