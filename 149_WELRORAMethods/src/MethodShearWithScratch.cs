/*
 * Defines a scratch test built on the shear test, where the tool travels the test distance while
 * the z axis moves at its own speed, `TestSpeedZAxis`. `ExecAsync` checks the force settings,
 * reads the current position, picks the move axes from the tool angle and creates a force
 * measurement. It then runs `ExecVariableAngle`, which does the preparations, then optional
 * touchdown, shear height and nulling, then stage setup, and finally `DoActualTest`. The
 * `stepIndex` counter is reset in `ExecVariableAngle` and increased by all three methods for
 * progress messages. A nested finally moves the tool up and back to the start position, and always
 * unclamps it; XML, equality, hash and text support add `TestSpeedZAxis` to the base shear data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.Measurements;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Methods {
    /// <summary>
    /// scratch test with variable z-axis speed.
    /// </summary>
    public class MethodShearWithScratch : MethodShear, IMethodShearWithScratch, IEquatable<MethodShearWithScratch> {
        /// <summary>
        /// Prefix for the trace and progress messages, and passed to the base helpers;
        /// `DoActualTest` uses its own literal prefix instead.
        /// </summary>
        private const string Prefix = "Scratch test ";

        /// <summary>
        /// z-axis speed [m/s]
        /// </summary>
        public double TestSpeedZAxis {
            get { return _testSpeedZAxis; }
            set {
                // Exact double comparison, so change notification fires only when the stored value
                // really changes.
                if (_testSpeedZAxis != value) {
                    _testSpeedZAxis = value;
                    OnPropertyChanged(nameof(TestSpeedZAxis));
                }
            }
        }

        /// <summary>
        /// Reports the interface type rather than the concrete class.
        /// </summary>
        public override Type MethodType {
            get { return typeof(IMethodShearWithScratch); }
        }

        private string _resourceDir;
        public override string resourceDir {
            // Computed once from the runtime type and cached, so a derived class gets its own
            // resource directory.
            get { return _resourceDir ?? (_resourceDir = Utils.TypeToResourceDirectoryInPackNotation(GetType())); }
        }

        public override string HelpText {
            get { return Resources.Helptext_method; }
        }

        public override string pictogramLocation {
            get { return "resources/scratch.png"; }
        }

        public override string pictogramForLightBackgroundLocation {
            get { return "resources/scratch_combo.png"; }
        }

        /// <summary>
        /// Default is 0.010 mm/s, converted to SI by `mmPerSec`; it matches the z speed of the
        /// sample method below.
        /// </summary>
        private double _testSpeedZAxis = 0.010.mmPerSec();

        public MethodShearWithScratch() {
        }

        /// <summary>
        /// create a default list of axis depending on the tool rotation angle to use for the measurement
        /// </summary>
        /// <param name="rotationAngle"></param>
        /// <returns></returns>
        private List<LinearAxis> GetAxisForScratchTest(double rotationAngle) {
            // Exact comparison: only an angle of exactly 0 drops the X axis, so 0.0001 or a
            // negative angle gives all three axes.
            if (rotationAngle == 0) {
                return new List<LinearAxis> { LinearAxis.LY, LinearAxis.LZ };
            }

            return new List<LinearAxis> { LinearAxis.LX, LinearAxis.LY, LinearAxis.LZ };
        }

        /// <summary>
        /// Perform a scratch test with a variable angle
        /// </summary>
        /// <param name="tester"></param>
        /// <param name="measurementUnit"></param>
        /// <param name="measurement"></param>
        /// <param name="startPosWithEnabledAxes"></param>
        /// <param name="startPosition"></param>
        /// <param name="recordFullGraph"></param>
        /// <returns></returns>
        private bool ExecVariableAngle(ITester tester, IMeasurementUnit measurementUnit, MeasurementForce measurement, PositionWithEnabledAxes startPosWithEnabledAxes, Position startPosition, bool recordFullGraph = false) {
            Utils45.LogFunctionCall(this, nameof(ExecVariableAngle));
            // The user tool rotation starts as the start position's p value and may be replaced by
            // the preparations and by the shear height step.
            var toolRotationUser = startPosWithEnabledAxes.p;

            // Passed in as 0 and overwritten through the out parameter of
            // `PerformTestPreparations`.
            double testSpeedMetCompensationForShearDepth = 0.0;

            // Reset here so the step numbers of each run start at 1, and then continue in
            // `DoActualTest` and in the unclamp message of `ExecAsync`.
            stepIndex = 0;
            // Stays null unless the touchdown branch runs, which makes the measurement start fall
            // back to the position read in `ExecAsync`.
            Position currentPerformedTestPosition = null;

            var moveAxis = GetAxisForScratchTest(startPosWithEnabledAxes.p);

            PerformTestPreparations(tester, measurementUnit, measurement, toolRotationUser, testSpeedMetCompensationForShearDepth,
                                                   recordFullGraph, Prefix, out testSpeedMetCompensationForShearDepth, out toolRotationUser);

            // After each stage, a set abort flag is turned into an `AbortedException`, which the
            // catch block of `ExecAsync` handles.
            if (tester.AbortInProgress) {
                throw new AbortedException("Aborted while performing scratch test", SharedClassesApplicationErrors.AbortedWhilePerformingScratchTest);
            }

            // A missing sensor assembly stops the run before any touchdown or stage movement.
            var sensorAssembly = measurementUnit.ActiveSensorAssembly;
            if (sensorAssembly == null) {
                throw new AbortedException("Aborted while performing scratch test, sensor assembly is null",
                                           SharedClassesApplicationErrors.AbortedWhilePerformingScratchTest);
            }

            // Shear height and nulling are nested here, so they run only when touchdown is enabled
            // and its parameters are set.
            if (EnableTouchdown && TouchdownParameters != null) {
                PerformTouchdown(tester, measurement, Prefix, recordFullGraph);
                if (tester.AbortInProgress) {
                    throw new AbortedException("Aborted while performing scratch test", SharedClassesApplicationErrors.AbortedWhilePerformingScratchTest);
                }

                // do the shear height only if touchdown is performed
                // if not just use the current tool rotation
                toolRotationUser = PerformShearHeight(tester, measurementUnit, toolRotationUser, startPosWithEnabledAxes, Prefix);
                if (tester.AbortInProgress) {
                    throw new AbortedException("Aborted while performing scratch test", SharedClassesApplicationErrors.AbortedWhilePerformingScratchTest);
                }

                // The position after shear height becomes the recorded measurement start.
                currentPerformedTestPosition = tester.GetPosition(false, true);

                // do the nulling after shear height
                if (NullAfterShearHeight) {
                    PerformNullingAfterShearHeight(tester, sensorAssembly, measurement, Prefix, recordFullGraph, testSpeedMetCompensationForShearDepth);
                    if (tester.AbortInProgress) {
                        throw new AbortedException("Aborted while performing scratch test", SharedClassesApplicationErrors.AbortedWhilePerformingScratchTest);
                    }
                }
            }

            Trace.WriteLine(Prefix + $"step {++stepIndex}, increase the tool protection limits appropriately");
            // Raises the protection limits only after touchdown and shear height, just before the
            // stages are prepared and the scratch move starts.
            tester.SetToolProtectionLimits(true, true, "actual test starts");

            measurement.StartPosition = currentPerformedTestPosition ?? startPosition;

            PrepareStages(tester, sensorAssembly, moveAxis, Prefix);

            if (tester.AbortInProgress) {
                throw new AbortedException("Aborted while performing scratch test", SharedClassesApplicationErrors.AbortedWhilePerformingScratchTest);
            }

            // actual shear test
            DoActualTest(tester, sensorAssembly, toolRotationUser, measurement, recordFullGraph);
            // An abort during the actual test returns instead of throwing, so `ExecAsync` returns
            // the partly recorded measurement.
            if (tester.AbortInProgress) {
                return false;
            }

            // add fallback detected event
            if (tester.FallbackDetected) {
                // The event is placed at the sample index where the fallback occurred.
                AddMeasurementEvent(measurement, MeasurementEventType.FallbackDetected, tester.SampleIndexFallback);
                DoOptionalCleanTestArea(tester, toolRotationUser);
            }
            Trace.WriteLine(Prefix + $"step {++stepIndex}, finished the testing part");
            // Both return paths give false, so `ExecAsync` never sees a skipped measurement from
            // this method.
            return false;
        }

        /// <summary>
        /// Perform the acutal test. Tool rotation angle was adapted
        /// </summary>
        /// <param name="tester"></param>
        /// <param name="sensorAssembly"></param>
        /// <param name="toolRotationVariableAngle"></param>
        /// <param name="measurement"></param>
        /// <param name="recordFullGraph"></param>
        private void DoActualTest(ITester tester, ISensorAssembly sensorAssembly, double toolRotationVariableAngle, MeasurementForce measurement, bool recordFullGraph) {
            // Preparation for the actual test is done by the base class.
            PrepareDoActualTest(tester, sensorAssembly, measurement, "Scratch test based on shear test ", recordFullGraph);

            try {
                if (Destructive) {
                    // `1e6 * |TestDistance|` turns metres into micrometres, e.g. a distance of 0.1
                    // mm = 1e-4 m is shown as 100 µm.
                    tester.ReportProgressMethod("Scratch test based on shear test " + String.Format(CultureInfo.InvariantCulture, "step {0}, scratching {1} [µm], {2:F1} [°]",
                        ++stepIndex, 1e6 * Math.Abs(TestDistance), toolRotationVariableAngle)
                    );
                } else {
                    // Non-destructive runs also show the limit force, in N and converted to
                    // gram-force.
                    tester.ReportProgressMethod("Scratch test based on shear test " + string.Format(
                        CultureInfo.InvariantCulture, "step {0}, scratching {1} [µm], {2:F1} [°], LimitForce = {3:F4} [N] (= {4:F2} [gf]))",
                        ++stepIndex, 1e6 * Math.Abs(TestDistance), toolRotationVariableAngle,
                        LimitForce, LimitForce / SiUnitsBase.NewtonPerGramForce));
                }

                // Cleared before the move, so a fallback seen afterwards belongs to this scratch.
                tester.FallbackDetected = false;

                // A zero distance skips the move; the hold time still applies.
                if (TestDistance != 0) {
                    // In non-destructive mode, an end-of-test event already raised before moving
                    // means the sample is loaded beyond the hold force, so the test stops.
                    if (!Destructive && tester.EndOfTestEventRaised()) {
                        throw new MethodException("Force sensor reports exceeds hold force before start",
                                                  TesterApplicationErrors.NonDestructiveMethodSampleAlreadyElevatedWithForceBeforeStart);
                    }

                    // A positive z speed is negated for a negative test distance, so both axes
                    // share the direction's sign. For example, a distance of -0.1 mm with a z
                    // speed of 0.01 mm/s moves z at -0.01 mm/s; a negative z speed is passed
                    // unchanged.
                    if (TestDistance < 0 && TestSpeedZAxis > 0){
                        tester.MoveRelativePELVILIA(TestDistance, TestSpeed, -1 * TestSpeedZAxis, toolRotationVariableAngle);
                    }
                    else
                    {
                        tester.MoveRelativePELVILIA(TestDistance, TestSpeed, TestSpeedZAxis, toolRotationVariableAngle);
                    }

                }

                // Start and end events bracket the hold in the sample data; the wait ends early
                // when an abort is flagged.
                if (HoldTime > 0) {
                    Utils.ReportProgress("Scratch test based on shear test " + String.Format(CultureInfo.InvariantCulture, "step {0}, holding for {1} [s]", ++stepIndex, HoldTime));
                    AddMeasurementEvent(measurement, MeasurementEventType.StartOfHoldTime, tester.GetCurrentIndex());
                    Utils.Wait("Holding", TimeSpan.FromSeconds(HoldTime), () => tester.AbortInProgress);
                    AddMeasurementEvent(measurement, MeasurementEventType.EndOfHoldTime, tester.GetCurrentIndex());
                }
            }
            catch (ToolProtectionLimitExceededException ex) {
                // A tool protection limit hit during the scratch is rethrown as advice to pick a
                // stronger sensor, with the original exception kept as inner exception.
                throw new AdviceToSelectHigherForceSensorException("The force exceeded this sensor's (or tool's) limit. Consider using a stronger sensor or recalibration. While scratching", ex);
            }
            finally {
                // Runs on success and on failure, so the fallback and non-destructive modes never
                // stay enabled after the scratch.
                tester.DisableFallback();
                if (!Destructive) {
                    tester.DisableNonDestructive();
                }
            }

            AddMeasurementEvent(measurement, MeasurementEventType.EndOfShearTest, tester.GetCurrentIndex(), recordFullGraph);

            // When the return to the start position is part of the graph, finishing is left to
            // `ExecAsync` after that return.
            if (!IncludeReturnToStartPositionInGraph() && measurement != null) {
                FinishMeasurement(measurement, tester);
            }
        }

        /// <summary>
        /// Perform the scratch test
        /// </summary>
        /// <param name="tester"></param>
        /// <param name="measurementUnit"></param>
        /// <param name="recordFullGraph"></param>
        public override Task<Tuple<bool, IMeasurement>> ExecAsync(ITester tester, IMeasurementUnit measurementUnit, bool recordFullGraph) {
            // Clears the previous message and finished flag so that a reused method instance
            // starts clean.
            ClearTestMessage();

            measurementFinished = false;

            // A non-destructive test needs a non-zero limit force; this error is non-fatal and
            // shown in a message box.
            if (!Destructive && LimitForce == 0) {
                throw new MethodException("Please do not start a non-destructive test with a force of 0!", TesterApplicationErrors.NonDestructiveTestStartedWithZeroForce) {
                    ErrorSeverity = ErrorSeverity.NonFatal,
                    ShowInMessageBox = true
                };
            }

            if (TriggerOutputWhenForceExceeded) {
                tester.SetTriggerForce(TriggerForce);
            }

            if (StopTestingOnExternalTrigger) {
                tester.EnableStopTestingOnExternalTrigger();
            }

            if (!Destructive && LimitForce == 0) {
                throw new MethodException("Please do not start a non-destructive test with a force of 0!", TesterApplicationErrors.NonDestructiveTestStartedWithZeroForce) {
                    ErrorSeverity = ErrorSeverity.NonFatal,
                    ShowInMessageBox = true
                };
            }
            // This single read supplies the axis choice, the measurement's axes and the fallback
            // start position.
            var currentPos = tester.GetPosition(false, true); // default move set of axis
            var moveAxis = GetAxisForScratchTest(currentPos.p);
            var measurement = new MeasurementForce(tester, this, moveAxis, DateTimeOffset.Now); // we hardcode force measurements

            // The rotation axis is disabled, so moves to this start position leave the tool angle
            // as it is.
            var startPosWithEnabledAxes = new PositionWithEnabledAxes(currentPos) {
                MoveX = true,
                MoveY = true,
                MoveZ = true,
                MoveP = false,
            };
            Trace.WriteLine($"startPos = {currentPos}");
            var measurementSkipped = false;
            try {
                measurementSkipped = ExecVariableAngle(tester, measurementUnit, measurement, startPosWithEnabledAxes, currentPos, recordFullGraph);

                if (!IncludeReturnToStartPositionInGraph()) {
                    FinishMeasurement(measurement, tester);
                }

                // A skipped measurement is returned as null; otherwise the recorded measurement is
                // returned.
                return Task.FromResult(new Tuple<bool, IMeasurement>(measurementSkipped, measurementSkipped ? null : measurement));
            }
            catch (Exception ex) {
                // To localize the error, the von-Mises protection limit might be useful. Therefore, it is put
                // in the log before the faulty tool is removed on unclamping (see finally clause).
                Utils.HandleException(ex, false);
                // The exception is kept on the measurement before the outcome is decided below.
                measurement.Ex = ex;

                if (!IncludeReturnToStartPositionInGraph()) {
                    FinishMeasurement(measurement, tester);
                }

                // A user abort discards the measurement and returns null.
                if (ex is AbortedException && ex.Message.Contains(AbortedException.UserAbort)) {
                    FinishMeasurement(measurement, tester);
                    TestMessage = "Measurement aborted by user. Abort button clicked in the status bar or Test button pressed during a test. Measurement is not stored.";
                    return Task.FromResult(new Tuple<bool, IMeasurement>(false, null));
                }

                // Nothing worth storing: either the run was skipped, or the actual test had not
                // yet started.
                if (measurementSkipped || !CheckMeasurementForTestStartedEvent(measurement)) {
                    FinishMeasurement(measurement, tester);
                    TestMessage = $"Exception of type '{ex.GetType().Name}' occurred. {(measurementSkipped ? "Measurement skipped" : "Actual test not yet started before exception")}. Measurement is not stored.";
                    return Task.FromResult(new Tuple<bool, IMeasurement>(measurementSkipped, null));
                }

                // The test had already started, so the measurement is returned; the message says
                // it is stored but disabled.
                FinishMeasurement(measurement, tester);
                TestMessage = $"Exception of type '{ex.GetType().Name}' occurred. Actual test was already started before exception. Measurement is stored but will be disabled.";
                return Task.FromResult(new Tuple<bool, IMeasurement>(false, measurement));
            }
            finally {
                // The inner try logs errors from the move-up and return steps without replacing
                // the outcome, and its finally still unclamps the tool.
                try {
                    // move tool up after test if requested using z-axis independent of the tool rotation
                    if (MoveToolUpAfterTest) {
                        LogTiming("Move tool up after test", () => {
                            var endPos = tester.GetPosition(false, true);
                            // Z is reduced by the absolute lift distance and clamped at 0, e.g. z
                            // = 0.3 mm with a lift of 0.5 mm becomes 0.
                            endPos.z = Math.Max(0, endPos.z - Math.Abs(MoveToolUpAfterTestDistance));
                            var enabledMoveAxes = new PositionWithEnabledAxes(endPos) {
                                MoveX = false,
                                MoveY = false,
                                MoveZ = true,
                                MoveP = false,
                            };
                            // Only z is enabled, so x, y and the tool angle stay where the test
                            // ended.
                            tester.GotoPositionMaxSpeed(enabledMoveAxes);
                        });
                    }

                    // move back to start position after shear test independent of tool rotation
                    if (EnableReturnToStartPosition && ReturnToStartPositionParameters != null) {
                        LogTiming("Return to start position", () => {
                            // Non-destructive runs first move only z, with x, y and rotation
                            // disabled, to the start position's z before the full return.
                            if (!Destructive) {
                                // in a non destructive test move back the tool to the given start position from previous average bond tool position
                                // therefore we have to copy the enabled axes and disable the x-,y-axis
                                // if we won't do this the tool would be moved to a wrong position
                                tester.GotoPositionMaxSpeed(new PositionWithEnabledAxes(startPosWithEnabledAxes) {
                                    MoveX = false,
                                    MoveY = false,
                                    MoveP = false,
                                });
                            }

                            PerformReturnToStartPosition(tester, startPosWithEnabledAxes, measurement.StartPosition, measurement, startPosWithEnabledAxes.p, Prefix);
                        });
                        // Finishes here so that the return movement is included in the recorded
                        // graph.
                        if (IncludeReturnToStartPositionInGraph()) {
                            FinishMeasurement(measurement, tester);
                        }
                    }
                }
                catch (Exception ex) {
                    Utils.HandleException(ex, false);
                }

                finally {
                    tester.ReportProgressMethod(Prefix + $"step {++stepIndex}, unclamping the tool");
                    LogTiming("Unclamp the tool", () => {
                        tester.ClampTool(false);
                    });
                }
            }
        }

        public override UIElement GetUserControlMethod(IUserRightsEvaluator userRightsEvaluator, ITesterSupportForEditingMethods testerSupportForEditingMethods) {
            // The shear editor without its header is hosted inside the scratch control.
            var pelviliaUi = GetUserControlMethodNoHeader(userRightsEvaluator, testerSupportForEditingMethods);

            return new UserControlMethodShearWithScratch(this, pelviliaUi, userRightsEvaluator);
        }

        public override void InitializeForceRangeDependenciesToDefault(double forceRange) {
            // The limit force is set to half the range, and the touchdown force steps with the
            // range: 10 gf up to 100 gf, 50 gf above 100 gf up to 1000 gf, and 200 gf above 1000
            // gf. For example, 500 gf gives a limit of 250 gf and a touchdown force of 50 gf.
            LimitForce = 0.5 * forceRange;
            var touchdownForce = 10.gf();
            if (forceRange > 100.gf() && forceRange <= 1000.gf()) {
                touchdownForce = 50.gf();
            }
            else if (forceRange > 1000.gf()) {
                touchdownForce = 200.gf();
            }

            TouchdownParameters.LandingForce = touchdownForce;

            // adapt end of test detection force level
            EndOfTestDetection = EndOfTestDetectionFallback.GetEndOfTestDetectionSample(0.1 * forceRange);
        }

        public override void ReadXml(System.Xml.XmlReader reader) {
            // Reads until the closing `Method` element; `TestSpeedZAxis` is parsed with the
            // invariant culture, and every other element goes to the shear reader.
            while (reader.Read()) {
                switch (reader.NodeType) {
                case System.Xml.XmlNodeType.Element:
                    var elementName = reader.Name;
                    switch (elementName) {
                        case "TestSpeedZAxis":
                            TestSpeedZAxis = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                            break;
                        default:
                            ReadShearXMLElements(elementName, reader, false);
                            break;
                    }
                    break;

                case System.Xml.XmlNodeType.EndElement:
                    if (reader.Name == "Method") {
                        return;
                    }

                    break;
                }
            }
        }

        public override void WriteXml(System.Xml.XmlWriter writer) {
            base.WriteXml(writer);
            // The "R" format round-trips the double, so reading it back restores the exact value
            // that `Equals` compares.
            writer.WriteElementString("TestSpeedZAxis", TestSpeedZAxis.ToString("R", CultureInfo.InvariantCulture));
        }

        public bool Equals(MethodShearWithScratch other) {
            // Base equality plus exact double equality of the z speed.
            return base.Equals(other)
                && TestSpeedZAxis == other.TestSpeedZAxis;
        }

        /// <inheritdoc />
        public override bool Equals(object other) {
            // Any object that is not a `MethodShearWithScratch` is unequal.
            var otherX = other as MethodShearWithScratch;
            if (otherX == null) {
                return false;
            }
            return Equals(otherX);
        }

        /// <inheritdoc />
        public override int GetHashCode() {
            // XOR of the base hash with the z speed hash, matching the fields compared in
            // `Equals`.
            return base.GetHashCode()
                ^ TestSpeedZAxis.GetHashCode()
                ;
        }

        public override string ToString() {
            var converter = new FormatterLengthToUserPreference();
            var sb = new System.Text.StringBuilder();
            sb.Append(base.ToString());
            // The speed is converted to the user's length preset, and a non-breaking space keeps
            // label and value together.
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Test speed z-axis:\u00A0{0} [{1}/{2}]",
                converter.Convert(TestSpeedZAxis, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.Unit, UnitTimePreset.Unit));
            return sb.ToString();
        }

        public override List<IMethod> GetSampleMethods() {
            // Offers one sample, at a nominal force of 100 gf.
            return new List<IMethod> {
                GetSampleMethod("Scratch test", 100.gf())
            };
        }

        public override IMethod GetSampleMethod() {
            return GetSampleMethod("Sample scratch method", 100.gf());
        }

        /// <summary>
        /// Get a sample scratch test
        /// </summary>
        /// <returns></returns>
        public static MethodShearWithScratch GetSampleMethod(string name, double nominalForce) {
            // A destructive sample with touchdown and return to the start position included in the
            // graph, and with touchdown and end-of-test defaults derived from the nominal force.
            return new MethodShearWithScratch {
                Name = name,
                LimitForce = nominalForce,
                Destructive = true,
                EnableReturnToStartPosition = true,
                ReturnToStartPositionParameters = new ReturnToStartPositionParameters {
                    IncludeInGraph = true,
                    MovementSpeed = 0.5.mmPerSec()
                },
                ShearHeight = 0.1.mm(),
                TestSpeed = 0.5.mmPerSec(),
                TestDistance = 0.1.mm(),
                TestSpeedZAxis = 0.010.mmPerSec(),
                HoldTime = 0,
                ToolRotationEnabled = false,
                TestRotationDirection = 0,
                EnableTouchdown = true,
                TouchdownParameters = TouchdownParameters.GetDefault(nominalForce),
                EndOfTestDetection = EndOfTestDetectionFallback.GetEndOfTestDetectionSample(nominalForce)
            };
        }
    }
}
