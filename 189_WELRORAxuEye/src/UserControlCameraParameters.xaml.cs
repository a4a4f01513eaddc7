/*
 * Code-behind for a WPF panel that edits a uEye camera's parameters, its dome and coaxial lights,
 * a colour lookup table, infrared mode and raw I2C registers. Almost every handler follows the
 * same pattern: send an operator log entry, forward a value to the wrapped UEyeCamera, and pass
 * any exception to HandleException(false) so it does not escape the event. The camera object is
 * the DataContext, so bound edits are stored on it first, and SourceUpdated handlers then push
 * that stored value to the device. Slow operations run inside an awaited Task.Run so the UI thread
 * stays free: flash save, restore, white-balance calculation, the pixel clock search and I2C
 * access. The camera reference is set once at construction and every handler uses it.
 */
using System;
using System.Threading;
using System.Windows.Data;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Windows.Markup;
using System.Windows.Threading;
using WELRORA.CameraUtils;
using WELRORA.SigmaInterfaces;
using UEyeCamera = WELRORA.xuEye.uEyeCamera;
using WELRORA.UtilsManaged;
using System.IO;
using Microsoft.Win32;
using WELRORA.UtilsManaged45;

namespace WELRORA.xuEye
{
    /// <summary>
    /// Interaction logic for UserControlCameraParameters.xaml
    /// </summary>
    public partial class UserControlCameraParameters : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by the two-argument constructor. When the control is built with the
        /// parameterless one, it stays null and each handler's camera call ends in its catch block.
        /// </summary>
        private readonly UEyeCamera uEyeCamera;
        /// <summary>
        /// Path chosen in the LUT browse dialog. It is null until a file has been picked in this
        /// instance, and it is the path the send button passes to the camera.
        /// </summary>
        string lutFileColorCalibration;

        #region INotifyPropertyChanged and helper methods

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter below raises the
        /// event for itself. With no subscribers, the null-conditional makes the call a no-op.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region properties

