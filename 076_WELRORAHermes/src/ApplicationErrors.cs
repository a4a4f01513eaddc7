namespace WELRORA.Hermes
{
    using WELRORA.UtilsManaged;

    /// <summary>Describes the possible application errors for the Hermes implementation</summary>
    // ReSharper disable once InconsistentNaming
    [ErrorCategory(ErrorCategory.KitAssemblyLine)]
    enum ApplicationErrors
    {
        /// <summary>Unspecified</summary>
        Unspecified,
        /// <summary>
        /// Raised when the upline machine closes the connection.
        /// </summary>
        UplineMachineHasShutDownSocket,
        /// <summary>
        /// Raised when a client of a listening server closes the connection.
        /// </summary>
        OtherEntityHasShutDownSocket,
    }
}
