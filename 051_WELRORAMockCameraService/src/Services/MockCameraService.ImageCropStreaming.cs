using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using WELRORA.Mock.CameraService.Models;
using WELRORA.NuGet.CameraService.Common;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.Services;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.I2C;
using WELRORA.NuGet.Gpio;
using System;
using WELRORA.NuGet.MainLogger.Services;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.SigmaInterfaces;
using System.Drawing.Imaging;

namespace WELRORA.Mock.CameraService.Services
{
    /// <summary>
    /// Simulated camera that streams a crop of a loaded image. The crop follows the stage axes, and
    /// the result is cached until the stage moves or a setting is changed.
    /// </summary>
    internal class MockCameraService : CameraServiceBase, IMockCameraService
    {
        /// <summary> Provider for the created and set camera parameter </summary>
        private IMockParameterHandlingService _parameterHandler;
        private MockSpecificSettings _mockSpecificSettings = new MockSpecificSettings();
        
        private IAxisLinear _xAxis;
        private IAxisLinear _yAxis;
        private double _oldStagePositionX;
        private double _oldStagePositionY;
        private Bitmap _loadedBitmap;
        private object _bitmapLock = new object();
        private object _loadedBitmapLock = new object();
        private Bitmap _cameraBitmap;
        private Stopwatch _stopwatch;
        private bool _isChangedSettingVisualized;
        private IMockGpioService _gpioService;

        /// <summary>
        /// Initializes all parameters for the mock camera
        /// </summary>
        /// <param name="cameraId">Id of the camera</param>
        public override void OpenCamera(string cameraId)
        {
            // These defaults go through SetParameterValue, so each one except ForceCameraIOs
            // raises a parameter change notification. Initialize must run before this, because
            // _parameterHandler is used.
            SetParameterValue(GenICamParameterId.AcquisitionFrameRate, 25);
            SetParameterValue(GenICamParameterId.AutoExposure, CameraAutoSetting.Continuous.ToString());
            SetParameterValue(GenICamParameterId.ColorCorrectionMatrix, ColorCorrectionMatrixType.sRGB.ToString());
            SetParameterValue(GenICamParameterId.ColorCorrectionMode, ColorCorrectionMode.IntensityDependend.ToString());
            SetParameterValue(GenICamParameterId.DecimationHorizontal, 1);
            SetParameterValue(GenICamParameterId.DecimationSource, SubSamplingSource.Sensor.ToString());
            SetParameterValue(GenICamParameterId.DecimationVertical, 1);
            SetParameterValue(GenICamParameterId.ExposureTime, 118000000);
            SetParameterValue(GenICamParameterId.FirmwareVersion, "1.0");
            SetParameterValue(GenICamParameterId.DeviceSerialNumber, cameraId);
            SetParameterValue(GenICamParameterId.DeviceVendorName, "WELRORA");
            SetParameterValue(GenICamParameterId.GainAuto, CameraAutoSetting.Continuous.ToString());
            SetParameterValue(GenICamParameterId.Gain, 33);
            SetParameterValue(GenICamParameterId.GammaValue, 0);
            SetParameterValue(GenICamParameterId.ImageAcquisition, CameraAutoSetting.Continuous.ToString());
            SetParameterValue(GenICamParameterId.ForceCameraIOs, GainType.All.ToString());
            SetParameterValue(GenICamParameterId.Height, 1080);
            SetParameterValue(GenICamParameterId.OffsetX, 0);
            SetParameterValue(GenICamParameterId.OffsetY, 0);
            SetParameterValue(GenICamParameterId.HeightMax, 1080);
            SetParameterValue(GenICamParameterId.WidthMax, 1920);
            SetParameterValue(GenICamParameterId.Width, 1920);
            // Built after the parameters are set, so the vendor name set above is already in
            // place.
            CameraId = GetVendorName() + "-" + GetModelName() + "-" + GetSerialNumber();
            CameraHandleId = cameraId;
        }

        /// <summary>
        /// When real camera is used, camera will be closed.
        /// Has no function in mock
        /// </summary>
        public override void CloseCamera()
        {
            // No functionality in mock
        }

        /// <summary>
        /// CameraServiceBase does not support luts in camera services. no impact
        /// </summary>
        public override void DisableLut()
        {
            // No functionality in base camera service
        }

        /// <summary>
        /// Mock camera does not support Sub Samling support
        /// </summary>
        /// <returns>false</returns>
        public override bool HasSubSamplingSupport()
        {
            return false;
        }

