/*
 * Extends the shared report data for dimensional calibration reports with a camera serial number,
 * a calibration sheet that carries a target value, and entries that each carry a target.
 */
using System.Collections.Generic;

namespace WELRORA.SigmaInterfaces
{
    public interface ICalibrationDataForDimensionalReports : ICalibrationDataForReportsBase
    {
        string CameraSerialNumber { get; }
        ICalibrationToolSetWithTargetValue CalibrationSheet { get; }
        List<ICalibrationValueEntryWithTarget> CalibrationEntries { get; }
    }
}
