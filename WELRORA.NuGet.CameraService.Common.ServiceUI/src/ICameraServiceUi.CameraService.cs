/*
 * Declares the camera-service half of ICameraServiceUi. Initialize comes first; after it, callers
 * subscribe to mode, frame rate, image format, parameter, pixel clock and push events through
 * paired Add and Remove methods. Camera modes are requested per requester object with
 * PushCameraModeAsync and released with PopCameraModeAsync, and GetActiveCameraModeRequests lists
 * what is pending. The remaining members read and set image format, field of view, frame rate,
 * gain and GenICam parameters, and handle settings and LUT files, GPIO and I2C access and picture
 * capture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.Gpio;
using WELRORA.NuGet.I2C;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.NuGet.CameraService.Common.ServiceUI
{
    /// <summary>
    /// The members every camera service facade forwards to its camera service: set-up, camera
    /// modes, image formats, parameters, settings files, LUT, GPIO/I2C and pictures.
    /// </summary>
    public partial interface ICameraServiceUi
    {
        /// <summary>
        /// Builds the facade's camera service; it must run before any other member.
        /// </summary>
        void Initialize(IMainLoggerInterceptor logger);

        /// <summary>
        /// Each Add has a matching Remove that takes the same delegate type, so keep the delegate
        /// given to Add and pass that same one to Remove.
        /// </summary>
        void AddOnModeChangeHandler(Action<CameraMode> onCameraModeChange);
        void RemoveOnModeChangeHandler(Action<CameraMode> onCameraModeChange);
        void AddOnFrameRateUpdatedHandler(Action<double> onFrameRateUpdate);
        void RemoveOnFrameRateUpdatedHandler(Action<double> onFrameRateUpdate);
        void AddOnImageFormatUpdatedHandler(Action<ImageFormatType> onImageFormatUpdate);
        void RemoveOnImageFormatUpdatedHandler(Action<ImageFormatType> onImageFormatUpdate);
        void AddOnParameterChangeHandler(Action<GenICamParameterId, object> onParameterChange);
        void RemoveOnParameterChangeHandler(Action<GenICamParameterId, object> onParameterChange);
        void AddOnPixelClockChangeHandler(EventHandler onPixelClockChange);
        void RemoveOnPixelClockChangeHandler(EventHandler onPixelClockChange);
        /// <summary>
        /// Handlers get a PushCameraModeEventArgs holding the requester object, the mode and the
        /// format of the push.
        /// </summary>
        void AddOnPushCameraModeRequestedHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeRequested);
        void RemoveOnPushCameraModeRequestedHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeRequested);
        void AddOnPushCameraModeDoneHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeDone);
        void RemoveOnPushCameraModeDoneHandler(EventHandler<PushCameraModeEventArgs> onPushCameraModeDone);
        int GetNumberOfNewImageSubscribers();

        Task WaitForCameraStreamingStopped();
        Task WaitForCameraStreamingStarted();

        /// <summary>
        /// The last pushed request decides the mode; the same requester pops it again.
        /// </summary>
        Task PushCameraModeAsync(object requester, CameraMode mode, ImageFormatType imageFormat);
        Task PopCameraModeAsync(object requester);
        Task OverruleCurrentImageFormatAsync(ImageFormatType imageFormat);
        /// <summary>
        /// Each entry names its requester by hash code and name, as CameraModeRequest stores them,
        /// not by the object that was passed to PushCameraModeAsync.
        /// </summary>
        List<CameraModeRequest> GetActiveCameraModeRequests();
        Task ClearAllCameraModeRequestsAsync();
        /// <summary>
        /// LiveImage, LiveOverlay and ContinuousAcquisition share Streaming's value, Focus shares
        /// AutoFocusing's and SingleTrigger shares TakingPicture's, so a returned mode compares
        /// equal to each of its aliases.
        /// </summary>
        CameraMode GetCurrentCameraMode();

        ImageFormatType GetImageFormat();
        ImageFormatType GetDefaultImageFormat();
        void SetDefaultImageFormat(ImageFormatType imageFormat);
        void RememberImageFormat(ImageFormatType imageFormat);
        ImageFormatType RecallImageFormat();
        /// <summary>
        /// ImageFormatHelper.ImageFormatSettingsMap has this type and no Default key. In it,
        /// HalfResolutionSubSampling2 has resolution factor 0.5 and subsampling 2, so it covers 0.5
        /// × 2 = 1.0 of the sensor's span, while HalfResolutionAOI covers 0.5.
        /// </summary>
        Dictionary<ImageFormatType, ImageFormatSettings> GetImageFormatSettings();

        void GetCurrentPixelSizes(out double pixelWidth, out double pixelHeight);
        double GetCurrentFieldOfViewWidth();
        double GetCurrentFieldOfViewHeight();
        void SetMaxFieldOfViewWidth(double fieldOfViewWidth);
        void SetMaxFieldOfViewHeight(double fieldOfViewHeight);
        void SetFixedFieldOfView(bool hasFixedFieldOfView);

        double GetDefaultFrameRate();
        void SetDefaultFrameRate(double frameRate);
        bool HasStreamedLongEnoughForFrameRateCalculation();
        double GetGain(GainType gainType);
        double GetCurrentDeviceClockFrequency();
        void SetResolution(int width, int height);
        /// <summary>
        /// Takes an int, unlike the double that GetDefaultFrameRate and SetDefaultFrameRate use.
        /// </summary>
        void SetFrameRate(int frameRate);
        void SetDeviceClockFrequency(int frequencyMhz);
        double GetSizeCorrectionFactorForBitmapScaling();
        Dictionary<string, string> GetCameraMetaData(Bitmap bitmap);

        void SaveSettings(string filePath);
        Task LoadSettingsAsync(string filePath);

        IEnumerable<GenICamParameter> GetAllParameters();
        GenICamParameter GetParameter(GenICamParameterId parameterId);
        /// <summary>
        /// Use the out value only when the call returns true.
        /// </summary>
        bool GetParameterValue<T>(GenICamParameterId parameterId, out T value);
        /// <summary>
        /// The value is typed object, so a mismatch with the parameter's type is not caught at
        /// compile time.
        /// </summary>
        bool SetParameterValue(GenICamParameterId parameterId, object value);

        II2CProtocolService GetI2CService();
        IGpioHandler GetGpioHandler();

        bool HasLutSupport();
        Task LoadLutFileAsync(string filePath);
        string GetLutFilePath();
        bool IsLutFileLoaded();
        bool IsLoadingLutFile();
        bool IsLutEnabled();
        void EnableLut();
        void DisableLut();

        /// <summary>
        /// In ImageFormatHelper the subsampled formats use factor 2 or 4, and the AOI and
        /// full-resolution formats use 1.
        /// </summary>
        bool HasSubSamplingSupport();
        Task<Bitmap> TakePictureAsync();
        void ExecuteSoftwareTrigger();
        Bitmap ExecuteSoftwareTriggerPicture();
        byte[] ReadDataFromPersistentMemory(FileSelection memoryFile);
        void WriteDataToPersistentMemory(FileSelection memoryFile, byte[] data);
        double GetBandwidthUsageWhenStreaming();

        void UseParallelPixelCopying(bool useParallelPixelCopying);
        bool IsUsingParallelPixelCopying();
    }
}
