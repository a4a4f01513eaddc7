/*
 * Defines the application's exception types, all serializable except SensorOverloadException and
 * AdviceToSelectHigherForceSensorException, rooted in GenericTesterException and built on
 * WELRORAApplicationException. Every constructor that takes a message passes the base that
 * message, the fixed Application category and a TesterApplicationErrors value cast to int. Most
 * subclasses fix a default error code and severity and assign the severity in the constructor body
 * after the base call, so a handler can sort failures by type, code or severity. A few also set
 * base flags: NoAccurateOffsetException clears Accumulate and NoLiftDetectedException sets
 * ShowInMessageBox. Parameterless constructors pass nothing, so code, severity and flags stay as
 * the base sets them.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses
{
    /// <summary>
    ///     Generic Exception thrown by application.
    /// </summary>
    [Serializable]
    public class GenericTesterException : WELRORAApplicationException
    {
        /// <summary>
        /// Every exception in this hierarchy reports the Application category, because the
        /// constructors below send this constant to the base and no subclass passes another.
        /// </summary>
        private const ErrorCategory errorCategory = ErrorCategory.Application;

        /// <summary>
        /// No message, category or code reaches the base here, so all of them come from the base's
        /// parameterless constructor.
        /// </summary>
        public GenericTesterException()
        {
        }

        /// <summary>
        /// The enum is cast to int, so the base stores the error only as a number. For example,
        /// ToolPositionUnknown arrives as its underlying integer value.
        /// </summary>
        public GenericTesterException(string message, TesterApplicationErrors applicationError) : base(message, errorCategory, (int)applicationError)
        {
        }

        /// <summary>
        /// Same as the two-argument form, but the inner exception is kept as the cause.
        /// </summary>
        public GenericTesterException(string message, TesterApplicationErrors applicationError, Exception inner) : base(message, errorCategory, (int)applicationError, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor. Restoring state is left entirely to the base.
        /// </summary>
        protected GenericTesterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Has only a message constructor. The code is fixed to ToolPositionUnknown and the severity is
    /// not set, so it stays as the base leaves it.
    /// </summary>
    [Serializable]
    public class ToolPositionUnknownException : GenericTesterException
    {
        public ToolPositionUnknownException(string message) : base(message, TesterApplicationErrors.ToolPositionUnknown)
        {
        }
    }

    /// <summary>
    ///     Application Exception has to be thrown if working with the serial port fails.
    /// </summary>
    [Serializable]
    public class SerialPortException : GenericTesterException
    {
        /// <summary>
        /// The code and severity used by both message constructors.
        /// </summary>
        private const TesterApplicationErrors defaultError = TesterApplicationErrors.SerialPortException;
        private const ErrorSeverity defaultSeverity = ErrorSeverity.ModuleFail;

        public SerialPortException()
        {
        }

        public SerialPortException(string message) : base(message, defaultError)
        {
            // The base constructor takes no severity, so it is assigned in the body after the base
            // has run.
            ErrorSeverity = defaultSeverity;
        }

        public SerialPortException(string message, Exception inner) : base(message, defaultError, inner)
        {
            ErrorSeverity = defaultSeverity;
        }

        protected SerialPortException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    ///     Application Exceptions have to be thrown by the functions that are recognizing the fiducial.
    /// </summary>
    [Serializable]
    public class FindFiducialException : GenericTesterException
    {
        /// <summary>
        /// FindFiducialFocusException shares this code. The two types differ only in severity,
        /// Error here and Warning there.
        /// </summary>
        private const TesterApplicationErrors defaultError = TesterApplicationErrors.FiducialRecognitionException;
        private const ErrorSeverity defaultSeverity = ErrorSeverity.Error;

        /// <summary>
        /// Path to the fiducial that should be searched.
        /// </summary>
        public string PathToFiducial;

        /// <summary>
        /// Path to the picture the fiducial shall be searched on.
        /// </summary>
        public string PathToBitmap;

        public FindFiducialException()
        {
        }

        public FindFiducialException(string message) : base(message, defaultError)
        {
            ErrorSeverity = defaultSeverity;
        }

        public FindFiducialException(string message, Exception inner) : base(message, defaultError, inner)
        {
            ErrorSeverity = defaultSeverity;
        }

        protected FindFiducialException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Shares FiducialRecognitionException with FindFiducialException, so a handler that checks
    /// only the code cannot tell the two apart. Checking the type or the Warning severity separates
    /// them.
    /// </summary>
    [Serializable]
    public class FindFiducialFocusException : GenericTesterException
    {
        private const TesterApplicationErrors defaultError = TesterApplicationErrors.FiducialRecognitionException;
        private const ErrorSeverity defaultSeverity = ErrorSeverity.Warning;

        public FindFiducialFocusException(string message) : base(message, defaultError)
        {
            ErrorSeverity = defaultSeverity;
        }
    }

    /// <summary>
    ///     Application Exceptions have to be thrown by functions that are used for a pattern application and do not fit
    ///     already existing exceptions.
    /// </summary>
    [Serializable]
    public class MethodException : GenericTesterException
    {
        /// <summary>
        /// Has no default code, so the caller always chooses one. No constructor sets a severity.
        /// </summary>
        public MethodException()
        {
        }

        public MethodException(string message, TesterApplicationErrors applicationError) : base(message, applicationError)
        {
        }

        public MethodException(string message, TesterApplicationErrors applicationError, Exception inner) : base(message, applicationError, inner)
        {
        }

        protected MethodException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    ///     Application Exceptions have to be thrown by functions that are used for defining the tweezer
    ///     used for a pattern.
    /// </summary>
    [Serializable]
    public class NoTweezerException : GenericTesterException
    {
        /// <summary>
        /// Like MethodException, the caller supplies the code and the severity is left at the base
        /// value.
        /// </summary>
        public NoTweezerException()
        {
        }

        public NoTweezerException(string message, TesterApplicationErrors applicationError) : base(message, applicationError)
        {
        }

        public NoTweezerException(string message, TesterApplicationErrors applicationError, Exception inner) : base(message, applicationError, inner)
        {
        }

        protected NoTweezerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    ///     Application Exceptions have to be thrown by the functions that check if the measured value
    ///     shall be used or not.
    /// </summary>
    [Serializable]
    public class NoAccurateOffsetException : GenericTesterException
    {
        private const TesterApplicationErrors defaultError = TesterApplicationErrors.NoAccurateOffsetException;
        /// <summary>
        /// Information is the lowest severity set in this file. It applies only through the two
        /// message constructors.
        /// </summary>
        private const ErrorSeverity defaultSeverity = ErrorSeverity.Information;

        public NoAccurateOffsetException()
        {
        }

        public NoAccurateOffsetException(string message) : base(message, defaultError)
        {
            // Both message constructors clear Accumulate and set Information. The parameterless
            // and deserialization constructors leave both as the base sets them.
            Accumulate = false;
            ErrorSeverity = defaultSeverity;
        }

        public NoAccurateOffsetException(string message, Exception inner) : base(message, defaultError, inner)
        {
            Accumulate = false;
            ErrorSeverity = defaultSeverity;
        }

        protected NoAccurateOffsetException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    ///     Application Exceptions have to be thrown by the functions that return the result of the nulling of
    ///     all sensors.
    /// </summary>
    [Serializable]
    public class NoLiftDetectedException : GenericTesterException
    {
        private const TesterApplicationErrors defaultError = TesterApplicationErrors.NoLiftDetectedException;
        private const ErrorSeverity defaultSeverity = ErrorSeverity.Warning;

        public NoLiftDetectedException()
        {
        }

        public NoLiftDetectedException(string message) : base(message, defaultError)
        {
            ErrorSeverity = defaultSeverity;
            // Warning and ShowInMessageBox are set in both message constructors and again in the
            // deserialization constructor. A deserialized instance therefore carries them too, but
            // one made with the parameterless constructor does not.
            ShowInMessageBox = true;
        }

        public NoLiftDetectedException(string message, Exception inner) : base(message, defaultError, inner)
        {
            ErrorSeverity = defaultSeverity;
            ShowInMessageBox = true;
        }

        protected NoLiftDetectedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reapplied after the base restores its state, so these two values override whatever
            // was serialized.
            ErrorSeverity = defaultSeverity;
            ShowInMessageBox = true;
        }
    }

    /// <summary>
    ///     Application Exceptions have to be thrown by functions that return the result of the measurements methods.
    /// </summary>
    [Serializable]
    public class NullingException : GenericTesterException
    {
        /// <summary>
        /// Used by the one- and two-argument constructors. The overloads that take an explicit code
        /// replace only the code and still set Warning.
        /// </summary>
        private const TesterApplicationErrors defaultError = TesterApplicationErrors.DefaultNullingException;
        private const ErrorSeverity defaultSeverity = ErrorSeverity.Warning;

        public NullingException()
        {
        }

        public NullingException(string message) : base(message, defaultError)
        {
            ErrorSeverity = defaultSeverity;
        }

        public NullingException(string message, Exception inner) : base(message, defaultError, inner)
        {
            ErrorSeverity = defaultSeverity;
        }

        /// <summary>
        /// Lets a caller report a more specific nulling error while the severity stays at Warning.
        /// </summary>
        public NullingException(string message, TesterApplicationErrors applicationError) : base(message, applicationError)
        {
            ErrorSeverity = defaultSeverity;
        }

        public NullingException(string message, TesterApplicationErrors applicationError, Exception inner) : base(message, applicationError, inner)
        {
            ErrorSeverity = defaultSeverity;
        }

        protected NullingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    ///     Application Exception has to be thrown if the VPO limit was exceeded.
    /// </summary>
    [Serializable]
    public class ToolProtectionLimitExceededException : GenericTesterException
    {
        /// <summary>
        /// Every non-empty, non-deserialization constructor sets Error, including those given an
        /// explicit code. Subclasses reach these constructors and then overwrite the severity.
        /// </summary>
        private const TesterApplicationErrors defaultError = TesterApplicationErrors.DefaultToolprotectionLimitExceededException;
        private const ErrorSeverity defaultSeverity = ErrorSeverity.Error;

        public ToolProtectionLimitExceededException()
        {
        }

        /// <summary>
        /// Like all the other message constructors, this constructor sets Error.
        /// </summary>
        public ToolProtectionLimitExceededException(string message) : base(message, defaultError)
        {
            ErrorSeverity = defaultSeverity;
        }

        public ToolProtectionLimitExceededException(string message, Exception inner) : base(message, defaultError, inner)
        {
            ErrorSeverity = defaultSeverity;
        }

        public ToolProtectionLimitExceededException(string message, TesterApplicationErrors applicationError) : base(message, applicationError)
        {
            ErrorSeverity = defaultSeverity;
        }

        public ToolProtectionLimitExceededException(string message, TesterApplicationErrors applicationError, Exception inner) : base(message, applicationError, inner)
        {
            ErrorSeverity = defaultSeverity;
        }

        protected ToolProtectionLimitExceededException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// The defaultError here is this class's own private constant, SensorOverload, because the
    /// base's constant is private.
    /// </summary>
    public class SensorOverloadException : ToolProtectionLimitExceededException
    {
        private const TesterApplicationErrors defaultError = TesterApplicationErrors.SensorOverload;

        /// <summary>
        /// Resolves to the base's (string, TesterApplicationErrors) constructor, which sets Error.
        /// The body then runs afterwards and lowers the severity to Warning, so the final value is
        /// Warning.
        /// </summary>
        public SensorOverloadException(string message) : base(message, defaultError)
        {
            ErrorSeverity = ErrorSeverity.Warning;
        }
    }

    /// <summary>
    /// Calls the base's (string, TesterApplicationErrors, Exception) constructor, which sets Error.
    /// The body below then replaces it with Information.
    /// </summary>
    public class AdviceToSelectHigherForceSensorException : ToolProtectionLimitExceededException
    {
        private const TesterApplicationErrors defaultError = TesterApplicationErrors.AdviceToSelectHigherForceSensorException;
        private const ErrorSeverity defaultSeverity = ErrorSeverity.Information;

        public AdviceToSelectHigherForceSensorException(string message, Exception inner) : base(message, defaultError, inner)
        {
            ErrorSeverity = defaultSeverity;
        }
    }

    /// <summary>
    ///     Application Exception has to be thrown if an IO port is not assigned.
    /// </summary>
    [Serializable]
    public class IOPortNotAssignedException : GenericTesterException
    {
        /// <summary>
        /// No constructor sets a severity, so instances keep the base default with the
        /// IOPortNotAssignedException code.
        /// </summary>
        private const TesterApplicationErrors defaultError = TesterApplicationErrors.IOPortNotAssignedException;

        public IOPortNotAssignedException()
        {
        }

        public IOPortNotAssignedException(string message) : base(message, defaultError)
        {
        }

        public IOPortNotAssignedException(string message, Exception inner) : base(message, defaultError, inner)
        {
        }

        protected IOPortNotAssignedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
