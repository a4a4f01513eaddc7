/*
 * Shows a live preview for one camera and lets the operator find focus, take pictures, record
 * video, fine-tune the stage offset and open relative-move controls. The hardware work is handed
 * to a CoreCondorSigma instance, which serves as camera control, Z mover and DataContext at once.
 * A static dictionary keyed by camera serial number blocks a second window for a camera that is
 * already registered: the constructor adds the entry and the Closed handler removes it. The
 * constructor wires the view models of whichever preview is active (the view box when FitImage is
 * true, the scroll viewer otherwise). Window_Loaded initializes both previews and starts two
 * timers, and Window_Unloaded stops them and may persist camera settings. Focus-area and
 * image-format changes are pushed to the camera focus service and saved to JSON under the
 * AutoFocus folder on every redraw and on close.
 */
using MvvmFoundation.Wpf;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using WELRORA.AutoFocus.Models;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CameraService.UI;
using WELRORA.CameraService.UI.Helper;
using WELRORA.CameraService.UI.ViewModels;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CoreCondorSigma.FiducialRecognitionImpl
{
    public partial class WindowCameraControl : Window, INotifyPropertyChanged, WELRORA.CondorSigma.IUserControlWithAuthorisations
    {
        #region Private Properties

        /// <summary>
        /// Interval in milliseconds for System.Timers.Timer, so the frame rate is polled five times
        /// a second (1000 / 200).
        /// </summary>
        private const int FrameRateUpdateTime = 200;

        /// <summary>
        /// Static, so it is shared by every window of this type. The key is the camera serial
        /// number and the value is the window showing that camera. The constructor adds the entry,
        /// the Closed handler removes it, and RestorePossiblyOpenWindow reads it to bring an
        /// existing window forward.
        /// </summary>
        private static readonly Dictionary<string, Window> OpenCameraWindows = new Dictionary<string, Window>();

        /// <summary>
        /// Only set by the parameterized constructor from coreCondorSigma.MachineParameters. The
        /// null checks in OnSourceInitialized, Window_Closing and ViewPicturesAndVideos_Click
        /// handle its absence there.
        /// </summary>
        private readonly IMachineParametersCamera _machineParametersCamera;
        /// <summary>
        /// Backing field for the currently registered cancellable focus run. The colour-gauge and
        /// duration-test handlers register their own source here. BtnClose_Click and
        /// MICancelDurationTest_Click cancel whatever is registered.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSourceFindFocus;
        /// <summary>
        /// Created in Window_Loaded with a 0.2 s interval. Because it is a DispatcherTimer, its
        /// ticks run on the UI thread, which EvaluateScrollViewer needs in order to touch the
        /// scroll viewer.
        /// </summary>
        private DispatcherTimer _timerEvaluateScrollViewer;
        /// <summary>
        /// Holds the scroll extents seen at the last recentering, so EvaluateScrollViewer scrolls
        /// only when an extent actually changes. Both start at 0.
        /// </summary>
        private double _lastScrollableHeight;
        private double _lastScrollableWidth;
        /// <summary>
        /// Holds the positioning window most recently opened by BtnMoveRelative_Click.
        /// Window_Closing closes it together with this window.
        /// </summary>
        private Window _positioningWindow;
        private readonly IAuthorizableUserControlFinder _userAuthorisations;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on thread-pool threads, so OnFrameRateUpdate sets
        /// ActualFrameRate off the UI thread.
        /// </summary>
        private System.Timers.Timer _frameRateUpdateTimer;
        private ICameraControl _cameraControl;
        private double _actualFrameRate;
        /// <summary>
        /// Snapshots taken in the constructor before anything changes the camera view.
        /// Window_Unloaded compares against them to decide whether the camera settings need saving.
        /// </summary>
        private readonly bool _originalFitImage;
        private readonly bool _originalShowToolOverlay;
        private CoreCondorSigma _coreCondorSigma;
        private IUserRightsEvaluator _userRightsEvaluator;
        private IMoveZ _moveZ;
        private ICameraServiceUi _camera;
        /// <summary>
        /// The same file name is used for the AutoFocus settings and for the per-camera file
        /// written by SaveCameraParametersToBuiltInStorage; the folders differ.
        /// </summary>
        private const string AutoFocusSettingsFile = "settings.json";
        private readonly string _autoFocusFolderName = Path.Combine(WELRORA.UtilsManaged.Utils.BaseDir, "AutoFocus");
        private const string FocusAlgorithmSettingsFile = "algorithm_settings.json";
        private readonly string _camerasFolderName = Path.Combine(WELRORA.UtilsManaged.Utils.BaseDir, "Cameras");
        /// <summary>
        /// Written by BtnClose_Click under the Cameras folder via
        /// CameraExtensions.SaveCameraExtensionSettings.
        /// </summary>
        private const string CameraExtensionSettingsFileName = "ExtensionSettings.json";
        private ViewModelDrawingTools _viewModelDrawingTools;
        private ViewModelCameraImageBrightness _viewModelCameraImageBrightness;
        private ViewModelCameraImageFormat _viewModelCameraImageFormat;
        /// <summary>
        /// Set to true by BtnStartRecording_Click before recording starts, and back to false by
        /// BtnStopRecording_Click once the recorder has stopped.
        /// </summary>
        private bool _isRecording;
        private CameraToStagePositionMapping _cameraToStagePositionMapping;
        #endregion Private Properties

        /// <summary>
        /// Raises PropertyChanged only when a different source is assigned. Handlers compare
        /// against this property in their finally blocks, so they clear only their own source.
        /// </summary>
        public CancellationTokenSource CancellationTokenSourceFindFocus
        {
            get
            {
                return this._cancellationTokenSourceFindFocus;
            }

            private set
            {
                if (this._cancellationTokenSourceFindFocus != value)
                {
                    this._cancellationTokenSourceFindFocus = value;
                    this.OnPropertyChanged(nameof(this.CancellationTokenSourceFindFocus));
                }
            }
        }

        public ICameraControl CameraControl
        {
            get
            {
                return this._cameraControl;
            }

            private set
            {
                if (this._cameraControl != value)
                {
                    this._cameraControl = value;
                    this.OnPropertyChanged(nameof(this.CameraControl));
                }
            }
        }

        /// <summary>
        /// Written every 200 ms by OnFrameRateUpdate from a timer thread. The setter raises
        /// PropertyChanged only when the value differs.
        /// </summary>
        public double ActualFrameRate
        {
            get
            {
                return this._actualFrameRate;
            }

            set
            {
                if (this._actualFrameRate != value)
                {
                    this._actualFrameRate = value;
                    this.OnPropertyChanged(nameof(this.ActualFrameRate));
                }
            }
        }

        /// <summary>
        /// Read straight from the camera, so with no camera it reads false. Unlike FitImage, the
        /// setter forwards and notifies whenever a camera exists, without comparing to the current
        /// value.
        /// </summary>
        public bool ShowToolOverlay
        {
            get
            {
                ICameraServiceUi camera = this.Camera;
                return camera != null && camera.GetShowToolOverlay();
            }

            set
            {
                if (this.Camera != null)
                {
                    this.Camera.SetShowToolOverlay(value);
                    this.OnPropertyChanged(nameof(this.ShowToolOverlay));
                }
            }
        }

        /// <summary>
        /// Selects which preview container is in use: true means the view box, false means the
        /// scroll viewer. GetViewModelCameraWithOverlay and GetViewModelCameraPreview receive this
        /// value as their inViewBox argument.
        /// </summary>
        public bool FitImage
        {
            get
            {
                ICameraServiceUi camera = this.Camera;
                return camera != null && camera.GetFitImage();
            }

            set
            {
                if (this.Camera != null && this.Camera.GetFitImage() != value)
                {
                    this.Camera.SetFitImage(value);
                    this.OnPropertyChanged(nameof(this.FitImage));
                }
            }
        }

        /// <summary>
        /// Changing it also notifies ShowToolOverlay, so bindings re-read the overlay state after
        /// the permission changes.
        /// </summary>
        public bool AllowShowToolOverlay
        {
            get
            {
                ICameraServiceUi camera = this.Camera;
                return camera != null && camera.GetAllowShowToolOverlay();
            }

            set
            {
                if (this.Camera != null && this.Camera.GetAllowShowToolOverlay() != value)
                {
                    this.Camera.SetAllowShowToolOverlay(value);
                    this.OnPropertyChanged(nameof(this.AllowShowToolOverlay));
                    this.OnPropertyChanged(nameof(this.ShowToolOverlay));
                }
            }
        }

        public bool AllowRelativeMoves
        {
            get
            {
                ICameraServiceUi camera = this.Camera;
                return camera != null && camera.GetAllowRelativeMoves();
            }

            set
            {
                ICameraServiceUi camera = this.Camera;
                // With a null camera, camera?.GetAllowRelativeMoves() is a null bool?, which is
                // unequal to both true and false. The change notification then fires while nothing
                // is set, and the getter keeps returning false.
                if (camera?.GetAllowRelativeMoves() != value)
                {
                    ICameraServiceUi camera1 = this.Camera;
                    camera1?.SetAllowRelativeMoves(value);
                    this.OnPropertyChanged(nameof(this.AllowRelativeMoves));
                }
            }
        }

        public CoreCondorSigma CoreCondorSigma
        {
            get
            {
                return this._coreCondorSigma;
            }

            private set
            {
                if (this._coreCondorSigma != value)
                {
                    this._coreCondorSigma = value;
                    this.OnPropertyChanged(nameof(this.CoreCondorSigma));
                }
            }
        }

        public IUserRightsEvaluator UserRightsEvaluator
        {
            get
            {
                return this._userRightsEvaluator;
            }

            private set
            {
                if (this._userRightsEvaluator != value)
                {
                    this._userRightsEvaluator = value;
                    this.OnPropertyChanged(nameof(this.UserRightsEvaluator));
                }
            }
        }

        /// <summary>
        /// Derived from the stage mapping; a null mapping gives false. The
        /// CameraToStagePositionMapping setter raises the change notification for this property as
        /// well.
        /// </summary>
        public bool CameraFocusable
        {
            get
            {
                return this.CameraToStagePositionMapping?.IsFocusableByVaryingTheZPosition ?? false;
            }
        }

        public IMoveZ MoveZ
        {
            get
            {
                return this._moveZ;
            }

            private set
            {
                if (this._moveZ != value)
                {
                    this._moveZ = value;
                    this.OnPropertyChanged(nameof(this.MoveZ));
                }
            }
        }

        public ICameraServiceUi Camera
        {
            get
            {
                return this._camera;
            }

            private set
            {
                if (this._camera != value)
                {
                    this._camera = value;
                    this.OnPropertyChanged(nameof(this.Camera));
                }
            }
        }

        public ViewModelDrawingTools ViewModelDrawingTools
        {
            get { return this._viewModelDrawingTools; }

            set
            {
                if (value != this._viewModelDrawingTools)
                {
                    this._viewModelDrawingTools = value;
                    this.OnPropertyChanged(nameof(this.ViewModelDrawingTools));
                }
            }
        }

        public ViewModelCameraImageBrightness ViewModelCameraImageBrightness
        {
            get { return this._viewModelCameraImageBrightness; }

            set
            {
                if (value != this._viewModelCameraImageBrightness)
                {
                    this._viewModelCameraImageBrightness = value;
                    this.OnPropertyChanged(nameof(this.ViewModelCameraImageBrightness));
                }
            }
        }

        public ViewModelCameraImageFormat ViewModelCameraImageFormat
        {
            get { return this._viewModelCameraImageFormat; }

            set
            {
                if (value != this._viewModelCameraImageFormat)
                {
                    this._viewModelCameraImageFormat = value;
                    this.OnPropertyChanged(nameof(this.ViewModelCameraImageFormat));
                }
            }
        }

        public bool IsRecording
        {
            get
            {
                return this._isRecording;
            }

            set
            {
                if (this._isRecording != value)
                {
                    this._isRecording = value;
                    this.OnPropertyChanged(nameof(this.IsRecording));
                }
            }
        }

        public CameraToStagePositionMapping CameraToStagePositionMapping
        {
            get
            {
                return this._cameraToStagePositionMapping;
            }

            private set
            {
                if (this._cameraToStagePositionMapping != value)
                {
                    this._cameraToStagePositionMapping = value;
                    this.OnPropertyChanged(nameof(this.CameraToStagePositionMapping));
                    this.OnPropertyChanged(nameof(this.CameraFocusable));
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion INotifyPropertyChanged Members

        #region Constructors

        /// <summary>
        /// The context menu is not in the window's visual tree. Giving it the window's name scope
        /// lets names inside it resolve against the window's named elements.
        /// </summary>
        public WindowCameraControl()
        {
            this.InitializeComponent();
            NameScope.SetNameScope(this.contextMenuFindFocus, NameScope.GetNameScope(this));
        }

        public WindowCameraControl(ICameraServiceUi camera, CoreCondorSigma coreCondorSigma, MachineSpecificStagePositionWithCamera machineSpecificStagePositionWithCamera,
            IAuthorizableUserControlFinder userAuthorisations, IUserRightsEvaluator userRightsEvaluator)
            : this()
        {
            // The same CoreCondorSigma object fills three roles: the core, the ICameraControl used
            // for focus and offset, and the IMoveZ used to read the Z position.
            this.CoreCondorSigma = coreCondorSigma;
            this.CameraControl = coreCondorSigma;
            this.MoveZ = coreCondorSigma;
            this._machineParametersCamera = coreCondorSigma.MachineParameters;
            this.Camera = camera;
            this.UserRightsEvaluator = userRightsEvaluator;
            this._userAuthorisations = userAuthorisations;
            // XAML bindings without an explicit source resolve against the core object, not
            // against this window.
            this.DataContext = coreCondorSigma;
            // Removed again in Window_Unloaded.
            this.Camera.AddOnPropertyChanged(this.OnCameraViewPropertyChanged);
            // GetByCamera may yield a mapping that is not focusable by Z, or none at all; in
            // either case CameraFocusable reads false.
            this.CameraToStagePositionMapping = WELRORA.CoreCondorSigma.CameraToStagePositionMapping.GetByCamera(coreCondorSigma.GetCameraToStagePositionMappings(), camera);
            this.Title = machineSpecificStagePositionWithCamera.Description + " (" + this.Camera.GetCameraId() + ")";
            // If another window for this serial number is registered, construction fails with
            // CameraAlreadyBeingDisplayed. The existing entry and its window are left unchanged.
            if (OpenCameraWindows.ContainsKey(camera.GetSerialNumber()))
            {
                throw new CoreCondorSigmaException("Camera " + this.Title + " is already being displayed", ApplicationErrors.CameraAlreadyBeingDisplayed);
            }

            OpenCameraWindows[camera.GetSerialNumber()] = this;

            // Taken before FitImage is reassigned below, so it reflects the camera state at the
            // moment the window opened.
            this._originalFitImage = this.FitImage;
            this._originalShowToolOverlay = this.Camera.GetShowToolOverlay();

            this.placeHolderExposure_Lights_Resolution.Content = this.Camera.GetUiElementExposureLightsResolution();
            this.FitImage = this.Camera?.GetFitImage() ?? true;
            // Both lookups follow FitImage to the active container and walk Content and
            // DataContext. Either result can be null if that chain is not populated yet, which the
            // null-conditional calls and the null check below tolerate.
            ViewModelCameraWithOverlay viewModelCameraWithOverlay = this.GetViewModelCameraWithOverlay(this.FitImage);
            ViewModelCameraPreview viewModelCameraPreview = this.GetViewModelCameraPreview(this.FitImage);
            // ReSharper disable once PossibleNullReferenceException
            viewModelCameraWithOverlay?.AddCameraPreviewChangedHandler(this.OnCameraPreviewChanged);
            // The drawing tools start with the focus-area tool selected and are then attached to
            // the preview found above.
            this.ViewModelDrawingTools = new ViewModelDrawingTools(DrawingTool.FocusArea, false, true);
            this.ViewModelDrawingTools.SetCameraPreview(viewModelCameraPreview);
            this.ViewModelCameraImageBrightness = new ViewModelCameraImageBrightness(camera);
            this.ViewModelCameraImageFormat = new ViewModelCameraImageFormat(viewModelCameraPreview, this.ViewModelDrawingTools);
            // Removing a handler that is not attached does nothing, so removing before adding
            // leaves exactly one subscription however often this runs. OnCameraPreviewChanged uses
            // the same pattern.
            if (viewModelCameraPreview != null)
            {
                viewModelCameraPreview.FocusAreaRedrawn -= this.OnFocusAreaRedrawComplete;
                viewModelCameraPreview.FocusAreaRedrawn += this.OnFocusAreaRedrawComplete;
            }

            // Runs after the window has closed. It detaches from the active preview and pushes the
            // final focus area and image format to the focus service. It then saves both focus
            // files and unregisters the serial number.
            this.Closed += (_, _) =>
            {
                try
                {
                    // The lookup uses the FitImage value at close time, so it finds the container
                    // active now, which may not be the one wired in the constructor.
                    ViewModelCameraWithOverlay viewModelCameraWithOverlay1 = this.GetViewModelCameraWithOverlay(this.FitImage);
                    ViewModelCameraPreview viewModelCameraPreview1 = this.GetViewModelCameraPreview(this.FitImage);

                    if (viewModelCameraPreview1 != null)
                    {
                        viewModelCameraPreview1.FocusAreaRedrawn -= this.OnFocusAreaRedrawComplete;
                    }

                    viewModelCameraWithOverlay1?.RemoveCameraPreviewChangedHandler(this.OnCameraPreviewChanged);
                    this.ViewModelDrawingTools.UnsetCameraPreview();
                    // The drawing tools' FocusArea is written as the final focus area for this
                    // camera's serial number before the settings are saved.
                    this.CoreCondorSigma.CameraFocusService.SetFocusArea(this.Camera.GetSerialNumber(), this.ViewModelDrawingTools.FocusArea);
                    this.CoreCondorSigma.CameraFocusService.SetImageFormat(this.Camera.GetSerialNumber(), this.Camera.GetImageFormat());
                    this.CoreCondorSigma.CameraFocusService.SaveFocusSettings(Path.Combine(this._autoFocusFolderName, AutoFocusSettingsFile),
                        Path.Combine(this._autoFocusFolderName, FocusAlgorithmSettingsFile));
                    // Runs last inside the try, so it happens only if all the steps before it
                    // succeed without throwing.
                    OpenCameraWindows.Remove(camera.GetSerialNumber());
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception);
                }
            };

            // Raises notifications for the four camera-backed properties so that the initial
            // bindings read the camera state. The handler ignores both of its arguments.
            this.OnCameraViewPropertyChanged(this, null);
        }

        /// <summary>
        /// Ignores senders that are not a ViewModelCameraPreview. Every completed redraw stores the
        /// area and format for this camera's serial number and rewrites both AutoFocus JSON files.
        /// </summary>
        private void OnFocusAreaRedrawComplete(object sender, EventArgs e)
        {
            if (sender is ViewModelCameraPreview viewModelCameraPreview)
            {
                this.CoreCondorSigma.CameraFocusService.SetFocusArea(this.Camera.GetSerialNumber(), viewModelCameraPreview.FocusArea);
                this.CoreCondorSigma.CameraFocusService.SetImageFormat(this.Camera.GetSerialNumber(), this.Camera.GetImageFormat());
                this.CoreCondorSigma.CameraFocusService.SaveFocusSettings(Path.Combine(this._autoFocusFolderName, AutoFocusSettingsFile),
                    Path.Combine(this._autoFocusFolderName, FocusAlgorithmSettingsFile));
            }
        }

        #endregion Constructors

        #region Camera updates

        /// <summary>
        /// Creates a new timer on each call. AutoReset true keeps it firing every 200 ms until
        /// StopFrameRateUpdateTimer disables it. It is only started from Window_Loaded when a
        /// camera exists.
        /// </summary>
        private void StartFrameRateUpdateTimer()
        {
            this._frameRateUpdateTimer = new System.Timers.Timer
            {
                Interval = FrameRateUpdateTime
            };
            this._frameRateUpdateTimer.Elapsed += this.OnFrameRateUpdate;
            this._frameRateUpdateTimer.AutoReset = true;
            this._frameRateUpdateTimer.Enabled = true;
        }

        /// <summary>
        /// Returns early if the timer was never started. Otherwise it disables and disposes the
        /// timer; the field keeps referring to the disposed instance.
        /// </summary>
        private void StopFrameRateUpdateTimer()
        {
            if (this._frameRateUpdateTimer == null)
            {
                return;
            }

            this._frameRateUpdateTimer.Enabled = false;
            this._frameRateUpdateTimer.Dispose();
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the ActualFrameRate notification is raised from that
        /// thread.
        /// </summary>
        private void OnFrameRateUpdate(object sender, ElapsedEventArgs e)
        {
            this.ActualFrameRate = this.Camera.GetActualFrameRate();
        }

        /// <summary>
        /// Called when the overlay view model reports a new preview. It moves the redraw
        /// subscription, the drawing tools and the image-format view model to the new preview. It
        /// also carries the currently selected drawing tool across.
        /// </summary>
        private void OnCameraPreviewChanged(object sender, EventArgs e)
        {
            ViewModelCameraPreview viewModelCameraPreview = this.GetViewModelCameraPreview(this.FitImage);
            if (viewModelCameraPreview != null)
            {
                viewModelCameraPreview.FocusAreaRedrawn -= this.OnFocusAreaRedrawComplete;
                viewModelCameraPreview.FocusAreaRedrawn += this.OnFocusAreaRedrawComplete;
                this.ViewModelDrawingTools.SetCameraPreview(viewModelCameraPreview);
                this.ViewModelCameraImageFormat.SetCameraPreview(viewModelCameraPreview);
                viewModelCameraPreview.SelectedDrawingTool = this.ViewModelDrawingTools.DrawingTool;
            }
        }

        /// <summary>
        /// Walks container, then Content, then DataContext. A null at any step yields null. The
        /// casts are hard casts, so a DataContext of another type throws InvalidCastException.
        /// </summary>
        private ViewModelCameraWithOverlay GetViewModelCameraWithOverlay(bool inViewBox)
        {
            FrameworkElement frameworkElement = null;
            if (inViewBox)
            {
                // The empty property pattern is a null check that also binds the control to a
                // local.
                if (this.CameraPreviewInViewBox is { } cameraPreviewInViewBox)
                {
                    frameworkElement = (FrameworkElement)cameraPreviewInViewBox.Content;
                }
            }
            else
            {
                if (this.CameraPreviewInScrollViewer is { } cameraPreviewInScrollViewer)
                {
                    frameworkElement = (FrameworkElement)cameraPreviewInScrollViewer.Content;
                }
            }

            return (ViewModelCameraWithOverlay)frameworkElement?.DataContext;
        }

        /// <summary>
        /// Goes one level deeper than GetViewModelCameraWithOverlay: it takes the overlay's
        /// CameraPreviewControl and casts that control's DataContext. It returns null if the
        /// overlay is missing or the control is not a FrameworkElement.
        /// </summary>
        private ViewModelCameraPreview GetViewModelCameraPreview(bool inViewBox)
        {
            ViewModelCameraWithOverlay viewModelCameraWithOverlay = this.GetViewModelCameraWithOverlay(inViewBox);

            if (viewModelCameraWithOverlay != null && viewModelCameraWithOverlay.CameraPreviewControl is FrameworkElement viewModelCameraPreview)
            {
                return (ViewModelCameraPreview)viewModelCameraPreview.DataContext;
            }

            return null;
        }

        /// <summary>
        /// Rebroadcasts all four camera-backed properties whichever camera property changed, since
        /// the event arguments are not inspected.
        /// </summary>
        private void OnCameraViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged(nameof(this.AllowRelativeMoves));
            this.OnPropertyChanged(nameof(this.ShowToolOverlay));
            this.OnPropertyChanged(nameof(this.AllowShowToolOverlay));
            this.OnPropertyChanged(nameof(this.FitImage));
        }

        #endregion Camera updates

        private void TimerEvaluateScrollViewer_Tick(object sender, EventArgs e)
        {
            this.EvaluateScrollViewer();
        }

        /// <summary>
        /// Returns true after un-minimizing and activating the window registered for the serial
        /// number. Returns false when no window is registered for it.
        /// </summary>
        internal static bool RestorePossiblyOpenWindow(string cameraSerialNumber)
        {
            if (OpenCameraWindows.ContainsKey(cameraSerialNumber))
            {
                Window window = OpenCameraWindows[cameraSerialNumber];
                if (window.WindowState == WindowState.Minimized)
                {
                    Trace.WriteLine("  Restoring that window");
                    window.WindowState = WindowState.Normal;
                }

                window.Activate();
                return true;
            }

            return false;
        }

        /// <summary>
        /// SourceInitialized is the point at which the window handle exists, which restoring a
        /// saved placement requires. Failures are routed to HandleExpectedException and do not stop
        /// the window from opening.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (this.Camera != null && this._machineParametersCamera != null)
            {
                try
                {
                    WINDOWPLACEMENT wp = this._machineParametersCamera.GetCameraSpecificWindowPlacement(this.Camera.GetSerialNumber());
                    Utils.RestoreWindowPlacement(this, wp);
                }
                catch (Exception ex)
                {
                    Utils.HandleExpectedException(ex, true, false);
                }
            }
        }

        /// <summary>
        /// Hooked to PreviewKeyDown in Window_Loaded. A key that maps to a jog move is marked
        /// handled before the await, so it does not route further. The move itself runs on a
        /// thread-pool thread.
        /// </summary>
        private async void KeyDownCatcher(object sender, KeyEventArgs e)
        {
            if (this.CoreCondorSigma == null)
            {
                return;
            }

            try
            {
                if (this.CoreCondorSigma.Key2JogMoves(e, out JogMoves jogMove))
                {
                    e.Handled = true;
                    await Task.Run(() =>
                    {
                        Utils45.LogStartBackgroundTask(this, $"Call HandleJogMove({e.Key}) from WindowCameraControl");
                        this.CoreCondorSigma.HandleJogMove(jogMove);
                    }).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }

        #region Window events

        /// <summary>
        /// Arrow-key jogging on the core is enabled only while this window holds keyboard focus,
        /// and disabled again in Window_LostKeyboardFocus.
        /// </summary>
        private void Window_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                this.CoreCondorSigma.ArrowKeysActive = true;
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }

        private void Window_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                this.CoreCondorSigma.ArrowKeysActive = false;
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The relative-move button binds to the machine parameters rather than to the
                // window's DataContext, the core object.
                this.btnMoveRelative.DataContext = this._machineParametersCamera;
                this.PreviewKeyDown += this.KeyDownCatcher;
                if (this._userAuthorisations != null)
                {
                    // Authorisations are looked up by this window's Name, the same name
                    // GetUIElementsWithAuthorizations reports.
                    UIAuthorisation.SetUiElementsWithAuthorizations(this, this._userAuthorisations.GetUserControlAuthorisations(this.Name));
                }

                if (this.CameraControl != null)
                {
                    if (this.Camera != null)
                    {
                        // Both preview containers are initialized with the same camera, even
                        // though FitImage decides which one is in use. This lets BtnFitImage_Click
                        // switch between them without re-initializing.
                        this.CameraPreviewInViewBox
                            .Initialize(this.Camera, this.CoreCondorSigma, true, null,
                                null, null, null, null);

                        this.CameraPreviewInScrollViewer
                            .Initialize(this.Camera, this.CoreCondorSigma, true, null,
                                null, null, null, null);

                        // Centres the scroll viewer once right away; the timer below repeats the
                        // check every 0.2 s.
                        this.EvaluateScrollViewer();

                        this.StartFrameRateUpdateTimer();
                    }

                    // Created only when CameraControl is set, so Window_Unloaded stops it through
                    // a null-conditional call.
                    this._timerEvaluateScrollViewer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromSeconds(0.2)
                    };
                    this._timerEvaluateScrollViewer.Tick += this.TimerEvaluateScrollViewer_Tick;
                    this._timerEvaluateScrollViewer.Start();
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }

        /// <summary>
        /// Stops both timers first, then detaches from the camera, deinitializes both previews and
        /// unhooks the key handler.
        /// </summary>
        private async void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                this._timerEvaluateScrollViewer?.Stop();
                this.StopFrameRateUpdateTimer();

                this.Camera.RemoveOnPropertyChanged(this.OnCameraViewPropertyChanged);
                this.CameraPreviewInScrollViewer.Deinitialize();
                this.CameraPreviewInViewBox.Deinitialize();
                this.PreviewKeyDown -= this.KeyDownCatcher;
                if (this.Camera != null)
                {
                    // Saves only if the fit mode or overlay differs from the constructor
                    // snapshots. For example, opening with FitImage true and toggling once to
                    // false triggers a save; toggling twice does not.
                    if (this.FitImage != this._originalFitImage || this.Camera.GetShowToolOverlay() != this._originalShowToolOverlay)
                    {
                        // Nothing follows in this method, so resuming off the UI thread after the
                        // save does not matter.
                        await this.SaveCameraParametersToBuiltInStorage().ConfigureAwait(false);
                    }
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }

        /// <summary>
        /// Stores the window placement under the camera's serial number, where OnSourceInitialized
        /// reads it on the next open. It also closes any positioning window that is still open.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                if (this.Camera != null && this._machineParametersCamera != null)
                {
                    WINDOWPLACEMENT wp = Utils.GetWindowPlacement(this);
                    this._machineParametersCamera.SetCameraSpecificWindowPlacement(this.Camera.GetSerialNumber(), wp);
                }

                this._positioningWindow?.Close();
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }

        /// <summary>
        /// Reports the three guarded buttons together with their images, under this window's Name
        /// and the Cameras entity name.
        /// </summary>
        public List<UIAuthorisation> GetUIElementsWithAuthorizations()
        {
            string entityName = WELRORA.CoreCondorSigma.Resources.Cameras;
            return UIAuthorisation.AddFrameworkElements(new List<FrameworkElementWithSeparateImage>
            {
                new()
                {
                    FrameworkElement = this.btnSaveOffset,
                    Image = this.imgSaveOffset
                },
                new()
                {
                    FrameworkElement = this.btnFullCameraParameters,
                    Image = this.imgFullCameraParameters
                },
                new()
                {
                    FrameworkElement = this.btnMoveRelative,
                    Image = this.imgMoveRelative
                }
            }, this.Name, entityName);
        }

        /// <summary>
        /// Only used in scroll-viewer mode. When either scrollable extent differs from the stored
        /// one, it scrolls to the middle and stores the new extents. For example, a
        /// ScrollableHeight of 800 gives a vertical offset of 400. Later ticks with unchanged
        /// extents leave the operator's own scrolling alone.
        /// </summary>
        private void EvaluateScrollViewer()
        {
            if (!this.FitImage)
            {
                if ((this._lastScrollableHeight != this.scrollViewerCameraImage.ScrollableHeight) || (this._lastScrollableWidth != this.scrollViewerCameraImage.ScrollableWidth))
                {
                    this.scrollViewerCameraImage.ScrollToVerticalOffset(this.scrollViewerCameraImage.ScrollableHeight / 2);
                    this.scrollViewerCameraImage.ScrollToHorizontalOffset(this.scrollViewerCameraImage.ScrollableWidth / 2);
                    this._lastScrollableHeight = this.scrollViewerCameraImage.ScrollableHeight;
                    this._lastScrollableWidth = this.scrollViewerCameraImage.ScrollableWidth;
                }
            }
        }

        /// <summary>
        /// CallerMemberName supplies the caller's name when no argument is passed; every call here
        /// passes nameof explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion Window events

        #region Button events
        /// <summary>
        /// Shows the camera's full parameter UI in a simple closable window titled with the camera
        /// id and centred on the screen.
        /// </summary>
        private void BtnFullCameraParameters_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "BtnFullCameraParameters_Click");
            try
            {
                UIElement cameraParameters = this.Camera.GetUiElementCameraParameters();
                Window window = Utils.GetSimpleWindowClose(WELRORA.CoreCondorSigma.Resources.Camera_parameters + " (" + this.Camera.GetCameraId() + ")", cameraParameters,
                    this, true);
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.Show();
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }

        /// <summary>
        /// Uses CancellationToken.None and does not register a token source, so neither the close
        /// button nor the cancel menu item stops this focus search.
        /// </summary>
        private async void BtnFindFocus_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "BtnFindFocus_Click");
            if (this.CameraControl == null)
            {
                Trace.WriteLine("Nothing to control the focus with");
                return;
            }

            if (this.Camera == null)
            {
                Trace.WriteLine("No current camera");
                return;
            }

            // The whole search runs on a thread pool thread inside
            // CoreCondorSigma.WrapAroundJoyStickAsync.
            await Task.Run(async () =>
            {
                Utils45.LogStartBackgroundTask(this, "Find focus");
                await this.CoreCondorSigma.WrapAroundJoyStickAsync(async () =>
                {
                    try
                    {
                        // Hides the focus area on the UI thread while searching. The finally block
                        // shows it again whether the search succeeded or threw.
                        TaskServices.PerformInvokeDispatcherAction(() =>
                        {
                            ViewModelCameraPreview viewModelCameraPreview = this.GetViewModelCameraPreview(this.FitImage);
                            if (viewModelCameraPreview != null)
                            {
                                viewModelCameraPreview.IsFocusAreaVisible = false;
                            }
                        }, nameof(this.BtnFindFocus_Click));

                        await this.CameraControl.FindFocusUnconditionallyAsync(this.Camera, CancellationToken.None);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                    finally
                    {
                        TaskServices.PerformInvokeDispatcherAction(() =>
                        {
                            ViewModelCameraPreview viewModelCameraPreview = this.GetViewModelCameraPreview(this.FitImage);
                            if (viewModelCameraPreview != null)
                            {
                                viewModelCameraPreview.IsFocusAreaVisible = true;
                            }
                        }, nameof(this.BtnFindFocus_Click));
                    }
                });
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Does nothing without a camera. Otherwise it logs the Z position, saves a picture in the
        /// camera's default format to the suggested media filename, and hands the file to the
        /// pictures control if one exists.
        /// </summary>
        private async void BtnMakePicture_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "BtnMakePicture_Click");
            if (this.Camera == null)
            {
                return;
            }

            await Task.Factory.StartNew(async () =>
            {
                Utils45.LogStartBackgroundTask(this, "Take picture");
                try
                {
                    string filepath = this._machineParametersCamera.SuggestMediaFilename();

                    try
                    {
                        // GetZPosition is multiplied by 1e6 and labelled µm, so a return of 0.0012
                        // prints as 1200.0.
                        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "z-position at which picture is taken = {0:F1} [µm]",
                            1e6 * this.MoveZ.GetZPosition()));
                    }
                    catch (Exception ex)
                    {
                        // A failure to read Z is only logged as expected and does not stop the
                        // picture from being taken.
                        Utils.HandleExpectedException(ex);
                    }

                    await this.Camera.SaveCameraPictureAsync(this, filepath, this.Camera.GetDefaultImageFormat()).ConfigureAwait(false);
                    this.CoreCondorSigma.CameraPicturesControl?.SaveCameraPicture(filepath);
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs a cancellable focus search and then saves a PNG. The file is named
        /// serial_yyyy-MM-dd_HH-mm-ss-fff.png in the machine's picture directory, or in BaseDir
        /// without machine parameters.
        /// </summary>
        private async void BtnMakePictureOfColorGaugeTarget_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "BtnMakePictureOfColorGaugeTarget_Click");
            var cancellationTokenSource = new CancellationTokenSource();
            try
            {
                // Registering the source lets BtnClose_Click and MICancelDurationTest_Click cancel
                // this focus search.
                this.CancellationTokenSourceFindFocus = cancellationTokenSource;
                Utils45.LogStartBackgroundTask(this, "Find focus");
                await this.CoreCondorSigma.WrapAroundJoyStickAsync(async () =>
                {
                    // The picture is taken only after the focus search completes; a cancellation
                    // or failure skips it and ends in the catch below.
                    await this.CameraControl.FindFocusUnconditionallyAsync(this.Camera, cancellationTokenSource.Token).ConfigureAwait(false);
                    Utils45.LogStartBackgroundTask(this, "Take picture");
                    string filepath = Path.Combine(this._machineParametersCamera == null ? Utils.BaseDir : this._machineParametersCamera.PictureDir,
                        this.Camera.GetSerialNumber() + string.Format(CultureInfo.InvariantCulture, "_{0}{1}", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff"), ".png"));
                    await this.Camera.SaveCameraPictureAsync(this, filepath, this.Camera.GetDefaultImageFormat()).ConfigureAwait(false);
                }).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
            finally
            {
                // The source is cleared only if it is still the one registered here, since another
                // operation may have registered its own meanwhile. It is disposed in every case.
                if (this.CancellationTokenSourceFindFocus == cancellationTokenSource)
                {
                    this.CancellationTokenSourceFindFocus = null;
                }

                cancellationTokenSource.Dispose();
            }
        }

        /// <summary>
        /// The IsRecording flag makes repeated clicks ignored while a recording is active. It is
        /// set on the UI thread before the background start.
        /// </summary>
        private void BtnStartRecording_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsRecording)
            {
                return;
            }

            this.IsRecording = true;
            Utils45.OperatorLogSend(this, "BtnStartRecording_Click");
            // Not awaited; exceptions from starting the recorder are handled inside the task.
            Task.Run(async () =>
            {
                try
                {
                    string filename = this._machineParametersCamera.SuggestMediaFilename();
                    // The suggested media name keeps its folder and base name, and its extension
                    // is replaced with .avi.
                    filename = Path.ChangeExtension(filename, ".avi");
                    Utils.ReportProgress("Recording video from '" + this.Camera.GetCameraId() + "' to '" + filename + "'");
                    await this.CoreCondorSigma.VideoRecorder.StartRecordingAsync(filename, this.Camera).ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception);
                }
            });
        }

        private void BtnStopRecording_Click(object sender, RoutedEventArgs e)
        {
            // Asks the recorder itself whether this camera is recording, rather than reading the
            // IsRecording flag.
            if (!this.CoreCondorSigma.VideoRecorder.IsRecording(this.Camera))
            {
                return;
            }

            Utils45.OperatorLogSend(this, "BtnStopRecording_Click");
            Task.Run(async () =>
            {
                try
                {
                    await this.CoreCondorSigma.VideoRecorder.StopRecordingAsync(this.Camera).ConfigureAwait(false);
                    Utils.ReportProgress("Video recording stopped");
                    // Reset from the background task only after the recorder has stopped; it
                    // raises its notification from that thread.
                    this.IsRecording = false;
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception);
                }
            });
        }

        /// <summary>
        /// Cancels any registered focus run, then saves extension, camera, light, general and focus
        /// settings in that order before closing. An exception at any step skips the rest,
        /// including Close.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "BtnClose_Click");
            try
            {
                this.CancellationTokenSourceFindFocus?.Cancel();
                WELRORA.CameraService.BackwardsCompatibility.CameraExtensions.SaveCameraExtensionSettings(Path.Combine(this._camerasFolderName, CameraExtensionSettingsFileName));
                this.CoreCondorSigma.CameraManagementService.SaveIndividualCameraSettings();
                this.CoreCondorSigma.CameraManagementService.SaveIndividualLightSettings();
                this.CoreCondorSigma.CameraManagementService.SaveSettings();
                this.SaveCameraFocusSettings();
                this.Close();
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }

        /// <summary>
        /// Creates the AutoFocus folder if needed, then writes both focus JSON files through the
        /// focus service.
        /// </summary>
        private void SaveCameraFocusSettings()
        {
            if (!Directory.Exists(this._autoFocusFolderName))
            {
                Directory.CreateDirectory(this._autoFocusFolderName);
            }

            this.CoreCondorSigma.CameraFocusService.SaveFocusSettings(Path.Combine(this._autoFocusFolderName, AutoFocusSettingsFile), Path.Combine(this._autoFocusFolderName, FocusAlgorithmSettingsFile));
        }

        /// <summary>
        /// Opens the picture directory, or BaseDir without machine parameters. When Process.Start
        /// returns a process, WaitForExit holds this click handler until that process exits.
        /// </summary>
        private void ViewPicturesAndVideos_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ViewPicturesAndVideos_Click");
            try
            {
                string path;
                if (this._machineParametersCamera != null)
                {
                    path = this._machineParametersCamera.PictureDir;
                }
                else
                {
                    path = Utils.BaseDir;
                }

                Trace.WriteLine("Viewing '" + path + "'");
                Process process = Process.Start(path); // explorer
                if (process != null)
                {
                    process.WaitForExit();
                    process.Close();
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }

        private void BtnSaveOffset_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "BtnSaveOffset_Click");

            try
            {
                // is the visible camera settable
                ICameraServiceUi cameraAtCurrentPosition = this.CameraControl.CameraFromStagePosition(this.CameraControl.CurrentStagePosition);
                // Fine-tuning is allowed only when the camera at the current stage position has
                // the same serial number as this window's camera. Otherwise a failure message
                // names the stage position.
                if ((cameraAtCurrentPosition != null) && (cameraAtCurrentPosition.GetSerialNumber() == this.Camera.GetSerialNumber()))
                {
                    this.CameraControl.FinetuneOffset(this);
                }
                else
                {
                    Utils.MessageBoxImpl.MessageBoxFail(this,
                        string.Format("Offset cannot be set. Tester is at {0}, currently active camera is not at this stage position.",
                        this.CameraControl.CurrentStagePosition));
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }

        private void BtnMoveRelative_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "BtnMoveRelative_Click");

            try
            {
                // Each click opens a new positioning window owned by this one, centred on it. The
                // field keeps the latest one so Window_Closing can close it.
                UserControlMoveToRelativePositions userControlMoveToRelativePositions = new UserControlMoveToRelativePositions(this.CoreCondorSigma, this._userAuthorisations);
                this._positioningWindow = Utils.GetSimpleWindowClose("Positioning controls", userControlMoveToRelativePositions, this, true);
                this._positioningWindow.Owner = this;
                this._positioningWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                this._positioningWindow.Show();
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }

        private void BtnFitImage_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "BtnFitImage_Click");

            try
            {
                // Toggling switches the active container. The overlay of the newly active
                // container is looked up, and its preview-changed handler is removed and re-added
                // so it is attached once.
                this.FitImage = !this.FitImage;
                ViewModelCameraWithOverlay viewModelCameraWithOverlay = this.GetViewModelCameraWithOverlay(this.FitImage);
                viewModelCameraWithOverlay.RemoveCameraPreviewChangedHandler(this.OnCameraPreviewChanged);
                viewModelCameraWithOverlay.AddCameraPreviewChangedHandler(this.OnCameraPreviewChanged);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }

        /// <summary>
        /// Repeats an unconditional focus search until its token is cancelled, through
        /// MICancelDurationTest_Click or BtnClose_Click. The registered source is cleared in the
        /// finally block if it is still this one.
        /// </summary>
        private async void MIStartDurationTest_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "MIStartDurationTest_Click");
            if (this.CameraControl == null)
            {
                Trace.WriteLine("Nothing to control the focus with");
                return;
            }

            if (this.Camera == null)
            {
                Trace.WriteLine("No current camera");
                return;
            }

            var cancellationTokenSource = new CancellationTokenSource();
            try
            {
                this.CancellationTokenSourceFindFocus = cancellationTokenSource;
                // LongRunning asks the default scheduler for a dedicated thread. StartNew with an
                // async lambda yields a nested task, and Unwrap makes the await wait for the whole
                // loop.
                await Task.Factory.StartNew(async () =>
                {
                    Utils45.LogStartBackgroundTask(this, "Find focus duration test");
                    await this.CoreCondorSigma.WrapAroundJoyStickAsync(async () =>
                    {
                        CancellationToken cancellationToken = cancellationTokenSource.Token;
                        // The token is checked only between searches, and is also passed into each
                        // search.
                        while (!cancellationToken.IsCancellationRequested)
                        {
                            await this.CameraControl.FindFocusUnconditionallyAsync(this.Camera, cancellationToken).ConfigureAwait(false);
                        }
                    }).ConfigureAwait(false);
                }, cancellationTokenSource.Token, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default).Unwrap();
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
            finally
            {
                if (this.CancellationTokenSourceFindFocus == cancellationTokenSource)
                {
                    this.CancellationTokenSourceFindFocus = null;
                }

                cancellationTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Cancels whichever source is registered, whether from the duration test or the
        /// colour-gauge picture.
        /// </summary>
        private void MICancelDurationTest_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "MICancelDurationTest_Click");
            this.CancellationTokenSourceFindFocus?.Cancel();
        }
        #endregion Button events

        /// <summary>
        /// Passes the view box's new size to the preview in the view box.
        /// </summary>
        private void Viewbox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.CameraPreviewInViewBox.ContainerSize = e.NewSize;
        }

        /// <summary>
        /// Writes the camera's settings on a thread-pool thread to
        /// BaseDir/Cameras/&lt;serial&gt;/settings.json. Exceptions are handled inside, so the
        /// returned task does not fault from the save.
        /// </summary>
        private async Task SaveCameraParametersToBuiltInStorage()
        {
            await Task.Run(() =>
            {
                try
                {
                    Utils45.LogStartBackgroundTask(null, nameof(this.SaveCameraParametersToBuiltInStorage));
                    this.Camera.SaveSettings(Path.Combine(Utils.BaseDir, "Cameras", this.Camera.GetSerialNumber(), AutoFocusSettingsFile));
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception);
                }
            }).ConfigureAwait(false);
        }
    }
}
