/*
 * Provides a run-automation exception that carries an error code and can wrap an inner exception.
 * Both constructors set its severity to warning after the base constructor runs.
 */
#region Using

using System;
using WELRORA.UtilsManaged;

#endregion

namespace WELRORA.AutomationImpl
{
    public class ResolvableRunAutomationException : RunAutomationException
    {
        /// <summary>
        /// Hides the base class member of the same name. The base code cannot read this private
        /// value, so each constructor assigns it explicitly.
        /// </summary>
        private new const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Warning;

        public ResolvableRunAutomationException(string message, AutomationApplicationErrors error)
            : base(message, error)
        {
            base.ErrorSeverity = defaultErrorSeverity;
        }

        public ResolvableRunAutomationException(
            string message,
            AutomationApplicationErrors error,
            Exception inner)
            : base(message, error, inner)
        {
            // Repeats the assignment from the two-argument constructor, so exceptions built with a
            // wrapped inner exception also report a warning.
            base.ErrorSeverity = defaultErrorSeverity;
        }
    }
}
