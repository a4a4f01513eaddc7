/*
 * View model for the overlay drawn over the live camera image. It shows the tester's work area,
 * the camera footprint and the current tool position, all multiplied by 1,000,000 so they share
 * one coordinate scale. The constructor reads the work area and subscribes to every
 * PropertyChanged event of the tester; each event recomputes the tool position, and Dispose
 * removes that subscription. Shape sizes and stroke widths are derived from ZoomFactor so that
 * markers keep the same size on screen. A left double-click on the live preview moves the stage in
 * X and Y to the clicked point.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AutomationModel.Entries;
using AutomationModel.Services;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.GenICam;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;
using System.Windows.Threading;
using WELRORA.NuGet.CameraService.Common.Models;
using Point = System.Windows.Point;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// Object model containing visualization content of the live CCD image.
    /// </summary>
    public class ViewModelGraphicalOverlay : SimpleINotifyPropertyChangedImplementation, IDisposable
    {
        #region Shape dimensions
        /// <summary>
        /// Starts at 0.001, so the default work area of 400000 by 200000 is drawn as 400 by 200.
        /// </summary>
        private double _zoomFactor = 0.001;

        /// <summary>
        /// Target on-screen size of the tool-position marker. ShapeWidth divides it by ZoomFactor.
        /// </summary>
        private const double WorkAreaShapeSize = 8; // size of tester pos
        #endregion

        #region Work Area Container
        /// <summary>
        /// Default work area size, replaced in the constructor when the tester returns a work area.
        /// </summary>
        private double _workAreaWidth = 400000;
        private double _workAreaHeight = 200000;
        private double _testerPosX;
        private double _testerPosY;
        private double _cameraControlWidth;
        private double _cameraControlHeight;
        private bool _movesHead;
        /// <summary>
        /// Holds the Zooming factor of the mouse wheel.
        /// <para>
        /// If the number is greater than 1 it is zoomed in, if it is less than 1, it is zoomed out.
        /// </para>
        /// </summary>
        public double ZoomFactor
        {
            get { return _zoomFactor; }
            set
            {
                // Changing the zoom also raises change events for every property derived from it,
                // because those properties have no setters of their own that could notify.
                if (!_zoomFactor.Equals(value))
                {
                    _zoomFactor = value;
                    OnPropertyChanged("ZoomFactor");
                    OnPropertyChanged("ZoomedWidth");
                    OnPropertyChanged("ZoomedHeight");
                    OnPropertyChanged("ShapeWidth");
                    OnPropertyChanged("ShapeHeight");
                    OnPropertyChanged("StrokeThickness");
                    OnPropertyChanged("StrokeThicknessCrosshair");
                }
            }

        }

        public double ZoomedWidth
        {
            // For example, 0.001 × 400000 gives a drawn width of 400.
            get { return ZoomFactor * WorkAreaWidth; }
        }
        public double ZoomedHeight
        {
            get { return ZoomFactor * WorkAreaHeight; }

        }

        public double ShapeHeight
        {
            get { return ShapeWidth; }
        }

        public double ShapeWidth
        {
            // Dividing by the zoom keeps the marker at 8 units on screen. At zoom 0.001 it is 8000
            // work-area units wide (8000 × 0.001 = 8); at zoom 2 it is 4 wide. A ZoomFactor of
            // zero makes this infinite.
            get { return WorkAreaShapeSize / ZoomFactor; }
        }

        public double StrokeThickness
        {
            // A tenth of the marker width, so the stroke scales with it: 800 at zoom 0.001.
            get { return 0.1 * ShapeWidth; }
        }

        public double StrokeThicknessCrosshair
        {
            get
            {
                // From zoom 1 upward the crosshair line is 100 times thinner than the other
                // strokes. For example, zoom 2 gives 0.001 × 4 = 0.004, while zoom 0.5 gives 0.1 ×
                // 16 = 1.6.
                if (ZoomFactor >= 1)
                {
                    return 0.001 * ShapeWidth;
                }
                else
                {
                    return 0.1 * ShapeWidth;
                }
            }
        }

        public double WorkAreaWidth
        {
            get { return _workAreaWidth; }
            set
            {
                if (!_workAreaWidth.Equals(value))
                {
                    _workAreaWidth = value;
                    OnPropertyChanged("WorkAreaWidth");
                }
            }
        }

        public double WorkAreaHeight
        {
            get { return _workAreaHeight; }
            set
            {
                if (!_workAreaHeight.Equals(value))
                {
                    _workAreaHeight = value;
                    OnPropertyChanged("WorkAreaHeight");
                }
            }
        }

        public double TesterPosX
        {
            get { return _testerPosX; }
            set
            {
                if (!_testerPosX.Equals(value))
                {
                    _testerPosX = value;
                    OnPropertyChanged("TesterPosX");
                }
            }
        }

        public double TesterPosY
        {
            get { return _testerPosY; }
            set
            {
                if (!_testerPosY.Equals(value))
                {
                    _testerPosY = value;
                    OnPropertyChanged("TesterPosY");
                }
            }
        }

        public double CameraControlWidth
        {
            get { return _cameraControlWidth; }
            set
            {
                if (!_cameraControlWidth.Equals(value))
                {
                    _cameraControlWidth = value;
                    OnPropertyChanged("CameraControlWidth");
                }
            }
        }

        public double CameraControlHeight
        {
            get { return _cameraControlHeight; }
            set
            {
                if (!_cameraControlHeight.Equals(value))
                {
                    _cameraControlHeight = value;
                    OnPropertyChanged("CameraControlHeight");
                }
            }
        }

        public bool MovesHead
        {
            get { return _movesHead; }
            set
            {
                if (_movesHead != value)
                {
                    _movesHead = value;
                    OnPropertyChanged("MovesHead");
                }
            }
        }

        private bool _showOverlayItems = true;

        public bool ShowOverlayItems
        {
            get { return _showOverlayItems; }
            set
            {
                if (_showOverlayItems != value)
                {
                    _showOverlayItems = value;
                    OnPropertyChanged("ShowOverlayItems");
                }
            }
        }

        private bool _showOverlayContainers = true;

        public bool ShowOverlayContainers
        {
            get { return _showOverlayContainers; }
            set
            {
                if (_showOverlayContainers != value)
                {
                    _showOverlayContainers = value;
                    OnPropertyChanged("ShowOverlayContainers");
                }
            }
        }

        private bool _liveImage;

        public bool LiveImage
        {
            get { return _liveImage; }
            set
            {
                if (_liveImage != value)
                {
                    _liveImage = value;
                    OnPropertyChanged("LiveImage");
                }
            }
        }

        private AutomationModel.Entries.IndexedAutomation _indexedAutomation;
        public AutomationModel.Entries.IndexedAutomation IndexedAutomation
        {
            get { return _indexedAutomation; }
            set
            {
                _indexedAutomation = value;
                OnPropertyChanged("IndexedAutomation");
            }
        }

        private UIElement _cameraPreview;
        public UIElement CameraPreview
        {
            get { return _cameraPreview; }
            set
            {
                _cameraPreview = value;
                OnPropertyChanged("CameraPreview");
            }

        }

        private ITester _tester;
        public ITester Tester
        {
            get { return _tester; }
            set
            {
                _tester = value;
                OnPropertyChanged("Tester");
            }
        }


        private ICameraServiceUi _camera;
        public ICameraServiceUi Camera
        {
            get
            {
                return _camera;
            }
            set
            {
                if (_camera != value)
                {
                    _camera = value;
                    // The camera footprint is sensor size times pixel size times 1,000,000,
                    // matching the scale of the work area. When there is no camera, both sizes
                    // drop to zero.
                    if (_camera != null)
                    {
                        _camera.GetCurrentPixelSizes(out double pixelsizex, out double pixelsizey);
                        // The out variable names are used as given: sensorheight receives the
                        // Width parameter and sensorwidth the Height parameter, and they feed
                        // CameraControlWidth and CameraControlHeight respectively.
                        _camera.GetParameterValue(GenICamParameterId.Width, out long sensorheight);
                        _camera.GetParameterValue(GenICamParameterId.Height, out long sensorwidth);

                        CameraControlWidth = 1000000 * sensorheight * pixelsizex;
                        CameraControlHeight = 1000000 * sensorwidth * pixelsizey;
                    }
                    else
                    {
                        CameraControlWidth = 0;
                        CameraControlHeight = 0;
                    }
                    OnPropertyChanged("Camera");
                }
            }
        }

        #endregion
        #region Commands
        public ICommand ZoomingScrollMouseDoubleClickCommand { get; private set; }
        #endregion
        public ViewModelGraphicalOverlay(ITester tester, ICameraServiceUi camera, IndexedAutomation indexedAutomation, UIElement cameraPreview)
        {
            this.Tester = tester;
            // Goes through the property setter, so the camera footprint is computed during
            // construction.
            Camera = camera;
            IndexedAutomation = indexedAutomation;
            CameraPreview = cameraPreview;

            if (Tester != null)
            {
                var workarea = Tester.GetWorkAreaForVisualization();
                if (workarea != null)
                {
                    // The work area is the difference between the two corners, scaled by
                    // 1,000,000. For example, corners at x 0 and 0.4 give a width of 400000.
                    WorkAreaWidth = 1000000 * (workarea.Item2.x - workarea.Item1.x);
                    WorkAreaHeight = 1000000 * (workarea.Item2.y - workarea.Item1.y);
                    // Only the first linear axis is checked, and a null axis counts as false.
                    MovesHead = Tester.AxesLinear[0]?.MovesHead ?? false;
                    SetTesterPositionForVisualization();
                }
                ((INotifyPropertyChanged)Tester).PropertyChanged -= CurrentPosition_PropertyChanged;
                ((INotifyPropertyChanged)Tester).PropertyChanged += CurrentPosition_PropertyChanged;
            }

            InitCommands();
        }

        private void CurrentPosition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is not checked, so every tester property change triggers a
            // recompute. The tolerance in SetTesterPositionForVisualization keeps small changes
            // from raising events.
            SetTesterPositionForVisualization();
        }

        private void InitCommands()
        {
            var prefix = "ViewModelGraphicalOverlay";
            ZoomingScrollMouseDoubleClickCommand = new AsyncDelegateCommand(ZoomingScrollMouseDoubleClick(),
                prefix + ".ZoomingScrollMouseDoubleClick");
        }

        private void SetTesterPositionForVisualization()
        {
            if (Tester != null)
            {
                // The tool position is computed from the current stage position and the indexed
                // automation held by the ViewModelAutomationCommands singleton, not the
                // IndexedAutomation property of this class.
                var tooltippos = TesterServices.GetToolPosition(Tester, Tester.CurrentStagePosition, ViewModelAutomationCommands.Instance.GetIndexedAutomation());
                if (tooltippos != null)
                {
                    var tooltipposx = 1000000 * tooltippos.x;
                    // When the head does not move with the X axis, X is mirrored across the work
                    // area. For example, with a width of 400000, an X of 150000 is drawn at
                    // 250000.
                    var correctedTooltipposX = Tester.HeadMovesWithXAxis ? tooltipposx : WorkAreaWidth - tooltipposx;
                    var tooltipposy = 1000000 * tooltippos.y;
                    
                    const double tolerance = 1;
                    // The position is updated only when it differs by at least the tolerance. With
                    // TesterPosX 100, a new value of 100.5 passes both comparisons and is ignored,
                    // while 101 fails the first and is stored.
                    if ((!((correctedTooltipposX - tolerance) < TesterPosX)) ||
                        (!((correctedTooltipposX + tolerance) > TesterPosX)))
                    {
                        TesterPosX = correctedTooltipposX;
                    }
                    if ((!((tooltipposy - tolerance) < TesterPosY)) ||
                        (!((tooltipposy + tolerance) > TesterPosY)))
                    {
                        TesterPosY = tooltipposy;
                    }
                }
            }
        }

        private Action<object> ZoomingScrollMouseDoubleClick()
        {
            return x =>
            {
                // move the stage to the clicked point if the left mouse button is double pressed
                if (LiveImage && x is MouseEventArgs mouseEventArgs)
                    if (mouseEventArgs.LeftButton == MouseButtonState.Pressed)
                    {
                        Vector? offsetVectorFromClick = null;
                        // The click position is read from the preview element inside this Invoke
                        // call, since WPF elements can only be accessed from the thread that owns
                        // them.
                        WpfControlExtensions.Invoke(() =>
                        {

                            var clickPos = mouseEventArgs.GetPosition(CameraPreview);
                            // The offset is produced only when the preview is a UserControl whose
                            // DataContext implements IViewModelCameraWithOverlay; in every other
                            // case it stays null.
                            if (CameraPreview is UserControl uc)
                            {
                                if (uc.DataContext is IViewModelCameraWithOverlay viewModelGraphicalOverlay)
                                {
                                    offsetVectorFromClick = viewModelGraphicalOverlay.CalculateOffsetVectorFromScreenCoordinate(clickPos.X, clickPos.Y);
                                }
                            }
                        });

                        if (!offsetVectorFromClick.HasValue)
                        {
                            // Without an offset the stage is not moved.
                            return;
                        }

                        Position un = Tester.GetPosition(false, true);
                        Vector offsetVector = offsetVectorFromClick.GetValueOrDefault();
                        Position offsetPosFromClick = new Position();
                        offsetPosFromClick.x = offsetVector.X;
                        offsetPosFromClick.y = offsetVector.Y;
                        // The target is the current position plus the click offset in X and Y. For
                        // example, x 10 with an offset of 0.5 gives 10.5. The other coordinates
                        // come from the current position.
                        Position newPos = Position.Add(un, offsetPosFromClick);

                        Tester.WrapAroundJoyStick(() =>
                        {
                            // Only X and Y are enabled, so Z and P stay where they are. The move
                            // runs at maximum speed inside WrapAroundJoyStick.
                            Tester.GotoPositionMaxSpeed(new PositionWithEnabledAxes(newPos)
                            {
                                MoveX = true,
                                MoveY = true,
                                MoveZ = false,
                                MoveP = false,
                            });
                        });
                    }
            };
        }
        #region dtor
        const double Tolerance = 1;

        /// <summary>
        /// Unsubscribes from the position changes of the tester.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool _disposed;
        protected virtual void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls do nothing after the first.
            if (!this._disposed)
            {
                if (disposing)
                {
                    // stop listening to position changes
                    if (Tester != null)
                    {
                       ((INotifyPropertyChanged)Tester).PropertyChanged -= CurrentPosition_PropertyChanged;
                    }
                }
                this._disposed = true;
            }
        }
        #endregion
    }
}
