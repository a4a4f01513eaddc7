namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The reason why a state is blocked.
    /// </summary>
    public enum BlockedReason
    {
        /// <summary>
        /// NotBlocked is value 0, so a default-initialised value reads as not blocked.
        /// </summary>
        NotBlocked,
        Unknown,
        SafetyTreshold,
        ErrorCondition,
        ParametricException,
        Aborting,
        Pausing,
    }
}
