/*
 * Backs a modal window in which an operator compares a taught image-processing test position with
 * the live camera and then confirms, skips or cancels it. Setting TIP drives most of the work: it
 * refreshes the derived text properties, draws the taught tool and test arrow over the stored
 * teach image, and starts a background rotational move to the taught angle. The Loaded and
 * Unloaded commands bracket the view's lifetime: Loaded creates the preview control, hooks the
 * image-format and preview-changed handlers and switches the standby state, and Unloaded reverses
 * these steps. The operator's choice is kept in three flags that the owner reads through
 * IsConfirmed, IsSkipped and IsCanceled.
 */
using AutomationModel.Entries;
using WELRORA.CondorSigma;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WELRORA.BridgeInterfaces;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CameraService.UI.BackwardsCompatibility;
using WELRORA.CameraService.UI.Helper;
using WELRORA.CameraService.UI.ViewModels;
using WELRORA.CameraService.UI.Views;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MVVM.Commands;
using RelayCommand = WELRORA.NuGet.MVVM.Commands.RelayCommand;
using DelegateCommand = WELRORA.NuGet.MVVM.Commands.DelegateCommand;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using Brushes = System.Windows.Media.Brushes;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using WELRORA.CameraUtils;

namespace AutomationModel.ViewModels
{
    public class ViewModelTestImageProcessingManualCorrection : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Commands are created before the null check, so an instance built without a tester still
        /// exposes all commands while every other member stays unset. The overlay view model
        /// receives CameraPreview while it is still null, and the image-format view model gets
        /// whatever preview view model can be resolved at this point, possibly null;
        /// OnCameraPreviewChanged hands both helpers the real preview once the CameraPreview setter
        /// runs in Loaded.
        /// </summary>
        public ViewModelTestImageProcessingManualCorrection(ITester tester, IndexedAutomation indexedAutomation)
        {
            InitCommands();
            if (tester is null)
            {
                return;
            }
            _tester = tester;
            // The camera is chosen from the stage position at construction and kept in a readonly
            // field, so later stage moves do not change which camera this view model uses.
            _cameraAPI = _tester.CameraFromStagePosition(tester.CurrentStagePosition);
            ComponentsWithStatusBar = _tester.GetComponentsWithStatusBarForModalWindows();

            GraphicalOverlay = new ViewModelGraphicalOverlay(_tester, Camera, indexedAutomation, CameraPreview);
            GraphicalOverlay.LiveImage = true;
            ViewModelCameraImageBrightness = new ViewModelCameraImageBrightness(_cameraAPI);
            ViewModelDrawingTools = new ViewModelDrawingTools(DrawingTool.None, false, true);
            ViewModelCameraImageFormat = new ViewModelCameraImageFormat(GetViewModelCameraPreview(), ViewModelDrawingTools);
            _machineParameters = indexedAutomation.Item.GetAutomation().AutomationModelServices.GetMachineParameters();

        }

        /// <summary>
        /// Stroke width used for the test arrow whenever the stored ToolThickness is 0.
        /// </summary>
        private const int DefaultToolThickness = 4;

        /// <summary>
        /// Decision flags set by the button commands and read by the owner through IsConfirmed,
        /// IsCanceled and IsSkipped; they are plain fields and raise no change notification.
        /// </summary>
        private bool _confirmButtonPressed;
        private bool _cancelButtonPressed;
        private bool _skipButtonPressed;

        private readonly ITester _tester;
        private readonly ICameraServiceUi _cameraAPI;
        private readonly IMachineParameters _machineParameters;

        public ICommand CommandTestImageProcessingConfirmed { get; private set; }
        public ICommand CommandTestImageProcessingCanceled { get; private set; }
        public ICommand CommandTestImageProcessingSkipped { get; private set; }
        public ICommand CommandLoadedView { get; private set; }
        public ICommand CommandUnloadedView { get; private set; }
        public ICommand TakePictureCommand { get; private set; }
        public ICommand FitImageCommand { get; private set; }
        public ICommand AutoFocusCommand { get; private set; }

