/*
 * Automation error exception that always passes the AUTOMATION category and the enum error as an
 * int code to its base constructor, then sets ErrorSeverity to ERROR once the base constructor has
 * run.
 */
namespace WELRORA.AutomationImpl {
  using System;
  using WELRORA.UtilsManaged;

  /// <summary>
  /// Class RunAutomationException.
  /// </summary>
  [Serializable]
  public class RunAutomationException : WELRORAApplicationException {
    private const ErrorCategory errorCategory = ErrorCategory.AUTOMATION;
    private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.ERROR;

    public RunAutomationException(string message, AutomationApplicationErrors error) : base(message, ErrorCategory.AUTOMATION, (int)error) {
      ErrorSeverity = defaultErrorSeverity;
    }

    public RunAutomationException(string message, AutomationApplicationErrors error, Exception inner) : base(message, ErrorCategory.AUTOMATION, (int)error, inner) {
      ErrorSeverity = defaultErrorSeverity;
    }
  }
}
