/*
 * Estimates a camera's field of view in stage units by moving the stage and measuring how far a
 * recognized fiducial shifts in the image. DetermineFov runs three rounds: a small fixed move, a
 * move toward the bottom-left image corner, and a move toward the top-right corner, each followed
 * by a new picture and a fresh estimate. Before each move, the Travel methods store the stage
 * position and the fiducial's pixel location in shared fields, and EstimateFov compares against
 * them, so every EstimateFov call must follow a Travel call. Each later move is sized from the
 * previous round's estimate.
 */
using System;
using System.Diagnostics;
using System.Threading;
using WELRORA.BridgeInterfaces;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using Utils = WELRORA.UtilsManaged.Utils;
namespace WELRORA.CoreCondorSigma
{
    public interface IAutoFovFinder
    {
        /// <summary>
        /// Returns the width and height of the whole image expressed in the same units as the stage
        /// positions and MoveXY distances.
        /// </summary>
        void DetermineFov(ITesterSupportForFindingFiducial tester, ICameraApi camera, IFiducialRecognitionApi fiducialRecognitionApi, out double fieldOfViewX, out double fieldOfViewY, CancellationToken cancellationToken);
    }
    public class AutoFovFinderImpl : IAutoFovFinder
    {
        /// <summary>
        /// Multiplies Y distances by -1 before they become stage moves, matching
        /// CalculateOffsetInMeters, which also counts Y upward from the image center while pixel
        /// rows grow downward.
        /// </summary>
        private const double compensationFactorYInversion = -1;

        /// <summary>
        /// Camera resolution filled by GetResolution in DetermineFov before any move or estimate
        /// uses it.
        /// </summary>
        private int width;
        private int height;
        /// <summary>
        /// Reference point of the current round: the fiducial's pixel location and the stage
        /// position recorded just before a move, later read by EstimateFov.
        /// </summary>
        private double previousFiducialXInPixels;
        private double previousFiducialYInPixels;
        private double previousXPos;
        private double previousYPos;

        /// <summary>
        /// Zero until the first EstimateFov call, so offsets from the six-argument GetFiducial are
        /// zero before then.
        /// </summary>
        private double estimatedFieldOfViewX;
        private double estimatedFieldOfViewY;
        private ITesterSupportForFindingFiducial tester;

