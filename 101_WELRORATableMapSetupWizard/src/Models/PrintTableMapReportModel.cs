/*
 * Plain data for a printed table map report: serial numbers, accuracy in micrometres and free
 * text. It uses auto-properties and raises no change notification.
 */
namespace WELRORA.TableMapSetupWizard.Models
{
    public class PrintTableMapReportModel
    {
        public string TesterSerialNumber { get; set; }
        public string PlateSerialNumber { get; set; }

        public double TableMapAccuracyInMicron { get; set; }
        public string Remark { get; set; }
        public string CalibrationEngineer { get; set; }
        public string CustomerData { get; set; }
    }
}
