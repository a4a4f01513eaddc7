using System.Windows.Controls;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// Scroll viewer whose scroll offsets can be set as properties, and which exposes its current
    /// scrollable extent.
    /// </summary>
    public class ExtendedScrollViewer : ScrollViewer
    {
        /// <summary>
        /// Setting scrolls the content to this horizontal offset.
        /// </summary>
        public double ScrollViewHorizontalOffset
        {
            get { return HorizontalOffset; }
            set { ScrollToHorizontalOffset(value); }
        }

        /// <summary>
        /// Setting scrolls the content to this vertical offset.
        /// </summary>
        public double ScrollViewVerticalOffset
        {
            get { return VerticalOffset; }
            set { ScrollToVerticalOffset(value); }
        }

        public double CurrentScrollableWidth
        {
            get { return ScrollableWidth; }
        }

        public double CurrentScrollableHeight
        {
            get { return ScrollableHeight; }
        }
    }
}
