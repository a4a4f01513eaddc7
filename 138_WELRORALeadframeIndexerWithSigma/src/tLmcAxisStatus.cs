namespace WELRORA.LeadframeIndexerWithSigmatek
{
    /// <summary>
    /// Status word of an LMC axis on the PLC.
    /// </summary>
    [System.Flags]
    public enum tLmcAxisStatus : uint
    {
        None = 0,
        IsReferenced = 0x1,
        InPosition = 0x2,
    }
}
