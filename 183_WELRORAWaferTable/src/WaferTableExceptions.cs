/*
 * Exception types for wafer table failures, all tagged with the EquipmentSetup category and an
 * ApplicationErrors code passed to the base as an Int32.
 */
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.WaferTable
{
    [Serializable]
    public class WaferTableException : WELRORAApplicationException
    {
        const ErrorCategory errorCategory = ErrorCategory.EquipmentSetup;
        public WaferTableException(String message, ApplicationErrors error) : base(message, errorCategory, (Int32)error)
        {
        }
    }
    [Serializable]
    public class TimeoutWaitingForVacuum1Exception : WaferTableException
    {
        /// <summary>
        /// Fixes the error code, so callers supply only the message.
        /// </summary>
        public TimeoutWaitingForVacuum1Exception(String message) : base(message, ApplicationErrors.TimeoutWaitingForVacuum1)
        {
        }
    }
    [Serializable]
    public class TimeoutWhileMovingPinsUpException : WaferTableException
    {
        public TimeoutWhileMovingPinsUpException(String message, ApplicationErrors error) : base(message, error)
        {
            // Unlike the vacuum timeout, the caller chooses the code, and this type also sets the
            // inherited Accumulate flag.
            Accumulate = true;
        }
    }
}
