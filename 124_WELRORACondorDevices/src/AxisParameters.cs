namespace WELRORA.CondorDevices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml.Serialization;
    using System.Windows.Controls;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Globalization;

    /// <summary>
    /// Axis parameters. As a part of a simple plugin system the table provider loads all XML files in a given directory and instantiates them. 
    /// As soon as the derived type is known the list is reloaded, this time with the specific derived type.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(AxisParametersLinear))]
    [XmlInclude(typeof(AxisParametersRotational))]
    public abstract class AxisParameters : INotifyPropertyChanged
    {
        #region Constants
        /// <summary>
        /// For the low level linear/rotational axis communication it was decided to send a value encoding the speed up/down or zero speed etc.
        /// This is not very convenient, but the alternative would have been to send the speed in steps per seconds and let the low level control
        /// the state of motion. It was decided that Condor applications should be able to query the state of motion for a certain axis without having
        /// to wait for an asynchronous message from the low level software. The axis movement is to a large degree script and is decided at highest level
        /// of software.
        /// </summary>
        public const int NoMoveValue = 127;

        /// <summary>
        /// cons mn pos value
        /// </summary>
        public const int MaxNegSpeedValue = 7;

        /// <summary>
        /// cons mx pos value
        /// </summary>
        public const int MaxPosSpeedValue = 247;

        /// <summary>
        /// High speed value. This value is not really good for moving - away from home sensor is an exception.
        /// </summary>
        public const int HighSpeedValue = 120;

        /// <summary>
        /// Max speed offset
        /// </summary>
        public const int MaxSpeedOffset = 128;

        /// <summary>
        /// Timer frequency.
        /// </summary>
        protected const int timerfreq = 1250000;

        /// <summary>
        /// MAX_SPD = Maximum W (=1250000/MAX_SPD)
        /// </summary>
        public const int AXIS_MAX_SPD = 10000;
        #endregion
        #region Attributes
        /// <summary>
        /// Associated controller board object. Only set when controller board dual stage object is used.
        /// </summary>
        protected CondorControllerBoardDualStage controllerBoardDualStage;

        /// <summary>
        /// This is the backing store for the custom ProgressChanged accessors. It is null while
        /// there are no subscribers.
        /// </summary>
        private ProgressChangedEventHandler progressChangedHandler;
        #endregion
        #region Fields
        /// <summary>
        /// This member is true when the axis is ramping.
        /// </summary>
        [XmlIgnore]
        public bool Ramping = false;

        /// <summary>
        /// True if the axis should not be moved
        /// </summary>
        [XmlIgnore]
        public bool Disabled;

        /// <summary>
        /// The max force (must not be larger than the max forces given in the respective axis control class)
        /// </summary>
        public double maxForce;

        /// <summary>
        /// Axis No
        /// </summary>
        public int AxisNr;
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        protected AxisParameters()
            : base()
        {
        }
        #endregion
        #region Properties
        /// <summary>
        /// Name of axis
        /// </summary>
        public string Name
        {
            // Name is persisted to XML and appears in every trace line and in ToString. A null
            // Name prints as empty.
            get;
            set;
        }

        /// <summary>
        /// Acceleration factor using condor motion control.
        /// </summary>
        public int AccelerationFactorJoystickControlledMoves
        {
            // This has a public getter and setter so that XmlSerializer stores and restores it
            // with the settings file.
            get;
            set;
        }

        /// <summary>
        /// Speed decrement factor using condor motion control.
        /// </summary>
        public int SpeedDecrementFactorJoystickControlledMoves
        {
            get;
            set;
        }

        /// <summary>
        /// Manual control. Get if the position in steps has changed since last read (otherwise device by joystick)
        /// </summary>
        [XmlIgnore]
        public bool Active
        {
            // Within this class, Active is set only by the PositionInSteps setter. It is marked
            // XmlIgnore, so it is never persisted.
            get;
            set;
        }

        /// <summary>
        /// Get the home sensor value from the low level = true when the motor is at its mechanical home (STEP_OPTO)
        /// </summary>
        [XmlIgnore]
        public bool SensorHome
        {
            [DebuggerStepThrough]
            get
            {
                return this.sensorHome;
            }

            set
            {
                // Events and traces fire only when the value actually changes, so repeated polls
                // with the same sensor state raise nothing.
                if (this.sensorHome != value)
                {
                    this.sensorHome = value;
                    this.OnPropertyChanged("SensorHome");
                    // The sensor state traces are written on every change. The STEP_STAT error
                    // traces below are written only when the switch is at verbose level.
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "  Axis {0}: homeSensor = {1} (STEP_OPTO)", Name, this.SensorHome));
                }
            }
        }

        /// <summary>
        /// Read the end sensor value from the low level. (True when the motor is at its mechanical end position - STEP_OPTO)
        /// </summary>
        [XmlIgnore]
        public bool SensorEnd
        {
            [DebuggerStepThrough]
            get
            {
                return this.sensorEnd;
            }

            set
            {
                if (this.sensorEnd != value)
                {
                    this.sensorEnd = value;
                    this.OnPropertyChanged("SensorEnd");
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "  Axis {0}: endSensor = {1} (STEP_OPTO)", Name, this.SensorEnd));
                }
            }
        }

        /// <summary>
        /// Sensor home error (STEP_STAT)
        /// </summary>
        [XmlIgnore]
        public bool SensorHomeError
        {
            [DebuggerStepThrough]
            get 
            {
                return this._sensorHomeError;
            }

            set
            {
                if (this._sensorHomeError != value)
                {
                    this._sensorHomeError = value;
                    this.OnPropertyChanged("SensorHomeError");
                    // The trace depends on the logAxisParameters switch, but the PropertyChanged
                    // event is raised regardless.
                    if (ts.TraceVerbose)
                    {
                        Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "  Axis {0}: homeSensor = {1} (STEP_STAT)", Name, this.SensorHomeError));
                    }
                }
            }
        }
        
        /// <summary>
        /// Sensor end error (STEP_STAT)
        /// </summary>
        [XmlIgnore]
        public bool SensorEndError
        {
            [DebuggerStepThrough]
            get 
            {
                return this._sensorEndError;
            }

            set
            {
                if (this._sensorEndError != value)
                {
                    this._sensorEndError = value;
                    this.OnPropertyChanged("SensorEndError");
                    if (ts.TraceVerbose)
                    {
                        Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "  Axis {0}: endSensor = {1} (STEP_STAT)", Name, this.SensorEndError));
                    }
                }
            }
        }

        /// <summary>
        /// Tacho pulse error (STEP_STAT)
        /// </summary>
        [XmlIgnore]
        public bool TPError
        {
            [DebuggerStepThrough]
            get
            {
                return this._tpError;
            }

            set
            {
                if (this._tpError != value)
                {
                    this._tpError = value;
                    this.OnPropertyChanged("TPError");
                    if (ts.TraceVerbose)
                    {
                        Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "  Axis {0}: TPError = {1}", Name, this.TPError));
                    }
                }
            }
        }

        /// <summary>
        /// Get the axis position in steps (sent from the low level device).
        /// </summary>
        [XmlIgnore]
        public int PositionInSteps
        {
            get
            {
                return this.positionInSteps;
            }

            set
            {
                // Active tracks only the most recent write. A new value sets it to true, and
                // writing the same value again sets it back to false.
                if (positionInSteps != value)
                {
                    this.Active = true;
                    this.positionInSteps = value;
                }
                else
                {
                    this.Active = false;
                }
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Get User control
        /// </summary>
        /// <returns>Usercontrol instance</returns>
        public abstract UserControl GetUserControl();

        /// <summary>
        /// Axis type - the derived classes specify these individually, this is determined by the subdevice assigned
        /// to the respective axis. Set when this axis is homed.
        /// </summary>
        [XmlIgnore]
        public abstract EnAxisType AxisType
        {
            get;
        }

        /// <summary>
        /// Work area minimum in steps
        /// </summary>
        [XmlIgnore()]
        public abstract uint WorkAreaMinInSteps { get; }

        /// <summary>
        /// Work area maximum in steps
        /// </summary>
        [XmlIgnore()]
        public abstract uint WorkAreaMaxInSteps { get; }

        /// <summary>
        /// Get speed parameters (manual control mode)
        /// </summary>
        /// <param name="stepsPerSec">Moving speed in steps per second</param>
        /// <param name="timerDividerValueMinusOne">Timer divider value to send to controller board device</param>
        public abstract void GetSpeedParametersManualControl(out int stepsPerSec, out int timerDividerValueMinusOne);

        /// <summary>
        /// Update position in steps
        /// </summary>
        /// <param name="posInSteps">Position in steps</param>
        /// <remarks>
        /// The derived classes overrides the method to handle the fact that some axis has different arrangements
        /// of the incremental encoder reading
        /// </remarks>
        public abstract void UpdatePositionInSteps(int posInSteps);

        /// <summary>
        /// Get speed parameters (Homing)
        /// </summary>
        /// <param name="stepsPerSec">Steps per second</param>
        /// <param name="timerDividerMinusOne">Timer divider minus one</param>
        public abstract void GetSpeedParametersHoming(out int stepsPerSec, out int timerDividerMinusOne);

        /// <summary>
        /// Get parameters home offset
        /// </summary>
        /// <param name="stepsPerSec">Steps per second</param>
        /// <param name="timerDividerMinusOne">Timer divider minux one</param>
        /// <param name="posInSteps">Position in steps</param>
        public abstract void GetParametersHomeOffset(out int stepsPerSec, out int timerDividerMinusOne, out int posInSteps);

        /// <summary>
        /// Get is ramping required
        /// </summary>
        /// <param name="stepsPerSec">Required speed</param>
        /// <returns>Required by definition of the axes tane</returns>
        /// <remarks>When leaving the home sensor extremely low step counts
        /// are wanted. In theory ramping is not likely to have immediate effect
        /// anyway, so why not let the derived classes override the recommendations
        /// from the base class. The controller board device eventually makes up
        /// the final decision.</remarks>
        public abstract bool IsRampingRequired(int stepsPerSec);

        /// <summary>
        /// Get speed value as a string
        /// </summary>
        /// <param name="speedValue">Encoded speed value</param>
        /// <returns>Human oriented speed readout</returns>
        public abstract string SpeedValueToVelocityString(byte speedValue);

        /// <summary>
        /// Get timeout - maximum wait time for an axis to complete its homing
        /// </summary>
        /// <returns>Timeout = TimeSpan.MaxValue, if the axis will never time out</returns>
        public abstract TimeSpan GetTimeoutHoming();

        /// <summary>
        /// Reports progress of an axis independent, individual calibration.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged
        {
            add 
            { 
                // This is a lock-free add. Delegate.Combine builds a new delegate, and
                // CompareExchange stores it only if the field still holds the value read. If
                // another thread changed the field in between, the loop retries with the newer
                // value, so no subscription is lost.
                ProgressChangedEventHandler progressChangedEventHandler = this.progressChangedHandler;
                ProgressChangedEventHandler previousHandler;
                do
                {
                    previousHandler = progressChangedEventHandler;
                    ProgressChangedEventHandler newHandler = (ProgressChangedEventHandler)Delegate.Combine(previousHandler, value);
                    progressChangedEventHandler = System.Threading.Interlocked.CompareExchange(
                        ref this.progressChangedHandler, newHandler, previousHandler);
                }
                while (progressChangedEventHandler != previousHandler);
            }

            // This mirrors add. Delegate.Remove takes out the last matching instance of value, and
            // removing a handler that is not present leaves the list unchanged.
            remove
            { 
                ProgressChangedEventHandler progressChangedEventHandler = this.progressChangedHandler;
                ProgressChangedEventHandler previousHandler;
                do
                {
                    previousHandler = progressChangedEventHandler;
                    ProgressChangedEventHandler newHandler = (ProgressChangedEventHandler)Delegate.Remove(previousHandler, value);
                    progressChangedEventHandler = System.Threading.Interlocked.CompareExchange(
                        ref this.progressChangedHandler, newHandler, previousHandler);
                }
                while (progressChangedEventHandler != previousHandler);
            }
        }

        /// <summary>
        /// Homes single (indepentent) axis
        /// </summary>
        public void Home()
        {
            // If AssociateDualStage has not been called, homing does nothing and raises no
            // progress.
            if (this.controllerBoardDualStage != null)
            {
                // The forwarder is attached before HomeSingleAxis and removed after it, so
                // progress reaches this axis's ProgressChanged subscribers only while the homing
                // call is running.
                this.controllerBoardDualStage.ProgressChanged += this.controllerBoardDualStage_ProgressChanged;
                this.controllerBoardDualStage.HomeSingleAxis(this);
                this.controllerBoardDualStage.ProgressChanged -= this.controllerBoardDualStage_ProgressChanged;
            }
        }

        /// <summary>
        /// This forwards the board's event args unchanged, but with this axis as the sender.
        /// </summary>
        private void controllerBoardDualStage_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.ReportProgressChange(e);
        }
        #endregion

#pragma warning disable 169

        #region Member Variables

        /// <summary>
        /// Gets last spped value sent
        /// </summary>
        [XmlIgnore]
        public int LastSpeedValueSent = NoMoveValue;

        /// <summary>
        /// Keep track of the time of the last position change
        /// </summary>
        protected DateTime lastPosChange = DateTime.MinValue;
        #endregion

#pragma warning restore 169

        #region Private attributes
        /// <summary>
        /// True when home sensor (STEP_OPTO)
        /// </summary>
        private bool sensorHome;

        /// <summary>
        /// True when end sensor (STEP_OPTO)
        /// </summary>
        private bool sensorEnd;

        /// <summary>
        /// True when sensor home error (STEP_STAT)
        /// </summary>
        private bool _sensorHomeError;

        /// <summary>
        /// True when sensor end error (STEP_STAT)
        /// </summary>
        private bool _sensorEndError;

        /// <summary>
        /// True when Tacho pulse error (STEP_STAT)
        /// </summary>
        private bool _tpError;

        /// <summary>
        /// The position of the axis in steps
        /// </summary>
        private int positionInSteps;

        /// <summary>
        /// internal trace switch
        /// </summary>
        protected static TraceSwitch ts = new TraceSwitch("logAxisParameters", string.Empty);

        /// <summary>
        /// This is the backing store for the custom PropertyChanged accessors. It is null while
        /// there are no subscribers.
        /// </summary>
        private PropertyChangedEventHandler propertyChangedHandler;
        #endregion

        #region Protected Methods

        /// <summary>
        /// Raise property changed event
        /// </summary>
        /// <param name="name">Property name</param>
        protected virtual void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler propertyChangedEventHandler = this.propertyChangedHandler;
            if (propertyChangedEventHandler != null)
            {
                propertyChangedEventHandler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// to string overload
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Name = '" + Name + "'");
            // maxForce is formatted with the invariant culture, so the decimal separator does not
            // depend on the machine's locale.
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "maxForce              = {0} [N]", this.maxForce));
            sb.AppendLine("AccelerationFactorJoystickControlledMoves = " + this.AccelerationFactorJoystickControlledMoves);
            sb.AppendLine("SpeedDecrementFactorJoystickControlledMoves = " + this.SpeedDecrementFactorJoystickControlledMoves);
            return sb.ToString();
        }

        /// <summary>
        /// Get speed parameters
        /// </summary>
        /// <param name="stepsPerSec">Steps per second</param>
        /// <param name="actualStepsPerSec">Actual steps per second</param>
        /// <param name="timerDividerValueMinusOne">Timer divieder value minus one</param>
        protected void GetSpeedParameters(int stepsPerSec, out double actualStepsPerSec, out int timerDividerValueMinusOne)
        {
            // stepsPerSec must not be zero, or the integer division throws DivideByZeroException.
            // Above AXIS_MAX_SPD the quotient is 0, so skipCounterValue is held at 1 and the speed
            // then comes from the timer divider alone. Example: 300 steps/s gives 10000 / 300 =
            // 33.
            int skipCounterValue = Math.Max(1, AXIS_MAX_SPD / stepsPerSec);

            // the counter is based on the system clock for timing accuracy
            // the original code used to take the timer counters to the power of two. This 
            // restricts the speed to the factors available - so this is a bug.
            // New formula:
            int timerDividerValue = timerfreq / (skipCounterValue * stepsPerSec);

            // the minimum speed for the timer control software is just over 10 steps per second
            // min for the timer divider value is 125 or 0x7D
            // speeds below 10 steps per second will be drift over the direction of the home sensor				
            // added limit to protect aginst this bug
            timerDividerValue = Math.Max(125, timerDividerValue);

            // minus one = adjustment for firmware
            timerDividerValueMinusOne = timerDividerValue - 1;
            // This is the speed the board will really run, after truncation and the lower limit.
            // Example: 300 requested gives 1250000 / (126 * 33) ≈ 300.62. 1000 requested gives
            // skip 10, divider 125 and exactly 1000.00.
            actualStepsPerSec = timerfreq / (double)(timerDividerValue * skipCounterValue);

            // The three lines are written only at verbose level. The out values are computed the
            // same way whatever the switch setting.
            if (ts.TraceVerbose)
            {
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Requested speed  = {0,5} [steps/s]", stepsPerSec));
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "skipCounterValue = {0,5}, timerDividerValue = {1,7}", skipCounterValue, timerDividerValue));
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Actual Speed     = {0,8:F2} [steps/s]", actualStepsPerSec));
            }
        }
        /// <summary>
        /// Geta acceleration-speed-decrement parameters
        /// </summary>
        /// <param name="accelerationFactorJoystickControlledMoves">Accelration factor in joystick controlled move mode</param>
        /// <returns>Decrement</returns>
        public static int SpeedDecrementFactorJoystickControlledMovesFromAccelerationFactor(int accelerationFactorJoystickControlledMoves)
        {
            // A factor of 0 returns 0 straight away, before it can be used as a divisor.
            if (accelerationFactorJoystickControlledMoves == 0)
            {
                return 0;
            }

            // The zero check above is what keeps this division from dividing by zero. Example:
            // factor 5 gives 10000 / 500 = 20, and 20 - 3 = 17. Factor 20 gives 5, and 5 - 3 = 2.
            // Factor 30 gives 3, which is not above 3, so the result is 0. A negative factor or a
            // factor above 100 also ends at 0.
            int decrement = AXIS_MAX_SPD / (accelerationFactorJoystickControlledMoves * 100);
            if (decrement > 3)
            {
                decrement -= 3;
            }
            else
            {
                decrement = 0;
            }

            return decrement;
        }

        /// <summary>
        /// Converts the given normalized speed to a speed value (7..247)
        /// 
        /// '127' is in the middle for a uint8 (0..255) = 255/2=127.5-->127
        /// 
        /// 127 = no move
        /// 
        ///  7..127: Negative direction
        /// 
        ///  0..7; forbidden
        /// 
        /// 127..247: Positive direction
        /// </summary>
        /// <param name="speed">normalized speed: 127=0=No moving at all, negative count down, positive speed</param>
        /// <returns>Byte representation</returns>
        public byte NormalizedSpeedToSpeedValue(double speed)
        {
            // Math.Round uses banker's rounding, so a product of exactly 0.5 rounds to 0. Example:
            // speed 0.5 gives 127 + 64 = 191. Speed 1.0 gives 255 and speed -1.0 gives -1, and the
            // two checks below clamp these.
            int speedValue = NoMoveValue + (int)Math.Round(MaxSpeedOffset * speed);

            // checks for entries below MaxNegSpeedValue 7
            if (speedValue < MaxNegSpeedValue)
            {
                speedValue = MaxNegSpeedValue;
            }

            // checks for entries above MAX_POS_SPEED_VALUE  247
            if (speedValue > MaxPosSpeedValue)
            {
                speedValue = MaxPosSpeedValue;
            }

            // The clamps keep the value within 7..247, so this cast can never wrap around.
            return (byte)speedValue;
        }

        /// <summary>
        /// Speed toc byte value (Normalized speed)
        /// </summary>
        /// <param name="speedValue">Encoded speed value</param>
        /// <returns>Normalized speed</returns>
        protected double SpeedValueToNormalizedSpeed(byte speedValue)
        {
            // This is not an exact inverse of NormalizedSpeedToSpeedValue, because rounding and
            // clamping lose information. Example: 247 gives 120 / 128 = 0.9375, 7 gives -0.9375,
            // and 127 gives 0.
            return (speedValue - NoMoveValue) / (double)MaxSpeedOffset;
        }

        /// <summary>
        /// Associate dual stage controller board device with this axis instance.
        /// </summary>
        /// <param name="subdeviceDualStage">Controller object</param>
        internal void AssociateDualStage(CondorControllerBoardDualStage subdeviceDualStage)
        {
            // Home depends on this association. Without it, controllerBoardDualStage stays null.
            this.controllerBoardDualStage = subdeviceDualStage;
        }

        /// <summary>
        /// Far away from Hom sensor
        /// </summary>
        public virtual void MoveAwayFromHomeSensor()
        {
            // to be overridden by subclass if implemented
        }
        #endregion

        #region Reporting progress
        /// <summary>
        /// Report progress (integral attribute version)
        /// </summary>
        /// <param name="e">Percentage progress event args</param>
        private void ReportProgressChange(ProgressChangedEventArgs e)
        {
            // The field is read twice here, once for the check and once for the call, unlike
            // OnPropertyChanged, which copies it to a local first.
            if (this.progressChangedHandler != null)
            {
                this.progressChangedHandler(this, e);
            }
        }
        /// <summary>
        /// Report progress change
        /// </summary>
        /// <param name="percentage">Percentage</param>
        /// <param name="text">Textual description</param>
        private void ReportProgressChange(int percentage, string text)
        {
            if (this.progressChangedHandler != null)
            {
                this.progressChangedHandler(this, new ProgressChangedEventArgs(percentage, text));
            }
        }
        #endregion
        #region Implementation of INotifyPropertyChanged
        /// <summary>
        /// Property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // This uses the same compare-and-swap loop as ProgressChanged, so PropertyChanged can
            // be subscribed from several threads without a lock.
            add 
            {
                PropertyChangedEventHandler propertyChangedEventHandler = this.propertyChangedHandler;
                PropertyChangedEventHandler previousHandler;
                
                do
                {
                    previousHandler = propertyChangedEventHandler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)System.Delegate.Combine(previousHandler, value);
                    
                    propertyChangedEventHandler = System.Threading.Interlocked.CompareExchange(
                        ref this.propertyChangedHandler, newHandler, previousHandler);
                }

                while (propertyChangedEventHandler != previousHandler);
            }

            // This uses the same retry loop as add. It repeats until no other thread has replaced
            // the handler list between the read and the exchange.
            remove
            {
                PropertyChangedEventHandler propertyChangedEventHandler = this.propertyChangedHandler;
                PropertyChangedEventHandler previousHandler;
                do
                {
                    previousHandler = propertyChangedEventHandler;
                    
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)System.Delegate.Remove(previousHandler, value);
                    
                    propertyChangedEventHandler = System.Threading.Interlocked.CompareExchange(
                        ref this.propertyChangedHandler, newHandler, previousHandler);
                }

                while (propertyChangedEventHandler != previousHandler);
            }
        }
        #endregion
    }
}
