/*
 * Numbers the wafer loader's errors under the WaferLoader error category. Each value comes from
 * its position, starting at zero, so Unspecified is 0 and KeyParameterNotFound is 18.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.Rorze.WaferLoader
{
    /// <summary>
    /// Error numbers of WaferLoaderException (category WaferLoader). Unspecified is 0.
    /// </summary>
    [ErrorCategory(ErrorCategory.WaferLoader)]
    public enum ApplicationErrors
    {
        /// <summary>
        /// No member has an explicit value, so inserting a member renumbers every member after it.
        /// </summary>
        Unspecified,
        NetworkConfigurationMayHaveChanged,
        ConfigureNetworkAdapter,
        RemoteHostHasShutDownSocket,
        SocketReceiveBufferTooSmall,
        MessageFromWaferLoaderNotAcceptable,
        BondtesterNotYetInitialized,
        PusherCannotBeMovedToSafePosition,
        CleanerCannotBeMovedToSafePosition,
        MoveToWaferLoadUnloadTakesTooLong,
        CannotGoOnlineRemoteSinceThereIsAWaferOnTheWorkholder,
        CannotAcceptCommandsThatCauseMotionWhenNotOnlineRemote,
        NoWaferDetected,
        WaferTypeNotKnown,
        PassRecipeNameAndAtLeastOneParameterName,
        GetNumberOfMethodsShouldBeCalledFirst,
        RecipeDoesNotHaveATestMethod,
        MethodNumberOutOfRange,
        KeyParameterNotFound,
    }
}
