using WELRORA.Statistics;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Class that holds calibration reference statistics
    /// </summary>
    public class CalibrationReferenceStatistics 
    {
        /// <summary>
        /// The Reference Value in Microns
        /// </summary>
        public double ReferenceValue { get; set; }
        /// <summary>
        /// General statistics taken from the WELRORA.Statistics DLL
        /// </summary>
        public GeneralStatistics ReferenceStatistics { get; set; }

        /// <summary>
        /// Returns the Calibration Reference Statistic Class
        /// </summary>
        /// <param name="_referenceValue"></param>
        /// <param name="_maxreferenceValue"></param>
        public CalibrationReferenceStatistics(double _referenceValue, double _maxreferenceValue)
        {
            // The reference value is kept both here and as the comparison value of the statistics,
            // so both must be set from the same argument.
            ReferenceValue = _referenceValue;
            //Input the value of the reference used for the calibration
            ReferenceStatistics = new GeneralStatistics();
            // Measurements added later are compared against this value, so it has to be set before
            // any call to AddMeasurement.
            ReferenceStatistics.compvalue = _referenceValue;
            //Percentage of the value of the reference used for the calibration to attain 

            ReferenceStatistics.PercentageComparison = _maxreferenceValue;
        }
        /// <summary>
        /// Adds a measurement to the General Statistics class
        /// </summary>
        /// <param name="measurement"></param>
        public void AddMeasurement(double measurement)
        {
            //start to collecting data here
            ReferenceStatistics.AddorDelWeighted(measurement, false, true, ENStatisticModes.enBothAtms, false);
        }

    }
}
