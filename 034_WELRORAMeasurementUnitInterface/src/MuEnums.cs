/*
 * Declares the enumerations exchanged with the measurement unit firmware: light channels, motion
 * axis, unit and sensor states, rotation direction, error codes, device types, sensor slots,
 * analog and digital outputs, front-end registers, chips, EEPROM states and message severities.
 * Every enum here carries FirmwareInterfacePassThroughAttribute with PrefixEachValue set. All but
 * two use a byte underlying type, so their values must lie in 0 to 255. RotationalDirection is
 * signed and MUerrorEnums keeps the default int. Enums that attach CustomEnumTypeConverter give
 * Description text to only some of their members.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using WELRORA.UtilsManaged;

namespace WELRORA.MeasurementUnitInterface
{
    [FirmwareInterfacePassThroughAttribute(PrefixEachValue = true)]
    public enum LightChannel : byte
    {
        /// <summary>
        /// Values are implicit: Light_0 is 0, Light_1 is 1 and Light_Last is 2, one past the last
        /// channel.
        /// </summary>
        Light_0, Light_1, Light_Last
    }

    [FirmwareInterfacePassThroughAttribute(PrefixEachValue = true)]
    public enum MuMotionAxes : byte
    {
        P = 0x70
    }

    [FirmwareInterfacePassThroughAttribute(PrefixEachValue = true)]
    [Flags]
    public enum RMUState : byte
    {
        /// <summary>
        /// Zero is the default of an unset RMUState, so a state never assigned reads as Unknown.
        /// </summary>
        Unknown = 0,
        Idle = 1,
        ChangingSensor = 2,
        Initialize = 3
    }

    [FirmwareInterfacePassThroughAttribute(PrefixEachValue = true)]
    public enum RotationalDirection : sbyte
    {
        /// <summary>
        /// The signed underlying type lets CCW hold -1, the exact negation of CW.
        /// </summary>
        CCW = -1, CW = 1
    }

    /// <summary>
    /// The default int type is needed because codes reach 0x40010, past byte and ushort. The upper
    /// bits group the codes: 0x3xxxx entries are the Storage ones and 0x4xxxx the MU-prefixed ones.
    /// For example, MURotationError 0x40010 is group 4, code 0x10.
    /// </summary>
    [TypeConverter(typeof(CustomEnumTypeConverter<MUerrorEnums>))]
    [FirmwareInterfacePassThroughAttribute(EnumValueDisplayMode = EnumValueDisplayMode.NameOnly, PrefixEachValue = true)]
    public enum MUerrorEnums
    {
        [Description("No error")]
        NoError = 0x0,
        [Description("Command not implemented")]
        CommandNotImplemented = 0x1,
        [Description("Uncategorized error")]
        ErrorNotYetCategorized = 0x3, // Low enough to have a string from day zero
        ErrorEventRequestedNotImplemented = 0x4,

        StorageDoesNotFit = 0x30001,
        StorageIndexBeyondArray = 0x30002,
        StorageAttemptToReadUnInitializedData = 0x30003,

        MU12VPowersupplyFailure = 0x40001,
        MU48VPowersupplyFailure = 0x40002,
        [Description("P-axis failure finding index")]
        MUPaxisFindingIndexFailure = 0x40003,
        MUFindingHeadIndexFailure = 0x40004,

        MUReceiveBufferOverflow = 0x40005,
        MUTouchdownSensorFailure = 0x40008,
        MUTouchdownForceExceeded = 0x40009,
        MUToolProtectOvertravelCountsExceeded = 0x4000A,
        MUShearheightClampIndexFailure = 0x4000B,
        MUShearheightClampCurrentProtection = 0x4000C,

        MUReceiveCommunicationError_Checksum = 0x4000D,
        MUReceiveCommunicationError_LengthTooLong = 0x4000E,
        MUSendBufferOverflow = 0x4000F,

        [Description("Measurement Unit rotation error (redo calibration run?)")]
        MURotationError = 0x40010

    }

    [FirmwareInterfacePassThroughAttribute(PrefixEachValue = true)]
    public enum DeviceType : byte
    {
        RMU = 0,
        PMU = 1,
        SMU = 2,
        /// <summary>
        /// 0xFF, the largest byte value, keeps UNDEFINED apart from the real types 0 to 2.
        /// </summary>
        UNDEFINED = 0xFF
    }

    [FirmwareInterfacePassThroughAttribute(PrefixEachValue = true)]
    public enum SensorId : byte
    {
        /// <summary>
        /// The six slots line up by index with TouchdownSensorVoltage0-5, HeadPositionOpto0-5,
        /// PaxisHomingOpto0-5 and EepromSensor0-5 below.
        /// </summary>
        UnKnown = 0xFF,
        SENSOR0 = 0,
        SENSOR1 = 1,
        SENSOR2 = 2,
        SENSOR3 = 3,
        SENSOR4 = 4,
        SENSOR5 = 5
    }

    [FirmwareInterfacePassThroughAttribute(PrefixEachValue = true)]
    public enum SensorOutput_Ana : byte
    {
        TouchdownSensorVoltage0 = 0,
        TouchdownSensorVoltage1 = 1,
        TouchdownSensorVoltage2 = 2,
        TouchdownSensorVoltage3 = 3,
        TouchdownSensorVoltage4 = 4,
        TouchdownSensorVoltage5 = 5,
        ShearheightclampCurrent = 6,
        Powersupply12V = 7,
        Powersupply48V = 8,
    }

    [FirmwareInterfacePassThroughAttribute(PrefixEachValue = true)]
    public enum SensorOutput_Dig : byte
    {
        HeadPositionOpto0 = 0,
        HeadPositionOpto1 = 1,
        HeadPositionOpto2 = 2,
        HeadPositionOpto3 = 3,
        HeadPositionOpto4 = 4,
        HeadPositionOpto5 = 5,
        HeadRotationClampOpto = 6,
        ShearheightClampOpto = 7,
        /// <summary>
        /// Homing optos follow the six head-position optos and the two clamp optos, so sensor n
        /// maps to 8 + n; sensor 3 gives 0xB.
        /// </summary>
        PaxisHomingOpto0 = 8,
        PaxisHomingOpto1 = 9,
        PaxisHomingOpto2 = 0xA,
        PaxisHomingOpto3 = 0xB,
        PaxisHomingOpto4 = 0xC,
        PaxisHomingOpto5 = 0xD,
    }

    [FirmwareInterfacePassThroughAttribute(PrefixEachValue = true)]
    public enum SensorProperty : byte
    {
        DegreesPerPulse = 0
    }

    [FirmwareInterfacePassThroughAttribute(PrefixEachValue = true)]
    public enum FrontEndRegister : byte
    {
        Reg00_ADC_Out = 0,
        Reg01_ZeroDAC = 1,
        Reg02_GainDAC = 2,
        Reg03_RefLin = 3,
        Reg04_GainVosCfg1 = 4,
        Reg05_Cfg2OverUnder = 5,
        Reg06_Cfg3 = 6,
        Reg07_OutEnblCounter = 7,
        Reg08_AlarmStatus_Out = 8,
    }

    [FirmwareInterfacePassThroughAttribute(PrefixEachValue = true)]
    public enum MuChip : byte
    {
        /// <summary>
        /// Per-sensor EEPROMs start at 0xA, so sensor n is 0xA + n; sensor 2 gives 0xC.
        /// </summary>
        EepromAssignedToMuConfiguration = 0,
        EepromSensor0 = 0xA, EepromSensor1 = 0xB, EepromSensor2 = 0xC,
        EepromSensor3 = 0xD, EepromSensor4 = 0xE, EepromSensor5 = 0xF
    }

    [FirmwareInterfacePassThroughAttribute(PrefixEachValue = true)]
    [TypeConverter(typeof(CustomEnumTypeConverter<MuEepromState>))]
    public enum MuEepromState : byte
    {
        [Description("Ok")]
        NoError = 0,
        [Description("Not found")]
        NotFound = 1,
        [Description("Read/Write error")]
        ReadWriteError = 2,
        Synchronizing = 3,
        Busy = 4,
        [Description("CRC error")]
        CRC_Error = 5,
        Unknown = 6,
        [Description("Cache must be rebuild")]
        MustBeSynchronized = 7,
        /// <summary>
        /// Last is implicit and equals 8, one past MustBeSynchronized.
        /// </summary>
        Last
    }

    [FirmwareInterfacePassThroughAttribute(PrefixEachValue = true)]
    [TypeConverter(typeof(CustomEnumTypeConverter<HeadRotationBearing>))]
    public enum HeadRotationBearing : byte
    {
        /// <summary>
        /// The Description after the comma belongs to AngularContact; Cylindrical has none.
        /// </summary>
        Cylindrical = 0, [Description("Angular contact")] 
        AngularContact = 1
    }

    [FirmwareInterfacePassThroughAttribute(PrefixEachValue = true)]
    public enum HeadRotationPositionDetectFlag : byte
    {
        Small = 0, Wide = 1
    }

    [FirmwareInterfacePassThroughAttribute(PrefixEachValue = true)]
    public enum HomingSensorType : byte
    {
        Pin = 0, Disc = 1
    }

    [FirmwareInterfacePassThroughAttribute(PrefixEachValue = true)]
    [TypeConverter(typeof(CustomEnumTypeConverter<SensorState>))]
    public enum SensorState : byte
    {
        /// <summary>
        /// Here NoError is 1, so a default SensorState reads as Unknown, unlike MuEepromState where
        /// 0 is NoError.
        /// </summary>
        [Description("Unknown")]
        Unknown = 0,
        [Description("Ok")]
        NoError = 1,
        [Description("Not found")]
        NotFound = 2
    }

    [FirmwareInterfacePassThroughAttribute(PrefixEachValue = true)]
    public enum MuMessageTypes : byte
    {
        Msg = 0,
        Warning = 1,
        Error = 2
    }
}