        private IUserRightsEvaluator _userRightsEvaluator;
        /// <summary>
        /// Assigned in the constructor. The private setter raises PropertyChanged only when the
        /// reference actually changes.
        /// </summary>
        public IUserRightsEvaluator UserRightsEvaluator
        {
            get
            {
                return _userRightsEvaluator;
            }
            private set
            {
                if ((_userRightsEvaluator != value))
                {
                    _userRightsEvaluator = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Backed directly by application settings rather than a field. Each change is saved at
        /// once, so the address survives restarts. An unchanged value causes neither a save nor a
        /// notification.
        /// </summary>
        public int I2CDeviceAddress
        {
            get { return Properties.Settings.Default.I2CDeviceAddress; }
            set
            {
                if (Properties.Settings.Default.I2CDeviceAddress != value)
                {
                    Properties.Settings.Default.I2CDeviceAddress = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Same persisted pattern as I2CDeviceAddress, for the register that the read and write
        /// buttons target.
        /// </summary>
        public int I2CRegisterAddress
        {
            get { return Properties.Settings.Default.I2CRegisterAddress; }
            set
            {
                if (Properties.Settings.Default.I2CRegisterAddress != value)
                {
                    Properties.Settings.Default.I2CRegisterAddress = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        private int _i2cValueToWrite;
        /// <summary>
        /// Kept only in memory. The write handler casts it to byte, which in an unchecked context
        /// keeps the low eight bits; for example, 300 becomes 44 (300 - 256).
        /// </summary>
        public int I2CValueToWrite
        {
            get { return _i2cValueToWrite; }
            set
            {
                if (_i2cValueToWrite != value)
                {
                    _i2cValueToWrite = value;
                    OnPropertyChanged();
                }
            }
        }

        private int _i2cValueRead;
        /// <summary>
        /// Filled by the read handler from the first byte returned, so it stays within 0 to 255.
        /// Its setter runs on the worker thread, so PropertyChanged is raised off the UI thread.
        /// </summary>
        public int I2CValueRead
        {
            get { return _i2cValueRead; }
            private set
            {
                if (_i2cValueRead != value)
                {
                    _i2cValueRead = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _i2cBusy;
        /// <summary>
        /// Shared by both I2C buttons. It is true while a read or write is in progress and is
        /// cleared in their finally blocks, so a failure does not leave it set.
        /// </summary>
        public bool I2CBusy
        {
            get { return _i2cBusy; }
            private set
            {
                if (_i2cBusy != value)
                {
                    _i2cBusy = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Non-null only while a pixel clock search runs. Each search handler creates a new source
        /// before starting, then disposes and clears it in finally; the change notification lets
        /// bindings see both transitions.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSourceAnyAction;
        /// <summary>
        /// disable all actions that needs to be performed one after another ("anyaction" is free naming)
        /// </summary>
        public CancellationTokenSource CancellationTokenSourceAnyAction
        {
            get { return _cancellationTokenSourceAnyAction; }
            set
            {
                if (_cancellationTokenSourceAnyAction != value)
                {
                    _cancellationTokenSourceAnyAction = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _optimizeHasStarted;
        /// <summary>
        /// Set to true by both pixel clock handlers before they start. Nothing in this control sets
        /// it back to false.
        /// </summary>
        public bool OptimizeHasStarted
        {
            get { return _optimizeHasStarted; }
            set
            {
                if (_optimizeHasStarted != value)
                {
                    _optimizeHasStarted = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Passed unchanged to DetermineMaximalPixelClock. As a plain auto-property, it raises no
        /// change notification when assigned from code.
        /// </summary>
        public double AutoPixelClockTestPeriod { get; set; } = 5.0;  // initial value

        #endregion

        #region constructors and init

        /// <summary>
        /// Runs InitializeComponent and hands any failure to HandleException instead of throwing,
        /// so construction still completes.
        /// </summary>
        public UserControlCameraParameters()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the XAML is loaded before the DataContext
        /// and camera field are set.
        /// </summary>
        public UserControlCameraParameters(UEyeCamera uEyeCamera, IUserRightsEvaluator userRightsEvaluator) : this()
        {
            DataContext = uEyeCamera;   // required to show "ExposureTimeInMsStep" to enable switch integer/double
            this.uEyeCamera = uEyeCamera;

            // A null argument is replaced by the evaluator that
            // Create_UserRightsEvaluatorNothingAllowed builds for the window hosting this control.
            if (userRightsEvaluator != null)
            {
                UserRightsEvaluator = userRightsEvaluator;
            }
            else
            {
                UserRightsEvaluator = UserRightsEvaluatorSimple.Create_UserRightsEvaluatorNothingAllowed(Window.GetWindow(this));
            }
        }

        #endregion

        /// <summary>
        /// Reads PixelClockInMHz from the camera rather than from the event args, so it sends
        /// whatever value the camera object holds when the selection changes.
        /// </summary>
        private void PixelClock_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                uEyeCamera.SetPixelClock(uEyeCamera.PixelClockInMHz);
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        /// <summary>
        /// SourceUpdated fires after the binding has written the edited value into the camera
        /// object, so TargetFrameRate already holds the new value when it is sent to the device.
        /// </summary>
        private void Framerate_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                uEyeCamera.SetFrameRate(uEyeCamera.TargetFrameRate);
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        /// <summary>
        /// Same pattern as Framerate_SourceUpdated: the binding has already updated
        /// ExposureTimeInMs before SetExposure sends it.
        /// </summary>
        private void ExposureTime_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                uEyeCamera.SetExposure(uEyeCamera.ExposureTimeInMs);
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        /// <summary>
        /// Click is raised after the checkbox toggles, so IsChecked is the new state. Comparing
        /// with true maps the indeterminate null state to false. A sender that is not a CheckBox
        /// gives a null cb, and the call ends in the catch block.
        /// </summary>
        private void cbAutoFramerate_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                CheckBox cb = sender as CheckBox;
                uEyeCamera.SetAutoFramerate(cb.IsChecked == true);
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        /// <summary>
        /// Same checkbox pattern as cbAutoFramerate_Click, for automatic exposure.
        /// </summary>
        private void cbAutoExposure_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                CheckBox cb = sender as CheckBox;
                uEyeCamera.SetAutoExposure(cb.IsChecked == true);
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        /// <summary>
        /// Sends the MasterGain value the binding has just stored.
        /// </summary>
        private void Gain_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                uEyeCamera.SetMasterGain(uEyeCamera.MasterGain);
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        /// <summary>
        /// Same checkbox pattern, for automatic gain.
        /// </summary>
        private void cbAutoGain_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                CheckBox cb = sender as CheckBox;
                uEyeCamera.SetAutoGain(cb.IsChecked == true);
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        /// <summary>
        /// Same checkbox pattern, for automatic white balance.
        /// </summary>
        private void cbAutoWhiteBalance_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                CheckBox cb = sender as CheckBox;
                uEyeCamera.SetAutoWhiteBalance(cb.IsChecked == true);
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        /// <summary>
        /// Flash writing runs on the thread pool. Because the method is async void, the catch must
        /// handle exceptions rethrown by the await; otherwise they would reach the dispatcher
        /// unhandled.
        /// </summary>
        private async void btnSaveParameters_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();

                    uEyeCamera.SaveCameraParametersToFlash();
                }
                );
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private async void btnRestoreParametersFromFile_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // Filter holds two description|pattern pairs: a serial-specific one (for example,
                // serial 1234 gives Ids_1234_*.txt) and all files. The dialog opens in the
                // AutomaticBackups folder under Utils.BaseDir.
                OpenFileDialog dlg = new OpenFileDialog()
                {
                    Filter = $"Camera backup (Ids_{uEyeCamera.SerialNumber})*.txt)" + $"|Ids_{uEyeCamera.SerialNumber}_*.txt" + "|All files (*.*)|*.*",
                    InitialDirectory = Path.Combine(Utils.BaseDir, "AutomaticBackups")
                };

                if (dlg.ShowDialog() == true)
                {
                    // The dialog is shown on the UI thread, and only the restore itself moves to
                    // the pool. Cancelling the dialog skips the restore entirely.
                    await Task.Run(() =>
                    {
                        Utils45.LogStartBackgroundTask();

                        uEyeCamera.RestoreFromFile(dlg.FileName);
                    }
                    );
                }
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread, unlike the save and restore buttons.
        /// </summary>
        private void btnRefreshBandwidthStatistics_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                uEyeCamera.UpdateBandwidth();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        /// <summary>
        /// SetFlipValues takes no argument, so the checkbox state is not passed in here.
        /// </summary>
        private void cbFlipXandY_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                uEyeCamera.SetFlipValues();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        /// <summary>
        /// UpdateImageChoice is called after the binding stores the selection; no value is passed
        /// to it.
        /// </summary>
        private void ImageChoice_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                uEyeCamera.UpdateImageChoice();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        /// <summary>
        /// The white-balance calculation runs on the pool, and any exception it throws is rethrown
        /// by the await into the catch.
        /// </summary>
        private async void btnCalculateWhiteBalance_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                await Task.Run(() =>
                   {
                       Utils45.LogStartBackgroundTask();

                       uEyeCamera.CalculateWhiteBalance();
                   });
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        /// <summary>
        /// Sends AutoBrightnessTarget after the binding has stored it.
        /// </summary>
        private void AutoBrightnessTarget_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                uEyeCamera.SetAutoBrightnessTarget(uEyeCamera.AutoBrightnessTarget);
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        /// <summary>
        /// Marks the optimisation as started, then keeps a fresh cancellation source alive only
        /// while the awaited search runs. The source is disposed and cleared in finally, whether
        /// the search succeeds or throws.
        /// </summary>
        private async void btnDetermineMaxPixelClock_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            OptimizeHasStarted = true;

            CancellationTokenSourceAnyAction = new CancellationTokenSource();
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();

                    uEyeCamera.DetermineMaximalPixelClock(AutoPixelClockTestPeriod);
                }
                );
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
            finally
            {
                CancellationTokenSourceAnyAction?.Dispose();
                CancellationTokenSourceAnyAction = null;
            }
        }

        /// <summary>
        /// Performs the same steps as btnDetermineMaxPixelClock_Click, calling
        /// DetermineMaximalPixelClock with the same test period.
        /// </summary>
        private async void btnOptimizePixelClock_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            OptimizeHasStarted = true;

            CancellationTokenSourceAnyAction = new CancellationTokenSource();
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();

                    uEyeCamera.DetermineMaximalPixelClock(AutoPixelClockTestPeriod);
                }
                );
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
            finally
            {
                CancellationTokenSourceAnyAction?.Dispose();
                CancellationTokenSourceAnyAction = null;
            }
        }

        private async void btnWriteI2CValue_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // Set on the UI thread before the work starts and inside try, so the finally
                // clears it even when the background write throws.
                I2CBusy = true;

                await Task.Run(() =>
                {
                    // On the worker thread, the camera is cast to II2CService and sent a one-byte
                    // buffer built from I2CValueToWrite. A camera not implementing that interface
                    // throws InvalidCastException, which the await rethrows into the catch.
                    Utils45.LogStartBackgroundTask();

                    ((II2CService)uEyeCamera).Write(I2CDeviceAddress, I2CRegisterAddress, new byte[] { (byte)I2CValueToWrite });
                }
                );
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
            finally
            {
                I2CBusy = false;
            }
        }

        private async void btnReadI2CValue_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                I2CBusy = true;

                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();

                    // Only the first byte of the returned buffer is used. An empty buffer throws,
                    // and the await carries that exception into the catch.
                    var buffer = ((II2CService)uEyeCamera).Read(I2CDeviceAddress, I2CRegisterAddress);
                    I2CValueRead = buffer[0];
                }
                );
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
            finally
            {
                I2CBusy = false;
            }
        }

        private void DimCoaxial_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // Dims the coaxial light to BrightnessCoaxialLight after the binding has stored
                // it.
                uEyeCamera.CoaxialLight.Dim(uEyeCamera.BrightnessCoaxialLight);
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void DimDome_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // Dims the dome light to BrightnessDomeLight after the binding has stored it.
                uEyeCamera.DomeLight.Dim(uEyeCamera.BrightnessDomeLight);
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void btnEnterCalibrateModeDimmerDome_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // Only switches calibration mode on; no call in this control passes false.
                uEyeCamera.DomeLight.EnableCalibrationMode(true);
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void btnEnterCalibrateModeDimmerCoaxial_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // Same as the dome button, for the coaxial dimmer.
                uEyeCamera.CoaxialLight.EnableCalibrationMode(true);
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void btnDomeLightOnOff_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // Toggles by sending the negation of DomeLightOn, so the camera's current value
                // decides whether the light goes on or off.
                uEyeCamera.SwitchDomeLightOn(!uEyeCamera.DomeLightOn, false);
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void btnCoaxialLightOnOff_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // Same toggle pattern for the coaxial light, driven by CoaxialLightOn.
                uEyeCamera.SwitchCoaxialLightOn(!uEyeCamera.CoaxialLightOn, false);
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void btnCalibrate_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // The calibration control gets the same camera instance, so its changes act on the
                // camera this panel edits.
                UserControlCalibrationCamera ccd = new UserControlCalibrationCamera { Camera = uEyeCamera };

                Window w = Utils.GetSimpleWindowClose($"Calibrate ({uEyeCamera.Description})", ccd, Window.GetWindow(this), true);

                // Uses Show rather than ShowDialog, so the window is modeless and the handler
                // returns at once.
                w.Show();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        // Loading color calibration

        private void btnBrowseLutFileColorCalibration_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                OpenFileDialog ofd = new OpenFileDialog()
                {
                    Filter = "Lookup table file color calibration (LUT) (*.xml)|*.xml" + "|All files (*.*)|*.*",
                    RestoreDirectory = true
                };

                if (ofd.ShowDialog() == true)
                {
                    lutFileColorCalibration = ofd.FileName;
                    // The path is also stored on the camera. Both are updated only when the dialog
                    // returns true.
                    uEyeCamera.PathLutinfo = ofd.FileName;
                }
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void btnSendLutFileColorCalibrationToCamera_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // Uses the field set by the browse button, not PathLutinfo. newLutLoaded is set
                // only if the send does not throw.
                uEyeCamera.SendLutFileColorCalibrationLut(lutFileColorCalibration);
                uEyeCamera.newLutLoaded = true;
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void btnGetLutColorCalibrationToParameters_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                uEyeCamera.LogLookupTableColorCalibrationValues();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void btnColorLutOnOff_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // The flag is flipped before branching, so the branch acts on the new state.
                // Enabling applies the last used LUT and then turns infrared off; disabling also
                // clears LutCouldNotBeFound.
                uEyeCamera.EnableLut = !uEyeCamera.EnableLut;

                if (uEyeCamera.EnableLut)
                {
                    uEyeCamera.EnableLastUsedLut();
                    uEyeCamera.DisableInfrafred();
                }
                else
                {
                    uEyeCamera.DisableLut();
                    uEyeCamera.LutCouldNotBeFound = false;
                }

            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void BtnColorInfraRedOnOff_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // The flag is flipped first, then the device is switched to match. Unlike the LUT
                // button, nothing here changes the LUT state.
                uEyeCamera.EnableInfrared = !uEyeCamera.EnableInfrared;

                if (uEyeCamera.EnableInfrared)
                {
                    uEyeCamera.ActivateInfrared();
                }
                else
                {
                    uEyeCamera.DisableInfrafred();
                }


            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }

        }

        private void BtnSendColorSaturationValues_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // Two steps in fixed order: if SetSaturation throws, the UV saturation values are
                // not written.
                uEyeCamera.SetSaturation();
                uEyeCamera.WriteUVSaturationValues();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        /// <summary>
        /// Both white-balance buttons run synchronously on the UI thread, unlike the awaited
        /// calculation in btnCalculateWhiteBalance_Click.
        /// </summary>
        private void BtnSetWhiteBalanceToZero_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                uEyeCamera.SetWhiteBalanceToZero();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void BtnSetWhiteBalance_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                uEyeCamera.SetWhiteBalance();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }


    }
}
