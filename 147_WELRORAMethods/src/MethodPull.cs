/*
 * Defines a configurable pull or push test for a bond tester: it holds the test's settings, drives
 * the motion sequence on an ITester and returns the recorded force measurement. ExecAsync is the
 * entry point for each run. It evaluates cleaning and records the start position, then calls
 * StartExecute for nulling, optional touchdown, auto hooking and loop-height touch-up;
 * StartExecute in turn calls DoActualTest for the move over TestDistance, and ExecAsync finishes
 * with the return move, auto-hook post steps and end-of-test cleaning. The sign of TestDistance
 * selects pull or push, while the inherited Destructive, LimitForce and HoldTime shape the
 * non-destructive and hold phases. The fields stepIndex, action, touchdownPosition and
 * measurementFinished carry state between these methods within one run and are reset by ExecAsync
 * and StartExecute. Settings round-trip through ReadXml and WriteXml, are compared by Equals and
 * GetHashCode, and are copied by the clone constructor.
 */
using System.Collections.Generic;
using WELRORA.Measurements;
using System;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using System.Xml;
using System.Xml.Serialization;
using System.Windows;
using System.Globalization;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Text;
using WELRORA.UtilsManaged;
using WELRORA.SharedClasses.AutogradingSettings;
using WELRORA.MoveApi;
using WELRORA.CondorSigma;
using System.Runtime.ExceptionServices;
using System.Threading;
using WELRORA.Shapes;
using System.Diagnostics;
using WELRORA.UtilsManaged45;
using WELRORA.SharedClasses.AutogradingSettings.ViewModels;
using WELRORA.SharedClasses.AutogradingSettings.Views;

