using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Reads a window placement as <see cref="Utils.SerializeWindowPlacement"/> stores it into the Win32
    /// layout <see cref="WINDOWPLACEMENT"/>.
    /// </summary>
    public static class HelperWINDOWPLACEMENT
    {
        /// <summary>
        /// Stored bytes that are not a placement throw a FormatException.
        /// </summary>
        public static WINDOWPLACEMENT BytesToWindowPlacement(byte[] bytes)
        {
            string[] parts = Encoding.UTF8.GetString(bytes).Split(';');
            if (parts.Length < 3)
            {
                throw new FormatException("Not a window placement: '" + Encoding.UTF8.GetString(bytes) + "'");
            }
            Rect bounds = Rect.Parse(parts[0]);
            var state = (WindowState)Enum.Parse(typeof(WindowState), parts[1]);
            return new WINDOWPLACEMENT
            {
                length = Marshal.SizeOf(typeof(WINDOWPLACEMENT)),
                // SW_SHOWNORMAL, SW_SHOWMINIMIZED, SW_SHOWMAXIMIZED
                showCmd = state == WindowState.Maximized ? 3 : state == WindowState.Minimized ? 2 : 1,
                normalPosition = bounds.IsEmpty ? new RECT() : new RECT((int)Math.Round(bounds.Left), (int)Math.Round(bounds.Top), (int)Math.Round(bounds.Right), (int)Math.Round(bounds.Bottom)),
            };
        }
    }
}
