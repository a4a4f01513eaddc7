/*
 * Read-only snapshot of a sensor setting at one history number, with its serialized sensor object
 * and calibration measurements as bytes.
 */
namespace WELRORA.SharedClasses
{
    using System;

    public interface ISPCSensorHistory
    {
        int HistoryNr { get; }

        int SensorSettingNr { get; }

        string SensorSerialNr { get; }

        DateTimeOffset ModificationDateTime { get; }

        int? MethodNr { get; }

        int? FormNr { get; }

        bool CalibrationChanged { get; }

        byte[] SensorObject { get; }

        byte[] CalibrationMeasurements { get; }
    }
}
