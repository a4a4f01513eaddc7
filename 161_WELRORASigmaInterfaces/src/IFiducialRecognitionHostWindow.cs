/*
 * Hosts fiducial recognition. It sets a fiducial from a bitmap region, analyzes camera bitmaps and
 * turns fiducial tracking on or off.
 */
using System.Drawing;
using System.Windows;
using WELRORA.NuGet.CameraService.Common.ServiceUI;

namespace WELRORA.SigmaInterfaces
{
    public interface IFiducialRecognitionHostWindow
    {
        bool ShowFiducial { get; }
        void SetFiducial(Bitmap bitmap, Rectangle rectangle);
        /// <summary>
        /// Returns a success flag. Pixel sizes come in, and the out values give the location in
        /// pixels, the angle, the recognition certainty and the fiducial width and height.
        /// </summary>
        bool AnalyzeBitmap(Bitmap bitmap, ICameraServiceUi camera, double pixelSizeX, double pixelSizeY,
            out double fiducialLocationXInPixels,
            out double fiducialLocationYInPixels, out double fiducialAngle, out double recognitionCertainty,
            out int fiducialWidth, out int fiducialHeight);
        void EnableFiducialTracking();
        void DisableFiducialTracking();
    }
}
