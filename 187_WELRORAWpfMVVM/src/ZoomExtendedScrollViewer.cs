/*
 * Shows content inside an enlarged area, scales it by a zoom factor and scrolls to a requested
 * center point. ContentWidth/Height and ExtendFactor give the extended size and the margin that
 * centers the content inside it, and ZoomFactor scales that extended size into the read-only
 * ZoomedWidth/Height. CalculateOffset maps CenterOffsetX/Y onto a scroll position, which is
 * written to the base class offsets whenever a center is set and whenever LayoutUpdated sees the
 * scrollable size change. Commands built in the constructor step ZoomFactor up or down by 1.25,
 * fit it to a size, or reset it to 1.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
 
namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// Zoom Extended Scroll viewer class
    /// </summary>
    public class ZoomExtendedScrollViewer : ExtendedScrollViewer, INotifyPropertyChanged
    {
        /// <summary>
        /// Dependency Property as the backing store for ContentWidth.
        /// </summary>
        public static readonly DependencyProperty ContentWidthProperty =
            DependencyProperty.Register("ContentWidth", typeof(double), typeof(ZoomExtendedScrollViewer),
            new PropertyMetadata(0.0));

        /// <summary>
        /// Dependency Property as the backing store for ContentHeight.
        /// </summary>
        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.Register("ContentHeight", typeof(double), typeof(ZoomExtendedScrollViewer),
            new PropertyMetadata(0.0));

        /// <summary>
        /// Dependency Property as the backing store for ExtendFactor.
        /// </summary>
        public static readonly DependencyProperty ExtendFactorProperty =
            DependencyProperty.Register("ExtendFactor", typeof(double), typeof(ZoomExtendedScrollViewer),
            new PropertyMetadata(0.0));

        /// <summary>
        /// Dependecy Property as the backung store for ZoomFactor.
        /// </summary>
        public static readonly DependencyProperty ZoomFactorProperty =
            DependencyProperty.Register("ZoomFactor", typeof(double), typeof(ZoomExtendedScrollViewer),
            new PropertyMetadata(1.0));

        /// <summary>
        /// Dependency Property as the backing store for CenterOffset.
        /// </summary>
        public static readonly DependencyProperty CenterOffsetXProperty =
            DependencyProperty.Register("CenterOffsetX", typeof(double), typeof(ZoomExtendedScrollViewer),
            new PropertyMetadata(0.0));

        /// <summary>
        /// Dependency Property as the backing store for CenterOffset.
        /// </summary>
        public static readonly DependencyProperty CenterOffsetYProperty =
            DependencyProperty.Register("CenterOffsetY", typeof(double), typeof(ZoomExtendedScrollViewer),
            new PropertyMetadata(0.0));

        /// <summary>
        /// property change event handler of the class
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ContentWidth property
        /// </summary>
        public double ContentWidth
        {
            get { return (double)GetValue(ContentWidthProperty); }
            set 
            { 
                SetValue(ContentWidthProperty, value);
                // Each derived property that reads ContentWidth is notified so bound views re-read
                // it. WPF bindings and styles write the dependency property without calling this
                // setter, so these notifications fire only on assignments made through this CLR
                // property.
                OnPropertyChanged("ExtendedContentWidth");
                OnPropertyChanged("ContentMargin");
                OnPropertyChanged("ExtendedCenterOffSetX");
                OnPropertyChanged("ZoomedWidth");
            }
        }

        /// <summary>
        /// ContentHeight property
        /// </summary>
        public double ContentHeight
        {
            get { return (double)GetValue(ContentHeightProperty); }
            set 
            {
                SetValue(ContentHeightProperty, value);
                // The same pattern as ContentWidth, for the vertical derived values.
                OnPropertyChanged("ExtendedContentHeight");
                OnPropertyChanged("ContentMargin");
                OnPropertyChanged("ExtendedCenterOffSetY");
                OnPropertyChanged("ZoomedHeight");
            }
        }

        /// <summary> 
        /// ZoomFactor property
        /// </summary>
        public double ZoomFactor
        {
            get { return (double)GetValue(ZoomFactorProperty); }
            set
            { 
                SetValue(ZoomFactorProperty, value);
                // Only the zoomed sizes read ZoomFactor; the extended sizes, margin and center
                // offsets do not, so they are not notified.
                OnPropertyChanged("ZoomedHeight");
                OnPropertyChanged("ZoomedWidth");
            }
        }

        /// <summary>
        /// ExtendFactor property
        /// </summary>
        public double ExtendFactor
        {
            get 
            {
                return (double)GetValue(ExtendFactorProperty); 
            }
            set 
            {
                SetValue(ExtendFactorProperty, value);
                // ExtendFactor feeds every derived size, the margin and both center offsets, so
                // all seven are notified.
                OnPropertyChanged("ExtendedContentWidth");
                OnPropertyChanged("ExtendedContentHeight");
                OnPropertyChanged("ZoomedHeight");
                OnPropertyChanged("ZoomedWidth");
                OnPropertyChanged("ExtendedCenterOffSetX");
                OnPropertyChanged("ExtendedCenterOffSetY");
                OnPropertyChanged("ContentMargin");
            }
        }

        /// <summary>
        /// CenterOffsetX property
        /// </summary>
        public double CenterOffsetX
        {
            get { return (double)GetValue(CenterOffsetXProperty); }
            set
            {
                //set the DependencyProperty value to the new value
                SetValue(CenterOffsetXProperty, value);
                // Setting the center moves the scroll position at once through CalculateOffset,
                // rather than waiting for the next layout change.
                SetHorizontalScrollOffset();
            }
        }

        /// <summary>
        /// CenterOffsetY Property
        /// </summary>
        public double CenterOffsetY
        {
            get { return (double)GetValue(CenterOffsetYProperty); }
            set
            {
                //set the DependencyProperty value to the new value
                SetValue(CenterOffsetYProperty, value);
                SetVerticalScrollOffset();
            }
        }

        /// <summary>
        /// Gets ExtendedContentWidth Property
        /// </summary>
        public double ExtendedContentWidth
        {
            // For example, ContentWidth 200 with ExtendFactor 3 gives 600; with the default
            // ExtendFactor of 0 the result is 0.
            get { return ExtendFactor * ContentWidth; }
        }

        /// <summary>
        /// Gets ExtendedContentHeight Property
        /// </summary>
        public double ExtendedContentHeight
        {
            get { return ExtendFactor * ContentHeight; }
        }

        /// <summary>
        /// Gets ZoomedWidth Property
        /// </summary>
        public double ZoomedWidth
        {
            // ZoomFactor scales the extended width, not the raw content width: 600 at zoom 0.5
            // gives 300.
            get { return ZoomFactor * ExtendedContentWidth; }
        }

        /// <summary>
        /// Gets ZoomedHeight Property
        /// </summary>
        public double ZoomedHeight
        {
            get { return ZoomFactor * ExtendedContentHeight; }
        }

        /// <summary>
        /// Gets the ExtendedContentMargin Property
        /// </summary>
        public Thickness ContentMargin
        {
            get
            {
                // Half the extra extended space goes on each side, which centers the content: 600
                // extended and 200 content give 200 left and 200 right.
                double x = 0.5 * (ExtendedContentWidth - ContentWidth);

                double y = 0.5 * (ExtendedContentHeight - ContentHeight);

                return new Thickness(x, y, x, y);
            }
        }

        /// <summary>
        /// Gets the ExtendedCenterOffSetX Property
        /// </summary>
        public double ExtendedCenterOffSetX
        {
            get
            {
                return CalculateOffset(CenterOffsetX, ExtendedContentWidth, ContentWidth, ScrollableWidth, ViewportWidth);
            }
        }

        /// <summary>
        /// Gets the ExtendedCenterOffSetY Property
        /// </summary>
        public double ExtendedCenterOffSetY
        {
            get
            {
                return CalculateOffset(CenterOffsetY, ExtendedContentHeight, ContentHeight, ScrollableHeight, ViewportHeight);
            }
        }

        /// <summary>
        /// Gets the ZoomToFitCommand Property
        /// </summary>
        public ICommand ZoomToFitCommand { get; private set; }

        /// <summary>
        /// Gets the Zoom100Procent Property
        /// </summary>
        public ICommand Zoom100ProcentCommand { get; private set; }

        /// <summary>
        /// Gets the ZoomingScrollPreviewMouseWheelCommand Property
        /// </summary>
        public ICommand ZoomingScrollPreviewMouseWheelCommand { get; private set; }

        /// <summary>
        /// Gets the ZoomInCommand Property
        /// </summary>
        public ICommand ZoomInCommand { get; private set; }

        /// <summary>
        /// Gets the ZoomOutCommand Property
        /// </summary>
        public ICommand ZoomOutCommand { get; private set; }

        /// <summary>
        /// ZoomIn multiplies and ZoomOut divides by this step; the minimum is the floor that
        /// ZoomOut clamps to.
        /// </summary>
        private const double constZoomChange = 1.25;
        private const double constMinZoom = 0.001;
        /// <summary>
        /// The last scrollable sizes seen by the LayoutUpdated handler, kept to detect when they
        /// change.
        /// </summary>
        private double currentScrollableWidth;
        private double currentScrollableHeight;

        /// <summary>
        /// constructor
        /// </summary>
        public ZoomExtendedScrollViewer() : base()
        {
            // Commands are created here, before any binding can read the command properties, which
            // have only private setters.
            InitCommands();
            Loaded += (s, e) =>
            {
                DependencyPropertiesUtility.ResolveDependencyPropertyValue(this, ExtendFactorProperty);
                DependencyPropertiesUtility.DependencyPropertyUpdater(this, ContentWidthProperty);
                DependencyPropertiesUtility.DependencyPropertyUpdater(this, ContentHeightProperty);
                DependencyPropertiesUtility.DependencyPropertyUpdater(this, ZoomFactorProperty);
                DependencyPropertiesUtility.DependencyPropertyUpdater(this, CenterOffsetXProperty);
                DependencyPropertiesUtility.DependencyPropertyUpdater(this, CenterOffsetYProperty);
                // Removing before adding keeps a single LayoutUpdated subscription when the
                // element is loaded more than once.
                UnLoadEventHandlers();
                LoadEventHandlers();
            };

            Unloaded += (s, e) =>
            {
                // LayoutUpdated is dropped while unloaded and added again by the Loaded handler.
                UnLoadEventHandlers();
            };
        }

        private void InitCommands()
        {
            string base_id_command_name = "ZoomExtendedScrollViewer";
            // ZoomToFit and the mouse-wheel command get their actions from methods that return an
            // Action<object>, so they receive the command parameter; the other three commands run
            // parameterless methods.
            ZoomToFitCommand = new DelegateCommand(ZoomToFit(), $"{base_id_command_name}.ZoomToFit", logging: true);
            ZoomingScrollPreviewMouseWheelCommand = new DelegateCommand(ZoomingScrollPreviewMouseWheel(), "callername.ZoomingScrollPreviewMouseWheel", logging: false);
            Zoom100ProcentCommand = new RelayCommand(Zoom100Procent, $"{base_id_command_name}.Zoom100Procent", true);
            ZoomInCommand = new RelayCommand(ZoomIn, $"{base_id_command_name}.ZoomIn", true);
            ZoomOutCommand = new RelayCommand(ZoomOut, $"{base_id_command_name}.ZoomOut", true);
        }

        /// <summary>
        /// Fit the image to the size
        /// </summary>
        /// <param name="width">width value</param>
        /// <param name="height">height value</param>
        private void FitToSize(double width, double height)
        {
            double xFactor = ExtendFactor;
            double yFactor = ExtendFactor;
            // A non-positive or NaN size, or an empty viewport, leaves that axis at ExtendFactor;
            // an unset Width is NaN and fails the > 0 test.
            if (ViewportWidth > 0 && width > 0)
            {
                // Fits with 10% to spare: a viewport of 900 over a width of 2000 gives 900 / 2000
                // × 0.9 = 0.405.
                xFactor = ViewportWidth / width * 0.9;
            }
            if (ViewportHeight > 0 && height > 0)
            {
                yFactor = ViewportHeight / height * 0.9;
            }

            // The smaller factor wins so both axes fit: 0.405 horizontally against 0.54 vertically
            // gives 0.405. The result is not clamped to the limits used by ZoomIn and ZoomOut.
            if (xFactor < yFactor)
            {
                ZoomFactor = xFactor;
            }
            else
            {
                ZoomFactor = yFactor;
            }
        }

        /// <summary>
        /// Fit the control to the size
        /// </summary>
        /// <returns>The action to be performed</returns>
        private Action<object> ZoomToFit()
        {
            return x =>
            {
                // A visible FrameworkElement parameter supplies the size to fit; anything else,
                // including null or a hidden element, falls back to the content size.
                if (x is FrameworkElement item && item.Visibility == Visibility.Visible)
                {
                    FitToSize(item.Width, item.Height);
                }
                else
                {
                    FitToSize(ContentWidth, ContentHeight);
                }
            };
        }

        /// <summary>
        /// Zooming In
        /// </summary>
        private void ZoomIn()
        {
            // ExtendFactor caps zooming in: with ExtendFactor 3, a zoom of 2.8 would become 3.5
            // and is set to 3 instead.
            if (ZoomFactor * constZoomChange > ExtendFactor)
            {
                ZoomFactor = ExtendFactor;
            }
            else
            {
                ZoomFactor *= constZoomChange;
            }
        }
        /// <summary>
        /// Zooming Out
        /// </summary>
        private void ZoomOut()
        {
            // constMinZoom floors zooming out: 0.0012 would become 0.00096 and is set to 0.001
            // instead.
            if (ZoomFactor / constZoomChange < constMinZoom)
            {
                ZoomFactor = constMinZoom;
            }
            else
            {
                ZoomFactor /= constZoomChange;
            }
        }

        /// <summary>
        /// Perform Zoom 100%
        /// </summary>
        private void Zoom100Procent()
        {
            ZoomFactor = 1;
        }

        /// <summary>
        /// Zooming scroll preview mouse wheel
        /// </summary>
        /// <returns>The action to be performed</returns>
        private Action<object> ZoomingScrollPreviewMouseWheel()
        {
            return x =>
            {
                // The parameter must be a Tuple whose first item is an IInputElement and whose
                // second is MouseWheelEventArgs; any other shape is ignored.
                if (x is Tuple<object, EventArgs> tuple && tuple.Item1 is IInputElement)
                {
                    if (tuple.Item2 is MouseWheelEventArgs mouseWheelArgs)
                    {
                        // A zero delta counts as zooming in.
                        if (mouseWheelArgs.Delta >= 0)
                        {
                            ZoomIn();
                        }
                        else
                        {
                            ZoomOut();
                        }
                        // Marking the event handled stops handlers later on the route that skip
                        // handled events from also acting on the wheel.
                        mouseWheelArgs.Handled = true;
                    }
                }
            };
        }

        /// <summary>
        /// Load event handler
        /// </summary>
        private void LoadEventHandlers()
        {
            LayoutUpdated += ZoomExtendedScrollViewer_LayoutUpdated;
        }

        /// <summary>
        /// Unload event handler
        /// </summary>
        private void UnLoadEventHandlers()
        {
            LayoutUpdated -= ZoomExtendedScrollViewer_LayoutUpdated;
        }

        /// <summary>
        /// Calculate offsetValue
        /// </summary>
        private double CalculateOffset(double offset, double extendedsize, double contentsize, double scrollablesize, double viewportsize)
        {
            // delta is the margin on one side, the same value ContentMargin computes.
            double delta = 0.5 * (extendedsize - contentsize);

            // scale maps positions in the extended area onto the scrollable range.
            double scale = scrollablesize / extendedsize;

            // The center offset is measured from the content's own edge, so delta is added before
            // scaling.
            double normalizedCenterOffSetX = scale * (delta + offset);

            double center = scale * (delta + 0.5 * contentsize);

            // shift is how far the requested center lies from the content's middle, in scrollable
            // units; it is pushed further by the viewport ratio below.
            double shift = normalizedCenterOffSetX - center;

            if (scrollablesize > 0)
            {
                // Trace with extended 600, content 200, scrollable 400 and viewport 200: offset
                // 100 gives normalized 200 and shift 0, so 200; offset 150 gives normalized 233.33
                // and shift 33.33, so 233.33 + 0.5 × 33.33 = 250.
                double pos = normalizedCenterOffSetX + viewportsize / scrollablesize * shift;
                if (pos >= 0)
                {
                    return pos;
                }

            }

            // A negative pos or a zero scrollable size falls back to the unadjusted value; with a
            // scrollable size of 0 the scale is 0, so this returns 0.
            return normalizedCenterOffSetX;
        }

        /// <summary>
        /// Set the lateral scroll offset
        /// </summary>
        private void SetHorizontalScrollOffset()
        {
            // Writes the computed value to the base class offset, then tells bindings that
            // ExtendedCenterOffSetX was read again.
            ScrollViewHorizontalOffset = ExtendedCenterOffSetX;
            OnPropertyChanged("ExtendedCenterOffSetX");
        }

        /// <summary>
        /// Set the vertical scroll offset
        /// </summary>
        private void SetVerticalScrollOffset()
        {
            ScrollViewVerticalOffset = ExtendedCenterOffSetY;
            OnPropertyChanged("ExtendedCenterOffSetY");
        }

        /// <summary>
        /// Layout updated
        /// </summary>
        private void ZoomExtendedScrollViewer_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires on every layout pass; comparing with the cached value limits the
            // work to passes where CurrentScrollableWidth changed, and the offset is then
            // recomputed from the stored CenterOffsetX.
            if (currentScrollableWidth != CurrentScrollableWidth)
            {
                currentScrollableWidth = CurrentScrollableWidth;
                SetHorizontalScrollOffset();
            }
            if (currentScrollableHeight != CurrentScrollableHeight)
            {
                currentScrollableHeight = CurrentScrollableHeight;
                SetVerticalScrollOffset();
            }
        }

        /// <summary>
        /// Perform actions on property changed
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            // Every caller in this class passes the property name explicitly; CallerMemberName
            // supplies the calling member's name only when the argument is left out.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
