/*
 * Runs a weight-lift calibration on a pull sensor. The tester nulls the sensor, moves the Z axis
 * in the negative direction to lift a weight, waits for it to settle, averages the force samples
 * over a measurement window, and rejects the result if their spread reaches a tolerance. A
 * pre-lift run (ExecPrelift) moves with hardware lift detection, and CalculatePrelift turns its
 * recorded samples into a lift distance and a tool-free Z position held in static fields; later
 * runs reuse that distance instead of detecting again. Because those fields are static, every
 * instance shares them until Init clears them. The rest supplies per-sensor-body defaults, XML
 * persistence, equality, a text summary and interface forwarding to the base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xaml;
using System.Xml;
using WELRORA.CondorSigma;
using WELRORA.Measurements;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using Utils = WELRORA.UtilsManaged.Utils;

namespace WELRORA.Methods
{
    /// <summary>
    /// Calibration method.
    /// </summary>
    public class MethodWeightCalibration : BaseCalibrationMethod, IMethodWeightCalibration, IMethodCalibration, IMethodContainsCalibrationMeasurements, IEquatable<MethodWeightCalibration>
    {
        /// <summary>
        /// Null tolerance converted to AD counts (calibration mode) or sensor force units; Exec
        /// computes it and writes it to the trace, while the nulling call itself is given
        /// nullToleranceFraction.
        /// </summary>
        private double nullToleranceForce;
        /// <summary>
        /// Limit for the spread (maximum minus minimum) of the samples in the measurement window;
        /// Exec sets it before DetermineMeasurement compares against it, in AD counts in
        /// calibration mode and in sensor units otherwise.
        /// </summary>
        private double measurementToleranceForce;
        /// <summary>
        /// Static pre-lift result shared by all instances and kept between runs until Init: the Z
        /// of the sample at the lift event, used on later runs to place a LIFT_DETECTED marker on
        /// their graphs.
        /// </summary>
        private static double? determinedLiftZPos;
        /// <summary>
        /// Distance from the measurement position to the tool-free Z; once it is set, Exec skips
        /// lift detection and moves exactly this far, also on further pre-lifts.
        /// </summary>
        private static double? determinedLiftDistance;
        /// <summary>
        /// Z of the last tensioned pre-lift sample plus MoveToolFreeDistance; used as the corrected
        /// start position after the pre-lift and as the return target of the in-run return move.
        /// </summary>
        private static double? determinedMoveToolFreeZPos;
        /// <summary>
        /// End-of-move position of the first pre-lift with lift detection; CalculatePrelift
        /// subtracts its z from the tool-free Z to get the lift distance.
        /// </summary>
        private static Position determinedMeasurementPosition;
        /// <summary>
        /// Defaults in metres (progress messages multiply by 1e6 to show µm): 1 mm of travel after
        /// lift detection and 0.5 mm tool-free margin.
        /// </summary>
        private double _moveAfterLiftDistance = 0.001;
        private double _moveToolFreeDistance = 0.0005;

        /// <summary>
        /// Duration in seconds handed to NullSensorTimed; NullTolerance below is a percentage that
        /// Exec multiplies by 0.01, so 1.5 becomes the fraction 0.015.
        /// </summary>
        public double NullTime { get; set; }
        public double NullTolerance { get; set; }

        /// <summary>
        /// Number of retries for failed nulling attempts.
        /// </summary>
        public int NrOfRetriesForNull { get; set; }

        /// <summary>
        /// Velocity in metres per second and distance in metres; the lift moves Z by the negative
        /// of the distance. WaitAfterMove is the settling delay in seconds between the lift and the
        /// measurement window.
        /// </summary>
        public double LiftVelocity { get; set; }
        public double MaxLiftDistance { get; set; }
        public double WaitAfterMove { get; set; }

        /// <summary>
        /// Moving distance after lift detection.
        /// </summary>
        public double MoveAfterLiftDistance
        {
            get { return _moveAfterLiftDistance; }
            set
            {
                // Exact comparison skips the change notification when the same value is assigned
                // again, for example by an object initializer or ReadXml setting the default.
                if (_moveAfterLiftDistance == value) return;
                _moveAfterLiftDistance = value;
                this.OnPropertyChanged("MoveAfterLiftDistance");
            }
        }

        /// <summary>
        /// Added to the Z of the last tensioned pre-lift sample to get the tool-free Z position;
        /// notifies changes under the same rule as MoveAfterLiftDistance.
        /// </summary>
        public double MoveToolFreeDistance
        {
            get { return _moveToolFreeDistance; }
            set
            {
                if (_moveToolFreeDistance == value) return;
                _moveToolFreeDistance = value;
                this.OnPropertyChanged("MoveToolFreeDistance");
            }
        }

        /// <summary>
        /// Length in seconds of the averaging window in DetermineMeasurement; MeasurementTolerance
        /// is a percentage of the sensor maximum (or of the scaled AD range in calibration mode)
        /// that the sample spread must stay below.
        /// </summary>
        public double MeasurementTime { get; set; }
        public double MeasurementTolerance { get; set; }

        /// <summary>
        /// When false, Exec never runs hardware lift detection and moves either the stored lift
        /// distance or MaxLiftDistance; LiftDetection holds the thresholds and times used when it
        /// is true.
        /// </summary>
        public bool EnableLiftDetection { get; set; }
        public LiftDetectionParameters LiftDetection { get; set; }

        public MethodWeightCalibration()
        {
            // LiftDetection is created here so ReadXml can call LiftDetection.ReadXml on an
            // existing instance.
            LiftDetection = new LiftDetectionParameters();
        }

        public override string HelpText
        {
            get { return "Calibration method for lifting a weight. Used for calibration of pull sensors."; }
        }

        private string _resourceDir;
        public override string resourceDir
        {
            get
            {
                // Computed from the runtime type on first access and cached in the field for later
                // calls.
                if (_resourceDir == null) _resourceDir = WELRORA.UtilsManaged.Utils.TypeToResourceDirectoryInPackNotation(this.GetType());
                return _resourceDir;
            }
        }

        public override string pictogramLocation
        {
            get { return "resources/weightlift.png"; }
        }

        public override string pictogramForLightBackgroundLocation
        {
            get { return "resources/weightlift_combo.png"; }
        }

        public override Type MethodType
        {
            get { return typeof(IMethodWeightCalibration); }
        }

        /// <summary>
        /// Fraction form of NullTolerance passed to NullSensorTimed; Exec recomputes it at the
        /// start of every run, so the initial 1.0 only applies before the first run.
        /// </summary>
        private double nullToleranceFraction = 1.0f;
        /// <summary>
        /// Clears the static pre-lift results so the next pre-lift runs lift detection again;
        /// without it, every instance keeps moving by the last determined lift distance and
        /// returning to the last tool-free Z. Also clears the parent window.
        /// </summary>
        public void Init()
        {
            determinedLiftZPos = null;
            determinedLiftDistance = null;
            determinedMoveToolFreeZPos = null;
            determinedMeasurementPosition = null;
            ClearParentWindow();
        }

        /// <summary>
        /// Calibrates the lift.
        /// </summary>
        /// <param name="tester">The tester.</param>
        /// <param name="measurementUnit">The measurement unit.</param>
        /// <returns>The pull measurement.</returns>
        public override Task<Tuple<bool, IMeasurement>> ExecAsync(ITester tester, IMeasurementUnit measurementUnit, bool recordFullGraph = false)
        {
            // Runs the whole procedure synchronously on the calling thread and wraps the
            // measurement in an already completed task whose first tuple item is always false.
            ClearTestMessage();
            IMeasurement measurement = Exec(tester, measurementUnit, false);
            return Task.FromResult(new Tuple<bool, IMeasurement>(false, measurement));
        }

        public IMeasurement ExecPrelift(ITester tester, IMeasurementUnit measurementUnit)
        {
            // Same procedure with the pre-lift flag set, which enables hardware lift detection
            // when EnableLiftDetection is true and no lift distance is stored yet.
            return Exec(tester, measurementUnit, true);
        }

        /// <summary>
        /// Derives the static lift results from a finished pre-lift. It reads the sample index of
        /// the LIFT_DETECTED event, stores that sample's Z, then takes the last sample whose dFdt
        /// lies below the negative start threshold. Example: last tensioned zPos −3.8 mm plus 0.5
        /// mm gives a tool-free Z of −3.3 mm; with a measurement position z of −4.0 mm the lift
        /// distance is 0.7 mm.
        /// </summary>
        private void CalculatePrelift(IMeasurement measurement)
        {
            var graphData = ((IMeasurementRequiringBondTester)measurement).GetMeasurementSamples();
            if (graphData == null) return;

            var mes_events = measurement.MeasurementEvents;
            // Zero means no LIFT_DETECTED event was seen; when several exist the loop keeps the
            // index of the last one.
            uint liftSampleIndex = 0u;
            if (mes_events != null)
            {
                foreach (var ev in mes_events)
                {
                    if (ev.MeasurementEventType == MeasurementEventType.LIFT_DETECTED)
                    {
                        liftSampleIndex = ev.SampleIndex;
                    }
                }
            }

            if (liftSampleIndex == 0) return;

            // Lookup by sample index; if that sample is not in the graph, none of the static
            // results are changed.
            ForceGraphData liftDetectedData = graphData.Find(s => s.Index == liftSampleIndex);
            if (liftDetectedData != null)
            {
                determinedLiftZPos = liftDetectedData.zPos;

                // The lift distance runs from the measurement position to the last tensioned
                // position plus the tool free distance.
                ForceGraphData lastTensionedData = graphData.FindLast(s => s.dFdt < -1.0 * LiftDetection.StartThresholdInCounts);
                // Exec stores determinedMeasurementPosition before it calls this method. If no
                // sample falls below the threshold, the lift distance and tool-free Z stay null,
                // and later runs fall back to detection (pre-lift) or to MaxLiftDistance.
                if (lastTensionedData != null
                    && determinedMeasurementPosition != null)
                {
                    determinedMoveToolFreeZPos = lastTensionedData.zPos + MoveToolFreeDistance;
                    determinedLiftDistance = determinedMoveToolFreeZPos - determinedMeasurementPosition.z;
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Lift distance              = {0,5:F0} [µm]", 1e6 * determinedLiftDistance));
                }
            }
        }

        /// <summary>
        /// Test procedure.
        /// </summary>
        private IMeasurement Exec(ITester tester, IMeasurementUnit measurementUnit, bool prelift, bool recordFullGraph = false)
        {
            Utils45.GetNameOfCallingFunction();
            Utils45.LogFunctionCall(this);

            // Prefix for all progress and trace lines, telling a pre-lift apart from the actual
            // lift.
            var preMsg = (prelift ? "[pre-lift]" : "[lift]") + " Weight calibration ";

            // Paired with OptimizeForCalibration(false) in the finally block, so the unit is
            // restored even when the run throws.
            measurementUnit.OptimizeForCalibration(true);

            int i_step = 0;
            Utils.ReportProgress(preMsg + string.Format("step {0}, retrieve current position", ++i_step));
            // Raw start position; it is recorded in the measurement and is the basis of the return
            // target.
            Position startPos = tester.GetPositionRaw();

            Trace.WriteLine(string.Format("startPos = {0}", startPos));

            // Return target built from the start position with X, Y and P movement and
            // concentricity correction switched off. After a pre-lift it can be replaced by the
            // corrected tool-free position, and the finally block moves to whichever value it
            // holds then.
            var goAwayPosition = new PositionWithEnabledAxes(startPos)
            {
                MoveX = false,
                MoveY = false,
                MoveP = false,
                ApplyConcentricityCorrection = false
            };

            MeasurementForce measurement = null;
            try
            {
                // Abort is checked before any hardware change, then again before each nulling
                // attempt, after a plain lift move and at the end of the measurement window.
                if (tester.AbortInProgress) throw new AbortedException("Aborted", SharedClassesApplicationErrors.ABORTED_BY_APPLICATION);

                var toolAxes = new List<LinearAxis> { LinearAxis.Z };
                // The measurement records Z as its only tool axis and keeps the start position.
                measurement = new MeasurementForce(tester, this, toolAxes, DateTimeOffset.Now)
                { 
                    StartPosition = startPos
                };

                Trace.WriteLine(preMsg + string.Format("step {0}, disable null tracking", ++i_step));
                tester.EnableNullTracking(false);

                // Clears the tester's sample buffer, so the later index lookups here and in
                // DetermineMeasurement search this run's samples.
                tester.ForceGraphDataClear();

                Utils.ReportProgress(preMsg + string.Format("step {0}, optimize sampling frequency", ++i_step));

                ISensorAssembly currentSensorAssembly = tester.CurrentlyActiveSensorAssembly;
                // The sampling rate is set before nulling and before any motion, so both are
                // recorded at the calibration rate.
                SetCalibrationSamplingRate(tester, currentSensorAssembly);

                nullToleranceFraction = NullTolerance * 0.01;

                double maxForce;
                // Tolerance units depend on the mode. In calibration mode they are AD counts
                // scaled by 0.45 × MaxADCount: with MaxADCount 10000 and MeasurementTolerance 1.5
                // that is 1.5 × 0.45 × 10000 × 0.01 = 67.5 counts. Otherwise they use the sensor's
                // MaxValue: 1.5 on a 10 N sensor gives 0.15 N. A missing sensor module or sensor
                // throws.
                if (tester.CalibrationModeActive)
                {
                    measurementToleranceForce = MeasurementTolerance * 0.45 * tester.MaxADCount * 0.01;
                    nullToleranceForce = nullToleranceFraction * 0.45 * tester.MaxADCount;

                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                        "Force tolerances: Null = {0:F1} [AD Counts]; Measurement = {1:F1} [AD Counts]",
                        nullToleranceForce, measurementToleranceForce));
                }
                else if (currentSensorAssembly != null)
                {
                    ISensor sensor = currentSensorAssembly.Sensor;
                    if (sensor != null)
                    {
                        measurementToleranceForce = MeasurementTolerance * sensor.MaxValue * 0.01;
                        nullToleranceForce = nullToleranceFraction * sensor.MaxValue;

                        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                            "Force tolerances: Null = {0:F1} [N]; Measurement = {1:F1} [N]; Sensor Max = {2:F1} [N]",
                            nullToleranceForce, measurementToleranceForce, sensor.MaxValue));
                    }
                    else throw new SensorNotAvailableException(string.Format("Sensor in sensor module '{0}' not defined", currentSensorAssembly));
                }
                else throw new SensorAssemblyNotAvailableException("Sensor module not available");

                Utils.ReportProgress(preMsg + string.Format(CultureInfo.InvariantCulture,
                    "step {0}, null the sensor, time: {1} [s], tolerance: {2}",
                    ++i_step, NullTime, NullTolerance / 100.0));

                // Total attempts are NrOfRetriesForNull + 1. With the default of 1, a first
                // NullingException is logged and nulling is retried; a second one shows a message
                // box and throws CalibrationMethodExecutionException. A value of 0 or less allows
                // a single attempt.
                int retry = 0;
                while(true)
                {
                    if (tester.AbortInProgress) throw new AbortedException("Aborted", SharedClassesApplicationErrors.ABORTED_BY_APPLICATION);
                    try
                    {
                        tester.NullSensorTimed(NullTime, nullToleranceFraction);
                        // The reported count includes the successful attempt, so success on the
                        // first try reports 1.
                        Utils.ReportProgress(preMsg + string.Format("Nulling succeeded after {0} attempts", 1 + retry));
                        break;
                    }
                    catch (NullingException e)
                    {
                        // We repeat the nulling attempt, because this may fail due to vibrations:
                        if (++retry > NrOfRetriesForNull)
                        {
                            Utils.MessageBoxImpl.MessageBoxShow(Resources.Error_nulling_problem_Calibration_will_be_aborted +
                                                     System.Environment.NewLine + e.Message);
                            throw new CalibrationMethodExecutionException(Resources.Error_nulling_problem_Calibration_will_be_aborted, e);
                        }
                        // The exception is silenced and the nulling is retried
                        Utils.HandleExpectedException(e, log: true);
                    }
                }

                // Force protection limits can only be increased if we're not in calibration mode.
                if (!tester.CalibrationModeActive)
                {
                    Trace.WriteLine(preMsg + string.Format("step {0}, Increase the tool protection limits appropriately", ++i_step));
                    tester.SetToolProtectionLimits(true, true, "actual test starts");
                }

                Trace.WriteLine(preMsg + string.Format("step {0}, increasing power to the stages", ++i_step));

                // maxForce stays 0 only when no sensor assembly is active, which can happen only
                // in calibration mode because the other mode has already thrown above.
                maxForce = 0.0;
                if (currentSensorAssembly != null)
                {
                    maxForce = currentSensorAssembly.MaxValue;
                }
                // Powers only the Z stage, the one axis this method moves during the lift.
                tester.PrepareStages(maxForce, new List<LinearAxis> { LinearAxis.Z }, false);

                // Execute the move to lift the weight, while recording:
                uint startIndex = 0;
                // Lift detection runs only on a pre-lift with detection enabled while no lift
                // distance is stored; every other run takes the plain-move branch. After one
                // successful pre-lift, further pre-lifts also use the stored distance until Init
                // clears it.
                if (prelift
                    && EnableLiftDetection
                    && determinedLiftDistance == null)
                {
                    Utils.ReportProgress(preMsg + string.Format(
                        CultureInfo.InvariantCulture,
                        "step {0}, waiting 500 [ms] for null to stabilize before lift detection",
                        ++i_step));
                    System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(500));
                    // The current sample index marks where the move starts, so the graph shows the
                    // move boundary.
                    startIndex = tester.GetCurrentIndex();
                    measurement.AddMeasurementEvent(new MeasurementEvent()
                    {
                        SampleIndex = startIndex,
                        Time = DateTime.Now,
                        MeasurementEventType = MeasurementEventType.CALIBRATION_MOVE_STARTED
                    });

                    Utils.ReportProgress(preMsg + string.Format(
                        CultureInfo.InvariantCulture,
                        "step {0}, lift detection started, max move {1:F1} [µm], velocity {2:F0} [µm/s]", 
                        ++i_step,
                        1e6 * MaxLiftDistance, 1e6 * LiftVelocity));
                    // Moves Z down by at most MaxLiftDistance at LiftVelocity and returns when the
                    // tester's start/end threshold criteria report a lift; the LIFT_DETECTED event
                    // below is stamped with the sample index read after this call returns.
                    tester.LinearAxisMoveRelativeWithLiftDetection(LinearAxis.Z,
                        -MaxLiftDistance, LiftVelocity,
                        LiftDetection.StartThresholdInCounts,
                        LiftDetection.TimeAboveStartThreshold,
                        LiftDetection.EndThresholdInCounts,
                        LiftDetection.TimeBelowEndThreshold,
                        out startIndex);
                    startIndex = tester.GetCurrentIndex();
                    measurement.AddMeasurementEvent(new MeasurementEvent()
                    {
                        SampleIndex = startIndex,
                        Time = DateTime.Now,
                        MeasurementEventType = MeasurementEventType.LIFT_DETECTED
                    });

                    // Time equals distance divided by velocity: the default 0.001 m at 0.0005 m/s
                    // gives 2 s. The code sleeps that long before StopMotion, so the extra travel
                    // after detection comes from timing, not from a commanded distance.
                    double moveAfterLiftTime = MoveAfterLiftDistance / LiftVelocity;
                    Utils.ReportProgress(preMsg + string.Format(
                        CultureInfo.InvariantCulture,
                        "step {0}, lift detected, continue {1:F2} [s], {2:F1} [µm]",
                        ++i_step,
                        moveAfterLiftTime, 1e6 * MoveAfterLiftDistance));
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(moveAfterLiftTime));
                    tester.StopMotion();
                }
                else
                {
                    startIndex = tester.GetCurrentIndex();
                    measurement.AddMeasurementEvent(new MeasurementEvent()
                    {
                        SampleIndex = startIndex,
                        Time = DateTime.Now,
                        MeasurementEventType = MeasurementEventType.CALIBRATION_MOVE_STARTED
                    });
                    // Uses the pre-lift distance when one is stored, for example 0.7 mm instead of
                    // the full 10 mm MaxLiftDistance of the sample defaults.
                    if (determinedLiftDistance != null)
                    {
                        double moveDistance = (double)determinedLiftDistance;
                        Utils.ReportProgress(preMsg + string.Format(
                            CultureInfo.InvariantCulture,
                            "step {0}, lift detection disabled, moving lift distance {1:F1} [µm] at {2:F0} [µm/s]",
                            ++i_step, 1e6 * moveDistance, 1e6 * LiftVelocity));
                        tester.LinearAxisMoveRelative(LinearAxis.Z,
                            -moveDistance, LiftVelocity);
                    }
                    else
                    {
                        Utils.ReportProgress(preMsg + string.Format(
                            CultureInfo.InvariantCulture,
                            "step {0}, lift detection disabled, moving max lift distance {1:F1} [µm] at {2:F0} [µm/s]",
                            ++i_step, 1e6 * MaxLiftDistance, 1e6 * LiftVelocity));
                        tester.LinearAxisMoveRelative(LinearAxis.Z,
                            -MaxLiftDistance, LiftVelocity);
                    }

                    // Marks the end of the move; the measurement window marked in
                    // DetermineMeasurement begins only after the settling wait below.
                    startIndex = tester.GetCurrentIndex();
                    measurement.AddMeasurementEvent(new MeasurementEvent()
                    {
                        SampleIndex = startIndex,
                        Time = DateTime.Now,
                        MeasurementEventType = MeasurementEventType.CALIBRATION_MOVE_FINISHED
                    });

                    // Only the plain-move branch checks for abort here; the detection branch
                    // continues to the measurement.
                    if (tester.AbortInProgress) throw new AbortedException("Aborted", SharedClassesApplicationErrors.ABORTED_BY_APPLICATION);
                }

                // Read after the move. The first pre-lift with detection stores it as the
                // measurement position that CalculatePrelift measures the lift distance from.
                Position endPosition = tester.GetPositionRaw();
                if (EnableLiftDetection && prelift
                    && determinedMeasurementPosition == null)
                {
                    determinedMeasurementPosition = endPosition;
                }
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Z position start and end of move: {0:F1} [µm], {1:F1} [µm]", 1e6 * startPos.z, 1e6 * endPosition.z));

                // Allow the lifted weight to stabilize:
                Utils.ReportProgress(preMsg + string.Format(CultureInfo.InvariantCulture, "step {0}, wait {1} [s] to stabilize the lifted weight", ++i_step, WaitAfterMove));
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(WaitAfterMove));

                Utils.ReportProgress(preMsg + string.Format(
                    CultureInfo.InvariantCulture,
                    "step {0}, get stable measurement. Measurement time: {1} [s], tolerance: {2}",
                    ++i_step, MeasurementTime, MeasurementTolerance));
                // Throws when there is no data or the spread reaches the tolerance; the finally
                // block still restores the unit and performs the return move.
                DetermineMeasurement(tester, measurement);

                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.1));

                // This in-run return move happens whenever return parameters exist, whatever
                // EnableReturnToStartPosition says; the start and end events bracket it in the
                // graph.
                if (ReturnToStartPositionParameters != null)
                {
                    // add marker on graph indicating move back
                    measurement.AddMeasurementEvent(new MeasurementEvent
                    {
                        SampleIndex = tester.GetCurrentIndex(),
                        Time = DateTime.Now,
                        MeasurementEventType = MeasurementEventType.RETURN_TO_START_POSITION_START
                    });

                    // move back
                    Utils.ReportProgress(preMsg + string.Format(
                        CultureInfo.InvariantCulture,
                        "step {0}, stepping back to start with {1:F0} [µm/s]",
                        ++i_step, 1e6 * ReturnToStartPositionParameters.MovementSpeed));
                    // The same speed is used for all three axes.
                    Velocity moveBackSpeed = new Velocity
                    {
                        x = ReturnToStartPositionParameters.MovementSpeed,
                        y = ReturnToStartPositionParameters.MovementSpeed,
                        z = ReturnToStartPositionParameters.MovementSpeed
                    };

                    // Go back to the determined tool free Z position, if that exists.
                    if (determinedMoveToolFreeZPos == null)
                    {
                        tester.GotoPosition(goAwayPosition, moveBackSpeed);
                    }
                    else
                    {
                        // Keeps the start X, Y and P with only Z enabled, so the tool goes to the
                        // tool-free Z found by the pre-lift.
                        Position newEndPos = new Position
                        {
                            x = startPos.x,
                            y = startPos.y,
                            z = (double)determinedMoveToolFreeZPos,
                            p = startPos.p
                        };
                        PositionWithEnabledAxes goAwayMaxPosition = new PositionWithEnabledAxes(newEndPos)
                        {
                            MoveX = false,
                            MoveY = false,
                            MoveZ = true,
                            MoveP = false,
                            ApplyConcentricityCorrection = false
                        };
                        tester.GotoPosition(goAwayMaxPosition, moveBackSpeed);
                    }

                    // Close the ReturnToStartPosition graph:
                    measurement.AddMeasurementEvent(new MeasurementEvent
                    {
                        SampleIndex = tester.GetCurrentIndex(),
                        Time = DateTime.Now,
                        MeasurementEventType = MeasurementEventType.RETURN_TO_START_POSITION_END
                    });
                }

                // The measurement is finished first, so CalculatePrelift and the marker search
                // below work on its final sample list.
                if (measurement != null)
                {
                    measurement.FinishMeasurement(tester);

                    // Runs only on a pre-lift that used lift detection, since CalculatePrelift
                    // needs that run's LIFT_DETECTED event.
                    if (prelift
                        && EnableLiftDetection
                        && determinedLiftDistance == null)
                    {
                        // Determine the lift distance with the settings used during the pre-lift.
                        // This is then used as the lift distance in the actual method run:
                        CalculatePrelift(measurement);

                        // Move to the determined tool free Z position to optimize the start position.
                        if (determinedMoveToolFreeZPos != null)
                        {
                            // Changes only Z of the current position to the tool-free Z and moves
                            // there at LiftVelocity; goAwayPosition is then replaced so the
                            // finally block returns here rather than to the original start.
                            Position newEndPos = tester.GetPositionRaw();
                            newEndPos.z = (double)determinedMoveToolFreeZPos;

                            PositionWithEnabledAxes goAwayLiftDetectPosition = new PositionWithEnabledAxes(newEndPos)
                            {
                                MoveX = false,
                                MoveY = false,
                                MoveZ = true,
                                MoveP = false,
                                ApplyConcentricityCorrection = false
                            };

                            var speed = new Velocity
                            {
                                x = LiftVelocity,
                                y = LiftVelocity,
                                z = LiftVelocity
                            };

                            Utils.ReportProgress(preMsg + string.Format(
                                "step {0}, corrective move after pre-lift to optimize start position. " +
                                "Corrected position: {1}",
                                ++i_step,
                                newEndPos));
                            tester.GotoPosition(goAwayLiftDetectPosition, speed);
                            goAwayPosition = goAwayLiftDetectPosition;
                        }
                    }

                    // On any run after a successful pre-lift, marks the first sample in the list
                    // below the detected lift Z as LIFT_DETECTED. Its time is the measurement
                    // start plus that sample's Time in seconds, for example start plus 4.2 s.
                    if (determinedLiftZPos != null)
                    {
                        var graphData = measurement.GetMeasurementSamples();
                        if (graphData != null)
                        {
                            double detZPos = (double)determinedLiftZPos;
                            var liftDetectedData = graphData.Find(s => s.zPos < detZPos);
                            if (liftDetectedData != null)
                            {
                                var liftDetectedTime = measurement.StartTime.AddSeconds(liftDetectedData.Time);
                                measurement.AddMeasurementEvent(new MeasurementEvent()
                                {
                                    SampleIndex = liftDetectedData.Index,
                                    Time = liftDetectedTime.DateTime,
                                    MeasurementEventType = MeasurementEventType.LIFT_DETECTED
                                });
                            }
                        }
                    }

                    Utils.ReportProgress(preMsg + string.Format("step {0}, end record measurement.", ++i_step));
                }

                // The finally block runs before the caller receives the measurement, so the return
                // move has already been made.
                return measurement;
            }
            finally
            {
                // Runs on success and on any exception, including an abort. After a successful run
                // with return parameters, this is a second move, to whatever goAwayPosition holds
                // at that point.
                if (EnableReturnToStartPosition
                    && ReturnToStartPositionParameters != null)
                {
                    tester.ReportProgressMethod(preMsg + string.Format("step {0}, stepping back to start position", ++i_step));

                    Velocity moveBackSpeed = new Velocity
                    {
                        x = ReturnToStartPositionParameters.MovementSpeed,
                        y = ReturnToStartPositionParameters.MovementSpeed,
                        z = ReturnToStartPositionParameters.MovementSpeed
                    };

                    // here we need to reset state of the tester without taking into account the 
                    // aborts, specifically here in case this calibration method failed and was 
                    // aborted to begin with.
                    tester.AbortInProgress = false;
                    tester.GotoPosition(goAwayPosition, moveBackSpeed);
                }

                // Always restores normal operation of the measurement unit, matching the call at
                // the start of Exec.
                measurementUnit.OptimizeForCalibration(false);
            }
        }

        /// <summary>
        /// Gets the user control to enter the method parameters from the user
        /// </summary>
        /// <returns>The method view.</returns>
        public override UIElement GetUserControlMethod(IUserRightsEvaluator userRightsEvaluator, ITesterSupportForEditingMethods testerSupportForEditingMethods)
        {
            // The editor view receives this instance and edits its properties directly.
            return new MethodWeightCalibrationView(this);
        }

        /// <summary>
        /// Gets the user control to enter data when in autograding.
        /// </summary>
        /// <returns>No control.</returns>
        public override UIElement GetUserControlAutograding(ISPCResultcodeGroup resultcodeGroup, ISPCDataProviderInterface dataProviderInterface)
        {
            // No input is needed during autograding, so no control is returned.
            return null;
        }

        public override void InitializeForceRangeDependenciesToDefault(double forceRange)
        {

        }
        public IMethod GetSampleMethod(string name, double force)
        {
            // Delegates to the static factory, which picks defaults by sensor body.
            return GetSampleMethod_s(name, force);
        }

        public override IMethod GetSampleMethod()
        {
            // Uses a force of 0 gram-force; the body that Force2SensorBody derives from it decides
            // which defaults apply.
            return GetSampleMethod("Weight calibration", SiUnitsBase.FromGramForce(0.0));
        }

        public override List<IMethod> GetSampleMethods()
        {
            // Offers no list of sample methods; only the single sample above is available.
            return new List<IMethod>();
        }

        /// <summary>
        /// Implements a check if the sensor is suitable for this method.
        /// </summary>
        /// <param name="sensor">The sensor of interest.</param>
        /// <returns>True if suitable, false otherwise.</returns>
        public override bool IsSensorSuitable(ISensor sensor)
        {
            // Only pull sensors qualify, since the method lifts a weight by pulling.
            if (sensor is IPullSensor)
                return true;
            else
                return false;
        }

        /// <summary>
        /// A negative MaxLiftDistance reports a negative test direction; zero and positive values
        /// count as positive.
        /// </summary>
        public override bool HasPositiveTestDirection()
        {
            if (MaxLiftDistance < 0)
                return false;

            return true;
        }
        /// <summary>
        /// Picks defaults by the sensor body that Force2SensorBody derives from the force. The
        /// bodies differ in tolerances, lift distance, post-lift travel, settling time and
        /// detection thresholds; a body not listed throws SharedClassesException with
        /// NOT_YET_SPECIFIED.
        /// </summary>
        internal static MethodWeightCalibration GetSampleMethod_s(string name, double force)
        {
            SensorBodies sonnr = BaseMethod.Force2SensorBody(force);
            switch (sonnr)
            {
                case SensorBodies.CondorSigma_W01:
                    return new MethodWeightCalibration
                    {
                        Name = name,
                        LimitForce = force,
                        Destructive = false,

                        EnableReturnToStartPosition = true,
                        ReturnToStartPositionParameters = new ReturnToStartPositionParameters
                        {
                            IncludeInGraph = true,
                            MovementSpeed = 0.0005
                        },

                        NullTime = 3,
                        NullTolerance = 1.5,
                        NrOfRetriesForNull = 1,
                        LiftVelocity = 0.0005,
                        MaxLiftDistance = 0.01,
                        WaitAfterMove = 3,
                        MoveAfterLiftDistance = 0.001,
                        MoveToolFreeDistance = 0.0005,
                        MeasurementTime = 3,
                        MeasurementTolerance = 1.5,
                        EnableLiftDetection = true,
                        LiftDetection = new LiftDetectionParameters
                        {
                            StartThresholdInCounts = 30,
                            TimeAboveStartThreshold = 0.1,
                            EndThresholdInCounts = 30,
                            TimeBelowEndThreshold = 0.1
                        }
                    };
                // Same as the first body's defaults except for a tighter measurement tolerance of
                // 0.25 %.
                case SensorBodies.CondorSigma_WP02:
                    return new MethodWeightCalibration
                    {
                        Name = name,
                        LimitForce = force,
                        Destructive = false,

                        EnableReturnToStartPosition = true,
                        ReturnToStartPositionParameters = new ReturnToStartPositionParameters
                        {
                            IncludeInGraph = true,
                            MovementSpeed = 0.0005
                        },

                        NullTime = 3,
                        NullTolerance = 1.5,
                        NrOfRetriesForNull = 1,
                        LiftVelocity = 0.0005,
                        MaxLiftDistance = 0.01,
                        WaitAfterMove = 3,
                        MoveAfterLiftDistance = 0.001,
                        MoveToolFreeDistance = 0.0005,
                        MeasurementTime = 3,
                        MeasurementTolerance = 0.25,
                        EnableLiftDetection = true,
                        LiftDetection = new LiftDetectionParameters
                        {
                            StartThresholdInCounts = 30,
                            TimeAboveStartThreshold = 0.1,
                            EndThresholdInCounts = 30,
                            TimeBelowEndThreshold = 0.1
                        }
                    };
                // Smaller lift: 5 mm maximum distance, 0.1 mm post-lift travel, 2 s settling, 0.25
                // % null tolerance, and 3-count thresholds with 0.3 s above the start threshold.
                case SensorBodies.CondorSigma_WP03:
                    return new MethodWeightCalibration
                    {
                        Name = name,
                        LimitForce = force,
                        Destructive = false,

                        EnableReturnToStartPosition = true,
                        ReturnToStartPositionParameters = new ReturnToStartPositionParameters
                        {
                            IncludeInGraph = true,
                            MovementSpeed = 0.0005
                        },

                        NullTime = 3,
                        NullTolerance = 0.25,
                        NrOfRetriesForNull = 1,
                        LiftVelocity = 0.0005,
                        MaxLiftDistance = 0.005,
                        WaitAfterMove = 2,
                        MoveAfterLiftDistance = 0.0001,
                        MoveToolFreeDistance = 0.0005,
                        MeasurementTime = 3,
                        MeasurementTolerance = 0.5,
                        EnableLiftDetection = true,
                        LiftDetection = new LiftDetectionParameters
                        {
                            StartThresholdInCounts = 3,
                            TimeAboveStartThreshold = 0.3,
                            EndThresholdInCounts = 3,
                            TimeBelowEndThreshold = 0.1
                        }
                    };
                // Both bodies share one set, equal to the previous one except for 0.5 % null
                // tolerance and 3 s settling.
                case SensorBodies.CondorSigma_WP04:
                case SensorBodies.CondorSigma_WP05:
                    return new MethodWeightCalibration
                    {
                        Name = name,
                        LimitForce = force,
                        Destructive = false,

                        EnableReturnToStartPosition = true,
                        ReturnToStartPositionParameters = new ReturnToStartPositionParameters
                        {
                            IncludeInGraph = true,
                            MovementSpeed = 0.0005
                        },

                        NullTime = 3,
                        NullTolerance = 0.5,
                        NrOfRetriesForNull = 1,
                        LiftVelocity = 0.0005,
                        MaxLiftDistance = 0.005,
                        WaitAfterMove = 3,
                        MoveAfterLiftDistance = 0.0001,
                        MoveToolFreeDistance = 0.0005,
                        MeasurementTime = 3,
                        MeasurementTolerance = 0.5,
                        EnableLiftDetection = true,
                        LiftDetection = new LiftDetectionParameters
                        {
                            StartThresholdInCounts = 3,
                            TimeAboveStartThreshold = 0.3,
                            EndThresholdInCounts = 3,
                            TimeBelowEndThreshold = 0.1
                        }
                    };
                default:
                    throw new SharedClassesException(string.Format("{0} does not yet take body '{1}' into account", Utils45.GetNameOfCallingFunction(), sonnr), SharedClassesApplicationErrors.NOT_YET_SPECIFIED);
            }
        }

        /// <summary>
        /// Waits the measurement time, then averages the recorded samples and checks the range against the tolerance.
        /// </summary>
        private void DetermineMeasurement(ITester tester, IMeasurement measurement)
        {
            DateTime startTime = DateTime.Now;
            TimeSpan elapsed = TimeSpan.FromSeconds(0);
            uint startIndex = tester.GetCurrentIndex();
            measurement.AddMeasurementEvent(new MeasurementEvent()
            {
                SampleIndex = startIndex,
                Time = DateTime.Now,
                MeasurementEventType = MeasurementEventType.CALIBRATION_MEASUREMENT_STARTED
            });

            // A do-while, so at least one temperature reading is taken; the percentage is elapsed
            // over MeasurementTime, so 1.5 s of 3 s reports 50.
            do
            {
                int percentage = (int)Math.Round(100.0 * elapsed.TotalSeconds / MeasurementTime);
                string progressMsg = string.Format(CultureInfo.InvariantCulture, "Waiting {0} [s] ... ({1,3} %)", MeasurementTime, percentage);
                Utils.ReportProgress(new ProgressChangedEventArgs(percentage, progressMsg));
                try
                {
                    ushort temperatureInCounts;
                    uint temperatureIndex;
                    double temperature = tester.GetTemperatureOfForceSensor(out temperatureInCounts, out temperatureIndex);
                    measurement.AddTemperatureEntry(new TemperatureEntry()
                    {
                        TemperatureInCelsius = temperature,
                        Time = DateTime.Now,
                        Description = progressMsg,
                        TemperatureInADCounts = temperatureInCounts,
                        SampleIndex = temperatureIndex
                    });
                }
                catch (BogusTemperatureMeasurementException e)
                {
                    // A bogus temperature reading is logged and skipped, and the waiting loop
                    // continues.
                    Utils.HandleExpectedException(e, false, false);
                }
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.1));
                elapsed = DateTime.Now - startTime;
            } while (elapsed.TotalSeconds < MeasurementTime);

            bool calibrationModeEnabled = tester.CalibrationModeActive;
            string unit = "N";
            if (calibrationModeEnabled)
            {
                unit = "ADCounts";
            }

            uint endIndex = tester.GetCurrentIndex();
            measurement.AddMeasurementEvent(new MeasurementEvent()
            {
                SampleIndex = endIndex,
                Time = DateTime.Now,
                MeasurementEventType = MeasurementEventType.CALIBRATION_MEASUREMENT_FINISHED
            });

            // Samples come from the tester's buffer that Exec cleared before the run; a null
            // buffer shows a message and aborts the calibration.
            List<ForceGraphData> graphData = tester.ForceGraphDatas;
            if (graphData == null)
            {
                string noDataMsg = "Calibration method aborted because there is no measurement data";
                Utils.MessageBoxImpl.MessageBoxShow(noDataMsg);
                throw new CalibrationMethodExecutionException(noDataMsg);
            }

            ((IMeasurementRequiringBondTester)measurement).SetSensorTemperatureADCWithAverageTemperatureADCFromTo(startIndex, endIndex);

            double sumValue = 0.0;
            double minValue = double.MaxValue;
            double maxValue = double.MinValue;
            double sumRawCounts = 0.0;
            Trace.WriteLine(string.Format("Read filtered AD counts (calibrationModeEnabled = {0})", calibrationModeEnabled));
            int counter = 0;
            // Each index is found with a linear search, so cost grows with window length times
            // buffer size. Missing indices are traced and skipped, and counter holds how many were
            // found for the averages.
            for (uint i = startIndex; i <= endIndex; i++)
            {
                uint index = i;
                ForceGraphData data = graphData.Find(s => s.Index == index);
                if (data != null)
                {
                    double value;
                    double rawValue;
                    // In calibration mode, value and raw value are both raw AD counts; otherwise
                    // value is the force, and raw counts are summed separately for
                    // MeasurementADCValue.
                    if (calibrationModeEnabled)
                    {
                        value = data.RawForceCounts;
                        rawValue = value;
                    }
                    else
                    {
                        value = data.Force;
                        rawValue = data.RawForceCounts;
                    }
                    sumValue += value;
                    sumRawCounts += rawValue;
                    if (minValue > value) minValue = value;
                    if (maxValue < value) maxValue = value;
                    counter++;
                }
                else
                {
                    Trace.WriteLine(string.Format("Index {0} not found in graph", index));
                }
            }

            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "Show determined values: sumVal: {0:F3} [{1}], counter = {2}, start index = {3}, end index = {4}",
                sumValue, unit, counter, startIndex, endIndex));
            MeasurementValue = sumValue / counter;
            MeasurementADCValue = sumRawCounts / counter;
            TemperatureADCValue = ((IMeasurementRequiringBondTester)measurement).SensorTemperatureADC;

            // percentageOfRange is only written to the trace: the range divided by MaxADCount or
            // by the sensor assembly's force range, times 100.
            double range = maxValue - minValue;
            double percentageOfRange = 0.0;
            if (tester.CalibrationModeActive)
            {
                percentageOfRange = range / tester.MaxADCount * 100.0;
            }
            else
            {
                percentageOfRange = range / tester.CurrentlyActiveSensorAssembly.GetForceRange() * 100.0;
            }

            var forceFormatter = new AccurateFormatterForceToUserPreference();
            object rangeText = forceFormatter.Convert(range, typeof(string), null, CultureInfo.InvariantCulture);
            object minText = forceFormatter.Convert(minValue, typeof(string), null, CultureInfo.InvariantCulture);
            object maxText = forceFormatter.Convert(maxValue, typeof(string), null, CultureInfo.InvariantCulture);
            Trace.WriteLine(string.Format(
                "Measurement : min = {0} {1}, max = {2} {3}, range = {4} {5}, percentage of range : {6} [%]",
                minText, UnitForcePreset.UnitInBrackets,
                maxText, UnitForcePreset.UnitInBrackets,
                rangeText, UnitForcePreset.UnitInBrackets,
                string.Format("{0:F3}", percentageOfRange)));

            // A range exactly equal to the tolerance is rejected too; rejection shows a message
            // box and throws, leaving the measurement values set above in place.
            if (range >= measurementToleranceForce)
            {
                object toleranceText = forceFormatter.Convert(measurementToleranceForce, typeof(string), null, CultureInfo.InvariantCulture);
                string rejectMsg = string.Format(
                    "{0}: Rejected because measurement tolerance = {1} {2}, is exceeded by the measurement range = {3} {4}",
                    Resources.Error_Too_many_vibrations_during_measurement_etc,
                    toleranceText, UnitForcePreset.UnitInBrackets,
                    rangeText, UnitForcePreset.UnitInBrackets);
                Utils.MessageBoxImpl.MessageBoxShow(rejectMsg);
                throw new CalibrationMethodExecutionException(rejectMsg);
            }

            // Checked after the window, so an abort during the wait ends the run without the final
            // progress report.
            if (tester.AbortInProgress) throw new AbortedException("Aborted", SharedClassesApplicationErrors.ABORTED_BY_APPLICATION);

            Utils.ReportProgress(string.Format(CultureInfo.InvariantCulture, "Measurement determined: {0} [{1}]", MeasurementValue, unit));
        }

        public override IMeasurement GetEmptyMethodMeasurement(ITester tester, IMethod method, List<LinearAxis> axes, DateTimeOffset startdatetime)
        {
            // Creates an empty force measurement for the given axes and start time, the same type
            // Exec uses.
            return new MeasurementForce(tester, method, axes, startdatetime);
        }

        /// <summary>
        /// EnableLiftDetection is set true before reading, so method files without that element get
        /// lift detection. Elements are matched by name, unknown ones go to ReadXMLElement, and
        /// reaching the Method end tag runs VerifyTestResultDefinitions and returns. Doubles are
        /// parsed with the invariant culture, matching WriteXml.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            // Give it a default value
            EnableLiftDetection = true;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "NullTime":
                                NullTime = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "NullTolerance":
                                NullTolerance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            // Both spellings of the retry element are accepted and set the same
                            // property.
                            case "NrofRetriesforNull":
                            case "NrOfRetriesForNull":
                                NrOfRetriesForNull = int.Parse(reader.ReadString());
                                break;
                            case "LiftVelocity":
                                LiftVelocity = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "MaxLiftDistance":
                                MaxLiftDistance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "WaitAfterMove":
                                WaitAfterMove = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "SignificantChange":
                                double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "MeasurementTime":
                                MeasurementTime = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "MeasurementTolerance":
                                MeasurementTolerance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "NrofRetriesforMeasurement":
                                int.Parse(reader.ReadString());
                                break;
                            case "CalibrationFilter":
                                LocalXmlUtils.Read<IDspFilter>(reader);
                                break;
                            case "MoveAfterLiftDistance":
                                MoveAfterLiftDistance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "MoveToolFreeDistance":
                                MoveToolFreeDistance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "EnableLiftDetection":
                                EnableLiftDetection = bool.Parse(reader.ReadString());
                                break;
                            case "LiftDetection":
                                // Hands the reader to the LiftDetection instance created in the
                                // constructor, which reads its own child elements.
                                LiftDetection.ReadXml(reader);
                                break;
                            default:
                                ReadXMLElement(reader.Name, reader);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "Method")
                        {
                            VerifyTestResultDefinitions();
                            return;
                        }
                        break;
                }
            }

            // Fix some ReturnToStartPosition defaults
            if (!EnableReturnToStartPosition)
                EnableReturnToStartPosition = true;
            // Only an existing parameters object is adjusted; a null one stays null, so Exec skips
            // both return moves.
            if (ReturnToStartPositionParameters != null
                && !ReturnToStartPositionParameters.IncludeInGraph)
                ReturnToStartPositionParameters.IncludeInGraph = true;
        }

        public override void WriteXml(XmlWriter writer)
        {
            // Base elements come first, then this method's settings, each under the element name
            // that ReadXml matches.
            base.WriteXml(writer);

            // The "R" round-trip format with the invariant culture lets ReadXml restore exactly
            // the same double values.
            writer.WriteElementString("NullTime", NullTime.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("NullTolerance", NullTolerance.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("NrOfRetriesForNull", NrOfRetriesForNull.ToString());
            writer.WriteElementString("LiftVelocity", LiftVelocity.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("MaxLiftDistance", MaxLiftDistance.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("WaitAfterMove", WaitAfterMove.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("MeasurementTime", MeasurementTime.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("MeasurementTolerance", MeasurementTolerance.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("MoveAfterLiftDistance", MoveAfterLiftDistance.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("MoveToolFreeDistance", MoveToolFreeDistance.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("EnableLiftDetection", EnableLiftDetection.ToString(CultureInfo.InvariantCulture));
            // LiftDetection is written inside its own element only when present, matching the
            // LiftDetection case in ReadXml.
            if (LiftDetection != null)
            {
                writer.WriteStartElement("LiftDetection");
                LiftDetection.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Compares the base state and then each setting exactly, returning false at the first
        /// difference.
        /// </summary>
        public bool Equals(MethodWeightCalibration other)
        {
            if (!(base.Equals(other))) return false;
            if (NullTime != other.NullTime) return false;
            if (NullTolerance != other.NullTolerance) return false;
            if (NrOfRetriesForNull != other.NrOfRetriesForNull) return false;
            if (LiftVelocity != other.LiftVelocity) return false;
            if (MaxLiftDistance != other.MaxLiftDistance) return false;
            if (WaitAfterMove != other.WaitAfterMove) return false;
            if (MeasurementTime != other.MeasurementTime) return false;
            if (MeasurementTolerance != other.MeasurementTolerance) return false;
            if (MoveAfterLiftDistance != other.MoveAfterLiftDistance) return false;
            if (MoveToolFreeDistance != other.MoveToolFreeDistance) return false;
            if (LiftDetection != other.LiftDetection) return false;
            return true;
        }

        public override bool Equals(object other)
        {
            // The pattern check returns false for null and for other types before the typed
            // comparison runs.
            if (!(other is MethodWeightCalibration castother)) { return false; }
            return Equals(castother);
        }

        public override int GetHashCode()
        {
            // Combines the base hash and each setting's hash with XOR; a null LiftDetection adds
            // nothing.
            int hash = base.GetHashCode()
                ^ NullTime.GetHashCode()
                ^ NullTolerance.GetHashCode()
                ^ NrOfRetriesForNull.GetHashCode()
                ^ LiftVelocity.GetHashCode()
                ^ MaxLiftDistance.GetHashCode()
                ^ WaitAfterMove.GetHashCode()
                ^ MeasurementTime.GetHashCode()
                ^ MoveAfterLiftDistance.GetHashCode()
                ^ MoveToolFreeDistance.GetHashCode()
                ^ MeasurementTolerance.GetHashCode();
                
            if (LiftDetection != null)
                hash ^= LiftDetection.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            // Builds one line per setting. Non-breaking spaces keep each label together, and the
            // length formatter shows velocity and distances in the user's length unit; the
            // lift-detection lines appear only when detection is enabled.
            var forceFormatter = new FormatterLengthToUserPreference();
            StringBuilder buff = new StringBuilder();

            buff.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "Null\u00A0time                       :\u00A0{0} {1}",
                NullTime,
                UnitTimePreset.UnitInBrackets));
            buff.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "Null\u00A0tolerance\u00A0[of\u00A0range]       :\u00A0{0} [%]", NullTolerance));
            buff.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "Nr.\u00A0of\u00A0retries\u00A0for\u00A0null         :\u00A0{0}", NrOfRetriesForNull));
            buff.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "Lift\u00A0velocity                   :\u00A0{0} [{1}/{2}]",
                forceFormatter.Convert(LiftVelocity, typeof(string), null, UnitLengthPreset.Culture),
                UnitLengthPreset.Unit,
                UnitTimePreset.Unit));
            buff.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "Max.\u00A0lift\u00A0distance      \u00A0       :\u00A0{0} {1}",
                forceFormatter.Convert(MaxLiftDistance, typeof(string), null, UnitLengthPreset.Culture),
                UnitLengthPreset.UnitInBrackets));
            buff.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "Wait\u00A0after\u00A0move                 :\u00A0{0} {1}",
                WaitAfterMove,
                UnitTimePreset.UnitInBrackets));
            buff.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "Measurement\u00A0time                :\u00A0{0} {1}",
                MeasurementTime,
                UnitTimePreset.UnitInBrackets));
            buff.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "Measurement\u00A0tolerance\u00A0[of\u00A0range]:\u00A0{0} [%]", MeasurementTolerance));
            buff.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "Enable\u00A0liftdetection            :\u00A0{0}", EnableLiftDetection));
            if (EnableLiftDetection)
            {
                buff.AppendLine(string.Format(CultureInfo.InvariantCulture,
                    "Move\u00A0after\u00A0lift\u00A0detection       :\u00A0{0} {1}",
                    forceFormatter.Convert(MoveAfterLiftDistance, typeof(string), null, UnitLengthPreset.Culture),
                    UnitLengthPreset.UnitInBrackets));
                buff.AppendLine(string.Format(CultureInfo.InvariantCulture,
                    "Tool\u00A0free\u00A0distance              :\u00A0{0} {1}",
                    forceFormatter.Convert(MoveToolFreeDistance, typeof(string), null, UnitLengthPreset.Culture),
                    UnitLengthPreset.UnitInBrackets));
                if (LiftDetection != null) 
                    buff.AppendLine(LiftDetection.ToString());
            }
            return buff.ToString();
        }

        void IMethodCalibration.SetParentWindow(Window parent)
        {
            // The explicit interface members forward to the base implementation, so callers
            // through IMethodCalibration reach the shared calibration logic.
            base.SetParentWindow(parent);
        }

        void IMethodCalibration.Prepare(string weightset, double setpoint, double factor)
        {
            base.Prepare(weightset, setpoint, factor);
        }

        void IMethodCalibration.GetComparerAndWeighset(out double comparer, out string weighset, out double factor)
        {
            base.GetComparerAndWeighset(out comparer, out weighset, out factor);
        }

        double? IMethodContainsCalibrationMeasurements.MeasurementValue
        {
            // Exposes the average set in DetermineMeasurement; with the next two members it gives
            // callers the value, the raw AD average and the temperature ADC of the last run.
            get { return base.MeasurementValue; }
        }

        double? IMethodContainsCalibrationMeasurements.MeasurementADCValue
        {
            get { return base.MeasurementADCValue; }
        }

        double? IMethodContainsCalibrationMeasurements.TemperatureADCValue
        {
            get { return base.TemperatureADCValue; }
        }
    }
}
