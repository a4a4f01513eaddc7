// This file was generated using Communication.exe - Version "5.17.26194.1"
using System;

namespace WELRORA.MeasurementUnitInterface
{
    /// <summary>
    /// Bootloader command codes. RetrieveType uses 0x14, the same value as
    /// commandGroupMU.RetrieveType, while the other codes here sit at 0 to 5.
    /// </summary>
    public enum commandGroupBootLoader : byte
    {
        /// <summary>
        /// Carries one SOH/EOT-wrapped PIC32 bootloader frame (see Pic32Bootloader) to or from
        /// the measurement unit's bootloader.
        /// </summary>
        Pic32BootloaderProgramming = 0x0,
        /// <summary>
        /// READ_BOOT_INFO through JMP_TO_APP run consecutively from 1 to 5.
        /// </summary>
        READ_BOOT_INFO = 0x1,
        ERASE_FLASH = 0x2,
        PROGRAM_FLASH = 0x3,
        READ_CRC = 0x4,
        JMP_TO_APP = 0x5,
        RetrieveType = 0x14,
    }

    /// <summary>
    /// Command codes of this group. Many share their value with the like-named event in
    /// eventGroupMU: GetEepromConfig and EepromConfig are both 0x6, and GetDeviceType and
    /// DeviceType are both 0x17. The pairing does not hold everywhere, though, since ClampTool is
    /// 0x4 while ToolClamped is 0x5.
    /// </summary>
    public enum commandGroupMU : byte
    {
        SubscribeToEvent = 0x0,
        SendEventOnce = 0x1,
        Initialize = 0x2,
        ClampTool = 0x4,
        ClearEeprom = 0x5,
        GetEepromConfig = 0x6,
        StoreEepromData = 0x7,
        RetrieveEepromData = 0x8,
        PushEepromData = 0x9,
        SetUserData = 0xA,
        StartHoming = 0xE,
        TestTouchdownFunctionality = 0xF,
        RetrieveSensorSpecialRegisterValue = 0x10,
        RetrieveAmbientSensorTemperature = 0x11,
        SetSensorSpecialRegisterValue = 0x12,
        EnableFrontEndTestPin = 0x13,
        RetrieveType = 0x14,
        SetTypeAndReboot = 0x15,
        GetDeviceType = 0x17,
        SetWorkArea = 0x1E,
        MoveWithoutProfileRotational = 0x1F,
        MoveAbsPositionRotational = 0x20,
        MoveRelPositionRotational = 0x21,
        ClearError = 0x22,
        StartBootloader = 0x23,
        OpenCommunicationChannel = 0x24,
        AbortAllMotion = 0x25,
        ClearWorkArea = 0x26,
        RetrieveTouchdownSensorADC = 0x27,
        NullOvertravel = 0x28,
        SetTouchdownOvertravelLimit = 0x29,
        SetToolProtectUpperLimit = 0x2A,
        SetOvertravelCalibrationParams = 0x2B,
        EnableTouchdownOvertravelLimit = 0x2C,
        EnableToolProtect = 0x2F,
        PushSectionEepromData = 0x30,
        GetTestPin = 0x31,
        MoveAbsPositionRotationalExtended = 0x32,
        SetMaxVelocityInDegreesPerSecond = 0x35,
        RebuildCache = 0x36,
        SetLight = 0x37,
        EnableLight = 0x38,
        SetTouchdownFunctionalityTestPinValue = 0x39,
        /// <summary>
        /// From 0x80 on, several codes again match same-valued events. For example,
        /// MoveBetweenSensorsPosition and MoveBackToSensorPosition are 0x86 and 0x87 in both enums.
        /// </summary>
        SelectSensorByPosition = 0x80,
        RetrieveState = 0x81,
        RetrieveSensorState = 0x82,
        SetSensorProperty = 0x83,
        RetrieveSensorEepromState = 0x84,
        SetHomingSensorType = 0x85,
        MoveBetweenSensorsPosition = 0x86,
        MoveBackToSensorPosition = 0x87,
        ClampHeadRotation = 0x8C,
        SetShearHeightClampCurrent = 0x8D,
        SendHeadRotationHysteresisCompensation = 0x8E,
        HeadRotationStartCalibrationRun = 0x8F,
        SendHeadRotationReferencePositions = 0x90,
        GetSensorOutput_Analog = 0x92,
        GetSensorOutput_Digital = 0x93,
        GetSensorOutput_AllDigital = 0x94,
        GetShearHeightClampEncoderCounter = 0x95,
        ManualSelectSensor = 0x97,
        EnableAxis = 0x9A,
        SetTypeHeadRotationPositionDetectFlag = 0x9B,
        SetTypeHeadRotationBearing = 0x9C,
        SetI2tShearHeightClampMotorCurrentLimit = 0x9D,
    }

