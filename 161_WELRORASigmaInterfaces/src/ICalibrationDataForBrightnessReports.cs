/*
 * Extends the shared report data with what a brightness calibration report needs: the camera
 * serial number, the lux meter tool set, a target fraction and the brightness entries.
 */
using System.Collections.Generic;

namespace WELRORA.SigmaInterfaces
{
    public interface ICalibrationDataForBrightnessReports : ICalibrationDataForReportsBase
    {
        string CameraSerialNumber { get; }
        ICalibrationToolSet LuxMeter { get; }
        double TargetBiasPlus3SigmaFraction { get; }
        List<ICalibrationValueEntryBrightness> CalibrationEntries { get; }
    }
}
