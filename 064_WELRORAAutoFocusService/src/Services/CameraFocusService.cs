using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Emgu.CV;
using Emgu.CV.Structure;
using WELRORA.AutoFocus.Models;
using WELRORA.AutoFocusService.Interfaces;
using WELRORA.CameraService.uEyeIds;
using WELRORA.CameraService.uEyeIds.ServiceUI;
using WELRORA.Mock.CameraService.ServiceUI;
using WELRORA.NuGet.CameraService.Common;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.AutoFocusService.Services
{
    /// <summary>
    /// Owns per-camera focus and algorithm settings keyed by camera serial number, and runs the
    /// focus search. The search fields below are shared by every call, so only one search should
    /// run at a time.
    /// </summary>
    internal class CameraFocusService : ICameraFocusService
    {
        public bool IsDebugMode => false;

        private readonly List<FocusEntryModel> _focusData = new List<FocusEntryModel>();
        /// <summary>
        /// Reset to 0 at the start of every search. Any frame scoring above 0 then sets the best
        /// position.
        /// </summary>
        private double _bestFocus = double.MinValue;
        private readonly String _autoFocusFolder = Path.Combine(Utils.BaseDir, "AutoFocus");
        private Dictionary<string, FocusFindingModel> _cameraFocusFindingSettings;
        private Dictionary<string, FocusAlgorithmSettings> _focusAlgorithmSettings;
        private const int MinFocusAreaSize = 256; // [px] Focus Area size to enable fast mode. If either width or height is < this value, 'small' mode will be used.
        private ISerializationServiceUi _serializer;
        private const int MoveToFinalPositionTimeoutMs = 5000;
        /// <summary>
        /// The multiplier is applied to the estimated move time in MoveWithFocusCalculationAsync.
        /// </summary>
        private const double MarginEstimatedEndTime = 1.2; // 20% margin on estimated end time.
        /// <summary>
        /// This speed is used only for the final move to the best position, not while sampling.
        /// </summary>
        private const double MachineSpeed = 0.025; // [m/s] speed to go to optimal focus position.
        private const double MicroMeterPerMeter = 1e6;
        private const int ExposureApplyWaitTimeMs = 100;
        private const int DefaultNumberEntriesForTrendCalculation = 5;
        /// <summary>
        /// The default is negative, so a flat or rising trend never stops a pass.
        /// </summary>
        private const double DefaultDownwardTrendThreshold = -1;

        /// <summary>
        /// Keeps track of the best point we have found so far (using the 'old' coordinate system, i.e. before camera laser calibration moves).
        /// </summary>
        private double _bestMinPosition;

        /// <summary>
        /// Keeps track of the best point we have found so far (using the 'old' coordinate system, i.e. before camera laser calibration moves).
        /// </summary>
        private double _bestMaxPosition;


        /// <summary>
        /// Focus-offset and calibration system are ’ a hit difficult to control. Could be that offsets are slipping due to temperature. Allow for some margin in MachinePositionError.
        /// </summary>
        private const double MachinePositionError = 0.0000003; // [m]

        /// <summary>
        /// Time in ms to poll the Z-position.<br/>
        /// The time-out of the machine is 500 ms, so polling should be faster.
        /// </summary>
        private const int ZPositionPollTimeMs = 10;

        /// <summary>
        /// Used to keep track of how many pictures we have currently in the AutoFocus folder.<br/>
        /// Used only when IsDebugMode == true.
        /// </summary>
        private int _pictureCount;
        private bool _isSmallFocusAreaMode;

        /// <summary>
        /// Combination of FocusFindingModel provided by camera overlay and the global fiducial focus finding model provided by the fiducial overlay.
        /// </summary>
        private FocusFindingModel _focusSettingsToUse;

        /// <summary>
        /// Indicates that the global fiducial focus finding is used instead of the camera specific one.
        /// </summary>
        private bool _fiducialOverruleFocusSettings;

        /// <summary>
        /// Fiducial focus setting used when corresponding fiducial model is active.
        /// </summary>
        private FocusFindingModel _fiducialFocusFindingModel;

        /// <summary>
        /// Subscribe to changes in the fiducial focus finding model.
        /// </summary>
        public void AddOnFiducialFocusFindingModelChanged(EventHandler handler)
        {
            _onFiducialFocusFindingModelChanged += handler;
        }

        /// <summary>
        /// Unsubscribe to changes in the fiducial focus finding model.
        /// </summary>
        public void RemoveOnFiducialFocusFindingModelChanged(EventHandler handler)
        {
            _onFiducialFocusFindingModelChanged -= handler;
        }

        /// <summary>
        /// Subscribe to changes when the focus should be calculated with the specific camera settings or the fiducial settings.
        /// </summary>
        public void AddOnFiducialOverruleSettingChanged(EventHandler handler)
        {
            _onFiducialOverruleSettingChanged += handler;
        }

        /// <summary>
        /// Unsubscribe to changes when the focus should be calculated with the specific camera settings or the fiducial settings.
        /// </summary>
        public void RemoveOnFiducialOverruleSettingChanged(EventHandler handler)
        {
            _onFiducialOverruleSettingChanged -= handler;
        }

        /// <summary>
        /// Subscribe to the event that focus status is changed.
        /// </summary>
        public void AddOnFocusStatusChanged(EventHandler<FocusStatusChangedEventArgs> handler)
        {
            _onFocusStatusChanged += handler;
        }

        /// <summary>
        /// Unsubscribe from the event that focus status is changed.
        /// </summary>
        public void RemoveOnFocusStatusChanged(EventHandler<FocusStatusChangedEventArgs> handler)
        {
            _onFocusStatusChanged -= handler;
        }

        /// <summary>
        /// Must be called before any other member. Until then, the settings dictionaries are null
        /// and most getters throw.
        /// </summary>
        public void Initialize(ISerializationServiceUi serializer)
        {
            _serializer = serializer;
            _cameraFocusFindingSettings = new Dictionary<string, FocusFindingModel>();
            _focusAlgorithmSettings = new Dictionary<string, FocusAlgorithmSettings>();
        }

        /// <summary>
        /// A missing file leaves the current dictionary in place, which is empty after Initialize.
        /// </summary>
        public void LoadFocusSettings(string filePathFocusSettings, string filePathAlgorithmSettings)
        {
            if (File.Exists(filePathFocusSettings))
            {
                _cameraFocusFindingSettings = _serializer.Deserialize<Dictionary<string, FocusFindingModel>>(filePathFocusSettings);
            }

            if (File.Exists(filePathAlgorithmSettings))
            {
                _focusAlgorithmSettings = _serializer.Deserialize<Dictionary<string, FocusAlgorithmSettings>>(filePathAlgorithmSettings);
            }
        }

        /// <summary>
        /// The directory is only created when the file does not yet exist. An existing file is
        /// overwritten.
        /// </summary>
        public void SaveFocusSettings(string filePathFocusSettings, string filePathAlgorithmSettings)
        {
            if (!File.Exists(filePathFocusSettings))
            {
                string directoryName = Path.GetDirectoryName(filePathFocusSettings);
                if (!string.IsNullOrEmpty(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
            }
            
            if (_cameraFocusFindingSettings != null)
            {
                _serializer.Serialize(filePathFocusSettings, _cameraFocusFindingSettings);        
            }

            if (!File.Exists(filePathAlgorithmSettings))
            {
                string directoryName = Path.GetDirectoryName(filePathAlgorithmSettings);
                if (!string.IsNullOrEmpty(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
            }

            if (_focusAlgorithmSettings != null)
            {
                _serializer.Serialize(filePathAlgorithmSettings, _focusAlgorithmSettings);   
            }
        }

        /// <summary>
        /// Unknown serials get the defaults, which are stored so that later changes persist. If the
        /// dictionary is null, a fresh default is returned that is not stored.
        /// </summary>
        public FocusAlgorithmSettings GetFocusAlgorithmSettings(string cameraSerialNumber)
        {
            if (string.IsNullOrEmpty(cameraSerialNumber))
            {
                return null;
            }

            if (_focusAlgorithmSettings == null)
            {
                return CreateDefaultFocusAlgorithmSettings();
            }

            if (!_focusAlgorithmSettings.ContainsKey(cameraSerialNumber))
            {
                _focusAlgorithmSettings[cameraSerialNumber] = CreateDefaultFocusAlgorithmSettings();
            }

            return _focusAlgorithmSettings[cameraSerialNumber];
        }

        public void SetFocusAlgorithmSettings(string serialNumber, FocusAlgorithmSettings settings)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }

            if (settings == null)
            {
                return;
            }

            if (_focusAlgorithmSettings == null)
            {
                return;
            }

            _focusAlgorithmSettings[serialNumber] = settings;
        }

        public void SetNumberEntriesForTrendCalculation(string serialNumber, int numberEntriesForTrendCalculation)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }
            // The call also creates the default entry, so the index below always finds the key.
            if (GetFocusAlgorithmSettings(serialNumber) == null)
            {
                return;
            }
            _focusAlgorithmSettings[serialNumber].NumberEntriesForTrendCalculation = numberEntriesForTrendCalculation;
        }

        public void SetDownwardTrendThreshold(string serialNumber, double downwardTrendThreshold)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }
            if (GetFocusAlgorithmSettings(serialNumber) == null)
            {
                return;
            }
            _focusAlgorithmSettings[serialNumber].DownwardTrendThreshold = downwardTrendThreshold;
        }

        /// <summary>
        /// This adds an empty model for unknown serials. The getters and setters below therefore
        /// create entries as a side effect.
        /// </summary>
        public FocusFindingModel GetFocusSettings(string cameraSerialNumber)
        {
            if (cameraSerialNumber == null)
            {
                return null;
            }

            if (!_cameraFocusFindingSettings.ContainsKey(cameraSerialNumber))
            {
                _cameraFocusFindingSettings[cameraSerialNumber] = new FocusFindingModel();
            }
            return _cameraFocusFindingSettings[cameraSerialNumber];
        }

        public void SetFocusSettings(string cameraSerialNumber, FocusFindingModel focusSettings)
        {
            if (cameraSerialNumber == null)
            {
                return;
            }
            // A null model may be stored. Later calls to GetFocusArea and similar getters then
            // return null or the defaults.
            _cameraFocusFindingSettings[cameraSerialNumber] = focusSettings;
        }

        public FocusArea GetFocusArea(string cameraSerialNumber)
        {
            if (cameraSerialNumber == null)
            {
                return null;
            }
            return GetFocusSettings(cameraSerialNumber)?.FocusArea;
        }

        public void SetFocusArea(string cameraSerialNumber, FocusArea focusArea)
        {
            if (cameraSerialNumber == null)
            {
                return;
            }

            if (GetFocusSettings(cameraSerialNumber) == null)
            {
                return;
            }

            _cameraFocusFindingSettings[cameraSerialNumber].FocusArea = focusArea;
        }

        public ImageFormatType GetImageFormat(string cameraSerialNumber)
        {
            if (cameraSerialNumber == null)
            {
                return ImageFormatType.Default;
            }
            var focusSettings = GetFocusSettings(cameraSerialNumber);
            if (focusSettings == null)
            {
                return ImageFormatType.Default;
            }

            return focusSettings.ImageFormat;
        }

        public void SetImageFormat(string cameraSerialNumber, ImageFormatType imageFormat)
        {
            if (cameraSerialNumber == null)
            {
                return;
            }

            if (GetFocusSettings(cameraSerialNumber) == null)
            {
                return;
            }

            _cameraFocusFindingSettings[cameraSerialNumber].ImageFormat = imageFormat;
        }

        public double? GetDistanceBetweenConsecutiveFrames(string cameraSerialNumber)
        {
            if (cameraSerialNumber == null)
            {
                return null;
            }
            return GetFocusSettings(cameraSerialNumber)?.DistanceBetweenConsecutiveFrames;
        }

        /// <summary>
        /// A null serial number throws from the dictionary lookup in GetFocusSettings.
        /// </summary>
        public void SetDistanceBetweenConsecutiveFrames(string cameraSerialNumber, double distanceBetweenConsecutiveFrames)
        {
            if (GetFocusSettings(cameraSerialNumber) == null)
            {
                return;
            }

            _cameraFocusFindingSettings[cameraSerialNumber].DistanceBetweenConsecutiveFrames = distanceBetweenConsecutiveFrames;
        }

        public double? GetMaximumSearchDistance(string cameraSerialNumber)
        {
            return GetFocusSettings(cameraSerialNumber)?.MaximumSearchDistance;
        }

        public void SetMaximumSearchDistance(string cameraSerialNumber, double maximumSearchDistance)
        {
            if (GetFocusSettings(cameraSerialNumber) == null)
            {
                return;
            }

            _cameraFocusFindingSettings[cameraSerialNumber].MaximumSearchDistance = maximumSearchDistance;
        }

        /// <summary>
        /// Returns a copy, so callers can't change the stored fiducial model.
        /// </summary>
        public FocusFindingModel GetFiducialFocusSettings()
        {
            return new FocusFindingModel(_fiducialFocusFindingModel);
        }

        /// <summary>
        /// Pass false to update the model without notifying subscribers, for example while loading.
        /// </summary>
        public void SetFiducialFocusSettings(FocusFindingModel focusFindingModel, bool invokeChangedEvent = true)
        {
            _fiducialFocusFindingModel = focusFindingModel;
            if (invokeChangedEvent)
            {
                _onFiducialFocusFindingModelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SetFiducialOverruleSetting(bool overruleFocusSettings)
        {
            _fiducialOverruleFocusSettings = overruleFocusSettings;
            _onFiducialOverruleSettingChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool GetFiducialOverruleSetting()
        {
            return _fiducialOverruleFocusSettings;
        }
        /// <summary>
        /// Always returns a new model, so the FocusArea default assigned in FindFocusAsync is never
        /// written back to the stored settings. FocusArea itself is shared, not copied.
        /// </summary>
        private FocusFindingModel GetFocusFindingModelToUse(ICameraServiceUi camera, FocusFindingModel focusFindingModel) 
        {
            var settings = GetFocusSettings(camera != null ? camera.GetSerialNumber() : null);
            if (focusFindingModel == null) 
            {
                if (settings == null) 
                {
                    return null;
                }
                return new FocusFindingModel 
                {
                    MaximumSearchDistance = settings.MaximumSearchDistance,
                    DistanceBetweenConsecutiveFrames = settings.DistanceBetweenConsecutiveFrames,
                    ImageFormat = settings.ImageFormat,
                    FocusArea = settings.FocusArea
                };
            }
            return new FocusFindingModel 
            {
                MaximumSearchDistance = focusFindingModel.MaximumSearchDistance,
                DistanceBetweenConsecutiveFrames = focusFindingModel.DistanceBetweenConsecutiveFrames,
                ImageFormat = focusFindingModel.ImageFormat,
                FocusArea = focusFindingModel.FocusArea
            };
        }
        public async Task<bool> FindFocusAsync(ICameraServiceUi camera, IMoveZ moveZ, FocusFindingModel focusFindingModel, CancellationToken cancelationToken)
        {
            if (cancelationToken.IsCancellationRequested)
            {
                return false;
            }

            _pictureCount = 0;

            // Mock cameras cannot focus. The method returns before any camera or motion settings
            // are touched.
            if (camera is IMockCameraServiceUi)
            {
                return false;
            }

            if (moveZ == null)
            {
                throw new Exception("There is no hardware to move the camera in focus-direction");
            }

            // Clears the results from the previous search. Without this, an old best focus would
            // win.
            ResetFocusData();

            if (IsDebugMode)
            {
                RemoveAllSavedImagesFromLastFocus();
            }

            _focusSettingsToUse = GetFocusFindingModelToUse(camera, focusFindingModel);
            if (_focusSettingsToUse == null)
            {
                throw new Exception("There are no focus settings for camera " + camera.GetSerialNumber());
            }

            // These are captured before the focus camera mode is pushed, so the finally block can
            // restore the operator's values.
            camera.GetParameterValue(GenICamParameterId.AutoExposureCurrentMode, out string autoExposureMode);
            double exposureValue = camera.GetParameter(GenICamParameterId.ExposureTime).GetSpecific<double>().Value;
            double frameRateValue = camera.GetParameter(GenICamParameterId.AcquisitionFrameRate).GetSpecific<double>().Value;

            // This push must happen before the try. The finally block pops the mode and must not
            // run if the push failed.
            await camera.PushCameraModeAsync(this, CameraMode.Focus, _focusSettingsToUse.ImageFormat).ConfigureAwait(false);
            bool lutEnabled = camera.IsLutEnabled();
            try
            {
                _onFocusStatusChanged?.Invoke(this, new FocusStatusChangedEventArgs(camera.GetCameraId(), true));

                if (lutEnabled)
                {
                    camera.DisableLut();
                }

                //Get the bound and size parameters from the camera.
                camera.GetParameterValue(GenICamParameterId.OffsetX, out long initialOffsetX);
                camera.GetParameterValue(GenICamParameterId.OffsetY, out long initialOffsetY);
                camera.GetParameterValue(GenICamParameterId.SensorWidth, out long sensorMaxWidth);
                camera.GetParameterValue(GenICamParameterId.SensorHeight, out long sensorMaxHeight);
                camera.GetParameterValue(GenICamParameterId.Width, out long widthInit);
                camera.GetParameterValue(GenICamParameterId.Height, out long heightInit);

                //The offset values reported by the camera are with the current camera setup (based on sensor Width and Height).
                camera.GetParameterValue(GenICamParameterId.ReverseX, out bool reverseX);
                camera.GetParameterValue(GenICamParameterId.ReverseY, out bool reverseY);

                // Without a usable area, the whole current image is used. Its width and height
                // come from before the AOI change.
                if (IsFocusAreaNullOrEmpty(_focusSettingsToUse.FocusArea))
                {
                    // Default only for SnapshotEntireImage mode.
                    _focusSettingsToUse.FocusArea = new FocusArea { X = 0, Y = 0, Width = (int)widthInit, Height = (int)heightInit };
                }

                // When either side is below 256 px, the captured frame is cropped to the focus
                // area before scoring (see GetFocusValueAsync).
                _isSmallFocusAreaMode = _focusSettingsToUse.FocusArea.Width < MinFocusAreaSize ||
                                        _focusSettingsToUse.FocusArea.Height < MinFocusAreaSize;

                ImageFormatSettings imageFormatSettings = camera.GetImageFormatSettings()[ camera.GetImageFormat()];

                // With subsampling done in software, the sensor still delivers full resolution.
                // The focus area is given in subsampled pixels, so it is scaled up to sensor
                // pixels. For example, with factor 2, X 100 and offset 8, the sensor offset is
                // 208.
                bool useSoftSubsampling = imageFormatSettings.SubSamplingFactor > 1 && !camera.HasSubSamplingSupport();

                //in case of subsampling, focus settings are based on the visible image, but the camera needs the according sensor coordinates. 
                // As the rows and columns may used in the subsampled case, the resulting image may differ in the bottom right
                // part dur to odd numbers. 
                long focusOffsetX = useSoftSubsampling
                    ? initialOffsetX + _focusSettingsToUse.FocusArea.X * imageFormatSettings.SubSamplingFactor
                    : initialOffsetX + _focusSettingsToUse.FocusArea.X;//note: in case of subsampling, the offset must match modulo 2.

                long focusOffsetY = useSoftSubsampling
                    ? initialOffsetY + _focusSettingsToUse.FocusArea.Y * imageFormatSettings.SubSamplingFactor
                    : initialOffsetY + _focusSettingsToUse.FocusArea.Y;

                long focusWidth = useSoftSubsampling
                    ? _focusSettingsToUse.FocusArea.Width * imageFormatSettings.SubSamplingFactor
                    : _focusSettingsToUse.FocusArea.Width;

                long focusHeight = useSoftSubsampling
                    ? _focusSettingsToUse.FocusArea.Height * imageFormatSettings.SubSamplingFactor
                    : _focusSettingsToUse.FocusArea.Height;


                if (camera is IUEyeCameraServiceUi idsCameraServiceUI)
                {
                    if (reverseX)
                    {
                        // Mirrors the AOI for a reversed axis. Without subsampling, an initial
                        // offset of 0, a width of 1000, X 100 and area width 200 give an offset of
                        // 0+1000-(100+200) = 700.
                        focusOffsetX = useSoftSubsampling
                            ? sensorMaxWidth - (focusOffsetX + focusWidth)
                            : initialOffsetX + widthInit - (_focusSettingsToUse.FocusArea.X + _focusSettingsToUse.FocusArea.Width);
                    }

                    if (reverseY)
                    {
                        focusOffsetY = useSoftSubsampling
                            ? sensorMaxHeight - (focusOffsetY + focusHeight)
                            : initialOffsetY + heightInit - (_focusSettingsToUse.FocusArea.Y + _focusSettingsToUse.FocusArea.Height);
                    }
                }

                // Auto intensity is turned off so that brightness changes do not alter the
                // sharpness score between frames.
                camera.SetParameterValue(GenICamParameterId.AutoIntensityActive, false);

                // The AOI is changed only while streaming is paused.
                await camera.PauseStreamingAsync();

                if (camera is IUEyeCameraServiceUi)
                {
                    IUEyeCameraServiceUi tempCamera = camera as IUEyeCameraServiceUi;
                    if (tempCamera != null) tempCamera.SetAoi((int)focusOffsetX, (int)focusOffsetY, (int)focusWidth, (int)focusHeight);
                }
                else//for all other cameras
                {
                    // The offset is written before and after the size. Depending on which is set
                    // first, the camera may reject an offset that does not fit the old size.
                    camera.SetParameterValue(GenICamParameterId.OffsetX, focusOffsetX);
                    camera.SetParameterValue(GenICamParameterId.OffsetY, focusOffsetY);
                    camera.SetParameterValue(GenICamParameterId.Width, focusWidth);
                    camera.SetParameterValue(GenICamParameterId.Height, focusHeight);
                    camera.SetParameterValue(GenICamParameterId.OffsetX, focusOffsetX); // idem, but maybe new offset is not OK if previous size was not OK.
                    camera.SetParameterValue(GenICamParameterId.OffsetY, focusOffsetY);
                }
                cancelationToken.ThrowIfCancellationRequested();
                await camera.ResumeStreamingAsync();
                cancelationToken.ThrowIfCancellationRequested();
                
                // The AOI change can alter the frame rate and exposure, so the saved values are
                // reapplied. A short wait then lets them take effect before the first frame.
                camera.SetParameterValue(GenICamParameterId.AcquisitionFrameRate, frameRateValue);
                if (autoExposureMode == null || autoExposureMode == CameraAutoSetting.Off.ToString())
                {
                    camera.SetParameterValue(GenICamParameterId.ExposureTime, exposureValue);
                }

                await Task.Delay(ExposureApplyWaitTimeMs, cancelationToken).ConfigureAwait(false);

                camera.GetParameterValue(GenICamParameterId.AcquisitionFrameRate, out double frameRate);
                // Speed follows from one frame every DistanceBetweenConsecutiveFrames. For
                // example, 50 fps × 20 µm gives 1 mm/s. It is read back after the frame rate is
                // set, because the camera may apply a different rate.
                double zMovementSpeed = frameRate * _focusSettingsToUse.DistanceBetweenConsecutiveFrames;

                // Get initial position.
                var initialPosition = moveZ.GetZPosition();
                _bestMinPosition = initialPosition;
                _bestMaxPosition = initialPosition;

                // The search window is centred on the start height. With a start of 10 mm and a
                // MaximumSearchDistance of 2 mm, the window runs from 9 mm to 11 mm.
                double minZPosition = initialPosition - 0.5 * _focusSettingsToUse.MaximumSearchDistance;
                double maxZPosition = initialPosition + 0.5 * _focusSettingsToUse.MaximumSearchDistance;

                var focusAlgorithmSettings = GetFocusAlgorithmSettings(camera.GetSerialNumber());

                // The first pass goes down to the lower bound and the second sweeps up to the
                // upper bound. The best position is not reset in between, so the best result
                // covers both passes; the focus data is, so the second pass's trend starts afresh.
                await MoveWithFocusCalculationAsync(camera, moveZ, minZPosition, zMovementSpeed, focusAlgorithmSettings.NumberEntriesForTrendCalculation, focusAlgorithmSettings.DownwardTrendThreshold, cancelationToken).ConfigureAwait(false);

                cancelationToken.ThrowIfCancellationRequested();
                _focusData.Clear();

                await MoveWithFocusCalculationAsync(camera, moveZ, maxZPosition, zMovementSpeed, focusAlgorithmSettings.NumberEntriesForTrendCalculation, focusAlgorithmSettings.DownwardTrendThreshold, cancelationToken).ConfigureAwait(false);

                cancelationToken.ThrowIfCancellationRequested();

                await camera.PopCameraModeAsync(this).ConfigureAwait(false);

                var timer = new Stopwatch();
                timer.Restart();
                
                // Go to the best position
                var bestPosition = (_bestMinPosition + _bestMaxPosition) / 2;

                var diffMin = Math.Abs(minZPosition - bestPosition);
                var diffMax = Math.Abs(maxZPosition - bestPosition);
                var maxDiff = _focusSettingsToUse.MaximumSearchDistance * 0.05;

                // Within 5% of the window from either end (0.1 mm for a 2 mm window), the method
                // returns false without moving to the best position.
                if (diffMin <= maxDiff || diffMax <= maxDiff)
                {
                    // The best lies at the edge of our search area, so the focus may lie beyond it
                    return false;
                }

                cancelationToken.ThrowIfCancellationRequested();
                moveZ.SendMoveCommand(bestPosition, MachineSpeed);
                cancelationToken.ThrowIfCancellationRequested();

                var currentPosition = moveZ.GetZPosition();
                // Polls until the position lies strictly inside ±MachinePositionError (0.3 µm) of
                // the target, or the timeout ends it. The stopwatch starts before the move
                // command, so the 5 s includes the time spent sending it.
                while (!(bestPosition - MachinePositionError < currentPosition) ||
                       !(currentPosition < bestPosition + MachinePositionError))
                {
                    cancelationToken.ThrowIfCancellationRequested();
                    currentPosition = moveZ.GetZPosition();
                    cancelationToken.ThrowIfCancellationRequested();

                    if (timer.ElapsedMilliseconds > MoveToFinalPositionTimeoutMs)
                    {
                        Trace.WriteLine(
                            $"Could not go to the found best position within {MoveToFinalPositionTimeoutMs} ms. " +
                            $"Best position: {bestPosition * MicroMeterPerMeter} [µm], current position {currentPosition * MicroMeterPerMeter} [µm], allowed diff: {MachinePositionError * MicroMeterPerMeter} [µm].");
                        break;
                    }

                    await Task.Delay(ZPositionPollTimeMs, cancelationToken);
                }

                // Runs after reaching the target or after the timeout, so that a move still in
                // progress is stopped in both cases.
                moveZ.StopAllMotion();
                return bestPosition - MachinePositionError < currentPosition && currentPosition < bestPosition + MachinePositionError;
            }
            finally
            {
                camera.SetParameterValue(GenICamParameterId.AcquisitionFrameRate, frameRateValue);
                if (autoExposureMode == null || autoExposureMode == CameraAutoSetting.Off.ToString())
                {
                    camera.SetParameterValue(GenICamParameterId.ExposureTime, exposureValue);
                }
                await camera.PopCameraModeAsync(this).ConfigureAwait(false);
                if (lutEnabled)
                {
                    camera.EnableLut();
                }
                _onFocusStatusChanged?.Invoke(this, new FocusStatusChangedEventArgs(camera.GetCameraId(), false));
            }
        }

        private bool IsFocusAreaNullOrEmpty(FocusArea focusArea)
        {
            if (focusArea == null)
            {
                return true;
            }
            if (focusArea.Width == 0 || focusArea.Height == 0)
            {
                return true;
            }

            return false;
        }

        private void RemoveAllSavedImagesFromLastFocus()
        {
            // Empty directory
            if (!Directory.Exists(_autoFocusFolder))
            {
                return;
            }

            // The extension check also drops matches such as ".jpeg" or other extensions that the
            // search pattern might return.
            var files = Directory.GetFiles(_autoFocusFolder, "*.jpg");
            foreach (var file in files)
            {
                if (!file.EndsWith(".jpg"))
                {
                    continue;
                }
                File.Delete(file);
            }
        }

        private async Task MoveWithFocusCalculationAsync(ICameraServiceUi camera, IMoveZ moveZ, double targetPosition, double zSpeed,
            int numberEntriesForTrendCalculation, double downwardTrendThreshold, CancellationToken cancelationToken)
        {
            if (cancelationToken.IsCancellationRequested)
            {
                return;
            }

            // The measurement-process position is used here, while samples and the final check use
            // GetZPosition() without the flag.
            var current = moveZ.GetZPosition(true); // Get the position used in the measurement process: necessary for using MoveZ with the range finders, more accurate for NPR
            var diff = targetPosition - current;

            // Travel time with a 20% margin. For example, 1 mm at 1 mm/s gives 1.2 s. zSpeed must
            // be non-zero, or this becomes infinity or NaN.
            var estimatedMoveTime = Math.Abs(MarginEstimatedEndTime * diff / zSpeed);
            moveZ.SendMoveCommand(targetPosition, zSpeed);

            var estimatedMoveEndTime = DateTime.Now + TimeSpan.FromSeconds(estimatedMoveTime);


            bool done = false;
            while (!done)
            {
                await GetAndSaveFocusDataAsync(camera, moveZ).ConfigureAwait(false);

                // Stop as soon as sharpness has clearly started to fall, since the peak has then
                // been passed. The frame is taken and stored before the cancellation check, so a
                // cancelled move still records one last sample.
                bool haveFoundBest = CalculateCurrentFocusTrend(numberEntriesForTrendCalculation) < downwardTrendThreshold;

                if (cancelationToken.IsCancellationRequested)
                {
                    moveZ.StopAllMotion();
                    break;
                }

                if (haveFoundBest)
                {
                    moveZ.StopAllMotion();
                    done = true;
                }

                // The move command has no completion feedback here, so sampling stops once the
                // estimated travel time plus margin has passed, whether or not the target was
                // reached.
                done = done || DateTime.Now >= estimatedMoveEndTime;
            }
        }

        /// <summary>
        /// Slope of a least-squares line through the most recent focus values.
        /// </summary>
        private double CalculateCurrentFocusTrend(int numberEntriesForTrendCalculation)
        {
            // Too few samples for a trend, so 0 is returned. With a negative threshold that can
            // never count as a downward trend.
            if (_focusData.Count < numberEntriesForTrendCalculation)
            {
                return 0;
            }

            int count = numberEntriesForTrendCalculation;
            var lastEntries = _focusData.Skip(Math.Max(0, _focusData.Count - count)).ToArray();

            double sumIndices = 0.5 * count * (count + 1);
            // Closed form of 1²+…+n². Integer arithmetic is exact here because n(n+1)(2n+1) is
            // always divisible by 6.
            int sumSquaredIndices = count * (count + 1) * (2 * count + 1) / 6;
            double sumFocusValues = lastEntries.Sum(entry => entry.FocusValue);
            double sumIndexTimesFocusValue = lastEntries
                .Select((entry, index) => (index + 1) * entry.FocusValue)
                .Sum();

            // Least-squares slope of focus value against index 1..count. With count 5, sumIndices
            // is 15, sumSquaredIndices is 55 and the denominator is 5*55-15*15 = 50. For values
            // 10,8,6,4,2, sumFocusValues is 30 and sumIndexTimesFocusValue is 70, so the slope is
            // (350-450)/50 = -2, which is below the default threshold of -1 and stops the move.
            return (count * sumIndexTimesFocusValue - sumIndices * sumFocusValues) /
                   (count * sumSquaredIndices - sumIndices * sumIndices);
        }


        private async Task GetAndSaveFocusDataAsync(ICameraServiceUi camera, IMoveZ moveZ)
        {
            // The frame is exposed while moving, so the positions before and after the capture
            // bound where it was taken.
            var positionBefore = moveZ.GetZPosition();
            var focusValue = await GetFocusValueAsync(camera).ConfigureAwait(false);
            // Measurement is taken while the machine is moving, so
            // the position is estimated half way .
            var positionAfter = moveZ.GetZPosition(); 

            // Only a strictly greater value replaces the best, so among equal scores the earliest
            // frame is kept.
            if (focusValue > _bestFocus)
            {
                _bestFocus = focusValue;
                _bestMinPosition = positionBefore;
                _bestMaxPosition = positionAfter;
            }

            var focusData = new FocusEntryModel
            {
                FocusValue = focusValue,
                ZPositionBefore = positionBefore,
                ZPositionAfter = positionAfter
            };

            _focusData.Add(focusData);
        }

        private async Task<double> GetFocusValueAsync(ICameraServiceUi camera)
        {
            // The folder is created on every frame, even when no images are saved.
            if (!Directory.Exists(_autoFocusFolder))
            {
                Directory.CreateDirectory(_autoFocusFolder);
            }

            using (var image = await camera.TakePictureAsync().ConfigureAwait(false))
            {
                if (IsDebugMode)
                {
                    _pictureCount++;
                    image?.Save($@"{_autoFocusFolder}\last_autofocus_{_pictureCount}.jpg",
                        ImageFormat.Jpeg);
                }
                if (_isSmallFocusAreaMode)
                {
                    var focusArea = _focusSettingsToUse.FocusArea;
                    // The crop starts at 0,0. When the camera applies the AOI, the frame's origin
                    // is already the focus area. The crop must fit inside the frame or Clone
                    // throws.
                    using (var croppedBitmap = image?.Clone(new Rectangle(0, 0, focusArea.Width, focusArea.Height), image.PixelFormat))
                    {
                        var value = GetFocusValueFromBitmap(croppedBitmap);
                        croppedBitmap?.Dispose();
                        return value;
                    }
                }
                // An image that is null is rejected by GetFocusValueFromBitmap with an
                // ArgumentException.
                return GetFocusValueFromBitmap(image);
            }
        }

        /// <summary>
        /// Calculate focus value from a bitmap instance.
        /// </summary>
        /// <param name="bitmap">Bitmap containing a grayscale image.</param>
        /// <returns>Casted focus value for the given pixel values.</returns>
        /// <exception cref="ArgumentException">
        /// Throws an ArgumentException when bitmap is null.
        /// Throws an ArgumentException when bitmap scan0 is equal to IntPtr.Zero.
        /// Throws an ArgumentException when the stride does not cover the width in bytes.
        /// </exception>
        /// <exception cref="Exception">
        /// Throws an Exception when the image data cannot be converted into an emgu.Image.
        /// Throws an Exception when the image type is not supported.
        /// Throws an Exception when the focus value cannot be determined.
        /// </exception>
        private double GetFocusValueFromBitmap(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                throw new ArgumentException("Parameter cannot be null", nameof(bitmap));
            }

            // The pixels stay locked only while the Emgu image is built and scored. The Emgu image
            // wraps the locked memory, so scoring must finish before UnlockBits.
            var bmData = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadWrite, bitmap.PixelFormat);

            try
            {
                return GetFocusValueFromBitmap(bitmap.Width, bitmap.Height, bmData.Stride, bmData.Scan0, bitmap.PixelFormat);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to convert bitmap", ex);
            }
            finally
            {
                bitmap.UnlockBits(bmData);
            }
        }

        /// <summary>
        /// Calculate focus value from an image pointer.
        /// </summary>
        /// <param name="width">Image width in pixels.</param>
        /// <param name="height">Image height in pixels.</param>
        /// <param name="stride">Image stride.</param>
        /// <param name="scan0">image pointer.</param>
        /// <param name="pixelFormat">Image pixelFormat.</param>
        /// <returns>Casted focus value for the given pixel values.</returns>
        /// <exception cref="ArgumentException">
        /// Throws an ArgumentException when scan0 is equal to IntPtr.Zero.
        /// Throws an ArgumentException when the stride does not cover the width in bytes.
        /// </exception>
        /// <exception cref="Exception">
        /// Throws an Exception when the image data cannot be converted into an emgu.Image.
        /// Throws an Exception when the image type is not supported.
        /// Throws an Exception when the focus value cannot be determined.
        /// </exception>
        private double GetFocusValueFromBitmap(int width, int height, int stride, IntPtr scan0, PixelFormat pixelFormat)
        {
            if (scan0 == IntPtr.Zero)
            {
                throw new ArgumentException("Parameter cannot be null", nameof(scan0));
            }
            // Stride must hold at least one row of pixels in bytes; rows may be padded beyond that.
            if (Math.Abs(stride) < width * (Image.GetPixelFormatSize(pixelFormat) / 8))
            {
                throw new ArgumentException("Parameter should cover width in bytes", nameof(stride));
            }

            Image<Gray, byte> image;
            try
            {
                switch (pixelFormat)
                {
                    case PixelFormat.Format24bppRgb:
                        image = new Image<Bgr, byte>(width, height, stride, scan0).Convert<Gray, byte>();
                        break;

                    case PixelFormat.Format32bppRgb:
                    case PixelFormat.Format32bppArgb:
                        image = new Image<Bgra, byte>(width, height, stride, scan0).Convert<Gray, byte>();
                        break;

                    // Only the raw 8-bit values are used; the palette is ignored.
                    case PixelFormat.Format8bppIndexed:
                        image = new Image<Gray, byte>(width, height, stride, scan0);
                        break;

                    default:
                        throw new Exception("Unsupported pixel format.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to convert image data.", ex);
            }

            return GetFocusValueFromImage(image);
        }

        /// <summary>
        /// Determine focus value using a laplace operator.
        /// </summary>
        /// <param name="image"></param>
        /// <exception cref="ArgumentException">
        /// Throws an ArgumentException when the width of the image is smaller than 5 pixels.
        /// Throws an ArgumentException when the height of the image is smaller than 5 pixels.
        /// </exception>
        /// <exception cref="Exception">Throws an Exception when the focus value cannot be determined.</exception>
        private double GetFocusValueFromImage(Image<Gray, byte> image)
        {
            // Sizes of 5 px or less are rejected, not just those under 5, as the 3×3 Laplacian
            // leaves too little interior.
            if (image.Width <= 5)
            {
                throw new ArgumentException("Image width is too small");
            }
            if (image.Height <= 5)
            {
                throw new ArgumentException("Image height is too small");
            }

            try
            {
                // Sharpness is the mean squared Laplacian response: more high-frequency detail
                // gives a larger value. Only the mean is used; the standard deviation is
                // discarded.
                image.Laplace(3).Pow(2).AvgSdv(out var result, out var _);
                return result.Intensity;
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot determine focus measure.", ex);
            }
        }

        private void ResetFocusData()
        {
            _focusData.Clear();
            _bestFocus = 0;
            _bestMinPosition = 0;
            _bestMaxPosition = 0;
        }

        private FocusAlgorithmSettings CreateDefaultFocusAlgorithmSettings()
        {
            return new FocusAlgorithmSettings()
            {
                DownwardTrendThreshold = DefaultDownwardTrendThreshold,
                NumberEntriesForTrendCalculation = DefaultNumberEntriesForTrendCalculation
            };
        }

        private event EventHandler _onFiducialFocusFindingModelChanged;

        private event EventHandler _onFiducialOverruleSettingChanged;

        private event EventHandler<FocusStatusChangedEventArgs> _onFocusStatusChanged;

        /// <summary>
        /// Throws if Initialize has not been called or if the serial number is null.
        /// </summary>
        public void RemoveCamera(string serialNumber)
        {
            _cameraFocusFindingSettings.Remove(serialNumber);
            _focusAlgorithmSettings.Remove(serialNumber);
        }
    }
}
