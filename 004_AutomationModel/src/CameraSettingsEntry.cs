/*
 * Automation step that stores a camera stage position and an exposure byte array. When executed,
 * it copies both into the active run settings and does nothing else here.
 */
namespace AutomationModel
{
  using System.Windows;
  using System.Xml.Serialization;
  using WELRORA.CondorSigma;
  using WELRORA.SigmaInterfaces;

  /// <summary>
  /// An automation entry indicating to change the camera settings
  /// </summary>
  [System.Serializable]
  public class CameraSettingsEntry : AutomationEntry
  {
    /// <summary>
    /// A new entry starts in the grading position.
    /// </summary>
    private StagePosition _CameraPosition = StagePosition.Grading;

    [System.Xml.Serialization.XmlIgnore]
    public bool SupportEditCamera
    {
      get { return true; }
    }

    [System.Xml.Serialization.XmlIgnore]
    public override string TypeName => Resources.Camera_photo_video;

    /// <summary>
    /// The camera position. This defines if the camera is in picture or grading position.
    /// </summary>
    public StagePosition CameraPosition
    {
      get
      {
        return _CameraPosition;
      }
      set
      {
        if (this._CameraPosition != value)
        {
          this._CameraPosition = value;
          OnPropertyChanged("CameraPosition");
        }
      }
    }

    private byte[] _cameraExposure;
    /// <summary>
    /// The camera exposure
    /// </summary>
    public byte[] CameraExposure
    {
      get
      {
        return _cameraExposure;
      }
      set
      {
        // Unlike CameraPosition, this setter raises PropertyChanged on every assignment, even when
        // the same array is assigned again.
        _cameraExposure = value;
        OnPropertyChanged("CameraExposure");
      }
    }


    public CameraSettingsEntry()
    {
      CommandType = 19;
    }
    public override void Execute(bool safeZHeight = true)
    {
      RunSettings settings = GetActiveRunSettings();
      // Both values are copied as they are; a null exposure is passed through.
      settings.CameraExposure = CameraExposure;
      settings.CameraPosition = CameraPosition;
    }

    public override UIElement GetEditControl()
    {
      return new UserControlEditCameraParameters(this);
    }

    public override string ToString()
    {
      return string.Format("Camera settings entry, Stage position: {0}", CameraPosition);
    }
  }
}
