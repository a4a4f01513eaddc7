/*
 * Controls a wafer pusher through digital IO: a 12" pusher that is always present, plus an 8"
 * pusher when HasMultiplePushers is set. AssignNamesAndInitializeEventHandlers first resolves the
 * inputs and outputs by type-qualified names from the IO connection rules. It then labels them and
 * subscribes handlers that copy each sensor change into the matching SinglePusher. The move
 * methods write an output and then call SinglePusher.WaitArrival, so the IO must be assigned
 * before any move. The bypass flags live in the shared user settings and are saved as soon as they
 * change.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Diagnostics;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.WaferCleanerAndPusher
{
    public class WaferPusher : SimpleINotifyPropertyChangedImplementation, IWaferPusher, IDigitalInputConsumer, IDigitalIOPortConsumer, IDigitalOutputConsumer
    {

        /// <summary>
        /// Builds a new UserControlWaferPusher bound to this instance on every read, so each caller
        /// gets its own control.
        /// </summary>
        public UIElement UIElementManualControl
        {
            get 
            {
                return new UserControlWaferPusher(this, null);
            }
        }

        /// <summary>
        /// Holds the 8" pusher's state; the input handlers keep its PusherUp and PusherDown in step
        /// with the hardware.
        /// </summary>
        public SinglePusher Pusher08Inch
        {
            get { return _pusher08Inch; }

            set
            {
                if (_pusher08Inch != value)
                {
                    _pusher08Inch = value;
                    OnPropertyChanged("Pusher08Inch");
                }
            }
        }
        /// <summary>
        /// Holds the 12" pusher's state; PushersUp and every move go through this one.
        /// </summary>
        public SinglePusher Pusher12Inch
        {
            get { return _pusher12Inch; }

            set
            {
                if (_pusher12Inch != value)
                {
                    _pusher12Inch = value;
                    OnPropertyChanged("Pusher12Inch");
                }
            }
        }

        private SinglePusher _pusher08Inch = new SinglePusher("08\"");
        private SinglePusher _pusher12Inch = new SinglePusher("12\"");
        /// <summary>
        /// Time limit handed to every WaitArrival call after an output is written.
        /// </summary>
        private const double maxWaitTime = 10;

        /// <summary>
        /// Sensor inputs for the 12" pusher; they stay null until
        /// AssignNamesAndInitializeEventHandlers finds them in the connection rules.
        /// </summary>
        public IDigitalInput WaferPusherUp
        {
            get { return _waferPusherUp; }
            set
            {
                if (_waferPusherUp != value)
                {
                    _waferPusherUp = value;
                    OnPropertyChanged("WaferPusherUp");
                }
            }
        }
        public IDigitalInput WaferPusherDown
        {
            get { return _waferPusherDown; }
            set
            {
                if (_waferPusherDown != value)
                {
                    _waferPusherDown = value;
                    OnPropertyChanged("WaferPusherDown");
                }
            }
        }
        /// <summary>
        /// Writing true drives the 12" pusher down and false lifts it; MovePushersUp uses false.
        /// </summary>
        public IDigitalOutput MoveWaferPusherDown
        {
            get { return _moveWaferPusherDown; }
            set
            {
                if (_moveWaferPusherDown != value)
                {
                    _moveWaferPusherDown = value;
                    OnPropertyChanged("MoveWaferPusherDown");
                }
            }
        }

        /// <summary>
        /// 8" pusher IO, looked up only when HasMultiplePushers is true, and otherwise left null.
        /// </summary>
        public IDigitalInput WaferPusher08InchUp
        {
            get { return _waferPusher08InchUp; }
            set
            {
                if (_waferPusher08InchUp != value)
                {
                    _waferPusher08InchUp = value;
                    OnPropertyChanged("WaferPusher08InchUp");
                }
            }
        }
        public IDigitalInput WaferPusher08InchDown
        {
            get { return _waferPusher08InchDown; }
            set
            {
                if (_waferPusher08InchDown != value)
                {
                    _waferPusher08InchDown = value;
                    OnPropertyChanged("WaferPusher08InchDown");
                }
            }
        }
        public IDigitalOutput MoveWaferPusher08InchDown
        {
            get { return _moveWaferPusher08InchDown; }
            set
            {
                if (_moveWaferPusher08InchDown != value)
                {
                    _moveWaferPusher08InchDown = value;
                    OnPropertyChanged("MoveWaferPusher08InchDown");
                }
            }
        }

        private IDigitalInput _waferPusherUp;
        private IDigitalInput _waferPusherDown;
        private IDigitalOutput _moveWaferPusherDown;

        private IDigitalInput _waferPusher08InchUp;
        private IDigitalInput _waferPusher08InchDown;
        private IDigitalOutput _moveWaferPusher08InchDown;

        /// <summary>
        /// Decides whether the 8" IO is collected, assigned and driven, and whether MovePusherDown
        /// accepts or requires a wafer size.
        /// </summary>
        private bool _hasMultiplePushers;

        /// <summary>
        /// has08InchPusher sets HasMultiplePushers, which must be correct before
        /// AssignNamesAndInitializeEventHandlers runs, because that method only touches the 8" IO
        /// when the flag is true.
        /// </summary>
        public WaferPusher(bool has08InchPusher)
        {
            HasMultiplePushers = has08InchPusher;
        }

        /// <summary>
        /// Backed by Settings.Default, so every WaferPusher instance shares one value. The setter
        /// persists the value with Save right away and raises a change notice only when the value
        /// actually differs.
        /// </summary>
        public bool ByPassPusherDown
        {
            get 
            {
                return WELRORA.WaferCleanerAndPusher.Properties.Settings.Default.ByPassPusherDown;
            }

            internal set
            {
                if (WaferCleanerAndPusher.Properties.Settings.Default.ByPassPusherDown != value)
                {
                    WaferCleanerAndPusher.Properties.Settings.Default.ByPassPusherDown = value;
                    WaferCleanerAndPusher.Properties.Settings.Default.Save();
                    OnPropertyChanged("ByPassPusherDown");
                }
            }
        }
        /// <summary>
        /// Same shared, immediately saved storage as ByPassPusherDown.
        /// </summary>
        public bool ByPassPusherUp
        {            
            get 
            {
                return WELRORA.WaferCleanerAndPusher.Properties.Settings.Default.ByPassPusherUp;
            }

            internal set
            {
                if (WaferCleanerAndPusher.Properties.Settings.Default.ByPassPusherUp != value)
                {
                    WaferCleanerAndPusher.Properties.Settings.Default.ByPassPusherUp = value;
                    WaferCleanerAndPusher.Properties.Settings.Default.Save();
                    OnPropertyChanged("ByPassPusherUp");
                }
            }
        }
 
        public bool HasMultiplePushers
        {
            get { return _hasMultiplePushers; }

            set
            {
                if (_hasMultiplePushers != value)
                {
                    _hasMultiplePushers = value;
                    OnPropertyChanged("HasMultiplePushers");
                }
            }
        }

        /// <summary>
        /// Reports only the 12" pusher's up sensor; the 8" pusher's state is not considered.
        /// </summary>
        public virtual bool PushersUp
        {
            get { return Pusher12Inch.PusherUp; }
        }
        /// <summary>
        /// Lifts the 12" pusher only. The 8" pusher is lifted by MovePusherDown when a size other
        /// than 8 is pushed.
        /// </summary>
        public void MovePushersUp()
        {
            MovePusher12InchDown(false);
        }

        /// <summary>
        /// Chooses which pushers go down by wafer size. With multiple pushers: size 8 lowers the 8"
        /// and then the 12" pusher; size 0 throws WaferSizeNotSpecified; any other size, such as
        /// 12, lifts the 8" pusher and lowers the 12" one. With a single pusher: size 8 throws
        /// AttemptToControl08InchPusherOnSinglePusherSystem, and any other size, including 0,
        /// lowers the 12" pusher.
        /// </summary>
        public void MovePusherDown(int waferSize)
        {
            switch (waferSize)
            {        
                case 0:
                    // A size of 0 is rejected only when there is an 8" pusher to choose between; a
                    // single-pusher system simply falls through to lowering the 12" pusher.
                    if (HasMultiplePushers)
                    {
                        throw new WaferPusherException("The wafersize has not been specified. To prevent damage we cannot push the wafer. Ask the wafer loader supplier to pass the wafer size", ApplicationErrorsWaferPusher.WaferSizeNotSpecified) { ShowInMessageBox = true };
                    }
                    break;

                case 8:
                    if (!HasMultiplePushers)
                    {
                        throw new WaferPusherException("Attempt to control a 8\" wafer pusher on a single pusher configuration", ApplicationErrorsWaferPusher.AttemptToControl08InchPusherOnSinglePusherSystem);
                    }
                    else
                    {
                        MovePusher08InchDown(true);
                        MovePusher12InchDown(true);
                    }
                    return; // DONT BREAK, we want to avoid doing doing stuff after the switch

                default:
                    break;
            }

            // For sizes other than 8, the 8" pusher is raised before the 12" one goes down, so
            // only the 12" pusher presses the wafer.
            if( HasMultiplePushers)
            MovePusher08InchDown(false);
            MovePusher12InchDown(true);
        }

        /// <summary>
        /// true lowers and false raises the 12" pusher. The steps run in this order: log the
        /// command, check both sensors, make sure the output exists, write the output, then block
        /// in WaitArrival until arrival or maxWaitTime. Any exception from the check or the null
        /// test leaves the output unchanged.
        /// </summary>
        internal void MovePusher12InchDown(bool down)
        {
            LogSend(
               string.Format("{0}(down: {1})",
               Utils45.GetNameOfCallingFunction(),
                down));
            Pusher12Inch.CheckBothSensors();
            // A null output means IO assignment found no matching rule. The null test turns this
            // into a pusher error with IONotConfiguredCorrectly instead of a null reference.
            if (MoveWaferPusherDown == null)
            {
                throw new WaferPusherException("Wafer pusher has been configured but its IO has not been assigned properly (do you need to configure an IO extension?)",
                    ApplicationErrorsWaferPusher.IONotConfiguredCorrectly);
            }
            MoveWaferPusherDown.Write(down);
            Pusher12Inch.WaitArrival(down, maxWaitTime);
        }
        /// <summary>
        /// Same sequence as MovePusher12InchDown, applied to the 8" pusher's sensors, its output
        /// and its SinglePusher.
        /// </summary>
        internal void MovePusher08InchDown(bool down)
        {
            LogSend(
                 string.Format("{0}(down: {1})",
                 Utils45.GetNameOfCallingFunction(),
                  down));
            Pusher08Inch.CheckBothSensors();
            if (MoveWaferPusher08InchDown == null)
            {
                throw new WaferPusherException("Wafer pusher 8\" has been configured but its IO has not been assigned properly (do you need to configure an IO extension?)",
                    ApplicationErrorsWaferPusher.IONotConfiguredCorrectly);
            }
            MoveWaferPusher08InchDown.Write(down);
            Pusher08Inch.WaitArrival(down, maxWaitTime);
        }

        /// <summary>
        /// Returns two inputs for a single pusher and four with an 8" pusher, always the 12" pair
        /// first. An entry is null if its property was never assigned.
        /// </summary>
        public List<IDigitalInput> GetAllDigitalInputs()
        {
            List<IDigitalInput> inputs =
                new List<IDigitalInput>(){
                WaferPusherUp,
                WaferPusherDown};

            if (HasMultiplePushers)
            {
                inputs.AddRange(new List<IDigitalInput>(){
                WaferPusher08InchUp,
                WaferPusher08InchDown
                });
            }

            return inputs;
        }

        /// <summary>
        /// Returns the 12" output alone, or that output followed by the 8" output when
        /// HasMultiplePushers is true.
        /// </summary>
        public List<IDigitalOutput> GetAllDigitalOutputs()
        {
            List<IDigitalOutput> inputs =
                new List<IDigitalOutput>(){
                MoveWaferPusherDown};

            if (HasMultiplePushers)
            {
                inputs.AddRange(new List<IDigitalOutput>(){
                MoveWaferPusher08InchDown});
            }

            return inputs;
        }

        /// <summary>
        /// Looks up each IO by the name built from this runtime type and the property name,
        /// matching the connection rules against the supplied inputs or outputs. It then labels the
        /// signals and wires the handlers by calling the bool overload with true.
        /// </summary>
        public void AssignNamesAndInitializeEventHandlers(IEnumerable<IOConnectionRule> ioConnectionRules, IEnumerable<IDigitalInput> digitalInputs, IEnumerable<IDigitalOutput> digitalOutputs)
        {
            WaferPusherUp =
                IOConnectionRule.Find(
                IOConnectionRule.GetFullyQualifiedFunctionName(this.GetType(), "WaferPusherUp"),
                ioConnectionRules, digitalInputs);
            WaferPusherDown =
                IOConnectionRule.Find(
                IOConnectionRule.GetFullyQualifiedFunctionName(this.GetType(), "WaferPusherDown"),
                ioConnectionRules, digitalInputs);
            MoveWaferPusherDown =
                IOConnectionRule.Find(
                IOConnectionRule.GetFullyQualifiedFunctionName(this.GetType(), "MoveWaferPusherDown"),
                ioConnectionRules, digitalOutputs);

            if (this.HasMultiplePushers)
            {
                WaferPusher08InchUp =
                IOConnectionRule.Find(
                IOConnectionRule.GetFullyQualifiedFunctionName(this.GetType(), "WaferPusher08InchUp"),
                ioConnectionRules, digitalInputs);
                WaferPusher08InchDown =
                    IOConnectionRule.Find(
                    IOConnectionRule.GetFullyQualifiedFunctionName(this.GetType(), "WaferPusher08InchDown"),
                    ioConnectionRules, digitalInputs);
                MoveWaferPusher08InchDown =
                    IOConnectionRule.Find(
                    IOConnectionRule.GetFullyQualifiedFunctionName(this.GetType(), "MoveWaferPusher08InchDown"),
                    ioConnectionRules, digitalOutputs);
            }

            AssignNamesAndInitializeEventHandlers(true);
        }

        /// <summary>
        /// true writes the qualified function name into each signal's description, and false clears
        /// it to an empty string; both then pass the same flag to InitializeEventHandlers. Every
        /// signal used here is dereferenced, so all of them must have been assigned first.
        /// </summary>
        public void AssignNamesAndInitializeEventHandlers(bool assign)
        {
            if (assign)
            {
                WaferPusherUp.DescriptionOfAssociatedFunction =
                    IOConnectionRule.GetFullyQualifiedFunctionName(this.GetType(), "WaferPusherUp");
                WaferPusherDown.DescriptionOfAssociatedFunction =
                    IOConnectionRule.GetFullyQualifiedFunctionName(this.GetType(), "WaferPusherDown");
                MoveWaferPusherDown.DescriptionOfAssociatedFunction =
                    IOConnectionRule.GetFullyQualifiedFunctionName(this.GetType(), "MoveWaferPusherDown");

                if (this.HasMultiplePushers)
                {
                    WaferPusher08InchUp.DescriptionOfAssociatedFunction =
                    IOConnectionRule.GetFullyQualifiedFunctionName(this.GetType(), "WaferPusher08InchUp");
                    WaferPusher08InchDown.DescriptionOfAssociatedFunction =
                        IOConnectionRule.GetFullyQualifiedFunctionName(this.GetType(), "WaferPusher08InchDown");
                    MoveWaferPusher08InchDown.DescriptionOfAssociatedFunction =
                        IOConnectionRule.GetFullyQualifiedFunctionName(this.GetType(), "MoveWaferPusher08InchDown");
                }
            }
            else
            {
                WaferPusherUp.DescriptionOfAssociatedFunction = string.Empty;
                WaferPusherDown.DescriptionOfAssociatedFunction = string.Empty;
                MoveWaferPusherDown.DescriptionOfAssociatedFunction = string.Empty;

                if (this.HasMultiplePushers)
                {
                    WaferPusher08InchUp.DescriptionOfAssociatedFunction = string.Empty;
                    WaferPusher08InchDown.DescriptionOfAssociatedFunction = string.Empty;
                    MoveWaferPusher08InchDown.DescriptionOfAssociatedFunction = string.Empty;
                }
            }
            InitializeEventHandlers(assign);
        }

        /// <summary>
        /// Always unsubscribes before subscribing, so repeated calls never attach a handler twice,
        /// and false leaves the signals detached.
        /// </summary>
        private void InitializeEventHandlers(bool assign)
        {
            WaferPusherUp.DigitalInputChanged -= WaferPusherUp_DigitalInputChanged;
            WaferPusherDown.DigitalInputChanged -= WaferPusherDown_DigitalInputChanged;
            if (this.HasMultiplePushers)
            {
                WaferPusher08InchUp.DigitalInputChanged -= WaferPusher08InchUp_DigitalInputChanged;
                WaferPusher08InchDown.DigitalInputChanged -= WaferPusher08InchDown_DigitalInputChanged;
            }

            if (assign)
            {
                // Each subscription is followed by copying the input's current Value into the
                // SinglePusher. This way the state is correct before the first change event
                // arrives.
                WaferPusherUp.DigitalInputChanged += WaferPusherUp_DigitalInputChanged;
                Pusher12Inch.PusherUp = WaferPusherUp.Value;
                WaferPusherDown.DigitalInputChanged += WaferPusherDown_DigitalInputChanged;
                Pusher12Inch.PusherDown = WaferPusherDown.Value;

                if (this.HasMultiplePushers)
                {
                    WaferPusher08InchUp.DigitalInputChanged += WaferPusher08InchUp_DigitalInputChanged;
                    Pusher08Inch.PusherUp = WaferPusher08InchUp.Value;
                    WaferPusher08InchDown.DigitalInputChanged += WaferPusher08InchDown_DigitalInputChanged;
                    Pusher08Inch.PusherDown = WaferPusher08InchDown.Value;
                }
            }
        }

        /// <summary>
        /// Copies the 12" up sensor into Pusher12Inch.PusherUp, the value that PushersUp returns.
        /// </summary>
        void WaferPusherUp_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            LogReceive(
                string.Format("{0}(value: {1})",
                Utils45.GetNameOfCallingFunction(),
                e.Value));

            Pusher12Inch.PusherUp = e.Value;
        }
        /// <summary>
        /// Copies the 12" down sensor into Pusher12Inch.PusherDown.
        /// </summary>
        void WaferPusherDown_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            LogReceive(
                string.Format("{0}(value: {1})",
                Utils45.GetNameOfCallingFunction(),
                e.Value));

            Pusher12Inch.PusherDown = e.Value;
        }

        /// <summary>
        /// Copies the 8" up sensor into Pusher08Inch.PusherUp; this handler is subscribed only with
        /// multiple pushers.
        /// </summary>
        void WaferPusher08InchUp_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            LogReceive(
                string.Format("{0}(value: {1})",
                Utils45.GetNameOfCallingFunction(),
                e.Value));
            Pusher08Inch.PusherUp = e.Value;
        }
        /// <summary>
        /// Copies the 8" down sensor into Pusher08Inch.PusherDown; this handler is also subscribed
        /// only with multiple pushers.
        /// </summary>
        void WaferPusher08InchDown_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            LogReceive(
                string.Format("{0}(value: {1})",
                Utils45.GetNameOfCallingFunction(),
                e.Value));
            Pusher08Inch.PusherDown = e.Value;
        }

        /// <summary>
        /// Trace lines start with " &gt; " for commands sent to outputs and " &lt; " for sensor
        /// changes received, after a timestamp.
        /// </summary>
        static void LogSend(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " > WaferPusher." + msg);
        }
        static void LogReceive(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " < WaferPusher." + msg);
        }
    }

    /// <summary>
    /// Fixes the category to WaferPusher and stores the ApplicationErrorsWaferPusher value as
    /// ErrorNumber, so WaferSizeNotSpecified is reported as 35.
    /// </summary>
    [Serializable]
    public class WaferPusherException : WELRORAApplicationException
    {        
        private const ErrorCategory errorCategory = ErrorCategory.WaferPusher;

        public WaferPusherException(string message, ApplicationErrorsWaferPusher error)
            : base(message)
        {            
            this.ErrorCategory = errorCategory;
            this.ErrorNumber = (int)error;
        }
    }
}
