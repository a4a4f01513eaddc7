/*
 * Hosts a live camera preview, recognizes the active fiducial in camera frames, and runs stage
 * moves, focus searches and field-of-view calibration relative to it. The main constructor wires
 * the tester, the camera focus service and the camera, and defers building the preview overlay,
 * drawing tools and scroll-centering timer to Loaded; Unloaded tears them down again.
 * AnalyzeBitmap throttles real recognition to one run per 125 ms and caches the last result, and
 * the move and save buttons use the OffsetX and OffsetY it stores. Focus settings live in
 * _focusFindingModel and are kept in step with the focus service through its change events in both
 * directions. Button handlers push long operations onto background tasks through the tester's
 * PerformAction or PerformActionAsync, with cancellation sources held in fields.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MvvmFoundation.Wpf;
using WELRORA.AutoFocus.Models;
using WELRORA.BridgeInterfaces;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CameraService.UI;
using WELRORA.CameraService.UI.ViewModels;
using WELRORA.CameraService.UI.Views;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.GenICam;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlCameraAndFiducialRecognition.xaml
    /// </summary>
    public partial class UserControlCameraAndFiducialRecognition : UserControlNotifyPropertyChanged, IFiducialOffetProvider, SigmaInterfaces.IFiducialRecognitionHostWindow
    {
        ////// Constants
        private const String CamerasSettingsFileName = "settings.json";

        ////// Fields
        private readonly string _camerasFolderName = Path.Combine(Utils.BaseDir, "Cameras");
        /// <summary>
        /// Taken from the tester in the main constructor. It supplies and receives the fiducial
        /// focus model, the overrule flag and the per-camera focus area, and it raises the events
        /// this control reacts to.
        /// </summary>
        private WELRORA.AutoFocusService.ServiceUI.ICameraFocusServiceUi _cameraFocusService;
        /// <summary>
        /// Window title captured on Loaded before the camera id is appended, so that Unloaded can
        /// put the original title back.
        /// </summary>
        private string _originalCameraWindowTitle;
        private Window _parentWindow;
        /// <summary>
        /// Created and started on Loaded, stopped on Unloaded; each tick re-runs
        /// EvaluateScrollViewer so the image is re-centered after any size change.
        /// </summary>
        private DispatcherTimer _timerEvaluateScrollViewer;
        /// <summary>
        /// Last scrollable extents seen by EvaluateScrollViewer. They start at 0, so the first
        /// non-zero extent triggers a centering.
        /// </summary>
        private double _lastScrollableHeight;
        private double _lastScrollableWidth;
        /// <summary>
        /// Created per click by btnFindFocus_Click and by TakePictureEtc_Click, which share this
        /// field; each handler disposes it and sets it to null in its finally block.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSourceFindFocus;
        /// <summary>
        /// Used by the move-to-fiducial button and by the Z-axis fiducial search, which share this
        /// field.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSourceMoveToFiducial;
        /// <summary>
        /// May be null; btnSaveParameters_Click then saves nothing.
        /// </summary>
        private readonly IMustBeNotifiedWhenFiducialParametersSaved _mustBeNotifiedWhenFiducialParametersSaved;
        /// <summary>
        /// Minimum gap between two real recognitions in AnalyzeBitmap; 125 ms allows at most about
        /// eight analyses per second, and calls in between get cached values.
        /// </summary>
        private readonly TimeSpan _durationBetweenFiducialAnalysis = TimeSpan.FromMilliseconds(125);
        /// <summary>
        /// Null until the first real analysis; after that it is restarted at the end of each
        /// analysis, so the gap counts from when GetFiducial returned.
        /// </summary>
        private System.Diagnostics.Stopwatch _stopwatchAnalyzeFiducial;
        /// <summary>
        /// Last successful recognition result, returned by AnalyzeBitmap between throttled
        /// analyses. A failed recognition leaves these values unchanged.
        /// </summary>
        private double _fiducialLocationXInPixels;
        private double _fiducialLocationYInPixels;
        private double _fiducialAngle;
        /// <summary>
        /// The working focus settings. Replaced by InitializeFocusModel and
        /// OnFocusFindingModelChanged; changed in place by the property setters and
        /// OnFocusAreaChanged, which then push the whole object to the focus service.
        /// </summary>
        private FocusFindingModel _focusFindingModel = new FocusFindingModel();

        #region Instance creation ***********************************************

        /// <summary>
        /// Loads the XAML and makes the control its own binding source, so the XAML binds straight
        /// to the properties in the properties file. Exceptions are reported rather than thrown,
        /// which can leave the instance only partly set up.
        /// </summary>
        public UserControlCameraAndFiducialRecognition()
        {
            try
            {
                InitializeComponent();

                DataContext = this;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Chains to the main constructor with showCamera forced to true, then adds the XY
        /// table-map recording panel when it is requested.
        /// </summary>
        public UserControlCameraAndFiducialRecognition(
            ITester tester,
            IFiducialRecognitionApi fiducialRecognitionApi,
            ICameraServiceUi cameraApi,
            IMustBeNotifiedWhenFiducialParametersSaved mustBeNotifiedWhenFiducialParametersSaved,
            IUserRightsEvaluator userRightsEvaluator,
            bool showFiducial,
            bool showFiducialEditor,
            bool focusable,
            bool showXyTableMapRecording,
            string stageCalibratonDataDir,
            StagePosition stagePositionXyTableMapRecording,
            FocusFindingModel focusFindingModel = null) : this(
            tester,
            fiducialRecognitionApi,
            cameraApi,
            mustBeNotifiedWhenFiducialParametersSaved,
            userRightsEvaluator,
            showFiducial,
            showFiducialEditor,
            true,
            focusable,
            focusFindingModel: focusFindingModel)
        {
            // The value is set after the chained constructor has run, so the last-fiducial reload
            // in that constructor sees it as false; the reload is therefore done here.
            ShowXYTableMapRecording = showXyTableMapRecording;

            // Reloads the fiducial last stored by SetFiducial in table-map mode, so recording can
            // resume with the same pattern without selecting it again.
            if (showXyTableMapRecording)
            {
                try
                {
                    var fileName = Settings.Default.StageAccuracyLastFiducial;
                    if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                    {
                        // The bitmap is disposed as soon as UpdateCurrentlyActiveFiducial returns.
                        using (var image = new System.Drawing.Bitmap(fileName))
                        {
                            UpdateCurrentlyActiveFiducial(image);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed reload is only reported; the table-map control below is created
                    // anyway.
                    Utils.HandleException(ex, false);
                }
                // The table-map control receives this control together with the same tester,
                // recognition API and camera, and the calibration folder and stage position passed
                // in.
                placeHolderXYTableMapRecording.Content = new UserControlXYTableMap(
                    this,
                    tester,
                    fiducialRecognitionApi,
                    cameraApi,
                    stageCalibratonDataDir,
                    stagePositionXyTableMapRecording);
            }
        }

        /// <summary>
        /// Main constructor. A null camera throws before the try block and reaches the caller;
        /// every other failure is caught at the end and only reported, which leaves the control
        /// partly initialized.
        /// </summary>
        public UserControlCameraAndFiducialRecognition(
            ITester tester,
            IFiducialRecognitionApi fiducialRecognitionApi,
            ICameraServiceUi cameraApi,
            IMustBeNotifiedWhenFiducialParametersSaved mustBeNotifiedWhenFiducialParametersSaved,
            IUserRightsEvaluator userRightsEvaluator,
            bool showFiducial,
            bool showFiducialEditor,
            bool showCamera,
            bool focusable,
            FocusFindingModel focusFindingModel) : this()
        {
            if (cameraApi == null)
            {
                System.Diagnostics.Trace.WriteLine("Camera no longer available");
                throw new ArgumentNullException(nameof(cameraApi));
            }

            try
            {
                TesterSupportForFindingFiducial = tester;

                _cameraFocusService = tester.CameraFocusService;
                // Removing each handler before adding it keeps this instance from being subscribed
                // twice to the same service event.
                _cameraFocusService.RemoveOnFiducialFocusFindingModelChanged(OnFocusFindingModelChanged);
                _cameraFocusService.AddOnFiducialFocusFindingModelChanged(OnFocusFindingModelChanged);
                _cameraFocusService.RemoveOnFiducialOverruleSettingChanged(OnOverruleSettingChanged);
                _cameraFocusService.AddOnFiducialOverruleSettingChanged(OnOverruleSettingChanged);

                // IsBusy mirrors MachineBusy OR RunningAutomation, but only from the first change
                // of either property on; until then it keeps its default of false.
                tester.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(tester.MachineBusy) || e.PropertyName == nameof(tester.RunningAutomation))
                    {
                        IsBusy = tester.MachineBusy || tester.RunningAutomation;
                    }
                };
                FiducialRecognitionApi = fiducialRecognitionApi;
                Camera = cameraApi;
                _mustBeNotifiedWhenFiducialParametersSaved = mustBeNotifiedWhenFiducialParametersSaved;
                // A null evaluator is left unset here; Loaded then installs one that allows
                // nothing.
                if (userRightsEvaluator != null)
                {
                    UserRightsEvaluator = userRightsEvaluator;
                }

                ShowFiducial = showFiducial;
                ShowFiducialEditor = showFiducialEditor;
                ShowCamera = showCamera;
                CameraFocusable = focusable;
                AllowShowToolOverlay = cameraApi.GetAllowShowToolOverlay();
                // The exposure, lights and resolution panel is provided by the camera service.
                placeHolderExposure_Lights_Resolution.Content = cameraApi.GetUiElementExposureLightsResolution();

                // Must run after Camera is assigned, because InitializeFocusModel reads the
                // camera's serial number and image format.
                InitializeFocusModel(focusFindingModel);

                if (ShowXYTableMapRecording)
                {
                    var fileName = Settings.Default.StageAccuracyLastFiducial;
                    if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                    {
                        using (var image = new System.Drawing.Bitmap(fileName))
                        {
                            UpdateCurrentlyActiveFiducial(image);
                        }
                    }
                }

                // The tester also serves as the Z mover bound by the XAML.
                MoveZ = tester;

                ////// Fill the Parameter Editor Grid with useful content
                groupFiducialParameterEditor.Content = FiducialRecognitionApi.GetUserControlFiducialRecognitionParameters();

                // Runs on every Loaded event, so each reload of the control builds a fresh
                // overlay, fresh view models and a fresh timer. The window and visual tree are
                // only available from this point.
                Loaded += (_, _) =>
                {
                    try
                    {
                        if (showCamera)
                        {
                            var userControlCameraWithOverlay = new UserControlCameraWithOverlay();
                            userControlCameraWithOverlay.Initialize(cameraApi, tester, true, null, this, AngleProvider);

                            // The overlay goes into exactly one of the two hosts.
                            // GetViewModelCameraWithOverlay later looks in the host that FitImage
                            // selects, so placement and FitImage must agree.
                            if (FitImage)
                            {
                                coCameraPreviewInViewBox.Content = userControlCameraWithOverlay;
                            }
                            else
                            {
                                coCameraPreviewInScrollViewer.Content = userControlCameraWithOverlay;
                            }

                            // Starts on the focus-area tool. Fiducial selection is allowed only
                            // when the overrule setting was on at load time;
                            // OnOverruleSettingChanged later updates only CanDrawFocusArea.
                            ViewModelDrawingTools = new ViewModelDrawingTools(WELRORA.CameraService.UI.Helper.DrawingTool.FocusArea, canDrawFocusArea: true, canSelectFiducial: OverruleFocusSettings);
                            ViewModelDrawingTools.SetCameraPreview(GetViewModelCameraPreview(FitImage));
                            // Seeds the drawing with the current model's focus area.
                            // OnFocusAreaChanged writes any redrawn area back into the model and
                            // the service.
                            ViewModelDrawingTools.FocusArea = _focusFindingModel.FocusArea;
                            ViewModelDrawingTools.AddOnFocusAreaChangedHandler(OnFocusAreaChanged);

                            ViewModelCameraBrightness = new ViewModelCameraImageBrightness(cameraApi);
                            // When the overlay swaps its preview control, OnCameraPreviewChanged
                            // re-points the drawing tools and the format view model at the new
                            // preview.
                            GetViewModelCameraWithOverlay(FitImage)?.AddCameraPreviewChangedHandler(OnCameraPreviewChanged);

                            // Built after the drawing tools because it takes them as a constructor
                            // argument.
                            ViewModelCameraImageFormat = new ViewModelCameraImageFormat(
                                GetViewModelCameraPreview(FitImage),
                                ViewModelDrawingTools);
                        }

                        // Null when the control is not hosted in a window; the title handling
                        // below is then skipped.
                        _parentWindow = Window.GetWindow(this);
                        if (UserRightsEvaluator == null)
                        {
                            UserRightsEvaluator = UserRightsEvaluatorSimple.Create_UserRightsEvaluatorNothingAllowed(_parentWindow);
                        }
                        
                        if (_parentWindow != null && showCamera)
                        {
                            _originalCameraWindowTitle = _parentWindow.Title;
                            // The Contains check keeps repeated Loaded events from stacking
                            // suffixes. For example, a title "Camera" with id "A1" becomes "Camera
                            // (A1)" once.
                            if (!_parentWindow.Title.Contains(cameraApi.GetCameraId()))
                            {
                                _parentWindow.Title = _parentWindow.Title + $" ({cameraApi.GetCameraId()})";
                            }
                        }

                        // Centers right away instead of waiting for the first timer tick.
                        EvaluateScrollViewer();

                        ////// Initialize timer + Start
                        _timerEvaluateScrollViewer = new DispatcherTimer();
                        // Polling every 0.2 s catches layout changes that alter the scrollable
                        // extent.
                        _timerEvaluateScrollViewer.Interval = TimeSpan.FromSeconds(0.2);
                        _timerEvaluateScrollViewer.Tick += TimerEvaluateScrollViewer_Tick;
                        _timerEvaluateScrollViewer.Start();
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                };

                // Undoes Loaded in order: stop the timer, release the overlay from whichever host
                // holds it, restore the title, save settings, then detach the preview and
                // focus-area handlers.
                Unloaded += (_, _) =>
                {
                    try
                    {
                        if (_timerEvaluateScrollViewer != null)
                        {
                            _timerEvaluateScrollViewer.Stop();
                        }

                        if (coCameraPreviewInViewBox.Content is UserControlCameraWithOverlay userControlCameraWithOverlayAsInViewBox)
                        {
                            userControlCameraWithOverlayAsInViewBox.Deinitialize();
                        }
                        else if (coCameraPreviewInScrollViewer.Content is UserControlCameraWithOverlay userControlCameraWithOverlayAsInScrollViewer)
                        {
                            userControlCameraWithOverlayAsInScrollViewer.Deinitialize();
                        }

                        // An ArgumentException while restoring the title is reported and does not
                        // stop the rest of the teardown.
                        if (_parentWindow != null && showCamera)
                        {
                            try
                            {
                                _parentWindow.Title = _originalCameraWindowTitle;
                            }
                            catch (ArgumentException aex)
                            {
                                Utils.HandleException(aex, false);
                            }
                        }

                        // Persists application settings, including a path written by SetFiducial.
                        Settings.Default.Save();

                        GetViewModelCameraWithOverlay(FitImage)?.RemoveCameraPreviewChangedHandler(OnCameraPreviewChanged);

                        ViewModelDrawingTools.UnsetCameraPreview();
                        ViewModelDrawingTools.RemoveOnFocusAreaChangedHandler(OnFocusAreaChanged);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                };
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Raised by the focus service. The model is replaced with the service's copy right away;
        /// the property notifications and the focus-area redraw are routed through the dispatcher
        /// because they touch bound UI.
        /// </summary>
        private void OnFocusFindingModelChanged(object sender, EventArgs e)
        {
            _focusFindingModel = _cameraFocusService.GetFiducialFocusSettings();
            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                OnPropertyChanged(nameof(MaximumSearchDistance));
                OnPropertyChanged(nameof(DistanceBetweenConsecutiveFrames));

                GetViewModelCameraPreview(FitImage)?.EvaluateFocusArea(_focusFindingModel.FocusArea);
            }, nameof(OnFocusFindingModelChanged));
        }

        /// <summary>
        /// Writes the backing field instead of the OverruleFocusSettings property, so the value
        /// read from the service is not sent back to it through the property setter.
        /// </summary>
        private void OnOverruleSettingChanged(object sender, EventArgs e)
        {
            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                _overruleFocusSettings = _cameraFocusService.GetFiducialOverruleSetting();

                if (ViewModelDrawingTools != null)
                {
                    ViewModelDrawingTools.CanDrawFocusArea = _overruleFocusSettings;
                }

                OnPropertyChanged(nameof(OverruleFocusSettings));
            }, nameof(OnOverruleSettingChanged));
        }

        /// <summary>
        /// Takes the freshly drawn area, stamps it with the camera's default image format, and
        /// stores the whole model as the fiducial focus settings in the service.
        /// </summary>
        private void OnFocusAreaChanged(object sender, EventArgs e)
        {
            _focusFindingModel.FocusArea = ViewModelDrawingTools.FocusArea;
            _focusFindingModel.ImageFormat = Camera.GetDefaultImageFormat();
            _cameraFocusService.SetFiducialFocusSettings(_focusFindingModel);
        }

        /// <summary>
        /// Priority is the model passed in, then the service's fiducial settings, then per-camera
        /// values from the service, where a missing distance becomes 0. A model with no focus area
        /// keeps its object but has all four fields overwritten with the per-camera values. A model
        /// with a focus area keeps its values except the image format, which is refreshed from the
        /// camera. The passed-in object is changed in place, not copied.
        /// </summary>
        private void InitializeFocusModel(FocusFindingModel focusFindingModel)
        {
            if (focusFindingModel == null)
            {
                focusFindingModel = _cameraFocusService.GetFiducialFocusSettings();
            }

            var cameraId = Camera.GetSerialNumber();
            var testerFocusFindingModel = new FocusFindingModel
            {
                MaximumSearchDistance = _cameraFocusService.GetMaximumSearchDistance(cameraId) ?? 0,
                DistanceBetweenConsecutiveFrames = _cameraFocusService.GetDistanceBetweenConsecutiveFrames(cameraId) ?? 0,
                FocusArea = _cameraFocusService.GetFocusArea(cameraId),
                ImageFormat = Camera.GetImageFormat()
            };

            if (focusFindingModel == null)
            {
                _focusFindingModel = testerFocusFindingModel;
            }
            else if (focusFindingModel.FocusArea == null)
            {
                _focusFindingModel = focusFindingModel;
                _focusFindingModel.MaximumSearchDistance = testerFocusFindingModel.MaximumSearchDistance;
                _focusFindingModel.DistanceBetweenConsecutiveFrames = testerFocusFindingModel.DistanceBetweenConsecutiveFrames;
                _focusFindingModel.FocusArea = testerFocusFindingModel.FocusArea;
                _focusFindingModel.ImageFormat = testerFocusFindingModel.ImageFormat;
            }
            else
            {
                _focusFindingModel = focusFindingModel;
                _focusFindingModel.ImageFormat = Camera.GetImageFormat();
            }

            // Goes through the property setter. Because the field starts false, a true value from
            // the service is also written back to it.
            OverruleFocusSettings = _cameraFocusService.GetFiducialOverruleSetting();
        }

        /// <summary>
        /// Returns the DataContext of the overlay in the chosen host, or null when that host is
        /// empty. The casts throw if the host holds something other than a UserControl whose
        /// DataContext is a ViewModelCameraWithOverlay.
        /// </summary>
        private ViewModelCameraWithOverlay GetViewModelCameraWithOverlay(bool inViewBox)
        {
            var everything_plate_processing_view_model_plate_processing = inViewBox ?
                ((UserControl)coCameraPreviewInViewBox?.Content) :
                ((UserControl)coCameraPreviewInScrollViewer?.Content);

            return (ViewModelCameraWithOverlay)everything_plate_processing_view_model_plate_processing?.DataContext;
        }

        /// <summary>
        /// Goes one level deeper, to the preview control inside the overlay. Returns null when
        /// there is no overlay view model or its preview is not a FrameworkElement.
        /// </summary>
        private ViewModelCameraPreview GetViewModelCameraPreview(bool inViewBox)
        {
            var viewModelCameraWithOverlay = GetViewModelCameraWithOverlay(inViewBox);
            if (viewModelCameraWithOverlay != null)
            {
                if (viewModelCameraWithOverlay.CameraPreviewControl is FrameworkElement frameworkElementCameraPreview)
                {
                    return (ViewModelCameraPreview)frameworkElementCameraPreview.DataContext;
                }
            }

            return null;
        }

        private void TimerEvaluateScrollViewer_Tick(object sender, EventArgs e)
        {
            EvaluateScrollViewer();
        }

        /// <summary>
        /// Moves the stage by the negated offset that AnalyzeBitmap last stored, in the meters
        /// produced by CalculateOffsetInMeters.
        /// </summary>
        private void GotoFiducial()
        {
            TesterSupportForFindingFiducial.MoveXY(-OffsetX, -OffsetY);
        }

        /// <summary>
        /// Does nothing in fit mode. Otherwise it scrolls to the middle, but only when the
        /// scrollable extent has changed; for example, a ScrollableHeight of 600 gives a vertical
        /// offset of 300. Manual scrolling is kept until the next size change.
        /// </summary>
        private void EvaluateScrollViewer()
        {
            if (FitImage)
            {
                return;
            }

            if (_lastScrollableHeight != scrollViewerCameraImage.ScrollableHeight || _lastScrollableWidth != scrollViewerCameraImage.ScrollableWidth)
            {
                // Center the fiducial in the scrollviewer
                scrollViewerCameraImage.ScrollToVerticalOffset(scrollViewerCameraImage.ScrollableHeight / 2);
                scrollViewerCameraImage.ScrollToHorizontalOffset(scrollViewerCameraImage.ScrollableWidth / 2);

                _lastScrollableHeight = scrollViewerCameraImage.ScrollableHeight;
                _lastScrollableWidth = scrollViewerCameraImage.ScrollableWidth;
            }
        }

        /// <summary>
        /// Clearing ValidFiducialSet makes AnalyzeBitmap report no fiducial. EnableFiducialTracking
        /// only shows the panels again and leaves that flag as it is.
        /// </summary>
        public void DisableFiducialTracking()
        {
            ShowFiducial = false;
            ShowFiducialEditor = false;
            if (FiducialRecognitionApi != null)
            {
                FiducialRecognitionApi.ValidFiducialSet = false;
            }
        }

        public void EnableFiducialTracking()
        {
            ShowFiducial = true;
            ShowFiducialEditor = true;
        }

        /// <summary>
        /// All outputs start at zero, and the method returns false when no valid fiducial is set.
        /// Otherwise the width and height are filled in on every call, but recognition runs only on
        /// the first call or once 125 ms have passed. For example, calls at 0, 50 and 130 ms
        /// analyze at 0 and 130, while the call at 50 gets the cached location, angle and certainty
        /// along with the previous FiducialRecognized. When recognition fails, the outputs hold
        /// whatever GetFiducial wrote and the cache keeps the older values.
        /// </summary>
        public bool AnalyzeBitmap(System.Drawing.Bitmap bitmap, ICameraServiceUi camera, double pixelSizeX, double pixelSizeY, out double fiducialLocationXInPixels, out double fiducialLocationYInPixels, out double fiducialAngle, out double recognitionCertainty, out int fiducialWidth, out int fiducialHeight)
        {
            fiducialLocationXInPixels = 0;
            fiducialLocationYInPixels = 0;
            fiducialAngle = 0;
            recognitionCertainty = 0;
            fiducialWidth = 0;
            fiducialHeight = 0;

            if (FiducialRecognitionApi != null && FiducialRecognitionApi.ValidFiducialSet)
            {
                fiducialWidth = FiducialRecognitionApi.WidthActiveFiducial;
                fiducialHeight = FiducialRecognitionApi.HeightActiveFiducial;

                if (_stopwatchAnalyzeFiducial == null || _stopwatchAnalyzeFiducial.Elapsed > _durationBetweenFiducialAnalysis)
                {
                    if (FiducialRecognitionApi.GetFiducial(bitmap, out fiducialLocationXInPixels, out fiducialLocationYInPixels, out fiducialAngle, out recognitionCertainty, out _))
                    {
                        ////// Cache results to make sure that the UI remains responsive
                        _fiducialLocationXInPixels = fiducialLocationXInPixels;
                        _fiducialLocationYInPixels = fiducialLocationYInPixels;
                        _fiducialAngle = fiducialAngle;

                        RecognitionCertainty = recognitionCertainty;

                        Double offsetX, offsetY;
                        // Converts the pixel location, relative to the image size, into an offset
                        // in meters using the per-axis pixel sizes. The camera then corrects the
                        // sign for image flipping, changing offsetX and offsetY in place.
                        FiducialRecognitionImpl.FindFiducialHelper.CalculateOffsetInMeters(fiducialLocationXInPixels, fiducialLocationYInPixels, bitmap.Width, bitmap.Height, pixelSizeX, pixelSizeY, out offsetX, out offsetY);
                        camera.CorrectPixelLocationsFiducialsForFlipping(ref offsetX, ref offsetY);

                        OffsetX = offsetX;
                        OffsetY = offsetY;

                        FiducialRecognized = true;
                    }
                    else
                    {
                        FiducialRecognized = false;
                    }

                    // The stopwatch restarts after both success and failure, so a failed frame
                    // also starts a new 125 ms wait.
                    if (_stopwatchAnalyzeFiducial == null)
                    {
                        _stopwatchAnalyzeFiducial = System.Diagnostics.Stopwatch.StartNew();
                    }
                    else
                    {
                        _stopwatchAnalyzeFiducial.Restart();
                    }
                }
                else
                {
                    fiducialLocationXInPixels = _fiducialLocationXInPixels;
                    fiducialLocationYInPixels = _fiducialLocationYInPixels;
                    fiducialAngle = _fiducialAngle;
                    recognitionCertainty = RecognitionCertainty;
                }
            }
            else
            {
                FiducialRecognized = false;
            }

            return FiducialRecognized;
        }

        /// <summary>
        /// Clips the selection to the bitmap bounds first; a rectangle lying wholly outside leaves
        /// nothing and is only logged. The cut-out becomes the active fiducial, and in table-map
        /// mode it is also saved as a PNG whose path goes into settings so that the table-map
        /// constructor can reload it.
        /// </summary>
        public void SetFiducial(System.Drawing.Bitmap bitmap, System.Drawing.Rectangle rectangle)
        {
            var rectangleLeftToDo = ImageUtils.ClipRectangle(bitmap.Width, bitmap.Height, rectangle);

            if (rectangleLeftToDo.Width > 0 && rectangleLeftToDo.Height > 0)
            {
                Trace.WriteLine($"Cutting rectangle {rectangleLeftToDo} from bitmap with width = {bitmap.Width} and height = {bitmap.Height}");

                var bitmapSelection = bitmap.Clone(rectangleLeftToDo, bitmap.PixelFormat);
                if (bitmapSelection != null)
                {
                    UpdateCurrentlyActiveFiducial(bitmapSelection);

                    if (ShowXYTableMapRecording)
                    {
                        var fileName = Path.Combine(Utils.GetTempDirectory(), "LastFiducialUsedForTableMap.png");
                        bitmapSelection.Save(fileName);
                        Settings.Default.StageAccuracyLastFiducial = fileName;
                        Settings.Default.Save();
                    }
                }
            }
            else
            {
                System.Diagnostics.Trace.WriteLine($"selectionRectangleFiducial has not been set");
            }
        }

        /// <summary>
        /// Only ImageProcessingException is caught and reported; any other exception from
        /// SetFiducial reaches the caller.
        /// </summary>
        private void UpdateCurrentlyActiveFiducial(System.Drawing.Bitmap bmFiducial)
        {
            Utils45.LogFunctionCall(this, "UpdateCurrentlyActiveFiducial");

            try
            {
                FiducialRecognitionApi.SetFiducial(bmFiducial);
            }
            catch (ImageProcessingException aex)
            {
                Utils.HandleException(aex, false);
            }
        }

        /// <summary>
        /// Ignored unless the last analysis recognized the fiducial. The move runs on a background
        /// task under the tester's PerformAction with a fresh token. Because of
        /// ConfigureAwait(false), the finally block may run off the UI thread.
        /// </summary>
        private async void btnMoveToFiducial_Click(object sender, RoutedEventArgs e)
        {
            this.OperatorLogSend(nameof(btnMoveToFiducial_Click));

            if (!FiducialRecognized)
            {
                System.Diagnostics.Trace.WriteLine("  ... ignoring, fiducial not recognized");
                return;
            }

            try
            {
                _cancellationTokenSourceMoveToFiducial = new CancellationTokenSource();

                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Go to fiducial", nameof(btnMoveToFiducial_Click));

                    TesterSupportForFindingFiducial.PerformAction(
                        () =>
                        {
                            GotoFiducial();
                        },
                        _cancellationTokenSourceMoveToFiducial.Token
                    );
                }, _cancellationTokenSourceMoveToFiducial.Token).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
            finally
            {
                _cancellationTokenSourceMoveToFiducial?.Dispose();
                _cancellationTokenSourceMoveToFiducial = null;
            }
        }

        /// <summary>
        /// The window is looked up before Task.Run, because WPF elements may only be accessed from
        /// the thread that owns them.
        /// </summary>
        private async void btnFinetuneOffset_Click(object sender, RoutedEventArgs e)
        {
            this.OperatorLogSend(nameof(btnFinetuneOffset_Click));

            try
            {
                var parentWindow = Window.GetWindow(this);

                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Finetuning and saving offset", nameof(btnFinetuneOffset_Click));

                    TesterSupportForFindingFiducial.FinetuneOffset(parentWindow);
                }).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        /// <summary>
        /// Saves the camera's stored focus area and swaps in the drawn one for the search; the
        /// finally block puts the saved area back, so the drawn area applies only to this run. The
        /// focus area is hidden while the search runs and shown again on success or failure.
        /// </summary>
        private async void btnFindFocus_Click(object sender, RoutedEventArgs e)
        {
            this.OperatorLogSend(nameof(btnFindFocus_Click));

            var currentFocusArea = _cameraFocusService.GetFocusArea(Camera.GetSerialNumber());
            _cameraFocusService.SetFocusArea(Camera.GetSerialNumber(), ViewModelDrawingTools.FocusArea);

            try
            {
                TaskServices.PerformInvokeDispatcherAction(() =>
                {
                    UpdateFocusAreaVisibility(false);
                }, nameof(btnFindFocus_Click));

                _cancellationTokenSourceFindFocus = new CancellationTokenSource();

                var cancellationToken = _cancellationTokenSourceFindFocus.Token;

                // StartNew with an async lambda returns a task of a task; Unwrap makes the await
                // wait for the whole search, so the finally block does not restore the focus area
                // while the search is still running. LongRunning asks the scheduler for a
                // dedicated thread.
                await Task.Factory.StartNew(
                    async () =>
                        {
                            Utils45.LogStartBackgroundTask(this, "Find focus", nameof(btnFindFocus_Click));

                            await TesterSupportForFindingFiducial.PerformActionAsync(async () =>
                            {
                                await TesterSupportForFindingFiducial.FindFocusUnconditionallyAsync(Camera, cancellationToken).ConfigureAwait(false);

                                TaskServices.PerformInvokeDispatcherAction(() =>
                                {
                                    UpdateFocusAreaVisibility(true);
                                }, nameof(btnFindFocus_Click));
                            }, cancellationToken).ConfigureAwait(false);
                        },
                    cancellationToken,
                    TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                    TaskScheduler.Default
                ).Unwrap().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);

                TaskServices.PerformInvokeDispatcherAction(() =>
                {
                    UpdateFocusAreaVisibility(true);
                }, nameof(btnFindFocus_Click));
            }
            finally
            {
                _cameraFocusService.SetFocusArea(Camera.GetSerialNumber(), currentFocusArea);
                _cancellationTokenSourceFindFocus?.Dispose();
                _cancellationTokenSourceFindFocus = null;
            }
        }

        /// <summary>
        /// Does nothing when no preview view model can be found.
        /// </summary>
        private void UpdateFocusAreaVisibility(bool isVisible)
        {
            var viewModelCameraPreview = GetViewModelCameraPreview(FitImage);
            if (viewModelCameraPreview != null)
            {
                viewModelCameraPreview.IsFocusAreaVisible = isVisible;
            }
        }

        /// <summary>
        /// Opens the camera's parameter panel as a modal dialog owned by this control's window.
        /// </summary>
        private void btnShowCameraParameters_Click(object sender, RoutedEventArgs e)
        {
            this.OperatorLogSend(nameof(btnShowCameraParameters_Click));

            try
            {
                var userControl = Camera.GetUiElementCameraParameters();

                // Launch the dialog :
                var window = Utils.GetSimpleWindowClose(WELRORA.CoreCondorSigma.Resources.Camera_parameters, userControl, Window.GetWindow(this), true);
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.ShowDialog();
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        /// <summary>
        /// Gathers the exposure parameters, the recognition parameters, the fiducial bytes and the
        /// current offsets, and hands them to the notifier. The offsets are those from the last
        /// successful analysis.
        /// </summary>
        private void btnSaveParameters_Click(object sender, RoutedEventArgs e)
        {
            this.OperatorLogSend(nameof(btnSaveParameters_Click));

            try
            {
                var exposureParameters = Camera.GetExposureParameters();
                var fiducialRecognitionParameters = FiducialRecognitionApi.GetFiducialRecognitionParameters();
                var bitmap = FiducialRecognitionApi.FiducialByteArray;

                if (_mustBeNotifiedWhenFiducialParametersSaved != null)
                {
                    Utils.ReportProgress("Saving fiducial parameters ...");
                    _mustBeNotifiedWhenFiducialParametersSaved.FiducialParametersSaved(exposureParameters, fiducialRecognitionParameters, bitmap, OffsetX, OffsetY);
                    Utils.ReportProgress("Fiducial parameters saved");
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        /// <summary>
        /// Converts meters to micrometers with one decimal, using the invariant culture; for
        /// example, 1.25e-5 m is logged as 12.5.
        /// </summary>
        private void btnLogOffset_Click(object sender, RoutedEventArgs e)
        {
            this.OperatorLogSend(nameof(btnLogOffset_Click));

            try
            {
                System.Diagnostics.Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Offset = ({0:F1}, {1:F1}) [µm]", 1e6 * OffsetX, 1e6 * OffsetY));
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        /// <summary>
        /// Disables the window, runs the calibration on a background task, and re-enables the
        /// window in the finally block, including after the early return when the mode check fails.
        /// Dialogs go through a synchronous dispatcher Invoke, so the background task waits for the
        /// operator's answer.
        /// </summary>
        private async void AutoDetermineFoV_Click(object sender, RoutedEventArgs e)
        {
            void ExecuteInUiThread(Action action)
            {
                Application.Current.Dispatcher.Invoke(action);
            }

            void ReEnableWindow()
            {
                ExecuteInUiThread(() =>
                {
                    var window = Window.GetWindow(this);
                    if (window != null)
                    {
                        window.IsEnabled = true;
                    }
                });
            }

            Window.GetWindow(this).IsEnabled = false;
            this.OperatorLogSend(nameof(AutoDetermineFoV_Click));
            await Task.Run(async () =>
            {
                try
                {
                    long XUsedInPixels, XMaxInPixels, YUsedInPixels, YMaxInPixels;
                    ImageFormatSettings imageFormatSettings;

                    try
                    {
                        var dictionaryImageFormat = Camera.GetImageFormatSettings();
                        imageFormatSettings = dictionaryImageFormat[Camera.GetImageFormat()];

                        Camera.GetParameterValue(GenICamParameterId.Width, out XUsedInPixels);
                        Camera.GetParameterValue(GenICamParameterId.Height, out YUsedInPixels);
                        Camera.GetParameterValue(GenICamParameterId.WidthMax, out XMaxInPixels);
                        Camera.GetParameterValue(GenICamParameterId.HeightMax, out YMaxInPixels);

                        var subSamplingFactor = imageFormatSettings.SubSamplingFactor;
                        
                        // The field-of-view factor is the subsampling factor times the used size,
                        // divided by the maximum size. For example, 1024 of 2048 pixels with
                        // subsampling 1 gives 0.5, and 1024 of 2048 with subsampling 2 gives 1.0.
                        var currentFovFactorX = (double)(subSamplingFactor * XUsedInPixels) / XMaxInPixels;
                        var currentFovFactorY = (double)(subSamplingFactor * YUsedInPixels) / YMaxInPixels;

                        // Rejects the mode when (a factor is below 0.5 or subsampling is not 1)
                        // and (a truncated factor is not 1 or subsampling is above 2). For
                        // example, 2048/2048 at subsampling 1 passes, 1024/2048 at subsampling 1
                        // passes, 1024/2048 at subsampling 2 passes with factor 1.0, 512/2048 at
                        // subsampling 1 fails with factor 0.25, and subsampling 4 fails.
                        if (
                            (currentFovFactorX < 0.5 ||
                             currentFovFactorY < 0.5 ||
                             subSamplingFactor != 1) &&
                                ((int) currentFovFactorX != 1 ||
                                 (int) currentFovFactorY != 1 ||
                                 subSamplingFactor > 2))
                        {
                            ExecuteInUiThread(() =>
                            {
                                Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), "Please set the camera to 50% or higher field of view mode, and high or full resolution.", false);
                            });
                            return;
                        }

                        double fieldOfViewX = 0;
                        double fieldOfViewY = 0;
                        string exceptionMessage = null;

                        Utils45.LogStartBackgroundTask(null, "AutoDetermineFoV_Click");
                        try
                        {
                            await TesterSupportForFindingFiducial.PerformActionAsync(async () =>
                            {
                                var autoFovFinder = new FiducialRecognitionImpl.AutoFovFinderImpl();

                                // Uses CancellationToken.None, so this search cannot be cancelled
                                // from this control.
                                var tuple = await autoFovFinder.DetermineFovAsync((ITesterSupportForFindingFiducial)TesterSupportForFindingFiducial, Camera, FiducialRecognitionApi, CancellationToken.None).ConfigureAwait(false);
                                fieldOfViewX = tuple.Item1;
                                fieldOfViewY = tuple.Item2;
                            }, CancellationToken.None).ConfigureAwait(false);
                        }
                        catch (Exception exception)
                        {
                            // Only the message is kept; it is checked on the UI thread to choose
                            // between the failure box and the store prompt.
                            exceptionMessage = exception.Message;
                            Utils.HandleException(exception, false);
                        }

                        ExecuteInUiThread(() =>
                        {
                            if (exceptionMessage != null)
                            {
                                Utils.MessageBoxImpl.MessageBoxFail(Window.GetWindow(this), string.Format("An error occured while trying to calculate the 'max field of view'." + Environment.NewLine + Environment.NewLine + "Please make sure to select a fiducial that is:" + Environment.NewLine + " - Centered in the camera image" + Environment.NewLine + " - Stand alone" + Environment.NewLine + " - Unique in appearance"));
                            }
                            else
                            {
                                var currentFieldOfViewX = Camera.GetCurrentFieldOfViewWidth();
                                var currentFieldOfViewY = Camera.GetCurrentFieldOfViewHeight();
                                // Both values are scaled back to the full sensor by dividing by
                                // the factor; for example, a current width of 2 mm at factor 0.5
                                // shows as 4000.0 µm. The prompt defaults to No.
                                var question = string.Format(CultureInfo.CurrentCulture, "Current 'max field of view' = ({0:F1} [µm], {1:F1} [µm]).", 1e6 * currentFieldOfViewX / currentFovFactorX, 1e6 * currentFieldOfViewY / currentFovFactorY) + Environment.NewLine +
                                               string.Format(CultureInfo.CurrentCulture, "Newly calculated 'max field of view' = ({0:F1} [µm], {1:F1} [µm])." + Environment.NewLine + "Store?", 1e6 * fieldOfViewX / currentFovFactorX, 1e6 * fieldOfViewY / currentFovFactorY);

                                if (Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), question, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                                {
                                    // Stores the new maximum field of view, then writes the
                                    // settings file under the Cameras folder, in a subfolder named
                                    // after the camera's serial number.
                                    Camera.SetMaxFieldOfViewWidth(fieldOfViewX / currentFovFactorX);
                                    Camera.SetMaxFieldOfViewHeight(fieldOfViewY / currentFovFactorY);

                                    // Camera settings are stored on disk as soon as the operator agrees to store the newly calculated settings.
                                    var fileNameCameraSettings = Path.Combine(_camerasFolderName, _camera.GetSerialNumber(), CamerasSettingsFileName);
                                    Camera.SaveSettings(fileNameCameraSettings);
                                }
                            }
                        });
                    }
                    catch (Exception exception)
                    {
                        Utils.HandleException(exception, false);
                        return;
                    }
                }
                finally
                {
                    ReEnableWindow();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Moves the same overlay between the two hosts, clearing the old host first because a WPF
        /// element can have only one parent. The preview-changed handler is then removed and added
        /// again on the overlay's view model, looked up in its new host, so it is attached exactly
        /// once.
        /// </summary>
        private void btnFitImage_Click(object sender, RoutedEventArgs e)
        {
            this.OperatorLogSend(nameof(btnFitImage_Click));

            try
            {
                FitImage = !FitImage;

                if (FitImage)
                {
                    var content = coCameraPreviewInScrollViewer.Content;
                    coCameraPreviewInScrollViewer.Content = null;
                    coCameraPreviewInViewBox.Content = content;
                }
                else
                {
                    var content = coCameraPreviewInViewBox.Content;
                    coCameraPreviewInViewBox.Content = null;
                    coCameraPreviewInScrollViewer.Content = content;
                }

                var viewModelCameraWithOverlay = GetViewModelCameraWithOverlay(FitImage);
                viewModelCameraWithOverlay.RemoveCameraPreviewChangedHandler(OnCameraPreviewChanged);
                viewModelCameraWithOverlay.AddCameraPreviewChangedHandler(OnCameraPreviewChanged);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        /// <summary>
        /// Re-points the drawing tools and the image-format view model at the current preview, and
        /// copies the selected drawing tool into it.
        /// </summary>
        private void OnCameraPreviewChanged(object sender, EventArgs eventargs)
        {
            var viewModelCameraPreview = GetViewModelCameraPreview(FitImage);

            if (viewModelCameraPreview != null)
            {
                ViewModelDrawingTools.SetCameraPreview(viewModelCameraPreview);
                ViewModelCameraImageFormat.SetCameraPreview(viewModelCameraPreview);
                viewModelCameraPreview.SelectedDrawingTool = ViewModelDrawingTools.DrawingTool;
            }
        }

        /// <summary>
        /// Opens a non-modal monitor. The tester is passed as IFiducialSink, which is null if it
        /// does not implement that interface.
        /// </summary>
        private void ShowFiducialRecognitionMonitor_Click(object sender, RoutedEventArgs e)
        {
            this.OperatorLogSend(nameof(ShowFiducialRecognitionMonitor_Click));

            try
            {
                var content = new UserControlMonitorFiducialRecognitionProgress(TesterSupportForFindingFiducial as IFiducialSink);
                Utils.GetSimpleWindowClose("Fiducial recognition monitor", content, Window.GetWindow(this), false)
                    .Show();
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        /// <summary>
        /// Shares the find-focus cancellation field. It does nothing when the tester is not an
        /// ITester.
        /// </summary>
        private async void TakePictureEtc_Click(object sender, RoutedEventArgs e)
        {
            _cancellationTokenSourceFindFocus = new CancellationTokenSource();

            try
            {
                var tester = TesterSupportForFindingFiducial as ITester;
                if (tester != null)
                {
                    await tester.TakePictureGetOffsetOfFiducialInInMetersAsync(_cancellationTokenSourceFindFocus.Token, Camera).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
            finally
            {
                _cancellationTokenSourceFindFocus?.Dispose();
                _cancellationTokenSourceFindFocus = null;
            }
        }

        #endregion // Instance creation

        /// <summary>
        /// Runs only when the tester also implements IFindFiducialApi; it moves the Z stage until
        /// the fiducial is found. Errors inside the background task are reported there, so the
        /// outer catch mostly sees setup failures.
        /// </summary>
        private async void BtnFindFiducialByMovingZAxis_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double xOffset = double.NaN;
                double yOffset = double.NaN;
                // The using block disposes the token source once the awaited task completes.
                using (this._cancellationTokenSourceMoveToFiducial = new CancellationTokenSource())
                {
                    ITesterSupportForFindingFiducial testerSupportForFindingFiducial = TesterSupportForFindingFiducial;
                    SharedClasses.IFindFiducialApi fiducialApi = testerSupportForFindingFiducial as SharedClasses.IFindFiducialApi;

                    if (fiducialApi != null)
                    {
                        await Task.Run(() =>
                        {
                            Utils45.LogStartBackgroundTask(null, "BtnFindFiducialByMovingZAxis_Click");

                            try
                            {
                                TesterSupportForFindingFiducial.PerformAction(
                                    () =>
                                    {
                                        fiducialApi.MoveZStageUntilFiducialFound(_cancellationTokenSourceMoveToFiducial.Token, this.FiducialRecognitionApi, Camera, out xOffset, out yOffset);
                                    },
                                   _cancellationTokenSourceMoveToFiducial.Token
                                );
                            }
                            catch (Exception exception)
                            {
                                Utils.HandleException(exception, false);
                            }
                        }).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        /// <summary>
        /// Reads three files that share the base name of pathName with different extensions; for
        /// example, "fid.dat" leads to fid.exposureParameters, fid.fiducialRecognitionParameters
        /// and fid.bitmap. A missing file throws from File.ReadAllBytes.
        /// </summary>
        private static void ReadFiducialParametersFromFile(string pathName, out byte[] exposureParameters, out byte[] fiducialRecognitionParameters, out byte[] bitmap)
        {
            Utils45.LogFunctionCallSmart(nameof(ReadFiducialParametersFromFile));

            pathName = Path.ChangeExtension(pathName, "exposureParameters");
            System.Diagnostics.Trace.WriteLine($"Reading '{pathName}'");
            exposureParameters = File.ReadAllBytes(pathName);

            pathName = Path.ChangeExtension(pathName, "fiducialRecognitionParameters");
            System.Diagnostics.Trace.WriteLine($"Reading '{pathName}'");
            fiducialRecognitionParameters = File.ReadAllBytes(pathName);

            pathName = Path.ChangeExtension(pathName, "bitmap");
            System.Diagnostics.Trace.WriteLine($"Reading '{pathName}'");
            bitmap = File.ReadAllBytes(pathName);
        }

        /// <summary>
        /// Writes the same three files that ReadFiducialParametersFromFile reads, overwriting any
        /// existing ones.
        /// </summary>
        internal static void SaveFiducialParametersToFile(string pathName, byte[] exposureParameters, byte[] fiducialRecognitionParameters, byte[] bitmap)
        {
            Utils45.LogFunctionCallSmart(nameof(SaveFiducialParametersToFile));

            Utils.ReportProgress($"Saving fiducial parameters to '{pathName}' ...");

            pathName = Path.ChangeExtension(pathName, "exposureParameters");
            System.Diagnostics.Trace.WriteLine($"Writing '{pathName}'");
            File.WriteAllBytes(pathName, exposureParameters);

            pathName = Path.ChangeExtension(pathName, "fiducialRecognitionParameters");
            System.Diagnostics.Trace.WriteLine($"Writing '{pathName}'");
            File.WriteAllBytes(pathName, fiducialRecognitionParameters);

            pathName = Path.ChangeExtension(pathName, "bitmap");
            File.WriteAllBytes(pathName, bitmap);
            System.Diagnostics.Trace.WriteLine($"Writing '{pathName}'");

            // pathName now holds the .bitmap name, so the final progress message shows that path.
            Utils.ReportProgress($"Fiducial parameters saved to '{pathName}'");
        }
    }
}
