using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Represents errors that happen in the Sigma application.
    /// </summary>
    [Serializable]
    public class CoreCondorSigmaException : WELRORA.UtilsManaged.WELRORAApplicationException
    {
        /// <summary>
        /// CoreCondorSigmaException are only raised for ErrorCategory.Sigma
        /// </summary>
        private const ErrorCategory errorCategory = ErrorCategory.Sigma;

        /// <summary>
        /// Creates an instance of a WELRORAApplicationException exception
        /// </summary>
        public CoreCondorSigmaException()
        {
        }

        /// <summary>
        /// Creates an instance of a WELRORAApplicationException exception
        /// </summary>
        /// <param name="message"></param>
        /// <param name="error"></param>
        public CoreCondorSigmaException(string message, ApplicationErrors error)
            : base(message, errorCategory, (int)error)
        {
        }

        /// <summary>
        /// Creates an instance of a WELRORAApplicationException exception
        /// </summary>
        /// <param name="message"></param>
        /// <param name="error"></param>
        /// <param name="inner"></param>
        public CoreCondorSigmaException(string message, ApplicationErrors error, Exception inner)
            : base(message, errorCategory, (int)error, inner)
        {
        }

        /// <summary>
        /// Serialization support
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected CoreCondorSigmaException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        { }
    }

    /// <summary>
    /// Thrown when there is a program error resulting from someone changing the source code 
    /// on a by accident or intentional level
    /// </summary>
    [Serializable]
    public class ProgramErrorException :CoreCondorSigmaException
    {
        /// <summary>
        /// Creates an instance of a ProgramErrorException
        /// </summary>
        /// <param name="msg"></param>
        public ProgramErrorException(string msg)
            : base(msg, ApplicationErrors.ProgramError)
        {
            // A program error is shown to the operator and closes the application.
            ShowInMessageBox = true;
            ErrorSeverity = ErrorSeverity.ApplicationClose;
        }
    }

    /// <summary>
    /// Thrown when there is an error with the loadport in general and no derived classes
    /// </summary>
    [Serializable]
    public class LoadportException : CoreCondorSigmaException
    {
        /// <summary>
        /// Creates an instance of a LoadportException
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="error"></param>
        public LoadportException(string msg, ApplicationErrors error)
            : base(msg, error)
        {
        }
    }

    /// <summary>
    /// Thrown when there is an error with the leadframe loader
    /// </summary>
    [Serializable]
    public class LeadframeLoaderException : CoreCondorSigmaException
    {
        /// <summary>
        /// Creates an instance of a LeadframeLoaderException
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="error"></param>
        public LeadframeLoaderException(string msg, ApplicationErrors error)
            : base(msg, error)
        {
        }
    }

    /// <summary>
    /// Thrown when the leadframeloader is needed but there is none.
    /// </summary>
    [Serializable]
    public class NoLeadframeLoaderAvailableException : LeadframeLoaderException
    {
        /// <summary>
        /// Creates an instance of a NoLeadframeLoaderAvailableException
        /// </summary>
        public NoLeadframeLoaderAvailableException()
            : base("No leadframe loader available", ApplicationErrors.NoLeadframeLoader)
        {
        }
    }

    /// <summary>
    /// Thrown when the magazine is missing, empty or the gates to the magazine are closed
    /// </summary>
    [Serializable]
    public class NoMagazineException : LeadframeLoaderException
    {
        /// <summary>
        /// Creates an instance of a NoMagazineException
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="error"></param>
        public NoMagazineException(string msg, ApplicationErrors error)
            : base(msg, error)
        {
            // Shown in a message box so the operator can insert the magazine or open the gates.
            ShowInMessageBox = true;
        }
    }

    /// <summary>
    /// Thrown when the leadframe type is not selected
    /// </summary>
    [Serializable]
    public class NoLeadframeTypeSelectedException : LeadframeLoaderException
    {
        /// <summary>
        /// Creates an instance of a NoLeadframeTypeSelectedException
        /// </summary>
        public NoLeadframeTypeSelectedException()
            : base("Please select a leadframe type first!", ApplicationErrors.NoLeadframeTypeSelected)
        {
            // Shown to the operator, because selecting a leadframe type is a user action.
            ShowInMessageBox = true;
        }

        /// <summary>
        /// Creates an instance of a NoLeadframeTypeSelectedException
        /// </summary>
        /// <param name="msg"></param>
        public NoLeadframeTypeSelectedException(string msg)
            : base(msg, ApplicationErrors.NoLeadframeTypeSelected)
        {
            ShowInMessageBox = true;
        }
    }

    /// <summary>
    /// Thrown when no loading or unloading algorithm could be identified.
    /// </summary>
    [Serializable]
    public class NoLoadingAlgorithmException : LeadframeLoaderException
    {
        /// <summary>
        /// Constructs an NoLoadingAlgorithmException with a default message.
        /// This is to allow thrw without arguments from generic code.
        /// </summary>
        public NoLoadingAlgorithmException()
            : base("No loading/unloading algorithm available (maybe the system has no workholder configured)", ApplicationErrors.NoLoadingAlgorithm)
        {
            // The default message is used when generic code throws this type without arguments.
            ShowInMessageBox = true;
        }

        /// <summary>
        /// Thrown when no loading or unloading algorithm could be identified.
        /// </summary>
        /// <param name="msg"></param>
        public NoLoadingAlgorithmException(string msg)
            : base(msg, ApplicationErrors.NoLoadingAlgorithm)
        {
            ShowInMessageBox = true;
        }
    }

    /// <summary>
    /// Thrown when failed to pull-in the leaframe when loading
    /// </summary>
    [Serializable]
    public class FailedToPullInLeadframeException : LeadframeLoaderException
    {
        /// <summary>
        /// Creates an instance of a FailedToPullInLeadframeException exception
        /// </summary>
        public FailedToPullInLeadframeException()
            : base("Failed to pull-in the leadframe. Check the grippers", ApplicationErrors.FailedToPullInTheLeadframe)
        {
            // Shown so the operator can check the grippers before retrying.
            ShowInMessageBox = true;
        }

        /// <summary>
        /// Creates an instance of a FailedToPullInLeadframeException exception
        /// </summary>
        /// <param name="message"></param>
        public FailedToPullInLeadframeException(string message)
            : base(message, ApplicationErrors.FailedToPullInTheLeadframe)
        {
            ShowInMessageBox = true;
        }
    }

    /// <summary>
    /// Thrown when an operation is not supported on a system with external motion platform
    /// </summary>
    public class NotSupportedOnExternalMotionPlatformException : CoreCondorSigmaException
    {
        /// <summary>
        /// Creates an instance of NotSupportedOnExternalMotionPlatformException
        /// </summary>
        public NotSupportedOnExternalMotionPlatformException()
            : base("Not supported on a system with external motion platform", ApplicationErrors.NotSupportedOnExternalMotionPlatform)
        {
            // Unlike most siblings, this class has no Serializable attribute and no serialization
            // constructor.
            ShowInMessageBox = true;
        }
    }

    /// <summary>
    /// Thrown when no sensor is present in the assembly to retrieve the 
    /// Camera to Tool Offset from
    /// </summary>
    [Serializable]
    public class NoSensorInAssemblyToRetrieveCameraToolOffsetFromException : CoreCondorSigmaException
    {
        /// <summary>
        /// Creates an instance of NoSensorInAssemblyToRetrieveCameraToolOffsetFromException
        /// </summary>
        /// <param name="message"></param>
        public NoSensorInAssemblyToRetrieveCameraToolOffsetFromException(string message)
            : base(message, ApplicationErrors.NoSensorToRetrieveTheCameraToolOffsetFrom)
        {
        }
    }

    /// <summary>
    /// Thrown when the Eeprom configuration data is faulty
    /// </summary>
    [Serializable]
    public class CoreCondorSigmaEepromConfigurationException : ConfigurationException
    {
        /// <summary>
        /// Creates an instance of CoreCondorSigmaEepromConfigurationException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="error"></param>
        public CoreCondorSigmaEepromConfigurationException(string message, ApplicationErrors error)
            : base(message, error)
        {
        }

        /// <summary>
        /// Creates an instance of CoreCondorSigmaEepromConfigurationException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="error"></param>
        /// <param name="inner"></param>
        public CoreCondorSigmaEepromConfigurationException(string message, ApplicationErrors error, Exception inner)
            : base(message, error, inner)
        {
        }
    }

    /// <summary>
    /// Thrown when the Sigma does not seem to respond
    /// </summary>
    [Serializable]
    public class SigmaDoesNotSeemToRespondException : CoreCondorSigmaException
    {
        /// <summary>
        /// Unused in this class. The constructors pass ApplicationErrors.SigmaDoesNotRespond
        /// directly.
        /// </summary>
        private const ApplicationErrors defaultError = ApplicationErrors.SigmaDoesNotRespond;

        /// <summary>
        /// Creates an instance of a SigmaDoesNotSeemToRespondException
        /// </summary>
        /// <param name="message"></param>
        public SigmaDoesNotSeemToRespondException(string message)
            : base(message, ApplicationErrors.SigmaDoesNotRespond)
        {
            // Only a warning. Accumulate is set so that repeated occurrences are collected rather
            // than reported one by one.
            ErrorSeverity = ErrorSeverity.Warning;
            Accumulate = true;
        }

        /// <summary>
        /// Creates an instance of a SigmaDoesNotSeemToRespondException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public SigmaDoesNotSeemToRespondException(string message, Exception inner)
            : base(message, ApplicationErrors.SigmaDoesNotRespond, inner)
        {
            // Same severity and accumulation as the message-only constructor.
            ErrorSeverity = ErrorSeverity.Warning;
            Accumulate = true;
        }
    }

    /// <summary>
    /// Thrown when a configuration error occurs while starting the Sigma
    /// </summary>
    [Serializable]
    public class AxisConfigurationException : CoreCondorSigmaException
    {
        /// <summary>
        /// Creates an instance of a AxisConfigurationException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="applicationError"></param>
        public AxisConfigurationException(string message, ApplicationErrors applicationError)
            : base(message, applicationError)
        {
            // An axis configuration error at start-up closes the application.
            ErrorSeverity = ErrorSeverity.ApplicationClose;
        }
    }

    /// <summary>
    /// Thrown when a move with the sigma didn't complete (within some given amount of time)
    /// </summary>
    [Serializable]
    public class MoveNotCompletedException : CoreCondorSigmaException
    {
        /// <summary>
        /// The parameterless constructor does not pass this code to the base class. Only the
        /// message constructors set MoveNotCompletedException.
        /// </summary>
        private const ApplicationErrors defaultError = ApplicationErrors.MoveNotCompletedException;

        /// <summary>
        /// Creates an instance of a MoveNotCompletedException
        /// </summary>
        public MoveNotCompletedException()
        { }

        /// <summary>
        /// Creates an instance of a MoveNotCompletedException
        /// </summary>
        /// <param name="message"></param>
        public MoveNotCompletedException(string message)
            : base(message, ApplicationErrors.MoveNotCompletedException)
        { }

        /// <summary>
        /// Creates an instance of a MoveNotCompletedException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public MoveNotCompletedException(string message, Exception inner)
            : base(message, ApplicationErrors.MoveNotCompletedException, inner)
        { }

        /// <summary>
        /// Deserialization of a MoveNotCompletedException
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected MoveNotCompletedException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        { }
    }

    /// <summary>
    /// Thrown when any kind of problem occurs while homing
    /// </summary>
    [Serializable]
    public class ReferencingException : CoreCondorSigmaException
    {
        /// <summary>
        /// The constructors repeat these values literally instead of referencing the constants.
        /// </summary>
        private const ApplicationErrors defaultError = ApplicationErrors.ReferencingException;
        private const ErrorSeverity defaultSeverity = ErrorSeverity.ApplicationClose;

        /// <summary>
        /// Creates an instance of a ReferencingException
        /// </summary>
        /// <param name="message"></param>
        public ReferencingException(string message)
            : base(message, ApplicationErrors.ReferencingException)
        {
            // Every ReferencingException closes the application, whatever error code is passed.
            ErrorSeverity = ErrorSeverity.ApplicationClose;
        }

        /// <summary>
        /// Creates an instance of a ReferencingException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="applicationError"></param>
        public ReferencingException(string message, ApplicationErrors applicationError)
            : base(message, applicationError)
        {
            ErrorSeverity = ErrorSeverity.ApplicationClose;
        }

        /// <summary>
        /// Creates an instance of a ReferencingException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public ReferencingException(string message, Exception inner)
            : base(message, ApplicationErrors.ReferencingException, inner)
        {
            ErrorSeverity = ErrorSeverity.ApplicationClose;
        }
    }

    /// <summary>
    /// Thrown when a HomingProblem occurs
    /// </summary>
    [Serializable]
    public class HomingException : CoreCondorSigmaException
    {
        /// <summary>
        /// Every constructor, including deserialization, forces ApplicationClose.
        /// </summary>
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.ApplicationClose;

        /// <summary>
        /// Creates an instance of a HomingException with error severity ApplicationClosed
        /// </summary>
        /// <param name="message"></param>
        public HomingException(string message)
            : base(message, ApplicationErrors.HomingProblem)
        {
            ErrorSeverity = ErrorSeverity.ApplicationClose;
        }

        /// <summary>
        /// Creates an instance of a HomingException with error severity ApplicationClosed
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public HomingException(string message, Exception inner)
            : base(message, ApplicationErrors.HomingProblem, inner)
        {
            ErrorSeverity = ErrorSeverity.ApplicationClose;
        }

        /// <summary>
        /// Creates an instance of a HomingException with error severity ApplicationClosed
        /// </summary>
        /// <param name="message"></param>
        /// <param name="applicationError"></param>
        public HomingException(string message, ApplicationErrors applicationError)
            : base(message, applicationError)
        {
            ErrorSeverity = ErrorSeverity.ApplicationClose;
        }

        /// <summary>
        /// Creates an instance of a HomingException with error severity ApplicationClosed
        /// </summary>
        /// <param name="message"></param>
        /// <param name="applicationError"></param>
        /// <param name="inner"></param>
        public HomingException(string message, ApplicationErrors applicationError, Exception inner)
            : base(message, applicationError, inner)
        {
            ErrorSeverity = ErrorSeverity.ApplicationClose;
        }

        /// <summary>
        /// Deserialization of a HomingException
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected HomingException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
            // After deserialization the severity is set again to ApplicationClose, overriding
            // whatever the stream carried.
            ErrorSeverity = ErrorSeverity.ApplicationClose;
        }
    }

    /// <summary>
    /// VerifySerialPortsException
    /// 
    /// Represents errors that happen while verifying the serial ports. 
    /// For the actual applicationError codes, look in ApplicationErrors enum.
    ///     
    /// </summary>
    [Serializable]
    public class VerifySerialPortsException : CoreCondorSigmaException
    {
        /// <summary>
        /// Constructs a new VerifySerialPortsException with the specified message.
        /// </summary>
        /// <param name="message">Human readable text describing the error.</param>
        /// <param name="applicationError">Application error code.  For the actual codes, look in ApplicationErrors enum</param>
        public VerifySerialPortsException(string message, ApplicationErrors applicationError)
            : base(message, applicationError)
        { }

        /// <summary>
        /// Constructs a new VerifySerialPortsException with the specified message and inner exception.
        /// </summary>
        /// <param name="message">Human readable text describing the error.</param>
        /// <param name="applicationError"></param>
        /// <param name="inner">The inner exception that caused this exception.</param>
        public VerifySerialPortsException(string message, ApplicationErrors applicationError, Exception inner)
            : base(message, applicationError, inner)
        { }

        /// <summary>
        /// Serialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected VerifySerialPortsException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        { }
    }

    /// <summary>
    /// ErrorWhileExecutingException
    /// according to the applicationErrorCode
    /// </summary>
    [Serializable]
    public class ErrorWhileExecutingException : CoreCondorSigmaException
    {
        /// <summary>
        /// Constructs a new ErrorWhileExecutingException with the specified message.
        /// </summary>
        /// <param name="message">Human readable text describing the error.</param>
        /// <param name="applicationError">Application error code.  For the actual codes, look in ApplicationErrors enum</param>
        public ErrorWhileExecutingException(string message, ApplicationErrors applicationError)
            : base(message, applicationError)
        { }

        /// <summary>
        /// Constructs a new ErrorWhileExecutingException with the specified message and inner exception.
        /// </summary>
        /// <param name="message">Human readable text describing the error.</param>
        /// <param name="applicationError"></param>
        /// <param name="inner">The inner exception that caused this exception.</param>
        public ErrorWhileExecutingException(string message, ApplicationErrors applicationError, Exception inner)
            : base(message, applicationError, inner)
        { }

        /// <summary>
        /// Serialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected ErrorWhileExecutingException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        { }
    }

    /// <summary>
    /// UpgradeException
    /// </summary>
    [Serializable]
    public class UpgradeException : CoreCondorSigmaException
    {
        /// <summary>
        /// The parameterless constructor leaves the base defaults. Only the other constructors set
        /// Notification.
        /// </summary>
        private const ErrorSeverity defaultSeverity = ErrorSeverity.Notification;

        /// <summary>
        /// UpgradeException
        /// 
        /// The Capl Version is too low, to gain access to the full functionality
        /// A documentation with releasenotes will be included.
        /// </summary>
        public UpgradeException()
        {
        }

        /// <summary>
        /// UpgradeException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="applicationError"></param>
        public UpgradeException(string message, ApplicationErrors applicationError)
            : base(message + ". Contact WELRORA to upgrade your system.", applicationError)
        {
            // The upgrade hint is appended only here, not in the constructor that takes an inner
            // exception.
            ErrorSeverity = ErrorSeverity.Notification;
        }

        /// <summary>
        /// UpgradeException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="applicationError"></param>
        /// <param name="inner"></param>
        public UpgradeException(string message, ApplicationErrors applicationError, Exception inner)
            : base(message, applicationError, inner)
        {
            ErrorSeverity = ErrorSeverity.Notification;
        }

        /// <summary>
        /// UpgradeException
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected UpgradeException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown if auto focus is special and no autohook height has been established
    /// </summary>
    [Serializable]
    public class AutohookHeightNotSetException : CoreCondorSigmaException
    {
        /// <summary>
        /// Set to Notification by the message constructors only. The parameterless and
        /// deserialization constructors keep the base severity.
        /// </summary>
        private const ErrorSeverity defaultSeverity = ErrorSeverity.Notification;

        /// <summary>
        /// AutoHookHeightNotSetException
        /// </summary>
        public AutohookHeightNotSetException()
        {
        }

        /// <summary>
        /// AutoHookHeightNotSetException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="applicationError"></param>
        public AutohookHeightNotSetException(string message, ApplicationErrors applicationError)
            : base(message, applicationError)
        {
            ErrorSeverity = ErrorSeverity.Notification;
        }

        /// <summary>
        /// AutoHookHeightNotSetException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="applicationError"></param>
        /// <param name="inner"></param>
        public AutohookHeightNotSetException(string message, ApplicationErrors applicationError, Exception inner)
            : base(message, applicationError, inner)
        {
            ErrorSeverity = ErrorSeverity.Notification;
        }

        /// <summary>
        /// AutoHookHeightNotSetException
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected AutohookHeightNotSetException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// VersionException
    /// </summary>
    [Serializable]
    public class VersionException : CoreCondorSigmaException
    {
        /// <summary>
        /// Used directly by the Version constructor to build the firmware message.
        /// </summary>
        private const ApplicationErrors defaultError = ApplicationErrors.VersionException;
        private const ErrorSeverity defaultSeverity = ErrorSeverity.Notification;

        /// <summary>
        /// VersionException
        /// </summary>
        public VersionException()
        {
        }

        /// <summary>
        /// VersionException
        /// </summary>
        /// <param name="versionFirmware"></param>
        /// <param name="minimumRequired"></param>
        /// <param name="operation"></param>
        public VersionException(Version versionFirmware, Version minimumRequired, string operation)
            : base(string.Format("Sigma's firmware has version {0}. Minimum version required for this operation ('{2}') = {1}", versionFirmware, minimumRequired, operation), defaultError)
        {
            // The message places the operation at index 2 and the minimum version at index 1. For
            // example firmware 1.2 with minimum 1.5 for "Test" reads "...version 1.2. Minimum
            // version required for this operation ('Test') = 1.5".
            ErrorSeverity = ErrorSeverity.Notification;
        }

        /// <summary>
        /// VersionException
        /// </summary>
        /// <param name="message"></param>
        public VersionException(string message)
            : base(message, ApplicationErrors.VersionException)
        {
            ErrorSeverity = ErrorSeverity.Notification;
        }

        /// <summary>
        /// VersionException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public VersionException(string message, Exception inner)
            : base(message, ApplicationErrors.VersionException, inner)
        {
            ErrorSeverity = ErrorSeverity.Notification;
        }

        /// <summary>
        /// VersionException
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected VersionException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// ConfigurationException  
    /// </summary>
    [Serializable]
    public class ConfigurationException : CoreCondorSigmaException
    {
        /// <summary>
        /// Configuration errors close the application. Derived classes inherit this unless they set
        /// their own severity.
        /// </summary>
        private const ErrorSeverity defaultSeverity = ErrorSeverity.ApplicationClose;

        /// <summary>
        /// Creates an instance of a ConfigurationException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="error"></param>
        public ConfigurationException(string message, ApplicationErrors error)
            : base(message, error)
        {
            // ErrorSeverity is assigned after the base constructor, so it overrides any severity
            // set there.
            ErrorSeverity = ErrorSeverity.ApplicationClose;
        }

        /// <summary>
        /// Creates an instance of a ConfigurationException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="error"></param>
        /// <param name="inner"></param>
        public ConfigurationException(string message, ApplicationErrors error, Exception inner)
            : base(message, error, inner)
        {
            ErrorSeverity = ErrorSeverity.ApplicationClose;
        }
    }

    /// <summary>
    /// SerialPortsConfigurationException
    /// </summary>
    [Serializable]
    public class SerialPortsConfigurationException : ConfigurationException
    {
        /// <summary>
        /// Used by the first two constructors. The third one accepts any error code.
        /// </summary>
        private const ApplicationErrors defaultError = ApplicationErrors.SerialPortsConfigurationException;

        /// <summary>
        /// Constructs a new SerialPortsConfigurationException with the specified message.
        /// </summary>
        /// <param name="message">Human readable text describing the error.</param>
        public SerialPortsConfigurationException(string message)
            : base(message, ApplicationErrors.SerialPortsConfigurationException)
        { }

        /// <summary>
        /// Constructs a new SerialPortsConfigurationException with the specified message and inner exception.
        /// </summary>
        /// <param name="message">Human readable text describing the error.</param>
        /// <param name="inner">The inner exception that caused this exception.</param>
        public SerialPortsConfigurationException(string message, Exception inner)
            : base(message, ApplicationErrors.SerialPortsConfigurationException, inner)
        { }

        /// <summary>
        /// Constructs a new SerialPortsConfigurationException with the specified message, error cod and inner exception.
        /// </summary>
        /// <param name="message">Human readable text describing the error.</param>
        /// <param name="error"></param>
        /// <param name="inner">The inner exception that caused this exception.</param>
        public SerialPortsConfigurationException(string message, ApplicationErrors error, Exception inner)
            : base(message, error, inner)
        { }
    }

    /// <summary>
    /// ToolTouchingTestPieceException
    /// </summary>
    [Serializable]
    public class ToolTouchingTestPieceException : CoreCondorSigmaException
    {
        /// <summary>
        /// The parameterless constructor does not apply defaultError or defaultSeverity.
        /// </summary>
        private const ApplicationErrors defaultError = ApplicationErrors.ToolTouchingTestPieceException;
        private const ErrorSeverity defaultSeverity = ErrorSeverity.Warning;

        /// <summary>
        /// ToolTouchingTestPiece
        /// </summary>
        public ToolTouchingTestPieceException()
        {

        }

        /// <summary>
        /// ToolTouchingTestPiece
        /// </summary>
        /// <param name="message"></param>
        public ToolTouchingTestPieceException(string message)
            : base(message, defaultError)
        {
            // Only a warning, so the operator can move the tool away and continue.
            ErrorSeverity = ErrorSeverity.Warning;
        }

        /// <summary>
        /// ToolTouchingTestPiece
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public ToolTouchingTestPieceException(string message, Exception inner)
            : base(message, defaultError, inner)
        {
            ErrorSeverity = ErrorSeverity.Warning;
        }

        /// <summary>
        /// ToolTouchingTestPiece
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected ToolTouchingTestPieceException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Motherboard Exception
    /// </summary>
    [Serializable]
    public class MotherboardException : CoreCondorSigmaException
    {
        /// <summary>
        /// The parameterless constructor keeps the base defaults and does not apply these.
        /// </summary>
        private const ApplicationErrors defaultError = ApplicationErrors.MotherboardException;
        private const ErrorSeverity defaultSeverity = ErrorSeverity.Warning;

        /// <summary>
        /// MotherboardException
        /// </summary>
        public MotherboardException()
        {

        }

        /// <summary>
        /// MotherboardException
        /// </summary>
        /// <param name="message"></param>
        public MotherboardException(string message)
            : base(message, defaultError)
        {
            // Motherboard problems are warnings and do not close the application.
            ErrorSeverity = ErrorSeverity.Warning;
        }

        /// <summary>
        /// MotherboardException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="applicationError"></param>
        public MotherboardException(string message, ApplicationErrors applicationError)
            : base(message, applicationError)
        {
            ErrorSeverity = ErrorSeverity.Warning;
        }

        /// <summary>
        /// MotherboardException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public MotherboardException(string message, Exception inner)
            : base(message, defaultError, inner)
        {
            ErrorSeverity = ErrorSeverity.Warning;
        }

        /// <summary>
        /// MotherboardException
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected MotherboardException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Sigma/Tester disconnected Exception
    /// </summary>
    [Serializable]
    public class TesterDisconnectedException : CoreCondorSigmaException
    {
        /// <summary>
        /// Disconnection is reported as a warning. The parameterless constructor does not set it.
        /// </summary>
        private const ApplicationErrors defaultError = ApplicationErrors.TesterDisconnectedException;
        private const ErrorSeverity defaultSeverity = ErrorSeverity.Warning;

        /// <summary>
        /// TesterDisconnectedException
        /// </summary>
        public TesterDisconnectedException()
        {

        }

        /// <summary>
        /// TesterDisconnectedException
        /// </summary>
        /// <param name="message"></param>
        public TesterDisconnectedException(string message)
            : base(message, defaultError)
        {
            ErrorSeverity = ErrorSeverity.Warning;
        }

        /// <summary>
        /// TesterDisconnectedException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public TesterDisconnectedException(string message, Exception inner)
            : base(message, defaultError, inner)
        {
            ErrorSeverity = ErrorSeverity.Warning;
        }

        /// <summary>
        /// TesterDisconnectedException
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected TesterDisconnectedException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
