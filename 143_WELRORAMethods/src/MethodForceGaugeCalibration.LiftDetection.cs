using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using WELRORA.CondorSigma;
using WELRORA.Measurements;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;

namespace WELRORA.Methods
{
    public partial class MethodForceGaugeCalibration
    {
        /// <summary>
        /// The automatic counterpart of DetermineStartAndEndPositionWithoutLiftDetection. After
        /// touchdown and clamping the tool moves along the test axis (Z upwards for a pull sensor,
        /// Y for a shear sensor) over at most SearchDistanceDuringPrelift at
        /// SearchSpeedDuringPrelift. Where the lift detection sees the force rise (the tool starts
        /// to load the gauge) is the start position; the tool moves on until the force reaches the
        /// force range of the sensor (in calibration mode: 45 % of the AD range), which is the end
        /// position. A move without lift throws NoLiftDetectedException.
        /// </summary>
        private void DetermineStartAndEndPositionDuringPreliftWithLiftDetection(ITester tester, ISensorAssembly sensorAssembly, MeasurementForce measurement, LinearAxis testAxis, Position startpos, string prefix)
        {
            PerformTouchdownAndClamping(tester, sensorAssembly, measurement, prefix);

            Utils.ReportProgress(prefix + string.Format(CultureInfo.InvariantCulture,
                "step {0}, waiting 500 [ms] for null to stabilize before lift detection", ++stepIndex));
            Thread.Sleep(TimeSpan.FromMilliseconds(500));
            AddMeasurementEvent(measurement, MeasurementEventType.LiftDetectionEnableRequest, tester.GetCurrentIndex());

            double direction = testAxis == LinearAxis.Z ? -1.0 : 1.0;
            Utils.ReportProgress(prefix + string.Format(CultureInfo.InvariantCulture,
                "step {0}, lift detection started, max move {1:F1} [µm], velocity {2:F0} [µm/s]",
                ++stepIndex, 1e6 * SearchDistanceDuringPrelift, 1e6 * SearchSpeedDuringPrelift));
            var moveStarted = Stopwatch.StartNew();
            tester.LinearAxisMoveRelativeWithLiftDetection(testAxis, direction * SearchDistanceDuringPrelift, SearchSpeedDuringPrelift,
                LiftDetection.StartThresholdInCounts, LiftDetection.TimeAboveStartThreshold,
                LiftDetection.EndThresholdInCounts, LiftDetection.TimeBelowEndThreshold,
                out uint sampleIndexLiftDetected);
            AddMeasurementEvent(measurement, MeasurementEventType.LIFT_DETECTED, sampleIndexLiftDetected);

            determinedMeasurementStartPosition = tester.GetPositionRaw(false, false);
            Utils.ReportProgress(prefix + string.Format(CultureInfo.InvariantCulture,
                "step {0}, lift detected, start position set to: {1}", ++stepIndex, determinedMeasurementStartPosition));

            // The move goes on after the lift; it is stopped once the force reaches the range, or
            // when the whole search distance has been travelled.
            double limit = tester.CalibrationModeActive ? 0.45 * tester.MaxADCount : sensorAssembly.GetForceRange();
            var searchTime = TimeSpan.FromSeconds(SearchDistanceDuringPrelift / SearchSpeedDuringPrelift);
            while (Math.Abs(tester.CalibrationModeActive ? tester.CurrentForceCount : tester.CurrentForce) < limit
                   && moveStarted.Elapsed < searchTime && !tester.AbortInProgress)
            {
                Thread.Sleep(10);
            }
            tester.StopMotion();
            if (tester.AbortInProgress)
                throw new AbortedException("Aborted", SharedClassesApplicationErrors.InternalErrorInvocationFailed);

            determinedMeasurementEndPosition = tester.GetPositionRaw(false, false);
            AddMeasurementEvent(measurement, MeasurementEventType.LiftDetectionDisableRequest, tester.GetCurrentIndex());
            Utils.ReportProgress(prefix + string.Format(CultureInfo.InvariantCulture,
                "step {0}, End position set to: {1}", ++stepIndex, determinedMeasurementEndPosition));
        }
    }
}