        /// <summary>
        /// Reads bytes from the internally saved memory inside camera
        /// </summary>
        /// <param name="memoryFile">The file to read from</param>
        /// <returns>null, the mock has no persistent memory</returns>
        public override byte[] ReadDataFromPersistentMemory(FileSelection memoryFile)
        {
            return null;
        }

        /// <summary>
        /// Will write the given bytes into the internally saved persistent memory file of the camera
        /// </summary>
        /// <param name="memoryFile">The file to write to</param>
        /// <param name="data">The data in form of a byte array to write</param>
        public override void WriteDataToPersistentMemory(FileSelection memoryFile, byte[] data)
        {
            // No functionality in mock
        }

        /// <summary>
        /// Returns the current bandwidth usage in [MB/s]
        /// </summary>
        /// <returns>0</returns>
        public override double GetBandwidthUsageWhenStreaming()
        {
            return 0;
        }

        /// <summary>
        /// Not supported in mock
        /// </summary>
        public override void ExecuteSoftwareTrigger()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported in mock
        /// </summary>
        /// <returns></returns>
        public override Bitmap ExecuteSoftwareTriggerPicture()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Initializes the Mock Camera Service
        /// </summary>
        /// <param name="mockParameterHandlingService">
        /// Mock supported camera parameter handling
        /// </param>
        /// <param name="serializer">A serializer to load settings</param>
        /// <param name="gpioService">Mock Gpio Service</param>
        /// <param name="logger">The logger</param>
        public void Initialize(
            IMockParameterHandlingService mockParameterHandlingService,
            ISerializationServiceUi serializer,
            IMockGpioService gpioService,
            IMainLoggerInterceptor logger)
        {
            Initialize(serializer, logger);
            _parameterHandler = mockParameterHandlingService;
            _gpioService = gpioService;
        }

        /// <summary>
        /// Sets the camera streaming buffer resolution
        /// </summary>
        /// <param name="width">The new width for the buffer</param>
        /// <param name="height">The new height for the buffer</param>
        public override void SetResolution(int width, int height)
        {
            base.SetResolution(width, height);
            // Clears the flag so the next frame is redrawn instead of being served from the cached
            // bitmap.
            _isChangedSettingVisualized = false;
        }

        /// <summary>
        /// Sets the camera frame rate
        /// </summary>
        /// <param name="frameRate">The new framerate</param>
        public override void SetFrameRate(int frameRate)
        {
            base.SetFrameRate(frameRate);
            _isChangedSettingVisualized = false;
        }

        /// <summary>
        /// Sets the axis to access the stage positions
        /// </summary>
        /// <param name="xAxis">The x axis to control the camera</param>
        /// <param name="yAxis">The y axis to control the camera</param>
        public void SetAxisLinear(IAxisLinear xAxis, IAxisLinear yAxis)
        {
            _xAxis = xAxis;
            _yAxis = yAxis;
        }

        /// <summary>
        /// Get the simulated camera position 
        /// </summary>
        /// <returns>the x coordinate</returns>
        public double GetCameraPositionX()
        {
            return _mockSpecificSettings.CameraPositionX;
        }

        /// <summary>
        /// Get the simulated camera position 
        /// </summary>
        /// <returns>the y coordinate</returns>

        public double GetCameraPositionY()
        {
            return _mockSpecificSettings.CameraPositionY;
        }

        /// <summary>
        /// Sets the camera position 
        /// </summary>
        /// <param name="x">the x coordinate</param>
        public void SetCameraPositionX(double x)
        {
            _mockSpecificSettings.CameraPositionX = x;
            _isChangedSettingVisualized = false;
        }

        /// <summary>
        /// Sets the camera position 
        /// </summary>
        /// <param name="y">the y coordinate</param>
        public void SetCameraPositionY(double y)
        {
            _mockSpecificSettings.CameraPositionY = y;
            _isChangedSettingVisualized = false;
        }

        /// <summary>
        /// Loads a bitmap from a specified filepath.
        /// </summary>
        /// <param name="filePath">The path to the desired file to load.</param>
        public void LoadBitmap(string filePath)
        {
            // A null, empty or missing path keeps the current image. Only when no image has been
            // loaded yet does it fall back to the embedded resource.
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                _mockSpecificSettings.SelectedBitmapFile = filePath;
                // The bitmap is cloned and the file-backed instance is disposed straight away, so
                // the image file is not kept locked.
                using (Bitmap file = new Bitmap(filePath))
                {
                    lock (_loadedBitmapLock)
                    {
                        _loadedBitmap = (Bitmap)file.Clone();
                    }
                }
            }
            else
            {
                lock (_loadedBitmapLock)
                {
                    if (_loadedBitmap == null)
                    {
                        // This may stay null if the assembly has no .png resource. Streaming then
                        // fails when it reads the bitmap size.
                        _loadedBitmap = LoadBitmapFromEmbeddedResource();
                    }
                }
            }

