using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WELRORA.Mock.CameraService.Models;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.Services;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.Gpio;
using WELRORA.NuGet.I2C;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Mock.CameraService.Services
{
	/// <include file="../Common/DocsCommon.xml" path='docs/interfaces/inst[@name="CameraService"]/doc/*' />
	internal class MockCameraService : CameraServiceBase, IMockCameraService
	{
		/// <summary>
		/// Mock parameter handling service.
		/// </summary>
		private IMockParameterHandlingService _parameterHandler;

		/// <summary>
		/// Axis interface for the x stage axis.
		/// </summary>
		private IAxisLinear _xAxis;

		/// <summary>
		/// Axis interface for the y stage axis.
		/// </summary>
		private IAxisLinear _yAxis;

		/// <summary>
		/// Cached x stage position value on last simulated frame.
		/// </summary>
		private double _oldStagePositionX = 0;

		/// <summary>
		/// Cached y stage position value on last simulated frame.
		/// </summary>
		private double _oldStagePositionY = 0;

		/// <summary>
		/// Object that handles all the simulated parameters.
		/// </summary>
		private MockSpecificSettings _mockSpecificSettings = new MockSpecificSettings();

		/// <summary>
		/// Image of the virtual object used for the simulation (scene).
		/// </summary>
		private Bitmap _loadedBitmap;

		/// <summary>
		/// Image that is simulated by this service when calling grabber callback event.
		/// </summary>
		private Bitmap _cameraBitmap;

		/// <summary>
		/// Stopwatch that handles delay within each simulated frame.
		/// </summary>
		private Stopwatch _stopwatch;

		/// <summary>
		/// Lock object for the bitmap object.
		/// </summary>
		private object _bitmapLock = new object();

		/// <summary>
		/// Lock object for the loaded bitmap object.
		/// </summary>
		private object _loadedBitmapLock = new object();

		/// <summary>
		/// Remember if settings like position or selected bitmap has changed. If so, we
		/// have to update the bitmap once on next callback simulatoin. This was needed because
		/// we changed the callback simulation to be not only happening while running callback.
		/// </summary>
		private bool _isChangedSettingVisualized = false;

		/// <summary>
		/// Mock gpio service.
		/// </summary>
		private IMockGpioService _gpioService;

		/// <inheritdoc cref="ICameraService.OpenCamera(string)" />
		public override void OpenCamera(string cameraId)
		{
			// Default settings for a freshly opened simulated camera: a 1920 x 1080 sensor read in
			// full at 25 frames per second, with no offset and no decimation.
			SetParameterValue(GenICamParameterId.AcquisitionFrameRate, 25);
			SetParameterValue(GenICamParameterId.AutoWhiteBalance, nameof(CameraAutoSetting.Once));
			SetParameterValue(GenICamParameterId.ColorCorrectionMatrixSource, nameof(ColorCorrectionMatrixType.UserDefined));
			SetParameterValue(GenICamParameterId.ColorCorrectionMode, nameof(ColorCorrectionMode.CorrectImage));
			SetParameterValue(GenICamParameterId.DecimationHorizontal, 1);
			SetParameterValue(GenICamParameterId.ImageGrabberType, nameof(SubSamplingSource.OnGrabbing));
			SetParameterValue(GenICamParameterId.DecimationVertical, 1);
			SetParameterValue(GenICamParameterId.AcquisitionFrameRateHighRes, 118000000);
			SetParameterValue(GenICamParameterId.FirmareVersion, "1.0");
			SetParameterValue(GenICamParameterId.TestCounter, cameraId);
			SetParameterValue(GenICamParameterId.DeviceVendorName, "WELRORA");
			SetParameterValue(GenICamParameterId.AutoExpose, nameof(CameraAutoSetting.Once));
			SetParameterValue(GenICamParameterId.Expose, 33);
			SetParameterValue(GenICamParameterId.Gain, 0);
			SetParameterValue(GenICamParameterId.AutoGain, nameof(CameraAutoSetting.Once));
			SetParameterValue(GenICamParameterId.GainMode, nameof(GainType.Misc));
			SetParameterValue(GenICamParameterId.Height, 1080);
			SetParameterValue(GenICamParameterId.OffsetX, 0);
			SetParameterValue(GenICamParameterId.OffsetY, 0);
			SetParameterValue(GenICamParameterId.SensorHeight, 1080);
			SetParameterValue(GenICamParameterId.SensorWidth, 1920);
			SetParameterValue(GenICamParameterId.Width, 1920);
			// CameraHandleId keeps the raw id passed in, while CameraId is composed from vendor,
			// model and serial number.
			CameraId = GetVendorName() + "-" + GetModelName() + "-" + GetSerialNumber();
			CameraHandleId = cameraId;
		}

		/// <inheritdoc cref="ICameraService.CloseCamera" />
		public override void CloseCamera()
		{
		}

		/// <inheritdoc cref="ICameraService.DisableLut" />
		public override void DisableLut()
		{
		}

		/// <inheritdoc cref="ICameraService.HasSubSamplingSupport" />
		public override bool HasSubSamplingSupport()
		{
			return false;
		}

		/// <inheritdoc cref="ICameraService.ReadDataFromPersistentMemory(FileSelection)" />
		public override byte[] ReadDataFromPersistentMemory(FileSelection memoryFile)
		{
			return null;
		}

		/// <inheritdoc cref="ICameraService.WriteDataToPersistentMemory(FileSelection, byte[])" />
		public override void WriteDataToPersistentMemory(FileSelection memoryFile, byte[] data)
		{
		}

		/// <inheritdoc cref="ICameraService.GetBandwidthUsageWhenStreaming" />
		public override double GetBandwidthUsageWhenStreaming()
		{
			return 0;
		}

		/// <inheritdoc cref="IMockCameraService.Initialize(IMockParameterHandlingService, ISerializationServiceUi, IMockGpioService, IMainLoggerInterceptor)" />
		public void Initialize(IMockParameterHandlingService mockParameterHandlingService, ISerializationServiceUi serializer, IMockGpioService gpioService, IMainLoggerInterceptor logger)
		{
			// The base setup runs before the mock services are stored.
			base.Initialize(serializer, logger);
			_parameterHandler = mockParameterHandlingService;
			_gpioService = gpioService;
		}

		/// <inheritdoc cref="ICameraService.SetResolution(Int32, Int32)" />
		public override void SetResolution(int width, int height)
		{
			base.SetResolution(width, height);
			// Clearing this flag makes the next frame rebuild the image instead of reusing the
			// cached camera bitmap.
			_isChangedSettingVisualized = false;
		}

		/// <inheritdoc cref="ICameraService.SetFrameRate(Int32)" />
		public override void SetFrameRate(int frameRate)
		{
			base.SetFrameRate(frameRate);
			_isChangedSettingVisualized = false;
		}

		/// <inheritdoc cref="IMockCameraService.SetAxisLinear(IAxisLinear, IAxisLinear)" />
		public void SetAxisLinear(IAxisLinear xAxis, IAxisLinear yAxis)
		{
			_xAxis = xAxis;
			_yAxis = yAxis;
		}

		/// <inheritdoc cref="IMockCameraService.GetCameraPositionX()" />
		public double GetCameraPositionX()
		{
			return _mockSpecificSettings.CameraPositionX;
		}

		/// <inheritdoc cref="IMockCameraService.GetCameraPositionY()" />
		public double GetCameraPositionY()
		{
			return _mockSpecificSettings.CameraPositionY;
		}

		/// <inheritdoc cref="IMockCameraService.SetCameraPositionX(double)" />
		public void SetCameraPositionX(double x)
		{
			_mockSpecificSettings.CameraPositionX = x;
			_isChangedSettingVisualized = false;
		}

		/// <inheritdoc cref="IMockCameraService.SetCameraPositionY(double)" />
		public void SetCameraPositionY(double y)
		{
			_mockSpecificSettings.CameraPositionY = y;
			_isChangedSettingVisualized = false;
		}

		/// <inheritdoc cref="IMockCameraService.LoadBitmap(string)" />
		public void LoadBitmap(string filePath)
		{
			// An empty or missing path leaves the current scene image unchanged.
			if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
			{
				_mockSpecificSettings.SelectedBitmapFile = filePath;
				// GDI+ keeps the file locked while a bitmap made from it is alive, so a clone is
				// kept and the file bitmap is disposed at once.
				using (Bitmap temp = new Bitmap(filePath))
				{
					lock (_loadedBitmapLock)
					{
						_loadedBitmap = (Bitmap)temp.Clone();
					}
				}
			}

			// The embedded image is used only when no scene has been loaded at all. A failed path
			// never replaces a scene that is already loaded.
			lock (_loadedBitmapLock)
			{
				if (_loadedBitmap == null)
				{
					_loadedBitmap = LoadBitmapFromEmbeddedResource();
				}
			}
			_isChangedSettingVisualized = false;
		}

		/// <inheritdoc cref="IMockCameraService.GetSelectedBitmapFile()" />
		public string GetSelectedBitmapFile()
		{
			return _mockSpecificSettings.SelectedBitmapFile;
		}

		/// <inheritdoc cref="IMockCameraService.LoadMockSpecificSettings(string)" />
		public void LoadMockSpecificSettings(string filePath)
		{
			if (string.IsNullOrEmpty(filePath))
			{
				return;
			}
			// If the file yields nothing, the defaults are used. The stored scene path is then
			// reloaded, or the embedded image is used.
			_mockSpecificSettings = Serializer.Deserialize<MockSpecificSettings>(filePath) ?? new MockSpecificSettings();
			LoadBitmap(_mockSpecificSettings.SelectedBitmapFile);
		}

		/// <inheritdoc cref="IMockCameraService.SaveMockSpecificSettings(string)" />
		public void SaveMockSpecificSettings(string filePath)
		{
			if (string.IsNullOrEmpty(filePath) || (_mockSpecificSettings == null))
			{
				return;
			}
			Serializer.Serialize(filePath, _mockSpecificSettings);
		}

		/// <inheritdoc cref="IMockCameraService.SetBackgroundBlack(bool)" />
		public void SetBackgroundBlack(bool isBlack)
		{
			_mockSpecificSettings.IsBackgroundBlack = isBlack;
			_isChangedSettingVisualized = false;
		}

		/// <inheritdoc cref="IMockCameraService.IsBackgroundBlack()" />
		public bool IsBackgroundBlack()
		{
			return _mockSpecificSettings.IsBackgroundBlack;
		}

		/// <inheritdoc cref="ICameraService.GetAllParameters" />
		public override IEnumerable<GenICamParameter> GetAllParameters()
		{
			return _parameterHandler.GetAllParameters();
		}

		/// <inheritdoc cref="ICameraService.GetParameter(GenICamParameterId)" />
		public override GenICamParameter GetParameter(GenICamParameterId parameterId)
		{
			return _parameterHandler.GetParameter(parameterId);
		}

		/// <inheritdoc cref="ICameraService.SetParameterValue(GenICamParameterId,object)" />
		public override bool SetParameterValue(GenICamParameterId parameterId, object value)
		{
			var parameterChanged = _parameterHandler.SetParameterValue(parameterId, value);
			if (parameterChanged)
			{
				_isChangedSettingVisualized = false;
				// A GainMode change is stored and reported as changed, but no change event is
				// raised for it.
				if (parameterId != GenICamParameterId.GainMode)
				{
					OnParameterChange(parameterId, value);
				}
				return true;
			}
			return false;
		}

		/// <inheritdoc cref="ICameraService.GetI2CService" />
		public override II2CProtocolService GetI2CService()
		{
			return null;
		}

		/// <inheritdoc cref="ICameraService.GetGpioHandler" />
		public override IGpioHandler GetGpioHandler()
		{
			return _gpioService;
		}

		/// <inheritdoc cref="ICameraService.HasLutSupport" />
		public override bool HasLutSupport()
		{
			return false;
		}

		/// <inheritdoc cref="ICameraService.LoadLutFileAsync(string)" />
		public override Task LoadLutFileAsync(string filePath)
		{
			return Task.CompletedTask;
		}

		/// <inheritdoc cref="ICameraService.GetLutFilePath" />
		public override string GetLutFilePath()
		{
			return "";
		}

		/// <inheritdoc cref="ICameraService.IsLutFileLoaded" />
		public override bool IsLutFileLoaded()
		{
			return false;
		}

		/// <inheritdoc cref="ICameraService.IsLoadingLutFile" />
		public override bool IsLoadingLutFile()
		{
			return false;
		}

		/// <inheritdoc cref="ICameraService.IsLutEnabled" />
		public override bool IsLutEnabled()
		{
			return false;
		}

		/// <inheritdoc cref="ICameraService.EnableLut" />
		public override void EnableLut()
		{
		}

		/// <inheritdoc cref="CameraServiceBase.RunBeforeStreamingTask" />
		protected override Task RunBeforeStreamingTask()
		{
			_stopwatch = new Stopwatch();
			_stopwatch.Restart();
			return Task.CompletedTask;
		}

		/// <inheritdoc cref="CameraServiceBase.RunAfterStreamingTask" />
		protected override Task RunAfterStreamingTask()
		{
			_stopwatch?.Reset();
			_stopwatch = null;
			return Task.CompletedTask;
		}

		/// <inheritdoc cref="CameraServiceBase.RunEveryFrame" />
		protected override async Task RunEveryFrame()
		{
			this.GetParameterValue(GenICamParameterId.FlipH, out bool flipH);
			this.GetParameterValue(GenICamParameterId.FlipV, out bool flipV);
			this.GetParameterValue(GenICamParameterId.AcquisitionFrameRate, out double acquisitionFrameRate);
			// Frame period in milliseconds, e.g. 25 fps gives 1000 / 25 = 40 ms.
			var delayMilliseconds = 1000 / acquisitionFrameRate;
			// Maps to RotateFlipType: both flips give 2 (flip on both axes), horizontal only gives
			// 4 (FlipX), vertical only gives 6 (FlipY), and none gives 0.
			var flipType = (RotateFlipType)((flipH ? (flipV ? 2 : 4) : (flipV ? 6 : 0)));
			var bitmap = GetBitMapUnderCamera();
			bitmap.RotateFlip(flipType);
			ReportNewBitmap(bitmap, false);
			// Time already spent since the last restart is subtracted, so building a 15 ms frame
			// at 40 ms per frame waits 25 ms. An overrun waits 0.
			double calculatedDelay = delayMilliseconds - _stopwatch.ElapsedMilliseconds;
			await Task.Delay(Math.Max(0, (int)calculatedDelay)).ConfigureAwait(false);
			// Restarting after the wait makes the next frame measure from here.
			_stopwatch.Restart();
			// This method owns the frame and disposes it after reporting.
			bitmap.Dispose();
		}

		/// <summary>
		/// Temporary bitmap that has the size of the camera alapping the x/y position of the
		/// loaded bitmap to the camera bitmap. Pixels that are not in the camera bitmap are discarded
		/// and vice versa pixels that has no data like exceeding the borders of the loaded bitmap
		/// are replaced with the background color.
		/// </summary>
		/// <returns>Bitmap object.</returns>
		private Bitmap GetBitMapUnderCamera()
		{
			// If the stage has not moved and no setting has changed, the simulated camera bitmap cache is used
			if ((_xAxis.AbsPosition.Equals(_oldStagePositionX) && _yAxis.AbsPosition.Equals(_oldStagePositionY)) &&
				(_cameraBitmap != null) && _isChangedSettingVisualized)
			{
				// A clone is returned because the caller flips and disposes the frame. The cache
				// must stay intact.
				lock (_bitmapLock)
				{
					return (Bitmap)_cameraBitmap.Clone();
				}
			}

			this.GetParameterValue(GenICamParameterId.OffsetX, out long offsetX);
			this.GetParameterValue(GenICamParameterId.OffsetY, out long offsetY);
			this.GetParameterValue(GenICamParameterId.Width, out long widthLong);
			this.GetParameterValue(GenICamParameterId.Height, out long heightLong);
			var width = (int)widthLong;
			var height = (int)heightLong;

			var result = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(result))
			{
				var fullRectangle = new Rectangle(0, 0, width, height);
				var pixelColor = _mockSpecificSettings?.IsBackgroundBlack == true ? Color.Black : Color.White;
				g.FillRectangle(new SolidBrush(pixelColor), fullRectangle);
			}

			// Edges of the field of view in stage units. X grows to the right and Y grows upward,
			// so the top edge is the centre plus half the height.
			var xStageFieldLeft = _mockSpecificSettings.CameraPositionX - (GetCurrentFieldOfViewWidth() / 2d);
			var yStageFieldTop = _mockSpecificSettings.CameraPositionY + (GetCurrentFieldOfViewHeight() / 2d);
			var xStageCenter = _xAxis.AbsPosition;
			var yStageCenter = _yAxis.AbsPosition;

			GetCurrentPixelSizes(out var singlePixelSizeX, out var singlePixelSizeY);

			var cameraBitmapOffsetX = (int)((xStageFieldLeft - xStageCenter) / singlePixelSizeX);
			// Image rows grow downward while stage Y grows upward, hence the negation. Example:
			// left edge -9.6, stage at 0 and pixel size 0.01 give an X offset of -960 pixels.
			var cameraBitmapOffsetY = -(int)(((yStageFieldTop - yStageCenter) / singlePixelSizeY));
			// The OffsetX/OffsetY parameters shift the window further across the scene, in pixels.
			cameraBitmapOffsetX += (int)offsetX;
			cameraBitmapOffsetY += (int)offsetY;

			// Stored before the range checks, so frames that fall off the scene also count as
			// visualized stage positions.
			_oldStagePositionX = _xAxis.AbsPosition;
			_oldStagePositionY = _yAxis.AbsPosition;

			int loadedWidth;
			int loadedHeight;
			lock (_loadedBitmapLock)
			{
				loadedWidth = _loadedBitmap.Width;
				loadedHeight = _loadedBitmap.Height;
			}

			// A negative offset means the scene starts inside the frame. It is outside only when
			// it starts at or past the frame's far edge.
			var stagePositionExceedBottom = (cameraBitmapOffsetY >= loadedHeight);
			var stagePositionExceedTop = (cameraBitmapOffsetY < 0) && (Math.Abs(cameraBitmapOffsetY) >= height);
			var stagePositionExceedRight = (cameraBitmapOffsetX >= loadedWidth);
			var stagePositionExceedLeft = (cameraBitmapOffsetX < 0) && (Math.Abs(cameraBitmapOffsetX) >= width);

			// * Offset is outside of the loaded bitmap, so no picture
			if (stagePositionExceedBottom || stagePositionExceedTop || stagePositionExceedRight || stagePositionExceedLeft)
			{
				// The flag stays unset on this path, so the next frame builds the background again
				// instead of using the cache.
				UpdateCameraBitmapCache(result);
				return result;
			}

			var cropSourcePositionX = Math.Max(0, cameraBitmapOffsetX);
			var cropSourcePositionY = Math.Max(0, cameraBitmapOffsetY);

			// * x < 0 needs special handling because the second coordinate of the crop area can exceed the width of the loaded bitmap, we have to take that into account
			// * x > 0 the minium of the width and the remaining loaded bitmap is taken if necessary
			var cropSourceWidth = cameraBitmapOffsetX < 0 ? Math.Min(loadedWidth, width - Math.Abs(cameraBitmapOffsetX)) : Math.Min(width, loadedWidth - cameraBitmapOffsetX);
			// Example with a scene 1000 pixels wide and a frame 1920 wide: offset 500 copies
			// min(1920, 500) = 500 columns, and offset -960 copies min(1000, 960) = 960 columns.
			var cropSourceHeight = cameraBitmapOffsetY < 0 ? Math.Min(loadedHeight, height - Math.Abs(cameraBitmapOffsetY)) : Math.Min(height, loadedHeight - cameraBitmapOffsetY);

			var sourceRectangle = new Rectangle(cropSourcePositionX, cropSourcePositionY, cropSourceWidth, cropSourceHeight);

			// With a negative offset, the scene is drawn that many pixels into the frame.
			// Otherwise it starts at the frame's origin.
			var destinationPositionX = cameraBitmapOffsetX < 0 ? Math.Abs(cameraBitmapOffsetX) : 0;
			var destinationPositionY = cameraBitmapOffsetY < 0 ? Math.Abs(cameraBitmapOffsetY) : 0;

			var destinationRect = new Rectangle(destinationPositionX, destinationPositionY, cropSourceWidth, cropSourceHeight);

			using (Graphics g = Graphics.FromImage(result))
			{
				lock (_loadedBitmapLock)
				{
					g.DrawImage(_loadedBitmap, destinationRect, sourceRectangle, GraphicsUnit.Pixel);
				}
			}

			UpdateCameraBitmapCache(result);
			// Set only after a full draw, so later frames can reuse the cache while the stage and
			// the settings stay unchanged.
			_isChangedSettingVisualized = true;
			return result;
		}

		private void UpdateCameraBitmapCache(Bitmap cameraBitmap)
		{
			lock (_bitmapLock)
			{
				_cameraBitmap?.Dispose();
				// The cache holds its own copy because the caller disposes the returned bitmap.
				_cameraBitmap = (Bitmap)cameraBitmap.Clone();
			}
		}

		/// <summary>
		/// Load image from embedded resource.
		/// </summary>
		/// <returns>Image object.</returns>
		private Bitmap LoadBitmapFromEmbeddedResource()
		{
			Bitmap bitmap = null;
			var assembly = System.Reflection.Assembly.GetAssembly(GetType());
			var resourceNames = assembly?.GetManifestResourceNames() ?? new string[0];
			foreach (var resourceName in resourceNames)
			{
				// Only the first resource ending in .png is used. If none exists, the result is
				// null.
				if (resourceName.EndsWith(".png"))
				{
					Stream resourceStream = assembly?.GetManifestResourceStream(resourceName);
					bitmap = resourceStream == null ? null : new Bitmap(resourceStream);
					break;
				}
			}

			return bitmap;
		}
	}
}
