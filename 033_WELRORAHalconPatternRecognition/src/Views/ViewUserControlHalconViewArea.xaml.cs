// The Halcon 12 view area (missing from 033; 041 holds the Halcon 13 one): a Halcon window whose
// mouse actions go to this part's HalconViewAreaDrawService.
using System.Windows.Controls;
using System.Windows.Input;
using HalconDotNet;
using WELRORA.Halcon.PatternRecognition.Services;

namespace WELRORA.Halcon.PatternRecognition.Views
{
    public partial class ViewUserControlHalconViewArea : UserControl
    {
        private HalconViewAreaDrawService _service;
        private System.Windows.Point _pressed;

        public ViewUserControlHalconViewArea()
        {
            InitializeComponent();
        }

        public HWindow GetHalconWindow()
        {
            return windowHalconControl.HalconWindow;
        }

        public void SetHalconViewAreaDrawService(HalconViewAreaDrawService service)
        {
            _service = service;
        }

        /// <summary>
        /// Fits the Halcon window inside the grid with height = width * aspectratio; true when a size changed.
        /// </summary>
        public bool CalculateAndSetHalconWindowSize(double aspectratio)
        {
            var height = gridPlaceHolder.ActualHeight;
            var width = gridPlaceHolder.ActualWidth;
            var calcheight = width * aspectratio;
            if (calcheight > height)
            {
                calcheight = height;
                width = calcheight / aspectratio;
            }
            var changed = windowHalconControl.Width != width || windowHalconControl.Height != calcheight;
            windowHalconControl.Width = width;
            windowHalconControl.Height = calcheight;
            return changed;
        }

        /// <summary>Window position in view pixels: row, column.</summary>
        private System.Windows.Point SetMousePosition(MouseEventArgs e)
        {
            var p = e.GetPosition(windowHalconControl);
            _service.SetMouseRowAndColumn(p.Y, p.X);
            return p;
        }

        private void WindowHalconControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_service == null) { return; }
            _pressed = SetMousePosition(e);
            _service.SetMouseStartRecordingPosition();
            _service.TriggerMouseDown();
        }

        private void WindowHalconControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (_service == null) { return; }
            SetMousePosition(e);
            if (e.LeftButton == MouseButtonState.Pressed) { _service.ShowRectangleFromStartToCurrentMousePosition(); }
        }

        /// <summary>The drag from the press to here (view pixels) becomes the selected region and area.</summary>
        private void WindowHalconControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_service == null) { return; }
            var p = SetMousePosition(e);
            _service.SetMouseRegionAndArea(System.Math.Min(_pressed.Y, p.Y), System.Math.Min(_pressed.X, p.X), System.Math.Max(_pressed.Y, p.Y), System.Math.Max(_pressed.X, p.X));
            _service.TriggerMouseUp();
            _service.ClearMouseStartRecordingPosition();
        }
    }
}
