/*
 * Camera settings: picture and fiducial directories, picture format and extension, suggested media
 * file names, and window placement stored per camera serial number.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses
{
    public interface IMachineParametersCamera
    {
        string PictureDir { get; }
        string FiducialDir { get; }
        bool IsPictureFormatPng { get; }
        string GetPictureExtension();
        string SuggestMediaFilename();
        WINDOWPLACEMENT GetCameraSpecificWindowPlacement(string cameraSerialNumber);
        void SetCameraSpecificWindowPlacement(string cameraSerialNumber, WINDOWPLACEMENT windowPlacement);
    }
}
