using System;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
    // The loader PLC's types (Sigmatek file Plc_definitions.h), with the members this part reads.

    /// <summary>
    /// State word of the loader PLC's system master.
    /// </summary>
    [Flags]
    public enum tSystemState : uint
    {
        None = 0,
        SystemInitialized = 1u << 0,
        SystemRunning = 1u << 1,
        SystemStopping = 1u << 2,
        MagazinePresent = 1u << 3,
        AdjustMotorsPresent = 1u << 4,
        ExternallyControlled = 1u << 5,
    }

    /// <summary>
    /// Alarm number of the loader PLC's system master (0: no alarm).
    /// </summary>
    public enum tSystemAlarms : uint
    {
        Alarm_None = 0,
        Alarm_LeadframeNotOutMag = 1,
        Alarm_TimeOutBeltsInfeed = 2,
        Alarm_CilInjectorTimeOut_In = 3,
    }

    /// <summary>
    /// Commands to the loader controller; Lc_Idle when none is pending.
    /// </summary>
    public enum tLoaderCommands : uint
    {
        Lc_Idle = 0,
        Lc_CancelAction = 1,
        Lc_GoToFirstSlot = 2,
        Lc_GoToNewSlotNr = 3,
        Lc_LeadframeToTester = 4,
        Lc_LeadframeFromTester = 5,
        Lc_ChangeMagazine = 6,
        Lc_InfeedMagazine = 7,
        Lc_DischargeMagazine = 8,
        Lc_GetSlotOccupancy = 9,
        Lc_RollersUp = 10,
    }

    /// <summary>
    /// Step of the loader controller's current action; Las_ActionReady when it is done.
    /// </summary>
    public enum tLoaderActionSteps : uint
    {
        Las_Undefined = 0,
        Las_ActionBusy = 1,
        Las_ActionReady = 2,
    }

    /// <summary>
    /// Input word of the loader.
    /// </summary>
    [Flags]
    public enum tLoaderInputs : uint
    {
        None = 0,
        iMagazinePresentUp = 1u << 0,
        iMagazinePresentDown = 1u << 1,
        iBottomCheck = 1u << 2,
    }

    /// <summary>
    /// Output word of the loader.
    /// </summary>
    [Flags]
    public enum tLoaderOutputs : uint
    {
        None = 0,
        oLedStartButton = 1u << 0,
        oLedPauseButton = 1u << 1,
    }

    /// <summary>
    /// State word of an air cylinder: its end switches.
    /// </summary>
    [Flags]
    public enum tAirCylinderState : uint
    {
        None = 0,
        EndSwitchIn = 1u << 0,
        EndSwitchOut = 1u << 1,
    }

    /// <summary>
    /// Commands to an adjustment motor (AdjustMotor.h); 0 when none is pending.
    /// </summary>
    public enum tAdjustMotorCommand : uint
    {
        Amc_Undefined = 0,
        GotoManualPosition = 1,
    }

    /// <summary>
    /// State word of a two-quadrant motor.
    /// </summary>
    [Flags]
    public enum tMotor2QState : uint
    {
        None = 0,
    }
}
