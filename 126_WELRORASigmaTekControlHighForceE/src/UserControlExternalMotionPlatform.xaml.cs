/*
 * Code-behind for a WPF panel that works an ExternalMotionPlatformGen2 instance. It lets an
 * operator clamp or unclamp a tool, read the joystick's analogue inputs and reference voltage for
 * the axes X, Y, Z and P, set each axis's zero point, and request a configuration save. The
 * refresh button pulls the reference voltage and every axis input from the platform and derives a
 * per-axis offset from them. The zero-point buttons then send those stored values back through one
 * shared validation routine. Every button handler logs its own name, then wraps the platform call
 * so an exception is passed to HandleException(false) and does not leave the WPF event.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    /// <summary>
    /// Interaction logic for UserControlExternalMotionPlatform.xaml
    /// </summary>
    public partial class UserControlExternalMotionPlatform : UserControlNotifyPropertyChanged
    {
        /// <summary>
        /// Set only by the parameterized constructor. With the parameterless one it stays null, so
        /// the platform calls in the handlers throw into their catch blocks.
        /// </summary>
        private readonly ExternalMotionPlatformGen2 externalMotionPlatform;

        /// <summary>
        /// Last analogue X input read by the refresh button. Like the other axis properties, it
        /// raises PropertyChanged only when the new value differs, so NaN, which never equals
        /// itself, raises it on every assignment.
        /// </summary>
        public double AnalogueInXValue
        {
            get { return _analogueInXValue; }
            set
            {
                if (_analogueInXValue != value)
                {
                    _analogueInXValue = value;
                    OnPropertyChanged("AnalogueInXValue");
                }
            }
        }
        /// <summary>
        /// Set on refresh to half the reference voltage minus the X input. The X zero-point button
        /// sends this stored value, not a fresh reading.
        /// </summary>
        public double ZeroOffsetXValue
        {
            get { return _zeroOffsetXValue; }
            set
            {
                if (_zeroOffsetXValue != value)
                {
                    _zeroOffsetXValue = value;
                    OnPropertyChanged("ZeroOffsetXValue");
                }
            }
        }

        public double AnalogueInYValue
        {
            get { return _analogueInYValue; }
            set
            {
                if (_analogueInYValue != value)
                {
                    _analogueInYValue = value;
                    OnPropertyChanged("AnalogueInYValue");
                }
            }
        }
        public double ZeroOffsetYValue
        {
            get { return _zeroOffsetYValue; }
            set
            {
                if (_zeroOffsetYValue != value)
                {
                    _zeroOffsetYValue = value;
                    OnPropertyChanged("ZeroOffsetYValue");
                }
            }
        }

        public double AnalogueInZValue
        {
            get { return _analogueInZValue; }
            set
            {
                if (_analogueInZValue != value)
                {
                    _analogueInZValue = value;
                    OnPropertyChanged("AnalogueInZValue");
                }
            }
        }
        public double ZeroOffsetZValue
        {
            get { return _zeroOffsetZValue; }
            set
            {
                if (_zeroOffsetZValue != value)
                {
                    _zeroOffsetZValue = value;
                    OnPropertyChanged("ZeroOffsetZValue");
                }
            }
        }

        public double AnalogueInPValue
        {
            get { return _analogueInPValue; }
            set
            {
                if (_analogueInPValue != value)
                {
                    _analogueInPValue = value;
                    OnPropertyChanged("AnalogueInPValue");
                }
            }
        }
        public double ZeroOffsetPValue
        {
            get { return _zeroOffsetPValue; }
            set
            {
                if (_zeroOffsetPValue != value)
                {
                    _zeroOffsetPValue = value;
                    OnPropertyChanged("ZeroOffsetPValue");
                }
            }
        }

        /// <summary>
        /// The setter also raises a change for AnalogueInRefValueDiv2. That computed property has
        /// no setter of its own, so bound controls would otherwise keep showing the old half value.
        /// </summary>
        public double AnalogueInRefValue
        {
            get { return _analogueInRefValue; }
            set
            {
                if (_analogueInRefValue != value)
                {
                    _analogueInRefValue = value;
                    OnPropertyChanged("AnalogueInRefValue");
                    OnPropertyChanged("AnalogueInRefValueDiv2");
                }
            }
        }

        /// <summary>
        /// The same midpoint that the refresh handler subtracts each axis input from.
        /// </summary>
        public double AnalogueInRefValueDiv2 => _analogueInRefValue / 2;

        // Bind to UI-controls
        private double _analogueInXValue;
        private double _zeroOffsetXValue;

        private double _analogueInYValue;
        private double _zeroOffsetYValue;

        private double _analogueInZValue;
        private double _zeroOffsetZValue;

        private double _analogueInPValue;
        private double _zeroOffsetPValue;

        private double _analogueInRefValue;

        public UserControlExternalMotionPlatform() => InitializeComponent();
        public UserControlExternalMotionPlatform(in ExternalMotionPlatformGen2 motionPlatformEventHandler)
            : this()
        {
            this.externalMotionPlatform = motionPlatformEventHandler;
            // Bindings in the XAML that name no explicit source resolve against the platform
            // object, not against this control's analogue and offset properties.
            DataContext = motionPlatformEventHandler;
        }

        private void btnClampTool_Click(object sender, RoutedEventArgs e)
        {
            // Logged before the try, so the click is recorded even if the platform call then
            // throws.
            this.OperatorLogSend("btnClampTool_Click");

            try
            {
                // The clamp and unclamp buttons share ClampTool: true clamps and false unclamps.
                this.externalMotionPlatform.ClampTool(true);
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

        private void btnUnClampTool_Click(object sender, RoutedEventArgs e)
        {
            this.OperatorLogSend("btnUnClampTool_Click");

            try
            {
                this.externalMotionPlatform.ClampTool(false);
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

        private void btnSetZeroPointX_Click(object sender, RoutedEventArgs e)
        {
            this.OperatorLogSend("btnSetZeroPointX_Click");

            try
            {
                // Passes the offset and input stored at the last refresh. Before any refresh, the
                // reference, offset and input are all 0, so validation fails. Because the input is
                // not above 0, no zero point is set either.
                SetZeroOffsetOrZeroPoint(ExternalMotionPlatformMotionAxes.X, ZeroOffsetXValue, AnalogueInXValue);
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

        private void btnSetZeroPointY_Click(object sender, RoutedEventArgs e)
        {
            this.OperatorLogSend("btnSetZeroPointY_Click");

            try
            {
                SetZeroOffsetOrZeroPoint(ExternalMotionPlatformMotionAxes.Y, ZeroOffsetYValue, AnalogueInYValue);
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

        private void btnSetZeroPointZ_Click(object sender, RoutedEventArgs e)
        {
            this.OperatorLogSend("btnSetZeroPointZ_Click");

            try
            {
                SetZeroOffsetOrZeroPoint(ExternalMotionPlatformMotionAxes.Z, ZeroOffsetZValue, AnalogueInZValue);
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

        private void btnSetZeroPointP_Click(object sender, RoutedEventArgs e)
        {
            this.OperatorLogSend("btnSetZeroPointP_Click");

            try
            {
                SetZeroOffsetOrZeroPoint(ExternalMotionPlatformMotionAxes.P, ZeroOffsetPValue, AnalogueInPValue);
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

        /// <summary>
        /// Goes through the AnalogueInRefValue setter, so the half-value binding is notified as
        /// well.
        /// </summary>
        private void UpdateReferenceVoltage() => AnalogueInRefValue = externalMotionPlatform.GetCurrentJoystickInputReferenceVoltage();

        private void btnRefreshAll_Click(object sender, RoutedEventArgs e)
        {
            this.OperatorLogSend("btnRefreshAll_Click");

            try
            {
                // The reference voltage must be read first, because every offset below uses
                // AnalogueInRefValue / 2.
                UpdateReferenceVoltage();

                // If a read throws partway through, the axes already processed keep their new
                // values and the later ones keep their old values.
                AnalogueInXValue = externalMotionPlatform.GetCurrentAnalogueJoystickInput(ExternalMotionPlatformMotionAxes.X);
                // Example: reference 10.0 and X input 4.8 give an offset of 10.0 / 2 − 4.8 = 0.2.
                ZeroOffsetXValue = AnalogueInRefValue / 2 - AnalogueInXValue;

                AnalogueInYValue = externalMotionPlatform.GetCurrentAnalogueJoystickInput(ExternalMotionPlatformMotionAxes.Y);
                ZeroOffsetYValue = AnalogueInRefValue / 2 - AnalogueInYValue;

                AnalogueInZValue = externalMotionPlatform.GetCurrentAnalogueJoystickInput(ExternalMotionPlatformMotionAxes.Z);
                ZeroOffsetZValue = AnalogueInRefValue / 2 - AnalogueInZValue;

                AnalogueInPValue = externalMotionPlatform.GetCurrentAnalogueJoystickInput(ExternalMotionPlatformMotionAxes.P);
                ZeroOffsetPValue = AnalogueInRefValue / 2 - AnalogueInPValue;
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

        /// <summary>
        /// Tries the offset path first and falls back to the raw input. An exception from the
        /// validation or from SetZeroPointJoystickOffsetVoltage lands in the same catch.
        /// </summary>
        private void SetZeroOffsetOrZeroPoint(ExternalMotionPlatformMotionAxes axis, double zeroOffsetAxisValue, double analogueInAxisValue)
        {
            try
            {
                // Accepts only a positive reference and an offset smaller in magnitude than the
                // input. Example: reference 10.0, input 4.8 and offset 0.2 pass. Offset 0.2 with
                // input 0.1 fails, because 0.2 >= 0.1.
                if (AnalogueInRefValue <= 0.0 || Math.Abs(zeroOffsetAxisValue) >= Math.Abs(analogueInAxisValue))
                    throw new ExternalMotionPlatformGen2Exception(string.Format("{0}-axis: Reference-voltage: {1:F2}, or offset: {2:F2} not valid. Try to set zero-point.", axis, AnalogueInRefValue, zeroOffsetAxisValue), ApplicationErrors.InitializationError);

                this.externalMotionPlatform.SetZeroPointJoystickOffsetVoltage(axis, zeroOffsetAxisValue);
            }
            catch (Exception ex)
            {
                string errorExtension;

                // Fallback: an input above 0 becomes the zero point directly, e.g. 0.1 is sent as
                // it is. A zero or negative input sets nothing. An exception from
                // SetZeroPointAnalogueJoystickInput is not caught here and reaches the calling
                // button handler's catch.
                if (analogueInAxisValue > 0.0)
                {
                    errorExtension = string.Format(CultureInfo.InvariantCulture, string.Format(" {0}: Setting zero-point: {1:F2} instead.", axis, analogueInAxisValue));

                    this.externalMotionPlatform.SetZeroPointAnalogueJoystickInput(axis, analogueInAxisValue);
                }
                else
                    errorExtension = string.Format(CultureInfo.InvariantCulture, string.Format(" {0}: Not setting zero-point, input-value: {1:F2}, must be > 0", axis, analogueInAxisValue));

                Trace.WriteLine(errorExtension);
                // Reported as CommandNotSupported, with the original message plus the fallback
                // note, even when the fallback call succeeded. The exception object is only handed
                // to HandleException; it is never thrown.
                new ExternalMotionPlatformGen2Exception(ex.Message + errorExtension, ApplicationErrors.CommandNotSupported).HandleException(false);
            }
        }

        private void btnSaveConfiguration_Click(object sender, RoutedEventArgs e)
        {
            this.OperatorLogSend("btnSaveConfiguration_Click");

            try
            {
                externalMotionPlatform.RequestSaveConfiguration();
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }
    }
}
