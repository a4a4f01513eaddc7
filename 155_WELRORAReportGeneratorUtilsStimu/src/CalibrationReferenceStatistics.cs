/*
 * Pairs a calibration setpoint and reference value with an SpcAwareStatistics accumulator. Its
 * PercentageComparison is fixed at construction from the maximum reference value, and
 * AddMeasurement feeds each measurement and comparer into it.
 */
using WELRORA.Statistics;
using WELRORA.StatisticsSpcAware;
using WELRORA.CondorSigma;

namespace WELRORA.ReportGeneratorUtilsStimulsoft
{
    public class CalibrationReferenceStatistics
    {
        public double Setpoint { get; set; }
        public double ReferenceValue { get; set; }

        public SpcAwareStatistics ReferenceStatistics { get; set; }

        public CalibrationReferenceStatistics(double _setpoint, double _referencevalue, double _maxreferenceValue)
        {
            this.Setpoint = _setpoint;
            this.ReferenceValue = _referencevalue;
            this.ReferenceStatistics = new SpcAwareStatistics() { PercentageComparison = _maxreferenceValue };
        }

        public void AddMeasurement(double measurement, double comparer, SPCWarnings warnings)
        {
            // The flag arguments and mode 0 are the same on every call, so only the values and
            // warnings differ.
            ReferenceStatistics.AddorDelWeighted(measurement, comparer, false, true, (ENStatisticModes)0, warnings);
        }
    }
}
