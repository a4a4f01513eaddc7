using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
  /// <summary>
  /// This interface defines the contact between PerformMeasurement and IMachineParameters (aka MachineParameters).
  /// It also may contain other things, e.g. configuration for Wpf.
  /// See also IMachineParametersSensorsWithFilters
  /// </summary>
  public interface IMachineParametersCamera
  {
    string PictureDir { get; }
    string FiducialDir { get; }
    /// <summary>
    /// Read-only flag, and GetPictureExtension is the call that returns the extension.
    /// </summary>
    bool IsPictureFormatPng { get; }


    /// <summary>
    /// Used to save pictures of machine, or to load fiducial parameters
    /// </summary>
    string GetPictureExtension();

    /// <summary>
    /// suggest filename using date and time as well as PictureDir and PictureExtension
    /// </summary>
    string SuggestMediaFilename();

    /// <summary>
    /// Window placement is stored per camera, keyed by the camera serial number.
    /// </summary>
    WINDOWPLACEMENT GetCameraSpecificWindowPlacement(string cameraSerialNumber);
    void SetCameraSpecificWindowPlacement(string cameraSerialNumber, WINDOWPLACEMENT windowPlacement);
  }
}