    /// <summary>
    /// A value identifies an event only within this enum, because the same number can name an
    /// unrelated command: 0x15 is ErrorOccurred here but SetTypeAndReboot in commandGroupMU.
    /// </summary>
    public enum eventGroupMU : byte
    {
        EepromCleared = 0x2,
        ProtocolVersionInfo = 0x3,
        SoftwareVersionInfo = 0x4,
        ToolClamped = 0x5,
        EepromConfig = 0x6,
        EepromStored = 0x7,
        EepromData = 0x8,
        EepromPushed = 0x9,
        EepromProgress = 0xA,
        ToolProtectOvertravelForceExceeded = 0xB,
        ToolProtectOvertravelRevoked = 0xC,
        NullOvertravelRejectedBecauseOfToolProtect = 0xD,
        TouchdownForceExceeded = 0xE,
        TestTouchdownFunctionalityResult = 0xF,
        SensorSpecialRegisterValue = 0x10,
        AmbientSensorTemperature = 0x11,
        UserData = 0x12,
        Type = 0x14,
        ErrorOccurred = 0x15,
        DeviceType = 0x17,
        CommandNotImplemented = 0x18,
        ExternalTouchdownForceExceeded = 0x19,
        ExternalTouchdownForceExceededRevoked = 0x1A,
        HomingResult = 0x1F,
        SensorSpecificErrorOccurred = 0x20,
        Initialized = 0x21,
        BuildTime = 0x22,
        ReadyPositioning = 0x23,
        NoHardwareAvailableToDriveMotor = 0x24,
        PositionCannotBeReached = 0x25,
        TouchdownSensorADC = 0x27,
        TouchdownSensorRange = 0x28,
        PositionRotational = 0x29,
        VelocityRotational = 0x2A,
        WrongCalibrationParams = 0x2B,
        TestPinState = 0x31,
        CurrentTouchdownOvertravelLimit = 0x32,
        CurrentToolProtectUpperLimit = 0x33,
        RebuildCacheReady = 0x36,
        /// <summary>
        /// CurrentSensor shares 0x80 with SelectSensorByPosition. State and SensorState share 0x81
        /// and 0x82 with RetrieveState and RetrieveSensorState.
        /// </summary>
        CurrentSensor = 0x80,
        State = 0x81,
        SensorState = 0x82,
        SensorEepromState = 0x84,
        MoveBetweenSensorsPosition = 0x86,
        MoveBackToSensorPosition = 0x87,
        HeadRotationClamped = 0x8C,
        HeadRotationHysteresisCompensation = 0x8E,
        HeadRotationInitializationRunCompleted = 0x8F,
        HeadRotationReferencePositions = 0x90,
        /// <summary>
        /// These three mirror the GetSensorOutput commands at 0x92 to 0x94.
        /// </summary>
        SensorOutput_Analog = 0x92,
        SensorOutput_Digital = 0x93,
        SensorOutput_AllDigital = 0x94,
        ShearHeightClampEncoderCounter = 0x95,
    }
}
