namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The kind of task a module reports with its <see cref="ModuleStatus"/> (SEMI E116 terms:
    /// standby, working on the tool, system production).
    /// </summary>
    public enum TaskType
    {
        SBY = 0,
        PET_WorkingOnTool = 1,
        SP_SystemProduction = 2,
    }

    /// <summary>
    /// The transition of the EPT state machine that led to a <see cref="ModuleStatus"/>;
    /// <see cref="ModuleStatus"/> works out which one from the old and the new <see cref="EPTState"/>.
    /// </summary>
    public enum Transition
    {
        Transition1 = 1,
        Transition2 = 2,
        Transition3 = 3,
        Transition4 = 4,
        Transition5 = 5,
        Transition6 = 6,
        Transition7 = 7,
        Transition8 = 8,
        Transition9 = 9,
    }

    /// <summary>
    /// Result of evaluating a measured temperature (see <see cref="IMonitorTemperature"/>).
    /// </summary>
    public enum TemperatureState
    {
        Cold = 0,
        Hot = 1,
        TooHot = 2,
    }
}
