using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.WaferTable
{
    /// <summary>
    /// This class reflects the configuration of the wafer table MarkII.
    /// This wafer table has 2 workholders: 12 inch and 8 inch. This means that wafer detect and vacuum / blow are duplicate. The wafers cannot be picked simultanuously (the wafer loader contains process adaptors that are not duplicate)
    /// The dual tooling conditions severly limit the use of subsystems. In manual mode only 1 workholder can be used at any time.
    /// The user control to operate the wafer table has base controls (applicable to all wafer table types) and a few more.
    /// </summary>
    public class WaferTableMarkII : WaferTable
    {
        /// <summary>
        /// True on this input means an 8 inch wafer is present; it is not inverted like the handle
        /// input on MarkI.
        /// </summary>
        private IDigitalInput _waferDetect8Inch;
        /// <summary>
        /// True: there is a 8" wafer on the workholder
        /// </summary>
        public IDigitalInput WaferDetect8Inch
        {
            get
            {
                return _waferDetect8Inch;
            }
            set
            {
                if (_waferDetect8Inch != value)
                {
                    _waferDetect8Inch = value;
                    OnPropertyChanged("WaferDetect8Inch");
                }
            }
        }

        /// <summary>
        /// Can stay null when no separate 8 inch output is configured; every use below checks for
        /// null first.
        /// </summary>
        private IDigitalOutput _vacuumChuck8Inch;
        /// <summary>
        /// This digital output (active low) allows to pump vacuum to / ram blow to the 8" wafer table
        /// </summary>
        public IDigitalOutput VacuumChuck8Inch
        {
            get
            {
                return _vacuumChuck8Inch;
            }
            set
            {
                if (_vacuumChuck8Inch != value)
                {
                    _vacuumChuck8Inch = value;
                    OnPropertyChanged("VacuumChuck8Inch");
                }
            }
        }

        /// <summary>
        /// The user control to operate this wafer table manually.
        /// </summary>
        public override UIElement UIElementManualControl
        {
            get
            {
                return new UserControlWaferTableMarkII(this, null);
            }
        }

        private bool _wafer8InchOnWorkholder;
        /// <summary>
        /// True: a wafer is detected on the 8 inch workholder
        /// </summary>
        public bool Wafer8InchOnWorkholder
        {
            get
            {
                return _wafer8InchOnWorkholder;
            }
            private set
            {
                if (_wafer8InchOnWorkholder != value)
                {
                    _wafer8InchOnWorkholder = value;
                    // The -24 pads the name to 24 characters so the values line up in the log.
                    LogReceive($"{nameof(Wafer8InchOnWorkholder),-24} = {value}");
                    OnPropertyChanged("Wafer8InchOnWorkholder");
                    // Raised after the property notification so IOStatusChanged listeners already
                    // see the new value.
                    OnIOStatusChanged();
                }
            }
        }

        /// <summary>
        /// Returns Wafer12InchOnWorkholder || Wafer8InchOnWorkholder
        /// </summary>
        public override bool AnyWaferOnWorkholder
        {
            get
            {
                // With either detect bypassed this always reports a wafer, whatever the sensors
                // read.
                if (BypassAnyWaferOnWorkholder)
                {
                    return true;
                }
                else
                {
                    return Wafer12InchOnWorkholder || Wafer8InchOnWorkholder;
                }
            }
        }

        /// <summary>
        /// True if the wafer detect of either workholder is bypassed
        /// </summary>
        public override bool BypassAnyWaferOnWorkholder
        {
            get
            {
                // True if either one is set, so one bypass is enough to make AnyWaferOnWorkholder
                // report a wafer.
                return ByPass12InchWaferDetectedOnWorkholder || ByPass8InchWaferDetectedOnWorkholder;
            }
        }

        /// <summary>
        /// For simulation or testing purposes, the 8" workholder digital input may be fake
        /// </summary>
        public bool ByPass8InchWaferDetectedOnWorkholder
        {
            get { return Properties.Settings.Default.ByPass8InchWaferDetectedOnWorkholder; }
            internal set
            {
                if (Properties.Settings.Default.ByPass8InchWaferDetectedOnWorkholder != value)
                {
                    Properties.Settings.Default.ByPass8InchWaferDetectedOnWorkholder = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged("ByPass8InchWaferDetectedOnWorkholder");
                }
            }
        }

        /// <summary>
        /// Creates the wafer table for the given host.
        /// </summary>
        /// <param name="vacuumDetectSwitchActionProvider"></param>
        public WaferTableMarkII(IWaferTableHost vacuumDetectSwitchActionProvider) : base(vacuumDetectSwitchActionProvider)
        {
        }

        /// <summary>
        /// Returns all digital inputs that apply to this wafer table only. They are added to the collection of digital inputs and available for assigning names or functions are connected.
        /// </summary>
        /// <returns>a list of WELRORA.SigmaInterfaces.IDigitalInput</returns>
        public override List<IDigitalInput> GetAllDigitalInputs()
        {
            List<IDigitalInput> digitalInputs = base.GetAllDigitalInputs();
            // May be null before names are assigned, as with the output added below.
            digitalInputs.Add(WaferDetect8Inch);

            return digitalInputs;
        }

        /// <summary>
        /// Returns all digital outputs that apply to this wafer table only. They are added to the collection of digital outputs and available for assigning names or functions are connected.
        /// </summary>
        /// <returns>a list of WELRORA.SigmaInterfaces.IDigitalOutput</returns>
        public override List<IDigitalOutput> GetAllDigitalOutputs()
        {
            List<IDigitalOutput> digitalOutputs = base.GetAllDigitalOutputs();
            digitalOutputs.Add(VacuumChuck8Inch);

            return digitalOutputs;
        }

        /// <summary>
        /// Connects I/O function names to digital inputs and outputs through some I/O connection rules. Then initializes the other function names (that apply to all wafer tables, the UI library).
        /// </summary>
        /// <param name="ioConnectionRules"></param>
        /// <param name="digitalInputs"></param>
        /// <param name="digitalOutputs"></param>
        public override void AssignNamesAndInitializeEventHandlers(IEnumerable<IOConnectionRule> ioConnectionRules, IEnumerable<IDigitalInput> digitalInputs, IEnumerable<IDigitalOutput> digitalOutputs)
        {
            base.AssignNamesAndInitializeEventHandlers(ioConnectionRules, digitalInputs, digitalOutputs);

            WaferDetect8Inch = IOConnectionRule.Find(IOConnectionRule.GetFullyQualifiedFunctionName(GetType(), "WaferDetect8Inch"), ioConnectionRules, digitalInputs);
            // A missing 8 inch output is accepted here and leaves VacuumChuck8Inch null; a missing
            // 8 inch detect input is not caught.
            try
            {
                VacuumChuck8Inch = IOConnectionRule.Find(IOConnectionRule.GetFullyQualifiedFunctionName(GetType(), "VacuumChuck8Inch"), ioConnectionRules, digitalOutputs);
            }
            catch (IOConnectionRuleException e)
            {
                Trace.WriteLine("This exception occurs when configured with a Mark II wafer table and a tool cleaner on OC1 of the Sigma. The 8 inch vacuum circuit has no separate output assigned");
                Utils.HandleExpectedException(e, false);
            }

            // Runs after both lookups so the null check on the vacuum output sees the result of
            // the lookup above.
            AssignNamesAndInitializeEventHandlers(true);
        }

        /// <summary>
        ///  Assigns names to the I/Os that connect to functions at the PLC andivice-versa. Next initializes the event handlers.
        /// </summary>
        /// <param name="assign"></param>
        public override void AssignNamesAndInitializeEventHandlers(bool assign)
        {
            base.AssignNamesAndInitializeEventHandlers(assign);
            if (assign)
            {
                WaferDetect8Inch.DescriptionOfAssociatedFunction = IOConnectionRule.GetFullyQualifiedFunctionName(GetType(), "WaferDetect8Inch");
                if (VacuumChuck8Inch != null)
                {
                    VacuumChuck8Inch.DescriptionOfAssociatedFunction = IOConnectionRule.GetFullyQualifiedFunctionName(GetType(), "VacuumChuck8Inch");
                }
            }
            else
            {
                WaferDetect8Inch.DescriptionOfAssociatedFunction = string.Empty;
                if (VacuumChuck8Inch != null)
                {
                    VacuumChuck8Inch.DescriptionOfAssociatedFunction = string.Empty;
                }
            }
            InitializeEventHandlers(assign);
        }

        /// <summary>
        /// If needed subscribes to event handlers to update the status of I/Os of the PLC.
        /// </summary>
        /// <param name="assign"></param>
        private void InitializeEventHandlers(bool assign)
        {
            WaferDetect8Inch.DigitalInputChanged -= WaferDetect8Inch_DigitalInputChanged;
            if (assign)
            {
                WaferDetect8Inch.DigitalInputChanged += WaferDetect8Inch_DigitalInputChanged;
                // Seeds the state from the current input so it is right before the first change
                // event arrives.
                Wafer8InchOnWorkholder = WaferDetect8Inch.Value;
            }
        }

        /// <summary>
        ///  Handles I/O status changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WaferDetect8Inch_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            Wafer8InchOnWorkholder = e.Value;
        }

        /// <summary>
        /// This is the core functionality for both wafer tables here (12" or 8"). Waferdetect of either workholder and vacuum chuck / pump of either workholder can simultanuously be checked.
        /// </summary>
        /// <param name="hold">True: pump the vacuum / blow; false: vent the vacuum / soft blow</param>
        /// <param name="wait">True: wait until the vacuum is actually pumped / blow. False: return to caller right away when permissive is received for venting / soft blowing</param>
        public override void HoldWaferToWorkholder(bool hold, bool wait)
        {
            // The log line reads, for example, "HoldWaferToWorkholder(hold: True, wait: False)".
            LogSend($"{Utils45.GetNameOfCallingFunction("HoldWaferToWorkholder")}{"(hold: "}{hold}{", wait: "}{wait}{")"}");
            if (hold)
            {
                // The 8 inch chuck gets vacuum unconditionally; the 12 inch one only when a 12
                // inch wafer is detected.
                Hold8InchWaferToWorkholder(hold);
                // Waits 0.25 s between switching the two chucks; removing it changes the timing of
                // the two vacuum outputs.
                Thread.Sleep(TimeSpan.FromSeconds(0.25));
                // Only 1 workholder can be used at any one moment
                // The wafer loader cannot perform dual wafer handling through dual process adaptors, so behavior is controlled that so only 1 wafer is picked and placed at a time
                if (Wafer12InchOnWorkholder)
                {
                    Hold12InchWaferToWorkholder(hold);
                }
                if (wait)
                {
                    // Only the hold path can wait; releasing never waits for the vacuum to drop.
                    WaitVacuum1(2, "Workholder");
                }
            }
            else
            {
                // On release both chucks are vented, whatever wafers are detected.
                Hold12InchWaferToWorkholder(hold);
                Hold8InchWaferToWorkholder(hold);
            }
            // Runs for both hold and release, after both chucks have been switched.
            GuaranteeVacuum(hold);
        }

        /// <summary>
        /// Helper function for HoldWaferToWorkholder
        /// </summary>
        /// <param name="hold">True: pump the vacuum / blow; false: vent the vacuum / soft blow</param>
        internal void Hold8InchWaferToWorkholder(bool hold)
        {
            LogSend($"{Utils45.GetNameOfCallingFunction("Hold8InchWaferToWorkholder")}{"(hold: "}{hold}{")"}");

            // Skipped without error when no 8 inch output is configured.
            VacuumChuck8Inch?.Write(hold);
            if (ByPass8InchWaferDetectedOnWorkholder)
            {
                // With the detect bypassed, the simulated presence follows the vacuum command, so
                // holding reports a wafer and releasing reports none.
                Wafer8InchOnWorkholder = hold;
            }
        }

        /// <summary>
        /// Used by the user control for the UI lib to list bypasses that are in effect in the dialog box of bypasses.
        /// Adds the bypass of the 8 inch wafer detect to the bypasses of the base.
        /// </summary>
        /// <returns>a list of bypasses that are in effect as names</returns>
        public override List<string> GetBypasses()
        {
            List<string> bypasses = base.GetBypasses();
            // Adds the 8 inch detect bypass to the base list so every active bypass can be shown
            // together.
            if (ByPass8InchWaferDetectedOnWorkholder)
            {
                bypasses.Add("ByPass8InchWaferDetectedOnWorkholder");
            }

            return bypasses;
        }
    }
}
