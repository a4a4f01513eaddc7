/*
 * Shows a camera preview with a canvas overlay that draws the active tool at the tester's current
 * angle, and turns a double-click on the preview into a stage move. Initialise stores the camera
 * and tester, works out whether the camera is one used for computer vision, subscribes to camera
 * and tester change events, builds the preview element and draws the tool. Deinitialise undoes
 * those subscriptions and empties the overlay. The overlay is two nested canvases: an outer,
 * clipped canvas sized to the camera resolution and an inner canvas whose RotateTransform carries
 * the tool angle. DrawTool rebuilds the inner canvas content, while SetToolRotation only changes
 * the transform's angle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using Point = WELRORA.MoveApi.Position;

namespace WELRORA.CameraUtils.ViewModels
{
    public class ViewModelCameraWithOverlay : SimpleINotifyPropertyChangedImplementation, IViewModelCameraWithOverlay
    {
        public ICameraApi Camera
        {
            get
            {
                return _camera;
            }
            private set
            {
                _camera = value;
                OnPropertyChanged(nameof(Camera));
            }
        }

        public double ToolAngle
        {
            get
            {
                return _toolAngle;
            }
            set
            {
                // Notifies only on a real change, so SetToolRotation calls that pass the same
                // angle again do not refresh bindings.
                if (!_toolAngle.Equals(value))
                {
                    _toolAngle = value;
                    OnPropertyChanged(nameof(ToolAngle));
                }
            }
        }

        public UIElement CameraPreviewControl
        {
            get
            {
                return _cameraPreviewControl;
            }
            private set
            {
                _cameraPreviewControl = value;
                OnPropertyChanged(nameof(CameraPreviewControl));
            }
        }

        public Canvas ToolOverlay
        {
            get
            {
                return _toolOverlay;
            }
            private set
            {
                _toolOverlay = value;
                OnPropertyChanged(nameof(ToolOverlay));
            }
        }

        public void SetVisibility(bool isVisible)
        {
            // Hiding sets the preview to null, which makes DrawTool return at once. Showing asks
            // the camera for a new preview element and redraws the overlay for it.
            CameraPreviewControl = isVisible ? Camera?.GetUIElementCameraPreview(_fiducialRecognitionHostWindow, _angleProvider) : null;
            DrawTool();
        }

        /// <summary>
        /// tester must not be null because it is dereferenced below. A null tool colour keeps the
        /// yellow default, and a null overlay list becomes an empty list so DrawTool can always
        /// loop over it.
        /// </summary>
        public void Initialise(ICameraApi camera, ITester tester, bool moveTesterOnDoubleClick = true, List<UIElement> additionalOverlayUiElements = null, IFiducialRecognitionHostWindow fiducialRecognitionHostWindow = null, IAngleProvider angleProvider = null, Brush toolColor = null)
        {
            _tester = tester;
            Camera = camera;
            _moveTesterOnDoubleClick = moveTesterOnDoubleClick;
            _additionalOverlayUiElements = additionalOverlayUiElements ?? new List<UIElement>();
            _fiducialRecognitionHostWindow = fiducialRecognitionHostWindow;
            _angleProvider = angleProvider;
            if (!(toolColor is null))
            {
                _toolColor = toolColor;
            }
            var p = _tester.GetAllCamerasUsedForComputerVision();
            // The camera counts as a computer-vision camera if any entry refers to it by ==. Only
            // then is the rotated-offset flag looked up, from the first matching entry's stage
            // position. Otherwise the flag stays false and clicked offsets are never rotated.
            _cameraUsedForComputerVision = p.Any(p => p.Camera == Camera);
            _stagePositionHasRotatedToolToCameraOffset = false;
            if (_cameraUsedForComputerVision)
            {
                var p2 = p.FirstOrDefault(p => p.Camera == Camera);
                if (!(p2 is null))
                {
                    _stagePositionHasRotatedToolToCameraOffset = tester.StagePositionHasRotatedToolToCameraOffset(p2.stagePosition);
                }
            }

            // Cameras that do not implement INotifyPropertyChanged never trigger a redraw through
            // their own changes.
            if (Camera is System.ComponentModel.INotifyPropertyChanged cameraINotifyPropertyChanged)
            {
                cameraINotifyPropertyChanged.PropertyChanged += Camera_PropertyChanged;
            }

            ((System.ComponentModel.INotifyPropertyChanged)_tester).PropertyChanged += Tester_PropertyChanged;
            _tester.ActiveSensorAssemblyChanged += Tester_ActiveSensorAssemblyChanged;
            // Set before the preview is built so that Deinitialise's guard sees a completed
            // subscription.
            _initialised = true;
            CameraPreviewControl = Camera?.GetUIElementCameraPreview(_fiducialRecognitionHostWindow, _angleProvider);
            // Kept so that Tester_ActiveSensorAssemblyChanged can tell by reference whether the
            // tool has really changed.
            _tool = _tester.CurrentlyActiveSensorAssembly?.Tool;
            DrawTool();
        }

        public void Deinitialise()
        {
            // Returns early so that a repeated or premature call neither unsubscribes twice nor
            // dereferences a null _tester.
            if (!_initialised)
            {
                return;
            }
            _tester.ActiveSensorAssemblyChanged -= Tester_ActiveSensorAssemblyChanged;
            ((System.ComponentModel.INotifyPropertyChanged)_tester).PropertyChanged -= Tester_PropertyChanged;
            // Done before Camera is set to null, because the camera is reached through that
            // property.
            if (Camera is System.ComponentModel.INotifyPropertyChanged cameraINotifyPropertyChanged)
            {
                cameraINotifyPropertyChanged.PropertyChanged -= Camera_PropertyChanged;
            }
            _initialised = false;
            Camera = null;
            CameraPreviewControl = null;
            ToolOverlay = null;
            // Emptying the inner canvas detaches the caller's additional overlay elements. WPF
            // lets an element have only one parent panel, so this allows them to be added to a new
            // canvas later.
            _rotatingOverlay?.Children.Clear();
            _rotatingOverlay = null;
        }

        public Size? ContainerSize { get; set; }


        /// <summary>
        /// The first call creates both canvases. Later calls keep the same bound ToolOverlay
        /// instance and only clear the inner canvas before refilling it.
        /// </summary>
        public void DrawTool()
        {
            if (Camera is null || CameraPreviewControl is null)
            {
                return;
            }
            if (ToolOverlay is null)
            {
                _rotatingOverlay = new Canvas();
                ToolOverlay = new Canvas() { ClipToBounds = true };
                ToolOverlay.Children.Add(_rotatingOverlay);
            }
            else
            {
                _rotatingOverlay.Children.Clear();
            }
            var pCamRes = new System.Windows.Size(Camera.Resolution.X, Camera.Resolution.Y);
            System.Windows.Size basis = ContainerSize ?? pCamRes;
            // This is the smaller ratio of camera resolution to container size. For example, a
            // 1920x1080 camera in a 960x600 container gives min(2, 1.8) = 1.8. Without
            // ContainerSize the ratio is 1. It is passed as the last argument to
            // ToolVisualisation.GetTool.
            var p = Math.Min(Camera.Resolution.X / basis.Width, Camera.Resolution.Y / basis.Height);
            ToolOverlay.Width = pCamRes.Width;
            ToolOverlay.Height = pCamRes.Height;
            // The rotation centre is the centre of the camera image. The inner canvas is square,
            // with the larger dimension as its side, for example 1920x1920 for a 1920x1080 image.
            _rotatingOverlay.RenderTransform = new RotateTransform(ToolAngle, pCamRes.Width / 2, pCamRes.Height / 2);
            _rotatingOverlay.Width = Math.Max(pCamRes.Width, pCamRes.Height);
            _rotatingOverlay.Height = Math.Max(pCamRes.Width, pCamRes.Height);
            if (!(_tool is null))
            {
                // GetTool may return null, and ?. then adds nothing. The additional elements are
                // added after the tool, so they are drawn on top of it.
                ToolVisualisation.GetTool(_tool, pCamRes, Camera.FoV, _toolColor, p)?.
                    ForEach(e => _rotatingOverlay.Children.Add(e));
            }
            foreach (var item in _additionalOverlayUiElements)
            {
                _rotatingOverlay.Children.Add(item);
            }
        }

        /// <summary>
        /// Changes the angle of the existing transform instead of rebuilding the overlay, so the
        /// children stay in place. Exceptions are passed to Utils.HandleException and not rethrown.
        /// </summary>
        public void SetToolRotation(double angle)
        {
            WpfControlExtensions.Invoke(() =>
            {
                try
                {
                    if (_rotatingOverlay?.RenderTransform is RotateTransform rotateTransform)
                    {
                        rotateTransform.Angle = angle;
                    }
                    ToolAngle = angle;
                }
                catch (Exception E)
                {
                    Utils.HandleException(E, false);
                }
            });

        }
        /// <summary>
        /// Returns without moving when double-click moves are off or when the camera is not used
        /// for computer vision. Awaiting the background GotoPosition lets its exceptions reach the
        /// catch below.
        /// </summary>
        public async Task MoveTesterToScreenCoordinate(double x, double y)
        {
            try
            {
                if (!_moveTesterOnDoubleClick)
                {
                    return;
                }
                if (!_cameraUsedForComputerVision)
                {
                    return;
                }
                Position pos = await GetPositionFromScreenCoordinate(x, y);
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask();
                    _tester.WrapAroundJoyStick(() => _tester.GotoPosition(pos), true, true, false);
                }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
            catch (Exception E)
            {
                Utils.HandleException(E, false);
            }
        }

        /// <summary>
        /// Falls back to the preview's width only when the overlay width is 0, NaN or infinite and
        /// the preview is a UserControl. A 0 or NaN result makes
        /// CalculateOffsetVectorFromScreenCoordinate return a zero vector.
        /// </summary>
        private double GetActualWidth()
        {
            var aw = ToolOverlay?.ActualWidth ?? double.NaN;
            if (aw == 0 || double.IsNaN(aw) || double.IsInfinity(aw))
            {
                var c = CameraPreviewControl as UserControl;
                if (!(c is null))
                {
                    return c.ActualWidth;
                }
            }
            return aw;
        }

        private double GetActualHeight()
        {
            var ah = ToolOverlay?.ActualHeight ?? double.NaN;
            if (ah == 0 || double.IsNaN(ah) || double.IsInfinity(ah))
            {
                var c = CameraPreviewControl as UserControl;
                if (!(c is null))
                {
                    return c.ActualHeight;
                }
            }
            return ah;
        }

        /// <summary>
        /// Measures from the centre, rotates, applies the camera's flip flags and scales by the
        /// field of view. For example, with an 800x600 overlay, FoV (4, 3) and no rotation or flip,
        /// a click at (600, 300) gives (200, 0) and then X = -200/800*4 = -1. A click at (400, 450)
        /// gives Y = 150/600*3 = 0.75. X is negated and Y is not.
        /// </summary>
        public System.Windows.Vector CalculateOffsetVectorFromScreenCoordinate(double x, double y)
        {
            System.Windows.Vector offsetVector = new();
            double degTransform = 0;
            // Rotation is applied only when Initialise found a rotated tool-to-camera offset;
            // otherwise the angle is 0.
            if (_rotatingOverlay?.RenderTransform is RotateTransform rt && _stagePositionHasRotatedToolToCameraOffset)
            {
                degTransform = rt.Angle;
            }
            var actualwidth = GetActualWidth();
            var actualheight = GetActualHeight();
            if (actualwidth > 0 && actualheight > 0)
            {
                var vNoFlip = RotateVector(new System.Windows.Vector() { X = x - actualwidth / 2.0, Y = y - actualheight / 2.0 }, degTransform);
                // Each true flag reverses the sign of its component.
                _camera.CorrectPositionUnderCameraForFlipping(out var FlipX, out var FlipY);
                System.Windows.Vector flipVector = new()
                {
                    X = vNoFlip.X * (FlipX ? -1 : 1),
                    Y = vNoFlip.Y * (FlipY ? -1 : 1)
                };
                offsetVector = new System.Windows.Vector() { X = -flipVector.X / actualwidth * Camera.FoV.X, Y = flipVector.Y / actualheight * Camera.FoV.Y };
            }
            return offsetVector;
        }

        private async Task<Point> GetPositionFromScreenCoordinate(double x, double y)
        {
            // The offset is computed before the background task because it reads WPF element sizes
            // and the transform, which belong to their owning thread.
            var offsetVector = CalculateOffsetVectorFromScreenCoordinate(x, y);
            return await Task.Factory.StartNew(() =>
            {
                Utils45.LogStartBackgroundTask();
                var p = _tester.GetPosition(true, true);
                // Only x and y are set, so the remaining fields of the added Position keep their
                // defaults.
                var p2 = new Point();
                p2.x = offsetVector.X;
                p2.y = offsetVector.Y;
                return Point.Add(p, p2);
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private static System.Windows.Vector RotateVector(System.Windows.Vector v, double angle)
        {
            // Converts degrees to radians and applies the standard rotation matrix. For example,
            // 90° maps (1, 0) to (0, 1), which appears clockwise with y pointing down, the same
            // direction as WPF's RotateTransform.
            double ang = angle / 360 * 2 * Math.PI;
            var cos = Math.Cos(ang);
            var sin = Math.Sin(ang);
            return new System.Windows.Vector(cos * v.X - sin * v.Y, sin * v.X + cos * v.Y);
        }

        private void Camera_PropertyChanged(object? sender, EventArgs e)
        {
            // Any camera property change redraws the whole overlay.
            WpfControlExtensions.Invoke(() =>
            {
                try
                {
                    DrawTool();
                }
                catch (Exception E)
                {
                    Utils.HandleException(E, false);
                }
            });
        }

        private void Tester_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                var rot = GetToolAngle();
                // Ignores changes of 0.5 or less. For example, with the angle at 10.0, a new value
                // of 10.3 is ignored and 10.6 is applied. The angle is read on the thread that
                // raised the event.
                if (Math.Abs(rot - ToolAngle) > .5)
                {
                    SetToolRotation(rot);
                }
            }
            catch (Exception E)
            {
                Utils.HandleException(E, false);
            }
        }

        private void Tester_ActiveSensorAssemblyChanged(object? sender, ActiveSensorAssemblyChangedEventArgs e)
        {
            try
            {
                // Redraws only when the tool object itself changed. The rotation is then
                // reapplied, because DrawTool uses the stored ToolAngle, which may be stale.
                if (!ReferenceEquals(_tool, _tester.CurrentlyActiveSensorAssembly?.Tool))
                {
                    _tool = _tester.CurrentlyActiveSensorAssembly?.Tool;
                    WpfControlExtensions.Invoke(() =>
                    {
                        try
                        {
                            DrawTool();
                            SetToolRotation(GetToolAngle());
                        }
                        catch (Exception E)
                        {
                            Utils.HandleException(E, false);
                        }
                    });

                }
            }
            catch (Exception E)
            {
                Utils.HandleException(E, false);
            }
        }

        private double GetToolAngle()
        {
            var p = _tester.GetPosition(false, true);
            var stagePos = _tester.CurrentStagePosition;
            if (_tester.StagePositionHasRotatedToolToCameraOffset(stagePos))
            {
                var p2 = _tester.GetSensorSpecificOffsetFromToolToCameraAccurate(stagePos, p, true);
                // Subtracts the sensor-specific offset's angle. For example, a position angle of
                // 30 with an offset angle of 5 returns 25.
                return p.p - p2.p;
            }
            return p.p;
        }

        private bool _moveTesterOnDoubleClick;
        private bool _stagePositionHasRotatedToolToCameraOffset;
        private bool _initialised;
        private ITester? _tester;
        private ITool? _tool;
        private IFiducialRecognitionHostWindow? _fiducialRecognitionHostWindow;
        private IAngleProvider? _angleProvider;
        private bool _cameraUsedForComputerVision;
        /// <summary>
        /// The inner canvas that carries the RotateTransform and is a child of ToolOverlay. It is
        /// recreated only when ToolOverlay is null.
        /// </summary>
        private Canvas? _rotatingOverlay;
        private System.Windows.Media.Brush _toolColor = System.Windows.Media.Brushes.Yellow;
        private List<UIElement> _additionalOverlayUiElements;
        private ICameraApi? _camera;
        private double _toolAngle;
        private UIElement? _cameraPreviewControl;
        private Canvas? _toolOverlay;
    }
}
