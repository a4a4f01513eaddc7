/*
 * Estimates the camera's field of view in stage units by moving the stage and measuring how far a
 * recognized fiducial shifts in the image. DetermineFovAsync runs three rounds: a tiny fixed move,
 * a move toward the bottom-left corner, and a move toward the top-right corner. After each move it
 * takes a fresh picture and calls EstimateFov. Each Travel method records the stage position and
 * fiducial pixels before it moves, and EstimateFov compares against those values, so a travel must
 * come before each estimate. The corner moves use the current estimate to size their distance, and
 * the last estimate is returned.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using WELRORA.MoveApi;
using WELRORA.UtilsManaged45;
using WELRORA.BridgeInterfaces;
using WELRORA.SigmaInterfaces;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using static System.Math;
using static WELRORA.UtilsManaged.Utils;
using static WELRORA.CoreCondorSigma.FiducialRecognitionImpl.FindFiducialHelper;
using static WELRORA.CameraService.BackwardsCompatibility.CameraExtensions;
using static WELRORA.NuGet.GenICam.GenICamParameterId;

namespace WELRORA.CoreCondorSigma.FiducialRecognitionImpl
{
    public class AutoFovFinderImpl : IAutoFovFinder
    {
        /// <summary>
        /// Multiplies Y travel to flip its sign between pixel direction and stage direction; pixel
        /// Y grows toward the bottom row at _height.
        /// </summary>
        private const double CompensationFactorYInversion = -1.0;
        /// <summary>
        /// Sensor size in pixels, read in DetermineFovAsync; the travel and estimate methods scale
        /// by these, so they are 0 until that read.
        /// </summary>
        private long _width;
        private long _height;

        /// <summary>
        /// Fiducial pixel position and stage position captured just before each move; EstimateFov
        /// measures the shift against these.
        /// </summary>
        private double _previousFiducialXInPixels;
        private double _previousFiducialYInPixels;
        private double _previousXPos;
        private double _previousYPos;
        /// <summary>
        /// Current field-of-view estimate, 0 until the first EstimateFov; GetFiducialAsync and both
        /// corner moves derive pixel size from it.
        /// </summary>
        private double _estimatedFieldOfViewX;
        private double _estimatedFieldOfViewY;
        /// <summary>
        /// Stage handle shared by the helper methods; set first in DetermineFovAsync so every later
        /// step can use it.
        /// </summary>
        private ITesterSupportForFindingFiducial _tester;

        /// <summary>
        /// Returns (X, Y) field of view. A failed recognition at any picture throws
        /// ApplicationException out of this method, with the stage left wherever it last moved.
        /// </summary>
        public async Task<Tuple<double, double>> DetermineFovAsync(ITesterSupportForFindingFiducial tester, ICameraServiceUi camera, IFiducialRecognitionApi fiducialRecognitionApi, CancellationToken cancellationToken)
        {
            var defaultWaitTime = TimeSpan.FromSeconds(1.0);

            _tester = tester;

            // The first picture only gives the starting pixel position; no offsets can be computed
            // yet because no estimate exists.
            var fiducialNoOffsets = await GetFiducialNoOffsetsAsync(camera, fiducialRecognitionApi).ConfigureAwait(false);

            // Must be read before the first travel and estimate, which divide and multiply by
            // these sizes.
            camera.GetParameterValue(WidthInPixels, out _width);
            camera.GetParameterValue(HeightInPixels, out _height);

            log($"cameraWidth = {_width} height = {_height}");


            // Step 1: on initial fiducial position, move a little to get an estimate of the pixel size..traveling X=0.0001,Y=0.0001
            //grab an image
            ReportProgress("Moving just a little to get an approximate of the pixel size");
            TravelInitialDistance(fiducialNoOffsets.FiducialLocationXInPixels, fiducialNoOffsets.FiducialLocationYInPixels);
            Wait("Traveled initial distance", defaultWaitTime, cancellationToken);

            log("------determine------");
            //grab an image.
            fiducialNoOffsets = await GetFiducialNoOffsetsAsync(camera, fiducialRecognitionApi).ConfigureAwait(false);
            // This first estimate rests on a 0.0001 move, so a few pixels of recognition error
            // skew it strongly; each later call overwrites it with a measurement over a usually
            // larger move.
            EstimateFov(fiducialNoOffsets.FiducialLocationXInPixels, fiducialNoOffsets.FiducialLocationYInPixels);

            //Step 2:travel to bottom left corner based on estimated field of view and fiducial location
            //grab an image with the latest offset
            var fiducial = await GetFiducialAsync(camera, fiducialRecognitionApi).ConfigureAwait(false);
            ReportProgress("Travel to bottom left corner");
            TravelToLeftBottomCorner(fiducial.OffsetX, fiducial.OffsetY, fiducial.FiducialLocationXInPixels, fiducial.FiducialLocationYInPixels, fiducialRecognitionApi.WidthActiveFiducial, fiducialRecognitionApi.HeightActiveFiducial);
            Wait("At bottom left corner", defaultWaitTime, cancellationToken);

            log("------determine------");
            //grab an image
            fiducialNoOffsets = await GetFiducialNoOffsetsAsync(camera, fiducialRecognitionApi).ConfigureAwait(false);
            EstimateFov(fiducialNoOffsets.FiducialLocationXInPixels, fiducialNoOffsets.FiducialLocationYInPixels);

            //Step 3: Travel opposite corner from previous location, using maths estimate the location of the fiducial and travel
            ReportProgress("Travel to upper right corner");
            fiducial = await GetFiducialAsync(camera, fiducialRecognitionApi).ConfigureAwait(false);
            TravelToTopRight(fiducial.OffsetX, fiducial.OffsetY, fiducial.FiducialLocationXInPixels, fiducial.FiducialLocationYInPixels, fiducialRecognitionApi.WidthActiveFiducial, fiducialRecognitionApi.HeightActiveFiducial);
            Wait("At upper right corner", defaultWaitTime, cancellationToken);

            log("------determine------");
            //grab an image
            fiducialNoOffsets = await GetFiducialNoOffsetsAsync(camera, fiducialRecognitionApi).ConfigureAwait(false);
            // The final call overwrites the earlier estimates; only this one is returned.
            EstimateFov(fiducialNoOffsets.FiducialLocationXInPixels, fiducialNoOffsets.FiducialLocationYInPixels);

            ReportProgress("Ready determining field of view");

            return new Tuple<double, double>(_estimatedFieldOfViewX, _estimatedFieldOfViewY);
        }

        /// <summary>
        /// Detects the fiducial without converting to offsets, so it works before any estimate
        /// exists; OffsetX and OffsetY stay 0. The picture is disposed whether this returns or
        /// throws.
        /// </summary>
        private static async Task<GetFiducialResult> GetFiducialNoOffsetsAsync(ICameraServiceUi camera, IFiducialRecognitionApi fiducialRecognitionApi)
        {
            using (var image = await camera.TakePictureAsync().ConfigureAwait(false))
            {
                if (!fiducialRecognitionApi.GetFiducial(image, out double fiducialLocationXInPixels, out double fiducialLocationYInPixels, out _, out _, out var message))
                {
                    throw new ApplicationException("Fiducial not recognized '" + message + "'");
                }

                return new GetFiducialResult
                {
                    FiducialLocationXInPixels = fiducialLocationXInPixels,
                    FiducialLocationYInPixels = fiducialLocationYInPixels
                };
            }
        }

        /// <summary>
        /// Also converts the fiducial's distance from the image center into stage units, using the
        /// current estimate divided by this image's own size, then passes the offsets through the
        /// camera's flipping correction. Example: an estimate of 0.002 over 1000 px gives a pixel
        /// size of 0.000002.
        /// </summary>
        private async Task<GetFiducialResult> GetFiducialAsync(ICameraServiceUi camera, IFiducialRecognitionApi fiducialRecognitionApi)
        {
            using (var image = await camera.TakePictureAsync().ConfigureAwait(false))
            {
                if (!fiducialRecognitionApi.GetFiducial(image, out double fiducialLocationXInPixels, out double fiducialLocationYInPixels, out _, out _, out var message))
                {
                    throw new ApplicationException("Fiducial not recognized '" + message + "'");
                }

                var pixelSizeX = _estimatedFieldOfViewX / image.Width;
                var pixelSizeY = _estimatedFieldOfViewY / image.Height;
                CalculateOffsetInMeters(fiducialLocationXInPixels, fiducialLocationYInPixels, image.Width, image.Height, pixelSizeX, pixelSizeY, out double offsetX, out double offsetY);

                camera.CorrectPixelLocationsFiducialsForFlipping(ref offsetX, ref offsetY);

                return new GetFiducialResult
                {
                    FiducialLocationXInPixels = fiducialLocationXInPixels,
                    FiducialLocationYInPixels = fiducialLocationYInPixels,
                    OffsetX = offsetX,
                    OffsetY = offsetY
                };
            }
        }

        /// <summary>
        /// Records the start state, then moves both axes by 0.0001, so EstimateFov has a known
        /// stage shift to compare against.
        /// </summary>
        private void TravelInitialDistance(double fiducialLocationXInPixels, double fiducialLocationYInPixels)
        {
            _previousXPos = _tester.LinearAxisGetPosition(LinearAxis.X);
            _previousYPos = _tester.LinearAxisGetPosition(LinearAxis.Y);
            log($"{nameof(_previousXPos)} = {_previousXPos:F7}, {nameof(_previousYPos)} = {_previousYPos:F7}");

            _previousFiducialXInPixels = fiducialLocationXInPixels;
            _previousFiducialYInPixels = fiducialLocationYInPixels;
            log($"{nameof(_previousFiducialXInPixels)} = {_previousFiducialXInPixels:F1}, {nameof(_previousFiducialYInPixels)} = {_previousFiducialYInPixels:F1}");

            const double distance = 0.0001;
            _tester.MoveXY(distance, distance);
        }

        /// <summary>
        /// Aims to bring the fiducial half its own size in from the bottom-left image corner, but
        /// travels only 80% of the pixel distance, plus the current center offsets. Example: width
        /// 1000, fiducial 100 wide at x=500: target x is 50, travel is (50-500)*0.8 = -360 px,
        /// which with an estimate of 0.002 gives -0.00072 plus offsetX.
        /// </summary>
        private void TravelToLeftBottomCorner(double offsetX, double offsetY, double fiducialLocationXInPixels, double fiducialLocationYInPixels, double fiducialWidth, double fiducialHeight)
        {
            log(FormattableString.Invariant($"{Utils45.GetNameOfCallingFunction()}({nameof(offsetX)}: {offsetX:F7}, {nameof(offsetY)}: {offsetY:F7}, {nameof(fiducialLocationXInPixels)}: {fiducialLocationXInPixels:F1}, {nameof(fiducialLocationYInPixels)}: {fiducialLocationYInPixels:F1}, {nameof(fiducialWidth)}: {fiducialWidth:F1}, {nameof(fiducialHeight)}: {fiducialHeight:F1})"));

            // State is captured before moving, because EstimateFov measures against it.
            _previousFiducialXInPixels = fiducialLocationXInPixels;
            _previousFiducialYInPixels = fiducialLocationYInPixels;
            log($"{nameof(_previousFiducialXInPixels)} = {_previousFiducialXInPixels:F1}, {nameof(_previousFiducialYInPixels)} = {_previousFiducialYInPixels:F1}");

            _previousXPos = _tester.LinearAxisGetPosition(LinearAxis.X);
            _previousYPos = _tester.LinearAxisGetPosition(LinearAxis.Y);
            log($"{nameof(_previousXPos)} = {_previousXPos:F7}, {nameof(_previousYPos)} = {_previousYPos:F7}");

            var bottomLeftFiducialLocationXInPixels = (fiducialWidth*1.0)/2.0;
            // Pixel Y counts down from the top, so the bottom target is _height minus half the
            // fiducial height.
            var bottomLeftFiducialFiducialLocationYInPixels =(_height*1.0) - (fiducialHeight*1.0)/2.0;

            var xPixelsToTravel = (bottomLeftFiducialLocationXInPixels - fiducialLocationXInPixels) * 0.8;
            // Here the sign flip is applied to the pixel travel, before scaling to stage units.
            var yPixelsToTravel = (bottomLeftFiducialFiducialLocationYInPixels - fiducialLocationYInPixels) * 0.8 * CompensationFactorYInversion;
            log($"{nameof(xPixelsToTravel)} = {xPixelsToTravel:F1}, {nameof(yPixelsToTravel)} = {yPixelsToTravel:F1}");

            var xAxisDistance = (_estimatedFieldOfViewX / _width) * xPixelsToTravel + offsetX;
            var yAxisDistance = (_estimatedFieldOfViewY / _height) * yPixelsToTravel + offsetY;

            log($"{nameof(xAxisDistance)} = {xAxisDistance:F7}, {nameof(yAxisDistance)} = {yAxisDistance:F7}");
            _tester.MoveXY(xAxisDistance, yAxisDistance);
        }

        /// <summary>
        /// Targets the fiducial half its size in from the top-right corner, using the full pixel
        /// distance and no center offset; the Y sign flip is applied to the stage distance.
        /// Example: width 1000, fiducial 100 wide at x=50: target is 950, travel is 900 px, or
        /// 0.0018 with an estimate of 0.002.
        /// </summary>
        private void TravelToTopRight(double offsetX, double offsetY, double fiducialLocationXInPixels, double fiducialLocationYInPixels, double fiducialWidth, double fiducialHeight)
        {
            log(FormattableString.Invariant($"{Utils45.GetNameOfCallingFunction()}({nameof(offsetX)}: {offsetX:F7}, {nameof(offsetY)}: {offsetY:F7}, {nameof(fiducialLocationXInPixels)}: {fiducialLocationXInPixels:F1}, {nameof(fiducialLocationYInPixels)}: {fiducialLocationYInPixels:F1}, {nameof(fiducialWidth)}: {fiducialWidth:F1}, {nameof(fiducialHeight)}: {fiducialHeight:F1})"));

            _previousFiducialXInPixels = fiducialLocationXInPixels;
            _previousFiducialYInPixels = fiducialLocationYInPixels;
            log($"{nameof(_previousFiducialXInPixels)} = {_previousFiducialXInPixels:F1}, {nameof(_previousFiducialYInPixels)} = {_previousFiducialYInPixels:F1}");

            _previousXPos = _tester.LinearAxisGetPosition(LinearAxis.X);
            _previousYPos = _tester.LinearAxisGetPosition(LinearAxis.Y);
            log($"{nameof(_previousXPos)} = {_previousXPos:F7}, {nameof(_previousYPos)} = {_previousYPos:F7}");

            var topRightFiducialLocationXInPixels = (_width*1.0) - (fiducialWidth*1.0) /2.0;
            var topRightFiducialLocationYInPixels =  (fiducialHeight*1.0)/2.0;
            var xPixelsToTravel = (topRightFiducialLocationXInPixels - fiducialLocationXInPixels);
            var yPixelsToTravel = (topRightFiducialLocationYInPixels  - fiducialLocationYInPixels);
            log($"{nameof(xPixelsToTravel)} = {xPixelsToTravel:F1}, {nameof(yPixelsToTravel)} = {yPixelsToTravel:F1}");

            var xAxisDistance = (_estimatedFieldOfViewX / _width) * xPixelsToTravel;
            var yAxisDistance = (_estimatedFieldOfViewY / _height) * yPixelsToTravel * CompensationFactorYInversion;

            log($"{nameof(xAxisDistance)} = {xAxisDistance:F7}, {nameof(yAxisDistance)} = {yAxisDistance:F7}");
            _tester.MoveXY(xAxisDistance, yAxisDistance);
        }

        /// <summary>
        /// Field of view equals stage travel per pixel of shift, times image size. Example: the
        /// stage moved 0.0001 and the fiducial moved 50 px on a 1000 px wide image, giving
        /// 0.0001/50*1000 = 0.002. Abs drops all direction. A zero pixel shift makes the division
        /// yield Infinity, or NaN if the axis also did not move.
        /// </summary>
        private void EstimateFov(double fiducialLocationXInPixels, double fiducialLocationYInPixels)
        {
            Trace.WriteLine(FormattableString.Invariant($"{Utils45.GetNameOfCallingFunction()}({nameof(fiducialLocationXInPixels)}: {fiducialLocationXInPixels:F1}, {nameof(fiducialLocationYInPixels)}: {fiducialLocationYInPixels:F1})"));
            var xpos = _tester.LinearAxisGetPosition(LinearAxis.X);
            var ypos = _tester.LinearAxisGetPosition(LinearAxis.Y);
            log($"{nameof(xpos)} = {xpos:F7}, {nameof(ypos)} = {ypos:F7}");

            var axisXdiff = Abs(xpos - _previousXPos);
            var axisYdiff = Abs(ypos - _previousYPos);
            log($"{nameof(_previousXPos)} = {_previousXPos:F7}, {nameof(_previousYPos)} = {_previousYPos:F7}");
            log($"{nameof(axisXdiff)} = {axisXdiff:F7}, {nameof(axisYdiff)} = {axisYdiff:F7}");

            // For non-negative pixel coordinates, the nested Abs calls reduce to the plain
            // distance the fiducial moved.
            var pixelXdiff = Abs(Abs(fiducialLocationXInPixels) - Abs(_previousFiducialXInPixels));
            var pixelYdiff = Abs(Abs(fiducialLocationYInPixels) - Abs(_previousFiducialYInPixels));
            log($"{nameof(_previousFiducialXInPixels)} = {_previousFiducialXInPixels:F1}, {nameof(_previousFiducialYInPixels)} = {_previousFiducialYInPixels:F1}");
            log($"{nameof(pixelXdiff)} = {pixelXdiff:F1}, {nameof(pixelYdiff)} = {pixelYdiff:F1}");

            _estimatedFieldOfViewX = (axisXdiff / pixelXdiff) * _width;
            _estimatedFieldOfViewY = (axisYdiff / pixelYdiff) * _height;

            log($"{nameof(_estimatedFieldOfViewX)} = {_estimatedFieldOfViewX:F7}, {nameof(_estimatedFieldOfViewY)} = {_estimatedFieldOfViewY:F7}");
        }

        private static void log(string logmessage)
        {
        }
    }
}
