/*
 * Declares the internal contracts of the uEye camera service and its helpers. The camera service
 * takes the serializer, logger and every helper through its own Initialize. Most helpers also get
 * their collaborators through an Initialize method, and the parameter, LUT, I2C and GPIO services
 * all receive the error-handling service there, so their uEye calls can go through its CheckStatus
 * overloads. The I2C, GPIO and persistent-memory services are bound to one Camera at Initialize,
 * while the parameter and LUT services take the Camera on each call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using uEye;
using uEye.Defines;
using uEye.Defines.IO;
using WELRORA.CameraService.uEyeIds.Models;
using WELRORA.NuGet.CameraService.Common.Services;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.Gpio;
using WELRORA.NuGet.I2C;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.SerializationService.ServiceUI;

namespace WELRORA.CameraService.uEyeIds.Services
{
    internal interface IUEyeCameraService : ICameraService
    {
        /// <summary>
        /// Each helper argument is a separate service instance, and the camera service receives all
        /// of them in this one call.
        /// </summary>
        void Initialize(ISerializationServiceUi serializer, IMainLoggerInterceptor logger, IUEyeParameterService parameterService, IUEyeErrorHandlingService errorHandlingService, IUEyeLutService lutService, IUEyeI2CService i2CService, IUEyeGpioService gpioService, IUEyePersistentMemoryService persistentMemoryService);
        PersistentMemoryModel GetSettingsFromPersistentMemory();
        void SetSaturation(int uValue, int vValue);
        int GetSaturationU();
        int GetSaturationV();
        bool SetAoi(int x, int y, int w, int h);
    }

    /// <summary>
    /// Runs uEye calls, logs the ones that fail (and with ReportSuccess the ones that succeed) and
    /// returns their status. The delegates below fit the uEye calls with out and ref arguments.
    /// </summary>
    internal interface IUEyeErrorHandlingService
    {
        /// <summary>
        /// Func cannot express ref or out parameters, so these delegate types let CheckStatus wrap
        /// uEye calls whose arguments are ref or out; FuncWithRef3 passes its third argument by
        /// ref.
        /// </summary>
        delegate Status FuncWithRef3<T1, T2, T3>(T1 parameter1, T2 parameter2, ref T3 parameter3);
        delegate Status FuncOut1<T>(out T value);
        delegate Status FuncOut4<T1, T2, T3, T4>(out T1 value1, out T2 value2, out T3 value3, out T4 value4);
        delegate Status FuncOut6<T1, T2, T3, T4, T5, T6>(out T1 value1, out T2 value2, out T3 value3, out T4 value4, out T5 value5, out T6 value6);
        /// <summary>
        /// FuncIn1Out1 and FuncIn1Out3 take leading input arguments before their out arguments.
        /// </summary>
        delegate Status FuncIn1Out1<TParam, TOutVal>(TParam parameter, out TOutVal value);
        delegate Status FuncIn1Out3<T1, T2, T3, T4>(T1 parameter, out T2 value2, out T3 value3, out T4 value4);

        void Initialize(IMainLoggerInterceptor logger);
        void SetCameraId(string cameraId);
        Status CheckStatus(Func<Status> function);
        Status CheckStatus<T>(Func<T, Status> function, T parameter);
        Status CheckStatus<T1, T2>(Func<T1, T2, Status> function, T1 parameter1, T2 parameter2);
        Status CheckStatus<T1, T2, T3>(Func<T1, T2, T3, Status> function, T1 parameter1, T2 parameter2, T3 parameter3);
        Status CheckStatus<T1, T2, T3, T4>(Func<T1, T2, T3, T4, Status> function, T1 parameter1, T2 parameter2, T3 parameter3, T4 parameter4);
        /// <summary>
        /// The ref argument is passed on to the wrapped call, so any value that call writes comes
        /// back to the caller.
        /// </summary>
        Status CheckStatus<T1, T2, T3>(FuncWithRef3<T1, T2, T3> function, T1 parameter1, T2 parameter2, ref T3 parameter3);
        /// <summary>
        /// Out values come back from the wrapped call together with its Status.
        /// </summary>
        Status CheckStatus<T>(FuncOut1<T> function, out T functionParameter);
        Status CheckStatus<T1, T2, T3, T4>(FuncOut4<T1, T2, T3, T4> function, out T1 outVal1, out T2 outVal2, out T3 outVal3, out T4 outVal4);
        Status CheckStatus<T1, T2, T3, T4, T5, T6>(FuncOut6<T1, T2, T3, T4, T5, T6> function, out T1 outVal1, out T2 outVal2, out T3 outVal3, out T4 outVal4, out T5 outVar5, out T6 outVar6);
        Status CheckStatus<TParam, TOutVal>(FuncIn1Out1<TParam, TOutVal> function, TParam parameter, out TOutVal functionParameter);
        Status CheckStatus<T1, T2, T3, T4>(FuncIn1Out3<T1, T2, T3, T4> function, T1 parameter1, out T2 parameter2, out T3 parameter3, out T4 parameter4);
        /// <summary>
        /// A success-reporting variant exists only for the one-argument and four-argument forms.
        /// </summary>
        Status CheckStatusAndReportSuccess<T>(Func<T, Status> function, T parameter);
        Status CheckStatusAndReportSuccess<T1, T2, T3, T4>(Func<T1, T2, T3, T4, Status> function, T1 parameter1, T2 parameter2, T3 parameter3, T4 parameter4);
    }

    internal interface IUEyeParameterService
    {
        void Initialize(IUEyeErrorHandlingService errorHandlingService, IMainLoggerInterceptor logger);
        /// <summary>
        /// The camera is passed on every call, so one parameter service can serve any camera.
        /// </summary>
        IEnumerable<GenICamParameter> GetAllParameters(Camera camera);
        GenICamParameter GetParameter(Camera camera, GenICamParameterId parameterId);
        bool SetParameterValue(Camera camera, GenICamParameterId parameterId, object value);
        bool SetAOI(Camera camera, int x, int y, int w, int h);
    }

    internal interface IUEyeLutService
    {
        void Initialize(IUEyeErrorHandlingService errorHandler);
        /// <summary>
        /// IsLoadingLutFile reports whether this asynchronous load is still running.
        /// </summary>
        Task LoadLutFileAsync(Camera camera, string filePath);
        string GetLutFilePath();
        bool IsLutFileLoaded();
        bool IsLoadingLutFile();
        bool IsLutEnabled(Camera camera);
        void EnableLut(Camera camera);
        void DisableLut(Camera camera);
    }

    internal interface IUEyeI2CService : II2CProtocolService
    {
        /// <summary>
        /// The camera given here is the device that later ReadData and WriteData calls act on.
        /// </summary>
        void Initialize(Camera camera, IUEyeErrorHandlingService errorHandler);
        /// <summary>
        /// The read bytes come back through data, and the uEye Status is returned.
        /// </summary>
        Status ReadData(int s32DeviceAddress, int s32RegisterAddress, out byte[] data);
        Status WriteData(int s32DeviceAddress, int s32RegisterAddress, byte[] data);
    }

    internal interface IUEyeGpioService : IGpioHandler
    {
        void Initialize(Camera camera, IUEyeErrorHandlingService errorHandler);
        /// <summary>
        /// Outputs are set and read per GPIO on the camera bound at Initialize.
        /// </summary>
        void SetOutput(GPIO gpio, State state);
        State GetOutput(GPIO gpio);
    }

    internal interface IUEyePersistentMemoryService
    {
        void Initialize(IMainLoggerInterceptor logger, Camera camera);
        /// <summary>
        /// The serial number is used only to name the camera in the log message written when no
        /// settings are found.
        /// </summary>
        void SetSerialNumber(string serialNumber);
        /// <summary>
        /// Returns null when the read fails or the memory is empty; otherwise it returns the
        /// deserialized Json up to the first zero byte.
        /// </summary>
        PersistentMemoryModel GetSettingsFromPersistentMemory();
    }
}
