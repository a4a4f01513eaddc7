using System;

using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Custom type Exception.
    /// The extra type is used to uniquely identify the testException.
    /// </summary>
    [Serializable]
    public class ProductionTestException : CoreCondorSigmaException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ProductionTestException(string message, ApplicationErrors applicationError) : base(message, applicationError)
        {
            // Every instance is classed as a usage error, whatever applicationError it carries.
            ErrorSeverity = ErrorSeverity.UsageError;
        }
    }
}
