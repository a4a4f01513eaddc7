using System;
using WELRORA.UtilsManaged;

namespace WELRORA.WaferCleanerAndPusher
{
    /// <summary>
    /// Exception present to enclose all problems with wafer pusher
    /// </summary>
    [Serializable]
    public class WaferPusherException : WELRORAApplicationException
    {
        const ErrorCategory errorCategory = ErrorCategory.WaferPusher;
        /// <summary>
        /// ErrorNumber holds the ApplicationErrorsWaferPusher value cast to int.
        /// </summary>
        public WaferPusherException(string message, ApplicationErrorsWaferPusher error)
            : base(message)
        {
            ErrorCategory = errorCategory;
            ErrorNumber = (int)error;
        }
    }
}
