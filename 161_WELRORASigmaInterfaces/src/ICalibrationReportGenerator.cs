/*
 * Shows a calibration report from a template path, a title and a unit. It has one overload for
 * brightness data and one for dimensional data.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface ICalibrationReportGenerator
    {
        /// <summary>
        /// Both overloads take the previous and the current calibration data of the same kind, and
        /// an edit flag that is passed as given.
        /// </summary>
        void ShowCalibrationReport(
            string pathToTemplate,
            string reportTitle,
            string unit,
            ICalibrationDataForBrightnessReports previousCalibrationData,
            ICalibrationDataForBrightnessReports calibrationData,
            bool edit);

        void ShowCalibrationReport(
            string pathToTemplate,
            string reportTitle,
            string unit,
            ICalibrationDataForDimensionalReports previousCalibrationData,
            ICalibrationDataForDimensionalReports calibrationData,
            bool edit);
    }
}
