/*
 * Lists the kinds of event a measurement can record, mostly as start and end pairs. The values
 * fall in three numbered blocks starting at 0, 50 and 100, followed by alias names that share an
 * earlier member's value. Because several names share one value, standard enum formatting may turn
 * a value into any one of its names. Code that stores or compares events should therefore rely on
 * the numbers.
 */
namespace WELRORA.CondorSigma
{
    public enum MeasurementEventType
    {
        ClampStarted,
        ClampEnded,
        NullingStarted,
        NullingEnded,
        TouchdownProcedureStart,
        TouchdownProcedureEnd,
        TestStart,
        TestEnd,
        HoldTimeStart,
        HoldTimeEnd,

        ReturnToStartPositionStart,
        ReturnToStartPositionEnd,

        EndOfTestDetected,

        PeakfinderPeak,
        PeakfinderTrough,

        /// <summary>
        /// The explicit 50 leaves 15 to 49 unused, and the members after it count on to 55.
        /// </summary>
        LiftDetected = 50,
        GeneralPurposeInputEvent,

        LiftStarted,
        LiftEnded,

        TouchdownCleaningStart,
        TouchdownCleaningEnd,

        /// <summary>
        /// Set at 100, so OLCStart becomes 101 and OLCEnd 102.
        /// </summary>
        TemperatureMeasurement = 100,

        // Start and end of the part of the samples a measurement is evaluated over.
        OLCStart,
        OLCEnd,

        // Names the method plug-ins (045, 142-150) use for the events above.
        TouchdownExecutionStart = TouchdownProcedureStart,
        TouchdownExecutionEnd = TouchdownProcedureEnd,
        TouchdownStart = TouchdownProcedureStart,
        TouchdownEnd = TouchdownProcedureEnd,
        ToolClampingStart = ClampStarted,
        ToolClampingEnd = ClampEnded,
        TestExecutionStart = TestStart,
        TestExecutionEnd = TestEnd,
        StartSampling = TestStart,
        StopSampling = TestEnd,
        EndOfShearTest = TestEnd,
        TestHoldPhaseStart = HoldTimeStart,
        TestHoldPhaseEnd = HoldTimeEnd,
        StartHoldingTime = HoldTimeStart,
        StopHoldingTime = HoldTimeEnd,
        StartOfHoldTime = HoldTimeStart,
        EndOfHoldTime = HoldTimeEnd,
        /// <summary>
        /// Every alias sets its value explicitly; an alias without one would take its predecessor's
        /// value plus one.
        /// </summary>
        FallbackDetected = EndOfTestDetected,
        RETURN_TO_START_POSITION_START = ReturnToStartPositionStart,
        RETURN_TO_START_POSITION_END = ReturnToStartPositionEnd,
        LIFT_DETECTED = LiftDetected,
        CALIBRATION_MOVE_STARTED = LiftStarted,
        CALIBRATION_MOVE_FINISHED = LiftEnded,
        LiftDetectionStartMove = LiftStarted,

        // Events of the calibration methods (143, 144, 150).
        LiftDetectionEnableRequest = OLCEnd + 1,
        /// <summary>
        /// Counting on from 103, this block ends with Prelift at 116. A new plain member placed
        /// right after OLCEnd would also get 103.
        /// </summary>
        LiftDetectionDisableRequest,
        StartWaitToStabilizeMeasurement,
        FinishWaitToStabilizeMeasurement,
        CALIBRATION_MEASUREMENT_STARTED,
        CALIBRATION_MEASUREMENT_FINISHED,
        MeasurementProcessStarted,
        MeasurementProcessResumed,
        Touchdown,
        HeightReached,
        StartManualPosition,
        PrereturnPosition,
        EndManualPosition,
        Prelift,

    }
}
