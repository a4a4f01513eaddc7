using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Values are stored as int error codes, so existing numbers must never be renumbered or
    /// reused; 29 is not assigned, and new entries should continue after 31.
    /// </summary>
    [ErrorCategory(ErrorCategory.SharedClasses)]
    public enum SharedClassesApplicationErrors : int
    {
        /// <summary>
        /// Zero is the default value of the enum, so an uninitialised error reads as Unspecified.
        /// </summary>
        Unspecified = 0,
        CalibrationMethodExecutionException = 1, //Calibration cannot be executed successfully
        SensorAssemblyNotAvailableException = 2, //Has to do with missing sensor assembly(ies) in sensor resource directory
        SensorNotAvailableException = 3, //Means that the sensor serialnumber is not one of the list of supported sensors (either database or from dynamically loaded assemblies)
        NoSurfaceDetectedException = 4,
        MeasurementUnitForceLimitExceededException = 5,
        FilterFormatException = 6,
        FilterCoefficientsException = 7,
        NoMeasurementSamplesException = 8,
        CannotDetermineCutofFrequencyFromFileNameException = 9,
        GenericTesterException = 10,
        AbortedException = 11,
        AbortedWhileMoving = 12,
        AbortedWhileHoming = 13,
        AbortedWhileShearing = 14,
        AbortedWhilePulling = 15,
        AbortedWhilePeeling = 16,
        AbortedWhilePositioning = 17,
        AbortedWhileFindingSurface = 18,
        CannotFindTestResult = 19,
        MaintenanceTaskError = 20,
        MaxNrOfPicturesPerMeasurementExceeded = 21,
        CalibrationError = 22,
        NoCalibrationSegments = 23,
        CalibrationSegmentError = 24,
        AbortedWhileStartingProbeTest = 25,
        AbortedWhilePreparingProbeTest = 26,
        SensorBodyNotYetTakenIntoAccount = 27,
        UsersCannotOpenFile = 28,
        ErrorDuringMeasurement = 30,
        NoSamples = 31,
        // Errors of the method plug-ins (045, 142-150).
        Aborted = 32,
        AbortRequest = 33,
        UserAbort = 34,
        ABORTED_BY_APPLICATION = 35,
        AbortedPriorToMethodExecution = 36,
        AbortedDuringPreparationOfMethodExecution = 37,
        AbortedWhilePrepare = 38,
        AbortedWhilePerformingScratchTest = 39,
        MoveApiMovementInterruptedByUser = 40,
        MoveApiTouchdownInterruptedByUser = 41,
        CalibrationFailed = 42,
        InternalErrorInvocationFailed = 43,
        MethodGetSampleMethodReturnsErrorWhileRetrievingSampleMethod = 44,
        NOT_YET_SPECIFIED = 45
    }
}
