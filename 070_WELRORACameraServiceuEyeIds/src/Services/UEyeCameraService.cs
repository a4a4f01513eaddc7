/*
 * Drives a uEye camera through the uEye .NET SDK. The eight-argument Initialize stores the helper
 * services. OpenCamera then creates and inits the device handle, allocates image memory and gives
 * the handle to the I2C, GPIO and persistent memory helpers, so both must run before any device
 * call. Device reads and writes go through the parameter and LUT services or straight to the SDK,
 * mostly wrapped in error-handler status checks. Streaming is event-driven: StartStreaming begins
 * capture and subscribes OnNewCameraFrame, which copies each locked frame into a bitmap and times
 * the frames until StopStreaming or a cleared running flag ends it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using uEye;
using uEye.Defines;
using uEye.Types;
using WELRORA.AutoFocus.Models;
using WELRORA.CameraService.uEyeIds.Models;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.Services;
using WELRORA.NuGet.Gpio;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.I2C;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.NLogBase.Base;
using WELRORA.NuGet.SerializationService.ServiceUI;

namespace WELRORA.CameraService.uEyeIds.Services
{
    /// <summary>
    /// Inherits its streaming flags, stopped event, subscriber reporting and frame-rate bookkeeping
    /// from CameraServiceBase, and supplies the uEye SDK calls behind them.
    /// </summary>
    internal class UEyeCameraService : CameraServiceBase, IUEyeCameraService
    {
        /// <summary>
        /// Flag bit ORed into the numeric camera id that is passed to Init. For example, id "3"
        /// gives 0x8003 (32771), and the SDK then treats the number as a device id.
        /// </summary>
        private const int UseDeviceIdFlag = 0x8000;

        /// <summary>
        /// Device handle. It is null until OpenCamera, so every member that touches the device
        /// throws NullReferenceException before that call.
        /// </summary>
        private Camera _camera;
        private IUEyeParameterService _parameterService;
        private IUEyeErrorHandlingService _errorHandler;
        /// <summary>
        /// Measures the milliseconds between handled frames. StartStreaming recreates it, and it is
        /// restarted after each reported frame.
        /// </summary>
        private Stopwatch _frameRateTimer;
        private IUEyeLutService _lutService;
        private IUEyeI2CService _i2CService;
        private IUEyeGpioService _gpioService;
        private IUEyePersistentMemoryService _persistentMemoryService;

        /// <summary>
        /// Cached subsampling answer. Null means the camera has not been queried yet; once set, the
        /// value is kept for the life of this instance.
        /// </summary>
        private bool? _hasSubSamplingSupport;

        /// <inheritdoc/>
        public override void Initialize(ISerializationServiceUi serializer, IMainLoggerInterceptor logger)
        {
            // Sets up the base class with the serializer and logger, then creates a stopwatch so
            // the frame timer already exists before the first StartStreaming.
            base.Initialize(serializer, logger);
            _frameRateTimer = new Stopwatch();
        }

        /// <inheritdoc cref="Initialize(ISerializationServiceUi, IMainLoggerInterceptor)" />
        public void Initialize(ISerializationServiceUi serializer, IMainLoggerInterceptor logger, IUEyeParameterService parameterService, IUEyeErrorHandlingService errorHandlingService, IUEyeLutService lutService, IUEyeI2CService i2CService, IUEyeGpioService gpioService, IUEyePersistentMemoryService persistentMemoryService)
        {
            // Runs the two-argument overload first, then stores the helpers. OpenCamera
            // dereferences these fields, so this overload must be called before it.
            Initialize(serializer, logger);
            _parameterService = parameterService;
            _errorHandler = errorHandlingService;
            _lutService = lutService;
            _i2CService = i2CService;
            _gpioService = gpioService;
            _persistentMemoryService = persistentMemoryService;
        }

        /// <inheritdoc/>
        public PersistentMemoryModel GetSettingsFromPersistentMemory() => _persistentMemoryService.GetSettingsFromPersistentMemory();

        /// <inheritdoc/>
        public void SetSaturation(int uValue, int vValue) => _errorHandler.CheckStatus(_camera.Saturation.Set, uValue, vValue);
        /// <inheritdoc/>
        public int GetSaturationU()
        {
            // The SDK returns both channels in one call. This method keeps U and discards V, and
            // GetSaturationV below does the reverse.
            _camera.Saturation.Get(out int saturation, out _);
            return saturation;
        }
        /// <inheritdoc/>
        public int GetSaturationV()
        {
            _camera.Saturation.Get(out _, out int saturation);
            return saturation;
        }

        /// <inheritdoc/>
        public override void OpenCamera(string cameraId)
        {
            // Creates a new Camera object on each call. Init must succeed on it before memory
            // allocation, the helpers or the identity queries can work.
            _camera = new Camera();
            // Convert.ToInt32 throws FormatException for a non-numeric id and turns a null string
            // into 0.
            _errorHandler.CheckStatus(_camera.Init, UseDeviceIdFlag | Convert.ToInt32(cameraId));

            // Frees any image buffers the SDK lists and allocates new ones.
            AllocateMemory();

            // The helpers receive the handle only at this point, which is why the UI wrapper
            // resolves them without initializing them.
            _i2CService.Initialize(_camera, _errorHandler);
            _gpioService.Initialize(_camera, _errorHandler);

            _persistentMemoryService.Initialize(Logger, _camera);

            // Composite identity: for example, vendor "V", model "M" and serial "123" give
            // "V-M-123". CameraHandleId keeps the raw number that was passed in.
            CameraId = $"{GetVendorName()}-{GetModelName()}-{GetSerialNumber()}";
            CameraHandleId = cameraId;

            // Set once the composite id is known, so the error handler only has it from here on;
            // status checks made earlier in this method run without it.
            _errorHandler.SetCameraId(CameraId);
            _persistentMemoryService.SetSerialNumber(GetSerialNumber());

            // These device events only write a log line; they change neither the streaming state
            // nor the handle.
            _camera.EventDeviceReconnect += OnEventDeviceReconnect;
            _camera.EventDeviceRemove += OnEventDeviceRemove;
            _camera.EventDeviceUnPlugged += OnEventDeviceUnplugged;
            _camera.EventDevicePluggedIn += OnEventDevicePluggedIn;
        }

        private void OnEventDeviceReconnect(object sender, EventArgs e)
        {
            ((LogNLogBase)Logger.Logger).Information("DEVICE RECONNECTED");
        }

        private void OnEventDeviceRemove(object sender, EventArgs e)
        {
            ((LogNLogBase)Logger.Logger).Information("DEVICE REMOVED");
        }

        private void OnEventDeviceUnplugged(object sender, EventArgs e)
        {
            ((LogNLogBase)Logger.Logger).Information("DEVICE UNPLUGGED");
        }

        private void OnEventDevicePluggedIn(object sender, EventArgs e)
        {
            ((LogNLogBase)Logger.Logger).Information("DEVICE PLUGGED IN");
        }

        /// <summary>
        /// Frees every buffer in the SDK's list, then allocates a new one. If GetList yields null,
        /// nothing is freed or allocated and the current buffers stay as they are.
        /// </summary>
        private void AllocateMemory()
        {
            _errorHandler.CheckStatus(_camera.Memory.GetList, out int[] memIds);
            if (memIds != null)
            {
                _errorHandler.CheckStatus(_camera.Memory.Free, memIds);
                _errorHandler.CheckStatus(_camera.Memory.Allocate);
            }
        }

        /// <inheritdoc/>
        public override double GetCurrentDeviceClockFrequency()
        {
            _errorHandler.CheckStatus(_camera.Timing.PixelClock.Get, out int pixelClock);
            // The SDK reports the pixel clock in MHz, and multiplying by one million gives Hz, so
            // 86 becomes 86,000,000. The product is computed in int before it widens to double.
            return pixelClock * 1000000;
        }

        /// <inheritdoc/>
        public override void SetResolution(int width, int height)
        {
            // Width and height are first set through the parameter service; their success results
            // are not used.
            SetParameterValue(GenICamParameterId.Width, width);
            SetParameterValue(GenICamParameterId.Height, height);


            // The current offsets are read back through GetParameter. Only Width and Height get
            // the size correction there, so these offsets are unscaled.
            var x = Convert.ToInt32(GetParameter(GenICamParameterId.OffsetX).GetSpecific<long>().Value);
            var y = Convert.ToInt32(GetParameter(GenICamParameterId.OffsetY).GetSpecific<long>().Value);

            // Applies the area with the new size at the existing offsets, which reallocates the
            // buffers on success. The bool result is not returned.
            SetAoi(x, y, width, height);
        }

        /// <inheritdoc/>
        public bool SetAoi(int x, int y, int w, int h)
        {
            // Buffers are reallocated only when the parameter service accepted the area. On false,
            // the old buffers and area remain.
            if (_parameterService.SetAOI(_camera, x, y, w, h))
            {
                AllocateMemory();
                return true;
            }

            return false;
        }

        /// <inheritdoc/>
        public override void SetFrameRate(int frameRate) => _errorHandler.CheckStatusAndReportSuccess<double>(_camera.Timing.Framerate.Set, frameRate);

        /// <inheritdoc/>
        public override void SetDeviceClockFrequency(int frequencyMhz)
        {
            // The SDK lists the discrete pixel clocks the camera supports, and the requested value
            // is snapped to one of them before it is set.
            _camera.Timing.PixelClock.GetList(out var pixelClocks);
            frequencyMhz = FindNearestNonLowerPixelClock(frequencyMhz, pixelClocks);

            _errorHandler.CheckStatus(_camera.Timing.PixelClock.Set, frequencyMhz);
        }
        /// <summary>
        /// Picks the smallest supported clock at or above the request, otherwise the largest one.
        /// With {5, 20, 43, 86}, a request of 30 gives 43, 86 gives 86 and 100 gives 86. An empty
        /// list makes Max throw InvalidOperationException.
        /// </summary>
        private int FindNearestNonLowerPixelClock(int desiredPixelClock, int[] possiblePixelClocks)
        {
            var supportPixelClocksNonLower = possiblePixelClocks.Where(pc => pc >= desiredPixelClock).ToArray();
            if(supportPixelClocksNonLower.Any())
            {
                return supportPixelClocksNonLower.Min();
            }

            return possiblePixelClocks.Max();
        }

        /// <inheritdoc/>
        public override IEnumerable<GenICamParameter> GetAllParameters() => _parameterService.GetAllParameters(_camera);

        /// <inheritdoc/>
        public override GenICamParameter GetParameter(GenICamParameterId parameterId)
        {
            var gentlCameraService = _parameterService.GetParameter(_camera, parameterId);

            if (parameterId == GenICamParameterId.Width || parameterId == GenICamParameterId.Height)
            {
                // Width and Height are multiplied by the bitmap size correction factor and
                // truncated to long. With a factor of 0.5, for example, 1001 becomes 500.
                gentlCameraService.GetSpecific<long>().Value = (long)(gentlCameraService.GetSpecific<long>().Value * GetSizeCorrectionFactorForBitmapScaling());
            }

            return gentlCameraService;
        }

        /// <inheritdoc/>
        public override bool SetParameterValue(GenICamParameterId parameterId, object value)
        {
            var success = _parameterService.SetParameterValue(_camera, parameterId, value);
            // A successful pixel clock change raises no parameter-change notification, and a
            // failed set never raises one.
            if (success && parameterId != GenICamParameterId.PixelClock)
            {
                OnParameterChange(parameterId, value);
            }
            return success;
        }

        /// <inheritdoc/>
        public override II2CProtocolService GetI2CService() => _i2CService;
        /// <inheritdoc/>
        public override IGpioHandler GetGpioHandler() => _gpioService;
        /// <inheritdoc/>
        public override bool HasLutSupport()
        {
            // Either a hardware or a software LUT counts as support.
            _camera.Lut.GetSupportedInfo(out LutSupportInfo info);
            return info.LutHardware || info.LutSoftware;
        }

        /// <inheritdoc/>
        public override void StartStreaming()
        {
            // A new stopwatch on each run, so the first frame's interval counts from the start of
            // capture.
            _frameRateTimer = new Stopwatch();
            _frameRateTimer.Restart();
            // Capture starts before the handler is attached, so frames delivered before the
            // subscription below are not handled.
            _errorHandler.CheckStatus(_camera.Acquisition.Capture);

            _camera.EventFrame += this.OnNewCameraFrame;

            // HasStreamedBefore stays true after streaming stops. The two running flags are
            // cleared again by StopStreaming or by the frame handler.
            IsCameraStreaming = true;
            IsCameraTaskRunning = true;
            HasStreamedBefore = true;
        }

        /// <summary>
        /// Frame handler of the capture: the newest image memory is copied into a bitmap that goes
        /// to the new-image subscribers, and the frame rate is measured. A frame that reaches the
        /// handler after StopStreaming has cleared the flag reports nothing.
        /// </summary>
        private void OnNewCameraFrame(object sender, EventArgs e)
        {
            // When the running flag is cleared, the handler detaches itself and completes the
            // stop: it sets the stopped event and resets the frame-rate data.
            if (!IsCameraTaskRunning)
            {
                _camera.EventFrame -= OnNewCameraFrame;
                IsCameraStreaming = false;
                StreamingStoppedEvent.Set();
                ResetFrameRateCalculation();
                return;
            }

            // Without subscribers the frame is neither copied nor timed, and the stopwatch keeps
            // running, so the next measured interval spans the skipped frames.
            if (!HasOnNewImageSubscribers())
            {
                return;
            }

            // Takes the newest buffer and locks it for the copy. If the lock fails, the frame is
            // dropped and not timed.
            _errorHandler.CheckStatus(_camera.Memory.GetLast, out int memoryId);
            if (_errorHandler.CheckStatus(_camera.Memory.Lock, memoryId) != Status.SUCCESS)
            {
                return;
            }

            try
            {
                if (_errorHandler.CheckStatus(_camera.Memory.ToBitmap, memoryId, out Bitmap bitmap) == Status.SUCCESS)
                {
                    // The bitmap is this frame's own copy, so the last subscriber may keep it.
                    ReportNewBitmap(bitmap, true);
                }
            }
            finally
            {
                // Unlocking in finally returns the buffer to the SDK even if the copy or a
                // subscriber throws.
                _errorHandler.CheckStatus(_camera.Memory.Unlock, memoryId);
            }

            // Passes the milliseconds since the previous handled frame, then restarts the timer
            // for the next one.
            UpdateActualFrameRate(_frameRateTimer.ElapsedMilliseconds);
            _frameRateTimer.Restart();
        }

        /// <inheritdoc/>
        protected override Task RunBeforeStreamingTask()
        {
            // Frames arrive through SDK events, so this hook and the two below do no work and
            // return completed tasks.
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        protected override Task RunAfterStreamingTask()
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        protected override Task RunEveryFrame()
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override void StopStreaming()
        {
            // Detaches the frame handler, stops capture and ends streaming here, since no frame
            // reaches the handler once capture has stopped.
            IsCameraTaskRunning = false;
            // The running flag is cleared before the detach and the stop, so a frame handled in
            // the meantime goes through the cleared-flag branch instead of being copied.
            _camera.EventFrame -= this.OnNewCameraFrame;
            // FORCE_VIDEO_STOP ends acquisition without waiting for a frame that is in progress.
            _errorHandler.CheckStatus(_camera.Acquisition.Stop, DeviceParameter.FORCE_VIDEO_STOP);
            IsCameraStreaming = false;
            StreamingStoppedEvent.Set();
            ResetFrameRateCalculation();
        }

        /// <inheritdoc/>
        public override void CloseCamera() => _errorHandler.CheckStatus(_camera.Exit);

        /// <inheritdoc/>
        public override bool HasSubSamplingSupport()
        {
            // Queried once per instance. Disable means no subsampling mode is supported, and any
            // other value counts as support.
            if (_hasSubSamplingSupport is null)
            {
                _errorHandler.CheckStatus(_camera.Size.Subsampling.GetSupported, out SubsamplingMode subsampling);
                _hasSubSamplingSupport = subsampling != SubsamplingMode.Disable;
            }

            return _hasSubSamplingSupport.Value;
        }

        /// <inheritdoc/>
        public override byte[] ReadDataFromPersistentMemory(FileSelection memoryFile)
        {
            // The base and extended files are read from offset 0 through the error handler. Any
            // other selection returns null without touching the device.
            switch (memoryFile)
            {
                case FileSelection.BaseFile:
                    _errorHandler.CheckStatus(ReadBasePersistentMemory, out byte[] data);
                    return data;
                case FileSelection.ExtendedFile:
                    _errorHandler.CheckStatus(ReadExtendedPersistentMemory, out byte[] extendedData);
                    return extendedData;
                default:
                    return null;
            }
        }

        /// <inheritdoc/>
        public override void WriteDataToPersistentMemory(FileSelection memoryFile, byte[] data)
        {
            // Any other selection is ignored without error.
            switch (memoryFile)
            { 
                case FileSelection.BaseFile:
                    // The lambdas adapt the SDK write calls to the error handler's single-argument
                    // form.
                    _errorHandler.CheckStatus(dataToWrite => _camera.PersistentMemory.Write(dataToWrite), data);
                    break;
                case FileSelection.ExtendedFile:
                    _errorHandler.CheckStatus(dataToWrite => _camera.PersistentMemory.Extended.Write(dataToWrite), data);
                    break;
            }
        }

        /// <inheritdoc/>
        public override double GetBandwidthUsageWhenStreaming()
        {
            // Returned as the SDK reports it, with no unit conversion.
            _errorHandler.CheckStatus(_camera.Information.GetAvgBandwidth, out double avgBandwidth);
            return avgBandwidth;
        }

        /// <inheritdoc/>
        public override Task LoadLutFileAsync(string filePath) => _lutService.LoadLutFileAsync(_camera, filePath);

        /// <inheritdoc/>
        public override string GetLutFilePath() => _lutService.GetLutFilePath();

        /// <inheritdoc/>
        public override bool IsLutFileLoaded() => _lutService.IsLutFileLoaded();

        /// <inheritdoc/>
        public override bool IsLoadingLutFile() => _lutService.IsLoadingLutFile();

        /// <inheritdoc/>
        public override bool IsLutEnabled() => _lutService.IsLutEnabled(_camera);
        /// <inheritdoc/>
        public override void EnableLut() => _lutService.EnableLut(_camera);
        /// <inheritdoc/>
        public override void DisableLut() => _lutService.DisableLut(_camera);

        /// <summary>
        /// This wrapper and the one below return a Status with out data so that
        /// ReadDataFromPersistentMemory can pass them to the error handler. Both read from offset
        /// 0.
        /// </summary>
        private Status ReadBasePersistentMemory(out byte[] data) => _camera.PersistentMemory.Read(out data, 0u);

        private Status ReadExtendedPersistentMemory(out byte[] data) => _camera.PersistentMemory.Extended.Read(out data, 0u);

        /// <summary>
        /// The uEye service has no software trigger: its parameters offer no trigger mode, so
        /// pictures always come from the stream.
        /// </summary>
        public override void ExecuteSoftwareTrigger() => throw new NotSupportedException();

        /// <inheritdoc cref="ExecuteSoftwareTrigger" />
        public override Bitmap ExecuteSoftwareTriggerPicture() => throw new NotSupportedException();
    }
}
