using System.Windows;
using System.Windows.Interop;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The screen a WPF window is on, in WPF (device independent) units.
    /// </summary>
    public static class WpfScreen
    {
        /// <summary>
        /// The height of the working area of the screen that holds <paramref name="window"/>.
        /// </summary>
        public static int GetMaxScreenHeight(Window window)
        {
            var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle);
            double scaleY = PresentationSource.FromVisual(window)?.CompositionTarget?.TransformFromDevice.M22 ?? 1.0;
            return (int)(screen.WorkingArea.Height * scaleY);
        }
    }
}
