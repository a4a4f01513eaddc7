/*
 * Reads and writes I2C registers on devices behind the camera by setting its I2C nodes for device
 * address, register address and direction, then executing the transfer. Register data passes
 * through one 64-bit integer node, so reads always return 8 bytes and writes are padded to 8
 * bytes. Initialize must supply the node map and logger before any transfer; SetCameraId only tags
 * log messages. Failures are logged and reported as false instead of thrown.
 */
using peak.core.nodes;
using peak.core;
using System.Linq;
using System;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.I2C;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.CameraService.GenICam.Peak.Services
{
    internal class GenICamPeakI2CService : IGenICamPeakI2CService
    {
        NodeMap _genICamNodeMap;
        IMainLoggerInterceptor _logger;
        string _cameraId;

        public void Initialize(NodeMap genICamNodeMap, IMainLoggerInterceptor logger)
        {
            _genICamNodeMap = genICamNodeMap;
            _logger = logger;
        }

        public void SetCameraId(string cameraId)
        {
            _cameraId = cameraId;
        }

        public bool Read(int s32DeviceAddress, int s32RegisterAddress, out byte[] readData)
        {
            try
            {
                _genICamNodeMap.FindNode<IntegerNode>(GenICamParameterId.I2CIIC_DeviceAddress.ToString()).SetValue(s32DeviceAddress);
                _genICamNodeMap.FindNode<IntegerNode>(GenICamParameterId.I2CIIC_RegisterAddress.ToString()).SetValue(s32RegisterAddress);
                _genICamNodeMap.FindNode<EnumerationNode>(GenICamParameterId.I2CIIC_RW.ToString()).SetCurrentEntry("Read");
                _genICamNodeMap.FindNode<CommandNode>(GenICamParameterId.I2CIIC_Execute.ToString()).Execute();

                long value = _genICamNodeMap.FindNode<IntegerNode>(GenICamParameterId.I2CIIC_RegisterData.ToString()).Value();
                // BitConverter uses the machine's byte order, so on a little-endian system the
                // lowest byte of the value comes first in the 8-byte array.
                readData = BitConverter.GetBytes(value);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Logger.Error($"{_cameraId} I2C read failed (Device address = {s32DeviceAddress}, Register address = {s32RegisterAddress}): {ex.Message}");
                // On failure the output array is null and the error carries the camera id and both
                // addresses.
                readData = null;
                return false;
            }
        }

        public bool Write(int s32DeviceAddress, int s32RegisterAddress, byte[] data)
        {
            try
            {
                _genICamNodeMap.FindNode<IntegerNode>(GenICamParameterId.I2CIIC_DeviceAddress.ToString()).SetValue(s32DeviceAddress);
                _genICamNodeMap.FindNode<IntegerNode>(GenICamParameterId.I2CIIC_RegisterAddress.ToString()).SetValue(s32RegisterAddress);
                _genICamNodeMap.FindNode<EnumerationNode>(GenICamParameterId.I2CIIC_RW.ToString()).SetCurrentEntry("Write");
                // 8 byte are required, so fill remaining bytes with 0s
                var dataList = data.ToList();
                // For example {0x12, 0x34} becomes 12 34 00 00 00 00 00 00, which on a
                // little-endian system is the value 0x3412; only the first 8 bytes are used when
                // more are given.
                while (dataList.Count < 8)
                {
                    dataList.Add(0);
                }
                long value = BitConverter.ToInt64(dataList.ToArray(), 0);

                _genICamNodeMap.FindNode<IntegerNode>(GenICamParameterId.I2CIIC_RegisterData.ToString()).SetValue(value);
                _genICamNodeMap.FindNode<CommandNode>(GenICamParameterId.I2CIIC_Execute.ToString()).Execute();

                return true;
            }
            catch (Exception ex)
            {
                _logger.Logger.Error($"{_cameraId} I2C write failed (Device address = {s32DeviceAddress}, Register address = {s32RegisterAddress}): {ex.Message}");
                return false;
            }
        }
    }
}
