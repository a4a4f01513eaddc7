/*
 * Abstract base for a GenICam camera service. It keeps a list of camera mode requests from
 * different requesters, and the last entry decides the image format, the frame rate and whether
 * streaming runs. Streaming runs on a background task that awaits subclass hooks before the loop,
 * once per frame and after the loop, and measures the frame rate over a rolling window of frame
 * times. Subclasses hand frames to ReportNewBitmap, which gives every new-image handler its own
 * copy. Settings are saved and loaded as a serialized model of readable parameters, gains and
 * field of view. Initialize must run first, because it creates the handler list, the timer and the
 * streaming events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.NuGet.CameraService.Common.Helper;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.Gpio;
using WELRORA.NuGet.I2C;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.NuGet.NLogBase.Base;
using WELRORA.Threading;

namespace WELRORA.NuGet.CameraService.Common.Services
{
    public abstract class CameraServiceBase : ICameraService
    {
        /// <summary>
        /// Polling interval used by WaitForCameraStreamingStopped and WaitForCameraStreamingStarted
        /// between checks of IsStreaming.
        /// </summary>
        private const int MinFrameTimeMilliseconds = 10;
        private const int MaxWaitTimeMilliseconds = 5000;
        /// <summary>
        /// Milliseconds TakePictureAsync waits for a frame to reach its handler before it
        /// unsubscribes and throws a TimeoutException.
        /// </summary>
        private const int TakePictureTimeoutTime = 3000;
        /// <summary>
        /// Upper bound in milliseconds for the start and stop waits, and for StartStreaming's wait
        /// on a previous streaming task.
        /// </summary>
        private const int MaxEventWaitTimeMilliseconds = 5000;

        /// <summary>
        /// Keys of the metadata dictionary. GetCameraMetaData pairs each key it fills with a value
        /// formatted in the invariant culture.
        /// </summary>
        private const string MetadataPixelSizeKey = "WELRORA-PixelSize";
        private const string MetadataLightSourceCoaxialOnKey = "WELRORA-LightSourceCoaxialOn";
        private const string MetadataLightSourceOnDomeKey = "WELRORA-LightSourceDomeOn";
        private const string MetadataLightSourceCoaxialIntensityKey = "WELRORA-LightSourceCoaxialIntensity";
        private const string MetadataLightSourceIntensityDomeKey = "WELRORA-LightSourceIntensityDome";
        private const string MetadataExposureTimeKey = "WELRORA-ExposureTime";
        private const string MetadataFrameRateKey = "WELRORA-FrameRate";
        private const string MetadataGainKey = "WELRORA-Gain";
        private const string MetadataWhiteBalanceOffsetRKey = "WELRORA-WhiteBalanceOffsetR";
        private const string MetadataWhiteBalanceOffsetGKey = "WELRORA-WhiteBalanceOffsetG";
        private const string MetadataWhiteBalanceOffsetBKey = "WELRORA-WhiteBalanceOffsetB";
        private const string MetadataWhiteBalanceFactorRKey = "WELRORA-WhiteBalanceFactorR";
        private const string MetadataWhiteBalanceFactorGKey = "WELRORA-WhiteBalanceFactorG";
        private const string MetadataWhiteBalanceFactorBKey = "WELRORA-WhiteBalanceFactorB";
        private const string MetadataInfraRedCorrectionKey = "WELRORA-InfraRedCorrection";
        private const string MetadataEnableLutKey = "WELRORA-EnableLUT";
        private const string MetadataMeasurementToolShapesKey = "WELRORA-MeasurementToolShapes";

        /// <summary>
        /// Returned by GetDefaultImageFormat and written into the settings file. LoadSettingsAsync
        /// replaces it through SetDefaultImageFormat.
        /// </summary>
        private ImageFormatType _defaulImageFormat = ImageFormatType.QuarterResolutionAoi;
        private string _serialNumber;

        /// <summary>
        /// RecallImageFormat falls back to the current image format until RememberImageFormat has
        /// been called at least once.
        /// </summary>
        private bool _hasRememberedImageFormat;
        private ImageFormatType _rememberedImageFormat;

        /// <summary>
        /// Chooses between CreateCopyFast and the Bitmap copy constructor for each copy made in
        /// ReportNewBitmap. The value is saved with the settings.
        /// </summary>
        private bool _useParallelBitmapCopying = true;
        /// <summary>
        /// In this class the flag is only stored, reported and written into the settings file.
        /// </summary>
        private bool _useFastBitmapInterpolation;

        /// <summary>
        /// ModeChangeHandlerLock guards both the mode-change and the frame-rate subscriptions.
        /// NewImageHandlerLock guards OnNewImageHandlers.
        /// </summary>
        protected readonly object ModeChangeHandlerLock = new object();
        protected readonly object NewImageHandlerLock = new object();
        protected readonly object ParameterChangeHandlerLock = new object();
        protected readonly object PixelClockChangeHandlerLock = new object();
        protected readonly object PushCameraModeHandlerLock = new object();
        /// <summary>
        /// ModeChangeLock serializes the parameter writes in ApplyFrameRate and SetImageFormat.
        /// PictureLockObject guards TakePictureBitmap between the frame handler and
        /// TakePictureAsync.
        /// </summary>
        protected readonly object ModeChangeLock = new object();
        protected readonly object PictureLockObject = new object();

        /// <summary>
        /// Set by StartStreaming. While it is still false, SetModeWithImageFormatAsync takes the
        /// exposure time from the loaded settings instead of from the camera.
        /// </summary>
        protected bool HasStreamedBefore;
        protected ISerializationServiceUi Serializer;

        protected IMainLoggerInterceptor Logger;

        /// <summary>
        /// Null until the first push. The last entry is the effective mode, and Streaming requests
        /// are kept ahead of every other mode.
        /// </summary>
        protected List<CameraModeRequest> ActiveCameraModeRequests;

        /// <summary>
        /// Model from the most recent SaveSettings or LoadSettingsAsync. ApplySavedExposureTime and
        /// SetModeWithImageFormatAsync read the saved ExposureTime entry from it.
        /// </summary>
        protected CameraSettingsModel CameraSettings;
        /// <summary>
        /// Frame rate that ApplyFrameRate writes for every mode other than Off and AutoFocusing,
        /// capped at the camera maximum.
        /// </summary>
        protected double DefaultFrameRate;
        /// <summary>
        /// Written only by SetImageFormat. The field-of-view and pixel-size calculations all derive
        /// from this format.
        /// </summary>
        private ImageFormatType _currentImageFormat = ImageFormatType.QuarterResolutionSubSampling4;

        /// <summary>
        /// Polling interval in milliseconds while TakePictureAsync waits for PictureTaken.
        /// </summary>
        protected const int TakePictureWaitTimeMs = 2;

        /// <summary>
        /// Cleared by TakePictureAsync before it subscribes, and set by OnNewTakePictureImage once
        /// a frame has been stored.
        /// </summary>
        protected bool PictureTaken;

        /// <summary>
        /// Counts measured frames up to NumberOfFramesForFrameRateCalculation. Only
        /// ResetFrameRateCalculation sets it back to zero.
        /// </summary>
        private int _framesGathered;
        /// <summary>
        /// A maximum field of view of 1.0 in both directions is the default, and IsFieldOfViewSet
        /// treats it as not configured.
        /// </summary>
        protected bool FixedFieldOfView = true;
        protected double MaxFieldOfViewWidth = 1.0d;
        protected double MaxFieldOfViewHeight = 1.0d;
        /// <summary>
        /// Rolling frame rate computed by UpdateActualFrameRate. ResetFrameRateCalculation sets it
        /// to zero.
        /// </summary>
        private double _actualFrameRate;
        /// <summary>
        /// Recorded by ApplyFrameRate for every mode, Off included, and reported to the mode-change
        /// handlers.
        /// </summary>
        private CameraMode _currentCameraMode;

        /// <summary>
        /// Size of the ring buffer of frame durations used for the rolling frame rate.
        /// </summary>
        private const int NumberOfFramesForFrameRateCalculation = 20;

        /// <summary>
        /// Ring buffer of the last frame durations in milliseconds. _frameRateSum always equals the
        /// sum of its entries, and _frameRateFrameIndex points at the slot to overwrite next.
        /// </summary>
        private long[] _frameTimes;
        private double _frameRateSum;
        private int _frameRateFrameIndex;
        /// <summary>
        /// Restarted after every frame, so its elapsed time is the duration of one loop iteration
        /// that produced a frame.
        /// </summary>
        private Stopwatch _frameRateTimer;

        /// <summary>
        /// The running CameraStreamTask. The task sets this to null itself when it finishes.
        /// </summary>
        private Task _streamingTask;

        /// <summary>
        /// Returned by GetCameraId and GetCameraHandleId. CameraId also prefixes every
        /// LogInformation message.
        /// </summary>
        protected string CameraId;
        protected string CameraHandleId;

        /// <summary>
        /// IsCameraTaskRunning is the loop condition that StopStreaming clears. IsCameraStreaming
        /// stays true from the start of CameraStreamTask until RunAfterStreamingTask has finished.
        /// </summary>
        protected bool IsCameraTaskRunning;
        /// <summary>
        /// IsStreaming and both wait methods poll this flag. A stop is therefore only complete once
        /// the after-streaming hook has returned.
        /// </summary>
        protected bool IsCameraStreaming;

        /// <summary>
        /// Latest frame captured for TakePictureAsync. It is replaced, and the previous one
        /// disposed, on the next capture.
        /// </summary>
        protected Bitmap TakePictureBitmap;

        /// <summary>
        /// Callbacks that receive every frame. A non-empty list is what makes the streaming loop
        /// call RunEveryFrame.
        /// </summary>
        protected List<Action<Bitmap>> OnNewImageHandlers;

        /// <summary>
        /// Signalled when the streaming loop is about to begin and after streaming has ended. The
        /// wait methods in this class poll IsStreaming instead of these events.
        /// </summary>
        protected AutoResetEvent StreamingStartedEvent;
        protected AutoResetEvent StreamingStoppedEvent;

        /// <summary>
        /// Hardware-specific operations each subclass implements. GetParameter and
        /// SetParameterValue are the base for every parameter access in this class.
        /// </summary>
        public abstract void OpenCamera(string cameraHandleId);
        public abstract IEnumerable<GenICamParameter> GetAllParameters();
        public abstract GenICamParameter GetParameter(GenICamParameterId parameterId);
        public abstract bool SetParameterValue(GenICamParameterId parameterId, object value);
        public abstract II2CProtocolService GetI2CService();
        public abstract IGpioHandler GetGpioHandler();
        public abstract bool HasLutSupport();
        /// <summary>
        /// CameraStreamTask awaits these hooks: the first once before the loop, RunEveryFrame once
        /// per loop pass while new-image handlers exist, and the second once after the loop.
        /// </summary>
        protected abstract Task RunBeforeStreamingTask();
        protected abstract Task RunAfterStreamingTask();
        protected abstract Task RunEveryFrame();
        public abstract void CloseCamera();
        public abstract bool HasSubSamplingSupport();
        public abstract byte[] ReadDataFromPersistentMemory(FileSelection memoryFile);
        public abstract void WriteDataToPersistentMemory(FileSelection memoryFile, byte[] data);
        public abstract double GetBandwidthUsageWhenStreaming();
        public abstract void ExecuteSoftwareTrigger();
        public abstract Bitmap ExecuteSoftwareTriggerPicture();
        public abstract Task LoadLutFileAsync(string filePath);
        public abstract string GetLutFilePath();
        public abstract bool IsLutFileLoaded();
        public abstract bool IsLoadingLutFile();
        public abstract bool IsLutEnabled();
        public abstract void EnableLut();
        public abstract void DisableLut();

        /// <summary>
        /// Raised through the matching On… methods below. Handlers run on the thread that raises
        /// the change.
        /// </summary>
        protected event Action<CameraMode> CameraModeChangeEventHandler;
        protected event Action<GenICamParameterId, object> ParameterChangeEventHandler;
        protected event Action<double> FrameRateUpdatedEventHandler;
        protected event EventHandler PixelClockUpdatedEventHandler;
        protected event Action<ImageFormatType> ImageFormatUpdatedEventHandler;
        protected event EventHandler<PushCameraModeEventArgs> PushCameraModeRequestedEventHandler;
        protected event EventHandler<PushCameraModeEventArgs> PushCameraModeDoneEventHandler;

        /// <summary>
        /// Must run before streaming, before subscribing new-image handlers and before
        /// ReportNewBitmap, because it creates the handler list, the frame timer and the events.
        /// The reset also announces a frame rate of 0 to handlers already attached.
        /// </summary>
        public virtual void Initialize(ISerializationServiceUi serializer, IMainLoggerInterceptor logger)
        {
            _frameRateTimer = new Stopwatch();
            OnNewImageHandlers = new List<Action<Bitmap>>();
            Serializer = serializer;
            Logger = logger;

            ResetFrameRateCalculation();

            StreamingStartedEvent = new AutoResetEvent(false);
            StreamingStoppedEvent = new AutoResetEvent(false);
        }

        /// <summary>
        /// Blocks until the named lock for the key is acquired. The requester's hash code is only
        /// logged. Every call must be paired with EndCriticalSection using the same key, which
        /// RunInCriticalSectionAsync guarantees through its finally block.
        /// </summary>
        protected void StartCriticalSection(string key, object requester)
        {
            LogInformation($"{nameof(StartCriticalSection)}({key}) requested for requester {requester.GetHashCode()}.");
            Lock<CameraServiceBase>.Create(key).Wait();
            LogInformation($"Critical section started for requester {requester.GetHashCode()}.");
        }
        /// <summary>
        /// Releases the lock registered under the same key by StartCriticalSection.
        /// </summary>
        protected void EndCriticalSection(string key, object requester)
        {
            LogInformation($"{nameof(EndCriticalSection)}({key}) for requester {requester.GetHashCode()}");
            Lock<CameraServiceBase>.Get(key).Release();
            LogInformation($"Critical section ended for requester {requester.GetHashCode()}.");
        }

        /// <summary>
        /// Mode-change and frame-rate subscriptions share ModeChangeHandlerLock, so adding or
        /// removing handlers is serialized across both.
        /// </summary>
        public virtual void AddOnModeChangeHandler(Action<CameraMode> onCameraModeChange)
        {
            lock (ModeChangeHandlerLock)
            {
                CameraModeChangeEventHandler += onCameraModeChange;
            }
        }

        public virtual void RemoveOnModeChangeHandler(Action<CameraMode> onCameraModeChange)
        {
            lock (ModeChangeHandlerLock)
            {
                CameraModeChangeEventHandler -= onCameraModeChange;
            }
        }

        public virtual void AddOnFrameRateUpdatedHandler(Action<double> onFrameRateUpdate)
        {
            lock (ModeChangeHandlerLock)
            {
                FrameRateUpdatedEventHandler += onFrameRateUpdate;
            }
        }

        public virtual void RemoveOnFrameRateUpdatedHandler(Action<double> onFrameRateUpdate)
        {
            lock (ModeChangeHandlerLock)
            {
                FrameRateUpdatedEventHandler -= onFrameRateUpdate;
            }
        }

        /// <summary>
        /// Unlike the other subscriptions, this one is not wrapped in a lock.
        /// </summary>
        public void AddOnImageFormatUpdatedHandler(Action<ImageFormatType> onImageFormatUpdate)
        {
            ImageFormatUpdatedEventHandler += onImageFormatUpdate;
        }

        public void RemoveOnImageFormatUpdatedHandler(Action<ImageFormatType> onImageFormatUpdate)
        {
            ImageFormatUpdatedEventHandler -= onImageFormatUpdate;
        }

        /// <summary>
        /// Raised by SetModeWithImageFormatAsync after format, frame rate and exposure have been
        /// applied, and before streaming restarts.
        /// </summary>
        private void OnModeChange(CameraMode cameraMode)
        {
            CameraModeChangeEventHandler?.Invoke(cameraMode);
        }

        protected void OnParameterChange(GenICamParameterId parameterId, object value)
        {
            ParameterChangeEventHandler?.Invoke(parameterId, value);
        }

        protected void OnFrameRateUpdated(double frameRate)
        {
            FrameRateUpdatedEventHandler?.Invoke(frameRate);
        }

        protected void OnPixelClockUpdated()
        {
            PixelClockUpdatedEventHandler?.Invoke(this, EventArgs.Empty);
        }

        protected void OnImageFormatUpdated(ImageFormatType imageFormat)
        {
            ImageFormatUpdatedEventHandler?.Invoke(imageFormat);
        }

        /// <summary>
        /// The requested event fires before the request enters the list. The done event fires only
        /// after the push's critical section has completed without throwing.
        /// </summary>
        protected void OnPushCameraModeRequested(object requester, CameraMode mode, ImageFormatType imageFormat)
        {
            PushCameraModeRequestedEventHandler?.Invoke(this, new PushCameraModeEventArgs(requester, mode, imageFormat));
        }

        protected void OnPushCameraModeDone(object requester, CameraMode mode, ImageFormatType imageFormat)
        {
            PushCameraModeDoneEventHandler?.Invoke(this, new PushCameraModeEventArgs(requester, mode, imageFormat));
        }

        /// <summary>
        /// While this list is empty, the streaming loop does not call RunEveryFrame and the frame
        /// rate stays unchanged.
        /// </summary>
        public virtual void AddOnNewImageHandler(Action<Bitmap> onNewImage)
        {
            lock (NewImageHandlerLock)
            {
                OnNewImageHandlers.Add(onNewImage);
            }
        }

        /// <summary>
        /// Removes the first handler equal to the given delegate. Nothing happens if it is not
        /// subscribed.
        /// </summary>
        public virtual void RemoveOnNewImageHandler(Action<Bitmap> onNewImage)
        {
            lock (NewImageHandlerLock)
            {
                OnNewImageHandlers.Remove(onNewImage);
            }
        }

        /// <summary>
        /// Receives both camera parameter changes raised by subclasses and the service-level
        /// field-of-view changes.
        /// </summary>
        public void AddOnParameterChangeHandler(Action<GenICamParameterId, object> onParameterChange)
        {
            lock (ParameterChangeHandlerLock)
            {
                ParameterChangeEventHandler += onParameterChange;
            }
        }
        public void RemoveOnParameterChangeHandler(Action<GenICamParameterId, object> onParameterChange)
        {
            lock (ParameterChangeHandlerLock)
            {
                ParameterChangeEventHandler -= onParameterChange;
            }
        }

        /// <summary>
        /// Pixel-clock subscriptions have their own lock. OnPixelClockUpdated raises the event with
        /// this service as sender.
        /// </summary>
        public void AddOnPixelClockChangeHandler(EventHandler onPixelClockChange)
        {
            lock (PixelClockChangeHandlerLock)
            {
                PixelClockUpdatedEventHandler += onPixelClockChange;
            }
        }

        public void RemoveOnPixelClockChangeHandler(EventHandler onPixelClockChange)
        {
            lock (PixelClockChangeHandlerLock)
            {
                PixelClockUpdatedEventHandler -= onPixelClockChange;
            }
        }

        /// <summary>
        /// Both push events share PushCameraModeHandlerLock and carry the requester, mode and image
        /// format of the push.
        /// </summary>
        public void AddOnPushCameraModeRequestedHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeRequested)
        {
            lock (PushCameraModeHandlerLock)
            {
                PushCameraModeRequestedEventHandler += onPushCameraModeRequested;
            }
        }

        public void RemoveOnPushCameraModeRequestedHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeRequested)
        {
            lock (PushCameraModeHandlerLock)
            {
                PushCameraModeRequestedEventHandler -= onPushCameraModeRequested;
            }
        }

        public void AddOnPushCameraModeDoneHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeDone)
        {
            lock (PushCameraModeHandlerLock)
            {
                PushCameraModeDoneEventHandler += onPushCameraModeDone;
            }
        }

        public void RemoveOnPushCameraModeDoneHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeDone)
        {
            lock (PushCameraModeHandlerLock)
            {
                PushCameraModeDoneEventHandler -= onPushCameraModeDone;
            }
        }

        /// <summary>
        /// Restarts streaming with the camera's current settings without touching the request list.
        /// It does nothing while already streaming or when no request is active.
        /// </summary>
        public async Task ResumeStreamingAsync()
        {
            if (!IsStreaming() && ActiveCameraModeRequests.Any())
            {
                StartStreaming();
                await WaitForCameraStreamingStarted();
            }
        }

        /// <summary>
        /// Stops the stream but keeps the active requests, so ResumeStreamingAsync can restart it
        /// later.
        /// </summary>
        public async Task PauseStreamingAsync()
        {
            if (IsStreaming())
            {
                StopStreaming();
                await WaitForCameraStreamingStopped();
            }
        }

        /// <summary>
        /// Only clears the loop flag. The loop finishes its current pass and runs the
        /// after-streaming hook, so IsStreaming stays true until then; callers await
        /// WaitForCameraStreamingStopped.
        /// </summary>
        public virtual void StopStreaming()
        {
            IsCameraTaskRunning = false;
        }

        public virtual bool IsStreaming()
        {
            return IsCameraStreaming;
        }

        /// <summary>
        /// Divides the current field of view by the pixel count. For example, a field-of-view width
        /// of 2000 over a Width of 1000 gives 2 per pixel.
        /// </summary>
        public void GetCurrentPixelSizes(out double pixelWidth, out double pixelHeight)
        {
            pixelWidth = 0;
            pixelHeight = 0;

            const GenICamParameterId widthParameter = GenICamParameterId.Width;
            const GenICamParameterId heightParameter = GenICamParameterId.Height;

            GetParameterValue(widthParameter, out long width);
            GetParameterValue(heightParameter, out long height);

            // Both sizes stay 0 when either dimension is 0 or cannot be read, which also prevents
            // a division by zero.
            if (width != 0 && height != 0)
            {
                pixelWidth = GetCurrentFieldOfViewWidth() / width;
                pixelHeight = GetCurrentFieldOfViewHeight() / height;
            }
        }

        public virtual string GetCameraId()
        {
            return CameraId;
        }

        public string GetCameraHandleId()
        {
            return CameraHandleId;
        }

        public virtual string GetVendorName()
        {
            const GenICamParameterId parameter = GenICamParameterId.DeviceVendorName;

            if (GetParameterValue(parameter, out string vendorName))
            {
                return vendorName;
            }

            return "";
        }

        public virtual string GetModelName()
        {
            const GenICamParameterId parameter = GenICamParameterId.DeviceModelName;

            if (GetParameterValue(parameter, out string modelName))
            {
                return modelName;
            }

            return "";
        }

        /// <summary>
        /// The serial number is cached after the first non-empty read. A null or empty result is
        /// read again on the next call. It also forms the critical-section key for mode changes.
        /// </summary>
        public virtual string GetSerialNumber()
        {
            if (!string.IsNullOrEmpty(_serialNumber))
            {
                return _serialNumber;
            }

            const GenICamParameterId parameter = GenICamParameterId.DeviceSerialNumber;
            GetParameterValue(parameter, out _serialNumber);
            return _serialNumber;
        }

        /// <summary>
        /// Returns 0.0 when the camera does not expose the clock-frequency parameter.
        /// </summary>
        public virtual double GetCurrentDeviceClockFrequency()
        {
            const GenICamParameterId parameter = GenICamParameterId.DeviceClockFreqHz;
            if (GetParameterValue(parameter, out double frequency))
            {
                return frequency;
            }

            return 0.0;
        }

        public double GetActualFrameRate()
        {
            return _actualFrameRate;
        }

        public double GetCurrentFieldOfViewWidth()
        {
            return GetFieldOfViewWidth(_currentImageFormat);
        }

        public double GetCurrentFieldOfViewHeight()
        {
            return GetFieldOfViewHeight(_currentImageFormat);
        }

        /// <summary>
        /// Computes max field of view × SubSamplingFactor × MaxResolutionWidthFactor. For example,
        /// 4000 × 2 × 0.25 = 2000. A format missing from the settings map throws
        /// KeyNotFoundException.
        /// </summary>
        public double GetFieldOfViewWidth(ImageFormatType imageFormatType)
        {
            ImageFormatSettings imageFormatSettings = GetImageFormatSettings()[imageFormatType];
            double sourceResolutionFactor = imageFormatSettings.SubSamplingFactor *
                                            imageFormatSettings.MaxResolutionWidthFactor;
            return GetMaxFieldOfViewWidth() * sourceResolutionFactor;
        }

        /// <summary>
        /// Same calculation as the width, using MaxResolutionHeightFactor and the maximum
        /// field-of-view height.
        /// </summary>
        public double GetFieldOfViewHeight(ImageFormatType imageFormatType)
        {
            ImageFormatSettings imageFormatSettings = GetImageFormatSettings()[imageFormatType];
            double sourceResolutionFactor = imageFormatSettings.SubSamplingFactor *
                                            imageFormatSettings.MaxResolutionHeightFactor;
            return GetMaxFieldOfViewHeight() * sourceResolutionFactor;
        }

        public double GetMaxFieldOfViewWidth()
        {
            return MaxFieldOfViewWidth;
        }

        /// <summary>
        /// Raises a parameter change with a service-level id, so listeners receive field-of-view
        /// updates through the same handler as camera parameters.
        /// </summary>
        public void SetMaxFieldOfViewWidth(double fieldOfViewWidth)
        {
            MaxFieldOfViewWidth = fieldOfViewWidth;

            OnParameterChange(GenICamParameterId.CameraServiceMaxFieldOfViewWidth, fieldOfViewWidth);
        }

        public double GetMaxFieldOfViewHeight()
        {
            return MaxFieldOfViewHeight;
        }

        public void SetMaxFieldOfViewHeight(double fieldOfViewHeight)
        {
            MaxFieldOfViewHeight = fieldOfViewHeight;

            OnParameterChange(GenICamParameterId.CameraServiceMaxFieldOfViewHeight, fieldOfViewHeight);
        }

        public bool HasFixedFieldOfView()
        {
            return FixedFieldOfView;
        }

        public void SetFixedFieldOfView(bool hasFixedFieldOfView)
        {
            FixedFieldOfView = hasFixedFieldOfView;
        }

        /// <summary>
        /// Exact comparison with 1.0: any other value in either direction counts as set.
        /// </summary>
        public bool IsFieldOfViewSet()
        {
            return !MaxFieldOfViewWidth.Equals(1.0d) || !MaxFieldOfViewHeight.Equals(1.0d);
        }

        /// <summary>
        /// Writes width before height and ignores whether either write succeeded.
        /// </summary>
        public virtual void SetResolution(int width, int height)
        {
            SetParameterValue(GenICamParameterId.Width, width);
            SetParameterValue(GenICamParameterId.Height, height);
        }

        public virtual void SetFrameRate(int frameRate)
        {
            SetParameterValue(GenICamParameterId.AcquisitionFrameRate, frameRate);
        }

        /// <summary>
        /// Converts megahertz to hertz before writing. For example, 50 becomes 50,000,000.
        /// </summary>
        public virtual void SetDeviceClockFrequency(int frequencyMhz)
        {
            SetParameterValue(GenICamParameterId.DeviceClockFreqHz, frequencyMhz * 1000000);
        }

        /// <summary>
        /// Returns false, with value left at default(T) (0, null or false), when the parameter is
        /// not available. Many callers ignore the result and rely on that default.
        /// </summary>
        public virtual bool GetParameterValue<T>(GenICamParameterId parameterId, out T value)
        {
            value = default(T);
            GenICamParameter parameter = GetParameter(parameterId);
            if (parameter != null)
            {
                // The caller's T must match the parameter's stored type, as in the long reads for
                // Width and Height and the string reads for the auto modes.
                value = parameter.GetSpecific<T>().Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Values are read from the camera at call time, not from the bitmap. Only the pixel size
        /// depends on the bitmap, through its width. A null bitmap yields an empty dictionary.
        /// </summary>
        public virtual Dictionary<string, string> GetCameraMetaData(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return new Dictionary<string, string>();
            }

            GetParameterValue(GenICamParameterId.AcquisitionFrameRate, out double frameRate);
            GetParameterValue(GenICamParameterId.ExposureTime, out double exposureTime);
            // For example, a field-of-view width of 2000 over a 1000-pixel-wide bitmap gives 2. A
            // zero width gives 0 instead of dividing.
            double pixelSize = bitmap.Width == 0 ? 0 : GetCurrentFieldOfViewWidth() / bitmap.Width;
            return new Dictionary<string, string>
            {
                {
                    MetadataPixelSizeKey,
                    pixelSize.ToString(CultureInfo.InvariantCulture)
                }, // In micrometer
                {
                    MetadataExposureTimeKey,
                    (exposureTime / 1000.0).ToString(CultureInfo.InvariantCulture)
                }, // In milliseconds
                {
                    MetadataFrameRateKey,
                    frameRate.ToString(CultureInfo.InvariantCulture)
                }, // In FPS
                {
                    MetadataGainKey,
                    GetGain(GainType.All).ToString(CultureInfo.InvariantCulture)
                }, // In dB
                {
                    MetadataWhiteBalanceOffsetRKey,
                    GetGain(GainType.Red).ToString(CultureInfo.InvariantCulture)
                }, // In dB
                {
                    MetadataWhiteBalanceOffsetGKey,
                    GetGain(GainType.Green).ToString(CultureInfo.InvariantCulture)
                }, // In dB
                {
                    MetadataWhiteBalanceOffsetBKey,
                    GetGain(GainType.Blue).ToString(CultureInfo.InvariantCulture)
                }, // In dB
                {
                    MetadataEnableLutKey,
                    IsLutEnabled().ToString(CultureInfo.InvariantCulture)
                }
            };
        }

        /// <summary>
        /// The analog, digital and combined variant of each channel all read the same parameter. It
        /// returns 0.0 when that parameter is missing, or for a gain type outside the four groups.
        /// </summary>
        public virtual double GetGain(GainType gainType)
        {
            if (gainType == GainType.AnalogAll || gainType == GainType.DigitalAll || gainType == GainType.All)
            {
                if (GetParameterValue(GenICamParameterId.GainRaw, out double gainRaw))
                {
                    return gainRaw;
                }
            }
            else if (gainType == GainType.AnalogRed || gainType == GainType.DigitalRed || gainType == GainType.Red)
            {
                if (GetParameterValue(GenICamParameterId.BalanceRatioRaw, out double balanceRatioRaw))
                {
                    return balanceRatioRaw;
                }
            }
            else if (gainType == GainType.AnalogGreen || gainType == GainType.DigitalGreen || gainType == GainType.Green)
            {
                if (GetParameterValue(GenICamParameterId.BalanceRatioSelectorGreenRaw, out double balanceRatioRaw))
                {
                    return balanceRatioRaw;
                }
            }
            else if (gainType == GainType.AnalogBlue || gainType == GainType.DigitalBlue || gainType == GainType.Blue)
            {
                if (GetParameterValue(GenICamParameterId.BalanceRatioSelectorBlueRaw, out double balanceRatioRaw))
                {
                    return balanceRatioRaw;
                }
            }

            return 0.0;
        }

        /// <summary>
        /// Reads the gains before building the model. A gain the camera does not expose is saved as
        /// 0.
        /// </summary>
        public virtual void SaveSettings(string filePath)
        {
            GetParameterValue(GenICamParameterId.GainRaw, out double masterGainValue);
            GetParameterValue(GenICamParameterId.BalanceRatioRaw, out double redGainValue);
            GetParameterValue(GenICamParameterId.BalanceRatioSelectorGreenRaw, out double greenGainValue);
            GetParameterValue(GenICamParameterId.BalanceRatioSelectorBlueRaw, out double blueGainValue);

            // Replaces CameraSettings with a fresh snapshot. The field of view saved here is the
            // current one, derived from the active image format.
            CameraSettings = new CameraSettingsModel
            {
                SerialNumber = GetSerialNumber(),
                LutFilePath = GetLutFilePath(),
                IsLutEnabled = IsLutEnabled(),
                DefaultImageFormat = GetDefaultImageFormat(),
                DefaultFrameRate = GetDefaultFrameRate(),
                FixedFieldOfView = HasFixedFieldOfView(),
                FieldOfViewWidth = GetCurrentFieldOfViewWidth(),
                FieldOfViewHeight = GetCurrentFieldOfViewHeight(),
                MaxFieldOfViewWidth = GetMaxFieldOfViewWidth(),
                MaxFieldOfViewHeight = GetMaxFieldOfViewHeight(),
                MasterGain = masterGainValue,
                RedGain = redGainValue,
                GreenGain = greenGainValue,
                BlueGain = blueGainValue,
                UseParallelPixelCopying = _useParallelBitmapCopying,
                UseFastBitmapInterpolation = _useFastBitmapInterpolation,
                Parameters = new List<CameraParameterModel>()
            };

            // Only parameters whose name matches a GenICamParameterId member are saved, so that
            // LoadSettingsAsync can parse the name back into an id.
            IEnumerable<GenICamParameter> parameters = GetAllParameters();
            string[] enumNames = Enum.GetNames(typeof(GenICamParameterId));
            foreach (GenICamParameter parameter in parameters)
            {
                if (enumNames.Contains(parameter.Name))
                {
                    // Readable parameters only. WriteOnly parameters are left out.
                    if (parameter.Access == GenICamAccessType.ReadWrite ||
                        parameter.Access == GenICamAccessType.ReadOnly)
                    {
                        // Structural nodes such as groups, categories, registers and struct
                        // entries carry no single value, so they are skipped.
                        if (!(parameter.GenICamParameterType is GenICamParameterType.Group or
                            GenICamParameterType.Category or GenICamParameterType.Register
                            or GenICamParameterType.StructEntry or GenICamParameterType.Unknown))
                        {
                            // Int values use the current culture and floats the invariant culture.
                            // Bool becomes "True" or "False". Any type not handled below is saved
                            // with a null value.
                            string parameterValue = null;
                            if (parameter.GenICamParameterType == GenICamParameterType.Int)
                            {
                                parameterValue = parameter.GetSpecific<long>().Value.ToString();
                            }

                            if (parameter.GenICamParameterType == GenICamParameterType.Float)
                            {
                                parameterValue = parameter.GetSpecific<double>().Value.ToString(CultureInfo.InvariantCulture);
                            }

                            if (parameter.GenICamParameterType == GenICamParameterType.Bool)
                            {
                                parameterValue = parameter.GetSpecific<bool>().Value.ToString();
                            }

                            if (parameter.GenICamParameterType is GenICamParameterType.String or
                                GenICamParameterType.Enumeration)
                            {
                                parameterValue = parameter.GetSpecific<string>().Value;
                            }

                            CameraSettings.Parameters.Add(new CameraParameterModel
                            {
                                ParameterName = parameter.Name,
                                ParameterValue = parameterValue
                            });
                        }
                    }
                }
            }

            // Creates a missing target folder so that the serializer can write the file.
            string directoryPath = Path.GetDirectoryName(filePath);
            if (directoryPath != null && !Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            Serializer.Serialize(filePath, CameraSettings);
        }

        /// <summary>
        /// A null or empty path does nothing. If the file is missing, the current camera state is
        /// saved first and then read back, so the first run produces a file matching the camera.
        /// </summary>
        public virtual async Task LoadSettingsAsync(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            if (!File.Exists(filePath))
            {
                SaveSettings(filePath);
            }

            CameraSettings = Serializer.Deserialize<CameraSettingsModel>(filePath);

            // The LUT file is loaded and its enabled state applied only when a LUT path was saved.
            if (!string.IsNullOrEmpty(CameraSettings.LutFilePath))
            {
                await LoadLutFileAsync(CameraSettings.LutFilePath);

                if (CameraSettings.IsLutEnabled)
                {
                    EnableLut();
                }
                else
                {
                    DisableLut();
                }
            }

            // SetDefaultFrameRate also writes AcquisitionFrameRate right away, and the two
            // field-of-view setters raise parameter-change events.
            SetDefaultImageFormat(CameraSettings.DefaultImageFormat);
            SetDefaultFrameRate(CameraSettings.DefaultFrameRate);
            SetFixedFieldOfView(CameraSettings.FixedFieldOfView);
            SetMaxFieldOfViewWidth(CameraSettings.MaxFieldOfViewWidth);
            SetMaxFieldOfViewHeight(CameraSettings.MaxFieldOfViewHeight);
            UseParallelPixelCopying(CameraSettings.UseParallelPixelCopying);
            UseFastInterpolation(CameraSettings.UseFastBitmapInterpolation);

            // Parameters are applied in saved order. Each failure, such as a name that Enum.Parse
            // rejects or a value that cannot be converted, is logged and the loop moves on to the
            // next entry.
            foreach (CameraParameterModel parameter in CameraSettings.Parameters)
            {
                try
                {
                    var parameterId = (GenICamParameterId)Enum.Parse(typeof(GenICamParameterId), parameter.ParameterName);
                    // This parameter is skipped explicitly, whatever its access.
                    if (parameterId == GenICamParameterId.DeviceLinkCurrentThroughput)
                    {
                        continue;
                    }

                    // Without an entry in the type map, the saved string cannot be converted, so
                    // the parameter is skipped.
                    if (!GenICamParameterTypeMap.ParameterTypes.ContainsKey(parameterId))
                    {
                        continue;
                    }

                    var parameterType = GenICamParameterTypeMap.ParameterTypes[parameterId];
                    var parameterValue = GetParameter(parameterId);

                    if (parameterValue == null)
                    {
                        continue;
                    }

                    // Parameters that are missing on this camera or not writable are skipped
                    // instead of being written.
                    if (parameterValue.Access != GenICamAccessType.ReadWrite &&
                        parameterValue.Access != GenICamAccessType.WriteOnly)
                    {
                        continue;
                    }

                    // Floats are parsed with the invariant culture to match how SaveSettings
                    // formatted them.
                    if (parameterType == GenICamParameterType.Int)
                    {
                        SetParameterValue(parameterId, Convert.ToInt64(parameter.ParameterValue));
                    }

                    if (parameterType == GenICamParameterType.Float)
                    {
                        SetParameterValue(parameterId, Convert.ToDouble(parameter.ParameterValue, CultureInfo.InvariantCulture));
                    }

                    if (parameterType == GenICamParameterType.Bool)
                    {
                        SetParameterValue(parameterId, Convert.ToBoolean(parameter.ParameterValue));
                    }

                    if (parameterType is GenICamParameterType.String or GenICamParameterType.Enumeration)
                    {
                        SetParameterValue(parameterId, parameter.ParameterValue);
                    }
                }
                catch (Exception exception)
                {
                    // Only the exception message is logged, without the parameter name.
                    Logger.Logger.Error(exception.Message);
                }
            }

            // A null mode means the auto parameter is not available and is treated like Off. The
            // saved gains are then written back.
            GetParameterValue(GenICamParameterId.GainAuto, out string gainAuto);
            GetParameterValue(GenICamParameterId.BalanceWhiteAuto, out string whiteBalanceAuto);
            if (gainAuto == null || gainAuto.Equals(CameraAutoSetting.Off.ToString()))
            {
                SetParameterValue(GenICamParameterId.GainRaw, CameraSettings.MasterGain);
            }

            if (whiteBalanceAuto == null || whiteBalanceAuto.Equals(CameraAutoSetting.Off.ToString()))
            {
                SetParameterValue(GenICamParameterId.BalanceRatioRaw, CameraSettings.RedGain);
                SetParameterValue(GenICamParameterId.BalanceRatioSelectorGreenRaw, CameraSettings.GreenGain);
                SetParameterValue(GenICamParameterId.BalanceRatioSelectorBlueRaw, CameraSettings.BlueGain);
            }

            // Writes the saved exposure time after every other parameter, frame rate included, has
            // been applied.
            ApplySavedExposureTime();
        }

        /// <summary>
        /// Does nothing without loaded settings, or when ExposureAuto reports any mode other than
        /// Off.
        /// </summary>
        private void ApplySavedExposureTime()
        {
            if (CameraSettings == null)
            {
                return;
            }

            GetParameterValue(GenICamParameterId.ExposureAuto, out string exposureAuto);
            if (exposureAuto != null && !exposureAuto.Equals(CameraAutoSetting.Off.ToString()))
            {
                return;
            }

            // Looks the entry up by the enum member's name, which is the form in which
            // SaveSettings stored it.
            CameraParameterModel exposureTimeModel = CameraSettings.Parameters.FirstOrDefault(p =>
                p.ParameterName.Equals(GenICamParameterId.ExposureTime.ToString()));
            if (exposureTimeModel != null)
            {
                SetParameterValue(GenICamParameterId.ExposureTime,
                    Convert.ToDouble(exposureTimeModel.ParameterValue, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Copies the handler list under the lock, so handlers can subscribe or unsubscribe (as
        /// TakePictureAsync does) while frames are delivered, without blocking the list.
        /// </summary>
        protected virtual void ReportNewBitmap(Bitmap bitmap, bool isCopy = false)
        {
            List<Action<Bitmap>> handlersCopy;
            lock (NewImageHandlerLock)
            {
                handlersCopy = new List<Action<Bitmap>>(OnNewImageHandlers);
            }

            // Pass the original to the last handler when it is already a copy.
            int originalIndex = handlersCopy.Count - 1;
            // With three handlers and isCopy set, handlers 0 and 1 receive fresh copies and
            // handler 2 receives the passed bitmap. With isCopy false, all three get copies and
            // the caller keeps its bitmap.
            for (int i = 0; i < handlersCopy.Count; i++)
            {
                if (isCopy && i == originalIndex)
                {
                    handlersCopy[i].Invoke(bitmap);
                }
                else
                {
                    Bitmap copy = _useParallelBitmapCopying ? CreateCopyFast(bitmap) : new Bitmap(bitmap);
                    handlersCopy[i].Invoke(copy);
                }
            }
        }

        /// <summary>
        /// The copy is always 32bpp ARGB, whatever the source format. It returns null for a null
        /// bitmap or an undefined pixel format.
        /// </summary>
        protected unsafe Bitmap CreateCopyFast(Bitmap bmp)
        {
            if (bmp == null || bmp.PixelFormat == PixelFormat.Undefined)
            {
                Logger.Logger.Error($"Camera {GetSerialNumber()}: " +
                                    $"Invalid or corrupted bitmap while trying to make a copy.");
                return null;
            }

            // The destination is created before locking, so it is returned even if copying fails,
            // in which case its pixels are left as allocated.
            Bitmap result = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format32bppArgb);

            BitmapData destinationLock = null;
            BitmapData sourceLock = null;
            try
            {
                var rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
                // LockBits presents the source as 32bpp ARGB, so the loop can copy four bytes per
                // pixel regardless of the source format.
                sourceLock = bmp.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                destinationLock = result.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

                byte* bufferBase = (byte*)sourceLock.Scan0.ToPointer();
                byte* destinationBase = (byte*)destinationLock.Scan0.ToPointer();

                // Each pixel row is copied by its own parallel iteration. Rows are located by
                // multiplying y by the source lock's stride in both buffers.
                int length = sourceLock.Height;
                int widthInBytes = sourceLock.Width * 4;
                int stride = sourceLock.Stride;
                Parallel.For(0, length, y =>
                {
                    byte* read = bufferBase + (y * stride);
                    byte* write = destinationBase + (y * stride);
                    for (int i = 0; i < widthInBytes; i += 4)
                    {
                        write[i] = read[i];
                        write[i + 1] = read[i + 1];
                        write[i + 2] = read[i + 2];
                        write[i + 3] = read[i + 3];
                    }
                });
            }
            catch (Exception exception)
            {
                // Errors are logged with the serial number, and the finally block still unlocks
                // whichever buffers were locked.
                Logger.Logger.Error($"Camera {GetSerialNumber()}: " + exception.Message + ".");
            }
            finally
            {
                if (sourceLock != null)
                {
                    bmp.UnlockBits(sourceLock);
                }

                if (destinationLock != null)
                {
                    result.UnlockBits(destinationLock);
                }
            }

            return result;
        }

        /// <summary>
        /// Polled by the streaming loop on every pass to decide whether to grab a frame.
        /// </summary>
        protected virtual bool HasOnNewImageSubscribers()
        {
            lock (NewImageHandlerLock)
            {
                return OnNewImageHandlers.Any();
            }
        }

        /// <summary>
        /// Waits up to MaxEventWaitTimeMilliseconds for a previous streaming task, then starts a
        /// new one even if the wait timed out. It returns without waiting for the stream to be up.
        /// </summary>
        public virtual void StartStreaming()
        {
            ResetFrameRateCalculation();

            _streamingTask?.Wait(MaxEventWaitTimeMilliseconds);
            _streamingTask = Task.Run(CameraStreamTask);
            HasStreamedBefore = true;
        }

        /// <summary>
        /// Runs on the thread pool until StopStreaming clears IsCameraTaskRunning.
        /// </summary>
        private async Task CameraStreamTask()
        {
            // Setting this first makes IsStreaming true as soon as the task begins.
            // WaitForCameraStreamingStarted can therefore return before RunBeforeStreamingTask has
            // completed.
            IsCameraStreaming = true;
            IsCameraTaskRunning = true;

            await RunBeforeStreamingTask().ConfigureAwait(false);

            // Restarting here keeps the setup time of the before-streaming hook out of the first
            // frame's measured duration.
            _frameRateTimer.Restart();
            StreamingStartedEvent.Set();

            // The flag is checked once per pass. A stop request takes effect after the current
            // RunEveryFrame returns.
            while (IsCameraTaskRunning)
            {
                if (HasOnNewImageSubscribers())
                {
                    await RunEveryFrame().ConfigureAwait(false);
                    // Each duration covers one RunEveryFrame call plus the frame-rate bookkeeping
                    // since the previous restart.
                    UpdateActualFrameRate(_frameRateTimer.ElapsedMilliseconds);
                    _frameRateTimer.Restart();
                }
            }

            // Cleanup runs before IsCameraStreaming is cleared, so a caller waiting for the stop
            // also waits for the after-streaming hook.
            await RunAfterStreamingTask().ConfigureAwait(false);
            IsCameraStreaming = false;
            StreamingStoppedEvent.Set();
            ResetFrameRateCalculation();
            _streamingTask = null;
        }

        /// <summary>
        /// For every mode except Off, it writes the default frame rate capped at the camera
        /// maximum. AutoFocusing always gets the maximum.
        /// </summary>
        private void ApplyFrameRate(CameraMode mode)
        {
            if (mode != CameraMode.Off)
            {
                lock (ModeChangeLock)
                {
                    // The maximum is taken from the range of the frame-rate parameter.
                    double maxFrameRate = GetParameter(GenICamParameterId.AcquisitionFrameRate).GetSpecific<double>().Range.Maximum;
                    double defaultFrameRate = GetDefaultFrameRate();
                    // Examples: default 30 with maximum 25 writes 25. Default 20 with maximum 60
                    // writes 20, or 60 in AutoFocusing mode.
                    SetParameterValue(GenICamParameterId.AcquisitionFrameRate,
                        defaultFrameRate > maxFrameRate || mode == CameraMode.AutoFocusing ? maxFrameRate : defaultFrameRate
                    );
                }
            }

            // The mode is recorded even for Off, where no frame rate is written.
            _currentCameraMode = mode;
        }

        /// <summary>
        /// Order: stop streaming, read the exposure time, apply format and frame rate, write the
        /// exposure time back, notify the mode handlers, then restart unless the mode is Off.
        /// </summary>
        private async Task SetModeWithImageFormatAsync(CameraMode mode, ImageFormatType imageFormat)
        {
            // Streaming is stopped before the format changes and only restarted at the end.
            if (IsStreaming())
            {
                StopStreaming();
                await WaitForCameraStreamingStopped().ConfigureAwait(false);
            }

            // Read before the format and frame-rate changes, so the same exposure time can be
            // written back afterwards.
            GetParameterValue(GenICamParameterId.ExposureTime, out double originalExposureTime);

            // Restore the original exposure time when starting a camera without previous streaming.
            if (!HasStreamedBefore)
            {
                CameraParameterModel exposureTimeModel = CameraSettings?.Parameters?.FirstOrDefault(p =>
                    p.ParameterName.Equals(GenICamParameterId.ExposureTime.ToString()));
                if (exposureTimeModel != null)
                {
                    originalExposureTime = Convert.ToDouble(exposureTimeModel.ParameterValue, CultureInfo.InvariantCulture);
                }
            }

            // Format first, then the frame rate, whose maximum is read after the new size is in
            // place.
            SetImageFormat(imageFormat);
            ApplyFrameRate(mode);

            // The exposure time is restored only when auto exposure is Off or not available.
            GetParameterValue(GenICamParameterId.ExposureAuto, out string exposureAuto);
            if (exposureAuto == null || exposureAuto.Equals(CameraAutoSetting.Off.ToString()))
            {
                SetParameterValue(GenICamParameterId.ExposureTime, originalExposureTime);
            }

            // Handlers see the new mode before streaming has been restarted.
            OnModeChange(_currentCameraMode);
            // Off only stops streaming. Every other mode restarts the stream.
            if (_currentCameraMode != CameraMode.Off)
            {
                StartStreaming();
            }
        }

        /// <summary>
        /// A format missing from the helper map is ignored silently and the current format stays
        /// unchanged.
        /// </summary>
        private void SetImageFormat(ImageFormatType imageFormat)
        {
            lock (ModeChangeLock)
            {
                if (!ImageFormatHelper.ImageFormatSettingsMap.ContainsKey(imageFormat))
                {
                    return;
                }

                ImageFormatSettings imageFormatSettings = ImageFormatHelper.ImageFormatSettingsMap[imageFormat];
                // Maximum sensor size. When unreadable it stays 0 and every computed size becomes
                // 0.
                GetParameterValue(GenICamParameterId.WidthMax, out long maxWidth);
                GetParameterValue(GenICamParameterId.HeightMax, out long maxHeight);

                // Subsampling is applied here, and again after size and offsets have been written.
                if (HasSubSamplingSupport())
                {
                    ApplySubSampling(imageFormatSettings.SubSamplingFactor);
                }

                // Offsets stay 0, and the size stays the full sensor, unless one of the branches
                // below crops.
                int offsetX = 0;
                int offsetY = 0;

                double width = maxWidth;
                double height = maxHeight;

                // Subsampling is requested but the camera lacks it, so the camera crops instead.
                // The full-size image is later scaled down by 1 / SubSamplingFactor.
                if (imageFormatSettings.SubSamplingFactor > 1 && !HasSubSamplingSupport())
                {
                    double widthFactor = imageFormatSettings.SubSamplingFactor * imageFormatSettings.MaxResolutionWidthFactor;
                    // Crops centrally, using the width factor for both axes. Example: 4000×3000
                    // with factor 2 × 0.25 = 0.5 gives 2000×1500 at offset 1000,750.
                    if (widthFactor < 1.0)
                    {
                        width = maxWidth * widthFactor;
                        height = maxHeight * widthFactor;
                        offsetX = (int)((maxWidth - width) / 2);
                        offsetY = (int)((maxHeight - height) / 2);
                    }
                }
                else
                {
                    // The size is scaled from the maximum by the format's factors. Example:
                    // 4000×3000 with factors 0.25 gives 1000×750.
                    width = imageFormatSettings.MaxResolutionWidthFactor * maxWidth;
                    height = imageFormatSettings.MaxResolutionHeightFactor * maxHeight;

                    // The crop is centred in the subsampled sensor. With factor 2 the sensor is
                    // 2000×1500, so 1000×750 lands at offset 500,375.
                    if (imageFormatSettings.SubSamplingFactor * imageFormatSettings.MaxResolutionWidthFactor < 1.0)
                    {
                        double subSampledWidth = (double)maxWidth / imageFormatSettings.SubSamplingFactor;
                        double subSampledHeight = (double)maxHeight / imageFormatSettings.SubSamplingFactor;
                        offsetX = (int)((subSampledWidth - width) / 2);
                        offsetY = (int)((subSampledHeight - height) / 2);
                    }
                }

                // Offsets are zeroed first, so an old offset cannot limit the new width and
                // height, and are set only once the size is in place.
                SetParameterValue(GenICamParameterId.OffsetX, 0);
                SetParameterValue(GenICamParameterId.OffsetY, 0);
                SetResolution((int)width, (int)height);
                SetParameterValue(GenICamParameterId.OffsetX, offsetX);
                SetParameterValue(GenICamParameterId.OffsetY, offsetY);

                if (HasSubSamplingSupport())
                {
                    ApplySubSampling(imageFormatSettings.SubSamplingFactor);
                }

                // The format-updated event is raised only on an actual change, while
                // ModeChangeLock is still held.
                if (_currentImageFormat != imageFormat)
                {
                    OnImageFormatUpdated(imageFormat);
                }

                _currentImageFormat = imageFormat;
            }
        }

        public ImageFormatType GetImageFormat()
        {
            return _currentImageFormat;
        }

        public ImageFormatType GetDefaultImageFormat()
        {
            return _defaulImageFormat;
        }

        public void SetDefaultImageFormat(ImageFormatType imageFormat)
        {
            _defaulImageFormat = imageFormat;
        }

        public double GetDefaultFrameRate()
        {
            return DefaultFrameRate;
        }

        public void SetDefaultFrameRate(double frameRate)
        {
            DefaultFrameRate = frameRate;
            SetParameterValue(GenICamParameterId.AcquisitionFrameRate, DefaultFrameRate);
        }

        /// <summary>
        /// Prefers Region0 over Sensor when the camera offers both as subsampling sources. If
        /// neither is offered, the source is left unchanged.
        /// </summary>
        private void ApplySubSampling(int subSamplingFactor)
        {
            // If the source parameter is available, select either region0 or sensor
            GenICamParameter sourceParameter = GetParameter(GenICamParameterId.SubsamplingSource);
            if (sourceParameter != null)
            {
                // Values is the list of allowed enumeration entries of the source parameter.
                if (sourceParameter.GetSpecific<string>().Values.Contains(SubSamplingSource.Region0.ToString()))
                {
                    SetParameterValue(
                        GenICamParameterId.SubsamplingSource,
                        SubSamplingSource.Region0.ToString()
                    );
                }
                else if (sourceParameter.GetSpecific<string>().Values.Contains(SubSamplingSource.Sensor.ToString()))
                {
                    SetParameterValue(
                        GenICamParameterId.SubsamplingSource,
                        SubSamplingSource.Sensor.ToString()
                    );
                }
            }

            // The factor itself is written to both parameters.
            SetParameterValue(GenICamParameterId.SubsamplingOffsetX, subSamplingFactor);
            SetParameterValue(GenICamParameterId.SubsamplingOffsetY, subSamplingFactor);
        }


        /// <summary>
        /// True once a full window of frames has been measured since the last reset, that is, once
        /// the frame rate no longer averages over empty slots.
        /// </summary>
        public virtual bool HasStreamedLongEnoughForFrameRateCalculation()
        {
            return _framesGathered >= NumberOfFramesForFrameRateCalculation;
        }

        /// <summary>
        /// Returns the scale that TakePictureAsync also applies. Factor 4 on a camera without
        /// subsampling gives 0.25; otherwise the result is 1.0.
        /// </summary>
        public virtual double GetSizeCorrectionFactorForBitmapScaling()
        {
            ImageFormatType imageFormat = GetImageFormat();
            ImageFormatSettings imageFormatSettings = GetImageFormatSettings()[imageFormat];
            if (imageFormatSettings.SubSamplingFactor > 1 && !HasSubSamplingSupport())
            {
                return 1.0 / imageFormatSettings.SubSamplingFactor;
            }

            return 1.0;
        }

        public void UseParallelPixelCopying(bool useParallelPixelCopying)
        {
            _useParallelBitmapCopying = useParallelPixelCopying;
        }

        public bool IsUsingParallelPixelCopying()
        {
            return _useParallelBitmapCopying;
        }

        /// <summary>
        /// Returns 0 when Initialize has not yet created the list.
        /// </summary>
        public int GetNumberOfNewImageSubscribers()
        {
            lock (NewImageHandlerLock)
            {
                return OnNewImageHandlers?.Count ?? 0;
            }
        }

        /// <summary>
        /// Returns an array snapshot, so later subscriptions do not change the result.
        /// </summary>
        public IEnumerable<Action<Bitmap>> GetAllOnNewImageSubscribers()
        {
            lock (NewImageHandlerLock)
            {
                return OnNewImageHandlers.ToArray();
            }
        }

        public virtual CameraMode GetCurrentCameraMode()
        {
            return _currentCameraMode;
        }

        /// <summary>
        /// The finally block releases the named lock even when the task throws, so a failed mode
        /// change cannot leave the key locked.
        /// </summary>
        private async Task RunInCriticalSectionAsync(string key, object requester, Func<Task> asyncTask)
        {
            StartCriticalSection(key, requester);
            try
            {
                await asyncTask.Invoke().ConfigureAwait(false);
            }
            finally
            {
                EndCriticalSection(key, requester);
            }
        }

        /// <summary>
        /// Requests are identified by requester.GetHashCode(), so two requesters with equal hash
        /// codes count as the same one. An active video recording blocks every new push, including
        /// one from the recording requester.
        /// </summary>
        public virtual async Task PushCameraModeAsync(object requester, CameraMode mode, ImageFormatType imageFormat)
        {
            if (ActiveCameraModeRequests?.Exists(r => r.Mode == CameraMode.RecordingVideo) ?? false)
            {
                throw new Exception("Cannot start a new camera request while recording a video.");
            }

            // A video recording cannot start while an auto-focus or a picture request is active.
            if (mode == CameraMode.RecordingVideo)
            {
                if (ActiveCameraModeRequests?.Any() ?? false)
                {
                    if (ActiveCameraModeRequests.Exists(r => r.Mode == CameraMode.AutoFocusing))
                    {
                        throw new Exception("Cannot start a video recording while auto-focusing.");
                    }
                    if (ActiveCameraModeRequests.Exists(r => r.Mode == CameraMode.TakingPicture))
                    {
                        throw new Exception("Cannot start a video recording while taking a picture.");
                    }
                }
            }

            LogInformation($"{nameof(PushCameraModeAsync)}({requester.GetHashCode()}, {mode}, {imageFormat})");
            OnPushCameraModeRequested(requester, mode, imageFormat);

            // A second push from the same requester replaces its earlier request. The old one is
            // popped in its own critical section before this push takes the lock.
            var request = new CameraModeRequest(requester.GetHashCode(), requester.GetType().Name, mode, imageFormat);
            if (ActiveCameraModeRequests != null && ActiveCameraModeRequests.Exists(r => r.RequesterHashCode.Equals(request.RequesterHashCode)))
            {
                await PopCameraModeAsync(requester);
            }

            // One key per camera, so mode changes on the same camera are serialized while
            // different cameras proceed independently.
            string key = GetSerialNumber() + "_CameraMode";
            // A push for Off throws inside UpdateActiveCameraModeList. The lock is still released,
            // and the done event is not raised.
            await RunInCriticalSectionAsync(key, requester, async () =>
            {
                UpdateActiveCameraModeList(request);
                await UpdateActiveCameraModeAsync().ConfigureAwait(false);
                // Waits up to MaxEventWaitTimeMilliseconds for streaming to begin, otherwise
                // throws TimeoutException.
                if (mode != CameraMode.Off)
                {
                    await WaitForCameraStreamingStarted().ConfigureAwait(false);
                }
            }).ConfigureAwait(false);

            OnPushCameraModeDone(requester, mode, imageFormat);
        }

        /// <summary>
        /// Removes the requester's request if it exists, then re-applies the new last request, or
        /// stops streaming when none remain.
        /// </summary>
        public virtual async Task PopCameraModeAsync(object requester)
        {
            LogInformation($"{nameof(PopCameraModeAsync)}({requester.GetHashCode()})");
            string key = GetSerialNumber() + "_CameraMode";
            await RunInCriticalSectionAsync(key, requester, async () =>
            {
                CameraModeRequest removeRequest = ActiveCameraModeRequests?.Find(modeRequest =>
                    modeRequest.RequesterHashCode.Equals(requester.GetHashCode()));
                if (removeRequest != null)
                {
                    ActiveCameraModeRequests.Remove(removeRequest);
                }
                
                // This runs even when the requester had no request, in which case the current mode
                // is applied again and the stream restarted.
                await UpdateActiveCameraModeAsync().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Changes only the image format of the effective (last) request and applies it right away.
        /// Does nothing when no request is active.
        /// </summary>
        public virtual async Task OverruleCurrentImageFormatAsync(ImageFormatType imageFormat)
        {
            string key = GetSerialNumber() + "_CameraMode";
            await RunInCriticalSectionAsync(key, this, async () =>
            {
                if (ActiveCameraModeRequests?.Any() ?? false)
                {
                    CameraModeRequest request = ActiveCameraModeRequests.Last();
                    request.ImageFormat = imageFormat;
                    ActiveCameraModeRequests[ActiveCameraModeRequests.Count - 1] = request;
                    await SetModeWithImageFormatAsync(request.Mode, request.ImageFormat).ConfigureAwait(false);
                }
            }).ConfigureAwait(false);
        }

        public List<CameraModeRequest> GetActiveCameraModeRequests()
        {
            return ActiveCameraModeRequests;
        }

        /// <summary>
        /// Empties the request list and stops streaming without notifying the mode-change handlers.
        /// </summary>
        public async Task ClearAllCameraModeRequestsAsync()
        {
            string key = GetSerialNumber() + "_CameraMode";
            await RunInCriticalSectionAsync(key, this, async () =>
            {
                ActiveCameraModeRequests.Clear();
                StopStreaming();
                await WaitForCameraStreamingStopped().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Stores a format that RecallImageFormat returns from then on. Nothing here clears it
        /// again.
        /// </summary>
        public void RememberImageFormat(ImageFormatType imageFormat)
        {
            _rememberedImageFormat = imageFormat;
            _hasRememberedImageFormat = true;
        }

        public ImageFormatType RecallImageFormat()
        {
            return _hasRememberedImageFormat ? _rememberedImageFormat : GetImageFormat();
        }

        /// <summary>
        /// With no requests it stops streaming. Otherwise the last request decides mode and format.
        /// </summary>
        private async Task UpdateActiveCameraModeAsync()
        {
            if (ActiveCameraModeRequests == null || !ActiveCameraModeRequests.Any())
            {
                if (IsStreaming())
                {
                    StopStreaming();
                    await WaitForCameraStreamingStopped().ConfigureAwait(false);
                }
            }
            else
            {
                CameraModeRequest request = ActiveCameraModeRequests.Last();
                await SetModeWithImageFormatAsync(request.Mode, request.ImageFormat).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Enforces the request rules. Off is never stored. Each requester may hold one request.
        /// Streaming requests go before the first other mode, so that picture, auto-focus and
        /// recording requests stay last and take effect.
        /// </summary>
        private void UpdateActiveCameraModeList(CameraModeRequest request)
        {
            if (request.Mode == CameraMode.Off)
            {
                Logger.Logger.Error($"Camera {GetSerialNumber()}: " +
                                    $"Cannot request the off mode, modes should be popped again. {request}.");

                throw new Exception($"Cannot request the off mode, modes should be popped again. {request}");
            }

            // The first request creates the list, so the duplicate and ordering checks below are
            // not needed for it.
            if (ActiveCameraModeRequests == null)
            {
                ActiveCameraModeRequests = new List<CameraModeRequest> { request };
                LogInformation("Current active mode requests updated. Active camera mode requests are " +
                    string.Join(", ", ActiveCameraModeRequests));
                return;
            }
            

            // PushCameraModeAsync pops an earlier request first. Reaching this check means another
            // request with the same hash code arrived in between.
            if (ActiveCameraModeRequests.Exists(r => r.RequesterHashCode.Equals(request.RequesterHashCode)))
            {
                Logger.Logger.Error($"Camera {GetSerialNumber()}: " +
                                    $"Cannot request multiple camera modes, old mode should be popped first. {request}.");

                throw new Exception($"Cannot request multiple camera modes, old mode " +
                                    $"should be popped first. {request}");
            }

            // Non-streaming modes are appended and therefore become the effective mode.
            if (request.Mode != CameraMode.Streaming)
            {
                ActiveCameraModeRequests.Add(request);
                LogInformation("Current active mode requests updated. Active camera mode requests are " +
                               string.Join(", ", ActiveCameraModeRequests));
                return;
            }

            // Example: with [Streaming A, TakingPicture B], a new Streaming C is inserted at index
            // 1, giving [A, C, B], and B stays effective.
            var firstNonStreamingRequest = ActiveCameraModeRequests.Select(
                (modeRequest, index) => (modeRequest, index)).FirstOrDefault(r => r.modeRequest.Mode != CameraMode.Streaming);
            // A default tuple means every active request is streaming, so the new one is appended.
            if (firstNonStreamingRequest.Equals(default))
            {
                ActiveCameraModeRequests.Add(request);
            }
            else
            {
                ActiveCameraModeRequests.Insert(firstNonStreamingRequest.index, request);
            }

            LogInformation("Current active mode requests updated. Active camera mode requests are " +
                string.Join(", ", ActiveCameraModeRequests));
        }

        /// <summary>
        /// Returns immediately when not streaming. Otherwise it polls every
        /// MinFrameTimeMilliseconds and throws a TimeoutException after
        /// MaxEventWaitTimeMilliseconds.
        /// </summary>
        public virtual async Task WaitForCameraStreamingStopped()
        {
            var sw = new Stopwatch();
            sw.Start();
            while (IsStreaming())
            {
                await Task.Delay(MinFrameTimeMilliseconds).ConfigureAwait(false);
                if (sw.ElapsedMilliseconds > MaxEventWaitTimeMilliseconds)
                {
                    Logger.Logger.Error($"Camera {GetSerialNumber()}: Timeout occurred while waiting for streaming to stop.");
                    throw new TimeoutException("Timeout occurred while waiting for streaming to stop.");
                }
            }
        }

        /// <summary>
        /// Polls IsStreaming, which CameraStreamTask sets on entry, so this may return before the
        /// before-streaming hook has finished.
        /// </summary>
        public virtual async Task WaitForCameraStreamingStarted()
        {
            var sw = new Stopwatch();
            sw.Start();
            while (!IsStreaming())
            {
                await Task.Delay(MinFrameTimeMilliseconds).ConfigureAwait(false);
                if (sw.ElapsedMilliseconds > MaxEventWaitTimeMilliseconds)
                {
                    Logger.Logger.Error($"Camera {GetSerialNumber()}: Timeout occurred while waiting for streaming to start.");
                    throw new TimeoutException("Timeout occurred while waiting for streaming to start.");
                }
            }
        }

        /// <summary>
        /// Virtual, so a subclass can supply its own map. SetImageFormat reads
        /// ImageFormatHelper.ImageFormatSettingsMap directly instead of calling this method.
        /// </summary>
        public virtual Dictionary<ImageFormatType, ImageFormatSettings> GetImageFormatSettings()
        {
            return ImageFormatHelper.ImageFormatSettingsMap;
        }

        /// <summary>
        /// In software-trigger mode the picture comes straight from ExecuteSoftwareTriggerPicture.
        /// Otherwise it returns null when not streaming, or waits for the next streamed frame and
        /// returns a copy of it.
        /// </summary>
        public virtual async Task<Bitmap> TakePictureAsync()
        {
            GenICamParameter<string> triggerMode = GetParameter(GenICamParameterId.TriggerMode)?.GetSpecific<string>();
            GenICamParameter<string> triggerSource = GetParameter(GenICamParameterId.TriggerSource)?.GetSpecific<string>();
            // Both the trigger mode and the source must match these exact strings. A missing
            // parameter counts as no match.
            if (triggerMode?.Value == "On" && triggerSource?.Value == "Software")
            {
                return ExecuteSoftwareTriggerPicture();
            }

            // Cleared before subscribing, so a flag left over from an earlier capture cannot end
            // the wait early.
            PictureTaken = false;

            if (!IsCameraStreaming)
            {
                return null;
            }

            // Wait for the next frame.
            AddOnNewImageHandler(OnNewTakePictureImage);

            var timer = new Stopwatch();
            timer.Start();

            // Needs a streaming loop with RunEveryFrame delivering frames through ReportNewBitmap.
            // Subscribing the handler here is enough to make the loop grab frames.
            while (!PictureTaken)
            {
                await Task.Delay(TakePictureWaitTimeMs);

                if (timer.ElapsedMilliseconds > TakePictureTimeoutTime)
                {
                    RemoveOnNewImageHandler(OnNewTakePictureImage);
                    Logger.Logger.Error($"Camera {GetSerialNumber()}: Timeout occurred while trying to take a picture.");
                    throw new TimeoutException($"Camera {GetSerialNumber()}: Timeout occurred while trying to take a picture.");
                }
            }

            // Stop taking pictures.
            RemoveOnNewImageHandler(OnNewTakePictureImage);

            // Use the new image
            Bitmap result = null;
            // Holds the picture lock, so the handler cannot replace and dispose TakePictureBitmap
            // while it is being copied.
            lock (PictureLockObject)
            {
                // The caller receives its own copy. TakePictureBitmap stays in place until the
                // next capture replaces it.
                result = CreateCopyFast(TakePictureBitmap);

                ImageFormatType imageFormat = GetImageFormat();
                ImageFormatSettings imageFormatSettings = GetImageFormatSettings()[imageFormat];
                // Matches SetImageFormat's fallback, which left the full sensor in place. Scaling
                // by 1 / factor gives the requested resolution, for example 4000×3000 with factor
                // 2 becomes 2000×1500.
                if (imageFormatSettings.SubSamplingFactor > 1 && !HasSubSamplingSupport())
                {
                    double sizeCorrectionFactor = 1.0 / (double)imageFormatSettings.SubSamplingFactor;
                    int width = (int)Math.Round(sizeCorrectionFactor * result.Width,
                        MidpointRounding.AwayFromZero);
                    int height = (int)Math.Round(sizeCorrectionFactor * result.Height,
                        MidpointRounding.AwayFromZero);
                    // The full-size copy is replaced by the scaled one, so it is released here.
                    Bitmap fullSize = result;
                    result = ResizeImage(fullSize, width, height);
                    fullSize.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Scales the whole image into a bitmap of the given size starting at the origin.
        /// </summary>
        private Bitmap ResizeImage(Image image, int width, int height)
        {
            return ResizeImage(image, 0, 0, width, height);
        }

        /// <summary>
        /// Resize the image to the specified width and height.
        /// </summary>
        private static Bitmap ResizeImage(Image image, int x, int y, int width, int height)
        {
            // The destination bitmap uses the default 32bpp ARGB format. The caller owns it.
            var destRect = new Rectangle(x, y, width, height);
            var destImage = new Bitmap(width, height);

            using (var graphics = Graphics.FromImage(destImage))
            {
                // SourceCopy overwrites destination pixels instead of blending them.
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using var wrapMode = new ImageAttributes();
                // Mirrored wrapping makes samples taken beyond the image edge reuse edge pixels,
                // instead of blending in transparent ones, during bicubic scaling.
                wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
            }

            return destImage;
        }

        /// <summary>
        /// Keeps the bitmap it receives from ReportNewBitmap and disposes the one kept before.
        /// </summary>
        protected virtual void OnNewTakePictureImage(Bitmap bitmap)
        {
            lock (PictureLockObject)
            {
                TakePictureBitmap?.Dispose();
                TakePictureBitmap = bitmap;
            }

            // The flag is set outside the lock, after the new bitmap has been stored.
            PictureTaken = true;
        }

        /// <summary>
        /// Clears the window and announces a frame rate of 0. It runs on Initialize, on every
        /// StartStreaming and after streaming ends.
        /// </summary>
        protected void ResetFrameRateCalculation()
        {
            _actualFrameRate = 0.0;
            _framesGathered = 0;
            // A fresh zeroed buffer, so the first frames average over empty slots.
            _frameTimes = new long[NumberOfFramesForFrameRateCalculation];
            _frameRateSum = 0.0;
            _frameRateFrameIndex = 0;
            OnFrameRateUpdated(_actualFrameRate);
        }

        /// <summary>
        /// Replaces the oldest duration in the ring buffer with the new one and keeps the running
        /// sum in step.
        /// </summary>
        protected void UpdateActualFrameRate(long lastFrameMilliseconds)
        {
            _frameRateSum -= _frameTimes[_frameRateFrameIndex];
            _frameRateSum += lastFrameMilliseconds;
            _frameTimes[_frameRateFrameIndex] = lastFrameMilliseconds;
            // The index wraps to 0 after the last slot, so the buffer always holds the most recent
            // frames.
            _frameRateFrameIndex = (_frameRateFrameIndex + 1) % NumberOfFramesForFrameRateCalculation;

            // Always divides by the full window size. With 20 frames of 50 ms the sum is 1000,
            // giving 20 fps. After a single 50 ms frame it gives 1000 / 2.5 = 400, which is why
            // HasStreamedLongEnoughForFrameRateCalculation exists.
            _actualFrameRate = 1000.0 / (_frameRateSum / (double)NumberOfFramesForFrameRateCalculation);

            // The count stops at the window size, which keeps
            // HasStreamedLongEnoughForFrameRateCalculation true for as long as streaming
            // continues.
            if (_framesGathered < NumberOfFramesForFrameRateCalculation)
            {
                _framesGathered++;
            }

            OnFrameRateUpdated(_actualFrameRate);
        }

        /// <summary>
        /// Every message is prefixed with the camera id.
        /// </summary>
        private void LogInformation(string message)
        {
            Logger.Logger.Information($"Camera {GetCameraId()} {message}");
        }

        #region Public Interface methods
        /// <summary>
        /// Stored and saved with the settings. In this class the value is only reported back by
        /// IsUsingFastInterpolation.
        /// </summary>
        public void UseFastInterpolation(bool useFastInterpolation)
        {
            _useFastBitmapInterpolation = useFastInterpolation;
        }

        public bool IsUsingFastInterpolation()
        {
            return _useFastBitmapInterpolation;
        }
        #endregion
    }
}
