/*
 * A WPF control built on HSmartWindowControlWPF that shows a background image in a HALCON window,
 * overlays drawing and text items from bound collections, can draw a crosshair, and lets the user
 * place interactive rectangles or ellipses with the right mouse button and merge them into a
 * selection region. A bitmap assigned to BackGroundBitmapImage is converted and passed to
 * BackGroundImage, which stores a clone and paints it. Change notifications from the bound
 * collections are mirrored into the private lists _drawingObjects and _textObjects, which Redraw
 * replays after the window has been cleared. Loaded subscribes to the mouse events, and Unloaded
 * sets _unloading, which makes most painting and collection handlers return early, then disposes
 * the images and drawing objects. Because clearing the window erases everything, repaints follow
 * the order: clear, background, items, crosshair.
 */
using HalconDotNet;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using WELRORA.ImageProcessing.Generics;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.ViewModels;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace WELRORA.ImageProcessing.Models.HalconDrawingWindow
{
    public class HalconWindowDrawing : HSmartWindowControlWPF
    {
        /// <summary>
        /// Wrappers for drawing items received through DrawingItemsCollection, kept in arrival
        /// order. Redraw replays them, and RemoveDrawingItems indexes into them using the bound
        /// collection's starting index.
        /// </summary>
        private readonly List<HalconDrawingData> _drawingObjects = new List<HalconDrawingData>();

        /// <summary>
        /// Text items received through TextItemsCollection, replayed by Redraw after drawing items
        /// and removed by index in the same way.
        /// </summary>
        private readonly List<HalconTextData> _textObjects = new List<HalconTextData>();

        /// <summary>
        /// Interactive drawing objects placed by right-click. Item1 is the drawing-object handle
        /// and Item2 is the AddMode value at creation time: true means accept (blue) and false
        /// means reject (red) when GenerateSelection combines them.
        /// </summary>
        private readonly List<Tuple<HalconDotNet.HTuple, System.Boolean>> _iconic_drawingobjects = new List<Tuple<HalconDotNet.HTuple, System.Boolean>>();

        /// <summary>
        /// True between UnLoadHalconControl and the next LoadHalconControl. While it is set,
        /// painting and collection handlers return early so nothing is drawn into a window that is
        /// being torn down.
        /// </summary>
        private bool _unloading;

        /// <summary>
        /// Rx subscription to HMouseMove. Disposing it stops the position and brightness updates.
        /// </summary>
        private IDisposable _mousemoveeventhandler;

        private IDisposable _mousedowneventhandler;

        /// <summary>
        /// The change callback subscribes to CollectionChanged of every new collection value. Items
        /// already in the collection at that point are not drawn; only later Add notifications
        /// create drawing items.
        /// </summary>
        public static readonly DependencyProperty DrawingItemsCollectionProperty =
            DependencyProperty.RegisterAttached(nameof(DrawingItemsCollection),
                typeof(INotifyCollectionChanged), typeof(HalconWindowDrawing),
                new PropertyMetadata(OnDrawingCollectionProperyChanged));



        public static readonly DependencyProperty TextItemsCollectionProperty =
            DependencyProperty.RegisterAttached(nameof(TextItemsCollection),
                typeof(INotifyCollectionChanged), typeof(HalconWindowDrawing),
                new PropertyMetadata(OnTextCollectionProperyChanged));



        /// <summary>
        /// Registered without a change callback, so the dispose-and-convert logic runs only through
        /// the CLR setter below.
        /// </summary>
        public static readonly DependencyProperty BackGroundBitmapImageProperty =
            DependencyProperty.Register(nameof(BackGroundBitmapImage), typeof(Bitmap),
                typeof(HalconWindowDrawing));



        /// <summary>
        /// Registered without a change callback; cloning, disposal and painting happen in the CLR
        /// setter.
        /// </summary>
        public static readonly DependencyProperty BackGroundImageProperty =
            DependencyProperty.Register(nameof(BackGroundImage), typeof(HObject),
                typeof(HalconWindowDrawing));



        public static readonly DependencyProperty EnableCrossHairsProperty =
            DependencyProperty.Register(nameof(EnableCrossHairs), typeof(bool),
                typeof(HalconWindowDrawing));



        public static readonly DependencyProperty DrawingSelectionProperty =
            DependencyProperty.Register(nameof(DrawingSelection), typeof(HObject),
                typeof(HalconWindowDrawing));



        public static readonly DependencyProperty AddMultipleProperty =
            DependencyProperty.Register(nameof(AddMultiple), typeof(bool),
                typeof(HalconWindowDrawing));



        /// <summary>
        /// When true, right-clicks add drawing objects next to the existing ones. GenerateSelection
        /// then merges its result into the current DrawingSelection instead of replacing it.
        /// </summary>
        public bool AddMultiple
        {
            get => (bool)GetValue(AddMultipleProperty);
            set
            {
                SetValue(AddMultipleProperty, value);
                OnPropertyChanged(nameof(AddMultiple));
            }
        }



        public Bitmap BackGroundBitmapImage
        {
            get
            {
                if (GetValue(BackGroundBitmapImageProperty) is Bitmap bitmap)
                {
                    return bitmap;
                }

                return null;
            }

            set
            {
                // The previously stored bitmap is disposed before the new one is stored, so this
                // control owns every bitmap assigned to it.
                if (GetValue(BackGroundBitmapImageProperty) is Bitmap bitmap)
                {
                    bitmap.Dispose();
                    Trace.WriteLine("Dispose for property " + nameof(BackGroundBitmapImage));
                }

                SetValue(BackGroundBitmapImageProperty, value);
                OnPropertyChanged(nameof(BackGroundBitmapImage));
                // Converts the bitmap and assigns the result to BackGroundImage, which starts that
                // property's display path. The conversion does nothing for null or while
                // unloading.
                ConvertBitmap(value);
                Trace.WriteLine("Property " + nameof(BackGroundBitmapImage) + " is set");
            }
        }



        public HObject BackGroundImage
        {
            get
            {
                if (GetValue(BackGroundImageProperty) is HObject backgroundImage)
                {
                    return backgroundImage;
                }

                return null;
            }
            set
            {
                // The window is cleared before the old image is disposed. Afterwards only the
                // background and crosshair are repainted; bound drawing and text items are not
                // replayed here.
                if (GetValue(BackGroundImageProperty) is HObject backgroundImage)
                {
                    ClearWindow();
                    backgroundImage.Dispose();
                    Trace.WriteLine("Dispose for property " + nameof(BackGroundImage));
                }

                // A clone is stored, so the caller keeps ownership of the object it passed in and
                // may dispose it. ConvertBitmap and GenerateSelection do exactly that right after
                // assigning.
                SetValue(BackGroundImageProperty, value?.Clone());
                OnPropertyChanged(nameof(BackGroundImage));

                Trace.WriteLine("Property " + nameof(BackGroundImage) + " is set");

                // For null, the window is left cleared (if an old image existed) and nothing is
                // painted.
                if (value is not null)
                {
                    DisplayBackGroundImage();
                    DisplayCrosshair();
                }
            }
        }



        public HObject DrawingSelection
        {
            get
            {
                if (GetValue(DrawingSelectionProperty) is HObject selectionImage)
                {
                    return selectionImage;
                }

                return null;
            }

            set
            {
                // The old selection is disposed, and the new value is cloned, so temporaries from
                // GenerateSelection can be disposed by their using blocks.
                if (GetValue(DrawingSelectionProperty) is HObject selectionImage)
                {
                    selectionImage.Dispose();
                }

                SetValue(DrawingSelectionProperty, value?.Clone());
                OnPropertyChanged(nameof(DrawingSelection));

                // Paints the new selection over the current window contents without clearing. For
                // null or empty nothing is drawn, which is why ClearSelectionAndRedraw repaints
                // the background afterwards.
                DisplayDrawingSelection();
            }
        }



        public INotifyCollectionChanged DrawingItemsCollection
        {
            get => (INotifyCollectionChanged)GetValue(DrawingItemsCollectionProperty);
            set => SetValue(DrawingItemsCollectionProperty, value);
        }



        public INotifyCollectionChanged TextItemsCollection
        {
            get => (INotifyCollectionChanged)GetValue(TextItemsCollectionProperty);
            set => SetValue(TextItemsCollectionProperty, value);
        }



        public bool EnableCrossHairs
        {
            get => (bool)GetValue(EnableCrossHairsProperty);
            set
            {
                SetValue(EnableCrossHairsProperty, value);
                OnPropertyChanged(nameof(EnableCrossHairs));

                // Lines cannot be erased one by one. Turning the crosshair off clears the window
                // and repaints the background and the bound items; turning it on only draws over
                // the current contents.
                if (value)
                {
                    DisplayCrosshair();
                }
                else
                {
                    ClearWindow();
                    DisplayBackGroundImage();
                    Redraw();
                }
            }
        }

        private System.String _mouseColStr;

        private System.String _mouseRowStr;

        private System.String _mouseBrightnessStr;

        /// <summary>
        /// The three mouse strings are set only by PerformUpdateMouseData. Their private setters
        /// raise a change notification only when the text actually differs.
        /// </summary>
        public System.String MouseColStr
        {
            get
            {
                return _mouseColStr;
            }
            private set
            {
                if (_mouseColStr != value)
                {
                    _mouseColStr = value;
                    OnPropertyChanged(nameof(MouseColStr));
                }
            }
        }



        public System.String MouseRowStr
        {
            get
            {
                return _mouseRowStr;
            }
            private set
            {
                if (_mouseRowStr != value)
                {
                    _mouseRowStr = value;
                    OnPropertyChanged(nameof(MouseRowStr));
                }
            }
        }



        public System.String MouseBrightnessStr
        {
            get
            {
                return _mouseBrightnessStr;
            }
            private set
            {
                if (_mouseBrightnessStr != value)
                {
                    _mouseBrightnessStr = value;
                    OnPropertyChanged(nameof(MouseBrightnessStr));
                }
            }
        }

        private bool _addMode = true;
        /// <summary>
        /// Decides the color of new interactive objects (blue for accept, red for reject). When
        /// AddMultiple is set, it also decides whether GenerateSelection unions the new region into
        /// the selection or subtracts it.
        /// </summary>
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
                    OnPropertyChanged(nameof(AddMode));
                }
            }
        }

        private bool _drawRectangle = true;
        /// <summary>
        /// True creates rectangle drawing objects and false creates ellipses, both centered on the
        /// click with the same 50/50 size values.
        /// </summary>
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
                    OnPropertyChanged(nameof(DrawRectangle));
                }
            }
        }



        /// <summary>
        /// Halcon drawing objects
        /// Loaded
        /// Unloaded
        /// </summary>
        public HalconWindowDrawing()
        {
            // Each command wraps a private method so a view can bind buttons to it. The second
            // argument names the command as Class.Method.
            ClearDrawingCommand = new RelayCommand(
              new Action(ClearDrawing), $"{nameof(HalconWindowDrawing)}.{nameof(ClearDrawing)}");
            ClearSelectionAndRedrawCommand = new RelayCommand(
              new Action(ClearSelectionAndRedraw), $"{nameof(HalconWindowDrawing)}.{nameof(ClearSelectionAndRedraw)}");
            GenerateSelectionCommand = new RelayCommand(
              new Action(GenerateSelection), $"{nameof(HalconWindowDrawing)}.{nameof(GenerateSelection)}");

            // Only Loaded and Unloaded are hooked here. The HALCON window setup and the mouse
            // subscriptions wait for Loaded.
            LoadEventHandlers();
        }



        private void UnloadEventHandlers()
        {
            // Removing the handlers first lets LoadEventHandlers run repeatedly while keeping each
            // handler attached at most once.
            Loaded -= HalconWindowDrawing_Loaded;
            Unloaded -= HalconWindowDrawing_Unloaded;
        }



        private void LoadEventHandlers()
        {
            UnloadEventHandlers();
            Loaded += HalconWindowDrawing_Loaded;
            Unloaded += HalconWindowDrawing_Unloaded;
        }



        /// <summary>
        /// Detaches each interactive object from the window, disposes its handle, and empties the
        /// list. Without a HalconWindow nothing happens and the list is kept.
        /// </summary>
        private void ClearDrawing()
        {
            if (_iconic_drawingobjects.Count > 0)
            {
                if (HalconWindow is HWindow hWindow)
                {
                    foreach (var drawitem in _iconic_drawingobjects)
                    {
                        // The type pattern also skips null handles.
                        if (drawitem.Item1 is HTuple objectHandle)
                        {
                            HOperatorSet.DetachDrawingObjectFromWindow(hWindow, objectHandle);
                            objectHandle?.Dispose();
                        }
                    }

                    _iconic_drawingobjects.Clear();
                }
            }
        }

        public ICommand ClearDrawingCommand { get; private set; }

        public ICommand GenerateSelectionCommand { get; private set; }

        public ICommand ClearSelectionAndRedrawCommand { get; private set; }



        private void ClearSelectionAndRedraw()
        {
            // Setting null disposes the old selection. Repainting the background covers its red
            // outline; bound items are not replayed.
            DrawingSelection = null;
            DisplayBackGroundImage();
            DisplayCrosshair();
        }



        /// <summary>
        /// Builds a selection region from the interactive objects. Accept objects are unioned into
        /// regionAccept and reject objects into regionReject. The result is accept minus reject
        /// when both exist, reject alone when there are no accept objects, and accept alone when
        /// there are no reject objects. Example: two blue rectangles and one red ellipse give the
        /// union of both rectangles minus the ellipse.
        /// </summary>
        private void GenerateSelection()
        {
            if (_iconic_drawingobjects.Count > 0)
            {
                HObject regionAccept = null;
                HObject regionReject = null;
                HObject regionResult = null;

                try
                {
                    foreach (var item in _iconic_drawingobjects)
                    {
                        // Fetches each object's current shape as a new iconic object, which is
                        // disposed at the end of the iteration. The accumulators therefore hold
                        // clones, never drawingObj itself.
                        using (HObject drawingObj = HOperatorSetHelpers.GetDrawingObjectIconic(item.Item1))
                        {
                            if (item.Item2 is false)
                            {
                                // The first reject object starts the accumulator. Each later one
                                // is unioned into it.
                                if (HalconHelperMethods.IsRegionEmptyCheck(regionReject))
                                {
                                    regionReject?.Dispose();
                                    regionReject = drawingObj?.Clone();
                                    continue;
                                }

                                // The union is a temporary; its clone replaces the accumulator
                                // after the old accumulator is disposed.
                                using (var regionTemp = HOperatorSetHelpers.Union2(regionReject, drawingObj))
                                {
                                    regionReject?.Dispose();
                                    regionReject = regionTemp?.Clone();
                                }

                                continue;
                            }

                            if (HalconHelperMethods.IsRegionEmptyCheck(regionAccept))
                            {
                                regionAccept?.Dispose();
                                regionAccept = drawingObj?.Clone();
                                continue;
                            }

                            using (var regionTemp = HOperatorSetHelpers.Union2(regionAccept, drawingObj))
                            {
                                regionAccept?.Dispose();
                                regionAccept = regionTemp?.Clone();
                            }
                        }
                    }

                    // If both accumulators are empty, none of the branches runs and regionResult
                    // stays null.
                    if (!HalconHelperMethods.IsRegionEmptyCheck(regionReject) && !HalconHelperMethods.IsRegionEmptyCheck(regionAccept))
                    {
                        using (var regionTemp = HOperatorSetHelpers.Difference(regionAccept, regionReject))
                        {
                            regionResult?.Dispose();
                            regionResult = regionTemp?.Clone();
                        }
                    }
                    else if (!HalconHelperMethods.IsRegionEmptyCheck(regionReject) && HalconHelperMethods.IsRegionEmptyCheck(regionAccept))
                    {
                        regionResult?.Dispose();
                        regionResult = regionReject?.Clone();
                    }
                    else if (HalconHelperMethods.IsRegionEmptyCheck(regionReject) && !HalconHelperMethods.IsRegionEmptyCheck(regionAccept))
                    {
                        regionResult?.Dispose();
                        regionResult = regionAccept?.Clone();
                    }

                    // Once their shapes are captured, the interactive objects are detached and
                    // disposed, so the next selection starts from nothing.
                    this.ClearDrawing();

                    // Without AddMultiple, or when no selection exists yet, the result replaces
                    // the selection outright. This includes a null result, which clears it.
                    if (!this.AddMultiple || HalconHelperMethods.IsRegionEmptyCheck(this.DrawingSelection))
                    {
                        this.DrawingSelection = regionResult;
                        return;
                    }

                    // With AddMultiple and an empty result, the current selection is left
                    // unchanged.
                    if (!HalconHelperMethods.IsRegionEmptyCheck(regionResult))
                    {
                        if (AddMode)
                        {
                            using (var drawingSelection = HOperatorSetHelpers.Union2(this.DrawingSelection, regionResult))
                            {
                                this.DrawingSelection = drawingSelection;
                                return;
                            }
                        }

                        // Subtract mode removes the new region from the existing selection.
                        using (var drawingSelection = HOperatorSetHelpers.Difference(this.DrawingSelection, regionResult))
                        {
                            this.DrawingSelection = drawingSelection;
                            return;
                        }
                    }
                }
                finally
                {
                    // Runs on every path, including the early returns. This is possible because
                    // the DrawingSelection setter keeps its own clone.
                    regionReject?.Dispose();
                    regionAccept?.Dispose();
                    regionResult?.Dispose();
                }
            }
        }



        /// <summary>
        /// The Loaded and Unloaded handlers stay attached here, so a later load of this instance
        /// calls LoadHalconControl again.
        /// </summary>
        private void HalconWindowDrawing_Unloaded(object sender, RoutedEventArgs e)
        {
            UnLoadHalconControl();
        }



        private void HalconWindowDrawing_Loaded(object sender, RoutedEventArgs e)
        {
            LoadHalconControl();
        }



        /// <summary>
        /// Releases images, drawing objects and mouse subscriptions, then detaches Loaded and
        /// Unloaded so a disposed control does not set itself up again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                UnLoadHalconControl();
                UnloadEventHandlers();
            }
        }
        /// <summary>
        /// Declared with new, so it hides the base method: a call through a base-class reference
        /// reaches only base.Dispose, not this cleanup.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
            Dispose(true);
        }



        private void LoadHalconControl()
        {
            // Cleared first so the display calls triggered by the property updates below can
            // paint.
            _unloading = false;

            DependencyPropertiesUtility.DependencyPropertyUpdater(this, AddMultipleProperty);
            DependencyPropertiesUtility.DependencyPropertyUpdater(this, BackGroundImageProperty);
            DependencyPropertiesUtility.DependencyPropertyUpdater(this, BackGroundBitmapImageProperty);
            DependencyPropertiesUtility.DependencyPropertyUpdater(this, DrawingItemsCollectionProperty);
            DependencyPropertiesUtility.DependencyPropertyUpdater(this, TextItemsCollectionProperty);
            DependencyPropertiesUtility.DependencyPropertyUpdater(this, EnableCrossHairsProperty);

            if (HalconWindow is HWindow hWindow)
            {
                // Margin mode draws only region outlines, keeping the background visible inside
                // the drawn shapes.
                HOperatorSet.SetDraw(hWindow, "margin");
            }

            // Any earlier subscriptions are disposed before new ones are made, so repeated loads
            // do not double the mouse handlers.
            DefaultSubscribers();
        }



        /// <summary>
        /// Disposes the interactive handles without detaching them from the window. It is used on
        /// unload, where ClearDrawing's detach step is not performed.
        /// </summary>
        private void ClearIconicDrawingObjects()
        {
            if (_iconic_drawingobjects.Count > 0)
            {
                foreach (var drawitem in _iconic_drawingobjects)
                {
                    drawitem.Item1?.Dispose();
                }

                _iconic_drawingobjects.Clear();
            }
        }



        private void UnLoadHalconControl()
        {
            // Set first so collection notifications and setter calls that arrive during teardown
            // do not paint.
            _unloading = true;

            Unsubscribers();
            // Disposes every local drawing item wrapper and empties that list.
            ClearDrawingItemsCollection();

            if (BackGroundBitmapImage != null)
            {
                BackGroundBitmapImage.Dispose();
                Trace.WriteLine("Dispose for property " + nameof(BackGroundBitmapImage));
            }

            if (BackGroundImage is not null)
            {
                BackGroundImage.Dispose();
                Trace.WriteLine("Dispose for property " + nameof(BackGroundImage));
            }

            ClearIconicDrawingObjects();
        }



        private void Unsubscribers()
        {
            // The null-conditional calls do nothing when there is no subscription yet.
            _mousemoveeventhandler?.Dispose();
            _mousedowneventhandler?.Dispose();
        }



        private void DefaultSubscribers()
        {
            Unsubscribers();

            // Subscribes by event name to the base control's HMouseMove and HMouseDown. Each
            // callback receives the HALCON mouse args as an object, which the handlers
            // pattern-match.
            var mouseMoveEvents = Observable.FromEventPattern(this, "HMouseMove");
            _mousemoveeventhandler = mouseMoveEvents.Subscribe(evt => PerformUpdateMouseData(evt.EventArgs));

            var mouseDownEvents = Observable.FromEventPattern(this, "HMouseDown");
            _mousedowneventhandler = mouseDownEvents.Subscribe(evt => MouseDownAddDrawingItem(evt.EventArgs));
        }



        /// <summary>
        /// Updates position and brightness text for the cursor. Coordinates that are NaN, infinite,
        /// or not greater than zero are ignored, as is movement over an empty background, and the
        /// previous strings are kept in those cases. Position uses one decimal in
        /// UnitLengthPreset.Culture: row 120.34 becomes "120.3" when that culture uses a period.
        /// </summary>
        private void PerformUpdateMouseData(object obj)
        {
            if (!(obj is HMouseEventArgsWPF mouseArgs))
            {
                return;
            }

            if (double.IsNaN(mouseArgs.Column) || double.IsNaN(mouseArgs.Row) ||
                double.IsInfinity(mouseArgs.Column) || double.IsInfinity(mouseArgs.Row) ||
                mouseArgs.Row <= 0d || mouseArgs.Column <= 0d)
            {
                return;
            }

            if (HalconHelperMethods.IsRegionEmptyCheck(BackGroundImage))
            {
                return;
            }

            MouseColStr = string.Format(UnitLengthPreset.Culture, "{0:N1}", mouseArgs.Column);
            MouseRowStr = string.Format(UnitLengthPreset.Culture, "{0:N1}", mouseArgs.Row);
            MouseBrightnessStr = string.Empty;

            string colorSpaceText = string.Empty;
            string colorSpaceName = ImageProcessingEditorSingleton.Instance.SelectedColorSpaceName;

            if (!string.IsNullOrEmpty(colorSpaceName))
            {
                string channelValues = string.Empty;

                // Samples a rectangle reaching 2 pixels in each direction from the cursor. For
                // cursor row 100 and column 50, that is rows 98–102 and columns 48–52.
                using (HObject rectangle = HOperatorSetHelpers.GenRectangle1(mouseArgs.Row - 2d, mouseArgs.Column - 2d, mouseArgs.Row + 2d, mouseArgs.Column + 2d))
                using (HObject reducedImage = HOperatorSetHelpers.ReduceDomain(BackGroundImage, rectangle))
                using (DisposableEnumerable<HObject> channels = HOperatorSetHelpers.ColorSpaceToChannels(ImageProcessingEditorSingleton.Instance.SelectedColorSpaceName, reducedImage))
                {
                    List<HObject> channelList = channels?.ToList();

                    // Channel values are shown only when the color-space conversion yields exactly
                    // three channels. Each channel's brightness over the rectangle is joined with
                    // commas, giving "<name>: (a,b,c)".
                    if (channelList != null && channelList.Count == 3)
                    {
                        foreach (HObject channel in channelList)
                        {
                            if (channel is not null)
                            {
                                double channelBrightness = HOperatorSetHelpers.GetBrightness(rectangle, channel);
                                channelValues = (string.IsNullOrEmpty(channelValues) ? string.Empty : channelValues + ",") +
                                    string.Format(UnitLengthPreset.Culture, "{0:N1}", channelBrightness);
                            }
                        }

                        colorSpaceText = ImageProcessingEditorSingleton.Instance.SelectedColorSpaceName + ": (" + channelValues + ")";
                    }
                }
            }

            // Gray brightness is always measured over the same rectangle and appended, giving
            // either "brightness: 87.5" or "<name>: (a,b,c) brightness: 87.5".
            using (HObject grayImage = HOperatorSetHelpers.Rgb1ToGray(BackGroundImage))
            using (HObject rectangle = HOperatorSetHelpers.GenRectangle1(mouseArgs.Row - 2d, mouseArgs.Column - 2d, mouseArgs.Row + 2d, mouseArgs.Column + 2d))
            using (HObject reducedImage = HOperatorSetHelpers.ReduceDomain(grayImage, rectangle))
            {
                double brightness = HOperatorSetHelpers.GetBrightness(rectangle, reducedImage);
                string brightnessText = string.Format(UnitLengthPreset.Culture, "{0:N1}", brightness);

                MouseBrightnessStr = string.IsNullOrEmpty(colorSpaceText)
                    ? "brightness: " + brightnessText
                    : colorSpaceText + " brightness: " + brightnessText;
            }
        }



        private void MouseDownAddDrawingItem(object obj)
        {
            // Only the right button places drawing objects. Other buttons remain free for the base
            // control's own interaction.
            if (!(obj is HMouseEventArgsWPF mouseArgs) || mouseArgs.Button != MouseButton.Right)
            {
                return;
            }

            HWindow hWindow = HalconWindow;
            if (hWindow is null)
            {
                return;
            }

            // Without AddMultiple, the previous interactive objects are removed first, so only one
            // exists at a time.
            if (!AddMultiple)
            {
                ClearDrawing();
            }

            HTuple drawingObject;
            if (DrawRectangle)
            {
                drawingObject = HOperatorSetHelpers.CreateDrawingObjectRectangle2(mouseArgs.Row, mouseArgs.Column, 0d, 50d, 50d);
            }
            else
            {
                drawingObject = HOperatorSetHelpers.CreateDrawingObjectEllipse(mouseArgs.Row, mouseArgs.Column, 0d, 50d, 50d);
            }

            // Blue marks an accept object and red a reject object, matching the flag stored with
            // it below.
            string color = AddMode ? ENColors.blue.ToString() : ENColors.red.ToString();

            HOperatorSet.SetDrawingObjectParams(drawingObject, "color", color);
            HOperatorSet.AttachDrawingObjectToWindow(hWindow, drawingObject);
            // AddMode is captured at creation, so changing AddMode later does not change how
            // GenerateSelection treats this object.
            _iconic_drawingobjects.Add(new Tuple<HTuple, bool>(drawingObject, AddMode));
        }



        private void ConvertBitmap(Bitmap bmp)
        {
            if (!_unloading && bmp != null)
            {
                // The converted image can be disposed right after assignment because the
                // BackGroundImage setter stores a clone.
                using (var convertedImage = ImageConversionHelpers.Bitmap2HObjectBpp32(bmp))
                {
                    BackGroundImage = convertedImage;
                }
            }
        }



        private void ClearWindow()
        {
            if (!_unloading)
            {
                // Erases everything in the window, including background, items, crosshair and
                // selection. Callers repaint what they need afterwards.
                HalconWindow?.ClearWindow();
            }
        }



        private void DisplayBackGroundImage()
        {
            if (!_unloading && BackGroundImage is HObject backgroundImage && HalconWindow is HWindow hWindow)
            {
                HOperatorSet.DispObj(backgroundImage, hWindow);
                // After each background display, SetFullImagePart(null) is called.
                SetFullImagePart(null);
            }
        }



        private void DisplayDrawingSelection()
        {
            if (!HalconHelperMethods.IsRegionEmptyCheck(DrawingSelection) && HalconWindow is HWindow hWindow)
            {
                // Color and draw mode are set on every call because the window state is shared and
                // other painting methods change it.
                HOperatorSet.SetColor(hWindow, ENColors.red.ToString());
                HOperatorSet.SetDraw(hWindow, "margin");
                HOperatorSet.DispObj(DrawingSelection, hWindow);
            }
        }



        /// <summary>
        /// Redraws all drawing items and then all texts.
        /// </summary>
        private void Redraw()
        {
            if (!_unloading && HalconWindow is HWindow hWindow)
            {
                // Window color carries over from one item to the next: an item whose Color is null
                // is drawn in whatever color the previous call left set.
                foreach (var drawingData in _drawingObjects)
                {
                    DrawDrawingItem(drawingData.Color, drawingData.Mode, drawingData.HalconObject, hWindow);
                }

                foreach (var textData in _textObjects)
                {
                    TextDrawingItem(textData.Color, textData.Row, textData.Column, textData.Text, hWindow);
                }
            }
        }



        private void DisplayCrosshair()
        {
            if (!_unloading && EnableCrossHairs && HalconWindow is HWindow hWindow && BackGroundImage is HObject backgroundImage)
            {
                HOperatorSet.SetColor(hWindow, ENColors.green.ToString());
                // Lines run through the image center using integer tuple division. A 640×480 image
                // gets a horizontal line at row 240 and a vertical one at column 320; a width of
                // 641 still gives 320.
                HOperatorSet.GetImageSize(backgroundImage, out HTuple width, out HTuple height);
                HOperatorSet.DispLine(hWindow, height / 2, 0, height / 2, width);
                HOperatorSet.DispLine(hWindow, 0, width / 2, height, width / 2);
            }
        }



        private static void OnDrawingCollectionProperyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is HalconWindowDrawing hw && e.NewValue is INotifyCollectionChanged collection)
            {
                // The lambda captures this control. Each collection assigned later adds another
                // handler pointing to the same control.
                collection.CollectionChanged += (s, ec) =>
                    hw.DrawingCollectionChanged(ec.Action, ec.NewItems, ec.OldItems, ec.OldStartingIndex, ec.NewStartingIndex);

                Trace.WriteLine(string.Format("Drawing collectionPropery has changed, dependency {0}, eventargs {1}", d, e));
            }
        }



        private static void OnTextCollectionProperyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is HalconWindowDrawing hw && e.NewValue is INotifyCollectionChanged collection)
            {
                collection.CollectionChanged += (s, ec) =>
                    hw.TextCollectionChanged(ec.Action, ec.NewItems, ec.OldItems, ec.OldStartingIndex, ec.NewStartingIndex);

                Trace.WriteLine(string.Format("Text collectionPropery has changed, dependency {0}, eventargs {1}", d, e));
            }
        }



        private void DrawingCollectionChanged(NotifyCollectionChangedAction action, IEnumerable newitems, IEnumerable olditems, int oldstartingindex, int newstartingindex)
        {
            if (_unloading)
            {
                return;
            }

            // Only Add, Remove and Reset are handled. Replace and Move notifications leave the
            // local list and the window unchanged.
            switch (action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddNewDrawingItems(newitems, newstartingindex);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveDrawingItems(olditems, oldstartingindex);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    ClearDrawingItems();
                    break;
            }
        }



        private void TextCollectionChanged(NotifyCollectionChangedAction action, IEnumerable newitems, IEnumerable olditems, int oldstartingindex, int newstartingindex)
        {
            if (_unloading)
            {
                return;
            }

            // Same scheme as DrawingCollectionChanged: Replace and Move text changes are not
            // reflected.
            switch (action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddNewTextItems(newitems, newstartingindex);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveTextItems(olditems, oldstartingindex);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    ClearTextItems();
                    break;
            }
        }



        private void AddNewDrawingItems(IEnumerable items, int newstartingindex)
        {
            // If no HalconWindow exists, incoming items are not recorded at all, so they are also
            // missing from later Redraw calls.
            if (!_unloading && HalconWindow is HWindow hWindow)
            {
                foreach (var item in items)
                {
                    if (item is HalconDrawingData source)
                    {
                        // A new wrapper is appended to the end of the local list, but it shares
                        // the source's HalconObject reference. Disposing it on removal therefore
                        // affects the object the source item also points to.
                        var drawingData = new HalconDrawingData
                        {
                            HalconObject = source.HalconObject,
                            Color = source.Color,
                            Mode = source.Mode
                        };

                        // Each item is painted immediately over the current contents; a full
                        // Redraw happens only after a clear.
                        _drawingObjects.Add(drawingData);
                        Trace.WriteLine("Add item to " + nameof(DrawingItemsCollection));

                        if (drawingData.HalconObject is not null)
                        {
                            DrawDrawingItem(drawingData.Color, drawingData.Mode, drawingData.HalconObject, hWindow);
                        }
                    }
                }
            }
        }



        private void AddNewTextItems(IEnumerable items, int newstartingindex)
        {
            if (!_unloading && HalconWindow is HWindow hWindow)
            {
                foreach (var item in items)
                {
                    // Text items are appended and written immediately, like drawing items.
                    if (item is HalconTextData source)
                    {
                        var textData = new HalconTextData
                        {
                            Color = source.Color,
                            Column = source.Column,
                            Row = source.Row,
                            Text = source.Text
                        };

                        _textObjects.Add(textData);
                        Trace.WriteLine("Add item to " + nameof(TextItemsCollection));

                        TextDrawingItem(textData.Color, textData.Row, textData.Column, textData.Text, hWindow);
                    }
                }
            }
        }



        private void DrawDrawingItem(ENColors? color, string mode, HObject hobj, HWindow hw)
        {
            if (_unloading || hw is null)
            {
                return;
            }

            if (color.HasValue)
            {
                // Calling ToString on the nullable enum gives the member name, which is passed to
                // HALCON as the color name.
                HOperatorSet.SetColor(hw, color.ToString());
            }

            // A null mode falls back to outline drawing.
            HOperatorSet.SetDraw(hw, mode ?? "margin");

            if (hobj is not null)
            {
                HOperatorSet.DispObj(hobj, hw);
            }
        }



        private void TextDrawingItem(ENColors? color, double row, double col, string text, HWindow hw)
        {
            if (_unloading || hw is null)
            {
                return;
            }

            if (color.HasValue)
            {
                HOperatorSet.SetColor(hw, color.ToString());
            }

            // Font and position are set on every call because the window keeps the last text
            // settings. Row and column are in window coordinates as HALCON's SetTposition uses
            // them.
            HOperatorSet.SetFont(hw, "Arial-20");
            HOperatorSet.SetTposition(hw, row, col);
            HOperatorSet.WriteString(hw, text);
        }



        private void ClearDrawingItemsCollection()
        {
            // Each entry is disposed before the list is emptied.
            foreach (var drawingData in _drawingObjects)
            {
                drawingData?.Dispose();
            }

            _drawingObjects.Clear();
        }



        /// <summary>
        /// Order matters: clear, repaint the background, drop the drawing items, replay what
        /// remains (text only), then the crosshair so it sits on top.
        /// </summary>
        private void ClearDrawingItems()
        {
            ClearWindow();
            DisplayBackGroundImage();
            ClearDrawingItemsCollection();
            Redraw();
            DisplayCrosshair();
        }



        private void ClearTextItems()
        {
            ClearWindow();
            DisplayBackGroundImage();
            // Text items hold no HALCON objects, so clearing the list needs no disposal. Redraw
            // then replays only the drawing items.
            _textObjects.Clear();
            Redraw();
            DisplayCrosshair();
        }



        /// <summary>
        /// Removes entries starting at oldstartingindex, one per removed item. It assumes the local
        /// list mirrors the bound collection's order. Each Remove shifts the later entries down,
        /// so every removal takes the entry at oldstartingindex. Indexes past the end are skipped
        /// silently.
        /// </summary>
        private void RemoveDrawingItems(IEnumerable items, int oldstartingindex)
        {
            ClearWindow();

            int offset = 0;
            foreach (var item in items)
            {
                if (_drawingObjects.Count > oldstartingindex)
                {
                    var drawingData = _drawingObjects[oldstartingindex];
                    // Example: local list [A,B,C,D] with two items removed starting at index 1.
                    // The first pass removes B, giving [A,C,D]; the second removes C, now at index
                    // 1, giving [A,D].
                    _drawingObjects.Remove(drawingData);
                    // The object and the tuple are disposed here, so the item in the bound
                    // collection must not reuse them.
                    drawingData.HalconObject?.Dispose();
                    drawingData.HalconTuple?.Dispose();
                }

                offset++;
            }

            // The window was cleared before removal, so the background, the remaining items and
            // the crosshair are repainted in that order.
            DisplayBackGroundImage();
            Redraw();
            DisplayCrosshair();
        }



        private void RemoveTextItems(IEnumerable items, int oldstartingindex)
        {
            ClearWindow();

            int offset = 0;
            // Uses the same index scheme as RemoveDrawingItems, but without disposal because text
            // entries own no HALCON objects.
            foreach (var item in items)
            {
                if (_textObjects.Count > oldstartingindex)
                {
                    var textData = _textObjects[oldstartingindex];
                    _textObjects.Remove(textData);
                }

                offset++;
            }

            DisplayBackGroundImage();
            Redraw();
            DisplayCrosshair();
        }
    }
}
