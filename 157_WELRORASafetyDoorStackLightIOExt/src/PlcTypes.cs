namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
    /// <summary>
    /// Inputs of the PLC, one bit each: InputNN is bit NN-1 (DM161 module 1: inputs 1-8, module 2:
    /// inputs 9-16). The leadframe handling module uses the first four inputs of module 2.
    /// </summary>
    [System.Flags]
    public enum tSystemInputs : uint
    {
        None = 0,
        Input04 = 1u << 3,
        Input05 = 1u << 4,
        Input06 = 1u << 5,
        Input07 = 1u << 6,
        Input08 = 1u << 7,
        iLeadframeDetected = 1u << 8,
        iGrippersOpen = 1u << 9,
        iMaskDown = 1u << 10,
        iMaskUp = 1u << 11,
        Input13 = 1u << 12,
        Input14 = 1u << 13,
        Input15 = 1u << 14,
        Input16 = 1u << 15,
    }

    /// <summary>
    /// Outputs of the PLC, one bit each: OutputNN is bit NN-1, laid out as the inputs.
    /// </summary>
    [System.Flags]
    public enum tSystemOutputs : uint
    {
        None = 0,
        Output05 = 1u << 4,
        Output06 = 1u << 5,
        Output07 = 1u << 6,
        Output08 = 1u << 7,
        oClampGrippers = 1u << 8,
        oClampMask = 1u << 9,
        oClampLeadframeWithVacuum = 1u << 11,
        Output13 = 1u << 12,
        Output14 = 1u << 13,
        Output15 = 1u << 14,
        Output16 = 1u << 15,
    }

    /// <summary>
    /// Alarm number of the PLC's system master.
    /// </summary>
    public enum tSystemAlarms : uint
    {
        NoAlarm = 0,
    }

    /// <summary>
    /// State word of the PLC's system master: the options the PLC has and its safety state.
    /// </summary>
    [System.Flags]
    public enum tSystemState : uint
    {
        None = 0,
        OptionExtendedIoPresent = 1u << 0,
        OptionSafetyPresent = 1u << 1,
        OptionLeadframeHandlingModulesPresent = 1u << 2,
        OptionBalluffPresent = 1u << 3,
        SystemSafe = 1u << 8,
        EmergencyOk = 1u << 9,
        GuardsOk = 1u << 10,
        GuardsOpenRequest = 1u << 11,
    }

    /// <summary>
    /// Status word of an LMC axis (the servo of the leadframe handling module).
    /// </summary>
    [System.Flags]
    public enum _LMCAXIS_STATUS : uint
    {
        None = 0,
        IsReferenced = 1u << 0,
        InPosition = 1u << 1,
    }

    /// <summary>
    /// Commands of the PLC's servo controller.
    /// </summary>
    public enum tServoCommands : uint
    {
        Sc_ControllerOff = 0,
        Sc_ControllerOn = 1,
        Sc_Reference = 2,
        Sc_MoveAbs = 3,
        Sc_StopMovement = 4,
    }

    /// <summary>
    /// Told of every change of the PLC's inputs or outputs.
    /// </summary>
    public interface ISystemInputsOrOutputsChangedEventHandler
    {
        void HandleSystemInputsChanged(tSystemInputs inputs);
        void HandleSystemOutputsChanged(tSystemOutputs outputs);
    }

    /// <summary>
    /// Told whether the servo must be homed, on every status update of the servo.
    /// </summary>
    public interface IMustBeHomedEventHandler
    {
        void HandleMustBeHomedStateChanged(bool mustBeHomed);
    }
}
