/*
 * Declares the IDS peak camera service and the four helpers it receives in Initialize, each
 * registered as a single instance by the peak container. The parameter, GPIO and I2C helpers work
 * on a peak.core NodeMap, and the GPIO and I2C helpers also implement the shared IGpioHandler and
 * II2CProtocolService contracts. The LUT helper loads a colour look-up table file through a
 * serializer and corrects RGB bytes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using peak.core;
using WELRORA.NuGet.CameraService.Common.Services;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.Gpio;
using WELRORA.NuGet.I2C;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.SerializationService.ServiceUI;

namespace WELRORA.CameraService.GenICam.Peak.Services
{
    internal interface IGenICamPeakCameraService : ICameraService
    {
        void Initialize(ISerializationServiceUi serializer, IMainLoggerInterceptor logger, IGenICamPeakParameterService parameterService, IGenICamPeakGpioService gpioService, IGenICamPeakI2CService i2CService, IGenICamPeakLutService lutService);
    }

    internal interface IGenICamPeakParameterService
    {
        void Initialize(IMainLoggerInterceptor logger);
        void SetCameraId(string cameraId);
        void SkipSetFileOperationSelector(bool skip);
        /// <summary>
        /// The NodeMap to read is passed with each call.
        /// </summary>
        IEnumerable<GenICamParameter> GetAllParameters(NodeMap genICamNodeMap);
        GenICamParameter GetParameter(NodeMap genICamNodeMap, string name);
        bool SetParameterValue(NodeMap genICamNodeMap, GenICamParameterId parameterId, object value);
    }

    internal interface IGenICamPeakGpioService : IGpioHandler
    {
        void Initialize(NodeMap genICamNodeMap);
    }

    internal interface IGenICamPeakI2CService : II2CProtocolService
    {
        void Initialize(NodeMap genICamNodeMap, IMainLoggerInterceptor logger);
        void SetCameraId(string cameraId);
    }

    internal interface IGenICamPeakLutService
    {
        void Initialize(ISerializationServiceUi xmlSerializer);
        Task LoadLutFileAsync(string filePath);
        string GetLutFilePath();
        bool IsLutFileLoaded();
        bool IsLutEnabled();
        void EnableLut();
        void DisableLut();
        bool IsLoadingLutFile();
        /// <summary>
        /// Corrects one pixel's red, green and blue bytes and returns the results through out
        /// parameters.
        /// </summary>
        void CorrectColor(byte r, byte g, byte b, out byte rCorrected, out byte gCorrected, out byte bCorrected);
    }
}
