/*
 * Application exception that records a Software error category and, as its error number, the
 * numeric value of an ApplicationErrors member.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    [Serializable]
    public class CondorSigmaException : WELRORAApplicationException
    {
        const ErrorCategory errorCategory = ErrorCategory.Software;

        /// <summary>
        /// Leaves ErrorCategory and ErrorNumber as the base class sets them.
        /// </summary>
        public CondorSigmaException() { }

        public CondorSigmaException(string message, ApplicationErrors applicationError)
            : base(message)
        {
            this.ErrorCategory = ErrorCategory.Software;
            this.ErrorNumber = (int)applicationError;
        }

        public CondorSigmaException(string message, ApplicationErrors applicationError, Exception inner)
            : base(message, inner)
        {
            this.ErrorCategory = ErrorCategory.Software;
            this.ErrorNumber = (int)applicationError;
        }

        /// <summary>
        /// Lets the serializable exception be rebuilt from serialized data.
        /// </summary>
        protected CondorSigmaException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }
}
