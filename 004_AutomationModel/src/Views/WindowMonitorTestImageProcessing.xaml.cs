/*
 * A monitor window for an image processing test that can host a live camera preview and shows one
 * test result through bindable properties: offsets, hook angle, message, designation and a result
 * image path. Callers hand in the image processing service with LoadImageProcessingService, the
 * camera through LoadCameraPreview and each result through LoadWireDetectPosition, and both
 * loaders act only once the window is loaded. Whether the preview is shown is a static flag, so
 * every instance of this window shares it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using WELRORA.AutoFocusService.ServiceUI;
using WELRORA.CameraService.UI.BackwardsCompatibility;
using WELRORA.ImageProcessing.ServiceUI;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Views
{
    /// <summary>
    /// Interaktionslogik für WindowMonitorTestImageProcessing.xaml
    /// </summary>
    public partial class WindowMonitorTestImageProcessing : INotifyPropertyChanged
    {
        #region Private Properties

        /// <summary>
        /// Static backing field for CameraPreview, so toggling it on one window changes the setting
        /// for every other instance and for windows opened later in the process.
        /// </summary>
        private static bool ShowCameraPreview;
        private string CamSerialNumber { get; set; }

        // "IImageProcessingServiceUI" used for Halcon processing image
        private IImageProcessingServiceUI _imageProcessingUIService;

        // "ICameraServiceUi" used for Acquisition of the camera image
        private ICameraServiceUi _cameraApi;

        #endregion

        #region Public Properties

        private string _resultPicturePath;

        /// <summary>
        /// An instance wrapper over the static flag for binding; only the instance whose setter
        /// runs raises PropertyChanged.
        /// </summary>
        public bool CameraPreview
        {
            get
            {
                return WindowMonitorTestImageProcessing.ShowCameraPreview;
            }
            set
            {
                if (WindowMonitorTestImageProcessing.ShowCameraPreview != value)
                {
                    WindowMonitorTestImageProcessing.ShowCameraPreview = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the same path is set again, unlike
        /// the other properties here.
        /// </summary>
        public string ResultPicturePath
        {
            get
            {
                return this._resultPicturePath;
            }
            set
            {
                this._resultPicturePath = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Hidden until LoadWireDetectPosition receives a result while the window is loaded.
        /// </summary>
        private Visibility _showImageProcessingResult = Visibility.Collapsed;
        public Visibility ShowImageProcessingResult
        {
            get
            {
                return this._showImageProcessingResult;
            }
            set
            {
                if (this._showImageProcessingResult != value)
                {
                    this._showImageProcessingResult = value;
                    this.OnPropertyChanged();
                }
            }
        }

        private bool _performTest;
        public bool PerformTest
        {
            get
            {
                return _performTest;
            }
            set
            {
                if (_performTest != value)
                {
                    _performTest = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// DistX, DistY and HookAngle raise PropertyChanged only when the value changes, and the
        /// doubles are compared exactly.
        /// </summary>
        private double _distX;
        /// <summary>
        /// Distance X of tool tip from old position/new position
        /// </summary>
        public double DistX
        {
            get
            {
                return _distX;
            }
            set
            {
                if (_distX != value)
                {
                    _distX = value;
                    OnPropertyChanged();
                }
            }
        }

        private double _distY;
        /// <summary>
        /// Distance Y of tool tip from old position/new position.
        /// </summary>
        public double DistY
        {
            get
            {
                return _distY;
            }
            set
            {
                if (_distY != value)
                {
                    _distY = value;
                    OnPropertyChanged();
                }
            }
        }

        private double _hookAngle;
        /// <summary>
        /// Angle from old hook-angle to new hook-angle
        /// </summary>     
        public double HookAngle
        {
            get
            {
                return _hookAngle;
            }
            set
            {
                if (_hookAngle != value)
                {
                    _hookAngle = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _imageProcessingMessage;
        public string ImageProcessingMessage
        {
            get
            {
                return _imageProcessingMessage;
            }
            set
            {
                if (_imageProcessingMessage != value)
                {
                    _imageProcessingMessage = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _designation;
        public string Designation
        {
            get
            {
                return _designation;
            }
            set
            {
                if (_designation != value)
                {
                    _designation = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion

        #region Event INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Sets the title and the unit labels from the current angle and length presets; the labels
        /// are not updated if the presets change later.
        /// </summary>
        public WindowMonitorTestImageProcessing()
        {
            InitializeComponent();
            Title = AutomationModel.Resources.Test_image_processing;
            textAngle.Text = UnitAnglePreset.UnitInBrackets;
            textLengthUnit.Text = UnitLengthPreset.UnitInBrackets;
            CamSerialNumber = null;
        }

        public WindowMonitorTestImageProcessing(Window owner) : this()
        {
            Owner = owner;
        }
        #endregion

        #region INotifyPropertyChanged
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        /// <summary>
        /// Loads an IUiElementCameraPreview and shows it in mainWindowCameraMonitor.
        /// </summary>
        /// <param name="camera">A camera with functionality to supply a preview control.</param>
        public void LoadCameraPreview(ICameraServiceUi camera, ICameraFocusServiceUi cameraFocusService)
        {
            // A null camera leaves any existing preview and the stored camera untouched.
            if (camera == null)
            {
                return;
            }
            _cameraApi = camera;

            // Camera preview
            if (WindowMonitorTestImageProcessing.ShowCameraPreview)
            {
                #region Camera Preview with Model

                // Before the window is loaded, no preview is built and the content is cleared, so
                // the caller has to call this again after loading to get a preview.
                if (!IsLoaded)
                {

                    this.contCamera.Content = null;
                    return;

                }
                else if (contCamera.Content == null)
                {
                    // The preview control is built only when none is hosted yet, so repeated calls
                    // reuse the existing one.
                    contCamera.Content = _cameraApi.GetUiElementCameraPreview(cameraFocusService, null);
                }


                #endregion Camera Preview with Model   
            }
            else
            {
                // Kill any existing preview UI component.
                UnloadCameraPreview();
            }
        }


        /// <summary>
        /// Stops updating the image inside the unique preview instance of this session.
        /// </summary>
        public void UnloadCameraPreview()
        {
            // Closes the registered preview view only when a camera was loaded and the hosted
            // content is the camera preview control; the content is cleared in every case.
            if (_cameraApi != null && contCamera.Content is WELRORA.CameraService.UI.Views.UserControlCameraPreview userControlCameraPreviewWithModel)
            {
                WELRORA.CameraService.UI.Helper.CameraViewModelAndViewRegistration.CloseCameraPreviewView(_cameraApi);
            }
            this.contCamera.Content = null;
        }


        #region PublicMethods
        /// <summary>
        /// Must be called to load the Halcon image processing service.
        /// </summary>
        /// <param name="imageProcessingUIService">An image processing service for Halcon.</param>     
        public void LoadImageProcessingService(IImageProcessingServiceUI imageProcessingUIService)
        {
            // Must run before LoadWireDetectPosition on a loaded window, because that method reads
            // the result image path from this service without a null check.
            _imageProcessingUIService = imageProcessingUIService;
        }

        public void LoadWireDetectPosition(TestImageProcessingPosition tip)
        {
            if (tip == null)
            {
                // A null result hides the result panel, while the other result properties keep
                // their earlier values.
                ShowImageProcessingResult = Visibility.Collapsed;
                return;
            }

            // On a window that is not loaded yet, a non-null result is dropped without changing
            // any property.
            if (IsLoaded)
            {
                ShowImageProcessingResult = Visibility.Visible;
                PerformTest = tip.PerformTest;
                DistX = tip.DistX;
                DistY = tip.DistY;
                HookAngle = tip.HookAngle;
                ImageProcessingMessage = tip.ImageProcessingMessage;
                Designation = tip.Designation;
                // The title is rebuilt from the base text each time, so the designation never
                // piles up: for example, a designation of W1 gives the base title followed by "
                // W1".
                Title = AutomationModel.Resources.Test_image_processing + " " + Designation;

                // The path comes from the service, not from the result object.
                ResultPicturePath = _imageProcessingUIService.GetHalconResultImagePath();
            }
        }

        #endregion
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // Records the operator's click before closing, and any exception from Close goes to
            // the shared handler instead of propagating.
            Utils45.OperatorLogSend(this, nameof(buttonClose_Click));

            try
            {
                this.Close();

            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }
    }
}
