namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Options that hold for the whole program, set by the main program at start-up and read by
    /// the parts (the tester core reads them while it initializes).
    /// </summary>
    public static class SystemWideOptions
    {
        /// <summary>
        /// After the tester has initialized, offer homing as a resolvable error (the operator
        /// resolves it when it suits) instead of asking with a message box at once.
        /// </summary>
        public static bool ResolveErrorsAndHomingAfterInitialization { get; set; }
    }
}
