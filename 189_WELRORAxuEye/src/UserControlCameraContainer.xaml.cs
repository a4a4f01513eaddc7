/*
 * A WPF control that initializes a container's cameras off the UI thread and offers actions on the
 * selected one: preview, parameter window, calibration window and video recording. It also
 * implements ICalibrationPropertiesProvider and hands itself to a camera before calibration, so
 * the camera can read the software version, the Windows user and the fixed tester and customer
 * texts. On Loaded it creates the user-rights evaluator used by the parameter window, initializes
 * every camera in a background task and selects the camera automatically when there is exactly
 * one. All action handlers act on SelectedCamera and pass exceptions to Utils.HandleException.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.xuEye
{
    /// <summary>
    /// Interaction logic for UserControlCameraContainer.xaml
    /// </summary>
    public partial class UserControlCameraContainer : UserControlNotifyPropertyChanged, ICalibrationPropertiesProvider
    {
        /// <summary>
        /// Created in the Loaded handler and null before that; it is passed to the camera parameter
        /// window.
        /// </summary>
        private IUserRightsEvaluator userRightsEvaluator;

        private IDSCameraContainer _cameraContainer;

        private uEyeCamera _selectedCamera;


        public IDSCameraContainer CameraContainer
        {
            get => _cameraContainer;
            private set
            {
                if (_cameraContainer != value)
                {
                    _cameraContainer = value;
                    OnPropertyChanged();
                }
            }
        }

        public uEyeCamera SelectedCamera
        {
            get => _selectedCamera;
            set
            {
                if (_selectedCamera != value)
                {
                    _selectedCamera = value;
                    OnPropertyChanged();
                }
            }
        }

        #region Inputs for calibration

        public string SoftwareVersion => Assembly.GetEntryAssembly().GetName().Version.ToString();

        /// <summary>
        /// Produces a string such as "Windows user 'DOMAIN\name'".
        /// </summary>
        public string UserName => $"Windows user '{WindowsIdentity.GetCurrent().Name}'";

        public string TesterName => "<Tester detached>";

        public string TesterSerialNumber => "<Tester detached>";

        public string CustomerName => "xxx";

        #endregion

        /// <summary>
        /// Only loads the XAML; the Loaded handler is attached only by the overload that takes a
        /// container, so this constructor alone sets up no cameras.
        /// </summary>
        public UserControlCameraContainer()
        {
            InitializeComponent();
        }

        public UserControlCameraContainer(IDSCameraContainer cameraContainer)
            : this()
        {
            CameraContainer = cameraContainer;
            Loaded += UserControlCameraContainer_Loaded;
        }

        /// <summary>
        /// An exception thrown inside Task.Run comes back through the await and reaches the catch
        /// below.
        /// </summary>
        private async void UserControlCameraContainer_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                userRightsEvaluator = UserRightsEvaluatorSimple.Create_UserRightsEvaluatorWELRORAUser(Window.GetWindow(this));

                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();
                    InitializeCameras(CancellationToken.None);
                    // With exactly one camera it is selected automatically; with zero or several,
                    // the choice is left to the user.
                    if (CameraContainer.Cameras != null && CameraContainer.Cameras.Count == 1)
                    {
                        SelectedCamera = CameraContainer.Cameras[0];
                    }
                });
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Cameras are initialized one after another, and each failure is caught per camera so the
        /// rest still run; a null list does nothing, and None means the loop cannot be cancelled.
        /// </summary>
        private void InitializeCameras(CancellationToken cancellationToken)
        {
            var cameras = CameraContainer.Cameras;
            if (cameras != null)
            {
                foreach (var item in cameras)
                {
                    try
                    {
                        item.Initialize(cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                }
            }
        }

        private string SuggestMediaFilename(string extension)
        {
            // The file name carries a timestamp down to milliseconds, for example
            // WELRORA_2024-01-31_14-05-09-123.avi, so repeated recordings do not overwrite each
            // other. The folder is fixed and is not created here.
            return Path.Combine(@"C:\Tmp", "WELRORA" + string.Format(CultureInfo.InvariantCulture, "_{0}{1}", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff"), extension));
        }

        /// <summary>
        /// Initializes every camera again on a background thread, as Loaded does, but leaves the
        /// selection unchanged.
        /// </summary>
        private async void btnInitializeCameras_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();
                    InitializeCameras(CancellationToken.None);
                });
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnShowImage_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var camera = SelectedCamera;
                // Any earlier preview in the view box is replaced.
                coCameraPreviewInViewBox.Content = camera.GetUIElementCameraPreview(null, null);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnShowControls_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var camera = SelectedCamera;
                var uiElement = camera.GetUIElementCameraParameters(userRightsEvaluator);
                var parentWindow = Window.GetWindow(this);
                // The window title is the serial number followed by the camera name, and the
                // window is opened non-modally over the parent window.
                var window = Utils.GetSimpleWindowClose(camera.SerialNumber + " - " + camera.Name, uiElement, parentWindow);
                window.Show();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnCalibrate_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var camera = SelectedCamera;
                // Only cameras that implement ICalibrationPropertiesConsumer get this control as
                // their provider; the calibration window opens for other cameras too.
                if (camera is ICalibrationPropertiesConsumer calibratable)
                {
                    calibratable.SetCalibrationProperties(this);
                }
                
                var uiElement = new UserControlCalibrationCamera { Camera = SelectedCamera };
                var parentWindow = Window.GetWindow(this);
                var window = Utils.GetSimpleWindowClose("Calibrate (" + camera.Description + ")", uiElement, parentWindow);
                window.Show();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnStartRecordingVideo_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var camera = SelectedCamera;
                // A new timestamped .avi name is used for each recording.
                var filename = SuggestMediaFilename(".avi");
                Utils.ReportProgress($"Recording video from '{camera.Name}' to '{filename}'");
                camera.StartRecordingVideo(filename);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnStopRecordingVideo_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Recording is stopped on whichever camera is selected at the time of the click.
                SelectedCamera.StopRecordingVideo();
                Utils.ReportProgress("Video recording stopped");
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
