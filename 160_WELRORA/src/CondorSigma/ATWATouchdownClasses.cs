/*
 * Defines an exception type tied to one fixed application error, a set of lift-detection
 * thresholds, two event-argument carriers, and `Loopheight`, which holds touchdown settings and
 * moves a tester through the touchdown and touchup sequence. `Loopheight.PerformTouchdown` zeroes
 * the sensor, searches for the surface with `LoopheightTouchdown`, stores the raw position and
 * then retreats. The retreat goes either to the auto-hook Z height or back to the given start
 * position. `PerformTouchUp` repeats the search in the opposite direction with `WireDetectForce`,
 * and `CalculateLoopheight` adds the two diameters to a measured distance.
 * `RememberedTouchDownPosition` is the state shared between calls: while it is set and
 * `RememberTouchdown` is on, later touchdowns reuse its z, and `Reset` clears it. Both parameter
 * classes round-trip through `XmlReader`/`XmlWriter` as child elements, using invariant-culture
 * text.
 */
namespace WELRORA.CondorSigma
{
    using BridgeInterfaces;
    using System;
    using System.Globalization;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using WELRORA.MoveApi;
    using WELRORA.SharedClasses;
    using WELRORA.SigmaInterfaces;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    /// <summary>
    /// Serializable exception derived from `SharedClassesException`, with
    /// `SharedClassesApplicationErrors.CannotDetermineCutofFrequencyFromFileNameException` as its
    /// default application error.
    /// </summary>
    [Serializable]
    public class CannotDetermineCutofFrequencyFromFileNameException : SharedClassesException
    {
        private const SharedClassesApplicationErrors defaultError = SharedClassesApplicationErrors.CannotDetermineCutofFrequencyFromFileNameException;
        private const ErrorSeverity defaultSeverity = ErrorSeverity.Error;

        #region Constructors

        /// <summary>
        /// Unlike the message-taking constructors, this one does not assign `ErrorSeverity`, so it
        /// keeps whatever the base type leaves there.
        /// </summary>
        public CannotDetermineCutofFrequencyFromFileNameException()
            : base()
        {
        }

        public CannotDetermineCutofFrequencyFromFileNameException(string message)
            : base(message, SharedClassesApplicationErrors.CannotDetermineCutofFrequencyFromFileNameException)
        {
            ErrorSeverity = ErrorSeverity.Error;
        }

        /// <summary>
        /// Lets a caller substitute a different application error while the severity is still
        /// forced to `Error`.
        /// </summary>
        public CannotDetermineCutofFrequencyFromFileNameException(string message, SharedClassesApplicationErrors applicationError)
            : base(message, applicationError)
        {
            ErrorSeverity = ErrorSeverity.Error;
        }

        /// <summary>
        /// Keeps the fixed application error and attaches the causing exception as the inner
        /// exception.
        /// </summary>
        public CannotDetermineCutofFrequencyFromFileNameException(string message, Exception inner)
            : base(message, SharedClassesApplicationErrors.CannotDetermineCutofFrequencyFromFileNameException, inner)
        {
            ErrorSeverity = ErrorSeverity.Error;
        }

        #endregion Constructors

        #region Serializable Members

        /// <summary>
        /// Serialization constructor that restores the exception from `SerializationInfo`; all
        /// state is handled by the base constructor.
        /// </summary>
        protected CannotDetermineCutofFrequencyFromFileNameException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #endregion Serializable Members
    }


    #region Class LiftDetectionParameters
    /// <summary>
    /// Four lift-detection thresholds, each raising `PropertyChanged` on change, with XML
    /// persistence and exact value equality.
    /// </summary>
    public class LiftDetectionParameters : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<LiftDetectionParameters>
    {
        #region Constructors

