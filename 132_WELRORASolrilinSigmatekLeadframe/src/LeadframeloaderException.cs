using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
    /// <summary>
    /// Defines the LeadframeLoader exception(s)
    /// </summary>
    [Serializable]
    public class LeadframeLoaderException : WELRORAApplicationException
    {
        /// <summary>
        /// The error category to use for this exception.
        /// </summary>
        private const ErrorCategory errorCategory = ErrorCategory.ApplicationLevel10;

        /// <summary>
        /// This parameterless constructor carries no error code.
        /// </summary>
        internal LeadframeLoaderException()
        {
        }

        /// <summary>
        /// The application error is passed to the base class as its integer code, under category
        /// ApplicationLevel10.
        /// </summary>
        internal LeadframeLoaderException(string message, ApplicationErrors error)
            : base(message, ErrorCategory.ApplicationLevel10, (int)error)
        {
        }

        internal LeadframeLoaderException(string message, ApplicationErrors error, Exception inner)
            : base(message, ErrorCategory.ApplicationLevel10, (int)error, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LeadframeLoaderException"/> class
        /// with serialized data. The protected constructor for de-serializing.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The Context.</param>
        protected LeadframeLoaderException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // For serialization
        }
    }

    /// <summary>
    /// Defines the Alarm exception for this application, with an accompagnying error number.
    /// </summary>
    [Serializable]
    public class LeadframeLoaderAlarmException : LeadframeLoaderException
    {
        /// <summary>
        /// The error category to use for this exception.
        /// </summary>
        private const ErrorCategory errorCategory = ErrorCategory.ApplicationLevel10;

        /// <summary>
        /// Initializes a new instance of the <see cref="LeadframeLoaderAlarmException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="alarm">The alarm on which this exception is based.</param>
        /// <param name="error">The error (code).</param>
        internal LeadframeLoaderAlarmException(string message, tSystemAlarms alarm, ApplicationErrors error)
            : base(message + " (" + CustomEnumTypeConverter<tSystemAlarms>.GetDescription(alarm) + ")", error)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LeadframeLoaderAlarmException"/> class
        /// with serialized data. The protected constructor for de-serializing.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The Context.</param>
        protected LeadframeLoaderAlarmException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // For serialization
        }
    }

    /// <summary>
    /// Defines the exception for when an action that requires HOMING is called when the leadframe loader
    /// is not homed.
    /// </summary>
    [Serializable]
    public class LeadframeLoaderMustBeHomedException : LeadframeLoaderException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LeadframeLoaderMustBeHomedException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="error">The application error.</param>
        internal LeadframeLoaderMustBeHomedException(string message, ApplicationErrors error)
            : base(message, error)
        {
            // Setting Accumulate lets several of these messages be collected and confirmed by the
            // user once.
            this.Accumulate = true; // Multiple messages may be displayed to the user by asking once.
        }
    }

    /// <summary>
    /// Defines the timeout exception for this application.
    /// </summary>
    [Serializable]
    public class LeadframeLoaderTimeoutException : LeadframeLoaderException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LeadframeLoaderTimeoutException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="error">The application error.</param>
        internal LeadframeLoaderTimeoutException(string message, ApplicationErrors error)
            : base(message, error)
        {
        }
    }

    /// <summary>
    /// Defines the no magazine exception for this application.
    /// </summary>
    [Serializable]
    public class OnlyChangeMagazineParametersWhenNoMagazinePresentException : LeadframeLoaderException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OnlyChangeMagazineParametersWhenNoMagazinePresentException"/> class.
        /// </summary>
        /// <param name="parameterToChange">The parameter to change.</param>
        internal OnlyChangeMagazineParametersWhenNoMagazinePresentException(string parameterToChange)
            : base("Cannot change '" + parameterToChange + "' while a magazine is loaded", ApplicationErrors.MagazinePresent)
        {
            // The message box is used because the user must remove the magazine before the change
            // can be made.
            this.ShowInMessageBox = true;
        }
    }

    /// <summary>
    /// Defines the leadframe manual exception.
    /// </summary>
    [Serializable]
    public class LeadframeLoaderIsInManualModeException : LeadframeLoaderException
    {
        /// <summary>
        /// The application error code
        /// </summary>
        private const ApplicationErrors applicationError = ApplicationErrors.LeadframeLoaderIsInManualMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="LeadframeLoaderIsInManualModeException"/> class.
        /// </summary>
        /// <param name="message">Message for user.</param>
        internal LeadframeLoaderIsInManualModeException(string message)
            : base(message, ApplicationErrors.LeadframeLoaderIsInManualMode)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LeadframeLoaderIsInManualModeException"/> class.
        /// </summary>
        /// <param name="message">Message for user.</param>
        /// <param name="inner">The inner exception.</param>
        internal LeadframeLoaderIsInManualModeException(string message, Exception inner)
            : base(message, ApplicationErrors.LeadframeLoaderIsInManualMode, inner)
        {
            this.ShowInMessageBox = true;
        }
    }


    /// <summary>
    /// Defines the Sigma tek server not found exception.
    /// </summary>
    [Serializable]
    public class CannotFindServerException : LeadframeLoaderException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CannotFindServerException"/> class.
        /// </summary>
        /// <param name="message">The message for the user.</param>
        /// <param name="error">The application error code.</param>
        internal CannotFindServerException(string message, ApplicationErrors error)
            : base(message, error)
        {
        }
    }

    /// <summary>
    /// Defines the exception thrown when no LeadframeType is selected/loaded
    /// </summary>
    [Serializable]
    public class NoLeadframeTypeSelectedException : LeadframeLoaderException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NoLeadframeTypeSelectedException"/> class.
        /// </summary>
        public NoLeadframeTypeSelectedException()
            : base("Please select a leadframe type first!", ApplicationErrors.NoLeadframeTypeSelected)
        {
            // The message box is used so the user sees that a leadframe type must be chosen first.
            this.ShowInMessageBox = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NoLeadframeTypeSelectedException"/> class.
        /// </summary>
        /// <param name="msg">The message.</param>
        public NoLeadframeTypeSelectedException(string msg)
            : base(msg, ApplicationErrors.NoLeadframeTypeSelected)
        {
            // A custom message still goes to a message box, the same as the default constructor.
            this.ShowInMessageBox = true;
        }
    }

    /// <summary>
    /// The exception for when a leadframe could not be pulled-in.
    /// </summary>
    [Serializable]
    public class FailedToPullInLeadframeException : LeadframeLoaderException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FailedToPullInLeadframeException"/> class.
        /// </summary>
        public FailedToPullInLeadframeException()
            : base("Failed to pull-in the leadframe. Check the grippers", ApplicationErrors.FailedToPullInTheLeadframe)
        {
            // The message box is used so the operator is told to check the grippers.
            this.ShowInMessageBox = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FailedToPullInLeadframeException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public FailedToPullInLeadframeException(string message)
            : base(message, ApplicationErrors.FailedToPullInTheLeadframe)
        {
            // A custom message is also shown in a message box, matching the parameterless
            // constructor.
            this.ShowInMessageBox = true;
        }
    }
}
