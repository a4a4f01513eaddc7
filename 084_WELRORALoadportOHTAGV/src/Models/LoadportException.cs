/*
 * Exception type for loadport protocol problems. Every instance carries the
 * ExceptionLoadportProtocol category and the ApplicationErrors value as an int code, with or
 * without an inner exception.
 */
using System;
using Newtonsoft.Json;

using WELRORA.UtilsManaged;

namespace WELRORA.Loadport_OHT_AGV.Models
{
    [Serializable]
    public class LoadportException : WELRORAApplicationException
    {
        // #################################################################################################
        // Private Fields
        // #################################################################################################

        const ErrorCategory errorCategory = ErrorCategory.ExceptionLoadportProtocol;

        #region Constructors

        /// <summary>
        /// In the parsers, message is the unknown JSON key itself.
        /// </summary>
        public LoadportException(string message, ApplicationErrors error)
            : base(message, errorCategory, (int)error) { }

        public LoadportException(string message, ApplicationErrors error, Exception inner)
            : base(message, errorCategory, (int)error, inner) { }

        #endregion Constructors
    }
}