        /// <summary>
        /// Token source handed to the focus search; AutoFocusAsync replaces the backing field
        /// directly after a failed search, so that replacement does not raise PropertyChanged.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSourceFindFocus = new CancellationTokenSource();
        public CancellationTokenSource CancellationTokenSourceFindFocus
        {
            get => _cancellationTokenSourceFindFocus;
            private set
            {
                if (_cancellationTokenSourceFindFocus != value)
                {
                    _cancellationTokenSourceFindFocus = value;
                    OnPropertyChanged(nameof(CancellationTokenSourceFindFocus));
                }
            }
        }

        public ViewModelGraphicalOverlay GraphicalOverlay { get; set; }
        public ViewModelCameraImageBrightness ViewModelCameraImageBrightness { get; set; }
        public ViewModelCameraImageFormat ViewModelCameraImageFormat { get; set; }
        public ViewModelDrawingTools ViewModelDrawingTools { get; set; }
        public ICameraServiceUi Camera => _cameraAPI;


        public string AdditionalInfoText => TIP?.TestWithImageProcessing?.AdditionalInfoText;

        /// <summary>
        /// Splits Designation on both the "Postfix: " and "Designation: " markers and returns the
        /// second piece with commas removed; for the sample input that is the text after
        /// "Designation: ". A Designation that contains no marker, or starts with a single marker
        /// and has no other, yields one piece, and a null TIP yields null, so both cases return
        /// "-".
        /// </summary>
        public string TipMatrixValue
        {
            get
            {
                //for example this input: "Postfix: '1:60' at [286;2] \r\nDesignation: '100-0073:1:60' at Device [260700500032430;A];\r\n"
                string[] arguments =
                    TIP?.Designation.Split(new[] { "Postfix: ", "Designation: " },
                    StringSplitOptions.RemoveEmptyEntries);
                if (arguments != null && arguments.Length > 1)
                {
                    return arguments[1].Replace(",", string.Empty);
                }
                return "-";
            }
        }
        /// <summary>
        /// Splits only on "Designation: ", so piece zero is the text before the marker (the postfix
        /// part in the sample) and piece one is the text after it with single quotes stripped.
        /// Without text ahead of the marker, or without the marker, there is only one piece and "-"
        /// is returned.
        /// </summary>
        public string TipDesignationValue
        {
            get
            {
                //for example this input: "Postfix: '1:60' at [286;2] \r\nDesignation: '100-0073:1:60' at Device [260700500032430;A];\r\n"
                string[] arguments =
                    TIP?.Designation.Split(new[] { "Designation: " }, StringSplitOptions.RemoveEmptyEntries);
                if (arguments != null && arguments.Length > 1)
                {
                    return arguments[1].Replace("'", string.Empty);
                }
                return "-";
            }
        }

