/*
 * Declares the shared contracts for the high-force motion platform. Callback interfaces let
 * subsystems receive events such as axis position, safety states, Keyence sensor output, joystick
 * values and servo controller state. The enums cover commands, flags, PLC inputs and outputs,
 * alarms and error codes. Several enums carry CustomEnumTypeConverter and Description attributes,
 * which pair members with readable text. In enums without explicit numbers, values follow
 * declaration order, so adding or moving a member renumbers every later one.
 */
using System;
using System.ComponentModel;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    public interface ILMCAxisEventHandler
    {
        void HandleEventActualPosition(double position);
    }

    #region "SystemMasterControl"
    public interface ISystemMasterEventHandler
    {
        void HandleEventEmergencyActive(bool flagIsSet);

        void HandleEventGuardsOpenRequest(bool flagIsSet);
        void HandleEventGuardsOk(bool flagIsSet);
        void HandleEventUnsafe(bool @unsafe);
        /// <summary>
        /// Unlike the other handlers in this interface, this one returns a bool to its caller.
        /// </summary>
        bool HandleEventSlowSpeedModeActive(bool flagIsSet);

    }
    #endregion

    #region "Keyence"
    public interface IKeyenceDataEventHandler
    {
        void HandleEventOutputHighSet(bool flagIsSet);
    }

    /// <summary>
    /// A Flags enum with the distinct bits 1 and 2, so a state with both thresholds active is 3.
    /// </summary>
    [TypeConverter(typeof(CustomEnumTypeConverter<KeyenceOutputs>))]
    [Flags]
    public enum KeyenceOutputs
    {
        [Description("Keyence sensor detects a value above HIGH threshold")]
        KeyenceOutputsHighActive = 1,

        [Description("Keyence sensor detects a value below LOW threshold")]
        KeyenceOutputsLowActive = 2
    }

    [TypeConverter(typeof(CustomEnumTypeConverter<KeyenceDataCommand>))]    
    public enum KeyenceDataCommand
    {
        /// <summary>
        /// Implicit values 0 to 6 in declaration order.
        /// </summary>
        Kc_GetMeasuredValue,
        Kc_GetErrorState,
        Kc_GetOutputState,
        [Description("Reset (NULL) the current value")]
        Kc_SetPresetValue,
        Kc_SetResponseTimeFast,
        Kc_GetDataNumber,
        Kc_ExecutePreset
    }
    #endregion

    #region "JoystickConverter"
    public interface IJoystickConverterEventHandler
    {
        void HandleEventJoystickInputValue(double value);

        void HandleEventJoystickMaxConvertedSpeed(double value);

    }
    #endregion

    #region "ServoController"
    /// <summary>
    /// Callbacks for servo controller state. The command-status callback passes a
    /// ServoControllerCommand value declared below.
    /// </summary>
    public interface IServoControllerEventHandler
    {
        void OnServoControllerBusyFlag(bool busyFlagIsSet);
       
        void OnServoControllerLatchedPositionChanged(bool latchedPositionChangedIsSet);
        
        void OnServoControllerIsReferenced(bool isReferencedIsSet);

        void OnServoControllerAxisPoweredOn(bool poweredOn);

        void OnServoControllerAxisBlockedInDirection(ExternalMotionPlatformMotionDirection blockedDirection);

        void OnServoControllerCommandStatusChanged(ServoControllerCommand Value);
    }

    /// <summary>
    /// Explicit values: 0 means the PLC can take a command and 1 means it is busy.
    /// </summary>
    [TypeConverter(typeof(CustomEnumTypeConverter<ServoControllerCommandBusyFlag>))]
    public enum ServoControllerCommandBusyFlag
    {
        [Description("PLC is ready to receive a command")]
        ServoControllerCommandBusyFlagInActive = 0,
        [Description("PLC is busy with a command")]
        ServoControllerCommandBusyFlagActive = 1
    }

    /// <summary>
    /// Sc_Undefined is 0, the default for an unset field of this type. The other members follow in
    /// order, giving Sc_Joystick = 12 and Sc_MoveToLatchedPos = 13.
    /// </summary>
    [TypeConverter(typeof(CustomEnumTypeConverter<ServoControllerCommand>))]
    public enum ServoControllerCommand
    {
        Sc_Undefined,
        [Description("Turn controller ON")]
        Sc_ControllerOn,
        [Description("Turn controller OFF")]
        Sc_ControllerOff,
        Sc_Reference,
        Sc_StopMovement,
        Sc_MoveAbs,
        Sc_MoveRel,
        Sc_Encoder0,
        Sc_MoveEndless,
        Sc_TunePos1,
        Sc_TunePos2,
        Sc_TunePos12,
        Sc_Joystick,
        Sc_MoveToLatchedPos
    }

    /// <summary>
    /// Explicit values: 0 means the latch position was cleared and 1 means a new one was set.
    /// </summary>
    [TypeConverter(typeof(CustomEnumTypeConverter<ServoControllerLatchPositionChangedFlag>))]
    public enum ServoControllerLatchPositionChangedFlag
    {
        [Description("LatchPosition Cleared")]
        ServoControllerCommandLatchPositionCleared = 0,
        [Description("New LatchPosition was set")]
        ServoControllerCommandLatchPositionSet = 1

     }
    #endregion

    /// <summary>
    /// Declared without an access modifier, so it is internal to this assembly. The handler is
    /// passed with in, so the implementing method cannot reassign the caller's reference.
    /// </summary>
    interface INeedsExternalMotionPlatformEventHandlerEventHandler
    {
        void SetExternalMotionPlatformEventHandlerEventHandler(in IExternalMotionPlatformEventHandler externalMotionPlatformEventHandler);
    }

    #region "PlcIoModule"

    /// <summary>
    /// Flags mask of input states; members combine with | and are tested with &amp;. The
    /// emergency-stop members are computed as 1 &lt;&lt; (3 * 8 + bit): iEstopButton1 = 1 &lt;&lt;
    /// 24 = 0x1000000, iEstopButton2 = 0x2000000 and iEstopButton3 = 0x4000000. None = 0 is the
    /// empty mask.
    /// </summary>
    [Flags]
    public enum tSystemInputs : uint
    {
        None = 0,
        //%I0.0
        iGuardsLockRequest = 0x0001,

        //%I0.1
        iGuardsUnLockRequest = 0x0002,

        //%I1.0
        StartButton = 0x10000,

        //%I1.1
        StopButton = 0x20000,

        //%I1.2
        ResetButton = 0x40000,

        //%I3.0
        iEstopButton1 = 1 << (3 * 8 + 0),

        //%I3.1
        iEstopButton2 = 1 << (3 * 8 + 1),

        //%I3.2
        iEstopButton3 = 1 << (3 * 8 + 2),

        //%I4.2,
        iSguardSwitch1 = 0x8000000,

        //%I4.3,
        iSguardSwitch2 = 0x10000000,

        //% Q7.0
        oEnableServo = 0x40000000

    }
    /// <summary>
    /// Flags mask with one bit per output, from 0x1 to 0x8. For example, both unlock outputs
    /// together are 0x4 | 0x8 = 0xC.
    /// </summary>
    [Flags]
    public enum tSystemOutputs : uint
    {
        None = 0,
        // % Q5.0
        oLedButtonWhite = 0x0001,

        // % Q5.1
        oLedButtonBlue = 0x0002,

        // % Q5.2
        oUnlockGuard1 = 0x0004,

        // % Q5.3
        oUnlockGuard2 = 0x0008,
    }

    /// <summary>
    /// Not a Flags enum: each value names a single alarm. Implicit numbering from Alarm_NoAlarms =
    /// 0 gives Alarm_SGuard2Open = 6, Alarm_ServoXdirDriverError = 7 and Alarm_ServoPslowSpeedError
    /// = 26.
    /// </summary>
    [TypeConverter(typeof(CustomEnumTypeConverter<tSystemAlarms>))]
    public enum tSystemAlarms : uint
    {           //1st Level Alarms (Safety) = For safety procedure or HW defects
        [Description("State OK")]
        Alarm_NoAlarms = 0,
        [Description("Reset safety (stop button)")]
        Alarm_ResetSafety,
        [Description("Emergency stop 1 active")]
        Alarm_Estop1Active,
        [Description("Emergency stop 2 active")]
        Alarm_Estop2Active,
        [Description("Slow speed mode key disconnected")]
        Alarm_SlowModeKey,
        [Description("Safety guard 1 open")]
        Alarm_SGuard1Open,
        [Description("Safety guard 2 open")]
        Alarm_SGuard2Open,

        //2nd Level Alarms (Error) = error in application controlling failure recognition
        [Description("Servo x driver error")]
        Alarm_ServoXdirDriverError,
        [Description("Servo x min/max error")]
        Alarm_ServoXdirMinMaxError,
        [Description("Servo x not homed/referenced")]
        Alarm_ServoXdirNotReferenced,
        [Description("Servo x not available")]
        Alarm_ServoXnotAvailable,

        [Description("Servo y driver error")]
        Alarm_ServoYdirDriveError,
        [Description("Servo y min/max error")]
        Alarm_ServoYdirMinMaxError,
        [Description("Servo y not homed/referenced")]
        Alarm_ServoYdirNotReferenced,
        Alarm_ServoYnotAvailable,

        [Description("Servo z driver error")]
        Alarm_ServoZdirDriveError,
        [Description("Servo z min/max error")]
        Alarm_ServoZdirMinMaxError,
        [Description("Servo z not homed/referenced")]
        Alarm_ServoZdirNotReferenced,
        [Description("Servo z not available")]
        Alarm_ServoZnotAvailable,

        [Description("Servo p driver error")]
        Alarm_ServoPdirDriveError,
        [Description("Servo p min/max error")]
        Alarm_ServoPdirMinMaxError,
        [Description("Servo p not homed/referenced")]
        Alarm_ServoPdirNotReferenced,
        [Description("Servo p not available")]
        Alarm_ServoPnotAvailable,

        [Description("Servo x slow speed error")]
        Alarm_ServoXslowSpeedError,
        [Description("Servo y slow speed error")]
        Alarm_ServoYslowSpeedError,
        [Description("Servo z slow speed error")]
        Alarm_ServoZslowSpeedError,
        [Description("Servo p slow speed error")]
        Alarm_ServoPslowSpeedError
     }
    #endregion

    #region "Utils"

    /// <summary>
    /// The ErrorCategory attribute ties these codes to the ExternalMotionPlatformGen2 category.
    /// Members up to TriggerDistanceLessThan0 take 0 to 9 implicitly, matching their trailing
    /// comments. NotAllowedWhenTouchdownIsActive is set to 11 explicitly, so no member has the
    /// value 10.
    /// </summary>
    [ErrorCategory(ErrorCategory.ExternalMotionPlatformGen2)]
    public enum ApplicationErrors
    {
        Unknown,                    //0
        InitializationError,        //1
        SigmaTekCommunicationError, //2
        SigmaCommunicationError,    //3
        NoNetworkAdapterConfigured, //4
        MustBeHomedFirst,//5
        CommandNotSupported, //6
        ClampingFailed, //7
        SpringConstantLessThan0, //8
        TriggerDistanceLessThan0, //9
        NotAllowedWhenTouchdownIsActive = 11,
    }
    #endregion


}
