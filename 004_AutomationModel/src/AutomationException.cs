/*
 * Defines the automation error exceptions. Each one passes its message, a fixed error category and
 * the numeric value of an AutomationApplicationErrors code to WELRORAApplicationException, then
 * sets severity to ErrorUserIntervention. The five direct subclasses differ only in category:
 * RunAutomationException carries the general automation category, and the four SecsGem-named types
 * each carry their own. The resolvable types derive from RunAutomationException, so they share its
 * category and Message text and differ from it only by type. Every Message override puts the
 * category and the error code name in front of the base text.
 */
using System;
using WELRORA.UtilsManaged;

namespace AutomationModel
{
    public class RunAutomationException : WELRORAApplicationException
    {
        /// <summary>
        /// Fixed per class, so every instance reports this category whatever error code it carries.
        /// </summary>
        private const ErrorCategory errorCategory = ErrorCategory.AutomationAppError;
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.ErrorUserIntervention;

        /// <summary>
        /// The enum code is stored as its int value, and Message casts it back to show its name.
        /// </summary>
        public RunAutomationException(string message, AutomationApplicationErrors error)
            : base(message, errorCategory, (int)error)
        {
            // Set after the base constructor has run, so this value replaces any severity the base
            // assigned.
            ErrorSeverity = defaultErrorSeverity;
        }

        /// <summary>
        /// Same as the two-argument constructor, but keeps the causing exception as the inner
        /// exception.
        /// </summary>
        public RunAutomationException(string message, AutomationApplicationErrors error, Exception inner)
            : base(message, errorCategory, (int)error, inner)
        {
            ErrorSeverity = defaultErrorSeverity;
        }

        public override string Message
        {
            get
            {
                // Formats as the category, then "Error" and the code, then the base message. The
                // cast makes the enum print its member name, or the bare number if the int matches
                // no member.
                return String.Format("{0} Error {1}, {2}", ErrorCategory, (AutomationApplicationErrors)ErrorNumber, base.Message);
            }
        }
    }

    /// <summary>
    /// Not derived from RunAutomationException, so a handler catching that type does not catch this
    /// one, nor the three SecsGem types below.
    /// </summary>
    public class TargetNotMetSecsGemException : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.ErrorTargetNotMetSecsGem;
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.ErrorUserIntervention;

        public TargetNotMetSecsGemException(string message, AutomationApplicationErrors error)
            : base(message, errorCategory, (int)error)
        {
            ErrorSeverity = defaultErrorSeverity;
        }

        public TargetNotMetSecsGemException(string message, AutomationApplicationErrors error, Exception inner)
            : base(message, errorCategory, (int)error, inner)
        {
            ErrorSeverity = defaultErrorSeverity;
        }

        public override string Message
        {
            get
            {
                return String.Format("{0} Error {1}, {2}", ErrorCategory, (AutomationApplicationErrors)ErrorNumber, base.Message);
            }
        }
    }

    public class CannotReadRequiredStripIdSecsGemException : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.ErrorCannotReadRequiredStripIdSecsGem;
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.ErrorUserIntervention;

        public CannotReadRequiredStripIdSecsGemException(string message, AutomationApplicationErrors error)
            : base(message, errorCategory, (int)error)
        {
            ErrorSeverity = defaultErrorSeverity;
        }

        public CannotReadRequiredStripIdSecsGemException(string message, AutomationApplicationErrors error, Exception inner)
            : base(message, errorCategory, (int)error, inner)
        {
            ErrorSeverity = defaultErrorSeverity;
        }

        public override string Message
        {
            get
            {
                return String.Format("{0} Error {1}, {2}", ErrorCategory, (AutomationApplicationErrors)ErrorNumber, base.Message);
            }
        }
    }

    public class LeadframeNotLoadedSecsGemException : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.ErrorLeadframeNotLoadedSecsGem;
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.ErrorUserIntervention;

        public LeadframeNotLoadedSecsGemException(string message, AutomationApplicationErrors error)
            : base(message, errorCategory, (int)error)
        {
            ErrorSeverity = defaultErrorSeverity;
        }

        public LeadframeNotLoadedSecsGemException(string message, AutomationApplicationErrors error, Exception inner)
            : base(message, errorCategory, (int)error, inner)
        {
            ErrorSeverity = defaultErrorSeverity;
        }

        public override string Message
        {
            get
            {
                return String.Format("{0} Error {1}, {2}", ErrorCategory, (AutomationApplicationErrors)ErrorNumber, base.Message);
            }
        }
    }

    public class SubstrateMapCannotBeHandledSecsGemException : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.ErrorSubstrateMapCannotBeHandledSecsGem;
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.ErrorUserIntervention;

        public SubstrateMapCannotBeHandledSecsGemException(string message, AutomationApplicationErrors error)
            : base(message, errorCategory, (int)error)
        {
            ErrorSeverity = defaultErrorSeverity;
        }

        public SubstrateMapCannotBeHandledSecsGemException(string message, AutomationApplicationErrors error, Exception inner)
            : base(message, errorCategory, (int)error, inner)
        {
            ErrorSeverity = defaultErrorSeverity;
        }

        public override string Message
        {
            get
            {
                return String.Format("{0} Error {1}, {2}", ErrorCategory, (AutomationApplicationErrors)ErrorNumber, base.Message);
            }
        }
    }

    /// <summary>
    /// Inherits RunAutomationException's category and Message format; only the severity is set
    /// again here, and it is set to the same value.
    /// </summary>
    public class BaseResolvableAutomationException : RunAutomationException
    {
        /// <summary>
        /// Protected, so subclasses can see it; it holds the same value as the base class's private
        /// constant.
        /// </summary>
        protected const ErrorSeverity defaultErrorSeverity = ErrorSeverity.ErrorUserIntervention;

        public BaseResolvableAutomationException(string message, AutomationApplicationErrors error)
            : base(message, error)
        {
            ErrorSeverity = defaultErrorSeverity;
        }

        public BaseResolvableAutomationException(string message, AutomationApplicationErrors error, Exception inner)
            : base(message, error, inner)
        {
            ErrorSeverity = defaultErrorSeverity;
        }
    }

    /// <summary>
    /// Adds no behaviour of its own; its constructors only forward to the base.
    /// </summary>
    public class ResolvableRunAutomationException : BaseResolvableAutomationException
    {
        public ResolvableRunAutomationException(string message, AutomationApplicationErrors error)
            : base(message, error)
        {
        }

        public ResolvableRunAutomationException(string message, AutomationApplicationErrors error, Exception inner)
            : base(message, error, inner)
        {
        }
    }

    /// <summary>
    /// Offers only the constructor without an inner exception, so no cause can be attached when it
    /// is constructed.
    /// </summary>
    public class ResolvableNotSkippableRunAutomationException : BaseResolvableAutomationException
    {
        public ResolvableNotSkippableRunAutomationException(string message, AutomationApplicationErrors error)
            : base(message, error)
        {
        }
    }
}
