/*
 * Describes a rotary stepper axis: it turns angles and angular speeds in radians into step counts
 * and step rates for a controller board, and turns reported step positions back into an angle and
 * a measured speed. Move requests go through SetAbsPositionRotational, which clamps the target to
 * the work area, converts it to steps, and gets a step rate and timer divider from
 * GetSpeedParameters before handing them to the board. Board feedback enters through
 * UpdatePositionInSteps, which sets PositionRotational, and that setter derives RotationalVelocity
 * from the time between position changes. Values are kept in radians and shown in degrees.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using WELRORA.Lib;
using WELRORA.UtilsManaged;
using WELRORA.Interfaces;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace WELRORA.CondorDevices
{
    public sealed class AxisParametersRotational : AxisParameters, IAxisRotational
    {
        /// <summary>
        /// Multiplies the stored radian values to give the degree figures used in traces, display
        /// strings and ToString.
        /// </summary>
        private const double DegreesPerRadian = 180.0 / Math.PI;

        public double RotationalDistancePerStep { get; set; }
        /// <summary>
        /// Upper speed limit in rad/s; GetSpeedParameters caps every requested speed to it.
        /// </summary>
        public double RotationalVelocityMax
        {
            get => _rotationalVelocityMax;
            set
            {
                if (_rotationalVelocityMax != value)
                {
                    _rotationalVelocityMax = value;
                    // Raises a change for the degree string MaxSpeed rather than for this
                    // property, so a view bound to the formatted text refreshes.
                    OnPropertyChanged("MaxSpeed");
                }
            }
        }
        public double RotationalVelocityMaxWithoutRamp { get; set; }
        public double RotationalVelocityMaxWhenManuallyControlled { get; set; }
        public double RotationalHomeOffsetPosition { get; set; }

        double _rotationalVelocityMax;
        double rotationalVelocity;
        double rotationalPosition;

        [XmlIgnore]
        public double RotationalVelocity
        {
            get => rotationalVelocity; 

            // Set only by the PositionRotational setter, and raises a change only when the value
            // differs.
            private set
            {
                if (rotationalVelocity != value)
                {
                    rotationalVelocity = value;
                    OnPropertyChanged(nameof(RotationalVelocity));
                }
            }
        }

        [XmlIgnore]
        public double PositionRotational
        {
            get => rotationalPosition; // in rad 

            // Velocity is computed before rotationalPosition is overwritten because it needs the
            // old angle; for example, going from 0.1 to 0.2 rad 0.5 s after the last change gives
            // 0.2 rad/s.
            private set
            {
                if (rotationalPosition != value)
                {
                    var newTime = DateTime.Now;
                    var deltaTime = newTime - lastPosChange;
                    RotationalVelocity = (value - rotationalPosition) /
                                             deltaTime.TotalSeconds;
                    lastPosChange = newTime;
                    rotationalPosition = value;
                    OnPropertyChanged(nameof(PositionRotational));
                    if (ts.TraceInfo)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("Axis {0}: Pos = {1,7:F2} [º], speed = {2,7:F2} [º/s]", 
                            Name, 
                            DegreesPerRadian * PositionRotational, 
                            DegreesPerRadian * RotationalVelocity));
                    }
                }
                else
                {
                    // A repeated report of the same angle means the axis is standing still, so the
                    // speed is set to zero.
                    RotationalVelocity = 0;
                }
            }
        }

        #region Working area limits
        public double RotationalWorkAreaMin { get; set; }
        public double RotationalWorkAreaMax { get; set; }

        /// <summary>
        /// Converts the radian limit to a rounded step count, then casts it to unsigned for the
        /// base class.
        /// </summary>
        public override uint WorkAreaMaxInSteps => (uint)ConvertPositionToSteps(RotationalWorkAreaMax);

        public override uint WorkAreaMinInSteps => (uint)ConvertPositionToSteps(RotationalWorkAreaMin);
        #endregion

        #region GUI
        [XmlIgnore]
        public override EnAxisType AxisType => EnAxisType.Rotational;

        #region GUI AlgorithmicRepresentation

        /// <summary>
        /// The Algorithmic Representation strings below turn radian settings into invariant-culture
        /// degree text for display.
        /// </summary>
        [XmlIgnore]
        public string HomeOffsetPosition => String.Format(CultureInfo.InvariantCulture, "{0} [º]", DegreesPerRadian * RotationalHomeOffsetPosition);

        [XmlIgnore]
        public string WorkAreaMax => String.Format(CultureInfo.InvariantCulture, "{0} [º]", DegreesPerRadian * RotationalWorkAreaMax);

        [XmlIgnore]
        public string WorkAreaMin => String.Format(CultureInfo.InvariantCulture, "{0} [º]", DegreesPerRadian * RotationalWorkAreaMin);

        [XmlIgnore]
        public string DistancePerStep => String.Format(CultureInfo.InvariantCulture, "{0:F2} [º]", DegreesPerRadian * RotationalDistancePerStep);

        [XmlIgnore]
        public string MaxSpeed => String.Format(CultureInfo.InvariantCulture, "{0:F2} [º/s]", DegreesPerRadian * RotationalVelocityMax);

        [XmlIgnore]
        public string MaxSpeedWithoutRamp => String.Format(CultureInfo.InvariantCulture, "{0:F2} [º/s]", DegreesPerRadian * RotationalVelocityMaxWithoutRamp);

        [XmlIgnore]
        public string MaxSpeedWhenManuallyControlled => String.Format(CultureInfo.InvariantCulture, "{0:F2} [º/s]", DegreesPerRadian * RotationalVelocityMaxWhenManuallyControlled);
        #endregion
        #endregion
        /// <summary>
        /// Moves the axis to an absolute angle in radians at a speed in rad/s.
        /// </summary>
        public void SetAbsPositionRotational(double newPos, double velocity)
        {
            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                "{0}.SetAbsPositionRotational(from {1:F2} [º] to {2:F2} [º], {3:F2} [º/s])",
                Name,
                DegreesPerRadian * PositionRotational,
                DegreesPerRadian * newPos,
                DegreesPerRadian * velocity));
            // Zero speed returns before any clipping or conversion, so nothing is sent to the
            // board.
            if (velocity == 0)
            {
                // Zero Speed means don't move.
                return;
            }

            ClipPosition(ref newPos);

            var newPosInSteps = ConvertPositionToSteps(newPos);
            int stepsPerSecPlusMoveType, timerDividerValueMinusOne;
            GetSpeedParameters(velocity, out stepsPerSecPlusMoveType, out timerDividerValueMinusOne);

            // With no board assigned, the null-conditional call sends nothing and the computed
            // values are discarded.
            controllerBoardDualStage?.SetAbsPosition(this, stepsPerSecPlusMoveType, timerDividerValueMinusOne, newPosInSteps);
        }

        /// <summary>
        /// Clamps a target angle to the work area in place. Min is checked after max, so it wins if
        /// the two limits are crossed. The trace prints the clamped value in radians with no
        /// decimals.
        /// </summary>
        private void ClipPosition(ref double newPos)
        {
            if (newPos > RotationalWorkAreaMax)
            {
                newPos = RotationalWorkAreaMax;
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                    "Clip newPos to RotationalWorkAreaMax (= {0:F0} [rad])", newPos));
            }

            if (newPos < RotationalWorkAreaMin)
            {
                newPos = RotationalWorkAreaMin;
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                    "Clip newPos to RotationalWorkAreaMin (= {0:F0} [rad])", newPos));
            }
        }

        /// <summary>
        /// Moves at RotationalVelocityMax. GetSpeedParameters would cap a higher speed to this
        /// value in any case.
        /// </summary>
        public void SetAbsPositionRotational(double newPos)
        {
            SetAbsPositionRotational(newPos, RotationalVelocityMax);
        }

        public override void GetSpeedParametersManualControl(
            out int stepsPerSec,
            out int timerDividerValueMinusOne)
        {
            GetSpeedParameters(
                RotationalVelocityMaxWhenManuallyControlled,
                out stepsPerSec,
                out timerDividerValueMinusOne);
        }

        /// <summary>
        /// Turns a speed in rad/s into a whole step rate, then lets the base class choose the timer
        /// divider and report the speed it can actually reach.
        /// </summary>
        private void GetSpeedParameters(
            double requestedSpeed,
            out int stepsPerSec,
            out int timerDividerValueMinusOne)
        {
            if (ts.TraceInfo)
            {
                Trace.WriteLine(Name + ".GetSpeedParameters");
                Trace.WriteLine("Requested speed  = " + speedToString(requestedSpeed));
            }

            // Caps the request: 1.0 rad/s against a 0.5 rad/s maximum becomes 0.5.
            requestedSpeed = Math.Min(requestedSpeed, RotationalVelocityMax);      

            // Truncates toward zero: 0.5 rad/s at 0.001 rad per step gives 500 steps/s, and a
            // fractional rate loses its remainder.
            stepsPerSec = (int) (requestedSpeed / RotationalDistancePerStep);

            double actualSpeed;
            base.GetSpeedParameters(stepsPerSec, out actualSpeed, out timerDividerValueMinusOne);

            // The speed reached is converted back to rad/s only for the trace below.
            double actualSpeedConverted = RotationalDistancePerStep * actualSpeed;

            if (ts.TraceInfo)
            {
                Trace.WriteLine("Actual speed     = " + speedToString(actualSpeedConverted));
            }
        }

        /// <summary>
        /// Checks if Ramping is required
        /// </summary>
        /// <param name="stepsPerSec">the value to apply </param>
        /// <returns>true if Ramping is required</returns>
        public override bool IsRampingRequired(int stepsPerSec)
        {
            // Converts the step rate back to rad/s for comparison with the ramp-free limit: 500
            // steps/s at 0.001 rad per step is 0.5 rad/s. A rate exactly at the limit needs no
            // ramp.
            double speedInRadPerSec = stepsPerSec * RotationalDistancePerStep;
            if (speedInRadPerSec > RotationalVelocityMaxWithoutRamp)
            {
                return true;
            }

            return false;
        }

        private String speedToString(double speed)
        {
            return String.Format(CultureInfo.InvariantCulture, "{0:F2} [º/s]", DegreesPerRadian * speed);
        }

        /// <summary>
        /// Scales the base class's normalized value for a speed byte by RotationalVelocityMax, then
        /// formats the result in degrees per second.
        /// </summary>
        public override string SpeedValueToVelocityString(byte speedValue)
        {
            double normalizedSpeed = SpeedValueToNormalizedSpeed(speedValue);
            return speedToString(normalizedSpeed * RotationalVelocityMax);
        }

        /// <summary>
        /// Allows 10 s plus the time to sweep the whole work area at full speed; a 2π rad range at
        /// 0.5 rad/s gives about 12.6 + 10 = 22.6 s.
        /// </summary>
        public override TimeSpan GetTimeoutHoming()
        {
            return TimeSpan.FromSeconds(10 + (RotationalWorkAreaMax - RotationalWorkAreaMin) / RotationalVelocityMax);
        }

        private double ConvertStepsToPosition(int posInSteps)
        {
            return RotationalDistancePerStep * posInSteps;
        }

        private int ConvertPositionToSteps(double pos)
        {
            // A zero step size returns 0 rather than dividing by zero, so all step conversions
            // give 0 until the step size is set.
            if (RotationalDistancePerStep == 0)
            {
                return 0;
            }
            // Math.Round rounds to the nearest step, and exact midpoints round to the even step.
            return (int)Math.Round(pos / RotationalDistancePerStep);
        }

        /// <summary>
        /// Stores the raw count first, then sets the angle, which in turn updates the measured
        /// velocity and raises the change notifications.
        /// </summary>
        public override void UpdatePositionInSteps(int posInSteps)
        {
            PositionInSteps = posInSteps;
            PositionRotational = ConvertStepsToPosition(posInSteps);
        }

        public override void GetSpeedParametersHoming(
            out int stepsPerSec,
            out int timerDividerMinusOne)
        {
            // Homing runs at the full maximum speed, capped and truncated by GetSpeedParameters
            // like any other move.
            double homingSpeed = RotationalVelocityMax;
            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                "Homing Speed = {0:F2} [º/s]", DegreesPerRadian * homingSpeed));
            GetSpeedParameters(homingSpeed, out stepsPerSec, out timerDividerMinusOne);
        }

        public override void GetParametersHomeOffset(
            out int stepsPerSec,
            out int timerDividerMinusOne,
            out int posInSteps)
        {
            // The move to the home offset uses one tenth of the maximum speed, for example 0.05
            // rad/s when the maximum is 0.5, and the offset angle is rounded to steps.
            GetSpeedParameters(RotationalVelocityMax / 10, out stepsPerSec, out timerDividerMinusOne);
            posInSteps = ConvertPositionToSteps(RotationalHomeOffsetPosition);
        }

        #region Miscellaneous
        /// <summary>
        /// Adds the rotational settings in degrees, one per line, after the base class text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(base.ToString());
            sb.AppendLine(String.Format(CultureInfo.InvariantCulture,
                "HomeOffsetPosition             = {0} [º]", DegreesPerRadian * RotationalHomeOffsetPosition));
            sb.AppendLine(String.Format(CultureInfo.InvariantCulture,
                "WorkAreaMax                    = {0} [º]", DegreesPerRadian * RotationalWorkAreaMax));
            sb.AppendLine(String.Format(CultureInfo.InvariantCulture,
                "WorkAreaMin                    = {0} [º]", DegreesPerRadian * RotationalWorkAreaMin));
            sb.AppendLine(String.Format(CultureInfo.InvariantCulture,
                "DistancePerStep                = {0:F2} [º]", DegreesPerRadian * RotationalDistancePerStep));
            sb.AppendLine(String.Format(CultureInfo.InvariantCulture,
                "MaxSpeed                       = {0:F2} [º/s]", DegreesPerRadian * RotationalVelocityMax));
            sb.AppendLine(String.Format(CultureInfo.InvariantCulture,
                "MaxSpeedWithoutRamp            = {0:F2} [º/s]", DegreesPerRadian * RotationalVelocityMaxWithoutRamp));
            sb.AppendLine(String.Format(CultureInfo.InvariantCulture,
                "MaxSpeedWhenManuallyControlled = {0:F2} [º/s]", DegreesPerRadian * RotationalVelocityMaxWhenManuallyControlled));
            return sb.ToString();
        }
        #endregion

        #region VM Representation
        /// <summary>
        /// Gives a new axis control whose bindings read from this instance.
        /// </summary>
        public UserControl GetUserControlAxis()
        {
            return new UserControlAxisRotational() { DataContext = this };
        }

        /// <summary>
        /// Builds an OK/Cancel window that holds the rotational parameter editor for this axis. The
        /// window is returned, not shown.
        /// </summary>
        public Window GetWindowEditAxis(Window ownerWindow)
        {
            var winEditAxisRotational = new WindowGenericUserControlContainerWithOkCancel(ownerWindow, MessageBoxButton.OKCancel)
            {
                Title = "Rotational Axis Parameters"
            };
            winEditAxisRotational.AddUIElement(new UserControlDeviceParametersAxisRotational(this));
            return winEditAxisRotational;
        }
        #endregion

        #region IDeviceParameter<ControllerBoard> and IDeviceParameter Members

        /// <summary>
        /// Creates the same control as GetUserControlAxis, for the device-parameter interfaces.
        /// </summary>
        public override UserControl GetUserControl()
        {
            return new UserControlAxisRotational { DataContext = this };
        }
        #endregion
    }
}
