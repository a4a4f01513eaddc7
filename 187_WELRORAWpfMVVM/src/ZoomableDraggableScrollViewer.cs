/*
 * Places content inside a scroll area five times its size, scales that area by a zoom factor, and
 * keeps a chosen content point centered in the viewport. ContentWidth, ContentHeight and
 * ZoomFactor feed the derived properties (extended size, zoomed size, margin, centered scroll
 * offsets) and announce them through PropertyChanged. Setting CenterOffsetX or CenterOffsetY, or a
 * change in scrollable size seen on LayoutUpdated, recomputes the centered offset and scrolls to
 * it unless a drag from the base class is in progress. The zoom commands change ZoomFactor in
 * steps, reset it to 1, or fit an element into the viewport.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// A ScrollViewer that responds to mouse drag events by scrolling its content.
    /// It also allows zooming and centering based on content and viewport size.
    /// </summary>
    public class ZoomableDraggableScrollViewer : DraggableScrollViewer, INotifyPropertyChanged
    {
        /// <summary>
        /// ZoomIn multiplies by this and ZoomOut divides by it, bounded by MinZoom and MaxZoom:
        /// from 1.0, seven steps in give about 4.77, and the eighth is capped at 5.0.
        /// </summary>
        private const double ZoomStepFactor = 1.25;
        private const double MinZoom = 0.001;
        private const double MaxZoom = 5.0;

        /// <summary>
        /// Last ScrollableWidth and ScrollableHeight seen in LayoutUpdated; both start at 0, so the
        /// first layout with a nonzero scrollable size triggers centering.
        /// </summary>
        private double _currentScrollableWidth;
        private double _currentScrollableHeight;

        public static readonly DependencyProperty ContentWidthProperty =
            DependencyProperty.Register(nameof(ContentWidth), typeof(double),
                typeof(ZoomableDraggableScrollViewer), new PropertyMetadata(0.0));

        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.Register(nameof(ContentHeight), typeof(double),
                typeof(ZoomableDraggableScrollViewer), new PropertyMetadata(0.0));

        public static readonly DependencyProperty ZoomFactorProperty =
            DependencyProperty.Register(nameof(ZoomFactor), typeof(double),
                typeof(ZoomableDraggableScrollViewer), new PropertyMetadata(1.0));

        public double ContentWidth
        {
            get => (double)GetValue(ContentWidthProperty);
            // WPF bindings and styles call SetValue directly rather than this setter, so the
            // derived-property notifications below fire only when code assigns the property.
            set
            {
                SetValue(ContentWidthProperty, value);
                OnPropertyChanged(nameof(ExtendedContentWidth));
                OnPropertyChanged(nameof(ContentMargin));
                OnPropertyChanged(nameof(ExtendedCenterOffSetX));
                OnPropertyChanged(nameof(ZoomedWidth));
            }
        }

        public double ContentHeight
        {
            get => (double)GetValue(ContentHeightProperty);
            set
            {
                SetValue(ContentHeightProperty, value);
                OnPropertyChanged(nameof(ExtendedContentHeight));
                OnPropertyChanged(nameof(ContentMargin));
                OnPropertyChanged(nameof(ExtendedCenterOffSetY));
                OnPropertyChanged(nameof(ZoomedHeight));
            }
        }

        public double ZoomFactor
        {
            get => (double)GetValue(ZoomFactorProperty);
            // Only the zoomed sizes are announced here; the centered offsets are refreshed when a
            // later layout changes ScrollableWidth or ScrollableHeight.
            set
            {
                SetValue(ZoomFactorProperty, value);
                OnPropertyChanged(nameof(ZoomedHeight));
                OnPropertyChanged(nameof(ZoomedWidth));
            }
        }

        public static readonly DependencyProperty CenterOffsetXProperty =
            DependencyProperty.Register(nameof(CenterOffsetX), typeof(double),
                typeof(ZoomableDraggableScrollViewer), new PropertyMetadata(0.0));

        public static readonly DependencyProperty CenterOffsetYProperty =
            DependencyProperty.Register(nameof(CenterOffsetY), typeof(double),
                typeof(ZoomableDraggableScrollViewer), new PropertyMetadata(0.0));

        public double CenterOffsetX
        {
            get => (double)GetValue(CenterOffsetXProperty);
            set
            {
                // The value is stored before the scroll inside the same queued action, because
                // SetHorizontalScrollOffset reads CenterOffsetX through ExtendedCenterOffSetX.
                TaskServices.PerformQueueInvokeDispatcherAction(() =>
                {
                    SetValue(CenterOffsetXProperty, value);
                    SetHorizontalScrollOffset();
                }, nameof(CenterOffsetX), false);
            }
        }

        public double CenterOffsetY
        {
            get => (double)GetValue(CenterOffsetYProperty);
            set
            {
                TaskServices.PerformQueueInvokeDispatcherAction(() =>
                {
                    SetValue(CenterOffsetYProperty, value);
                    SetVerticalScrollOffset();
                }, nameof(CenterOffsetY), false);
            }
        }

        /// <summary>
        /// Five content widths in each axis, with the content placed in the middle by
        /// ContentMargin.
        /// </summary>
        public double ExtendedContentWidth => 5.0 * ContentWidth;

        public double ExtendedContentHeight => 5.0 * ContentHeight;

        public double ZoomedWidth => ZoomFactor * ExtendedContentWidth;

        public double ZoomedHeight => ZoomFactor * ExtendedContentHeight;

        public Thickness ContentMargin
        {
            get
            {
                // Two content sizes of padding on each side: for ContentWidth 100, the extended
                // width is 500 and the margin is 200 left and right.
                double halfExcessWidth = 0.5 * (ExtendedContentWidth - ContentWidth);
                double halfExcessHeight = 0.5 * (ExtendedContentHeight - ContentHeight);
                return new Thickness(halfExcessWidth, halfExcessHeight, halfExcessWidth, halfExcessHeight);
            }
        }

        /// <summary>
        /// Scroll offset that puts CenterOffsetX at the middle of the viewport; it reads the
        /// current ScrollableWidth and ViewportWidth, so its value shifts with layout.
        /// </summary>
        public double ExtendedCenterOffSetX => CalculateOffset(
            CenterOffsetX, ExtendedContentWidth, ContentWidth, ScrollableWidth, ViewportWidth);

        public double ExtendedCenterOffSetY => CalculateOffset(
            CenterOffsetY, ExtendedContentHeight, ContentHeight, ScrollableHeight, ViewportHeight);

        public ICommand ZoomToFitCommand { get; private set; }
        public ICommand Zoom100ProcentCommand { get; private set; }
        public ICommand ZoomingScrollPreviewMouseWheelCommand { get; private set; }
        public ICommand ZoomInCommand { get; private set; }
        public ICommand ZoomOutCommand { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public ZoomableDraggableScrollViewer()
        {
            InitCommands();
            LayoutUpdated += ZoomExtendedScrollViewer_LayoutUpdated;

            Loaded += (s, e) =>
            {
                // Each registered dependency property is passed to
                // DependencyPropertiesUtility.DependencyPropertyUpdater once the control has
                // loaded: sizes first, then zoom, then the center offsets.
                DependencyPropertiesUtility.DependencyPropertyUpdater(this, ContentWidthProperty);
                DependencyPropertiesUtility.DependencyPropertyUpdater(this, ContentHeightProperty);
                DependencyPropertiesUtility.DependencyPropertyUpdater(this, ZoomFactorProperty);
                DependencyPropertiesUtility.DependencyPropertyUpdater(this, CenterOffsetXProperty);
                DependencyPropertiesUtility.DependencyPropertyUpdater(this, CenterOffsetYProperty);
            };
        }

        private void InitCommands()
        {
            string className = nameof(ZoomableDraggableScrollViewer);

            // ZoomToFit and the wheel handler take a command parameter; the other three commands
            // take none.
            ZoomToFitCommand = new DelegateCommand(ZoomToFit, $"{className}.ZoomToFit", true);
            ZoomingScrollPreviewMouseWheelCommand = new DelegateCommand(
                ZoomingScrollPreviewMouseWheel, $"callername.{nameof(ZoomingScrollPreviewMouseWheel)}", false);
            Zoom100ProcentCommand = new RelayCommand(Zoom100Procent, $"{className}.Zoom100Procent", true);
            ZoomInCommand = new RelayCommand(ZoomIn, $"{className}.ZoomIn", true);
            ZoomOutCommand = new RelayCommand(ZoomOut, $"{className}.ZoomOut", true);
        }

        /// <summary>
        /// Picks the largest zoom at which the element fits the viewport on both axes, then takes
        /// 90%: a 800×600 viewport and a 400×400 element give 2 and 1.5, so ZoomFactor becomes
        /// 1.35. A zero viewport or element dimension leaves that axis at MaxZoom, and the result
        /// is not clamped to MinZoom or MaxZoom.
        /// </summary>
        private void FitToSize(double width, double height)
        {
            double horizontalFactor = MaxZoom;
            double verticalFactor = MaxZoom;

            if (ViewportWidth > 0 && width > 0)
            {
                horizontalFactor = ViewportWidth / width;
            }
            if (ViewportHeight > 0 && height > 0)
            {
                verticalFactor = ViewportHeight / height;
            }

            // Use 90% of available space for some margin
            ZoomFactor = Math.Min(horizontalFactor, verticalFactor) * 0.9;
        }

        private void ZoomToFit(object x)
        {
            if (x is FrameworkElement element && element.Visibility == Visibility.Visible)
            {
                // Width and Height are the declared sizes; when unset they are NaN, NaN > 0 is
                // false, and FitToSize treats that axis as unconstrained.
                FitToSize(element.Width, element.Height);
            }
        }

        private void ZoomIn()
        {
            ZoomFactor = Math.Min(MaxZoom, ZoomFactor * ZoomStepFactor);
        }

        private void ZoomOut()
        {
            // The 0.001 floor keeps repeated zoom-outs from reaching zero.
            ZoomFactor = Math.Max(MinZoom, ZoomFactor / ZoomStepFactor);
        }

        private void Zoom100Procent()
        {
            ZoomFactor = 1.0;
        }

        /// <summary>
        /// Expects a two-item tuple of an input element and the wheel event args; anything else is
        /// ignored. A zero or positive Delta zooms in and a negative one zooms out, one step per
        /// event whatever the size of Delta.
        /// </summary>
        private void ZoomingScrollPreviewMouseWheel(object x)
        {
            if (x is not ITuple tuple || tuple.Length != 2 || tuple[0] is not IInputElement ||
                tuple[1] is not MouseWheelEventArgs eventArgs)
            {
                return;
            }

            if (eventArgs.Delta >= 0)
            {
                ZoomIn();
            }
            else
            {
                ZoomOut();
            }

            // Marking the event handled keeps handlers that skip handled events, such as the
            // viewer's own wheel scrolling, from also acting on it.
            eventArgs.Handled = true;
        }

        /// <summary>
        /// Maps a content-space center to a scroll offset: halfExcess shifts it into the extended
        /// area, factor scales it to the scrollable range, and the result is pulled back by the
        /// viewport's share of its distance from the content center. Example: offset 0, extended
        /// 500, content 100, scrollable 400, viewport 100 give halfExcess 200, factor 0.8,
        /// contentCenterOffset 160, viewportCenterOffset 200, delta -40, result 160 + 0.25 × -40 =
        /// 150.
        /// </summary>
        private double CalculateOffset(double offset, double extendedsize, double contentsize,
            double scrollablesize, double viewportsize)
        {
            // Calculate offset for center of content in scroll viewer
            double halfExcess = 0.5 * (extendedsize - contentsize);
            double factor = scrollablesize / extendedsize;
            double contentCenterOffset = factor * (halfExcess + offset);

            // Calculate offset to center the viewport on the content
            double viewportCenterOffset = factor * (halfExcess + (0.5 * contentsize));

            // Calculate final offset needed to center content
            double deltaOffset = contentCenterOffset - viewportCenterOffset;

            // Convert to a useful offset value to center on content center
            if (scrollablesize > 0)
            {
                double result = contentCenterOffset + viewportsize / scrollablesize * deltaOffset;
                // A negative result, or a scrollable size of 0 (where factor and so
                // contentCenterOffset are 0), falls back to contentCenterOffset.
                if (result >= 0)
                {
                    return result;
                }
            }

            // content too small for initial centering
            return contentCenterOffset;
        }

        private void SetHorizontalScrollOffset()
        {
            // lastDragPoint is set while the base class is dragging; the scroll is skipped then so
            // centering does not override the drag, but the new offset is still announced.
            if (lastDragPoint is null)
            {
                ScrollToHorizontalOffset(ExtendedCenterOffSetX);
            }
            OnPropertyChanged(nameof(ExtendedCenterOffSetX));
        }

        private void SetVerticalScrollOffset()
        {
            if (lastDragPoint is null)
            {
                ScrollToVerticalOffset(ExtendedCenterOffSetY);
            }
            OnPropertyChanged(nameof(ExtendedCenterOffSetY));
        }

        /// <summary>
        /// LayoutUpdated fires after every layout pass; comparing against the stored sizes
        /// re-centers only when the scrollable range actually changes, for example after the
        /// viewport is resized.
        /// </summary>
        private void ZoomExtendedScrollViewer_LayoutUpdated(object sender, EventArgs e)
        {
            if (_currentScrollableWidth != ScrollableWidth)
            {
                _currentScrollableWidth = ScrollableWidth;
                SetHorizontalScrollOffset();
            }
            if (_currentScrollableHeight != ScrollableHeight)
            {
                _currentScrollableHeight = ScrollableHeight;
                SetVerticalScrollOffset();
            }
        }

        /// <summary>
        /// Every caller in this class passes a name explicitly; the CallerMemberName default
        /// applies only to calls made without one.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
