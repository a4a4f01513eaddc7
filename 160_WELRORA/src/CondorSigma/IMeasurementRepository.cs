/*
 * Contract for saving one measurement; storage is left to the implementing class.
 */
namespace WELRORA.CondorSigma
{
    public interface IMeasurementRepository
    {
        void SaveMeasurement(IMeasurement measurement);
    }
}
