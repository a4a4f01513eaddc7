/*
 * Runs a shear test as a force measurement and holds the method's settings, with their XML form,
 * equality, report text and editor. ExecAsync builds the MeasurementForce and calls ExecShear,
 * which runs in order: preparations, touchdown or the move to the remembered surface, the shear
 * height, stage power, then DoActualTest for the push and hold. stepIndex numbers the progress
 * messages of all steps. measurementFinished lets FinishMeasurement act once, whichever path ends
 * the test. The clean-up in ExecAsync moves the tool up or back when set and always unclamps it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using WELRORA.CondorSigma;
using WELRORA.Measurements;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Methods
{
    /// <summary>
    /// Shear test (the Sigma-line successor of WELRORA.Lib.MethodShear): the tool touches down on
    /// the substrate, moves up to the shear height and pushes the bond sideways over TestDistance
    /// at TestSpeed, in the direction of the tool rotation. The force graph gives the shear
    /// strength (peak force). A non-destructive test stops at LimitForce and holds it for HoldTime.
    /// Lengths in m, speeds in m/s, forces in N, angles in degrees.
    /// </summary>
    public class MethodShear : BaseMethod, IMethodShear, IMethodTouchdown, IMethodHasTestDistance, IMethodHasTestSpeed,
        IMethodExport, IMethodExportShear, IEquatable<MethodShear>
    {
        /// <summary>
        /// Starts every progress message of this method, so a message reads e.g. "Shear test step
        /// 3, clamping the tool".
        /// </summary>
        private const string prefix = "Shear test ";

        /// <summary>
        /// Result types a shear test never offers; Verify removes them from TestResultDefinitions
        /// together with every type numbered 235 and up.
        /// </summary>
        private static readonly TestResultType[] notAllowedResultTypes =
        {
            TestResultType.ForceGaugeForce,
            TestResultType.ADCAvgValue,
            TestResultType.ADCAvgTempValue
        };

        /// <summary>
        /// Counter of the progress steps of one execution.
        /// </summary>
        protected int stepIndex;

        /// <summary>
        /// Set once the measurement of the current execution has been finished; reset at the start
        /// of every execution.
        /// </summary>
        protected bool measurementFinished;

        /// <summary>
        /// Cache for resourceDir, filled on its first read.
        /// </summary>
        private string _resourceDir;

        /// <summary>
        /// A new method touches down with a 10 gf landing force and starts with its result
        /// definitions already filtered by VerifyTestResultDefinitions.
        /// </summary>
        public MethodShear()
        {
            TouchdownParameters = TouchdownParameters.GetDefault(10.gf());
            EnableTouchdown = true;
            VerifyTestResultDefinitions();
        }

        #region Settings
        /// <summary>
        /// Speed of the sideways push in m/s; it is the only setting that Error and the indexer
        /// validate.
        /// </summary>
        public double TestSpeed { get; set; }

        /// <summary>
        /// Distance pushed sideways; a negative distance shears in the opposite direction.
        /// </summary>
        public double TestDistance { get; set; }

        /// <summary>
        /// Height above the surface found by the touchdown at which the tool shears.
        /// </summary>
        public double ShearHeight { get; set; }

        public bool EnableTouchdown { get; set; }
        public TouchdownParameters TouchdownParameters { get; set; }

        /// <summary>
        /// Null the force sensor again once the tool stands at the shear height.
        /// </summary>
        public bool NullAfterShearHeight { get; set; }

        /// <summary>
        /// Ends the test when the force falls back (the bond has sheared off); null: no end of
        /// test detection.
        /// </summary>
        public IEndOfTestDetection EndOfTestDetection { get; set; }

        /// <summary>
        /// Rotate the tool to TestRotationDirection before the test; otherwise the test runs in the
        /// direction the tool stands in.
        /// </summary>
        public bool ToolRotationEnabled { get; set; }
        public double TestRotationDirection { get; set; }

        public bool TriggerOutputWhenForceExceeded { get; set; }
        public double TriggerForce { get; set; }
        public bool StopTestingOnExternalTrigger { get; set; }

        /// <summary>
        /// Touch down only once: later tests move to the remembered surface height.
        /// </summary>
        public bool RememberTouchdown { get; set; }

        /// <summary>
        /// With RememberTouchdown, the test that finds the surface only remembers it and is not
        /// stored.
        /// </summary>
        public bool SkipMeasurement { get; set; }

        /// <summary>
        /// Surface position stored by the first real touchdown when RememberTouchdown is set. Null
        /// means the next touchdown searches the surface; ResetParameters sets it back to null.
        /// </summary>
        public Position RememberedTouchdownPosition { get; set; }
        #endregion

        #region Method description
        /// <summary>
        /// Gives the interface IMethodShear, not the concrete class.
        /// </summary>
        public override Type MethodType
        {
            get { return typeof(IMethodShear); }
        }

        public override string HelpText
        {
            get { return Resources.Helptext_method; }
        }

        public override string resourceDir
        {
            // Computed once from the runtime type, so a derived class gets the resource directory
            // of its own type.
            get { return _resourceDir ?? (_resourceDir = Utils.TypeToResourceDirectoryInPackNotation(GetType())); }
        }

        public override string pictogramLocation
        {
            get { return "resources/shear.png"; }
        }

        public override string pictogramForLightBackgroundLocation
        {
            get { return "resources/shear_combo.png"; }
        }

        /// <summary>
        /// Only TestSpeed is validated. Error gives the same text as the indexer gives for
        /// TestSpeed; any other property name gives null.
        /// </summary>
        public override string Error
        {
            get { return validateTestSpeed(TestSpeed); }
        }

        public override string this[string propertyName]
        {
            get { return propertyName == nameof(TestSpeed) ? validateTestSpeed(TestSpeed) : null; }
        }
        #endregion

        #region IMethodExport, IMethodExportShear
        public double? TouchdownForce
        {
            // The touchdown values are exported only when touchdown is on; with it off, or without
            // parameters, they are null.
            get { return EnableTouchdown ? TouchdownParameters?.LandingForce : null; }
        }

        public double? TouchdownDistance
        {
            get { return EnableTouchdown ? TouchdownParameters?.MaxDistanceFindSurface : null; }
        }

        public double? TouchdownSpeed
        {
            get { return EnableTouchdown ? TouchdownParameters?.LandingSpeed : null; }
        }

        public double? FallbackForce
        {
            // Null unless the end of test detection is a fallback detection.
            get { return (EndOfTestDetection as EndOfTestDetectionFallback)?.ForceDifference; }
        }

        public double? CleanSurfaceSpeed
        {
            get { return GetCleanSurfaceParameters()?.MovementSpeed; }
        }

        public double? CleanSurfaceDistance
        {
            get { return GetCleanSurfaceParameters()?.MovementDistance; }
        }

        /// <summary>
        /// Exports ShearHeight under the name the shear export uses.
        /// </summary>
        double IMethodExportShear.ShearHeightDistance
        {
            get { return ShearHeight; }
        }

        /// <summary>
        /// Clean surface settings apply only with a fallback detection that has clean surface
        /// enabled. Otherwise this gives null, which makes both clean surface exports null and
        /// DoOptionalCleanTestArea do nothing.
        /// </summary>
        private CleanSurfaceParameters GetCleanSurfaceParameters()
        {
            var fallback = EndOfTestDetection as EndOfTestDetectionFallback;
            return fallback != null && fallback.EnableCleanSurface ? fallback.CleanSurfaceParameters : null;
        }
        #endregion

        #region Execution
        /// <summary>
        /// Runs synchronously and returns an already completed task. Item1 is true only when the
        /// test merely remembered the surface. Item2 is the measurement to store, or null when
        /// nothing is stored.
        /// </summary>
        public override Task<Tuple<bool, IMeasurement>> ExecAsync(ITester tester, IMeasurementUnit measurementUnit, bool recordFullGraph = false)
        {
            ClearTestMessage();
            // Reset so that FinishMeasurement finishes this execution's measurement exactly once,
            // however many of the paths below call it.
            measurementFinished = false;

            // Checked before any trigger setup, measurement, movement or clamping, so a refused
            // start leaves nothing to undo. The exception is non-fatal and shown in a message box.
            if (!Destructive && LimitForce == 0)
            {
                throw new MethodException("Please do not start a non-destructive test with a force of 0!", TesterApplicationErrors.NonDestructiveTestStartedWithZeroForce)
                {
                    ErrorSeverity = ErrorSeverity.NonFatal,
                    ShowInMessageBox = true
                };
            }

            if (TriggerOutputWhenForceExceeded)
                tester.SetTriggerForce(TriggerForce);

            if (StopTestingOnExternalTrigger)
                tester.EnableStopTestingOnExternalTrigger();

            var startPosition = tester.GetPosition(false, true);
            // The measured axes follow the start rotation: at exactly 0° only Y, at any other
            // angle X and Y (see GetAxesForShearTest).
            var measurement = new MeasurementForce(tester, this, GetAxesForShearTest(startPosition.p), DateTimeOffset.Now);
            // Kept for the return to the start position: X, Y and Z may move back, the rotational
            // axis does not.
            var startPosWithEnabledAxes = new PositionWithEnabledAxes(startPosition)
            {
                MoveX = true,
                MoveY = true,
                MoveZ = true,
                MoveP = false,
            };
            Trace.WriteLine($"startPos = {startPosition}");

            var measurementSkipped = false;
            try
            {
                // Only a normal return from ExecShear can set this; an exception leaves it false.
                measurementSkipped = ExecShear(tester, measurementUnit, measurement, startPosWithEnabledAxes, startPosition, recordFullGraph);

                // When the return to the start position belongs in the graph, finishing waits
                // until after that return in the finally block; otherwise the measurement ends
                // here.
                if (!IncludeReturnToStartPositionInGraph())
                    FinishMeasurement(measurement, tester);

                return Task.FromResult(new Tuple<bool, IMeasurement>(measurementSkipped, measurementSkipped ? null : measurement));
            }
            catch (Exception ex)
            {
                // The exception travels with the measurement in measurement.Ex and is not
                // rethrown; the caller learns of it through the result and TestMessage.
                Utils.HandleException(ex, false);
                measurement.Ex = ex;
                FinishMeasurement(measurement, tester);

                // A user abort discards the measurement entirely, whatever had been recorded.
                if (ex is AbortedException && ex.Message.Contains(AbortedException.UserAbort))
                {
                    TestMessage = "Measurement aborted by user. Abort button clicked in the status bar or Test button pressed during a test. Measurement is not stored.";
                    return Task.FromResult(new Tuple<bool, IMeasurement>(false, null));
                }

                // If the test proper had not started, the recorded data holds no test, so nothing
                // is stored. Once it had started, the measurement is returned with the exception
                // attached.
                if (measurementSkipped || !CheckMeasurementForTestStartedEvent(measurement))
                {
                    TestMessage = $"Exception of type '{ex.GetType().Name}' occurred. {(measurementSkipped ? "Measurement skipped" : "Actual test not yet started before exception")}. Measurement is not stored.";
                    return Task.FromResult(new Tuple<bool, IMeasurement>(measurementSkipped, null));
                }

                TestMessage = $"Exception of type '{ex.GetType().Name}' occurred. Actual test was already started before exception. Measurement is stored but will be disabled.";
                return Task.FromResult(new Tuple<bool, IMeasurement>(false, measurement));
            }
            finally
            {
                try
                {
                    // Cleared before the clean-up moves below, which run after an abort as well.
                    tester.AbortInProgress = false;

                    if (MoveToolUpAfterTest)
                    {
                        LogTiming("Move tool up after test", () =>
                        {
                            var endPos = tester.GetPosition(false, true);
                            // Moving up lowers z by the magnitude of the distance and never below
                            // 0: z = 3 mm with a distance of 5 mm, or of -5 mm, gives z = 0.
                            endPos.z = Math.Max(0, endPos.z - Math.Abs(MoveToolUpAfterTestDistance));
                            tester.GotoPositionMaxSpeed(new PositionWithEnabledAxes(endPos) { MoveX = false, MoveY = false, MoveZ = true, MoveP = false });
                        });
                    }

                    // The return runs only when it is enabled and its parameters exist.
                    if (EnableReturnToStartPosition && ReturnToStartPositionParameters != null)
                    {
                        LogTiming("Return to start position", () =>
                        {
                            // Goes back to measurement.StartPosition, which is the shear height
                            // position after a touchdown, and passes the rotation the tool had at
                            // the start.
                            PerformReturnToStartPosition(tester, startPosWithEnabledAxes, measurement.StartPosition, measurement, startPosWithEnabledAxes.p, prefix);
                        });
                        // Finishing after the return puts the return move inside the measured
                        // graph.
                        if (IncludeReturnToStartPositionInGraph())
                            FinishMeasurement(measurement, tester);
                    }
                }
                catch (Exception ex)
                {
                    // Clean-up errors are reported and swallowed, so the result chosen above is
                    // still returned and the tool is still unclamped.
                    Utils.HandleException(ex, false);
                }
                finally
                {
                    // The tool is clamped by the preparations; it is released on every path.
                    tester.ReportProgressMethod(prefix + $"step {++stepIndex}, unclamping the tool");
                    LogTiming("Unclamp the tool", () => tester.ClampTool(false));
                }
            }
        }

        /// <summary>
        /// Runs the shear; true when the measurement is skipped (the test only remembered the
        /// touchdown).
        /// </summary>
        private bool ExecShear(ITester tester, IMeasurementUnit measurementUnit, MeasurementForce measurement, PositionWithEnabledAxes startPosWithEnabledAxes, Position startPosition, bool recordFullGraph)
        {
            // Each call writes a log entry naming this method.
            Utils45.LogFunctionCall(this, nameof(ExecShear));
            // stepIndex restarts at 0 for each execution; every step increments it before it
            // reports.
            stepIndex = 0;
            // Decided before the touchdown on purpose: PerformTouchdown stores
            // RememberedTouchdownPosition, after which SkipThisMeasurement would give false.
            var skip = SkipThisMeasurement();

            // Passes the start rotation as the user rotation. The outs give the speed the test
            // runs at and the rotation it runs in.
            PerformTestPreparations(tester, measurementUnit, measurement, startPosition.p, TestSpeed, recordFullGraph, prefix,
                out double testSpeed, out double toolRotationUser);
            if (tester.AbortInProgress)
                throw new AbortedException("Aborted while shearing", SharedClassesApplicationErrors.AbortedWhileShearing);

            // The sensor assembly supplies the maximum force for the stage power and the
            // non-destructive limit.
            var sensorAssembly = measurementUnit.ActiveSensorAssembly;
            if (sensorAssembly == null)
                throw new AbortedException("Aborted while shearing, sensor assembly is null", SharedClassesApplicationErrors.AbortedWhileShearing);

            Position testPosition = null;
            // Without touchdown the test starts where the tool stands. There is no surface search,
            // no move to shear height and no nulling at shear height.
            if (EnableTouchdown && TouchdownParameters != null)
            {
                PerformTouchdown(tester, measurement, prefix, recordFullGraph);
                if (skip)
                {
                    tester.ReportProgressMethod(prefix + $"step {++stepIndex}, surface remembered, measurement skipped");
                    // The surface is now remembered; true tells ExecAsync to return no
                    // measurement.
                    return true;
                }
                if (tester.AbortInProgress)
                    throw new AbortedException("Aborted while shearing", SharedClassesApplicationErrors.AbortedWhileShearing);

                // The shear height is taken from the surface that was just found or reached.
                toolRotationUser = PerformShearHeight(tester, measurementUnit, toolRotationUser, startPosWithEnabledAxes, prefix);
                // This position at shear height becomes the measurement's start and the target of
                // the return to the start position.
                testPosition = tester.GetPosition(false, true);

                if (NullAfterShearHeight)
                    PerformNullingAfterShearHeight(tester, sensorAssembly, measurement, prefix, recordFullGraph, testSpeed);
                if (tester.AbortInProgress)
                    throw new AbortedException("Aborted while shearing", SharedClassesApplicationErrors.AbortedWhileShearing);
            }

            // The tool protection limits are raised only now, after the touchdown and height
            // moves.
            tester.ReportProgressMethod(prefix + $"step {++stepIndex}, increase the tool protection limits appropriately");
            tester.SetToolProtectionLimits(true, true, "actual test starts");
            // Without touchdown the measurement starts at the position the execution began from.
            measurement.StartPosition = testPosition ?? startPosition;

            // Power is raised for the axes chosen from the start rotation.
            PrepareStages(tester, sensorAssembly, measurement.Axes, prefix);
            if (tester.AbortInProgress)
                throw new AbortedException("Aborted while shearing", SharedClassesApplicationErrors.AbortedWhileShearing);

            DoActualTest(tester, sensorAssembly, toolRotationUser, testSpeed, measurement, recordFullGraph);
            // An abort during the push or hold is no exception here. The measurement recorded so
            // far is returned and stored.
            if (tester.AbortInProgress)
                return false;

            // The fallback is marked at the sample index where the tester saw it, then the test
            // area may be cleaned in the same direction.
            if (tester.FallbackDetected)
            {
                AddMeasurementEvent(measurement, MeasurementEventType.FallbackDetected, tester.SampleIndexFallback);
                DoOptionalCleanTestArea(tester, toolRotationUser);
            }
            tester.ReportProgressMethod(prefix + $"step {++stepIndex}, finished the testing part");
            return false;
        }

        private void DoActualTest(ITester tester, ISensorAssembly sensorAssembly, double toolRotation, double testSpeed, MeasurementForce measurement, bool recordFullGraph)
        {
            // Limits, fallback and sampling are armed before the try block. The finally block
            // below then disarms the fallback and the non-destructive limit however the push and
            // hold end.
            PrepareDoActualTest(tester, sensorAssembly, measurement, prefix, recordFullGraph);
            try
            {
                tester.ReportProgressMethod(prefix + string.Format(CultureInfo.InvariantCulture, "step {0}, shearing {1} [µm], {2:F1} [°]",
                    ++stepIndex, 1e6 * Math.Abs(TestDistance), toolRotation));
                // Cleared so that a fallback ExecShear reads afterwards belongs to this test.
                tester.FallbackDetected = false;

                // With a distance of 0 there is no push; only the hold runs, and only when
                // HoldTime is above 0.
                if (TestDistance != 0)
                {
                    // A non-destructive test refuses to push if the tester already reports its
                    // end-of-test event before the start.
                    if (!Destructive && tester.EndOfTestEventRaised())
                        throw new MethodException("Force sensor reports exceeds hold force before start", TesterApplicationErrors.NonDestructiveMethodSampleAlreadyElevatedWithForceBeforeStart);

                    // Pushes TestDistance at the test speed along the tool rotation; a negative
                    // distance pushes the other way.
                    LogTiming("Shear", () => tester.MoveRelativeXY(TestDistance, testSpeed, toolRotation));
                }

                if (HoldTime > 0)
                {
                    tester.ReportProgressMethod(prefix + string.Format(CultureInfo.InvariantCulture, "step {0}, holding for {1} [s]", ++stepIndex, HoldTime));
                    AddMeasurementEvent(measurement, MeasurementEventType.TestHoldPhaseStart, tester.GetCurrentIndex());
                    // The hold ends early when an abort begins.
                    Utils.Wait("Holding", TimeSpan.FromSeconds(HoldTime), () => tester.AbortInProgress);
                    AddMeasurementEvent(measurement, MeasurementEventType.TestHoldPhaseEnd, tester.GetCurrentIndex());
                }
            }
            catch (ToolProtectionLimitExceededException ex)
            {
                // An exceeded tool protection limit is rethrown as advice to use a stronger
                // sensor, with the original exception as inner exception.
                throw new AdviceToSelectHigherForceSensorException("The force exceeded this sensor's (or tool's) limit. Consider using a stronger sensor or recalibration. While shearing", ex);
            }
            finally
            {
                tester.DisableFallback();
                if (!Destructive)
                    tester.DisableNonDestructive();
            }

            // Reached only when the push and hold ended without exception.
            AddMeasurementEvent(measurement, MeasurementEventType.TestExecutionEnd, tester.GetCurrentIndex(), recordFullGraph);
            if (!IncludeReturnToStartPositionInGraph())
                FinishMeasurement(measurement, tester);
        }

        /// <summary>
        /// True for the test that only has to find and remember the surface.
        /// </summary>
        private bool SkipThisMeasurement()
        {
            // True only for the first run with both options set. First test: no position yet, so
            // true; the surface is remembered and nothing is stored. Second test: position set, so
            // false; it measures from the remembered surface.
            return EnableTouchdown && RememberTouchdown && SkipMeasurement && RememberedTouchdownPosition == null;
        }

        /// <summary>
        /// Checks for abort, nulls the sensor (unless that happens at shear height), starts
        /// sampling for a full graph, clamps the tool and rotates it to the test direction. Gives
        /// the speed the test runs at and the tool rotation the test runs in.
        /// </summary>
        protected void PerformTestPreparations(ITester tester, IMeasurementUnit measurementUnit, MeasurementForce measurement, double toolRotationUser, double testSpeed,
            bool recordFullGraph, string prefix, out double testSpeedMetCompensationForShearDepth, out double toolRotationForTest)
        {
            if (tester.AbortInProgress)
                throw new AbortedException("Aborted while preparing the test", SharedClassesApplicationErrors.AbortedWhileShearing);

            // The sampling rate follows the active sensor assembly; without a measurement unit,
            // null is passed.
            SetMeasurementSamplingRate(tester, measurementUnit?.ActiveSensorAssembly);

            // For a full graph sampling starts here, so the preparations and touchdown are
            // recorded; otherwise PrepareDoActualTest starts it just before the push.
            if (recordFullGraph)
            {
                measurement.StartTime = DateTimeOffset.Now;
                StartSampling(tester, ref stepIndex, prefix);
            }

            // With NullAfterShearHeight the nulling is done at shear height by
            // PerformNullingAfterShearHeight instead of here.
            if (PerformNullingBeforeTest && !NullAfterShearHeight)
                NullSensor(tester, measurement, ++stepIndex, prefix, "null force sensor", recordFullGraph);
            else
                tester.ReportProgressMethod(prefix + $"step {++stepIndex}, null force sensor before touchdown skipped");

            tester.ReportProgressMethod(prefix + $"step {++stepIndex}, clamping the tool");
            AddMeasurementEvent(measurement, MeasurementEventType.ClampStarted, tester.GetCurrentIndex(), recordFullGraph);
            // The tool stays clamped until the unclamp in the clean-up of ExecAsync.
            LogTiming("Clamp the tool", () => tester.ClampTool(true));
            AddMeasurementEvent(measurement, MeasurementEventType.ClampEnded, tester.GetCurrentIndex(), recordFullGraph);

            // Without rotation enabled the test runs in the rotation that was passed in.
            toolRotationForTest = toolRotationUser;
            if (ToolRotationEnabled)
            {
                tester.ReportProgressMethod(prefix + string.Format(CultureInfo.InvariantCulture, "step {0}, rotating the tool to {1:F1} [°]", ++stepIndex, TestRotationDirection));
                LogTiming("Rotate the tool", () => tester.RotationalAxisMoveAbsolute(TestRotationDirection));
                toolRotationForTest = TestRotationDirection;
            }

            // A test distance shorter than the stage can resolve at this speed still has to end
            // within the shear; the speed is never raised above the requested one.
            testSpeedMetCompensationForShearDepth = testSpeed;
        }

        /// <summary>
        /// Finds the surface, or with RememberTouchdown moves to the surface found before.
        /// </summary>
        protected void PerformTouchdown(ITester tester, MeasurementForce measurement, string prefix, bool recordFullGraph)
        {
            // Clearing while the option is off keeps a surface found earlier from being reused
            // once the option is turned on again.
            if (!RememberTouchdown)
                RememberedTouchdownPosition = null;

            AddMeasurementEvent(measurement, MeasurementEventType.TouchdownExecutionStart, tester.GetCurrentIndex(), recordFullGraph);
            // Only Z moves, at the landing speed, with no force search.
            if (RememberTouchdown && RememberedTouchdownPosition != null)
            {
                tester.ReportProgressMethod(prefix + $"step {++stepIndex}, moving to the remembered surface");
                LogTiming("Move to remembered surface", () =>
                    tester.LinearAxisMoveAbsolute(LinearAxis.Z, RememberedTouchdownPosition.z, TouchdownParameters.LandingSpeed));
            }
            else
            {
                tester.ReportProgressMethod(prefix + $"step {++stepIndex}, performing touchdown");
                LogTiming("Perform touchdown", () => tester.FindSurface(TouchdownParameters, CancellationToken.None));
                // Stored only after a real search, so later tests reuse it.
                if (RememberTouchdown)
                    RememberedTouchdownPosition = tester.GetPosition(false, true);
            }
            AddMeasurementEvent(measurement, MeasurementEventType.TouchdownExecutionEnd, tester.GetCurrentIndex(), recordFullGraph);
        }

        /// <summary>
        /// Moves up from the surface to the shear height; gives the tool rotation the test runs in.
        /// </summary>
        protected double PerformShearHeight(ITester tester, IMeasurementUnit measurementUnit, double toolRotationUser, PositionWithEnabledAxes startPosWithEnabledAxes, string prefix)
        {
            tester.ReportProgressMethod(prefix + string.Format(CultureInfo.InvariantCulture, "step {0}, moving to shear height {1:F1} [µm]", ++stepIndex, 1e6 * ShearHeight));
            // Moves up to ShearHeight at the tester's speed for shear height moves; the clamp
            // distance correction is applied by the tester.
            LogTiming("Move to shear height", () => tester.MoveToTestHeightWithClampDistanceCorrection(ShearHeight, tester.SpeedToShearHeight));
            // The rotation passes through unchanged.
            return toolRotationUser;
        }

        protected void PerformNullingAfterShearHeight(ITester tester, ISensorAssembly sensorAssembly, MeasurementForce measurement, string prefix, bool recordFullGraph, double testSpeed)
        {
            // The sampling rate is set again for the sensor in use before this nulling.
            SetMeasurementSamplingRate(tester, sensorAssembly);
            NullSensor(tester, measurement, ++stepIndex, prefix,
                string.Format(CultureInfo.InvariantCulture, "null force sensor at shear height (test speed {0:F1} [µm/s])", 1e6 * testSpeed), recordFullGraph);
        }

        protected void PrepareStages(ITester tester, ISensorAssembly sensorAssembly, List<LinearAxis> axes, string prefix)
        {
            tester.ReportProgressMethod(prefix + $"step {++stepIndex}, increasing power to the stages");
            // Without a sensor assembly the stages are prepared for 100 gf.
            var maxForce = sensorAssembly != null ? sensorAssembly.MaxValue : SiUnitsBase.FromGramForce(100.0);
            LogTiming("Prepare stages", () => tester.PrepareStages(maxForce, axes));
        }

        /// <summary>
        /// Arms the non-destructive limit and the end of test detection, starts sampling (unless
        /// the full graph is recorded) and marks the start of the test.
        /// </summary>
        protected void PrepareDoActualTest(ITester tester, ISensorAssembly sensorAssembly, MeasurementForce measurement, string prefix, bool recordFullGraph)
        {
            if (!Destructive)
            {
                tester.ReportProgressMethod(prefix + string.Format(CultureInfo.InvariantCulture, "step {0}, enable non destructive, LimitForce = {1:F4} [N] (= {2:F2} [gf])",
                    ++stepIndex, LimitForce, LimitForce / SiUnitsBase.NewtonPerGramForce));
                // The first value is the sensor's maximum when a sensor is known, otherwise
                // LimitForce; LimitForce and HoldTime set the non-destructive stop and hold.
                tester.EnableNonDestructive(sensorAssembly != null ? sensorAssembly.MaxValue : LimitForce, LimitForce, HoldTime, false);
            }

            if (EndOfTestDetection is EndOfTestDetectionFallback fallback)
            {
                tester.ReportProgressMethod(prefix + $"step {++stepIndex}, enable fallback");
                // The second argument tells the fallback detection that the test runs in the
                // negative direction.
                tester.EnableFallback(fallback.ForceDifference, TestDistance < 0);
            }

            if (!recordFullGraph)
            {
                measurement.StartTime = DateTimeOffset.Now;
                StartSampling(tester, ref stepIndex, prefix);
            }
            // Marks where the test proper starts in the samples.
            AddMeasurementEvent(measurement, MeasurementEventType.TestExecutionStart, tester.GetCurrentIndex());

            try
            {
                measurement.SensorTemperature = tester.GetTemperatureOfForceSensor();
            }
            catch (BogusTemperatureMeasurementException ex)
            {
                // An implausible temperature reading leaves SensorTemperature unset and the test
                // goes on.
                Utils.HandleExpectedException(ex, false);
            }
        }

        /// <summary>
        /// After a fallback, moves further in the test direction to clear the test area.
        /// </summary>
        protected void DoOptionalCleanTestArea(ITester tester, double toolRotation)
        {
            var cleanSurfaceParameters = GetCleanSurfaceParameters();
            if (cleanSurfaceParameters == null)
                return;
            tester.ReportProgressMethod(prefix + $"step {++stepIndex}, clean the test area");
            // Cleaning continues in the shear direction: TestDistance -0.1 mm with a movement
            // distance of 0.2 mm moves -0.2 mm.
            var distance = TestDistance < 0 ? -cleanSurfaceParameters.MovementDistance : cleanSurfaceParameters.MovementDistance;
            tester.MoveRelativeXY(distance, cleanSurfaceParameters.MovementSpeed, toolRotation);
        }

        /// <summary>
        /// Moves back to where the test started (after a touchdown: the shear height position), at
        /// the return speed, keeping the given tool rotation.
        /// </summary>
        protected void PerformReturnToStartPosition(ITester tester, PositionWithEnabledAxes startPosWithEnabledAxes, Position measurementStartPosition, MeasurementForce measurement, double toolRotation, string prefix)
        {
            tester.ReportProgressMethod(prefix + $"step {++stepIndex}, stepping back to start position");
            // Without a measurement start position, the position the execution began from is the
            // target.
            var target = new PositionWithEnabledAxes(measurementStartPosition ?? startPosWithEnabledAxes)
            {
                MoveX = startPosWithEnabledAxes.MoveX,
                MoveY = startPosWithEnabledAxes.MoveY,
                MoveZ = startPosWithEnabledAxes.MoveZ,
                MoveP = false,
            };
            target.p = toolRotation;
            var speed = ReturnToStartPositionParameters.MovementSpeed;
            // Both return events are added with the same graph flag that decides where the
            // measurement is finished.
            var includeInGraph = IncludeReturnToStartPositionInGraph();
            AddMeasurementEvent(measurement, MeasurementEventType.ReturnToStartPositionStart, tester.GetCurrentIndex(), includeInGraph);
            // All three linear axes use the same return speed.
            tester.GotoPosition(target, new Velocity { x = speed, y = speed, z = speed });
            AddMeasurementEvent(measurement, MeasurementEventType.ReturnToStartPositionEnd, tester.GetCurrentIndex(), includeInGraph);
        }

        protected void FinishMeasurement(MeasurementForce measurement, ITester tester)
        {
            // Finishes at most once per execution; later calls, and calls with a null measurement,
            // do nothing.
            if (!measurementFinished && measurement != null)
            {
                measurement.FinishMeasurement(tester);
                measurementFinished = true;
            }
        }

        /// <summary>
        /// Straight along Y when the tool stands at 0°, otherwise X and Y together.
        /// </summary>
        private static List<LinearAxis> GetAxesForShearTest(double rotationAngle)
        {
            // Exact comparison: 0.0° gives Y only, any other angle, e.g. 0.1° or 90°, gives X and
            // Y.
            return rotationAngle == 0
                ? new List<LinearAxis> { LinearAxis.Y }
                : new List<LinearAxis> { LinearAxis.X, LinearAxis.Y };
        }

        public override IMeasurement GetEmptyMethodMeasurement(ITester tester, IMethod method, List<LinearAxis> axes, DateTimeOffset startdatetime)
        {
            return new MeasurementForce(tester, method, axes, startdatetime);
        }
        #endregion

        #region Method rules
        public override void VerifyTestResultDefinitions()
        {
            // Peak measurement is switched on every time the definitions are verified, including
            // after loading from XML.
            EnablePeakMeasurement = true;
            Verify(notAllowedResultTypes);
        }

        /// <summary>
        /// Removes the given result types and the peak finder results (235 and up).
        /// </summary>
        public override void Verify(IEnumerable<TestResultType> notAllowedResultTypes)
        {
            // Example: a definition whose result type value is 240, or ADCAvgValue, is removed;
            // one with value 234 stays unless it is in the list.
            TestResultDefinitions.RemoveAll(t => (int)t.TestResultType >= 235 || notAllowedResultTypes.Contains(t.TestResultType));
        }

        public override bool HasPositiveTestDirection()
        {
            // A distance of 0 counts as positive.
            return TestDistance >= 0;
        }

        public override bool IsSensorSuitable(ISensor sensor)
        {
            return sensor is IShearSensor;
        }

        /// <summary>
        /// The limit force is half the range, the landing force a tenth (at most 200 gf), the
        /// fallback a tenth of the range.
        /// </summary>
        public override void InitializeForceRangeDependenciesToDefault(double forceRange)
        {
            // Example with a 10 N range: LimitForce 5 N, landing force min(1 N, 200 gf ≈ 1.96 N) =
            // 1 N, fallback 1 N. With 50 N the landing force stops at 200 gf.
            LimitForce = 0.5 * forceRange;
            if (TouchdownParameters != null)
                TouchdownParameters.LandingForce = Math.Min(0.1 * forceRange, 200.gf());
            EndOfTestDetection = EndOfTestDetectionFallback.GetEndOfTestDetectionSample(0.1 * forceRange);
        }

        public override void ResetParameters()
        {
            // Forgets the remembered surface, so the next test with RememberTouchdown searches
            // again and, with SkipMeasurement set, is skipped again.
            RememberedTouchdownPosition = null;
        }

        public override IMethod GetSampleMethod()
        {
            return GetSampleMethod("Sample shear method", 100.gf());
        }

        public override List<IMethod> GetSampleMethods()
        {
            return new List<IMethod>
            {
                GetSampleMethod("Shear test", 100.gf()),
                GetSampleMethod("Shear test 1 kgf", 1000.gf()),
            };
        }

        public static MethodShear GetSampleMethod(string name, double nominalForce)
        {
            // With 100 gf nominal, landing force and fallback are 10 gf; with 1000 gf they are 100
            // gf. Each sample is destructive, shears 0.1 mm at 0.2 mm/s from 5 µm height, and
            // returns to the start at 0.5 mm/s outside the graph.
            return new MethodShear
            {
                Name = name,
                LimitForce = nominalForce,
                Destructive = true,
                ShearHeight = 0.005.mm(),
                TestSpeed = 0.2.mmPerSec(),
                TestDistance = 0.1.mm(),
                EnableTouchdown = true,
                TouchdownParameters = TouchdownParameters.GetDefault(Math.Min(0.1 * nominalForce, 200.gf())),
                EndOfTestDetection = EndOfTestDetectionFallback.GetEndOfTestDetectionSample(0.1 * nominalForce),
                EnableReturnToStartPosition = true,
                ReturnToStartPositionParameters = new ReturnToStartPositionParameters { IncludeInGraph = false, MovementSpeed = 0.5.mmPerSec() },
            };
        }
        #endregion

        #region User interface
        public override UIElement GetUserControlMethod(IUserRightsEvaluator userRightsEvaluator, ITesterSupportForEditingMethods testerSupportForEditingMethods)
        {
            // The last argument makes the editor show its header.
            return new MethodShearView(this, userRightsEvaluator, testerSupportForEditingMethods, true);
        }

        /// <summary>
        /// The shear editor without its header, for methods that show it below their own settings.
        /// </summary>
        public UIElement GetUserControlMethodNoHeader(IUserRightsEvaluator userRightsEvaluator, ITesterSupportForEditingMethods testerSupportForEditingMethods)
        {
            return new MethodShearView(this, userRightsEvaluator, testerSupportForEditingMethods, false);
        }
        #endregion

        #region Xml
        public override void ReadXml(XmlReader reader)
        {
            // Reads elements until the end element named RootElementName. It then filters the
            // result definitions again, so a file cannot bring back types this method removes.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Every element goes through the shear reader, which passes the shared
                        // elements on.
                        ReadShearXMLElements(reader.Name, reader, false);
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == RootElementName)
                        {
                            VerifyTestResultDefinitions();
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Reads one element of a shear method. Elements that are no shear settings are read as
        /// settings every method shares, or, with shearElementsOnly, refused.
        /// </summary>
        protected void ReadShearXMLElements(string elementName, XmlReader reader, bool shearElementsOnly)
        {
            switch (elementName)
            {
                case "TestSpeed": TestSpeed = ReadDouble(reader); break;
                case "TestDistance": TestDistance = ReadDouble(reader); break;
                case "ShearHeight": ShearHeight = ReadDouble(reader); break;
                // bool.Parse accepts the "True" and "False" text that WriteXml writes.
                case "EnableTouchdown": EnableTouchdown = bool.Parse(reader.ReadString()); break;
                case "TouchdownParameters":
                    TouchdownParameters = LocalXmlUtils.Read<TouchdownParameters>(reader);
                    break;
                case "NullAfterShearHeight": NullAfterShearHeight = bool.Parse(reader.ReadString()); break;
                case "EndOfTestDetection":
                    // Always read as a fallback detection, the only kind WriteXml writes.
                    EndOfTestDetection = LocalXmlUtils.Read<EndOfTestDetectionFallback>(reader);
                    break;
                case "ToolRotationEnabled": ToolRotationEnabled = bool.Parse(reader.ReadString()); break;
                case "TestRotationDirection": TestRotationDirection = ReadDouble(reader); break;
                case "TriggerOutputWhenForceExceeded": TriggerOutputWhenForceExceeded = bool.Parse(reader.ReadString()); break;
                case "TriggerForce": TriggerForce = ReadDouble(reader); break;
                case "StopTestingOnExternalTrigger": StopTestingOnExternalTrigger = bool.Parse(reader.ReadString()); break;
                case "MoveToolUpAfterTest": MoveToolUpAfterTest = bool.Parse(reader.ReadString()); break;
                case "MoveToolUpAfterTestDistance": MoveToolUpAfterTestDistance = ReadDouble(reader); break;
                case "RememberTouchdown": RememberTouchdown = bool.Parse(reader.ReadString()); break;
                case "SkipMeasurement": SkipMeasurement = bool.Parse(reader.ReadString()); break;
                default:
                    // With shearElementsOnly set, an element not listed here goes to
                    // XmlUtils.HandleUnhandledElement instead of the shared reader.
                    if (shearElementsOnly)
                        XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), true);
                    else
                        ReadXMLElement(elementName, reader);
                    break;
            }
        }

        private static double ReadDouble(XmlReader reader)
        {
            // The invariant culture matches the "R" round-trip format WriteXml uses, so each
            // double reads back to the same value.
            return double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
        }

        public override void WriteXml(XmlWriter writer)
        {
            // The shared settings are written first; ReadXml accepts the elements in any order.
            base.WriteXml(writer);
            writer.WriteElementString("TestSpeed", TestSpeed.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TestDistance", TestDistance.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("ShearHeight", ShearHeight.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("EnableTouchdown", EnableTouchdown.ToString(CultureInfo.InvariantCulture));
            // Skipped when null; a file without it leaves whatever value the instance already has,
            // e.g. the constructor's default.
            if (TouchdownParameters != null)
                XmlUtils.XmlWriteWithTypeInfo(writer, "TouchdownParameters", TouchdownParameters);
            writer.WriteElementString("NullAfterShearHeight", NullAfterShearHeight.ToString(CultureInfo.InvariantCulture));
            // Only a fallback detection is written; any other kind is left out of the file.
            if (EndOfTestDetection is EndOfTestDetectionFallback fallback)
                XmlUtils.XmlWriteWithTypeInfo(writer, "EndOfTestDetection", fallback);
            writer.WriteElementString("ToolRotationEnabled", ToolRotationEnabled.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("TestRotationDirection", TestRotationDirection.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TriggerOutputWhenForceExceeded", TriggerOutputWhenForceExceeded.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("TriggerForce", TriggerForce.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("StopTestingOnExternalTrigger", StopTestingOnExternalTrigger.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("MoveToolUpAfterTest", MoveToolUpAfterTest.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("MoveToolUpAfterTestDistance", MoveToolUpAfterTestDistance.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("RememberTouchdown", RememberTouchdown.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("SkipMeasurement", SkipMeasurement.ToString(CultureInfo.InvariantCulture));
        }
        #endregion

        #region Equality and text
        public bool Equals(MethodShear other)
        {
            // Doubles are compared exactly; the touchdown and end of test settings are compared
            // through Utils.Equals.
            return base.Equals(other)
                && TestSpeed == other.TestSpeed
                && TestDistance == other.TestDistance
                && ShearHeight == other.ShearHeight
                && EnableTouchdown == other.EnableTouchdown
                && Utils.Equals(TouchdownParameters, other.TouchdownParameters)
                && NullAfterShearHeight == other.NullAfterShearHeight
                && Utils.Equals(EndOfTestDetection, other.EndOfTestDetection)
                && ToolRotationEnabled == other.ToolRotationEnabled
                && TestRotationDirection == other.TestRotationDirection
                && TriggerOutputWhenForceExceeded == other.TriggerOutputWhenForceExceeded
                && TriggerForce == other.TriggerForce
                && StopTestingOnExternalTrigger == other.StopTestingOnExternalTrigger
                && MoveToolUpAfterTest == other.MoveToolUpAfterTest
                && MoveToolUpAfterTestDistance == other.MoveToolUpAfterTestDistance
                && RememberTouchdown == other.RememberTouchdown
                && SkipMeasurement == other.SkipMeasurement;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MethodShear);
        }

        public override int GetHashCode()
        {
            // Hashes the base together with only three of the doubles that Equals compares, so
            // methods that differ only elsewhere share a hash.
            return base.GetHashCode() ^ TestSpeed.GetHashCode() ^ TestDistance.GetHashCode() ^ ShearHeight.GetHashCode();
        }

        public override string ToString()
        {
            var length = new FormatterLengthToUserPreference();
            var force = new FormatterForceToUserPreference();
            var sb = new StringBuilder();
            // The shared report text comes first, then the shear lengths and speed in the user's
            // length unit.
            sb.Append(ToStringForReports(length, force, true));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Shear height :\u00A0{0} {1}",
                length.Convert(ShearHeight, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.Unit));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Test distance :\u00A0{0} {1}",
                length.Convert(TestDistance, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.Unit));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Test speed :\u00A0{0} {1}/{2}",
                length.Convert(TestSpeed, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.Unit, UnitTimePreset.Unit));
            // Touchdown settings are listed only when touchdown is on and parameters exist.
            if (EnableTouchdown && TouchdownParameters != null)
                sb.AppendLine(TouchdownParameters.ToStringForReports(length, force));
            return sb.ToString();
        }
        #endregion
    }
}
