using WELRORA.SigmaInterfaces;

namespace WELRORA.Calibration
{
    /// <summary>
    /// Header fields a new calibration run copies into its data: who calibrated which tester with
    /// which software for which customer.
    /// </summary>
    public class CalibrationProperties : ICalibrationPropertiesProvider
    {
        public string SoftwareVersion { get; set; }
        public string UserName { get; set; }
        public string TesterName { get; set; }
        public string TesterSerialNumber { get; set; }
        public string CustomerName { get; set; }
    }
}
