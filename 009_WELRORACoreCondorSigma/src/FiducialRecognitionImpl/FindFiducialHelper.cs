/*
 * Converts a fiducial's pixel position into an offset from the image centre in axis units. The
 * camera-based overload fetches the camera's current pixel sizes, lets the camera correct them for
 * flipping, and delegates to the second overload, which does the arithmetic. AutoFovFinderImpl
 * calls the second overload directly, passing pixel sizes from its own estimate.
 */
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.NuGet.CameraService.Common.ServiceUI;

namespace WELRORA.CoreCondorSigma.FiducialRecognitionImpl
{
    public static class FindFiducialHelper
    {
        /// <summary>
        /// Here the flipping correction is applied to the pixel sizes before multiplying, not to
        /// the resulting offsets.
        /// </summary>
        public static void CalculateOffsetInMeters(ICameraServiceUi camera,
                                                   double fiducialLocationXInPixels, double fiducialLocationYInPixels,
                                                   int imageWidth, int imageHeight,
                                                   out double offsetX, out double offsetY)
        {
            camera.GetCurrentPixelSizes(out double fovX, out double fovY);
            camera.CorrectPixelLocationsFiducialsForFlipping(ref fovX, ref fovY);

            CalculateOffsetInMeters(
                fiducialLocationXInPixels, fiducialLocationYInPixels,
                imageWidth, imageHeight,
                fovX, fovY,
                out offsetX, out offsetY);
        }

        /// <summary>
        /// X is positive right of centre, and Y is positive for rows above the centre row. Example:
        /// for a 2000x1000 image, a fiducial at (1100, 400) and pixel size 0.000002, offsetX = 100
        /// * 0.000002 = 0.0002 and offsetY = (500 - 400) * 0.000002 = 0.0002.
        /// </summary>
        public static void CalculateOffsetInMeters(
                                                    double fiducialLocationXInPixels, double fiducialLocationYInPixels,
                                                    int imageWidth, int imageHeight,
                                                    double pixelSizeX, double pixelSizeY,
                                                    out double offsetX, out double offsetY)
        {
            // Dividing by 2.0 keeps the half pixel for odd image sizes instead of using integer
            // division.
            double distanceInPixelsX = fiducialLocationXInPixels - imageWidth / 2.0;
            double distanceInPixelsY = imageHeight / 2.0 - fiducialLocationYInPixels;

            offsetX = distanceInPixelsX * pixelSizeX;
            offsetY = distanceInPixelsY * pixelSizeY;
        }
    }
}
