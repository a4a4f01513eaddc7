/*
 * Backs a WPF editor that teaches one image-processing test step. It copies the settings of a
 * TestImageProcessingEntry into bindable properties, drives the tester to the camera, start and Z
 * positions, takes pictures and opens the wire-detection editor, then writes the edited values
 * back to the entry. UpdateWithNewCamera or SetSelectedCamera must run before pictures, Analyzed
 * or the camera settings dialog can do anything, because each depends on SelectedCamera. Motion
 * calls share one CancellationTokenSource, whose token is also put into RunSettings. The Z-height
 * methods need _startPointUnderCamera, which only MoveToCameraStagePosition and MoveToStartPoint
 * set, and PrepareImageEditor needs the image path that MakePictureAsync records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AutomationModel.Services;
using AutomationModel.Views;
using WELRORA.AutoFocus.Models;
using WELRORA.AutoFocusService.ServiceUI;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CameraService.UI;
using WELRORA.CameraService.UI.BackwardsCompatibility;
using WELRORA.CameraService.UI.Helper;
using WELRORA.CameraService.UI.Models;
using WELRORA.CameraService.UI.ViewModels;
using WELRORA.CameraService.UI.Views;
using WELRORA.CondorSigma;
using WELRORA.ImageProcessing.ServiceUI;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Lights.UI.Views;
using WELRORA.Lights.UI.ViewModels;
using WELRORA.Wpf.MVVM;
using Trace = System.Diagnostics.Trace;
using WELRORA.BridgeInterfaces;

namespace AutomationModel.ViewModels
{
  /// <summary>
  /// Passed as itself to the image processing service's editor and analysis calls, so that service
  /// reads quadrant, offsets and processing data through the implemented interfaces. Setters also
  /// raise PropertyChanged for derived values such as Analyzed and the pixel offsets whenever an
  /// input they use changes.
  /// </summary>
  public class ViewModelTestImageProcessingEditor : SimpleINotifyPropertyChangedImplementation,
    IContainsImagingProcessData,
    IContainTestQuadrant,
    IImageProsessingTestOffsets,
    IDisposable
  {
    /// <summary>
    /// Preview view model for the selected camera. It is created in UpdateWithNewCamera and handed
    /// to the drawing tools and to the image-format control in ShowCameraSettings.
    /// </summary>
    private ViewModelCameraPreview _viewModelCameraPreview;
    /// <summary>
    /// Created on the first SetCancelationToken call and reused by every later motion call. Dispose
    /// cancels it, which stops any of those operations still running.
    /// </summary>
    private CancellationTokenSource _vmTokenSource;

    private readonly IImageProcessingServiceUI _imageProcessingService;
    /// <summary>
    /// Stage position read from the tester at construction. Close returns to its start point, and
    /// StagePositionChangeRequired compares against it.
    /// </summary>
    private readonly StagePosition _currentStagePosition;

    /// <summary>
    /// Set by MakePictureAsync only when the picture succeeds. PrepareImageEditor does nothing
    /// while it is null or points at a missing file.
    /// </summary>
    private string _imagePath;

    /// <summary>
    /// Absolute tester position at construction, the final target of Close.
    /// </summary>
    private readonly Position _startPosition;
    /// <summary>
    /// Absolute start point while the camera is over it. It is null until MoveToCameraStagePosition
    /// or MoveToStartPoint runs, and the four Z-height methods skip their work while it is null.
    /// </summary>
    private Position _startPointUnderCamera;

    private readonly AutomationModel.Entries.IndexedAutomationEntry _indexedAutomationEntry;
    /// <summary>
    /// Set only when the sample definition's method implements this interface. Otherwise method
    /// parameters are neither shown nor saved.
    /// </summary>
    private readonly IMethodParametersForOneMeasurement _parametersForOneMeasurement;
    private readonly Entries.TestImageProcessingEntry _testImageProcessingEntry;

    private bool _imageProcessEditorEnabled;

    public bool ImageProcessEditorEnabled
    {
      get => _imageProcessEditorEnabled;
      set
      {
        if (_imageProcessEditorEnabled != value)
        {
          _imageProcessEditorEnabled = value;
          OnPropertyChanged(nameof(ImageProcessEditorEnabled));
        }
      }
    }

    public IDictionary<string, Byte[]> ShapeModelDictionary { get; set; }

    public bool SemiAutomatic { get; set; }
    public int Repeat { get; set; }
    public ENPictureModes PictureMode { get; set; }
    public double CorrelationFactor { get; set; }
    public bool Export { get; set; }
    /// <summary>
    /// NaN means no angle has been taught yet. PrepareImageEditor fills it from the first
    /// successful analysis and never overwrites a taught value.
    /// </summary>
    private double _teachedAngle = double.NaN;

    public double TeachedAngle
    {
      get => _teachedAngle;
      set
      {
        if (_teachedAngle != value)
        {
          _teachedAngle = value;
          OnPropertyChanged(nameof(TeachedAngle));
          OnPropertyChanged(nameof(Analyzed));
        }
      }
    }

    private double _distanceFrom;

    /// <summary>
    /// Setting this also recomputes PixelDist with the current PixelSize. A later PixelSize change
    /// leaves PixelDist as it is until DistanceFrom or MakePictureAsync sets it again.
    /// </summary>
    public double DistanceFrom
    {
      get => _distanceFrom;
      set
      {
        if (_distanceFrom != value)
        {
          _distanceFrom = value;
          PixelDist = Entries.TestImageProcessingEntry.FromDistanceToPixels(DistanceFrom, PixelSize);
          OnPropertyChanged(nameof(DistanceFrom));
        }
      }
    }

    private double _offsetX;

    /// <summary>
    /// Stored as a distance. OffsetXInPixels is derived from it with PixelSize, so both
    /// notifications are raised.
    /// </summary>
    public double OffsetX
    {
      get => _offsetX;
      set
      {
        if (_offsetX != value)
        {
          _offsetX = value;
          OnPropertyChanged(nameof(OffsetX));
          OnPropertyChanged(nameof(OffsetXInPixels));
        }
      }
    }

    private double _offsetY;

    public double OffsetY
    {
      get => _offsetY;
      set
      {
        if (_offsetY != value)
        {
          _offsetY = value;
          OnPropertyChanged(nameof(OffsetY));
          OnPropertyChanged(nameof(OffsetYInPixels));
        }
      }
    }

    private double _offsetAngle;

    public double OffsetAngle
    {
      get => _offsetAngle;
      set
      {
        if (_offsetAngle != value)
        {
          _offsetAngle = value;
          OnPropertyChanged(nameof(OffsetAngle));
          OnPropertyChanged(nameof(OffsetAngleInRadials));
        }
      }
    }

    /// <summary>
    /// Defaults to 1e-6 so pixel conversions, and the division in MakePictureAsync, have a non-zero
    /// size before any picture is taken. The setter ignores zero and keeps the last usable size.
    /// </summary>
    private double _pixelSize = 1e-6d;

    public double PixelSize
    {
      get => _pixelSize;
      set
      {
        if (_pixelSize != value && value != 0)
        {
          _pixelSize = value;
          OnPropertyChanged(nameof(PixelSize));
          OnPropertyChanged(nameof(OffsetXInPixels));
          OnPropertyChanged(nameof(OffsetYInPixels));
        }
      }
    }

    public double OffsetXInPixels => Entries.TestImageProcessingEntry.FromDistanceToPixels(OffsetX, PixelSize);

    public double OffsetYInPixels => Entries.TestImageProcessingEntry.FromDistanceToPixels(OffsetY, PixelSize);

    /// <summary>
    /// Angle in radians for the image processing side. The setter converts back and writes
    /// OffsetAngle only if the converted value differs, which raises both notifications through
    /// that setter.
    /// </summary>
    public double OffsetAngleInRadials
    {
      get => Entries.TestImageProcessingEntry.FromAngleToRadians(OffsetAngle);
      set
      {
        if (Entries.TestImageProcessingEntry.FromRadiansToAngle(value) != OffsetAngle)
          OffsetAngle = Entries.TestImageProcessingEntry.FromRadiansToAngle(value);
      }
    }

    /// <summary>
    /// Holds DistanceFrom while SetOffsetsMode is on.
    /// </summary>
    double _rememberdistancefrom;
    bool _setOffsetsMode;

    /// <summary>
    /// Turning the mode on saves DistanceFrom and sets it to 0, so the test position is calculated
    /// with zero distance; turning it off restores the saved value. Example: 0.5 becomes 0 while
    /// the mode is on and 0.5 again afterwards, with PixelDist recomputed each time by the
    /// DistanceFrom setter.
    /// </summary>
    public bool SetOffsetsMode
    {
      get => _setOffsetsMode;
      set
      {
        if (_setOffsetsMode != value)
        {
          _setOffsetsMode = value;
          if (_setOffsetsMode)
          {
            _rememberdistancefrom = DistanceFrom;
            DistanceFrom = 0.0;
          }
          else
          {
            DistanceFrom = _rememberdistancefrom;
          }
          OnPropertyChanged(nameof(SetOffsetsMode));
        }
      }
    }

    bool _wireDetectMode;

    public bool WireDetectMode
    {
      get => _wireDetectMode;
      set
      {
        if (_wireDetectMode != value)
        {
          _wireDetectMode = value;
          OnPropertyChanged(nameof(WireDetectMode));
        }
      }
    }



    bool _enableManualCorrection;

    public bool EnableManualCorrection
    {
      get => _enableManualCorrection;
      set
      {
        if (_enableManualCorrection != value)
        {
          _enableManualCorrection = value;
          OnPropertyChanged(nameof(EnableManualCorrection));
        }
      }
    }

    /// <summary>
    /// Defaults to B, which makes BlueDirection true until the entry's quadrant is loaded.
    /// </summary>
    private ENTestQuadrant _testQuadrant = ENTestQuadrant.B;

    public ENTestQuadrant TestQuadrant
    {
      get => _testQuadrant;
      set
      {
        if (_testQuadrant != value)
        {
          _testQuadrant = value;
          OnPropertyChanged(nameof(TestQuadrant));
          OnPropertyChanged(nameof(BlueDirection));
        }
      }
    }

    public string EndPointParentName => _testImageProcessingEntry?.EndPointParentName;

    public string StartPointParentName => _testImageProcessingEntry?.StartPointSetFiducial?.Name;

    /// <summary>
    /// Reads and writes go straight to the entry. With no entry, the getter returns null and the
    /// setter does nothing.
    /// </summary>
    public BasePELVILIAVector ProgrammedToolToCameraOffset
    {
      get => _testImageProcessingEntry?.ProgrammedToolToCameraOffset;
      set
      {
        if (_testImageProcessingEntry?.ProgrammedToolToCameraOffset.Equals(value) == false)
        {
          _testImageProcessingEntry.ProgrammedToolToCameraOffset = value;
          OnPropertyChanged(nameof(ProgrammedToolToCameraOffset));
        }
      }
    }

    /// <summary>
    /// Starts as an empty string so that the setter's Equals call has an object to run on.
    /// </summary>
    private string _additionalInfoText = "";

    public string AdditionalInfoText
    {
      get => _additionalInfoText;
      set
      {
        if (!_additionalInfoText.Equals(value))
        {
          _additionalInfoText = value;
          OnPropertyChanged(nameof(AdditionalInfoText));
        }
      }
    }

    public bool ClockWise { get; set; }

    public AutoHookParameters AutohookSettings { get; set; }

    public byte[] ExposureParameters { get; set; }
    public ENWireRecognitionResult WireRecognitionResult { get; set; }
    public double DistanceFromStartPointAsPercentage { get; set; }

    double _zHeightFromTestPoint;

    public double ZHeightFromTestPoint
    {
      get => _zHeightFromTestPoint;
      set
      {
        if (_zHeightFromTestPoint != value)
        {
          _zHeightFromTestPoint = value;
          OnPropertyChanged(nameof(ZHeightFromTestPoint));
        }
      }
    }

    private bool _useZHeightCorrection;

    public bool UseZHeightCorrection
    {
      get => _useZHeightCorrection;
      set
      {
        if (_useZHeightCorrection != value)
        {
          _useZHeightCorrection = value;
          OnPropertyChanged(nameof(UseZHeightCorrection));
        }
      }
    }

    private double _relativZHeightCorrection;

    public double RelativZHeightCorrection
    {
      get => _relativZHeightCorrection;
      set
      {
        if (_relativZHeightCorrection != value)
        {
          _relativZHeightCorrection = value;
          OnPropertyChanged(nameof(RelativZHeightCorrection));
        }
      }
    }

    double _safeZHeight;

    public double SafeZheight
    {
      get => _safeZHeight;
      set
      {
        if (_safeZHeight != value)
        {
          _safeZHeight = value;
          OnPropertyChanged(nameof(SafeZheight));
        }
      }
    }

    public double WireLength { get; set; }
    public byte[] ImageProcessingProgram { get; set; }
    public bool AutoFocus { get; set; }
    public double PixelDist { get; set; }

    /// <summary>
    /// True for quadrant B and false for every other quadrant. It is never null, despite the
    /// nullable type.
    /// </summary>
    public bool? BlueDirection => TestQuadrant == ENTestQuadrant.B;

    public bool IsSaveImageButtonVisible { get; set; }

    private bool _isSaveImageButtonEnabled;

    public bool IsSaveImageButtonEnabled
    {
      get => _isSaveImageButtonEnabled;
      set
      {
        if (_isSaveImageButtonEnabled != value)
        {
          _isSaveImageButtonEnabled = value;
          OnPropertyChanged(nameof(IsSaveImageButtonEnabled));
        }
      }
    }

    /// <summary>
    /// False until both an entry and a selected camera exist. After that the entry decides from
    /// IgnoreRotation and TeachedAngle, which is why both of their setters also notify this
    /// property.
    /// </summary>
    public bool Analyzed
    {
      get
      {
        if (_testImageProcessingEntry == null)
        {
          return false;
        }

        if (SelectedCamera == null)
        {
          return false;
        }

        return _testImageProcessingEntry.IsAnalyzed(IgnoreRotation, TeachedAngle);
      }
    }

    private bool _ignoreRotation;

    public bool IgnoreRotation
    {
      get => _ignoreRotation;
      set
      {
        if (_ignoreRotation != value)
        {
          _ignoreRotation = value;
          OnPropertyChanged(nameof(IgnoreRotation));
          OnPropertyChanged(nameof(Analyzed));
        }
      }
    }

    private int _waitForExposure;

    public int WaitForExposure
    {
      get => _waitForExposure;
      set
      {
        if (_waitForExposure != value)
        {
          _waitForExposure = value;
          OnPropertyChanged(nameof(WaitForExposure));
        }
      }
    }

    public ITester Tester { get; set; }

    /// <summary>
    /// Enum value lists for the view's selection controls.
    /// </summary>
    public Array WireRecognitionResults => Enum.GetValues(typeof(ENWireRecognitionResult));

    public Array PictureModes => Enum.GetValues(typeof(ENPictureModes));

    /// <summary>
    /// Run settings of the active run, taken from the entry. SetCancelationToken overwrites its
    /// CancellationToken and Dispose resets it.
    /// </summary>
    private RunSettings RunSettings { get; set; }

    /// <summary>
    /// Results of the last analysis in SaveHalconAnalysis, shown in the save-image confirmation
    /// window. They stay NaN until an analysis returns a value.
    /// </summary>
    public double PixelOffsetFromCenterTeachImageX { get; set; } = double.NaN;
    public double PixelOffsetFromCenterTeachImageY { get; set; } = double.NaN;
    public double RotationTeachImage { get; set; } = double.NaN;

    /// <summary>
    /// With either argument null the constructor returns at once, leaving the drawing tools,
    /// tester, run settings and commands unset. Entry values are loaded before Tester is read, so
    /// the InitializeFocusModel call inside that load sees no focus service and keeps the entry's
    /// focus model. UpdateWithNewCamera later replaces that model with camera defaults if it is
    /// missing or its area is empty.
    /// </summary>
    public ViewModelTestImageProcessingEditor(Entries.TestImageProcessingEntry entry, Entries.IndexedAutomationEntry indexedentry)
    {
      if (entry == null || indexedentry == null)
        return;

      ImageProcessEditorEnabled = false;

      _testImageProcessingEntry = entry;
      _indexedAutomationEntry = indexedentry;

      // Drawing tools start in focus-area mode. The handler copies every drawn area into
      // FocusFindingModel, and Dispose removes it.
      ViewModelDrawingTools = new ViewModelDrawingTools(DrawingTool.FocusArea, false, true);
      ViewModelDrawingTools.AddOnFocusAreaChangedHandler(OnFocusAreaChanged);

      SetTestRelatedPropertiesForViewModel();

      SetTestImageProcessingPropertiesForViewModel();

      Tester = entry.GetTester();
      this.RunSettings = entry.GetActiveRunSettings();
      _imageProcessingService = RunSettings.ImageProcessingService;
      _currentStagePosition = Tester.CurrentStagePosition;
      _startPosition = Tester.GetPosition();

      ShapeModelDictionary = RunSettings.ShapeModelDictionary;

      var sampleDefinition = _testImageProcessingEntry.GetSampleDefinition();
      // The parameter object belongs to the sample definition. Saved values from the entry are
      // pushed into it first, so the UI element built from it shows them.
      if (sampleDefinition?.Method is IMethodParametersForOneMeasurement parameter)
      {
        _parametersForOneMeasurement = parameter;
        if (_testImageProcessingEntry.MethodParametersForThisMeasurement != null)
        {
          parameter.SetMethodParametersForOneMeasurement(_testImageProcessingEntry.MethodParametersForThisMeasurement);
        }

        MethodParametersForThisMeasurementUIElement = parameter.GetUIMethodParametersForOneMeasurement(_testImageProcessingEntry.GetTester());
      }

      InitCommands();
    }

    void InitCommands()
    {
      // The command runs the async void save method, which catches its own exceptions.
      SaveImageCommand = new AsyncRelayCommand(SaveHalconResultPictureAsync, nameof(ViewModelTestImageProcessingEditor) + "." + nameof(SaveHalconResultPictureAsync));
    }

    #region DrawingTools ViewModel

    private ViewModelDrawingTools _viewModelDrawingTools;
    private bool _disposed;

    public ViewModelDrawingTools ViewModelDrawingTools
    {
      get => _viewModelDrawingTools;
      set
      {
        if (value != _viewModelDrawingTools)
        {
          _viewModelDrawingTools = value;
          OnPropertyChanged(nameof(ViewModelDrawingTools));
        }
      }
    }

    /// <summary>
    /// A null area counts as valid, meaning no area is chosen. An area with zero width or height is
    /// rejected, so it is never kept as the focus area.
    /// </summary>
    private bool VerifyFocusArea(FocusArea focusArea)
    {
      if (focusArea == null)
      {
        return true;
      }

      if (focusArea.Width == 0)
      {
        return false;
      }

      if (focusArea.Height == 0)
      {
        return false;
      }

      return true;
    }

    #endregion

    #region Camera Preview

    public ICommand SaveImageCommand { get; private set; }

    /// <summary>
    /// If no focus model is held or its area is invalid, a fresh model is built from the focus
    /// service's per-camera settings, with missing distances becoming 0. The preview view model is
    /// made here, while its view is queued to the dispatcher because it is a UI element. The
    /// drawing tools are then pointed at the new preview.
    /// </summary>
    internal void UpdateWithNewCamera(ICameraServiceUi camera)
    {
      if (FocusFindingModel == null || !VerifyFocusArea(FocusFindingModel.FocusArea))
      {
        var cfs = Tester.CameraFocusService;
        var serial = camera.GetSerialNumber();
        var focusFindingModel = new FocusFindingModel()
        {
          MaximumSearchDistance = cfs.GetMaximumSearchDistance(serial).GetValueOrDefault(),
          DistanceBetweenConsecutiveFrames = cfs.GetDistanceBetweenConsecutiveFrames(serial).GetValueOrDefault(),
          FocusArea = cfs.GetFocusArea(serial),
          ImageFormat = cfs.GetImageFormat(serial)
        };

        InitializeFocusModel(focusFindingModel);
      }

      SelectedCamera = camera;

      // Exposure parameters stored in the entry are applied to the camera before the preview is
      // created.
      if (ExposureParameters != null)
      {
        Tester.ApplyCameraParameters(camera, ExposureParameters, null, null);
      }

      _viewModelCameraPreview = CameraViewModelAndViewRegistration.GetCameraPreviewViewModel(camera,
        null,
        Tester?.CameraFocusService);
      TaskServices.PerformQueueInvokeDispatcherAction(() =>
      {
        SelectedCameraControl = CameraViewModelAndViewRegistration.GetCameraPreviewView(camera,
          null,
          Tester?.CameraFocusService);
      }, nameof(UpdateWithNewCamera));

      ViewModelDrawingTools.SetCameraPreview(_viewModelCameraPreview);
    }
    #endregion Camera Preview

    private ICameraServiceUi _selectedCamera;

    public ICameraServiceUi SelectedCamera
    {
      get { return _selectedCamera; }
      set
      {
        // Replaces the camera only when none is held or the serial number differs. A new instance
        // with the same serial keeps the old one and raises no notification.
        if (_selectedCamera == null || _selectedCamera.GetSerialNumber() != value.GetSerialNumber())
        {
          _selectedCamera = value;
          OnPropertyChanged(nameof(SelectedCamera));
        }
      }
    }

    private UIElement _methodParametersForThisMeasurementUiElement;

    public UIElement MethodParametersForThisMeasurementUIElement
    {
      get
      {
        return _methodParametersForThisMeasurementUiElement;
      }
      set
      {
        _methodParametersForThisMeasurementUiElement = value;
        OnPropertyChanged(nameof(MethodParametersForThisMeasurementUIElement));
      }
    }

    private UIElement _selectedCameraControl;

    public UIElement SelectedCameraControl
    {
      get { return _selectedCameraControl; }
      set
      {
        _selectedCameraControl = value;
        OnPropertyChanged(nameof(SelectedCameraControl));
      }
    }

    /// <summary>
    /// A new view is built on every read, each bound to this view model.
    /// </summary>
    public UIElement TestQuadrantChoices => new ViewTestQuadrantChoice { DataContext = this };

    /// <summary>
    /// Copies the general test settings. SaveTestRelatedPropertiesToEntry writes the same five
    /// values back.
    /// </summary>
    private void SetTestRelatedPropertiesForViewModel()
    {
      SemiAutomatic = _testImageProcessingEntry.SemiAutomatic;
      Repeat = _testImageProcessingEntry.Repeat;
      PictureMode = _testImageProcessingEntry.PictureMode;
      CorrelationFactor = _testImageProcessingEntry.CorrelationFactor;
      Export = _testImageProcessingEntry.Export;
    }

    /// <summary>
    /// Runs whenever the drawn focus area changes. It also stores the camera's current image
    /// format, so the model carries the format in use when the area was drawn.
    /// </summary>
    private void OnFocusAreaChanged(object sender, EventArgs e)
    {
      FocusFindingModel.FocusArea = ViewModelDrawingTools.FocusArea;
      if (SelectedCamera != null)
      {
        FocusFindingModel.ImageFormat = SelectedCamera.GetImageFormat();
      }
    }

    /// <summary>
    /// Order matters where setters chain. DistanceFrom recomputes PixelDist, and the later
    /// PixelDist line then overwrites it with the entry's stored value. PixelSize is set after the
    /// offsets, so its notifications refresh the pixel offsets. The focus model is loaded last.
    /// </summary>
    private void SetTestImageProcessingPropertiesForViewModel()
    {
      WireDetectMode = _testImageProcessingEntry.WireDetectMode;
      TestQuadrant = _testImageProcessingEntry.TestQuadrant;
      ClockWise = _testImageProcessingEntry.ClockWise;
      ExposureParameters = _testImageProcessingEntry.ExposureParameters;
      WireRecognitionResult = _testImageProcessingEntry.WireRecognitionResult;
      DistanceFromStartPointAsPercentage = _testImageProcessingEntry.DistanceFromStartPointAsPercentage;
      DistanceFrom = _testImageProcessingEntry.DistanceFrom;
      ZHeightFromTestPoint = _testImageProcessingEntry.ZHeightFromTestPoint;
      SafeZheight = _testImageProcessingEntry.SafeZheight;
      UseZHeightCorrection = _testImageProcessingEntry.UseZHeightCorrection;
      RelativZHeightCorrection = _testImageProcessingEntry.RelativZHeightCorrection;
      WireLength = _testImageProcessingEntry.WireLength;
      ImageProcessingProgram = _testImageProcessingEntry.ImageProcessingProgram;
      AutoFocus = _testImageProcessingEntry.AutoFocus;
      PixelDist = _testImageProcessingEntry.PixelDist;
      IgnoreRotation = _testImageProcessingEntry.IgnoreRotation;
      TeachedAngle = _testImageProcessingEntry.TeachedAngle;
      EnableManualCorrection = _testImageProcessingEntry.EnableManualCorrection;
      WaitForExposure = _testImageProcessingEntry.WaitForExposure;
      OffsetX = _testImageProcessingEntry.OffsetX;
      OffsetY = _testImageProcessingEntry.OffsetY;
      OffsetAngle = _testImageProcessingEntry.OffsetAngle;
      PixelSize = _testImageProcessingEntry.PixelSize;
      AdditionalInfoText = _testImageProcessingEntry.AdditionalInfoText;
      InitializeFocusModel(_testImageProcessingEntry.FocusFindingModel);
    }

    private void SaveTestRelatedPropertiesToEntry()
    {
      _testImageProcessingEntry.SemiAutomatic = SemiAutomatic;
      _testImageProcessingEntry.Repeat = Repeat;
      _testImageProcessingEntry.PictureMode = PictureMode;
      _testImageProcessingEntry.CorrelationFactor = CorrelationFactor;
      _testImageProcessingEntry.Export = Export;
    }

    /// <summary>
    /// Writes every edited value back and fetches method parameters from the shared parameter
    /// object if there is one. Only then does it hand the entry to
    /// LatestSettingsForTestImageProcessing.Remember, so that call sees the updated values.
    /// </summary>
    private void SaveTestImageProcessingPropertiesToEntry()
    {
      _testImageProcessingEntry.WireDetectMode = WireDetectMode;
      _testImageProcessingEntry.TestQuadrant = TestQuadrant;
      _testImageProcessingEntry.ClockWise = ClockWise;
      _testImageProcessingEntry.ExposureParameters = ExposureParameters;
      _testImageProcessingEntry.WireRecognitionResult = WireRecognitionResult;
      _testImageProcessingEntry.DistanceFromStartPointAsPercentage = DistanceFromStartPointAsPercentage;
      _testImageProcessingEntry.DistanceFrom = DistanceFrom;
      _testImageProcessingEntry.ZHeightFromTestPoint = ZHeightFromTestPoint;
      _testImageProcessingEntry.SafeZheight = SafeZheight;
      _testImageProcessingEntry.UseZHeightCorrection = UseZHeightCorrection;
      _testImageProcessingEntry.RelativZHeightCorrection = RelativZHeightCorrection;
      _testImageProcessingEntry.WireLength = WireLength;
      _testImageProcessingEntry.EnableManualCorrection = EnableManualCorrection;
      _testImageProcessingEntry.ImageProcessingProgram = ImageProcessingProgram;
      _testImageProcessingEntry.FocusFindingModel = FocusFindingModel;
      _testImageProcessingEntry.IgnoreRotation = IgnoreRotation;
      _testImageProcessingEntry.TeachedAngle = TeachedAngle;
      _testImageProcessingEntry.AutoFocus = AutoFocus;
      _testImageProcessingEntry.PixelDist = PixelDist;
      _testImageProcessingEntry.IgnoreRotation = IgnoreRotation;
      _testImageProcessingEntry.WaitForExposure = WaitForExposure;
      _testImageProcessingEntry.AdditionalInfoText = AdditionalInfoText;
      _testImageProcessingEntry.OffsetX = OffsetX;
      _testImageProcessingEntry.OffsetY = OffsetY;
      _testImageProcessingEntry.OffsetAngle = OffsetAngle;
      _testImageProcessingEntry.PixelSize = PixelSize;
      if (_parametersForOneMeasurement != null)
      {
        _testImageProcessingEntry.MethodParametersForThisMeasurement = _parametersForOneMeasurement.GetMethodParametersForOneMeasurement();
      }

      LatestSettingsForTestImageProcessing.Remember(_testImageProcessingEntry);
    }

    /// <summary>
    /// Takes a picture (moving and focusing first), reads the program the service currently holds,
    /// and analyses the new image on the dispatcher to fill the teach-image offsets. It then
    /// records the camera's field of view and opens a non-modal confirmation window with those
    /// values. Edits to AdditionalInfoText in that window flow back here through its
    /// PropertyChanged. Cancellation is only traced; other exceptions go to Utils.HandleException,
    /// because an async void method cannot pass them to its caller.
    /// </summary>
    private async void SaveHalconResultPictureAsync()
    {
      try
      {
        await MakePictureAsync();
        byte[] program = _imageProcessingService.GetCurrentProgram();

        TaskServices.PerformInvokeDispatcherAction(() => { SaveHalconAnalysis(program); }, nameof(SaveHalconResultPictureAsync));

        var runSettings = _testImageProcessingEntry.GetActiveRunSettings();
        var halconResultFile = runSettings?.ImageProcessingService?.GetHalconResultImagePath();
        CameraFoVTeachImage = new Point
        {
          X = SelectedCamera.GetCurrentFieldOfViewWidth(),
          Y = SelectedCamera.GetCurrentFieldOfViewHeight()
        };

        TaskServices.PerformInvokeDispatcherAction(() =>
        {
          var vm = new ViewModelWindowSaveImageConfirmation(halconResultFile, AdditionalInfoText, DistanceFrom,
            TestQuadrant, PixelOffsetFromCenterTeachImageX, PixelOffsetFromCenterTeachImageY, RotationTeachImage,
            ClockWise, Tester.CurrentlyActiveSensorAssembly?.Tool, SelectedCamera, _testImageProcessingEntry);
          vm.PropertyChanged += (sender, args) =>
          {
            if (args.PropertyName.Equals(nameof(ViewModelWindowSaveImageConfirmation.AdditionalInfoText)))
            {
              AdditionalInfoText = vm.AdditionalInfoText;
            }
          };
          new WindowSaveImageConfirmation { DataContext = vm }.Show();
        }, nameof(SaveHalconResultPictureAsync));
      }
      catch (OperationCanceledException)
      {
        Trace.WriteLine($"{nameof(SaveHalconResultPictureAsync)} cancelled");
      }
      catch (Exception exception)
      {
        Utils.HandleException(exception);
      }
    }

    /// <summary>
    /// Analyses the image at the service's image path with the given program. When no result comes
    /// back, the three teach-image values keep their previous values, which are NaN at first.
    /// </summary>
    private void SaveHalconAnalysis(byte[] program)
    {
      var newRunSettings = _testImageProcessingEntry.GetActiveRunSettings();
      var imgpath = newRunSettings?.ImageProcessingService?.GetHalconImagePath();
      var valuestupel = newRunSettings?.ImageProcessingService?.ExecuteWireDetectAnalyse(imgpath, program, this);
      if (valuestupel != null)
      {
        PixelOffsetFromCenterTeachImageX = valuestupel.GetValueOrDefault().Item1;
        PixelOffsetFromCenterTeachImageY = valuestupel.GetValueOrDefault().Item2;
        RotationTeachImage = valuestupel.GetValueOrDefault().Item3;
      }
    }

    /// <summary>
    /// Creates the source only once, so every later operation shares the same token. The token is
    /// also put into RunSettings, so code that reads the run settings, such as autofocus in
    /// MakePictureAsync, stops along with these operations.
    /// </summary>
    public void SetCancelationToken()
    {
      if (_vmTokenSource == null)
      {
        _vmTokenSource = new CancellationTokenSource();
      }
      RunSettings.CancellationToken = _vmTokenSource.Token;
    }

    public void ManageCancelingTestImageProcessingEditor()
    {
      //machine should not be busy anymore, but in case an exception appeared and still a servicecall is active (e.g. moveservice)
      if (Tester.RunningAutomation || Tester.MachineBusy)
      {
        Tester.StopMotion();
      }
    }

    /// <summary>
    /// Converts pixel offsets reported in the image into distances using the current PixelSize. The
    /// setters then raise notifications for both the distance and pixel forms.
    /// </summary>
    public void SetOffsetsFromPixelValue(double pixelvaluex, double pixelvaluey)
    {
      OffsetX = Entries.TestImageProcessingEntry.FromPixelsToDistance(pixelvaluex, PixelSize);
      OffsetY = Entries.TestImageProcessingEntry.FromPixelsToDistance(pixelvaluey, PixelSize);
    }

    /// <summary>
    /// Saving happens before the move in Close, so the entry holds the edited values even if that
    /// move fails or is cancelled.
    /// </summary>
    public Task CloseEditorWithSaving()
    {
      SaveTestRelatedPropertiesToEntry();
      SaveTestImageProcessingPropertiesToEntry();
      return Close();
    }

    /// <summary>
    /// True when the tester is at the stage position stored in the entry.
    /// </summary>
    public bool AtCameraStagePosition()
    {
      return Tester.CurrentStagePosition == _testImageProcessingEntry.StagePosition;
    }

    /// <summary>
    /// True when the tester has left the stage position it had when the editor was built.
    /// </summary>
    public bool StagePositionChangeRequired()
    {
      return Tester.CurrentStagePosition != _currentStagePosition;
    }

    /// <summary>
    /// Moves to the entry's stage position for the test point, then records where the start point
    /// lies under the camera; the Z-height methods need that value. It runs inside the automation
    /// wrapper with the editor's token.
    /// </summary>
    public Task MoveToCameraStagePosition()
    {
      SetCancelationToken();
      return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(Tester, null, _vmTokenSource.Token,
        () =>
        {
          var parentazc = _testImageProcessingEntry.GetParent();
          _testImageProcessingEntry.MoveToStagePositionTestPoint(_testImageProcessingEntry.StagePosition,
            _indexedAutomationEntry);
          _startPointUnderCamera = _testImageProcessingEntry.CalculateStartPositionUnderCamera(_indexedAutomationEntry);
          Trace.WriteLine($"Start point under camera {_startPointUnderCamera}");
        });
    }

    /// <summary>
    /// Also records the start point under the camera, then moves to the test position calculated
    /// with zero offsets for the current stage position.
    /// </summary>
    public Task MoveToStartPoint()
    {
      SetCancelationToken();
      return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(Tester, null, _vmTokenSource.Token, () =>
      {
        var parentazc = _testImageProcessingEntry.GetParent();
        _startPointUnderCamera = _testImageProcessingEntry.CalculateStartPositionUnderCamera(_indexedAutomationEntry);
        var testposition = _testImageProcessingEntry.CalculateTestPosition(0.0, 0.0, 0.0, _indexedAutomationEntry,
          Tester.CurrentStagePosition);
        TesterServices.GotoPositionWithoutPAxisMovement(Tester, RunSettings, parentazc.EasyAutomation, _testImageProcessingEntry, testposition, RunSettings.MaxSpeed, true, false);
      });
    }

    /// <summary>
    /// Picks the camera tied to the current stage position; if there is none, the editor stays
    /// disabled. Exposure parameters are taken from the camera only when the entry had none, so
    /// stored ones are kept.
    /// </summary>
    public void SetSelectedCamera()
    {
      var currentCamera = Tester.CameraFromStagePosition(Tester.CurrentStagePosition);
      if (currentCamera == null)
      {
        return;
      }

      UpdateWithNewCamera(currentCamera);
      ImageProcessEditorEnabled = true;

      if (ExposureParameters == null)
      {
        ExposureParameters = currentCamera.GetExposureParameters();
      }
    }

    /// <summary>
    /// Returns early without a camera. The test position comes from the current mode, quadrant,
    /// distance, Z height, direction and percentage, with zero extra offsets. After the move,
    /// autofocus runs if enabled, and then the picture is taken.
    /// </summary>
    public Task MakePictureAsync()
    {
      SetCancelationToken();
      string causer = nameof(ViewModelTestImageProcessingEditor) + "." + nameof(MakePictureAsync);
      return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabledAsync(Tester, causer, _vmTokenSource.Token, async () =>
      {
        if (SelectedCamera == null)
        {
          return;
        }
        if (ExposureParameters == null)
        {
          ExposureParameters = SelectedCamera.GetExposureParameters();
        }
        var testPosition = _testImageProcessingEntry.CalculateTestPosition(WireDetectMode, TestQuadrant,
          DistanceFrom, ZHeightFromTestPoint, ClockWise, DistanceFromStartPointAsPercentage, 0, 0, 0,
          _indexedAutomationEntry);
        var parentazc = _testImageProcessingEntry.GetParent();
        TesterServices.GotoPositionWithoutPAxisMovement(Tester, RunSettings, parentazc.EasyAutomation, _testImageProcessingEntry, testPosition, RunSettings.MaxSpeed, true, false);
        if (AutoFocus)
        {
          await Tester.FindFocusUnconditionallyAsync(SelectedCamera, RunSettings.CancellationToken, FocusFindingModel)
             .ConfigureAwait(false);
        }

        var valuet3 = await _testImageProcessingEntry.MakeHalconPictureAsync(_testImageProcessingEntry.StagePosition).ConfigureAwait(false);

        // The image path is kept only for a successful picture, but PixelSize and PixelDist are
        // updated either way. PixelSize ignores a reported 0, and PixelDist is DistanceFrom
        // divided by the resulting size, for example 0.0002 / 0.000001 = 200.
        if (valuet3.Item1)
          _imagePath = valuet3.Item2;
        PixelSize = valuet3.Item3;
        PixelDist = DistanceFrom / PixelSize;
      });
    }


    /// <summary>
    /// Adds the start-to-end vector computed for DistanceFromStartPointAsPercentage to the start
    /// position and moves there. If no vector is returned, nothing moves.
    /// </summary>
    public Task GotoDistancePercentage()
    {
      SetCancelationToken();
      string causer = nameof(ViewModelTestImageProcessingEditor) + "." + nameof(GotoDistancePercentage);
      return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(Tester, causer, _vmTokenSource.Token,
      () =>
      {
        var newposition = _testImageProcessingEntry.CalculateStartPointToEndPointVector(
          DistanceFromStartPointAsPercentage, _indexedAutomationEntry);
        var parentazc = _testImageProcessingEntry.GetParent();
        if (newposition != null)
        {
          var newposition1 = _testImageProcessingEntry.CalculateStartPosition(_indexedAutomationEntry);
          newposition1 = Position.AddOffset(newposition1, newposition);
          TesterServices.GotoPositionWithoutPAxisMovement(Tester, RunSettings, parentazc.EasyAutomation, _testImageProcessingEntry, newposition1, RunSettings.MaxSpeed, true, false);
        }
      });
    }

    /// <summary>
    /// In wire detect mode the target is the start point under the camera plus the start-to-end
    /// vector, lowered by ZHeightFromTestPoint. Otherwise it is that start point lowered by the
    /// same amount. Nothing moves while the start point under the camera is unknown or the vector
    /// is null.
    /// </summary>
    public Task GotoZHeight()
    {
      SetCancelationToken();
      string causer = nameof(ViewModelTestImageProcessingEditor) + "." + nameof(GotoZHeight);
      return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(Tester, causer, _vmTokenSource.Token,
       () =>
       {
         Position newposition = null;
         Trace.WriteLine($"Start point under camera {_startPointUnderCamera}");
         if (_startPointUnderCamera != null)
         {
           if (WireDetectMode)
           {
             var zvector = _testImageProcessingEntry.CalculateStartPointToEndPointVector(
               DistanceFromStartPointAsPercentage, _indexedAutomationEntry);
             Trace.WriteLine($"Show start point to end point vector: {zvector}");
             if (zvector != null)
             {
               newposition = Position.Add(_startPointUnderCamera, new Position(zvector));
               newposition.z -= ZHeightFromTestPoint;
             }
           }
           else
           {
             var zvector = new Position(_startPointUnderCamera)
             {
               z = _startPointUnderCamera.z - ZHeightFromTestPoint
             };
             newposition = zvector;
           }

           if (newposition != null)
           {
             Trace.WriteLine($"Go to position: {newposition}");
             TesterServices.GotoAbsPosition(Tester, newposition, RunSettings.MaxSpeed);
           }
         }
       });
    }

    /// <summary>
    /// Inverse of GotoZHeight: stores the reference z minus the tester's current z. Example without
    /// wire detect mode: a start z of 10 and a current z of 7 give 3, and GotoZHeight then targets
    /// 10 - 3 = 7, the same height.
    /// </summary>
    public Task RefreshZHeight()
    {
      SetCancelationToken();
      string causer = nameof(ViewModelTestImageProcessingEditor) + "." + nameof(RefreshZHeight);
      return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(Tester, causer, _vmTokenSource.Token,
       () =>
       {
         Trace.WriteLine($"Start point under camera {_startPointUnderCamera}");
         if (_startPointUnderCamera != null)
         {
           var endposition = Tester.GetPosition();
           if (WireDetectMode)
           {
             var endpoint = _testImageProcessingEntry.CalculateStartPointToEndPointVector(
               DistanceFromStartPointAsPercentage, _indexedAutomationEntry);
             Trace.WriteLine($"Show start point to end point vector: {endpoint}");
             if (endpoint != null)
             {
               var endpointabs = Position.Add(_startPointUnderCamera, new Position(endpoint));
               ZHeightFromTestPoint = endpointabs.z - endposition.z;
             }
           }
           else
           {
             ZHeightFromTestPoint = _startPointUnderCamera.z - endposition.z;
           }
         }
       });
    }

    /// <summary>
    /// Same calculation as RefreshZHeight, stored in SafeZheight for GotoSafeZHeight to use.
    /// </summary>
    public Task RefreshSafeZHeight()
    {
      SetCancelationToken();
      string causer = nameof(ViewModelTestImageProcessingEditor) + "." + nameof(RefreshSafeZHeight);
      return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(Tester, causer, _vmTokenSource.Token,
       () =>
       {
         Trace.WriteLine($"Start point under camera {_startPointUnderCamera}");
         if (_startPointUnderCamera != null)
         {
           var endposition = Tester.GetPosition();
           if (WireDetectMode)
           {
             var endpoint = _testImageProcessingEntry.CalculateStartPointToEndPointVector(
               DistanceFromStartPointAsPercentage, _indexedAutomationEntry);
             Trace.WriteLine($"Show start point to end point vector: {endpoint}");
             if (endpoint != null)
             {
               var endpointabs = Position.Add(_startPointUnderCamera, new Position(endpoint));
               SafeZheight = endpointabs.z - endposition.z;
             }
           }
           else
           {
             SafeZheight = _startPointUnderCamera.z - endposition.z;
           }
         }
       });
    }

    /// <summary>
    /// Mirrors GotoZHeight, using SafeZheight instead of ZHeightFromTestPoint.
    /// </summary>
    public Task GotoSafeZHeight()
    {
      SetCancelationToken();
      string causer = nameof(ViewModelTestImageProcessingEditor) + "." + nameof(GotoSafeZHeight);
      return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(Tester, causer, _vmTokenSource.Token,
      () =>
      {
        Position newposition = null;
        Trace.WriteLine($"Start point under camera {_startPointUnderCamera}");
        if (_startPointUnderCamera != null)
        {
          if (WireDetectMode)
          {
            var zvector = _testImageProcessingEntry.CalculateStartPointToEndPointVector(
              DistanceFromStartPointAsPercentage, _indexedAutomationEntry);
            Trace.WriteLine($"Show start point to end point vector: {zvector}");
            if (zvector != null)
            {
              newposition = Position.Add(_startPointUnderCamera, new Position(zvector));
              newposition.z -= SafeZheight;
            }
          }
          else
          {
            var zvector = new Position(_startPointUnderCamera)
            {
              z = _startPointUnderCamera.z - SafeZheight
            };
            newposition = zvector;
          }

          if (newposition != null)
          {
            TesterServices.GotoAbsPosition(Tester, newposition, RunSettings.MaxSpeed);
          }
        }
      });
    }

    // These things are needed in the image processing service
    // There should be a maximum disjunction between the GUI-Contents an the image processing program

    //teachPixelSize stored in class TestImageProcessingEntry
    public Point CameraFoVTeachImage { get; set; }

    /// <summary>
    /// Unit labels from the length and angle presets, for display next to values.
    /// </summary>
    public string TextUnitLength => UnitLengthPreset.UnitInBrackets;
    public string TextUnitAngle => UnitAnglePreset.UnitInBrackets;

    /// <summary>
    /// Setting a new model also refreshes the two distance properties that read through it.
    /// </summary>
    public FocusFindingModel FocusFindingModel
    {
      get => _focusFindingModel;
      set
      {
        if (_focusFindingModel != value)
        {
          _focusFindingModel = value;
          OnPropertyChanged(nameof(FocusFindingModel));
          OnPropertyChanged(nameof(MaximumSearchDistance));
          OnPropertyChanged(nameof(DistanceBetweenConsecutiveFrames));
        }
      }
    }

    /// <summary>
    /// Reads 0 while no model exists. The setter needs a model and also refreshes
    /// WorstCaseNumberOfPictures.
    /// </summary>
    public double MaximumSearchDistance
    {
      get => FocusFindingModel?.MaximumSearchDistance ?? 0;
      set
      {
        if (!FocusFindingModel.MaximumSearchDistance.Equals(value))
        {
          FocusFindingModel.MaximumSearchDistance = value;
          OnPropertyChanged(nameof(MaximumSearchDistance));
          OnPropertyChanged(nameof(WorstCaseNumberOfPictures));
        }
      }
    }

    public double DistanceBetweenConsecutiveFrames
    {
      get => FocusFindingModel?.DistanceBetweenConsecutiveFrames ?? 0;
      set
      {
        if (!FocusFindingModel.DistanceBetweenConsecutiveFrames.Equals(value))
        {
          FocusFindingModel.DistanceBetweenConsecutiveFrames = value;
          OnPropertyChanged(nameof(DistanceBetweenConsecutiveFrames));
          OnPropertyChanged(nameof(WorstCaseNumberOfPictures));
        }
      }
    }

    private FocusFindingModel _focusFindingModel;

    /// <summary>
    /// Upper bound of autofocus frames: search distance divided by frame spacing, rounded up, so
    /// 1.0 / 0.3 = 3.33 gives 4. A spacing of 0 or less gives 0 instead of dividing by it.
    /// </summary>
    public int WorstCaseNumberOfPictures =>
      DistanceBetweenConsecutiveFrames > 0 ? (int)Math.Ceiling(MaximumSearchDistance / DistanceBetweenConsecutiveFrames) : 0;

    /// <summary>
    /// Needs a picture from MakePictureAsync first. It copies the teach image into a new array,
    /// opens the service's wire-detection editor on the picture with the stored program, and
    /// analyses the image with any program the editor returns. The program is kept only when all
    /// three result values are numbers. When the editor returns no program, the teach image is set
    /// back to the copy.
    /// </summary>
    public void PrepareImageEditor()
    {
      if (_imagePath == null || _imageProcessingService == null)
      {
        return;
      }
      if (!File.Exists(_imagePath))
      {
        return;
      }

      byte[] teachimage = null;
      if (_testImageProcessingEntry?.TeachImage != null)
      {
        teachimage = _testImageProcessingEntry.TeachImage.ToArray();
      }

      // The save button is shown only when manual correction is enabled, and it is enabled through
      // OnIsAnalyzedChanged from the editor. The finally block hides and disables it however the
      // editor ends.
      IsSaveImageButtonVisible = EnableManualCorrection;
      try
      {
        var program = _imageProcessingService.OpenWireDetectionEditor(_imagePath, ImageProcessingProgram, this, TestQuadrantChoices, OnIsAnalyzedChanged);
        if (program != null)
        {
          var valuetuple = _imageProcessingService.ExecuteWireDetectAnalyse(_imagePath, program, this);
          if (valuetuple != null &&
              !double.IsNaN(valuetuple.GetValueOrDefault().Item1) &&
              !double.IsNaN(valuetuple.GetValueOrDefault().Item2) &&
              !double.IsNaN(valuetuple.GetValueOrDefault().Item3))
          {
            ImageProcessingProgram = program;
            // A taught angle is kept; only a missing one (NaN) is taken from the rotation result.
            if (double.IsNaN(TeachedAngle))
            {
              TeachedAngle = valuetuple.GetValueOrDefault().Item3;
            }

            _testImageProcessingEntry.IsAnalyzed(IgnoreRotation, TeachedAngle); //Erst testen, ob solche einstellung überhaupt möglich

            OnPropertyChanged(nameof(Analyzed));
          }
          else
          {
            Utils.MessageBoxImpl.MessageBoxShow("Test image processing analysis was not succesful. Open the editor and verify the image processing program!", "Image processing error", MessageBoxButton.OK);
          }

        }
        else
        {
          _testImageProcessingEntry.TeachImage = teachimage;
        }
      }
      finally
      {
        IsSaveImageButtonEnabled = false;
        IsSaveImageButtonVisible = false;
      }
    }

    /// <summary>
    /// Callback passed to the editor to switch the save button on or off.
    /// </summary>
    private void OnIsAnalyzedChanged(bool isAnalyzed)
    {
      IsSaveImageButtonEnabled = isAnalyzed;
    }

    /// <summary>
    /// Closing is allowed at once when analysed. Otherwise it is allowed only if the user answers
    /// Yes to the warning, where No is the default.
    /// </summary>
    public bool IsCloseAllowed(Window parent)
    {
      if (Analyzed)
      {
        return true;
      }

      // ask user
      var result = Utils.MessageBoxImpl.MessageBoxShow(parent, Resources.ViewModelTestImageProcessingEditor_NotAnalyzedWarning,
        MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No, false);
      return result == MessageBoxResult.Yes;
    }

    /// <summary>
    /// Moves back to the start point of the stage position held at construction, then to the
    /// absolute position read at construction if there is one.
    /// </summary>
    public Task Close()
    {
      SetCancelationToken();
      return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(Tester,
        nameof(ViewModelTestImageProcessingEditor) + "." + nameof(Close),
        _vmTokenSource.Token, () =>
        {
          //Move to start position
          try
          {
            _testImageProcessingEntry.MoveToStagePositionStartPoint(_currentStagePosition, _indexedAutomationEntry);
            if (_startPosition != null)
            {
              TesterServices.GotoAbsPosition(Tester, _startPosition, RunSettings.MaxSpeed);
            }
          }
          finally
          {
            //In case of an OperationCancelationException set machinestate back to idle
            ManageCancelingTestImageProcessingEditor();
          }
        });
    }



    /// <summary>
    /// Does nothing without a camera. Otherwise it builds one dialog holding an advanced-parameters
    /// button and the camera's light, brightness and image-format controls, the last sharing the
    /// preview and drawing tools. When the dialog closes, ExposureParameters is read again from the
    /// camera, so later pictures and the saved entry use the new settings.
    /// </summary>
    public void ShowCameraSettings(Window parentWindow)
    {
      UserRightsEvaluatorSimple.Create_UserRightsEvaluatorNothingAllowed(parentWindow);

      if (SelectedCamera != null)
      {
        var showsettingsbutton = new Button
        {
          Content = Resources.ShowCameraSettings_Button_Content
        };
        showsettingsbutton.Click += (_, _) =>
        {
          Utils45.OperatorLogSend(this, "btnAdvanced_Click");
          try
          {
            var simpleWindow = Utils.GetSimpleWindowClose(Resources.Advanced_Camera_Parameters, SelectedCamera.GetUiElementCameraParameters(), parentWindow);
            simpleWindow.ShowDialog();
          }
          catch (Exception exception)
          {
            Utils.HandleException(exception);
          }
        };

        var light = Tester.CameraManagementService.GetLightsForCamera(SelectedCamera.GetSerialNumber()).ToList();
        UserControlLight user_light = new UserControlLight { DataContext = new ViewModelLights(light) };

        var vmci = new ViewModelCameraImageBrightness(SelectedCamera);
        UserControlCameraImageBrightness brightnessview = new UserControlCameraImageBrightness { DataContext = vmci };

        var vm = new ViewModelCameraImageFormat(_viewModelCameraPreview, ViewModelDrawingTools);
        UserControlCameraImageFormat formatview = new UserControlCameraImageFormat { DataContext = vm };

        StackPanel panel = new StackPanel();
        panel.Children.Add(showsettingsbutton);
        panel.Children.Add(user_light);
        panel.Children.Add(brightnessview);
        panel.Children.Add(formatview);
        var window = Utils.GetSimpleWindowClose(Resources.Window_Title_Camera_Parameters, panel, parentWindow);
        window.Closing += (_, _) =>
        {
          ExposureParameters = SelectedCamera.GetExposureParameters();
        };
        window.ShowDialog();
      }
    }

    /// <summary>
    /// Builds default settings for the selected camera on each call, but uses them only when no
    /// model is given and a focus service exists. A given model with a zero-sized area has its area
    /// cleared. The given model becomes the held model if none exists; otherwise its area and two
    /// distances are copied onto the held one, which keeps its own image format. The drawing tools
    /// then show the resulting area.
    /// </summary>
    private void InitializeFocusModel(FocusFindingModel focusFindingModel)
    {
      var cfservicejoysticksdisabled = Tester?.CameraFocusService;
      var serialNumber = SelectedCamera?.GetSerialNumber();
      FocusFindingModel newFMWithDefaultSettings = new FocusFindingModel()
      {
        MaximumSearchDistance = cfservicejoysticksdisabled?.GetMaximumSearchDistance(serialNumber) ?? 0,
        DistanceBetweenConsecutiveFrames = cfservicejoysticksdisabled?.GetDistanceBetweenConsecutiveFrames(serialNumber) ?? 0,
        FocusArea = cfservicejoysticksdisabled?.GetFocusArea(serialNumber),
        ImageFormat = SelectedCamera?.GetImageFormat() ?? default(ImageFormatType)
      };

      if (focusFindingModel == null && cfservicejoysticksdisabled != null)
      {
        FocusFindingModel = newFMWithDefaultSettings;
      }
      else
      {
        if (!VerifyFocusArea(focusFindingModel?.FocusArea))
        {
          focusFindingModel.FocusArea = null;
        }

        if (FocusFindingModel == null)
        {
          FocusFindingModel = focusFindingModel;
        }
        else
        {
          FocusFindingModel.FocusArea = focusFindingModel.FocusArea;
          FocusFindingModel.MaximumSearchDistance = focusFindingModel.MaximumSearchDistance;
          FocusFindingModel.DistanceBetweenConsecutiveFrames = focusFindingModel.DistanceBetweenConsecutiveFrames;
        }
      }

      ViewModelDrawingTools.FocusArea = FocusFindingModel?.FocusArea;
    }

    public void Dispose()
    {
      Dispose(true);
    }

    /// <summary>
    /// Guarded by _disposed, so a second call does nothing. It cancels running operations before
    /// disposing the token source, and puts CancellationToken.None back into the shared run
    /// settings so they keep no token from the disposed source. It then detaches the focus-area
    /// handler.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        if (disposing)
        {
          _vmTokenSource?.Cancel();
          _vmTokenSource?.Dispose();
          RunSettings.CancellationToken = CancellationToken.None;
          ViewModelDrawingTools.RemoveOnFocusAreaChangedHandler(OnFocusAreaChanged);
        }

        _disposed = true;
      }
    }
  }
}
