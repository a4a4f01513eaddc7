using System.Globalization;
using System.Text;
using System.Windows;

namespace WELRORA.UtilsManaged
{
    // Member 117's CameraSpecificStorage calls to store a camera window's placement.
    public static partial class Utils
    {
        /// <summary>
        /// The placement in the byte form of <see cref="SerializeWindowPlacement"/>, so
        /// <see cref="HelperWINDOWPLACEMENT.BytesToWindowPlacement"/> reads it back.
        /// </summary>
        public static byte[] WindowPlacementToBytes(WINDOWPLACEMENT placement)
        {
            RECT r = placement.normalPosition;
            var bounds = r.Right > r.Left && r.Bottom > r.Top ? new Rect(r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top) : Rect.Empty;
            var state = placement.showCmd == 3 ? WindowState.Maximized : placement.showCmd == 2 ? WindowState.Minimized : WindowState.Normal;
            string text = string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", bounds, state, false);
            return Encoding.UTF8.GetBytes(text);
        }
    }
}
