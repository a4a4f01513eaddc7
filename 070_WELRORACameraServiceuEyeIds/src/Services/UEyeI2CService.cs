/*
 * Wraps the camera's I2C read and write calls so each status goes through the error handler. It
 * also offers bool versions for II2CProtocolService; Initialize must run first.
 */
using uEye;
using uEye.Defines;
using WELRORA.NuGet.I2C;

namespace WELRORA.CameraService.uEyeIds.Services;

internal class UEyeI2CService : IUEyeI2CService, II2CProtocolService
{
    private IUEyeErrorHandlingService? _errorHandler;
    private Camera? _camera;

    public void Initialize(Camera camera, IUEyeErrorHandlingService errorHandler)
    {
        _camera = camera;
        _errorHandler = errorHandler;
    }

    public Status ReadData(int s32DeviceAddress, int s32RegisterAddress, out byte[] data)
    {
        // A fixed two-byte buffer is passed by ref, so at most two bytes come back per read.
        var byteArray = new byte[2];
        var result = _errorHandler!.CheckStatus(_camera!.I2C.Read, s32DeviceAddress, s32RegisterAddress, ref byteArray);
        // The buffer is returned even when the read failed, so callers must check the status
        // before using it.
        data = byteArray;
        return result;
    }

    public Status WriteData(int s32DeviceAddress, int s32RegisterAddress, byte[] data)
    {
        return _errorHandler!.CheckStatus(_camera!.I2C.Write, s32DeviceAddress, s32RegisterAddress, data);
    }

    public bool Read(int s32DeviceAddress, int s32RegisterAddress, out byte[] readData)
    {
        // Any status other than SUCCESS becomes false; the status itself has already been logged.
        return ReadData(s32DeviceAddress, s32RegisterAddress, out readData) == Status.SUCCESS;
    }

    public bool Write(int s32DeviceAddress, int s32RegisterAddress, byte[] data)
    {
        return WriteData(s32DeviceAddress, s32RegisterAddress, data) == Status.SUCCESS;
    }
}
