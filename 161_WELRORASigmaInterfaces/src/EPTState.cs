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
        /// <summary>SEMI E10 standby, as the system state manager reports it</summary>
        SBY_Standby,
        /// <summary>SEMI E10 scheduled productive time, as the system state manager reports it</summary>
        ScheduledProductive_SP,
    }
}
