/*
 * Takes one camera picture during an automation run and then returns the stage to Unload1. It
 * resolves the camera from the stage position in RunSettings, moves there when needed, optionally
 * refocuses, and saves the image to the given path. Failures become RunAutomationException types
 * carrying automation error codes, and any file left at the path is deleted.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace AutomationModel.Services
{
    /// <summary>
    /// Empty marker type; an instance is passed as the feedback object when the picture is saved.
    /// </summary>
    internal class TakePictureDuringAutomation { }

    public static class TakePictureDuringAutomationService
    {
        public static async Task TakePictureAsync(ITester tester, string pathName, RunSettings runSettings,
            Position toolPosition = null, bool moveToStagePosition = true)
        {
            // A null tool position falls back to the tester's current position, which is later
            // handed to the stage move or to GotoPosition.
            toolPosition ??= tester.GetPosition(false, true);

            if (runSettings.CameraPosition == 0) // Default is 0
            {
                // This writes back into the caller's RunSettings, so later pictures taken with the
                // same settings reuse the resolved position.
                runSettings.CameraPosition = tester.StagePositionForPicturesAfterMeasurement;
            }

            var camera = tester.CameraFromStagePosition(runSettings.CameraPosition);
            if (camera == null)
            {
                // Thrown before the try block, so the finally that returns the stage to Unload1
                // does not run in this case.
                throw new RunAutomationException(
                    $"Camera not available at position {runSettings.CameraPosition}. Please check the automation",
                    AutomationApplicationErrors.NoCameraAtThisStagePosition);
            }

            // Clears any older file first, so an earlier picture at pathName is not mistaken for
            // this one.
            DeleteFileIfExists(pathName);

            try
            {
                camera.ApplyCameraExposure(runSettings.CameraExposure,
                    $"Applying current camera exposure for taking pictures to camera with serial number: {camera.GetSerialNumber()}");

                // The stage stays in place only when the picture is taken at Unload1 and the stage
                // is already there; every other combination moves to the camera position first.
                if (runSettings.CameraPosition != StagePosition.Unload1 || tester.CurrentStagePosition != runSettings.CameraPosition)
                {
                    if (moveToStagePosition)
                    {
                        tester.ToStagePosition(toolPosition, runSettings.CameraPosition, runSettings.SafeZHeight);
                    }

                    if (runSettings.AutoFocus)
                    {
                        var allCameras = tester.GetAllCamerasUsedForComputerVision();
                        // Focus is searched only when some computer-vision camera sits at the
                        // current stage position; with OverruleCameraFocusSettings, the run's
                        // focus-finding model is passed in.
                        if (allCameras != null && allCameras.Any(v =>
                                v.stagePosition == tester.CurrentStagePosition))
                        {
                            if (runSettings.OverruleCameraFocusSettings)
                            {
                                await tester.FindFocusUnconditionallyAsync(camera, runSettings.CancellationToken,
                                    runSettings.CameraFocusFindingModel).ConfigureAwait(false);
                            }
                            else
                            {
                                await tester.FindFocusUnconditionallyAsync(camera, runSettings.CancellationToken)
                                    .ConfigureAwait(false);
                            }
                        }
                    }
                }
                else
                {
                    tester.GotoPosition(toolPosition); // when we are already in measurement position
                }

                // Actually take picture
                var feedback = new TakePictureDuringAutomation();
                await camera.SaveCameraPictureAsync(feedback, pathName, camera.GetDefaultImageFormat())
                    .ConfigureAwait(false);
            }
            catch (OperationCanceledException e)
            {
                // Cancellation is caught before the general handler, so it maps to
                // OperatorCancelRequested rather than TakePictureError.
                DeleteFileIfExists(pathName);
                throw new RunAutomationException("The operation has been canceled manually",
                    AutomationApplicationErrors.OperatorCancelRequested, e);
            }
            catch (Exception e)
            {
                DeleteFileIfExists(pathName);
                throw new ResolvableRunAutomationException("Error during take picture",
                    AutomationApplicationErrors.TakePictureError, e);
            }
            finally
            {
                // Runs after both success and failure, moving the stage to Unload1 from wherever
                // it ended up.
                if (tester.CurrentStagePosition != StagePosition.Unload1)
                {
                    tester.ToStagePosition(tester.GetPosition(), StagePosition.Unload1, runSettings.SafeZHeight);
                }
            }
        }

        private static void DeleteFileIfExists(string filePathName)
        {
            if (File.Exists(filePathName))
            {
                File.Delete(filePathName);
            }
        }
    }
}
