/*
 * Adapts a GenICam Peak camera service to the camera service UI contract. Initialize builds a
 * dependency container and resolves the helper services: two serializers and the parameter, GPIO,
 * I2C and LUT services. It initializes some of them and hands all of them to a resolved camera
 * service, which is kept in the class's only field. Apart from StopStreamingAsync, every public
 * member forwards its arguments and result to that field unchanged. Initialize must therefore run
 * first: a call made before it dereferences a null field and throws a NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using WELRORA.CameraService.GenICam.Peak.Bootstrapper;
using WELRORA.CameraService.GenICam.Peak.Services;
using WELRORA.NuGet.CameraService.Common.Helper;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.I2C;
using WELRORA.NuGet.Gpio;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.SerializationService.Helper;
using WELRORA.NuGet.SerializationService.ServiceUI;

namespace WELRORA.CameraService.GenICam.Peak.ServiceUI
{
    /// <summary>
    /// Camera service UI dedicated for GenICam Peak cameras.
    /// </summary>
    public class GenICamPeakCameraServiceUi : IGenICamPeakCameraServiceUi
    {
        #region Private fields
        /// <summary>
        /// Null until Initialize assigns it. The null-forgiving operator used in every forwarding
        /// member only silences the compiler warning and adds no runtime check.
        /// </summary>
        private IGenICamPeakCameraService? _cameraService;
        #endregion Private fields

        #region Public methods
        /// <inheritdoc />
        public void Initialize(IMainLoggerInterceptor logger)
        {
            // Initialize is the only place the field is assigned. Calling it again builds a new
            // container and replaces the field with the service resolved from that container.
            // Handlers added earlier were registered on whatever object the field held at that
            // time, and they are not re-added here.
            var containerBuilder = new GenICamPeakCameraServiceContainer().Bootstrap();
            containerBuilder.Build();

            // Two serializer UIs are resolved and set up for different formats. The XML one goes
            // to the camera service and the binary one goes to the LUT service, so swapping them
            // would give each consumer the other format.
            var xmlSerializerService = containerBuilder.Resolve<ISerializationServiceUi>();
            xmlSerializerService.Initialize(SerializationType.Xml);

            var binarySerializerService = containerBuilder.Resolve<ISerializationServiceUi>();
            binarySerializerService.Initialize(SerializationType.Binary);

            // The GPIO and I2C services are resolved but get no Initialize call here; they are
            // passed to the camera service exactly as resolved.
            var parameterService = containerBuilder.Resolve<IGenICamPeakParameterService>();
            var gpioService = containerBuilder.Resolve<IGenICamPeakGpioService>();
            var i2cService = containerBuilder.Resolve<IGenICamPeakI2CService>();
            var lutService = containerBuilder.Resolve<IGenICamPeakLutService>();

            // The parameter and LUT services are initialized before the camera service receives
            // them. They already hold the logger and the binary serializer when the camera
            // service's own Initialize runs.
            parameterService.Initialize(logger);
            lutService.Initialize(binarySerializerService);

            // The field is assigned before the Initialize call. If that call throws, the field
            // still holds the resolved but uninitialized service, and later forwarding calls will
            // reach it.
            _cameraService = containerBuilder.Resolve<IGenICamPeakCameraService>();
            _cameraService.Initialize(xmlSerializerService, logger, parameterService, gpioService, i2cService, lutService);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void AddOnModeChangeHandler(Action<CameraMode> onCameraModeChange)
        {
            // Handler registration is passed straight through. This class keeps no handler list of
            // its own, so the camera service alone decides how duplicates and the removal of
            // unknown handlers behave.
            _cameraService!.AddOnModeChangeHandler(onCameraModeChange);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void RemoveOnModeChangeHandler(Action<CameraMode> onCameraModeChange)
        {
            _cameraService!.RemoveOnModeChangeHandler(onCameraModeChange);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void AddOnFrameRateUpdatedHandler(Action<double> onFrameRateUpdate)
        {
            _cameraService!.AddOnFrameRateUpdatedHandler(onFrameRateUpdate);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void RemoveOnFrameRateUpdatedHandler(Action<double> onFrameRateUpdate)
        {
            _cameraService!.RemoveOnFrameRateUpdatedHandler(onFrameRateUpdate);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void AddOnImageFormatUpdatedHandler(Action<ImageFormatType> onImageFormatUpdate)
        {
            _cameraService!.AddOnImageFormatUpdatedHandler(onImageFormatUpdate);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void RemoveOnImageFormatUpdatedHandler(Action<ImageFormatType> onImageFormatUpdate)
        {
            _cameraService!.RemoveOnImageFormatUpdatedHandler(onImageFormatUpdate);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void AddOnNewImageHandler(Action<Bitmap> onNewImage)
        {
            // Adding and removing bitmap handlers goes to the same camera service instance as the
            // subscriber count and listing queries near the end of the class.
            _cameraService!.AddOnNewImageHandler(onNewImage);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void RemoveOnNewImageHandler(Action<Bitmap> onNewImage)
        {
            _cameraService!.RemoveOnNewImageHandler(onNewImage);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void AddOnParameterChangeHandler(Action<GenICamParameterId, object> onParameterChange)
        {
            _cameraService!.AddOnParameterChangeHandler(onParameterChange);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void RemoveOnParameterChangeHandler(Action<GenICamParameterId, object> onParameterChange)
        {
            _cameraService!.RemoveOnParameterChangeHandler(onParameterChange);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void AddOnPixelClockChangeHandler(EventHandler onPixelClockChange)
        {
            _cameraService!.AddOnPixelClockChangeHandler(onPixelClockChange);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void RemoveOnPixelClockChangeHandler(EventHandler onPixelClockChange)
        {
            _cameraService!.RemoveOnPixelClockChangeHandler(onPixelClockChange);
        }
        
        /// <inheritdoc cref="ICameraServiceUi" />
        public void AddOnPushCameraModeRequestedHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeRequested)
        {
            // The push-mode events use EventHandler with PushCameraModeEventArgs rather than the
            // Action delegates used by the other handler pairs. The sender and event args come
            // from the camera service.
            _cameraService!.AddOnPushCameraModeRequestedHandler(onPushCameraModeRequested);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void RemoveOnPushCameraModeRequestedHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeRequested)
        {
            _cameraService!.RemoveOnPushCameraModeRequestedHandler(onPushCameraModeRequested);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void AddOnPushCameraModeDoneHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeDone)
        {
            _cameraService!.AddOnPushCameraModeDoneHandler(onPushCameraModeDone);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void RemoveOnPushCameraModeDoneHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeDone)
        {
            _cameraService!.RemoveOnPushCameraModeDoneHandler(onPushCameraModeDone);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public Task ResumeStreamingAsync()
        {
            // The camera service's task is returned without awaiting, so this method adds no
            // continuation of its own and the caller decides how to await it.
            return _cameraService!.ResumeStreamingAsync();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public Task PauseStreamingAsync()
        {
            return _cameraService!.PauseStreamingAsync();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public bool IsStreaming()
        {
            // IsStreaming answers synchronously from the camera service. The
            // WaitForCameraStreamingStarted and WaitForCameraStreamingStopped members further down
            // return tasks that can be awaited instead.
            return _cameraService!.IsStreaming();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public Task OverruleCurrentImageFormatAsync(ImageFormatType imageFormat)
        {
            // The image format override is forwarded as a task, so the new format is not
            // guaranteed to be applied until the caller awaits it.
            return _cameraService!.OverruleCurrentImageFormatAsync(imageFormat);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public Task PushCameraModeAsync(object requester, CameraMode mode, ImageFormatType imageFormat)
        {
            // Push and pop both carry a requester object, which the camera service receives
            // unchanged; pairing pushes with pops is handled there.
            return _cameraService!.PushCameraModeAsync(requester, mode, imageFormat);
        }
        
        /// <inheritdoc cref="ICameraServiceUi" />
        public Task PopCameraModeAsync(object requester)
        {
            return _cameraService!.PopCameraModeAsync(requester);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public List<CameraModeRequest> GetActiveCameraModeRequests()
        {
            // Returns the list object the camera service hands back. No copy is made in this
            // class.
            return _cameraService!.GetActiveCameraModeRequests();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public Task ClearAllCameraModeRequestsAsync()
        {
            return _cameraService!.ClearAllCameraModeRequestsAsync();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void OpenCamera(string cameraId)
        {
            // OpenCamera is synchronous and passes the identifier string on as given.
            _cameraService!.OpenCamera(cameraId);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void GetCurrentPixelSizes(out double pixelWidth, out double pixelHeight)
        {
            // The inner call must assign both out values before it returns normally, as C#
            // requires. Both are therefore set whenever this method returns without throwing.
            _cameraService!.GetCurrentPixelSizes(out pixelWidth, out pixelHeight);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public double GetDefaultFrameRate()
        {
            // The default frame rate is read and written as a double, unlike SetFrameRate further
            // down, which takes an int.
            return _cameraService!.GetDefaultFrameRate();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void SetDefaultFrameRate(double frameRate)
        {
            _cameraService!.SetDefaultFrameRate(frameRate);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public double GetCurrentFieldOfViewWidth()
        {
            // The current field-of-view dimensions have getters only, while the maximum dimensions
            // below have both getters and setters.
            return _cameraService!.GetCurrentFieldOfViewWidth();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public double GetCurrentFieldOfViewHeight()
        {
            return _cameraService!.GetCurrentFieldOfViewHeight();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public double GetMaxFieldOfViewWidth()
        {
            return _cameraService!.GetMaxFieldOfViewWidth();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void SetMaxFieldOfViewWidth(double fieldOfViewWidth)
        {
            _cameraService!.SetMaxFieldOfViewWidth(fieldOfViewWidth);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public double GetMaxFieldOfViewHeight()
        {
            return _cameraService!.GetMaxFieldOfViewHeight();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void SetMaxFieldOfViewHeight(double fieldOfViewHeight)
        {
            _cameraService!.SetMaxFieldOfViewHeight(fieldOfViewHeight);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public bool HasFixedFieldOfView()
        {
            // The fixed field-of-view flag is a get and set pair on the camera service.
            // IsFieldOfViewSet is a separate query.
            return _cameraService!.HasFixedFieldOfView();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void SetFixedFieldOfView(bool hasFixedFieldOfView)
        {
            _cameraService!.SetFixedFieldOfView(hasFixedFieldOfView);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public bool IsFieldOfViewSet()
        {
            return _cameraService!.IsFieldOfViewSet();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public string GetCameraId()
        {
            // Identifier and device information strings are returned as the camera service
            // provides them.
            return _cameraService!.GetCameraId();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public string GetCameraHandleId()
        {
            return _cameraService!.GetCameraHandleId();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public string GetVendorName()
        {
            return _cameraService!.GetVendorName();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public string GetModelName()
        {
            return _cameraService!.GetModelName();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public string GetSerialNumber()
        {
            return _cameraService!.GetSerialNumber();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public double GetGain(GainType gainType)
        {
            // The gain read depends on the GainType passed, which is forwarded unchanged.
            return _cameraService!.GetGain(gainType);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public double GetCurrentDeviceClockFrequency()
        {
            return _cameraService!.GetCurrentDeviceClockFrequency();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public double GetActualFrameRate()
        {
            return _cameraService!.GetActualFrameRate();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void SetResolution(int width, int height)
        {
            _cameraService!.SetResolution(width, height);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void SetFrameRate(int frameRate)
        {
            // SetFrameRate takes an int, while the frame rate getters and SetDefaultFrameRate use
            // double. A rate such as 29.97 cannot be passed here and has to be converted to an
            // integer by the caller first.
            _cameraService!.SetFrameRate(frameRate);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void SetDeviceClockFrequency(int frequencyMhz)
        {
            // The setter takes a whole number in the unit its parameter name gives, while
            // GetCurrentDeviceClockFrequency returns a double.
            _cameraService!.SetDeviceClockFrequency(frequencyMhz);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public Dictionary<string, string> GetCameraMetaData(Bitmap bitmap)
        {
            // The bitmap is handed to the camera service, and the dictionary it builds is returned
            // as is.
            return _cameraService!.GetCameraMetaData(bitmap);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void SaveSettings(string filePath)
        {
            // SaveSettings runs synchronously, while LoadSettingsAsync returns a task. A load can
            // still be in progress after this method returns, so the task should be awaited before
            // settings are read back.
            _cameraService!.SaveSettings(filePath);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public Task LoadSettingsAsync(string filePath)
        {
            return _cameraService!.LoadSettingsAsync(filePath);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public IEnumerable<GenICamParameter> GetAllParameters()
        {
            return _cameraService!.GetAllParameters();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public GenICamParameter GetParameter(GenICamParameterId parameterId)
        {
            // A single parameter is looked up by its id in the camera service, and the returned
            // object is passed back unchanged.
            return _cameraService!.GetParameter(parameterId);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public bool GetParameterValue<T>(GenICamParameterId parameterId, out T value)
        {
            // T is inferred from the caller's out variable and passed on unchanged. Both the bool
            // result and the out value come from the camera service.
            return _cameraService!.GetParameterValue(parameterId, out value);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public bool SetParameterValue(GenICamParameterId parameterId, object value)
        {
            // The value is typed as object, so value types are boxed on the way in, and any type
            // checking is left to the camera service.
            return _cameraService!.SetParameterValue(parameterId, value);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public ImageFormatType GetImageFormat()
        {
            return _cameraService!.GetImageFormat();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public ImageFormatType GetDefaultImageFormat()
        {
            return _cameraService!.GetDefaultImageFormat();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void SetDefaultImageFormat(ImageFormatType imageFormat)
        {
            _cameraService!.SetDefaultImageFormat(imageFormat);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void RememberImageFormat(ImageFormatType imageFormat)
        {
            // RememberImageFormat and RecallImageFormat form a pair on the camera service. This
            // class stores no format itself, so nothing is remembered across a second Initialize
            // unless the camera service keeps it.
            _cameraService!.RememberImageFormat(imageFormat);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public ImageFormatType RecallImageFormat()
        {
            return _cameraService!.RecallImageFormat();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public CameraMode GetCurrentCameraMode()
        {
            return _cameraService!.GetCurrentCameraMode();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public Dictionary<ImageFormatType, ImageFormatSettings> GetImageFormatSettings()
        {
            // The dictionary is the camera service's own return value, and no copy is made here.
            return _cameraService!.GetImageFormatSettings();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public async Task StopStreamingAsync()
        {
            // The stop request is issued before the wait, since awaiting first would not itself
            // stop the stream. ConfigureAwait(false) lets the continuation run without returning
            // to the caller's synchronization context.
            _cameraService!.StopStreaming();

            // The previous statement does not block because the camera could be switching from one mode to another.
            // It could be faster to just wait for camera streaming to stop instead of stopping and switching to another mode.
            // If a restart is required, calling the Task WaitForCameraStreamingStopped() should be included in the calling method.
            await WaitForCameraStreamingStopped().ConfigureAwait(false);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void CloseCamera()
        {
            _cameraService!.CloseCamera();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public II2CProtocolService GetI2CService()
        {
            // The I2C service getter is declared non-nullable, while the GPIO handler getter below
            // is nullable, so callers must check the handler for null.
            return _cameraService!.GetI2CService();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public IGpioHandler? GetGpioHandler()
        {
            return _cameraService!.GetGpioHandler();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public bool HasLutSupport()
        {
            // LUT support, loading, state and enabling are all forwarded. EnableLut and DisableLut
            // return nothing, so their outcome can only be read back through IsLutEnabled.
            return _cameraService!.HasLutSupport();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public Task LoadLutFileAsync(string filePath)
        {
            // The LUT file load returns a task. IsLoadingLutFile and IsLutFileLoaded are separate
            // synchronous queries on the same service.
            return _cameraService!.LoadLutFileAsync(filePath);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public string GetLutFilePath()
        {
            return _cameraService!.GetLutFilePath();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public bool IsLutFileLoaded()
        {
            return _cameraService!.IsLutFileLoaded();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public bool IsLoadingLutFile()
        {
            return _cameraService!.IsLoadingLutFile();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public bool IsLutEnabled()
        {
            return _cameraService!.IsLutEnabled();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void EnableLut()
        {
            _cameraService!.EnableLut();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void DisableLut()
        {
            _cameraService!.DisableLut();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public bool HasSubSamplingSupport()
        {
            return _cameraService!.HasSubSamplingSupport();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public async Task<Bitmap?> TakePictureAsync()
        {
            // This is the other member with an async body. It awaits the inner task with
            // ConfigureAwait(false), and the nullable return type means callers must check the
            // Bitmap for null before use.
            return await _cameraService!.TakePictureAsync().ConfigureAwait(false);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public bool HasStreamedLongEnoughForFrameRateCalculation()
        {
            return _cameraService!.HasStreamedLongEnoughForFrameRateCalculation();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public double GetSizeCorrectionFactorForBitmapScaling()
        {
            return _cameraService!.GetSizeCorrectionFactorForBitmapScaling();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public Task WaitForCameraStreamingStopped()
        {
            // StopStreamingAsync above awaits this same method after issuing its stop request.
            return _cameraService!.WaitForCameraStreamingStopped();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public Task WaitForCameraStreamingStarted()
        {
            return _cameraService!.WaitForCameraStreamingStarted();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public byte[] ReadDataFromPersistentMemory(FileSelection memoryFile)
        {
            // The byte arrays are returned and passed in as is, with no copying or length checks
            // in this class.
            return _cameraService!.ReadDataFromPersistentMemory(memoryFile);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void WriteDataToPersistentMemory(FileSelection memoryFile, byte[] data)
        {
            _cameraService!.WriteDataToPersistentMemory(memoryFile, data);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public double GetBandwidthUsageWhenStreaming()
        {
            return _cameraService!.GetBandwidthUsageWhenStreaming();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void ExecuteSoftwareTrigger()
        {
            // ExecuteSoftwareTrigger returns nothing, while ExecuteSoftwareTriggerPicture returns
            // a non-nullable Bitmap synchronously.
            _cameraService!.ExecuteSoftwareTrigger();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public Bitmap ExecuteSoftwareTriggerPicture()
        {
            return _cameraService!.ExecuteSoftwareTriggerPicture();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void UseParallelPixelCopying(bool useParallelPixelCopying)
        {
            // The parallel pixel copying flag is a setter and getter pair, both handled by the
            // camera service.
            _cameraService!.UseParallelPixelCopying(useParallelPixelCopying);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public bool IsUsingParallelPixelCopying()
        {
            return _cameraService!.IsUsingParallelPixelCopying();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public int GetNumberOfNewImageSubscribers()
        {
            // The subscriber count and the enumeration of bitmap handlers come from the camera
            // service, which also received the handlers added through AddOnNewImageHandler.
            return _cameraService!.GetNumberOfNewImageSubscribers();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public IEnumerable<Action<Bitmap>> GetAllOnNewImageSubscribers()
        {
            return _cameraService!.GetAllOnNewImageSubscribers();
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public void UseFastInterpolation(bool useFastInterpolation)
        {
            // The fast interpolation flag is forwarded in both directions, the same way as the
            // pixel copying flag above.
            _cameraService!.UseFastInterpolation(useFastInterpolation);
        }

        /// <inheritdoc cref="ICameraServiceUi" />
        public bool IsUsingFastInterpolation()
        {
            return _cameraService!.IsUsingFastInterpolation();
        }
        #endregion Public methods
    }
}
