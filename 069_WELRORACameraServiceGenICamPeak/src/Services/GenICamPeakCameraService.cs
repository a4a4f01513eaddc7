/*
 * Drives a GenICam camera through the peak library: it opens a device by its key, streams frames
 * into colour-corrected bitmaps, and reads and writes camera parameters, persistent files, GPIO
 * lines and I2C registers. OpenCamera must run first, because every later call reads the device
 * node map and data stream it stores. Streaming follows the base class hooks:
 * RunBeforeStreamingTask resets the buffers, prepares the converter and starts acquisition,
 * RunEveryFrame turns each finished buffer into a bitmap, and RunAfterStreamingTask stops the
 * device again. The parameter, GPIO, I2C and LUT services receive the same node map or camera id,
 * so they all act on the one opened device.
 */
using peak;
using peak.core;
using peak.core.nodes;
using peak.ipl;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading.Tasks;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.Services;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.Gpio;
using WELRORA.NuGet.I2C;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.SerializationService.ServiceUI;

namespace WELRORA.CameraService.GenICam.Peak.Services
{
    internal class GenICamPeakCameraService : CameraServiceBase, IGenICamPeakCameraService
    {
        private Device _camera;
        private DeviceManager _deviceManager;
        private DataStream _dataStream;
        private NodeMap _genICamNodeMap;
        /// <summary>
        /// BGRa8 stores bytes as B, G, R, A, which is the in-memory order of Format32bppArgb, so
        /// converted image data can back a Bitmap directly.
        /// </summary>
        private readonly peak.ipl.PixelFormat targetPixelFormat = new peak.ipl.PixelFormat(PixelFormatName.BGRa8);
        private IGenICamPeakParameterService _parameterHandler;
        private IGenICamPeakGpioService _gpioService;
        private IGenICamPeakI2CService _i2CService;
        private IGenICamPeakLutService _lutService;
        private peak.ipl.ImageConverter _imageConverter;
        /// <summary>
        /// Null until HasSubSamplingSupport first runs; after that it holds the cached answer for
        /// the opened camera.
        /// </summary>
        private bool? _hasSubSamplingSupport;

        #region Interface Implementation
        /// <summary>
        /// Only stores the helper services and takes the shared device manager; no device is
        /// touched until OpenCamera.
        /// </summary>
        public void Initialize(ISerializationServiceUi serializer, IMainLoggerInterceptor logger, IGenICamPeakParameterService parameterService, IGenICamPeakGpioService gpioService, IGenICamPeakI2CService i2CService, IGenICamPeakLutService lutService)
        {
            base.Initialize(serializer, logger);
            _parameterHandler = parameterService;
            _gpioService = gpioService;
            _i2CService = i2CService;
            _lutService = lutService;
            _deviceManager = DeviceManager.Instance();
        }

