/*
 * Wraps an IDS uEye camera: change-notifying properties hold gains, streaming state, resolution
 * and field of view, and static start-up code upgrades the user settings and loads the per-camera
 * storage. Applying an image choice turns the format's skip factor into subsampling and binning
 * modes and sets the AOI. It then reallocates image memory, checks that the camera returned the
 * requested AOI, and only then derives field of view, resolution and pixel size from the format.
 * The whole sequence runs under one lock with streaming stopped, and streaming is restarted
 * afterwards if it was on. Auto-feature, gain, flip and I2C calls each log the SDK command, call
 * it, then check its status, while loading a parameter file frees and reallocates image memory
 * around the load and re-reads the cached properties.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using uEye;
using uEye.Defines;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.xuEye.Properties;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;

namespace WELRORA.xuEye
{
  public sealed partial class uEyeCamera : SimpleINotifyPropertyChangedImplementation
    , WELRORA.SigmaInterfaces.ICalibrationPropertiesConsumer
    , WELRORA.SigmaInterfaces.ICameraApi
    , WELRORA.SigmaInterfaces.IPeripheral
    , WELRORA.SigmaInterfaces.IXYZTECComponent
    , WELRORA.SigmaInterfaces.ISupportsSanityCheck
    , WELRORA.SigmaInterfaces.ISupportsReportConfiguration
    , WELRORA.SigmaInterfaces.ISupportsGetOverView
    , II2CService
    , WELRORA.SigmaInterfaces.IAcceptsCalibrationReportGenerator
    , IDisposable
    , WELRORA.SigmaInterfaces.ICanSetSoftwareUserInterfaceAuthorisations
  {
    /// <summary>
    /// Default key prefix; the deviceId constructor replaces it, which a readonly field allows
    /// inside a constructor, e.g. deviceId 3 gives "Ids3.".
    /// </summary>
    private readonly string prefix = "Ids.";

    private readonly object syncObjectLastBitmap = new LockClass();
    /// <summary>
    /// Held by ApplyImageChoice for its whole stop-streaming, reconfigure, restart sequence, so
    /// other work on this lock cannot run between those steps.
    /// </summary>
    private readonly object syncObjectKeepCommandsTogether = new LockClass();
    /// <summary>
    /// Held by LoadParametersFromFile while image memory is freed, parameters are loaded and memory
    /// is allocated again.
    /// </summary>
    private readonly object syncObjectIdsMemory = new LockClass();
    private readonly Encoding encoder = Encoding.UTF8;
    /// <summary>
    /// Replaced by the chosen format's BitmapScaleFactor only after an image choice passes its AOI
    /// check; it stays 1.0 until then.
    /// </summary>
    private double currentBitmapScaleFactor = 1.0;
    public bool newLutLoaded = true;
    private bool _hasDomeLight = true;
    private bool _domeLightOnAtActivation = true;
    private double _brightnessDomeLight = 1.0;
    private bool _hasCoaxialLight = true;
    private bool _coaxialLightOnAtActivation = true;
    private double _brightnessCoaxialLight = 1.0;
    private double _focalDepth = 3e-05;
    private double _travelDistanceFindFocus = 6e-05;
    private bool _domeLightOn = true;
    private bool _coaxialLightOn = true;

    #region AutoBrightnessTargetMax
    /// <summary>
    /// Like every property below, the setter stores the value and raises PropertyChanged only when
    /// the value differs, so assigning the current value causes no notification.
    /// </summary>
    public uint AutoBrightnessTargetMax
    {
      get { return _autoBrightnessTargetMax; }
      set { if (_autoBrightnessTargetMax != value) { _autoBrightnessTargetMax = value; OnPropertyChanged(); } }
    }
    #endregion AutoBrightnessTargetMax

    #region MasterGain
    /// <summary>
    /// The flags mark the master gain for storage with the fiducial and for sending with the
    /// exposure parameters. Setting this property does not touch the camera; SetMasterGain sends
    /// the value and then updates it.
    /// </summary>
    [ConfigurationStorage(ConfigurationStorageLocation.StoredWithFiducial |
                          ConfigurationStorageLocation.SendWithExposureParameters)]
    public int MasterGain
    {
      get { return _masterGain; }
      set
      {
        if (_masterGain != value) { _masterGain = value; OnPropertyChanged(); }
      }
    }
    /// <summary>
    /// Fixed bounds of 0 to 100; neither this property's setter nor SetMasterGain compares values
    /// against them.
    /// </summary>
    public int MasterGainMax { get; } = 100;

    public int MasterGainMin { get; } = 0;
    #endregion MasterGain

    #region RedGain
    /// <summary>
    /// Like the green, blue and offset properties, this only caches a value and notifies; no camera
    /// call is made here.
    /// </summary>
    public int RedGain
    {
      get { return _redGain; }
      set
      {
        if (_redGain != value) { _redGain = value; OnPropertyChanged(); }
      }
    }
    #endregion RedGain

    #region GreenGain
    public int GreenGain
    {
      get { return _greenGain; }
      set
      {
        if (_greenGain != value) { _greenGain = value; OnPropertyChanged(); }
      }
    }
    #endregion GreenGain

    #region BlueGain
    public int BlueGain
    {
      get { return _blueGain; }
      set
      {
        if (_blueGain != value) { _blueGain = value; OnPropertyChanged(); }
      }
    }
    #endregion BlueGain

    #region RedOffset
    public int RedOffset
    {
      get { return _redOffset; }
      set
      {
        if (_redOffset != value) { _redOffset = value; OnPropertyChanged(); }
      }
    }
    #endregion RedOffset

    #region BlueOffset
    public int BlueOffset
    {
      get { return _blueOffset; }
      set
      {
        if (_blueOffset != value) { _blueOffset = value; OnPropertyChanged(); }
      }
    }
    #endregion BlueOffset

    #region IsRecording
    /// <summary>
    /// The private setter means only this class can change the recording flag.
    /// </summary>
    public bool IsRecording
    {
      get { return _isRecording; }
      private set
      {
        if (_isRecording != value)
        {
          _isRecording = value;
          OnPropertyChanged();
        }
      }
    }
    #endregion IsRecording

    #region IsStreaming
    /// <summary>
    /// ApplyImageChoice and LoadParametersFromFile read this flag to decide whether to stop
    /// streaming and restart it afterwards.
    /// </summary>
    public bool IsStreaming
    {
      get { return _isStreaming; }
      set
      {
        if (_isStreaming != value)
        {
          _isStreaming = value;
          OnPropertyChanged();
        }
      }
    }
    #endregion IsStreaming

    #region Resolution
    public System.Drawing.Point Resolution
    {
      get { return _resolution; }
      set
      {
        if (_resolution != value)
        {
          _resolution = value;
          OnPropertyChanged();
          // Besides PropertyChanged, a real change also raises ResolutionChanged with null event
          // args. Copying the delegate first keeps the null check and the call on the same
          // instance if a handler unsubscribes in between.
          var handler = ResolutionChanged;
          handler?.Invoke(this, null);
        }
      }
    }
    #endregion Resolution

    #region FoV
    public Point FoV
    {
      get { return _fov; }
      // Private, so FoV changes only through StoreMaxFoV and
      // InitialiseResolutionDependentParameters.
      private set
      {
        if (_fov != value)
        {
          _fov = value;
          OnPropertyChanged();
        }
      }
    }
    #endregion FoV

    #region Name
    public string Name
    {
      get { return _name; }
      set
      {
        if (_name != value)
        {
          _name = value;
          OnPropertyChanged();
        }
      }
    }
    #endregion Name

    public UIElement UserControl => null;

    #region HoldFramerate
    public bool HoldFramerate
    {
      get { return _holdFramerate; }
      set
      {
        if (_holdFramerate != value)
        {
          _holdFramerate = value;
          OnPropertyChanged();
        }
      }
    }
    #endregion HoldFramerate

    #region HoldExposureTime
    public bool HoldExposureTime
    {
      get { return _holdExposureTime; }
      set
      {
        if (_holdExposureTime != value)
        {
          _holdExposureTime = value;
          OnPropertyChanged();
        }
      }
    }
    #endregion HoldExposureTime

    /// <summary>
    /// Runs once, before the first use of the type: it upgrades the settings, loads the
    /// multi-camera storage and traces the configuration.
    /// </summary>
    static uEyeCamera()
    {
      Trace.WriteLine(typeof(uEyeCamera).Name + Utils45.GetNameOfCallingFunction());
      UpgradeUserSettings();
    }

    /// <summary>
    /// Creates the SDK camera object. The maximum field of view starts at 1.0 in each direction
    /// until StoreMaxFoV replaces it.
    /// </summary>
    public uEyeCamera()
    {
      Camera = new uEye.Camera();
      FixedFieldOfView = true;
      FovWidthMax = 1.0;
      FovHeightMax = 1.0;
    }

    /// <summary>
    /// Chains to the parameterless constructor first, so Camera already exists when the prefix and
    /// device id are set.
    /// </summary>
    public uEyeCamera(long deviceId) : this()
    {
      Utils45.LogFunctionCall($"{nameof(deviceId)}: {deviceId}", GetType());
      prefix = $@"Ids{deviceId}.";
      DeviceId = deviceId;
    }

    #region user settings

    private static void UpgradeUserSettings()
    {
      Settings settings = Settings.Default;

      // Upgrade copies values from the previous settings version. Clearing the flag and saving
      // makes this happen once, not at every start.
      if (settings.UpgradeSettings)
      {
        settings.Upgrade();
        settings.UpgradeSettings = false;
        settings.Save();
      }

      // A failure while reading the storage is handed to the exception handler and not rethrown,
      // so start-up goes on and multipleCameraStorages keeps its earlier value.
      try
      {
        multipleCameraStorages = GetMultipleCameraStoragesFromConfig();
        if (multipleCameraStorages == null)
        {
          multipleCameraStorages = new MultipleCameraPerUserStorage();
        }
      }
      catch (Exception e)
      {
        WELRORA.UtilsManaged.Utils.HandleException(e);
      }

      Trace.WriteLine("App.config (" + settings.GetType().FullName + "):");
      Trace.WriteLine(GetAppConfig());
    }

    /// <summary>
    /// Builds one line per setting, with the name left-aligned in 26 characters, e.g. "PlaySounds"
    /// padded to 26 characters, then ": True".
    /// </summary>
    private static string GetAppConfig()
    {
      Settings settings = Settings.Default;
      var sbAppConfig = new StringBuilder();
      string lineFormat = "{0,-26}: {1}";

      sbAppConfig.AppendLine(string.Format(lineFormat, nameof(settings.RestoreParametersAtStartup),
                                                            settings.RestoreParametersAtStartup));
      sbAppConfig.AppendLine(string.Format(lineFormat, nameof(settings.PlaySounds),
                                                            settings.PlaySounds));
      sbAppConfig.AppendLine(string.Format(lineFormat, nameof(settings.MultipleCameraStorages),
                                                            multipleCameraStorages));
      sbAppConfig.AppendLine(string.Format(lineFormat, nameof(settings.UseHFRelatedFlipX),
                                                            settings.UseHFRelatedFlipX));
      sbAppConfig.AppendLine(string.Format(lineFormat, nameof(settings.UseHighestResolution),
                                                            settings.UseHighestResolution));

      return sbAppConfig.ToString();
    }

    private static MultipleCameraPerUserStorage GetMultipleCameraStoragesFromConfig()
    {
      // The setting holds the storage as XML bytes. A missing value, or one that is not a byte
      // array, gives null, which the caller replaces with a new empty storage.
      byte[] bytes = Settings.Default.MultipleCameraStorages as byte[];
      if (bytes == null) return null;

      MultipleCameraPerUserStorage storages = new MultipleCameraPerUserStorage();
      UtilsXmlSerializer.FromByteArray(storages, bytes);
      return storages;
    }

    #endregion user settings

    /// <summary>
    /// The light is dimmed only if it exists, but BrightnessDomeLight is updated either way, so the
    /// stored brightness can differ from a light that is absent.
    /// </summary>
    internal void DimDomeLight(double brightness)
    {
      DomeLight?.Dim(brightness);
      BrightnessDomeLight = brightness;
    }

    internal void DimCoaxialLight(double brightness)
    {
      CoaxialLight?.Dim(brightness);
      BrightnessCoaxialLight = brightness;
    }

    /// <summary>
    /// Examples: factors 0.5 by 0.5 with skip factor 1 pass the first test. Factors 1.0 by 1.0 with
    /// skip factor 2 pass the second. Factors 0.5 by 0.5 with skip factor 2 pass neither, so the
    /// result is false.
    /// </summary>
    public Boolean CheckConditionsForFindingFoV()
    {
      ImageFormat aoi = ImageFormats[ImageChoiceIndex];
      /* If the resolution is 4x by 4x (factorX, factorY) or if it is 2x1 in combination with a skipfactor of max 1 
       * or if it is 1x1 it is deemed to be high resolution enough, so that the FoV can be found 
       * otherwise the system has to change the imageformat internally and take a photo. This function 
       * just returns false and then the GUI will supply the work around method.*/
      if ((aoi.FactorX >= 0.5 && aoi.FactorY >= 0.5 && aoi.SkipFactor == 1)
          || (aoi.FactorX == 1.0 && aoi.FactorY == 1.0 && aoi.SkipFactor <= 2))
        return true;
      return false;
    }

    /// <summary>
    /// x and y are the measured field of the current format, in metres (the log shows them times
    /// 1000 as mm). Dividing by the format's factors scales them up to the full-frame maximum.
    /// </summary>
    public void StoreMaxFoV(double x, double y)
    {
      Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}({1:F1} [mm], {2:F1} [mm])",
                                    Utils45.GetNameOfCallingFunction(), 1000.0 * x, 1000.0 * y));

      ImageFormat aoi = ImageFormats[ImageChoiceIndex];
      // Example: x = 0.004 with FactorX 0.5 gives FovWidthMax 0.008. The maxima are saved to flash
      // before the new FoV is published.
      FovWidthMax = x / aoi.FactorX;
      FovHeightMax = y / aoi.FactorY;

      SaveCameraParametersToFlash();
      FoV = new Point { X = x, Y = y };
    }

    /// <summary>
    /// Public entry for an image choice by index; the format-based overload below does the camera
    /// work.
    /// </summary>
    internal void ApplyImageChoice(int imageChoiceIndex)
    {
      Trace.WriteLine($@"{Utils45.GetNameOfCallingFunction()}({imageChoiceIndex}) " +
                      $"(on camera with s/n '{SerialNumber}')");
      // The index is assigned before any check, so it keeps the new value even when the call below
      // throws.
      ImageChoiceIndex = imageChoiceIndex;   // this one must be set because it is an implicit parameter

      if (ImageFormats.IsNullOrEmpty())
      {
        string message = $"Ids{DeviceId}: No image formats (the initialization possibly has "
                         + "been cancelled. Possibly due to USB problems)";
        throw new uEyeCameraException(message, ApplicationErrors.ImageFormatNotSupported);
      }

      ImageFormat imageFormat = ImageFormats[imageChoiceIndex];

      try
      {
        ApplyImageChoice(imageFormat);
      }
      catch (IDSRequestedAOIDoesNotMatch)
      {
        // A format the camera cannot reproduce is marked not selectable before the exception goes
        // on to the caller.
        imageFormat.IsSelectable = false;
        throw;
      }
    }

    /// <summary>
    /// Binning comes out as 0 (disabled) for every skip factor. Skip factor 3 and any unlisted
    /// value give no subsampling, so turning the result back into a skip factor gives 1 for them.
    /// </summary>
    private static void SkipFactorToBinningAndSubSampling(int skipFactor,
                                                          out SubsamplingMode subsamplingMode,
                                                          out BinningMode binningMode)
    {
      switch (skipFactor)
      {
        case 1:
          // scale: 1  - subsamplingMode: 0;  binningMode: 0
          binningMode = 0;
          subsamplingMode = 0;
          break;
        case 2:
          // scale: 2  - subsamplingMode: 3;  binningMode: 0;
          binningMode = 0;
          subsamplingMode = SubsamplingMode.Vertical2X | SubsamplingMode.Horizontal2X; // 3
          break;

        case 3:
          // scale: 3  - subsamplingMode: 0;  binningMode: 0;
          binningMode = 0;
          subsamplingMode = 0;
          break;

        case 4:
          // scale: 4  - subsamplingMode: 12; binningMode: 0
          binningMode = 0;
          subsamplingMode = SubsamplingMode.Vertical4X | SubsamplingMode.Horizontal4X; // 12
          break;

        default:
          // If skipFactor is something else that this function is invalid, then the function
          // has been called wrongly. The user variable ** skipFactor ** must be
          // a member of this enum for the function to work.
          binningMode = 0;
          subsamplingMode = 0;
          break;
      }
    }

    /// <summary>
    /// Inverse mapping, driven by subsamplingMode alone; binningMode is not read. Any combination
    /// not listed is traced and treated as skip factor 1.
    /// </summary>
    private static int
      BinningAndSubSamplingToSkipFactor(SubsamplingMode subsamplingMode, BinningMode binningMode)
    {
      switch (subsamplingMode)
      {
        case SubsamplingMode.Disable:
          // scale: 1 - subsamplingMode: 0;  binningMode: 0;
          return 1;

        case SubsamplingMode.Vertical2X | SubsamplingMode.Horizontal2X:
          // scale: 2  - subsamplingMode: 3;  binningMode: 0;
          return 2;

        case SubsamplingMode.Vertical3X | SubsamplingMode.Horizontal3X:
          // scale: 3  - subsamplingMode: 48; binningMode: 0;
          return 3;

        case SubsamplingMode.Vertical4X | SubsamplingMode.Horizontal4X:
          // scale: 4  - subsamplingMode: 12; binningMode: 0
          return 4;

        case SubsamplingMode.Vertical5X | SubsamplingMode.Horizontal5X:
          //scale: 5 - subsamplingMode: 192; binningMode: 0;
          return 5;

        case SubsamplingMode.Vertical6X | SubsamplingMode.Horizontal6X:
          //scale: 6 - subsamplingMode: 768; binningMode: 0;
          return 6;

        case SubsamplingMode.Vertical8X | SubsamplingMode.Horizontal8X:
          //scale: 8 - subsamplingMode: 3072; binningMode: 0;
          return 8;

        case SubsamplingMode.Vertical16X | SubsamplingMode.Horizontal16X:
          //scale: 16 - subsamplingMode: 12288; binningMode: 0;
          return 16;

        default:
          // If subsamplingMode is something else that this function is invalid, then the function
          // has been called wrongly. The user variable ** subsamplingMode ** must be
          // a member of this enum for the function to work.
          Trace.WriteLine($"subsamplingMode {subsamplingMode} cannot be transformed to skip factor");
          return 1;
      }
    }

    /// <summary>
    /// Linear search using ImageFormat.Equals that returns the first matching index; if no format
    /// matches, it throws with ImageFormatNotSupported.
    /// </summary>
    private int imageChoiceIndexFromCameraParameters(IList<ImageFormat> imageFormats,
                                                     ImageFormat currentImageFormat)
    {
      for (int i = 0; i < imageFormats.Count; i++)
      {
        if (imageFormats[i].Equals(currentImageFormat))
        {
          return i;
        }
      }

      string message = $"Ids{DeviceId}: Image format '{currentImageFormat}' not supported by IDS";
      throw new uEyeCameraException(message, ApplicationErrors.ImageFormatNotSupported);
    }

    private void ApplyImageChoice(ImageFormat imageFormat)
    {
      Trace.WriteLine(
                      $@"{Utils45.GetNameOfCallingFunction()}({imageFormat}) ('{imageFormat.ResolutionIndication}')");

      lock (syncObjectKeepCommandsTogether)
      {
        // The streaming state is captured before stopping, so the finally block restarts streaming
        // only if it was on, even when a later step throws.
        bool wasStreaming = IsStreaming;
        if (IsStreaming)
        {
          StopStreaming();
        }

        try
        {
          SubsamplingMode subsampling;
          BinningMode binning;
          SkipFactorToBinningAndSubSampling(imageFormat.SkipFactor, out subsampling, out binning);

          // When no binning is wanted, binning is cleared before subsampling is set; otherwise
          // subsampling is set first and binning after. Each mode is written and read back only if
          // the camera reports it supports some mode of that kind.
          if (binning == BinningMode.Disable)
          {
            if (binningModesSupported != BinningMode.Disable)
            {
              SetBinning(binning);
              UpdateBinning();

            }
            if (subsamplingModesSupported != SubsamplingMode.Disable)
            {
              SetSubSampling(subsampling);
              UpdateSubsampling();
            }
          }
          else
          {
            if (subsamplingModesSupported != SubsamplingMode.Disable)
            {
              SetSubSampling(subsampling);
              UpdateSubsampling();
            }
            if (binningModesSupported != BinningMode.Disable)
            {
              SetBinning(binning);
              UpdateBinning();
            }
          }

          // The size and position ranges are re-read after the mode change and before the AOI is
          // written.
          UpdateSizeRange();
          UpdatePosRange();

          SetAoi(new Rectangle { X = imageFormat.X, Y = imageFormat.Y,
              Width = imageFormat.AoiWidthInPixels, Height = imageFormat.AoiHeightInPixels });

          // The AOI the camera actually accepted is read back, to be compared with the request
          // below.
          Rectangle rect = UpdateAoi();

          // Memory is reallocated before the comparison, so the buffers match the camera's actual
          // AOI even when the check then throws.
          ReallocateMemory();

          Rectangle requestedRect = new Rectangle { X = imageFormat.X,
              Y = imageFormat.Y, Width = imageFormat.AoiWidthInPixels,
              Height = imageFormat.AoiHeightInPixels };
          if (rect != requestedRect)
          {
            throw new IDSRequestedAOIDoesNotMatch(
              $"Ids{DeviceId}: Requested AOI not supported by this camera " +
              $"({RectDifferencesToa(rect, requestedRect)})",
              ApplicationErrors.RequestedAOINotMatched);
          }

          // The scale factor and the resolution-dependent values change only after the AOI check
          // passes; a mismatch leaves the earlier values in place.
          currentBitmapScaleFactor = imageFormat.BitmapScaleFactor;

          InitialiseResolutionDependentParameters(imageFormat);

          // A fixed framerate and a fixed exposure time are written again after the format change;
          // automatic modes are left alone.
          if (!AutoFramerate)
          {
            LogSend(string.Format(CultureInfo.InvariantCulture, "Timing.Framerate.Set({0})", TargetFrameRate));
            Camera.Timing.Framerate.Set(TargetFrameRate);
          }
          if (!AutoExposure)
          {
            SetExposure(ExposureTimeInMs);
          }
        }
        finally
        {
          if (wasStreaming)
          {
            StartStreaming();
          }
        }
      }
    }

    /// <summary>
    /// Example: FovWidthMax 0.008 with FactorX 0.5 gives FoV.X 0.004. With WidthInPixels 1024 this
    /// gives a pixel size of about 3.91 µm.
    /// </summary>
    private void InitialiseResolutionDependentParameters(ImageFormat imageFormat)
    {
      FoV = new Point { X = imageFormat.FactorX * FovWidthMax,
          Y = imageFormat.FactorY * FovHeightMax };

      Resolution = new System.Drawing.Point { X = imageFormat.WidthInPixels,
          Y = imageFormat.HeightInPixels };

      DeterminePixelSize(FoV.X, FoV.Y, Resolution.X, Resolution.Y,
                         out pixelSizeX, out pixelSizeY);
    }

    private static void DeterminePixelSize(double fovWidth, double fovHeight,
                                           int resolutionX, int resolutionY,
                                           out double pixelSizeX, out double pixelSizeY)
    {
      Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                                    "Fov        X: {0,-6:F1}, Y: {1,-6:F1} [µm]",
                                    1.0e6 * fovWidth, 1.0e6 * fovHeight));
      // Without this guard, dividing by a zero resolution would give Infinity or NaN; a zero
      // resolution gives pixel sizes of 0.0 instead.
      if (resolutionX != 0 && resolutionY != 0)
      {
        pixelSizeX = fovWidth / resolutionX;
        pixelSizeY = fovHeight / resolutionY;
        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Pixel size X: {0,7:F2}, Y: {1,7:F2} [µm]",
                                          1.0e6 * pixelSizeX, 1.0e6 * pixelSizeY));
      }
      else
      {
        pixelSizeX = 0.0;
        pixelSizeY = 0.0;
      }
    }

    /// <summary>
    /// Formats both rectangles for the AOI mismatch message, e.g. "Requested (x, y, w, h) = (0, 0,
    /// 1280, 1024), returned (0, 0, 1280, 1020)".
    /// </summary>
    private static string RectDifferencesToa(Rectangle actualRect, Rectangle requestedRect)
    {
      return $@"Requested (x, y, w, h) = ({requestedRect.X}, {requestedRect.Y}, {requestedRect.Width}, " +
             $@"{requestedRect.Height}), returned ({actualRect.X}, {actualRect.Y}, " +
             $@"{actualRect.Width}, {actualRect.Height})";
    }

    /// <summary>
    /// FlipX drives left-right mirroring and FlipY drives up-down mirroring, each as a separate SDK
    /// call.
    /// </summary>
    internal void SetFlipValues()
    {
      RopEffectSet(RopEffectMode.LeftRight, FlipX);
      RopEffectSet(RopEffectMode.UpDown, FlipY);
    }

    /// <summary>
    /// Re-applies the current index through the full sequence, including the index check, the AOI
    /// check and the streaming stop and restart.
    /// </summary>
    internal void UpdateImageChoice()
    {
      ApplyImageChoice(ImageChoiceIndex);
    }

    /// <summary>
    /// Logs the command before sending it, then passes the returned status to CheckStatus.
    /// </summary>
    private void RopEffectSet(RopEffectMode ropEffectMode, bool enable)
    {
      LogSend($"RopEffect.Set({ropEffectMode}, {enable})");
      uEye.Defines.Status status = Camera.RopEffect.Set(ropEffectMode, enable);
      CheckStatus(status);
    }

    #region I2C implementation

    /// <summary>
    /// One lock shared by Read and Write, so transfers on the I2C bus never interleave.
    /// </summary>
    private readonly object syncObjectI2C = new LockClass();

    /// <summary>
    /// Reads from the I2C bus.
    /// </summary>
    /// <param name="s32DeviceAddr">The address of the device we want to read</param>
    /// <param name="s32RegisterAddr">The address of the first register we want to read</param>
    /// <returns>A byte array with the two registers read starting at s32RegisterAddr </returns>
    byte[] II2CService.Read(int s32DeviceAddr, int s32RegisterAddr)
    {
      lock (syncObjectI2C)
      {
        // The buffer is fixed at two bytes and passed by ref. The read is logged before its status
        // is checked, so a failed read still shows up in the log.
        byte[] buf = new byte[2]; // two registers
        uEye.Defines.Status stat = this.Camera.I2C.Read(s32DeviceAddr, s32RegisterAddr, ref buf);
        LogReceive($@"I2C.Read({s32DeviceAddr}, {s32RegisterAddr}, " +
                   $@"out {Utils.byteArray2a(buf)})");
        CheckStatus(stat);
        return buf;
      }
    }

    /// <summary>
    /// Writes onto the I2C bus.
    /// </summary>
    /// <param name="s32DeviceAddr">The address of the device we want to write onto</param>
    /// <param name="s32RegisterAddr">The address of the first register we want to write to</param>
    /// <param name="data">The values we want to respectively write into the registers starting
    /// at s32RegisterAddr
    /// </param>
    void II2CService.Write(int s32DeviceAddr, int s32RegisterAddr, byte[] data)
    {
      lock (syncObjectI2C)
      {
        // Logged before sending, so the log shows the attempt even when the write then fails its
        // status check.
        LogSend($@"I2C.Write({s32DeviceAddr}, {s32RegisterAddr}, " +
                $@"{Utils.byteArray2a(data)})");
        uEye.Defines.Status stat = this.Camera.I2C.Write(s32DeviceAddr, s32RegisterAddr, data);
        CheckStatus(stat);
      }
    }

    #endregion I2C implementation

    /// <summary>
    /// Re-reads the cached properties from the camera. Auto features are queried only when
    /// supported, and white balance is read both as an activate mode and as an enabled flag. The
    /// gain-support flags are stored and logged before their status is checked, and the binning,
    /// subsampling and range values are refreshed last.
    /// </summary>
    private void UpdateParameters()
    {
      if (AutoFramerateSupported)
      {
        AutoFramerate = GetAutoFramerate();
      }
      if (AutoExposureSupported)
      {
        AutoExposure = GetAutoExposure();
      }
      if (AutoGainSupported)
      {
        AutoGain = GetAutoGain();
      }
      if (AutoWhiteBalanceSupported)
      {
        ActivateModeWhiteBalance = GetAutoWhiteBalanceActivateMode(true);
        AutoWhiteBalance = GetAutoWhiteBalanceEnabled();
      }

      UpdateMasterGain(true);

      bool isMasterSupported;
      bool isRedSupported;
      bool isGreenSupported;
      bool isBlueSupported;
      uEye.Defines.Status status = Camera.Gain.Hardware.GetSupported(out isMasterSupported, out isRedSupported,
                                                                     out isGreenSupported, out isBlueSupported);
      IsMasterSupported = isMasterSupported;
      IsRedSupported = isRedSupported;
      IsGreenSupported = isGreenSupported;
      IsBlueSupported = isBlueSupported;
      LogReceive($"Gain.Hardware.GetSupported(out {nameof(isMasterSupported)}: {IsMasterSupported}, " +
                 $"out {nameof(IsRedSupported)}: {IsRedSupported}, " +
                 $"out {nameof(IsGreenSupported)}: {IsGreenSupported}, " +
                 $"out {nameof(IsBlueSupported)}: {IsBlueSupported})");
      CheckStatus(status);

      GetWhiteBalanceParameters(true);

      if (binningModesSupported != BinningMode.Disable)
      {
        UpdateBinning();
      }
      if (subsamplingModesSupported != SubsamplingMode.Disable)
      {
        UpdateSubsampling();
      }

      UpdateSizeRange();
      UpdatePosRange();
    }

    /// <summary>
    /// The camera is written first; if CheckStatus throws, MasterGain keeps its old value.
    /// </summary>
    internal void SetMasterGain(int value)
    {
      LogSend($"Gain.Hardware.Scaled.SetMaster({value})");
      uEye.Defines.Status status = Camera.Gain.Hardware.Scaled.SetMaster(value);
      CheckStatus(status);
      MasterGain = value;
    }

    private bool GetAutoFramerate()
    {
      bool enabled;
      uEye.Defines.Status status = Camera.AutoFeatures.Software.Framerate.GetEnable(out enabled);
      LogReceive($"AutoFeatures.Software.Framerate.GetEnable(out {enabled})");
      CheckStatus(status);
      return enabled;
    }

    /// <summary>
    /// A StatusErrorException here is handled as expected and not rethrown, so AutoFramerate takes
    /// the requested value even when the camera rejects it. The previous cached value is returned,
    /// e.g. true before and enable false returns true and leaves the property false.
    /// </summary>
    internal bool SetAutoFramerate(bool enable)
    {
      LogSend($"AutoFeatures.Software.Framerate.SetEnable({enable})");
      uEye.Defines.Status status = Camera.AutoFeatures.Software.Framerate.SetEnable(enable);
      try
      {
        CheckStatus(status);
      }
      catch (StatusErrorException e)
      {
        WELRORA.UtilsManaged.Utils.HandleExpectedException(e, false, false);
      }

      bool previous = AutoFramerate;
      AutoFramerate = enable;
      return previous;
    }

    private bool GetAutoExposure()
    {
      bool enabled;
      uEye.Defines.Status status = Camera.AutoFeatures.Software.Shutter.GetEnable(out enabled);
      LogReceive($"AutoFeatures.Software.Shutter.GetEnable(out {enabled})");
      CheckStatus(status);
      return enabled;
    }

    /// <summary>
    /// Unlike SetAutoFramerate, a status failure here goes out before the cached flag changes. As
    /// with the framerate setter, the previous value is returned.
    /// </summary>
    internal bool SetAutoExposure(bool enable)
    {
      LogSend($"AutoFeatures.Software.Shutter.SetEnable({enable})");
      uEye.Defines.Status status = Camera.AutoFeatures.Software.Shutter.SetEnable(enable);
      CheckStatus(status);

      bool previous = AutoExposure;
      AutoExposure = enable;
      return previous;
    }

    private bool GetAutoGain()
    {
      bool enabled;
      uEye.Defines.Status status = Camera.AutoFeatures.Software.Gain.GetEnable(out enabled);
      LogReceive($"AutoFeatures.Software.Gain.GetEnable(out {enabled})");
      CheckStatus(status);
      return enabled;
    }

    internal bool SetAutoGain(bool enable)
    {
      LogSend($"AutoFeatures.Software.Gain.SetEnable({enable})");
      uEye.Defines.Status status = Camera.AutoFeatures.Software.Gain.SetEnable(enable);
      CheckStatus(status);

      bool previous = AutoGain;
      AutoGain = enable;
      return previous;
    }

    /// <summary>
    /// This uses the ActivateMode overload of WhiteBalance.GetEnable; GetAutoWhiteBalanceEnabled
    /// uses the bool overload of the same call.
    /// </summary>
    private ActivateMode GetAutoWhiteBalanceActivateMode(bool log = true)
    {
      ActivateMode activateMode;
      uEye.Defines.Status status = Camera.AutoFeatures.Software.WhiteBalance.GetEnable(out activateMode);
      if (log)
      {
        LogReceive($"AutoFeatures.Software.WhiteBalance.GetEnable(out {activateMode})");
      }
      CheckStatus(status);
      return activateMode;
    }

    private void SetAutoWhiteBalanceActivateMode(ActivateMode activateMode)
    {
      LogSend($"AutoFeatures.Software.WhiteBalance.SetEnable({activateMode})");
      uEye.Defines.Status status = Camera.AutoFeatures.Software.WhiteBalance.SetEnable(activateMode);
      CheckStatus(status);
      ActivateModeWhiteBalance = activateMode;
    }

    private bool GetAutoWhiteBalanceEnabled()
    {
      bool enabled;
      uEye.Defines.Status status = Camera.AutoFeatures.Software.WhiteBalance.GetEnable(out enabled);
      LogReceive($"AutoFeatures.Software.WhiteBalance.GetEnable(out {enabled})");
      CheckStatus(status);
      return enabled;
    }

    internal void SetAutoWhiteBalance(bool enable)
    {
      LogSend($"AutoFeatures.Software.WhiteBalance.SetEnable({enable})");
      uEye.Defines.Status status = Camera.AutoFeatures.Software.WhiteBalance.SetEnable(enable);
      CheckStatus(status);
      AutoWhiteBalance = enable;
    }

    internal void LoadParametersFromFile(string file)
    {
      // Streaming is stopped before the memory lock is taken, and restarted only after the cached
      // properties have been re-read.
      bool wasStreaming = IsStreaming;
      if (IsStreaming)
      {
        StopStreaming();
      }

      lock (syncObjectIdsMemory)
      {
        var memory = Camera.Memory;
        int[] memoryIds;
        uEye.Defines.Status status = memory.GetList(out memoryIds);
        CheckStatus(status);
        // When the list comes back null, nothing is freed and "0" is logged.
        if (memoryIds != null)
        {
          LogReceive($"Memory.GetList(out {memoryIds.Length})");
          LogSend("Memory.Free()");
          status = memory.Free(memoryIds);
          CheckStatus(status);
        }
        else
        {
          LogReceive("Memory.GetList(out 0)");
        }

        // The parameter file is loaded only after any allocated image memory has been freed.
        var parameter = Camera.Parameter;
        LogSend("Parameter.Load('" + file + "')");
        status = parameter.Load(file);
        CheckStatus(status);

        // Memory is allocated again only if some existed before the load; a camera that had none
        // gets none.
        if (memoryIds != null)
        {
          LogSend("Memory.Allocate()");
          status = memory.Allocate();
          CheckStatus(status);
        }
      }

      UpdateParameters();

      if (wasStreaming)
      {
        StartStreaming();
      }
    }

    /// <summary>
    /// Writes the camera's current parameters to the file, logging the command first and checking
    /// the returned status.
    /// </summary>
    internal void SaveParametersToFile(string file)
    {
      LogSend("Parameter.Save('" + file + "')");
      uEye.Defines.Status status = Camera.Parameter.Save(file);
      CheckStatus(status);
    }
  }
}
