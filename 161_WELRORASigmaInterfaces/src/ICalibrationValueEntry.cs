/*
 * One calibration reading: its index, the time it was taken and the measured value.
 */
using System;

namespace WELRORA.SigmaInterfaces
{
    public interface ICalibrationValueEntry
    {
        int Index { get; }
        DateTime Time { get; }
        double Value { get; }
    }
}
