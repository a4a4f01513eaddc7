/*
 * Editable current settings of one sensor, keyed by serial number, holding its assigned method and
 * form and serialized calibration data; ISPCSensorHistory mirrors it read-only.
 */
namespace WELRORA.SharedClasses
{
    using System;

    public interface ISPCSensorSetting
    {
        int SensorSettingNr { get; set; }

        string SensorSerialNr { get; set; }

        DateTimeOffset CreationDateTime { get; }

        DateTimeOffset ModificationDateTime { get; set; }

        int? MethodNr { get; set; }

        int? FormNr { get; set; }

        bool CalibrationChanged { get; set; }

        byte[] SensorObject { get; set; }

        byte[] CalibrationMeasurements { get; set; }
    }
}
