using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WELRORA.Wpf.ControlLibrary
{
    /// <summary>
    /// Shows its content scaled by ContentScale and shifted so that content point
    /// (ContentOffsetX, ContentOffsetY) is at the top left. Offsets are in content units, so
    /// positions taken relative to an element inside the content (Mouse.GetPosition(child)) can be
    /// used directly. The content is clipped to the control.
    /// </summary>
    public class ZoomAndPanControl : ContentControl
    {
        /// <summary>
        /// Zooming out stops here, so the scale never reaches 0 or turns negative.
        /// </summary>
        private const double MinContentScale = 0.1;

        private readonly TranslateTransform translateTransform = new TranslateTransform();
        private readonly ScaleTransform scaleTransform = new ScaleTransform();
        private readonly TransformGroup contentTransform = new TransformGroup();
        private double contentScale = 1.0;
        private double contentOffsetX;
        private double contentOffsetY;

        public ZoomAndPanControl()
        {
            ClipToBounds = true;
            // Shift first, then scale: a content point c is shown at (c - offset) * scale.
            contentTransform.Children.Add(translateTransform);
            contentTransform.Children.Add(scaleTransform);
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (oldContent is UIElement oldElement)
            {
                oldElement.RenderTransform = Transform.Identity;
            }
            if (newContent is UIElement newElement)
            {
                newElement.RenderTransform = contentTransform;
            }
        }

        public double ContentScale
        {
            get { return contentScale; }
            set
            {
                contentScale = Math.Max(MinContentScale, value);
                scaleTransform.ScaleX = contentScale;
                scaleTransform.ScaleY = contentScale;
            }
        }

        public double ContentOffsetX
        {
            get { return contentOffsetX; }
            set
            {
                contentOffsetX = value;
                translateTransform.X = -value;
            }
        }

        public double ContentOffsetY
        {
            get { return contentOffsetY; }
            set
            {
                contentOffsetY = value;
                translateTransform.Y = -value;
            }
        }

        /// <summary>
        /// Sets the scale and moves the offset so that contentZoomFocus (in content units) stays
        /// at the same place on screen.
        /// </summary>
        public void ZoomAboutPoint(double newContentScale, Point contentZoomFocus)
        {
            double screenX = (contentZoomFocus.X - ContentOffsetX) * ContentScale;
            double screenY = (contentZoomFocus.Y - ContentOffsetY) * ContentScale;

            ContentScale = newContentScale;

            ContentOffsetX = contentZoomFocus.X - screenX / ContentScale;
            ContentOffsetY = contentZoomFocus.Y - screenY / ContentScale;
        }
    }
}
