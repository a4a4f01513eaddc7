/*
 * Automation step that pauses a run in one of three ways, checked in this order. With TimeMode it
 * waits a fixed delay of Wait milliseconds. Otherwise, with WaitForInput, it polls one tester
 * input every 50 ms until the input has InputValue or TimeoutForInput runs out. Otherwise, or
 * after such a timeout, it waits for the operator's joystick Test button. The operator wait
 * reports the system offline, optionally sets an infinite standby time, and restores both
 * afterwards. ToString describes the mode using the same precedence.
 */
using AutomationModel.Converters;
using AutomationModel.Services;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace AutomationModel.Entries
{
    [Serializable]
    public class WaitEntry : AutomationEntry
    {
        /// <summary>
        /// By default this is a timed wait of 1000 ms; in input mode the expected value defaults to
        /// true and the timeout to 1,000,000 ms.
        /// </summary>
        private bool _timeMode = true;
        private bool _inputValue = true;
        private double _timeoutForInput = 1000000;
        private double _wait = 1000;

        [XmlIgnore]
        private bool _hasBuzzerOrStacklight = false;

        /// <summary>
        /// Using the light, allow automation to check an IO state before continuing.
        /// </summary>
        private bool _waitForInput = false;

        /// <summary>
        /// Provider name and index together identify the input passed to CheckInput.
        /// </summary>
        private string _providerName;

        private int _index = 0;

        /// <summary>
        /// Shown in the joystick prompt after the prefix "Wait: ".
        /// </summary>
        private string _waitMessage;

        /// <summary>
        /// Starts as a fresh instance and is passed to the joystick prompt along with the message.
        /// </summary>
        private SerializableFontSettings _fontSettings = new SerializableFontSettings();

        /// <summary>
        /// When set, the standby time is switched to infinite for the operator wait and back to
        /// automatic after it.
        /// </summary>
        private bool _operatorAssist = false;

        private bool _closeDoor = false;

        [XmlIgnore]
        public override string TypeName
        {
            get
            {
                return Resources.Wait;
            }
        }

        [XmlIgnore]
        public override bool SupportEditAction
        {
            get
            {
                return true;
            }
        }

        public bool HasBuzzerOrStacklight
        {
            get
            {
                return this._hasBuzzerOrStacklight;
            }
            set
            {
                if (this._hasBuzzerOrStacklight != value)
                {
                    this._hasBuzzerOrStacklight = value;
                    this.OnPropertyChanged("HasBuzzerOrStacklight");
                }
            }
        }

        public bool TimeMode
        {
            get
            {
                return this._timeMode;
            }
            set
            {
                if (this._timeMode != value)
                {
                    this._timeMode = value;
                    this.OnPropertyChanged("TimeMode");
                }
            }
        }

        public bool WaitForInput
        {
            get
            {
                return this._waitForInput;
            }
            set
            {
                if (this._waitForInput != value)
                {
                    this._waitForInput = value;
                    this.OnPropertyChanged("WaitForInput");
                }
            }
        }

        public string ProviderName
        {
            get
            {
                return this._providerName;
            }
            set
            {
                if (this._providerName != value)
                {
                    this._providerName = value;
                    this.OnPropertyChanged("ProviderName");
                }
            }
        }

        public int Index
        {
            get
            {
                return this._index;
            }
            set
            {
                if (this._index != value)
                {
                    this._index = value;
                    this.OnPropertyChanged("Index");
                }
            }
        }

        public bool InputValue
        {
            get
            {
                return this._inputValue;
            }
            set
            {
                if (this._inputValue != value)
                {
                    this._inputValue = value;
                    this.OnPropertyChanged("InputValue");
                }
            }
        }

        public double TimeoutForInput
        {
            get
            {
                return this._timeoutForInput;
            }
            set
            {
                if (this._timeoutForInput != value)
                {
                    this._timeoutForInput = value;
                    this.OnPropertyChanged("TimeoutForInput");
                }
            }
        }

        public double Wait
        {
            get
            {
                return this._wait;
            }
            set
            {
                if (this._wait != value)
                {
                    this._wait = value;
                    this.OnPropertyChanged("Wait");
                }
            }
        }

        public string WaitMessage
        {
            get
            {
                return this._waitMessage;
            }
            set
            {
                if (this._waitMessage != value)
                {
                    this._waitMessage = value;
                    this.OnPropertyChanged("WaitMessage");
                }
            }
        }

        public SerializableFontSettings FontSettings
        {
            get
            {
                return _fontSettings;
            }
            set
            {
                // Unlike the other setters, this one raises PropertyChanged on every assignment.
                this._fontSettings = value;
                this.OnPropertyChanged("FontSettings");
            }
        }

        public bool OperatorAssist
        {
            get
            {
                return this._operatorAssist;
            }
            set
            {
                if (this._operatorAssist != value)
                {
                    this._operatorAssist = value;
                    this.OnPropertyChanged("OperatorAssist");
                }
            }
        }

        public bool CloseDoor
        {
            get
            {
                return this._closeDoor;
            }
            set
            {
                if (this._closeDoor != value)
                {
                    this._closeDoor = value;
                    this.OnPropertyChanged("CloseDoor");
                }
            }
        }

        /// <summary>
        /// Creates a new instance of WaitEntry class.
        /// </summary>
        public WaitEntry()
        {
            this.CommandType = (byte)ENAutomationCommandTypes.Wait;
        }

        public override async Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            RunSettings runSettings = this.GetActiveRunSettings();
            ITester tester = this.GetTester();

            if (this.TimeMode)
            {
                // The cast truncates fractions, so 1500.7 becomes 1500. A value of -1 waits until
                // canceled, and other negative values make Task.Delay throw. Cancellation ends the
                // delay with a TaskCanceledException.
                await Task.Delay((int)this.Wait, runSettings.CancellationToken).ConfigureAwait(false);
            }
            else
            {
                var automation = GetAutomation();
                if (WaitForInput)
                {
                    //check if the input has already the correct value, in this case wait a little and continue
                    if (tester.CheckInput(this.ProviderName, this.Index, this.InputValue) == true)
                    {
                        // The input already matches, so only a log line is written and the step
                        // ends at once.
                        runSettings.LogAutomationMessage = String.Format("Wait for input for provider '{0}', index '{1}' and input value '{2}' not needed, value already set", this.ProviderName, this.Index, this.InputValue);
                    }
                    else
                    {
                        // Starts as a timeout and is cleared only by a match or a cancellation;
                        // only a real timeout falls back to the joystick wait.
                        bool timeoutError = true;
                        // Each pass adds 50 to i. A timeout of 1000 gives 20 checks, with i
                        // running from 0 to 950 and a 50 ms delay after each miss. A timeout of 0
                        // or less skips the loop and goes straight to the joystick wait.
                        for (int i = 0; i < this.TimeoutForInput; i += 50)
                        {
                            if (tester.CheckInput(this.ProviderName, this.Index, this.InputValue) == true)
                            {
                                runSettings.LogAutomationMessage = String.Format("Wait for input for provider '{0}', index '{1}' and input value '{2}' succeeded", this.ProviderName, this.Index, this.InputValue);
                                timeoutError = false;
                                break;
                            }

                            //check if the operator canceled the wait
                            if (runSettings.CancellationToken.IsCancellationRequested)
                            {
                                runSettings.LogAutomationMessage = String.Format("Wait for input for provider '{0}', index '{1}' and input value '{2}' canceled", this.ProviderName, this.Index, this.InputValue);
                                timeoutError = false;
                                break;
                            }

                            // A cancellation that arrives during this delay throws
                            // TaskCanceledException out of ExecuteAsync instead of taking the
                            // logged cancel path above; either way there is no joystick fallback.
                            await Task.Delay(50, runSettings.CancellationToken).ConfigureAwait(false);
                        }

                        //if the wait was on a valid input and a timeout occured, wait on joystick button pressed
                        if (timeoutError)
                            WaitOnJoyStickButton(tester, automation, runSettings);
                    }
                }
                else
                {
                    WaitOnJoyStickButton(tester, automation, runSettings);
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread until the operator wait returns. It fetches the run settings
        /// again for the report state and uses the passed settings only for the cancellation token.
        /// The restore steps after the wait run only if the wait returns normally.
        /// </summary>
        private void WaitOnJoyStickButton(ITester tester, Automation automation, RunSettings runsettings)
        {
            var reports = this.GetActiveRunSettings();
            // Reporting goes offline for the duration of the wait and back online afterwards; null
            // run settings skip both.
            reports?.CheckReportOnlineState(false);
            if (this.OperatorAssist && tester != null)
            {
                tester.SetSystemStateStandByTime(SystemStateSubStateStandbyTime.STANDBY_TIME_INFINITE);
            }

            // Without an automation no wait happens, yet the standby and report changes still run.
            automation?.WrapAroundWaitingOnOperatorConfirmation(() =>
            {
                // Tester and run settings are fetched again when the callback runs.
                TesterServices.WaitOnJoystickTestButton(this.GetTester(), this.GetActiveRunSettings(), "Wait: " + WaitMessage, false, runsettings.CancellationToken, this.FontSettings);
            });

            if (this.OperatorAssist && tester != null)
            {
                tester.SetSystemStateStandByTime(SystemStateSubStateStandbyTime.STANDBY_TIME_AUTO);
            }

            reports?.CheckReportOnlineState(true);
        }

        public override string ToString()
        {
            // Same precedence as ExecuteAsync: time mode first, then input mode, else the joystick
            // text; for example TimeMode with Wait 1000 gives "Wait entry, 1000 [ms]".
            string waitstring = TimeMode ? $"{Wait} [ms]" : WaitForInput ? $"Wait for input {Index} for {TimeoutForInput} [ms], if not triggered wait until Test button is pressed" : "Wait until joystick Test button is pressed";
            return "Wait entry, " + waitstring;
        }
    }
}
