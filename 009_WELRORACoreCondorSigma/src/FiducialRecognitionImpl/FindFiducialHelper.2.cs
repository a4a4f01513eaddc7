/*
 * Converts a fiducial's pixel position into its offset from the image center, in the units of the
 * given pixel size. One overload reads pixel sizes from the camera and applies the camera's
 * flipping correction to them before delegating to the other, which does the arithmetic.
 */
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using static WELRORA.CameraService.BackwardsCompatibility.CameraExtensions;

namespace WELRORA.CoreCondorSigma.FiducialRecognitionImpl
{
    public static class FindFiducialHelper
    {
        public static void CalculateOffsetInMeters(ICameraServiceUi camera, double fiducialLocationXInPixels, double fiducialLocationYInPixels, int imageWidth, int imageHeight, out double offsetX, out double offsetY)
        {
            camera.GetPixelSizes(out double pixelSizeX, out double pixelSizeY);
            camera.CorrectPixelLocationsFiducialsForFlipping(ref pixelSizeX, ref pixelSizeY);
            CalculateOffsetInMeters(fiducialLocationXInPixels, fiducialLocationYInPixels, imageWidth, imageHeight, pixelSizeX, pixelSizeY, out offsetX, out offsetY);
        }

        public static void CalculateOffsetInMeters(double fiducialLocationXInPixels, double fiducialLocationYInPixels, int imageWidth, int imageHeight, double pixelSizeX, double pixelSizeY, out double offsetX, out double offsetY)
        {
            // Dividing by 2.0 keeps the half-pixel for odd image sizes instead of truncating.
            var fiducialLocationRelativeCenterImageX = fiducialLocationXInPixels - imageWidth / 2.0;
            // Y is measured upward from the center. Example: 1000x800 image, fiducial at (600,
            // 300), pixel size 0.000002 gives offsets (0.0002, 0.0002).
            var fiducialLocationRelativeCenterImageY = imageHeight / 2.0 - fiducialLocationYInPixels;

            offsetX = fiducialLocationRelativeCenterImageX * pixelSizeX;
            offsetY = fiducialLocationRelativeCenterImageY * pixelSizeY;
        }
    }
}