            _isChangedSettingVisualized = false;
        }

        /// <summary>
        /// Gets the selected bitmap file
        /// </summary>
        /// <returns>the selected bitmap file</returns>
        public string GetSelectedBitmapFile()
        {
            return _mockSpecificSettings.SelectedBitmapFile;
        }

        /// <summary>
        /// Loads the mock specific settings
        /// Only used for the simulated camera. The load method also processes them.        
        /// </summary>
        /// <param name="filePath">path to the settings file</param>
        public void LoadMockSpecificSettings(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            // A settings file that yields null is replaced by defaults. This means later calls
            // never see a null settings object from here.
            _mockSpecificSettings = Serializer.Deserialize<MockSpecificSettings>(filePath) ?? new MockSpecificSettings();
            // Applies the loaded image path immediately, so loading the settings also switches the
            // displayed bitmap.
            LoadBitmap(_mockSpecificSettings.SelectedBitmapFile);
        }

        public void SaveMockSpecificSettings(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || _mockSpecificSettings == null)
            {
                return;
            }

            Serializer.Serialize(filePath, _mockSpecificSettings);
        }

        /// <summary>
        /// Sets if the background of the simulated camera is black
        /// </summary>
        /// <param name="isBlack">the black color is set if the value is true</param>
        public void SetBackgroundBlack(bool isBlack)
        {
            _mockSpecificSettings.IsBackgroundBlack = isBlack;
            _isChangedSettingVisualized = false;
        }

        /// <summary>
        /// Gets if the background of the simulated camera is black
        /// </summary>
        /// <returns>true indicates that the background is black</returns>
        public bool IsBackgroundBlack()
        {
            return _mockSpecificSettings.IsBackgroundBlack;
        }

        /// <summary>
        /// Returns all available camera parameters
        /// </summary>
        /// <returns>A list of camera parameters</returns>
        public override IEnumerable<GenICamParameter> GetAllParameters()
        {
            return _parameterHandler.GetAllParameters();
        }

        /// <summary>
        /// Returns the camera parameter by enum
        /// </summary>
        /// <param name="parameterId">The unique enum id of the camera parameter</param>
        /// <returns>A GenICam parameter</returns>
        public override GenICamParameter GetParameter(GenICamParameterId parameterId)
        {
            return _parameterHandler.GetParameter(parameterId);
        }

        /// <summary>
        /// Sets a single supported camera parameter value
        /// </summary>
        /// <param name="parameterId">The unique enum id of the camera parameter</param>
        /// <param name="value">The value in actual type</param>
        /// <returns>Boolean flag if the setting of the value was successful</returns>
        public override bool SetParameterValue(GenICamParameterId parameterId, object value)
        {
            bool returnValue = _parameterHandler.SetParameterValue(parameterId, value);
            if (returnValue)
            {
                _isChangedSettingVisualized = false;
                // ForceCameraIOs is stored without raising the parameter change notification.
                if (parameterId != GenICamParameterId.ForceCameraIOs)
                {
                    OnParameterChange(parameterId, value);
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the camera I2c communication protocol if the information is available
        /// </summary>
        /// <returns>I2c services or null</returns>
        public override II2CProtocolService GetI2CService()
        {
            return null;
        }

        /// <summary>
        /// Gets the camera Gpio handler if the information is available
        /// </summary>
        /// <returns>Gpio handler or null</returns>
        public override IGpioHandler GetGpioHandler()
        {
            return _gpioService;
        }

        public override bool HasLutSupport()
        {
            return false;
        }

        public override Task LoadLutFileAsync(string filePath)
        {
            return Task.CompletedTask;
        }

        public override string GetLutFilePath()
        {
            return "";
        }

        public override bool IsLutFileLoaded()
        {
            return false;
        }

        public override bool IsLoadingLutFile()
        {
            return false;
        }

        public override bool IsLutEnabled()
        {
            return false;
        }

        public override void EnableLut()
        {
            
        }

        protected override Task RunBeforeStreamingTask()
        {
            _stopwatch = new Stopwatch();
            // The stopwatch measures the time spent producing each frame, which sets the remaining
            // delay.
            _stopwatch.Restart();
            
            return Task.CompletedTask;
        }

        protected override Task RunAfterStreamingTask()
        {
            _stopwatch?.Reset();
            _stopwatch = null;
            
            return Task.CompletedTask;
        }

        protected override async Task RunEveryFrame()
        {
            // Determine the bitmap rotation
            this.GetParameterValue(GenICamParameterId.MockSettingBitmapFlipX, out bool flipX);
            this.GetParameterValue(GenICamParameterId.MockSettingBitmapFlipY, out bool flipY);
            
            this.GetParameterValue(GenICamParameterId.AcquisitionFrameRate, out double frameRate);
            // Frame period in milliseconds. For example, 25 fps gives 40 ms. A frame rate of 0
            // gives infinity, which turns into an invalid delay when cast to int.
            double timeBetweenSimulatedFrames = 1000 / frameRate;
            // Both flips together equal a 180° rotation, which is RotateNoneFlipXY.
            RotateFlipType rotateFlipType = flipX ? flipY ? RotateFlipType.RotateNoneFlipXY : RotateFlipType.RotateNoneFlipX : flipY ? RotateFlipType.RotateNoneFlipY : RotateFlipType.RotateNoneFlipNone;

            Bitmap cameraPortion = GetBitMapUnderCamera();
            cameraPortion.RotateFlip(rotateFlipType);
            ReportNewBitmap(cameraPortion, false);
            
            // Sleeps only for what is left of the frame period. For example, 40 ms minus 12 ms of
            // work gives a 28 ms wait. When a frame takes longer than the period, the wait is 0.
            double lastFrameTime = timeBetweenSimulatedFrames - _stopwatch.ElapsedMilliseconds;
            await Task.Delay(Math.Max(0, (int) lastFrameTime)).ConfigureAwait(false);
            _stopwatch.Restart();

            // Disposed only after the delay. ReportNewBitmap receives this instance, and it
            // becomes invalid from this point on.
            cameraPortion.Dispose();
        }

        private Bitmap GetBitMapUnderCamera()
        {
            // get the stage positions
            double pixelSizeXMm = _xAxis.AbsPosition;

            /*check if the stage positions are the same, the bitmap is in the cache and it is visualized */
            if (pixelSizeXMm.Equals(_oldStagePositionX) && _yAxis.AbsPosition.Equals(_oldStagePositionY) && _cameraBitmap != null && _isChangedSettingVisualized)
            {
                lock (_bitmapLock)
                {
                    return (Bitmap)_cameraBitmap.Clone();
                }
            }

            // get the offset for the camera bitmap. this is needed when the a ROI is selected
            this.GetParameterValue(GenICamParameterId.OffsetX, out long xOffset);
            this.GetParameterValue(GenICamParameterId.OffsetY, out long yOffset);

            // get the required size of the result bitmap
            this.GetParameterValue(GenICamParameterId.Width, out long sensorWidthPixels );
            this.GetParameterValue(GenICamParameterId.Height, out long offsetHeightPixels );
            int visiblePixel = Convert.ToInt32(sensorWidthPixels);
            int visiblePixelsY = Convert.ToInt32(offsetHeightPixels);

            // Create camera bitmap
            Bitmap cameraBitmap = new Bitmap(visiblePixel, visiblePixelsY);
            using (Graphics graphics = Graphics.FromImage(cameraBitmap))
            {
                Rectangle rectangle = new Rectangle(0, 0, visiblePixel, visiblePixelsY);
                // The background colour fills the areas of the frame that the loaded image does
                // not cover.
                Color color = _mockSpecificSettings?.IsBackgroundBlack ?? false ? Color.Black : Color.White;
                graphics.FillRectangle(new SolidBrush(color), rectangle);
            }

            // Calculate the camera bounds in absolute world coordinates (mm)
            double cameraLeft = _mockSpecificSettings.CameraPositionX - GetCurrentFieldOfViewWidth() / 2;
            // Y is added because world Y points up while bitmap rows go down. Top is the centre
            // plus half the field of view.
            double cameraTop = _mockSpecificSettings.CameraPositionY + GetCurrentFieldOfViewHeight() / 2;

            // get the stage positions
            pixelSizeXMm = _xAxis.AbsPosition;
            double pixelSizeYMm = _yAxis.AbsPosition;

            // Calculate the pixel offsets of the camera in the loaded bitmap
            GetCurrentPixelSizes(out double pixelSizeX, out double pixelSizeY);
            // Converts millimetres to pixels. For example, cameraLeft 10 mm, stage 4 mm and pixel
            // size 0.01 mm give an offset of 600 px. The cast truncates toward zero.
            int offsetX = (int)((cameraLeft - pixelSizeXMm) / pixelSizeX);
            // The sign is negated for the same reason: the world Y difference maps to a downward
            // row offset.
            int offsetY = -(int)((cameraTop - pixelSizeYMm) / pixelSizeY);

            // Adds the ROI offset so the crop starts at the selected sensor origin.
            offsetX += (int)xOffset;
            offsetY += (int)yOffset;
            
            // Remember the stage positions for the cache check of the next call
            _oldStagePositionX = _xAxis.AbsPosition;
            _oldStagePositionY = _yAxis.AbsPosition;

            // Check for correct measurements
            // Do not draw the bitmap if the image does not contain a portion of the loaded bitmap
            int loadedBitmapWidth;
            int loadedBitmapHeight;
            lock (_loadedBitmapLock)
            {
                loadedBitmapWidth = _loadedBitmap.Width;
                loadedBitmapHeight = _loadedBitmap.Height;
            }

            // The frame stays background-only when the crop lies entirely right of or below the
            // image, or when the image starts at or beyond the frame's right or bottom edge.
            bool requestOutOfBitmapY = offsetY >= loadedBitmapHeight;
            bool requestOutOfCameraImageY = offsetY < 0 && Math.Abs(offsetY) >= visiblePixelsY;
            bool requestOutOfBitmapX = offsetX >= loadedBitmapWidth;
            bool requestOutOfCameraImageX = offsetX < 0 && Math.Abs(offsetX) >= visiblePixel;
            if (requestOutOfBitmapY || requestOutOfCameraImageY || requestOutOfBitmapX || requestOutOfCameraImageX)
            {
                // This frame is cached, but _isChangedSettingVisualized stays as it was. So after
                // a settings change, each frame is redrawn until a frame actually shows part of
                // the image.
                UpdateCameraBitmapCache(cameraBitmap);
                return cameraBitmap;
            }

            // Determine the visible region of the loaded bitmap
            int sourceX = Math.Max(0, offsetX);
            int sourceY = Math.Max(0, offsetY);
            // With a negative offset, the image is drawn shifted into the frame. For example,
            // offsetX -300 with a 1920 px frame leaves at most 1620 px. Otherwise the width is
            // clipped to what remains of the image.
            int width_draw = offsetX < 0
                ? Math.Min(loadedBitmapWidth, visiblePixel - Math.Abs(offsetX))
                : Math.Min(visiblePixel, loadedBitmapWidth - offsetX);
            int height_draw = offsetY < 0
                ? Math.Min(loadedBitmapHeight, visiblePixelsY - Math.Abs(offsetY))
                : Math.Min(visiblePixelsY, loadedBitmapHeight - offsetY);

            // Create source and target rectangles for the graphics.DrawImage method
            Rectangle sourceRect = new Rectangle(sourceX, sourceY, width_draw, height_draw);
            // A negative offset shifts the draw target by the same amount inside the frame.
            int destOffsetX = offsetX < 0 ? Math.Abs(offsetX) : 0;
            int destOffsetY = offsetY < 0 ? Math.Abs(offsetY) : 0;
            Rectangle destinationRect = new Rectangle(destOffsetX, destOffsetY, width_draw, height_draw);

            // draw the bitmap in the sequence
            using (Graphics graphics = Graphics.FromImage(cameraBitmap))
            {
                lock (_loadedBitmapLock)
                {
                    graphics.DrawImage(_loadedBitmap, destinationRect, sourceRect, GraphicsUnit.Pixel);
                }
            }

            UpdateCameraBitmapCache(cameraBitmap);
            _isChangedSettingVisualized = true;
            return cameraBitmap;
        }

        /// <summary>
        /// Stores a clone so the caller can rotate and dispose the returned bitmap without
        /// affecting the cache. The previous cached bitmap is disposed first.
        /// </summary>
        private void UpdateCameraBitmapCache(Bitmap cameraBitmap)
        {
            lock (_bitmapLock)
            {
                _cameraBitmap?.Dispose();
                _cameraBitmap = (Bitmap) cameraBitmap.Clone();
            }
        }

        private Bitmap LoadBitmapFromEmbeddedResource()
        {
            // load the result bitmap    
            Bitmap result = null;
            
            Assembly assembly = Assembly.GetAssembly(GetType()); 
            string[] resourceNames = assembly == null ? new string[0] : assembly.GetManifestResourceNames();
            foreach (string resourceName in resourceNames)
            {
                // Uses the first manifest resource ending in .png. The stream is handed to the
                // Bitmap, which requires the stream to stay open while the bitmap is alive.
                if (resourceName.EndsWith(".png"))
                {
                    Stream stream = assembly == null ? null : assembly.GetManifestResourceStream(resourceName);
                    result = stream == null ? null : new Bitmap(stream);
                  
                    break;
                }
            }

            return result;
        }
    }
}
