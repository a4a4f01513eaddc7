namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// What a tweezer's views show and allow.
    /// </summary>
    public enum TweezerServiceLevel
    {
        /// <summary>
        /// Shown, nothing can be changed.
        /// </summary>
        Disabled,
        /// <summary>
        /// Settings of daily use (distances, forces) can be changed.
        /// </summary>
        Operator,
        /// <summary>
        /// Also the raw counts and the service functions.
        /// </summary>
        Supervisor,
        /// <summary>
        /// As set up in the factory: everything stays locked.
        /// </summary>
        Factory,
        /// <summary>
        /// Everything, for developing the tweezer.
        /// </summary>
        Development,
        /// <summary>
        /// Service mode of the stand-alone tweezer program: the tweezer's properties are shown.
        /// </summary>
        Inhibit,
    }
}
