namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The state of the EPT.
    /// </summary>
    public enum EPTState
    {
        /// <summary>The EPT is in the 'idle' state</summary>
        Idle,
        /// <summary>The EPT is in the 'busy' state</summary>
        Busy,
        /// <summary>The EPT is in the 'blocked' state</summary>
        Blocked,
        /// <summary>The State of the EPT is not available/unknown</summary>
        NoState,
    }
}
