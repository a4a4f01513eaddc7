using System;
using System.IO.Pipes;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.ControlWaferTableSimulator
{
    /// <summary>
    /// A simulator of a wafer loader that puts wafers on the simulated wafer table.
    /// </summary>
    public interface IWaferLoaderSimulator
    {
    }

    /// <summary>
    /// Tells the tester simulator which wafer lies on its wafer table, over the pipe it listens to
    /// for the wafer loader simulator ("WAFER08INCHLOADED", "WAFER12INCHLOADED", "WAFERUNLOADED").
    /// </summary>
    public class ControlWaferTableSimulator : IDisposable
    {
        private const string PipeName = "simDspForSimWaferLoader";
        private static readonly Encoding Encoding = new UTF8Encoding();
        private NamedPipeClientStream _pipe;

        /// <summary>
        /// Connects to the running tester simulator; throws when it does not answer in 5 s.
        /// </summary>
        public void Connect()
        {
            _pipe?.Dispose();
            _pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out);
            _pipe.Connect(5000);
        }

        public void Simulate08InchWaferInSystem(bool inSystem)
        {
            Send(inSystem ? "WAFER08INCHLOADED" : "WAFERUNLOADED");
        }

        public void Simulate12InchWaferInSystem(bool inSystem)
        {
            Send(inSystem ? "WAFER12INCHLOADED" : "WAFERUNLOADED");
        }

        /// <summary>
        /// Two switches that put an 8 inch or a 12 inch wafer on the simulated table.
        /// </summary>
        public UIElement GetUserControl(IWaferLoaderSimulator waferLoaderSimulator)
        {
            var panel = new StackPanel();
            var wafer08Inch = new CheckBox { Content = "8 inch wafer on the wafer table" };
            wafer08Inch.Click += (s, e) => Simulate08InchWaferInSystem(wafer08Inch.IsChecked == true);
            var wafer12Inch = new CheckBox { Content = "12 inch wafer on the wafer table" };
            wafer12Inch.Click += (s, e) => Simulate12InchWaferInSystem(wafer12Inch.IsChecked == true);
            panel.Children.Add(wafer08Inch);
            panel.Children.Add(wafer12Inch);
            return panel;
        }

        private void Send(string message)
        {
            if (_pipe == null || !_pipe.IsConnected)
            {
                throw new InvalidOperationException("Not connected to the wafer table of the tester simulator");
            }
            var bytes = Encoding.GetBytes(message);
            _pipe.Write(bytes, 0, bytes.Length);
            _pipe.Flush();
        }

        public void Dispose()
        {
            _pipe?.Dispose();
            _pipe = null;
        }
    }
}
