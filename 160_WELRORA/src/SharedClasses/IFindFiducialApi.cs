/*
 * Contract for locating a fiducial with a camera. It applies stored exposure and recognition
 * parameters, takes a picture to get the fiducial's X and Y offset, and steps the Z stage until
 * the fiducial is found. It also supplies the WPF editing control and its progress element.
 * Parameters travel as byte arrays, the same form that IMustBeNotifiedWhenFiducialParametersSaved
 * receives once they are saved.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.AutoFocus.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    public interface IFindFiducialApi
    {
        /// <summary>
        /// Takes the exposure, image and recognition data as opaque byte arrays and reports success
        /// as a bool.
        /// </summary>
        bool ApplyCameraParameters(ICameraServiceUi camera, byte[] exposureParameters, byte[] fiducialImage, byte[] fiducialParameters);
        /// <summary>
        /// Returns the offset as a pair of doubles. By default focus is found before the picture is
        /// taken, optionally guided by a FocusFindingModel.
        /// </summary>
        Task<System.Tuple<double, double>> TakePictureGetOffsetOfFiducialInInMetersAsync(CancellationToken cancellationToken, 
            ICameraServiceUi camera, FocusFindingModel focusFindingModel = null, bool findFocusBeforeTakePicture = true);
        /// <summary>
        /// Blocking search that reports the offsets through out parameters rather than a task, and
        /// can be stopped through the token.
        /// </summary>
        void MoveZStageUntilFiducialFound(CancellationToken cancellationToken, WELRORA.BridgeInterfaces.IFiducialRecognitionApi fiducialRecognitionApi,
            ICameraServiceUi cameraService, out double xOffset, out double yOffset);
        UIElement GetUserControlCameraAndFiducialRecognitionParameters(IUserRightsEvaluator userRightsEvaluator, 
            IMustBeNotifiedWhenFiducialParametersSaved mustBeNotifiedWhenFiducialParametersSaved, bool showFiducial = true, bool showFiducialEditor = true, bool showAngle = false, FocusFindingModel focusFindingModel = null);
        /// <summary>
        /// The fuller overload takes the camera explicitly and makes every display switch
        /// mandatory. Only the focus model stays optional.
        /// </summary>
        UIElement GetUserControlCameraAndFiducialRecognitionParameters(IUserRightsEvaluator userRightsEvaluator, ICameraServiceUi camera,
            IMustBeNotifiedWhenFiducialParametersSaved mustBeNotifiedWhenFiducialParametersSaved, bool showFiducial, bool showFiducialEditor, bool showAngle, bool showCamera, bool allowZoomFit, bool allowTakePicture, bool tableMapMode, FocusFindingModel focusFindingModel = null);
        /// <summary>
        /// Optionally used to display progress bar elsewhere in the application, e.g. in the parent of the user control obtained from the call to GetUserControlCameraAndFiducialRecognitionParameters()
        /// </summary>
        FrameworkElement GetUserControlFiducialRecognitionProgress();
    }
}
