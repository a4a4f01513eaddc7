/*
 * ScrollViewer that lets the user pan its content by dragging with the left mouse button. A press
 * inside the viewport records the point, captures the mouse and shows a move cursor. Each mouse
 * move then scrolls by the opposite of the pointer's delta and stores the new point. Releasing the
 * button clears the point and the capture.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace WELRORA.Wpf.MVVM
{
    public class DraggableScrollViewer : ScrollViewer
    {
        public DraggableScrollViewer()
        {
            this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(OnPreviewMouseLeftButtonDown);
            this.MouseMove += new MouseEventHandler(OnMouseMove);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
        }

        protected Point? lastDragPoint;

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mousePos = e.GetPosition(this);
            // Setting Handled below also stops the press from reaching child controls inside the
            // viewport.
            if (mousePos.X <= this.ViewportWidth && mousePos.Y <= this.ViewportHeight)
            {// make sure we still can use the scrollbar
                lastDragPoint = mousePos;
                this.Cursor = Cursors.SizeAll;
                this.CaptureMouse();
                e.Handled = true;
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (lastDragPoint.HasValue && this.IsMouseCaptured)
            {
                Point posNow = e.GetPosition(this);

                double dX = posNow.X - lastDragPoint.Value.X;
                double dY = posNow.Y - lastDragPoint.Value.Y;

                lastDragPoint = posNow;

                // Subtracting the delta makes the content follow the pointer: dragging 20 px right
                // lowers HorizontalOffset by 20, revealing content to the left.
                this.ScrollToHorizontalOffset(this.HorizontalOffset - dX);
                this.ScrollToVerticalOffset(this.VerticalOffset - dY);
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // This runs on any left-button release, even without a drag, and restores the Arrow
            // cursor rather than any cursor set before.
            lastDragPoint = null;
            this.ReleaseMouseCapture();
            this.Cursor = Cursors.Arrow;
        }
    }
}
