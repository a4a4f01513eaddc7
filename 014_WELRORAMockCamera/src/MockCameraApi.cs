/*
 * Simulates a camera by cutting a window out of a large source image, placed according to the
 * current positions of two linear axes. InitializeCamera creates the JSON serializer, then loads
 * the image and, when a serial number is set, loads the per-serial configuration and starts a
 * background loop that raises NewBitmapArrived every cycle. The parameters screen stops that loop
 * while it is open, and on unload reloads the image, restarts the loop and saves the model. The
 * loop thread and the UI thread share the source bitmap, and _lockObject guards reads and
 * replacements of it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELRORA.CameraUtils;
using WELRORA.Mock.Camera.Models;
using WELRORA.Mock.Camera.Properties;
using WELRORA.Mock.Camera.Views;
using WELRORA.NuGet.MVVM.Commands;
using WELRORA.NuGet.SerializationService.Helper;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.NuGet.InfrastructureModels;
using Image = System.Drawing.Image;
using Point = System.Drawing.Point;

namespace WELRORA.Mock.Camera
{
  /// <summary>
  /// Most hardware members return fixed values or do nothing; the real behaviour lives in image
  /// loading, configuration persistence and the frame loop.
  /// </summary>
  public class MockCameraApi : BindableBase, IMockCameraApi
  {
    private ISerializationServiceUi _serializer;
    private IAxisLinear _xAxis;
    private IAxisLinear _yAxis;

    /// <summary>
    /// Each serial number gets its own file in this folder, e.g. "configuration_MOCK1.json".
    /// </summary>
    private string _configurationFolder = Path.Combine(UtilsManaged.Utils.BaseDir, "MockCameraApi", "Configuration");
    private string _configurationFileName = "configuration";
    private string _configurationFileExt = ".json";

    /// <summary>
    /// Source image that frames are sampled from; replaced under _lockObject while the frame loop
    /// may be reading it.
    /// </summary>
    private Bitmap _bitmap;
    
    // Work area in mm
    private double _workAreaX;
    private double _workAreaY;

    /// <summary>
    /// Polled by CameraTask once per cycle, so a stop takes effect only after the current frame and
    /// sleep finish.
    /// </summary>
    private bool _cancelled;
    /// <summary>
    /// Serializes GetPixel reads against the bitmap swap in OnCameraParametersScreenUnloaded.
    /// </summary>
    private object _lockObject = new object();
    private Color _backgroundColor = Color.Black;

    public MockCameraModel MockCameraModel { get; set; } = new MockCameraModel();

    public string Name => "Mock camera";
    public string Description => "A mock camera";
    private string _serialNumber = "";

    public string SerialNumber
    {
      get => _serialNumber;
      private set => SetProperty(ref _serialNumber, value);
    }

    public bool IsRecording => false;
    public bool FixedFieldOfView => true;
    /// <summary>
    /// Built on every access from the current model, so it follows configuration reloads and edits.
    /// </summary>
    public Point Resolution => new Point(MockCameraModel.ResolutionWidth, MockCameraModel.ResolutionHeight);
    public System.Windows.Point FoV => new System.Windows.Point(MockCameraModel.FoVWidth, MockCameraModel.FoVHeight);
    public System.Windows.Point FoVFactor => new System.Windows.Point(1.0, 1.0);
    public double FrameRate => 20.0;
    public double FocalDepth => 0.0;
    public AutoResetEvent ExposureTimeSetFinished { get; } = new AutoResetEvent(false);
    public double TravelDistanceFindFocus { get; set; }
    public bool FindFocusBeforeTakePicture => false;
    public int NrOfPicturesPerTravelDistance { get; set; }
    public bool FlipX => false;
    public bool FlipY => false;
    public bool FitImage { get; set; } = true;
    public bool AllowShowToolOverlay { get; set; } = true;
    public bool ShowToolOverlay { get; set; } = true;

    private Rectangle? _focusArea = new Rectangle(0, 0, 100, 200);

    public Rectangle? FocusArea
    {
      get => _focusArea;
      set => _focusArea = value;
    }
    public UIElement UserControl => null;
    public ICommand BrowseBitmapImageCommand { get; set; }
    public ICommand StartCameraTaskCommand { get; set; }
    public ICommand StopCameraTaskCommand { get; set; }

    #region Events

    public event EventHandler<NewBitmapEventArgs> NewBitmapArrived;
    public event EventHandler ResolutionChanged;
    public event EventHandler FocusAreaChanged;

    #endregion

    #region Public Functions

    /// <summary>
    /// Order matters: the serializer must exist before LoadConfiguration, and the image is loaded
    /// again once the stored model replaces the default one. With an empty serial number no file is
    /// read and the frame loop is not started.
    /// </summary>
    public void InitializeCamera(IAxisLinear xAxis, IAxisLinear yAxis)
    {
      _serializer = new SerializationServiceUi();
      _serializer.Initialize(SerializationType.Json);
      _xAxis = xAxis;
      _yAxis = yAxis;
      // The bitmap and work area are computed from the default model first, and computed again
      // after LoadConfiguration replaces it.
      _bitmap = LoadBitmap();
      InitializeCommands();
      if (!string.IsNullOrEmpty(SerialNumber))
      {
        LoadConfiguration();
        _bitmap = LoadBitmap();
        ApplyConfiguration();
      }
    }

    /// <summary>
    /// Sets the serial number first so the shared initializer loads the matching configuration
    /// file.
    /// </summary>
    public void InitializeCamera(string serialNumber, IAxisLinear xAxis, IAxisLinear yAxis)
    {
      SerialNumber = serialNumber;
      InitializeCamera(xAxis, yAxis);
    }

    private void InitializeCommands()
    {
      BrowseBitmapImageCommand = new RelayCommand(BrowseBitmapImage);
      StartCameraTaskCommand = new RelayCommand(() => { MockCameraModel.CameraTaskOn = true; });
      StopCameraTaskCommand = new RelayCommand(() => { MockCameraModel.CameraTaskOn = false; });
    }

    private void BrowseBitmapImage()
    {
      // An empty result means the dialog was cancelled, and the current selection is kept.
      string selectedFile = UtilsManaged.Utils.GetFilePathDialog("Select camera image", "PNG File|*.png*", "*.png*", true);
      if (!string.IsNullOrEmpty(selectedFile))
      {
        MockCameraModel.SelectedBitmapFile = selectedFile;
      }
    }

    private void SaveConfiguration()
    {
      // Writes the whole current model, overwriting any existing file for this serial number.
      var filePath = Path.Combine(_configurationFolder, $"{_configurationFileName}_{SerialNumber}{_configurationFileExt}");
      _serializer.Serialize(filePath, MockCameraModel);
    }

    private void LoadConfiguration()
    {
      var filePath = Path.Combine(_configurationFolder, $"{_configurationFileName}_{SerialNumber}{_configurationFileExt}");
      if (!Directory.Exists(_configurationFolder))
      {
        Directory.CreateDirectory(_configurationFolder);
      }

      // A missing file is first written with the current (default) model, so the deserialization
      // below always has a file to read.
      if (!File.Exists(filePath))
      {
        SaveConfiguration();
      }

      MockCameraModel = _serializer.Deserialize<MockCameraModel>(filePath);
      // Both background flags set is resolved in favour of black and written back, so the stored
      // file stays consistent.
      if (MockCameraModel.IsBackgroundBlack && MockCameraModel.IsBackgroundWhite)
      {
        MockCameraModel.IsBackgroundWhite = false;
        SaveConfiguration();
      }
    }

    /// <summary>
    /// Prefers the user-selected file and falls back to the first embedded PNG; the work area is
    /// only updated when an image was found.
    /// </summary>
    private Bitmap LoadBitmap()
    {
      Bitmap bitmap = null;
      if (!string.IsNullOrEmpty(MockCameraModel.SelectedBitmapFile))
      {
        // Copying into a new Bitmap and disposing the file-backed one releases the GDI+ file lock,
        // so the file can be replaced while the camera runs.
        using (Bitmap tmp = new Bitmap(MockCameraModel.SelectedBitmapFile))
        {
          bitmap = new Bitmap(tmp);
        }
      }

      if (bitmap == null)
      {
        bitmap = LoadBitmapFromEmbeddedResource();
      }
      
      // Initialize pixelsize
      // Real working area is smaller
      if (bitmap != null)
      {
        // Example: a 4000 px wide image, 400 px resolution and 0.002 mm field of view give 4000 /
        // 400 × 0.002 = 0.02 mm.
        _workAreaX = (double)bitmap.Width / Resolution.X * MockCameraModel.FoVWidth;
        _workAreaY = (double)bitmap.Height / Resolution.Y * MockCameraModel.FoVHeight;
      }
      return bitmap;
    }

    private Bitmap LoadBitmapFromEmbeddedResource()
    {
      Bitmap bitmap = null;
      var assembly = Assembly.GetAssembly(GetType());
      var resources = assembly?.GetManifestResourceNames() ?? Array.Empty<string>();
      foreach (var resource in resources)
      {
        // Takes the first manifest resource ending in ".png", in the order the assembly reports
        // them; other resources are skipped.
        if (resource.EndsWith(".png"))
        {
          var stream = assembly?.GetManifestResourceStream(resource);
          // A Bitmap built from a stream needs that stream to stay open for its lifetime under
          // GDI+.
          bitmap = stream == null ? null : new Bitmap(stream);
          break;
        }
      }

      return bitmap;
    }

    public void SanityCheck()
    {
    }

    public void ReportConfiguration(System.Xml.XmlWriter writer)
    {
    }

    public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
    {
      throw new NotImplementedException("This is intentionally not implemented.");
    }

    public void Initialize(CancellationToken cancellationToken)
    {
    }

    public bool CheckConditionsForFindingFoV()
    {
      return true;
    }

    /// <summary>
    /// Changing the field of view changes the mm-per-pixel scale, so the work area is recomputed
    /// from the current image before the model is saved.
    /// </summary>
    public void StoreMaxFoV(double x, double y)
    {
      MockCameraModel.FoVWidth = x;
      MockCameraModel.FoVHeight = y;

      // Real working area is smaller
      _workAreaX = (double)_bitmap.Width / Resolution.X * MockCameraModel.FoVWidth;
      _workAreaY = (double)_bitmap.Height / Resolution.Y * MockCameraModel.FoVHeight;

      SaveConfiguration();
    }

    public bool FieldOfViewHasBeenSet()
    {
      return true;
    }

    public void GetPixelSizes(out double pixelSizeX, out double pixelSizeY)
    {
      // With defaults, 0.002 mm / 400 px = 0.000005 mm per pixel in each direction.
      pixelSizeX = MockCameraModel.FoVWidth / Resolution.X;
      pixelSizeY = MockCameraModel.FoVHeight / Resolution.Y;
    }

    public void GetResolution(out int width, out int height)
    {
      width = Resolution.X;
      height = Resolution.Y;
    }

    /// <summary>
    /// Coordinates outside the source image yield the configured background colour instead of an
    /// exception, so the view can extend past the image edges.
    /// </summary>
    private Color GetPixel(int x, int y)
    {
      lock (_lockObject)
      {
        if (x < 0 || x >= _bitmap.Width)
        {
          return _backgroundColor;
        }

        if (y < 0 || y >= _bitmap.Height)
        {
          return _backgroundColor;
        }

        return _bitmap.GetPixel(x, y);
      }
    }

    /// <summary>
    /// Requires both axes to be set, because their absolute positions locate the window in the
    /// source image.
    /// </summary>
    private Bitmap GetBitMapUnderCamera()
    {
      Bitmap bitmapUnderCamera = new Bitmap(Resolution.X, Resolution.Y);
      
      // mm per pixel
      double cameraPixelSizeX = MockCameraModel.FoVWidth / (double)MockCameraModel.ResolutionWidth;
      // With defaults, 0.002 / 400 = 0.000005 mm per pixel on both axes.
      double cameraPixelSizeY = MockCameraModel.FoVHeight / (double)MockCameraModel.ResolutionHeight;

      // Get the camera position in the bitmap (according to the xy-stage position)
      double cameraSourceX = MockCameraModel.CameraPositionX - MockCameraModel.FoVWidth / 2.0;
      // X is shifted left by half the field of view, while Y is shifted up by half, because image
      // rows grow in the opposite direction to the stage Y axis.
      double cameraSourceY = MockCameraModel.CameraPositionY + MockCameraModel.FoVHeight / 2.0;
      double xyStagePositionX = _xAxis.AbsPosition;
      double xyStagePositionY = _yAxis.AbsPosition;

      // Example with defaults and the stage at 0: X gives 0.119 / 0.000005 ≈ 23800 px and Y gives
      // 0.081 / 0.000005 ≈ 16200 px; the int cast truncates toward zero.
      int xOriginLocationInPx = (int)((cameraSourceX - xyStagePositionX) / cameraPixelSizeX);
      int yOriginLocationInPx = (int)((cameraSourceY - xyStagePositionY) / cameraPixelSizeY);

      for (int x = 0; x < Resolution.X; x++)
      {
        for (int y = 0; y < Resolution.Y; y++)
        {
          // Stage Y is subtracted from the row index while stage X is added to the column index.
          // With the default origin of about 16200, every row index is negative, so the whole
          // frame is background.
          bitmapUnderCamera.SetPixel(x, y, GetPixel(x + xOriginLocationInPx, y - yOriginLocationInPx));
        }
      }
      
      return bitmapUnderCamera;
    }
    
    /// <summary>
    /// Runs on a thread-pool task. Each frame is a new bitmap timestamped with local time, and the
    /// event is raised on this background thread.
    /// </summary>
    private void CameraTask()
    {
      while (!_cancelled)
      {
        Bitmap bitmapUnderCamera = GetBitMapUnderCamera();
        NewBitmapArrived?.Invoke(this, new NewBitmapEventArgs(bitmapUnderCamera, DateTime.Now));
        // The cycle time is in seconds; the default of 0.1 sleeps for 100 ms.
        Thread.Sleep((int)(MockCameraModel.CameraTaskCycleTime * 1000));
      }
    }

    public UIElement GetUIElementCameraPreview(IFiducialRecognitionHostWindow fiducialRecognitionHostWindow = null, IAngleProvider angleProvider = null)
    {
      UserControlCameraPreviewer cameraPreviewer = new UserControlCameraPreviewer(this, fiducialRecognitionHostWindow, angleProvider, null);
      // The handler only detaches itself, so the previewer does not stay subscribed after it
      // unloads.
      cameraPreviewer.Unloaded += Previewer_Unloaded;
      return cameraPreviewer;
    }

    private void Previewer_Unloaded(object sender, RoutedEventArgs e)
    {
      ((UserControlCameraPreviewer)sender).Unloaded -= Previewer_Unloaded;
    }

    public UIElement GetUIElement_Exposure_Lights_Resolution()
    {
      return null;
    }

    public UIElement GetUIElementCameraParameters(IUserRightsEvaluator userRightsEvaluator)
    {
      var cameraParameters = new UserControlCameraParameters{DataContext = this};
      // Stops frame generation while parameters are being edited; the loop ends after its current
      // cycle.
      StopCameraTask();
      cameraParameters.Unloaded += OnCameraParametersScreenUnloaded;
      return cameraParameters;
    }

    private void OnCameraParametersScreenUnloaded(object sender, RoutedEventArgs e)
    {
      ((UserControlCameraParameters)sender).Unloaded -= OnCameraParametersScreenUnloaded;
      // The frame loop may be calling GetPixel, so the image is swapped under the same lock.
      lock (_lockObject)
      {
        _bitmap = LoadBitmap();
      }
      // Restarts the frame loop if it is enabled, then saves the edited model.
      ApplyConfiguration();
      SaveConfiguration();
    }

    private void ApplyConfiguration()
    {
      _backgroundColor = MockCameraModel.IsBackgroundBlack ? Color.Black : Color.White;
      // Without both axes no frame can be computed, so the loop is started only when both are
      // present and the model enables it.
      if (_xAxis != null && _yAxis != null && MockCameraModel.CameraTaskOn)
      {
        StartCameraTask();
      }
    }

    private void StartCameraTask()
    {
      _cancelled = false;
      // Each call starts a new loop task that shares the single _cancelled flag.
      Task.Factory.StartNew(CameraTask);
    }

    private void StopCameraTask()
    {
      _cancelled = true;
    }

    /// <summary>
    /// Computes a frame synchronously from the current axis positions, independent of the
    /// background loop.
    /// </summary>
    public Bitmap TakePicture()
    {
      return GetBitMapUnderCamera();
    }

    public void TakePicture(string path)
    {
      TakePicture().Save(path);
    }

    public Bitmap TakePictureFocusArea()
    {
      throw new NotImplementedException("This is intentionally not implemented");
    }

    /// <summary>
    /// Returns the requested state unchanged.
    /// </summary>
    public bool EnableAutoBrightness(bool enable)
    {
      return enable;
    }

    public void StartRecordingVideo(string path)
    {
    }

    public void StopRecordingVideo()
    {
    }

    public void ApplyExposureParameters(byte[] exposureParameters)
    {
    }

    /// <summary>
    /// Returns ten zero bytes as the exposure parameters.
    /// </summary>
    public byte[] GetExposureParameters()
    {
      return new byte[10];
    }

    public void LightsOn(bool on)
    {
    }

    public void ToggleLight()
    {
    }

    public void SaveCameraParametersToBuiltInStorage()
    {
    }

    public void Backup(string directory)
    {
    }

    public void CheckFindFocusParameters()
    {
      throw new NotImplementedException("This is intentionally not implemented.");
    }

    public void CorrectPixelLocationsFiducialsForFlipping(ref double fiducialLocationXInPixels, ref double fiducialLocationYInPixels)
    {
      // Mock camera does not need to correct for flipping
    }

    public void CorrectPositionUnderCameraForFlipping(out bool negateX, out bool negateY)
    {
      negateX = false;
      negateY = false;
    }

    #endregion
  }
}
