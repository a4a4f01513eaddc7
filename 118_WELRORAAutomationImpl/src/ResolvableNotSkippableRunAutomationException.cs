/*
 * Defines a run-automation exception that carries an error code and always reports warning
 * severity.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.AutomationImpl
{
    public class ResolvableNotSkippableRunAutomationException : RunAutomationException
    {
        private new const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Warning;

        public ResolvableNotSkippableRunAutomationException(
            string message,
            AutomationApplicationErrors error)
            : base(message, error)
        {
            // Runs after the base constructor, so it overrides whatever severity the base set.
            base.ErrorSeverity = defaultErrorSeverity;
        }
    }
}
