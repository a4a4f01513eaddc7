/*
 * Two error-code enums: one for sensor assemblies, tagged with the SensorAssembly category, and
 * one for force sensors, tagged with the Sensors category.
 */
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SensorAssemblies
{
    [ErrorCategory(ErrorCategory.SensorAssembly)]
    public enum SensorAssemblyErrors
    {
        Unkown = 0,

        NoSensorInSensorAssembly = 2,

        LookupvalueNotFoundException = 3,

        OffsetMustBeZero = 4,

// ReSharper disable once InconsistentNaming
        FrontEndDataMissing = 5,

        CannotStoreSensorDataInEeprom = 6,


    }
}

[ErrorCategory(ErrorCategory.Sensors)]
public enum ApplicationErrorsForceSensor
{
    Unknown = 0,

    /// <summary>
    /// Takes the implicit value 1, and the next member takes 2, because only Unknown is given a
    /// number.
    /// </summary>
    PAxisConfigurationException,

    TouchdownSensorNotYetCalibrated,


}
