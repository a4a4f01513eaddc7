/*
 * Provides the camera and fiducial-recognition services of the motherboard partial class, plus
 * digital IO access for automation. Pictures are taken with the camera pushed into live-image mode
 * and popped again in a finally block. Each frame goes to PreferredFiducialRecognitionApi, and a
 * found mark's pixel location becomes an XY offset in meters through
 * FindFiducialHelper.CalculateOffsetInMeters. Each analysed frame, found or logged as rejected, is
 * raised through FiducialAnalyzed. Misses are saved to disk and then thrown as
 * FindFiducialException. MoveZStageUntilFiducialFound instead sweeps Z while polling the
 * recognition API, and the IO members share two lazily built dictionaries keyed by provider type
 * name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.AutoFocus.Models;
using WELRORA.AutoFocusService.ServiceUI;
using WELRORA.BridgeInterfaces;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CoreCondorSigma.FiducialRecognitionImpl;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.GenICam;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{

    public sealed partial class CoreCondorSigma : Motherboard, ISensorController, ITesterSupportForEditingMethods, ITesterEvents, IServicesForAutomation
    {
        /// <summary>
        /// Re-applies the exposure only when the camera reports none or its bytes differ from the
        /// requested ones, and returns true only in that case. The fiducial is set independently of
        /// the return value.
        /// </summary>
        public bool ApplyCameraParameters(ICameraServiceUi camera, byte[] exposureParameters, byte[] fiducialImage, byte[] fiducialParameters)
        {
            var toolChanged = false;
            
            // Apply camera exposure
            var existingExposureParameters = camera.GetExposureParameters();
            // A null or empty reading counts as a change, so a camera that has no exposure stored
            // yet always gets the requested one.
            if ((existingExposureParameters == null) || (existingExposureParameters.Length == 0) ||
                (existingExposureParameters.SequenceEqual(exposureParameters) == false))
            {
                camera.ApplyCameraExposure(exposureParameters, "");
                toolChanged = true;
            }
            // Both arrays must be present; if either is null the active fiducial is left as it
            // was.
            if (fiducialImage != null && fiducialParameters != null)
            {
                PreferredFiducialRecognitionApi.SetFiducial(fiducialImage, fiducialParameters);
            }
            
            return toolChanged;
        }

        /// <summary>
        /// Uses the camera mapped to the current stage position and always enables camera view,
        /// zoom-fit and take-picture, with table-map mode off.
        /// </summary>
        public UIElement GetUserControlCameraAndFiducialRecognitionParameters(IUserRightsEvaluator userRightsEvaluator, IMustBeNotifiedWhenFiducialParametersSaved mustBeNotifiedWhenFiducialParametersSaved, bool showFiducial, bool showFiducialEditor, bool showAngle, FocusFindingModel focusFindingModel=null)
        {
            var camera = CameraFromStagePosition(CurrentStagePosition);
            return GetUserControlCameraAndFiducialRecognitionParameters(userRightsEvaluator, PreferredFiducialRecognitionApi, camera, mustBeNotifiedWhenFiducialParametersSaved, showFiducial, showFiducialEditor, showAngle, true, true, true, false, focusFindingModel);
        }
        /// <summary>
        /// Same as the internal overload, but it always uses the preferred recognition API instead
        /// of a caller-supplied one.
        /// </summary>
        public UIElement GetUserControlCameraAndFiducialRecognitionParameters(IUserRightsEvaluator userRightsEvaluator, ICameraServiceUi camera, IMustBeNotifiedWhenFiducialParametersSaved mustBeNotifiedWhenFiducialParametersSaved, bool showFiducial, bool showFiducialEditor, bool showAngle, bool showCamera, bool allowZoomFit, bool allowTakePicture, bool tableMapMode, FocusFindingModel focusFindingModel = null)
        {
            return GetUserControlCameraAndFiducialRecognitionParameters(userRightsEvaluator, PreferredFiducialRecognitionApi, camera, mustBeNotifiedWhenFiducialParametersSaved, showFiducial, showFiducialEditor, showAngle, showCamera, allowZoomFit, allowTakePicture, tableMapMode, focusFindingModel);
        }

        internal UIElement GetUserControlCameraAndFiducialRecognitionParameters(IUserRightsEvaluator userRightsEvaluator, WELRORA.BridgeInterfaces.IFiducialRecognitionApi fiducialRecognitionApi, ICameraServiceUi camera, IMustBeNotifiedWhenFiducialParametersSaved mustBeNotifiedWhenFiducialParametersSaved, bool showFiducial, bool showFiducialEditor, bool showAngle, bool showCamera, bool allowZoomFit = true, bool allowTakePicture = true, bool tableMapMode = false, FocusFindingModel focusFindingModel = null)
        {
            // The automation check runs before anything else, so no control is built when
            // automation is not allowed.
            AssertAutomationAllowed();
            IAngleProvider angleProvider = null;
            if (showAngle)
                angleProvider = MeasurementUnit?.AxisP;
            var focusable= false;
            // A camera with no stage-position mapping is treated as not focusable through Z.
            var focusablemap = CameraToStagePositionMapping.GetByCamera(_cameraToStagePositionMappings, camera);
            if (focusablemap != null)
            {
                focusable = focusablemap.IsFocusableByVaryingTheZPosition;
            }
            var uc = new UserControlCameraAndFiducialRecognition(this, fiducialRecognitionApi, camera, mustBeNotifiedWhenFiducialParametersSaved, userRightsEvaluator, showFiducial, showFiducialEditor, showCamera, focusable, focusFindingModel)
            {
                AngleProvider = angleProvider,
                AllowZoomFit = allowZoomFit,
                AllowTakePicture = allowTakePicture,
                TableMappingMode = tableMapMode
            };
            return uc;
        }

        /// <summary>
        /// Builds the control for recording an XY table map. Configuration problems are reported,
        /// not thrown, so a control with a null camera is still returned.
        /// </summary>
        internal UIElement GetUserControlXYTableMap(IMustBeNotifiedWhenFiducialParametersSaved mustBeNotifiedWhenFiducialParametersSaved, IUserRightsEvaluator userRightsEvaluator, StagePosition stagePositionXYTableMapRecording)
        {
            ICameraServiceUi camera = null;
            // StagePosition.None means no camera was chosen for recording; the user is told to
            // pick one.
            if (stagePositionXYTableMapRecording == StagePosition.None)
            {
                // message to help user
                Utils.ReportError(
                    new CoreCondorSigmaException(
                        "Please set the stage position of the camera to be used for fiducial recognition of the markers of the plate to record the xy table map with",
                        ApplicationErrors.CameraForXYTableMapRecordingNotAssigned));
            }
            else
            {
                try
                {
                    camera = CameraFromStagePosition(stagePositionXYTableMapRecording);
                }
                catch (NoCameraAssignedException e)
                {
                    Utils.ReportError(
                        new CoreCondorSigmaException(
                            "No camera assigned to the stage position selected for recording an xy table map",
                            ApplicationErrors.CameraForXYTableMapRecordingNotAssigned, e));
                }
            }

            return new UserControlCameraAndFiducialRecognition(this, PreferredFiducialRecognitionApi, camera, mustBeNotifiedWhenFiducialParametersSaved, userRightsEvaluator, true, true,
                true, true, MachineParameters.XYTableMapDataDir, stagePositionXYTableMapRecording);
        }
        
        #region Fiducial Recognition Progress

        public FrameworkElement GetUserControlFiducialRecognitionProgress()
        {
            // Memory figures are refreshed before the monitor control is created, so it starts
            // with current values.
            UpdateMemoryUsageProperties();
            return new UserControlMonitorFiducialRecognitionProgress(this);
        }
        #endregion


        /// <summary>
        /// Logs a rejected recognition to disk, shows it to listeners, then throws
        /// FindFiducialException carrying both saved paths. While an abort is in progress it
        /// returns without logging or throwing, so the caller carries on.
        /// </summary>
        private void HandleFiducialRecognitionfailure(Bitmap fiducialBitmap, Bitmap bitmap, double fiducialLocationXInPixels, double fiducialLocationYInPixels, double fiducialAngle, double recognitionCertainty, string reasonOfFailure)
        {
            if (AbortInProgress)
                return;
            // pdi3697: log the images
            var logDirForRejectedFiducialImages = System.IO.Path.Combine(Utils.BaseDir, "FiducialRecognitionProblems");
            Directory.CreateDirectory(logDirForRejectedFiducialImages);
            // Both images share this timestamp prefix, so the frame and the mark it was compared
            // against can be matched as a pair.
            var time = Utils.FormatDateTimeForFileName(DateTime.Now);
            string extension = ".png";
            string pathToBitmap = System.IO.Path.Combine(logDirForRejectedFiducialImages, time + "-bitmap" + extension);
            // The rejection mark is drawn onto the camera frame before it is saved and raised, so
            // both the file and listeners show where the best match was placed.
            using (var graphics = Graphics.FromImage(bitmap))
            {
                UtilsFiducials.DrawRejectedFiducialMark(graphics, new System.Drawing.Size { Width = fiducialBitmap.Width, Height = fiducialBitmap.Height }, fiducialAngle, fiducialLocationXInPixels, fiducialLocationYInPixels);
            }
            bitmap.Save(pathToBitmap);
            // The fiducial's own width and height are passed so listeners can outline the matched
            // area at the reported location.
            OnFiducialRecognitionProgress(bitmap, fiducialLocationXInPixels, fiducialLocationYInPixels, fiducialAngle, fiducialBitmap.Width, fiducialBitmap.Height, recognitionCertainty);
            var pathToFiducial = System.IO.Path.Combine(logDirForRejectedFiducialImages, time + "-fiducial" + extension);
            fiducialBitmap.Save(pathToFiducial);
            Utils.DeleteOutDatedFiles(logDirForRejectedFiducialImages, "*.*", 1);
            // notify others
            throw new FindFiducialException($"Call to GetFiducial failed ({reasonOfFailure})") {
                PathToFiducial = pathToFiducial,
                PathToBitmap = pathToBitmap
            };
        }

        /// <summary>
        /// Raised after each analysed frame, for both successful matches and logged rejections.
        /// </summary>
        public event EventHandler<NewFiducialAnalyzedEventArgs> FiducialAnalyzed;

        private void OnFiducialRecognitionProgress(Bitmap bitmap, double fiducialLocationXInPixels, double fiducialLocationYInPixels, double fiducialAngle, double width, double height, double recognitionCertainty)
        {
            // Subscriber exceptions are caught and handed to Utils.HandleException, so a failing
            // listener cannot abort recognition or hide the FindFiducialException that follows.
            try
            {
                FiducialAnalyzed?.Invoke(this, new NewFiducialAnalyzedEventArgs(bitmap, System.DateTime.Now, fiducialLocationXInPixels, fiducialLocationYInPixels, fiducialAngle, width, height, recognitionCertainty));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Takes one live picture and searches it for the active mark. It returns whether the mark
        /// was found, with offsets of 0 on a miss. When throwFindFiducialExceptionOnError is set, a
        /// miss throws, and the pushed camera mode is still popped.
        /// </summary>
        private bool FindFiducial(ICameraServiceUi camera, bool throwFindFiducialExceptionOnError, out double xOffset, out double yOffset)
        {
            xOffset = 0;
            yOffset = 0;
            bool success = false;
            // The async camera calls are waited on synchronously, because this method itself is
            // synchronous.
            camera.PushCameraModeAsync(this, CameraMode.LiveImage, camera.GetDefaultImageFormat()).ConfigureAwait(false).GetAwaiter().GetResult();
            try
            {
                using (var bitmap = camera.TakePictureAsync().ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    UpdateMemoryUsageProperties();
                    success = PreferredFiducialRecognitionApi.GetFiducial(bitmap, out var fiducialLocationXInPixels,
                        out var fiducialLocationYInPixels, out var fiducialAngle, out var recognitionCertainty, out var reasonOfFailure);
                    // success is a bad name because of compatibility: it actually indicates that a fiducial has been found
                    if (success)
                    {
                        // Converts the pixel location to meters using the camera and the frame
                        // size; on a miss the offsets stay at their initial 0.
                        FiducialRecognitionImpl.FindFiducialHelper.CalculateOffsetInMeters(camera, fiducialLocationXInPixels, fiducialLocationYInPixels,
                            bitmap.Width, bitmap.Height, out xOffset, out yOffset);
                        OnFiducialRecognitionProgress(bitmap, fiducialLocationXInPixels, fiducialLocationYInPixels, fiducialAngle,
                            PreferredFiducialRecognitionApi.WidthActiveFiducial, PreferredFiducialRecognitionApi.HeightActiveFiducial, recognitionCertainty);
                    }
                    else
                    {
                        if (throwFindFiducialExceptionOnError)
                        {
                            // The active fiducial bytes are turned back into an image so the
                            // rejected frame can be logged next to the mark it was searched for.
                            var activeFiducialBitmap = Utils.ImageFromByteArray(PreferredFiducialRecognitionApi.FiducialByteArray) as Bitmap;
                            HandleFiducialRecognitionfailure(activeFiducialBitmap, bitmap, fiducialLocationXInPixels, fiducialLocationYInPixels, fiducialAngle, recognitionCertainty, reasonOfFailure);
                        }
                    }
                }
            }
            finally
            {
                // The pop runs in finally, so the live-image mode pushed above is undone even when
                // recognition throws.
                camera.PopCameraModeAsync(this).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            return success;
        }

        /// <summary>
        /// Calculates Offset
        /// </summary>
        private void CalculateOffset(WELRORA.BridgeInterfaces.IFiducialRecognitionApi fiducialApi, ICameraServiceUi cameraService, out double offsetX, out double offsetY)
        {
            cameraService.GetParameterValue(GenICamParameterId.Width, out long imageWidth);
            cameraService.GetParameterValue(GenICamParameterId.Height, out long imageHeight);
            FiducialRecognitionImpl.FindFiducialHelper.CalculateOffsetInMeters(cameraService, fiducialApi.FiducialLocationXInPixels, fiducialApi.FiducialLocationYInPixels, (int)imageWidth, (int)imageHeight, out offsetX, out offsetY);
            // Offsets and Z are multiplied by 1e6 to report micrometers; for example 0.000012 m
            // becomes 12 µm.
            Utils.ReportProgress($"Finding fiducial: finished, x Offset {1e6 * offsetX}. y Offset {1e6 * offsetY}, z Position {1e6 * GetPosition(false).z} [µm]");
        }

        /// <summary>
        /// Moves Z through a search range until the recognition API reports the mark, then returns
        /// its XY offset in meters and moves Z back to where it was seen. Offsets stay NaN when
        /// either argument is null. Throws FindFiducialFocusException on a too-low frame rate, on a
        /// scan speed of 0, or when the range is covered without recognition.
        /// </summary>
        public void MoveZStageUntilFiducialFound(CancellationToken cancellationToken, WELRORA.BridgeInterfaces.IFiducialRecognitionApi fiducialRecognitionApi, ICameraServiceUi cameraService, out double xOffset, out double yOffset)
        {
            xOffset = double.NaN;
            yOffset = double.NaN;
            if ((fiducialRecognitionApi == null) || (cameraService == null))
            {
                return;
            }

            // The serial number selects the per-camera focus search distance and frame spacing
            // below.
            var serialNumber = cameraService.GetSerialNumber();

            // start position: optimal focus
            var zStart = GetPosition(updateNowAndWait: true).z;

            // exit: fiducial has now been found at the optimal focus
            if (fiducialRecognitionApi.FiducialRecognized)
            {
                // immediate return of the offsets
                CalculateOffset(fiducialRecognitionApi, cameraService, out xOffset, out yOffset);
                return;
            }

            // wait for the frame rate calculation (assumes current frame rate fully represents the frame rate at the time of calculation)
            WaitForAccurateFrameRateCalculation(cameraService).GetAwaiter().GetResult();
            // Cancellation is checked between stages; it is only observed at these points and
            // inside the sweep loop.
            cancellationToken.ThrowIfCancellationRequested();

            // scan movement configuration section //
            var frameRate = cameraService.GetActualFrameRate();
            // The scan speed is derived from the frame rate, so below 1 fps the sweep would be too
            // coarse and the method throws instead.
            if (frameRate < 1)
            {
                throw new FindFiducialFocusException($"Current frame rate {frameRate} is lower then 1. Finding fiducial while moving is not possible. Make sure to adjust the camera parameters.");
            }
            Trace.WriteLine("Moving up to start from a position above the position where we expect optimal fiducial");
            // A missing search distance gives 0, which makes the start and end of the sweep equal
            // to zStart.
            var travelDistance = CameraFocusService.GetMaximumSearchDistance(serialNumber).GetValueOrDefault();
            // Example: zStart 1000 µm and a distance of 400 µm give a start at 800 µm and an end
            // at 1200 µm.
            var zStartUp = zStart - (travelDistance / 2);
            var zFinal = zStartUp + travelDistance;
            // The ?? applies to the whole product, so a missing frame spacing gives a speed of 0,
            // which the check below rejects. Example: 50 fps times 2 µm per frame is 100 µm/s, so
            // each frame advances Z by about 2 µm.
            var zSpeedScan = frameRate * CameraFocusService.GetDistanceBetweenConsecutiveFrames(serialNumber) ?? 0;
            Trace.WriteLine($"DistanceBetweenConsecutiveFrames = {CameraFocusService.GetDistanceBetweenConsecutiveFrames(serialNumber)}");
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "TravelDistanceFindFocus       = {0} [µm]", 1e6 * travelDistance));
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "frameRate                     = {0:F1} [fps]", frameRate));
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "zSpeed                        = {0:F1} [µm/s]", 1e6 * zSpeedScan));
            // A zero speed would also make the timeout below divide by zero.
            if (zSpeedScan <= 0)
            {
                throw new FindFiducialFocusException($"Scan speed {zSpeedScan} is not positive. Finding fiducial while moving is not possible. Make sure the distance between consecutive frames is configured for the camera.");
            }
            // end - scan movement configuration section //

            // Move to the starting position
            cancellationToken.ThrowIfCancellationRequested();
            Utils.ReportProgress("Finding fiducial: moving up");
            // The move to the start runs at the scan speed, and the API may recognise the mark
            // during this move, which is checked next.
            LinearAxisMoveAbsolute(LinearAxis.Z, zStartUp, zSpeedScan);

            // exit: calculate offsets at best focus (premature exit by optimal focus found) 
            cancellationToken.ThrowIfCancellationRequested();
            if (fiducialRecognitionApi.FiducialRecognized)
            {
                CalculateOffset(fiducialRecognitionApi, cameraService, out xOffset, out yOffset);
                return;
            }

            // Start moving to the end position
            IMoveZ moveZ = this;
            // The timeout allows 20% more time than the ideal travel from the current Z to zFinal
            // at scan speed. Example: 400 µm left at 100 µm/s is 4 s, so the limit is 4.8 s.
            // zSpeedScan is positive here, as checked above.
            var timeOut = DateTime.Now + TimeSpan.FromSeconds(Math.Abs(1.2 * (zFinal - moveZ.GetZPosition()) / zSpeedScan));
            // The move is only sent, not waited on, so the loop below can watch recognition while
            // Z travels.
            moveZ.SendMoveCommand(zFinal, zSpeedScan);
            var timeOutExpired = false;

            // Check whether the fiducial recognition has reached the required number of required successful operations
            Utils.ReportProgress("Finding fiducial: moving down");
            // The property is polled with no delay. The loop ends only when recognition succeeds,
            // the deadline passes, or cancellation is requested.
            while (!fiducialRecognitionApi.FiducialRecognized)
            {
                // Cancellation sets the same flag as a timeout, so a cancelled sweep ends in
                // FindFiducialFocusException rather than OperationCanceledException.
                timeOutExpired = DateTime.Now >= timeOut || cancellationToken.IsCancellationRequested;
                if (timeOutExpired)
                {
                    break;
                }
            }

            // Stop moving; calculate the offset with the latest position that we have.
            zStart = moveZ.GetZPosition();
            moveZ.StopAllMotion();

            // throw if fiducial not found
            if (timeOutExpired)
            {
                throw new FindFiducialFocusException($"Finding fiducial failed. Reason: optimal focus could not be found within the focus-traveldistance.");
            }

                // calculate offsets & move back
            CalculateOffset(fiducialRecognitionApi, cameraService, out xOffset, out yOffset);
            // Returns Z to the recorded position where the mark was seen.
            moveZ.MoveZ(zStart);
        }

        /// <summary>
        /// Polls every FrameRatePollTime until the camera has streamed long enough for a valid
        /// frame rate. It throws TimeoutException once more than 5000 ms have passed, checked after
        /// each delay.
        /// </summary>
        private async System.Threading.Tasks.Task WaitForAccurateFrameRateCalculation(ICameraServiceUi camera)
        {
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            while (!camera.HasStreamedLongEnoughForFrameRateCalculation())
            {
                await System.Threading.Tasks.Task.Delay(FrameRatePollTime);
                if (sw.ElapsedMilliseconds > 5000)
                {
                    throw new TimeoutException("Timeout occurred while waiting for accurate frame rate calculation.");
                }
            }
        }

        /// <summary>
        /// Returns (0, 0) only on paths that never complete, because a miss always throws through
        /// HandleFiducialRecognitionfailure. When focus finding is requested and fails, it throws
        /// before any picture is taken. In both throwing cases the pushed camera mode is popped.
        /// </summary>
        public async Task<Tuple<double, double>> TakePictureGetOffsetOfFiducialInInMetersAsync(CancellationToken cancellationToken, ICameraServiceUi camera, FocusFindingModel focusFindingModel = null, bool findFocusBeforeTakePicture = true)
        {
            if (focusFindingModel == null)
            {
                // Without a caller-supplied model, the focus settings stored for this camera's
                // serial number are used.
                focusFindingModel = CameraFocusService.GetFocusSettings(camera.GetSerialNumber());
            }
            await camera.PushCameraModeAsync(this, CameraMode.LiveImage, camera.GetDefaultImageFormat()).ConfigureAwait(false);
            Tuple<double, double> xyOffsets = new Tuple<double, double>(0, 0);
            try
            {
                var focusFindingFailed = await FindFocusIfConfiguredAsync(camera, findFocusBeforeTakePicture, focusFindingModel).ConfigureAwait(false);
                // A focus failure throws only when focusing before the picture was requested;
                // otherwise the picture is taken regardless.
                if (findFocusBeforeTakePicture  && focusFindingFailed)
                {
                    throw new FindFiducialFocusException("Call to GetFiducial failed. Reason: optimal focus could not be found within the focus-traveldistance.");
                }
                // The bitmap is disposed at the end of the using block, after the event has been
                // raised, so listeners must copy the image if they keep it.
                using (var bitmap = await camera.TakePictureAsync().ConfigureAwait(false))
                {
                    UpdateMemoryUsageProperties();
                    if (PreferredFiducialRecognitionApi.GetFiducial(bitmap, out double fiducialLocationXInPixels,
                        out double fiducialLocationYInPixels, out double fiducialAngle, out double recognitionCertainty, out string reasonOfFailure))
                    {
                        FiducialRecognitionImpl.FindFiducialHelper.CalculateOffsetInMeters(camera, fiducialLocationXInPixels, fiducialLocationYInPixels,
                            bitmap.Width, bitmap.Height, out var xOffset, out var yOffset);
                        xyOffsets = new Tuple<double, double>(xOffset, yOffset);
                        OnFiducialRecognitionProgress(bitmap, fiducialLocationXInPixels, fiducialLocationYInPixels, fiducialAngle,
                            PreferredFiducialRecognitionApi.WidthActiveFiducial, PreferredFiducialRecognitionApi.HeightActiveFiducial, recognitionCertainty);
                    }
                    else
                    {
                        // Resetting to (0, 0) means that, if the failure handler returns early
                        // during an abort, the caller gets zero offsets.
                        xyOffsets = new Tuple<double, double>(0, 0);

                        var activeFiducialBitmap = Utils.ImageFromByteArray(PreferredFiducialRecognitionApi.FiducialByteArray) as Bitmap;
                        HandleFiducialRecognitionfailure(activeFiducialBitmap, bitmap, fiducialLocationXInPixels, fiducialLocationYInPixels, fiducialAngle, recognitionCertainty, reasonOfFailure);
                    }
                }
            }
            finally
            {
                await camera.PopCameraModeAsync(this).ConfigureAwait(false);
            }
            return xyOffsets;
        }

        /// <summary>
        /// Starts from the raw position. On a virtual P axis, p is replaced with the caller's
        /// offset.
        /// </summary>
        private Position GetBestPositionForToolCameraOffset(double currentOffsetP)
        {
            var currentPosition = GetPositionRaw(false);
            if (PAxisIsVirtual())
                currentPosition.p = currentOffsetP;
            return currentPosition;
        }

        /// <summary>
        /// Computes the camera position minus the tool position per axis; p holds the camera angle,
        /// not a difference. Example: camera x 0.120 m and tool x 0.100 m give x 0.020 m.
        /// </summary>
        private BaseXYZPVector CalculateOffsetFromToolToCamera(double xToolPosition, double yToolPosition, double zToolPosition, bool imageMovesWithPAxis, double currentOffsetP)
        {
            Position currentPosition;
            if (imageMovesWithPAxis)
            {
                currentPosition = GetBestPositionForToolCameraOffset(currentOffsetP);
                // P should be saved close to 45 degrees
                if (Math.Abs(currentPosition.p - 45) > 5) 
                {
                    throw new CoreCondorSigmaException(
                        $"About to store an offset with p-coordinate of {currentPosition.p:F1} [°]. This should be within {40} [°] and {50} [°]. Make sure the p-axis can move, finetune it, and try again",
                        ApplicationErrors.CameraOffset45DegreesExpected) {ShowInMessageBox = true };
                }
            }
            else
            {
                // we do not retrieve angle here to make sure we can operate on machines without p-axis
                currentPosition = GetPositionRaw(false);
                // With p forced to 0, the stored offset does not depend on whether the machine has
                // a P axis.
                currentPosition.p = 0;
            }

            var offsets =
                new BaseXYZPVector
                {
                    x = currentPosition.x - xToolPosition,
                    y = currentPosition.y - yToolPosition,
                    z = currentPosition.z - zToolPosition,
                    p = currentPosition.p,
                };

            return offsets;
        }

        #region IServicesForAutomation implementation

        /// <summary>
        /// Exposes only each provider's TypeName, which is the key the other IO members accept as
        /// providerName.
        /// </summary>
        List<string> IServicesForAutomation.GetAllDigitalIOProviders()
        {
            var providerList = GetAllDigitalIOProviders();
            var returnList = new List<string>();
            foreach (var item in providerList)
            {
                returnList.Add(item.TypeName);
            }
            return returnList;
        }
        
        public List<IDigitalOutput> GetDigitalOutputs(string providerName)
        {
            // GetProvider throws CoreCondorSigmaException when no provider has this type name.
            return GetProvider(providerName).GetAllOutputs();
        }

        public List<IDigitalInput> GetDigitalInputs(string providerName)
        {
            return GetProvider(providerName).GetAllInputs();
        }

        /// <summary>
        /// The output dictionary is built on first use and reused afterwards, so providers added
        /// later are not seen. An unknown name or an index out of range throws from the indexers.
        /// </summary>
        public void SetOutput(string providerName, int index, bool value)
        {
            if (digitalOutputDictionary == null)
                digitalOutputDictionary = GetDigitalOutputsIODictionary();
            digitalOutputDictionary[providerName][index].Write(value);
        }

        // checks if the value of a digit input matches with the given value. not the cleanest way, but cleanly handling it would demand a full test-framework
        public bool? CheckInput(string providerName, int index, bool value)
        {
            if (digitalInputDictionary == null)
                digitalInputDictionary = GetDigitalInputsIODictionary();
            if (digitalInputDictionary != null && digitalInputDictionary.TryGetValue(providerName, out var digitalIOList))
            {
                if (index >= 0 && index < digitalIOList.Count)
                {
                    return digitalIOList[index].Read() == value;
                }
            }
            return null;
        }
        #endregion

        #region IIOProvider implementation, for always-running non-macro'ed non-scripted usage

        /// <summary>
        /// Maps each provider's TypeName to its outputs; if two providers share a type name, the
        /// later one overwrites the earlier.
        /// </summary>
        Dictionary<string, List<IDigitalOutput>> GetDigitalOutputsIODictionary()
        {

            // Only a null list throws; an empty list yields an empty dictionary, after which every
            // lookup by name fails.
            var providerList = GetAllDigitalIOProviders();
            if (providerList == null)
            {
                throw new CoreCondorSigmaException("No DigitalIO providers", ApplicationErrors.DigitalIONoProviders);
            }

            var returnDictionary = new Dictionary<string, List<IDigitalOutput>>();
            foreach (var provider in providerList)
            {
                returnDictionary[provider.TypeName] = provider.GetAllOutputs();
            }
            return returnDictionary;
        }

        /// <summary>
        /// Built the same way as the output dictionary, with the same overwrite rule for repeated
        /// type names.
        /// </summary>
        Dictionary<string, List<IDigitalInput>> GetDigitalInputsIODictionary()
        {

            var providerList = GetAllDigitalIOProviders();
            if (providerList == null)
            {
                throw new CoreCondorSigmaException("No DigitalIO providers", ApplicationErrors.DigitalIONoProviders);
            }

            var returnDictionary = new Dictionary<string, List<IDigitalInput>>();
            foreach (var provider in providerList)
            {
                returnDictionary[provider.TypeName] = provider.GetAllInputs();
            }
            return returnDictionary;
        }

        /// <summary>
        /// Linear search that returns the first provider with an exactly matching (case-sensitive)
        /// type name.
        /// </summary>
        private IDigitalIOProvider GetProvider(string providerName)
        {
            foreach (var provider in GetAllDigitalIOProviders())
            {
                if (provider.TypeName == providerName)
                {
                    return provider;
                }
            }

            throw new CoreCondorSigmaException("Cannot find DigitalIO provider named '" + providerName + "'", ApplicationErrors.DigitalIOProviderNotFound);
        }
        #endregion

        /// <summary>
        /// Translates the external platform's four axes one-to-one onto tester axes. Any other
        /// value throws IndexOutOfRangeException naming the calling function.
        /// </summary>
        private static MotionAxes HFMotionAxesIdToTesterMotionAxesId(ExternalMotionPlatformMotionAxes motionAxis)
        {
            switch (motionAxis)
            {
                case ExternalMotionPlatformMotionAxes.X:
                    return MotionAxes.X;
                case ExternalMotionPlatformMotionAxes.Y:
                    return MotionAxes.Y;
                case ExternalMotionPlatformMotionAxes.Z:
                    return MotionAxes.Z;
                case ExternalMotionPlatformMotionAxes.P:
                    return MotionAxes.P;
                default:
                    throw new IndexOutOfRangeException(
                        $"{Utils45.GetNameOfCallingFunction()}: {motionAxis} cannot be mapped onto a tester-axis id.");
            }
        }
    }
}