        public void DetermineFov(ITesterSupportForFindingFiducial tester, ICameraApi camera, IFiducialRecognitionApi fiducialRecognitionApi, out double fieldOfViewX, out double fieldOfViewY, CancellationToken cancellationToken)
        {
            // Pause passed to Utils.Wait after each of the three moves, before the next picture is
            // taken.
            var timeSpan = TimeSpan.FromSeconds(1);
            this.tester = tester;
            
            double fiducialLocationXInPixels;
            double fiducialLocationYInPixels;
            // Starting pixel location of the fiducial; if recognition fails, ApplicationException
            // aborts the whole determination.
            GetFiducial(camera, fiducialRecognitionApi, out fiducialLocationXInPixels, out fiducialLocationYInPixels);
            
            camera.GetResolution(out width, out height);
            log(string.Format("cameraWidth = {0} height = {1}", width, height));

            Utils.ReportProgress("Moving just a little to get an approximate of the pixel size");
            // First round needs no estimate: a fixed 0.1e-3 move on both axes gives a first ratio
            // of stage travel to pixel shift.
            TravelInitialDistance(fiducialLocationXInPixels, fiducialLocationYInPixels);
            Utils.Wait("Travelled initial distance", timeSpan, cancellationToken);

            log("------determine------");

            GetFiducial(camera, fiducialRecognitionApi, out fiducialLocationXInPixels, out fiducialLocationYInPixels);
            // First estimate, used to size the corner moves. Example: X moved 0.0001, fiducial
            // shifted 20 pixels, width 2000 gives 0.0001 / 20 * 2000 = 0.01.
            EstimateFov(fiducialLocationXInPixels, fiducialLocationYInPixels);

            double offsetX, offsetY;
            // This picture also yields the fiducial's offset from the image center, converted with
            // the first estimate.
            GetFiducial(camera, fiducialRecognitionApi, out fiducialLocationXInPixels, out fiducialLocationYInPixels,
                out offsetX, out offsetY);
            Utils.ReportProgress("Travel to bottom left corner");
            // This move spans far more pixels than the first, so a fixed error in the recognized
            // location weighs less in the next ratio.
            TravelToLeftBottomCorner(offsetX, offsetY, fiducialLocationXInPixels, fiducialLocationYInPixels,
                fiducialRecognitionApi.WidthActiveFiducial, fiducialRecognitionApi.HeightActiveFiducial);
            Utils.Wait("At bottom left corner", timeSpan, cancellationToken);

            log("------determine------");
            GetFiducial(camera, fiducialRecognitionApi, out fiducialLocationXInPixels, out fiducialLocationYInPixels);
            EstimateFov(fiducialLocationXInPixels, fiducialLocationYInPixels);

            Utils.ReportProgress("Travel to upper right corner");
            GetFiducial(camera, fiducialRecognitionApi, out fiducialLocationXInPixels, out fiducialLocationYInPixels,
                out offsetX, out offsetY);
            // Top-right move crosses nearly the full image diagonal from the bottom-left position,
            // giving the largest pixel shift of the three rounds.
            TravelToTopRight(offsetX, offsetY, fiducialLocationXInPixels, fiducialLocationYInPixels,
                fiducialRecognitionApi.WidthActiveFiducial, fiducialRecognitionApi.HeightActiveFiducial);
            Utils.Wait("At upper right corner", timeSpan, cancellationToken);

            log("------determine------");
            GetFiducial(camera, fiducialRecognitionApi, out fiducialLocationXInPixels, out fiducialLocationYInPixels);
            EstimateFov(fiducialLocationXInPixels, fiducialLocationYInPixels);

            // Only the last estimate is returned; the earlier ones only size the moves.
            fieldOfViewX = estimatedFieldOfViewX;
            fieldOfViewY = estimatedFieldOfViewY;

            Utils.ReportProgress("Ready determining field of view");
        }

        /// <summary>
        /// Takes one picture and returns the fiducial's pixel location, ignoring sharpness and
        /// angle. The bitmap is disposed when the using block ends.
        /// </summary>
        private static void GetFiducial(ICameraApi camera, IFiducialRecognitionApi fiducialRecognitionApi,
            out double fiducialLocationXInPixels, out double fiducialLocationYInPixels)
        {
            using (var bitmap = camera.TakePicture())
            {
                double sharpness, angle;
                string message;
                if (!fiducialRecognitionApi.GetFiducial(bitmap, out fiducialLocationXInPixels, out fiducialLocationYInPixels,
                    out sharpness, out angle, out message))
                {
                    throw new ApplicationException("Fiducial not recognized '" + message + "'");
                }
            }
        }

        /// <summary>
        /// Like the other overload, but also converts the fiducial's distance from the image center
        /// into stage units using the current estimate, then applies the camera's flip correction
        /// to that offset.
        /// </summary>
        private void GetFiducial(ICameraApi camera, IFiducialRecognitionApi fiducialRecognitionApi,
            out double fiducialLocationXInPixels, out double fiducialLocationYInPixels,
            out double offsetX, out double offsetY)
        {
            using (var bitmap = camera.TakePicture())
            {
                double sharpness, angle;
                string message;
                if (!fiducialRecognitionApi.GetFiducial(bitmap, out fiducialLocationXInPixels, out fiducialLocationYInPixels,
                    out sharpness, out angle, out message))
                {
                    throw new ApplicationException("Fiducial not recognized '" + message + "'");
                }

                // Size of one pixel in stage units, e.g. 0.01 / 2000 = 5e-6, taken from the
                // bitmap's own dimensions rather than the stored width and height.
                var pixelSizeX = estimatedFieldOfViewX / bitmap.Width;
                var pixelSizeY = estimatedFieldOfViewY / bitmap.Height;
                FindFiducialHelper.CalculateOffsetInMeters(fiducialLocationXInPixels, fiducialLocationYInPixels,
                    bitmap.Width, bitmap.Height, pixelSizeX, pixelSizeY, out offsetX, out offsetY);
                camera.CorrectPixelLocationsFiducialsForFlipping(ref offsetX, ref offsetY);
            }
        }

