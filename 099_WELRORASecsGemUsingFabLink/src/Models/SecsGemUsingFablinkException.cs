/*
 * Exception types for this component. The base class sets category TestSystem, severity
 * ProductImpact and an ErrorNumber taken from ApplicationErrors. The two subclasses fix the error
 * to RemoteCommandRejected (1018) or MeasurementResultNotFound (1020). No constructor sets
 * SecsGemErrorClassification, so callers assign it.
 */
using System;
using System.Security.Permissions;
using WELRORA.SecsGemUsingFabLink.Helper;
using WELRORA.UtilsManaged;

namespace WELRORA.SecsGemUsingFabLink.Models
{
    [Serializable]
    class SecsGemUsingFablinkException : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.TestSystem;
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.ProductImpact;

        /// <summary>The alarm the host is told of for this error.</summary>
        public SecsGemErrorClassification SecsGemErrorClassification { get; set; }

        /// <summary>
        /// Sets none of category, severity or error number, so these keep whatever the base type
        /// defaults to.
        /// </summary>
        internal SecsGemUsingFablinkException()
            : base()
        {
        }

        /// <summary>
        /// For example, ApplicationErrors.NoWaferDetected gives ErrorNumber 1002.
        /// </summary>
        internal SecsGemUsingFablinkException(string message, ApplicationErrors applicationError)
            : base(message)
        {
            this.ErrorCategory = errorCategory;
            this.ErrorSeverity = defaultErrorSeverity;
            this.ErrorNumber = (int)applicationError;
        }

        /// <summary>
        /// Same as the constructor above, but also keeps the causing exception as the inner
        /// exception.
        /// </summary>
        internal SecsGemUsingFablinkException(string message, ApplicationErrors applicationError, Exception inner)
            : base(message, inner)
        {
            this.ErrorCategory = errorCategory;
            this.ErrorSeverity = defaultErrorSeverity;
            this.ErrorNumber = (int)applicationError;
        }


    }
    internal class MeasurementResultNotFoundException : SecsGemUsingFablinkException
    {
        internal MeasurementResultNotFoundException(string message)
            : base(message, ApplicationErrors.MeasurementResultNotFound)
        { }
    }
    internal class RemoteCommandException : SecsGemUsingFablinkException
    {
        internal RemoteCommandException(string message)
            : base(message, ApplicationErrors.RemoteCommandRejected)
        { }
    }
}
