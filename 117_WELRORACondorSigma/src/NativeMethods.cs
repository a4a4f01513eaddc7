/*
 * Declares user32.dll imports for getting a window's system menu and enabling or graying its
 * items. The constants cover by-command lookup, graying, the Close command, and the show and close
 * window messages.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using WELRORA.CondorSigma.Helper;

namespace WELRORA.CondorSigma
{
    internal static class NativeMethods
    {
        public const UInt32 MF_BYCOMMAND = 0x00000000;
        public const UInt32 MF_GRAYED = 0x00000001;
        public const UInt32 SC_CLOSE = 0xF060;
        public const int WM_SHOWWINDOW = 0x00000018;
        public const int WM_CLOSE = 0x10;

        [DllImport("user32.dll")]
        public static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        public static extern bool EnableMenuItem(IntPtr hMenu, UInt32 uIDEnableItem, UInt32 uEnable);
    }
}