        /// <summary>
        /// Decodes the stored teach image bytes into a new BitmapImage on every read, so each
        /// caller that reads it several times decodes it several times; a decoding failure raised
        /// here gives null rather than an exception.
        /// </summary>
        public BitmapSource SavedImage
        {
            get
            {
                if (TIP is null)
                {
                    return null;
                }

                // A missing TestWithImageProcessing is treated like a missing teach image.
                if (TIP.TestWithImageProcessing?.TeachImage is null)
                {
                    return null;
                }

                try
                {
                    BitmapImage img = new BitmapImage();
                    MemoryStream ms = new MemoryStream(TIP.TestWithImageProcessing.TeachImage);
                    img.BeginInit();
                    img.StreamSource = ms;
                    img.EndInit();

                    return img;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        private Canvas _toolOverlaySavedImage;
        public Canvas ToolOverlaySavedImage
        {
            get => _toolOverlaySavedImage;
            private set
            {
                _toolOverlaySavedImage = value;
                OnPropertyChanged(nameof(ToolOverlaySavedImage));
            }
        }
        /// <summary>
        /// Display width in device-independent units that the saved-image overlay is scaled to;
        /// DrawSavedImageToolOverlay derives its scale factor from it.
        /// </summary>
        public double CanvasWidth
        {
            get;
            set;
        } = 530;

        /// <summary>
        /// These three properties forward to the camera and raise PropertyChanged only when the
        /// camera's current value differs; without a camera the getter returns false and the setter
        /// does nothing.
        /// </summary>
        public bool CameraFitImage
        {
            get => Camera?.GetFitImage() ?? false;
            set
            {
                if (Camera is not null && Camera.GetFitImage() != value)
                {
                    Camera.SetFitImage(value);
                    OnPropertyChanged(nameof(CameraFitImage));
                }
            }
        }

        public bool ShowToolOverlay
        {
            get => Camera?.GetShowToolOverlay() ?? false;
            set
            {
                if (Camera is not null && Camera.GetShowToolOverlay() != value)
                {
                    Camera.SetShowToolOverlay(value);
                    OnPropertyChanged(nameof(ShowToolOverlay));
                }
            }
        }

        public bool AllowShowToolOverlay
        {
            get => Camera?.GetAllowShowToolOverlay() ?? false;
            set
            {
                if (Camera is not null && Camera.GetAllowShowToolOverlay() != value)
                {
                    Camera.SetAllowShowToolOverlay(value);
                    OnPropertyChanged(nameof(ShowToolOverlay));
                }
            }
        }

        private UIElement _cameraParametersView;
        public UIElement CameraParametersView
        {
            get => _cameraParametersView;
            set
            {
                _cameraParametersView = value;
                OnPropertyChanged(nameof(CameraParametersView));
            }
        }

        private UIElement _cameraLightSettingsView;
        public UIElement CameraLightSettingsView
        {
            get => _cameraLightSettingsView;
            set
            {
                _cameraLightSettingsView = value;
                OnPropertyChanged(nameof(CameraLightSettingsView));
            }
        }

        private IEnumerable<IHasUIElementForStatusbar> _componentsWithStatusBar;
        public IEnumerable<IHasUIElementForStatusbar> ComponentsWithStatusBar
        {
            get => _componentsWithStatusBar;
            set
            {
                if (_componentsWithStatusBar != value)
                {
                    _componentsWithStatusBar = value;
                    OnPropertyChanged(nameof(ComponentsWithStatusBar));
                }
            }
        }

        private bool _allowSkipCancelAndNextButtons;
        public bool AllowSkipCancelAndNextButtons
        {
            get => _allowSkipCancelAndNextButtons;
            set
            {
                if (_allowSkipCancelAndNextButtons != value)
                {
                    _allowSkipCancelAndNextButtons = value;
                    OnPropertyChanged(nameof(AllowSkipCancelAndNextButtons));
                }
            }
        }

        public string Title
        {
            // Joins the localized caption with the designation in brackets; with no position
            // loaded the brackets are empty, giving the caption followed by "-[]".
            get => Resources.Manual_correction_for_test_image_processing + "-[" + TIP?.Designation + "]";
        }

        private UserControlCameraWithOverlay _cameraPreview;
        public UserControlCameraWithOverlay CameraPreview
        {
            get => _cameraPreview;
            // Both handler calls resolve the view model through the overlay's new preview, so the
            // remove-then-add pair keeps OnCameraPreviewChanged attached at most once on that view
            // model even when the setter runs repeatedly.
            set
            {
                _cameraPreview = value;
                GraphicalOverlay.CameraPreview = _cameraPreview;
                GetViewModelCameraWithOverlay()?.RemoveCameraPreviewChangedHandler(OnCameraPreviewChanged);
                GetViewModelCameraWithOverlay()?.AddCameraPreviewChangedHandler(OnCameraPreviewChanged);
                OnPropertyChanged(nameof(CameraPreview));
            }
        }

        private TestImageProcessingPosition _tip;
        public TestImageProcessingPosition TIP
        {
            get => _tip;
            // Raises change notification for every property derived from the position, then
            // redraws the saved-image overlay synchronously on the UI thread and finally starts
            // the rotational move, which also clears the confirm flag. Setting null still
            // notifies; the draw and the move then return early.
            set
            {
                _tip = value;
                OnPropertyChanged(nameof(TIP));
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(WireDetectRotationalDirection));
                OnPropertyChanged(nameof(WireDetectQuadrant));
                OnPropertyChanged(nameof(TeachedAngle));
                OnPropertyChanged(nameof(TipMatrixValue));
                OnPropertyChanged(nameof(TipDesignationValue));
                OnPropertyChanged(nameof(AdditionalInfoText));
                OnPropertyChanged(nameof(SavedImage));
                DrawToolOverlayForSavedImage();
                MoveToRotationalPosition();
            }
        }

        public string WireDetectRotationalDirection
        {
            get
            {
                // Empty unless the entry is in wire-detect mode; ClockWise then selects between
                // the two localized direction texts.
                if (TIP?.TestWithImageProcessing?.WireDetectMode ?? false)
                {
                    return TIP.TestWithImageProcessing.ClockWise ?
                        Resources.ViewModelTestImageProcessingManualCorrection_Clockwise :
                        Resources.ViewModelTestImageProcessingManualCorrection_CounterClockwise;
                }
                return string.Empty;
            }
        }

        public string WireDetectQuadrant
        {
            get
            {
                // Quadrant A maps to the red text and every other quadrant to blue, regardless of
                // wire-detect mode.
                if (TIP?.TestWithImageProcessing != null)
                {
                    return TIP.TestWithImageProcessing.TestQuadrant == ENTestQuadrant.A ?
                        Resources.ViewModelTestImageProcessingManualCorrection_Red :
                        Resources.ViewModelTestImageProcessingManualCorrection_Blue;
                }
                return string.Empty;
            }
        }

        public string TeachedAngle
        {
            get
            {
                // Formats the taught angle according to the user's angle preference; null when no
                // position or entry is loaded.
                if (TIP == null || TIP.TestWithImageProcessing == null)
                {
                    return null;
                }

                var formatter = new FormatterAngleToUserPreference();
                double angle = TIP.TestWithImageProcessing.TeachedAngle;
                return formatter.Convert(angle, typeof(string), null, UnitAnglePreset.Culture)?.ToString();
            }
        }

        public string UnitLength => WELRORA.UtilsManaged.UnitLengthPreset.Unit;

        public string UnitAngle => WELRORA.UtilsManaged.UnitAnglePreset.Unit;

        public void InitializeCameraAndOverlay()
        {
            // Runs Initialize synchronously on the UI dispatcher, blocking the caller until it
            // finishes; a failure is reported through Utils.HandleException and not rethrown, so
            // Loaded carries on.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    CameraPreview.Initialize(
                        camera: _cameraAPI,
                        tester: _tester
                    );
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            });
        }

        public void LoadTestImageProcessingPosition()
        {
            // Draws the live test-direction arrow for the active sensor's tool onto the preview,
            // using the camera's current pixel size and field of view. It expects TIP and its
            // TestWithImageProcessing to be set, while the image-format handler checks TIP alone
            // before calling. A missing colour falls back to orange and a stored thickness of 0
            // draws at DefaultToolThickness, 4.
            TaskServices.PerformInvokeDispatcherAction(new Action(() =>
            {
                ITool tool = _tester.CurrentlyActiveSensorAssembly?.Tool;
                SolidColorBrush color = TIP.TestWithImageProcessing.ToolColor ?? new SolidColorBrush(Colors.Orange);
                int thickness = TIP.TestWithImageProcessing.ToolThickness;
                if (thickness == 0)
                {
                    thickness = DefaultToolThickness;
                }

                List<UIElement> elements = ToolVisualisation.GetTestDirectionArrow(
                    tool: tool,
                    cameraSize: GetCameraSize(),
                    fov: new Point
                    {
                        X = _cameraAPI.GetCurrentFieldOfViewWidth(),
                        Y = _cameraAPI.GetCurrentFieldOfViewHeight()
                    },
                    testDistance: TIP.TestWithImageProcessing.DistanceFrom,
                    clockWiseHookRotation: TIP.TestWithImageProcessing.ClockWise,
                    color: color,
                    thickness);

                CameraPreview.SetOverlayElements(elements, color);
            }), "LoadTestImageProcessingPosition");
        }

        private Size GetCameraSize()
        {
            // Reads the GenICam Width and Height parameters as pixel counts; the long values widen
            // to double for Size, so 2448 by 2048 becomes a 2448.0 by 2048.0 size.
            long width;
            _cameraAPI.GetParameterValue(GenICamParameterId.Width, out width);
            long height;
            _cameraAPI.GetParameterValue(GenICamParameterId.Height, out height);
            return new Size(width, height);
        }

        private void Unloaded()
        {
            // Reverses Loaded: detaches both handlers, deinitializes the preview, sets the standby
            // timer back to Live and shows the focus area again. A failure is reported and
            // swallowed, so the steps after the failing one are skipped.
            try
            {
                ViewModelCameraImageFormat.PropertyChanged -= ViewModelCameraImageFormat_PropertyChanged;
                GetViewModelCameraWithOverlay()?.RemoveCameraPreviewChangedHandler(OnCameraPreviewChanged);
                CameraPreview?.Deinitialize();

                _tester?.SetSystemStateStandByTime(SystemStateSubStateStandbyTime.Live);
                ViewModelCameraPreview viewModel = GetViewModelCameraPreview();
                if (viewModel != null)
                {
                    viewModel.IsFocusAreaVisible = true;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void MoveToRotationalPosition()
        {
            // Clears the confirm flag first, so a confirmation given for the previous position
            // cannot carry over to the new one.
            _confirmButtonPressed = false;
            TestImageProcessingEntry testWithImageProcessing = TIP?.TestWithImageProcessing;
            if (testWithImageProcessing is null)
            {
                return;
            }

            // The taught angle is converted by HalconAngleToSigmaAngle, then the absolute move
            // runs as a background task so the TIP setter returns without waiting; the tester must
            // implement IRotationalMoveApi or the cast fails inside that task.
            double angle = testWithImageProcessing.HalconAngleToSigmaAngle(testWithImageProcessing.TeachedAngle);
            TaskServices.RunTask("ViewModelTestImageProcessingManualCorrection.MoveToRotationalPosition Mote to rotation position", new Action(() =>
            {
                ((IRotationalMoveApi)_tester).RotationalAxisMoveAbsolute(angle);
            }));
        }

        private void PerformConfirmTestImageProcessing()
        {
            // Only records the decision and locks the buttons; unlike cancel, the window is not
            // closed here.
            AllowSkipCancelAndNextButtons = false;
            _confirmButtonPressed = true;
        }

        private void PerformSkipTestImageProcessing()
        {
            AllowSkipCancelAndNextButtons = false;
            _skipButtonPressed = true;
        }

        private Action<object> CancelTestImageProcessing()
        {
            // Returns the action that DelegateCommand invokes with the command parameter, which
            // must be the owning Window; any other parameter, including null, leaves the flag and
            // buttons untouched. The close is queued on the dispatcher rather than run inline.
            return x =>
            {
                if (!(x is Window w))
                {
                    return;
                }

                AllowSkipCancelAndNextButtons = false;
                _cancelButtonPressed = true;
                TaskServices.PerformQueueInvokeDispatcherAction(new Action(() =>
                {
                    w.Close();
                }), "CancelTestImageProcessing");
            };
        }

        public bool IsCanceled()
        {
            return _cancelButtonPressed;
        }

        public bool IsConfirmed()
        {
            return _confirmButtonPressed;
        }

        public bool IsSkipped()
        {
            return _skipButtonPressed;
        }

        public void ClearSkip()
        {
            // Resets only the skip flag; the confirm flag is reset by StartManualCorrection and by
            // each TIP change.
            this._skipButtonPressed = false;
        }

        public void StartManualCorrection()
        {
            _confirmButtonPressed = false;
        }

        private void DrawToolOverlayForSavedImage()
        {
            // Dispatcher.Invoke runs the drawing on the UI thread and blocks the caller until the
            // canvases are built.
            Application.Current.Dispatcher.Invoke(DrawSavedImageToolOverlay);
        }

        private void DrawSavedImageToolOverlay()
        {
            // Builds the overlay for the stored teach image: a clipping canvas sized to the
            // displayed image holds a square inner canvas, shifted by the taught pixel offset and
            // rotated by the taught angle, onto which the tool and test arrow are drawn. With no
            // image or no matching tool it returns before assigning ToolOverlaySavedImage, so the
            // previous overlay stays in place.
            if (SavedImage is null)
            {
                return;
            }

            // Width is in device-independent units while PixelWidth is in pixels, so the factor
            // maps image pixels to canvas units. Example: a 1060 by 800 pixel image at 96 dpi
            // gives 530 / 1060 = 0.5 and an overlay of 530 by 400.
            double canvasWidthScale = CanvasWidth / SavedImage.Width;

            ITool tool = GetToolFromTestImageProcessingSensor(
                TIP.TestWithImageProcessing.SensorSerialNr,
                TIP.TestWithImageProcessing.SensorType,
                TIP.TestWithImageProcessing.ForceRange);

            if (tool is null)
            {
                return;
            }


            Canvas rotationOverlay = new Canvas();

            ToolOverlaySavedImage = new Canvas
            {
                ClipToBounds = true
            };

            ToolOverlaySavedImage.Width = SavedImage.PixelWidth * canvasWidthScale;
            ToolOverlaySavedImage.Height = SavedImage.PixelHeight * canvasWidthScale;

            ToolOverlaySavedImage.Children.Add(rotationOverlay);

            double wireDetectionOriginX = TIP.TestWithImageProcessing.PixelOffsetFromCenterTeachImageX;
            double wireDetectionOriginY = TIP.TestWithImageProcessing.PixelOffsetFromCenterTeachImageY;

            // Taught pixel offsets are scaled like the image, so (100, -40) pixels at scale 0.5
            // becomes a margin of (50, -20).
            double xOrigin = wireDetectionOriginX * canvasWidthScale;
            double yOrigin = wireDetectionOriginY * canvasWidthScale;

            rotationOverlay.Margin = new Thickness(xOrigin, yOrigin, 0, 0);

            double rotationAnglePosition = ToolVisualisation.ConvertHalconAngleToCanvasAngle(
                tool: tool,
                halconAngle: TIP.TestWithImageProcessing.RotationTeachImage,
                testDistance: TIP.TestWithImageProcessing.DistanceFrom,
                testDirectionBlue: TIP.TestWithImageProcessing.TestQuadrant == ENTestQuadrant.B,
                clockwise: TIP.TestWithImageProcessing.ClockWise);

            // The pivot is given in the inner canvas's own coordinates as half the clipping canvas
            // size, (265, 200) in the example, so it sits at the clipping canvas centre shifted by
            // the margin.
            rotationOverlay.RenderTransform =
                new RotateTransform(rotationAnglePosition, ToolOverlaySavedImage.Width / 2, ToolOverlaySavedImage.Height / 2);

            // The inner canvas is made square with the larger side, 530 by 530 in the example, and
            // the outer canvas's ClipToBounds cuts off whatever extends past the image after
            // shifting and rotating.
            rotationOverlay.Width = Math.Max(ToolOverlaySavedImage.Width, ToolOverlaySavedImage.Height);
            rotationOverlay.Height = Math.Max(ToolOverlaySavedImage.Width, ToolOverlaySavedImage.Height);

            Point cameraFoVTeachImage = new Point(TIP.TestWithImageProcessing.CameraFoVTeachImageX, TIP.TestWithImageProcessing.CameraFoVTeachImageY);
            Size cameraScreenResolution = new Size(ToolOverlaySavedImage.Width, ToolOverlaySavedImage.Height);

            // Saved-image drawings default to yellow while the live arrow defaults to orange; a
            // thickness of 0 again falls back to DefaultToolThickness and is passed only to the
            // arrow, not to the tool outline.
            SolidColorBrush color = TIP.TestWithImageProcessing.ToolColor ?? Brushes.Yellow;

            int thickness = TIP.TestWithImageProcessing.ToolThickness == 0 ? DefaultToolThickness : TIP.TestWithImageProcessing.ToolThickness;

            // Both drawings take the field of view stored with the teach image and the overlay
            // size instead of the live camera values, so they follow the saved picture's scale.
            List<UIElement> toolDrawing = ToolVisualisation.GetTool(
                tool: tool,
                overlaySize: cameraScreenResolution,
                fov: cameraFoVTeachImage,
                color: color);

            List<UIElement> testArrowDrawing = ToolVisualisation.GetTestDirectionArrow(
                tool: tool,
                cameraSize: cameraScreenResolution,
                fov: cameraFoVTeachImage,
                testDistance: TIP.TestWithImageProcessing.DistanceFrom,
                clockWiseHookRotation: TIP.TestWithImageProcessing.ClockWise,
                color: color,
                thickness);

            toolDrawing?.ForEach(element => rotationOverlay.Children.Add(element));
            testArrowDrawing?.ForEach(element => rotationOverlay.Children.Add(element));
        }

        private async Task AutoFocusAsync()
        {
            // Searches for focus on this view model's camera with the focus settings stored for
            // its serial number; after ConfigureAwait(false) the rest may run off the UI thread.
            // On failure the error is reported and the token source is disposed and replaced, so
            // the next run starts with a fresh, uncancelled token.
            Utils45.OperatorLogSend(this, nameof(AutoFocusAsync));
            try
            {
                await _tester.FindFocusUnconditionallyAsync(_cameraAPI, _cancellationTokenSourceFindFocus.Token,
                    _tester.CameraFocusService.GetFocusSettings(_cameraAPI.GetSerialNumber())).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);

                _cancellationTokenSourceFindFocus.Dispose();
                _cancellationTokenSourceFindFocus = null;
                _cancellationTokenSourceFindFocus = new CancellationTokenSource();
            }
        }

        private void FitImage()
        {
            // Toggles through CameraFitImage, so the camera call and change notification come from
            // that setter.
            CameraFitImage = !CameraFitImage;
        }

        private async void TakePicture()
        {
            // As async void, any failure must be caught inside or it escapes to the
            // synchronization context. The file name comes from the machine parameters, and the
            // saved file is then handed to the tester's picture control when one exists; lines
            // after the awaited save may run on a thread-pool thread.
            if (_cameraAPI is null)
            {
                return;
            }

            try
            {
                string filePath = _machineParameters.SuggestMediaFilename();
                await _cameraAPI.SaveCameraPictureAsync(this, filePath, _cameraAPI.GetDefaultImageFormat()).ConfigureAwait(false);
                ICanSaveCameraPictures pictures = _tester.CameraPicturesControl;
                pictures?.SaveCameraPicture(filePath);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }

        }

        private void Loaded()
        {
            // The image-format handler is removed before being added, so repeated loads keep one
            // subscription. A fresh preview control is created on every load, and its setter wires
            // the overlay and preview-changed handler before InitializeCameraAndOverlay uses it.
            // The standby timer switches to WaitManualAction and the focus area is hidden until
            // Unloaded restores both.
            CameraLightSettingsView = _cameraAPI.GetUiElementExposureLightsResolution();
            CameraParametersView = _cameraAPI.GetUiElementCameraParameters();

            ViewModelCameraImageFormat.PropertyChanged -= ViewModelCameraImageFormat_PropertyChanged;
            ViewModelCameraImageFormat.PropertyChanged += ViewModelCameraImageFormat_PropertyChanged;

            try
            {
                CameraPreview = new UserControlCameraWithOverlay();
                _tester?.SetSystemStateStandByTime(SystemStateSubStateStandbyTime.WaitManualAction);
                InitializeCameraAndOverlay();
                ViewModelCameraPreview viewModel = GetViewModelCameraPreview();
                if (viewModel != null)
                {
                    viewModel.IsFocusAreaVisible = false;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ViewModelCameraImageFormat_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of DefaultImageFormat redraws the live arrow, whose size comes from
            // the camera's current Width, Height and field of view; with no position loaded
            // nothing is drawn.
            if (e.PropertyName == nameof(ViewModelCameraImageFormat.DefaultImageFormat))
            {
                if (TIP is not null)
                {
                    LoadTestImageProcessingPosition();
                }
            }
        }

        private void OnCameraPreviewChanged(object sender, EventArgs e)
        {
            // Hands the preview view model, resolved anew through the overlay, to the
            // drawing-tools and image-format helpers so they follow the current preview control.
            ViewModelDrawingTools.SetCameraPreview(GetViewModelCameraPreview());
            ViewModelCameraImageFormat.SetCameraPreview(GetViewModelCameraPreview());
        }

        private ViewModelCameraWithOverlay GetViewModelCameraWithOverlay()
        {
            // Reads the overlay preview's DataContext by direct cast: a DataContext of another
            // type throws InvalidCastException, while a missing overlay, missing preview or null
            // DataContext gives null.
            if (GraphicalOverlay is not null &&
                GraphicalOverlay.CameraPreview is FrameworkElement element)
            {
                return (ViewModelCameraWithOverlay)element.DataContext;
            }
            return null;
        }

        private ViewModelCameraPreview GetViewModelCameraPreview()
        {
            // Goes one level deeper, to the preview control inside the overlay view model, again
            // through its DataContext; any missing link gives null.
            ViewModelCameraWithOverlay viewModelCameraWithOverlay = GetViewModelCameraWithOverlay();
            if (viewModelCameraWithOverlay is not null &&
                viewModelCameraWithOverlay.CameraPreviewControl is FrameworkElement element)
            {
                return (ViewModelCameraPreview)element.DataContext;
            }
            return null;
        }

        private void InitCommands()
        {
            // Each RelayCommand and DelegateCommand gets a name of the form class.method, for
            // example "ViewModelTestImageProcessingManualCorrection.Loaded", while
            // AutoFocusCommand is created without one. CancelTestImageProcessing() is called once
            // here to build the parameterized action.
            string name = nameof(ViewModelTestImageProcessingManualCorrection);
            CommandLoadedView = new RelayCommand(Loaded, $"{name}.{nameof(Loaded)}");
            CommandUnloadedView = new RelayCommand(Unloaded, $"{name}.{nameof(Unloaded)}");

            CommandTestImageProcessingConfirmed = new RelayCommand(PerformConfirmTestImageProcessing, $"{name}.{nameof(PerformConfirmTestImageProcessing)}");
            CommandTestImageProcessingSkipped = new RelayCommand(PerformSkipTestImageProcessing, $"{name}.{nameof(PerformSkipTestImageProcessing)}");
            CommandTestImageProcessingCanceled = new DelegateCommand(CancelTestImageProcessing(), $"{name}.{nameof(CancelTestImageProcessing)}");

            TakePictureCommand = new RelayCommand(TakePicture, $"{name}.{nameof(TakePicture)}");
            FitImageCommand = new RelayCommand(FitImage, $"{name}.{nameof(FitImage)}");
            AutoFocusCommand = new AsyncTaskRelayCommand(AutoFocusAsync);
        }

        /// <summary>
        /// Returns the ITool of the sensor assembly whose serial number matches, or else whose sensor type and force range match.
        /// If neither serial number nor sensor type is set, or no assembly matches, the currently active sensor assembly's tool is returned.
        /// </summary>
        private ITool GetToolFromTestImageProcessingSensor(string sensorSerialNumber, Type sensorType, double forceRange)
        {
            // A missing tester, measurement unit or assembly list returns null, which makes
            // DrawSavedImageToolOverlay draw nothing.
            if (_tester == null)
            {
                return null;
            }
            if (_tester.MeasurementUnit == null)
            {
                return null;
            }
            ISensorAssembly[] sensorAssemblies = _tester.MeasurementUnit.SensorAssemblies;
            if (sensorAssemblies == null)
            {
                return null;
            }
            // This fallback needs both values missing: a set serial number with a null type still
            // searches, and the type search then matches only assemblies whose GetSensorType
            // returns null.
            if (string.IsNullOrEmpty(sensorSerialNumber) && sensorType == null)
            {
                return _tester.CurrentlyActiveSensorAssembly?.Tool;
            }
            // try to find matching assembly by sensor serial number
            ISensorAssembly assembly = sensorAssemblies.FirstOrDefault(s => s.IsValid() && s.GetSensorSerialNumber() == sensorSerialNumber);
            // try to find matching assembly by sensor type and force range
            if (assembly == null)
            {
                // Force ranges must be exactly equal as doubles, so 50 matches 50.0 but not
                // 49.9999; invalid assemblies are skipped in both searches.
                assembly = sensorAssemblies.FirstOrDefault(s => s.IsValid() && s.GetSensorType() == sensorType && s.GetForceRange() == forceRange);
                if (assembly == null)
                {
                    return _tester.CurrentlyActiveSensorAssembly?.Tool;
                }
            }
            return assembly.Tool;
        }
    }
}
