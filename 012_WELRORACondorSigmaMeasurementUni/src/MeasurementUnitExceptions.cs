/*
 * Defines the exception family for measurement-unit errors on top of WELRORAApplicationException.
 * A base class tags every error built with a message with one fixed error category. Each subclass
 * fixes its own ApplicationErrors code, so a throw site passes only a message and, optionally, an
 * inner exception. Some subclasses also set ErrorSeverity or Accumulate in their constructors. The
 * parameterless constructors call the base parameterless constructor, so instances built that way
 * get no category or code from this file.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    [Serializable]
    public class MeasurementUnitException : WELRORAApplicationException
    {
        /// <summary>
        /// Both message constructors pass this category to the base; the value is an integer cast
        /// to ErrorCategory.
        /// </summary>
        private const ErrorCategory errorCategory = (ErrorCategory)5;

        public MeasurementUnitException()
        {
        }

        /// <summary>
        /// The enum code is passed to the base as an int.
        /// </summary>
        public MeasurementUnitException(string message, ApplicationErrors error) : base(message, errorCategory, (int)error)
        {
        }

        public MeasurementUnitException(string message, ApplicationErrors error, Exception inner) : base(message, errorCategory, (int)error, inner)
        {
        }

        /// <summary>
        /// Needed for a [Serializable] exception to be rebuilt from serialized data; the base
        /// restores its own state.
        /// </summary>
        protected MeasurementUnitException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Sets Accumulate in its constructor, so this class and both clamp subclasses carry that flag;
    /// there is only a message-and-code constructor.
    /// </summary>
    [Serializable]
    public class ShearHeightClampingException : MeasurementUnitException
    {
        public ShearHeightClampingException(string message, ApplicationErrors error) : base(message, error)
        {
            Accumulate = true;
        }
    }

    /// <summary>
    /// Fixes the clamp current protection code, so a throw site supplies only the message.
    /// </summary>
    [Serializable]
    public class MaxClampCurrentExceededException : ShearHeightClampingException
    {
        public MaxClampCurrentExceededException(string message) : base(message, ApplicationErrors.MUShearheightClampCurrentProtection)
        {
        }
    }

    /// <summary>
    /// Fixes the clamp index failure code; like its sibling, it inherits Accumulate being set.
    /// </summary>
    [Serializable]
    public class ClampIndexFailureException : ShearHeightClampingException
    {
        public ClampIndexFailureException(string message) : base(message, ApplicationErrors.MUShearheightClampIndexFailure)
        {
        }
    }

    [Serializable]
    public class UserAbortException : MeasurementUnitException
    {
        /// <summary>
        /// Defaults used by the message constructors; the severity is an integer cast to
        /// ErrorSeverity.
        /// </summary>
        private const ApplicationErrors defaultError = ApplicationErrors.UserAbort;
        private const ErrorSeverity defaultErrorSeverity = (ErrorSeverity)1;

        /// <summary>
        /// Leaves ErrorSeverity at whatever the base sets, since no default is applied here.
        /// </summary>
        public UserAbortException()
        {
        }

        public UserAbortException(string message) : base(message, defaultError)
        {
            ErrorSeverity = defaultErrorSeverity;
        }

        public UserAbortException(string message, Exception inner) : base(message, defaultError, inner)
        {
            ErrorSeverity = defaultErrorSeverity;
        }

        /// <summary>
        /// Reapplies the default severity after deserialization, so a rebuilt instance always
        /// reports this severity.
        /// </summary>
        protected UserAbortException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            ErrorSeverity = defaultErrorSeverity;
        }
    }

    [Serializable]
    public class MustBeHomedException : MeasurementUnitException
    {
        private const ApplicationErrors defaultError = ApplicationErrors.MustBeHomedException;

        public MustBeHomedException()
        {
        }

        public MustBeHomedException(string message) : base(message, defaultError)
        {
        }

        public MustBeHomedException(string message, Exception inner) : base(message, defaultError, inner)
        {
        }

        protected MustBeHomedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Has only a message constructor, so it cannot wrap an inner exception.
    /// </summary>
    [Serializable]
    public class NoSensorOnThisPosition : MeasurementUnitException
    {
        private const ApplicationErrors defaultError = ApplicationErrors.NoSensorOnThisPosition;

        public NoSensorOnThisPosition(string message) : base(message, defaultError)
        {
        }
    }

    /// <summary>
    /// Only the two message constructors apply the default severity; the parameterless and
    /// serialization constructors leave it to the base.
    /// </summary>
    [Serializable]
    public class HomingFailedException : MeasurementUnitException
    {
        private const ApplicationErrors defaultError = ApplicationErrors.HomingFailed;
        private const ErrorSeverity defaultSeverity = (ErrorSeverity)1;

        public HomingFailedException()
        {
        }

        public HomingFailedException(string message) : base(message, defaultError)
        {
            ErrorSeverity = defaultSeverity;
        }

        public HomingFailedException(string message, Exception inner) : base(message, defaultError, inner)
        {
            ErrorSeverity = defaultSeverity;
        }

        protected HomingFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Follows the four-constructor pattern and fixes the HeadRotationProblem code.
    /// </summary>
    [Serializable]
    public class HeadRotationException : MeasurementUnitException
    {
        private const ApplicationErrors defaultError = ApplicationErrors.HeadRotationProblem;

        public HeadRotationException()
        {
        }

        public HeadRotationException(string message) : base(message, defaultError)
        {
        }

        public HeadRotationException(string message, Exception inner) : base(message, defaultError, inner)
        {
        }

        protected HeadRotationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// A separate type from HeadRotationException, so catch blocks can tell a head that is not
    /// referenced apart from other rotation faults by type.
    /// </summary>
    [Serializable]
    public class HeadRotationNotReferencedException : MeasurementUnitException
    {
        private const ApplicationErrors defaultError = ApplicationErrors.HeadNotReferenced;

        public HeadRotationNotReferencedException()
        {
        }

        public HeadRotationNotReferencedException(string message) : base(message, defaultError)
        {
        }

        public HeadRotationNotReferencedException(string message, Exception inner) : base(message, defaultError, inner)
        {
        }

        protected HeadRotationNotReferencedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Fixes the TouchdownCircuitRelatedError code for touchdown circuit failures.
    /// </summary>
    [Serializable]
    public class TouchdownCircuitRelatedException : MeasurementUnitException
    {
        private const ApplicationErrors defaultError = ApplicationErrors.TouchdownCircuitRelatedError;

        public TouchdownCircuitRelatedException()
        {
        }

        public TouchdownCircuitRelatedException(string message) : base(message, defaultError)
        {
        }

        public TouchdownCircuitRelatedException(string message, Exception inner) : base(message, defaultError, inner)
        {
        }

        protected TouchdownCircuitRelatedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Fixes the MuFirmwareException code.
    /// </summary>
    [Serializable]
    public class MuFirmwareException : MeasurementUnitException
    {
        private const ApplicationErrors defaultError = ApplicationErrors.MuFirmwareException;

        public MuFirmwareException()
        {
        }

        public MuFirmwareException(string message) : base(message, defaultError)
        {
        }

        public MuFirmwareException(string message, Exception inner) : base(message, defaultError, inner)
        {
        }

        protected MuFirmwareException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Fixes the ForceLimitClippedException code.
    /// </summary>
    [Serializable]
    public class ForceLimitClippedException : MeasurementUnitException
    {
        private const ApplicationErrors defaultError = ApplicationErrors.ForceLimitClippedException;

        public ForceLimitClippedException()
        {
        }

        public ForceLimitClippedException(string message) : base(message, defaultError)
        {
        }

        public ForceLimitClippedException(string message, Exception inner) : base(message, defaultError, inner)
        {
        }

        protected ForceLimitClippedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
