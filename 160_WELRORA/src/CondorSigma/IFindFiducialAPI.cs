using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using System.Threading;
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma
{
  public interface IFindFiducialAPI
  {
    /// <summary>
    /// Walk through all cameras and try to find fiducial in the given picture.
    /// Apply parameters to the given camera, if succeeded.
    /// </summary>
    bool AppliedCameraParameters(ICameraApi camera, byte[] exposureParameters, byte[] fiducialImage, byte[] fiducialParameters);

    /// <summary>
    /// Find the offset of fiducial in the camera's picture.
    /// Set lighting and make autofocus on puff, before making a picture, if indicated.
    /// </summary>
    void TakePictureGetOffsetOfFiducialInInMeters(CancellationToken cancellationToken, ICameraApi camera, out double xOffset, out double yOffset, bool findFocusBeforeTakePicture = true);

    /// <summary>
    /// The fiducial display and editor are on by default and the angle is off. The notified object
    /// receives the saved parameters, bitmap and offsets.
    /// </summary>
    UIElement GetUserControlCameraAndFiducialRecognitionParameters(IUserRightsEvaluator userRightsEvaluator, IMustBeNotifiedWhenFiducialParametersSaved mustBeNotifiedWhenFiducialParametersSaved, bool showFiducial = true, bool showFiducialEditor = true, bool showAngle = false);
    /// <summary>
    /// Returns a separate element for progress, so it can be placed apart from the parameter panel.
    /// </summary>
    FrameworkElement GetUserControlFiducialRecognitionProgress();
  }
}
