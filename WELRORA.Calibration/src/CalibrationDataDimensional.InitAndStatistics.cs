using System;
using WELRORA.SigmaInterfaces;
using WELRORA.Statistics;

namespace WELRORA.Calibration
{
    public partial class CalibrationDataDimensional
    {
        /// <summary>
        /// A new run for the camera: one-year due time, header fields from the provider, and a
        /// certificate id made of the camera serial number and a minute-resolution timestamp.
        /// </summary>
        public static CalibrationDataDimensional Init(ICameraApi camera, ICalibrationPropertiesProvider calibrationProperties)
        {
            var time = DateTime.Now;
            return new CalibrationDataDimensional
            {
                Time = time,
                DueTime = time + TimeSpan.FromDays(365),
                SoftwareVersion = calibrationProperties?.SoftwareVersion,
                UserName = calibrationProperties?.UserName,
                TesterName = calibrationProperties?.TesterName,
                TesterSerialNumber = calibrationProperties?.TesterSerialNumber,
                CustomerName = calibrationProperties?.CustomerName,
                CertificateId = $"{camera.SerialNumber}_{time:yyyyMMdd_HHmm}",
                CameraSerialNumber = camera.SerialNumber,
                CalibrationSheet = new CalibrationToolSetWithTargetValue()
            };
        }

        /// <summary>
        /// Statistics of the entry values against the target value of the calibration sheet.
        /// </summary>
        public void UpdateStatistics()
        {
            Statistics = new GeneralStatistics(CalibrationSheet?.TargetValue ?? 0, EntryValues);
        }
    }
}
