namespace WELRORA.SigmaTek.Base
{
    /// <summary>
    /// State flags of a PLC module as the PLC_Info server reports them.
    /// </summary>
    [System.Flags]
    public enum IO_FLAG : uint
    {
        None = 0,
    }

    /// <summary>
    /// Commands of the PLC's Balluff stack-light server (the number is the command).
    /// </summary>
    public enum tBalluffCommands : uint
    {
        Bc_9_ManualSettings = 9,
    }

    /// <summary>
    /// Blink mode of a Balluff stack-light segment (sent as its number).
    /// </summary>
    public enum tBalluffBlinkMode
    {
    }
}
