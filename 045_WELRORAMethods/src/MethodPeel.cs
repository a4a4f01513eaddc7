/*
 * Defines the peel test method: its settings, the steps that drive the tester through one peel,
 * and how the method is saved, compared and described. ExecAsync captures the start position and
 * builds a force measurement, then hands them to ExecutePeelTest. ExecutePeelTest nulls the
 * sensor, starts sampling, prepares the stages, optionally closes a tweezer and applies a preload,
 * then moves one lateral axis and Z together by MaxTestDistance, with optional end-of-test
 * detection and hold. The measurementFinished flag is shared by ExecAsync, ExecutePeelTest and its
 * finally block, so the measurement is finished exactly once per run, either before or after the
 * return-to-start move. ReadXml resets the sub-objects to defaults, restores values by element
 * name and ends by re-verifying the result definitions.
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
using System.Windows.Controls;
using System.Xml;
using System.Xml.Serialization;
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
    /// Implementation of IMethodPeel, uses MethodPeelView for the UI part.
    /// </summary>
    public sealed class MethodPeel : BaseMethod, IMethodPeel, IMethodWithPinchParameters, IMethodWithPeakFinder, IMethodHasTestDistance, IMethodHasTestSpeed, IMethodExport, IMethodExportPinch, IEquatable<MethodPeel>
    {
        /// <summary>
        /// Prefix for debug log messages
        /// </summary>
        private const string prefix = "Peel test ";

        /// <summary>
        /// Should the tester stop its actions rstop automatically when a peel test has removed the sample from
        /// the surface or mounting jasw
        /// </summary>
        public IEndOfTestDetection EndOfTestDetection = null;
        /// <summary>
        /// Set to false at the start of each ExecAsync and set to true by FinishMeasurement.
        /// FinishMeasurement is reached from ExecutePeelTest, from the success and catch paths of
        /// ExecAsync and from its finally block, and this flag turns every call after the first
        /// into a no-op.
        /// </summary>
        private bool measurementFinished = false;

        /// <summary>
        /// Result types that Verify strips from TestResultDefinitions. The touchdown properties
        /// below always return null for this method, so results based on them would have no data.
        /// </summary>
        private static readonly TestResultType[] notAllowedResultTypes =
        {
            TestResultType.TouchdownForce,
            TestResultType.TouchdownSpeed
        };
        #region dynamic
        public double MaxTestDistance { get; set; }

        /// <summary>
        /// Exposes MaxTestDistance through IMethodHasTestDistance, so both names always give the
        /// same value.
        /// </summary>
        public double TestDistance
        {
            get { return MaxTestDistance; }
        }

        /// <summary>
        /// This property and the five below return null on every call. This method never reports
        /// touchdown, shear height or clean-surface values through them, even though FindSurface is
        /// used for the preload.
        /// </summary>
        public double? TouchdownForce
        {
            get { return null; }
        }

        public double? TouchdownSpeed
        {
            get { return null; }
        }

        public double? TouchdownDistance
        {
            get { return null; }
        }

        public double? ShearHeightDistance
        {
            get { return null; }
        }

        public double? CleanSurfaceSpeed
        {
            get { return null; }
        }

        public double? CleanSurfaceDistance
        {
            get { return null; }
        }

        /// <summary>
        /// A value is returned only when EnableEndOfTestDetection is true and the detection object
        /// is an EndOfTestDetectionFallback. A disabled flag, a null object or any other detection
        /// type gives null.
        /// </summary>
        public double? FallbackForce
        {
            get
            {
                if (this.EnableEndOfTestDetection && this.EndOfTestDetection != null)
                {
                    EndOfTestDetectionFallback fall = this.EndOfTestDetection as EndOfTestDetectionFallback;
                    if (fall != null)
                        return fall.ForceDifference;
                }
                return null;
            }
        }

        #endregion

        /// <summary>
        /// The same speed is used on all three axes of the peel move and as the landing speed of
        /// the preload.
        /// </summary>
        public double TestSpeed { get; set; }

        /// <summary>
        /// Zero skips the preload step entirely. Any other value makes ExecutePeelTest call
        /// FindSurface with this value as landing force before peeling.
        /// </summary>
        public double StartForce { get; set; }

        /// <summary>
        /// Selects the lateral axis of the peel (X when UseXAxis is set, otherwise Y) and whether
        /// the distance is added or subtracted on it.
        /// </summary>
        public TestXYDirection TestXYDirection { get; set; }

        public bool EnableTweezer { get; set; }

        /// <summary>
        /// Replaced as a whole by the constructor, by ReadXml and by the sample factory. The test
        /// and export code also handle a null value.
        /// </summary>
        public PinchParameters PinchParameters { get; private set; }

        public GraphPeakFinder PeakFinder { get; set; }

        public bool EnableEndOfTestDetection { get; set; }

        public ExpanderOptions ExpanderOptions { get { return ExpanderOptions.AllExpanderOptions; } }

        /// <summary>
        /// Uses the same defaults as ReadXml and GetSampleMethod: hold time 0 and force 1.0. The
        /// test result definitions are then pruned straight away.
        /// </summary>
        public MethodPeel()
        {
            PinchParameters = new PinchParameters() { HoldTime = 0, Force = 1.0 };
            this.PeakFinder = new GraphPeakFinder();
            TestXYDirection = new TestXYDirection();
            this.VerifyTestResultDefinitions();

        }

        /// <summary>
        /// Peak measurement is forced on every time, because this is also run at the end of
        /// ReadXml. It can therefore not stay disabled through a stored method.
        /// </summary>
        public override void VerifyTestResultDefinitions()
        {
            this.EnablePeakMeasurement = true;
            this.Verify(notAllowedResultTypes);
        }

        /// <summary>
        /// Nothing happens when the list is empty. Otherwise every type at or above ValueTestResult
        /// is removed, as is every type in the given list; a TouchdownForce definition, for
        /// example, is dropped. The peak finder then gets the reduced list.
        /// </summary>
        public override void Verify(IEnumerable<TestResultType> notAllowedResultTypes)
        {
            if (this.TestResultDefinitions.Count > 0)
            {
                // Remove all which are not released or not defined TestResultTypes
                this.TestResultDefinitions.RemoveAll(t => t.TestResultType >= TestResultType.ValueTestResult || notAllowedResultTypes.Contains(t.TestResultType));

                if (this.PeakFinder != null)
                {
                    this.PeakFinder.VerifyTestResultsforPeakFinder(this.TestResultDefinitions);
                }
            }
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// The whole-object error only covers TestSpeed. It gives the same text as the indexer does
        /// for "TestSpeed".
        /// </summary>
        public override string Error
        {
            get { return validateTestSpeed(TestSpeed); }
        }

        /// <summary>
        /// Only "TestSpeed" is validated. Every other property name returns null, which
        /// IDataErrorInfo treats as no error.
        /// </summary>
        public override string this[string propertyName]
        {
            get
            {
                switch (propertyName)
                {
                    case "TestSpeed":
                        return validateTestSpeed(TestSpeed);
                    default:
                        return null;
                }
            }
        }

        #endregion

        public override string HelpText
        {
            get { return Resources.Helptext_method; }
        }

        private string _resourceDir;
        /// <summary>
        /// The pack-notation directory is worked out from the runtime type on first access and then
        /// reused from _resourceDir.
        /// </summary>
        public override string resourceDir
        {
            get
            {
                if (_resourceDir == null)
                    _resourceDir = Utils.TypeToResourceDirectoryInPackNotation(this.GetType());
                return _resourceDir;
            }
        }

        public override string pictogramLocation { get { return "resources/peel.png"; } }
        public override string pictogramForLightBackgroundLocation { get { return "resources/peel_combo.png"; } }

        public override Type MethodType { get { return typeof(IMethodPeel); } }

        #region IMethod Interface

        /// <summary>
        /// Explicit interface implementation for pinch export. It is null when PinchParameters is
        /// null, rather than throwing.
        /// </summary>
        double? IMethodExportPinch.PinchForce => PinchParameters?.Force;

        /// <summary>
        /// Execute measurement as described in parameters.
        /// </summary>
        /// <param name="recordFullGraph">If true, full graph is recorded. If false - only measurement export.</param>
        public override Task<Tuple<bool, IMeasurement>> ExecAsync(ITester tester, IMeasurementUnit measurementUnit, bool recordFullGraph = false)
        {
            // Resets the finish guard, so that an instance used for several runs finishes each new
            // measurement.
            this.measurementFinished = false;
            Utils45.LogFunctionCall(this, "ExecAsync");
            int milestone = 1;
            tester.ReportProgressMethod(String.Format(prefix + "step {0}, retrieve current position", milestone));

            // Read before anything moves. It is the target of the return move in the finally
            // block, and the base of the peel move when no preload is applied.
            Position startPosition = tester.GetPosition(true, true);
            Trace.WriteLine(string.Format("startPos = {0}", startPosition));
            // The return move enables only the peel's lateral axis and Z, and never P. The other
            // lateral axis is not moved back, matching the fact that the peel does not move it.
            PositionWithEnabledAxes startPosWithEnabledAxes = new PositionWithEnabledAxes(startPosition) { MoveX = TestXYDirection.UseXAxis, MoveY = !TestXYDirection.UseXAxis, MoveZ = true, MoveP = false };

            // Lateral axis first, then Z. The same list is later given to PrepareStages through
            // measurement.Axes.
            List<LinearAxis> axes = new List<LinearAxis> { TestXYDirection.UseXAxis ? LinearAxis.X : LinearAxis.Y, LinearAxis.Z };
            var measurement = new MeasurementForce(tester, this, axes, DateTimeOffset.Now);

            // All work runs synchronously inside this call, so the Task is already completed when
            // returned. The bool in the tuple is false on every path, and only Item2 varies.
            try
            {
                ExecutePeelTest(tester, measurementUnit, measurement, startPosition, startPosWithEnabledAxes, recordFullGraph);

                // When the return move belongs in the graph, finishing is left to the finally
                // block, so that the return samples are recorded. ExecutePeelTest has already made
                // the same call, so with the flag this one only matters if that step was skipped.
                if (!IncludeReturnToStartPositionInGraph())
                {
                    FinishMeasurement(measurement, tester);
                }

                return Task.FromResult(new Tuple<bool, IMeasurement>(false, measurement));
            }
            catch (Exception ex)
            {
                // The exception is logged and stored on the measurement, so a stored measurement
                // carries the cause of its failure.
                Utils.HandleException(ex, false);
                if (measurement != null)
                    measurement.Ex = ex;

                // A user abort is recognised by the UserAbort marker in the message. The
                // measurement is finished but dropped: Item2 is null.
                var aborted = ex as AbortedException;
                if (aborted != null && aborted.Message.Contains(AbortedException.UserAbort))
                {
                    if (!IncludeReturnToStartPositionInGraph())
                    {
                        FinishMeasurement(measurement, tester);
                    }
                    this.TestMessage = "Measurement aborted by user. Abort button clicked in the status bar or Test button pressed during a test. Measurement is not stored.";
                    return Task.FromResult(new Tuple<bool, IMeasurement>(false, null));
                }

                // If the measurement has no test-started event, the failure came before the real
                // test and nothing is stored. Otherwise the measurement is returned with Ex set,
                // and the message says it will be disabled.
                if (!CheckMeasurementForTestStartedEvent(measurement))
                {
                    if (!IncludeReturnToStartPositionInGraph())
                    {
                        FinishMeasurement(measurement, tester);
                    }
                    this.TestMessage = $"Exception of type '{ex.GetType().Name}' occured. Actual test not yet started before exception. Measurement is not stored.";
                    return Task.FromResult(new Tuple<bool, IMeasurement>(false, null));
                }
                if (!IncludeReturnToStartPositionInGraph())
                {
                    FinishMeasurement(measurement, tester);
                }
                this.TestMessage = $"Exception of type '{ex.GetType().Name}' occured. Actual test was already started before exception. Measurement is stored but will be disabled.";
                return Task.FromResult(new Tuple<bool, IMeasurement>(false, measurement));
            }
            finally
            {
                // Runs after success, after every catch branch and after a user abort. Any
                // exception here is logged and swallowed, so it never replaces the tuple already
                // returned.
                try
                {
                    // Cleared before the return move, so an abort that ended the test does not
                    // stay set for later tester calls.
                    tester.AbortInProgress = false;
                    if (EnableReturnToStartPosition && ReturnToStartPositionParameters != null)
                    {
                        // The step number 12 is fixed text here. It does not follow the milestone
                        // counter of ExecutePeelTest.
                        tester.ReportProgressMethod(prefix + String.Format("step {0}, stepping back to start position", 12));

                        // One MovementSpeed is used on every axis. For the sample method that is
                        // 0.001 m/s, i.e. 1 mm/s.
                        Velocity backToStartPositionVelocity = new Velocity
                        {
                            x = ReturnToStartPositionParameters.MovementSpeed,
                            y = ReturnToStartPositionParameters.MovementSpeed,
                            z = ReturnToStartPositionParameters.MovementSpeed
                        };

                        tester.GotoPositionMultipleAxesSimultanously(startPosWithEnabledAxes, backToStartPositionVelocity);
                        // Finishing after the move makes the return path part of the recorded
                        // data. The flag prevents a second finish if an earlier path already
                        // finished.
                        if (IncludeReturnToStartPositionInGraph())
                        {
                            FinishMeasurement(measurement, tester);
                        }
                    }
                }

                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }

        /// <summary>
        /// Has its own milestone counter starting at 1. Its progress steps are therefore numbered
        /// from 2, independently of the counter in ExecAsync.
        /// </summary>
        private void ExecutePeelTest(ITester tester, IMeasurementUnit measurementUnit, MeasurementForce measurement, Position startPosition, PositionWithEnabledAxes startPosWithEnabledAxes, bool recordFullGraph)
        {
            int milestone = 1;

            // perform null of force sensor to eliminate
            if (this.PerformNullingBeforeTest)
            {
                NullSensor(tester, measurement, ++milestone, prefix, "null force sensor", false);
            }
            else { tester.ReportProgressMethod(prefix + String.Format("step {0}, null force sensor skipped", ++milestone)); }

            // With a full graph, sampling starts here, so nulling-related stage preparation and
            // preload are all recorded. Without it, sampling starts later, just before the
            // preload.
            if (recordFullGraph)
            {
                StartSampling(tester, ref milestone, prefix);
            }

            // A pending abort is turned into an AbortedException at this point. The same check is
            // repeated after stage preparation and after the preload, between the longer phases.
            if (tester.AbortInProgress)
                throw new AbortedException("Aborted while peeling", SharedClassesApplicationErrors.Aborted);

            Utils.ReportProgress(prefix + String.Format("step {0}, Increase the tool protection limits appropriately", ++milestone));
            tester.SetToolProtectionLimits(true, true, "actual test starts");

            Utils.ReportProgress(prefix + string.Format("step {0}, increasing power to the stages", ++milestone));
            const bool disableGantryXYBacklashCompensation = false;
            // Without an active sensor assembly, stage preparation uses 100 gram-force converted
            // to SI units. With one, it uses the sensor's own MaxValue.
            double defaultMaxForce = SiUnitsBase.FromGramForce(100);
            var maxForce = defaultMaxForce;
            var ss = measurementUnit.ActiveSensorAssembly;
            if (ss != null)
                maxForce = ss.MaxValue;

            tester.PrepareStages(maxForce, measurement.Axes, disableGantryXYBacklashCompensation);

            ITweezer tweezer = null;
            // The tweezer is closed only when enabled, the active tool implements IHasTweezer and
            // the tester returns a tweezer. If any of these fails, the step is skipped silently
            // and the tweezer is not opened at the end.
            if (this.EnableTweezer)
            {
                var haveTweezer = ss?.Tool as IHasTweezer;
                if (haveTweezer != null)
                    tweezer = tester.GetTweezer(haveTweezer);

                if (tweezer != null)
                {
                    tester.ReportProgressMethod(prefix + string.Format("step {0}, closing tweezer", ++milestone));
                    // With PinchParameters, closing uses their force and distance. A nonzero
                    // HoldTime then blocks the thread with Thread.Sleep; unlike the later hold,
                    // this pause does not poll AbortInProgress. Without PinchParameters, the
                    // parameterless overloads are used for closing and opening.
                    if (this.PinchParameters != null)
                    {
                        tweezer.CloseTweezer(PinchParameters.CloseMaximally, PinchParameters.Force, PinchParameters.ClosingDistance);
                        if (this.PinchParameters.HoldTime != 0D)
                        {
                            tester.ReportProgressMethod(prefix + string.Format(CultureInfo.InvariantCulture, "Holding tweezer for {0:F2} [s]", this.PinchParameters.HoldTime));
                            Thread.Sleep(TimeSpan.FromSeconds(this.PinchParameters.HoldTime));
                        }
                    }
                    else
                        tweezer.CloseTweezer(); // for old customers using EnableTweezer without using this.PinchParameters
                }
            }

            if (tester.AbortInProgress)
                throw new AbortedException("Aborted while peeling", SharedClassesApplicationErrors.Aborted);

            Utils.ReportProgress(prefix + string.Format("step {0}, disable null tracking", ++milestone));

            // StartTime is reset so the time base starts where sampling begins rather than at
            // construction in ExecAsync. The StartSampling event is added in both modes.
            if (!recordFullGraph)
            {
                measurement.StartTime = DateTimeOffset.Now;
                StartSampling(tester, ref milestone, prefix);
            }
            AddMeasurementEvent(measurement, MeasurementEventType.StartSampling, tester.GetCurrentIndex(), true);

            try
            {
                // Only BogusTemperatureMeasurementException is expected here. It is logged, the
                // temperature is left unset and the test continues; any other exception
                // propagates.
                measurement.SensorTemperature = tester.GetTemperatureOfForceSensor();
            }
            catch (BogusTemperatureMeasurementException ex)
            {
                Utils.HandleExpectedException(ex, false, false);
            }

            measurement.StartPosition = startPosition;

            // Base of the peel move: the captured start position, or, after a preload, the
            // position where the start force was reached.
            Position currentPositionUsedForStartForce = startPosition;
            if (this.StartForce != 0D)
            {
                Utils.ReportProgress(prefix + String.Format("step {0}, build-up the start (preload) force", ++milestone));
                // FindSurface searches for at most MaxTestDistance in the negative direction. With
                // 0.010 m, the limit is -0.010. Landing happens at TestSpeed with StartForce as
                // landing force, and the call cannot be cancelled through the token.
                var touchdownParameters = new TouchdownParameters { LandingForce = this.StartForce, LandingSpeed = this.TestSpeed, MaxDistanceFindSurface = -this.MaxTestDistance };
                tester.FindSurface(touchdownParameters, CancellationToken.None);
                currentPositionUsedForStartForce = tester.GetPosition(true, true);
            }

            if (tester.AbortInProgress)
                throw new AbortedException("Aborted while peeling", SharedClassesApplicationErrors.Aborted);

            EndOfTestDetectionFallback fallbackDetection = EndOfTestDetection as EndOfTestDetectionFallback;

            // Fallback detection is armed only for an EndOfTestDetectionFallback with the feature
            // enabled. The tester receives its ForceDifference as the trigger.
            if (this.EnableEndOfTestDetection && fallbackDetection != null)
            {
                tester.ReportProgressMethod(prefix + string.Format("step {0}, enable fallback", ++milestone));
                tester.EnableFallback(fallbackDetection.ForceDifference, false);
            }

            tester.ReportProgressMethod(prefix + String.Format("step {0}, start peeling", ++milestone));
            try
            {
                var destination = new PositionWithEnabledAxes
                {
                    MoveX = TestXYDirection.UseXAxis,
                    MoveY = !TestXYDirection.UseXAxis,
                    MoveZ = true,
                    MoveP = false
                };

                // The lateral axis moves by plus or minus MaxTestDistance, while Z decreases by
                // the same amount. Example: base (0.020, 0.005, 0.030), X axis, positive
                // direction, distance 0.010 gives (0.030, 0.005, 0.020). Y keeps its value and is
                // disabled.
                destination.x = TestXYDirection.UseXAxis ? currentPositionUsedForStartForce.x + (TestXYDirection.UsePositiveDirection ? MaxTestDistance : -MaxTestDistance) : currentPositionUsedForStartForce.x;
                destination.y = TestXYDirection.UseXAxis ? currentPositionUsedForStartForce.y : currentPositionUsedForStartForce.y + (TestXYDirection.UsePositiveDirection ? MaxTestDistance : -MaxTestDistance);
                destination.z = currentPositionUsedForStartForce.z - MaxTestDistance;

                var velocity = new Velocity { x = this.TestSpeed, y = this.TestSpeed, z = this.TestSpeed };
                // Cleared before the move, so the check after the move only reflects a fallback
                // raised during this peel.
                tester.FallbackDetected = false;
                tester.GotoPositionMultipleAxesSimultanously(destination, currentPositionUsedForStartForce, velocity);

                // HoldTime is the base-class hold after reaching the destination. It is bracketed
                // by StartHoldingTime and StopHoldingTime events at the sample indices current at
                // those moments. The wait is given AbortInProgress as its stop condition.
                if (HoldTime > 0)
                {
                    uint idx = tester.GetCurrentIndex();
                    measurement.AddMeasurementEvent(new MeasurementEvent
                    {
                        SampleIndex = idx,
                        Time = DateTime.Now,
                        MeasurementEventType = MeasurementEventType.StartHoldingTime
                    });
                    tester.ReportProgressMethod(prefix + string.Format(CultureInfo.InvariantCulture, "step {0}, holding for {1} [s]", ++milestone, this.HoldTime));
                    Utils.Wait("Holding", TimeSpan.FromSeconds(this.HoldTime), () => tester.AbortInProgress);
                    idx = tester.GetCurrentIndex();
                    measurement.AddMeasurementEvent(new MeasurementEvent
                    {
                        SampleIndex = idx,
                        Time = DateTime.Now,
                        MeasurementEventType = MeasurementEventType.StopHoldingTime
                    });
                }
            }
            finally
            {
                // Runs even when the move or hold throws. Fallback is always disarmed, and the
                // measurement always gets a StopSampling marker.
                tester.DisableFallback();
                AddMeasurementEvent(measurement, MeasurementEventType.StopSampling, tester.GetCurrentIndex(), true);
            }

            // The event uses the tester's SampleIndexFallback, not the current index, so it marks
            // the sample where the force drop was detected.
            if (this.EnableEndOfTestDetection && fallbackDetection != null)
            {
                Trace.WriteLine(string.Format("Fallback detected = {0}", tester.FallbackDetected));
                if (tester.FallbackDetected)
                {
                    measurement.AddMeasurementEvent(new MeasurementEvent
                    {
                        SampleIndex = tester.SampleIndexFallback,
                        Time = DateTime.Now,
                        MeasurementEventType = MeasurementEventType.FallbackDetected
                    });
                    // The clean-surface move repeats the peel geometry from the current position,
                    // using the clean-surface distance and speed. It is skipped when cleaning is
                    // disabled or its parameters are null.
                    if (fallbackDetection.EnableCleanSurface)
                    {
                        var cleanSurfaceParameters = fallbackDetection.CleanSurfaceParameters;
                        if (cleanSurfaceParameters != null)
                        {
                            var curPosition = tester.GetPosition(true, true);
                            PositionWithEnabledAxes cleanDestination = new PositionWithEnabledAxes()
                            {
                                MoveX = TestXYDirection.UseXAxis,
                                MoveY = !TestXYDirection.UseXAxis,
                                MoveZ = true,
                                MoveP = false
                            };

                            cleanDestination.x = TestXYDirection.UseXAxis ? curPosition.x + (TestXYDirection.UsePositiveDirection ? cleanSurfaceParameters.MovementDistance : -cleanSurfaceParameters.MovementDistance) : curPosition.x;
                            cleanDestination.y = TestXYDirection.UseXAxis ? curPosition.y : curPosition.y + (TestXYDirection.UsePositiveDirection ? cleanSurfaceParameters.MovementDistance : -cleanSurfaceParameters.MovementDistance);
                            cleanDestination.z = curPosition.z - cleanSurfaceParameters.MovementDistance;

                            tester.ReportProgressMethod(String.Format("Peel test step {0}, clean the test area", ++milestone));
                            tester.GotoPositionMultipleAxesSimultanously(cleanDestination, curPosition, new Velocity { x = cleanSurfaceParameters.MovementSpeed, y = cleanSurfaceParameters.MovementSpeed, z = cleanSurfaceParameters.MovementSpeed });
                        }
                    }
                }
            }

            // Finishes before the tweezer is opened, unless the return move must be included. In
            // that case ExecAsync finishes after the return.
            if (!IncludeReturnToStartPositionInGraph())
            {
                FinishMeasurement(measurement, tester);
            }

            // Opens only a tweezer that was obtained and closed above. Opening distances come from
            // PinchParameters when they are present.
            if (tweezer != null)
            {
                tester.ReportProgressMethod(prefix + string.Format("step {0}, opening tweezer", ++milestone));
                if (this.PinchParameters != null)
                    tweezer.OpenTweezer(PinchParameters.OpenMaximally, PinchParameters.OpeningDistance);
                else
                    tweezer.OpenTweezer(); // for old customers using EnableTweezer without using this.PinchParameters
            }
        }

        /// <summary>
        /// Calls measurement.FinishMeasurement at most once per run. Later calls see the flag and
        /// return without action.
        /// </summary>
        private void FinishMeasurement(MeasurementForce measurement, ITester tester)
        {
            if (!measurementFinished)
            {
                measurement.FinishMeasurement(tester);
                measurementFinished = true;
            }
        }

        #endregion

        /// <summary>
        /// The editing UI is bound to this instance and the supplied rights and tester support.
        /// </summary>
        public override UIElement GetUserControlMethod
        (
            IUserRightsEvaluator userRightsEvaluator,
            ITesterSupportForEditingMethods testerSupportForEditingMethods
        )
        {
            return new MethodPeelView(this, userRightsEvaluator, testerSupportForEditingMethods);
        }

        /// <summary>
        /// Returns null; no autograding control is offered for this method.
        /// </summary>
        public override UIElement GetUserControlAutograding
        (
            ISPCResultcodeGroup resultcodeGroup,
            ISPCDataProviderInterface dataProviderInterface
        )
        {
            return null;
        }

        /// <summary>
        /// Both defaults scale with the sensor range. With forceRange 10 N, LimitForce becomes 5 N
        /// and the fallback sample is built with 1 N.
        /// </summary>
        public override void InitializeForceRangeDependenciesToDefault(double forceRange)
        {
            LimitForce = 0.5 * forceRange;

            EndOfTestDetection = EndOfTestDetectionFallback.GetEndOfTestDetectionSample(0.1 * forceRange);
        }

        /// <summary>
        /// All values are in SI units: 0.010 m test distance, 0.001 m/s test speed and return
        /// speed, no preload. The return move is kept out of the graph, and the method is marked
        /// destructive.
        /// </summary>
        private static MethodPeel GetSampleMethod(string name, double nominalForce)
        {
            return new MethodPeel
            {
                Name = name,
                LimitForce = nominalForce,
                StartForce = 0,
                Destructive = true,
                EnableReturnToStartPosition = true,
                ReturnToStartPositionParameters = new ReturnToStartPositionParameters
                {
                    IncludeInGraph = false,
                    MovementSpeed = 0.001 //0.001m/s
                },
                TestXYDirection = new TestXYDirection(),
                EnableTweezer = false,
                PinchParameters = new PinchParameters() { HoldTime = 0, Force = 1.0 },
                MaxTestDistance = 0.010, //10mm
                TestSpeed = 0.001, //1mm/s
                HoldTime = 0,
                EndOfTestDetection = EndOfTestDetectionFallback.GetEndOfTestDetectionSample()
            };
        }

        /// <summary>
        /// The nominal force of 50 gram-force is converted to SI units before it is stored as
        /// LimitForce.
        /// </summary>
        public override IMethod GetSampleMethod()
        {
            return GetSampleMethod("Sample peel method", SiUnitsBase.FromGramForce(50.0));
        }


        /// <summary>
        /// Returns a list holding a single freshly built sample method.
        /// </summary>
        public override List<IMethod> GetSampleMethods()
        {
            List<IMethod> methods = new List<IMethod> { this.GetSampleMethod() };
            return methods;
        }

        /// <summary>
        /// Accepts any sensor implementing IPullSensor and rejects every other sensor.
        /// </summary>
        public override bool IsSensorSuitable(ISensor sensor)
        {
            return sensor is IPullSensor;
        }

        /// <summary>
        /// Judged only by the sign of MaxTestDistance; zero counts as positive.
        /// </summary>
        public override bool HasPositiveTestDirection()
        {
            return MaxTestDistance >= 0;
        }

        /// <summary>
        /// The three sub-objects are reset to defaults first, so missing elements keep defaults
        /// rather than earlier values. Scalar properties keep their previous values when absent.
        /// Reading ends at the closing Method element, which also triggers verification.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            this.PinchParameters = new PinchParameters() { HoldTime = 0, Force = 1.0 };
            TestXYDirection = new TestXYDirection();
            this.PeakFinder = new GraphPeakFinder();

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "MaxTestDistance":
                                MaxTestDistance = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);

                                break;

                            // Both element names set TestSpeed. WriteXml only writes TestSpeed.
                            case "TestVelocity":
                            case "TestSpeed":
                                TestSpeed = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);

                                break;

                            case "StartForce":
                                StartForce = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);

                                break;

                            // These flat elements change the current TestXYDirection. A
                            // TestXYDirection element read later replaces the whole object.
                            case "UseXAxis":
                                TestXYDirection.UseXAxis = bool.Parse(reader.ReadString());
                                break;

                            case "UsePositiveDirection":
                                TestXYDirection.UsePositiveDirection = bool.Parse(reader.ReadString());
                                break;

                            case "TestXYDirection":
                                TestXYDirection testXYDirection = new TestXYDirection();
                                testXYDirection.ReadXml(reader);
                                TestXYDirection = testXYDirection;
                                break;

                            case "EnableEndOfTestDetection":
                                EnableEndOfTestDetection = bool.Parse(reader.ReadString());
                                break;

                            case "EnableTweezer":
                                EnableTweezer = bool.Parse(reader.ReadString());
                                break;
                            // A GetTypeException here is logged, and the default set at the top of
                            // ReadXml stays in place. The PeakFinder and EndOfTestDetection cases
                            // work the same way.
                            case "PinchParameters":
                                try
                                {
                                    this.PinchParameters = LocalXmlUtils.Read<PinchParameters>(reader);
                                }
                                catch (GetTypeException ex)
                                {
                                    Utils.HandleException(ex, false);
                                }
                                break;

                            case "PeakFinder":
                                try
                                {
                                    PeakFinder = LocalXmlUtils.Read<GraphPeakFinder>(reader);
                                }
                                catch (GetTypeException ex)
                                {
                                    Utils.HandleException(ex, false);
                                }
                                break;

                            case "EndOfTestDetection":
                                try
                                {
                                    // Read through the interface type, so the concrete detection
                                    // class comes from the type information written by
                                    // XmlWriteWithTypeInfo.
                                    EndOfTestDetection = LocalXmlUtils.Read<IEndOfTestDetection>(reader);
                                }
                                catch (GetTypeException ex)
                                {
                                    Utils.HandleException(ex, false);
                                }
                                break;


                            // Elements not handled here, such as the shared method settings, go to
                            // the base reader.
                            default:
                                ReadXMLElement(reader.Name, reader);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "Method")
                        {
                            this.VerifyTestResultDefinitions();
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The base settings are written first. Doubles use the "R" format with the invariant
        /// culture, so Double.Parse in ReadXml gives back the same value. TestXYDirection is
        /// written only as a nested element, never as flat UseXAxis elements.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);

            writer.WriteElementString("MaxTestDistance", MaxTestDistance.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TestSpeed", TestSpeed.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("StartForce", StartForce.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("EnableEndOfTestDetection", EnableEndOfTestDetection.ToString(CultureInfo.InvariantCulture));
            if (this.EndOfTestDetection != null)
                writer.XmlWriteWithTypeInfo("EndOfTestDetection", this.EndOfTestDetection as IXmlSerializable);

            writer.WriteElementString("EnableTweezer", EnableTweezer.ToString(CultureInfo.InvariantCulture));
            if (PinchParameters != null)
                writer.XmlWriteWithTypeInfo("PinchParameters", PinchParameters);

            if (TestXYDirection != null)
            {
                writer.WriteStartElement("TestXYDirection");
                TestXYDirection.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (this.PeakFinder != null)
            {
                writer.XmlWriteWithTypeInfo("PeakFinder", this.PeakFinder as IXmlSerializable);
            }
        }

        #region Equals & GetHashCode

        /// <summary>
        /// The base fields are compared first, then each setting. Doubles are compared for exact
        /// equality, and PeakFinder takes no part in the comparison or in the hash code.
        /// </summary>
        public bool Equals(MethodPeel other)
        {
            if (!base.Equals(other))
                return false;

            if (MaxTestDistance != other.MaxTestDistance)
                return false;

            if (TestSpeed != other.TestSpeed)
                return false;

            if (StartForce != other.StartForce)
                return false;

            if (EnableEndOfTestDetection != other.EnableEndOfTestDetection)
                return false;

            if (!Utils.Equals(EndOfTestDetection, other.EndOfTestDetection))
                return false;

            if (TestXYDirection == null && other.TestXYDirection != null)
                return false;

            if (!TestXYDirection.Equals(other.TestXYDirection))
                return false;

            if (EnableTweezer != other.EnableTweezer)
                return false;
            if (!Utils.Equals(PinchParameters, other.PinchParameters))
                return false;

            return true;
        }

        /// <summary>
        /// The type test runs before the cast, so a null or a different type gives false.
        /// </summary>
        public override bool Equals(object other)
        {
            return other is MethodPeel && Equals(other as MethodPeel);
        }

        /// <summary>
        /// Hash codes are combined with XOR. Sub-objects that are null are left out instead of
        /// contributing a value.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = base.GetHashCode() ^ MaxTestDistance.GetHashCode() ^ TestSpeed.GetHashCode() ^ StartForce.GetHashCode() ^ EnableTweezer.GetHashCode() ^ EnableEndOfTestDetection.GetHashCode();
            if (this.EndOfTestDetection != null)
                hash = hash ^ this.EndOfTestDetection.GetHashCode();
            if (this.PinchParameters != null)
                hash = hash ^ this.PinchParameters.GetHashCode();
            if (TestXYDirection != null)
                hash = hash ^ TestXYDirection.GetHashCode();
            return hash;
        }

        #endregion

        /// <summary>
        /// Builds a multi-line summary for display. Lengths are converted to the user's preferred
        /// unit, and a non-breaking space follows each colon.
        /// </summary>
        public override string ToString()
        {
            FormatterLengthToUserPreference formatterLengthToUserPreference = new FormatterLengthToUserPreference();
            FormatterForceToUserPreference formatterForceToUserPreference = new FormatterForceToUserPreference();
            StringBuilder sb = new StringBuilder();
            if (TestXYDirection != null)
            {
                sb.AppendLine(TestXYDirection.ToString());
            }
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Test speed :\u00A0{0} [{1}/{2}]", formatterLengthToUserPreference.Convert(TestSpeed, typeof(string), null, UnitLengthPreset.Culture),
            UnitLengthPreset.Unit, UnitTimePreset.Unit));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Test distance :\u00A0{0} {1}", formatterLengthToUserPreference.Convert(MaxTestDistance, typeof(string), null, UnitLengthPreset.Culture),
                UnitLengthPreset.UnitInBrackets));

            ToStringForReports(formatterLengthToUserPreference, formatterForceToUserPreference, false);
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Fallback :\u00A0{0}", EnableEndOfTestDetection.ToString()));
            if (EnableEndOfTestDetection && EndOfTestDetection != null)
                sb.AppendLine(EndOfTestDetection.ToString());
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Enable tweezer :\u00A0{0}", EnableTweezer.ToString()));
            if (EnableTweezer && this.PinchParameters != null)
            {
                this.PinchParameters.ToStringForReports(formatterForceToUserPreference);
            }
            if (this.PeakFinder != null)
            {
                sb.AppendLine(this.PeakFinder.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// The measurement is built for the method passed in, not for this instance, with the given
        /// axes and start time.
        /// </summary>
        public override IMeasurement GetEmptyMethodMeasurement(ITester tester, IMethod method, List<LinearAxis> axes, DateTimeOffset startdatetime)
        {
            return new MeasurementForce(tester, method, axes, startdatetime);
        }
    }
}
