namespace WELRORA.TesterInterface
{
    /// <summary>
    /// Events of the Generic group (group byte 1). The numbers are those the tester simulator puts
    /// on the wire; an event that answers a command shares that command's code in
    /// commandGroupGeneric (UserData 7, Temperature 13, ExternalInput 16, TimeSinceStart 21,
    /// SigmaConfigurationFlags 23).
    /// </summary>
    public enum eventGroupGeneric : byte {
        ErrorOccurred = 0x01,
        Message = 0x02,
        CommandNotImplemented = 0x04,
        ExternalTrigger = 0x06,
        UserData = 0x07,
        Light = 0x0A,
        Led = 0x0B,
        Temperature = 0x0D,
        ExternalInput = 0x10,
        GPInChanged,
        GPOutValue,
        TimeSinceStart = 0x15,
        SigmaConfigurationFlags = 0x17,
        EmergencySwitchApplied = 0x19,
        DoorSwitchStatus,
        /// <summary>
        /// Climate values: sensor id, temperature and humidity, each with its has-sensor flag.
        /// </summary>
        Environment = 0x1B,
   };

    /// <summary>
    /// Events of the Motion group (group byte 2). Like the other event groups they start at 0x02,
    /// since 0 and 1 are the SubscribeToEvent and SendEventOnce commands that name them. Nearly
    /// every motion event starts with the axis byte.
    /// </summary>
    public enum eventGroupMotion : byte {
        PositionLinear = 0x02,
        VelocityLinear,
        MotionStatus,
        MotionAxisEnabled,
        HomingDone,
        PropertiesLinearWorkArea,
        BlockWithDetailedPositionInformation,
        ReadyPositioning,
        ReadyPositioning2,
        Temperature,
        LocationFromReference,
        CalibrationRunCompleted,
        SegmentPosition,
        DriverFirmwareVersion,
        DriverApplicationID,
        JoystickMotionStateChanged,
        HomingOpto,
        StageCalibrationMapEnabled,
        HoldForceReached,
        HoldForceDropped,
        EndOfTest,
        FallbackDetected,
        MotionError,
        FollowingError,
        TrajectorySample,
   };

    /// <summary>
    /// Events of the Joysticks group (group byte 3). Buttons travel as a 16-bit JoystickButtons
    /// value; JoystickValue and ZeroPoint start with the JoystickAxes byte.
    /// </summary>
    public enum eventGroupJoysticks : byte {
        ButtonPressed = 0x02,
        JoystickValue,
        ButtonReleased,
        ZeroPoint,
   };

    /// <summary>
    /// Events of the MUAndMotion group (group byte 9). The rotational velocity factor answers
    /// commandGroupMUAndMotion.GetRotationalVelocityCorrectionFactor and shares its code.
    /// </summary>
    public enum eventGroupMUAndMotion : byte {
        concentricity_correction_rot_vel_factor = 0x03,
        homing_finished = 0x05,
   };

    /// <summary>
    /// Events of the MeasurementUnitControl group (group byte 7).
    /// </summary>
    public enum eventGroupMeasurementUnitControl : byte {
        HeadAttached = 0x02,
        RecoveringFromCommError,
        ChecksumCommError,
        RecoveringFromErrorAborted,
   };

    /// <summary>
    /// Events of the Test group (group byte 0). The echo and debug events share the code of the
    /// command in commandGroupTest that they answer.
    /// </summary>
    public enum eventGroupTest : byte {
        GenericDebugData = 0x1D,
        DebugValues = 0x1E,
        BulkDataToDsp = 0x50,
        BulkEchoData,
        BulkDataFromDsp,
        ControlEchoData,
   };
}
