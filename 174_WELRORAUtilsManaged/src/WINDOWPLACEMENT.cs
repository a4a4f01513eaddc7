using System;
using System.Runtime.InteropServices;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The Win32 WINDOWPLACEMENT layout (user32 GetWindowPlacement/SetWindowPlacement): show state,
    /// minimised and maximised positions and the normal window rectangle, in screen coordinates.
    /// Stored per camera so each camera window reopens where it was left.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }

    /// <summary>
    /// Win32 POINT, as used inside WINDOWPLACEMENT.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Win32 RECT, as used inside WINDOWPLACEMENT.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}
