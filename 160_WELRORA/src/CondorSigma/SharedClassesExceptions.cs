/*
 * Defines the exceptions tagged with the SharedClasses error category. Each subclass pairs a
 * default error code with a default severity of Low or Medium. Subclass constructors that take a
 * message set that severity after the base has stored the message, category and code.
 * Parameterless and deserialization constructors leave severity alone, except
 * NoSurfaceDetectedException's parameterless one. Callers may pass their own error code, but the
 * severity stays the class default.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma;

[Serializable]
public class SharedClassesException : WELRORAApplicationException {
    const ErrorCategory errorCategory = ErrorCategory.SharedClasses;
    /// <summary>
    /// Passes no category or code to the base.
    /// </summary>
    public SharedClassesException() { }

    public SharedClassesException(string message, SharedClassesApplicationErrors error)
        : base(message, errorCategory, (Int32)error) { }

    public SharedClassesException(string message, SharedClassesApplicationErrors error, Exception inner)
        : base(message, errorCategory, (Int32)error, inner) { }

    protected SharedClassesException(SerializationInfo info, StreamingContext context)
        : base(info, context) { }

}

/// <summary>
/// Low severity with the CannotFindTestResult code; there is no parameterless or deserialization
/// constructor here.
/// </summary>
[Serializable]
public class TestResultNotAvailableException : SharedClassesException {
    public TestResultNotAvailableException(string message)
        : base(message, SharedClassesApplicationErrors.CannotFindTestResult) {

        // Set after the base constructor, replacing whatever severity it left.
        ErrorSeverity = ErrorSeverity.Low;
    }
}

[Serializable]
public class CalibrationMethodExecutionException : SharedClassesException {
    const SharedClassesApplicationErrors defaultError = SharedClassesApplicationErrors.CalibrationMethodExecutionException;
    const ErrorSeverity defaultSeverity = ErrorSeverity.Medium;

    /// <summary>
    /// Leaves ErrorSeverity as the base sets it, so only the message constructors guarantee Medium.
    /// </summary>
    public CalibrationMethodExecutionException() { }

    public CalibrationMethodExecutionException(string message)
        : base(message, defaultError) {
        ErrorSeverity = defaultSeverity;
    }

    /// <summary>
    /// The caller picks the code, but severity is still Medium.
    /// </summary>
    public CalibrationMethodExecutionException(string message, SharedClassesApplicationErrors applicationError)
        : base(message, applicationError) {
        ErrorSeverity = defaultSeverity;
    }

    public CalibrationMethodExecutionException(string message, Exception inner)
        : base(message, defaultError, inner) {
        ErrorSeverity = defaultSeverity;
    }

    /// <summary>
    /// Does not set ErrorSeverity itself; its value after deserialization is up to the base.
    /// </summary>
    protected CalibrationMethodExecutionException(SerializationInfo info, StreamingContext context)
        : base(info, context) {
    }
}

[Serializable]
public class SensorAssemblyNotAvailableException : SharedClassesException {
    /// <summary>
    /// Low severity, the same default as SensorNotAvailableException below.
    /// </summary>
    const SharedClassesApplicationErrors defaultError = SharedClassesApplicationErrors.SensorAssemblyNotAvailableException;
    const ErrorSeverity defaultSeverity = ErrorSeverity.Low;

    public SensorAssemblyNotAvailableException() { }

    public SensorAssemblyNotAvailableException(string message)
        : base(message, defaultError) {
        ErrorSeverity = defaultSeverity;
    }

    public SensorAssemblyNotAvailableException(string message, SharedClassesApplicationErrors applicationError)
        : base(message, applicationError) {
        ErrorSeverity = defaultSeverity;
    }

    public SensorAssemblyNotAvailableException(string message, Exception inner)
        : base(message, defaultError, inner) {
        ErrorSeverity = defaultSeverity;
    }

    protected SensorAssemblyNotAvailableException(SerializationInfo info, StreamingContext context)
        : base(info, context) {
    }
}

[Serializable]
public class SensorNotAvailableException : SharedClassesException {
    const SharedClassesApplicationErrors defaultError = SharedClassesApplicationErrors.SensorNotAvailableException;
    const ErrorSeverity defaultSeverity = ErrorSeverity.Low;

    public SensorNotAvailableException() { }

    public SensorNotAvailableException(string message)
        : base(message, defaultError) {
        ErrorSeverity = defaultSeverity;
    }

    public SensorNotAvailableException(string message, SharedClassesApplicationErrors applicationError)
        : base(message, applicationError) {
        ErrorSeverity = defaultSeverity;
    }

    public SensorNotAvailableException(string message, Exception inner)
        : base(message, defaultError, inner) {
        ErrorSeverity = defaultSeverity;
    }

    protected SensorNotAvailableException(SerializationInfo info, StreamingContext context)
        : base(info, context) {
    }
}

[Serializable]
public class NoSurfaceDetectedException : SharedClassesException {
    const SharedClassesApplicationErrors defaultError = SharedClassesApplicationErrors.NoSurfaceDetectedException;
    const ErrorSeverity defaultSeverity = ErrorSeverity.Medium;

    /// <summary>
    /// Unlike the other parameterless constructors here, this one also sets severity and error
    /// number, so new NoSurfaceDetectedException() carries the NoSurfaceDetectedException code and
    /// Medium.
    /// </summary>
    public NoSurfaceDetectedException() {
        this.ErrorSeverity = defaultSeverity;
        this.ErrorNumber = (int)defaultError;
    }

    public NoSurfaceDetectedException(string message)
        : base(message, defaultError) {
        ErrorSeverity = defaultSeverity;
    }

    public NoSurfaceDetectedException(string message, SharedClassesApplicationErrors applicationError)
        : base(message, applicationError) {
        ErrorSeverity = defaultSeverity;
    }

    public NoSurfaceDetectedException(string message, Exception inner)
        : base(message, defaultError, inner) {
        ErrorSeverity = defaultSeverity;
    }

    protected NoSurfaceDetectedException(SerializationInfo info, StreamingContext context)
        : base(info, context) {
    }
}

[Serializable]
public class MaintenanceTaskException : SharedClassesException {
    /// <summary>
    /// There is only a message constructor, so severity Medium and the MaintenanceTaskError code
    /// are always applied.
    /// </summary>
    const SharedClassesApplicationErrors defaultError = SharedClassesApplicationErrors.MaintenanceTaskError;
    const ErrorSeverity defaultSeverity = ErrorSeverity.Medium;

    public MaintenanceTaskException(string message)
        : base(message, defaultError) {
        ErrorSeverity = defaultSeverity;
    }
}

[Serializable]
public class MeasurementUnitForceLimitExceededException : SharedClassesException {
    const SharedClassesApplicationErrors defaultError = SharedClassesApplicationErrors.MeasurementUnitForceLimitExceededException;
    const ErrorSeverity defaultSeverity = ErrorSeverity.Medium;

    /// <summary>
    /// The parameterless constructor sets no severity.
    /// </summary>
    public MeasurementUnitForceLimitExceededException() { }

    /// <summary>
    /// There is no message-only constructor, so a caller without an inner exception must supply the
    /// error code; severity is Medium either way.
    /// </summary>
    public MeasurementUnitForceLimitExceededException(string message, SharedClassesApplicationErrors applicationError)
        : base(message, applicationError) {
        ErrorSeverity = defaultSeverity;
    }

    /// <summary>
    /// With an inner exception the default force-limit code is used.
    /// </summary>
    public MeasurementUnitForceLimitExceededException(string message, Exception inner)
        : base(message, defaultError, inner) {
        ErrorSeverity = defaultSeverity;
    }

    protected MeasurementUnitForceLimitExceededException(SerializationInfo info, StreamingContext context)
        : base(info, context) {
    }
}
