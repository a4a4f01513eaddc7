/*
 * Exposes a mock camera to UI callers through the shared camera-service UI contract by handing
 * calls straight to one mock camera service. Initialize builds a dependency container from the
 * mock bootstrapper and resolves the serialization, parameter-handling, GPIO and camera services
 * from it. It prepares serialization and GPIO, then initializes the camera service with them and
 * the caller's logger. Every other method forwards its arguments to that camera service and
 * returns its result unchanged, so the field set in Initialize is the only shared state.
 * Initialize must run before any other method; until then the field is null and each forwarding
 * call throws NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using WELRORA.ApplicationService.Models;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.Mock.CameraService.Bootstrapper;
using WELRORA.Mock.CameraService.Services;
using WELRORA.NuGet.CameraService.Common.Helper;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.I2C;
using WELRORA.NuGet.Gpio;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.SerializationService.Helper;
using WELRORA.NuGet.SerializationService.ServiceUI;

namespace WELRORA.Mock.CameraService.ServiceUI
{
    /// <summary>
    /// Implements both the mock-specific interface and the general camera UI interface on one
    /// object. Code written against any camera and code that needs the mock extras (bitmap source,
    /// axes, background colour, mock settings files) therefore reach the same underlying service
    /// instance.
    /// </summary>
    public class MockCameraServiceUi : IMockCameraServiceUi, ICameraServiceUi
    {
        #region Private fields

        /// <summary>
        /// Assigned only in Initialize. Each later Initialize call replaces it with a service
        /// resolved from a newly built container, and this class drops its reference to the earlier
        /// one.
        /// </summary>
        private IMockCameraService _cameraService;

        #endregion

        #region Public interface

        /// <summary>
        /// A constant that does not touch the camera service, so it can be read safely before
        /// Initialize has run.
        /// </summary>
        public ServiceIds ServiceId => ServiceIds.Camera;

        public void Initialize(IMainLoggerInterceptor logger)
        {
            // A new container is bootstrapped and built on every call, and all four services below
            // are resolved from it only after Build has run.
            GenericContainerBuilder containerBuilder = new MockCameraServiceContainer().Bootstrap();
            containerBuilder.Build();

            ISerializationServiceUi serializationService = containerBuilder.Resolve<ISerializationServiceUi>();
            IMockParameterHandlingService parameterHandlingService = containerBuilder.Resolve<IMockParameterHandlingService>();
            IMockGpioService mockGpioService = containerBuilder.Resolve<IMockGpioService>();
            _cameraService = containerBuilder.Resolve<IMockCameraService>();

            // The serializer is given its type here, before the camera service receives it, so the
            // camera service always gets an already configured instance. Binary is chosen here,
            // and nothing else in this class changes it.
            serializationService.Initialize(SerializationType.Binary);
            // The GPIO mock is likewise initialized before it is handed over, so the camera
            // service never sees it uninitialized.
            mockGpioService.Initialize();

            // This comes last because it consumes the three services prepared above. The logger is
            // the only caller-supplied input; this class stores no reference to it and passes it
            // on here.
            _cameraService.Initialize(parameterHandlingService, serializationService, mockGpioService, logger);
        }

        /// <summary>
        /// The two axes go to the mock service unchanged. The position getters and setters below
        /// also forward directly, so the link between axes and camera position lives in the mock
        /// service, not here.
        /// </summary>
        public void SetAxisLinear(SigmaInterfaces.IAxisLinear xAxis, SigmaInterfaces.IAxisLinear yAxis)
        {
            _cameraService.SetAxisLinear(xAxis, yAxis);
        }

        public double GetCameraPositionX()
        {
            return _cameraService.GetCameraPositionX();
        }

        public double GetCameraPositionY()
        {
            return _cameraService.GetCameraPositionY();
        }

        public void SetCameraPositionX(double x)
        {
             _cameraService.SetCameraPositionX(x);
        }

        public void SetCameraPositionY(double y)
        {
            _cameraService.SetCameraPositionY(y);
        }

        /// <summary>
        /// The path is passed on without a null or existence check. Any validation, and any
        /// exception for a missing file, comes from the mock service.
        /// </summary>
        public void LoadBitmap(string filePath)
        {
            _cameraService.LoadBitmap(filePath);
        }

        public string GetSelectedBitmapFile()
        {
            return _cameraService.GetSelectedBitmapFile();
        }

        /// <summary>
        /// Mock-only settings use their own load and save pair, separate from SaveSettings and
        /// LoadSettingsAsync further down, which forward to different service methods.
        /// </summary>
        public void LoadMockSpecificSettings(string filePath)
        {
            _cameraService.LoadMockSpecificSettings(filePath);
        }

        public void SaveMockSpecificSettings(string filePath)
        {
            _cameraService.SaveMockSpecificSettings(filePath);
        }

        /// <summary>
        /// Background colour is a mock-only flag; IsBackgroundBlack reads the value back from the
        /// service.
        /// </summary>
        public void SetBackgroundBlack(bool isBlack)
        {
            _cameraService.SetBackgroundBlack(isBlack);
        }

        public bool IsBackgroundBlack()
        {
            return _cameraService.IsBackgroundBlack();
        }

        /// <summary>
        /// Each Add method has a matching Remove. This class keeps no subscriber list of its own,
        /// so all subscription bookkeeping happens in the mock service, and callers pass the same
        /// delegate to Remove that they passed to Add.
        /// </summary>
        public void AddOnModeChangeHandler(Action<CameraMode> onCameraModeChange)
        {
            _cameraService.AddOnModeChangeHandler(onCameraModeChange);
        }

        public void RemoveOnModeChangeHandler(Action<CameraMode> onCameraModeChange)
        {
            _cameraService.RemoveOnModeChangeHandler(onCameraModeChange);
        }

        public void AddOnFrameRateUpdatedHandler(Action<double> onFrameRateUpdate)
        {
            _cameraService.AddOnFrameRateUpdatedHandler(onFrameRateUpdate);
        }

        public void RemoveOnFrameRateUpdatedHandler(Action<double> onFrameRateUpdate)
        {
            _cameraService.RemoveOnFrameRateUpdatedHandler(onFrameRateUpdate);
        }

        public void AddOnImageFormatUpdatedHandler(Action<ImageFormatType> onImageFormatUpdate)
        {
            _cameraService.AddOnImageFormatUpdatedHandler(onImageFormatUpdate);
        }

        public void RemoveOnImageFormatUpdatedHandler(Action<ImageFormatType> onImageFormatUpdate)
        {
            _cameraService.RemoveOnImageFormatUpdatedHandler(onImageFormatUpdate);
        }

        public void AddOnNewImageHandler(Action<Bitmap> onNewImage)
        {
            _cameraService.AddOnNewImageHandler(onNewImage);
        }

        public void RemoveOnNewImageHandler(Action<Bitmap> onNewImage)
        {
            _cameraService.RemoveOnNewImageHandler(onNewImage);
        }

        /// <summary>
        /// The count comes from the service's own new-image subscriptions, so it reflects handlers
        /// added through this class and any added to the service directly.
        /// </summary>
        public int GetNumberOfNewImageSubscribers()
        {
            return _cameraService.GetNumberOfNewImageSubscribers();
        }

        public void AddOnParameterChangeHandler(Action<GenICamParameterId, object> onParameterChange)
        {
            _cameraService.AddOnParameterChangeHandler(onParameterChange);
        }

        public void RemoveOnParameterChangeHandler(Action<GenICamParameterId, object> onParameterChange)
        {
            _cameraService.RemoveOnParameterChangeHandler(onParameterChange);
        }

        /// <summary>
        /// Pixel-clock and push-mode notifications use EventHandler delegates, while the handlers
        /// above use Action; both kinds are forwarded unchanged.
        /// </summary>
        public void AddOnPixelClockChangeHandler(EventHandler onPixelClockChange)
        {
            _cameraService.AddOnPixelClockChangeHandler(onPixelClockChange);
        }

        public void RemoveOnPixelClockChangeHandler(EventHandler onPixelClockChange)
        {
            _cameraService.RemoveOnPixelClockChangeHandler(onPixelClockChange);
        }       

        public void AddOnPushCameraModeRequestedHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeRequested)
        {
            _cameraService.AddOnPushCameraModeRequestedHandler(onPushCameraModeRequested);
        }

        public void RemoveOnPushCameraModeRequestedHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeRequested)
        {
            _cameraService.RemoveOnPushCameraModeRequestedHandler(onPushCameraModeRequested);
        }

        public void AddOnPushCameraModeDoneHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeDone)
        {
            _cameraService.AddOnPushCameraModeDoneHandler(onPushCameraModeDone);
        }

        public void RemoveOnPushCameraModeDoneHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeDone)
        {
            _cameraService.RemoveOnPushCameraModeDoneHandler(onPushCameraModeDone);
        }

        /// <summary>
        /// The task is returned without awaiting it here. A fault inside the task surfaces when the
        /// caller awaits it, but an exception the service throws before returning a task escapes
        /// from this call at once.
        /// </summary>
        public Task ResumeStreamingAsync()
        {
            return _cameraService.ResumeStreamingAsync();
        }

        public Task PauseStreamingAsync()
        {
            return _cameraService.PauseStreamingAsync();
        }

        public bool IsStreaming()
        {
            return _cameraService.IsStreaming();
        }

        public Task OverruleCurrentImageFormatAsync(ImageFormatType imageFormat)
        {
            return _cameraService.OverruleCurrentImageFormatAsync(imageFormat);
        }

        /// <summary>
        /// The requester object is passed through as given; PopCameraModeAsync receives a requester
        /// the same way. Matching a pop to its earlier push is handled by the service, not here.
        /// </summary>
        public Task PushCameraModeAsync(object requester, CameraMode mode, ImageFormatType imageFormat)
        {
            return _cameraService.PushCameraModeAsync(requester, mode, imageFormat);
        }

        public Task PopCameraModeAsync(object requester)
        {
            return _cameraService.PopCameraModeAsync(requester);
        }

        /// <summary>
        /// The list is whatever object the service returns; this method makes no copy of it.
        /// </summary>
        public List<CameraModeRequest> GetActiveCameraModeRequests()
        {
            return _cameraService.GetActiveCameraModeRequests();
        }

        public Task ClearAllCameraModeRequestsAsync()
        {
            return _cameraService.ClearAllCameraModeRequestsAsync();
        }

        public void OpenCamera(string cameraId)
        {
            _cameraService.OpenCamera(cameraId);
        }

        /// <summary>
        /// Both out parameters are assigned by the service call; C# requires them to be set before
        /// returning, and the forwarding call does that.
        /// </summary>
        public void GetCurrentPixelSizes(out double pixelWidth, out double pixelHeight)
        {
            _cameraService.GetCurrentPixelSizes(out pixelWidth, out pixelHeight);
        }

        public double GetDefaultFrameRate()
        {
            return _cameraService.GetDefaultFrameRate();
        }

        public void SetDefaultFrameRate(double frameRate)
        {
            _cameraService.SetDefaultFrameRate(frameRate);
        }

        public double GetCurrentFieldOfViewWidth()
        {
            return _cameraService.GetCurrentFieldOfViewWidth();
        }

        public double GetCurrentFieldOfViewHeight()
        {
            return _cameraService.GetCurrentFieldOfViewHeight();
        }

        public double GetMaxFieldOfViewWidth()
        {
            return _cameraService.GetMaxFieldOfViewWidth();
        }

        public void SetMaxFieldOfViewWidth(double fieldOfViewWidth)
        {
            _cameraService.SetMaxFieldOfViewWidth(fieldOfViewWidth);
        }

        public double GetMaxFieldOfViewHeight()
        {
            return _cameraService.GetMaxFieldOfViewHeight();
        }

        public void SetMaxFieldOfViewHeight(double fieldOfViewHeight)
        {
            _cameraService.SetMaxFieldOfViewHeight(fieldOfViewHeight);
        }

        public bool HasFixedFieldOfView()
        {
            return _cameraService.HasFixedFieldOfView();
        }

        public void SetFixedFieldOfView(bool hasFixedFieldOfView)
        {
            _cameraService.SetFixedFieldOfView(hasFixedFieldOfView);
        }

        public bool IsFieldOfViewSet()
        {
            return _cameraService.IsFieldOfViewSet();
        }

        public string GetCameraId()
        {
            return _cameraService.GetCameraId();
        }

        public string GetCameraHandleId()
        {
            return _cameraService.GetCameraHandleId();
        }

        public string GetVendorName()
        {
            return _cameraService.GetVendorName();
        }

        public string GetModelName()
        {
            return _cameraService.GetModelName();
        }

        public string GetSerialNumber()
        {
            return _cameraService.GetSerialNumber();
        }

        public double GetGain(GainType gainType)
        {
            return _cameraService.GetGain(gainType);
        }

        public double GetCurrentDeviceClockFrequency()
        {
            return _cameraService.GetCurrentDeviceClockFrequency();
        }

        public double GetActualFrameRate()
        {
            return _cameraService.GetActualFrameRate();
        }

        public void SetResolution(int width, int height)
        {
            _cameraService.SetResolution(width, height);
        }

        /// <summary>
        /// Takes an int, while the default frame-rate getter and setter above use double, so only a
        /// whole-number rate can be set through this method.
        /// </summary>
        public void SetFrameRate(int frameRate)
        {
            _cameraService.SetFrameRate(frameRate);
        }

        public void SetDeviceClockFrequency(int frequencyMhz)
        {
            _cameraService.SetDeviceClockFrequency(frequencyMhz);
        }

        /// <summary>
        /// The bitmap is passed on as given, and the service builds the returned dictionary.
        /// </summary>
        public Dictionary<string, string> GetCameraMetaData(Bitmap bitmap)
        {
            return _cameraService.GetCameraMetaData(bitmap);
        }

        public void SaveSettings(string filePath)
        {
             _cameraService.SaveSettings(filePath);
        }

        public Task LoadSettingsAsync(string filePath)
        {
            return _cameraService.LoadSettingsAsync(filePath);
        }

        public IEnumerable<GenICamParameter> GetAllParameters()
        {
            return _cameraService.GetAllParameters();
        }

        public GenICamParameter GetParameter(GenICamParameterId parameterId)
        {
            return _cameraService.GetParameter(parameterId);
        }

        /// <summary>
        /// T is inferred from the caller's out argument, and the service's success flag is returned
        /// unchanged alongside the value.
        /// </summary>
        public bool GetParameterValue<T>(GenICamParameterId parameterId, out T value)
        {
            return _cameraService.GetParameterValue(parameterId, out value);
        }

        public bool SetParameterValue(GenICamParameterId parameterId, object value)
        {
            return _cameraService.SetParameterValue(parameterId, value);
        }

        public ImageFormatType GetImageFormat()
        {
            return _cameraService.GetImageFormat();
        }

        public ImageFormatType GetDefaultImageFormat()
        {
            return _cameraService.GetDefaultImageFormat();
        }

        public void SetDefaultImageFormat(ImageFormatType imageFormat)
        {
            _cameraService.SetDefaultImageFormat(imageFormat);
        }

        /// <summary>
        /// RememberImageFormat and RecallImageFormat form a store-and-read pair; the service holds
        /// the remembered value, so this class has no state of its own for it.
        /// </summary>
        public void RememberImageFormat(ImageFormatType imageFormat)
        {
            _cameraService.RememberImageFormat(imageFormat);
        }

        public ImageFormatType RecallImageFormat()
        {
            return _cameraService.RecallImageFormat();
        }

        public CameraMode GetCurrentCameraMode()
        {
            return _cameraService.GetCurrentCameraMode();
        }

        public Dictionary<ImageFormatType, ImageFormatSettings> GetImageFormatSettings()
        {
            return _cameraService.GetImageFormatSettings();
        }

        public void CloseCamera()
        {
            _cameraService.CloseCamera();
        }

        /// <summary>
        /// Returns the service's I2C and GPIO handlers directly, so callers act on the mock's own
        /// objects.
        /// </summary>
        public II2CProtocolService GetI2CService()
        {
            return _cameraService.GetI2CService();
        }

        public IGpioHandler GetGpioHandler()
        {
            return _cameraService.GetGpioHandler();
        }

        public bool HasLutSupport()
        {
            return _cameraService.HasLutSupport();
        }

        /// <summary>
        /// Loading runs in the service, and the returned task is passed straight back;
        /// IsLoadingLutFile and IsLutFileLoaded report that service's progress.
        /// </summary>
        public Task LoadLutFileAsync(string filePath)
        {
            return _cameraService.LoadLutFileAsync(filePath);
        }

        public string GetLutFilePath()
        {
            return _cameraService.GetLutFilePath();
        }

        public bool IsLutFileLoaded()
        {
            return _cameraService.IsLutFileLoaded();
        }

        public bool IsLoadingLutFile()
        {
            return _cameraService.IsLoadingLutFile();
        }

        public bool IsLutEnabled()
        {
            return _cameraService.IsLutEnabled();
        }

        public void EnableLut()
        {
            _cameraService.EnableLut();
        }

        public void DisableLut()
        {
            _cameraService.DisableLut();
        }

        public bool HasSubSamplingSupport()
        {
            return _cameraService.HasSubSamplingSupport();
        }

        /// <summary>
        /// This is the only method that awaits instead of returning the task. ConfigureAwait(false)
        /// lets the continuation that returns the bitmap run without resuming on the caller's
        /// synchronization context, so a UI thread blocking on the result does not deadlock on this
        /// await.
        /// </summary>
        public async Task<Bitmap> TakePictureAsync()
        {
            return await _cameraService.TakePictureAsync().ConfigureAwait(false);
        }

        public bool HasStreamedLongEnoughForFrameRateCalculation()
        {
            return _cameraService.HasStreamedLongEnoughForFrameRateCalculation();
        }

        public double GetSizeCorrectionFactorForBitmapScaling()
        {
            return _cameraService.GetSizeCorrectionFactorForBitmapScaling();
        }

        /// <summary>
        /// These wait tasks come from the service unchanged, so their completion depends entirely
        /// on the service's streaming state changes.
        /// </summary>
        public Task WaitForCameraStreamingStopped()
        {
            return _cameraService.WaitForCameraStreamingStopped();
        }

        public Task WaitForCameraStreamingStarted()
        {
            return _cameraService.WaitForCameraStreamingStarted();
        }

        /// <summary>
        /// The memory selection and byte arrays go through in both directions as the same
        /// references, with no copying or length checks here.
        /// </summary>
        public byte[] ReadDataFromPersistentMemory(FileSelection memoryFile)
        {
            return _cameraService.ReadDataFromPersistentMemory(memoryFile);
        }

        public void WriteDataToPersistentMemory(FileSelection memoryFile, byte[] data)
        {
            _cameraService.WriteDataToPersistentMemory(memoryFile, data);
        }

        public double GetBandwidthUsageWhenStreaming()
        {
            return _cameraService.GetBandwidthUsageWhenStreaming();
        }

        /// <summary>
        /// ExecuteSoftwareTrigger returns nothing, while ExecuteSoftwareTriggerPicture returns the
        /// bitmap the service produces for the trigger.
        /// </summary>
        public void ExecuteSoftwareTrigger()
        {
            _cameraService.ExecuteSoftwareTrigger();
        }

        public Bitmap ExecuteSoftwareTriggerPicture()
        {
            return _cameraService.ExecuteSoftwareTriggerPicture();
        }

        /// <summary>
        /// The flag is stored by the service, and IsUsingParallelPixelCopying reads it back from
        /// there.
        /// </summary>
        public void UseParallelPixelCopying(bool useParallelPixelCopying)
        {
            _cameraService.UseParallelPixelCopying(useParallelPixelCopying);
        }

        public bool IsUsingParallelPixelCopying()
        {
            return _cameraService.IsUsingParallelPixelCopying();
        }
        #endregion
    }
}
