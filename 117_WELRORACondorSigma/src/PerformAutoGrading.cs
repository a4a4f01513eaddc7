/*
 * Grades a part from a camera picture. The picture is saved to the image service's working image
 * path, a stored image-processing program is run on it, and the value of the first "Percentage"
 * measurement is kept in Percentage. The image service is a static property, so every instance
 * uses the same service. The public methods write ImageProcessingProgram before they call
 * ShowAutoGradingMonitor or ShowEditControl, which read it. The editing methods return an
 * ImageProcessingResult whose EditedProgram is the program passed in unless the editor returns a
 * new one.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using WELRORA.CondorSigma.Helper;
using WELRORA.CondorSigma.ViewModels;
using WELRORA.ImageProcessing;
using WELRORA.ImageProcessing.ServiceUI;
using WELRORA.MoveApi;
using WELRORA.NuGet.Lights.Common;
using WELRORA.NuGet.CameraService.Common;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using WELRORA.CameraService.BackwardsCompatibility;

namespace WELRORA.CondorSigma
{
    public class PerformAutoGrading: SimpleINotifyPropertyChangedImplementation
    {

        #region proterties

        /// <summary>
        /// Static, so one service is shared by every instance. ShowAutoGradingMonitor,
        /// ShowEditControl and the first GetAutoGradingPercentageAsync overload check it for null
        /// before use.
        /// </summary>
        public static IImageProcessingServiceUI ImageprocessingService { set; get; }

        /// <summary>
        /// Program given to the image service. The public methods set it before the monitor or
        /// editor reads it, and ShowEditControl replaces it with the editor's result when there is
        /// one.
        /// </summary>
        public Byte[] ImageProcessingProgram { get; set; }

        /// <summary>
        /// Grading result. It stays null until a "Percentage" measurement is found. The
        /// picture-taking overload resets it first; the other overload does not, so an earlier
        /// value can remain.
        /// </summary>
        public Byte? Percentage { get; set; }

        #endregion


        #region constructors

        public PerformAutoGrading()
        {
            Percentage = null;
        }


        #endregion

        #region private method

        /// <summary>
        /// Overwrites the working picture that the monitor and editor read. Returns that path, or
        /// returns null after an error box when no file exists there after the save.
        /// </summary>
        private async Task<string> MakePictureForAutoGradingAsync(Window parentWindow, ICameraServiceUi currentCameraApi)
        {
            string picturePath = ImageprocessingService.GetHalconImagePath();
            // ConfigureAwait(false) lets the rest of this method, including the message box,
            // continue on a thread-pool thread instead of the caller's context.
            await currentCameraApi.SaveCameraPictureAsync(this, picturePath, currentCameraApi.GetDefaultImageFormat()).ConfigureAwait(false);

            if (!File.Exists(picturePath))
            {
                Utils.MessageBoxImpl.MessageBoxShow(parentWindow, "No picture is stored at " + picturePath + ".",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
            return picturePath;
        }

        /// <summary>
        /// Opens the service's monitor on the working picture, runs ImageProcessingProgram on it
        /// and keeps the first "Percentage" value. It does nothing, and Percentage is left
        /// unchanged, when the service is null or no picture file exists.
        /// </summary>
        private void ShowAutoGradingMonitor(string gradingtext, string measurementtext)
        {
            if (ImageprocessingService != null)
            {
                string picturePath = ImageprocessingService.GetHalconImagePath();

                if (File.Exists(picturePath))
                {
                    ImageprocessingService.ImageProcessingMonitor(true);

                    ImageprocessingService.SetImageProcessingMonitorTitle("Image processing monitor for measurement '" + measurementtext + "' and grading " + gradingtext);
                    IImageMeasurementToolkitData? md = ImageprocessingService.ExecuteAOIAnalyse(picturePath, ImageProcessingProgram ,true).FirstOrDefault(m => m.Type == "Percentage");

                    if (md != null)
                    {
                        // Convert.ToByte throws an OverflowException for values outside 0 to 255.
                        Percentage = Convert.ToByte(md.Value);
                    }
                }
            }
        }


        #endregion


        #region public methods

        /// <summary>
        /// Grades the picture already at the working path without taking a new one. The returned
        /// Task is already completed, so all work runs synchronously. When the service is null, the
        /// program is cleared and nothing else happens.
        /// </summary>
        public Task GetAutoGradingPercentageAsync(byte[] currentProgram, string gradingtext, string measurementtext)
        {
            ImageProcessingProgram = null;

            if (ImageprocessingService != null)
            {
                ImageProcessingProgram = currentProgram;
                ShowAutoGradingMonitor(gradingtext, measurementtext);
            }



            return Task.CompletedTask;
        }

        /// <summary>
        /// A null stagePosition returns before any state is touched. Later failures return after
        /// the program and Percentage have been reset, so Percentage is null after a failed check.
        /// </summary>
        public async Task GetAutoGradingPercentageAsync(Window parentWindow, ITester tester, byte[] currentProgram, StagePosition? stagePosition, byte[] camerasettings, string gradingtext, string measurementtext)
        {
            if (stagePosition == null)
            {
                return;
            }


            ImageProcessingProgram = null;

            Percentage = null;

            // The tester must already be at the required position. This method does not move it;
            // it only reports the mismatch.
            if (tester.CurrentStagePosition != stagePosition)
            {
                Utils.MessageBoxImpl.MessageBoxShow(parentWindow, $"Camera stage position not correct. " +
                    $"Current stage position is {tester.CurrentStagePosition}, required is {stagePosition}",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }


            ICameraServiceUi? currentCameraApi = tester.CameraFromStagePosition(stagePosition.Value);
            if (currentCameraApi == null)
            {
                Utils.MessageBoxImpl.MessageBoxShow(parentWindow, $"No camera at current stage position {tester.CurrentStagePosition}",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }


            ImageProcessingProgram= currentProgram;

            // ShowAutoGradingMonitor reads the working path again and does its own File.Exists
            // test. If no picture was stored, the null result here just leads to the monitor doing
            // nothing.
            string picturePath = await MakePictureForAutoGradingAsync(parentWindow, currentCameraApi).ConfigureAwait(false);


            ShowAutoGradingMonitor(gradingtext, measurementtext);

        }



        /// <summary>
        /// editedProgram starts as the current program and is then replaced by the editor's result;
        /// when the editor returns nothing, the current program is kept.
        /// </summary>
        private void ShowEditControl(Window parentWindow, string picturePath, byte[] currentProgram, out byte[] editedProgram)
        {
            // This default means every way out of the method has assigned the out parameter,
            // including a null service.
            editedProgram = currentProgram;


            if (ImageprocessingService != null)
            {
                // Set before the dispatcher action so that the editor opens on the current
                // program.
                ImageProcessingProgram = currentProgram;
                Byte[]? program =null;

                // The lambda writes the captured program variable. The next step reads whatever
                // value the action has set by the time the call returns.
                TaskServices.PerformInvokeDispatcherAction(() =>
                {
                    program = ImageprocessingService.OpenAOIMeasurementsEditor(picturePath, ImageProcessingProgram);
                    if (program != null)
                    {
                        ImageProcessingProgram = program;
                    }
                }, "ShowEditControl", true);
                // A null result from the editor keeps currentProgram.
                editedProgram = program ?? currentProgram;


            }
        }

        /// <summary>
        /// Copies a given picture to the working path and opens the editor on it. StagePosition is
        /// fixed to AOI and there are no camera parameters. The input program comes back unchanged
        /// when the picture path is null or empty.
        /// </summary>
        public Task<ImageProcessingResult> CreateOrEditImageProcessForGradingAsync(Window parentWindow, byte[] currentProgram, string currentPicturePath)
        {
            ImageProcessingResult imageProcessingResult = new ImageProcessingResult()
            {
                EditedProgram = currentProgram,
                StagePosition = StagePosition.AOI,
                CameraParameters = null
            };
            
            // This checks the instance's ImageProcessingProgram, which earlier calls set, and not
            // the currentProgram argument.
            if (ImageProcessingProgram == null)
            {
                return Task.FromResult(imageProcessingResult);
            }

            string imageDocpath = ImageprocessingService.GetHalconImagePath();
            if (!string.IsNullOrEmpty(currentPicturePath))
            {
                // File.Copy without overwrite throws when the target exists, so the old working
                // picture is deleted first.
                if (File.Exists(imageDocpath))
                {
                    File.Delete(imageDocpath);
                }
                
                File.Copy(currentPicturePath, imageDocpath);
                if (File.Exists(imageDocpath))
                {
                    byte[] editedProgram;
                    ShowEditControl(parentWindow, imageDocpath, currentProgram, out editedProgram);
                    imageProcessingResult.EditedProgram= editedProgram;
                }
            }
            return Task.FromResult(imageProcessingResult);
        }

        /// <summary>
        /// Takes a new picture at the tester's current position and opens the editor on it. When no
        /// camera is found, the result keeps the input program and null camera parameters, and an
        /// error box is shown.
        /// </summary>
        public async Task<ImageProcessingResult> CreateOrEditImageProcessForGradingAsync(
            ITester tester, Window parentWindow, byte[] currentProgram)
        {
            ImageProcessingResult imageProcessingResult = new ImageProcessingResult()
            {
                CameraParameters = null,
                StagePosition =tester.CurrentStagePosition,
                EditedProgram = currentProgram
            };

            ICameraServiceUi? cameraApi = tester.CameraFromStagePosition(imageProcessingResult.StagePosition);
            if (cameraApi == null)
            {
                Utils.MessageBoxImpl.MessageBoxShow(parentWindow, $"No camera at current stage position {tester.CurrentStagePosition}",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return imageProcessingResult;
            }

            imageProcessingResult.CameraParameters = cameraApi.GetExposureParameters();


            string pictureDocPath = await MakePictureForAutoGradingAsync(parentWindow, cameraApi).ConfigureAwait(false);
            byte[] editedProgram;
            // pictureDocPath is null when no picture was stored, and it is passed to the editor as
            // it is.
            ShowEditControl(parentWindow, pictureDocPath, currentProgram, out editedProgram);
            imageProcessingResult.EditedProgram = editedProgram;
            return imageProcessingResult;
        }

        #endregion

    }
}
