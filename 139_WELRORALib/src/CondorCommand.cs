/*
 * Maps each command name to a fixed integer code; every code is assigned explicitly, so the order
 * of declaration has no effect on the values.
 */
using System;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    /// <summary>
    /// Enumerator which represents the available commands for the BTQuatro.
    /// </summary>
    [Serializable, ComVisible(false)]
    public enum CondorCommand
    {
        /// <summary>
        /// Members are not in numeric order, and no member takes 0, 7 or 15, so
        /// default(CondorCommand) and casts of those numbers give values with no name.
        /// </summary>
        GetInterfaceVersionTimeStamp = 36, 
        SetLogFile = 37,
        Initialize = 1, 
        HomeAxes = 10, 
        GetState = 4, 
        GetTextualState = 14, 
        GetNumberOfErrors = 34, 
        GetError = 18, 
        ManualControl = 5, 
        ExternalControl = 9, 
        GetPosition = 2, 
        GetLinearPosition = 20, 
        GetRotationalPosition = 21, 
        GetAllPositions = 11, 
        SetPosition = 3, 
        SetLinearPosition = 22, 
        SetRotationalPosition = 23, 
        SetAllPositions = 16, 
        GetCurrentForce = 24, 
        SendMethod = 12, 
        SelectSensorByMethod = 13, 
        SelectSensorByIndex = 32, 
        StartTesting = 6, 
        RetrieveMeasurementResults = 8, 
        Reset = 17, 
        RecoverFromToolProtectionError = 25, 
        Abort = 19, 
        SetLight = 26, 
        GetWorkAreaLinearAxis = 27, 
        GetWorkAreaRotationalAxis = 28, 
        GetIndexCurrentSensor = 29, 
        GetNumberOfSensors = 30, 
        GetSensorInfo = 31, 
        NullADConverter = 33,
        SetDefaultToolProtectionLimit = 35,
        SetResultsDirectory = 38,
        GetMaxNumberOfAxes = 39,
        /// <summary>
        /// The highest code is 40, and no two members share a value.
        /// </summary>
        GetAxisInformation = 40,
    }
}