        /// <summary>
        /// The branch is chosen by a strict comparison against 10 kilogram-force converted by
        /// `SiUnitsBase`. Any smaller force gets 50 counts and 0.1 s for both start and end. A
        /// force of exactly 10 kgf or more gets the field defaults below: 3 counts and 0.3 s to
        /// start, 3 counts and 0.1 s to end.
        /// </summary>
        public static LiftDetectionParameters GetDefaultLiftDetectionParameters(double force)
        {
            if (force < SiUnitsBase.FromKiloGramForce(10))
            {
                return new LiftDetectionParameters
                {
                    StartThresholdInCounts   = 50,
                    TimeAboveStartThreshold  = 0.1,
                    EndThresholdInCounts     = 50,
                    TimeBelowEndThreshold    = 0.1
                };
            }
            return new LiftDetectionParameters();
        }
        #endregion Constructors

        #region Public Properties


        public double StartThresholdInCounts
        {
            get { return _startThresholdInCounts; }
            set
            {
                var newvalue = value;
                // The notification fires only when the value actually changes. Because NaN never
                // equals itself, assigning NaN raises `PropertyChanged` on every set.
                if (newvalue != _startThresholdInCounts)
                {
                    _startThresholdInCounts = newvalue;
                    OnPropertyChanged("StartThresholdInCounts");
                }
            }
        }
        /// <summary>Unit [s]</summary>
        public double TimeAboveStartThreshold
        {
            get { return _timeAboveStartThreshold; }
            set
            {
                var newvalue = value;
                if (newvalue != _timeAboveStartThreshold)
                {
                    _timeAboveStartThreshold = newvalue;
                    OnPropertyChanged("TimeAboveStartThreshold");
                }
            }
        }



        public double EndThresholdInCounts
        {
            get { return _endThresholdInCounts; }
            set
            {
                var newvalue = value;
                if (newvalue != _endThresholdInCounts)
                {
                    _endThresholdInCounts = newvalue;
                    OnPropertyChanged("EndThresholdInCounts");
                }
            }
        }
        /// <summary>Unit [s]</summary>
        public double TimeBelowEndThreshold
        {
            get { return _timeBelowEndThreshold; }
            set
            {
                double newvalue = value;
                if (newvalue != _timeBelowEndThreshold)
                {
                    _timeBelowEndThreshold = newvalue;
                    OnPropertyChanged("TimeBelowEndThreshold");
                }
            }
        }

        #endregion


        #region IXmlSerializable Member

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Consumes child elements until the first end tag, which is the closing tag of the wrapper
        /// element; that tag is read past before returning. Elements absent from the XML leave the
        /// current values untouched. Text that is not a valid invariant-culture number makes
        /// `double.Parse` throw.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string elementName = reader.Name;
                        switch (elementName)
                        {
                            case "StartThresholdInCounts":
                                StartThresholdInCounts = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "TimeAboveStartThreshold":
                                TimeAboveStartThreshold = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "EndThresholdInCounts":
                                EndThresholdInCounts = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "TimeBelowEndThreshold":
                                TimeBelowEndThreshold = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            default:
                                // Unknown element names go to `XmlUtils.HandleUnhandledElement`
                                // instead of throwing here, so extra elements in the file do not
                                // stop the parse.
                                XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true);
                                break;
                        }

                        break;

