/*
 * Defines the exceptions raised by the database functionality layer.
 * CollectedDatabaseFunctionsException passes the Database error category and an
 * ApplicationErrorsDb value, cast to int, to WELRORAApplicationException. The conversion and
 * user-lookup exceptions derive from it and fix their own error value. The upgrade exception
 * instead derives from ResolvableException and carries an action that can resolve it.
 */
namespace WELRORA.DatabaseFunctionality
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using System.Windows;
    using WELRORA.BaseClasses;
    using WELRORA.SharedClasses;

    using WELRORA.UtilsManaged;

    #endregion

    /// <summary>
    /// Keeps the individual conversion messages in errors, next to the summary message.
    /// </summary>
    [Serializable]
    public class AutomationConversionException : CollectedDatabaseFunctionsException
    {
        public IEnumerable<string> errors { get; set; }

        public AutomationConversionException(string message, IEnumerable<string> errors)
            : base(message, ApplicationErrorsDb.AutomationConversionException)
        {
            this.errors = errors;
        }
    }

    [Serializable]
    public class CollectedDatabaseFunctionsException : WELRORAApplicationException
    {
        /// <summary>
        /// Category passed to the base class by every constructor that passes one.
        /// </summary>
        private const ErrorCategory errorCategory = ErrorCategory.Database;

        #region Constructors

        /// <summary>
        /// Passes no message, category or error code to the base class.
        /// </summary>
        public CollectedDatabaseFunctionsException()
        {
        }

        public CollectedDatabaseFunctionsException(string message, ApplicationErrorsDb error)
            : base(message, errorCategory, (int)error)
        {
        }

        public CollectedDatabaseFunctionsException(string message, ApplicationErrorsDb error, Exception inner)
            : base(message, errorCategory, (int)error, inner)
        {
        }

        /// <summary>
        /// Lets the serializable exception be rebuilt from serialized data;
        /// ExportAutomationException chains to it.
        /// </summary>
        protected CollectedDatabaseFunctionsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }

    [Serializable]
    public class DatabaseShouldBeUpgradedException : ResolvableException
    {
        /// <summary>
        /// The action takes a Window and returns a bool; it is handed to ResolvableException
        /// together with the UpdateDatabaseVersion error.
        /// </summary>
        public DatabaseShouldBeUpgradedException(string msg, Func<Window, bool> action) : base(msg, ResolvableExceptionErrors.UpdateDatabaseVersion, action)
        {
        }
    }

    [Serializable]
    public class UserNotFoundExeption : CollectedDatabaseFunctionsException
    {
        public UserNotFoundExeption(string msg) : base(msg, ApplicationErrorsDb.CannotFindUserByName)
        {
        }
    }

    [Serializable]
    public class UserGroupNotFoundExeption : CollectedDatabaseFunctionsException
    {
        public UserGroupNotFoundExeption(string msg) : base(msg, ApplicationErrorsDb.CannotFindUserGroupByName)
        {
        }
    }
}
