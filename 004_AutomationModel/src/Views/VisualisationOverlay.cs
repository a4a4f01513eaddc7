/*
 * Shows the automation's visualisation elements on a very large mirrored canvas inside a scroll
 * viewer with hidden scroll bars. The canvas is scrolled so that it follows the tester's stage
 * position. Size or resolution changes queue a rebuild of the canvas, and the first build starts a
 * 200 ms timer. Each tick reads the stage position, converts it to pixels and scrolls so that
 * point sits at the middle of the view. A double-click is converted back from pixels to
 * field-of-view units and raised as ChangePositionRequest. Cleanup stops the timer.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using Cursors = System.Windows.Input.Cursors;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using System.Windows.Threading;
using System.Threading.Tasks;

namespace AutomationModel.Views
{
    /// <summary>
    /// Carries a double-clicked point converted from canvas pixels to field-of-view units.
    /// </summary>
    public class PositionRequestEventArgs : EventArgs
    {
        public double XPos { get; set; }

        public double YPos { get; set; }

        public PositionRequestEventArgs(double xPos, double yPos)
        {
            XPos = xPos;
            YPos = yPos;
        }
    }

    public class VisualisationOverlay : ScrollViewer
    {
        public event EventHandler<PositionRequestEventArgs> ChangePositionRequest;
        public event EventHandler UpdateAxes;
        #region Private fields
        private readonly Automation _automation;
        private readonly ICameraApi _camera;
        private readonly ITester _tester;
        private Point _fov;
        private Timer _visualisationOverlayTimer;
        private double _cameraHeight;
        private double _cameraWidth;
        private double OverlayOffsetX;
        private double OverlayOffsetY;
        private bool _isProcessingSizeChange;
        private double _aspectRatio;
        #endregion

        #region Business logic
        public VisualisationOverlay(Automation automation, ICameraApi camera)
        {
                // Width over height of the camera image, fixed at construction; for example 640 by
                // 480 gives 1.333.
                _aspectRatio = (double)camera.Resolution.X / camera.Resolution.Y;
                _automation = automation;
                _camera = camera;
                // Removing before adding keeps the handler attached only once.
                _camera.ResolutionChanged -= OnSizeChanged;
                _camera.ResolutionChanged += OnSizeChanged;
                _tester = automation.GetTester();
                this.Invoke(() =>
                {
                    this.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    this.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                });
                // SizeChanged and camera ResolutionChanged share one handler, so both lead to the
                // same queued rebuild.
                this.SizeChanged += OnSizeChanged;
                OverlayOffsetX = 0;
                OverlayOffsetY = 0;
                // Runs in the background, so the offsets may still be zero for the first timer
                // ticks.
                UpdateOffsetsForCamera();
        }

        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            // Queues the rebuild on the UI thread, and exceptions go to the shared handler so they
            // do not escape the event source.
            WpfControlExtensions.QueueInvoke(() =>
            {
                try
                {
                    this.AddCanvasToContent();
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc);
                }
            });                
        }
        public void AddCanvasToContent()
        {
            // Guards against re-entry while a rebuild is under way; the flag is cleared when
            // the rebuild ends, whether or not it completes.
            if (!_isProcessingSizeChange)
            {
                _isProcessingSizeChange = true;
                try
                {
                    var scaleTransform = new ScaleTransform();
                    // A 1E7-pixel canvas leaves room for any stage position to scroll into view.
                    var canvas = new Canvas()
                    {
                        Width = 1E7,
                        Height = 1E7,
                        Background = Brushes.Transparent,
                        LayoutTransform = scaleTransform
                    };
                    // Mirrors the canvas horizontally; because of this, UpdateXAxis measures its
                    // scroll offset from the canvas's right edge.
                    scaleTransform.ScaleX = -1;
                    try
                    {
                        // Clearing the old canvas and detaching its click handler lets it be
                        // dropped without keeping its children or the handler.
                        if (this.Content is Canvas)
                        {
                            ((Canvas)this.Content).Children.Clear();
                            ((Canvas)this.Content).MouseLeftButtonDown -= OnMouseLeftButtonDown;
                        }
                        this.Content = null;
                    }
                    catch (Exception e)
                    {
                        Utils.HandleException(e);
                    }
               
                    // Fits the camera image inside the control at its aspect ratio. Example: 800
                    // by 400 with ratio 4/3 gives a preferred width of 533.3 and a preferred
                    // height of 600, so the image is 533.3 by 400.
                    var maxPreferedWidth = ActualHeight * _aspectRatio;
                    var maxPreferedHeight = ActualWidth / _aspectRatio;
                    _cameraWidth = Math.Min(maxPreferedWidth, ActualWidth);
                    _cameraHeight = Math.Min(maxPreferedHeight, ActualHeight);
                    canvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
                    _fov = _camera.FoV;
                    foreach (var overlayElem in _automation.GetVisualisation(_cameraWidth, _cameraHeight, _fov.X, _fov.Y))
                    {
                        canvas.Children.Add(overlayElem);
                    }
                    this.Invoke(() => Content = canvas);
                    // Has no effect after the first build, because the timer is created only once
                    // until Cleanup clears it.
                    StartVisualisationTimer();
                }
                finally
                {
                    _isProcessingSizeChange = false;
                }
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2 && (sender is Canvas))
            {
                var position = e.GetPosition(Content as Canvas);
                // Pixels per field-of-view unit; with a width of 400 and fov.X of 2 this is 200,
                // so a click at x 300 becomes 1.5.
                var factorx = _cameraWidth / _fov.X;
                var factory = _cameraHeight / _fov.Y;
                var yPos = position.Y / factory;
                var xPos = position.X / factorx;
                OnChangePositionRequest(new PositionRequestEventArgs(xPos, yPos));
            }
        }

        /// <summary>
        /// Forces a rebuild on the UI thread without waiting for a size change.
        /// </summary>
        public void Refresh()
        {
            this.Invoke(() =>
            {
                if (Content is Canvas canvas)
                {
                    canvas.Children.Clear();
                    canvas.MouseLeftButtonDown -= OnMouseLeftButtonDown;
                }

                Content = null;
                this.AddCanvasToContent();
            });
        }

        public void Cleanup()
        {
            // After this, the next AddCanvasToContent creates a new timer.
            _visualisationOverlayTimer?.Dispose();
            _visualisationOverlayTimer = null;
        }
        private void StartVisualisationTimer()
        {
            if (_visualisationOverlayTimer != null)
            {
                return;
            }
            _visualisationOverlayTimer = new Timer(UpdatevisualisationOverlay);
            // The first tick comes after 200 ms and later ticks come every 200 ms, on a
            // thread-pool thread, which is why the axis updates marshal their scrolling with
            // Invoke.
            _visualisationOverlayTimer.Change(200, 200);
        }

        private void UpdatevisualisationOverlay(object state)
        {
            try
            {
                var position = _tester.GetPosition(false);

                var factorx = _cameraWidth / _fov.X;
                var factory = _cameraHeight / _fov.Y;
                UpdateXAxis(position.x, factorx);
                UpdateYAxis(position.y, factory);
                UpdateAxes?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                // Catching here keeps one failed position read from ending the periodic updates.
                Utils.HandleException(e);
            }            
        }

        private void UpdateYAxis(double axisPosition, double factory)
        {
            var positionnOnAxis = axisPosition - OverlayOffsetY;
            // Puts the stage position at the vertical middle of the view. Example: y 10, factor
            // 200 and height 400 give 2000 - 200 = 1800.
            double posInPixels = (positionnOnAxis * factory) - this.ActualHeight / 2;
            this.Invoke(() => ScrollToVerticalOffset(posInPixels));
        }

        private void UpdateXAxis(double axisPosition, double factorx)
        {
            var positionnOnAxis = axisPosition;
            var posWithOffset = positionnOnAxis - OverlayOffsetX;
            this.Invoke(() =>
            {
                // Because the canvas is mirrored, the offset is the canvas width minus the point's
                // pixel position and half the view width; if Content is not a Canvas the result is
                // null and no scroll happens.
                var position = (Content as Canvas)?.ActualWidth - ((posWithOffset * factorx) + this.ActualWidth / 2);
                if (position.HasValue)
                {
                    ScrollToHorizontalOffset(position.Value);
                }
            });
        }

        private void UpdateOffsetsForCamera()
        {
            Task.Factory.StartNew(() =>
            {
                Utils45.LogStartBackgroundTask(null, "UpdateOffsetsForCamera");
                // The offsets are added to the current values rather than assigned, and this
                // happens once per construction.
                var offset = _tester.GetSensorSpecificOffsetFromToolToCameraAccurate(_tester.CurrentStagePosition, _tester.GetPosition(true), true );
                OverlayOffsetX += offset.x;
                OverlayOffsetY += offset.y;
            });
        }

        protected virtual void OnChangePositionRequest(PositionRequestEventArgs e)
        {
            ChangePositionRequest?.Invoke(this, e);
        }
        #endregion
    }
}
