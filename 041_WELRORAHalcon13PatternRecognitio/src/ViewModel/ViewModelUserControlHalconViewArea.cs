/*
 * View model behind a HALCON smart window control, working in one of two modes fixed at
 * construction. In default mode, mouse events are forwarded to a HalconViewAreaDrawService. That
 * service tracks the live row and column and a small mouse region, draws the selection, and on
 * mouse up triggers an offset analysis. In teach mode, right-clicks create rectangle or ellipse
 * drawing objects, which GenerateSelection merges into the Selection region. The loaded command
 * captures the window and subscribes to the control's events through Rx; unloading disposes those
 * subscriptions and detaches any drawings. A size change sets a flag, and the next layout update
 * consumes it to trigger one full redraw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using HalconDotNet;
using WELRORA.Halcon.VersionIndependent;
using WELRORA.Halcon.VersionIndependent.ViewModels;
using WELRORA.Halcon13.PatternRecognition.Services;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace WELRORA.Halcon13.PatternRecognition.ViewModel
{
    public sealed class ViewModelUserControlHalconViewArea : ViewModelUserControlHalconViewAreaBase, IViewAreaDrawViewModel, IDisposable
    {
        private HWindow _halconWindow;
        /// <summary>
        /// Supplied by SetHalconViewAreaDrawService. Most handlers use null-conditional calls and
        /// skip work until it is set, but GenerateSelection calls it directly and needs it.
        /// </summary>
        private HalconViewAreaDrawService _service=null;
        /// <summary>
        /// Used to format the mouse string properties; SetCulture replaces it.
        /// </summary>
        CultureInfo _culture = CultureInfo.InvariantCulture;
        /// <summary>
        /// Set by the first size change and cleared by the next layout update after it redraws, so
        /// a burst of size events prepares the image only once.
        /// </summary>
        private bool _resized=false;
        private bool _teachmode=false; // use one instance for teaching and detection
        /// <summary>
        /// Armed by TeachSetPoint and cleared after one right-click is handled on a non-empty
        /// selection with a shape model.
        /// </summary>
        private bool _teachsetpointmode=false;
        private object image_lock = new Object();
        /// <summary>
        /// Maps each HALCON drawing object handle to true if it was created in add mode, or false
        /// otherwise. Created only by TeachModeSubscribers, so in default mode it stays null and
        /// ClearDrawing and GenerateSelection do nothing.
        /// </summary>
        private Dictionary<HTuple, bool> drawing_objects;
        /// <summary>
        /// Rx subscriptions to the control's mouse events; disposing them stops the forwarding.
        /// </summary>
        private IDisposable _mousedowneventhandler = null;
        private IDisposable _mouseupeventhandler = null;
        private IDisposable _mousemoveeventhandler = null;

        private WELRORA.Halcon.VersionIndependent.ShapeModel _shapemodel=null;
        #region other viewmodel properties

        private ICanAnalyseImageProcessing _analysis = null; // the Halcon 13 wire detection (WireDetectWithHalconProgram) is not in the code base: set through SetAnalysis
        /// <summary>
        /// The setter ignores null, so once set, Analysis cannot be cleared by assigning null.
        /// </summary>
        public ICanAnalyseImageProcessing Analysis
        {
            get
            {
                return _analysis;
            }

            set
            {
                if (value != null)
                {
                    _analysis = value;
                    OnPropertyChanged("Analysis");
                }
            }
        }

        public IImageProcessingData ProcessingData { get; set; }
        #endregion

        #region Mouse Row and Col
        private double _mouserow;
        /// <summary>
        /// A change also raises MouseRowStr, so bound text refreshes together with the number.
        /// </summary>
        public double MouseRow
        {
            get
            {
                return _mouserow;
            }

            set
            {
                if (_mouserow != value)
                {
                    _mouserow = value;
                    OnPropertyChanged("MouseRow");
                    OnPropertyChanged("MouseRowStr");
                }
            }
        }

        private double _mousecol;
        public double MouseCol
        {
            get
            {
                return _mousecol;
            }

            set
            {
                if (_mousecol != value)
                {
                    _mousecol = value;
                    OnPropertyChanged("MouseCol");
                    OnPropertyChanged("MouseColStr");
                }
            }
        }

        /// <summary>
        /// One decimal with group separators in the current culture; for example, 1234.56 with the
        /// invariant culture gives "1,234.6".
        /// </summary>
        public string MouseRowStr
        {
            get
            {
                return string.Format(_culture, "{0:N1}", MouseRow);
            }
        }

        public string MouseColStr
        {
            get
            {
                return string.Format(_culture, "{0:N1}", MouseCol);
            }
        }


        private double _mouseBrightness;
        public double MouseBrightness
        {
            get
            {
                return _mouseBrightness;
            }

            set
            {
                if (_mouseBrightness != value)
                {
                    _mouseBrightness = value;
                    OnPropertyChanged("MouseBrightness");
                    OnPropertyChanged("MouseBrightnessStr");
                }
            }
        }

        /// <summary>
        /// No decimals; for example, 1234.6 with the invariant culture gives "1,235".
        /// </summary>
        public string MouseBrightnessStr
        {
            get
            {
                return string.Format(_culture, "{0:N0}", MouseBrightness);
            }
        }


        /// <summary>
        /// Chooses the shape of teach-mode drawing objects: a rectangle when true, an ellipse
        /// otherwise.
        /// </summary>
        private bool _drawRectangle = true;
        public bool DrawRectangle
        {
            get
            {
                return _drawRectangle;
            }

            set
            {
                if (_drawRectangle != value)
                {
                    _drawRectangle = value;
                    OnPropertyChanged("DrawRectangle");
                }
            }
        }

        /// <summary>
        /// Used twice. It decides the colour and flag of new drawing objects, and whether
        /// GenerateSelection unions the drawn region into Selection or subtracts it.
        /// </summary>
        private bool _addMode = true;
        public bool AddMode
        {
            get
            {
                return _addMode;
            }

            set
            {
                if (_addMode != value)
                {
                    _addMode = value;
                    OnPropertyChanged("AddMode");
                }
            }
        }

        private object _selection;
        /// <summary>
        /// The setter raises the change notification even when the same value is assigned.
        /// </summary>
        public object Selection
        {
            get
            {
                return _selection;
            }
            set
            {
                _selection = value;
                OnPropertyChanged("Selection");
            }
        }
        #endregion

        #region Commands
        public ICommand ClearDrawingCommand { get; private set; }
        public ICommand ControlUnLoadedCommand { get; private set; }
        public ICommand GenerateSelectionCommand { get; private set; }
        public ICommand GridSizeChangedCommand { get; private set; }
        public ICommand HalconControlSizeChangedCommand { get; private set; }
        public ICommand HalconControlLoadedCommand { get; private set; }
        public ICommand HalconControlLayoutUpdatedCommand { get; private set; }
        public ICommand HalconControlMouseDownCommand { get; private set; }
        public ICommand HalconControlMouseUpCommand { get; private set; }
        public ICommand HalconControlMouseMoveCommand { get; private set; }
        public ICommand TeachSetPointCommand { get; private set; }

        // TeachModeCommands
        public ICommand TeachMouseDownCommand { get; private set; }
        #endregion

        #region Constructor

        /// <summary>
        /// The mode cannot change afterwards; it decides which event subscriptions are made when
        /// the control loads.
        /// </summary>
        public ViewModelUserControlHalconViewArea(bool teachmode) 
        {
            _teachmode = teachmode;
            InitCommands();
        }

        #endregion

        #region Public

        #region Interface methods
        public void SetHalconViewAreaDrawService(HalconViewAreaDrawService service)
        {
            _service = service;
        }
        public  HWindow GetHalconWindow()
        {
            return _halconWindow;
        }

        public void SetCulture(CultureInfo culture)
        {
            _culture = culture;
        }

        public void GetMouseRowCol(out double mouserow, out double mousecol)
        {
            mouserow = MouseRow;
            mousecol = MouseCol;
        }

        /// <summary>
        /// MouseRegion is disposed only if it is an HObject.
        /// </summary>
        public void Unloaded()
        {
            (MouseRegion as HObject)?.Dispose();
            ProcessingData = null;
        }

        #endregion


        /// <summary>
        /// An argument that is not an ICanAnalyseImageProcessing becomes null, which the Analysis
        /// setter ignores, so the previous analysis is kept.
        /// </summary>
        public override void SetAnalysis(WELRORA.Halcon.VersionIndependent.IIndependentCanAnalyze analysis)
        {
            Analysis = analysis as ICanAnalyseImageProcessing;
        }

        public override WELRORA.Halcon.VersionIndependent.IIndependentCanAnalyze GetAnalysis()
        {
            return Analysis;
        }
        #endregion

        #region Private

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Only Analysis is disposed, and only when it implements IDisposable; disposedValue makes
        /// repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    (Analysis as IDisposable)?.Dispose();
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
        private void InitCommands()
        {
            string baseclassname = "ViewModelUserControlHalconViewArea";
            ClearDrawingCommand = new RelayCommand(ClearDrawing, baseclassname + ".ClearDrawing");
            ControlUnLoadedCommand = new RelayCommand(ControlUnloaded, baseclassname + ".ControlUnloaded");
            GenerateSelectionCommand = new RelayCommand(GenerateSelection, baseclassname + ".GenerateSelection");
            GridSizeChangedCommand = new RelayCommand(GridSizeChanged, baseclassname + ".GridSizeChanged");
            HalconControlSizeChangedCommand = new RelayCommand(HalconControlSizeChanged, baseclassname + ".HalconControlSizeChanged");
            HalconControlLoadedCommand = new DelegateCommand(HalconControlLoaded(), baseclassname + ".HalconControlLoaded");
            HalconControlLayoutUpdatedCommand = new RelayCommand(HalconControlLayoutUpdated, baseclassname + ".HalconControlLayoutUpdated", false);
            HalconControlMouseDownCommand = new DelegateCommand(HalconControlMouseDown(), baseclassname + ".HalconControlMouseDown");
            HalconControlMouseUpCommand = new RelayCommand(HalconControlMouseUp, baseclassname + ".HalconControlMouseUp");
            HalconControlMouseMoveCommand = new DelegateCommand(HalconControlMouseMove(), baseclassname + ".HalconControlMouseMove",false);
            TeachMouseDownCommand = new DelegateCommand(TeachMouseDown(), baseclassname + ".HalconControlMouseMove");
        }


        #region delegates

        /// <summary>
        /// Detaches every drawing object from the current window and then empties the map, so no
        /// handle stays attached after clearing.
        /// </summary>
        private void ClearDrawing()
        {
            if (drawing_objects != null && drawing_objects.Count > 0)
            {
                foreach (var link in drawing_objects)
                {
                    HOperatorSet.DetachDrawingObjectFromWindow(_halconWindow, link.Key);
                }
                drawing_objects.Clear();
            }
        }

        /// <summary>
        /// Positive and negative drawings are each unioned. The result is the positives minus the
        /// negatives, the positives alone, or, when only negatives exist, their union. With both
        /// empty the result stays null. For example, rectangles R1 and R2 in add mode plus ellipse
        /// E otherwise give (R1 ∪ R2) \ E. This result then replaces an empty Selection, or is
        /// unioned into or subtracted from a non-empty one, depending on AddMode.
        /// </summary>
        private void GenerateSelection()
        {
            // generate region from drawing objects;
            if (drawing_objects != null && drawing_objects.Count > 0)
            {
                HObject negselection = null, posselection = null,finalregion = null;
                foreach (var link in drawing_objects)
                {
                    HOperatorSet.GetDrawingObjectIconic(out HObject region, link.Key);

                    if (link.Value)
                    {
                        // The first region of each kind is taken as it is; later ones are unioned
                        // into it.
                        if (ImageProcessingData.IsRegionEmptyCheck(posselection))
                            posselection = region;
                        else
                            HOperatorSet.Union2(posselection, region, out posselection);
                    }
                    else
                    {
                        if (ImageProcessingData.IsRegionEmptyCheck(negselection))
                            negselection = region;
                        else
                            HOperatorSet.Union2(negselection, region, out negselection);
                    }
                }
                if(!ImageProcessingData.IsRegionEmptyCheck(posselection) && !ImageProcessingData.IsRegionEmptyCheck(negselection))
                    HOperatorSet.Difference(posselection, negselection, out finalregion);
                else if(!ImageProcessingData.IsRegionEmptyCheck(posselection) && ImageProcessingData.IsRegionEmptyCheck(negselection))
                    finalregion = posselection;
                else if (ImageProcessingData.IsRegionEmptyCheck(posselection) && !ImageProcessingData.IsRegionEmptyCheck(negselection))
                    finalregion = negselection;


                // The drawing objects are detached before the redraw, so their outlines do not
                // stay over the new selection.
                ClearDrawing();

                _service.Redraw(ENShowStates.Off);

                var selection = Selection as HObject;
                // If Selection is empty, it is replaced by the new region even when that region is
                // null.
                if (ImageProcessingData.IsRegionEmptyCheck(selection))
                {
                    Selection = finalregion;
                    _service.ShowRegion(Selection, ENColors.cyan);
                }
                else
                {
                    if (AddMode && !ImageProcessingData.IsRegionEmptyCheck(finalregion))
                    {
                        HOperatorSet.Union2(selection, finalregion, out selection);
                        Selection = selection;
                        _service.ShowRegion(selection, ENColors.cyan);
                    }
                    if (!AddMode && !ImageProcessingData.IsRegionEmptyCheck(finalregion))
                    {
                        HOperatorSet.Difference(selection, finalregion, out selection);
                        Selection = selection;
                        _service.ShowRegion(selection, ENColors.cyan);
                    }
                }
            }
        }

        /// <summary>
        /// Does the same as HalconControlSizeChanged; whichever fires first after a layout update
        /// prepares the image, and the other is skipped.
        /// </summary>
        private void GridSizeChanged()
        {
            if (!_resized)
            {
                _service?.PrepareImage();
                _resized = true;
            }
        }

        private void HalconControlSizeChanged()
        {
            if (!_resized)
            {
                _service?.PrepareImage();
                _resized = true;
            }
        }
        /// <summary>
        /// Unsubscribes first, so loading the control again does not register the handlers twice.
        /// Mouse up passes null because its handler needs no arguments.
        /// </summary>
        private void DefaultSubscribers(HSmartWindowControlWPF windowHalconControl)
        {
            Unsubscribers();
            var mousedownevent = Observable.FromEventPattern(windowHalconControl, "HMouseDown");
            var mousemoveevent = Observable.FromEventPattern(windowHalconControl, "HMouseMove");
            var mouseupevent = Observable.FromEventPattern(windowHalconControl, "HMouseUp");
            _mousedowneventhandler = mousedownevent.Subscribe(evt => HalconControlMouseDownCommand.Execute(evt.EventArgs));
            _mouseupeventhandler = mouseupevent.Subscribe(evt => HalconControlMouseUpCommand.Execute(null));
            _mousemoveeventhandler = mousemoveevent.Subscribe(evt => HalconControlMouseMoveCommand.Execute(evt.EventArgs));
        }

        /// <summary>
        /// Each load starts with a new, empty drawing map. Only mouse down is forwarded, so mouse
        /// move and mouse up have no effect in teach mode.
        /// </summary>
        private void TeachModeSubscribers(HSmartWindowControlWPF windowHalconControl)
        {
            Unsubscribers();
            drawing_objects = new Dictionary<HTuple, bool>();
            
            var mousedownevent = Observable.FromEventPattern(windowHalconControl, "HMouseDown");
            _mousedowneventhandler = mousedownevent.Subscribe(evt => TeachMouseDownCommand.Execute(evt.EventArgs));
        }

        /// <summary>
        /// The next right-click in teach mode is used for the setpoint instead of creating a
        /// drawing object.
        /// </summary>
        public void TeachSetPoint(ShapeModel shapemodel)
        {
            _shapemodel = shapemodel;
            _teachsetpointmode = true;
        }

        private void Unsubscribers()
        {
            _mousedowneventhandler?.Dispose();
            _mousemoveeventhandler?.Dispose();
            _mouseupeventhandler?.Dispose();
        }

        /// <summary>
        /// The parameter must be RoutedEventArgs whose Source is the HALCON control; anything else
        /// is ignored. In teach mode the current Selection is shown in green before the drawing
        /// subscriptions start.
        /// </summary>
        private System.Action<object> HalconControlLoaded()
        {
            return new System.Action<object>(x =>
            {
                var routedEventArgs = x as RoutedEventArgs;
                if (routedEventArgs != null)
                {
                    var windowHalconControl = routedEventArgs.Source as HSmartWindowControlWPF;
                    if (windowHalconControl != null)
                    {
                        _halconWindow = windowHalconControl.HalconWindow;
                        _service?.Redraw(ENShowStates.All);
                        if (_teachmode)
                        {
                            _service?.ShowRegion(Selection, ENColors.green);
                            TeachModeSubscribers(windowHalconControl);
                        }
                        else
                        {
                            DefaultSubscribers(windowHalconControl);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Consumes the resize flag, so the view is fully redrawn once after a size change rather
        /// than on every layout pass.
        /// </summary>
        private void HalconControlLayoutUpdated()
        {
            if (_resized)
            {
                _service?.Redraw(ENShowStates.All);
                _resized = false;
            }
        }
        
        /// <summary>
        /// Only the right button reaches the service; other buttons are ignored.
        /// </summary>
        private System.Action<object> HalconControlMouseDown()
        {
            return new System.Action<object>(x =>
            {
                var mouseeventargs = x as HSmartWindowControlWPF.HMouseEventArgsWPF;
                if (mouseeventargs != null)
                {
                    if (mouseeventargs.Button == MouseButton.Right)
                    {
                        _service?.TriggerMouseDown();
                    }
                }
            });
        }

        /// <summary>
        /// Every mouse up notifies the service and then starts the offset analysis.
        /// </summary>
        private void HalconControlMouseUp()
        {
            _service?.TriggerMouseUp();
            SetOffsetsSingleton.Instance.AnalyseForOffset();
        }

        /// <summary>
        /// Sets the mouse region as a box reaching 2 pixels each way from the cursor; for example,
        /// row 100 and column 50 give corners (98,48) and (102,52).
        /// </summary>
        private System.Action<object> HalconControlMouseMove()
        {
            return new System.Action<object>(x =>
            {
                if (_service == null)
                    return;
                var mouseeventargs = x as HSmartWindowControlWPF.HMouseEventArgsWPF;
                if (mouseeventargs != null)
                {
                    _service.SetMouseRowAndColumn(mouseeventargs.Row, mouseeventargs.Column);
                    _service.SetMouseRegionAndArea(mouseeventargs.Row - 2, mouseeventargs.Column - 2, mouseeventargs.Row + 2, mouseeventargs.Column + 2);
                    _service.ShowSelectionFromStartToCurrentMousePosition();
                }
            });
        }


        /// <summary>
        /// Handles only the right button. If setpoint mode is armed, the click is used for the
        /// setpoint and no drawing object is created; otherwise a new drawing object is placed at
        /// the click.
        /// </summary>
        private System.Action<object> TeachMouseDown()
        {
            return new System.Action<object>(x =>
            {
                var mouseeventargs = x as HSmartWindowControlWPF.HMouseEventArgsWPF;
                if (mouseeventargs != null)
                {
                    if (mouseeventargs.Button == MouseButton.Right)
                    {
                        #region Teach setpoint functionality
                        if (_teachsetpointmode)
                        {
                            var selection = Selection as HObject;
                            if (!ImageProcessingData.IsRegionEmptyCheck(selection) && _shapemodel!=null)
                            {
                                try
                                {
                                    // The selection is merged into one region, and its area and
                                    // centre are computed. The finally block disarms setpoint mode
                                    // even if these operators throw.
                                    HOperatorSet.Union1(selection, out HObject connectedregion);
                                    HOperatorSet.AreaCenter(connectedregion, out HTuple area, out HTuple row, out HTuple column);
                                }
                                finally
                                {
                                    _teachsetpointmode = false;
                                }
                            }
                        }
                        #endregion
                        else
                        {
                            #region Wiretune functionality
                            HTuple drawingid = null;
                            // Centred on the click with angle 0 and both sizes 50. For the
                            // rectangle these are half-lengths, giving 100 by 100 pixels; for the
                            // ellipse they are radii, giving a circle of radius 50.
                            if (DrawRectangle)
                                HOperatorSet.CreateDrawingObjectRectangle2(mouseeventargs.Row, mouseeventargs.Column, 0, 50, 50, out drawingid);
                            else
                                HOperatorSet.CreateDrawingObjectEllipse(mouseeventargs.Row, mouseeventargs.Column, 0, 50, 50, out drawingid);
                            if (drawingid != null)
                            {
                                HOperatorSet.SetDrawingObjectParams(drawingid, "color", AddMode ? ENColors.cyan.ToString() : ENColors.green.ToString());
                                // Stored with the current AddMode, which GenerateSelection later
                                // reads to decide whether to add or subtract this shape.
                                drawing_objects.Add((HTuple)drawingid, AddMode);
                                lock (image_lock)
                                {
                                    HOperatorSet.AttachDrawingObjectToWindow(_halconWindow, drawingid);
                                }
                            }
                            #endregion
                        }
                    }

                }
            });
        }
        /// <summary>
        /// Stops event forwarding, detaches all drawing objects and clears the service's processing
        /// data.
        /// </summary>
        private void ControlUnloaded()
        {
            Unsubscribers();
            ClearDrawing();
            _service?.ClearProcessingData();
        }
        #endregion
        #endregion
    }
}