        public override void OpenCamera(string cameraHandleId)
        {

            CameraHandleId = cameraHandleId;
            // A camera matches when its descriptor key equals the handle id; with no match nothing
            // below runs and the device fields keep their earlier values.
            var camera = _deviceManager.Devices().Where(d => d.Key().Equals(cameraHandleId));
            var defaultGenICamDeviceDescriptors = camera as DeviceDescriptor[] ?? camera.ToArray();
            if (defaultGenICamDeviceDescriptors.Length != 0)
            {
                var defaultGenICamDeviceDescriptor = defaultGenICamDeviceDescriptors.First();

                _camera = defaultGenICamDeviceDescriptor.OpenDevice(DeviceAccessType.Control);
                if (_camera == null)
                    return;

                if (_camera.DataStreams().IsEmpty)
                    return;

                // Only the first data stream and the first remote node map are used; all later
                // parameter, file, GPIO and I2C access goes through this node map.
                _dataStream = _camera.DataStreams().First().OpenDataStream();
                _genICamNodeMap = _camera.RemoteDevice().NodeMaps().First();

                // Reconnect is a setting of the transport system above the device, so it is read
                // from the parent system's node map rather than the camera's.
                EnableReconnect(_camera.ParentInterface().ParentSystem().NodeMaps().First());

                GetParameterValue(GenICamParameterId.DeviceVendorName, out string deviceVendorName);
                GetParameterValue(GenICamParameterId.DevicePartNumber, out string deviceModelName);
                // The id is the vendor and part number joined by a dash, for example "VendorA" and
                // "X100" give "VendorA-X100"; it is also used to tag I2C log messages.
                CameraId = deviceVendorName + "-" + deviceModelName;

                _gpioService.Initialize(_genICamNodeMap);
                _i2CService.Initialize(_genICamNodeMap, Logger);
                _parameterHandler.SetCameraId(CameraId);
                _i2CService.SetCameraId(CameraId);
                // Runs last, after the helper services have the node map, so the Default user set
                // puts the camera into a known state before any other setting is applied.
                TryLoadDefaultUserSet();
            }
        }
        private void TryLoadDefaultUserSet()
        {
            try
            {
                // Select the Default set, start the load, then block until the camera reports the
                // command done; any error from these steps is swallowed.
                _genICamNodeMap.FindNode<EnumerationNode>(GenICamParameterId.UserSetSelector.ToString()).SetCurrentEntry("Default");
                _genICamNodeMap.FindNode<CommandNode>(GenICamParameterId.UserSetLoad.ToString()).Execute();
                _genICamNodeMap.FindNode<CommandNode>(GenICamParameterId.UserSetLoad.ToString()).WaitUntilDone();
            }
            catch
            {
                // Some cameras don't support load Default user set
            }
        }

        public override async Task LoadSettingsAsync(string filePath)
        {
            // File-operation selector writes are skipped only while the base class applies the
            // settings file, and turned back on once it has finished.
            _parameterHandler.SkipSetFileOperationSelector(true);
            await base.LoadSettingsAsync(filePath);
            _parameterHandler.SkipSetFileOperationSelector(false);
        }

        private void StopAcquisitionAndRevokeBuffers()
        {
            // The device is told to stop sending first, then the host stream is stopped, then
            // queued and announced buffers are dropped.
            _genICamNodeMap.FindNode<CommandNode>(GenICamParameterId.AcquisitionStop.ToString()).Execute();
            _genICamNodeMap.FindNode<CommandNode>(GenICamParameterId.AcquisitionStop.ToString()).WaitUntilDone();

            // Stop data acquisition
            if (_dataStream.IsGrabbing())
            {
                // Stopping is only asked for while the stream is grabbing, so calling this before
                // any acquisition has started is allowed.
                _dataStream.StopAcquisition(AcquisitionStopMode.Default);
            }

            // Flush buffers and revoke them.
            _dataStream.Flush(DataStreamFlushMode.DiscardAll);
            // Revoking every announced buffer also clears buffers left over from an earlier
            // streaming run before new ones are allocated.
            foreach (var buffer in _dataStream.AnnouncedBuffers())
            {
                _dataStream.RevokeBuffer(buffer);
            }
        }

        /// <summary>
        /// Each buffer gets the current PayloadSize, so it must run after any change of image size
        /// or pixel format; only the stream's minimum count of buffers is allocated.
        /// </summary>
        private void AllocateAndAnnounceBuffers()
        {
            // Prepare buffers
            uint payloadSize = Convert.ToUInt32(_genICamNodeMap.FindNode<IntegerNode>(GenICamParameterId.PayloadSize.ToString()).Value());
            var requiredMinimumNumberOfBuffers = _dataStream.NumBuffersAnnouncedMinRequired();

            for (var count = 0; count < requiredMinimumNumberOfBuffers; count++)
            {
                var buffer = _dataStream.AllocAndAnnounceBuffer(payloadSize); // buffer announce
                // A buffer must be queued before the stream can fill it.
                _dataStream.QueueBuffer(buffer); // buffer queue
            }
        }

