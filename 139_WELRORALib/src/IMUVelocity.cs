/*
 * Extends IMeasurementUnit with a velocity measurement. The start call reports the realized
 * sampling frequency, a separate call reports completion, and position samples are read by index.
 */
namespace WELRORA.Lib
{
    public interface IMUVelocity : IMeasurementUnit
    {
        bool VelocityMeasurementStart(double samplingFrequency, out double realizedFrequencyPosition, double pendleLinearPositionTriggerMeasurement);
        bool VelocityMeasurementFinished();

        int GetNumberOfPositionSamples ();
        void GetPositionSample (int index, out double position, out double angle, out short sin, out short cos);

        double  GetTheoreticalVelocity(double angle);
    }
}
