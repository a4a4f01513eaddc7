/*
 * Defines the error codes of the tweezer module as a plain enum; its attribute combines all five
 * category flags, from Critical down to Debug, with bitwise OR.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.Tweezer
{
    [ErrorCategory(ErrorCategory.Critical | ErrorCategory.Serious | ErrorCategory.Warning | ErrorCategory.Information | ErrorCategory.Debug)]
    public enum ApplicationErrors
    {
        /// <summary>
        /// Being first, Unspecified has the value 0, so it is what an uninitialized
        /// ApplicationErrors holds.
        /// </summary>
        Unspecified,
        TweezerFirmwareVersionException,
        StatusNotReachedException,
        TweezerForceProtectionException,
        NoTweezerConnected,
        ErrorWhileWaitingForInControl,
        EepromException,
        EmptyEepromException,
        EepromVerificationException,
        NoTweezerTipsInstalledException,
        UpgradeRecommended,
        RestoreEepromProblem,
        ADCFactorEqualsZero,
        ForceThresholdForDetectedTipsGreaterThenOrEqualToMaxForce,
        MaxForceWhileCalibratingGreaterThenMaxForce,
        InstallationError,
        BackupFailed,
        TweezerNotFound,
        UpdateTweezerFirmware
    }
}