        /// <summary>
        /// Records the reference point before moving, so EstimateFov measures exactly this fixed
        /// move.
        /// </summary>
        private void TravelInitialDistance(double fiducialLocationXInPixels, double fiducialLocationYInPixels)
        {
            previousXPos = ((ILinearMoveApi)tester).LinearAxisGetPosition(LinearAxis.X);
            previousYPos = ((ILinearMoveApi)tester).LinearAxisGetPosition(LinearAxis.Y);
            log(string.Format("{0} = {1:F7}, {2} = {3:F7}", "previousXPos", previousXPos, "previousYPos", previousYPos));

            previousFiducialXInPixels = fiducialLocationXInPixels;
            previousFiducialYInPixels = fiducialLocationYInPixels;
            log(string.Format("{0} = {1:F1}, {2} = {3:F1}", "previousFiducialXInPixels", previousFiducialXInPixels, "previousFiducialYInPixels", previousFiducialYInPixels));

            var travelInitialDistance = 0.1e-3;
            tester.MoveXY(travelInitialDistance, travelInitialDistance);
        }

        private void TravelToLeftBottomCorner(double offsetX, double offsetY,
            double fiducialLocationXInPixels, double fiducialLocationYInPixels,
            double fiducialWidth, double fiducialHeight)
        {
            log(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}({1}: {2:F7}, {3}: {4:F7}, {5}: {6:F1}, {7}: {8:F1}, {9}: {10:F1}, {11}: {12:F1})",
                Utils45.GetNameOfCallingFunction("TravelToLeftBottomCorner"),
                "offsetX", offsetX, "offsetY", offsetY,
                "fiducialLocationXInPixels", fiducialLocationXInPixels, "fiducialLocationYInPixels", fiducialLocationYInPixels,
                "fiducialWidth", fiducialWidth, "fiducialHeight", fiducialHeight
                ));

            // References are stored before the move, so the next EstimateFov measures only this
            // move.
            previousFiducialXInPixels = fiducialLocationXInPixels;
            previousFiducialYInPixels = fiducialLocationYInPixels;
            log(string.Format("{0} = {1:F1}, {2} = {3:F1}", "previousFiducialXInPixels", previousFiducialXInPixels, "previousFiducialYInPixels", previousFiducialYInPixels));

            previousXPos = ((ILinearMoveApi)tester).LinearAxisGetPosition(LinearAxis.X);
            previousYPos = ((ILinearMoveApi)tester).LinearAxisGetPosition(LinearAxis.Y);
            log(string.Format("{0} = {1:F7}, {2} = {3:F7}", "previousXPos", previousXPos, "previousYPos", previousYPos));

            // Targets a fiducial center half a fiducial in from the left and bottom edges so the
            // whole mark stays inside the image. Example: height 1500 and fiducial height 100 give
            // yDestinationPixel = 1450.
            var xDestinationPixel = fiducialWidth / 2;
            var yDestinationPixel = height - fiducialHeight / 2;

