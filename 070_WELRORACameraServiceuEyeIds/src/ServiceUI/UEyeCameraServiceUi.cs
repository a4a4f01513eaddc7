/*
 * Wraps the uEye camera service behind the UI-facing camera interfaces. Initialize builds a
 * dependency container, resolves the helper services, initializes them in dependency order and
 * hands them to the single camera service it keeps. Every other member passes its arguments to
 * that service and returns the result unchanged, so the camera service's ordering rules apply here
 * too: Initialize first, then OpenCamera, before any call that touches the device.
 * TakePictureAsync is the only member that awaits its result rather than returning the task
 * directly. It uses ConfigureAwait(false), so its continuation does not resume on the caller's
 * synchronization context.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using WELRORA.AutoFocus.Models;
using WELRORA.CameraService.uEyeIds.Bootstrapper;
using WELRORA.CameraService.uEyeIds.Models;
using WELRORA.CameraService.uEyeIds.Services;
using WELRORA.NuGet.CameraService.Common.Helper;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.Gpio;
using WELRORA.NuGet.I2C;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.SerializationService.Helper;
using WELRORA.NuGet.SerializationService.ServiceUI;

namespace WELRORA.CameraService.uEyeIds.ServiceUI
{
    /// <summary>
    /// Implements the uEye-specific and the common camera UI interface with one set of members, so
    /// a caller holding either interface reaches the same camera service instance.
    /// </summary>
    public class UEyeCameraServiceUi : IUEyeCameraServiceUi, ICameraServiceUi
    {
        /// <summary>
        /// Null until Initialize runs. Every forwarding member dereferences it, so a call made
        /// before Initialize throws NullReferenceException. A second Initialize replaces it with a
        /// service from a fresh container, and the old service is no longer reachable from here.
        /// </summary>
        private IUEyeCameraService _cameraService;

        /// <summary>
        /// Wires up a new camera service from a freshly built container. The logger passed in is
        /// the one handed to the error handler, the parameter service and the camera service. No
        /// camera is opened here: OpenCamera must follow before any device call, because the camera
        /// service creates its device handle there.
        /// </summary>
        public void Initialize(IMainLoggerInterceptor logger)
        {
            // The registrations come from Bootstrap. The same builder object is then built and
            // used directly to resolve every service below.
            var iocContainerBuilder = new UEyeCameraServiceContainer().Bootstrap();
            // Build runs before the first Resolve, which is the order this builder is used in
            // throughout this method.
            iocContainerBuilder.Build();

            // Each helper is resolved separately so it can be initialized here in a fixed order
            // before the camera service receives it.
            var errorHandling = iocContainerBuilder.Resolve<IUEyeErrorHandlingService>();
            var parameterService = iocContainerBuilder.Resolve<IUEyeParameterService>();
            var lutService = iocContainerBuilder.Resolve<IUEyeLutService>();
            // The I2C, GPIO and persistent memory services are resolved but not initialized in
            // this method. The camera service initializes each of them with its device handle
            // inside OpenCamera, because they need an open camera.
            var i2CService = iocContainerBuilder.Resolve<IUEyeI2CService>();
            var gpioService = iocContainerBuilder.Resolve<IUEyeGpioService>();
            var persistentMemoryService = iocContainerBuilder.Resolve<IUEyePersistentMemoryService>();
            var serialization = iocContainerBuilder.Resolve<ISerializationServiceUi>();

            // Resolved before any helper is initialized. It only receives those helpers in the
            // last step of this method, so none of its device members can work until Initialize
            // has returned and OpenCamera has run.
            _cameraService = iocContainerBuilder.Resolve<IUEyeCameraService>();

            // Settings are serialized as JSON. The camera service receives this serializer and
            // passes it to its base class Initialize together with the logger.
            serialization.Initialize(SerializationType.Json);
            // The error handler is initialized first because the parameter and LUT services below
            // each receive it in their own Initialize calls.
            errorHandling.Initialize(logger);
            parameterService.Initialize(errorHandling, logger);
            lutService.Initialize(errorHandling);

            // Hands over every helper, including the three that are not yet initialized. The
            // camera service stores them and creates its frame-rate stopwatch, and nothing touches
            // the device until OpenCamera is called.
            _cameraService.Initialize(serialization, logger, parameterService, errorHandling, lutService, i2CService, gpioService, persistentMemoryService);
        }

        /// <inheritdoc/>
        public void AddOnModeChangeHandler(Action<CameraMode> onCameraModeChange) => _cameraService.AddOnModeChangeHandler(onCameraModeChange);
        /// <inheritdoc/>
        public void RemoveOnModeChangeHandler(Action<CameraMode> onCameraModeChange) => _cameraService.RemoveOnModeChangeHandler(onCameraModeChange);
        /// <inheritdoc/>
        public void AddOnFrameRateUpdatedHandler(Action<double> onFrameRateUpdate) => _cameraService.AddOnFrameRateUpdatedHandler(onFrameRateUpdate);
        /// <inheritdoc/>
        public void RemoveOnFrameRateUpdatedHandler(Action<double> onFrameRateUpdate) => _cameraService.RemoveOnFrameRateUpdatedHandler(onFrameRateUpdate);
        /// <inheritdoc/>
        public void AddOnImageFormatUpdatedHandler(Action<ImageFormatType> onImageFormatUpdate) => _cameraService.AddOnImageFormatUpdatedHandler(onImageFormatUpdate);
        /// <inheritdoc/>
        public void RemoveOnImageFormatUpdatedHandler(Action<ImageFormatType> onImageFormatUpdate) => _cameraService.RemoveOnImageFormatUpdatedHandler(onImageFormatUpdate);
        /// <inheritdoc/>
        public void AddOnNewImageHandler(Action<Bitmap> onNewImage) => _cameraService.AddOnNewImageHandler(onNewImage);
        /// <inheritdoc/>
        public void RemoveOnNewImageHandler(Action<Bitmap> onNewImage) => _cameraService.RemoveOnNewImageHandler(onNewImage);
        /// <inheritdoc/>
        public void AddOnParameterChangeHandler(Action<GenICamParameterId, object> onParameterChange) => _cameraService.AddOnParameterChangeHandler(onParameterChange);
        /// <inheritdoc/>
        public void RemoveOnParameterChangeHandler(Action<GenICamParameterId, object> onParameterChange) => _cameraService.RemoveOnParameterChangeHandler(onParameterChange);
        /// <inheritdoc/>
        public void AddOnPixelClockChangeHandler(EventHandler onPixelClockChange) => _cameraService.AddOnPixelClockChangeHandler(onPixelClockChange);
        /// <inheritdoc/>
        public void RemoveOnPixelClockChangeHandler(EventHandler onPixelClockChange) => _cameraService.RemoveOnPixelClockChangeHandler(onPixelClockChange);
        /// <inheritdoc/>
        public void AddOnPushCameraModeRequestedHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeRequested) => _cameraService.AddOnPushCameraModeRequestedHandler(onPushCameraModeRequested);

        /// <inheritdoc/>
        public void RemoveOnPushCameraModeRequestedHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeRequested) => _cameraService.RemoveOnPushCameraModeRequestedHandler(onPushCameraModeRequested);

        /// <inheritdoc/>
        public void AddOnPushCameraModeDoneHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeDone) => _cameraService.AddOnPushCameraModeDoneHandler(onPushCameraModeDone);

        /// <inheritdoc/>
        public void RemoveOnPushCameraModeDoneHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeDone) => _cameraService.RemoveOnPushCameraModeDoneHandler(onPushCameraModeDone);

        /// <inheritdoc/>
        public Task ResumeStreamingAsync() => _cameraService.ResumeStreamingAsync();
        /// <inheritdoc/>
        public Task PauseStreamingAsync() => _cameraService.PauseStreamingAsync();
        /// <inheritdoc/>
        public bool IsStreaming() => _cameraService.IsStreaming();
        /// <inheritdoc/>
        public Task OverruleCurrentImageFormatAsync(ImageFormatType imageFormat) => _cameraService.OverruleCurrentImageFormatAsync(imageFormat);
        /// <inheritdoc/>
        public Task PushCameraModeAsync(object requester, CameraMode mode, ImageFormatType imageFormat) => _cameraService.PushCameraModeAsync(requester, mode, imageFormat);
        /// <inheritdoc/>
        public Task PopCameraModeAsync(object requester) => _cameraService.PopCameraModeAsync(requester);
        /// <inheritdoc/>
        public List<CameraModeRequest> GetActiveCameraModeRequests() => _cameraService.GetActiveCameraModeRequests();
        /// <inheritdoc/>
        public Task ClearAllCameraModeRequestsAsync() => _cameraService.ClearAllCameraModeRequestsAsync();
        /// <inheritdoc/>
        public void OpenCamera(string cameraId) => _cameraService.OpenCamera(cameraId);
        /// <inheritdoc/>
        public void GetCurrentPixelSizes(out double pixelWidth, out double pixelHeight) => _cameraService.GetCurrentPixelSizes(out pixelWidth, out pixelHeight);
        /// <inheritdoc/>
        public double GetDefaultFrameRate() => _cameraService.GetDefaultFrameRate();
        /// <inheritdoc/>
        public void SetDefaultFrameRate(double frameRate) => _cameraService.SetDefaultFrameRate(frameRate);
        /// <inheritdoc/>
        public double GetCurrentFieldOfViewWidth() => _cameraService.GetCurrentFieldOfViewWidth();
        /// <inheritdoc/>
        public double GetCurrentFieldOfViewHeight() => _cameraService.GetCurrentFieldOfViewHeight();
        /// <inheritdoc/>
        public double GetMaxFieldOfViewWidth() => _cameraService.GetMaxFieldOfViewWidth();
        /// <inheritdoc/>
        public void SetMaxFieldOfViewWidth(double fieldOfViewWidth) => _cameraService.SetMaxFieldOfViewWidth(fieldOfViewWidth);
        /// <inheritdoc/>
        public double GetMaxFieldOfViewHeight() => _cameraService.GetMaxFieldOfViewHeight();
        /// <inheritdoc/>
        public void SetMaxFieldOfViewHeight(double fieldOfViewHeight) => _cameraService.SetMaxFieldOfViewHeight(fieldOfViewHeight);
        /// <inheritdoc/>
        public bool HasFixedFieldOfView() => _cameraService.HasFixedFieldOfView();
        /// <inheritdoc/>
        public void SetFixedFieldOfView(bool hasFixedFieldOfView) => _cameraService.SetFixedFieldOfView(hasFixedFieldOfView);
        /// <inheritdoc/>
        public bool IsFieldOfViewSet() => _cameraService.IsFieldOfViewSet();
        /// <inheritdoc/>
        public string GetCameraId() => _cameraService.GetCameraId();
        /// <inheritdoc/>
        public string GetCameraHandleId() => _cameraService.GetCameraHandleId();
        /// <inheritdoc/>
        public string GetVendorName() => _cameraService.GetVendorName();
        /// <inheritdoc/>
        public string GetModelName() => _cameraService.GetModelName();
        /// <inheritdoc/>
        public string GetSerialNumber() => _cameraService.GetSerialNumber();
        /// <inheritdoc/>
        public double GetGain(GainType gainType) => _cameraService.GetGain(gainType);
        /// <inheritdoc/>
        public double GetCurrentDeviceClockFrequency() => _cameraService.GetCurrentDeviceClockFrequency();
        /// <inheritdoc/>
        public double GetActualFrameRate() => _cameraService.GetActualFrameRate();
        /// <inheritdoc/>
        public void SetResolution(int width, int height) => _cameraService.SetResolution(width, height);
        /// <inheritdoc/>
        public void SetFrameRate(int frameRate) => _cameraService.SetFrameRate(frameRate);
        /// <inheritdoc/>
        public void SetDeviceClockFrequency(int frequencyMhz) => _cameraService.SetDeviceClockFrequency(frequencyMhz);
        /// <inheritdoc/>
        public Dictionary<string, string> GetCameraMetaData(Bitmap bitmap) => _cameraService.GetCameraMetaData(bitmap);
        /// <inheritdoc/>
        public void SaveSettings(string filePath) => _cameraService.SaveSettings(filePath);
        /// <inheritdoc/>
        public Task LoadSettingsAsync(string filePath) => _cameraService.LoadSettingsAsync(filePath);
        /// <inheritdoc/>
        public IEnumerable<GenICamParameter> GetAllParameters() => _cameraService.GetAllParameters();
        /// <inheritdoc/>
        public GenICamParameter GetParameter(GenICamParameterId parameterId) => _cameraService.GetParameter(parameterId);
        /// <inheritdoc/>
        public bool GetParameterValue<T>(GenICamParameterId parameterId, out T value) => _cameraService.GetParameterValue(parameterId, out value);
        /// <inheritdoc/>
        public bool SetParameterValue(GenICamParameterId parameterId, object value) => _cameraService.SetParameterValue(parameterId, value);
        /// <inheritdoc/>
        public ImageFormatType GetImageFormat() => _cameraService.GetImageFormat();
        /// <inheritdoc/>
        public ImageFormatType GetDefaultImageFormat() => _cameraService.GetDefaultImageFormat();
        /// <inheritdoc/>
        public void SetDefaultImageFormat(ImageFormatType imageFormat) => _cameraService.SetDefaultImageFormat(imageFormat);
        /// <inheritdoc/>
        public void RememberImageFormat(ImageFormatType imageFormat) => _cameraService.RememberImageFormat(imageFormat);
        /// <inheritdoc/>
        public ImageFormatType RecallImageFormat() => _cameraService.RecallImageFormat();
        /// <inheritdoc/>
        public CameraMode GetCurrentCameraMode() => _cameraService.GetCurrentCameraMode();
        /// <inheritdoc/>
        public Dictionary<ImageFormatType, ImageFormatSettings> GetImageFormatSettings() => _cameraService.GetImageFormatSettings();
        /// <inheritdoc/>
        public void CloseCamera() => _cameraService.CloseCamera();
        /// <inheritdoc/>
        public II2CProtocolService GetI2CService() => _cameraService.GetI2CService();
        /// <inheritdoc/>
        public IGpioHandler GetGpioHandler() => _cameraService.GetGpioHandler();
        /// <inheritdoc/>
        public bool HasLutSupport() => _cameraService.HasLutSupport();
        /// <inheritdoc/>
        public Task LoadLutFileAsync(string filePath) => _cameraService.LoadLutFileAsync(filePath);
        /// <inheritdoc/>
        public string GetLutFilePath() => _cameraService.GetLutFilePath();
        /// <inheritdoc/>
        public bool IsLutFileLoaded() => _cameraService.IsLutFileLoaded();
        /// <inheritdoc/>
        public bool IsLoadingLutFile() => _cameraService.IsLoadingLutFile();
        /// <inheritdoc/>
        public bool IsLutEnabled() => _cameraService.IsLutEnabled();
        /// <inheritdoc/>
        public void EnableLut() => _cameraService.EnableLut();
        /// <inheritdoc/>
        public void DisableLut() => _cameraService.DisableLut();
        /// <inheritdoc/>
        public bool HasSubSamplingSupport() => _cameraService.HasSubSamplingSupport();
        /// <inheritdoc/>
        public bool HasStreamedLongEnoughForFrameRateCalculation() => _cameraService.HasStreamedLongEnoughForFrameRateCalculation();

        /// <inheritdoc/>
        public double GetSizeCorrectionFactorForBitmapScaling() => _cameraService.GetSizeCorrectionFactorForBitmapScaling();

        /// <inheritdoc/>
        public PersistentMemoryModel GetSettingsFromPersistentMemory() => _cameraService.GetSettingsFromPersistentMemory();
        /// <inheritdoc/>
        public void SetSaturation(int uValue, int vValue) => _cameraService.SetSaturation(uValue, vValue);
        /// <inheritdoc/>
        public int GetSaturationU() => _cameraService.GetSaturationU();
        /// <inheritdoc/>
        public int GetSaturationV() => _cameraService.GetSaturationV();
        /// <inheritdoc/>
        public async Task<Bitmap> TakePictureAsync() => await _cameraService.TakePictureAsync().ConfigureAwait(false);
        /// <inheritdoc/>
        public Task WaitForCameraStreamingStopped() => _cameraService.WaitForCameraStreamingStopped();
        /// <inheritdoc/>
        public Task WaitForCameraStreamingStarted() => _cameraService.WaitForCameraStreamingStarted();
        /// <inheritdoc/>
        public byte[] ReadDataFromPersistentMemory(FileSelection memoryFile) => _cameraService.ReadDataFromPersistentMemory(memoryFile);
        /// <inheritdoc/>
        public void WriteDataToPersistentMemory(FileSelection memoryFile, byte[] data) => _cameraService.WriteDataToPersistentMemory(memoryFile, data);

        /// <inheritdoc/>
        public double GetBandwidthUsageWhenStreaming() => _cameraService.GetBandwidthUsageWhenStreaming();

        /// <inheritdoc/>
        public void ExecuteSoftwareTrigger() => _cameraService.ExecuteSoftwareTrigger();

        /// <inheritdoc/>
        public Bitmap ExecuteSoftwareTriggerPicture() => _cameraService.ExecuteSoftwareTriggerPicture();

        /// <summary>
        /// Forwarded like the members above but without inherited documentation. The setting lives
        /// in the camera service and this wrapper keeps no copy, so the getter below reports
        /// whatever the service currently holds.
        /// </summary>
        public void UseParallelPixelCopying(bool useParallelPixelCopying) => _cameraService.UseParallelPixelCopying(useParallelPixelCopying);

        /// <summary>
        /// Reads the flag back from the camera service, not from any state kept here.
        /// </summary>
        public bool IsUsingParallelPixelCopying() => _cameraService.IsUsingParallelPixelCopying();


        /// <summary>
        /// Forwards the service's count of new-image handlers. The camera service's frame handler
        /// makes its own subscriber check, and with no subscribers it skips locking and copying
        /// image memory.
        /// </summary>
        public int GetNumberOfNewImageSubscribers() => _cameraService.GetNumberOfNewImageSubscribers();

        /// <summary>
        /// Returns the enumerable exactly as the service provides it; no copy is made in this
        /// wrapper.
        /// </summary>
        public IEnumerable<Action<Bitmap>> GetAllOnNewImageSubscribers() => _cameraService.GetAllOnNewImageSubscribers();

        /// <summary>
        /// Forwarded setting, handled the same way as parallel copying; this wrapper stores
        /// nothing.
        /// </summary>
        public void UseFastInterpolation(bool useFastInterpolation) => _cameraService.UseFastInterpolation(useFastInterpolation);

        public bool IsUsingFastInterpolation() => _cameraService.IsUsingFastInterpolation();

        /// <summary>
        /// Passes the x and y offsets and the w and h size to the camera service. That service asks
        /// the parameter service to apply the area and, only on success, frees and reallocates the
        /// image buffers. False means the area was not applied and the buffers were left alone.
        /// </summary>
        public bool SetAoi(int x, int y, int w, int h) => _cameraService.SetAoi(x, y, w, h);
    }
}
