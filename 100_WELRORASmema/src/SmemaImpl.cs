/*
 * Runs a SMEMA handshake between this machine and its neighbours on a line, using three digital
 * outputs and two digital inputs bound by function name. SetDigitalInputs and SetDigitalOutputs
 * bind the pins, and then Initialize drives the outputs low. Callers raise the ready and board
 * signals through the SetSigma methods, which check the pin assignment, write the pin and mirror
 * its state in a notifying property. Input changes are logged and passed on as events. A single
 * one-shot timer, armed with T7 or T3 seconds, later drops the board outputs. T3, T7 and
 * SelectedRecipe are kept in persisted user settings.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Xml;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Smema
{
    public sealed class SmemaImpl : SimpleINotifyPropertyChangedImplementation, ISimpleInlineMachineMef, IPeripheral,
        IDigitalInputConsumer, IDigitalOutputConsumer, IInputConsumer, IOutputConsumer, IDisposable
    {
        public string TypeName => GetType().Name;

        /// <summary>
        /// Backing field for Online, which SetDigitalInputs sets to true.
        /// </summary>
        private bool _online;

        public bool Online
        {
            get => _online;

            private set
            {
                // Notifies only on a real change; every notifying property below uses the same
                // guard.
                if (_online != value)
                {
                    _online = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Delay in seconds before the board outputs drop when the downline machine becomes ready
        /// after a board was offered; saved to user settings on every change.
        /// </summary>
        public double T3
        {
            get => Properties.Settings.Default.T3;

            set
            {
                if (Properties.Settings.Default.T3 != value)
                {
                    Properties.Settings.Default.T3 = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Delay in seconds used instead of T3 when the downline input already reads ready at the
        /// moment a board is offered.
        /// </summary>
        public double T7
        {
            get => Properties.Settings.Default.T7;

            set
            {
                if (Properties.Settings.Default.T7 != value)
                {
                    Properties.Settings.Default.T7 = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        private bool _sigmaIsReady;

        public bool SigmaIsReady
        {
            get => _sigmaIsReady;

            private set
            {
                if (_sigmaIsReady != value)
                {
                    _sigmaIsReady = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Mirrors the board-available output. SetSigmaHasBoardAvailable sets it, and the timer
        /// callback or the initial-state reset clears it. The downline handler reads it to decide
        /// whether to arm the timer.
        /// </summary>
        private bool _sigmaHasBoardAvailable;

        public bool SigmaHasBoardAvailable
        {
            get => _sigmaHasBoardAvailable;

            private set
            {
                if (_sigmaHasBoardAvailable != value)
                {
                    _sigmaHasBoardAvailable = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Mirrors the failed-board output and is handled the same way as SigmaHasBoardAvailable.
        /// </summary>
        private bool _sigmaHasFailedBoardAvailable;

        public bool SigmaHasFailedBoardAvailable
        {
            get => _sigmaHasFailedBoardAvailable;

            private set
            {
                if (_sigmaHasFailedBoardAvailable != value)
                {
                    _sigmaHasFailedBoardAvailable = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Kept in user settings like T3 and T7, and saved on every change.
        /// </summary>
        public string SelectedRecipe
        {
            get => Properties.Settings.Default.SelectedRecipe;

            set
            {
                if (Properties.Settings.Default.SelectedRecipe != value)
                {
                    Properties.Settings.Default.SelectedRecipe = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Created on first arming by ArmBoardNoLongerAvailableTimer, reused after that, and
        /// disposed in Dispose.
        /// </summary>
        private Timer boardNoLongerAvailableTimer;

        private UIElement _userControl;

        public UIElement UserControl => _userControl;

        /// <summary>
        /// Output pins are null until SetDigitalOutput assigns them by each pin's Function string.
        /// </summary>
        private IDigitalOutput _pinSigmaIsReady;

        public IDigitalOutput PinSigmaIsReady
        {
            get => _pinSigmaIsReady;

            set
            {
                if (_pinSigmaIsReady != value)
                {
                    _pinSigmaIsReady = value;
                    OnPropertyChanged();
                }
            }
        }

        private IDigitalOutput _pinSigmaHasBoardAvailable;

        public IDigitalOutput PinSigmaHasBoardAvailable
        {
            get => _pinSigmaHasBoardAvailable;

            set
            {
                if (_pinSigmaHasBoardAvailable != value)
                {
                    _pinSigmaHasBoardAvailable = value;
                    OnPropertyChanged();
                }
            }
        }

        private IDigitalOutput _pinSigmaHasFailedBoardAvailable;

        public IDigitalOutput PinSigmaHasFailedBoardAvailable
        {
            get => _pinSigmaHasFailedBoardAvailable;

            set
            {
                if (_pinSigmaHasFailedBoardAvailable != value)
                {
                    _pinSigmaHasFailedBoardAvailable = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Input pins are bound by SetDigitalInput, which also subscribes the matching change
        /// handler.
        /// </summary>
        private IDigitalInput _pinDownlineMachineIsReady;

        public IDigitalInput PinDownlineMachineIsReady
        {
            get => _pinDownlineMachineIsReady;

            set
            {
                if (_pinDownlineMachineIsReady != value)
                {
                    _pinDownlineMachineIsReady = value;
                    OnPropertyChanged();
                }
            }
        }

        private IDigitalInput _pinUplineMachineHasBoardAvailable;

        public IDigitalInput PinUplineMachineHasBoardAvailable
        {
            get => _pinUplineMachineHasBoardAvailable;

            set
            {
                if (_pinUplineMachineHasBoardAvailable != value)
                {
                    _pinUplineMachineHasBoardAvailable = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Raised on every change of the upline input, carrying the new level.
        /// </summary>
        public event EventHandler<BoardAvailableEventArgs> UplineMachineHasBoardAvailableEvent;

        /// <summary>
        /// Raised from the downline input's handler before that handler decides whether to arm the
        /// timer.
        /// </summary>
        public event EventHandler<InlineMachineReadyEventArgs> DownlineMachineIsReadyEvent;

        /// <summary>
        /// Runs once before the type is first used, so settings are upgraded and logged before any
        /// instance reads T3 or T7.
        /// </summary>
        static SmemaImpl()
        {
            UpgradeUserSettings();
        }

        public SmemaImpl()
        {
        }

        /// <summary>
        /// Set SMEMA signal indicating whether THIS machine (or "Sigma") is ready.
        /// </summary>
        /// <param name="ready">Machine ready</param>
        public void SetSigmaIsReady(bool ready)
        {
            LogSend($"{Utils45.GetNameOfCallingFunction()}({ready})");
            // Requires both the ready and the board-available outputs, even though only the ready
            // pin is written here; it throws SmemaException before any pin changes.
            CheckIOAssignment();
            // The pin is written before the property, so if Write throws, SigmaIsReady keeps its
            // old value.
            PinSigmaIsReady.Write(ready);
            SigmaIsReady = ready;
        }

        public void SetSigmaHasBoardAvailable(bool available)
        {
            LogSend($"{Utils45.GetNameOfCallingFunction()}({available})");
            CheckIOAssignment();

            // Only true drives the pin. False just clears the property and leaves the pin to the
            // timer callback or the low-level call.
            if (available)
            {
                PinSigmaHasBoardAvailable.Write(available);
                SigmaHasBoardAvailable = available;

                // If the downline machine is already ready, the handover is timed with T7 at once;
                // otherwise the downline handler arms the timer with T3 when that input rises. For
                // example, with T7 = 2 the outputs clear 2 s later.
                if (PinDownlineMachineIsReady.Value)
                {
                    ArmBoardNoLongerAvailableTimer(T7);
                }
            }
            else
            {
                // I don't think this should ever happen, I think we should assert...
                Trace.WriteLine("  Not expected");
                SigmaHasBoardAvailable = available;
            }
        }

        public void SetSigmaHasFailedBoardAvailable(bool available)
        {
            LogSend($"{Utils45.GetNameOfCallingFunction()}({available})");
            // Passing true makes the failed-board output mandatory as well.
            CheckIOAssignment(true);

            if (available)
            {
                PinSigmaHasFailedBoardAvailable.Write(available);
                SigmaHasFailedBoardAvailable = available;

                // The same timer is armed as for a good board; its callback clears both the
                // board-available and the failed-board outputs and properties.
                if (PinDownlineMachineIsReady.Value)
                {
                    ArmBoardNoLongerAvailableTimer(T7);
                }
            }
            else
            {
                // I don't think this should ever happen, I think we should assert...
                Trace.WriteLine("  Not expected");
                SigmaHasFailedBoardAvailable = available;
            }
        }

        /// <summary>
        /// Writes only the pin and leaves SigmaHasBoardAvailable unchanged; SetIOInInitialState
        /// uses this to drive the output low.
        /// </summary>
        internal void SetSigmaHasBoardAvailableLowLevel(bool available)
        {
            LogSend($"{Utils45.GetNameOfCallingFunction()}({available})");
            CheckIOAssignment();
            PinSigmaHasBoardAvailable.Write(available);
        }
        /// <summary>
        /// Same as the call above, but for the failed-board output, which must be assigned here.
        /// </summary>
        internal void SetSigmaHasFailedBoardAvailableLowLevel(bool available)
        {
            LogSend($"{Utils45.GetNameOfCallingFunction()}({available})");
            CheckIOAssignment(true);
            PinSigmaHasFailedBoardAvailable.Write(available);
        }

        /// <summary>
        /// Also appears in the CheckIOAssignment error message.
        /// </summary>
        public string Name => "Smema implementation";

        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            // A local copy is needed because this cannot be passed by ref in a class.
            IPeripheral peripheral = this;
            return new UserControlPeripheralOverview(ref peripheral, ref userRightsEvaluator);
        }

        /// <summary>
        /// Call this after SetDigitalOutputs; with no ready pin bound, SetIOInInitialState does
        /// nothing and the outputs stay unwritten.
        /// </summary>
        public void Initialize(CancellationToken cancellationToken)
        {
            Utils45.LogFunctionCall(this);

            IDigitalOutput _ = PinSigmaIsReady;

            // Set Outputs
            SetIOInInitialState();
        }

        public void ReportConfiguration(XmlWriter writer)
        {
        }

        public void SanityCheck()
        {
        }

        /// <summary>
        /// These names are qualified by TypeName, e.g. "SmemaImpl.PinSigmaIsReady". The input and
        /// output lists below are unqualified and must match the switch cases in SetDigitalInput
        /// and SetDigitalOutput.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> GetAssociatedFunctions()
        {
            return new System.Collections.Generic.List<string>
            {
                               $"{TypeName}.PinDownlineMachineIsReady",
                               $"{TypeName}.PinUplineMachineHasBoardAvailable",
                               $"{TypeName}.PinSigmaIsReady",
                               $"{TypeName}.PinSigmaHasBoardAvailable",
                               $"{TypeName}.PinSigmaHasFailedBoardAvailable",
            };
        }

        public System.Collections.Generic.IList<string> GetNamesOfInputs()
        {
            return new System.Collections.Generic.List<string>
            {
                "PinDownlineMachineIsReady",
                "PinUplineMachineHasBoardAvailable",
            };
        }

        /// <summary>
        /// Unsubscribes the handlers so that old pins stop raising into this object when inputs are
        /// rebound; the pin fields keep their old references.
        /// </summary>
        public void ClearDigitalInputs()
        {
            if (PinDownlineMachineIsReady != null)
            {
                PinDownlineMachineIsReady.DigitalInputChanged -= DownlineMachineReady_DigitalInputChanged;
            }

            if (PinUplineMachineHasBoardAvailable != null)
            {
                PinUplineMachineHasBoardAvailable.DigitalInputChanged -= UplineMachineHasBoardAvailable_DigitalInputChanged;
            }
        }

        private void SetDigitalInput(IDigitalInput pin)
        {
            // Function must equal a name from GetNamesOfInputs. Any other value is passed to
            // Utils.ReportError instead of being thrown here, and that pin is not bound.
            switch (pin.Function)
            {
                case "PinDownlineMachineIsReady":
                    PinDownlineMachineIsReady = pin;
                    PinDownlineMachineIsReady.DigitalInputChanged += DownlineMachineReady_DigitalInputChanged;
                    break;
                case "PinUplineMachineHasBoardAvailable":
                    PinUplineMachineHasBoardAvailable = pin;
                    PinUplineMachineHasBoardAvailable.DigitalInputChanged += UplineMachineHasBoardAvailable_DigitalInputChanged;
                    break;
                default:
                    Utils.ReportError(new SmemaException($"Function '{pin.Function}' unknown in '{GetType().Name}'",
                                                         ApplicationErrors.ConfigurationErrorDigitalIO));
                    break;
            }
        }

        public void SetDigitalInputs(System.Collections.Generic.IList<IDigitalInput> pins)
        {
            // Clearing first keeps each handler subscribed at most once when the same pins are
            // bound again.
            ClearDigitalInputs();

            foreach (var pin in pins)
            {
                SetDigitalInput(pin);
            }

            // Set only after the whole list has been processed; an empty list still sets it.
            Online = true;
        }

        private void SetDigitalOutput(IDigitalOutput pin)
        {
            switch (pin.Function)
            {
                case "PinSigmaIsReady":
                    PinSigmaIsReady = pin;
                    break;
                case "PinSigmaHasBoardAvailable":
                    PinSigmaHasBoardAvailable = pin;
                    break;
                case "PinSigmaHasFailedBoardAvailable":
                    PinSigmaHasFailedBoardAvailable = pin;
                    break;
                default:
                    Utils.ReportError(new SmemaException($"Function '{pin.Function}' unknown in '{GetType().Name}'",
                                                         ApplicationErrors.ConfigurationErrorDigitalIO));
                    break;
            }
        }

        public void SetDigitalOutputs(System.Collections.Generic.IList<IDigitalOutput> pins)
        {
            // Nothing is cleared first, so outputs missing from the list keep any earlier
            // assignment.
            foreach (var pin in pins)
            {
                SetDigitalOutput(pin);
            }
        }

        public System.Collections.Generic.IList<string> GetNamesOfOutputs()
        {
            return new System.Collections.Generic.List<string>
            {
                "PinSigmaIsReady",
                "PinSigmaHasBoardAvailable",
                "PinSigmaHasFailedBoardAvailable",
            };
        }

        /// <summary>
        /// Writes the pin directly, without CheckIOAssignment, the notifying properties or the
        /// timer. Unknown names throw here, whereas SetDigitalOutput reports them.
        /// </summary>
        public void ExecuteOutputFunction(string function, bool value)
        {
            switch (function)
            {
                case "PinSigmaIsReady":
                    PinSigmaIsReady.Write(value);
                    break;
                case "PinSigmaHasBoardAvailable":
                    PinSigmaHasBoardAvailable.Write(value);
                    break;
                case "PinSigmaHasFailedBoardAvailable":
                    PinSigmaHasFailedBoardAvailable.Write(value);
                    break;
                default:
                    throw new SmemaException($"Function '{function}' unknown in '{GetType().Name}'", ApplicationErrors.ConfigurationErrorDigitalIO);
            }
        }

        private void UplineMachineHasBoardAvailable_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            // -24 left-aligns the name in a 24-character field of the trace line.
            LogReceive($"{"PinUplineMachineHasBoardAvailable",-24} = {e.Value}");
            // The upline signal is only forwarded; this class takes no other action on it.
            UplineMachineHasBoardAvailableEvent?.Invoke(this, new BoardAvailableEventArgs(e.Value));
        }

        private void DownlineMachineReady_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            bool value = e.Value;
            LogReceive($"{"PinDownlineMachineIsReady",-24} = {value}");
            DownlineMachineIsReadyEvent?.Invoke(this, new InlineMachineReadyEventArgs(value));

            // Only a rising edge arms the timer, and only while a good or failed board is offered.
            // For example, a board is offered while downline is low, then downline rises with T3 =
            // 1, so both board outputs drop 1 s later.
            if (value && (SigmaHasBoardAvailable || SigmaHasFailedBoardAvailable))
            {
                // other machine became ready, and Sigma has board available
                ArmBoardNoLongerAvailableTimer(T3);
            }
        }

        private void SetIOInInitialState()
        {
            // A missing ready pin is taken to mean SMEMA is not in use, so no output is touched.
            bool smemaModeEnabled = PinSigmaIsReady != null;
            if (smemaModeEnabled)
            {
                // turn all outputs to false
                SetSigmaIsReady(false);
                // With false, the two high-level calls only clear the properties, so the pins are
                // written through the low-level calls.
                SetSigmaHasBoardAvailableLowLevel(false);
                SetSigmaHasBoardAvailable(false);
                // The failed-board output is optional, so it is reset only when assigned.
                if (PinSigmaHasFailedBoardAvailable != null)
                {
                    SetSigmaHasFailedBoardAvailableLowLevel(false);
                    SetSigmaHasFailedBoardAvailable(false);
                }
            }
        }

        private void CheckIOAssignment(bool includeFailedBoard = false)
        {
            // The ready and board-available outputs are always required; the failed-board output
            // only when includeFailedBoard is true.
            bool programError = (PinSigmaIsReady == null) || (PinSigmaHasBoardAvailable == null);
            if (includeFailedBoard)
            {
                programError |= (PinSigmaHasFailedBoardAvailable == null);
            }
            if (programError)
            {
                throw new SmemaException($"The IO for '{Name}' has not been assigned properly (do you need to configure an IO extension?)", ApplicationErrors.ConfigurationErrorDigitalIO);
            }
        }

        private void ArmBoardNoLongerAvailableTimer(double time)
        {
            // The one-argument Timer constructor leaves the timer idle until Change below gives it
            // a due time.
            if (boardNoLongerAvailableTimer == null)
            {
                boardNoLongerAvailableTimer = new Timer(o =>
                {
                    Utils45.LogStartBackgroundTask(null, nameof(ArmBoardNoLongerAvailableTimer));
                    try
                    {
                        // This callback runs on a thread-pool thread, so change notifications from
                        // here arrive off the caller's thread. The failed-board pin is optional,
                        // hence the null-conditional write.
                        PinSigmaHasBoardAvailable.Write(false);
                        SigmaHasBoardAvailable = false;
                        PinSigmaHasFailedBoardAvailable?.Write(false);
                        SigmaHasFailedBoardAvailable = false;
                    }
                    catch (Exception exc)
                    {
                        // Any exception from the writes or property updates is passed to
                        // Utils.HandleException.
                        Utils.HandleException(exc, false);
                    }
                });
            }
            // An infinite period makes the timer fire once, and calling Change while it is pending
            // restarts the countdown, so the latest arming wins. For example, armed with T7 = 5 at
            // t = 0 and re-armed with T3 = 1 at t = 3, the outputs drop at t = 4, not 5.
            boardNoLongerAvailableTimer.Change(TimeSpan.FromSeconds(time), Timeout.InfiniteTimeSpan);
        }

        private static void UpgradeUserSettings()
        {
            Properties.Settings settings = Properties.Settings.Default;
            // The flag makes ApplicationSettingsBase.Upgrade run once; clearing and saving it
            // makes later starts skip the upgrade.
            if (settings.UpgradeSettings)
            {
                settings.Upgrade();
                settings.UpgradeSettings = false;
                settings.Save();
            }

            Trace.WriteLine($"App.config ({settings.GetType().FullName}):");
            Trace.WriteLine(GetAppConfig());
        }

        private static string GetAppConfig()
        {
            Properties.Settings settings = Properties.Settings.Default;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Left-aligns each name in 47 characters and appends the value in seconds, e.g. "T3"
            // plus 45 spaces, then ": 2 [s]".
            static string fmt(string name, object obj) => $"{ name,-47}: {obj} [s]";
            sb.AppendLine(fmt(nameof(settings.T3), settings.T3));
            sb.AppendLine(fmt(nameof(settings.T7), settings.T7));

            return sb.ToString();
        }

        private static void LogSend(string msg)
        {
            // ">" marks signals this machine sends, and "<" in LogReceive marks signals it
            // receives.
            Trace.WriteLine($"{UtilsManaged.Utils.Timestamp} > Smema.{msg}");
        }

        private static void LogReceive(string msg)
        {
            Trace.WriteLine($"{UtilsManaged.Utils.Timestamp} < Smema.{msg}");
        }

        #region IDisposable Support

        /// <summary>
        /// Set once the timer has been disposed.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        private void Dispose(bool disposing)
        {
            Utils45.LogFunctionCall(this);

            // leave SMEMA in a neutral state
            SetIOInInitialState();

            // The flag guards only the timer disposal; the output reset above runs on every call,
            // including repeated ones.
            if (!disposedValue)
            {
                // disposing is always true here, because the public Dispose is the only caller;
                // disposing the timer stops it from being armed or scheduled again.
                if (disposing)
                {
                    // Prevent callback into dispose board avaialble timer
                    boardNoLongerAvailableTimer?.Dispose();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion
    }
}
