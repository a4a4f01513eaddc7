/*
 * Holds the settings that every test method shares, turns them into XML inside the "Method"
 * element, and gives derived methods helpers for running a test. Reading starts with ReadXml: it
 * walks every node up to the end of the "Method" element and passes each element by name to
 * ReadXMLElement. Reading finishes by calling VerifyTestResultDefinitions. WriteXml writes the
 * same shared elements, and derived methods add their own elements after it. While a test runs,
 * derived ExecAsync implementations use NullSensor, StartSampling, AddMeasurementEvent and
 * LogTiming. LogTiming also reports times against a stopwatch that SetLogTimingStopWatch must have
 * set first. Pictograms are loaded on first access and then cached, and equality compares the
 * runtime type plus a fixed subset of the shared settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Base of the Sigma test methods (pull, shear, peel, probe, loop height, AOI, calibrations).
    /// It holds what every method stores (name, number, limits, result definitions, SPC
    /// warnings, sample and result-code settings), reads and writes it as XML inside the
    /// method's "Method" element, and offers the steps every execution uses: nulling, sampling,
    /// measurement events and timing. Forces are in newton, times in seconds.
    /// </summary>
    public abstract partial class BaseMethod : SimpleINotifyPropertyChangedImplementation, IMethodRequiringBondTester, IXmlSerializable, IDataErrorInfo
    {
        /// <summary>
        /// ReadXml stops at the first end tag with this name, so a nested element that is also
        /// named "Method" would end the reading at that point.
        /// </summary>
        public const string RootElementName = "Method";

        private string _name;
        private int _nr;
        /// <summary>
        /// Set from outside through SetLogTimingStopWatch and only read by LogTiming; this class
        /// never starts, stops or resets it.
        /// </summary>
        private Stopwatch _logTimingStopwatch;
        /// <summary>
        /// Caches for the Pictogram properties; a null result is not kept, so a pictogram that
        /// fails to load is tried again on the next read.
        /// </summary>
        private ImageSource _pictogram;
        private ImageSource _pictogramForLightBackground;

        /// <summary>
        /// Gives a new method non-null TestResultDefinitions and SPCWarnings, which WriteXml,
        /// Verify and Equals rely on; the copy constructor chains here before it overwrites these
        /// values with the source's.
        /// </summary>
        protected BaseMethod()
        {
            TestResultDefinitions = new List<TestResultDefinition>();
            SPCWarnings = new SPCWarnings();
            ForceCorrelation = 1.0;
            CreateForceGraph = true;
            PerformNullingBeforeTest = true;
        }

        #region Stored settings
        /// <summary>
        /// PropertyChanged is raised only on a real change; assigning the same name twice raises it
        /// once.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged();
                }
            }
        }

        public int Nr
        {
            get { return _nr; }
            set
            {
                if (_nr != value)
                {
                    _nr = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The list object is replaced only by constructors; Verify, CheckTestResultType and
        /// ReadXMLElement change its contents in place.
        /// </summary>
        public List<TestResultDefinition> TestResultDefinitions { get; protected set; }
        public SPCWarnings SPCWarnings { get; protected set; }
        public bool Destructive { get; set; }
        public double LimitForce { get; set; }
        public double ForceCorrelation { get; set; }
        /// <summary>
        /// Written to XML only when it has a value; a missing "NullValue" element on reading leaves
        /// the current value as it is.
        /// </summary>
        public double? NullValue { get; set; }
        public bool PerformNullingBeforeTest { get; set; }
        public bool CreateForceGraph { get; set; }

        /// <summary>
        /// Time (s) the force is held at the end of the test; 0 means no hold.
        /// </summary>
        public double HoldTime { get; set; }
        public bool EnableReturnToStartPosition { get; set; }
        public ReturnToStartPositionParameters ReturnToStartPositionParameters { get; set; }
        public bool EnablePeakMeasurement { get; set; }
        public bool EnableAverageMeasurement { get; set; }
        public MeasurementGraphSettings MeasurementGraphSettings { get; set; }
        public bool MakePictureBeforeTest { get; set; }
        public bool MakePictureAfterTest { get; set; }
        public bool AutoResultcode { get; set; }
        /// <summary>
        /// Both result-code settings are written only when set, so reading a method without them
        /// keeps the defaults of a new instance.
        /// </summary>
        public int? ResultcodeGroupNr { get; set; }
        public long? ResultcodeIndex { get; set; }
        public bool FixedSampleSize { get; set; }
        public int SampleSize { get; set; }
        #endregion

        /// <summary>
        /// Message of the last execution, for example why a measurement was not stored.
        /// </summary>
        public string TestMessage { get; protected set; }

        /// <summary>
        /// Derived methods that never move the axes override this to return false.
        /// </summary>
        public virtual bool MovesDuringExecution { get { return true; } }

        /// <summary>
        /// Null when the method does not compare against an input; calibrations compare against a
        /// weight (false) and force gauges against a force (true).
        /// </summary>
        public virtual bool? ComparisonInputIsForce { get { return null; } }

        public abstract Type MethodType { get; }
        public virtual string HelpText { get { return string.Empty; } }

        #region Pictograms
        /// <summary>
        /// LoadPictogram joins this prefix and a location with no separator between them, so
        /// locations must be relative to it as written.
        /// </summary>
        public virtual string resourceDir { get { return Utils.TypeToResourceDirectoryInPackNotation(GetType()); } }
        public virtual string pictogramLocation { get { return null; } }
        public virtual string pictogramForLightBackgroundLocation { get { return null; } }

        public ImageSource Pictogram
        {
            get { return _pictogram ?? (_pictogram = LoadPictogram(pictogramLocation)); }
        }

        public ImageSource PictogramForLightBackground
        {
            get { return _pictogramForLightBackground ?? (_pictogramForLightBackground = LoadPictogram(pictogramForLightBackgroundLocation)); }
        }

        /// <summary>
        /// Returns null for a missing location or for any load error, after tracing the error;
        /// Freeze makes the image read-only, so it can be shared across threads.
        /// </summary>
        private ImageSource LoadPictogram(string location)
        {
            if (string.IsNullOrEmpty(location))
                return null;
            try
            {
                var image = new BitmapImage(new Uri(resourceDir + location, UriKind.RelativeOrAbsolute));
                image.Freeze();
                return image;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Pictogram '{0}' of {1} not loaded: {2}", location, GetType().Name, ex.Message));
                return null;
            }
        }
        #endregion

        #region Execution
        public abstract Task<Tuple<bool, IMeasurement>> ExecAsync(ITester tester, IMeasurementUnit measurementUnit, bool recordFullGraph = false);
        public abstract IMeasurement GetEmptyMethodMeasurement(ITester tester, IMethod method, List<LinearAxis> axes, DateTimeOffset startdatetime);

        public void SetLogTimingStopWatch(Stopwatch stopwatch)
        {
            _logTimingStopwatch = stopwatch;
        }

        /// <summary>
        /// Runs the action and traces how long it took; with a stopwatch set through
        /// SetLogTimingStopWatch also the time since that stopwatch started.
        /// </summary>
        protected void LogTiming(string description, Action action)
        {
            // The finally block traces the duration even when the action throws, and the exception
            // still reaches the caller. For example, a 120 ms action with the outer stopwatch at
            // 5300 ms traces "Nulling: 120 ms (at 5300 ms)". The outer time is read after the
            // action, so it marks when the step ended.
            var watch = Stopwatch.StartNew();
            try
            {
                action();
            }
            finally
            {
                watch.Stop();
                if (_logTimingStopwatch != null)
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: {1} ms (at {2} ms)", description, watch.ElapsedMilliseconds, _logTimingStopwatch.ElapsedMilliseconds));
                else
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: {1} ms", description, watch.ElapsedMilliseconds));
            }
        }

        protected void ClearTestMessage()
        {
            TestMessage = null;
        }

        /// <summary>
        /// Adds an event at the given sample index to the measurement; with add false (for
        /// example when the graph before the test is not recorded) nothing is added.
        /// </summary>
        protected static void AddMeasurementEvent(IMeasurement measurement, MeasurementEventType measurementEventType, uint sampleIndex, bool add = true)
        {
            // No event is added when add is false or the measurement is null. The sample index
            // comes from the caller, while Time is the local clock at the moment of the call.
            if (!add || measurement == null)
                return;
            measurement.AddMeasurementEvent(new MeasurementEvent(sampleIndex, measurementEventType, null) { Time = DateTime.Now });
        }

        /// <summary>
        /// True when the measurement holds the TestStart event, i.e. the actual test had begun.
        /// </summary>
        protected static bool CheckMeasurementForTestStartedEvent(IMeasurement measurement)
        {
            // False for a null measurement or a null event list, so a test that never got a
            // measurement counts as not started.
            return measurement?.MeasurementEvents != null && measurement.MeasurementEvents.Any(e => e.MeasurementEventType == MeasurementEventType.TestStart);
        }

        /// <summary>
        /// Nulls the force sensor, framed by the nulling events.
        /// </summary>
        protected static void NullSensor(ITester tester, IMeasurement measurement, int milestone, string prefix, string description, bool addMeasurementEvents = true)
        {
            // The milestone is used as given and not incremented, unlike in StartSampling. For
            // example, prefix "Pull: ", milestone 2 and "null sensor" report "Pull: step 2, null
            // sensor".
            tester.ReportProgressMethod(prefix + string.Format(CultureInfo.InvariantCulture, "step {0}, {1}", milestone, description));
            // The indices are read just before and just after nulling, so the two events mark the
            // span of samples that the nulling covers.
            AddMeasurementEvent(measurement, MeasurementEventType.NullingStarted, tester.GetCurrentIndex(), addMeasurementEvents);
            tester.NullSensor();
            AddMeasurementEvent(measurement, MeasurementEventType.NullingEnded, tester.GetCurrentIndex(), addMeasurementEvents);
        }

        /// <summary>
        /// Starts recording: the force graph buffer of the tester is cleared, so the measurement
        /// holds the samples from here on.
        /// </summary>
        protected static void StartSampling(ITester tester, ref int milestone, string prefix)
        {
            // The pre-increment reports the next step and leaves it in the caller's variable:
            // milestone 3 reports "step 4" and returns 4.
            tester.ReportProgressMethod(prefix + string.Format(CultureInfo.InvariantCulture, "step {0}, start sampling", ++milestone));
            tester.ForceGraphDataClear();
        }

        protected static void SetMeasurementSamplingRate(ITester tester, ISensorAssembly sensorAssembly)
        {
            // Without a sensor the tester keeps its current sample frequency; the calibration
            // variant below works the same way with the calibration filter.
            if (sensorAssembly?.Sensor != null)
                tester.SetSampleFrequency(sensorAssembly.Sensor.GetSampleFrequencyFromMeasurementFilterName());
        }

        protected static void SetCalibrationSamplingRate(ITester tester, ISensorAssembly sensorAssembly)
        {
            if (sensorAssembly?.Sensor != null)
                tester.SetSampleFrequency(sensorAssembly.Sensor.GetSampleFrequencyFromCalibrationFilterName());
        }

        protected bool IncludeReturnToStartPositionInGraph()
        {
            // All three conditions must hold, so missing parameters count as not included even
            // when the return is enabled.
            return EnableReturnToStartPosition && ReturnToStartPositionParameters != null && ReturnToStartPositionParameters.IncludeInGraph;
        }

        /// <summary>
        /// Where the camera takes the picture of a measurement: the start position of the test.
        /// </summary>
        public virtual Position GetPositionForMakingPicture(IMeasurement measurement, bool headMovesWithXAxis)
        {
            // The base ignores headMovesWithXAxis and returns null for a null measurement;
            // overrides may pick another position.
            return measurement?.StartPosition;
        }
        #endregion

        #region Method rules
        public abstract IMethod GetSampleMethod();
        public abstract List<IMethod> GetSampleMethods();
        public abstract bool HasPositiveTestDirection();
        public abstract bool IsSensorSuitable(ISensor sensor);

        public virtual bool IsSensorAssemblySuitable(ISensorAssembly sensorAssembly)
        {
            // A null assembly is unsuitable without calling IsSensorSuitable, so overrides of that
            // method never receive a null assembly from here.
            return sensorAssembly != null && IsSensorSuitable(sensorAssembly.Sensor);
        }

        public virtual void InitializeForceRangeDependenciesToDefault(double forceRange)
        {
            // By default the force limit is the whole force range of the sensor; overrides can
            // derive further settings from it.
            LimitForce = forceRange;
        }

        /// <summary>
        /// True once the method's OCAP (out of control action plan) has been carried out: the
        /// callers then close the work sample and test no more for it. A method without an OCAP
        /// has none to finish.
        /// </summary>
        public virtual bool OCAPConditionOkay()
        {
            // The base method has no OCAP, so it reports false.
            return false;
        }

        public virtual void ResetParameters()
        {
        }

        public virtual void VerifyTestResultDefinitions()
        {
        }

        /// <summary>
        /// Keeps only the result definitions whose type is in allowedResultTypes.
        /// </summary>
        public virtual void Verify(IEnumerable<TestResultType> allowedResultTypes)
        {
            // The allowed types are copied into a list once, so the enumerable is not enumerated
            // again for each definition; an empty set removes every definition.
            var allowed = allowedResultTypes.ToList();
            TestResultDefinitions.RemoveAll(t => !allowed.Contains(t.TestResultType));
        }

        /// <summary>
        /// With enable, adds a definition of the type if there is none; otherwise removes every
        /// definition of the type.
        /// </summary>
        protected void CheckTestResultType(bool enable, TestResultType testResultType)
        {
            // With enable, a type that is already present is left alone, so no duplicate is added.
            // With enable false, two definitions of the type are both removed.
            bool present = TestResultDefinitions.Any(t => t.TestResultType == testResultType);
            if (enable && !present)
                TestResultDefinitions.Add(new TestResultDefinition { TestResultType = testResultType });
            else if (!enable && present)
                TestResultDefinitions.RemoveAll(t => t.TestResultType == testResultType);
        }

        public abstract UIElement GetUserControlMethod(IUserRightsEvaluator userRightsEvaluator, ITesterSupportForEditingMethods testerSupportForEditingMethods);

        public virtual UIElement GetUserControlAutograding(ISPCResultcodeGroup resultcodeGroup, ISPCDataProviderInterface dataProviderInterface)
        {
            return null;
        }
        #endregion

        #region IDataErrorInfo
        /// <summary>
        /// The base reports no validation errors, neither for the whole object nor for single
        /// properties; derived methods override these to validate their settings.
        /// </summary>
        public virtual string Error { get { return null; } }
        public virtual string this[string propertyName] { get { return null; } }
        #endregion

        #region Text
        /// <summary>
        /// The settings every method shares, as lines for a report.
        /// </summary>
        protected string ToStringForReports(FormatterLengthToUserPreference lengthConverter, FormatterForceToUserPreference forceConverter, bool includeName)
        {
            // A non-breaking space follows each colon so that a label and its value are not split
            // across lines.
            var sb = new StringBuilder();
            if (includeName)
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Method :\u00A0{0}", Name));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Destructive :\u00A0{0}", Destructive));
            // The force limit appears only for non-destructive methods, converted to the user's
            // unit and followed by that unit in brackets.
            if (!Destructive)
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Force limit :\u00A0{0} {1}", forceConverter.Convert(LimitForce, typeof(string), null, UnitForcePreset.Culture), UnitForcePreset.UnitInBrackets));
            if (HoldTime > 0)
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Hold time :\u00A0{0} [s]", HoldTime));
            // The return speed is a length per second, converted with the length formatter and
            // shown as length unit per time unit.
            if (EnableReturnToStartPosition && ReturnToStartPositionParameters != null)
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Return to start position :\u00A0{0} {1}/{2}", lengthConverter.Convert(ReturnToStartPositionParameters.MovementSpeed, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.Unit, UnitTimePreset.Unit));
            return sb.ToString();
        }

        public override string ToString()
        {
            // Returns Name, which may be null for a method that has not been named yet.
            return Name;
        }
        #endregion

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            // IXmlSerializable expects null here; the schema is never used.
            return null;
        }

        /// <summary>
        /// Reads the shared elements until the end of the "Method" element; derived methods read
        /// their own elements and pass the others to ReadXMLElement.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            // Expects the reader on the "Method" start element. Every element at any depth is
            // handed to ReadXMLElement, and end tags with other names are passed over. If the
            // input ends first, the loop exits without calling VerifyTestResultDefinitions.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        ReadXMLElement(reader.Name, reader);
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
        /// Reads one of the shared elements written by WriteXml; unknown elements are reported
        /// and skipped.
        /// </summary>
        protected void ReadXMLElement(string elementName, XmlReader reader)
        {
            switch (elementName)
            {
                // ReadString leaves the reader on the element's end tag, which the ReadXml loop
                // then passes over because its name is not "Method".
                case "Name": Name = reader.ReadString(); break;
                // Numbers are parsed with the invariant culture to match WriteXml. Bad text throws
                // a FormatException that is not caught here, so reading the whole method fails.
                case "Nr": Nr = int.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                case "Destructive": Destructive = bool.Parse(reader.ReadString()); break;
                // ParseDouble with the invariant culture reads back exactly the "R" text that
                // WriteXml writes.
                case "LimitForce": LimitForce = ParseDouble(reader.ReadString()); break;
                case "ForceCorrelation": ForceCorrelation = ParseDouble(reader.ReadString()); break;
                case "NullValue": NullValue = ParseDouble(reader.ReadString()); break;
                case "PerformNullingBeforeTest": PerformNullingBeforeTest = bool.Parse(reader.ReadString()); break;
                case "CreateForceGraph": CreateForceGraph = bool.Parse(reader.ReadString()); break;
                case "HoldTime": HoldTime = ParseDouble(reader.ReadString()); break;
                case "EnableReturnToStartPosition": EnableReturnToStartPosition = bool.Parse(reader.ReadString()); break;
                case "EnablePeakMeasurement": EnablePeakMeasurement = bool.Parse(reader.ReadString()); break;
                case "EnableAverageMeasurement": EnableAverageMeasurement = bool.Parse(reader.ReadString()); break;
                case "MakePictureBeforeTest": MakePictureBeforeTest = bool.Parse(reader.ReadString()); break;
                case "MakePictureAfterTest": MakePictureAfterTest = bool.Parse(reader.ReadString()); break;
                case "AutoResultcode": AutoResultcode = bool.Parse(reader.ReadString()); break;
                case "ResultcodeGroupNr": ResultcodeGroupNr = int.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                case "ResultcodeIndex": ResultcodeIndex = long.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                case "FixedSampleSize": FixedSampleSize = bool.Parse(reader.ReadString()); break;
                case "SampleSize": SampleSize = int.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                case "ReturnToStartPositionParameters":
                    // An empty element keeps the current parameters instead of clearing them; the
                    // nested ReadXml reads the element's content.
                    if (!reader.IsEmptyElement)
                    {
                        var parameters = new ReturnToStartPositionParameters();
                        parameters.ReadXml(reader);
                        ReturnToStartPositionParameters = parameters;
                    }
                    break;
                case "MeasurementGraphSettings":
                    if (!reader.IsEmptyElement)
                    {
                        var settings = new MeasurementGraphSettings();
                        settings.ReadXml(reader);
                        MeasurementGraphSettings = settings;
                    }
                    break;
                case "TestResultDefinitions":
                    // The wrapper only clears the list. Each child "TestResultDefinition" then
                    // arrives as its own element through the ReadXml loop and is appended in
                    // document order. An empty wrapper therefore leaves an empty list.
                    TestResultDefinitions.Clear();
                    break;
                case "TestResultDefinition":
                    if (!reader.IsEmptyElement)
                    {
                        var definition = new TestResultDefinition();
                        definition.ReadXml(reader);
                        TestResultDefinitions.Add(definition);
                    }
                    break;
                case "SPCWarnings":
                    // A new instance is assigned even for an empty element, so "<SPCWarnings/>"
                    // resets the warnings to their defaults.
                    var warnings = new SPCWarnings();
                    if (!reader.IsEmptyElement)
                    {
                        // SPCWarnings reads past its own end tag; on a subtree reader that
                        // leaves this reader on the end tag, like the other elements.
                        using (var subtree = reader.ReadSubtree())
                        {
                            warnings.ReadXml(subtree);
                        }
                    }
                    SPCWarnings = warnings;
                    break;
                default:
                    // Any element not handled above, including those a derived method does not
                    // handle itself, ends up here instead of failing the read.
                    XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false);
                    break;
            }
        }

        private static double ParseDouble(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the shared elements; the caller writes the surrounding "Method" element, and
        /// derived methods append their own elements after calling this.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            // A null name is written as an empty string, so it reads back as "" and not as null.
            writer.WriteElementString("Name", Name ?? string.Empty);
            writer.WriteElementString("Nr", Nr.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Destructive", Destructive.ToString(CultureInfo.InvariantCulture));
            // The "R" format keeps enough digits to parse back the same double, for example 0.1
            // writes "0.1".
            writer.WriteElementString("LimitForce", LimitForce.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("ForceCorrelation", ForceCorrelation.ToString("R", CultureInfo.InvariantCulture));
            if (NullValue.HasValue)
                writer.WriteElementString("NullValue", NullValue.Value.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("PerformNullingBeforeTest", PerformNullingBeforeTest.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("CreateForceGraph", CreateForceGraph.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("HoldTime", HoldTime.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("EnableReturnToStartPosition", EnableReturnToStartPosition.ToString(CultureInfo.InvariantCulture));
            if (ReturnToStartPositionParameters != null)
            {
                writer.WriteStartElement("ReturnToStartPositionParameters");
                ReturnToStartPositionParameters.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteElementString("EnablePeakMeasurement", EnablePeakMeasurement.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("EnableAverageMeasurement", EnableAverageMeasurement.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("MakePictureBeforeTest", MakePictureBeforeTest.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("MakePictureAfterTest", MakePictureAfterTest.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("AutoResultcode", AutoResultcode.ToString(CultureInfo.InvariantCulture));
            if (ResultcodeGroupNr.HasValue)
                writer.WriteElementString("ResultcodeGroupNr", ResultcodeGroupNr.Value.ToString(CultureInfo.InvariantCulture));
            if (ResultcodeIndex.HasValue)
                writer.WriteElementString("ResultcodeIndex", ResultcodeIndex.Value.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("FixedSampleSize", FixedSampleSize.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("SampleSize", SampleSize.ToString(CultureInfo.InvariantCulture));
            if (MeasurementGraphSettings != null)
            {
                writer.WriteStartElement("MeasurementGraphSettings");
                MeasurementGraphSettings.WriteXml(writer);
                writer.WriteEndElement();
            }
            // The wrapper is written even for an empty list, so reading back clears any
            // definitions the reading instance had.
            writer.WriteStartElement("TestResultDefinitions");
            foreach (var definition in TestResultDefinitions)
            {
                writer.WriteStartElement("TestResultDefinition");
                definition.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            // No surrounding element is written here, unlike the other nested settings; a null
            // SPCWarnings writes nothing.
            SPCWarnings?.WriteXml(writer);
        }
        #endregion

        #region Equality
        /// <summary>
        /// Equal when the shared settings are equal; derived methods add their own.
        /// </summary>
        public bool Equals(BaseMethod other)
        {
            // The runtime types must match exactly, so two different derived methods with the same
            // shared settings are never equal. The object cast keeps an == overload from being
            // used.
            if ((object)other == null || other.GetType() != GetType())
                return false;
            // Settings not named here, such as SampleSize, SPCWarnings, the result-code settings
            // and the peak and average flags, do not affect the result. Definitions must be in the
            // same order to match.
            return Name == other.Name && Nr == other.Nr && Destructive == other.Destructive && LimitForce == other.LimitForce
                && ForceCorrelation == other.ForceCorrelation && NullValue == other.NullValue && PerformNullingBeforeTest == other.PerformNullingBeforeTest
                && CreateForceGraph == other.CreateForceGraph && HoldTime == other.HoldTime && EnableReturnToStartPosition == other.EnableReturnToStartPosition
                && Utils.Equals(ReturnToStartPositionParameters, other.ReturnToStartPositionParameters)
                && MakePictureBeforeTest == other.MakePictureBeforeTest && MakePictureAfterTest == other.MakePictureAfterTest
                && TestResultDefinitions.SequenceEqual(other.TestResultDefinitions);
        }

        public override bool Equals(object obj)
        {
            // Anything that is not a BaseMethod becomes null and compares unequal.
            return Equals(obj as BaseMethod);
        }

        public override int GetHashCode()
        {
            // Uses only values that Equals also compares, so equal methods get equal hashes. The
            // hash changes when Name, Nr, Destructive or LimitForce change.
            return (Name ?? string.Empty).GetHashCode() ^ Nr.GetHashCode() ^ Destructive.GetHashCode() ^ LimitForce.GetHashCode();
        }
        #endregion
    }
}
