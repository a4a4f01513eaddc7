/*
 * Exception raised by the barcode lookup. Each one carries the fixed category below and an
 * ApplicationErrors code converted to int. The message constructors are internal, so only this
 * assembly creates instances that way.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

using WELRORA.UtilsManaged;

namespace WELRORA.SolleRex
{
    [Serializable]
    public class BarcodeToAutomationNameServiceException : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.SolleRex_BarcodeToAutomationIdService;

        internal BarcodeToAutomationNameServiceException() { }

        internal BarcodeToAutomationNameServiceException(string message, ApplicationErrors error)
            : base(message, errorCategory, (int)error) { }
        /// <summary>
        /// This overload keeps the WebException or other cause as the inner exception.
        /// </summary>
        internal BarcodeToAutomationNameServiceException(string message, ApplicationErrors error, Exception inner)
            : base(message, errorCategory, (int)error, inner) { }

        protected BarcodeToAutomationNameServiceException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context) { }
    }
}
