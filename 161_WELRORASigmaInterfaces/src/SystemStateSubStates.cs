namespace WELRORA.SigmaInterfaces
{
    // The SEMI E10 substates the machine reports through ISystemStateManager. Unset (0) means the
    // category is not active: the stack-light mapper shows nothing for it. The names that only say
    // "left this category" (OutOf..., None, Not..., Undefined) are Unset under another name.
    // The stack-light mapping stores substates by name.

    public enum SystemStateSubStateUnscheduledDownTime
    {
        Unset = 0,
        OutOfUnscheduledDownTime = Unset,
        BreakDown = 1,
        NonScheduledInterruption = 2,
        MachineChangesToAlarmState = 3,
        MachineStarting = 4,
        ForcedShutDown = 5,
    }

    public enum SystemStateSubStateScheduledDownTime
    {
        Unset = 0,
        OutOfScheduledDownTime = Unset,
        NotScheduledDowntime = Unset,
        None = Unset,
        OtherScheduledDownEquipment = 1,
        PreventiveMaintenance = 2,
        ScheduledInterruption = 3,
        ScheduledDowntimeOpenDoor = 4,
        LoadPortSafety = 5,
    }

    public enum SystemStateSubStateEngineeringTime
    {
        Unset = 0,
        OperatorEngineeringTime = 1,
        EngineeringTest = 2,
        DisplayOnlyTime = 3,
    }

    public enum SystemStateSubStateStandbyTime
    {
        Unset = 0,
        OutOfStandByTime = Unset,
        NotSpecified = Unset,
        Undefined = Unset,
        NoOperator = 1,
        NoMaterial = 2,
        NotLoggedIn = 3,
        OperatorIdle = 4,
        WaitingOnOperator = 5,
        WaitManualAction = 6,
        StandByNotExecuting = 7,
        StandBySafetySwitch3Open = 8,
        StandbyTimeUnlocked = 9,
        STANDBY_TIME_AUTO = 10,
        STANDBY_TIME_INFINITE = 11,
        Enabled = 12,
        Disabled = 13,
        Live = 14,
    }

    public enum SystemStateSubStateProductiveTime
    {
        Unset = 0,
        Undefined = Unset,
        /// <summary>Running a test; the automation uses the value 1 for "running".</summary>
        Executing = 1,
        ManualOperation = 2,
        ManuallyAssistedManufacturingOperation = 3,
        SemiAutomaticOperation = 4,
        FullyAutomaticOperation = 5,
        NormalOperation = 6,
        DoingAutomationCheck = 7,
        /// <summary>Automation waits (paused); the automation uses the value 8 for "paused".</summary>
        AutomationIdle = 8,
        AutoFocusReConfiguring = 9,
    }
}
