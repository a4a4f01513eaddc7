namespace WELRORA.CoreCondorSigmaSimulator
{
    /// <summary>
    /// Positions in a command from the Sigma application: byte 0 is the command group, so the
    /// data bytes D0, D1, ... (D0 being the command within the group) start at index 1.
    /// </summary>
    internal enum dataIndices
    {
        dataIndexD0 = 1,
    }
}