namespace WELRORA.Methods
{
    /// <summary>
    /// Pull test methodclass
    /// </summary>
    public sealed class MethodPull :
        BaseMethod, IMethodPull, IMethodAutoHook, IMethod, IMethodRequiringBondTester, IBasicMethod, IMethodWithAutoGrading,
        IMethodHasTestSpeed, IMethodHasTestDistance, IMethodWithPinchParameters, IMethodWithSurfaceParameters,
        IMethodWithTorqueParameters, IMethodWithSlopeParameters, IMethodWithAutoReplace, IMethodExport, IMethodExportPull,
        IMethodExportPinch, IXmlSerializable, IEquatable<MethodPull>, IMethodTouchdown
    {
        // auto hooking
        Position touchdownPosition;
        /// <summary>
        /// Auto-hook flags captured from the AutoHookParameters element in ReadXml, only when auto
        /// hook is enabled there, and written back by ResetParameters. A reset therefore restores
        /// the rotation direction, wire orientation and Z-height option that were loaded with the
        /// method; until ReadXml captures them they are false.
        /// </summary>
        bool clockWise;
        bool alongWire;
        bool useLowerLimit;
        /// <summary>
        /// Running step counter for progress messages. StartExecute sets it to zero and every
        /// reported step pre-increments it, so within one run the messages read step 1, step 2 and
        /// so on. DoActualTest, PerformLoopHeightTouchUp and DoOptionalCleanTestArea continue the
        /// same count.
        /// </summary>
        int stepIndex;
        /// <summary>
        /// Separate counter for auto-hook progress messages, set to zero in StartExecute only on
        /// the auto-hook path.
        /// </summary>
        int autohookStep;
        /// <summary>
        /// Verb used in progress and abort messages, set to pushing or pulling by StartExecute from
        /// the sign of TestDistance. DoActualTest reads it, so it must run after StartExecute has
        /// set it.
        /// </summary>
        string action;
        /// <summary>
        /// Guard for FinishMeasurement. Several paths in ExecAsync, StartExecute, DoActualTest and
        /// PerformLoopHeightTouchUp may finish the measurement; this flag lets only the first call
        /// per run reach MeasurementForce.FinishMeasurement. ExecAsync clears it at the start of
        /// every run.
        /// </summary>
        bool measurementFinished;

        /// <summary>
        /// Result types handed to Verify by VerifyTestResultDefinitions as the set of test result
        /// definitions this method may not keep.
        /// </summary>
        static readonly TestResultType[] notAllowedResultTypes;

        /// <summary>
        /// End of test detection options of the test. When the force during a test exceeds a limit, the test is finished
        /// </summary>
        public IEndOfTestDetection EndOfTestDetection;

        #region IMethodPull implementation

        /// <summary>
        /// Enable touchdown before start of the test
        /// </summary>
        public bool EnableTouchdown
        {
            get;
            set;
        }

        /// <summary>
        /// Touchdown parameters
        /// </summary>
        public TouchdownParameters TouchdownParameters
        {
            get;
            set;
        }

        /// <summary>
        /// Height of the pull, the loop(s) gets long following this distance
        /// </summary>
        public double PullHeight
        {
            // Used only after a touchdown: StartExecute moves Z by -PullHeight at the tester's
            // shear-height speed when this value is nonzero.
            get;
            set;
        }

        /// <summary>
        /// Enable touchdown for cleaning of the tool after a test
        /// </summary>
        public bool EnableTouchdownForCleaning
        {
            get;
            set;
        }

        /// <summary>
        /// Touchdown parameters for cleaning
        /// </summary>
        public TouchdownParameters TouchdownParametersForCleaning
        {
            // Used only by PerformAutoReplace, which touches down with these parameters to put the
            // held part down before opening the tweezer.
            get;
            set;
        }

        /// <summary>
        /// Enable use of a tweezer
        /// </summary>
        public bool EnableTweezer
        {
            get;
            set;
        }

        /// <summary>
        /// The parameters of the tweezer pinch
        /// </summary>
        public PinchParameters PinchParameters
        {
            get;
            // Private setter: only the constructors, ReadXml and the object initializer in
            // GetSampleMethod assign it. Other code changes fields of the existing object instead,
            // as GetSampleMethods does with Force and HoldTime.
            private set;
        }

        /// <summary>
        /// Keep the tweezer closed after the test
        /// </summary>
        public bool KeepTweezerClosed
        {
            // Checked in DoActualTest's final block. Because the tweezer is closed there only when
            // it is open, a tweezer kept closed is not closed again at the next test.
            get;
            set;
        }

        /// <summary>
        /// Landing force of the touchdown, if enabled
        /// </summary>
        public double? TouchdownForce
        {
            // Returns null rather than a number when touchdown is disabled or has no parameters,
            // so callers can tell an unused touchdown from a zero force.
            get
            {
                if (EnableTouchdown && TouchdownParameters != null)
                    return TouchdownParameters.LandingForce;

                return null;
            }
        }

        /// <summary>
        /// Landing speed of the touchdown, if enabled
        /// </summary>
        public double? TouchdownSpeed
        {
            // Same rule as TouchdownForce: a value only when touchdown is enabled and its
            // parameters are set.
            get
            {
                if (EnableTouchdown && TouchdownParameters != null)
                    return TouchdownParameters.LandingSpeed;

                return null;
            }
        }

        /// <summary>
        /// Maximum search distance of the touchdown, if enabled
        /// </summary>
        public double? TouchdownDistance
        {
            // Same rule as TouchdownForce, returning the maximum surface search distance.
            get
            {
                if (EnableTouchdown && TouchdownParameters != null)
                    return TouchdownParameters.MaxDistanceFindSurface;

                return null;
            }
        }

        /// <summary>
        /// Shear height distance, not used by a pull test
        /// </summary>
        public double? ShearHeightDistance
        {
            get { return null; }
        }

        /// <summary>
        /// Fallback force difference, if enabled
        /// </summary>
        public double? FallbackForce
        {
            // Returns a value only when end-of-test detection is enabled and its object is the
            // fallback kind. Any other IEndOfTestDetection implementation yields null, as does a
            // disabled detection.
            get
            {
                if (EnableEndOfTestDetection && EndOfTestDetection != null)
                {
                    if (EndOfTestDetection is EndOfTestDetectionFallback fallbackParameters)
                        return fallbackParameters.ForceDifference;
                }

                return null;
            }
        }

        /// <summary>
        /// Movement speed for cleaning the surface after fallback, if enabled
        /// </summary>
        public double? CleanSurfaceSpeed
        {
            // Needs the full condition chain: detection enabled, the fallback kind,
            // EnableCleanSurface set and non-null clean-surface parameters.
            // DoOptionalCleanTestArea checks the same chain before it moves, so a value here means
            // that move would run after a fallback.
            get
            {
                if (EnableEndOfTestDetection && EndOfTestDetection != null)
                {
                    if (EndOfTestDetection is EndOfTestDetectionFallback fallbackParameters &&
                        fallbackParameters.EnableCleanSurface &&
                        fallbackParameters.CleanSurfaceParameters != null)
                        return fallbackParameters.CleanSurfaceParameters.MovementSpeed;
                }

                return null;
            }
        }

        /// <summary>
        /// Movement distance for cleaning the surface after fallback, if enabled
        /// </summary>
        public double? CleanSurfaceDistance
        {
            // Same condition chain as CleanSurfaceSpeed, returning the movement distance instead.
            get
            {
                if (EnableEndOfTestDetection && EndOfTestDetection != null)
                {
                    if (EndOfTestDetection is EndOfTestDetectionFallback fallbackParameters &&
                        fallbackParameters.EnableCleanSurface &&
                        fallbackParameters.CleanSurfaceParameters != null)
                        return fallbackParameters.CleanSurfaceParameters.MovementDistance;
                }

                return null;
            }
        }

        /// <summary>
        /// Enable end of test detection
        /// </summary>
        public bool EnableEndOfTestDetection
        {
            // Gates both the fallback arming in DoActualTest and the fallback-derived getters
            // above. When it is false, EndOfTestDetection is kept and saved but has no effect on a
            // run.
            get;
            set;
        }

        /// <summary>
        /// Auto hook parameters
        /// </summary>
        public AutoHookParameters AutoHookParameters
        {
            // May be null. A null object or one with EnableAutoHook false sends StartExecute and
            // ExecAsync down the path without auto hooking.
            get;
            set;
        }

        bool _enableLoopHeight;
        /// <summary>
        /// Enable loopheight option
        /// </summary>
        public bool EnableLoopheight
        {
            get { return _enableLoopHeight; }
            set
            {
                // Notification and the result-type update run only when the value actually
                // changes, so assigning the same value again has no side effects.
                if (_enableLoopHeight != value)
                {
                    _enableLoopHeight = value;
                    OnPropertyChanged(nameof(EnableLoopheight));
                    // Passes the new state together with the LoopHeight result type to
                    // CheckTestResultType after notifying, so the result definitions are revisited
                    // each time the option flips.
                    CheckTestResultType(_enableLoopHeight, TestResultType.LoopHeight);
                }
            }
        }

        bool _enableForceMeasurementDuringLoopheight;
        /// <summary>
        /// Enable measurement of force during loop height touch up
        /// </summary>
        public bool EnableForceMeasurementDuringLoopheight
        {
            get { return _enableForceMeasurementDuringLoopheight; }
            set
            {
                if (_enableForceMeasurementDuringLoopheight != value)
                {
                    _enableForceMeasurementDuringLoopheight = value;
                    this.OnPropertyChanged(nameof(EnableForceMeasurementDuringLoopheight));
                }
            }
        }

        /// <summary>
        /// Parameters to use for force controlled loop height touchup
        /// </summary>
        public Loopheight LoopheightParameters
        {
            // Holds the loop-height touchdown, touch-up and calculation settings. ReadXml creates
            // it when missing and replaces it when a LoopheightParameters element is read.
            get;
            set;
        }

        /// <summary>
        /// Measured loop height
        /// </summary>
        public double LoopHeight
        {
            // Set by StartExecute after every loop-height run from the touchdown and touch-up Z
            // values. It is also part of Equals, GetHashCode and ToString.
            get;
            set;
        }

        bool _enableBasicClean;
        /// <summary>
        /// Enable basic cleaning
        /// </summary>
        public bool EnableBasicClean
        {
            get
            {
                return _enableBasicClean;
            }

            set
            {
                if (_enableBasicClean != value)
                {
                    _enableBasicClean = value;
                    this.OnPropertyChanged("EnableBasicClean");
                }
            }
        }

        BasicCleanParametersWithInterval _basicCleanParameters;
        /// <summary>
        /// Parameters for basic cleaning
        /// </summary>
        public BasicCleanParametersWithInterval BasicCleanParameters
        {
            get
            {
                return _basicCleanParameters;
            }

            set
            {
                // Compares by reference, so assigning a different object with equal contents still
                // raises PropertyChanged.
                if (!ReferenceEquals(_basicCleanParameters, value))
                {
                    _basicCleanParameters = value;
                    OnPropertyChanged("BasicCleanParameters");
                }
            }
        }

        bool _enableElaborateClean;
        /// <summary>
        /// Enable elaborate cleaning
        /// </summary>
        public bool EnableElaborateClean
        {
            get
            {
                return _enableElaborateClean;
            }

            set
            {
                if (_enableElaborateClean != value)
                {
                    _enableElaborateClean = value;
                    OnPropertyChanged("EnableElaborateClean");
                }
            }
        }

        /// <summary>
        /// Number of tests between elaborate cleanings. A value of 0 or less disables elaborate
        /// cleaning in EvaluateCleanOptions, which also avoids a modulo by zero there.
        /// </summary>
        int _intervalElaborateClean;
        /// <summary>
        /// Interval of performing elaborate clean
        /// </summary>
        public int IntervalElaborateClean
        {
            get
            {
                return _intervalElaborateClean;
            }

            set
            {
                if (_intervalElaborateClean != value)
                {
                    _intervalElaborateClean = value;
                    OnPropertyChanged("IntervalElaborateClean");
                }
            }
        }

        /// <summary>
        /// Expander options for IConfigurableMethod
        /// </summary>
        public ExpanderOptions ExpanderOptions
        {
            get
            {
                // Every expander section is offered; the value does not depend on the method's
                // state.
                return ExpanderOptions.AllExpanderOptions;
            }
        }

        bool _triggerOutputWhenForceExceeded;
        /// <summary>
        /// Enable setting an external trigger output during the test when the measured force equals TriggerForce or is to low/high in case of a positive/negative TriggerForce
        /// </summary>
        public bool TriggerOutputWhenForceExceeded
        {
            get
            {
                return _triggerOutputWhenForceExceeded;
            }

            set
            {
                if (_triggerOutputWhenForceExceeded != value)
                {
                    _triggerOutputWhenForceExceeded = value;
                    OnPropertyChanged("TriggerOutputWhenForceExceeded");
                }
            }
        }

        /// <summary>
        /// Passed unchanged to tester.SetTriggerForce at the start of each run, but only when
        /// TriggerOutputWhenForceExceeded is set.
        /// </summary>
        double _triggerForce;
        /// <summary>
        /// Trigger force to set output to 0 V ('high impedance' if needed separate)
        /// </summary>
        public double TriggerForce
        {
            get
            {
                return _triggerForce;
            }

            set
            {
                if (_triggerForce != value)
                {
                    _triggerForce = value;
                    OnPropertyChanged("TriggerForce");
                }
            }
        }

        bool _stopTestingOnExternalTrigger;
        /// <summary>
        /// When receiving a high signal on the external control input the on-going test should quit
        /// </summary>
        public bool StopTestingOnExternalTrigger
        {
            // Read only at the start of ExecAsync, which then calls
            // EnableStopTestingOnExternalTrigger on the tester before any motion.
            get { return _stopTestingOnExternalTrigger; }
            set
            {
                if (_stopTestingOnExternalTrigger != value)
                {
                    _stopTestingOnExternalTrigger = value;
                    OnPropertyChanged("StopTestingOnExternalTrigger");
                }
            }
        }

        AutogradingSettings _autoGradingSettings;
        /// <summary>
        /// Autograding settings
        /// </summary>
        public AutogradingSettings AutoGradingSettings
        {
            get
            {
                return _autoGradingSettings;
            }

            set
            {
                // Compares by reference, like BasicCleanParameters, so only a different instance
                // raises PropertyChanged.
                if (!ReferenceEquals(_autoGradingSettings, value))
                {
                    _autoGradingSettings = value;
                    OnPropertyChanged("AutoGradingSettings");
                }
            }
        }
        #endregion

        #region IMethodWithTestSpeedDistance implementation
        /// <summary>
        /// Test speed
        /// </summary>
        public double TestSpeed
        {
            // Speed of the test move in DoActualTest. It is also passed to the loop-height
            // touchdown and return routines, and is the only property validated through
            // IDataErrorInfo.
            get;
            set;
        }

        /// <summary>
        /// Test distance
        /// </summary>
        public double TestDistance
        {
            // Signed distance in metres: positive is a pull and negative is a push (IsPushTest).
            // DoActualTest moves the test axis by its negation, and progress messages show 1e6
            // times its absolute value in µm.
            get;
            set;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public MethodPull()
        {
            // A default force of 20 gram-force, converted to SI by SiUnitsBase, seeds both
            // touchdown parameter sets and the loop-height parameters.
            // InitializeForceRangeDependenciesToDefault later rescales some of these to a sensor
            // range.
            var defaultForce = SiUnitsBase.FromGramForce(20.0);
            TouchdownParameters = TouchdownParameters.GetDefault(defaultForce);
            // The cleaning touchdown gets its own GetDefault call with the same default force as
            // the test touchdown.
            TouchdownParametersForCleaning = TouchdownParameters.GetDefault(defaultForce); ;

            // The pinch defaults have no hold time after closing, so DoActualTest skips the
            // tweezer hold wait unless HoldTime is changed.
            this.PinchParameters = new PinchParameters()
            {
                HoldTime = 0.0,
                Force = 1.0
            };

            LoopheightParameters = new Loopheight(defaultForce);
            SlopeParameters = new DetermineSlope();

            // Runs before AutoGradingSettings is created below, so the null-conditional
            // autograding check inside it does nothing during construction. It still forces
            // EnablePeakMeasurement on and prunes disallowed result definitions.
            VerifyTestResultDefinitions();

            // Make sure autograding settings exist
            if (AutoGradingSettings == null)
                AutoGradingSettings = new AutogradingSettings();
        }

        /// <summary>
        /// Clone constructor
        /// </summary>
        /// <param name="source"></param>
        public MethodPull(MethodPull source)
            : base(source)
        {
            // The parameter objects for touchdown, pinch, auto hook and loop height are rebuilt
            // through their copy constructors. BasicCleanParameters and AutoGradingSettings are
            // assigned as the same references, so edits to those two objects show in both the
            // source and the copy.
            EnableTouchdown = source.EnableTouchdown;
            TouchdownParameters = new TouchdownParameters(source.TouchdownParameters);
            // The cleaning touchdown parameters are copied as well.
            PullHeight = source.PullHeight;
            EnableTouchdownForCleaning = source.EnableTouchdownForCleaning;
            // A null cleaning parameter set stays null in the copy instead of being rebuilt.
            TouchdownParametersForCleaning = source.TouchdownParametersForCleaning != null
                ? new TouchdownParameters(source.TouchdownParametersForCleaning)
                : null;

            EnableTweezer = source.EnableTweezer;
            KeepTweezerClosed = source.KeepTweezerClosed;
            this.PinchParameters = new PinchParameters(source.PinchParameters);

            TestSpeed = source.TestSpeed;
            TestDistance = source.TestDistance;

            EnableEndOfTestDetection = source.EnableEndOfTestDetection;
            // The end-of-test detection object is copied through ICloneable, so a non-null source
            // must implement that interface for the cast to succeed. A null source gives null, and
            // a clone that is not an IEndOfTestDetection also ends as null through the as cast.
            this.EndOfTestDetection = ((ICloneable)source.EndOfTestDetection)?.Clone() as IEndOfTestDetection;

            AutoHookParameters = new AutoHookParameters(source.AutoHookParameters);

            // These assignments go through the property setters. Where a copied value differs from
            // the default, the copy raises PropertyChanged, and EnableLoopheight also runs
            // CheckTestResultType for the copied state.
            EnableLoopheight = source.EnableLoopheight;
            EnableForceMeasurementDuringLoopheight = source.EnableForceMeasurementDuringLoopheight;
            LoopheightParameters = new Loopheight(source.LoopheightParameters);

            EnableBasicClean = source.EnableBasicClean;
            BasicCleanParameters = source.BasicCleanParameters;
            EnableElaborateClean = source.EnableElaborateClean;
            IntervalElaborateClean = source.IntervalElaborateClean;

            TriggerOutputWhenForceExceeded = source.TriggerOutputWhenForceExceeded;
            TriggerForce = source.TriggerForce;
            StopTestingOnExternalTrigger = source.StopTestingOnExternalTrigger;

            AutoGradingSettings = source.AutoGradingSettings;
        }

        /// <summary>
        /// Verify TestResultDefintions
        /// </summary>
        public override void VerifyTestResultDefinitions()
        {
            // Peak measurement is switched on for every pull method before pruning, whatever value
            // was loaded or copied.
            EnablePeakMeasurement = true;
            // First removes definitions with disallowed result types. Then, when autograding
            // settings exist, they check their result types against the definitions that remain.
            Verify(notAllowedResultTypes);

            AutoGradingSettings?.VerifyAutogradingTestResultTypes(TestResultDefinitions);
        }

        /// <summary>
        /// Verify TestResultDefinitions
        /// </summary>
        /// <param name="notAllowedResultTypes"></param>
        public override void Verify(IEnumerable<TestResultType> notAllowedResultTypes)
        {
            // The Count check skips RemoveAll on an empty list. Definitions whose numeric result
            // type is at or above the fixed threshold, or which appear in the given set, are
            // removed in place from TestResultDefinitions.
            if (TestResultDefinitions.Count > 0)
                TestResultDefinitions.RemoveAll(t => (int)t.TestResultType >= 235 || notAllowedResultTypes.Contains(t.TestResultType));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Test string of IDataErrorInfo implementation for the whole object
        /// </summary>
        public override string Error
        {
            // Whole-object validation reflects only the test speed check; other properties
            // contribute no error text.
            get
            {
                return validateTestSpeed(TestSpeed);
            }
        }

        /// <summary>
        /// Test string of IDataErrorInfo implementation for the property names
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public override string this[string propertyName]
        {
            get
            {
                // Only TestSpeed has a rule. Every other property name returns null, which
                // IDataErrorInfo consumers treat as no error.
                if (propertyName == nameof(TestSpeed))
                {
                    return this.validateTestSpeed(this.TestSpeed);
                }

                return null;
            }
        }

        /// <summary>
        /// Helptext
        /// </summary>
        public override string HelpText
        {
            get { return Resources.Helptext_method; }
        }

        string _resourceDir;
        /// <summary>
        /// Resource directory
        /// </summary>
        public override string resourceDir
        {
            get
            {
                // The directory is resolved from the runtime type on first access and cached in
                // _resourceDir, so later reads reuse the same string.
                if (_resourceDir == null)
                    _resourceDir = Utils.TypeToResourceDirectoryInPackNotation(GetType());

                return _resourceDir;
            }
        }

        /// <summary>
        /// Pictogram location
        /// </summary>
        public override string pictogramLocation
        {
            get { return "resources/pullpush.png"; }
        }

        /// <summary>
        /// Pictogram location
        /// </summary>
        public override string pictogramForLightBackgroundLocation
        {
            get { return "resources/pullpush_combo.png"; }
        }

        /// <summary>
        /// Returns typeof(IMethodPull)
        /// </summary>
        public override Type MethodType
        {
            get
            {
                return typeof(IMethodPull);
            }
        }

        /// <summary>
        /// IMethodExportPull implementation
        /// </summary>
        double IMethodExportPull.PullHeightOffset
        { get { return this.PullHeight; } }

        /// <summary>
        /// IMethodExportPinch implementation
        /// </summary>
        double? IMethodExportPinch.PinchForce
        { get { return PinchParameters?.Force; } }

        /// <summary>
        /// Process IMethodAutoReplace
        /// </summary>
        /// <param name="tester"></param>
        public void PerformAutoReplace(ITester tester)
        {
            // Auto replace sequence: save the position, close the tweezer on the part, touch down
            // with the cleaning touchdown parameters, open the tweezer to release the part there,
            // and go back to the saved position at maximum speed. A null tester returns at once
            // without any action.
            if (tester == null)
                return;

            // disable joysticks
            bool joystickIsEnabled = false;

            // Any failure, including the missing-tweezer exception below, is passed to
            // Utils.HandleException and not rethrown. The finally block still restores the
            // joysticks.
            try
            {
                // Nothing happens unless touchdown for cleaning is enabled and has parameters.
                // Only then is the tweezer configuration checked; if it is unusable, a progress
                // message is reported instead of moving.
                if (EnableTouchdownForCleaning && (TouchdownParametersForCleaning != null))
                {
                    if (EnableTweezer && (PinchParameters != null))
                    {
                        // disable joysticks (for motorized stage only)
                        if (tester.JoysticksEnabled)
                        {
                            // joystickIsEnabled records that this method turned the joysticks off.
                            // The finally block turns them back on only in that case and leaves
                            // them alone if they were already off.
                            tester.EnableJoysticks(false);
                            joystickIsEnabled = true;
                        }

                        // save position
                        Position pos = tester.GetPosition();

                        // check for tweezer
                        var activeSensorAssembly = tester.CurrentlyActiveSensorAssembly;
                        ITweezer tweezer = null;

                        // The tweezer is looked up through the tool of the currently active sensor
                        // assembly. A tool that does not implement IHasTweezer leaves tweezer
                        // null, and the sequence then ends with NoTweezerException before any
                        // motion.
                        if (activeSensorAssembly.Tool is IHasTweezer hasTweezer)
                        {
                            tweezer = tester.GetTweezer(hasTweezer);
                        }

                        // Thrown before closing or moving, so a missing tweezer leaves the stage
                        // where it was.
                        if (tweezer == null)
                            throw new NoTweezerException("Auto replacement not possible. No tweezer available!", TesterApplicationErrors.NoTweezerAvailable);

                        // close tweezer
                        if (!tweezer.IsClosed)
                            tweezer.CloseTweezer(PinchParameters.CloseMaximally, PinchParameters.Force, PinchParameters.ClosingDistance);

                        // touchdown for cleaning
                        tester.FindSurface(TouchdownParametersForCleaning, CancellationToken.None);

                        // open tweezer
                        tweezer.OpenTweezer(PinchParameters.OpenMaximally, PinchParameters.OpeningDistance);

                        // wait for the tweezer
                        if (PinchParameters.HoldTime != 0)
                            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.5));

                        // go to the save position
                        tester.GotoPositionMaxSpeed(new PositionWithEnabledAxes(pos));
                    }
                    else
                    {
                        // Reached when cleaning touchdown is on but the tweezer is disabled or
                        // PinchParameters is null; no motion is made.
                        Utils.ReportProgress("Auto replacement not possible. Tweezer is disabled or the tweezer settings are not correct!");
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
            finally
            {
                if (joystickIsEnabled)
                {
                    // enable joysticks again
                    tester.EnableJoysticks(true);
                }
            }
        }

        /// <summary>
        /// Runs the measured motion. It closes the tweezer when enabled, arms the non-destructive
        /// limit and fallback detection, starts sampling if it is not running yet, moves the test
        /// axis by -TestDistance at TestSpeed, and holds. Its nested finally blocks always disarm
        /// the limits, log the end event, handle a detected fallback and open the tweezer, even
        /// when the move throws.
        /// </summary>
        private void DoActualTest(ITester tester, LinearAxis testAxis, MeasurementForce measurement, IMeasurementUnit measurementUnit, bool recordFullGraph)
        {
            // The sign of TestDistance picks the wording, with a negative distance reported as a
            // push test.
            string txt = IsPushTest() ? "Push test " : "Pull test ";

            // Checked before any motion, so an abort requested during earlier steps stops the run
            // here. action must already be set by StartExecute for this message.
            if (tester.AbortInProgress)
                throw new AbortedException("Aborted while " + action, SharedClassesApplicationErrors.UserAbort);

            // set performance parameters
            // for nominalForce
            double force = 0.0;

            // The nominal force passed to EnableNonDestructive is the active sensor assembly's
            // maximum value, or 0 when there is no measurement unit or no active assembly.
            if (measurementUnit != null)
            {
                var msa = measurementUnit.ActiveSensorAssembly;

                if (msa != null)
                    force = msa.MaxValue;
            }

            // for tweezer
            ITweezer tweezer = null;

            // The tweezer is closed only if it is open, so one kept closed after the previous test
            // (KeepTweezerClosed) is not closed again. A tool without IHasTweezer leaves tweezer
            // null, and both the closing and the later opening are skipped.
            if (EnableTweezer)
            {
                if (measurementUnit != null)
                {
                    var active = measurementUnit.ActiveSensorAssembly;

                    if (active != null)
                    {
                        if (active.Tool is IHasTweezer hasTweezer)
                        {
                            tweezer = tester.GetTweezer(hasTweezer);
                        }
                    }
                }

                if (tweezer != null)
                {
                    if (!tweezer.IsClosed)
                    {
                        tester.ReportProgressMethod(txt + $"step {++stepIndex}, closing tweezer");

                        // With pinch parameters, the close uses their force and distance and then
                        // waits HoldTime seconds. Without them, the tweezer's own default close is
                        // used and there is no hold.
                        if (PinchParameters != null)
                        {
                            tweezer.CloseTweezer(
                                PinchParameters.CloseMaximally,
                                PinchParameters.Force,
                                PinchParameters.ClosingDistance);

                            // Example: with a HoldTime of 0.5, the progress text reads Holding
                            // tweezer for 0.50 [s] and the thread sleeps half a second before the
                            // test continues.
                            if (PinchParameters.HoldTime != 0.0)
                            {
                                tester.ReportProgressMethod(txt + string.Format(CultureInfo.InvariantCulture, "Holding tweezer for {0:F2} [s]", PinchParameters.HoldTime));

                                LogTiming($"Hold tweezer for {PinchParameters.HoldTime} s", () =>
                                {
                                    Thread.Sleep(TimeSpan.FromSeconds(PinchParameters.HoldTime));
                                });
                            }
                        }
                        else
                        {
                            LogTiming("Close tweezer", () =>
                            {
                                tweezer.CloseTweezer();
                            });
                        }
                    }
                }

                // Abort is checked again after the tweezer steps, since they may include a hold.
                if (tester.AbortInProgress)
                    throw new AbortedException("Aborted while " + action, SharedClassesApplicationErrors.UserAbort);
            }

            // set non destructive
            if (!Destructive)
            {
                // Non-destructive mode needs a positive LimitForce for both directions. The sign
                // for a push is applied below, so a zero or negative entry is rejected instead of
                // being flipped.
                if (LimitForce <= 0.0)
                {
                    string msg = "Use a positive limit force for non destruct testing, even if this is a push test";
                    throw new MethodException(msg, TesterApplicationErrors.MethodError);
                }

                // Example: a LimitForce of 0.2 N with TestDistance -0.001 (a push) gives -0.2 N,
                // and the message also shows it divided by NewtonPerGramForce as gram-force. A
                // pull keeps +0.2 N. The last argument to EnableNonDestructive is true for a pull.
                var nondestructivelimit = IsPushTest()
                    ? -LimitForce
                    : LimitForce;

                tester.ReportProgressMethod(txt + string.Format(CultureInfo.InvariantCulture,
                    "step {0}, enable non destructive, " +
                   "LimitForce = {1:F4} [N] (= {2:F2} [gf])",
                   ++stepIndex,
                   nondestructivelimit,
                   nondestructivelimit / SiUnitsBase.NewtonPerGramForce));

                tester.EnableNonDestructive(force, nondestructivelimit, this.HoldTime, !IsPushTest());
            }

            // set fallback options
            if (EnableEndOfTestDetection)
            {
                // Only the fallback kind of end-of-test detection is armed here. Its direction
                // flag is true when TestDistance is negative, which is the push direction.
                if (EndOfTestDetection is EndOfTestDetectionFallback fallbackParameters)
                {
                    {
                        tester.ReportProgressMethod(txt + $"step {++stepIndex}, enable fallback");

                        bool direction = TestDistance < 0;

                        tester.EnableFallback(
                            fallbackParameters.ForceDifference,
                            direction);
                    }
                }
            }

            // Sampling starts here only when it is not already running. It is skipped when
            // recordFullGraph started it in StartExecute, and for every non-destructive
            // loop-height run, where PerformLoopHeightTouchUp is the only place that may start it.
            if (!recordFullGraph && !IsNonDestructiveLoopHeightMeasurement())
            {
                measurement.StartTime = DateTimeOffset.Now;
                StartSampling(tester, ref stepIndex, txt);
            }

            // The start event takes the tester's current sample index, marking where the test
            // motion begins in the recorded data. ExecAsync later uses
            // CheckMeasurementForTestStartedEvent on this measurement to choose how a failed run
            // is reported.
            AddMeasurementEvent(measurement, MeasurementEventType.TestExecutionStart, tester.GetCurrentIndex());

            // get temperature
            try
            {
                // A bogus temperature reading is reported as an expected exception, and the test
                // continues without a sensor temperature.
                measurement.SensorTemperature = tester.GetTemperatureOfForceSensor();
            }
            catch (BogusTemperatureMeasurementException ex)
            {
                Utils.HandleExpectedException(ex, false);
            }

            // perform test
            try
            {
                tester.ReportProgressMethod(txt + string.Format(CultureInfo.InvariantCulture,
                    "step {0}, {1} {2} [µm]", ++stepIndex, action, 1e6 * Math.Abs(TestDistance)));

                // Cleared before the move, so the check in the finally block reflects only a
                // fallback that occurs during this test.
                tester.FallbackDetected = false;

                // In non-destructive mode, an end-of-test event raised before moving means the
                // hold force was already exceeded. The test then stops with a specific error
                // instead of moving.
                if (!Destructive && tester.EndOfTestEventRaised())
                    throw new MethodException("Force sensor reports exceeds hold force before start", TesterApplicationErrors.ExceedHoldForceBeforeTest);

                // With touchdown, the start position is the one StartExecute saved after the
                // touchdown and pull-height move, not the current position after any hooking or
                // touch-up.
                if (((EnableTouchdown) && (TouchdownParameters != null)))
                {
                    measurement.StartPosition = touchdownPosition;
                }
                else
                {
                    measurement.StartPosition = tester.GetPosition();
                }

                // move to the actual test distance
                LogTiming("Move to test distance", () =>
                {
                    // Moves by the negated TestDistance. A pull distance of 0.001 m becomes a
                    // relative move of -0.001 m on the test axis, and a push distance of -0.001 m
                    // becomes +0.001 m.
                    tester.LinearAxisMoveRelative(testAxis, -TestDistance, TestSpeed);
                });

                // The hold phase is bracketed by start and end events at the current sample index.
                // Utils.Wait is given tester.AbortInProgress as its stop condition, so an abort
                // can end the hold early.
                if (HoldTime > 0)
                {
                    AddMeasurementEvent(measurement, MeasurementEventType.TestHoldPhaseStart, tester.GetCurrentIndex());

                    tester.ReportProgressMethod(txt + string.Format(CultureInfo.InvariantCulture,
                        "step {0}, holding for {1} [s]", ++stepIndex, HoldTime));

                    LogTiming($"Hold {HoldTime} s", () =>
                    {
                        Utils.Wait("Holding", TimeSpan.FromSeconds(HoldTime), () => tester.AbortInProgress);
                    });

                    AddMeasurementEvent(measurement, MeasurementEventType.TestHoldPhaseEnd, tester.GetCurrentIndex());
                }
            }
            catch (ToolProtectionLimitExceededException exc)
            {
                // A tool protection trip during the move or hold is rethrown as advice to use a
                // stronger sensor, keeping the original as inner exception; the finally block
                // below still runs.
                throw new AdviceToSelectHigherForceSensorException($"The force exceeded this sensor's (or tool's) limit. Consider using a stronger sensor or recalibration. While {action}", exc);
            }
            finally
            {
                // Nested try/finally, so the tweezer is opened even if disarming, event logging,
                // the optional clean move or finishing the measurement throws.
                try
                {
                    // Fallback is disabled whether or not it was armed above. Non-destructive mode
                    // is disabled only when it was enabled, that is when Destructive is false.
                    tester.DisableFallback();

                    // disable non destructive
                    if (!Destructive)
                        tester.DisableNonDestructive();

                    AddMeasurementEvent(measurement, MeasurementEventType.TestExecutionEnd, tester.GetCurrentIndex());

                    // check for fallback
                    if (tester.FallbackDetected)
                    {
                        // A detected fallback is logged at the tester's fallback sample index. The
                        // optional clean-surface move then runs unless an abort is pending.
                        Trace.WriteLine("FallbackDetected");
                        AddMeasurementEvent(measurement, MeasurementEventType.FallbackDetected, tester.SampleIndexFallback);

                        // determine if all conditions are met for an extra movement
                        if (!tester.AbortInProgress)
                        {
                            LogTiming("Do optional clean test area", () =>
                            {
                                DoOptionalCleanTestArea(tester);
                            });
                        }
                    }

                    // check if last position of the tool has to be added to graph
                    if (!IncludeReturnToStartPositionInGraph())
                        if (measurement != null)
                            FinishMeasurement(measurement, tester);
                }
                finally
                {
                    // open tweezer
                    if (tweezer != null && !KeepTweezerClosed && !EnableTouchdownForCleaning)
                    {
                        // The tweezer stays closed when KeepTweezerClosed is set, or when
                        // touchdown for cleaning is on, because PerformAutoReplace then touches
                        // down and opens it itself.
                        tester.ReportProgressMethod(txt + $"step {++stepIndex}, opening tweezer");

                        if (this.PinchParameters != null)
                        {
                            LogTiming("Open tweezer", () =>
                            {
                                tweezer.OpenTweezer(PinchParameters.OpenMaximally, PinchParameters.OpeningDistance);
                            });
                        }
                        else
                        {
                            LogTiming("Open tweezer", () =>
                            {
                                tweezer.OpenTweezer();
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Extra Z move after a fallback: moves by -MovementDistance at MovementSpeed, so a
        /// positive distance moves in the same direction as a pull moves the test axis. It needs
        /// the same condition chain as the CleanSurfaceDistance getter and does nothing otherwise.
        /// </summary>
        private void DoOptionalCleanTestArea(ITester tester)
        {
            if (EnableEndOfTestDetection && EndOfTestDetection != null)
            {
                Trace.WriteLine($"Fallback detected = {tester.FallbackDetected}");

                if (EndOfTestDetection is EndOfTestDetectionFallback fallbackParameters)
                {
                    if (fallbackParameters.EnableCleanSurface)
                    {
                        var cleanSurfaceParameters = fallbackParameters.CleanSurfaceParameters;

                        if (cleanSurfaceParameters != null)
                        {
                            tester.ReportProgressMethod($"Pull test step {++stepIndex}, clean the test area");

                            tester.LinearAxisMoveRelative(LinearAxis.Z,
                                -cleanSurfaceParameters.MovementDistance,
                                cleanSurfaceParameters.MovementSpeed);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs the loop-height touch-up and returns the Z value that StartExecute subtracts
        /// from the touchdown Z to get the loop height. It returns 0 without any motion when loop
        /// height is disabled, its parameters are missing or there is no measurement.
        /// </summary>
        private double PerformLoopHeightTouchUp(ITester tester, MeasurementForce measurement, PositionWithEnabledAxes startPosWithEnabledAxes, bool skipMeasurement, bool recordFullGraph, string prefix)
        {
            // check if loopheight is required
            if (!EnableLoopheight)
                return 0.0;

            if (LoopheightParameters == null)
                return 0.0;

            if (measurement == null)
                return 0.0;

            // Start new measurement
            if (EnableForceMeasurementDuringLoopheight && !skipMeasurement)
            {
                // With force measurement during the touch-up, the measured data starts here.
                // Sampling is started unless recordFullGraph already started it, and the start
                // event marks the beginning of this phase; a skipped measurement records nothing.
                if (!recordFullGraph)
                {
                    measurement.StartTime = DateTimeOffset.Now;
                    StartSampling(tester, ref stepIndex, prefix);
                }
                AddMeasurementEvent(measurement, MeasurementEventType.TestExecutionStart, tester.GetCurrentIndex());
            }

            // measure and store z position
            double zPosition = 0.0;

            // When no surface is found and force is being measured, the exception is stored on the
            // measurement and the current Z is used, so the loop-height calculation still runs.
            // Otherwise the inner exception, not the NoSurfaceDetectedException itself, is
            // rethrown with its original stack trace through ExceptionDispatchInfo.
            try
            {
                zPosition = LoopheightParameters.PerformTouchUp(tester, prefix);
            }
            catch (NoSurfaceDetectedException noSurfaceException)
            {
                if (EnableForceMeasurementDuringLoopheight)
                {
                    Utils.HandleExpectedException(noSurfaceException, true, false);
                    measurement.Ex = noSurfaceException;

                    // we don't know the loopheight, no surface detected. This happens in non destructive pull if the contact point is too high.
                    // Since force is measured, just use the current Z (zPosition) in this case so we can continue loopheight calculation and other checks.
                    zPosition = tester.GetPosition(true, true).z;
                }
                else
                {
                    // when no force measurement during loopheight is required, throw exception
                    ExceptionDispatchInfo.Capture(noSurfaceException.InnerException).Throw();
                }
            }

            // should this measurement's data be ignored (skip first measurement option checked and it's the first measurement)
            if (!skipMeasurement)
            {
                // check if need for a Destructive==true measurement
                if (IsNonDestructiveLoopHeightMeasurementWithSameForceForWireDetectAndLimitForce())
                {
                    // Reached when the touch-up itself is the measurement, that is a
                    // non-destructive run with WireDetectForce equal to LimitForce. The hold, end
                    // event and finish happen here instead of in DoActualTest, which StartExecute
                    // then skips, and the tool returns to the start position.
                    if (HoldTime > 0)
                    {
                        AddMeasurementEvent(measurement, MeasurementEventType.TestHoldPhaseStart, tester.GetCurrentIndex());

                        tester.ReportProgressMethod(prefix + string.Format(CultureInfo.InvariantCulture,
                            "step {0}, holding for {1} [s]", ++stepIndex, HoldTime));

                        LogTiming($"Hold {HoldTime} s", () =>
                        {
                            Utils.Wait("Holding", TimeSpan.FromSeconds(HoldTime), () => tester.AbortInProgress);
                        });

                        AddMeasurementEvent(measurement, MeasurementEventType.TestHoldPhaseEnd, tester.GetCurrentIndex());
                    }

                    AddMeasurementEvent(measurement, MeasurementEventType.TestExecutionEnd, tester.GetCurrentIndex());

                    if (!IncludeReturnToStartPositionInGraph())
                        FinishMeasurement(measurement, tester);

                    // When the return is not part of the graph, FinishMeasurement has closed the
                    // data just before this move, so the return is not recorded.
                    LoopheightParameters.ReturnToStartPositionAfterTouchup(tester, AutoHookParameters, TestSpeed, prefix, startPosWithEnabledAxes);
                }
                else if (!IsNonDestructiveLoopHeightMeasurement())
                {
                    // if one measurement is enough, return to the orginal position after measuring
                    LoopheightParameters.ReturnToStartPositionAfterTouchup(tester, AutoHookParameters, TestSpeed, prefix, startPosWithEnabledAxes);
                }
            }

            // A non-destructive run whose wire-detect force differs from LimitForce takes neither
            // branch above. The tool then stays where the touch-up ended, and DoActualTest
            // continues from that point. A skipped measurement also returns here without moving
            // back.
            return zPosition;
        }

        /// <summary>
        /// Do actual test
        /// </summary>
        /// <param name="tester"></param>
        /// <param name="measurementUnit"></param>
        /// <param name="recordFullGraph"></param>
        /// <returns></returns>
        public override Task<Tuple<bool, IMeasurement>> ExecAsync(ITester tester, IMeasurementUnit measurementUnit, bool recordFullGraph = false)
        {
            // Runs one test synchronously and returns an already completed task. Item1 is true
            // only for a skipped measurement. Item2 is the measurement when it should be stored,
            // or null after an abort, a skip, an exception before the test started, or an
            // exception in a loop-height run.
            ClearTestMessage();

            // Reset for each run, so FinishMeasurement works again for the new measurement object.
            measurementFinished = false;

            // Setting LimitForce to wire detect force is only allowed when measurement is non-destructive
            // This is already checked by the gui, but we need to check it before the method is executed as well
            LoopheightParameters?.VerifyAndSetWireDetectForce();

            // Trigger force and the external stop input are configured on the tester before the
            // first motion of the run.
            if (TriggerOutputWhenForceExceeded)
            {
                tester.SetTriggerForce(TriggerForce);
            }

            if (StopTestingOnExternalTrigger)
            {
                tester.EnableStopTestingOnExternalTrigger();
            }

            // Start-of-test cleaning is evaluated only when no abort is pending. A missing
            // measurement unit, active assembly or sensor makes EvaluateCleanOptions return
            // immediately.
            if (!tester.AbortInProgress)
                EvaluateCleanOptions(tester, measurementUnit?.ActiveSensorAssembly?.Sensor, true);

            // retrieve current position for current measurement
            tester.ReportProgressMethod($"step {++stepIndex}, retrieve current position");
            Position pos = tester.GetPosition();

            Trace.WriteLine($"startPos = {pos}");
            // The start position has X, Y and P disabled, so the later return-to-start and
            // loop-height returns do not move those axes. Its z also serves as the reference for
            // the auto-hook post-measurement steps.
            var startPosWithEnabledAxes = new PositionWithEnabledAxes(pos)
            {
                MoveX = false,
                MoveY = false,
                MoveP = false
            };

            bool skipMeasurement = false;
            // The measurement records the Z axis only, so the test axis taken from its Axes in
            // StartExecute and in the finally block is Z.
            MeasurementForce measurement = new MeasurementForce(tester, this, new List<LinearAxis>() { LinearAxis.Z }, DateTimeOffset.Now);

            try
            {
                // StartExecute returns true for a skipped measurement. The loop-height path
                // returns false after writing the loop-height result into the measurement.
                skipMeasurement = StartExecute(tester, measurementUnit, measurement, startPosWithEnabledAxes, recordFullGraph);

                // if this returns false, the original position is added after the execution of the rest of this function
                if (!IncludeReturnToStartPositionInGraph())
                    FinishMeasurement(measurement, tester);

                if (skipMeasurement)
                    return Task.FromResult(new Tuple<bool, IMeasurement>(true, null));
                else
                    return Task.FromResult(new Tuple<bool, IMeasurement>(false, measurement));
            }
            catch (Exception exc)
            {
                // Every exception is reported and stored on the measurement, and one of three
                // outcomes is chosen below; none of them rethrows.
                Utils.HandleException(exc);

                if (measurement != null)
                    measurement.Ex = exc;

                // do special treatment in case of user abort of trap in case of skip measurement
                if (exc is AbortedException abortedException && abortedException.Message.Contains(AbortedException.UserAbort))
                {
                    // if this returns false, the original position is added after the execution of the rest of this function
                    if (!IncludeReturnToStartPositionInGraph())
                        FinishMeasurement(measurement, tester);

                    // always say this to avoid confusion for the user
                    TestMessage = $"Measurement aborted by user. Abort button clicked in the status bar or Test button pressed during a test. Measurement is not stored.";
                    // A user abort is recognized by the UserAbort text in the exception message,
                    // and the run never returns data in that case.
                    return Task.FromResult(new Tuple<bool, IMeasurement>(false, null));
                }
                else if (skipMeasurement || !CheckMeasurementForTestStartedEvent(measurement))
                {
                    // if this returns false, the original position is added after the execution of the rest of this function
                    if (!IncludeReturnToStartPositionInGraph())
                        FinishMeasurement(measurement, tester);

                    // Reached when the measurement was skipped or
                    // CheckMeasurementForTestStartedEvent reports that the test had not started.
                    // The message names the exception type and states that nothing is stored.
                    TestMessage = $"Exception of type '{exc.GetType().Name}' occurred. " +
                        $"{(skipMeasurement ? "Measurement skipped" : $"Actual test not yet started before exception with message '{exc.Message}'")}. Measurement is not stored.";

                    return Task.FromResult(new Tuple<bool, IMeasurement>(false, null));
                }
                else
                {
                    // if this returns false, the original position is added after the execution of the rest of this function
                    if (!IncludeReturnToStartPositionInGraph())
                        FinishMeasurement(measurement, tester);

                    // The test had started. The measurement is returned for storing unless loop
                    // height is enabled, in which case null is returned and the message says a
                    // dummy measurement is stored.
                    TestMessage = $"Exception of type '{exc.GetType().Name}' occurred. Exception message: '{exc.Message}'. " +
                        $"{(EnableLoopheight ? "Dummy measurement will be stored" : "Measurement is stored but will be disabled")}.";

                    return Task.FromResult(new Tuple<bool, IMeasurement>(false, EnableLoopheight ? null : measurement));
                }
            }
            finally
            {
                // Post-test motion runs for every outcome, including aborts, because
                // AbortInProgress is cleared first. Errors here are handled without changing the
                // tuple already computed, and FinishMeasurement calls in this block still act on
                // the measurement object inside it.
                try
                {
                    // check if auto hook is enabled and still required
                    if (AutoHookParameters == null || (!AutoHookParameters.EnableAutoHook))
                    {
                        // reset abort request
                        tester.AbortInProgress = false;

                        if (MoveToolUpAfterTest)
                        {
                            LogTiming("Move tool up after test", () =>
                            {
                                Position pos2 = tester.GetPosition();

                                // Example: z = 0.002 with MoveToolUpAfterTestDistance = -0.0005
                                // gives 0.0015. A distance larger than z is clamped at 0, and only
                                // Z is enabled for this move.
                                pos2.z = Math.Max(0.0, pos2.z - Math.Abs(MoveToolUpAfterTestDistance));

                                var newLocation = new PositionWithEnabledAxes(pos2)
                                {
                                    MoveX = false,
                                    MoveY = false,
                                    MoveZ = true,
                                    MoveP = false
                                };

                                tester.GotoPositionMaxSpeed(newLocation);
                            });
                        }

                        if (EnableReturnToStartPosition && ReturnToStartPositionParameters != null)
                        {
                            tester.ReportProgressMethod($"step {++stepIndex}, stepping back to start position");

                            // The same speed is set for X, Y and Z, but only the axes enabled in
                            // startPosWithEnabledAxes take part in the move.
                            var velocity = new Velocity();
                            velocity.x = ReturnToStartPositionParameters.MovementSpeed;
                            velocity.y = ReturnToStartPositionParameters.MovementSpeed;
                            velocity.z = ReturnToStartPositionParameters.MovementSpeed;

                            LogTiming("Go back to start position", () =>
                            {
                                tester.GotoPosition(startPosWithEnabledAxes, velocity);
                            });

                            // add hold time
                            if (UseHoldTimeForCreepTest && (HoldTime > 0) && ReturnToStartPositionParameters.IncludeInGraph)
                            {
                                // Creep hold after the return, only when the return is part of the
                                // graph, so the hold data ends up in the same measurement before
                                // it is finished below.
                                AddMeasurementEvent(measurement, MeasurementEventType.TestHoldPhaseStart, tester.GetCurrentIndex());

                                tester.ReportProgressMethod(string.Format(CultureInfo.InvariantCulture,
                                    "step {0}, holding for {1} [s]", ++stepIndex, HoldTime));

                                LogTiming($"Hold {HoldTime} s", () =>
                                {
                                    Utils.Wait("Holding", TimeSpan.FromSeconds(HoldTime), () => tester.AbortInProgress);
                                });

                                AddMeasurementEvent(measurement, MeasurementEventType.TestHoldPhaseEnd, tester.GetCurrentIndex());
                            }

                            // check if last position of the tool has to be added to graph
                            if (IncludeReturnToStartPositionInGraph())
                                FinishMeasurement(measurement, tester);
                        }
                    }
                    else
                    {
                        // Auto-hook path. SanityCheck disables EnableReturnToStartPosition
                        // whenever auto hook is on, so here the post-measurement auto-hook routine
                        // does the moving back instead.
                        var testAxis = measurement.Axes.FirstOrDefault();

                        // reset abort request
                        tester.AbortInProgress = false;

                        // A rotation of 0 for a skipped measurement matches StartExecute, which
                        // skips the pre-measurement hook in that case. Otherwise the sign follows
                        // EnableRotateClockwise, the same sign StartExecute used before the test.
                        int rotationPitch = skipMeasurement ? 0 :
                                            AutoHookParameters.EnableRotateClockwise ? 90 : -90;

                        if (AutoHookParameters.EnablePositionAlongWire)
                        {
                            LogTiming("Auto Hook along wire post measurement", () =>
                            {
                                AutoHookParameters.AutoHookAlongWirePostMeasurement(tester, rotationPitch,
                                    testAxis,
                                    startPosWithEnabledAxes.z);
                            });
                        }
                        else
                        {
                            LogTiming("Auto Hook across wire post measurement", () =>
                            {
                                AutoHookParameters.AutoHookAcrossWirePostMeasurement(tester, rotationPitch,
                                    testAxis,
                                    startPosWithEnabledAxes.z);
                            });
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Errors in post-test motion are only reported. The end-of-test cleaning below
                    // still runs, unless an abort arrived during these steps.
                    Utils.HandleException(exc);
                }
                finally
                {
                    // check abort, to not overwrite it
                    if (!tester.AbortInProgress)
                        EvaluateCleanOptions(tester, measurementUnit?.ActiveSensorAssembly?.Sensor, false);
                }
            }
        }

        /// <summary>
        /// True only for a non-destructive run with loop height enabled and parameters present. It
        /// decides whether DoActualTest starts sampling itself and whether the touch-up returns to
        /// the start position.
        /// </summary>
        private bool IsNonDestructiveLoopHeightMeasurement()
        {
            if (Destructive == true) // not allowed
                return false;

            if (EnableLoopheight == false)
                return false;

            if (LoopheightParameters == null)
                return false;

            return true;
        }

        /// <summary>
        /// Exact double comparison of WireDetectForce and LimitForce. When they are equal, the
        /// touch-up already applies the limit force, so StartExecute skips DoActualTest and
        /// PerformLoopHeightTouchUp completes the measurement.
        /// </summary>
        private bool IsNonDestructiveLoopHeightMeasurementWithSameForceForWireDetectAndLimitForce()
        {
            if (IsNonDestructiveLoopHeightMeasurement() == false)
                return false;

            // if wire detect force is the same as limit force, no need to do an additional measurement
            return LoopheightParameters.WireDetectForce == LimitForce;
        }

        /// <summary>
        /// Main sequence of a run, returning true only when the loop-height parameters mark this
        /// measurement as skipped. In order: set action, check the auto-hook Z preconditions,
        /// update the P-axis correction, null the sensor, optionally start sampling, do touchdown
        /// and pull height, raise the tool protection limits and prepare the stages. It then takes
        /// one of three paths (no auto hook, auto hook along the wire, auto hook across it), each
        /// running loop-height touchdown, touch-up and DoActualTest, and finally stores the
        /// loop-height result.
        /// </summary>
        bool StartExecute(ITester tester, IMeasurementUnit measurementUnit, MeasurementForce measurement, PositionWithEnabledAxes startPosWithEnabledAxes, bool recordFullGraph)
        {
            action = IsPushTest() ? "pushing" : "pulling";
            string prefix = IsPushTest() ? "Push test " : "Pull test ";

            Utils45.GetNameOfCallingFunction();
            Utils45.LogFunctionCall(this);

            if (tester.AbortInProgress)
                throw new AbortedException("Aborted while " + action, SharedClassesApplicationErrors.UserAbort);

            if (AutoHookParameters != null &&
                AutoHookParameters.EnableAutoHook &&
                AutoHookParameters.EnableAutoHookZHeight)
            {
                LogTiming("Test Z to Auto Hook height preconditions", () =>
                {
                    tester.TestZToAutoHookHeightPreConditions();
                });
            }

            // update concentricity correction vector for accurate movement on axis P
            if (AutoHookParameters != null &&
                measurementUnit.AxisP != null &&
                measurementUnit.AxisP.ConcentricityCorrectionVector != null)
            {
                {
                    // The P-axis concentricity correction vector and rotational velocity factor
                    // are copied into the auto-hook parameters before any auto-hook motion uses
                    // them. measurementUnit is dereferenced here and again below without a null
                    // check, so it must not be null when this method runs.
                    AutoHookParameters.ConcentricityCorrectionParameters = measurementUnit.AxisP.ConcentricityCorrectionVector;
                    AutoHookParameters.RotationalVelocityCorrectionFactor =
                        measurementUnit.AxisP.ConcentricityCorrectionRotVelocityFactor;
                }
            }

            // test step index
            stepIndex = 0;

            // optional null the force sensor
            if (PerformNullingBeforeTest)
            {
                // Step numbering restarts at zero just above, so nulling, or its skip message, is
                // always reported as step 1.
                NullSensor(tester, measurement, ++stepIndex, prefix, "null force sensor");
            }
            else
            {
                tester.ReportProgressMethod(prefix + $"step {++stepIndex}, null force sensor skipped");
            }

            // start sampling if required
            if (recordFullGraph)
            {
                // With recordFullGraph, sampling starts before the touchdown, so the touchdown,
                // hook and loop-height phases are in the data too. The touchdown events below
                // receive the same flag.
                LogTiming("Start sampling", () =>
                {
                    StartSampling(tester, ref stepIndex, prefix);
                });
            }

            if (tester.AbortInProgress)
                throw new AbortedException("Aborted while " + action, SharedClassesApplicationErrors.UserAbort);

            // optional found surface (touchdown)
            if (((EnableTouchdown) && (TouchdownParameters != null)))
            {
                // Touchdown finds the surface with TouchdownParameters and may then move by
                // -PullHeight. The position reached afterwards is saved as touchdownPosition,
                // which DoActualTest uses as the measurement's start position.
                tester.ReportProgressMethod(prefix + $"step {++stepIndex}, performing touchdown");
                AddMeasurementEvent(measurement, MeasurementEventType.TouchdownExecutionStart, tester.GetCurrentIndex(), recordFullGraph);

                LogTiming("Perform touchdown", () =>
                {
                    tester.FindSurface(TouchdownParameters, CancellationToken.None);
                });

                AddMeasurementEvent(measurement, MeasurementEventType.TouchdownExecutionEnd, tester.GetCurrentIndex(), recordFullGraph);

                // optional move to the pull height
                if (this.PullHeight != 0.0)
                {
                    tester.ReportProgressMethod(prefix + $"step {++stepIndex}, moving to pull height");

                    LogTiming("Move to pull height", () =>
                    {
                        tester.LinearAxisMoveRelative(
                            LinearAxis.Z,
                           -PullHeight,
                            tester.SpeedToShearHeight);
                    });
                }

                // save touchdown position
                touchdownPosition = tester.GetPosition();
            }

            if (tester.AbortInProgress)
                throw new AbortedException("Aborted while " + action, SharedClassesApplicationErrors.UserAbort);

            // from here the machine should be closer to the DutSubstrate (touchdown performed)
            // set the tool protection limit appropriately
            Utils.ReportProgress(prefix + $"step {++stepIndex}, increase the tool protection limits appropriately");
            // The tool protection limits are raised only after the touchdown, once the tool is
            // close to the substrate, and before the stages are prepared.
            tester.SetToolProtectionLimits(true, true, "actual test starts");

            // prepare stages
            Utils.ReportProgress(prefix + $"step {++stepIndex}, increasing power to the stages");

            // Stage preparation uses the active sensor assembly's maximum value, or 100 gram-force
            // when there is no active assembly.
            double maxForce = SiUnitsBase.FromGramForce(100.0);
            var active = measurementUnit.ActiveSensorAssembly;

            if (active != null)
                maxForce = active.MaxValue;

            LogTiming("Prepare stages", () =>
            {
                tester.PrepareStages(
                    maxForce,
                    measurement.Axes);
            });

            // get touchdown z position(used for loopheight calcultion)
            double surfaceZPosition = 0.0;

            // wire stretch elongation
            double wireStretchElongation = 0.0;

            // skip measurement from skip first measurement
            bool skipMeasurement = false;

            // test axis. note that only the first axis of measurement.Axes is used, in case of a coordinate test there's only one test axis
            var testAxis = measurement.Axes.FirstOrDefault();

            // optional auto hooking
            if (AutoHookParameters == null || (!AutoHookParameters.EnableAutoHook))
            {
                // optional try to pull along wire
                if (EnableLoopheight && LoopheightParameters != null)
                {
                    // Without auto hook, the skip decision comes from the loop-height parameters.
                    // Their touchdown runs even for a skipped measurement, receiving the skip
                    // flag, before the skip check below returns.
                    skipMeasurement = LoopheightParameters.SkipMeasurement();
                    surfaceZPosition = LoopheightParameters.PerformTouchdown(tester, AutoHookParameters, TestSpeed, prefix, startPosWithEnabledAxes, skipMeasurement);
                }

                if (skipMeasurement)
                {
                    // A skipped measurement is finished here and true is returned. No test motion
                    // is made, and ExecAsync reports the run as skipped.
                    FinishMeasurement(measurement, tester);
                    return true;
                }

                if (EnableLoopheight)
                {
                    // The touch-up result is the Z to subtract from the touchdown Z. DoActualTest
                    // follows unless the touch-up itself was the measurement.
                    wireStretchElongation = PerformLoopHeightTouchUp(tester, measurement, startPosWithEnabledAxes, skipMeasurement, recordFullGraph, prefix);

                    // check if need for a Destructive==true measurement
                    if (!IsNonDestructiveLoopHeightMeasurementWithSameForceForWireDetectAndLimitForce())
                        DoActualTest(tester, testAxis, measurement, measurementUnit, recordFullGraph);
                }
                else
                {
                    DoActualTest(tester, testAxis, measurement, measurementUnit, recordFullGraph);
                }
            }
            else
            {
                Utils.ReportProgress(prefix + $"step {++stepIndex}, {AutoHookParameters.ToString()} ");

                // 90 for clockwise and -90 otherwise, passed to the pre-measurement routine.
                // ExecAsync passes the same sign to the post-measurement routine.
                var rotationPitch = AutoHookParameters.EnableRotateClockwise ? 90.0 : -90.0;

                autohookStep = 0;

                if (AutoHookParameters.EnablePositionAlongWire)
                {
                    if (EnableLoopheight && LoopheightParameters != null)
                    {
                        skipMeasurement = LoopheightParameters.SkipMeasurement();
                    }

                    if (EnableLoopheight && LoopheightParameters != null)
                    {
                        // Along the wire with loop height enabled, the auto-hook Z height step
                        // runs before hooking, even for a skipped measurement. The across-wire
                        // branch has no such step.
                        LogTiming("Auto Hook Z Height", () =>
                        {
                            AutoHookParameters.AutoHookZHeight(tester, LinearAxis.Z);
                        });
                    }

                    // Auto Hook pre measurement
                    if (skipMeasurement == false)
                    {
                        // Hooking is skipped for a skipped measurement, which matches the rotation
                        // of 0 that ExecAsync uses afterwards.
                        LogTiming("Auto Hook along wire premeasurement", () =>
                        {
                            AutoHookParameters.AutoHookAlongWirePreMeasurement(tester, testAxis, rotationPitch);
                        });
                        tester.ReportProgressMethod($"  auto hook step {++autohookStep}: start {action}");
                    }

                    // optional try to pull along wire
                    if (EnableLoopheight && LoopheightParameters != null)
                    {
                        LogTiming("Perform touchdown", () =>
                        {
                            surfaceZPosition = LoopheightParameters.PerformTouchdown(tester, AutoHookParameters, TestSpeed, prefix, startPosWithEnabledAxes, skipMeasurement);
                        });
                    }

                    if (skipMeasurement)
                    {
                        FinishMeasurement(measurement, tester);
                        return true;
                    }

                    if (EnableLoopheight)
                    {
                        wireStretchElongation = PerformLoopHeightTouchUp(tester, measurement, startPosWithEnabledAxes, skipMeasurement, recordFullGraph, prefix);

                        // check if need for a Destructive==true measurement
                        if (!IsNonDestructiveLoopHeightMeasurementWithSameForceForWireDetectAndLimitForce())
                            DoActualTest(tester, testAxis, measurement, measurementUnit, recordFullGraph);
                    }
                    else
                    {
                        DoActualTest(tester, testAxis, measurement, measurementUnit, recordFullGraph);
                    }
                }
                else
                {
                    // Across the wire, the order is the same as in the along-wire branch, but
                    // without the Z height step.
                    if (EnableLoopheight && LoopheightParameters != null)
                    {
                        skipMeasurement = LoopheightParameters.SkipMeasurement();
                    }

                    // Auto Hook pre measurement
                    if (skipMeasurement == false)
                    {
                        LogTiming("Auto Hook across wire premeasurement", () =>
                        {
                            AutoHookParameters.AutoHookAcrossWirePreMeasurement(tester, testAxis, rotationPitch);
                        });
                        tester.ReportProgressMethod($"  auto hook step {++autohookStep}: start {action}");
                    }

                    // optional try to pull along wire
                    if (EnableLoopheight && LoopheightParameters != null)
                    {
                        LogTiming("Perform touchdown", () =>
                        {
                            surfaceZPosition = LoopheightParameters.PerformTouchdown(tester, AutoHookParameters, TestSpeed, prefix, startPosWithEnabledAxes, skipMeasurement);
                        });
                    }

                    if (skipMeasurement)
                    {
                        FinishMeasurement(measurement, tester);
                        return true;
                    }

                    if (EnableLoopheight)
                    {
                        wireStretchElongation = PerformLoopHeightTouchUp(tester, measurement, startPosWithEnabledAxes, skipMeasurement, recordFullGraph, prefix);

                        // check if need for a Destructive==true measurement
                        if (!IsNonDestructiveLoopHeightMeasurementWithSameForceForWireDetectAndLimitForce())
                            DoActualTest(tester, testAxis, measurement, measurementUnit, recordFullGraph);
                    }
                    else
                    {
                        DoActualTest(tester, testAxis, measurement, measurementUnit, recordFullGraph);
                    }
                }
            }

            // From here on skipMeasurement is always false, since each path above returns true as
            // soon as it is set.
            Utils.ReportProgress(prefix + $"step {++stepIndex}, {(IsPushTest() ? "push" : "pull")} test finished");

            // report loopheight only if force measurement during loopheight was requested
            // otherwise the loop height calc is incorrect since the SurfaceZPosition is just the wire contact position
            if (EnableLoopheight)
            {
                // The loop-height input is the touchdown Z minus the touch-up Z. Example: 0.0030 -
                // 0.0026 gives nH = 0.0004, which CalculateLoopheight turns into LoopHeight. Any
                // earlier LoopHeight result on the measurement is replaced, never duplicated, and
                // the method then returns false.
                var nH = surfaceZPosition - wireStretchElongation;

                LoopHeight = LoopheightParameters.CalculateLoopheight(nH);

                Trace.WriteLine($"Loop height: {1e6 * LoopHeight} [µm]");

                // TestResults is created when missing, so the loop-height result can always be
                // added.
                if (measurement.TestResults == null)
                    measurement.TestResults = new List<ITestResult>();

                // erase an existing loop height measurement
                if (measurement.TestResults.Exists(t => t.TestResultType == TestResultType.LoopHeight))
                    measurement.TestResults.RemoveAll(t => t.TestResultType == TestResultType.LoopHeight);

                // add the new loop height measurement
                measurement.TestResults.Add(new TestResultSingleDouble() { TestResultType = TestResultType.LoopHeight, Value = LoopHeight });

                // ignore data
                return false;
            }

            // not executed yet, so return skipMeasurement result
            return skipMeasurement;
        }

        /// <summary>
        /// Cleans the tool by test count. Basic cleaning runs at the start or the end of the
        /// method, depending on PerformAtStartOfTestMethod, when NrOfTests is a multiple of
        /// Interval; elaborate cleaning runs only at the end, using IntervalElaborateClean.
        /// Example: an Interval of 10 cleans at NrOfTests 0, 10 and 20 but not at 25. An interval
        /// of 0 or less disables that option.
        /// </summary>
        private void EvaluateCleanOptions(ITester tester, ISensor sensor, bool startOfTest)
        {
            if (sensor == null)
                return;

            if (EnableBasicClean && BasicCleanParameters != null && BasicCleanParameters.Interval > 0)
            {
                if (startOfTest == BasicCleanParameters.PerformAtStartOfTestMethod)
                {
                    if (sensor.NrOfTests % BasicCleanParameters.Interval == 0)
                    {
                        tester.CleanTool(CancellationToken.None);
                    }
                }
            }

            // Elaborate cleaning also requires PinchParameters, which it passes to
            // PerformCleanToolProcess.
            if ((!startOfTest) && EnableElaborateClean && (IntervalElaborateClean > 0) && PinchParameters != null)
            {
                if (sensor.NrOfTests % IntervalElaborateClean == 0)
                {
                    tester.PerformCleanToolProcess(sensor, PinchParameters);
                }
            }
        }

        /// <summary>
        /// Finishes the measurement at most once per run through measurementFinished, so repeated
        /// calls within a run do nothing after the first.
        /// </summary>
        private void FinishMeasurement(MeasurementForce measurement, ITester tester)
        {
            if (measurementFinished == false)
            {
                measurement.FinishMeasurement(tester);
                measurementFinished = true;
            }
        }

        /// <summary>
        /// Get user control in the main graphics user interface
        /// </summary>
        /// <param name="userRightsEvaluator"></param>
        /// <param name="testerSupportForEditingMethods"></param>
        /// <returns></returns>
        public override UIElement GetUserControlMethod(IUserRightsEvaluator userRightsEvaluator, ITesterSupportForEditingMethods testerSupportForEditingMethods)
        {
            return new MethodPullView(this, userRightsEvaluator, testerSupportForEditingMethods);
        }

        /// <summary>
        /// Get user control for autograding
        /// </summary>
        /// <param name="resultcodeGroup"></param>
        /// <param name="dataProviderInterface"></param>
        /// <returns></returns>
        public override UIElement GetUserControlAutograding(ISPCResultcodeGroup resultcodeGroup, ISPCDataProviderInterface dataProviderInterface)
        {
            // Make sure autograding settings exist
            if (AutoGradingSettings == null)
                AutoGradingSettings = new AutogradingSettings();

            // The view model is built around this method's AutoGradingSettings, which is created
            // first if missing.
            var viewModelAutogradingSettings = new ViewModelAutogradingSettings(AutoGradingSettings, this, resultcodeGroup, dataProviderInterface, true);

            return new ViewAutogradingSettings() { DataContext = viewModelAutogradingSettings };
        }

        /// <summary>
        /// Initialize force range depending parameters
        /// </summary>
        /// <param name="forceRange"></param>
        public override void InitializeForceRangeDependenciesToDefault(double forceRange)
        {
            // Rescales force-dependent defaults to a sensor range. Example: a forceRange of 1 N
            // gives a LimitForce of 0.5 N and touchdown, loop-height landing and fallback sample
            // forces of 0.1 N each. TouchdownParameters and EndOfTestDetection are replaced, while
            // the loop-height touchdown is changed in place.
            LimitForce = 0.5 * forceRange;
            TouchdownParameters = TouchdownParameters.GetDefault(0.1 * forceRange);

            if (this.LoopheightParameters != null)
            {
                var touchdown = LoopheightParameters.LoopheightTouchdown;

                if (touchdown != null)
                    touchdown.LandingForce = 0.1 * forceRange;
            }

            EndOfTestDetection = EndOfTestDetectionFallback.GetEndOfTestDetectionSample(0.1 * forceRange);
        }

        /// <summary>
        /// Reset paramerters
        /// </summary>
        public override void ResetParameters()
        {
            // Clears run state: the saved touchdown position and the loop-height state. When auto
            // hook is on, it also restores the three auto-hook flags that ReadXml saved.
            base.ResetParameters();
            this.touchdownPosition = null;

            if (LoopheightParameters != null)
            {
                LoopheightParameters.Reset();
            }

            if (AutoHookParameters != null && AutoHookParameters.EnableAutoHook)
            {
                AutoHookParameters.EnableRotateClockwise = clockWise;
                AutoHookParameters.EnablePositionAlongWire = alongWire;
                AutoHookParameters.EnableAutoHookZHeight = useLowerLimit;
            }
        }

        /// <summary>
        /// Get sample method
        /// </summary>
        /// <returns></returns>
        public override IMethod GetSampleMethod()
        {
            // Uses a nominal force of 50 gram-force, without a tweezer or touchdown.
            return GetSampleMethod("sample pull method", SiUnitsBase.FromGramForce(50.0));
        }

        /// <summary>
        /// Get sample methods
        /// </summary>
        /// <returns></returns>
        public override List<IMethod> GetSampleMethods()
        {
            // Ready-made methods for common wire and ribbon sizes and for tweezer cold bump pulls.
            // Distances are in metres (0.0015 is 1.5 mm, 25e-6 is 25 µm), and samples without an
            // explicit TestDistance keep the 1 mm default from GetSampleMethod.
            var samples = new List<IMethod>();

            var sample1 = GetSampleMethod("Pull 25 µm gold wire", SiUnitsBase.FromGramForce(2.0));
            sample1.TestDistance = 0.0015;
            sample1.LoopheightParameters.WireDiameter = 25e-6;
            sample1.LoopheightParameters.HookDiameter = 75e-6;
            samples.Add(sample1);

            var sample2 = GetSampleMethod("Pull 25 µm aluminum wire", SiUnitsBase.FromGramForce(3.0));
            sample2.LoopheightParameters.WireDiameter = 25e-6;
            sample2.LoopheightParameters.HookDiameter = 75e-6;
            samples.Add(sample2);

            var sample3 = GetSampleMethod("Pull 150 µm aluminum wire", SiUnitsBase.FromGramForce(50.0));
            sample3.TestDistance = 0.0015;
            sample3.LoopheightParameters.WireDiameter = 150e-6;
            sample3.LoopheightParameters.HookDiameter = 400e-6;
            samples.Add(sample3);

            var sample4 = GetSampleMethod("Pull 500 µm aluminum wire", SiUnitsBase.FromGramForce(200.0));
            sample4.TestDistance = 0.003;
            sample4.LoopheightParameters.WireDiameter = 500e-6;
            sample4.LoopheightParameters.HookDiameter = 1500e-6;
            samples.Add(sample4);

            var sample5 = GetSampleMethod("Pull 100x1000 µm aluminum ribbon", SiUnitsBase.FromGramForce(150.0));
            sample5.TestDistance = 0.003;
            sample5.LoopheightParameters.WireDiameter = 100e-6;
            sample5.LoopheightParameters.HookDiameter = 500e-6;
            samples.Add(sample5);

            var sample6 = GetSampleMethod("Pull 200x2000 µm aluminum ribbon", SiUnitsBase.FromGramForce(1000.0));
            sample6.TestDistance = 0.003;
            sample6.LoopheightParameters.WireDiameter = 200e-6;
            sample6.LoopheightParameters.HookDiameter = 500e-6;
            samples.Add(sample6);

            // Cold bump samples pass enableTweezer, which also turns on touchdown. They set pinch
            // force and hold time and a 0.5 mm surface search distance, changing the existing
            // parameter objects in place.
            var sample7 = GetSampleMethod("Cold bump pull 100 µm ball", SiUnitsBase.FromGramForce(10.0), true);
            sample7.TestDistance = 0.0005;
            sample7.TouchdownParameters.MaxDistanceFindSurface = 0.0005;
            sample7.PinchParameters.Force = SiUnitsBase.FromGramForce(20.0);
            sample7.PinchParameters.HoldTime = 0.5;
            samples.Add(sample7);

            var sample8 = GetSampleMethod("Cold bump pull 300 µm ball", SiUnitsBase.FromGramForce(200.0), true);
            sample8.TestDistance = 0.0008;
            sample8.TouchdownParameters.MaxDistanceFindSurface = 0.0005;
            sample8.PinchParameters.Force = SiUnitsBase.FromGramForce(350.0);
            sample8.PinchParameters.HoldTime = 1.0;
            samples.Add(sample8);

            var sample9 = GetSampleMethod("Cold bump pull 450 µm ball", SiUnitsBase.FromGramForce(500.0), true);
            sample9.TestDistance = 0.0011;
            sample9.TouchdownParameters.MaxDistanceFindSurface = 0.0005;
            sample9.TouchdownParameters.LandingForce = SiUnitsBase.FromGramForce(150.0);
            sample9.PinchParameters.Force = SiUnitsBase.FromGramForce(800.0);
            sample9.PinchParameters.HoldTime = 1.5;
            samples.Add(sample9);

            var sample10 = GetSampleMethod("Cold bump pull 500 µm ball", SiUnitsBase.FromGramForce(500.0), true);
            sample10.TestDistance = 0.0011;
            sample10.TouchdownParameters.MaxDistanceFindSurface = 0.0005;
            sample10.TouchdownParameters.LandingForce = SiUnitsBase.FromGramForce(150.0);
            sample10.PinchParameters.Force = SiUnitsBase.FromGramForce(1100.0);
            sample10.PinchParameters.HoldTime = 2.0;
            samples.Add(sample10);

            var sample11 = GetSampleMethod("Cold bump pull 750 µm ball", SiUnitsBase.FromGramForce(1100.0), true);
            sample11.TestDistance = 0.0012;
            sample11.TouchdownParameters.MaxDistanceFindSurface = 0.0005;
            sample11.TouchdownParameters.LandingForce = SiUnitsBase.FromGramForce(300.0);
            sample11.PinchParameters.Force = SiUnitsBase.FromGramForce(2300.0);
            sample11.PinchParameters.HoldTime = 2.0;
            samples.Add(sample11);

            return samples;
        }

        /// <summary>
        /// Check for sensor suitability
        /// </summary>
        /// <param name="sensor"></param>
        /// <returns></returns>
        public override bool IsSensorSuitable(ISensor sensor)
        {
            // Only sensors implementing IPullSensor are accepted, for both pull and push
            // distances.
            if (sensor is IPullSensor)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A positive test distance is a positive test direction
        /// </summary>
        /// <returns></returns>
        public override bool HasPositiveTestDirection()
        {
            // Zero counts as positive, matching IsPushTest, which treats only negative distances
            // as a push.
            if (TestDistance < 0)
                return false;

            return true;
        }
        #endregion

        #region Xml serialization
        /// <summary>
        /// Xml reading
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlReader reader)
        {
            // Legacy flat elements below write straight into AutoHookParameters and
            // LoopheightParameters, so both are created before reading if they are missing.
            if (AutoHookParameters == null)
                AutoHookParameters = new AutoHookParameters();

            if (this.LoopheightParameters == null)
                LoopheightParameters = new Loopheight();

            // Reads until the closing Method element, then runs SanityCheck and
            // VerifyTestResultDefinitions before returning. Unknown elements go to ReadXMLElement.
            // If the stream ends before that element, neither check runs.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "EnableTouchdown":
                                EnableTouchdown = bool.Parse(reader.ReadString());
                                break;

                            case "TouchdownParameters":
                                // A GetTypeException while reading the typed element is handled
                                // and the previous value kept. A value of another
                                // ITouchdownParameters type becomes null through the as cast.
                                try
                                {
                                    var tmp = reader.Read<ITouchdownParameters>();
                                    TouchdownParameters = tmp as TouchdownParameters;
                                }
                                catch (GetTypeException exc)
                                {
                                    Utils.HandleException(exc);
                                }
                                break;

                            case "PullHeight":
                                PullHeight = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case "EnableTouchdownForCleaning":
                                EnableTouchdownForCleaning = bool.Parse(reader.ReadString());
                                break;

                            case "TouchdownParametersForCleaning":
                                try
                                {
                                    var tmp = reader.Read<ITouchdownParameters>();
                                    TouchdownParametersForCleaning = tmp as TouchdownParameters;
                                }
                                catch (GetTypeException exc)
                                {
                                    Utils.HandleException(exc);
                                }
                                break;

                            case "EnableTweezer":
                                EnableTweezer = bool.Parse(reader.ReadString());
                                break;

                            case "KeepTweezerClosed":
                                KeepTweezerClosed = bool.Parse(reader.ReadString());
                                break;

                            case "PinchParameters":
                                try
                                {
                                    PinchParameters = reader.Read<PinchParameters>();
                                }
                                catch (GetTypeException exc)
                                {
                                    Utils.HandleException(exc);
                                }
                                break;

                            // Older element names map onto TestDistance. All doubles are parsed
                            // with the invariant culture to match the round-trip format WriteXml
                            // uses.
                            case "MaxTestDistance":
                            case "MaxPullDistance":
                            case "TestDistance":
                                TestDistance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            // Older speed element names map onto TestSpeed.
                            case "TestVelocity":
                            case "PullVelocity":
                            case "TestSpeed":
                                TestSpeed = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case "EnableEndOfTestDetection":
                                EnableEndOfTestDetection = bool.Parse(reader.ReadString());
                                break;

                            case "EndOfTestDetection":
                                try
                                {
                                    EndOfTestDetection = reader.Read<IEndOfTestDetection>();
                                }
                                catch (GetTypeException exc)
                                {
                                    Utils.HandleException(exc);
                                }
                                break;

                            case "AutoHookParameters":
                                try
                                {
                                    AutoHookParameters = reader.Read<AutoHookParameters>();
                                }
                                catch (GetTypeException exc)
                                {
                                    Utils.HandleException(exc);
                                }

                                // The auto-hook flags are copied into the saved fields only when
                                // auto hook is enabled in this element, for ResetParameters to
                                // restore later. The legacy flag elements below change
                                // AutoHookParameters without updating these fields.
                                if (AutoHookParameters != null && AutoHookParameters.EnableAutoHook)
                                {
                                    alongWire = AutoHookParameters.EnablePositionAlongWire;
                                    clockWise = AutoHookParameters.EnableRotateClockwise;
                                    useLowerLimit = AutoHookParameters.EnableAutoHookZHeight;
                                }
                                break;

                            // Legacy elements from the flat format. They need AutoHookParameters
                            // to exist, which the start of ReadXml ensures.
                            case "EnableAutomation":
                            case "EnableAutohook":
                                AutoHookParameters.EnableAutoHook = bool.Parse(reader.ReadString());
                                break;

                            case "EnableLowerLimit":
                                AutoHookParameters.EnableAutoHookZHeight = bool.Parse(reader.ReadString());
                                break;

                            case "RotateClockWise":
                                AutoHookParameters.EnableRotateClockwise = bool.Parse(reader.ReadString());
                                break;

                            case "PositionedAlongWire":
                                AutoHookParameters.EnablePositionAlongWire = bool.Parse(reader.ReadString());
                                break;

                            case "EnableLoopheight":
                                EnableLoopheight = bool.Parse(reader.ReadString());
                                break;

                            case "EnableForceMeasurementDuringLoopheight":
                                EnableForceMeasurementDuringLoopheight = bool.Parse(reader.ReadString());
                                break;

                            case "LoopheightParameters":
                                {
                                    // Loop-height parameters are read into a fresh object, which
                                    // then replaces the one created at the start of ReadXml.
                                    Loopheight tmp = new Loopheight();
                                    tmp.ReadXml(reader);
                                    LoopheightParameters = tmp;
                                    break;
                                }

                            // Legacy loop-height elements write into the current
                            // LoopheightParameters object; SkipMeasurement maps onto
                            // SkipFirstMeasurement.
                            case "LoopheightTouchdown":
                                LoopheightParameters.LoopheightTouchdown = reader.Read<ITouchdownParameters>() as TouchdownParameters;
                                break;

                            case "WireDiameter":
                                LoopheightParameters.WireDiameter = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case "HookDiameter":
                                LoopheightParameters.HookDiameter = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case "RememberTouchdown":
                                LoopheightParameters.RememberTouchdown = bool.Parse(reader.ReadString());
                                break;

                            case "SkipMeasurement":
                                LoopheightParameters.SkipFirstMeasurement = bool.Parse(reader.ReadString());
                                break;

                            case "EnableBasicClean":
                                EnableBasicClean = bool.Parse(reader.ReadString());
                                break;

                            case "BasicCleanParameters":
                                BasicCleanParameters = BasicCleanParametersWithInterval.FromXml(reader);
                                break;

                            case "EnableElaborateClean":
                                EnableElaborateClean = bool.Parse(reader.ReadString());
                                break;

                            case "IntervalElaborateClean":
                                IntervalElaborateClean = int.Parse(reader.ReadString());
                                break;

                            case "StopTestingOnExternalTrigger":
                                StopTestingOnExternalTrigger = bool.Parse(reader.ReadString());
                                break;

                            case "TriggerOutputWhenForceExceeded":
                                TriggerOutputWhenForceExceeded = bool.Parse(reader.ReadString());
                                break;

                            case "TriggerForce":
                                TriggerForce = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case "AutoGradingSettings":
                                // Reads into the existing settings object that the constructor
                                // created.
                                AutoGradingSettings.ReadXml(reader);
                                break;

                            default:
                                ReadXMLElement(reader.Name, reader);
                                break;
                        }

                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Name == "Method")
                        {
                            SanityCheck();
                            VerifyTestResultDefinitions();
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Xml writing
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteXml(XmlWriter writer)
        {
            // SanityCheck runs before writing, so a saved method never combines auto hook with
            // return to start.
            SanityCheck();

            base.WriteXml(writer);

            writer.WriteElementString("EnableTouchdown", EnableTouchdown.ToString(CultureInfo.InvariantCulture));

            if (TouchdownParameters != null)
                XmlUtils.XmlWriteWithTypeInfo(writer, "TouchdownParameters", TouchdownParameters);

            // Doubles use the R round-trip format with the invariant culture, so double.Parse in
            // ReadXml recovers the exact value.
            writer.WriteElementString("PullHeight", PullHeight.ToString("R", CultureInfo.InvariantCulture));

            writer.WriteElementString("EnableTouchdownForCleaning", EnableTouchdownForCleaning.ToString(CultureInfo.InvariantCulture));

            if (TouchdownParametersForCleaning != null)
                XmlUtils.XmlWriteWithTypeInfo(writer, "TouchdownParametersForCleaning", TouchdownParametersForCleaning);

            writer.WriteElementString("EnableTweezer", EnableTweezer.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("KeepTweezerClosed", KeepTweezerClosed.ToString(CultureInfo.InvariantCulture));

            if (PinchParameters != null)
                XmlUtils.XmlWriteWithTypeInfo(writer, "PinchParameters", PinchParameters);

            writer.WriteElementString("TestDistance", TestDistance.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TestSpeed", TestSpeed.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("EnableEndOfTestDetection", EnableEndOfTestDetection.ToString(CultureInfo.InvariantCulture));

            // The as cast yields null for a detection object that does not implement
            // IXmlSerializable.
            if (EndOfTestDetection != null)
                XmlUtils.XmlWriteWithTypeInfo(writer, "EndOfTestDetection", EndOfTestDetection as IXmlSerializable);

            if (AutoHookParameters != null)
                XmlUtils.XmlWriteWithTypeInfo(writer, "AutoHookParameters", AutoHookParameters);

            writer.WriteElementString("EnableLoopheight", EnableLoopheight.ToString());
            writer.WriteElementString("EnableForceMeasurementDuringLoopheight", EnableForceMeasurementDuringLoopheight.ToString());

            if (LoopheightParameters != null)
            {
                // Loop-height parameters are wrapped in their own element and written by
                // Loopheight.WriteXml, matching the LoopheightParameters case in ReadXml.
                writer.WriteStartElement("LoopheightParameters");
                LoopheightParameters.WriteXml(writer);
                writer.WriteEndElement();
            }

            // basic cleaning
            writer.WriteElementString("EnableBasicClean", EnableBasicClean.ToString());

            // BasicCleanParameters is saved only while basic cleaning is enabled, so reading such
            // a file leaves the parameters at their previous value.
            if (EnableBasicClean && BasicCleanParameters != null)
            {
                XmlUtils.XmlWriteWithTypeInfo(writer, "BasicCleanParameters", BasicCleanParameters);
            }

            // elaborate cleaning
            writer.WriteElementString("EnableElaborateClean", EnableElaborateClean.ToString());
            writer.WriteElementString("IntervalElaborateClean", IntervalElaborateClean.ToString());

            writer.WriteElementString("StopTestingOnExternalTrigger", StopTestingOnExternalTrigger.ToString());
            writer.WriteElementString("TriggerOutputWhenForceExceeded", TriggerOutputWhenForceExceeded.ToString());
            writer.WriteElementString("TriggerForce", TriggerForce.ToString("R", CultureInfo.InvariantCulture));

            // Write autograding settings
            if (AutoGradingSettings != null)
            {
                // Written inside an AutoGradingSettings element, which ReadXml hands to the
                // existing settings object's ReadXml.
                writer.WriteStartElement("AutoGradingSettings");
                AutoGradingSettings.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
        #endregion

        #region IEquitable implementation

        /// <summary>
        /// Equitable implementation
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(MethodPull other)
        {
            // Field-by-field comparison after the base class check, with reference-type members
            // compared through Utils.Equals. The measured LoopHeight is compared too, so two
            // methods with equal settings become unequal after different loop-height results.
            if (!(base.Equals(other)))
                return false;

            if (TestDistance != other.TestDistance)
                return false;

            if (TestSpeed != other.TestSpeed)
                return false;

            if (EnableTouchdown != other.EnableTouchdown)
                return false;

            if (!Utils.Equals(TouchdownParameters, other.TouchdownParameters))
                return false;

            if (PullHeight != other.PullHeight)
                return false;

            if (EnableTouchdownForCleaning != other.EnableTouchdownForCleaning)
                return false;

            if (!Utils.Equals(TouchdownParametersForCleaning, other.TouchdownParametersForCleaning))
                return false;

            if (EnableTweezer != other.EnableTweezer)
                return false;

            if (KeepTweezerClosed != other.KeepTweezerClosed)
                return false;

            if (!Utils.Equals(PinchParameters, other.PinchParameters))
                return false;

            if (EnableEndOfTestDetection != other.EnableEndOfTestDetection)
                return false;

            if (!Utils.Equals(EndOfTestDetection, other.EndOfTestDetection))
                return false;

            if (!Utils.Equals(AutoHookParameters, other.AutoHookParameters))
                return false;

            if (EnableLoopheight != other.EnableLoopheight)
                return false;

            if (EnableForceMeasurementDuringLoopheight != other.EnableForceMeasurementDuringLoopheight)
                return false;

            if (!Utils.Equals(LoopheightParameters, other.LoopheightParameters))
                return false;

            if (LoopHeight != other.LoopHeight)
                return false;

            if (EnableBasicClean != other.EnableBasicClean)
                return false;

            if (!Utils.Equals(BasicCleanParameters, other.BasicCleanParameters))
                return false;

            if (EnableElaborateClean != other.EnableElaborateClean)
                return false;

            if (IntervalElaborateClean != other.IntervalElaborateClean)
                return false;

            if (StopTestingOnExternalTrigger != other.StopTestingOnExternalTrigger)
                return false;

            if (TriggerOutputWhenForceExceeded != other.TriggerOutputWhenForceExceeded)
                return false;

            if (TriggerForce != other.TriggerForce)
                return false;

            return true;
        }

        /// <summary>
        /// Equals intended by C# programmers
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public override bool Equals(Object other)
        {
            // Objects that are not a MethodPull, including null, are unequal; all others go to the
            // typed Equals.
            if (!(other is MethodPull))
                return false;

            return Equals((MethodPull)other);
        }
        #endregion

        #region GetHashCode
        /// <summary>
        /// GetHashCode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // XOR of the base hash and a subset of the fields compared in Equals. Every field
            // hashed here is also compared there, and null members are left out of the hash.
            int hash = base.GetHashCode() ^
                TestDistance.GetHashCode() ^ TestSpeed.GetHashCode() ^ EnableTouchdown.GetHashCode() ^ EnableTweezer.GetHashCode() ^
                KeepTweezerClosed.GetHashCode() ^ EnableEndOfTestDetection.GetHashCode() ^
                EnableBasicClean.GetHashCode() ^ EnableElaborateClean.GetHashCode() ^ IntervalElaborateClean.GetHashCode();

            if (TouchdownParameters != null)
                hash ^= TouchdownParameters.GetHashCode();

            if (PinchParameters != null)
                hash ^= PinchParameters.GetHashCode();

            if (EndOfTestDetection != null)
                hash ^= EndOfTestDetection.GetHashCode();

            if (AutoHookParameters != null)
                hash ^= AutoHookParameters.GetHashCode();

            hash ^= EnableLoopheight.GetHashCode();
            hash ^= EnableForceMeasurementDuringLoopheight.GetHashCode();
            if (LoopheightParameters != null)
                hash ^= LoopheightParameters.GetHashCode();

            hash ^= LoopHeight.GetHashCode();

            if (BasicCleanParameters != null)
                hash ^= BasicCleanParameters.GetHashCode();

            return hash;
        }
        #endregion

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var lengthFormatter = new FormatterLengthToUserPreference();
            var forceFormatter = new FormatterForceToUserPreference();
            var timeFormatter = new FormatterTimeToUserPreference();

            var sb = new StringBuilder();

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, $"Test speed :\u00A0{lengthFormatter.Convert(TestSpeed, typeof(string), null, UnitLengthPreset.Culture)} [{UnitLengthPreset.Unit}/{ UnitTimePreset.Unit}]"));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, $"Test distance :\u00A0{lengthFormatter.Convert(TestDistance, typeof(string), null, UnitLengthPreset.Culture)} {UnitLengthPreset.UnitInBrackets}"));

            // The limit line appears only for non-destructive tests, the only case in which
            // DoActualTest uses LimitForce.
            if (!Destructive)
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, $"Limit:\u00A0{forceFormatter.Convert(LimitForce, typeof(string), null, UnitForcePreset.Culture)} {UnitForcePreset.UnitInBrackets}"));

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, $"Hold time:\u00A0{timeFormatter.Convert(HoldTime, typeof(string), null, UnitTimePreset.Culture)} {UnitTimePreset.UnitInBrackets}"));

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, $"Touchdown :\u00A0{EnableTouchdown}"));

            if (EnableTouchdown && TouchdownParameters != null)
                sb.AppendLine(TouchdownParameters.ToStringForReports(lengthFormatter, forceFormatter));

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, $"Enable tweezer :\u00A0{EnableTweezer}"));

            if (EnableTweezer && PinchParameters != null)
                sb.AppendLine(PinchParameters.ToStringForReports(forceFormatter));

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, $"Fallback :\u00A0{EnableEndOfTestDetection}"));

            if (EnableEndOfTestDetection && EndOfTestDetection != null)
            {
                sb.AppendLine(EndOfTestDetection.ToString());
            }

            if (AutoHookParameters != null)
            {
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, $"Enable autohook :\u00A0{AutoHookParameters.EnableAutoHook}"));

                if (AutoHookParameters.EnableAutoHook)
                    sb.AppendLine(AutoHookParameters.ToString());
            }

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, $"Enable loopheight :\u00A0{EnableLoopheight}"));

            if (EnableLoopheight)
            {
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, $"Enable force measurement during loopheight :\u00A0{EnableForceMeasurementDuringLoopheight}"));

                if (LoopheightParameters != null)
                    sb.AppendLine(LoopheightParameters.ToString());
            }

            if (MeasurePressure && SurfaceParameters != null)
            {
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, $"Measure pressure :\u00A0{MeasurePressure.ToString()}"));
                sb.AppendLine(SurfaceParameters.ToString());
            }

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "LoopHeight :\u00A0{0}", LoopHeight));

            return sb.ToString();
        }

        /// <summary>
        /// Do some sanity checks on the settings
        /// </summary>
        private void SanityCheck()
        {
            // Auto hook and return to start are exclusive: when both are set, return to start is
            // turned off and a trace line records it. ReadXml and WriteXml both call this.
            if (this.AutoHookParameters != null &&
                this.AutoHookParameters.EnableAutoHook &&
                this.EnableReturnToStartPosition)
            {
                // don't use the return to start position because this all gets rather difficult to get this right in a sane way
                Trace.WriteLine($"Disabled the option to return to start position (method '{this.Name}'), since autohooking is enabled");
                this.EnableReturnToStartPosition = false;
            }
        }

        /// <summary>
        /// Create a sample method
        /// </summary>
        /// <param name="name"></param>
        /// <param name="nominalForce"></param>
        /// <returns></returns>
        public static MethodPull GetSampleMethod(string name, double nominalForce, bool enableTweezer = false)
        {
            // Touchdown is enabled only for tweezer samples. The returned method is destructive
            // and nulls the sensor first; it returns to start at 0.0005 m/s outside the graph and
            // carries a fallback sample sized to the nominal force, but leaves it disabled.
            bool enableTouchdown = enableTweezer; // only within a tweezer method

            var parameterTouchdown = TouchdownParameters.GetDefault(nominalForce);

            var parameterPinch = new PinchParameters()
            {
                HoldTime = 0.0,
                Force = 1.0
            };

            return new MethodPull()
            {
                Name = name,
                LimitForce = nominalForce,
                Destructive = true,
                PerformNullingBeforeTest = true,
                EnableReturnToStartPosition = true,
                ReturnToStartPositionParameters = new ReturnToStartPositionParameters()
                {
                    IncludeInGraph = false,
                    MovementSpeed = 0.0005
                },
                AutoHookParameters = new AutoHookParameters(),
                EnableTouchdown = enableTouchdown,
                TouchdownParameters = parameterTouchdown,
                EnableTweezer = enableTweezer,
                PinchParameters = parameterPinch,
                TestDistance = 0.001,
                TestSpeed = 0.0005,
                EnableLoopheight = false,
                EnableEndOfTestDetection = false,
                EndOfTestDetection = EndOfTestDetectionFallback.GetEndOfTestDetectionSample(nominalForce),
            };
        }

        /// <summary>
        /// Example: TestDistance 0.001 is a pull, -0.001 is a push, and 0 counts as a pull.
        /// </summary>
        private bool IsPushTest()
        {
            // a pull test is positive test distance, the other way it is a push test
            return !(TestDistance >= 0);
        }

        /// <summary>
        /// GetEmptyMethodMeasurement
        /// </summary>
        /// <param name="tester"></param>
        /// <param name="method"></param>
        /// <param name="axes"></param>
        /// <param name="startdatetime"></param>
        /// <returns></returns>
        public override IMeasurement GetEmptyMethodMeasurement(ITester tester, IMethod method, List<LinearAxis> axes, DateTimeOffset startdatetime)
        {
            // Creates a force measurement for the given axes; ExecAsync builds its own measurement
            // with Z only.
            return new MeasurementForce(tester, method, axes, startdatetime);
        }
        #region IMethodWithSurfaceParameters implementation
        /// <summary>
        /// The explicit interface members below forward to the class's own members with the same
        /// names.
        /// </summary>
        IShape IMethodWithSurfaceParameters.SurfaceParameters
        {
            get => SurfaceParameters;
            set => SurfaceParameters = value;
        }

        bool IMethodWithSurfaceParameters.MeasurePressure
        {
            get => this.MeasurePressure;
            set => this.MeasurePressure = value;
        }
        #endregion

        #region IMethodWithTorqueParameters implementation
        /// <summary>
        /// Forwards to the class's ArmLength.
        /// </summary>
        double IMethodWithTorqueParameters.ArmLength
        {
            get => ArmLength;
            set => ArmLength = value;
        }
        bool IMethodWithTorqueParameters.MeasureTorque // Setting is already defined in BaseMethod
        {
            get => this.MeasureTorque;
            set => this.MeasureTorque = value;
        }
        #endregion

        #region IMethodWithSlopeParameters implementation
        /// <summary>
        /// Forwards to the class's MeasureSlope; the constructor creates the matching
        /// SlopeParameters.
        /// </summary>
        bool IMethodWithSlopeParameters.MeasureSlope
        {
            get => this.MeasureSlope;
            set => this.MeasureSlope = value;
        }

        DetermineSlope IMethodWithSlopeParameters.SlopeParameters
        {
            get => this.SlopeParameters;
            set => this.SlopeParameters = value;
        }
        #endregion
    }
}
