// Stand-in for Halcon's WPF window controls HSmartWindowControlWPF (with HMouseEventArgsWPF) and
// HWindowControlWPF: plain WPF controls that hand out an HWindow; drawing into it needs the engine.
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace HalconDotNet
{
    public delegate void HMouseEventHandlerWPF(object sender, HSmartWindowControlWPF.HMouseEventArgsWPF e);

    public class HSmartWindowControlWPF : UserControl, IDisposable, INotifyPropertyChanged
    {
        /// <summary>Mouse position in image coordinates, and the button pressed (null when none).</summary>
        public class HMouseEventArgsWPF : EventArgs
        {
            public HMouseEventArgsWPF(double row, double column, MouseButton? button) { Row = row; Column = column; Button = button; }
            public double Row { get; }
            public double Column { get; }
            public MouseButton? Button { get; }
        }

        public HWindow HalconWindow { get; private set; } = new HWindow();
        public event HMouseEventHandlerWPF HMouseDown, HMouseUp, HMouseMove;

        /// <summary>Change notification for the properties a derived control adds.</summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public HSmartWindowControlWPF()
        {
            // Forwards the WPF mouse events; with no engine to zoom, window pixels count as image coordinates.
            MouseDown += (s, e) => HMouseDown?.Invoke(this, Args(e, e.ChangedButton));
            MouseUp += (s, e) => HMouseUp?.Invoke(this, Args(e, e.ChangedButton));
            MouseMove += (s, e) => HMouseMove?.Invoke(this, Args(e, null));
        }

        HMouseEventArgsWPF Args(MouseEventArgs e, MouseButton? button)
        {
            var p = e.GetPosition(this);
            return new HMouseEventArgsWPF(p.Y, p.X, button);
        }

        /// <summary>Fits the window part to the image; needs the engine.</summary>
        public void SetFullImagePart(HImage reference = null) => throw HOperatorException.Engine("SetFullImagePart");

        public void Dispose() { HalconWindow?.Dispose(); HalconWindow = null; }
    }

    public class HWindowControlWPF : UserControl
    {
        public HWindow HalconWindow { get; } = new HWindow();

        /// <summary>Raised once the control is loaded and its window can be used.</summary>
        public event EventHandler HInitWindow;

        public HWindowControlWPF() { Loaded += (s, e) => HInitWindow?.Invoke(this, EventArgs.Empty); }
    }
}
