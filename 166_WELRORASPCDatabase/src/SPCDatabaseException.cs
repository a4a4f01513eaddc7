using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.SPCDatabase
{
   
    /// <summary>
    /// Exception for the SPCDatabase class
    /// </summary>
    [Serializable]
    public class SPCDatabaseException : WELRORAApplicationException
    {
        /// <summary>
        /// Every instance reports DATABASE_ERROR, and the error number is the ApplicationErrors
        /// value cast to int.
        /// </summary>
        private const ErrorCategory errorCategory = ErrorCategory.DATABASE_ERROR;
           
        public SPCDatabaseException() : base()
        {
        }

        /// <summary>
        /// Get default message based on type of error
        /// </summary>
        /// <param name="message">User supplied message</param>
        /// <param name="error">Error number</param>
        public SPCDatabaseException(string message, ApplicationErrors error) 
            : base(message, errorCategory, (int)error)
        {
        }

        /// <summary>
        /// Constructor which accepts inner exception
        /// </summary>
        /// <param name="message">User supplied message</param>
        /// <param name="error">Error number</param>
        /// <param name="inner">Inner exception</param>
        public SPCDatabaseException(string message, ApplicationErrors error, Exception inner) 
            : base(message, errorCategory, (int)error, inner)
        {
        }

        /// <summary>
        /// Needed for deserializing a [Serializable] exception, for example when it crosses an
        /// application domain boundary.
        /// </summary>
        protected SPCDatabaseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
