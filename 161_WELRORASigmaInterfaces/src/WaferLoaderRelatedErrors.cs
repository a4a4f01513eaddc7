/*
 * Lists numbered wafer loader error codes, each tagged with the WaferHandling category through the
 * ErrorCategory attribute.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaInterfaces
{
    [ErrorCategory(ErrorCategory.WaferHandling)]
    public enum WaferLoaderRelatedErrors
    {
        /// <summary>
        /// The codes run without gaps from 300 to 323. Because every value is explicit, inserting
        /// or reordering members leaves existing numbers unchanged.
        /// </summary>
        WaferLoaderMachineBusy = 300,
        WaferLoaderStageNotInUnloadPosition = 301,
        WaferLoaderNoWaferOnWorkholder = 302,
        WaferLoaderWaferOnWorkholder = 303,
        WaferLoaderWorkholderVacuumOn = 304,
        WaferLoaderPinsDown = 305,
        WaferLoaderPinsNotup = 306,
        WaferLoaderHandleNotSafeForUnloader = 307,
        WaferLoaderNotYetImplemented = 308,
        WaferLoaderNotListening = 309,
        WaferLoaderCannotGoToLoadUnloadPosition = 310,
        WaferLoaderCannotMoveStage = 311,
        WaferLoaderWaferInSystem = 312,
        WaferLoaderStageNotInPositionPusher = 313,
        WaferLoaderStageNotInPositionCleaner = 314,
        CannotProceedWhenPusherIsNotUp = 315,
        CannotProceedWhenCleanerIsNotUp = 316,
        /// <summary>
        /// There are two memory leak codes, 317 and 319, and the second one also states that a
        /// restart is required.
        /// </summary>
        MemoryLeakDetected = 317,
        NoWaferTableConfigured = 318,
        MemoryLeakDetectedRestartRequired = 319,
        CannotExecuteRecipeBecausePinsAreUp = 320,
        WaferTableCleaningSpeedTooLow = 321,
        ByPassedWaferCleanerUp = 322,
        OnlineRemoteIsLocked = 323,
    }
}
