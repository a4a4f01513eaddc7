/*
 * Finds the camera's field of view in stage-axis units by moving the X/Y axes and measuring how
 * far a recognized fiducial shifts in the image. DetermineFovAsync runs a fixed sequence: a small
 * blind move, a first estimate, a move that puts the fiducial near the lower-left of the image, a
 * second estimate, a move toward the upper-right, and a final estimate. Each travel method stores
 * the current axis positions and fiducial pixel location in the _previous fields. The EstimateFov
 * call that follows measures against that stored snapshot, so a travel must always come before an
 * estimate. The tester is kept in a field and must also implement ILinearMoveApi, because axis
 * positions are read through that cast.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.BridgeInterfaces;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.GenICam;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma.FiducialRecognitionImpl
{
    /// <summary>
    /// All measurement state lives in instance fields, so overlapping DetermineFovAsync calls on
    /// one instance would overwrite each other's values.
    /// </summary>
    public class AutoFovFinderImpl : IAutoFovFinder
    {
        /// <summary>
        /// Negates the Y travel in the corner moves, matching CalculateOffsetInMeters, where a row
        /// smaller than the centre row gives a positive Y offset.
        /// </summary>
        private const double CompensationFactorYInversion = -1.0;
        /// <summary>
        /// Image size in pixels, read from the camera's GenICam Width and Height parameters;
        /// EstimateFov and both travel methods scale by these values.
        /// </summary>
        private long _width;
        private long _height;
        /// <summary>
        /// Fiducial pixel location and axis positions recorded just before the latest move;
        /// EstimateFov compares against this snapshot.
        /// </summary>
        private double _previousFiducialXInPixels;
        private double _previousFiducialYInPixels;
        private double _previousXPos;
        private double _previousYPos;
        /// <summary>
        /// Current field-of-view estimate across the whole image in axis units; divided by the
        /// image size it gives one pixel's size. It stays zero until the first EstimateFov.
        /// </summary>
        private double _estimatedFieldOfViewX;
        private double _estimatedFieldOfViewY;
        private ITesterSupportForFindingFiducial _tester;

        /// <summary>
        /// Determine FOV. 
        /// Below is an outline of how the FOV is determined
        /// 
        /// 1. First travel small amount in X and Y axis and get fiducial location. Call it initial position (no offsets as the offsets are not known yet).
        /// 2. Get picture and find fiducial. Calculate a first FOV estimate. This is the estimate to use for the offset calculation.
        /// 3. Get offset in meters to get to fiducial with estimated FOV.
        ///    Travel lower left corner, adding the offset. A literal step of wafer pixel size / 2 and CameraHeight/2 pixels is taken in the lower left direction.
        ///    This is done conservatively by using a compensation factor of 0.80.
        /// 4. Get picture and find fiducial. Calculate FOV estimate (using new picture and new axis positions). Travel from lower left corner
        ///    to top right corner, by traveling to point which is CameraWidth - wafer pixel size/2 in X and CameraHeight - wafer pixel height / 2 in Y.
        /// 5. Get picture and find fiducial. Calculate the final FOV estimate.
        /// </summary>
        public async Task<Tuple<double, double>> DetermineFovAsync(
            ITesterSupportForFindingFiducial tester,
            ICameraServiceUi camera, 
            IFiducialRecognitionApi fiducialRecognitionApi,
            CancellationToken cancellationToken)
        {
            // Pause after each move before the next picture is taken; the cancellation token is
            // only passed to these waits.
            var defaultWaitTime = TimeSpan.FromSeconds(1);
            // Stored so the private helpers can move and read axes without taking it as a
            // parameter.
            _tester = tester;
            // The first picture gives the starting fiducial location; no field of view is known
            // yet, so no offset can be computed. It throws if no fiducial is recognized.
            GetFiducialResult fiducialResultNoOffsets = await GetFiducialNoOffsetsAsync(camera, fiducialRecognitionApi).ConfigureAwait(false);

            // Read before any estimate or travel, because EstimateFov and the travel methods scale
            // by these values.
            camera.GetParameterValue(GenICamParameterId.Width, out _width);
            camera.GetParameterValue(GenICamParameterId.Height, out _height);

            log($"cameraWidth = {_width} height = {_height}");

            Utils.ReportProgress("Moving just a little to get an approximate of the pixel size");
            // Records the start snapshot and makes a fixed 0.0001 step on both axes, independent
            // of any estimate.
            TravelInitialDistance(fiducialResultNoOffsets.FiducialLocationXInPixels, fiducialResultNoOffsets.FiducialLocationYInPixels);

            Utils.Wait("Traveled initial distance", defaultWaitTime, cancellationToken);

            log("------determine------");

            // The fiducial's shift against the snapshot, taken over the known axis step, yields
            // the first rough field of view.
            fiducialResultNoOffsets = await GetFiducialNoOffsetsAsync(camera, fiducialRecognitionApi).ConfigureAwait(false); // After the initial travel, determine fiducial location
            EstimateFov(fiducialResultNoOffsets.FiducialLocationXInPixels, fiducialResultNoOffsets.FiducialLocationYInPixels); // Determine a first version of the FOV
            // A second picture at the same position, now converted to an offset in axis units with
            // the rough estimate; its pixel location also becomes the snapshot for the next
            // estimate.
            GetFiducialResult fiducialResultWithOffsets = await GetFiducialAsync(camera, fiducialRecognitionApi).ConfigureAwait(false); // Using this FOV, add the offset

            Utils.ReportProgress("Travel to bottom left corner");
            TravelToLeftBottomCorner(
                fiducialResultWithOffsets.OffsetX,
                fiducialResultWithOffsets.OffsetY,
                fiducialResultWithOffsets.FiducialLocationXInPixels,
                fiducialResultWithOffsets.FiducialLocationYInPixels,
                fiducialRecognitionApi.WidthActiveFiducial,
                fiducialRecognitionApi.HeightActiveFiducial);

            Utils.Wait("At bottom left corner", defaultWaitTime, cancellationToken);
            log("------determine------");
            // Re-estimates from the move to the lower-left, measured against the snapshot that
            // TravelToLeftBottomCorner stored.
            fiducialResultNoOffsets = await GetFiducialNoOffsetsAsync(camera, fiducialRecognitionApi).ConfigureAwait(false); // Now we get offsets at bottom left, calculate FOV
            EstimateFov(fiducialResultNoOffsets.FiducialLocationXInPixels, fiducialResultNoOffsets.FiducialLocationYInPixels);
            
            Utils.ReportProgress("Travel to upper right corner");
            // A fresh picture at the lower-left, evaluated with the updated estimate; its pixel
            // location becomes the snapshot for the final estimate.
            fiducialResultWithOffsets = await GetFiducialAsync(camera, fiducialRecognitionApi).ConfigureAwait(false);
            TravelToTopRight(
                fiducialResultWithOffsets.OffsetX,
                fiducialResultWithOffsets.OffsetY,
                fiducialResultWithOffsets.FiducialLocationXInPixels,
                fiducialResultWithOffsets.FiducialLocationYInPixels,
                fiducialRecognitionApi.WidthActiveFiducial,
                fiducialRecognitionApi.HeightActiveFiducial);

            Utils.Wait("At upper right corner", defaultWaitTime, cancellationToken);
            log("------determine------");
            fiducialResultNoOffsets = await GetFiducialNoOffsetsAsync(camera, fiducialRecognitionApi).ConfigureAwait(false);
            // The final estimate covers the span from where the fiducial landed near the
            // lower-left to near the upper-right.
            EstimateFov(fiducialResultNoOffsets.FiducialLocationXInPixels, fiducialResultNoOffsets.FiducialLocationYInPixels);

            Utils.ReportProgress("Ready determining field of view");

            // Returns the last estimate as (X, Y) in axis units.
            return new Tuple<double, double>(_estimatedFieldOfViewX, _estimatedFieldOfViewY);
        }

        /// <summary>
        /// Takes a picture and locates the fiducial without needing any estimate, so it can run
        /// before the first one; the image is disposed when the method returns. Throws
        /// ApplicationException with the recognizer's error text when no fiducial is found.
        /// </summary>
        private static async Task<GetFiducialResult> GetFiducialNoOffsetsAsync(
            ICameraServiceUi camera,
            IFiducialRecognitionApi fiducialRecognitionApi)
        {
            using (var originalImage = await camera.TakePictureAsync().ConfigureAwait(false))
            {
                if (!fiducialRecognitionApi.GetFiducial(
                    originalImage,
                    out double fiducialLocaltionXInPixels,
                    out double fiducialLocaltionYInPixels,
                    out _,
                    out _,
                    out string error))
                {
                    throw new ApplicationException($"Fiducial not recognized '{error}'");
                }

                return new GetFiducialResult
                {
                    FiducialLocationXInPixels = fiducialLocaltionXInPixels,
                    FiducialLocationYInPixels = fiducialLocaltionYInPixels,
                };
            }
        }

        /// <summary>
        /// Like GetFiducialNoOffsetsAsync, but also converts the fiducial's distance from the image
        /// centre into axis units using the current estimate, then lets the camera adjust the
        /// offsets for image flipping.
        /// </summary>
        private async Task<GetFiducialResult> GetFiducialAsync(
            ICameraServiceUi camera,
            IFiducialRecognitionApi fiducialRecognitionApi)
        {
            using (var originalImage = await camera.TakePictureAsync().ConfigureAwait(false))
            {
                if (!fiducialRecognitionApi.GetFiducial(
                    originalImage,
                    out double validFiducialLocationXInPixels,
                    out double validFiducialLocationYInPixels,
                    out _,
                    out _,
                    out string error))
                {
                    throw new ApplicationException($"Fiducial not recognized '{error}'");
                }

                // Per-pixel size from the estimate: for example, a field of view of 0.004 over a
                // 2000-pixel-wide picture gives 0.000002 per pixel.
                double fovX = _estimatedFieldOfViewX / originalImage.Width;
                double fovY = _estimatedFieldOfViewY / originalImage.Height;

                FindFiducialHelper.CalculateOffsetInMeters(
                    validFiducialLocationXInPixels, validFiducialLocationYInPixels,
                    originalImage.Width, originalImage.Height, fovX, fovY, out double offsetX, out double offsetY);

                // The flipping correction works in place on the offsets, after the pixel-to-axis
                // conversion.
                camera.CorrectPixelLocationsFiducialsForFlipping(ref offsetX, ref offsetY);

                return new GetFiducialResult
                {
                    FiducialLocationXInPixels = validFiducialLocationXInPixels,
                    FiducialLocationYInPixels = validFiducialLocationYInPixels,
                    OffsetX = offsetX,
                    OffsetY = offsetY
                };
            }
        }

        /// <summary>
        /// Start of the measurement: with no estimate available, it snapshots the axes and the
        /// fiducial, then makes a fixed blind step.
        /// </summary>
        private void TravelInitialDistance(double fiducialLocationXInPixels, double fiducialLocationYInPixels)
        {
            _previousXPos = ((ILinearMoveApi)_tester).LinearAxisGetPosition(LinearAxis.X);
            _previousYPos = ((ILinearMoveApi)_tester).LinearAxisGetPosition(LinearAxis.Y);
            log($"{nameof(_previousXPos)} = {_previousXPos:F7}, {nameof(_previousYPos)} = {_previousYPos:F7}");
            _previousFiducialXInPixels = fiducialLocationXInPixels;
            _previousFiducialYInPixels = fiducialLocationYInPixels;
            log($"{nameof(_previousFiducialXInPixels)} = {_previousFiducialXInPixels:F1}, {nameof(_previousFiducialYInPixels)} = {_previousFiducialYInPixels:F1}");

            // 0.0001 in axis units on both axes; if the fiducial does not shift by any pixels, the
            // first EstimateFov divides by a zero pixel difference.
            const double travelOffset = 0.0001; // Do a small movement based on no estimation of the pixel size to get an estimation of the size
            _tester.MoveXY(travelOffset, travelOffset);
        }

        /// <summary>
        /// Aims to put the fiducial where it just fits in the lower-left corner of the image: its
        /// centre half a fiducial width from the left edge and half its height above the bottom
        /// row.
        /// </summary>
        private void TravelToLeftBottomCorner(double offsetX, double offsetY,
            double fiducialLocationXInPixels, double fiducialLocationYInPixels,
            double fiducialWidth, double fiducialHeight)
        {
            log($"{Utils45.GetNameOfCallingFunction("TravelToLeftBottomCorner")}" +
                $"({nameof(offsetX)}: {offsetX:F7}, {nameof(offsetY)}: {offsetY:F7}, " +
                $"{nameof(fiducialLocationXInPixels)}: {fiducialLocationXInPixels:F1}, {nameof(fiducialLocationYInPixels)}: {fiducialLocationYInPixels:F1}, " +
                $"{nameof(fiducialWidth)}: {fiducialWidth:F1}, {nameof(fiducialHeight)}: {fiducialHeight:F1})");

            // The snapshot is taken before the move so that the next EstimateFov measures this
            // move.
            _previousFiducialXInPixels = fiducialLocationXInPixels;
            _previousFiducialYInPixels = fiducialLocationYInPixels;
            log($"{nameof(_previousFiducialXInPixels)} = {_previousFiducialXInPixels:F1}, {nameof(_previousFiducialYInPixels)} = {_previousFiducialYInPixels:F1}");
            _previousXPos = ((ILinearMoveApi)_tester).LinearAxisGetPosition(LinearAxis.X);
            _previousYPos = ((ILinearMoveApi)_tester).LinearAxisGetPosition(LinearAxis.Y);
            log($"{nameof(_previousXPos)} = {_previousXPos:F7}, {nameof(_previousYPos)} = {_previousYPos:F7}");

            double distanceInPixelsLeftBottomX = fiducialWidth / 2;
            double distanceInPixelsLeftBottomY = _height - fiducialHeight / 2;

            // Example: a 2000x1000 image with a 100x100 fiducial at (1000, 500) gives target (50,
            // 950), xPixels = (50 - 1000) * 0.8 = -760 and yPixels = (950 - 500) * 0.8 * -1 =
            // -360. The 0.8 stops short of the corner, which keeps the fiducial in view if the
            // rough estimate overshoots.
            double xPixelsToTravel = (distanceInPixelsLeftBottomX - fiducialLocationXInPixels) * 0.8; // Be conservative and use 0.8 for compensation area
            double yPixelsToTravel = (distanceInPixelsLeftBottomY - fiducialLocationYInPixels) * 0.8 * CompensationFactorYInversion;

            log($"{nameof(xPixelsToTravel)} = {xPixelsToTravel:F1}, {nameof(yPixelsToTravel)} = {yPixelsToTravel:F1}");

            // Pixels become axis distance through estimate divided by width per pixel, and the
            // centring offset is added. With an estimate of 0.004 and width 2000, -760 pixels
            // become -0.00152 plus offsetX.
            double xAxisDistance = _estimatedFieldOfViewX / _width * xPixelsToTravel + offsetX;
            double yAxisDistance = _estimatedFieldOfViewY / _height * yPixelsToTravel + offsetY;

            log($"{nameof(xAxisDistance)} = {xAxisDistance:F7}, {nameof(yAxisDistance)} = {yAxisDistance:F7}");

            _tester.MoveXY(xAxisDistance, yAxisDistance);
        }

        /// <summary>
        /// Moves the fiducial toward the upper-right corner, targeting a centre half a fiducial in
        /// from the right edge and from the top. Unlike the lower-left move, it applies no 0.8
        /// factor, and the Y inversion is applied to the axis distance instead of the pixel count.
        /// </summary>
        private void TravelToTopRight(double offsetX, double offsetY,
            double fiducialLocationXInPixels, double fiducialLocationYInPixels, 
            double fiducialWidth, double fiducialHeight)
        {
            log($"{Utils45.GetNameOfCallingFunction("TravelToTopRight")}" +
                $"({nameof(offsetX)}: {offsetX:F7}, {nameof(offsetY)}: {offsetY:F7}, " + 
                $"{nameof(fiducialLocationXInPixels)}: {fiducialLocationXInPixels:F1}, {nameof(fiducialLocationYInPixels)}: {fiducialLocationYInPixels:F1}, " +
                $"{nameof(fiducialWidth)}: {fiducialWidth:F1}, {nameof(fiducialHeight)}: {fiducialHeight:F1})");

            _previousFiducialXInPixels = fiducialLocationXInPixels;
            _previousFiducialYInPixels = fiducialLocationYInPixels;
            log($"{nameof(_previousFiducialXInPixels)} = {_previousFiducialXInPixels:F1}, {nameof(_previousFiducialYInPixels)} = {_previousFiducialYInPixels:F1}");
            _previousXPos = ((ILinearMoveApi)_tester).LinearAxisGetPosition(LinearAxis.X);
            _previousYPos = ((ILinearMoveApi)_tester).LinearAxisGetPosition(LinearAxis.Y);
            log($"{nameof(_previousXPos)} = {_previousXPos:F7}, {nameof(_previousYPos)} = {_previousYPos:F7}");

            double distanceInPixelsTopRightX = _width - fiducialWidth / 2;
            double distanceInPixelsTopRightY = fiducialHeight / 2;

            // Example: a 2000x1000 image with a 100x100 fiducial at (50, 950) gives x = 1950 - 50
            // = 1900 pixels and y = 50 - 950 = -900 pixels, which the Y inversion turns into a
            // positive axis step.
            double xPixelsToTravel = distanceInPixelsTopRightX - fiducialLocationXInPixels;
            double yPixelsToTravel = distanceInPixelsTopRightY - fiducialLocationYInPixels;


            log($"{nameof(xPixelsToTravel)} = {xPixelsToTravel:F1}, {nameof(yPixelsToTravel)} = {yPixelsToTravel:F1}");

            double xAxisDistance = _estimatedFieldOfViewX / _width * xPixelsToTravel;
            double yAxisDistance = _estimatedFieldOfViewY / _height * yPixelsToTravel * CompensationFactorYInversion;

            log($"{nameof(xAxisDistance)} = {xAxisDistance:F7}, {nameof(yAxisDistance)} = {yAxisDistance:F7}");
            _tester.MoveXY(xAxisDistance, yAxisDistance);
        }

        /// <summary>
        /// Derives the field of view from the last move: axis distance over fiducial pixel shift
        /// gives the size per pixel, and multiplying by the image size gives the whole view. The
        /// input is also written to Trace.
        /// </summary>
        private void EstimateFov(double fiducialLocationXInPixels, double fiducialLocationYInPixels)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}({1}: {2:F1}, {3}: {4:F1})",
                Utils45.GetNameOfCallingFunction("EstimateFov"),
                nameof(fiducialLocationXInPixels), fiducialLocationXInPixels,
                nameof(fiducialLocationYInPixels), fiducialLocationYInPixels));

            double xpos = ((ILinearMoveApi)_tester).LinearAxisGetPosition(LinearAxis.X);
            double ypos = ((ILinearMoveApi)_tester).LinearAxisGetPosition(LinearAxis.Y);
            log($"{nameof(xpos)} = {xpos:F7}, {nameof(ypos)} = {ypos:F7}");
            // Absolute differences, so the direction of the move does not affect the result.
            double axisXdiff = Math.Abs(xpos - _previousXPos);
            double axisYdiff = Math.Abs(ypos - _previousYPos);
            log($"{nameof(_previousXPos)} = {_previousXPos:F7}, {nameof(_previousYPos)} = {_previousYPos:F7}");
            log($"{nameof(axisXdiff)} = {axisXdiff:F7}, {nameof(axisYdiff)} = {axisYdiff:F7}");

            // Compares magnitudes of the pixel coordinates. A zero shift makes the division below
            // give infinity, or NaN when the axis did not move either.
            double pixelXdiff = Math.Abs(Math.Abs(fiducialLocationXInPixels) - Math.Abs(_previousFiducialXInPixels));
            double pixelYdiff = Math.Abs(Math.Abs(fiducialLocationYInPixels) - Math.Abs(_previousFiducialYInPixels));
            log($"{nameof(_previousFiducialXInPixels)} = {_previousFiducialXInPixels:F1}, {nameof(_previousFiducialYInPixels)} = {_previousFiducialYInPixels:F1}");
            log($"{nameof(pixelXdiff)} = {pixelXdiff:F1}, {nameof(pixelYdiff)} = {pixelYdiff:F1}");

            // Example: a 0.0001 axis step that shifts the fiducial 50 pixels in a 2000-pixel-wide
            // image gives 0.0001 / 50 * 2000 = 0.004.
            _estimatedFieldOfViewX = axisXdiff / pixelXdiff * _width;
            _estimatedFieldOfViewY = axisYdiff / pixelYdiff * _height;
            log($"{nameof(_estimatedFieldOfViewX)} = {_estimatedFieldOfViewX:F7}, {nameof(_estimatedFieldOfViewY)} = {_estimatedFieldOfViewY:F7}");
        }

        private static void log(string logmessage)
        {
        }
    }
}
