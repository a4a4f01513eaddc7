/*
 * Adapts the library's focus measure to IFocusApi and adds a helper that snaps a focus region onto
 * a 4-pixel grid.
 */
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using WELRORA.BridgeInterfaces;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;

namespace WELRORA.Syvelia
{
    public class FocusApiImplWithSyvelia : IFocusApi
    {
        #region IFocusApi Members

        /// <summary>
        /// Returns null when either side is below 4. Otherwise it truncates position and size down
        /// to multiples of 4; for example X=5.7, Y=10, W=13.9, H=8 gives (4, 8, 12, 8).
        /// </summary>
        public static Rectangle? OptimizeFocusRectangle(Rect rect)
        {
            if (rect.Height < 4)
                return null;
            if (rect.Width < 4)
                return null;
            //allow rect height and width to be multiply of 4
            var res = new Rectangle
                {
                    X = 4 * (int)(rect.X / 4),
                    Y = 4 * (int)(rect.Y / 4),
                    Width = 4 * (int) (rect.Width / 4),
                    Height = 4 * (int) (rect.Height / 4)
                };
            return res;
        }

        public double GetFocusValue(Bitmap bitmap)
        {
            try
            {
                return global::Syvelia.CV.SyveliaFocus.getFocusValue(bitmap);
            }
            catch (global::Syvelia.SyveliaException ex)
            {
                // Logs the bitmap size and pixel format before converting the exception, so the
                // failing input can be identified from the trace.
                Trace.WriteLine(
                    string.Format("{0}(Bitmap(w = {1}, h = {2}, pixelFormat = {3}))",
                        Utils45.GetNameOfCallingFunction(),
                        bitmap.Width,
                        bitmap.Height,
                        bitmap.PixelFormat));
                throw ErrorMessage.GetBestPossibleException(ex);
            }
        }

        #endregion IFocusApi Members
    }
}
