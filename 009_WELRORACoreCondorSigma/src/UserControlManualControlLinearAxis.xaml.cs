/*
 * Extended manual-control panel for one linear axis. It hosts the axis's own base controls and
 * adds a calibration (reference) run, selection and flashing of a motor driver configuration file,
 * sending of acceleration, feed-forward, PID and settling parameters, and sending of a noise
 * injection gain. A checkbox starts or stops a timer that asks the motherboard for a motion status
 * event every half second. Long operations run inside a WindowModalPleaseWait, and errors are
 * reported through Utils.HandleException or Utils.ReportError.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

using WELRORA.ImageStoreImpl;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlManualControlLinearAxis.xaml
    /// </summary>
    internal partial class UserControlManualControlLinearAxis : UserControlNotifyPropertyChanged
    {
        public AxisLinear Axis { get; private set; }

        private Motherboard _motherBoard;
        public Motherboard MotherBoard
        {
            get { return _motherBoard; }
            private set
            {
                if (_motherBoard != value)
                {
                    _motherBoard = value;
                    OnPropertyChanged("MotherBoard");
                }
            }
        }

        private string _locationMotorDriverConfiguration;
        public string LocationMotorDriverConfiguration
        {
            get
            {
                return _locationMotorDriverConfiguration;
            }
            set
            {
                if (_locationMotorDriverConfiguration != value)
                {
                    _locationMotorDriverConfiguration = value;
                    OnPropertyChanged("LocationMotorDriverConfiguration");
                }
            }
        }

        /// <summary>
        /// Starts at 1.0, raises no change notification, and is sent unchanged by
        /// btnSendNoiseInjectionGain_Click.
        /// </summary>
        public double NoiseInjectionGain { get; set; } = 1.0;

        /// <summary>
        /// MonitorHomingOptoContinously_Checked reads this to choose between starting and stopping
        /// the status timer, so the value must already be current when that handler runs.
        /// </summary>
        public bool MonitorHomingOptoContinously { get; set; }

        /// <summary>
        /// Holds the polling timer while status monitoring is on; it is set back to null when
        /// monitoring is switched off.
        /// </summary>
        private Timer axisStatusTimer;

        internal UserControlManualControlLinearAxis()
        {
            this.InitializeComponent();
        }

        internal UserControlManualControlLinearAxis(AxisLinear axis, Motherboard motherBoard)
            : this()
        {
            Axis = axis;
            MotherBoard = motherBoard;
            DataContext = this;

            // The base linear-axis controls come from the axis itself and are shown in the
            // placeholder; this panel only adds the extra functions.
            placeHolderBaseAxisLinear.Content = axis.GetBaseUiElementManualControl(motherBoard);
        }

        private void btnStartCalibrationRun_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                string title = string.Format("Performing calibraton run ({0}-axis)", Axis.Name);
                Window window = Window.GetWindow(this);
                WindowModalPleaseWait windowModalPleaseWait = new WindowModalPleaseWait(window, title, null)
                {
                    Canceable = true
                };
                // Cancelling the wait window calls MotherBoard.Abort(false) to stop the reference
                // run in progress.
                windowModalPleaseWait.Cancel += (s, e2) =>
                {
                    MotherBoard.Abort(false);
                };
                windowModalPleaseWait.doAction(() =>
                {
                    Utils45.LogStartBackgroundTask(this, title);
                    MotherBoard.WrapAroundJoyStick(() => MotherBoard.ReferenceAxis(Axis));
                });
                Utils.MessageBoxImpl.MessageBoxShow(window, "Make sure to close the software and powercycle the Sigma tester after a calibration run.");
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        /// <summary>
        /// The dialog opens in the motherboard's firmware directory with the current path
        /// preselected; cancelling leaves LocationMotorDriverConfiguration unchanged.
        /// </summary>
        private void btnBrowseLocationMotorDriverConfiguration_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog()
                {
                    Filter = "Motor driver (IPOS) configuration file (*.sw)|*.sw|All files (*.*)|*.*",
                    InitialDirectory = MotherBoard.firmwareDir,
                    FileName = LocationMotorDriverConfiguration
                };
                if (openFileDialog.ShowDialog() == true)
                {
                    LocationMotorDriverConfiguration = openFileDialog.FileName;
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        private void btnUpdateMotorDriverConfiguration_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            Window window = Window.GetWindow(this);

            // Fail early if appropriate
            if (String.IsNullOrEmpty(LocationMotorDriverConfiguration))
            {
                Utils.MessageBoxImpl.MessageBoxShow(window, "Please enter the name of the file containing the configuration first", false);
                return;
            }
            // Both checks return before any wait window is created, so a missing or empty path
            // never reaches the motherboard.
            if (!File.Exists(LocationMotorDriverConfiguration))
            {
                Utils.MessageBoxImpl.MessageBoxShow(window, String.Format("The file '{0}' does not exist", LocationMotorDriverConfiguration), false);
                return;
            }

            try
            {
                WindowModalPleaseWait windowModalPleaseWait = new WindowModalPleaseWait(window, "Please wait until the configuration has been transferred to the motor driver");

                // The axis id is mapped to its flash image location, the file is flashed for that
                // axis, and a confirmation naming only the file is shown over the wait window. A
                // FlashException is reported as is, while a TimeoutException is wrapped in a
                // MotherboardException first. Any other exception goes to HandleException.
                windowModalPleaseWait.doAction(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Send motor driver configuration");
                    try
                    {
                        MotionAxes motionAxes = Axis.AxisId;
                        FlashImageLocation flashImageLocation = Motherboard.Axis2FlashImageLocation(motionAxes);
                        MotherBoard.FlashMotorDriverConfiguration(flashImageLocation, LocationMotorDriverConfiguration, motionAxes);
                        Utils.MessageBoxImpl.MessageBoxShow(windowModalPleaseWait, string.Format("'{0}' has been flashed.", Path.GetFileName(LocationMotorDriverConfiguration)), MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, false);
                    }
                    catch (FlashException fe)
                    {
                        Utils.ReportError(fe);
                    }
                    catch (TimeoutException te)
                    {
                        Utils.ReportError(new MotherboardException("Timeout while flashing motor driver configuration", te));
                    }
                    catch (Exception exception)
                    {
                        Utils.HandleException(exception, false);
                    }

                });
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        /// <summary>
        /// Sends the settings in a fixed order: max acceleration and deceleration, feed-forward
        /// gains, PID parameters, then settling margin and time. If one command throws, the later
        /// ones are not sent.
        /// </summary>
        private void btnSendPidMaxAccelDecelSettlingParameters_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                MotherBoard.SendCommandMotionMaxAccelerationMaxDeceleration(Axis.AxisId, Axis.MaxAcceleration, Axis.MaxDeceleration);
                var cff = Axis.ClosedLoopFeedForwardAndPIDParameters;
                MotherBoard.SendCommandMotionSetFeedForwardParamsPerAxis(Axis.AxisId, cff.AccelerationGain, cff.VelocityGain);
                MotherBoard.SendCommandMotionSetPidParamsPerAxis(Axis.AxisId, cff.AxisPidParameters);
                MotherBoard.SendCommandMotionSetSettlingParamsPerAxis(Axis.AxisId, cff.SettlingMargin, cff.SettlingTime);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        private void btnSendNoiseInjectionGain_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                MotherBoard.SendCommandTestSendNoiseInjectionGain(NoiseInjectionGain);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        private void MonitorHomingOptoContinously_Checked(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The axis id is copied into a local so the timer callback uses that value.
                var id = Axis.AxisId;
                if (MonitorHomingOptoContinously)
                {
                    // A Timer built with only a callback is stopped, so nothing fires until Change
                    // sets a 0.5 s due time and a 0.5 s period.
                    axisStatusTimer = new Timer(
                        (o) =>
                        {
                            try
                            {
                                MotherBoard.SendCommandMotionSendEventOnce(id, eventGroupMotion.MotionStatus);
                            }
                            catch (Exception exception)
                            {
                                // Exceptions are caught inside the callback, so a failed status
                                // request is reported and does not go unhandled on the thread-pool
                                // thread.
                                Utils.HandleException(exception, false);
                            }
                        });
                    axisStatusTimer.Change(TimeSpan.FromSeconds(0.5), TimeSpan.FromSeconds(0.5));
                }
                else
                {
                    // Disposing stops further callbacks, and clearing the field marks monitoring
                    // as off.
                    if (axisStatusTimer != null)
                    {
                        axisStatusTimer.Dispose();
                        axisStatusTimer = null;
                    }
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }
    }
}
