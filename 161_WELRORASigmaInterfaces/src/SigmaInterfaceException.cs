/*
 * Declares exception types derived from SigmaInterfaceException; each passes its message and an
 * application error code to the base constructor, and the overloads taking an inner exception
 * forward it too. Callers choose the error code, except for the evaluation-period exception, which
 * fixes its own.
 */
using System;

namespace WELRORA.SigmaInterfaces {
    [Serializable]
    public class CommandExecutionFailedException : SigmaInterfaceException {
        public CommandExecutionFailedException(string message, SigmaInterfaceApplicationErrors applicationError)
            : base(message, applicationError) {
        }
        public CommandExecutionFailedException(string message, SigmaInterfaceApplicationErrors applicationError, System.Exception inner)
            : base(message, applicationError, inner) {
        }
    }

    public class LeadframeMagazineSlotEmptyException : SigmaInterfaceException {
        public LeadframeMagazineSlotEmptyException(string message, SigmaInterfaceApplicationErrors error) : base(message, error) {
        }

        public LeadframeMagazineSlotEmptyException(string message, SigmaInterfaceApplicationErrors error, System.Exception inner) : base(message, error, inner) {
        }
    }

    [Serializable]
    public class EvaluationPeriodExpiredException : SigmaInterfaceException {
        /// <summary>
        /// The fixed suffix is appended to the caller's message, so a message "Trial over" becomes
        /// "Trial over. Contact WELRORA to upgrade your system."
        /// </summary>
        public EvaluationPeriodExpiredException(string message) : base(message + ". Contact WELRORA to upgrade your system.", SigmaInterfaceApplicationErrors.EvaluationPeriodExpired) {}
    }

    [Serializable]
    public class LookupMethodNameException : SigmaInterfaceException
    {
        public LookupMethodNameException(string message, SigmaInterfaceApplicationErrors applicationError)
            : base(message, applicationError)
        {
            // ShowInMessageBox is set after the base constructor runs, so both overloads ask for
            // the error to be shown in a message box.
            this.ShowInMessageBox = true;
        }

        public LookupMethodNameException(string message, SigmaInterfaceApplicationErrors applicationError, System.Exception inner)
            : base(message, applicationError, inner)
        {
            this.ShowInMessageBox = true;
        }
    }
}
