using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace WELRORA.UtilsManaged
{
    public static class UtilsLegacy
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        /// <summary>
        /// Removes the window's system menu and with it the close button of its title bar.
        /// </summary>
        public static void HideCloseButton(Window window)
        {
            // Handle is zero until the window's source exists, so call this once the window has a
            // handle.
            var hwnd = new WindowInteropHelper(window).Handle;
            // Read-modify-write keeps every other style bit and clears only the system menu bit.
            NativeMethods.SetWindowLong(hwnd, GWL_STYLE, NativeMethods.GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }
    }

    internal static class NativeMethods
    {
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeleteObject(IntPtr hObject);
    }
}