            // we only want to see the fiducial to make sure that is still there, we don't want to travel until it is precisely below the crosshair
            double compensationFactor = 0.8;
            // Example: fiducial at x = 1000 with a fiducial width of 100 gives a destination of 50
            // and a travel of (50 - 1000) * 0.8 = -760 pixels.
            var xPixelsToTravel = (xDestinationPixel - fiducialLocationXInPixels) * compensationFactor;
            var yPixelsToTravel = (yDestinationPixel - fiducialLocationYInPixels) * compensationFactor * compensationFactorYInversion;
            log(string.Format("{0} = {1:F1}, {2} = {3:F1}", "xPixelsToTravel", xPixelsToTravel, "yPixelsToTravel", yPixelsToTravel));
            // Pixels become stage distance through the estimated pixel size, and the fiducial's
            // center offset from GetFiducial is added to each axis.
            var xAxisDistance = estimatedFieldOfViewX / width * xPixelsToTravel + offsetX;
            var yAxisDistance = estimatedFieldOfViewY / height * yPixelsToTravel + offsetY;
            log(string.Format("{0} = {1:F7}, {2} = {3:F7}", "xAxisDistance", xAxisDistance, "yAxisDistance", yAxisDistance));
            tester.MoveXY(xAxisDistance, yAxisDistance);
        }

        private void TravelToTopRight(double offsetX, double offsetY,
            double fiducialLocationXInPixels, double fiducialLocationYInPixels,
            double fiducialWidth, double fiducialHeight)
        {
            log(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}({1}: {2:F7}, {3}: {4:F7}, {5}: {6:F1}, {7}: {8:F1}, {9}: {10:F1}, {11}: {12:F1})",
    Utils45.GetNameOfCallingFunction("TravelToTopRight"),
    "offsetX", offsetX, "offsetY", offsetY,
    "fiducialLocationXInPixels", fiducialLocationXInPixels, "fiducialLocationYInPixels", fiducialLocationYInPixels,
    "fiducialWidth", fiducialWidth, "fiducialHeight", fiducialHeight
    ));

            previousFiducialXInPixels = fiducialLocationXInPixels;
            previousFiducialYInPixels = fiducialLocationYInPixels;
            log(string.Format("{0} = {1:F1}, {2} = {3:F1}", "previousFiducialXInPixels", previousFiducialXInPixels, "previousFiducialYInPixels", previousFiducialYInPixels));

            previousXPos = ((ILinearMoveApi)tester).LinearAxisGetPosition(LinearAxis.X);
            previousYPos = ((ILinearMoveApi)tester).LinearAxisGetPosition(LinearAxis.Y);
            log(string.Format("{0} = {1:F7}, {2} = {3:F7}", "previousXPos", previousXPos, "previousYPos", previousYPos));

            // Targets half a fiducial in from the right and top edges. Unlike the bottom-left
            // move, this one uses no 0.8 factor and adds no center offset, and the Y inversion is
            // applied after conversion to stage units.
            var xDestinationPixel = width - fiducialWidth / 2;
            var yDestinationPixel = fiducialHeight / 2;

            var xPixelsToTravel = xDestinationPixel - fiducialLocationXInPixels;
            var yPixelsToTravel = yDestinationPixel - fiducialLocationYInPixels;
            log(string.Format("{0} = {1:F1}, {2} = {3:F1}", "xPixelsToTravel", xPixelsToTravel, "yPixelsToTravel", yPixelsToTravel));
            var xAxisDistance = estimatedFieldOfViewX / width * xPixelsToTravel;
            var yAxisDistance = estimatedFieldOfViewY / height * yPixelsToTravel * compensationFactorYInversion;
            log(string.Format("{0} = {1:F7}, {2} = {3:F7}", "xAxisDistance", xAxisDistance, "yAxisDistance", yAxisDistance));
            tester.MoveXY(xAxisDistance, yAxisDistance);
        }

        /// <summary>
        /// Field of view equals stage travel divided by pixel shift, times the image size in
        /// pixels. Absolute differences make the move's direction irrelevant. If the fiducial did
        /// not shift on an axis, the double division yields infinity or NaN instead of throwing.
        /// </summary>
        private void EstimateFov(double fiducialLocationXInPixels, double fiducialLocationYInPixels)
        {
            Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}({1}: {2:F1}, {3}: {4:F1})",
                            Utils45.GetNameOfCallingFunction("EstimateFov"),
                            "fiducialLocationXInPixels", fiducialLocationXInPixels, "fiducialLocationYInPixels", fiducialLocationYInPixels
                            ));

            var xpos = ((ILinearMoveApi)tester).LinearAxisGetPosition(LinearAxis.X);
            var ypos = ((ILinearMoveApi)tester).LinearAxisGetPosition(LinearAxis.Y);
            log(string.Format("{0} = {1:F7}, {2} = {3:F7}", "xpos", xpos, "ypos", ypos));

            var axisXdiff = System.Math.Abs(xpos - previousXPos);
            var axisYdiff = System.Math.Abs(ypos - previousYPos);
            log(string.Format("{0} = {1:F7}, {2} = {3:F7}", "previousXPos", previousXPos, "previousYPos", previousYPos));
            log(string.Format("{0} = {1:F7}, {2} = {3:F7}", "axisXdiff", axisXdiff, "axisYdiff", axisYdiff));

            // For pixel locations inside the image, which are non-negative, this equals the plain
            // distance between the current and previous locations.
            var pixelXdiff = System.Math.Abs(System.Math.Abs(fiducialLocationXInPixels) - System.Math.Abs(previousFiducialXInPixels));
            var pixelYdiff = System.Math.Abs(System.Math.Abs(fiducialLocationYInPixels) - System.Math.Abs(previousFiducialYInPixels));
            log(string.Format("{0} = {1:F1}, {2} = {3:F1}", "previousFiducialXInPixels", previousFiducialXInPixels, "previousFiducialYInPixels", previousFiducialYInPixels));
            log(string.Format("{0} = {1:F1}, {2} = {3:F1}", "pixelXdiff", pixelXdiff, "pixelYdiff", pixelYdiff));

            // Example: axisYdiff 0.004, pixelYdiff 600 and height 1500 give 0.004 / 600 * 1500 =
            // 0.01.
            estimatedFieldOfViewX = axisXdiff / pixelXdiff * width;
            estimatedFieldOfViewY = axisYdiff / pixelYdiff * height;
            log(string.Format("{0} = {1:F7}, {2} = {3:F7}", "estimatedFieldOfViewX", estimatedFieldOfViewX, "estimatedFieldOfViewY", estimatedFieldOfViewY));
        }

        private static void log(string logmessage)
        {
        }
    }

    /// <summary>
    /// Converts a fiducial's pixel location into its offset from the image center in stage units.
    /// </summary>
    public static class FindFiducialHelper
    {
        /// <summary>
        /// Takes the pixel sizes from the camera and applies the flip correction to the sizes
        /// themselves, so sign changes carry into the offsets, then delegates to the other
        /// overload.
        /// </summary>
        public static void CalculateOffsetInMeters(ICameraApi camera, double fiducialLocationXInPixels,
            double fiducialLocationYInPixels, int imageWidth, int imageHeight,
            out double offsetX, out double offsetY)
        {
            double pixelSizeX;
            double pixelSizeY;
            camera.GetPixelSizes(out pixelSizeX, out pixelSizeY);
            camera.CorrectPixelLocationsFiducialsForFlipping(ref pixelSizeX, ref pixelSizeY);
            CalculateOffsetInMeters(fiducialLocationXInPixels, fiducialLocationYInPixels,
                imageWidth, imageHeight, pixelSizeX, pixelSizeY, out offsetX, out offsetY);
        }

        public static void CalculateOffsetInMeters(double fiducialLocationXInPixels, double fiducialLocationYInPixels,
            int imageWidth, int imageHeight, double pixelSizeX, double pixelSizeY,
            out double offsetX, out double offsetY)
        {
            // Example: 2000 x 1500 image, fiducial at (1200, 600), pixel size 5e-6 gives offsetX =
            // 200 * 5e-6 = 0.001 and offsetY = (750 - 600) * 5e-6 = 0.00075. Positive Y means
            // above the center.
            var xPixelsFromCenter = fiducialLocationXInPixels - imageWidth / 2d;
            var yPixelsFromCenter = imageHeight / 2d - fiducialLocationYInPixels;
            offsetX = xPixelsFromCenter * pixelSizeX;
            offsetY = yPixelsFromCenter * pixelSizeY;
        }
    }
}
