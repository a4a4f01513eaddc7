/*
 * Defines the exception raised when an automation cannot be fully exported, tagged with the
 * ExportAutomationProblem database error code; AutomationHelper wraps each failing fiducial's
 * exception in a new one that names the automation.
 */
namespace WELRORA.DatabaseFunctionality
{
    #region Usings

    using System;
    using System.Runtime.Serialization;

    using WELRORA.UtilsManaged;
    using WELRORA.SharedClasses;

    #endregion

    [Serializable]
    public class ExportAutomationException : CollectedDatabaseFunctionsException
    {
        #region Constructors

        /// <summary>
        /// Passes no message or error code, so ExportAutomationProblem is not set on this path.
        /// </summary>
        public ExportAutomationException()
        {
        }

        public ExportAutomationException(string message)
            : base(message, ApplicationErrorsDb.ExportAutomationProblem)
        {
        }

        public ExportAutomationException(string message, Exception inner)
            : base(message, ApplicationErrorsDb.ExportAutomationProblem, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data through the base class chain.
        /// </summary>
        protected ExportAutomationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
