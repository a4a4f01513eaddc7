using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Support sigma for working with multiple cameras. see TC 0801 05.06 TestCase_V1_1.0.1 Multiple Cameras.docx for further informations.
    /// </summary>
    public interface IMoveFromToolToOneOfManyCamerasAndViceVersa
    {
        /// <summary>
        /// User selects a camera, calculates the difference between the optical axis and the selected camera and moves to the current camera-axis
        /// </summary>
        void ToRelCameraPosition(CameraPosition enCameraPosition);

        /// <summary>
        /// Back to tool from camera.
        /// </summary>
        void ToRelToolPosition(CameraPosition enCameraPosition);

        /// <summary>
        /// ToRelToolPosition takes the same camera position as ToRelCameraPosition, so pass the
        /// camera used on the way out to return by the same offset.
        /// </summary>
        UIElement GetUserControlMoveToCamera();
    }
}