        /// <summary>
        /// The value arrives in MHz; for example 50 becomes 50,000,000 Hz and is then clamped
        /// between the node's minimum and maximum before being written.
        /// </summary>
        public override void SetDeviceClockFrequency(int frequencyMhz)
        {
            // Convert frequency to Herz and limit it to supported range
            var genicamFreequency = _genICamNodeMap.FindNode<FloatNode>(GenICamParameterId.DeviceClockFrequency.ToString());
            double value = Math.Max(frequencyMhz * 1000000, genicamFreequency.Minimum());
            value = Math.Min(value, genicamFreequency.Maximum());

            SetParameterValue(GenICamParameterId.DeviceClockFrequency, value);
        }

        public override IEnumerable<GenICamParameter> GetAllParameters()
        {
            var parameters = new List<GenICamParameter>();

            // Every node in the map is offered to the parameter handler, and only nodes it turns
            // into a parameter (non-null) are returned.
            foreach (var nodeObj in _genICamNodeMap.Nodes())
            {
                var currentParameter = _parameterHandler.GetParameter(_genICamNodeMap, nodeObj.Name());
                if (currentParameter != null)
                {
                    parameters.Add(currentParameter);
                }
            }

            return parameters;
        }

        public override GenICamParameter GetParameter(GenICamParameterId parameterId)
        {
            GenICamParameter parameter = _parameterHandler.GetParameter(_genICamNodeMap, parameterId.ToString());

            // Sensor width and height are multiplied by the bitmap scaling factor, so callers see
            // the size of the bitmaps the service delivers rather than the raw sensor value.
            if (parameterId == GenICamParameterId.SensorWidth || parameterId == GenICamParameterId.SensorHeight)
            {
                parameter.GetSpecific<long>().Value = (long)(parameter.GetSpecific<long>().Value * GetSizeCorrectionFactorForBitmapScaling());
            }

            return parameter;
        }

        public override bool SetParameterValue(GenICamParameterId parameterId, object value)
        {
            bool returnValue = _parameterHandler.SetParameterValue(_genICamNodeMap, parameterId, value);
            // Listeners hear of a change only when the write succeeded, and never for Height.
            if (returnValue && parameterId != GenICamParameterId.Height)
            {
                OnParameterChange(parameterId, value);
            }

            return returnValue;
        }

        private void StopCamera()
        {
            StopAcquisitionAndRevokeBuffers();
            // Turning the frame rate setting off here mirrors RunBeforeStreamingTask, which turns
            // it on before acquisition starts.
            _genICamNodeMap.FindNode<IntegerNode>(GenICamParameterId.AcquisitionFrameRateEnable.ToString()).SetValue(0);
        }
        #endregion

        #region Private Methods

        #region Camera Operations
        /// <summary>
        /// The order matters: buffers are reset while the device is stopped, the converter is set
        /// up for the current format and sensor size, and only then are the host stream and the
        /// device started.
        /// </summary>
        protected override Task RunBeforeStreamingTask()
        {
            StopAcquisitionAndRevokeBuffers();
            AllocateAndAnnounceBuffers();

            _genICamNodeMap.FindNode<IntegerNode>(GenICamParameterId.AcquisitionFrameRateEnable.ToString()).SetValue(1);

            // Init converter and alloc necessary internal memory.
            // The conversion format must only be updated when the source image changes and not in every iteration.
            var sourcePixelFormat = (PixelFormatName)_genICamNodeMap.FindNode<EnumerationNode>(GenICamParameterId.PixelFormat.ToString()).CurrentEntry().Value();
            var imageWidth = _genICamNodeMap.FindNode<IntegerNode>(GenICamParameterId.SensorWidth.ToString()).Value();
            var imageHeight = _genICamNodeMap.FindNode<IntegerNode>(GenICamParameterId.SensorHeight.ToString()).Value();
            _imageConverter = new peak.ipl.ImageConverter();
            _imageConverter.PreAllocateConversion(
                (peak.ipl.PixelFormat)sourcePixelFormat,
                targetPixelFormat,
                (uint)imageWidth,
                (uint)imageHeight);

            // Signal to start stream
            _dataStream.StartAcquisition(AcquisitionStartMode.Default, ulong.MaxValue);
            // ulong.MaxValue as the image count means the stream does not end after a fixed number
            // of frames; acquisition runs until it is stopped.
            _genICamNodeMap.FindNode<CommandNode>(GenICamParameterId.AcquisitionStart.ToString()).Execute();
            _genICamNodeMap.FindNode<CommandNode>(GenICamParameterId.AcquisitionStart.ToString()).WaitUntilDone();

            return Task.CompletedTask;
        }

