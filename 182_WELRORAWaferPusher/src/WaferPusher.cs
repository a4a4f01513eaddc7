/*
 * Drives one or two pneumatic wafer pushers, each through a single digital output whose state
 * selects down or up, and confirms each move by waiting for the matching sensor. Sensors and
 * outputs are handed in by function name; sensor change events then keep the up/down flags of the
 * two SinglePusher objects current, and those flags are what the blocking move methods poll.
 * MovePusherDown chooses which pushers to lower from the wafer size and the persisted
 * HasMultiplePushers setting. Home raises the 12" pusher and clears MustBeHomed only when its up
 * sensor reports arrival. A static constructor upgrades and traces the user settings once per
 * process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.WaferPusher.Properties;

// ReSharper disable once CheckNamespace
namespace WELRORA.WaferPusher
{
    /// <summary>
    /// This class is responsible for controlling the wafer pusher.
    /// 
    /// Home position: 
    ///  1. WaferPusherUp == true 
    ///  2. WaferPusherDown == false
    ///  
    /// 
    /// Usage: 
    ///  1. Configure wafer pusher:
    ///     a) Default: A wafer pusher with one single air cylinder, i.e. for 12" wafers only.
    ///                 Sensors: WaferPusherUp, WaferPusherDown
    ///                 Digital out: MoveWaferPusherDown
    ///     b) Configure as a system with up to two wafer pushers, e.g. for systems supporting 12" and 8" wafers.
    ///                 12" Sensors: WaferPusherUp, WaferPusherDown
    ///                 12" Digital out: MoveWaferPusherDown
    ///                 8" Sensors: WaferPusher08InchUp, WaferPusher08InchDown
    ///                 8" Digital out: MoveWaferPusher08InchDown
    ///                 
    /// </summary>
    public class WaferPusher : SimpleINotifyPropertyChangedImplementation, IWaferPusher, IMustBeHomed,
                               IDigitalInputConsumer, IDigitalIOPortConsumer, IIOPortConsumer, IInputConsumer,
                               IDigitalOutputConsumer, IOutputConsumer, IPeripheral, ISupportsSanityCheck,
                               ISupportsReportConfiguration, ISupportsGetOverView, ILaunchableAssemblyBase,
                               ISupportsConfigFromFunction
    {
        /// <summary>
        /// This is the same value as GetType().Name, which ReconstructConfigFromFunction compares
        /// consumers against; it also prefixes the names from GetAssociatedFunctions.
        /// </summary>
        public string TypeName
        {
            get { return GetType().Name; }
        }

        public UIElement UIElementManualControl
        {
            // Each read builds a new control bound to this instance, as UserControl does.
            get { return new UserControlWaferPusher(this); }
        }

        /// <summary>
        /// This runs once before the type is first used. The catch keeps a settings failure from
        /// becoming a TypeInitializationException, which would make every later use of the type
        /// fail.
        /// </summary>
        static WaferPusher()
        {
            try
            {
                UpgradeUserSettings();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        #region Public properties

        /// <summary>
        /// Holds the 8" sensor flags. The object exists even on single-pusher configurations, where
        /// no pin ever sets its flags.
        /// </summary>
        private SinglePusher _pusher08Inch = new SinglePusher("08\"");

        public SinglePusher Pusher08Inch
        {
            get { return _pusher08Inch; }
            set
            {
                if (_pusher08Inch != value)
                {
                    _pusher08Inch = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Holds the 12" sensor flags that WaitArrival polls and PushersUp reads.
        /// </summary>
        private SinglePusher _pusher12Inch = new SinglePusher("12\"");

        public SinglePusher Pusher12Inch
        {
            get { return _pusher12Inch; }
            set
            {
                if (_pusher12Inch != value)
                {
                    _pusher12Inch = value;
                    OnPropertyChanged();
                }
            }
        }
        
        private IDigitalInput _waferPusherUp;

        public IDigitalInput WaferPusherUp
        {
            get { return _waferPusherUp; }
            set
            {
                if (_waferPusherUp != value)
                {
                    _waferPusherUp = value;
                    OnPropertyChanged();
                }
            }
        }

        private IDigitalInput _waferPusherDown;

        public IDigitalInput WaferPusherDown
        {
            get { return _waferPusherDown; }
            set
            {
                if (_waferPusherDown != value)
                {
                    _waferPusherDown = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Writing true drives the 12" pusher down; writing false returns it up.
        /// </summary>
        private IDigitalOutput _moveWaferPusherDown;

        public IDigitalOutput MoveWaferPusherDown
        {
            get { return _moveWaferPusherDown; }
            set
            {
                if (_moveWaferPusherDown != value)
                {
                    _moveWaferPusherDown = value;
                    OnPropertyChanged();
                }
            }
        }

        private IDigitalInput _waferPusher08InchUp;

        public IDigitalInput WaferPusher08InchUp
        {
            get { return _waferPusher08InchUp; }
            set
            {
                if (_waferPusher08InchUp != value)
                {
                    _waferPusher08InchUp = value;
                    OnPropertyChanged();
                }
            }
        }

        private IDigitalInput _waferPusher08InchDown;

        public IDigitalInput WaferPusher08InchDown
        {
            get { return _waferPusher08InchDown; }
            set
            {
                if (_waferPusher08InchDown != value)
                {
                    _waferPusher08InchDown = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Writing true drives the 8" pusher down; writing false returns it up.
        /// </summary>
        private IDigitalOutput _moveWaferPusher08InchDown;

        public IDigitalOutput MoveWaferPusher08InchDown
        {
            get { return _moveWaferPusher08InchDown; }
            set
            {
                if (_moveWaferPusher08InchDown != value)
                {
                    _moveWaferPusher08InchDown = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Backed directly by the user settings and saved on every change, so the value survives
        /// restarts. SetDigitalInput reads it to decide whether 8" sensor pins are accepted.
        /// </summary>
        public bool HasMultiplePushers
        {
            get { return Settings.Default.HasMultiplePushers; }
            set
            {
                if (Settings.Default.HasMultiplePushers != value)
                {
                    Settings.Default.HasMultiplePushers = value;
                    Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        #endregion

        /// <summary>
        /// Timeout in seconds. Max duration of time waiting for a pusher to reach its end position
        /// </summary>
        private const double maxWaitTime = 10.0;

        /// <summary>
        /// Starts true, so a fresh instance requires homing until Home confirms the up sensor.
        /// </summary>
        private bool _mustBeHomed = true;

        #region Public properties

        public WaferPusher()
        {
            // empty
        }

        public string Name
        {
            get { return "Wafer pusher"; }
        }

        public bool MustBeHomed
        {
            get { return _mustBeHomed; }
            set
            {
                if (_mustBeHomed != value)
                {
                    _mustBeHomed = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Home the pusher
        /// </summary>
        public void Home(CancellationToken cancellationToken)
        {
            // If the upward move times out, the WaferPusherException propagates and MustBeHomed
            // keeps its previous value.
            MovePushersUp();
            // Homing counts as done only if the 12" up sensor is still reported set after the
            // move.
            MustBeHomed = !PushersUp;
        }

        public virtual bool PushersUp
        {
            // Only the 12" pusher is checked; the position of the 8" pusher does not affect
            // homing.
            get { return Pusher12Inch.PusherUp; }
        }

        /// <summary>
        /// Move the 12" pusher up to its home position.
        /// </summary>
        public void MovePushersUp()
        {
            Utils45.LogFunctionCall(this);
            // Make sure the pushers are up
            MovePusher12InchDown(false);
        }

        /// <summary>
        /// Method that moves the wafer pusher(s) down. If the wafersize is 8" the 12" pusher will pass through the 8" pusher
        /// </summary>
        public void MovePusherDown(int waferSize)
        {
            // With HasMultiplePushers true, size 8 lowers the 8" pusher and then the 12" one, size
            // 12 raises the 8" pusher and lowers the 12" one, and size 0 throws. With it false,
            // size 0 or 12 lowers only the 12" pusher, and size 8 throws.
            switch (waferSize)
            {
            case 0:
                // Size 0 means the size is unknown; on a single-pusher system it falls through to
                // lowering the 12" pusher.
                if (HasMultiplePushers)
                {
                    // Is this safe? There is no way we can be certain about the wafer size that has been handled in this case, it could still be 12"
                    throw new WaferPusherException(
                        "The wafersize has not been specified. To prevent damage we cannot push the wafer. Ask the wafer loader supplier to pass the wafer size (when putting the wafer on the table)",
                        ApplicationErrorsWaferPusher.WaferSizeNotSpecified)
                    {
                        ShowInMessageBox = true
                    };
                }
                break;
            case 8:
                if (!HasMultiplePushers)
                {
                    throw new WaferPusherException(
                        "Attempt to control a 8\" wafer pusher on a single pusher configuration",
                        ApplicationErrorsWaferPusher.AttemptToControl08InchPusherOnSinglePusherSystem
                    );
                }
            
                // The 8" pusher is lowered and confirmed before the 12" pusher starts. The return
                // skips the code below, which would raise the 8" pusher again.
                MovePusher08InchDown(true);
                MovePusher12InchDown(true);
                return;
            }

            // Keep the 8" pusher up for all other wafer sizes
            if (HasMultiplePushers)
            {
                // The 8" pusher is raised and confirmed before the 12" pusher moves down.
                MovePusher08InchDown(false);
            }

            // Multiple pushers: The 12" pusher is always moved down, even on 8" wafers the stage stops above the 12" pusher (e.g. PW300SD)
            MovePusher12InchDown(true);
        }

        /// <summary>
        /// Returns a list of all functions associated with this class (based on configuration)
        /// </summary>
        public IEnumerable<string> GetAssociatedFunctions()
        {
            // On single-pusher configurations only the 12" names are returned. Each name takes the
            // form "WaferPusher.WaferPusherUp".
            var associatedFunctions = new List<string>
                {
                    TypeName + ".WaferPusherUp",
                    TypeName + ".WaferPusherDown",
                    TypeName + ".MoveWaferPusherDown",
                };

            if (HasMultiplePushers)
            {
                associatedFunctions.AddRange(new List<string>
                    {
                        TypeName + ".WaferPusher08InchUp",
                        TypeName + ".WaferPusher08InchDown",
                        TypeName + ".MoveWaferPusher08InchDown"
                    }
                );
            }

            return associatedFunctions;
        }

        #endregion

        #region IDigitalInputConsumer implementation

        public IList<string> GetNamesOfInputs()
        {
            // Unlike GetAssociatedFunctions, this lists all four inputs, including the 8" ones,
            // whatever the configuration.
            return new List<string>
                {
                    "WaferPusherUp",
                    "WaferPusherDown",
                    "WaferPusher08InchUp",
                    "WaferPusher08InchDown"
                };
        }

        /// <summary>
        /// Clears all digital input
        /// </summary>
        public void ClearDigitalInputs()
        {
            // Unsubscribes the handlers so that reassigning pins does not attach a second handler
            // to the same pin; the fields keep their pin references.
            if (WaferPusher08InchDown != null) WaferPusher08InchDown.DigitalInputChanged -= WaferPusher08InchDown_DigitalInputChanged;
            if (WaferPusher08InchUp != null) WaferPusher08InchUp.DigitalInputChanged -= WaferPusher08InchUp_DigitalInputChanged;
            if (WaferPusherDown != null) WaferPusherDown.DigitalInputChanged -= WaferPusherDown_DigitalInputChanged;
            if (WaferPusherUp != null) WaferPusherUp.DigitalInputChanged -= WaferPusherUp_DigitalInputChanged;
        }

        private void SetDigitalInput(IDigitalInput pin)
        {
            // Each pin is matched by its function string. After subscribing, the pin's current
            // value is copied into the SinglePusher, so its flags are right even before the first
            // change event.
            switch (pin.Function)
            {
                case "WaferPusherUp":
            WaferPusherUp = pin;
            WaferPusherUp.DigitalInputChanged += WaferPusherUp_DigitalInputChanged;
                    Pusher12Inch.PusherUp = WaferPusherUp.Value;
                    break;
                case "WaferPusherDown":
                    WaferPusherDown = pin;
                    WaferPusherDown.DigitalInputChanged += WaferPusherDown_DigitalInputChanged;
                    Pusher12Inch.PusherDown = WaferPusherDown.Value;
                    break;
            case "WaferPusher08InchUp":
                // On a single-pusher configuration, 8" sensor pins are dropped without an error.
                // HasMultiplePushers must therefore be set before pins are assigned for them to
                // take effect.
                if (!HasMultiplePushers) break;
                    WaferPusher08InchUp = pin;
                    WaferPusher08InchUp.DigitalInputChanged += WaferPusher08InchUp_DigitalInputChanged;
                    Pusher08Inch.PusherUp = WaferPusher08InchUp.Value;
                    break;
            case "WaferPusher08InchDown":
                if (!HasMultiplePushers) break;
            WaferPusher08InchDown = pin;
            WaferPusher08InchDown.DigitalInputChanged += WaferPusher08InchDown_DigitalInputChanged;
                    Pusher08Inch.PusherDown = WaferPusher08InchDown.Value;
                    break;

            default:
                    // Unknown functions are reported rather than thrown, so the remaining pins in
                    // the list are still assigned.
                    Utils.ReportError(
                        new WaferPusherException(
                            "Function '" + pin.Function + "' unknown in '" + GetType().Name + "'",
                            ApplicationErrorsWaferPusher.ConfigurationErrorDigitalIO
                        )
                    );
                    break;
            }
        }

        /// <summary>
        /// Sets the digital input pins
        /// </summary>
        public void SetDigitalInputs(IList<IDigitalInput> pins)
        {
            // Clearing first avoids duplicate handlers when the pins are assigned a second time.
            ClearDigitalInputs();
            
            foreach (var pin in pins)
            {
                SetDigitalInput(pin);
            }
        }

        #endregion

        #region IDigitalOutputConsumer interface implementation

        private void SetDigitalOutput(IDigitalOutput pin)
        {
            // Unlike the 8" input pins, the 8" output is accepted whatever the HasMultiplePushers
            // setting.
            switch (pin.Function)
            {
            case "MoveWaferPusherDown":
            MoveWaferPusherDown = pin;
                    break;
            case "MoveWaferPusher08InchDown":
                MoveWaferPusher08InchDown = pin;
                    break;

            default:
                    Utils.ReportError(
                        new WaferPusherException(
                            "Function '" + pin.Function + "' unknown in '" + GetType().Name + "'",
                            ApplicationErrorsWaferPusher.ConfigurationErrorDigitalIO
                        )
                    );
                    break;
            }
        }

        public void SetDigitalOutputs(IList<IDigitalOutput> pins)
        {
            // Outputs have no subscriptions, so nothing is cleared; a pin with the same function
            // simply replaces the earlier one.
            foreach (var pin in pins)
            {
                SetDigitalOutput(pin);
            }
        }

        public IList<string> GetNamesOfOutputs()
        {
            return new List<string>
                {
                    "MoveWaferPusherDown",
                    "MoveWaferPusher08InchDown"
                };
        }
        
        /// <summary>
        /// Writes the output directly, with no sensor check and no wait for arrival. Unlike pin
        /// assignment, an unknown function name throws here instead of being reported.
        /// </summary>
        public void ExecuteOutputFunction(string function,  bool value)
        {
            switch (function)
            {
                case "MoveWaferPusherDown":
                    MoveWaferPusherDown.Write(value);
                    break;
                case "MoveWaferPusher08InchDown":
                    MoveWaferPusher08InchDown.Write(value);
                    break;
                default:
                    throw new WaferPusherException(
                            "Function '" + function + "' unknown in '" + GetType().Name + "'",
                            ApplicationErrorsWaferPusher.ConfigurationErrorDigitalIO
                    );
            }
        }

        #endregion

        #region Pusher Control

        /// <summary>
        /// Moves the 12" wafer pusher down.
        /// </summary>
        /// <param name="down">True if nagative Z direction, i.e. down. False = home position</param>
        internal void MovePusher12InchDown(bool down)
        {
            // Entries start with '>' to mark a command sent, and record the requested direction.
            LogSend(string.Format("{0}(down: {1})", Utils45.GetNameOfCallingFunction(),down));
            // Both sensors set is a contradictory state, so the move is refused before the output
            // is written.
            Pusher12Inch.CheckBothSensors();

            // A missing output pin is caught here instead of failing on the Write call.
            if (MoveWaferPusherDown == null)
            {
                throw new WaferPusherException(
                    "Wafer pusher has been configured but its IO has not been assigned properly (do you need to configure an IO extension?)",
                    ApplicationErrorsWaferPusher.ConfigurationErrorDigitalIO
                );
            }
            MoveWaferPusherDown.Write(down); 
            
            // This blocks, polling every 0.5 s for the sensor matching the direction. After
            // maxWaitTime (10 s), about 20 checks, it throws a timeout.
            Pusher12Inch.WaitArrival(down, maxWaitTime);
        }

        /// <summary>
        /// Moves the 8" wafer pusher down.
        /// </summary>
        /// <param name="down">True if nagative Z direction, i.e. down. False = home position</param>
        internal void MovePusher08InchDown(bool down)
        {
            LogSend(string.Format("{0}(down: {1})", Utils45.GetNameOfCallingFunction(), down));
            // Same sequence as the 12" move: sensor check, output check, write, then wait on the
            // 8" flags.
            Pusher08Inch.CheckBothSensors();

            if (MoveWaferPusher08InchDown == null)
            {
                throw new WaferPusherException(
                    "Wafer pusher 8\" has been configured but its IO has not been assigned properly (do you need to configure an IO extension?)",
                    ApplicationErrorsWaferPusher.ConfigurationErrorDigitalIO
                );
            }
            MoveWaferPusher08InchDown.Write(down);
            
            Pusher08Inch.WaitArrival(down, maxWaitTime);
        }

        #endregion

        #region Private methods: Digital input events

        /// <summary>
        /// Handles the changed value of the PusherUp sensor. This is important to throw an exception when
        /// e.g. 12" pusher didnt reach the sensor position in time
        /// </summary>
        private void WaferPusherUp_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            LogReceive(string.Format("{0}(value: {1})", Utils45.GetNameOfCallingFunction(), e.Value));
            // The flag set here is what the WaitArrival loop polls. Without this subscription, an
            // upward move could only end by timeout.
            Pusher12Inch.PusherUp = e.Value;
        }

        /// <summary>
        /// Handles the changed value of the PusherDown sensor. This is important to throw an exception when
        /// e.g. 12" pusher didnt reach the sensor position in time
        /// </summary>
        private void WaferPusherDown_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            LogReceive(string.Format("{0}(value: {1})", Utils45.GetNameOfCallingFunction(), e.Value));
            // The WaitArrival loop for a downward 12" move finishes only after this handler sets
            // the flag.
            Pusher12Inch.PusherDown = e.Value;
        }

        /// <summary>
        /// Handles the changed value of the 8" Up sensor.
        /// </summary>
        private void WaferPusher08InchUp_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            LogReceive(string.Format("{0}(value: {1})", Utils45.GetNameOfCallingFunction(), e.Value));
            Pusher08Inch.PusherUp = e.Value;
        }

        /// <summary>
        /// Handles the changed value of the 8" down sensor. This is important to throw an exception when
        /// e.g. 8" pusher didnt reach the sensor position in time
        /// </summary>
        private void WaferPusher08InchDown_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            LogReceive(string.Format("{0}(value: {1})", Utils45.GetNameOfCallingFunction(), e.Value));
            // The WaitArrival loop for a downward 8" move finishes only after this handler sets
            // the flag.
            Pusher08Inch.PusherDown = e.Value;
        }

        #endregion

        #region IPeripheral implementation

        /// <summary>
        /// Like UIElementManualControl, this builds a new control on each read.
        /// </summary>
        public UIElement UserControl{ get { return new UserControlWaferPusher(this); } }

        public void Initialize(CancellationToken cancellationToken)
        {
        }

        public void SanityCheck()
        {
        }

        public void ReportConfiguration(XmlWriter writer)
        {
        }

        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            IPeripheral peripheral = this;
            // The overview constructor takes its arguments by ref, and this cannot be passed by
            // ref in a class, so it is copied into a local first.
            return new UserControlPeripheralOverview(ref peripheral, ref userRightsEvaluator);
        }

        /// <summary>
        /// Only handles functions of the consumer named like this type
        /// </summary>
        public void ReconstructConfigFromFunction(string consumer, string function)
        {
            // Calls for any other consumer are ignored without error.
            if (consumer != GetType().Name) return;

            switch (function)
            {
                case "WaferPusherUp":
                case "WaferPusherDown":
                case "MoveWaferPusherDown":
                    //ok
                    break;
                case "WaferPusher08InchUp":
                case "WaferPusher08InchDown":
                case "MoveWaferPusher08InchDown":
                    // Any 8" function turns on multiple pushers and saves the setting; no case
                    // here turns it back off.
                    HasMultiplePushers = true;
                    break;
                default:
                    throw new WaferPusherException("function: '" + function + "' not supported",
                                                   ApplicationErrorsWaferPusher.FunctionNotSupported);
            }
        }

        #endregion

        #region Private methods

        private static void UpgradeUserSettings()
        {
            var settings = Settings.Default;
            // UpgradeSettings defaults to True, so on the first run with fresh user settings,
            // Upgrade migrates previously stored values. The flag is then cleared and saved so
            // that later runs skip the migration.
            if (settings.UpgradeSettings)
            {
                settings.Upgrade();
                settings.UpgradeSettings = false;
                settings.Save();
            }

            Trace.WriteLine("App.config (" + settings.GetType().FullName + "):");
            Trace.WriteLine(GetAppConfig());
        }

        private static string GetAppConfig()
        {
            var settings = Settings.Default;

            var b = new StringBuilder();
            // The name is left-aligned in 47 characters; for example, "HasMultiplePushers" (18
            // characters) is followed by 29 spaces and then ": False".
            const string format = "{0,-47}: {1}";

            b.AppendLine(String.Format(format, "HasMultiplePushers", settings.HasMultiplePushers));

            return b.ToString();
        }

        private static void LogSend(string msg)
        {
            // '>' marks commands sent to the hardware, and '<' in LogReceive marks sensor events
            // received.
            Trace.WriteLine(Utils.Timestamp + " > WaferPusher." + msg);
        }

        private static void LogReceive(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " < WaferPusher." + msg);
        }
        #endregion
    }
}
