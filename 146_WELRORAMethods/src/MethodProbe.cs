/*
 * Runs a probe test that finds a surface twice with a force-controlled touchdown, moving sideways
 * by TestDistance between the two, and reports the Z difference as ProbeDistance. ExecAsync reads
 * the start position, raises tool protection limits, prepares the Z stage and optionally nulls the
 * sensor. It then takes the first touchdown, moves laterally, takes the second touchdown and
 * records one ProbeDistance result in a MeasurementForce. The first touchdown is kept in
 * FirstTouchdown across runs when RememberTouchdown is set, and ResetParameters clears it. ReadXml
 * and WriteXml round-trip the settings using matching element names, and LocalXmlUtils builds an
 * object from a type name read out of XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using WELRORA.CondorSigma;
using WELRORA.Measurements;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Methods {
    /// <summary>
    /// Helper for reading polymorphic objects from XML, where the element carries the name of the
    /// concrete type to create.
    /// </summary>
    public static class LocalXmlUtils {
        /// <summary>
        /// Reads the type name, resolves it with Type.GetType, constructs an instance and lets that
        /// instance read the rest of the reader. The type must implement IXmlSerializable. The
        /// result is returned through an 'as' cast, so a constructed object that is not a T comes
        /// back as null rather than throwing.
        /// </summary>
        public static T Read<T>(XmlReader reader) where T : class {
            string typeName = XmlUtils.ReadTypeName(reader);
            Type t = Type.GetType(typeName);
            if (t == null) {
                // Type.GetType gives null for a name it cannot resolve, so the message reports the
                // name and this assembly, where the lookup was made.
                throw new GetTypeException(string.Format("Cannot create '{0}' from '{1}'", typeName, System.Reflection.Assembly.GetAssembly(typeof(LocalXmlUtils)).FullName));
            }
            object obj = Utils.ConstructObject(t);
            (obj as IXmlSerializable).ReadXml(reader);
            return obj as T;
        }
    }

    /// <summary>
    /// A probe test method whose settings are edited, serialized and compared here, and whose run
    /// produces a single ProbeDistance value.
    /// </summary>
    public sealed class MethodProbe : BaseMethod, IMethodProbe, IEquatable<MethodProbe> {
        public double ProbeDistance { get; set; }
        public bool UseToolRotation { get; set; }
        public TestXYDirection TestXYDirection { get; set; }
        public double TestDistance { get; set; }
        public double TestSpeed { get; set; }
        public bool RememberTouchdown { get; set; }
        public bool SkipFirstMeasurement { get; set; }
        public bool AbsoluteValues { get; set; }
        public TouchdownParameters TouchdownParameters { get; set; }
        /// <summary>
        /// The defaults leave every sub-object non-null, so ExecAsync, WriteXml and
        /// InitializeForceRangeDependenciesToDefault can use them straight away. AbsoluteValues is
        /// the only flag that starts true.
        /// </summary>
        public MethodProbe() {
            CreateForceGraph = false;
            UseToolRotation = false;
            RememberTouchdown = false;
            SkipFirstMeasurement = false;
            AbsoluteValues = true;
            ReturnToStartPositionParameters = new ReturnToStartPositionParameters();
            TestXYDirection = new TestXYDirection();
            TouchdownParameters = new TouchdownParameters();
            VerifyTestResultDefinitions();
        }

        /// <summary>
        /// Registers ProbeDistance as a result type and then checks the definitions against
        /// allowedresulttypes, whose single entry is the only result this method reports.
        /// </summary>
        public override void VerifyTestResultDefinitions() {
            CheckTestResultType(true, TestResultType.ProbeDistance);
            Verify(allowedresulttypes);
        }

        /// <summary>
        /// Static, so it is initialized before any constructor runs and calls
        /// VerifyTestResultDefinitions.
        /// </summary>
        static readonly TestResultType[] allowedresulttypes = new TestResultType[] {
            TestResultType.ProbeDistance
        };
        /// <summary>
        /// Cache for resourceDir, filled on first access.
        /// </summary>
        string _resourceDir;

        /// <summary>
        /// TestSpeed is the only property validated, so the error for the whole object is the
        /// TestSpeed error.
        /// </summary>
        public override string Error {
            get { return validateTestSpeed(TestSpeed); }
        }
        /// <summary>
        /// Returns the TestSpeed validation for "TestSpeed" and null for every other property name.
        /// </summary>
        public override string this[string propertyName] {
            get {
                switch (propertyName) {
                    case "TestSpeed":
                        return validateTestSpeed(TestSpeed);
                    default:
                        return null;
                }
            }
        }
        public override string HelpText {
            get { return WELRORA.Methods.Properties.Resources.Helptext_method; }
        }
        /// <summary>
        /// Computed once from the runtime type. The class is sealed, so that type is always
        /// MethodProbe.
        /// </summary>
        public override string resourceDir {
            get {
                if (_resourceDir == null) {
                    _resourceDir = Utils.TypeToResourceDirectoryInPackNotation(this.GetType());
                }
                return _resourceDir;
            }
        }
        public override string pictogramLocation {
            get { return "resources/probe.png"; }
        }
        public override string pictogramForLightBackgroundLocation {
            get { return "resources/probecombo.png"; }
        }
        public override Type MethodType {
            get { return typeof(IMethodProbe); }
        }

        /// <summary>
        /// Step counter for progress and trace messages. It is reset at the start of each run and
        /// incremented before each message, including the return-to-start message in the finally
        /// block.
        /// </summary>
        int _stepIndex;
        /// <summary>
        /// Runs synchronously and returns an already completed task. The tuple holds (true, null)
        /// when SkipFirstMeasurement stops the run after the first touchdown, and (false,
        /// measurement) when ProbeDistance was measured.
        /// </summary>
        public override Task<Tuple<bool, IMeasurement>> ExecAsync(ITester tester, IMeasurementUnit measurementUnit, bool recordFullGraph = false) {
            ClearTestMessage();
            Utils45.LogFunctionCall(this);
            _stepIndex = 0;
            tester.ReportProgressMethod("Probe test: " + string.Format("step {0}, retrieve current position", ++_stepIndex));
            // Read before the try block so the finally block can return to this position, and so
            // its rotation p can steer the tool-rotation move.
            Position startPosition = tester.GetPositionRaw(false, true);
            double startPositionP = startPosition.p;
            MeasurementForce measurement = null;
            try {
                // Without RememberTouchdown any touchdown left from an earlier run is dropped,
                // which forces a fresh first touchdown below.
                if (!RememberTouchdown)
                    FirstTouchdown = null;
                Position posAfterStandardTouchdown = null;
                if (tester.AbortInProgress) {
                    throw new AbortedException("Aborted while starting probe test", SharedClassesApplicationErrors.AbortedPriorToMethodExecution);
                }
                System.Diagnostics.Trace.WriteLine("Probe test: " + string.Format("step {0}, increase the tool protection limits appropriately", ++_stepIndex));
                // Raised before any motion. If the limits are exceeded during the test, the
                // ToolProtectionLimitExceededException is caught below.
                tester.SetToolProtectionLimits(true, true, "actual test starts");

                System.Diagnostics.Trace.WriteLine("Probe test: " + string.Format("step {0}, increasing power to the stages", ++_stepIndex));

                tester.ReportProgressMethod("Probe test: " + string.Format("step {0}, disable null tracking", ++_stepIndex));
                tester.EnableNullTracking(false);

                tester.ForceGraphDataClear();

                // Falls back to 100 gf, or uses the maximum value of the active sensor assembly
                // when there is one.
                double neutralforce = SiUnitsBase.FromGramForce(100);
                ISensorAssembly sensor = measurementUnit.ActiveSensorAssembly;

                if (sensor != null) {
                    neutralforce = sensor.MaxValue;
                    SetMeasurementSamplingRate(tester, sensor);
                }

                // Only the Z axis is prepared, because it is the axis that carries the touchdown
                // force.
                tester.PrepareStages(neutralforce, new List<LinearAxis> { LinearAxis.Z });

                if (PerformNullingBeforeTest) {
                    tester.ReportProgressMethod("Probe test: " + string.Format("step {0}, null force sensor", ++_stepIndex));
                    tester.NullSensor();
                } else
                    tester.ReportProgressMethod("Probe test: " + string.Format("step {0}, null force sensor skipped", ++_stepIndex));

                if (tester.AbortInProgress) {
                    throw new AbortedException("Aborted while preparing probe test", SharedClassesApplicationErrors.AbortedDuringPreparationOfMethodExecution);
                }

                // Created after preparation and before any touchdown, so the force data it gathers
                // covers both touchdowns.
                measurement = new MeasurementForce(tester, this, new List<LinearAxis> { LinearAxis.Z }, DateTimeOffset.Now);

                if (!RememberTouchdown || (RememberTouchdown && FirstTouchdown == null)) {
                    Position posBeforeStandardTouchdown = tester.GetPositionRaw(false, true);

                    if (TouchdownParameters != null) {

                        tester.ReportProgressMethod("Probe test: " + string.Format("step {0}, performing first touchdown", ++_stepIndex));
                        tester.FindSurface(TouchdownParameters, CancellationToken.None);

                        if (tester.AbortInProgress) {
                            throw new AbortedException("Aborted while performing probe test during first touchdown", SharedClassesApplicationErrors.MoveApiTouchdownInterruptedByUser);
                        }
                        FirstTouchdown = tester.GetPositionRaw(false, true);

                        tester.ReportProgressMethod("Probe test: " + string.Format("step {0}, move up after first touchdown", ++_stepIndex));
                        // Returns Z to the height from before the touchdown at TestSpeed, so the
                        // lateral move starts clear of the surface.
                        tester.LinearAxisMoveAbsolute(LinearAxis.Z, posBeforeStandardTouchdown.z, TestSpeed);

                        if (tester.AbortInProgress) {
                            throw new AbortedException("Aborted while performing probe during move up from first touchdown", SharedClassesApplicationErrors.MoveApiMovementInterruptedByUser);
                        }
                    }

                    // Reached only on a run that took the first touchdown. The run ends without a
                    // ProbeDistance, and the finally block still returns the tool to its start
                    // position. With RememberTouchdown set, the next run goes straight to the
                    // second touchdown.
                    if (SkipFirstMeasurement) {
                        FinishMeasurement(measurement, tester);
                        return Task.FromResult<Tuple<bool, IMeasurement>>(new Tuple<bool, IMeasurement>(true, null));

                    }
                }

                // A zero TestDistance skips the lateral move, so the second touchdown lands where
                // the first one did.
                if (TestDistance != 0) {
                    // With tool rotation, the move follows the start angle p and TestXYDirection
                    // is not consulted. The message shows micrometres: 1E06 × |1E-3| gives 1000
                    // µm.
                    if (UseToolRotation) {
                        if (TestDistance != 0) {
                            tester.ReportProgressMethod("Probe test: " + string.Format(CultureInfo.InvariantCulture, "step {0}, {1} {2} [µm], rotation {3}", ++_stepIndex, "X/Y move to next touchdown position", 1E06 * Math.Abs(this.TestDistance), startPosition.p));
                            tester.MoveRelativeXY(TestDistance, TestSpeed, startPosition.p);
                        }
                    } else {
                        // Without rotation, TestXYDirection picks the axis and the sign, and a
                        // null direction means no lateral move. A negative direction negates the
                        // distance, so 0.001 becomes a move of -0.001.
                        if (TestXYDirection != null) {
                            if (TestXYDirection.UseXAxis) {
                                if (TestXYDirection.UsePositiveDirection) {
                                    tester.ReportProgressMethod("Probe test: " + string.Format(CultureInfo.InvariantCulture, "step {0}, {1} {2} [µm]", ++_stepIndex, "X move in positive direction to next touchdown position", 1E06 * Math.Abs(this.TestDistance)));
                                    tester.LinearAxisMoveRelative(LinearAxis.X, TestDistance, TestSpeed);
                                } else {
                                    tester.ReportProgressMethod("Probe test: " + string.Format(CultureInfo.InvariantCulture, "step {0}, {1} {2} [µm]", ++_stepIndex, "X move in negative direction to next touchdown position", 1E06 * Math.Abs(this.TestDistance)));
                                    tester.LinearAxisMoveRelative(LinearAxis.X, -1 * TestDistance, TestSpeed);
                                }
                            } else {
                                if (TestXYDirection.UsePositiveDirection) {
                                    tester.ReportProgressMethod("Probe test: " + string.Format(CultureInfo.InvariantCulture, "step {0}, {1} {2} [µm]", ++_stepIndex, "Y move in positive direction to next touchdown position", 1E06 * Math.Abs(this.TestDistance)));
                                    tester.LinearAxisMoveRelative(LinearAxis.Y, TestDistance, TestSpeed);
                                } else {
                                    tester.ReportProgressMethod("Probe test: " + string.Format(CultureInfo.InvariantCulture, "step {0}, {1} {2} [µm]", ++_stepIndex, "Y move in negative direction to next touchdown position", 1E06 * Math.Abs(this.TestDistance)));
                                    tester.LinearAxisMoveRelative(LinearAxis.Y, -1 * TestDistance, TestSpeed);
                                }
                            }
                        }
                    }
                }

                if (tester.AbortInProgress) {
                    throw new AbortedException("Aborted while performing move to next touch down position", SharedClassesApplicationErrors.MoveApiMovementInterruptedByUser);
                }

                // determine surface/last position
                Position posBeforeSecondTouchdown = tester.GetPositionRaw(false, true);

                // Takes the second touchdown, keeps its position as posAfterStandardTouchdown and
                // lifts back to the Z read just before it.
                if (TouchdownParameters != null) {
                    tester.ReportProgressMethod("Probe test: " + string.Format("step {0}, performing second touchdown", ++_stepIndex));
                    tester.FindSurface(TouchdownParameters, CancellationToken.None);

                    if (tester.AbortInProgress) {
                        throw new AbortedException("Aborted while performing probe test during second touchdown", SharedClassesApplicationErrors.MoveApiTouchdownInterruptedByUser);
                    }
                    posAfterStandardTouchdown = tester.GetPositionRaw(false, true);

                    tester.ReportProgressMethod("Probe test: " + string.Format("step {0}, move up after second touchdown", ++_stepIndex));
                    tester.LinearAxisMoveAbsolute(LinearAxis.Z, posBeforeSecondTouchdown.z, TestSpeed);

                    if (tester.AbortInProgress) {
                        throw new AbortedException("Aborted while performing probe during move up from second touchdown", SharedClassesApplicationErrors.MoveApiMovementInterruptedByUser);
                    }
                }

                // The result is first-touchdown Z minus second-touchdown Z. For example, 0.0100
                // and 0.0098 give 0.0002, and reversed heights give -0.0002, or 0.0002 when
                // AbsoluteValues is set. Without both touchdowns, as when TouchdownParameters is
                // null, the result is 0.
                if ((FirstTouchdown != null) && (posAfterStandardTouchdown != null)) {
                    if (this.AbsoluteValues)
                        ProbeDistance = Math.Abs(FirstTouchdown.z - posAfterStandardTouchdown.z);
                    else
                        ProbeDistance = FirstTouchdown.z - posAfterStandardTouchdown.z;
                } else {
                    ProbeDistance = 0;
                }

                // Finishes the measurement before adding the result, so the result is attached to
                // completed measurement data.
                if (measurement != null) {
                    FinishMeasurement(measurement, tester);
                }

                // The result list is created if it does not exist yet, then the single
                // ProbeDistance entry is added to it.
                if (measurement.TestResults == null)
                    measurement.TestResults = new List<ITestResult>();
                measurement.TestResults.Add(new TestResultSingleDouble() { TestResultType = TestResultType.ProbeDistance, Value = ProbeDistance });

                return Task.FromResult<Tuple<bool, IMeasurement>>(new Tuple<bool, IMeasurement>(false, measurement));
            } catch (ToolProtectionLimitExceededException ex) {
                if (measurement != null) {
                    measurement.Ex = ex;
                }
                throw new PreservableAbortedMeasurementException("Error while executing '" + this.Name + "'", ex, measurement);
            } finally {
                // Runs after success, after the early skip return and after exceptions, so the
                // tool goes back to the start whenever return is enabled and parameters exist.
                try {
                    if (EnableReturnToStartPosition && ReturnToStartPositionParameters != null) {
                        // Clears the abort flag so that an abort which ended the run is not still
                        // set when the return move starts.
                        tester.AbortInProgress = false;
                        tester.ReportProgressMethod("Probe test: " + string.Format("step {0}, moving back to start position", ++_stepIndex));
                        // P is left out of the return move, so the tool keeps its angle while PELVILIA
                        // go back to where the test started.
                        tester.GotoPosition(new PositionWithEnabledAxes(startPosition) { MoveX = true, MoveY = true, MoveZ = true, MoveP = false }, ReturnToStartPositionParameters.MovementSpeed, true);
                    }
                } catch (Exception ex) {
                    // Errors from the return move are handled here and not rethrown, so they do
                    // not replace the run's own result or exception.
                    Utils.HandleException(ex, false);
                }
            }
        }

        /// <summary>
        /// Reference position from the first touchdown. It persists between runs only while
        /// RememberTouchdown is set, and is cleared by ResetParameters and by runs without
        /// RememberTouchdown.
        /// </summary>
        Position FirstTouchdown;

        void FinishMeasurement(MeasurementForce measurement, ITester tester) {
            measurement.FinishMeasurement(tester);
        }

        /// <summary>
        /// Editor control that gets this instance together with the user-rights and editing-support
        /// services.
        /// </summary>
        public override UIElement GetUserControlMethod(IUserRightsEvaluator userRightsEvaluator, ITesterSupportForEditingMethods testerSupportForEditingMethods) {
            return new UserControlMethodProbe(this, userRightsEvaluator, testerSupportForEditingMethods);
        }

        /// <summary>
        /// This method offers no autograding control.
        /// </summary>
        public override System.Windows.UIElement GetUserControlAutograding(ISPCResultcodeGroup resultcodeGroup, ISPCDataProviderInterface dataProviderInterface)
        {
            return null;
        }

        /// <summary>
        /// Chooses the landing force from the force range: up to 100 gf gives 10 gf, above 100 gf
        /// up to 1000 gf gives 100 gf, and above 1000 gf gives 200 gf. For example, a 500 gf range
        /// gets 100 gf. TouchdownParameters must not be null.
        /// </summary>
        public override void InitializeForceRangeDependenciesToDefault(double forceRange) {
            double landingForce = SiUnitsBase.FromGramForce(10.0);

            if (forceRange > SiUnitsBase.FromGramForce(100) && forceRange <= SiUnitsBase.FromGramForce(1000)) {
                landingForce = SiUnitsBase.FromGramForce(100.0);
            } else if (forceRange > SiUnitsBase.FromGramForce(1000)) {
                landingForce = SiUnitsBase.FromGramForce(200.0);
            }

            TouchdownParameters.LandingForce = landingForce;
        }

        /// <summary>
        /// Also forgets the remembered touchdown, so the next run starts with a new first
        /// touchdown.
        /// </summary>
        public override void ResetParameters() {
            base.ResetParameters();
            FirstTouchdown = null;
        }

        /// <summary>
        /// Reports the configured sign, and positive when no direction object exists.
        /// </summary>
        public override bool HasPositiveTestDirection() {
            if (TestXYDirection != null) {
                return TestXYDirection.UsePositiveDirection;
            } else {
                return true;
            }
        }

        /// <summary>
        /// Sample built with a 50 gf nominal force, which gives a landing force of 10 gf.
        /// </summary>
        public override IMethod GetSampleMethod() {
            return GetSampleMethod("probe test", SiUnitsBase.FromGramForce(50));
        }

        /// <summary>
        /// The listed sample uses 2 gf, so its landing force is 0.4 gf.
        /// </summary>
        public override List<IMethod> GetSampleMethods() {
            List<IMethod> samplemethods = new List<IMethod>();

            MethodProbe sampleprobemethod = GetSampleMethod("probe test", SiUnitsBase.FromGramForce(2));
            samplemethods.Add(sampleprobemethod);

            return samplemethods;
        }

        /// <summary>
        /// Accepts pull and shear sensors and rejects every other sensor type.
        /// </summary>
        public override bool IsSensorSuitable(ISensor sensor) {
            if (sensor is IPullSensor)
                return true;
            if (sensor is IShearSensor)
                return true;

            return false;
        }

        /// <summary>
        /// Resets the sub-objects and CreateForceGraph first, so elements missing from the XML
        /// leave defaults. Scalar properties that are absent keep their current values. Reading
        /// continues until the end tag named "Method", and the result definitions are then verified
        /// again.
        /// </summary>
        public override void ReadXml(XmlReader reader) {
            // defaults needed when deserializing an older XML document that doesn't have values for all properties
            // objects
            ReturnToStartPositionParameters = new ReturnToStartPositionParameters();
            TestXYDirection = new TestXYDirection();
            TouchdownParameters = new TouchdownParameters();
            // Not simple properties
            CreateForceGraph = false;
            while (reader.Read()) {
                switch (reader.NodeType) {
                    case XmlNodeType.Element: {
                            switch (reader.Name) {
                                // fields
                                case "TestDistance":
                                    // Parsed with the invariant culture, matching the "R" format
                                    // used by WriteXml, so the value is restored exactly.
                                    TestDistance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case "TestSpeed":
                                    TestSpeed = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case "UseToolRotation":
                                    UseToolRotation = bool.Parse(reader.ReadString());
                                    break;
                                // objects
                                case "TouchdownParameters":
                                    // Nested objects read into a fresh instance, which is assigned
                                    // only once its XML has been read.
                                    TouchdownParameters tp = new TouchdownParameters();
                                    tp.ReadXml(reader);
                                    TouchdownParameters = tp;
                                    break;
                                case "TestXYDirection":
                                    TestXYDirection testdir = new TestXYDirection();
                                    testdir.ReadXml(reader);
                                    TestXYDirection = testdir;
                                    break;
                                case "RememberTouchdown":
                                    RememberTouchdown = bool.Parse(reader.ReadString());
                                    break;
                                case "SkipFirstMeasurement":
                                    SkipFirstMeasurement = bool.Parse(reader.ReadString());
                                    break;
                                case "AbsoluteValues":
                                    AbsoluteValues = bool.Parse(reader.ReadString());
                                    break;

                                default:
                                    // Elements not handled here go to the base class reader, which
                                    // covers the common method settings that base.WriteXml writes.
                                    ReadXMLElement(reader.Name, reader);
                                    break;
                            }

                            break;
                        }
                    case XmlNodeType.EndElement: {
                            // Only the closing tag of "Method" ends the loop. End tags of other
                            // elements are passed over.
                            if (reader.Name == "Method") {
                                VerifyTestResultDefinitions();
                                return;
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// The base settings are written first, then this class's elements, whose names match the
        /// cases in ReadXml. A null sub-object is left out, so reading the XML back gives a default
        /// instance in its place.
        /// </summary>
        public override void WriteXml(XmlWriter writer) {
            base.WriteXml(writer);
            writer.WriteElementString("TestDistance", TestDistance.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TestSpeed", TestSpeed.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("UseToolRotation", UseToolRotation.ToString(CultureInfo.InvariantCulture));
            if (TouchdownParameters != null) {
                writer.WriteStartElement("TouchdownParameters");
                TouchdownParameters.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (TestXYDirection != null) {
                writer.WriteStartElement("TestXYDirection");
                TestXYDirection.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteElementString("RememberTouchdown", RememberTouchdown.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("SkipFirstMeasurement", SkipFirstMeasurement.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("AbsoluteValues", AbsoluteValues.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Compares configuration only, not ProbeDistance or the remembered touchdown.
        /// TestXYDirection is compared only when UseToolRotation is false, because the rotation
        /// move ignores it.
        /// </summary>
        public bool Equals(MethodProbe other) {
            if (TestDistance != other.TestDistance)
                return false;
            if (TestSpeed != other.TestSpeed)
                return false;
            if (UseToolRotation != other.UseToolRotation)
                return false;
            if (!UseToolRotation && TestXYDirection != null) {
                if (!TestXYDirection.Equals(other.TestXYDirection))
                    return false;
            }
            if (RememberTouchdown != other.RememberTouchdown)
                return false;
            if (SkipFirstMeasurement != other.SkipFirstMeasurement)
                return false;
            if (AbsoluteValues != other.AbsoluteValues)
                return false;
            if (!Utils.Equals(TouchdownParameters, other.TouchdownParameters))
                return false;
            return true;
        }

        /// <summary>
        /// Any argument that is not a MethodProbe is unequal; otherwise the typed comparison
        /// decides.
        /// </summary>
        public override bool Equals(object other) {
            if (!(other is MethodProbe))
                return false;

            return Equals((MethodProbe)other);
        }

        /// <summary>
        /// XORs the base hash with each setting's hash. Null sub-objects contribute nothing.
        /// </summary>
        public override int GetHashCode() {
            int hash = base.GetHashCode();
            hash ^= TestSpeed.GetHashCode();
            hash ^= TestDistance.GetHashCode();
            hash ^= (UseToolRotation).GetHashCode();
            if (TouchdownParameters != null)
                hash ^= TouchdownParameters.GetHashCode();
            if (TestXYDirection != null)
                hash ^= TestXYDirection.GetHashCode();
            hash ^= RememberTouchdown.GetHashCode();
            hash ^= SkipFirstMeasurement.GetHashCode();
            hash ^= AbsoluteValues.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Builds a multi-line summary with lengths and speeds converted to the user's units. The
        /// non-breaking space keeps each label next to its value.
        /// </summary>
        public override string ToString() {
            FormatterLengthToUserPreference convLength = new FormatterLengthToUserPreference();
            FormatterForceToUserPreference convForce = new FormatterForceToUserPreference();

            System.Text.StringBuilder text = new System.Text.StringBuilder();

            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "Test speed :\u00A0{0} [{1}/{2}]", (convLength.Convert(TestSpeed, typeof(string), null, UnitLengthPreset.Culture)), UnitLengthPreset.Unit, UnitTimePreset.Unit));
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "Test distance :\u00A0{0} [{1}]", (convLength.Convert(TestDistance, typeof(string), null, UnitLengthPreset.Culture)), UnitLengthPreset.Unit));
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "Use tool rotation :\u00A0{0}", (UseToolRotation.ToString())));
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "Remember touchdown :\u00A0{0}", (RememberTouchdown.ToString())));
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "Skip first measurement :\u00A0{0}", (SkipFirstMeasurement.ToString())));
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "Absolute values :\u00A0{0}", (AbsoluteValues.ToString())));

            if (TouchdownParameters != null) {
                text.AppendLine(TouchdownParameters.ToStringForReports(convLength, convForce));
            }

            return text.ToString();
        }

        #region static methods

        // used when introducing a new method or sensor type to the test
        public static MethodProbe GetSampleMethod(string name, double nominalForce) {
            // Default values are in SI units: a 1 mm lateral distance at 1 mm/s, with return to
            // start enabled.
            MethodProbe method = new MethodProbe() { Name = name, PerformNullingBeforeTest = true, TestDistance = 1E-3, TestSpeed = 1E-3, RememberTouchdown = false, SkipFirstMeasurement = false, AbsoluteValues = true, EnableReturnToStartPosition = true };
            method.ReturnToStartPositionParameters = new ReturnToStartPositionParameters() { IncludeInGraph = false, MovementSpeed = 1E-3 };
            method.TestXYDirection = new TestXYDirection() { UsePositiveDirection = true, UseXAxis = true };
            // The landing force is a fifth of the nominal force. The surface search lands at 0.1
            // mm/s and looks at most 1 mm.
            method.TouchdownParameters = new TouchdownParameters() { LandingForce = nominalForce / 5, LandingSpeed = 1E-4, MaxDistanceFindSurface = 1E-3 };
            return method;
        }

        #endregion static methods

        #region IMethodProbe Members

        /// <summary>
        /// Returns the same measurement type that ExecAsync creates, for the method and axes it is
        /// given.
        /// </summary>
        public override IMeasurement GetEmptyMethodMeasurement(ITester tester, IMethod method, List<LinearAxis> axes, DateTimeOffset startdatetime) {
            return new MeasurementForce(tester, method, axes, startdatetime);
        }
        #endregion

    }

}
