namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Values are implicit up to LiftDetected, which restarts at 50, and TemperatureMeasurement is
    /// fixed at 100. New members inserted before 50 must not reach it.
    /// </summary>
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
        /// Explicit 50 keeps the values that follow it stable when earlier members are added.
        /// </summary>
        LiftDetected = 50,
        GeneralPurposeInputEvent,

        LiftStarted,
        LiftEnded,

        TouchdownCleaningStart,
        TouchdownCleaningEnd,

        TemperatureMeasurement = 100,

    }
}
