/*
 * Holds a linear axis's settings as plain numbers and converts them to and from motor steps, step
 * rates and display strings. The display strings multiply by 1e6 to show µm and by 1e3 to show
 * mm/s, so the stored values are treated as meters and meters per second. Reported step counts
 * come in through UpdatePositionInSteps, which turns them into a position, and the position setter
 * then derives a velocity from the time since the last change. Move and homing requests are capped
 * at LinearVelocityMax and turned into a step rate and a timer divider by the base class. The
 * results are sent to controllerBoardDualStage when it is set.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using WELRORA.Lib;

namespace WELRORA.CondorDevices
{
    /// <summary>
    /// Implements the linear side of AxisParameters. Rotary-specific behaviour is left to other
    /// subclasses, and the base class dispatches on AxisType.
    /// </summary>
    public sealed class AxisParametersLinear : AxisParameters, IAxisLinear
    {
        #region Private Fields

        /// <summary>
        /// Backing field so that a change to the maximum speed can refresh the formatted MaxSpeed
        /// text.
        /// </summary>
        private double _linearVelocityMax;
        /// <summary>
        /// Last position in meters, set only through PositionLinear.
        /// </summary>
        private double _positionLinear;
        /// <summary>
        /// Velocity estimated from the last two distinct position updates.
        /// </summary>
        private double linearVelocity;

        #endregion

        #region Public Properties Overrides

        [XmlIgnore]
        public override EnAxisType AxisType { get { return EnAxisType.Linear; } }

        #endregion

        #region Public Properties

        /// <summary>
        /// The read-only string properties format with the invariant culture, so the decimal point
        /// is the same under every locale. They are excluded from XML so that only the raw numeric
        /// values are persisted.
        /// </summary>
        [XmlIgnore]
        public string HomeOffsetPosition
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} [µm]", 1e6 * LinearHomeOffsetPosition);
            }
        }
        [XmlIgnore]
        public string WorkAreaMax
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} [µm]", 1e6 * LinearWorkAreaMax);
            }
        }
        [XmlIgnore]
        public string WorkAreaMin
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} [µm]", 1e6 * LinearWorkAreaMin);
            }
        }
        [XmlIgnore]
        public string DistancePerStep
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:F7} [µm]", 1e6 * LinearDistancePerStep);
            }
        }
        [XmlIgnore]
        public string MaxSpeed
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:F2} [mm/s]", 1e3 * LinearVelocityMax);
            }
        }
        [XmlIgnore]
        public string MaxSpeedWithoutRamp
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:F2} [mm/s]", 1e3 * LinearVelocityMaxWithoutRamp);
            }
        }
        [XmlIgnore]
        public string MaxSpeedWhenManuallyControlled
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:F2} [mm/s]", 1e3 * LinearVelocityMaxWhenManuallyControlled);
            }
        }

        #endregion

        #region LinearDistancePerStep

        public double LinearDistancePerStep { get; set; }

        #endregion

        #region LinearVelocityMax

        public double LinearVelocityMax
        {
            get { return _linearVelocityMax; }
            set
            {
                // Raises the change notification only on a real change. It uses the name
                // "MaxSpeed", the formatted property a view binds to, rather than this property's
                // own name.
                if (_linearVelocityMax != value)
                {
                    _linearVelocityMax = value;
                    OnPropertyChanged("MaxSpeed");
                }
            }
        }

        #endregion

        #region LinearVelocityMaxWithoutRamp

        /// <summary>
        /// The setters from here down raise no change notification, so bound display strings do not
        /// refresh when these values are edited.
        /// </summary>
        public double LinearVelocityMaxWithoutRamp { get; set; }

        #endregion

        #region LinearVelocityMaxWhenManuallyControlled

        public double LinearVelocityMaxWhenManuallyControlled { get; set; }

        #endregion

        #region LinearHomeOffsetPosition

        public double LinearHomeOffsetPosition { get; set; }

        #endregion

        #region LinearWorkAreaMax

        public double LinearWorkAreaMax { get; set; }

        #endregion

        #region LinearWorkAreaMin

        public double LinearWorkAreaMin { get; set; }

        #endregion

        #region [XmlIgnore]

        /// <summary>
        /// Not serialized; this is runtime state driven by UpdatePositionInSteps.
        /// </summary>
        [XmlIgnore]
        public double PositionLinear
        {
            get { return _positionLinear; }
            private set
            {
                // A repeated value does not count as movement: the else branch sets the velocity
                // to zero instead.
                if (_positionLinear != value)
                {
                    DateTime now = DateTime.Now;
                    TimeSpan ts = now - lastPosChange;
                    // Velocity is the change in meters divided by the seconds since the previous
                    // change. For example, moving from 0.0010 m to 0.0011 m 0.5 s after the last
                    // update gives 0.0002 m/s. LinearVelocity must be assigned before
                    // lastPosChange and _positionLinear are overwritten, because it reads their
                    // old values.
                    LinearVelocity = (value - _positionLinear) / ts.TotalSeconds;
                    lastPosChange = now;
                    _positionLinear = value;
                    OnPropertyChanged("PositionLinear");

                    // The trace shows the position in µm and the speed in its own formatted units.
                    if (AxisParameters.ts.TraceInfo) System.Diagnostics.Trace.WriteLine(UtilsManaged.Utils.Timestamp + string.Format(CultureInfo.InvariantCulture, " Axis {0}: Pos = {1,7:F1} [µm], speed = {2,7:F2}", Name, 1e6 * _positionLinear, SiUnits.speedToString(LinearVelocity)));
                }
                else LinearVelocity = 0;
            }
        }

        [XmlIgnore]
        public double LinearVelocity
        {
            get { return linearVelocity; }
            private set
            {
                if(linearVelocity != value)
                {
                    linearVelocity = value;
                    OnPropertyChanged("LinearVelocity");
                }
            }
        }

        #endregion

        #region Public Methods Overrides

        #region WorkAreaMaxInSteps

        /// <summary>
        /// Converts the configured work-area limit to steps, rounded to the nearest step.
        /// </summary>
        public override uint WorkAreaMaxInSteps
        {
            get { return (uint)ConvertPositionToSteps(LinearWorkAreaMax); }
        }

        #endregion

        #region WorkAreaMinInSteps

        public override uint WorkAreaMinInSteps
        {
            get { return (uint)ConvertPositionToSteps(LinearWorkAreaMin); }
        }

        #endregion

        #region GetSpeedParametersManualControl

        /// <summary>
        /// Manual jogging uses its own speed limit, which is then still capped by
        /// LinearVelocityMax.
        /// </summary>
        public override void GetSpeedParametersManualControl(out int stepsPerSec, out int timerDividerValueMinusOne)
        {
            GetSpeedParameters(LinearVelocityMaxWhenManuallyControlled, out stepsPerSec, out timerDividerValueMinusOne);
        }

        #region GetSpeedParameters

        /// <summary>
        /// The requested speed is clipped at LinearVelocityMax
        /// </summary>
        public void GetSpeedParameters(out int stepsPerSec, out int timerDividerMinusOne)
        {
            GetSpeedParameters(LinearVelocityMax, out stepsPerSec, out timerDividerMinusOne);
        }

        /// <summary>
        /// Turns a speed into a whole number of steps per second and lets the base class choose the
        /// timer divider. The base class also reports the step rate it can actually produce.
        /// </summary>
        private void GetSpeedParameters(double requestedSpeed, out int stepsPerSec, out int timerDividerValueMinusOne)
        {
            if (ts.TraceInfo)
            {
                System.Diagnostics.Trace.WriteLine(Name + ".GetSpeedParameters");
                System.Diagnostics.Trace.WriteLine("Requested speed  = " + SiUnits.speedToString(requestedSpeed));
            }

            // Caps the request. For example, 0.02 m/s with a maximum of 0.01 m/s becomes 0.01 m/s.
            // At 2.5e-6 m per step that gives 4000 steps/s, and the cast truncates any fraction.
            requestedSpeed = Math.Min(requestedSpeed, LinearVelocityMax);
            stepsPerSec = (int)(requestedSpeed / LinearDistancePerStep);

            double actualStepsPerSec;
            base.GetSpeedParameters(stepsPerSec, out actualStepsPerSec, out timerDividerValueMinusOne);

            // The achieved speed is rebuilt from the base class's actual step rate and is used
            // only for the trace output below.
            requestedSpeed = LinearDistancePerStep * actualStepsPerSec;
            if (ts.TraceInfo)
            {
                System.Diagnostics.Trace.WriteLine("Actual speed     = " + SiUnits.speedToString(requestedSpeed));
            }
        }

        #endregion GetSpeedParameters

        #endregion GetSpeedParametersManualControl

        #region IsRampingRequired

        /// <summary>
        /// Compares the step rate, converted back to m/s, against the threshold above which the
        /// controller must ramp. For example, 4000 steps/s at 2.5e-6 m is 0.01 m/s.
        /// </summary>
        public override bool IsRampingRequired(int stepsPerSec)
        {
            double speed = stepsPerSec * LinearDistancePerStep;
            if (speed > LinearVelocityMaxWithoutRamp)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region SpeedValueToVelocity

        /// <summary>
        /// Scales the base class's normalized speed for a byte setting to this axis's maximum
        /// speed.
        /// </summary>
        public override string SpeedValueToVelocityString(byte speedValue)
        {
            double normalized = SpeedValueToNormalizedSpeed(speedValue);
            return SiUnits.speedToString(normalized * LinearVelocityMax);
        }

        #endregion

        #region GetTimeoutHoming

        public override TimeSpan GetTimeoutHoming()
        {
            // Allows 10 s of slack plus the time to cross the whole work area at full speed. For
            // example, a 0.1 m range at 0.01 m/s gives 10 + 10 = 20 s.
            double timeoutInSec = 10.0 + (LinearWorkAreaMax - LinearWorkAreaMin) / LinearVelocityMax;
            return TimeSpan.FromSeconds(timeoutInSec);
        }

        #endregion

        #region ConvertStepsToPosition

        private double ConvertStepsToPosition(int posInSteps)
        {
            return LinearDistancePerStep * posInSteps;
        }

        #endregion

        #region ConvertPositionToSteps

        /// <summary>
        /// Clamps the position to the work area first, so callers cannot get a step target outside
        /// it.
        /// </summary>
        public int ConvertPositionToStepsClipped(double pos)
        {
            ClipPosition(ref pos);
            return ConvertPositionToSteps(pos);
        }

        private int ConvertPositionToSteps(double pos)
        {
            // Returns 0 when the step size is unset, instead of dividing by zero.
            if (LinearDistancePerStep == 0.0)
            {
                return 0;
            }

            // Rounds to the nearest step. For example, 1.25e-3 m at 2.5e-6 m per step gives 500.
            return (int)Math.Round(pos / LinearDistancePerStep);
        }

        #endregion

        #region UpdatePositionInSteps

        /// <summary>
        /// Entry point for reported positions. It stores the raw step count and then updates
        /// PositionLinear, which also recomputes LinearVelocity.
        /// </summary>
        public override void UpdatePositionInSteps(int posInSteps)
        {
            PositionInSteps = posInSteps;
            PositionLinear = ConvertStepsToPosition(posInSteps);
        }

        #endregion

        #region GetSpeedParametersHoming

        public override void GetSpeedParametersHoming(out int stepsPerSec, out int timerDividerMinusOne)
        {
            // Homing runs at the full maximum speed, which GetSpeedParameters leaves unchanged
            // after its cap.
            double homingSpeed = LinearVelocityMax;
            System.Diagnostics.Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Homing Speed = {0:F2} [mm/s]", 1e3 * homingSpeed));

            GetSpeedParameters(homingSpeed, out stepsPerSec, out timerDividerMinusOne);
        }

        #endregion

        #region GetParametersHomeOffset

        public override void GetParametersHomeOffset(out int stepsPerSec, out int timerDividerMinusOne, out int posInSteps)
        {
            // The move to the home offset runs at one tenth of the maximum speed. The offset
            // itself is converted to steps without clipping to the work area.
            GetSpeedParameters(LinearVelocityMax / 10.0, out stepsPerSec, out timerDividerMinusOne);
            posInSteps = ConvertPositionToSteps(LinearHomeOffsetPosition);
        }

        #endregion

        #region ToString

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Appends the linear settings after the base class's text, in the same units as the
            // display properties.
            sb.Append(base.ToString());
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "HomeOffsetPosition             = {0} [µm]", 1e6 * LinearHomeOffsetPosition));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "WorkAreaMax                    = {0} [µm]", 1e6 * LinearWorkAreaMax));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "WorkAreaMin                    = {0} [µm]", 1e6 * LinearWorkAreaMin));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "DistancePerStep                = {0:F7} [µm]", 1e6 * LinearDistancePerStep));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "MaxSpeed                       = {0:F2} [mm/s]", 1e3 * LinearVelocityMax));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "MaxSpeedWithoutRamp            = {0:F2} [mm/s]", 1e3 * LinearVelocityMaxWithoutRamp));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "MaxSpeedWhenManuallyControlled = {0:F2} [mm/s]", 1e3 * LinearVelocityMaxWhenManuallyControlled));
            return sb.ToString();
        }

        #endregion

        #endregion

        #region Position related stuff

        #region ClipPosition

        /// <summary>
        /// Clamps in place. The max check comes first, so if Min is greater than Max the result
        /// ends up at Min.
        /// </summary>
        private void ClipPosition(ref double newPos)
        {
            if (newPos > LinearWorkAreaMax)
            {
                newPos = LinearWorkAreaMax;
                System.Diagnostics.Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Clip newPos to LinearWorkAreaMax (= {0:F0}) [µm]", 1e6 * newPos));
            }
            if (newPos < LinearWorkAreaMin)
            {
                newPos = LinearWorkAreaMin;
                System.Diagnostics.Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Clip newPos to LinearWorkAreaMin (= {0:F0}) [µm]", 1e6 * newPos));
            }
        }

        #endregion

        #region Move

        #region SetPositionLinear

        /// <summary>
        /// The velocity is in m/s and is capped at LinearVelocityMax inside GetSpeedParameters.
        /// </summary>
        public void SetAbsPositionLinear(double newPos, double velocity)
        {
            System.Diagnostics.Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}.SetAbsPositionLinear(from {1:F1} [µm] to {2:F1} [µm], {3:F2})", this.Name, 1e6 * this.PositionLinear, 1e6 * newPos, SiUnits.speedToString(velocity)));
            // A zero velocity is treated as no request at all, so nothing is clipped or sent.
            if (velocity == 0.0)
            {
                return;
            }

            // The target is clamped to the work area before it is converted to steps.
            ClipPosition(ref newPos);
            int posInSteps = ConvertPositionToSteps(newPos);

            int stepsPerSec;
            int timerDividerMinusOne;
            GetSpeedParameters(velocity, out stepsPerSec, out timerDividerMinusOne);

        // Without a controller board the computed parameters are dropped without any error.
        if(controllerBoardDualStage != null)
		{
			  controllerBoardDualStage.SetAbsPosition(this, stepsPerSec, timerDividerMinusOne, posInSteps);
		}
        }

        /// <summary>
        /// Moves at full maximum speed.
        /// </summary>
        public void SetAbsPositionLinear(double newPos)
        {
            SetAbsPositionLinear(newPos, LinearVelocityMax);
        }

        #endregion SetPositionLinear
        #endregion Move

        #region UserInterface Controls

        /// <summary>
        /// Builds a fresh view bound directly to this instance. The view's edits therefore act on
        /// these parameters.
        /// </summary>
        public System.Windows.Controls.UserControl GetUserControlAxis()
        {
            return new UserControlAxisLinear() { DataContext = this };
        }

        public System.Windows.Window GetWindowEditAxis(System.Windows.Window ownerWindow)
        {
            // Creates an OK/Cancel dialog owned by the given window, with the linear parameter
            // editor as its content. The caller is responsible for showing it.
            UtilsManaged.WindowGenericUserControlContainerWithOkCancel window = new UtilsManaged.WindowGenericUserControlContainerWithOkCancel(ownerWindow, System.Windows.MessageBoxButton.OKCancel);
            window.Title = "Linear Axis Parameters";

            UserControlDeviceParametersAxisLinear control = new UserControlDeviceParametersAxisLinear(this);
            window.AddUIElement(control);

            return window;
        }

        #region MoveAwayFromHomeSensor

        /// <summary>
        /// Backs off the home sensor by running at constant velocity for a computed time, not by a
        /// step-counted move.
        /// </summary>
        public override void MoveAwayFromHomeSensor()
        {
            const double distanceInMeters = 50e-6;
            const double maxSpeedDivider = 10.0;    // speed of search should be one tenth of max speed

            double speed = LinearVelocityMax / maxSpeedDivider;
            // For example, with LinearVelocityMax at 0.01 m/s the speed is 0.001 m/s, and 50e-6 m
            // takes 0.05 s, which is a 50 ms sleep.
            double time = distanceInMeters / speed;

            if (controllerBoardDualStage != null)
            {
                // The axis number picks which of the board's two velocity arguments carries the
                // speed. Any number other than 0 or 1 starts no motion, but the sleep and the stop
                // below still run.
                switch (AxisNr)
                {
                    case 0: controllerBoardDualStage.MoveConstantVelocity(speed, 0); break;
                    case 1: controllerBoardDualStage.MoveConstantVelocity(0, speed); break;
                }
                // Blocks the calling thread for the whole move, then commands zero velocity on
                // both axes to stop.
                System.Threading.Thread.Sleep((int)(1000.0 * time));
                controllerBoardDualStage.MoveConstantVelocity(0, 0);
            }
        }

        #endregion

        #region GetUserControl

        /// <summary>
        /// Same bound view as GetUserControlAxis, exposed through the base-class override.
        /// </summary>
        public override System.Windows.Controls.UserControl GetUserControl()
        {
            return new UserControlAxisLinear() { DataContext = this };
        }

        #endregion

        #endregion

        #endregion
    }
}
