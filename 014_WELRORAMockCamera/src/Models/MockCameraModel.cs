/*
 * Holds the mock camera's editable settings as bindable properties for the parameters view, and is
 * the object written to and read from the per-serial JSON file. Resolution and field of view set
 * the mm-per-pixel scale, and the camera position places the view in the source image.
 */
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.Mock.Camera.Models
{
  public class MockCameraModel:BindableBase
  {
    /// <summary>
    /// The frame loop starts only when this is true and both axes are attached.
    /// </summary>
    private bool _cameraTaskOn = true;
    private double _cameraTaskCycleTime = 0.1; //Seconds
    private int _resolutionWidth = 400;        // Pixels in X direction
    private int _resolutionHeight = 400;       // Pixels in Y direction 
    private double _fovWidth = 0.002;          // Mm
    private double _fovHeight = 0.002;         // Mm
    private double _cameraPositionX = 0.12;    // Camera position X in the bitmap. Mm
    private double _cameraPositionY = 0.08;    // Camera position Y in the bitmap. Mm
    /// <summary>
    /// Empty selects the first embedded PNG instead of a file.
    /// </summary>
    private string _selectedBitmap = "";
    /// <summary>
    /// Black gives a black background and otherwise white; if both flags are loaded as true, white
    /// is cleared.
    /// </summary>
    private bool _isBackgroundBlack = true;
    private bool _isBackgroundWhite;

    public bool CameraTaskOn
    {
      get => _cameraTaskOn;
      set => SetProperty(ref _cameraTaskOn, value);
    }

    public double CameraTaskCycleTime
    {
      get => _cameraTaskCycleTime;
      set => SetProperty(ref _cameraTaskCycleTime, value);
    }
    
    public int ResolutionWidth
    {
      get => _resolutionWidth;
      set => SetProperty(ref _resolutionWidth, value);
    }

    public int ResolutionHeight
    {
      get => _resolutionHeight;
      set => SetProperty(ref _resolutionHeight, value);
    }

    public double FoVWidth
    {
      get => _fovWidth;
      set => SetProperty(ref _fovWidth, value);
    }

    public double FoVHeight
    {
      get => _fovHeight;
      set => SetProperty(ref _fovHeight, value);
    }

    #region Testing

    /// <summary>
    /// In mm; half the field of view is subtracted from it to find the left edge of the view.
    /// </summary>
    public double CameraPositionX
    {
      get => _cameraPositionX;
      set => SetProperty(ref _cameraPositionX, value);
    }

    /// <summary>
    /// In mm; half the field of view is added to it, because image rows run opposite to stage Y.
    /// </summary>
    public double CameraPositionY
    {
      get => _cameraPositionY;
      set => SetProperty(ref _cameraPositionY, value);
    }

    public string SelectedBitmapFile
    {
      get => _selectedBitmap;
      set => SetProperty(ref _selectedBitmap, value);
    }

    public bool IsBackgroundBlack
    {
      get => _isBackgroundBlack;
      set => SetProperty(ref _isBackgroundBlack, value);
    }

    public bool IsBackgroundWhite
    {
      get => _isBackgroundWhite;
      set => SetProperty(ref _isBackgroundWhite, value);
    }

    #endregion
  }
}
