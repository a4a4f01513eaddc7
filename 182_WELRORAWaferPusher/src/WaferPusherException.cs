/*
 * Defines the exception raised for wafer pusher failures and its numeric error codes. Every such
 * exception falls under the wafer handling category, with the enum value as its code.
 */
using System;
using WELRORA.UtilsManaged;

// ReSharper disable once CheckNamespace
namespace WELRORA.WaferPusher
{
    [Serializable]
    public class WaferPusherException : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.WaferHandlingError;

        /// <summary>
        /// The enum is cast to int, so a down timeout, for example, is reported as code 31.
        /// </summary>
        public WaferPusherException(string message, ApplicationErrorsWaferPusher error)
            : base(message, errorCategory, (int)error)
        {
        }
    }

    [ErrorCategory(ErrorCategory.WaferHandlingError)]
    public enum ApplicationErrorsWaferPusher
    {
        Unspecified = 0,

        // No error, but machine function skipped (e.g. bypassed) (1-9)
        Bypasses = 1,

        // 30-39 dedicated for wafer pushers
        TimeoutWaitingForWaferPusherUp = 30,
        TimeoutWaitingForWaferPusherDown = 31,
        UpAndDownSensorsPusherAreBothSet = 32,
        AttemptToControl08InchPusherOnSinglePusherSystem = 33,
        WaferSizeNotSpecified = 34,
        ConfigurationErrorDigitalIO = 35,
        FunctionNotSupported = 36
    }

}
