/*
 * Exception for a failure while creating the database. Both constructors pass the fixed
 * DataBaseCreationException code to the base class, then set deferred severity and request a
 * message box.
 */
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    [Serializable]
    public class DatabaseCreationException : CondorSigmaException
    {
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Deferred;
        private const ApplicationErrors defaultError = ApplicationErrors.DataBaseCreationException;

        public DatabaseCreationException(string message) 
            : base(message, defaultError)
        {
            // Assigned after the base constructor runs, so these values replace whatever the base
            // set.
            ErrorSeverity = defaultErrorSeverity;
            ShowInMessageBox = true;
        }

        public DatabaseCreationException(string message, Exception inner) 
			: base(message, defaultError, inner)
        {
            ErrorSeverity = defaultErrorSeverity;
            ShowInMessageBox = true;
        }
    }
}
