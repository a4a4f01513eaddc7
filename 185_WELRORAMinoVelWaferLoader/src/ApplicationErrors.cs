/*
 * Numbers the loader's failures; members take consecutive values from 0 in declaration order, so
 * inserting or reordering one shifts every later number.
 */
namespace WELRORA.MinoVel.WaferLoader
{
    /// <summary>
    /// Error numbers of the loader's exceptions. Unspecified is 0.
    /// </summary>
    public enum ApplicationErrors
    {
        Unspecified,
        ToBeImplemented,
        NetworkConfigurationMayHaveChanged,
        RemoteHostHasShutDownSocket,
        CommunicationSyntaxError,
        BarcodeMatchingProblem,
        RecipeListNotAvailableYet,
        SigmaNotInAutomationModeListeningToWaferLoader,
        NoWaferTableConfigured,
        NoWaferOnWorkholder,
        CannotGoOnlineRemoteSinceThereIsAWaferOnTheWorkholder,
        PusherCannotBeMovedToSafePosition,
        CleanerCannotBeMovedToSafePosition,
        /// <summary>
        /// Last member, value 13; add new members after it to keep the earlier numbers.
        /// </summary>
        MoveToWaferLoadUnloadTakesTooLong,
    }
}
