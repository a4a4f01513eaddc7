namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    /// <summary>
    /// Safety state word of the PLC's system master.
    /// </summary>
    [System.Flags]
    public enum tSystemState : uint
    {
        None = 0,
        SystemSafe = 1u << 0,
        EmergencyOk = 1u << 1,
        GuardsOk = 1u << 2,
        GuardsOpenRequest = 1u << 3,
        SlowSpeedKeyEnabled = 1u << 4,
    }
}
