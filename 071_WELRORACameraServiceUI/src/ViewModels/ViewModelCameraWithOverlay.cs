/*
 * Draws a tool outline and caller-supplied elements over a camera preview, rotated to follow the
 * tester's current tool angle, and turns clicks on the preview into tester moves. Initialize
 * connects the view model to camera and tester events and gets the preview view and its view model
 * from CameraViewModelAndViewRegistration. DeInitialize undoes that wiring. Camera parameter
 * changes, container resizes and changes of the active sensor assembly all lead to DrawTool.
 * DrawTool rebuilds the contents of a rotating canvas held inside a clipping canvas, while tester
 * property changes only adjust that canvas's rotation angle. A click goes through
 * CalculateOffsetVectorFromScreenCoordinate and the current tester position to a GotoPosition call
 * on a background task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using WELRORA.CameraManagementService;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CameraService.UI.Helper;
using WELRORA.CameraService.UI.Properties;
using WELRORA.CameraUtils;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.DialogService;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CameraService.UI.ViewModels
{
    public class ViewModelCameraWithOverlay : BindableBase, IViewModelCameraWithOverlay
    {
        private bool _moveTesterOnDoubleClick;
        /// <summary>
        /// Set once in Initialize from the stage position paired with this camera; it decides
        /// whether click offsets are rotated by the overlay angle.
        /// </summary>
        private bool _stagePositionHasRotatedToolToCameraOffset;

        private bool _initialized;
        private ITester _tester;
        private ITool _tool;
        private IFiducialRecognitionHostWindow _fiducialRecognitionHostWindow;
        /// <summary>
        /// True when the tester lists this camera among its computer-vision cameras;
        /// MoveTesterToScreenCoordinate does nothing while it is false.
        /// </summary>
        private bool _cameraUsedForComputerVision;

        /// <summary>
        /// Inner canvas that carries the RotateTransform and all drawn elements; it lives inside
        /// ToolOverlay and is created together with it in DrawTool.
        /// </summary>
        private Canvas _rotatingOverlay;
        private List<UIElement> _additionalOverlayUiElements;

        public event EventHandler CameraPreviewChanged;

        private ViewModelCameraPreview _cameraPreviewViewModel;

        private ICameraServiceUi _camera;
        public ICameraServiceUi Camera
        {
            get { return _camera; }
            private set { SetProperty(ref _camera, value); }
        }

        public bool ShowToolOverlay
        {
            // With no camera the getter reports false and the setter below ignores the value.
            get { return _camera?.GetShowToolOverlay() == true; }
            set
            {
                // Only a real change is passed to the camera and announced, so writing the current
                // value back raises no notification.
                if (_camera != null && _camera.GetShowToolOverlay() != value)
                {
                    _camera.SetShowToolOverlay(value);
                    RaisePropertyChanged();
                }
            }
        }

        private double _toolAngle;
        public double ToolAngle
        {
            get { return _toolAngle; }
            set { SetProperty(ref _toolAngle, value); }
        }

        private UIElement _cameraPreviewControl;
        public UIElement CameraPreviewControl
        {
            get { return _cameraPreviewControl; }
            // Unlike the SetProperty setters, this raises both notifications on every assignment,
            // including the null assigned in DeInitialize.
            private set
            {
                _cameraPreviewControl = value;
                RaisePropertyChanged();
                CameraPreviewChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private Canvas _toolOverlay;
        public Canvas ToolOverlay
        {
            get { return _toolOverlay; }
            private set { SetProperty(ref _toolOverlay, value); }
        }

        /// <summary>
        /// Stays yellow until Initialize or SetAdditionalUIElementsAndToolColor receives a non-null
        /// brush.
        /// </summary>
        private Brush _toolColor = Brushes.Yellow;

        public void AddCameraPreviewChangedHandler(EventHandler onCameraPreviewChanged)
        {
            CameraPreviewChanged += onCameraPreviewChanged;
        }

        public void RemoveCameraPreviewChangedHandler(EventHandler onCameraPreviewChanged)
        {
            CameraPreviewChanged -= onCameraPreviewChanged;
        }

        public void Initialize(
            ICameraServiceUi camera,
            ITester tester,
            bool moveTesterOnDoubleClick = true,
            List<UIElement> additionalOverlayUiElements = null,
            IFiducialRecognitionHostWindow fiducialRecognitionHostWindow = null,
            IAngleProvider angleProvider = null,
            Brush toolColor = null,
            ViewModelCameraPreview cameraPreviewViewModel = null)
        {
            // These references are replaced on every call, even when the guard below returns
            // early. A repeat call therefore changes the camera and tester without redoing
            // subscriptions or preview setup.
            _tester = tester;
            Camera = camera;
            _moveTesterOnDoubleClick = moveTesterOnDoubleClick;
            _fiducialRecognitionHostWindow = fiducialRecognitionHostWindow;
            _cameraPreviewViewModel = cameraPreviewViewModel;

            if (_initialized)
            {
                return;
            }

            var usedStagePositions = _tester.GetAllCamerasUsedForComputerVision().ToArray();

            // Matching is by reference equality of the camera objects.
            _cameraUsedForComputerVision = usedStagePositions.Any(p => p.Camera == Camera);

            _stagePositionHasRotatedToolToCameraOffset = false;
            if (_cameraUsedForComputerVision)
            {
                var pair = usedStagePositions.FirstOrDefault(p => p.Camera == Camera);
                if (pair != null)
                {
                    _stagePositionHasRotatedToolToCameraOffset = tester.StagePositionHasRotatedToolToCameraOffset(pair.stagePosition);
                }
            }

            Camera?.AddOnPropertyChanged(OnCameraViewPropertyChanged);
            Camera?.AddOnParameterChangeHandler(Camera_PropertyChanged);

            ((INotifyPropertyChanged)_tester).PropertyChanged -= CurrentPositionChanged;
            _tester.ActiveSensorAssemblyChanged -= Tester_ActiveSensorAssemblyChanged;
            ((INotifyPropertyChanged)_tester).PropertyChanged += CurrentPositionChanged;
            _tester.ActiveSensorAssemblyChanged += Tester_ActiveSensorAssemblyChanged;

            // Replaces any view model passed in the cameraPreviewViewModel argument with the one
            // held by the registration for this camera.
            _cameraPreviewViewModel = CameraViewModelAndViewRegistration.GetCameraPreviewViewModel(Camera, _fiducialRecognitionHostWindow, _tester?.CameraFocusService);

            _initialized = true;

            CameraPreviewControl = CameraViewModelAndViewRegistration.GetCameraPreviewView(Camera, _fiducialRecognitionHostWindow, _tester?.CameraFocusService);

            // Must follow the CameraPreviewControl assignment, because DrawTool returns without
            // drawing while the preview control is null.
            SetAdditionalUIElementsAndToolColor(additionalOverlayUiElements, toolColor);
            SetToolRotation(GetToolAngle());
        }

        public void SetAdditionalUIElementsAndToolColor(List<UIElement> additionalOverlayUiElements, Brush toolColor)
        {
            // A null list becomes empty so that the foreach in DrawTool can run without a check.
            _additionalOverlayUiElements = additionalOverlayUiElements ?? new List<UIElement>();
            _tool = _tester.CurrentlyActiveSensorAssembly?.Tool;
            if (null != toolColor)
                _toolColor = toolColor;

            // Redraws at once so the new elements and colour appear without waiting for a camera
            // event.
            OnCameraViewPropertyChanged(this, null);
        }

        public ViewModelCameraPreview GetViewModelCameraPreview()
        {
            return _cameraPreviewViewModel;
        }

        // backwards compatibility, should be named DrawOverlay
        private void OnCameraViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DrawTool();
            RaisePropertyChanged(nameof(ShowToolOverlay));
        }

        /// <summary>
        /// Undoes Initialize in reverse order; a second call, or a call before Initialize, returns
        /// at the guard.
        /// </summary>
        public void DeInitialize()
        {
            if (!_initialized)
                return;

            _tester.ActiveSensorAssemblyChanged -= Tester_ActiveSensorAssemblyChanged;
            ((INotifyPropertyChanged)_tester).PropertyChanged -= CurrentPositionChanged;

            Camera?.RemoveOnParameterChangeHandler(Camera_PropertyChanged);
            Camera?.RemoveOnPropertyChanged(OnCameraViewPropertyChanged);

            // Runs before Camera is cleared below, since the registration is looked up by this
            // camera.
            CameraViewModelAndViewRegistration.CloseCameraPreviewView(Camera);

            _initialized = false;

            Camera = null;
            CameraPreviewControl = null;
            // Clearing ToolOverlay makes the next DrawTool build fresh canvases; clearing the
            // inner canvas detaches the additional elements so another panel can take them as
            // children.
            ToolOverlay = null;
            _rotatingOverlay?.Children.Clear();
            _rotatingOverlay = null;
        }

        private Size? _containerSize;
        /// <summary>
        /// Size of the container the camera preview is shown in. Defaults to the sensor preview resolution.
        /// </summary>
        public Size? ContainerSize
        {
            get
            {
                return _containerSize;
            }
            set
            {
                // Comparing the nullable values means null to null, or the same size, triggers no
                // redraw; any change redraws because the drawing scale depends on it.
                if (!_containerSize.Equals(value))
                {
                    _containerSize = value;
                    RaisePropertyChanged();
                    OnCameraViewPropertyChanged(this, null);
                }
            }
        }

        public void DrawTool()
        {
            if (Camera == null || CameraPreviewControl == null)
                return;

            // The first call builds the clipping outer canvas and the rotating inner one. Later
            // calls keep both and only empty the inner canvas before refilling it.
            if (ToolOverlay == null)
            {
                _rotatingOverlay = new Canvas();
                ToolOverlay = new Canvas
                {
                    ClipToBounds = true,
                };
                ToolOverlay.Children.Add(_rotatingOverlay);
            }
            else
            {
                _rotatingOverlay.Children.Clear();
            }

            Camera.GetParameterValue<long>(GenICamParameterId.Width, out long width);
            Camera.GetParameterValue<long>(GenICamParameterId.Height, out long height);

            var sensorResolution = new Size(width, height);
            var desiredContainerSize = ContainerSize ?? new Size(width, height);
            // Ratio of sensor pixels to container units, taking the smaller axis. Example: sensor
            // 2000x1000 in a 1000x1000 container gives min(2, 1) = 1; with no ContainerSize the
            // ratio is 1.
            var scale = Math.Min(width / desiredContainerSize.Width, height / desiredContainerSize.Height);

            ToolOverlay.Width = sensorResolution.Width;
            ToolOverlay.Height = sensorResolution.Height;

            // Rotates about the sensor centre, so a 1920x1080 sensor turns about (960, 540).
            _rotatingOverlay.RenderTransform = new RotateTransform(ToolAngle, sensorResolution.Width / 2, sensorResolution.Height / 2);
            // The inner canvas is a square with a side equal to the larger sensor dimension, e.g.
            // 1920x1920 for a 1920x1080 sensor.
            _rotatingOverlay.Width = Math.Max(sensorResolution.Width, sensorResolution.Height);
            _rotatingOverlay.Height = Math.Max(sensorResolution.Width, sensorResolution.Height);

            if (_tool != null)
            {
                var fieldOfViewInMm = new Point(Camera.GetCurrentFieldOfViewWidth(), Camera.GetCurrentFieldOfViewHeight());
                var toolElements = ToolVisualisation.GetTool(_tool, sensorResolution, fieldOfViewInMm, _toolColor, scale);
                toolElements?.ForEach(e =>
                {
                    _rotatingOverlay.Children.Add(e);
                });
            }

            // The additional elements are added again on each redraw, because the Clear above
            // removed them.
            foreach (UIElement uiElement in _additionalOverlayUiElements)
            {
                _rotatingOverlay.Children.Add(uiElement);
            }
        }

        public void SetToolRotation(double angle)
        {
            // Updates both the live transform and ToolAngle inside WpfControlExtensions.Invoke;
            // any exception inside goes to Utils.HandleException and is not passed on.
            WpfControlExtensions.Invoke(() =>
            {
                try
                {
                    if (_rotatingOverlay?.RenderTransform is RotateTransform t)
                    {
                        t.Angle = angle;
                    }
                    ToolAngle = angle;
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            });
        }

        /// <summary>
        /// Jumps the tester to the position the user clicked on
        /// </summary>
        /// <param name="x">the screen coordinate</param>
        /// <param name="y">the screen coordinate</param>
        public async Task MoveTesterToScreenCoordinate(double x, double y)
        {
            try
            {
                // Both guards return quietly, so a double click on a camera that is not used for
                // computer vision simply does nothing.
                if (!_moveTesterOnDoubleClick)
                    return;

                if (!_cameraUsedForComputerVision)
                    return;

                // The click is converted to a tester position first. The move itself then runs on
                // a long-running task so that GotoPosition does not hold the caller's thread.
                var position = await GetPositionFromScreenCoordinate(x, y).ConfigureAwait(false);
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask();

                    _tester.WrapAroundJoyStick(() =>
                    {
                        _tester.GotoPosition(position);
                    }, true, true, false);
                }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // All failures are handled here, so the returned task always completes normally.
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Falls back to the preview control's size while the overlay has not been laid out and
        /// reports 0, NaN or infinity. If the preview control is not a UserControl, the value is
        /// returned as it is.
        /// </summary>
        private double GetActualWidth()
        {
            var width = ToolOverlay == null ? double.NaN : ToolOverlay.ActualWidth;
            if (width == 0 || double.IsNaN(width) || double.IsInfinity(width))
            {
                if (CameraPreviewControl is UserControl userControl)
                {
                    return userControl.ActualWidth;
                }
            }
            return width;
        }

        private double GetActualHeight()
        {
            var height = ToolOverlay == null ? double.NaN : ToolOverlay.ActualHeight;
            if (height == 0 || double.IsNaN(height) || double.IsInfinity(height))
            {
                if (CameraPreviewControl is UserControl userControl)
                {
                    return userControl.ActualHeight;
                }
            }
            return height;
        }

        /// <summary>
        /// Returns the vector at the coordinates the user clicked on
        /// </summary>
        public Vector CalculateOffsetVectorFromScreenCoordinate(double x, double y)
        {
            // Stays the zero vector when no usable size is known, because NaN or 0 fails the width
            // > 0 && height > 0 test.
            var pos = new Vector();
            var toolAngle = 0.0;
            // The overlay angle is applied only for stage positions with a rotated tool-to-camera
            // offset; otherwise the offset is used unrotated.
            if (_rotatingOverlay?.RenderTransform is RotateTransform t && _stagePositionHasRotatedToolToCameraOffset)
            {
                toolAngle = t.Angle;
            }

            var width = GetActualWidth();
            var height = GetActualHeight();

            if (width > 0 && height > 0)
            {
                // Offset of the click from the centre. Example: in an 800x600 area, a click at
                // (500, 300) gives (100, 0).
                var offset = new Vector { X = x - (width / 2), Y = y - (height / 2) };
                var offsetRotated = RotateVector(offset, toolAngle);

                CameraExtensions.CorrectPositionUnderCameraForFlipping(_camera, out bool flipped_x, out bool flipped_y);

                offsetRotated.X = offsetRotated.X * (flipped_x ? -1 : 1);
                offsetRotated.Y = offsetRotated.Y * (flipped_y ? -1 : 1);

                // Scales pixels to field-of-view units, with X negated and Y not. Continuing the
                // example at angle 0 with no flip and a field of view 8 wide: X = -100 / 800 * 8 =
                // -1, Y = 0.
                pos = new Vector
                {
                    X = -offsetRotated.X / width * Camera.GetCurrentFieldOfViewWidth(),
                    Y = offsetRotated.Y / height * Camera.GetCurrentFieldOfViewHeight(),
                };
            }
            return pos;
        }

        /// <summary>
        /// Returns the tester position the user clicked on
        /// </summary>
        private async Task<Position> GetPositionFromScreenCoordinate(double x, double y)
        {
            // Computed before the background task, because it reads the overlay and preview sizes
            // and the transform.
            var offsetVector = CalculateOffsetVectorFromScreenCoordinate(x, y);
            return await Task.Factory.StartNew(() =>
            {
                Utils45.LogStartBackgroundTask();

                var currentPosition = _tester.GetPosition(true, true);
                // Only x and y are set, so adding this position moves the current position in the
                // plane and leaves its other fields as returned by GetPosition.
                var offsetPosition = new Position
                {
                    x = offsetVector.X,
                    y = offsetVector.Y
                };
                return Position.Add(currentPosition, offsetPosition);
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
        }

        private static Vector RotateVector(Vector v, double angle)
        {
            // Converts degrees to radians and applies the standard rotation matrix. Example: 90
            // degrees turns (1, 0) into (0, 1).
            var rad = angle / 360 * 2 * Math.PI;
            var cosAngle = Math.Cos(rad);
            var sinAngle = Math.Sin(rad);
            return new Vector(cosAngle * v.X - sinAngle * v.Y, sinAngle * v.X + cosAngle * v.Y);
        }

        /// <summary>
        /// Any GenICam parameter change, such as width or height, triggers a full redraw of the
        /// overlay.
        /// </summary>
        private void Camera_PropertyChanged(GenICamParameterId id, object value)
        {
            WpfControlExtensions.Invoke(() =>
            {
                try
                {
                    DrawTool();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            });
        }

        private void CurrentPositionChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // The tester raises PropertyChanged for any property; the angle is compared below.
                {
                    var angle = GetToolAngle();
                    // Changes of 0.5 or less are ignored. Example: with ToolAngle 10, a new angle
                    // of 10.3 is skipped and 10.6 rotates the overlay.
                    if (Math.Abs(angle - ToolAngle) > 0.5)
                    {
                        SetToolRotation(angle);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void Tester_ActiveSensorAssemblyChanged(object sender, ActiveSensorAssemblyChangedEventArgs e)
        {
            try
            {
                // Redraws only when the tool reference actually changes, and then applies the
                // angle for the new assembly.
                if (_tool != _tester.CurrentlyActiveSensorAssembly?.Tool)
                {
                    _tool = _tester.CurrentlyActiveSensorAssembly?.Tool;
                    WpfControlExtensions.Invoke(() =>
                    {
                        try
                        {
                            DrawTool();
                            SetToolRotation(GetToolAngle());
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                        }
                    });

                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private double GetToolAngle()
        {
            var position = _tester.GetPosition(false, true);
            var p = _tester.CurrentStagePosition;

            //correction for the corner sensor. (Its offset is rotated by its rotated stage position)
            if (_tester.StagePositionHasRotatedToolToCameraOffset(p))
            {
                var sensorSpecificOffsetFromToolToCameraAccurate = _tester.GetSensorSpecificOffsetFromToolToCameraAccurate(p, position, true);
                return position.p - sensorSpecificOffsetFromToolToCameraAccurate.p;
            }

            return position.p;
        }
    }
}
