/*
 * Extends the WPF ScrollBar so the thumb's height comes from PercentageVisible as a share of the
 * bar's measured height, and so a bindable DeferedValue trails Value. Changes to Value outside a
 * mouse press are copied into DeferedValue at once. A left-button press sets a flag that holds
 * DeferedValue back until the button is released. Because DeferedValue and PercentageVisible
 * invalidate rendering, changing either runs OnRender, which resizes the thumb and writes
 * DeferedValue back into Value.
 */
using System.Diagnostics.CodeAnalysis;

namespace WELRORA.Wpf.MVVM
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// ExtendedScrollBar クラスは ScrollBar コントロールをカスタマイズしたクラスで、カスタマイズされた描画、DeferedValue というプロパティを持ちます．
    /// ExtendedScrollBar クラスの Value は UI 描画のためしか使われない事を想定しています。
    /// </summary>
    public class ExtendedScrollBar : ScrollBar
    {
        public static readonly DependencyProperty ScrollBarHeightProperty =
            DependencyProperty.Register("ScrollBarHeight", typeof(double), typeof(ExtendedScrollBar), new PropertyMetadata(0.0));
        public static readonly DependencyProperty ScrollBarWidthProperty =
            DependencyProperty.Register("ScrollBarWidth", typeof(double), typeof(ExtendedScrollBar), new PropertyMetadata(0.0));
        /// <summary>
        /// Setting DeferedValue invalidates rendering, so OnRender runs afterwards and pushes the
        /// value back into Value.
        /// </summary>
        public static readonly DependencyProperty DeferedValueProperty =
            DependencyProperty.Register("DeferedValue", typeof(double), typeof(ExtendedScrollBar), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// A percentage from 0 to 100 that gives the thumb's share of ScrollBarHeight; changing it
        /// also invalidates rendering.
        /// </summary>
        public static readonly DependencyProperty PercentageVisibleProperty =
            DependencyProperty.Register("PercentageVisible", typeof(double), typeof(ExtendedScrollBar), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Thumb の最小の高さを示します。 
        /// </summary>
        private const int _constMinimumThumSize = 15;
        /// <summary>
        /// マウスでスクロールしたかどうかを保持します。DeferedValue への反映に使われます。 
        /// </summary>
        private bool _scrollingwithmouse;

        public double DeferedValue
        {
            get
            {
                return (double)GetValue(DeferedValueProperty);
            }
            set
            {
                SetValue(DeferedValueProperty, value);
            }
        }
        public double ScrollBarHeight
        {
            get
            {
                return (double)GetValue(ScrollBarHeightProperty);
            }
            set
            {
                SetValue(ScrollBarHeightProperty, value);
            }
        }
        public double ScrollBarWidth
        {
            get
            {
                return (double)GetValue(ScrollBarWidthProperty);
            }
            set
            {
                SetValue(ScrollBarWidthProperty, value);
            }
        }
        public double PercentageVisible
        {
            get
            {
                return (double)GetValue(PercentageVisibleProperty);
            }
            set
            {
                SetValue(PercentageVisibleProperty, value);
            }
        }

        public ExtendedScrollBar() : base()
        {
            // Each handler is removed before it is added, so a handler cannot be attached twice to
            // this instance.
            SizeChanged -= ExtendedScrollBar_SizeChanged;
            SizeChanged += ExtendedScrollBar_SizeChanged;
            ValueChanged -= ExtendedScrollBar_ValueChanged;
            ValueChanged += ExtendedScrollBar_ValueChanged;
            PreviewMouseLeftButtonDown -= ExtendedScrollBar_PreviewMouseLeftButtonDown;
            PreviewMouseLeftButtonDown += ExtendedScrollBar_PreviewMouseLeftButtonDown;
            PreviewMouseLeftButtonUp -= ExtendedScrollBar_PreviewMouseLeftButtonUp;
            PreviewMouseLeftButtonUp += ExtendedScrollBar_PreviewMouseLeftButtonUp;
        }

        /// <summary>
        /// Detaches the four handlers attached in the constructor.
        /// </summary>
        ~ExtendedScrollBar()
        {
            SizeChanged -= ExtendedScrollBar_SizeChanged;
            PreviewMouseLeftButtonUp -= ExtendedScrollBar_PreviewMouseLeftButtonUp;
            PreviewMouseLeftButtonDown -= ExtendedScrollBar_PreviewMouseLeftButtonDown;
            ValueChanged -= ExtendedScrollBar_ValueChanged;
        }
        
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // The thumb is resized first, then Value is set from DeferedValue, so a render leaves
            // Value equal to DeferedValue.
            UpdateTrack(PercentageVisible);
            UpdateScrollPosition(DeferedValue);
        }

        private void UpdateTrack(double percentagevisible)
        {
            // A NaN viewport size stops the Track from deriving the thumb length from
            // ViewportSize, so the explicit Height below takes effect.
            Track.ViewportSize = double.NaN;
            double percentageofitem = percentagevisible / 100;
            // Example: ScrollBarHeight 200 and PercentageVisible 50 give 100; 5 percent gives 10,
            // which the next line raises to 15. Before the first SizeChanged, ScrollBarHeight is
            // 0, so the thumb is 15.
            double thumheight = ScrollBarHeight * percentageofitem;
            Track.Thumb.Height = thumheight < 15 ? 15 : thumheight;
        }

        private void UpdateScrollPosition(double val)
        {
            this.Value = val;
        }

        /// <summary>
        /// ScrollBar の大きさが変わった時は UpdateTrack を呼び出す
        /// </summary>
        private void ExtendedScrollBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The measured size is stored so that UpdateTrack and later renders use the current
            // height.
            ScrollBarHeight = this.ActualHeight;
            ScrollBarWidth = this.ActualWidth;
            UpdateTrack(PercentageVisible);
        }

        private void ExtendedScrollBar_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The last Value reached during the press is copied into DeferedValue once, on
            // release, and the flag is cleared.
            if (_scrollingwithmouse)
            {
                DeferedValue = this.Value;
                _scrollingwithmouse = false;
            }
        }

        /// <summary>
        /// マウスで操作中でなければ、Value を DeferedValue に反映する。
        /// </summary>
        private void ExtendedScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // While the left button is held, Value moves with the thumb but DeferedValue, and
            // anything bound to it, keeps its old value.
            if (!_scrollingwithmouse)
            {
                DeferedValue = Value;
            }
        }

        private void ExtendedScrollBar_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Set by any left press inside the bar, including clicks on the track or arrow
            // buttons, not only thumb drags.
            _scrollingwithmouse = true;
        }
    }
}