        protected override Task RunAfterStreamingTask()
        {
            // The converter is created again at each streaming start, so disposing it here keeps
            // one live converter per run.
            StopCamera();
            _imageConverter.Dispose();
            return Task.CompletedTask;
        }

        protected override Task RunEveryFrame()
        {
            // Get buffer from device's DataStream. Wait 1000 ms.
            var buffer = _dataStream.WaitForFinishedBuffer(1000);
            var image = ids_peak_ipl_extension.BufferToImage(buffer);

            // Convert image.
            try
            {
                // If conversion fails, the warning is logged and the frame is skipped.
                image = _imageConverter.Convert(image, targetPixelFormat);
            }
            catch (Exception ex)
            {
                // On a failed conversion the frame is dropped but its buffer is still queued
                // again, so the stream keeps its full set of buffers.
                Logger.Logger.Warning(ex.Message);
                image.Dispose();
                _dataStream.QueueBuffer(buffer);
                return Task.CompletedTask;
            }

            // Queue buffer so that it can be used again
            _dataStream.QueueBuffer(buffer);

            // Create Bitmap
            var imageWidth = Convert.ToInt32(image.Width());
            var imageHeight = Convert.ToInt32(image.Height());
            // The value passed as stride to Bitmap is the storage size of one full row; for
            // example 1920 BGRa8 pixels give 7680 bytes.
            var bytesPerPixel = Convert.ToInt32(image.PixelFormat().CalculateStorageSizeOfPixels(image.Width()));

            // This bitmap only wraps the converted image's data, so the corrected copy is made
            // before the image and this wrapper are disposed.
            var originalBitmap = new Bitmap(imageWidth, imageHeight, bytesPerPixel, System.Drawing.Imaging.PixelFormat.Format32bppArgb, image.Data());
            var colorCorrectedBitmap = CreateColorCorrectedCopy(originalBitmap);

            // When nobody receives the colour-corrected bitmap, it is disposed here.
            if (IsCameraTaskRunning && HasOnNewImageSubscribers())
            {
                // The corrected bitmap is handed on here instead of being disposed.
                ReportNewBitmap(colorCorrectedBitmap, true);
            }
            else
            {
                colorCorrectedBitmap.Dispose();
            }

            image.Dispose();
            originalBitmap.Dispose();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds a new 32-bit bitmap of the same size, either passing each pixel through the LUT
        /// or copying it unchanged, and returns it with both bitmaps unlocked.
        /// </summary>
        private unsafe Bitmap CreateColorCorrectedCopy(Bitmap bmp)
        {
            Bitmap result = new Bitmap(bmp.Width, bmp.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            BitmapData bitmapData = bmp.LockBits(
                new Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            BitmapData resultData = result.LockBits(
                new Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.WriteOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            try
            {
                byte* pointerFirstPixel = (byte*)bitmapData.Scan0.ToPointer();
                byte* pointerFirstPixelResult = (byte*)resultData.Scan0.ToPointer();

                var height = bitmapData.Height;
                // Each pixel is 4 bytes, so a row of 1920 pixels spans 7680 bytes; rows are
                // reached through Stride because a row in memory can be longer than its pixels.
                var widthInBytes = bitmapData.Width * 4;

                if (IsLutEnabled())
                {
                    // Rows are processed in parallel; each iteration writes only its own output
                    // row, so the rows do not overlap.
                    Parallel.For(0, height, (int y) =>
                    {
                        byte* rowB = pointerFirstPixel + (y * bitmapData.Stride);
                        byte* rowR = pointerFirstPixelResult + (y * resultData.Stride);

                        for (int i = 0; i < widthInBytes; i += 4)
                        {
                            // Memory order is B, G, R, A, so bytes 2, 1 and 0 are passed as red,
                            // green and blue, and the corrected values are written back in the
                            // same order while alpha is copied.
                            _lutService.CorrectColor(rowB[i + 2], rowB[i + 1], rowB[i], out var r, out var g, out var b);
                            rowR[i] = b;     // B
                            rowR[i + 1] = g; // G
                            rowR[i + 2] = r; // R
                            rowR[i + 3] = rowB[i + 3]; // Alpha
                        }
                    });
                }
                else
                {
                    Parallel.For(0, height, (int y) =>
                    {
                        byte* rowB = pointerFirstPixel + (y * bitmapData.Stride);
                        byte* rowR = pointerFirstPixelResult + (y * resultData.Stride);

                        for (int i = 0; i < widthInBytes; i += 4)
                        {
                            rowR[i] = rowB[i];
                            rowR[i + 1] = rowB[i + 1];
                            rowR[i + 2] = rowB[i + 2];
                            rowR[i + 3] = rowB[i + 3];
                        }
                    });
                }
            }
            finally
            {
                // Unlocking in finally releases both bitmaps even if a row throws during
                // processing.
                bmp.UnlockBits(bitmapData);
                result.UnlockBits(resultData);
            }

            return result;
        }

        public override void CloseCamera()
        {
            // Acquisition is stopped and buffers revoked before the stream and device are
            // released.
            StopCamera();
            _dataStream.Dispose();
            _camera.Dispose();
        }

        public override bool HasSubSamplingSupport()
        {
            // The answer is worked out on the first call only: support means a SensorTaps
            // parameter exists and lists at least one value.
            if (_hasSubSamplingSupport == null)
            {
                var subSamplingParameter = GetParameter(GenICamParameterId.SensorTaps);
                _hasSubSamplingSupport = subSamplingParameter != null && subSamplingParameter.GetSpecific<string>().Values.Any();
            }

            return _hasSubSamplingSupport.Value;
        }

        #endregion

        #region I/O, Buffer and memory operations

        public override byte[] ReadDataFromPersistentMemory(FileSelection memoryFile)
        {
            try
            {
                // Protocol: select the file and read mode, open it, ask its length, read that many
                // bytes from the access buffer, then close.
                SetParameterValue(GenICamParameterId.FileSelector, memoryFile.ToString());
                SetParameterValue(GenICamParameterId.FileOpenMode, FileOpenMode.Read.ToString());
                PerformFileOperation(FileOperationSelection.Open);
                GetParameterValue(GenICamParameterId.FileAccessLength, out long cameraMemoryToSave);
                // An empty file yields null after the file is closed again.
                if (cameraMemoryToSave == 0)
                {
                    PerformFileOperation(FileOperationSelection.Close);
                    return null;
                }

                PerformFileOperation(FileOperationSelection.Read);
                var data = _genICamNodeMap.FindNode<RegisterNode>(GenICamParameterId.FileAccessBuffer.ToString()).Read((uint)cameraMemoryToSave);
                PerformFileOperation(FileOperationSelection.Close);

                return data.ToArray();
            }
            catch (Exception ex)
            {
                // On failure a close is tried; an error from it is ignored, since the file may never have opened.
                Logger.Logger.Error(ex.Message);
                try
                {
                    // The close attempt after an error is best effort.
                    PerformFileOperation(FileOperationSelection.Close);
                }
                catch
                {
                }
                return null;
            }
        }

        /// <summary>
        /// Same select, open and close sequence as reading, but the bytes are placed in the access
        /// buffer before the Write operation; errors are not caught here and reach the caller.
        /// </summary>
        public override void WriteDataToPersistentMemory(FileSelection memoryFile, byte[] data)
        {
            SetParameterValue(GenICamParameterId.FileSelector, memoryFile.ToString());
            SetParameterValue(GenICamParameterId.FileOpenMode, FileOpenMode.Write.ToString());
            PerformFileOperation(FileOperationSelection.Open);

            _genICamNodeMap.FindNode<RegisterNode>(GenICamParameterId.FileAccessBuffer.ToString()).Write(new ByteCollection(data));
            PerformFileOperation(FileOperationSelection.Write);
            PerformFileOperation(FileOperationSelection.Close);
        }

        public override double GetBandwidthUsageWhenStreaming()
        {
            // load parameters
            GetParameterValue(GenICamParameterId.PayloadSize, out long payloadSize);
            GetParameterValue(GenICamParameterId.AcquisitionFrameRate, out double frameRate);

            // calc values
            var megaBytePerBitMultiplier = 1e6;
            // Payload bytes are divided by one million and multiplied by frames per second; for
            // example 5,000,000 bytes at 20 fps gives 100.
            var payloadSizeMB = ((long)payloadSize) / megaBytePerBitMultiplier;

            // result calculation
            double streamingBytesPerSecond = (double)(frameRate * payloadSizeMB);
            return streamingBytesPerSecond;
        }

        #endregion

        /// <summary>
        /// Selects the operation, then runs FileOperationExecute and waits for it, so each file
        /// step finishes before the next starts.
        /// </summary>
        private void PerformFileOperation(FileOperationSelection operation)
        {
            SetParameterValue(GenICamParameterId.FileOperationSelector, operation.ToString());
            _genICamNodeMap.FindNode<CommandNode>(GenICamParameterId.FileOperationExecute.ToString()).Execute();
            _genICamNodeMap.FindNode<CommandNode>(GenICamParameterId.FileOperationExecute.ToString()).WaitUntilDone();
        }

        #region CameraReconnect

        /// <summary>
        /// Returns true when reconnect was switched on, or when it is read-only and already on; a
        /// missing or unavailable node, a read-only node that is off, or any other access status
        /// gives false.
        /// </summary>
        private static bool EnableReconnect(NodeMap systemNodeMap)
        {
            if (!systemNodeMap.HasNode("ReconnectEnable"))
                return false;

            BooleanNode reconnectNode = systemNodeMap.FindNode<BooleanNode>("ReconnectEnable");
            NodeAccessStatus access = reconnectNode.AccessStatus();
            if (access == NodeAccessStatus.NotAvailable)
                return false;

            if (access == NodeAccessStatus.ReadWrite)
            {
                reconnectNode.SetValue(true);
                return true;
            }
            else if (access == NodeAccessStatus.ReadOnly)
            {
                return reconnectNode.Value();
            }
            return false;
        }
        #endregion
        #endregion

        /// <summary>
        /// The peak service has no software trigger: pictures come from the stream.
        /// </summary>
        public override void ExecuteSoftwareTrigger() => throw new NotSupportedException();

        /// <inheritdoc cref="ExecuteSoftwareTrigger" />
        public override Bitmap ExecuteSoftwareTriggerPicture() => throw new NotSupportedException();

        /// <summary>
        /// Same instance that OpenCamera initialised with the node map and camera id.
        /// </summary>
        public override II2CProtocolService GetI2CService()
        {
            return _i2CService;
        }

        public override IGpioHandler GetGpioHandler()
        {
            return _gpioService;
        }

        public override bool HasLutSupport()
        {
            // Reported as supported without asking the camera, since the LUT is applied in
            // software in CreateColorCorrectedCopy.
            return true;
        }

        public override Task LoadLutFileAsync(string filePath)
        {
            return _lutService.LoadLutFileAsync(filePath);
        }

        public override string GetLutFilePath()
        {
            return _lutService.GetLutFilePath();
        }


        public override bool IsLutFileLoaded()
        {
            return _lutService.IsLutFileLoaded();
        }

        public override bool IsLoadingLutFile()
        {
            return _lutService.IsLoadingLutFile();
        }

        public override bool IsLutEnabled()
        {
            return _lutService.IsLutEnabled();
        }

        public override void EnableLut()
        {
            _lutService.EnableLut();
        }

        public override void DisableLut()
        {
            _lutService.DisableLut();
        }
    }
}
