/*
 * Drives the wafer table cleaner through one digital output and watches its position through an up
 * and a down digital input. AssignNamesAndInitializeEventHandlers must run first: it resolves the
 * pins from connection rules by fully qualified function name, labels them and subscribes to their
 * change events, which keep CleanerUp and CleanerDown current. MoveCleanerDown then writes the
 * output and polls those two properties until the target sensor is set or a 10 s deadline passes.
 * Bypass flags live in persisted user settings, which the static constructor upgrades once and
 * traces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.WaferCleanerAndPusher.Properties;

namespace WELRORA.WaferCleanerAndPusher
{
    /// <summary>
    /// Describes functionality for wafer table cleaner
    /// </summary>
    public class WaferCleaner : SimpleINotifyPropertyChangedImplementation, IWaferTableCleaner, IDigitalInputConsumer, IDigitalIOPortConsumer, IDigitalOutputConsumer
    {
        /// <summary>
        /// These are null until AssignNamesAndInitializeEventHandlers resolves them from the
        /// connection rules.
        /// </summary>
        IDigitalInput _waferCleanerUp;
        IDigitalInput _waferCleanerDown;
        IDigitalOutput _moveWaferCleanerDown;

        /// <summary>
        /// Cached sensor values, written only by the input change handlers and the initial read,
        /// and polled by WaitArrival.
        /// </summary>
        bool _cleanerDown;
        bool _cleanerUp;

        /// <summary>
        /// Builds a new control on each read, with no rights evaluator.
        /// </summary>
        public UIElement UIElementManualControl { get { return new UserControlWaferCleaner(this, null); } }

        public IDigitalInput WaferCleanerUp { get { return _waferCleanerUp; } set { if (_waferCleanerUp != value) { _waferCleanerUp = value; OnPropertyChanged("WaferCleanerUp"); } } }
        public IDigitalInput WaferCleanerDown { get { return _waferCleanerDown; } set { if (_waferCleanerDown != value) { _waferCleanerDown = value; OnPropertyChanged("WaferCleanerDown"); } } }

        /// <summary>
        /// Instructs wafer cleaner to move down (down = true) or to move up (down = false)
        /// </summary>
        public IDigitalOutput MoveWaferCleanerDown { get { return _moveWaferCleanerDown; } set { if (_moveWaferCleanerDown != value) { _moveWaferCleanerDown = value; OnPropertyChanged("MoveWaferCleanerDown"); } } }

        /// <summary>
        /// Writes straight into user settings and saves at once, so a bypass chosen here persists
        /// to later runs. WaitArrival reads it only after a timeout.
        /// </summary>
        public bool ByPassCleanerDown { get { return Settings.Default.ByPassCleanerDown; } internal set { if (Settings.Default.ByPassCleanerDown != value) { Settings.Default.ByPassCleanerDown = value; Settings.Default.Save(); OnPropertyChanged("ByPassCleanerDown"); } } }
        public bool ByPassCleanerUp { get { return Settings.Default.ByPassCleanerUp; } internal set { if (Settings.Default.ByPassCleanerUp != value) { Settings.Default.ByPassCleanerUp = value; Settings.Default.Save(); OnPropertyChanged("ByPassCleanerUp"); } } }

        /// <summary>
        /// Runs once before the first use of the type, so settings are upgraded and logged before
        /// any bypass flag is read.
        /// </summary>
        static WaferCleaner()
        {
            UpgradeUserSettings();
        }

        /// <summary>
        /// Returns true if wafer table cleaner is in down position
        /// </summary>
        public bool CleanerDown
        {
            get { return _cleanerDown; }
            // Logs the change with the name padded to 12 characters, for example "CleanerDown  =
            // True", then notifies bindings.
            private set { if (_cleanerDown != value) { _cleanerDown = value; LogReceive(String.Format("{0,-12} = {1}", "CleanerDown", value)); OnPropertyChanged("CleanerDown"); } }
        }

        /// <summary>
        /// Returns true if wafer table cleaner is in up position
        /// </summary>
        public bool CleanerUp
        {
            get { return _cleanerUp; }
            private set { if (_cleanerUp != value) { _cleanerUp = value; LogReceive(String.Format("{0,-12} = {1}", "CleanerUp", value)); OnPropertyChanged("CleanerUp"); } }
        }

        /// <summary>
        /// down true moves the cleaner down and false moves it up. The call blocks until the
        /// matching sensor reports or the wait ends.
        /// </summary>
        public void MoveCleanerDown(bool down)
        {
            var functionName = Utils45.GetNameOfCallingFunction();
            LogSend(String.Format("{0}(down: {1})", functionName, down));

            // Checked before writing, so a contradictory sensor pair leaves the output unchanged.
            if (CleanerUp && CleanerDown)
                throw new WaferTableCleanerException("Up and down sensors for wafer table cleaner are both set!", ApplicationErrorsWaferCleaner.UpAndDownSensorsWaferTableCleanerAreBothSet);

            // The output is written first, then the wait starts, since the sensors can only change
            // after the command is issued.
            MoveWaferCleanerDown.Write(down);
            WaitArrival(down);
        }

        #region IOSubsystemUser

        public List<IDigitalInput> GetAllDigitalInputs()
        {
            // Make a list of all digital inputs in this class
            return new List<IDigitalInput> { WaferCleanerUp, WaferCleanerDown };
        }

        public List<IDigitalOutput> GetAllDigitalOutputs()
        {
            return new List<IDigitalOutput> { MoveWaferCleanerDown };
        }

        #endregion IOSubsystemUser

        #region IDigitalInputConsumer Members

        /// <summary>
        /// Takes references to hardware which this SW class wraps around
        /// </summary>
        public void AssignNamesAndInitializeEventHandlers(IEnumerable<IOConnectionRule> ioConnectionRules, IEnumerable<IDigitalInput> digitalInputs, IEnumerable<IDigitalOutput> digitalOutputs)
        {
            // Each pin is looked up under the name formed from this type and the property name.
            // The bool overload reuses the same names as pin descriptions.
            WaferCleanerUp = IOConnectionRule.Find(IOConnectionRule.GetFullyQualifiedFunctionName(this.GetType(), "WaferCleanerUp"), ioConnectionRules, digitalInputs);
            WaferCleanerDown = IOConnectionRule.Find(IOConnectionRule.GetFullyQualifiedFunctionName(this.GetType(), "WaferCleanerDown"), ioConnectionRules, digitalInputs);

            MoveWaferCleanerDown = IOConnectionRule.Find(IOConnectionRule.GetFullyQualifiedFunctionName(this.GetType(), "MoveWaferCleanerDown"), ioConnectionRules, digitalOutputs);

            AssignNamesAndInitializeEventHandlers(true);
        }

        /// <summary>
        /// true labels the pins and subscribes to their changes; false clears the labels and only
        /// unsubscribes.
        /// </summary>
        public void AssignNamesAndInitializeEventHandlers(bool assign)
        {
            if (assign)
            {
                WaferCleanerUp.DescriptionOfAssociatedFunction = IOConnectionRule.GetFullyQualifiedFunctionName(this.GetType(), "WaferCleanerUp");
                WaferCleanerDown.DescriptionOfAssociatedFunction = IOConnectionRule.GetFullyQualifiedFunctionName(this.GetType(), "WaferCleanerDown");

                MoveWaferCleanerDown.DescriptionOfAssociatedFunction = IOConnectionRule.GetFullyQualifiedFunctionName(this.GetType(), "MoveWaferCleanerDown");
            }
            else
            {
                WaferCleanerUp.DescriptionOfAssociatedFunction = String.Empty;
                WaferCleanerDown.DescriptionOfAssociatedFunction = String.Empty;

                MoveWaferCleanerDown.DescriptionOfAssociatedFunction = String.Empty;
            }

            InitializeEventHandlers(assign);
        }

        void InitializeEventHandlers(bool assign)
        {
            // First detach possibly attached event handlers
            WaferCleanerUp.DigitalInputChanged -= new EventHandler<DigitalInputChangedEventArgs1>(WaferCleanerUp_DigitalInputChanged);
            WaferCleanerDown.DigitalInputChanged -= new EventHandler<DigitalInputChangedEventArgs1>(WaferCleanerDown_DigitalInputChanged);
            
            // Removing first means that calling this twice with true still leaves exactly one
            // subscription per input, because removing a handler that is not attached does
            // nothing.
            if (assign)
            {
                WaferCleanerUp.DigitalInputChanged += new EventHandler<DigitalInputChangedEventArgs1>(WaferCleanerUp_DigitalInputChanged);
                // Seeds the cached value from the current input, so the state is right without
                // waiting for the next change. Subscribing first means a change in between is also
                // caught.
                CleanerUp = WaferCleanerUp.Value;

                WaferCleanerDown.DigitalInputChanged += new EventHandler<DigitalInputChangedEventArgs1>(WaferCleanerDown_DigitalInputChanged);
                CleanerDown = WaferCleanerDown.Value;
            }
        }

        /// <summary>
        /// The setter skips logging and notification when the value is unchanged, so repeated
        /// events with the same value are harmless.
        /// </summary>
        void WaferCleanerUp_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            CleanerUp = e.Value;
        }

        void WaferCleanerDown_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            CleanerDown = e.Value;
        }

        #endregion IDigitalInputConsumer Members

        /// <summary>
        /// Equipment logging
        /// </summary>
        static void LogSend(string msg)
        {
            // ">" marks commands sent to the equipment, while "<" in LogReceive marks sensor
            // changes received from it.
            Trace.WriteLine(Utils.Timestamp + " > WaferTableCleaner." + msg);
        }

        /// <summary>
        /// Equipment logging
        /// </summary>
        static void LogReceive(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " < WaferTableCleaner." + msg);
        }

        /// <summary>
        /// The deadline is fixed at 10 s from entry. Each pass checks it, reports the remaining
        /// time and sleeps 0.5 s, so arrival is noticed at most about half a second late.
        /// </summary>
        void WaitArrival(bool down)
        {
            var maxWaitTime = TimeSpan.FromMilliseconds(10000);
            TimeSpan waitTime;
            DateTime maxTime = DateTime.Now + maxWaitTime;

            if (down)
            {
                // If the cleaner is already down, there is no loop and "Cleaner down" is reported
                // at once.
                while (!CleanerDown)
                {
                    waitTime = maxTime - DateTime.Now;
                    if (waitTime < TimeSpan.FromSeconds(0))
                    {
                        // With the bypass set, the timeout becomes a reported error and the method
                        // returns normally, so MoveCleanerDown completes as if the cleaner had
                        // arrived.
                        if (ByPassCleanerDown)
                        {
                            Utils.ReportError(new WaferTableCleanerException("Bypassed cleaner down", ApplicationErrorsWaferCleaner.TimeoutWaitingForWaferCleanerDown));
                            return;
                        }
                        else
                            throw new WaferTableCleanerException(String.Format("Timeout while waiting {0} [s] for cleaner down detection", maxWaitTime.TotalSeconds), ApplicationErrorsWaferCleaner.TimeoutWaitingForWaferCleanerDown);
                    }
                    else
                        Utils.ReportProgress(String.Format("Waiting max {0,4:F1} [s] for cleaner down", waitTime.TotalSeconds));
                    Thread.Sleep(TimeSpan.FromSeconds(0.5));
                }
                Utils.ReportProgress("Cleaner down");
            }
            else
            {
                // Same pattern for the up sensor, with its own bypass flag and error code.
                while (!CleanerUp)
                {
                    waitTime = maxTime - DateTime.Now;
                    if (waitTime < TimeSpan.FromSeconds(0))
                    {
                        if (ByPassCleanerUp)
                        {
                            Utils.ReportError(new WaferTableCleanerException("Bypassed cleaner up", ApplicationErrorsWaferCleaner.TimeoutWaitingForWaferCleanerUp));
                            return;
                        }
                        else
                            throw new WaferTableCleanerException(String.Format("Timeout while waiting {0} [s] for cleaner up detection", maxWaitTime.TotalSeconds), ApplicationErrorsWaferCleaner.TimeoutWaitingForWaferCleanerUp);
                    }
                    else
                        Utils.ReportProgress(String.Format("Waiting max {0,4:F1} [s] for cleaner up", waitTime.TotalSeconds));
                    Thread.Sleep(TimeSpan.FromSeconds(0.5));
                }
                Utils.ReportProgress("Cleaner up");
            }
        }
        /// <summary>
        /// When the UpgradeSettings flag is set, Upgrade copies user settings from the previous
        /// application version. Clearing the flag and saving keeps later runs from upgrading again.
        /// </summary>
        private static void UpgradeUserSettings()
        {
            var defaultSettings = Settings.Default;
            if (defaultSettings.UpgradeSettings)
            {
                defaultSettings.Upgrade();
                defaultSettings.UpgradeSettings = false;
                defaultSettings.Save();
            }

            // Traces the settings class name, followed by the enabled bypass flags.
            Trace.WriteLine(String.Format("App.config ({0}):", defaultSettings.GetType().FullName));
            Trace.WriteLine(GetAppConfig());
        }

        static string GetAppConfig()
        {
            var defaultSettings = Settings.Default;

            var sb = new System.Text.StringBuilder();

            // Left-aligns each name in 47 characters, so a line reads as the padded name followed
            // by ": True".
            var outputPattern = "{0,-47}: {1}";

            // Only flags that are true are listed, so with no bypass active an empty string
            // follows the header in the trace.
            if (defaultSettings.ByPassPusherUp) sb.AppendLine(String.Format(outputPattern, "ByPassPusherUp", defaultSettings.ByPassPusherUp));
            if (defaultSettings.ByPassPusherDown) sb.AppendLine(String.Format(outputPattern, "ByPassPusherDown", defaultSettings.ByPassPusherDown));
            if (defaultSettings.ByPassCleanerUp) sb.AppendLine(String.Format(outputPattern, "ByPassCleanerUp", defaultSettings.ByPassCleanerUp));
            if (defaultSettings.ByPassCleanerDown) sb.AppendLine(String.Format(outputPattern, "ByPassCleanerDown", defaultSettings.ByPassCleanerDown));

            return sb.ToString();
        }
    }
}
