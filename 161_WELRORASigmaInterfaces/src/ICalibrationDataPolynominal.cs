/*
 * Calibration data held as four coefficients, Factor0 to Factor3, which supports a sanity check
 * and can be replaced through either Update overload.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface ICalibrationDataPolynominal : ICalibrationData, ISupportsSanityCheck
    {
        int GetCalibrationOrder();
        double Factor3 { get; }
        double Factor2 { get; }
        double Factor1 { get; }
        double Factor0 { get; }
        void Update(double factor3, double factor2, double factor1, double factor0);
        /// <summary>
        /// The array is ordered lowest order first, so index 0 belongs with Factor0 and index 3
        /// with Factor3.
        /// </summary>
        void Update(double[] calibrationValuesLowerOrderFirst); 
    }
}