                    case XmlNodeType.EndElement:
                        // Consuming the wrapper's end tag leaves the reader positioned after this
                        // object for whoever serializes the enclosing data.
                        reader.ReadEndElement();
                        return;
                }
            }

        }


        /// <summary>
        /// Writes only child elements; the caller provides the wrapper element. The `"R"`
        /// round-trip format makes each value parse back to the identical double, so `Equals` still
        /// holds after a save and load.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("StartThresholdInCounts", StartThresholdInCounts.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TimeAboveStartThreshold", TimeAboveStartThreshold.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("EndThresholdInCounts", EndThresholdInCounts.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TimeBelowEndThreshold", TimeBelowEndThreshold.ToString("R", CultureInfo.InvariantCulture));

        }

        #endregion

        #region IEquatable<LiftDetectionParameters> Member

        /// <summary>
        /// Compares all four doubles exactly, with no tolerance; a value that differs only in the
        /// last bit makes the instances unequal.
        /// </summary>
        public bool Equals(LiftDetectionParameters other)
        {
            if (other == null) return false;
            if (StartThresholdInCounts != other.StartThresholdInCounts) return false;
            if (TimeAboveStartThreshold != other.TimeAboveStartThreshold) return false;
            if (EndThresholdInCounts != other.EndThresholdInCounts) return false;
            if (TimeBelowEndThreshold != other.TimeBelowEndThreshold) return false;
            return true;
        }

        public override bool Equals(object other)
        {
            if (!(other is LiftDetectionParameters)) return false;
            return Equals((LiftDetectionParameters)other);
        }

        /// <summary>
        /// XOR of the four field hashes, so instances that are equal under `Equals` always produce
        /// equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return StartThresholdInCounts.GetHashCode() ^ TimeAboveStartThreshold.GetHashCode()
                ^ EndThresholdInCounts.GetHashCode() ^ TimeBelowEndThreshold.GetHashCode();
        }


        /// <summary>
        /// One line per threshold, labelled with its unit, formatted with the invariant culture.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "StartThreshold                  : {0} [counts]", StartThresholdInCounts));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "TimeAboveStartThreshold         : {0} [s]", TimeAboveStartThreshold));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "EndThreshold                    : {0} [counts]", EndThresholdInCounts));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "TimeBelowEndThreshold           : {0} [s]", TimeBelowEndThreshold));

            return sb.ToString();
        }

        #endregion
        private double _startThresholdInCounts = 3;
        private double _timeAboveStartThreshold = 0.3;
        private double _endThresholdInCounts = 3;
        private double _timeBelowEndThreshold = 0.1;
    }
    #endregion 



    /// <summary>
    /// Immutable carrier; both flags are readonly fields set once in the constructor.
    /// </summary>
    public class TouchdownSensorFiredEventArgs : EventArgs
    {
        public readonly bool Toolprotect;
        public readonly bool On;
        public TouchdownSensorFiredEventArgs(bool toolprotect, bool on)
        {
            Toolprotect = toolprotect;
            On = on;
        }

        public override string ToString()
        {
            return string.Format("Toolprotect={0}, On={1}", Toolprotect, On);
        }
    }

    /// <summary>
    /// Unlike the sensor event args, `MustBeHomed` is a writable public field, so handlers can
    /// change it.
    /// </summary>
    public class MuStateChangedChangedEventArgs : EventArgs
    {
        public Boolean MustBeHomed;

        public MuStateChangedChangedEventArgs(Boolean mustBeHomed)
        {
            MustBeHomed = mustBeHomed;
        }

        public override string ToString()
        {
            return string.Format("MustBeHomed={0}", MustBeHomed);
        }
    }

    /// <summary>
    /// Touchdown configuration for measuring a loop height: search parameters, wire and hook
    /// diameters, the wire-detect force, and an optionally remembered touchdown position.
    /// </summary>
    public class Loopheight : IXmlSerializable, IEquatable<Loopheight>
    {
        public Loopheight()
        {
            //LoopheightTouchdown was serialized explicit, and default there is 0.1mm/s Landing Speed
            //The default Landing Speed in TouchdownParameters is 1 mm/s, so we must set the WireLoopheight Landing Speed back
            this.WireDetectForce = 0.0;
			// A `WireDetectForce` of 0 acts as "unset" for `VerifyAndSetWireDetectForce`. The
			// landing force here is 20 gram-force converted by `SiUnitsBase`, and the search
			// distance is 1.0e-3.
			double landingforce = SiUnitsBase.FromGramForce(20);
            this.LoopheightTouchdown = new TouchdownParameters() { LandingSpeed = 0.1e-3, MaxDistanceFindSurface = 1.0e-3, LandingForce = landingforce };
            RememberedTouchDownPosition = null;
        }
        public Loopheight(double nominalForce)
        {
            //LoopheightTouchdown was serialized explicit, and default there is 0.1mm/s Landing Speed
            //The default Landing Speed in TouchdownParameters is 1 mm/s, so we must set the WireLoopheight Landing Speed back
            this.LoopheightTouchdown = new TouchdownParameters() { LandingSpeed = 0.1e-3, MaxDistanceFindSurface = 1.0e-3, LandingForce = nominalForce };
            RememberedTouchDownPosition = null;
        }

        /// <summary>Do a deepcopy of the parameters. The WireDetectForce is not copied</summary>
        public Loopheight(Loopheight source)
        {
            // Deep copy: the touchdown parameters go through the `TouchdownParameters` copy
            // constructor, and a remembered position is copied into a new `Position`, so the copy
            // and the source do not share these objects.
            LoopheightTouchdown = new TouchdownParameters(source.LoopheightTouchdown);
            WireDiameter = source.WireDiameter;
            HookDiameter = source.HookDiameter;
            RememberTouchdown = source.RememberTouchdown;
            SkipFirstMeasurement = source.SkipFirstMeasurement;
            // When the source has no remembered position, the copy's stays null, so its first
            // `PerformTouchdown` does a real search.
            if (source.RememberedTouchDownPosition != null)
            {
                RememberedTouchDownPosition = new Position(source.RememberedTouchDownPosition);
            }
        }


        public TouchdownParameters LoopheightTouchdown { get; set; }
        public double WireDetectForce { get; set; }
        public double WireDiameter { get; set; }

        public double HookDiameter { get; set; }

        /// <summary>setting it True will store the position in property RememberedTouchDownPosition</summary>
        public Boolean RememberTouchdown { get; set; }
        public Boolean SkipFirstMeasurement { get; set; }

        /// <summary>
        /// Written by `PerformTouchdown` after every real search, whatever the value of
        /// `RememberTouchdown`; cleared by `Reset`.
        /// </summary>
        public Position RememberedTouchDownPosition { get; set; }

        /// <summary>
        /// Treats exactly 0.0 as "no wire-detect force configured" and falls back to the landing
        /// force. When `LoopheightTouchdown` is null the force stays 0. `ToString` calls this, so
        /// printing can change the instance.
        /// </summary>
        public void VerifyAndSetWireDetectForce()
        {
            if ((WireDetectForce == 0.0) && (LoopheightTouchdown != null))
            {
                WireDetectForce = LoopheightTouchdown.LandingForce;
            }
        }

		/// <summary>returns the touchdown z position</summary>
		public double PerformTouchdown(ITester tester, AutoHookParameters autoHookParameters, double testSpeed, string prefix, PositionWithEnabledAxes startpos, bool skiptest)
        {

            // `sf` is the name of the calling function, put into every progress message.
            string sf = Utils45.GetNameOfCallingFunction();

            // Stays 0 when `LoopheightTouchdown` is null; in that case no motion or sensor call
            // happens at all.
            double touchdownposZ = 0;
            // perform a normal touchdown
            if (LoopheightTouchdown != null)
            {
                // A real search runs when remembering is off or nothing has been stored yet, for
                // example after `Reset` or a fresh deserialization.
                if (!RememberTouchdown || RememberedTouchDownPosition == null)
                {
                    tester.ReportProgressMethod(prefix + String.Format("{0}, performing loop height touchdown", sf));
                    // The sensor is zeroed before each search so the landing force is measured
                    // from a fresh baseline.
                    tester.NullSensor();
                    System.Diagnostics.Trace.WriteLine("Starting find surface with " + this.LoopheightTouchdown);
                    tester.FindSurface(LoopheightTouchdown, CancellationToken.None);

                    if (!RememberTouchdown || RememberedTouchDownPosition == null)
                    {
                        // The raw position is stored even when `RememberTouchdown` is false.
                        // Turning remembering on later therefore reuses the most recent touchdown.
                        RememberedTouchDownPosition = tester.GetPositionRaw();
                    }
                    touchdownposZ = RememberedTouchDownPosition.z;

                }
                else
                {

                    // Reuse path: neither the sensor nor any axis moves, and the returned z is the
                    // stored one.
                    touchdownposZ = RememberedTouchDownPosition.z;
                    tester.ReportProgressMethod(prefix + String.Format("{0}, skipping loop height touchdown", sf));
                }

                // The retreat runs after both the measured and the reused path, unless `skiptest`
                // is set, in which case the tester stays where the search stopped.
                if ((RememberedTouchDownPosition != null) && (!skiptest))
                {
                    // All three conditions are needed to use the auto-hook Z move; otherwise the
                    // tester returns to `startpos`.
                    if (autoHookParameters != null && autoHookParameters.EnableAutoHook && autoHookParameters.EnableAutoHookZHeight)
                    {
                        tester.ReportProgressMethod(prefix + String.Format("{0}, performing move to lower limit z height", sf));
                        autoHookParameters.AutoHookZHeight(tester, LinearAxis.Z);
                    }
                    else
                    {
                        // The same `testSpeed` is applied to x, y and z for the return move.
                        Velocity v = new Velocity() { x = testSpeed, y = testSpeed, z = testSpeed };

						tester.ReportProgressMethod(prefix + String.Format("{0}, performing move back to start position after wire detection", sf));
                        tester.GotoPosition(new PositionWithEnabledAxes(startpos), v);
                    }

                }
            }

            return (touchdownposZ);
        }

        /// <summary>returns the touchup z position</summary>
        public double PerformTouchUp(ITester tester, string prefix)
        {
            // Searches back up from the current position and returns the raw z reached. This value
            // is not remembered, and 0 is returned when `LoopheightTouchdown` is null.
            string sf = Utils45.GetNameOfCallingFunction();
            double touchupposZ = 0;
            if (LoopheightTouchdown != null)
            {
                tester.ReportProgressMethod(prefix + String.Format("{0}, performing loop height touchup", sf));
                tester.NullSensor();
                // Works on a copy so that swapping the force and the direction leaves the stored
                // touchdown settings unchanged.
                TouchdownParameters touch = new TouchdownParameters(LoopheightTouchdown);
                // `WireDetectForce` is used as it stands; if it is still 0, a landing force of 0
                // is passed. Callers wanting the touchdown force as a fallback run
                // `VerifyAndSetWireDetectForce` first.
                touch.LandingForce = WireDetectForce;
                // Negating the distance reverses the search direction. For example, 1.0e-3 becomes
                // -1.0e-3 while the magnitude stays the same.
                touch.MaxDistanceFindSurface = -LoopheightTouchdown.MaxDistanceFindSurface;
                System.Diagnostics.Trace.WriteLine("Starting find surface by using non destructive test settings " + touch);
                tester.FindSurface(touch, CancellationToken.None);
                touchupposZ = tester.GetPositionRaw().z;
            }

            return touchupposZ;
        }

        /// <summary>
        /// Same retreat logic as the end of `PerformTouchdown`, but unconditional and independent
        /// of any remembered position.
        /// </summary>
        public void ReturnToStartPositionAfterTouchup(ITester tester, AutoHookParameters autoHookParameters, double testSpeed, string prefix, PositionWithEnabledAxes startpos)
        {
            string sf = Utils45.GetNameOfCallingFunction();
            Velocity v = new Velocity()
            {
                x = testSpeed,
                y = testSpeed,
                z = testSpeed
            };
            if (autoHookParameters != null && autoHookParameters.EnableAutoHook && autoHookParameters.EnableAutoHookZHeight)
            {

                tester.ReportProgressMethod(prefix + String.Format("{0}, performing move to lower limit z height", sf));
                autoHookParameters.AutoHookZHeight(tester, LinearAxis.Z);
            }
            else
            {
                tester.ReportProgressMethod(prefix + String.Format("{0}, performing move back to start position after wire detection", sf));
                tester.GotoPosition(new PositionWithEnabledAxes(startpos), v);
            }
        }

        /// <summary>
        /// Builds a new control on each call with this instance as its `DataContext`, so the
        /// control's bindings resolve against these properties.
        /// </summary>
        public UIElement GetUiElementLoopheight()
        {
            UserControlLoopheight control = new UserControlLoopheight();
            control.DataContext = this;
            return control;
        }

        /// <summary>
        /// Example: a distance of 0.5e-3 plus a wire diameter of 25e-6 plus a hook diameter of
        /// 0.2e-3 gives 0.725e-3. The result is in whatever length unit the three inputs share.
        /// </summary>
        public double CalculateLoopheight(double distance)
        {
            return distance + this.WireDiameter + this.HookDiameter;
        }
        /// <summary>
        /// reset means : forget the previous wire height
        /// </summary>
        public void Reset()
        {
            // After this, the next `PerformTouchdown` does a real search even when
            // `RememberTouchdown` is on.
            RememberedTouchDownPosition = null;
        }
        /// <summary>
        /// skipped means : not measured the first time
        /// </summary>
        public Boolean SkipMeasurement()
        {
            // True only before the first stored touchdown while both flags are set. Once
            // `PerformTouchdown` has stored a position this returns false, and after `Reset` it
            // returns true again.
            if (RememberTouchdown && RememberedTouchDownPosition == null && SkipFirstMeasurement == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #region IXmlSerializable Member

        /// <summary>
        /// Exposes "Loopheight" as the root element name; `ReadXml` and `WriteXml` themselves
        /// handle only the child elements.
        /// </summary>
        public static string GenericRootElementName = "Loopheight";

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Both flags are reset so that files lacking these elements load them as false.
            // `WireDiameter`, `HookDiameter` and `WireDetectForce` are not reset and keep their
            // previous values when absent.
            RememberTouchdown = false; //reset this value to false
            SkipFirstMeasurement = false;
            // the loopheight used to have the default 0.1mm/s LandingSpeed,
            // when it was read from file, we read that speed selectively
            // but the other fields in the file are read in a default TouchdownParameters.
            // such a TouchdownParameters class has a default LandingSpeed of 1mm/s
            this.LoopheightTouchdown = TouchdownParameters.GetDefault(0.1);
            this.LoopheightTouchdown.LandingSpeed = 0.1e-3;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Empty elements are skipped entirely, so a self-closing element leaves
                        // the corresponding value as it was before reading.
                        if (!reader.IsEmptyElement)
                        {
                            string elementName = reader.Name;
                            switch (elementName)
                            {
                                case "LoopheightTouchdown":
                                    {
                                        // A nested touchdown block is parsed into a fresh instance
                                        // that replaces the default set above; without the block
                                        // the default stays.
                                        var lht = new TouchdownParameters();
                                        lht.ReadXml(reader);
                                        LoopheightTouchdown = lht;
                                    }
                                    break;
                                case "WireDiameter":
                                    WireDiameter = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case "HookDiameter":
                                    HookDiameter = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case "RememberTouchdown":
                                    // `bool.Parse` accepts "True" or "False" in any letter case,
                                    // matching what `WriteXml` writes, and throws on any other
                                    // text.
                                    RememberTouchdown = bool.Parse(reader.ReadString());
                                    break;

                                case "SkipFirstMeasurement":
                                    SkipFirstMeasurement = bool.Parse(reader.ReadString());
                                    break;

                                case "WireDetectForce":
                                    WireDetectForce = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                default:
                                    XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true);
                                    break;
                            }
                        }

                        break;

                    case XmlNodeType.EndElement:
                        // Returns at the first end tag without consuming it, unlike
                        // `LiftDetectionParameters.ReadXml`, which reads past its end tag.
                        return;
                }
            }
        }

        /// <summary>
        /// Writes child elements only, in the order read back by `ReadXml`. The remembered
        /// touchdown position is not persisted, so it is always null after loading.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // When the touchdown parameters are null the element is omitted, and `ReadXml` then
            // restores a default set with the 0.1e-3 landing speed.
            if (this.LoopheightTouchdown != null)
            {
                writer.WriteStartElement("LoopheightTouchdown");
                this.LoopheightTouchdown.WriteXml(writer);
                writer.WriteEndElement();
            }

            writer.WriteElementString("WireDiameter", this.WireDiameter.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("HookDiameter", this.HookDiameter.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("RememberTouchdown", this.RememberTouchdown.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("SkipFirstMeasurement", this.SkipFirstMeasurement.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("WireDetectForce", this.WireDetectForce.ToString("R", CultureInfo.InvariantCulture));
        }
        #endregion // IXmlSerializable Members
        #region IEquatable<Loopheight> Member

        /// <summary>
        /// Nested touchdown parameters are compared through `Utils.Equals`, and the doubles are
        /// compared exactly. `RememberedTouchDownPosition` is not compared, so instances differing
        /// only in their stored position are equal.
        /// </summary>
        public bool Equals(Loopheight other)
        {
            if (other == null) return false;

            if (!Utils.Equals(LoopheightTouchdown, other.LoopheightTouchdown)) return false;

            if (WireDiameter != other.WireDiameter) return false;

            if (HookDiameter != other.HookDiameter) return false;

            if (RememberTouchdown != other.RememberTouchdown) return false;
            if (SkipFirstMeasurement != other.SkipFirstMeasurement) return false;

            if (WireDetectForce != other.WireDetectForce) return false;

            return true;
        }

        /// <summary>
        /// Combines the same six members that `Equals` compares, so instances that are equal under
        /// `Equals` hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return
                LoopheightTouchdown.GetHashCode()
                 ^ WireDiameter.GetHashCode()
                 ^ HookDiameter.GetHashCode()
                 ^ RememberTouchdown.GetHashCode()
                 ^ SkipFirstMeasurement.GetHashCode()
                 ^ WireDetectForce.GetHashCode();
        }
        public override bool Equals(object other)
        {
            if (!(other is Loopheight)) return false;
            return Equals((Loopheight)other);
        }

        /// <summary>
        /// Values are shown in the user's preferred units through the length and force formatters;
        /// the labels use the invariant culture.
        /// </summary>
        public override string ToString()
        {
            FormatterLengthToUserPreference fluser = new FormatterLengthToUserPreference();
            FormatterForceToUserPreference fuser = new FormatterForceToUserPreference();
            StringBuilder sb = new StringBuilder();
            if (LoopheightTouchdown != null)
            {
                sb.AppendLine(LoopheightTouchdown.ToStringForReports(fluser, fuser));

                // Runs after the touchdown block so the wire-detect line below shows the landing
                // force when none was configured. As a side effect, a 0 value on the instance is
                // overwritten.
                VerifyAndSetWireDetectForce();
            }
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "Wire detect force : {0} {1}",
                fuser.Convert(WireDetectForce, typeof(string), null,
                   UnitForcePreset.Culture),
                UnitForcePreset.UnitInBrackets));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "Wire diameter : {0} {1}",
                fluser.Convert(WireDiameter, typeof(string), null,
                   UnitLengthPreset.Culture),
                UnitLengthPreset.UnitInBrackets));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "Hook diameter : {0} {1}",
                fluser.Convert(HookDiameter, typeof(string), null,
                   UnitLengthPreset.Culture),
                UnitLengthPreset.UnitInBrackets));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "Remember touchdown : {0} ", RememberTouchdown));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "Skip first measurement : {0} ", SkipFirstMeasurement));

            return sb.ToString();
        }
        #endregion // IEquatable<Loopheight> Member
    }
}
