/*
 * Drives one camera through the IVFUCam driver interface for the rest of the application. A static
 * constructor upgrades user settings and checks the installed driver version. The instance
 * constructor wraps the device in a logging wrapper, and Initialize must then run: it reads
 * identity data, the flash user strings, the checksummed parameter bank and the image formats,
 * then sends parameters and starts the stream. Streamed frames arrive on driver callbacks, become
 * bitmaps, go to NewBitmapArrived and to any waiting TakePicture call, and update FrameRate.
 * Settings persist both as comma-separated, checksummed strings in flash bank 3 and as compressed
 * XML exposure parameters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.CameraUtils;
using WELRORA.CommonVisiosens;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.VideoRecorder;
using VFU;
using VFU.Streaming;
using VFU.ImageProcessing.Tools;
using VFU.SelfDescribingInformation;
using VFUWpfDemoApp;

namespace WELRORA.vEye_v1_1
{
	public partial class CameraApiImplWithvEye : VisiosensVersionIndependentBase, ICameraApi, IPeripheral, IXYZTECComponent, ISupportsSanityCheck,
		ISupportsReportConfiguration, ISupportsGetOverView, IBasicPluggableDeviceClass, IDisposable, IXmlSerializable,
		ICanSetSoftwareUserInterfaceAuthorisations, IEquatable<CameraApiImplWithvEye>
	{
		#region fields
		/// <summary>
		/// Backing fields for FitImage, AllowShowToolOverlay and ShowToolOverlay. The three flags
		/// are also stored as the last three entries of the flash parameter list.
		/// </summary>
		private bool _fitImage;
		private bool _allowShowToolOverlay;
		private bool _showToolOverlay;
		/// <summary>
		/// Limits in seconds, filled by UpdateIntegrationTimeLimits from the times the camera
		/// reports at its register extremes.
		/// </summary>
		private double _integrationTimeMin;
		private double _integrationTimeMax;
		/// <summary>
		/// Frame-rate range derived from the integration-time limits, capped at 10 and 65 frames
		/// per second respectively.
		/// </summary>
		private double _usefulFramerateMin;
		private double _usefulFramerateMax;
		private bool _reverseColorsHasChanged;
		/// <summary>
		/// Optional crop rectangle used by TakePictureFocusArea; null means the whole picture is
		/// returned.
		/// </summary>
		private Rectangle? _focusArea;
		/// <summary>
		/// Handed to the camera preview control when GetUIElementCameraPreview creates it; set
		/// through SetSoftwareUserInterfaceAuthorisations.
		/// </summary>
		private ISoftwareUserInterfaceAuthorisations softwareAuthorisations;
		/// <summary>
		/// State last requested through LightsOn, so ToggleLight can invert it.
		/// </summary>
		private bool lightsOn;
		/// <summary>
		/// Set by StopStreaming before the stream is stopped and cleared at the end of
		/// StartStreaming. ImageCallbackMethod checks it to skip frames that arrive while the
		/// stream is stopping.
		/// </summary>
		private bool stopStreamingRequested;

		/// <summary>
		/// Build numbers that select the flash parameter format. build5261 gets the short legacy
		/// list, builds up to build6011 need the older 32-bit checksum, and later builds get a
		/// platform-independent hexadecimal checksum.
		/// </summary>
		internal const int build5261 = 5261;

		internal const int build6011 = 6011;

		/// <summary>
		/// Build part of this assembly's version, read in the constructor; it is the default target
		/// format for SaveCameraParametersToFlash.
		/// </summary>
		private readonly int currentBuildNumber;

		#region frame drop handling - get rid of probable frame drops caused by (ongoing) pixelclock change.
		/// <summary>
		/// Set when the pixel clock changes while streaming, so the next frame-drop callback is not
		/// counted as a real drop.
		/// </summary>
		private bool ignoreNextFramedrop;
		#endregion
		/// <summary>
		/// Image heights up to this value use PixelClockLowResDefaultInMHz; taller images use
		/// PixelClockHighResDefaultInMHz (see GetBestPixelClockInMhz).
		/// </summary>
		private const int thresholdHeightHighRes = 729; // above 729 default is high res, low/normal res below.

		/// <summary>
		/// Flash bank holding the comma-separated camera parameters; Initialize, RestoreFromFile
		/// and BackupToFile name the same bank directly as Bank3.
		/// </summary>
		private const UserFlashBank bankParameters = UserFlashBank.Bank3;

		/// <summary>
		/// Logging wrapper around the device passed to the constructor; disposed in Dispose.
		/// </summary>
		internal IVFUCam camera;
		/// <summary>
		/// The callback delegates are held in fields so they stay referenced while the driver may
		/// call them; StartStreaming creates each one only once.
		/// </summary>
		private StreamCallbackDelegate delImageCallback;
		private StreamFrameDroppedCallbackDelegate frameDroppedDelegate;
		private StreamErrorCallbackDelegate streamErrorCallback;
		/// <summary>
		/// Column legend traced above the raw parameter bank text in Initialize; built once in the
		/// static constructor.
		/// </summary>
		private static string explanation;
		/// <summary>
		/// Counters for MeasureFramerate: calls since the last average and frames among those
		/// calls. Both are reset when an average is taken.
		/// </summary>
		private int nrOfCallsToMeasureFamerate;
		private int nrOfFrames;
		/// <summary>
		/// Last value passed to PixelClockSet; SetPixelClock uses it to avoid sending the same
		/// clock twice in a row.
		/// </summary>
		private int lastPixelClockSent;
		/// <summary>
		/// Set once Dispose has run; frames arriving afterwards raise no NewBitmapArrived event.
		/// </summary>
		private bool _disposed;

		/// <summary>
		/// Raised with null event arguments whenever FocusArea changes.
		/// </summary>
		public event EventHandler FocusAreaChanged;
		#endregion

		#region constructor & initialization
		/// <summary>
		/// Runs once per process before first use. It logs the class name, upgrades the stored user
		/// settings, and reports a critical error shown in a message box if the detected driver is
		/// not version 2.1.0. Failures inside the check go to Utils.HandleException instead of
		/// being thrown, so the type still loads.
		/// </summary>
		static CameraApiImplWithvEye()
		{
			explanation = "                    fovHeight -----------------+" + Environment.NewLine +
				"                     fovWidth -------+         |                                                         nrOfPicturesPerTravelDistance --------+" + Environment.NewLine +
				"                       flip y -----+ |         |         +------------------ imageChoiceThing            findFocusBeforeTakePicture ---------+ |" + Environment.NewLine +
				"                       flip x ---+ | |         |         | +---------------- autoBrightnessEnabled       focusDepth ------------------+      | |" + Environment.NewLine +
				"                                 | | |         |         | | +-------------- targetBrightness            fixedFieldOfView ----------+ |      | |" + Environment.NewLine +
				"+-- checksum                     | | |         |         | | |       +------ integrationRegValue    integrationTime [µs] ---+       | |      | |" + Environment.NewLine +
				"|                                | | |         |         | | |       |    +- gains        pixelClockLowResDefault [MHz] -+  |       | |      | |" + Environment.NewLine +
				"|  blue -----------------+       | | |         |         | | |       |    |                subsamplingMode ------------+ |  |       | |      | |" + Environment.NewLine +
				"| green ---------+       |       | | |         |         | | |       |    |                version ------------------+ | |  |       | |      | |" + Environment.NewLine +
				"|   red -+       |       |       | | |         |         | | |       |    |                pixelClockInMHz -------+  | | |  |       | |      | |" + Environment.NewLine +
				"|        |       |       |       | | |         |         | | |       |    |                                       |  | | |  |       | |      | |";
			Trace.WriteLine(string.Format("{0}{1}", typeof(CameraApiImplWithvEye).Name, Utils45.GetNameOfCallingFunction()));
			UpgradeUserSettings();
			Trace.WriteLine("This assembly requires VFU driver v2.1.0; VFU.dll version 1.1.4.0");
			try
			{
				// IsVersion2Installed returns false both for another detected version and when
				// detection itself throws, so either case leads to this report.
				if (!IsVersion2Installed())
				{
					var ex = new VEyeCameraException(string.Format("This version of Windows requires version 2.1.0 of the Visiosens camera drivers. Please install 'VFUDriversx{0}_v2_1_0.msi'",
						Utils.Is64BitOS() ? "64" : "86"), ApplicationErrors.VisiosensDriversVersion2Required);
					ex.ErrorSeverity = ErrorSeverity.Critical;
					ex.ShowInMessageBox = true;
					Utils.ReportError(ex);
				}
			}
			catch (Exception e)
			{
				Utils.HandleException(e);
			}
		}

		/// <summary>
		/// Chooses BGR24 streaming when ReverseColors is set in the user settings; otherwise the
		/// field's RGB24 default stays.
		/// </summary>
		public CameraApiImplWithvEye()
		{
			if (ReverseColors)
				streamingFormat = VfImageFormat.Bgr24;
			currentBuildNumber = Assembly.GetAssembly(GetType()).GetName().Version.Build;
		}

		/// <summary>
		/// Rejects a null device, and rejects a NotSupportedCameraDeviceDriver with a critical
		/// exception naming the installer for the running OS bitness. Otherwise it sets neutral
		/// defaults: binning 1, auto brightness off, target brightness 0.5, unit white balance and
		/// HalfSum subsampling. Initialize later overwrites these from the camera and from flash.
		/// </summary>
		public CameraApiImplWithvEye(IVFUCam vfuCam)
			: this()
		{
			if (vfuCam is null)
				throw new ArgumentException("vfuCam");
			ZoomFactorValue = ZoomFactorValues.BinningFactor1;
			AutoBrightnessEnabled = false;
			TargetBrightnessValue = .5;

			if (vfuCam is NotSupportedCameraDeviceDriver)
			{
				uint cameraDriverVersion;
				((NotSupportedCameraDeviceDriver)vfuCam).CamDeviceDriverVersionGet(out cameraDriverVersion);
				Trace.WriteLine(string.Format("cameraDriverVersion = {0:X4}", cameraDriverVersion));
				StringBuilder sb = new StringBuilder();
				sb.AppendFormat("The device driver for the Visiosens camera has version {0:X4} which is not supported. ", cameraDriverVersion);
				sb.Append("Please uninstall the previous driver and then install ");
				if (Utils.Is64BitOS())
					sb.Append("VFUDriverx64_v2_1_0.msi");
				else
					sb.Append("VFUDriverx86_v2_1_0.msi");
				VEyeCameraException ex = new VEyeCameraException(sb.ToString(), ApplicationErrors.VisiosensDriversUnsupportedVersion);
				ex.ErrorSeverity = ErrorSeverity.Critical;
				ex.ShowInMessageBox = true;
				throw ex;
			}
			// The wrapper's out value is stored as CameraName.
			camera = new vEyeCameraWithLogging(vfuCam, out var error);
			CameraName = error;
			WhiteBalanceFactors = new WhiteBalanceFactors();
			WhiteBalanceFactors.RedFactor = 1.0;
			WhiteBalanceFactors.GreenFactor = 1.0;
			WhiteBalanceFactors.BlueFactor = 1.0;
			SubsamplingMode = SubsamplingMode.HalfSum;
			// Created unsignalled; TakePicture resets it before each request and
			// ImageCallbackMethod sets it once it has stored the requested frame.
			waitBitmapArrived = new ManualResetEvent(false);
		}

		/// <summary>
		/// Must run before most other members, because it fills ImageFormats, MyGainInfos and the
		/// parameter ranges. The order is: trace the system summary, read identity data, read flash
		/// banks 0 to 3, query the maximum resolution and the image formats, then send parameters,
		/// check white balance and start streaming.
		/// </summary>
		public void Initialize(CancellationToken cancellationToken)
		{
			#region init complete system
			// The flag keeps the summary from being traced again once it has been written. A
			// NotSupportedException from the device info query becomes a critical driver-mismatch
			// exception.
			if (!systemSummaryReported)
			{
				Trace.WriteLine(Utils.Separator2);
				Trace.WriteLine(String.Format("System summary as reported by '{0}':", GetType().Name));
				try
				{
					Trace.WriteLine(OperationDeviceInfo2a(camera.DataProcessingTarget));
				}
				catch (NotSupportedException nse)
				{
					var ex = new VEyeCameraException("Probably Visiosens camera driver 1.0.2 has been installed but the Sigma expects a newer version",
						ApplicationErrors.VisiosensDriversMismatch, nse);
					ex.ErrorSeverity = ErrorSeverity.Critical;
					throw ex;
				}
				Trace.WriteLine(Utils.Separator2);
				systemSummaryReported = true;
			}
			#endregion

			#region read non-flash parameters
			camera.CameraNameGet(out var cameraName);
			Name = cameraName;
			camera.CamIdGet(out var idInt);
			Id = idInt;
			// Serial-number reads are retried up to three times on InternalException.
			SerialNumber = GetSerialNumberWithRetries();
			camera.CameraInfoCameraTypeGet(out var deviceName);
			TypeInfo = deviceName;
			try
			{
				// Each optional feature is first probed with an overload that yields a success
				// flag, and only then read with the value-returning overload. The same pattern is
				// used below for the hardware version and for asynchronous transfer.
				camera.CameraInfoFirmwareVersionGet(deviceName, out var success);
				if (success)
				{
					camera.CameraInfoFirmwareVersionGet(out var version);
					SoftwareVersion = version;
				}
				// cameraType is deduced from the serial number and firmware version; SanityCheck
				// later skips its field-of-view check for simulated cameras.
				cameraType = TryDeduceCameraType(SerialNumber, SoftwareVersion);
				// Setting all LEDs of ledTarget to Broadband doubles as a probe: its out flag says
				// whether the lighting output exists, and HasBackSideConnector then narrows that
				// result.
				camera.LedModeSet(ledTarget, LedMode.Broadband, LedMode.Broadband, LedMode.Broadband,
					LedMode.Broadband, out backsideConnectorSupported);
				if (backsideConnectorSupported)
					backsideConnectorSupported = HasBackSideConnector();
				camera.CameraInfoHardwareVersionGet("", out success);
				if (success)
				{
					try
					{
						camera.CameraInfoHardwareVersionGet(out var hw);
					}
					catch (NotSupportedException nse)
					{
						Utils.HandleExpectedException(nse);
					}
				}
				// Asynchronous image transfer is switched on, and read back only when the set
				// reported success.
				camera.AsynchronousImageTransferSet(true, out success);
				if (success)
				{
					camera.AsynchronousImageTransferGet(out var val);
				}
			}
			catch (NotSupportedException e)
			{
				// A NotSupportedException from any of these optional queries is treated as
				// expected, and the queries after it in this block are skipped.
				Utils.HandleExpectedException(e);
			}

			// read UserStrings from flash
			try
			{
				// Banks 0 to 2 hold free text exposed as UserString1 to UserString3. Bank 3 holds
				// the camera parameters, parsed with checksum checking and up to three attempts,
				// and its raw text is traced under the column legend.
				camera.UserFlashGet(UserFlashBank.Bank0, out var bank0Text);
				UserString1 = bank0Text;
				camera.UserFlashGet(UserFlashBank.Bank1, out var bank1Text);
				UserString2 = bank1Text;
				camera.UserFlashGet(UserFlashBank.Bank2, out var bank2Text);
				UserString3 = bank2Text;

				// read camera parameters
				cameraParameters = UserFlashGetCheckedWithRetries(UserFlashBank.Bank3, out var bank3Text);
				var sb = new StringBuilder();
				sb.AppendLine(explanation);
				sb.Append(bank3Text);
				Trace.WriteLine(sb.ToString());
				UserString4 = bank3Text;
			}
			catch (ReadingFlashUnReliableException e)
			{
				// Read failures are reported but not rethrown, so initialization continues.
				// cameraParameters then keeps its earlier value, and
				// SetCameraParametersToDefaultsInEeprom does nothing while it is null.
				Utils.HandleException(e);
			}
			catch (FormatException fe)
			{
				Utils.ReportError(new VEyeCameraException(string.Format("The parameters of camera '{0}' S/N '{1}' cannot be read. Please check the camera parameters",
					Id, SerialNumber), ApplicationErrors.CameraFlashReadUnreliable2, fe));
			}
			catch (InternalException ie)
			{
				Utils.ReportError(new VEyeCameraException(string.Format("The parameters of camera '{0}' S/N '{1}' cannot be read. Please restart the Sigma application",
					Id, SerialNumber), ApplicationErrors.CameraFlashReadUnreliable3, ie));
			}
			Trace.Assert(true);
			#endregion

			#region some non-flash initializations
			// Asked before any ROI has been set, the camera reports its full sensor size, from
			// which the list of selectable image formats is built.
			GetResolutionMax(out maxCameraResolutionWidth, out maxCameraResolutionHeight);
			ImageFormats = ImageFormat.GetImageFormats(maxCameraResolutionWidth, maxCameraResolutionHeight);
			Trace.WriteLine("Available image formats on camera with S/N '" + SerialNumber + "':");
			Trace.WriteLine(ImageFormat.ToString(ImageFormats));
			#endregion

			#region set parameters
			// Sending parameters indexes ImageFormats, so it must follow the format query;
			// Activate comes last so lights and stream start with those parameters in place.
			SendCameraParameters();
			CheckCameraParameters();
			Activate();
			#endregion
		}

		/// <summary>
		/// Wraps each image format together with the maximum field of view. Throws an informational
		/// exception if Initialize has not yet filled ImageFormats.
		/// </summary>
		internal List<SimplifiedImageFormats> GetSimplifiedImageFormats()
		{
			if (ImageFormats is null)
			{
				var ex = new VEyeCameraException(string.Format("Camera '{0}' has not been initialized", CameraName), ApplicationErrors.CameraNotInitialized);
				ex.ErrorSeverity = ErrorSeverity.Informational;
				throw ex;
			}
			var imageFormats = new List<SimplifiedImageFormats>();
			foreach (var imageFormat in ImageFormats)
				imageFormats.Add(new SimplifiedImageFormats(imageFormat, FovWidthMax, FovHeightMax));
			return imageFormats;
		}

		/// <summary>
		/// Applies the parameter strings last read from flash to this object's properties by
		/// decoding them. Nothing happens when none were read, and decoding errors are handled
		/// instead of thrown.
		/// </summary>
		private void SetCameraParametersToDefaultsInEeprom()
		{
			if (!(cameraParameters is null))
			{
				try
				{
					DecodeCameraParameters(cameraParameters);
				}
				catch (Exception e)
				{
					Utils.HandleException(e);
				}
			}
		}

		/// <summary>
		/// Order matters: current camera values are read first so ranges and gain entries exist,
		/// the flash parameters then override the properties, and only afterwards are flip, white
		/// balance and exposure written back to the camera.
		/// </summary>
		private void SendCameraParameters()
		{
			ReadCurrentlyActiveCameraParameters();
			SetCameraParametersToDefaultsInEeprom();
			SetFlipValues();
			SetWhiteBalance();
			ApplyExposureParameters(AutoBrightnessEnabled, TargetBrightnessValue, MyGainInfos, ImageChoiceIndex, SubsamplingMode, IntegrationTime);
		}
		/// <summary>
		/// Activate and DeActivate mirror each other: lights, stream and the frame-rate stopwatch
		/// are started together and stopped together. ResetPixelClock runs after StartStreaming, so
		/// a changed pixel clock marks the next frame drop to be ignored.
		/// </summary>
		private void Activate()
		{
			SetupLights();
			StartStreaming();
			ResetPixelClock();
			stopwatch.Start();
		}
		private void DeActivate()
		{
			StopStreaming();
			TeardownLights();
			stopwatch.Stop();
		}
		#endregion

		/// <summary>
		/// Finding the field of view needs enough of the sensor: at least half of it in both
		/// directions without skipping, or the full sensor with a skip factor of at most 2.
		/// Example: factors 0.5 and 0.5 with skip 1 pass; factors 1 and 1 with skip 4 fail.
		/// </summary>
		public bool CheckConditionsForFindingFoV()
		{
			var imageFormat = ImageFormats[ImageChoiceIndex];
			if (imageFormat.FactorX >= .5 && imageFormat.FactorY >= .5 && imageFormat.SkipFactor == 1 ||
				(imageFormat.FactorX == 1.0 && imageFormat.FactorY == 1.0 && imageFormat.SkipFactor <= 2))
				return true;
			return false;
		}

		/// <summary>
		/// x and y are the measured field of view in metres for the current format. Dividing by the
		/// format factor gives the full-sensor values; e.g. 0.004 m at FactorX 0.5 stores
		/// FovWidthMax 0.008 m. The values are saved to flash before FoV is updated for display.
		/// </summary>
		public void StoreMaxFoV(double x, double y)
		{
			Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}({1:F1} [mm], {2:F1} [mm])", Utils45.GetNameOfCallingFunction(), 1000.0 * x, 1000.0 * y));

			var imageFormat = ImageFormats[ImageChoiceIndex];
			FovWidthMax = x / imageFormat.FactorX; // delta in [m] !! (to be saved as FovWidthMax)
			FovHeightMax = y / imageFormat.FactorY;
			// and save to flash
			SaveCameraParametersToFlash();
			FoV = new System.Windows.Point(x, y); // now also show it on screen
		}

		#region whitebalance, camera image size, pixelclock, integrationtime, flip x and y, skip

		/// <summary>
		/// Maps the two flip flags onto the single flip mode the camera accepts.
		/// </summary>
		internal void SetFlipValues()
		{
			if (FlipX && FlipY)
				camera.FlipImageSet(FlipMode.Both);
			else if (FlipX)
				camera.FlipImageSet(FlipMode.HorizontalFlip);
			else if (FlipY)
				camera.FlipImageSet(FlipMode.VerticalFlip);
			else
				camera.FlipImageSet(FlipMode.None);
		}

		/// <summary>
		/// Writes the stored factors and enables white balance; the factors read back are used only
		/// for verbose tracing.
		/// </summary>
		private void SetWhiteBalance()
		{
			camera.WhiteBalanceFactorsSet(WhiteBalanceFactors);
			camera.WhiteBalanceStatusSet(true);
			camera.WhiteBalanceFactorsGet(out var whiteBalanceFactor);
			Trace.WriteLineIf(tsLog.TraceVerbose, string.Format("WhiteBalanceFactors = '{0}'", whiteBalanceFactor.ExtendedToString()));
		}

		// sets white balance factors to 1.0 to be able to take an unscaled image, then calculates the new whitebalance. user may then apply the new white balance factors.
		internal void CalculateAndSetWhiteBalance()
		{
			// 1. set whitebalance factors to 1
			camera.WhiteBalanceFactorsSet(new WhiteBalanceFactors() { RedFactor = 1.0, GreenFactor = 1.0, BlueFactor = 1.0 });
			// 2. calculate whitebalance 
			WhiteBalanceFactors = CalculateWhiteBalance();
			// 3. set whitebalance factors
			camera.WhiteBalanceFactorsSet(WhiteBalanceFactors);
		}

		/// <summary>
		/// Grabs one frame with hardware white balance switched off, so the raw colour ratios are
		/// measured, and then switches it on again. The returned factors are normalized red, green
		/// and blue factors computed from that single frame; the caller decides whether to apply
		/// them.
		/// </summary>
		private WhiteBalanceFactors CalculateWhiteBalance()
		{
			bool isEnabled;
			camera.WhiteBalanceStatusGet(out isEnabled);
			if (isEnabled) // <== if currently enabled whitebalance is not disabled we will calculate the same value each time.
				camera.WhiteBalanceStatusSet(false);
			// Uses the streaming format so the captured image has the same channel order as the
			// stream.
			var imageFormat = streamingFormat;
			camera.ImageGet(imageFormat, out var image);
			camera.WhiteBalanceStatusSet(true);

			Trace.WriteLine($"WhiteBalance.CalculateWhiteBalanceRgbFactors(vfImage with image format = {image.ImageFormat}, normalize: true);");
			var factors = WhiteBalance.CalculateWhiteBalanceRgbFactors(image, true);
			return new WhiteBalanceFactors() { RedFactor = factors[0], GreenFactor = factors[1], BlueFactor = factors[2] };
		}
		#endregion

		#region camera parameters
		/// <summary>
		/// Each Initialize call queries the camera's range for one feature and returns whether it
		/// exists; the current value is read only for features that exist. Gains are always
		/// initialised, which creates MyGainInfos for the flash decoder.
		/// </summary>
		private void ReadCurrentlyActiveCameraParameters()
		{
			if (InitializeAutoBrightness())
				ReadAutoBrightness();
			if (InitializePixelClock())
				ReadPixelClock();
			if (InitializeIntegrationTime())
				ReadIntegrationTime();
			InitializeGains();
			ReadGains();
		}

		/// <summary>
		/// Decodes with the number of supported gains so the gain block inside the list is sized
		/// correctly, then copies every decoded value into the properties. MyGainInfos must exist,
		/// and ZoomFactorValue is taken from the chosen image format, so ImageFormats must be
		/// filled too.
		/// </summary>
		private void DecodeCameraParameters(string[] cameraParameters)
		{
			var nrGainInfoValues = GetCountSupportedGainInfos();
			DecodeCameraParameters(cameraParameters, nrGainInfoValues, out var whiteBalanceFactors,
				out var flipX, out var flipY, out var fovWidthMax, out var fovHeightMax,
				out var imageChoiceIndex, out var autoBrightnessEnabled,
				out var targetBrightnessValue, out var integrationRegValue,
				out var subsamplingMode, out var gainInfoValues,
				out var pixelClockHighResDefaultInMHz,
				out var pixelClockLowResDefaultInMHz, out var integrationTime, out var fixedFieldOfView, out var focusDepth,
				out var findFocusBeforeTakePicture, out var nrOfPicturesPerFocusDepthDistance, out var travelDistanceFindFocus,
				out var fitImage, out var allowShowToolOverlay, out var showToolOverlay);

			WhiteBalanceFactors = whiteBalanceFactors;
			FlipX = flipX;
			FlipY = flipY;
			FovWidthMax = fovWidthMax;
			FovHeightMax = fovHeightMax;
			ImageChoiceIndex = imageChoiceIndex;
			ZoomFactorValue = (ZoomFactorValues)ImageFormats[imageChoiceIndex].ZoomFactor;
			AutoBrightnessEnabled = autoBrightnessEnabled;
			TargetBrightnessValue = targetBrightnessValue;
			IntegrationRegValue = integrationRegValue;
			SubsamplingMode = subsamplingMode;
			CopyGainInfo(gainInfoValues);
			this.PixelClockHighResDefaultInMHz = (byte)pixelClockHighResDefaultInMHz;
			this.PixelClockLowResDefaultInMHz = (byte)pixelClockLowResDefaultInMHz;
			IntegrationTime = integrationTime;
			FixedFieldOfView = fixedFieldOfView;
			FocalDepth = focusDepth;
			FindFocusBeforeTakePicture = findFocusBeforeTakePicture;
			NrOfPicturesPerTravelDistance = nrOfPicturesPerFocusDepthDistance;
			TravelDistanceFindFocus = travelDistanceFindFocus;
			FitImage = fitImage;
			AllowShowToolOverlay = allowShowToolOverlay;
			ShowToolOverlay = showToolOverlay;
		}

		/// <summary>
		/// All three factors still at exactly 1.0 means no calibration was stored, so a
		/// possible-error report is raised while initialization continues.
		/// </summary>
		private void CheckCameraParameters()
		{
			if (WhiteBalanceFactors.RedFactor == 1.0 &&
				WhiteBalanceFactors.GreenFactor == 1.0 &&
				WhiteBalanceFactors.BlueFactor == 1.0)
			{
				var ex = new VEyeCameraException(String.Format("Camera '{0}' white balance has not been corrected", SerialNumber), ApplicationErrors.WhiteBalanceNotSet);
				ex.ErrorSeverity = ErrorSeverity.PossibleError;
				Utils.ReportError(ex);
			}
		}

		/// <summary>
		/// Interface entry point; saves in the list format of the running build.
		/// </summary>
		public void SaveCameraParametersToBuiltInStorage()
		{
			SaveCameraParametersToFlash();
		}

		internal void SaveCameraParametersToFlash()
		{
			SaveCameraParametersToFlash(currentBuildNumber);
		}

		/// <summary>
		/// Saves to flash in the list format for buildToSaveFor. It checks focus parameters, backs
		/// up the current bank text to a timestamped file, encodes, compares with what flash holds,
		/// and writes only when they differ. FoV is realigned with FovWidthMax and FovHeightMax on
		/// every path that returns normally, including when nothing was written.
		/// </summary>
		internal void SaveCameraParametersToFlash(int buildToSaveFor)
		{
			Utils45.LogFunctionCall(this, nameof(SaveCameraParametersToFlash));
			CheckParametersFocusSpeed();
			// The backup name combines the serial number and the current time, so earlier backups
			// are kept.
			var s = "Visiosens_" + SerialNumber + "_" + Utils.FormatDateTimeForFileName(DateTime.Now) + ".txt";
			BackupToFile(Path.Combine(Utils.BaseDir, "AutomaticBackups", s));
			var strings = encodeCameraParameters(buildToSaveFor, WhiteBalanceFactors,
				FlipX, FlipY, FovWidthMax, FovHeightMax,
				ImageChoiceIndex, AutoBrightnessEnabled, TargetBrightnessValue,
				IntegrationRegValue, SubsamplingMode, MyGainInfos,
				PixelClockHighResDefaultInMHz, PixelClockLowResDefaultInMHz, IntegrationTime, FixedFieldOfView,
				FocalDepth, FindFocusBeforeTakePicture, NrOfPicturesPerTravelDistance, TravelDistanceFindFocus,
				FitImage, AllowShowToolOverlay, ShowToolOverlay);
			string[] oldStrings = null;
			try
			{
				// Reads the stored list without checksum reports and updates cameraParameters to
				// the new list before the write below. If reading fails, the error is handled and
				// oldStrings stays null for the comparison.
				oldStrings = UserFlashGetCheckedWithRetries(bankParameters, out var parametersText, true);
				cameraParameters = strings.ToArray(); // sets new cameraParameters as well.
				UserString4 = parametersText;
			}
			catch (Exception e)
			{
				Utils.HandleException(e);
			}

			// The stored text is the checksum followed by the parameter list, all joined by
			// commas. Build 6011 and earlier need the old checksum, which only a 32-bit process
			// computes; in 64-bit mode the save is refused and reported. Later builds get a
			// platform-independent checksum written as eight hexadecimal digits.
			if (!Utils.ArraysEqual(oldStrings, strings.ToArray()))
			{
				var toSave = new List<string>();
				if (buildToSaveFor <= build6011)
				{
					if (Utils.IsRunningIn64BitMode()) // for builds <= build6011 saving camera configuration (strings) is only allowed from 32 bit mode version of the application
					{
						var ex = new VEyeCameraException("We cannot save camera configuration in a formwat suitable for builds <= 6011 from 64 bit mode. Switch to a 32 bit mode version of the application", ApplicationErrors.CameraConfigSave64Bit);
						ex.ShowInMessageBox = true;
						Utils.ReportError(ex);
						MakeFovMatchFovMax();
						return;
					}
					else // 32 bit version: calculate the old checksum
					{
						var checksum2210 = Utils.CalculateChecksumWithAlgorithmUsedBy32BitCodePriorTo20200311(strings.ToArray(), 0);
						toSave.Add(checksum2210.ToString());
					}
				}
				else
				{
					var checksum2231 = UtilsChecksum.CalculateChecksumPlatformIndependent(strings.ToArray(), 0);
					toSave.Add(checksum2231.ToString("X08"));
				}
				toSave.AddRange(strings);
				var valueToSave = string.Join(",", toSave);
				// UserFlashSetVerified rejects text longer than the bank allows before anything is
				// written.
				UserFlashSetVerified(bankParameters, valueToSave);
			}
			MakeFovMatchFovMax();
		}

		/// <summary>
		/// FoV is FovWidthMax and FovHeightMax scaled by the current format's factors; e.g. factor
		/// 0.5 and FovWidthMax 0.008 m give FoV.X 0.004 m. Returns silently before Initialize has
		/// filled ImageFormats.
		/// </summary>
		private void MakeFovMatchFovMax()
		{
			if (ImageFormats is null)
				return;
			var imageFormat = ImageFormats[ImageChoiceIndex];
			if (imageFormat is null)
				return;
			this.FoV = new System.Windows.Point() { X = imageFormat.FactorX * FovWidthMax, Y = imageFormat.FactorY * FovHeightMax };
		}

		/// <summary>
		/// Parses the comma-separated flash list by position with a running index. Eleven base
		/// fields plus the gain block form the basic layout; later fields are read only when both
		/// the stored version and the list length allow it, so older, shorter lists decode with
		/// defaults for missing fields. Fewer than 10 entries, or a number that does not parse, end
		/// in a possible-error VEyeCameraException.
		/// </summary>
		internal void DecodeCameraParameters(string[] strings, int nrGainInfoValues, out WhiteBalanceFactors whiteBalanceFactors,
			out bool flipX, out bool flipY, out double fovWidthMax, out double fovHeightMax,
			out int imageChoiceIndex, out bool autoBrightnessEnabled,
			out double targetBrightnessValue, out int integrationRegValue,
			out SubsamplingMode subsamplingMode, out List<double> gainInfoValues,
			out int pixelClockHighResDefaultInMHz,
			out int pixelClockLowResDefaultInMHz, out double integrationTime, out bool fixedFieldOfView,
			out double focusDepth, out bool findFocusBeforeTakePicture,
			out int nrOfPicturesPerFocusDepthDistance, out double travelDistanceFindFocus,
			out bool fitImage, out bool allowShowToolOverlay, out bool showToolOverlay)
		{
			// Fields that older layouts lack start from the current property values or false, so
			// decoding an old list keeps what this object already has.
			focusDepth = this.FocalDepth;
			findFocusBeforeTakePicture = this.FindFocusBeforeTakePicture;
			nrOfPicturesPerFocusDepthDistance = this.NrOfPicturesPerTravelDistance;
			travelDistanceFindFocus = this.TravelDistanceFindFocus;
			fitImage = false;
			allowShowToolOverlay = false;
			showToolOverlay = false;

			try
			{
				// Defaults for fields added in later layouts: HalfSum subsampling and 0.020 s
				// integration time.
				if (strings.Length >= 10)
				{
					var counter = 0;
					subsamplingMode = SubsamplingMode.HalfSum;
					integrationTime = 0.020;
					whiteBalanceFactors = new WhiteBalanceFactors()
					{
						RedFactor = double.Parse(strings[counter++], CultureInfo.InvariantCulture),
						GreenFactor = double.Parse(strings[counter++], CultureInfo.InvariantCulture),
						BlueFactor = double.Parse(strings[counter++], CultureInfo.InvariantCulture),
					};
					flipX = BoolFromOneOrZero(strings[counter++]);
					flipY = BoolFromOneOrZero(strings[counter++]);
					fovWidthMax = double.Parse(strings[counter++], CultureInfo.InvariantCulture);
					fovHeightMax = double.Parse(strings[counter++], CultureInfo.InvariantCulture);
					// The image-choice entry is read only when the list has at least 11 plus the
					// gain count entries; otherwise the format index defaults to 1. Example with 3
					// gains: a list of 14 entries includes it, one of 13 does not.
					if (strings.Length >= 11 + nrGainInfoValues)
					{
						var imageChoiceThing = int.Parse(strings[counter++]);
						imageChoiceIndex = ZoomfactorStuff.ImageChoiceThingToIndex2ImageChoice(imageChoiceThing);
					}
					else
						imageChoiceIndex = 1; // binning 1
					autoBrightnessEnabled = BoolFromOneOrZero(strings[counter++]);
					targetBrightnessValue = double.Parse(strings[counter++], CultureInfo.InvariantCulture);
					integrationRegValue = int.Parse(strings[counter++]);
					gainInfoValues = new List<double>();
					for (var i = 0; i < nrGainInfoValues; i++)
						gainInfoValues.Add(double.Parse(strings[counter++], CultureInfo.InvariantCulture));
					if (strings.Length >= 12 + nrGainInfoValues)
						pixelClockHighResDefaultInMHz = int.Parse(strings[counter++]);
					else
						pixelClockHighResDefaultInMHz = PixelClockHighResDefaultInMHz;
					// When the list has no separate low-res clock, the low-res default copies the
					// high-res one.
					pixelClockLowResDefaultInMHz = pixelClockHighResDefaultInMHz;
					// Lists without a version number decode as version 0, which skips every nested
					// optional field below.
					var version = 0;
					if (strings.Length >= 13 + nrGainInfoValues)
						version = int.Parse(strings[counter++]);
					fixedFieldOfView = FixedFieldOfView;
					// Each nesting level pairs a minimum version with a minimum length, so a field
					// is read only if the writer knew about it and actually stored it. Times and
					// distances were stored multiplied by 1e6 and are divided back here; e.g.
					// 20000.0 becomes an integration time of 0.02.
					if (version >= 2 && strings.Length >= 14 + nrGainInfoValues)
					{
						var subsamplingModeFromString = int.Parse(strings[counter++]);
						subsamplingMode = (SubsamplingMode)subsamplingModeFromString; // cast OK
						if (version >= 3 && strings.Length >= 16 + nrGainInfoValues)
						{
							pixelClockLowResDefaultInMHz = int.Parse(strings[counter++]);
							integrationTime = double.Parse(strings[counter++], CultureInfo.InvariantCulture) / 1.0e6;
							if (version >= 4 && strings.Length >= 17 + nrGainInfoValues)
							{
								fixedFieldOfView = BoolFromOneOrZero(strings[counter++]);
								if (version >= 5 && strings.Length >= 18 + nrGainInfoValues)
								{
									focusDepth = double.Parse(strings[counter++], CultureInfo.InvariantCulture) / 1.0e6;
									// Without a stored travel distance it defaults to twice the
									// focus depth; version 7 lists override this.
									travelDistanceFindFocus = 2 * focusDepth;
									if (version >= 6 && strings.Length >= 20 + nrGainInfoValues)
									{
										findFocusBeforeTakePicture = BoolFromOneOrZero(strings[counter++]);
										nrOfPicturesPerFocusDepthDistance = int.Parse(strings[counter++]);
										if (version >= 7 && strings.Length >= 21 + nrGainInfoValues)
										{
											travelDistanceFindFocus = double.Parse(strings[counter++], CultureInfo.InvariantCulture) / 1.0e6;
											// The three overlay flags follow the version 7 fields
											// without a new version number, so they are detected
											// by list length alone.
											if (strings.Length >= 24 + nrGainInfoValues)
											{
												fitImage = BoolFromOneOrZero(strings[counter++]);
												allowShowToolOverlay = BoolFromOneOrZero(strings[counter++]);
												showToolOverlay = BoolFromOneOrZero(strings[counter++]);
											}
										}
									}
								}
							}
						}
					}
				}
				else
				{
					// A list of fewer than 10 entries cannot hold the base fields.
					var ex = new VEyeCameraException(string.Format("Camera '{0}' has not enough information stored ('{1}'). Please verify the camera parameters", CameraName, strings),
						ApplicationErrors.NotEnoughCameraParameters);
					ex.ErrorSeverity = ErrorSeverity.PossibleError;
					throw ex;
				}
			}
			catch (FormatException fe)
			{
				// Only FormatException is wrapped here; other exceptions reach the caller
				// unchanged.
				var ex = new VEyeCameraException(string.Format("Camera '{0}' has no valid parameters stored ('{1}'). Please verify the camera parameters", CameraName, strings),
					ApplicationErrors.NotValidCameraParameters, fe);
				ex.ErrorSeverity = ErrorSeverity.PossibleError;
				throw ex;
			}
		}

		/// <summary>
		/// Stored flags are integers; any non-zero value is true, and a non-numeric entry throws
		/// FormatException, which the decoder wraps.
		/// </summary>
		private static bool BoolFromOneOrZero(string s)
		{
			return int.Parse(s) != 0;
		}

		/// <summary>
		/// Collects the values of supported gains only, so their count matches what
		/// DecodeCameraParameters expects from GetCountSupportedGainInfos. Build 5261 receives the
		/// short legacy layout with a fixed binning-1 zoom entry and the low-res clock as its only
		/// clock; every other build gets the full version 7 layout.
		/// </summary>
		private static List<string> encodeCameraParameters(int buildToSaveFor,
			WhiteBalanceFactors whiteBalanceFactors, bool flipX, bool flipY, double fovWidthMax, double fovHeightMax,
			int imageChoiceIndex, bool autoBrightnessEnabled, double targetBrightnessValue,
			int integrationRegValue, SubsamplingMode subsamplingMode, IList<MyGainInfo> myGainInfos,
			int pixelClockHighResDefaultInMHz, int pixelClockLowResDefaultInMHz, double integrationTime, bool fixedFieldOfView,
			double focusDepth, bool findFocusBeforeTakePicture, int nrOfPicturesPerTravelDistance,
			double travelDistanceFindFocus, bool fitImage, bool allowShowToolOverlay, bool showToolOverlay)
		{
			// MyGainInfos is null until InitializeGains has run; this exception type is handled as
			// expected in Dispose.
			if (myGainInfos is null)
				throw new CannotEncodeCameraParametersException("Possibly the camera has not yet been activated");
			var gainInfoValues = new List<double>();
			foreach (var myGainInfo in myGainInfos)
			{
				if (myGainInfo.Supported)
					gainInfoValues.Add(myGainInfo.Value);
			}

			if (buildToSaveFor == build5261)
			{
				var dummyZoomFactor1 = ZoomFactorValues.BinningFactor1; // for the default case BEFORE the use of ZOOMFACTOR
				return encodeCameraParameters_Build_5_4_5261(whiteBalanceFactors,
					flipX, flipY, fovWidthMax, fovHeightMax,
					dummyZoomFactor1,
					autoBrightnessEnabled, targetBrightnessValue,
					integrationRegValue, gainInfoValues,
					pixelClockLowResDefaultInMHz /* pixelClockInMHz */);
			}
			return encodeCameraParameters(whiteBalanceFactors,
				flipX, flipY, fovWidthMax, fovHeightMax,
				imageChoiceIndex, autoBrightnessEnabled, targetBrightnessValue,
				integrationRegValue, subsamplingMode, gainInfoValues,
				pixelClockHighResDefaultInMHz, pixelClockLowResDefaultInMHz, integrationTime, fixedFieldOfView,
				focusDepth, findFocusBeforeTakePicture, nrOfPicturesPerTravelDistance, travelDistanceFindFocus,
				fitImage, allowShowToolOverlay, showToolOverlay);
		}

		/// <summary>
		/// Writes the version 7 layout that DecodeCameraParameters reads back: colour factors and
		/// brightness with 5 decimals, field of view with 7, times and distances multiplied by 1e6
		/// with 1 decimal, flags as 1 or 0. With a non-fixed field of view both maxima are written
		/// as 1.0.
		/// </summary>
		internal static List<string> encodeCameraParameters(WhiteBalanceFactors whiteBalanceFactors,
			bool flipX, bool flipY, double fovWidthMax, double fovHeightMax,
			int imageChoiceIndex, bool autoBrightnessEnabled, double targetBrightnessValue,
			int integrationRegValue, SubsamplingMode subsamplingMode, IList<double> gainInfoValues,
			int pixelClockHighResDefaultInMHz, int pixelClockLowResDefaultInMHz, double integrationTime, bool fixedFieldOfView,
			double focusDepth, bool findFocusBeforeTakePicture, int nrOfPicturesPerTravelDistance,
			double travelDistanceFindFocus, bool fitImage, bool allowShowToolOverlay, bool showToolOverlay)
		{

			// This only changes the encoded values; the caller's FovWidthMax and FovHeightMax are
			// not touched.
			if (!fixedFieldOfView)
			{
				fovWidthMax = 1.0;
				fovHeightMax = 1.0;
			}
			List<string> strings = new List<string>();
			strings.Add(whiteBalanceFactors.RedFactor.ToString("F5", CultureInfo.InvariantCulture));
			strings.Add(whiteBalanceFactors.GreenFactor.ToString("F5", CultureInfo.InvariantCulture));
			strings.Add(whiteBalanceFactors.BlueFactor.ToString("F5", CultureInfo.InvariantCulture));
			strings.Add(flipX ? "1" : "0");
			strings.Add(flipY ? "1" : "0");
			strings.Add(fovWidthMax.ToString("F7", CultureInfo.InvariantCulture));
			strings.Add(fovHeightMax.ToString("F7", CultureInfo.InvariantCulture));
			// The image-choice index is stored through the ZoomfactorStuff mapping and turned back
			// by ImageChoiceThingToIndex2ImageChoice when decoding.
			var imageChoiceThing = ZoomfactorStuff.ImageChoiceToIndex2ImageChoiceThing(imageChoiceIndex);
			strings.Add(imageChoiceThing.ToString());
			strings.Add(autoBrightnessEnabled ? "1" : "0");
			strings.Add(targetBrightnessValue.ToString("F5", CultureInfo.InvariantCulture));
			strings.Add(integrationRegValue.ToString());
			if (gainInfoValues is null)
				throw new NullReferenceException("Cannot encode camera parameters without gain info values");
			if (!(gainInfoValues is null))
			{
				foreach (var gain in gainInfoValues)
					strings.Add(gain.ToString("F5", CultureInfo.InvariantCulture));
			}
			strings.Add(pixelClockHighResDefaultInMHz.ToString());
			// Version 7 lets the decoder reach every optional field; the three flags after the
			// travel distance rely on list length.
			var version = 7;
			strings.Add(version.ToString());
			strings.Add(((int)subsamplingMode).ToString());
			strings.Add(pixelClockLowResDefaultInMHz.ToString());
			strings.Add((1.0E6 * integrationTime).ToString("F1", CultureInfo.InvariantCulture));
			strings.Add(fixedFieldOfView ? "1" : "0");
			strings.Add((1.0E6 * focusDepth).ToString("F1", CultureInfo.InvariantCulture));
			strings.Add(findFocusBeforeTakePicture ? "1" : "0");
			strings.Add(nrOfPicturesPerTravelDistance.ToString());
			strings.Add((1.0E6 * travelDistanceFindFocus).ToString("F1", CultureInfo.InvariantCulture));
			strings.Add(fitImage ? "1" : "0");
			strings.Add(allowShowToolOverlay ? "1" : "0");
			strings.Add(showToolOverlay ? "1" : "0");
			return strings;
		}

		/// <summary>
		/// Legacy layout without version, subsampling, times or overlay flags; the field of view
		/// uses round-trip formatting instead of 7 decimals, and the zoom value is written as its
		/// integer.
		/// </summary>
		internal static List<string> encodeCameraParameters_Build_5_4_5261(WhiteBalanceFactors whiteBalanceFactors,
			bool flipX, bool flipY, double fovWidthMax, double fovHeightMax,
			ZoomFactorValues zoomFactorValue, bool autoBrightnessEnabled, double targetBrightnessValue,
			int integrationRegValue, IList<double> gainInfoValues, int pixelClockInMHz)
		{
			List<string> strings = new List<string>();
			strings.Add(whiteBalanceFactors.RedFactor.ToString("F5", CultureInfo.InvariantCulture));
			strings.Add(whiteBalanceFactors.GreenFactor.ToString("F5", CultureInfo.InvariantCulture));
			strings.Add(whiteBalanceFactors.BlueFactor.ToString("F5", CultureInfo.InvariantCulture));
			strings.Add(flipX ? "1" : "0");
			strings.Add(flipY ? "1" : "0");
			strings.Add(fovWidthMax.ToString("R", CultureInfo.InvariantCulture));
			strings.Add(fovHeightMax.ToString("R", CultureInfo.InvariantCulture));
			strings.Add(((int)zoomFactorValue).ToString());
			strings.Add(autoBrightnessEnabled ? "1" : "0");
			strings.Add(targetBrightnessValue.ToString("F5", CultureInfo.InvariantCulture));
			strings.Add(integrationRegValue.ToString());
			if (gainInfoValues is null)
				throw new NullReferenceException("Cannot encode camera parameters without gain info values");
			if (!(gainInfoValues is null))
			{
				foreach (var gain in gainInfoValues)
					strings.Add(gain.ToString("F5", CultureInfo.InvariantCulture));
			}
			strings.Add(pixelClockInMHz.ToString());
			Utils.ReportProgress("Camera paremeters encoded as 5.4.5261");
			return strings;
		}

		/// <summary>
		/// Returns null both for an empty bank and for the literal text "null", which marks a bank
		/// written before parameters were calculated; otherwise returns the checked parse from
		/// GetCameraParametersChecked.
		/// </summary>
		private string[] UserFlashGetChecked(UserFlashBank bank, out string s, bool skipChecksumReport)
		{
			camera.UserFlashGet(bank, out s);
			if (string.IsNullOrEmpty(s))
				return null;
			if (s == "null") // flash written but camera parameters not yet calculated
			{
				Trace.WriteLine("Camera parameters have never been stored");
				return null;
			}

			return GetCameraParametersChecked(s, skipChecksumReport);
		}

		/// <summary>
		/// A null argument re-applies the flash-stored parameters. Otherwise the bytes are
		/// decompressed, falling back to the raw bytes when they are not compressed data, and read
		/// as XML into the properties. Either way the resulting exposure settings are then applied
		/// to the camera.
		/// </summary>
		public void ApplyExposureParameters(byte[] exposureParameters)
		{
			if (exposureParameters is null)
			{
				SetCameraParametersToDefaultsInEeprom();
				ApplyExposureParameters(AutoBrightnessEnabled, TargetBrightnessValue, MyGainInfos, ImageChoiceIndex, SubsamplingMode, IntegrationTime);
			}
			else
			{

				byte[] uncompressed = exposureParameters;

				try
				{
					uncompressed = UtilsCompress.decompress(exposureParameters);
				}
				catch (InvalidDataException ide)
				{
					Utils.HandleExpectedException(ide, false);
				}

				using (MemoryStream stream = new MemoryStream(uncompressed))
				{
					using (XmlReader reader = XmlReader.Create(stream)) // does not need ReadStartElement and ReadEndElement
						ReadXml(reader);
				}

				ApplyExposureParameters(AutoBrightnessEnabled, TargetBrightnessValue, MyGainInfos, ImageChoiceIndex, SubsamplingMode, IntegrationTime);
			}
		}

		/// <summary>
		/// Counterpart of ApplyExposureParameters(byte[]): the WriteXml output is wrapped in an
		/// ExposureParameters element carrying the type name and then compressed.
		/// </summary>
		public byte[] GetExposureParameters()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (XmlWriter writer = XmlWriter.Create(stream, Utils.MyXmlWriterSettings))
				{
					writer.WriteStartElement("ExposureParameters");
					writer.WriteAttributeString("type", GetType().FullName);
					WriteXml(writer);
					writer.WriteEndElement();
				}
				var compressed = UtilsCompress.compress(stream.ToArray());
				return compressed;
			}
		}

		/// <summary>
		/// With auto brightness on only the target is sent; with it off the stored gains are
		/// written one by one. The image format is then applied without its own clock reset, and
		/// pixel clock and integration time are set from this call's arguments, so the integration
		/// time passed in decides.
		/// </summary>
		private void ApplyExposureParameters(bool autoBrightnessEnabled, double targetBrightnessValue,
			IEnumerable<MyGainInfo> myGainInfos, int imageChoiceIndex, SubsamplingMode subSamplingMode, double integrationTime)
		{
			Trace.WriteLineIf(tsLog.TraceVerbose, String.Format("{0}(autoBrightnessEnabled={1}, targetBrightnessValue={2}, myGainInfos, imageChoiceIndex={3})",
				Utils45.GetNameOfCallingFunction(), autoBrightnessEnabled, targetBrightnessValue, imageChoiceIndex));
			EnableAutoBrightness(autoBrightnessEnabled);
			if (autoBrightnessEnabled)
			{
				camera.AutoBrightnessTargetBrightnessSet(targetBrightnessValue);
			}
			else
			{
				if (!(myGainInfos is null))
				{
					foreach (var myGainInfo in myGainInfos)
						camera.GainSet(myGainInfo.Gain, myGainInfo.Value);
				}
			}
			var imageFormat = ImageFormats[imageChoiceIndex];
			ApplyImageFormat(imageFormat, false); // does not yet call ResetPixelClockAndIntegrationTime, we will do that manually here:
			ResetPixelClockAndIntegrationTime(imageFormat, integrationTime);
		}
		#endregion

		#region gain, light, white balance
		/// <summary>
		/// On configures the LEDs and off switches them off; both do nothing on cameras without a
		/// backside connector, but lightsOn is updated anyway.
		/// </summary>
		public void LightsOn(bool on)
		{
			if (on)
			{
				SetupLights();
				lightsOn = true;
			}
			else
			{
				TeardownLights();
				lightsOn = false;
			}
		}

		public void ToggleLight()
		{
			LightsOn(!lightsOn);
		}

		/// <summary>
		/// Queries six gain channels in a fixed order; unsupported ones are still added with
		/// Supported false. Values start at the camera's defaults and ReadGains then replaces them
		/// with current values. This order is also the order in which supported gains are encoded
		/// to and decoded from flash.
		/// </summary>
		private void InitializeGains()
		{
			var gains = new Gain[] { Gain.Blue, Gain.Green, Gain.Red, Gain.GlobalExternal, Gain.GreenBlue, Gain.GreenRed };
			MyGainInfos = new List<MyGainInfo>();
			bool exists;
			foreach (var gain in gains)
			{
				camera.GainGet(gain, 0.0, out exists, out var gainInfo);
				var info = gainInfo.gainFactor;
				var myGainInfo = new MyGainInfo() { Gain = gain, Supported = exists, Min = info.MinValue, Max = info.MaxValue, Value = info.DefaultValue };
				MyGainInfos.Add(myGainInfo);
			}
		}

		internal void ReadGains()
		{
			foreach (var myGainInfo in MyGainInfos)
			{
				if (myGainInfo.Supported)
				{
					camera.GainGet(myGainInfo.Gain, out double gain);
					myGainInfo.Value = gain;
				}
			}
		}

		/// <summary>
		/// Probes auto-brightness support and stores the target brightness range only when it is
		/// supported.
		/// </summary>
		private bool InitializeAutoBrightness()
		{
			camera.AutoBrightnessTargetBrightnessGet(0.0, out var exists, out var info);
			if (exists)
			{
				TargetBrightnessMinimum = info.TargetBrightness.MinValue;
				TargetBrightnessMaximum = info.TargetBrightness.MaxValue;
			}
			return exists;
		}

		private void ReadAutoBrightness()
		{
			camera.AutoBrightnessEnableGet(out var enabled);
			AutoBrightnessEnabled = enabled;
			camera.AutoBrightnessTargetBrightnessGet(out var val);
			TargetBrightnessValue = val;
		}

		/// <summary>
		/// Writes the enable flag only if the camera's state differs, and when enabling re-sends
		/// TargetBrightnessValue if the camera holds another value. Returns the camera's state from
		/// before the call, not the new one.
		/// </summary>
		public bool EnableAutoBrightness(bool enable)
		{
			camera.AutoBrightnessEnableGet(out var enabled);
			if (enabled != enable)
				camera.AutoBrightnessEnableSet(enable);
			AutoBrightnessEnabled = enable;

			if (enable)
			{
				camera.AutoBrightnessTargetBrightnessGet(out var val);
				if (val != TargetBrightnessValue)
					camera.AutoBrightnessTargetBrightnessSet(TargetBrightnessValue);
			}
			return enabled;
		}

		internal void SetTargetBrightness()
		{
			camera.AutoBrightnessTargetBrightnessSet(TargetBrightnessValue);
		}
		#endregion

		#region pixel clock and integration time
		/// <summary>
		/// Reads the clock range; both the high-res and low-res defaults start at the camera's
		/// single default and are later replaced by decoded flash values.
		/// </summary>
		private bool InitializePixelClock()
		{
			camera.PixelClockGet(0, out var exists, out var info);
			if (exists)
			{
				var mhz = info.FrequencyMHz;
				Trace.WriteLine(string.Format("PixelClock: Supported {0}, {1}", exists, mhz.ExtendedToString()));
				PixelClockMinInMHz = mhz.MinValue;
				PixelClockMaxInMHz = mhz.MaxValue;
				PixelClockHighResDefaultInMHz = mhz.DefaultValue;
				PixelClockLowResDefaultInMHz = mhz.DefaultValue;
			}
			return exists;
		}

		private void ReadPixelClock()
		{
			camera.PixelClockGet(out var val);
			PixelClockCurrentInMHz = val;
		}

		/// <summary>
		/// Uses the IntegrationTimeSet overload that reports support and the register limits; those
		/// limits are the extremes GetMinMaxIntegrationTimes later probes.
		/// </summary>
		private bool InitializeIntegrationTime()
		{
			camera.IntegrationTimeSet(0, out var exists, out var info);
			var integrationReg = info.integrationRegValue;
			Trace.WriteLineIf(tsLog.TraceVerbose, string.Format("Integration time: Supported {0}, {1}", exists, integrationReg.ExtendedToString()));
			if (exists)
			{
				IntegrationValueMin = integrationReg.MinValue;
				IntegrationValueMax = integrationReg.MaxValue;
			}
			return exists;
		}

		/// <summary>
		/// Keeps the register value and the time in seconds in step, reading both from the camera.
		/// </summary>
		internal void ReadIntegrationTime()
		{
			camera.IntegrationTimeGet(out int integrationRegValue);
			IntegrationRegValue = integrationRegValue;
			UpdateIntegrationTime();
		}

		private void UpdateIntegrationTime()
		{
			camera.IntegrationTimeGet(out double integrationTime_micro_secs);
			IntegrationTime = integrationTime_micro_secs / 1.0E6; // is in [s] in Sigma application.
		}

		/// <summary>
		/// Both setters read the camera back afterwards, so IntegrationRegValue and IntegrationTime
		/// hold the camera's value rather than the requested one.
		/// </summary>
		internal void SetIntegrationTime(int regValue)
		{
			camera.IntegrationTimeSet(regValue);
			ReadIntegrationTime();
		}

		internal void SetIntegrationTime(double valueInMicroSec)
		{
			camera.IntegrationTimeSet(valueInMicroSec);
			ReadIntegrationTime();
		}

		/// <summary>
		/// Re-derives the pixel clock from the current format's height and re-sends the current
		/// integration time.
		/// </summary>
		internal void ResetPixelClock()
		{
			ResetPixelClockAndIntegrationTime(ImageFormats[ImageChoiceIndex], IntegrationTime);
		}

		/// <summary>
		/// The clock is set first, then the time converted to microseconds; e.g. 0.02 s is sent as
		/// 20000.
		/// </summary>
		private void ResetPixelClockAndIntegrationTime(ImageFormat imageFormat, double integrationTime)
		{
			var pixelClockInMHz = GetBestPixelClockInMhz(imageFormat.HeightInPixels);
			SetPixelClock(pixelClockInMHz);
			SetIntegrationTime(1.0E6 * integrationTime);
		}

		/// <summary>
		/// Steps down by one megahertz unless the clock is already at its minimum.
		/// </summary>
		private void DecrementPixelClock()
		{
			if (PixelClockCurrentInMHz > PixelClockMinInMHz)
				SetPixelClock(PixelClockCurrentInMHz - 1);
		}

		/// <summary>
		/// Clamps to the camera's range, then skips the call if the clamped value equals the last
		/// one sent. Example with range 5 to 40: a request of 50 is sent as 40, and a later request
		/// of 45 is ignored. A change while streaming marks the next frame drop as expected, and
		/// the current clock is read back.
		/// </summary>
		private void SetPixelClock(int newPixelClockInMHz)
		{
			if (newPixelClockInMHz < PixelClockMinInMHz)
				newPixelClockInMHz = (byte)PixelClockMinInMHz;
			if (newPixelClockInMHz > PixelClockMaxInMHz)
				newPixelClockInMHz = (byte)PixelClockMaxInMHz;
			if (lastPixelClockSent == newPixelClockInMHz)
			{
				Trace.WriteLine(string.Format("{0}({1} [MHz]): ignoring (equals last pixelClock sent)", Utils45.GetNameOfCallingFunction(), newPixelClockInMHz));
				return;
			}
			camera.PixelClockSet((byte)newPixelClockInMHz);
			lastPixelClockSent = newPixelClockInMHz;
			if (IsStreaming)
				ignoreNextFramedrop = true;
			ReadPixelClock();
		}
		#endregion

		#region lights
		/// <summary>
		/// Switches the four LEDs of the lighting target to visible blue. If the camera rejects
		/// this with InternalException, backside connector support is turned off so later light
		/// calls do nothing.
		/// </summary>
		private void SetupLights()
		{
			if (backsideConnectorSupported)
			{
				try
				{
					camera.LedModeSet(ledTarget,
						LedMode.VisibleBlue, LedMode.VisibleBlue, LedMode.VisibleBlue, LedMode.VisibleBlue);
				}
				catch (InternalException ie)
				{
					Utils.HandleExpectedException(ie);
					backsideConnectorSupported = false;
				}
			}
		}
		private void TeardownLights()
		{
			if (backsideConnectorSupported)
			{
				camera.LedModeSet(ledTarget, LedMode.Off, LedMode.Off, LedMode.Off, LedMode.Off);
			}
		}
		#endregion

		/// <summary>
		/// Computes ROI, skip factors, output size and pixel size for a zoom setting from its
		/// arguments and the field-of-view maxima. Full image: whole sensor, no skipping. Binning
		/// 2: centred half-size window, every 2nd pixel, so output is a quarter of the sensor per
		/// axis. Binning 4: centred quarter-size window, no skipping. Default: whole sensor, every
		/// 4th pixel.
		/// </summary>
		internal void ZoomfactorToROI(ZoomFactorValues zoomFactorValue, bool fullImage, int maxCameraResolutionWidth, int maxCameraResolutionHeight,
			out int x, out int y, out int w, out int h, out SkipFactor skipX, out SkipFactor skipY,
			out int imageResolutionWidth, out int imageResolutionHeight, out double pixelSizeX, out double pixelSizeY)
		{
			if (fullImage)
			{
				x = 0;
				y = 0;
				w = maxCameraResolutionWidth;
				h = maxCameraResolutionHeight;
				skipX = SkipFactor.None;
				skipY = SkipFactor.None;
				imageResolutionWidth = w;
				imageResolutionHeight = h;
				pixelSizeX = FovWidthMax / imageResolutionWidth;
				pixelSizeY = FovHeightMax / imageResolutionHeight;
				return;
			}

			switch (zoomFactorValue)
			{
				case ZoomFactorValues.BinningFactor2: // binning factor 2, half imagesize
				{
					var binningFactor = 2;
					// The offset centres the window and is rounded down to an even number; e.g.
					// width 1280 gives 2 * ((1280 - 640) / 4) = 320, leaving 320 pixels on each
					// side.
					x = 2 * ((maxCameraResolutionWidth - (maxCameraResolutionWidth / binningFactor)) / 4);
					y = 2 * ((maxCameraResolutionHeight - (maxCameraResolutionHeight / binningFactor)) / 4);
					w = maxCameraResolutionWidth / binningFactor;
					h = maxCameraResolutionHeight / binningFactor;
					skipX = SkipFactor.SkipEvery2;
					skipY = SkipFactor.SkipEvery2;
					imageResolutionWidth = w / 2;
					imageResolutionHeight = h / 2;
					pixelSizeX = FovWidthMax / 2 / imageResolutionWidth;
					pixelSizeY = FovHeightMax / 2 / imageResolutionHeight;
					return;
				}
				case ZoomFactorValues.BinningFactor4: // binning 4 
				{
					var binningFactor = 4;
					// Same centring: width 1280 gives a 320-pixel window at x 480, leaving 480
					// pixels on each side.
					x = 2 * ((maxCameraResolutionWidth - (maxCameraResolutionWidth / binningFactor)) / 4);
					y = 2 * ((maxCameraResolutionHeight - (maxCameraResolutionHeight / binningFactor)) / 4);
					w = maxCameraResolutionWidth / binningFactor;
					h = maxCameraResolutionHeight / binningFactor;
					skipX = SkipFactor.None;
					skipY = SkipFactor.None;
					imageResolutionWidth = w;
					imageResolutionHeight = h;
					pixelSizeX = FovWidthMax / 4 / imageResolutionWidth;
					pixelSizeY = FovHeightMax / 4 / imageResolutionHeight;
					return;
				}
				default: // full imagesize, every 4th pixel
				{
					x = 0;
					y = 0;
					w = maxCameraResolutionWidth;
					h = maxCameraResolutionHeight;
					skipX = SkipFactor.SkipEvery4;
					skipY = SkipFactor.SkipEvery4;
					imageResolutionWidth = w / 4;
					imageResolutionHeight = h / 4;
					pixelSizeX = FovWidthMax / imageResolutionWidth;
					pixelSizeY = FovHeightMax / imageResolutionHeight;
					return;
				}
			}
		} // end of ZoomFactorToRoi

		#region image format selection
		/// <summary>
		/// Stores the index first, then applies the format including the pixel clock and
		/// integration-time reset.
		/// </summary>
		internal void ApplyImageFormat(int imageChoiceIndex)
		{
			ImageChoiceIndex = imageChoiceIndex;
			var imageFormat = ImageFormats[imageChoiceIndex];
			ApplyImageFormat(imageFormat, true);
		}

		/// <summary>
		/// Example: a 720-pixel-high format gets the low-res default, a 960-pixel-high one the
		/// high-res default.
		/// </summary>
		private int GetBestPixelClockInMhz(int heightInPixels)
		{
			if (heightInPixels <= thresholdHeightHighRes)
				return PixelClockLowResDefaultInMHz;
			return PixelClockHighResDefaultInMHz;
		}

		/// <summary>
		/// Sets resolution, FoV and pixel size from the format, then builds the sensor ROI as
		/// output size times skip factor. The camera is reconfigured only when ROI, skip or
		/// subsampling differ from what it reports, with the stream stopped around ImageRoiSet and
		/// restarted afterwards. An ArgumentException is handled without rethrowing.
		/// </summary>
		private void ApplyImageFormat(ImageFormat imageFormat, bool resetPixelClockAndIntegrationTime = true)
		{
			Trace.WriteLine(string.Format("{0}.{1}({2}, resetPixelClockAndIntegrationTime={3})",
				CameraName, Utils45.GetNameOfCallingFunction(), imageFormat, resetPixelClockAndIntegrationTime));
			var changedROI = false;
			camera.ImageRoiGet(out var rect, out var subsamplingMode, out var skipX, out var skipY);
			try
			{
				Trace.WriteLineIf(tsLog.TraceVerbose, string.Format("ImageRoiGet: rect={0}", rect));
				ImageResolutionWidth = imageFormat.WidthInPixels;
				ImageResolutionHeight = imageFormat.HeightInPixels;
				FoV = new System.Windows.Point() { X = imageFormat.FactorX * FovWidthMax, Y = imageFormat.FactorY * FovHeightMax };
				pixelSizeX = FoV.X / ImageResolutionWidth;
				pixelSizeY = FoV.Y / ImageResolutionHeight;
				// Example: a 640 x 480 output with skip factor 2 needs a 1280 x 960 sensor window
				// starting at the format's X and Y.
				var roi = new Rectangle(imageFormat.X, imageFormat.Y,
					imageFormat.SkipFactor * ImageResolutionWidth,
					imageFormat.SkipFactor * ImageResolutionHeight);
				var skip = IntToSkipFactor(imageFormat.SkipFactor);
				if (skipX != skip || skipY != skip)
					changedROI = true;
				if (changedROI || roi != rect || SubsamplingMode != subsamplingMode)
				{
					camera.IsStreamRunning(out var streamRunning);
					if (streamRunning)
						StopStreaming();
					camera.ImageRoiSet(roi, SubsamplingMode, skip, skip);
					// reset pixelclock and integration time
					if (resetPixelClockAndIntegrationTime)
						ResetPixelClockAndIntegrationTime(imageFormat, IntegrationTime);

					if (streamRunning)
						StartStreaming();
				}
				camera.ImageRoiGet(out rect, out subsamplingMode, out skipX, out skipY);
				// ROIResolution is announced on every call, whether or not the camera was
				// reconfigured.
				OnPropertyChanged("ROIResolution");
			}
			catch (ArgumentException ae)
			{
				Utils.HandleExpectedException(ae);
			}
		}

		private void GetResolutionMax(out int width, out int height)
		{
			camera.ImageRoiGet(out var imageRectangle); // if not camera.ImageRoiSet(..) was called before, this get returns the maximal camera resoltion
			width = imageRectangle.Width;
			height = imageRectangle.Height;
		}
		#endregion

		#region streaming
		/// <summary>
		/// Does nothing to the camera if the stream already runs. Otherwise it starts the stream
		/// with the current format and the three callbacks; an InternalException here is reported
		/// as a USB hub power problem. IsStreaming and the integration time are refreshed
		/// afterwards, and in both cases stopStreamingRequested is cleared.
		/// </summary>
		internal void StartStreaming()
		{
			if (UpdateIsStreaming())
				;
			else
			{
				if (delImageCallback is null)
					delImageCallback = ImageCallbackMethod;
				if (frameDroppedDelegate is null)
					frameDroppedDelegate = FrameDroppedCallback;
				if (streamErrorCallback is null)
					streamErrorCallback = StreamErrorCallback;
				try
				{
					camera.StreamStart(streamingFormat, delImageCallback, frameDroppedDelegate, streamErrorCallback);
				}
				catch (InternalException ex)
				{
					throw new VEyeCameraException(String.Format("Please check the power of the USB hub to which the camera '{0}' with S/N '{1}' is connected",
						Name, SerialNumber), ApplicationErrors.CameraStreamingFailure, ex);
				}

				UpdateIsStreaming();
				UpdateIntegrationTime();
			}
			stopStreamingRequested = false;
		}

		/// <summary>
		/// Sets the stop flag first so callbacks arriving during StreamStop skip their frames. Then
		/// it stops the stream, zeroes FrameRate and disposes any stored picture under the bitmap
		/// lock.
		/// </summary>
		internal void StopStreaming()
		{
			stopStreamingRequested = true;
			if (UpdateIsStreaming())
			{
				Utils.ReportProgress(String.Format("Please wait for camera to stop streaming"));
				camera.StreamStop();
				FrameRate = 0;
				UpdateIsStreaming();

				lock (syncObjectLastBitmap)
				{
					lastBitmap?.Dispose();
					lastBitmap = null;
				}
				Utils.ClearReportProgress();
			}
		}

		/// <summary>
		/// IsStreaming mirrors the driver's state as of the last call here; other members rely on
		/// that cached flag.
		/// </summary>
		private bool UpdateIsStreaming()
		{
			camera.IsStreamRunning(out var b);
			IsStreaming = b;
			return b;
		}

		/// <summary>
		/// Called for each frame (true) and each counted drop (false). On every tenth call the rate
		/// is blended: 90% of the old FrameRate plus 10% of the frames counted over the stopwatch
		/// interval. Example: old 20 fps and 9 frames in 500 ms give 0.9 * 20 + 18 / 10 = 19.8 fps.
		/// Between averages a zero rate is seeded from 1 / IntegrationTime.
		/// </summary>
		private void MeasureFramerate(bool frame)
		{
			if (frame)
				nrOfFrames++;
			var frameRate = FrameRate;
			if (++nrOfCallsToMeasureFamerate % 10 == 0)
			{
				var elapsedMilliseconds = stopwatch.ElapsedMilliseconds;
				// Returning here leaves the counters unreset, so the average is retried ten calls
				// later with the accumulated counts.
				if (elapsedMilliseconds == 0)
					return;
				// An infinite FrameRate is replaced by the measured rate rather than blended into
				// it.
				if (double.IsInfinity(frameRate))
					frameRate = 1000.0 * nrOfFrames / elapsedMilliseconds;
				else
					frameRate = 9.0 * FrameRate / 10.0 + 1000.0 * nrOfFrames / elapsedMilliseconds / 10.0;
				stopwatch.Restart();
				nrOfCallsToMeasureFamerate = 0;
				nrOfFrames = 0;
			}
			else if (frameRate == 0.0)
			{
				if (IntegrationTime != 0.0)
					frameRate = 1.0 / IntegrationTime;
				else
					frameRate = 1000.0 * nrOfFrames / stopwatch.ElapsedMilliseconds;
			}
			FrameRate = frameRate;
		}

		/// <summary>
		/// Runs on the driver's stream callback. Each frame is converted to a bitmap, and also
		/// recorded while a recorder is active. If TakePicture has requested a picture and none is
		/// stored, a copy is stored under the lock and the waiting call is signalled;
		/// requestPicture is cleared even if that fails. Exceptions are handled here rather than
		/// passed back to the driver.
		/// </summary>
		protected virtual void ImageCallbackMethod(VfImage vfImage)
		{
			if (!IsStreaming || stopStreamingRequested && !_disposed)
				return;
			try
			{
				var bitmap = vEyeUtils.ConvertToBitmapAndRecordVideo(vfImage, recordVideo);
				if (requestPicture && lastBitmap == null)
				{
					try
					{
						lock (syncObjectLastBitmap)
						{
							// The stored picture is a clone, separate from the bitmap handed to
							// NewBitmapArrived subscribers.
							lastBitmap = bitmap.Clone() as Bitmap;
						}
						waitBitmapArrived.Set();
					}
					finally
					{
						requestPicture = false;
					}
				}
				OnNewBitmapArrived(bitmap);
				MeasureFramerate(true);
			}
			catch (ThreadAbortException tae)
			{
				Utils.HandleExpectedException(tae);
			}
			catch (Exception e)
			{
				Utils.HandleException(e);
			}
		}

		/// <summary>
		/// The first drop after a pixel-clock change is swallowed and clears the flag. Other drops
		/// record their time, which OptimizePixelClockAlgorithm2 watches, and count toward the
		/// frame rate without a frame.
		/// </summary>
		private void FrameDroppedCallback()
		{
			try
			{
				if (!ignoreNextFramedrop)
				{
					lastTimeFrameDrop = DateTime.Now;
					MeasureFramerate(false);
				}
				else
					ignoreNextFramedrop = false;
			}
			catch (Exception e)
			{
				Utils.HandleException(e);
			}
		}

		private void StreamErrorCallback(Exception ex)
		{
		}
		#endregion streaming

		#region taking pictures, recording movies
		/// <summary>
		/// Plays the shutter sound if enabled, then saves one picture with metadata: pixel size,
		/// the inverse of the integration time, frame rate, first gain value and the camera's
		/// white-balance factors.
		/// </summary>
		public void TakePicture(string path)
		{
			Trace.WriteLine(String.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction(), path));

			if (PlaySounds)
			{
				var player = new System.Media.SoundPlayer(Resources.camera_shutter_click_01);
				player.Play();
			}
			using (var bitmap = TakePicture())
			{
				Utils.ReportProgress(String.Format("Saving picture from '{0}' to '{1}'", Name, Path.GetFileName(path)));
				var dict = GetMetadata(bitmap);
				WELRORA.UtilsManaged.UtilsBitmaps.SaveBitmapWithMetadata(bitmap, path, dict);
			}
			Utils.ReportProgress(String.Format("Saved '{0}'", path));
		}

		/// <summary>
		/// Pixel size is FoV.X divided by the bitmap width. The ExposureTime entry holds 1 /
		/// IntegrationTime, or 0 when that is not positive; e.g. 0.02 s stores 50. Gain is the
		/// first entry's value, which is Blue in the order InitializeGains uses.
		/// </summary>
		private Dictionary<string, string> GetMetadata(System.Drawing.Bitmap bitmap)
		{
			var exposureTime = IntegrationTime <= 0.0 ? 0 : 1.0 / IntegrationTime;
			var gain = 0.0;
			if (MyGainInfos.Count > 0)
				gain = MyGainInfos[0].Value;
			camera.WhiteBalanceFactorsGet(out var wbf);
			var whiteBalanceFactorR = wbf.RedFactor;
			var whiteBalanceFactorG = wbf.GreenFactor;
			var whiteBalanceFactorB = wbf.BlueFactor;
			var dict = new Dictionary<string, string>
			{
				{"WELRORA-PixelSize", (this.FoV.X / bitmap.Width).ToString(CultureInfo.InvariantCulture)},
				{"WELRORA-ExposureTime", exposureTime.ToString(CultureInfo.InvariantCulture)},
				{"WELRORA-FrameRate", FrameRate.ToString(CultureInfo.InvariantCulture)},
				{"WELRORA-Gain", gain.ToString(CultureInfo.InvariantCulture)},
				{"WELRORA-WhiteBalanceFactorR", whiteBalanceFactorR.ToString(CultureInfo.InvariantCulture)},
				{"WELRORA-WhiteBalanceFactorG", whiteBalanceFactorG.ToString(CultureInfo.InvariantCulture)},
				{"WELRORA-WhiteBalanceFactorB", whiteBalanceFactorB.ToString(CultureInfo.InvariantCulture)}
			};
			return dict;
		}

		/// <summary>
		/// While streaming, it asks the callback for the next frame and waits up to one second,
		/// repeating after a reported timeout; the third timeout throws
		/// ApplicationTimeoutException. If the stream has stopped meanwhile, or was not running, a
		/// single frame is fetched directly instead.
		/// </summary>
		public System.Drawing.Bitmap TakePicture()
		{
			if (IsStreaming)
			{
				var timeoutCounter = 0;
				while (true)
				{
					// The event is reset and any old picture discarded before requestPicture is
					// raised, so the callback only fills an empty slot with a fresh frame.
					waitBitmapArrived.Reset();
					lock (syncObjectLastBitmap)
					{
						lastBitmap?.Dispose();
						lastBitmap = null;
					}
					requestPicture = true;
					if (waitBitmapArrived.WaitOne(TimeSpan.FromSeconds(1d)))
					{
						lock (syncObjectLastBitmap)
						{
							return lastBitmap;
						}
					}
					if (!IsStreaming) // in this case ImageCallbackMethod is not going to be called!
						return TakePictureWithoutPixelClockManipulation();
					Utils.ReportError(new ApplicationTimeoutException(string.Format("Timeout while waiting for taking a picture ({0} = {1}) ('{2}', '{3}'",
						nameof(requestPicture), requestPicture, Name, SerialNumber)), true, false);
					if (++timeoutCounter == 3)
						throw new ApplicationTimeoutException("Timeout while waiting for taking a picture ('" + Name + "', '" + SerialNumber + "')");
				}
			}
			return TakePictureWithoutPixelClockManipulation();
		}

		/// <summary>
		/// Crops to FocusArea when it is set, non-empty and inside the current resolution;
		/// otherwise the whole picture is returned. The uncropped picture is disposed once the crop
		/// has been copied.
		/// </summary>
		public System.Drawing.Bitmap TakePictureFocusArea()
		{
			if (!FocusArea.HasValue)
				return TakePicture();
			var roi = FocusArea.Value;
			if (roi.Width == 0 || roi.Height == 0)
				return TakePicture();
			if (roi.X + roi.Width > Resolution.X || roi.Y + roi.Height > Resolution.Y)
				return TakePicture();
			using (var bitmap = TakePicture())
				return bitmap.Clone(roi, bitmap.PixelFormat);
		}

		/// <summary>
		/// Grabs a single frame with ImageGet. A frame drop or internal error is handled and
		/// retried after 250 ms; a second failure of either kind is rethrown.
		/// </summary>
		private System.Drawing.Bitmap TakePictureWithoutPixelClockManipulation()
		{
			Utils.ReportProgress(String.Format("Taking picture"));
			var repeatedAvoidedDoubleException = 0;
			while (true)
			{
				try
				{
					camera.ImageGet(streamingFormat, out var image);
					return vEyeUtils.ConvertToBitmap(image).Clone() as System.Drawing.Bitmap;
				}
				catch (FrameDroppedException fde)
				{
					if (++repeatedAvoidedDoubleException > 1)
						throw;
					Utils.HandleException(fde);
				}
				catch (InternalException innere)
				{
					if (++repeatedAvoidedDoubleException > 1)
						throw;
					Utils.HandleException(innere);
				}
				Thread.Sleep(TimeSpan.FromSeconds(0.25));
			}
		}

		/// <summary>
		/// Starts a recorder at the current stream size and pixel format, at the current frame rate
		/// rounded and capped at 12 fps; e.g. 19.8 fps records at 12. A call while already
		/// recording is ignored, and a failed start clears the recorder again.
		/// </summary>
		public void StartRecordingVideo(string path)
		{
			Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}('{path}')");
			if (!(recordVideo is null))
			{
				Trace.WriteLine("Already recording");
				return;
			}
			try
			{
				recordVideo = new RecordVideo();
				System.Drawing.Imaging.PixelFormat pixelFormat = vEyeUtils.vfImageFormatToImagingPixelFormat(streamingFormat);
				recordVideo.StartRecording(path, Math.Min((int)Math.Round(FrameRate), 12), ImageResolutionWidth, ImageResolutionHeight, pixelFormat);
				IsRecording = true;
			}
			catch (Exception ex)
			{
				recordVideo = null;
				Utils.HandleException(ex);
			}
		}

		/// <summary>
		/// Stops and disposes the recorder, handling errors from either step; IsRecording and
		/// recordVideo are cleared on every path.
		/// </summary>
		public void StopRecordingVideo()
		{
			Utils45.LogFunctionCall(this);
			try
			{
				if (!(recordVideo is null))
				{
					try
					{
						recordVideo.StopRecording();
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);
					}
					if (recordVideo is IDisposable)
					{
						((IDisposable)recordVideo).Dispose();
						recordVideo = null;
					}
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
			finally
			{
				IsRecording = false;
				recordVideo = null;
			}
		}
		#endregion taking pictures, recording movies

		#region user interface related
		public void SetSoftwareUserInterfaceAuthorisations(ISoftwareUserInterfaceAuthorisations softwareAuthorisations)
		{
			this.softwareAuthorisations = softwareAuthorisations;
		}

		public UIElement GetUIElementCameraPreview(IFiducialRecognitionHostWindow fiducialRecognitionHostWindow, IAngleProvider angleProvider)
		{
			return new UserControlCameraPreviewer(this, fiducialRecognitionHostWindow, angleProvider, softwareAuthorisations);
		}
		public UIElement GetUIElement_Exposure_Lights_Resolution()
		{
			return new UserControlCameraParametersLight(this);
		}

		public UIElement GetUIElementCameraParameters(IUserRightsEvaluator userRightsEvaluator)
		{
			return new UserControlCameraParameters(this, userRightsEvaluator);
		}

		/// <summary>
		/// Each read builds a new control.
		/// </summary>
		public UIElement UserControl
		{
			get { return new UserControlVEye(this, null); }
		}

		/// <summary>
		/// Writes the file's UTF-8 text to bank 3 as it is, then reads it back through the checked
		/// reader and applies it to the properties and the camera as during initialization.
		/// </summary>
		internal void RestoreFromFile(string fileName)
		{
			var toBeChecksummedBytes = File.ReadAllBytes(fileName);
			var toBeChecksummedString = Encoding.UTF8.GetString(toBeChecksummedBytes);
			UserFlashSetVerified(UserFlashBank.Bank3, toBeChecksummedString);
			Trace.WriteLine(String.Format("Restored camera parameters from '{0}'", fileName));

			cameraParameters = UserFlashGetCheckedWithRetries(bankParameters, out var s);
			SetCameraParametersToDefaultsInEeprom();
			SendCameraParameters();
			CheckCameraParameters();
		}

		private void CameraWindowClosingCallback(CameraWindow cameraWindow)
		{
			Utils45.LogFunctionCall(this);
		}

		/// <summary>
		/// Builds a tree node labelled with name, serial number and id, whose two context-menu
		/// entries are enabled only while the bound user-rights object reports IsSupervisor. Each
		/// menu item carries that object in Tag so the click handlers can find the owner window.
		/// </summary>
		public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
		{
			var treeViewItem = new TreeViewItem()
			{
				Header = string.Format("{0} (S/N '{1}', Id {2})", CameraName, SerialNumber, Id),
				Tag = this
			};
			var contextMenu = new ContextMenu();

			var menuItemControlManually = new MenuItem() { Header = "Control manually", Tag = userRightsEvaluator };
			menuItemControlManually.Click += menuItemControlManually_Click;
			var bindingControlManually = new Binding("IsSupervisor") { Source = userRightsEvaluator, Mode = BindingMode.OneWay };
			menuItemControlManually.SetBinding(UIElement.IsEnabledProperty, bindingControlManually);
			contextMenu.Items.Add(menuItemControlManually);

			var menuItemEditProperties = new MenuItem() { Header = "Edit properties", Tag = userRightsEvaluator };
			menuItemEditProperties.Click += menuItemEditProperies_Click;
			var bindingEditProperties = new Binding("IsSupervisor") { Source = userRightsEvaluator, Mode = BindingMode.OneWay };
			menuItemEditProperties.SetBinding(UIElement.IsEnabledProperty, bindingEditProperties);
			contextMenu.Items.Add(menuItemEditProperties);

			treeViewItem.ContextMenu = contextMenu;
			return treeViewItem;
		}

		/// <summary>
		/// Opens a separate camera window on the wrapped device, owned by the user-rights object's
		/// parent window.
		/// </summary>
		private void menuItemControlManually_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(menuItemControlManually_Click));
			try
			{
				var owner = ((sender as MenuItem).Tag as IUserRightsEvaluator).ParentWindow;
				new CameraWindow(camera, CameraWindowClosingCallback) { Owner = owner }.Show();
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void menuItemEditProperies_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(menuItemEditProperies_Click));
			try
			{
				var userRightsEvaluator = (sender as MenuItem).Tag as IUserRightsEvaluator;
				var owner = userRightsEvaluator.ParentWindow;
				Utils.GetSimpleWindowClose("Camera parameters", GetUIElementCameraParameters(userRightsEvaluator), owner, true).ShowDialog();
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}
		#endregion

		#region DG-observable properties
		public string Description
		{
			get { return "Visiosens camera '" + Name + "', serial number '" + SerialNumber + "'"; }
		}

		public bool FitImage
		{
			get { return _fitImage; }
			set
			{
				if (_fitImage != value)
				{
					_fitImage = value;
					OnPropertyChanged(nameof(FitImage));
				}
			}
		}

		/// <summary>
		/// Turning this off also forces ShowToolOverlay off.
		/// </summary>
		public bool AllowShowToolOverlay
		{
			get { return _allowShowToolOverlay; }
			set
			{
				if (_allowShowToolOverlay != value)
				{
					_allowShowToolOverlay = value;
					OnPropertyChanged(nameof(AllowShowToolOverlay));
					if(!value)
						ShowToolOverlay = false;
				}
			}
		}

		/// <summary>
		/// The stored value is value AND AllowShowToolOverlay, so setting true has no effect while
		/// overlays are not allowed.
		/// </summary>
		public bool ShowToolOverlay
		{
			get { return _showToolOverlay; }
			set
			{
				if (_showToolOverlay != (value && AllowShowToolOverlay))
				{
					_showToolOverlay = value && AllowShowToolOverlay;
					OnPropertyChanged(nameof(ShowToolOverlay));
				}
			}
		}

		public double IntegrationTimeMin
		{
			get { return _integrationTimeMin; }
			set
			{
				if (_integrationTimeMin != value)
				{
					_integrationTimeMin = value;
					OnPropertyChanged(nameof(IntegrationTimeMin));
				}
			}
		}

		public double IntegrationTimeMax
		{
			get { return _integrationTimeMax; }
			set
			{
				if (_integrationTimeMax != value)
				{
					_integrationTimeMax = value;
					OnPropertyChanged(nameof(IntegrationTimeMax));
				}
			}
		}

		public double UsefulFramerateMin
		{
			get { return _usefulFramerateMin; }
			set
			{
				if (_usefulFramerateMin != value)
				{
					_usefulFramerateMin = value;
					OnPropertyChanged(nameof(UsefulFramerateMin));

				}
			}
		}
		public double UsefulFramerateMax
		{
			get { return _usefulFramerateMax; }
			set
			{
				if (_usefulFramerateMax != value)
				{
					_usefulFramerateMax = value;
					OnPropertyChanged(nameof(UsefulFramerateMax));

				}
			}
		}

		/// <summary>
		/// Kept in the application settings rather than in this instance, so every instance in the
		/// process shares it; settings are saved on Dispose.
		/// </summary>
		public bool PlaySounds
		{
			get { return Settings.Default.PlaySounds; }
			set
			{
				if (Settings.Default.PlaySounds != value)
				{
					Settings.Default.PlaySounds = value;
					OnPropertyChanged(nameof(PlaySounds));
				}
			}
		}

		/// <summary>
		/// Set to true whenever ReverseColors changes; reset manually once the reversed colors have been applied.
		/// </summary>
		public bool ReverseColorsHasChanged
		{
			get { return _reverseColorsHasChanged; }
			set
			{
				if (_reverseColorsHasChanged != value)
				{
					_reverseColorsHasChanged = value;
					OnPropertyChanged(nameof(ReverseColorsHasChanged));
				}
			}
		}

		/// <summary>
		/// Also kept in settings. The constructor reads it to pick BGR24 streaming, so a change
		/// affects instances created afterwards; ReverseColorsHasChanged is set for code that
		/// reapplies the setting.
		/// </summary>
		public bool ReverseColors
		{
			get { return Settings.Default.ReverseColors; }
			set
			{
				if (Settings.Default.ReverseColors != value)
				{
					Settings.Default.ReverseColors = value;
					OnPropertyChanged(nameof(ReverseColors));
					ReverseColorsHasChanged = true;
				}
			}
		}

		/// <summary>
		/// A change raises both PropertyChanged and FocusAreaChanged.
		/// </summary>
		public Rectangle? FocusArea
		{
			get { return _focusArea; }
			set
			{
				if (_focusArea != value)
				{
					_focusArea = value;
					OnPropertyChanged(nameof(FocusArea));
					FocusAreaChanged?.Invoke(this, null);
				}
			}
		}

		#endregion DG observable properties

		#region DG-observable properties with forwarding (or 'backing' for sm)
		/// <summary>
		/// Reads the current resolution from the base class on each access.
		/// </summary>
		public System.Drawing.Point Resolution
		{
			get
			{
				base.GetResolution(out var imageResolutionWidth, out var imageResolutionHeight);
				return new System.Drawing.Point() { X = imageResolutionWidth, Y = imageResolutionHeight };
			}
		}

		/// <summary>
		/// Returns (0, 0) when formats are not loaded or the index is past the list, instead of
		/// throwing.
		/// </summary>
		public System.Windows.Point FoVFactor
		{
			get
			{
				if (ImageFormats is null || ImageChoiceIndex >= ImageFormats.Count)
					return new System.Windows.Point(0d, 0d);
				ImageFormat imageFormat = ImageFormats[ImageChoiceIndex];
				return new System.Windows.Point(imageFormat.FactorX, imageFormat.FactorY);
			}
		}

		public WhiteBalanceFactors WhiteBalanceFactors { get; set; }

		public SubsamplingMode SubsamplingMode { get; set; }

		#endregion

		#region streaming format
		private VfImageFormat streamingFormat { get => _streamingFormat; set { if (this._streamingFormat != value) _streamingFormat = value; } }
		private VfImageFormat _streamingFormat = VfImageFormat.Rgb24;
		#endregion
		#region further fields
		/// <summary>
		/// Starts at construction time; updated by counted frame drops and reset by the pixel-clock
		/// optimisation.
		/// </summary>
		private DateTime lastTimeFrameDrop = DateTime.Now;
		/// <summary>
		/// All LED calls address this one target.
		/// </summary>
		private readonly LedTarget ledTarget = LedTarget.Lighting1;
		public List<MyGainInfo> MyGainInfos { get; set; }
		/// <summary>
		/// Started by Activate, stopped by DeActivate and restarted at each average in
		/// MeasureFramerate.
		/// </summary>
		private Stopwatch stopwatch = new Stopwatch();
		#endregion

		#region private methods
		#region driver detection
		/// <summary>
		/// Returns the first driver file present under System32\Drivers for the OS bitness, trying
		/// the win7, win8 and win10 names in that order; throws FileNotFoundException if none
		/// exists.
		/// </summary>
		private static string GetPathToVFU3DeviceDriver()
		{
			var vfu3 = Utils.Is64BitOS() ? "64" : "32";
			var driverNamesList = new string[] { "vfu3_win7_" + vfu3 + ".sys", "vfu3_win8_" + vfu3 + ".sys", "vfu3_win10_" + vfu3 + ".sys" };
			foreach (var driverName in driverNamesList)
			{
				var path = Path.Combine(Utils.GetRealPathToSystem32(), "Drivers", driverName);
				if (File.Exists(path))
					return path;
			}
			throw new FileNotFoundException();
		}

		private static string GetPathToVFUntDeviceDriver()
		{
			var vfunt = Utils.Is64BitOS() ? "64" : "32";
			var path = "vfunt" + vfunt + ".sys";
			return path;
		}

		private static Version GetDriverVersion()
		{
			var checkVfu3Driver = false;
			try
			{
				var path = GetPathToVFU3DeviceDriver();
				var version = FileVersionInfo.GetVersionInfo(path);
				Trace.WriteLine(string.Format("'{0}' has file version '{1}'", path, version.FileVersion));
				if (new Version(version.FileVersion) >= new Version(1, 2, 2, 0))
					return new Version(2, 1, 0);
				else if (checkVfu3Driver)
				{
					var ex = new VEyeCameraException(string.Format("'{0}' has file version '{1}'", path, version.FileVersion),
						ApplicationErrors.UnsupportedVisiosensDriverVersion);
					ex.ErrorSeverity = ErrorSeverity.Critical;
					throw ex;
				}
				else
				{
					Trace.WriteLine(string.Format("'{0}' (file version '{1}'" + ", part of Visiosens camera driver chain) should preferably be deinstalled", path, version.FileVersion));
				}
			}
			catch (FileNotFoundException fnf)
			{
				Utils.HandleExpectedException(fnf, false);
			}

			Trace.WriteLine("Check whether version 1.5.5 has been installed");
			var otherPath = GetPathToVFUntDeviceDriver();
			if (File.Exists(otherPath))
			{
				var otherFileVersion = FileVersionInfo.GetVersionInfo(otherPath);
				Trace.WriteLine(string.Format("'{0}' has file version '{1}'", otherPath,
					otherFileVersion.FileVersion));
				var version = new Version(otherFileVersion.FileVersion);
				if (version == new Version(3, 4, 2, 0))
					return new Version(1, 5, 5);
				else if (checkVfu3Driver)
				{
					var ex = new VEyeCameraException(string.Format("'{0}' has file version '{1}' '{2}'",
					otherPath, otherFileVersion.FileVersion, version), ApplicationErrors.UnsupportedVisiosensDriverVersion2);
					ex.ErrorSeverity = ErrorSeverity.Critical;
					throw ex;
				}
			}

			if (checkVfu3Driver)
			{
				var ex = new VEyeCameraException("Please install a driver for the Visiosens camera", ApplicationErrors.VisiosensDriversMissing);
				ex.ErrorSeverity = ErrorSeverity.PossibleError;
				throw ex;
			}
			Trace.WriteLine("Assume Visiosens driver 2.1.1 has been installed (No proof for 1.5.5, the previous version, found)");
			return new Version(2, 1, 0);
		}

		/// <summary>
		/// Up to three attempts with 0.2 s pauses; the third InternalException is rethrown.
		/// </summary>
		private string GetSerialNumberWithRetries()
		{
			string serialNumber;
			var retry = 0;
			while (true)
			{
				try
				{
					camera.CameraInfoSerialNumberGet(out var readSerialNumber);
					serialNumber = readSerialNumber;
					break;
				}
				catch (InternalException e)
				{
					if (++retry >= 3)
						throw;
					Utils.HandleException(e);
					Trace.WriteLine(string.Format("{0}: Retry {1} of {2}", Utils45.GetNameOfCallingFunction(), retry, 3));
					Thread.Sleep(TimeSpan.FromSeconds(.2));
				}
			}
			return serialNumber;
		}

		private static string OperationDeviceInfo2a(OperationDeviceInfo operationDeviceInfo)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(String.Format("DeviceName   = '{0}'", operationDeviceInfo.DeviceName));
			sb.AppendLine(String.Format("Performance  = '{0}'", operationDeviceInfo.Performance));
			sb.AppendLine(String.Format("VendorName   = '{0}'", operationDeviceInfo.VendorName));
			sb.AppendLine(String.Format("PlatformName = '{0}'", operationDeviceInfo.PlatformName));
			sb.AppendLine(String.Format("DeviceType   = '{0}'", operationDeviceInfo.DeviceType));
			return sb.ToString();
		}
		#endregion
		#region HELPER-METHODS:
		/// <summary>
		/// Retries only ReadingFlashUnReliableException, up to three attempts in total, rethrowing
		/// the third; other exceptions pass straight through.
		/// </summary>
		private string[] UserFlashGetCheckedWithRetries(UserFlashBank bank, out string s, bool skipChecksumReport = false)
		{
			var attempt = 0;
			while (true)
			{
				try
				{
					return UserFlashGetChecked(bank, out s, skipChecksumReport);
				}
				catch (ReadingFlashUnReliableException rfe)
				{
					if (++attempt >= 3)
						throw;
					Utils.HandleExpectedException(rfe);
					Trace.WriteLine(string.Format("attempt nr {0}", attempt));
				}
			}
		}

		/// <summary>
		/// True only for exactly version 2.1.0; any detection error yields false after being
		/// handled.
		/// </summary>
		private static bool IsVersion2Installed()
		{
			try
			{
				var detectedDriverVersion = GetDriverVersion();
				Trace.WriteLine(string.Format("Detected version '{0}' of Visiosens camera driver", detectedDriverVersion));
				if (detectedDriverVersion == new Version(2, 1, 0))
					return true;
			}
			catch (Exception e)
			{
				Utils.HandleException(e);
			}
			return false;
		}

		/// <summary>
		/// Null bitmaps and frames after disposal are not published; subscribers receive the bitmap
		/// with the current time.
		/// </summary>
		private void OnNewBitmapArrived(Bitmap bitmap)
		{
			if(bitmap is null)
				return;
			if (!_disposed)
				NewBitmapArrived?.Invoke(this, new NewBitmapEventArgs(bitmap, DateTime.Now));
		}

		/// <summary>
		/// Reads the bank's info for its maximum text length and throws before writing if the
		/// string is longer.
		/// </summary>
		private void UserFlashSetVerified(UserFlashBank bank, string s)
		{
			camera.UserFlashGet(bank, "", out _, out var info);
			if (s.Length > info.Text.MaxLength)
			{
				throw new VEyeCameraException(String.Format("Cannot store string '{0}' of size {1} in bank {2}. Max size = {3}",
					s, s.Length, bank, info.Text.MaxLength), ApplicationErrors.CameraFlashWriteTooLong);
			}

			camera.UserFlashSet(bank, s);
		}

		/// <summary>
		/// Only 1, 2 and 4 map to skip modes; any other value throws VEyeCameraException.
		/// </summary>
		private static SkipFactor IntToSkipFactor(int skipFactor)
		{
			switch (skipFactor)
			{
				case 1:
					return SkipFactor.None;
				case 2:
					return SkipFactor.SkipEvery2;
				case 4:
					return SkipFactor.SkipEvery4;
				default:
					throw new VEyeCameraException(string.Format("SkipFactor of {0} is not supported", skipFactor), ApplicationErrors.CameraUnsupportedSkipFactor);
			}
		}

		/// <summary>
		/// If no gains exist yet, the source list itself is adopted. Otherwise values are copied by
		/// gain channel into supported entries only, and channels missing from the source keep
		/// their values. A null source, such as XML without GainInfos, changes nothing.
		/// </summary>
		private void CopyGainInfo(List<MyGainInfo> sources)
		{
			if (sources is null)
				return;
			if (MyGainInfos is null)
			{
				MyGainInfos = sources;
				return;
			}
			foreach (var myGainInfo in MyGainInfos)
			{
				foreach (var source in sources)
				{
					if (myGainInfo.Supported && myGainInfo.Gain == source.Gain)
						myGainInfo.Value = source.Value;
				}
			}
		}

		/// <summary>
		/// Assigns flash values by position to supported gains in list order; e.g. with Blue
		/// unsupported, the first value goes to Green. Too few values throw; extra values are
		/// ignored.
		/// </summary>
		private void CopyGainInfo(List<double> gainValues)
		{
			if (MyGainInfos is null)
				throw new VEyeCameraException("MyGainInfos = null", ApplicationErrors.CameraGainInfoMismatch);
			var index = 0;
			foreach (var myGainInfo in MyGainInfos)
			{
				if (myGainInfo.Supported)
				{
					if (index > gainValues.Count - 1)
						throw new VEyeCameraException(string.Format("Attempt to put {0} values in a list with {1} gainValues. Addressing gainValues[{2}]",
							gainValues.Count, MyGainInfos.Count, index), ApplicationErrors.CameraGainInfoMismatch);
					myGainInfo.Value = gainValues[index++];
				}
			}
		}

		/// <summary>
		/// Gives the size of the gain block in the flash list; MyGainInfos must already exist.
		/// </summary>
		private int GetCountSupportedGainInfos()
		{
			var count = 0;
			foreach (var myGainInfo in MyGainInfos)
			{
				if (myGainInfo.Supported)
					count++;
			}
			return count;
		}
		#endregion
		#endregion

		#region GUI
		/// <summary>
		/// The limits are found by temporarily setting the register extremes, so the current time
		/// is read first and restored afterwards. Useful frame rates are 1 / max capped at 10 and 1
		/// / min capped at 65; e.g. limits of 0.2 s and 0.01 s give 5 and 65 fps.
		/// </summary>
		internal void UpdateIntegrationTimeLimits()
		{
			Utils45.LogFunctionCall(this);

			camera.IntegrationTimeGet(out double integrationTimeMicroSecs);

			GetMinMaxIntegrationTimes(out var integrationTimeMin, out var integrationTimeMax);
			IntegrationTimeMin = integrationTimeMin;
			IntegrationTimeMax = integrationTimeMax;
			UsefulFramerateMin = Math.Min(1.0 / IntegrationTimeMax, 10.0);
			UsefulFramerateMax = Math.Min(1.0 / IntegrationTimeMin, 65.0);

			camera.IntegrationTimeSet(integrationTimeMicroSecs); // reset IntegrationTime since it has been changed by executing GetMinMaxIntegrationTimes(out integrationTimeMin, out integrationTimeMax);
		}

		/// <summary>
		/// Leaves the camera at the maximum register value; callers restore the time. Each extreme
		/// is set as a register value, read back in microseconds and converted to seconds.
		/// </summary>
		private void GetMinMaxIntegrationTimes(
			out double integrationTimeMin, out double integrationTimeMax)
		{
			Utils45.LogFunctionCall(this);

			camera.IntegrationTimeSet(IntegrationValueMin);
			camera.IntegrationTimeGet(out double integrationTimeMicroSecs);
			integrationTimeMin = integrationTimeMicroSecs / 1.0E6;

			camera.IntegrationTimeSet(IntegrationValueMax);
			camera.IntegrationTimeGet(out integrationTimeMicroSecs);
			integrationTimeMax = integrationTimeMicroSecs / 1.0E6; 
		}

		/// <summary>
		/// Steps through the given clocks and measures both limits at each; the original clock and
		/// integration time are restored in finally even if a step fails.
		/// </summary>
		private void GetIntegrationTimeLimits(IEnumerable<int> pixelClocksInMHz,
			out List<double> min, out List<double> max)
		{
			Utils45.LogFunctionCall(this);

			camera.IntegrationTimeGet(out double integrationTimeinMicroSecondsBefore);
			camera.PixelClockGet(out var defaultPixelClockInMhz);

			min = new List<double>();
			max = new List<double>();
			try
			{
				foreach (var pixelClockInMhz in pixelClocksInMHz)
				{
					SetPixelClock(pixelClockInMhz);
					GetMinMaxIntegrationTimes(out var integrationTimeMin, out var integrationTimeMax);
					min.Add(integrationTimeMin);
					max.Add(integrationTimeMax);
				}
			}
			finally
			{
				camera.PixelClockSet(defaultPixelClockInMhz);
				camera.IntegrationTimeSet(integrationTimeinMicroSecondsBefore);
			}
		}

		/// <summary>
		/// One CSV line per clock with limits in microseconds to one decimal; the clock sequence is
		/// enumerated twice, so it must yield the same clocks in the same order both times.
		/// </summary>
		private string IntegrationTimeLimits2a(IEnumerable<int> pixelClocksInMHz)
		{
			Utils45.LogFunctionCall(this);
			GetIntegrationTimeLimits(pixelClocksInMHz, out var min, out var max);
			var sb = new StringBuilder();
			sb.AppendLine("PixelClock [MHz], IntegrationTimeMin [µs], IntegrationTimeMax [µs]");
			var index = 0;
			foreach (var pixelClockInMHz in pixelClocksInMHz)
			{
				sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}, {1,9:F1}, {2,9:F1}", pixelClockInMHz, 1.0E6 * min[index], 1.0E6 * max[index]));
				index += 1;
			}
			return sb.ToString();
		}

		/// <summary>
		/// Builds a CSV table with one row per whole megahertz from minimum to maximum clock and
		/// two columns, minimum and maximum in microseconds, per image format. Each format is
		/// applied with a full clock reset before being measured, so the camera is left on the last
		/// format's ROI.
		/// </summary>
		internal string AllIntegrationTimeLimitsForAllImageChoices()
		{
			Utils45.LogFunctionCall(this);
			Utils.ReportProgress("Reporting all integration time limits for all image choices");

			var pixelClocksInMHz = new List<int>();
			for (var pixelClockInMHz = PixelClockMinInMHz; pixelClockInMHz <= PixelClockMaxInMHz; pixelClockInMHz++)
				pixelClocksInMHz.Add(pixelClockInMHz);

			var header = new StringBuilder();
			header.Append("PixelClock [MHz]");
			var sbLines = new StringBuilder[pixelClocksInMHz.Count];
			for (var i = 0; i < sbLines.Length; i++)
			{
				var sb = new StringBuilder();
				sb.Append(pixelClocksInMHz[i]);
				sbLines[i] = sb;
			}

			foreach (var imageFormat in ImageFormats)
			{
				header.Append(string.Format(",{0}X{1} {2},", imageFormat.WidthInPixels, imageFormat.HeightInPixels, imageFormat.FractionFieldOfView));
				Utils.ReportProgress(String.Format("Processing {0}X{1} {2}. See the PixelClock change...", imageFormat.WidthInPixels, imageFormat.HeightInPixels, imageFormat.FractionFieldOfView));
				ApplyImageFormat(imageFormat);
				GetIntegrationTimeLimits(pixelClocksInMHz, out var minima, out var maxima);
				for (var i = 0; i < sbLines.Length; i++)
					sbLines[i].AppendFormat(",{0:F0},{1:F0}", 1.0E6 * minima[i], 1.0E6 * maxima[i]);
			}
			Utils.ReportProgress("Assembling total");

			var sb2 = new StringBuilder();
			sb2.AppendLine(header.ToString());
			for (var i = 0; i < sbLines.Length; i++)
				sb2.AppendLine(sbLines[i].ToString());
			Utils.ReportProgress("Finished report");
			return sb2.ToString();
		}

		private string AllPixelClockIntegrationTimePossibilities2a()
		{
			var pixelClocksInMHz = new List<int>();
			for (var pixelClockInMHz = PixelClockMinInMHz; pixelClockInMHz <= PixelClockMaxInMHz; pixelClockInMHz++)
				pixelClocksInMHz.Add(pixelClockInMHz);
			return IntegrationTimeLimits2a(pixelClocksInMHz);
		}

		/// <summary>
		/// Runs as async void from the UI. At a fixed 0.0225 s integration time, about 44 fps, it
		/// starts at the highest clock and, for formats 5, 2 and 0, lowers the clock by one MHz
		/// while a frame drop occurred within the last second. The clock reached minus a 3 MHz
		/// margin is recorded; format 5 sets the low-res default and format 2 the high-res default.
		/// The finally block restores the format and register value and saves to flash on every
		/// exit.
		/// </summary>
		internal async void OptimizePixelClockAlgorithm2(Window owner, CancellationTokenSource cancellationTokenSource)
		{
			Trace.WriteLine(string.Format("{0}.{1}", CameraName, Utils45.GetNameOfCallingFunction()));
			Busy = true;
			IntegrationTime = 0.0225;
			var wasStreaming = IsStreaming;
			if (!wasStreaming)
				StartStreaming();

			var acceptableTimeBetweenFrameDrops = TimeSpan.FromSeconds(1.0);
			var startPixelClockInMHz = PixelClockMaxInMHz;
			var safetyMarginPixelClockInMHz = 3;
			var targetFramerate = 1.0 / IntegrationTime;
			Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "targetFramerate                 = {0:F0} [fps]", targetFramerate));
			Trace.WriteLine(string.Format("acceptableTimeBetweenFrameDrops = {0} [s]", acceptableTimeBetweenFrameDrops.TotalSeconds));
			Trace.WriteLine(string.Format("startPixelClock                 = {0} [MHz] (PixelClockMaxInMHz = {1} [MHz])", startPixelClockInMHz, PixelClockMaxInMHz));
			Trace.WriteLine(string.Format("safetyMarginPixelClock          = {0} [MHz]", safetyMarginPixelClockInMHz));
			Trace.WriteLine(string.Format("AutoBrightnessEnabled           = {0}", AutoBrightnessEnabled));

			var oldImageChoiceIndex = ImageChoiceIndex;
			var oldIntegrationRegValue = IntegrationRegValue;
			var imageChoiceIndexes = new int[] { 5, 2, 0 };
			var correspondingPixelClocksInMHz = new int[imageChoiceIndexes.Length];
			var optimizePixelClockFinished = false;
			try
			{
				// With auto brightness on, the run is refused and reported; the finally block
				// still restores and saves.
				if (AutoBrightnessEnabled)
				{
					Utils.ReportError(new CameraException("disable autobrightness when optimizing pixel clock", SigmaInterfaceApplicationErrors.CameraAutoBrightnessEnabled));
					return;
				}
				SetPixelClock(startPixelClockInMHz);
				SetIntegrationTime(1.0E6 / targetFramerate);
				for (var i = 0; i < imageChoiceIndexes.Length; i++)
				{
					if (cancellationTokenSource.IsCancellationRequested)
					{
						Utils.ReportError(new ApplicationException("Cancellation requested"));
						return;
					}
					var imageChoiceIndex = imageChoiceIndexes[i];
					var imageFormat = ImageFormats[imageChoiceIndex];
					ApplyImageFormat(imageFormat, false);
					ImageChoiceIndex = imageChoiceIndex;
					var imageChoiceString = string.Format("{0}X{1}", imageFormat.WidthInPixels, imageFormat.HeightInPixels);
					Utils.ReportProgress(string.Format(CultureInfo.InvariantCulture, "Optimizing pixelclock for '{0}' to meet {1:F0} [fps]", imageChoiceString, targetFramerate));
					while (PixelClockCurrentInMHz > PixelClockMinInMHz)
					{
						if (cancellationTokenSource.IsCancellationRequested)
						{
							Utils.ReportError(new ApplicationException("Cancellation requested"));
							return;
						}
						Utils.ReportProgress(string.Format("Measuring framedrops @ {0} [MHz]", PixelClockCurrentInMHz));
						// Each step waits one second before checking lastTimeFrameDrop. After
						// lowering the clock it waits another second and resets the timestamp, so
						// drops during that settling second are discarded.
						await Task.Delay(acceptableTimeBetweenFrameDrops, cancellationTokenSource.Token);
						if (DateTime.Now - lastTimeFrameDrop < acceptableTimeBetweenFrameDrops)
						{
							SetPixelClock(PixelClockCurrentInMHz - 1);
							SetIntegrationTime(1.0E6 / targetFramerate);
							await Task.Delay(TimeSpan.FromSeconds(1.0), cancellationTokenSource.Token);
							lastTimeFrameDrop = DateTime.Now;
						}
						else
						{
							Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "No framedrops since {0:F2} [s]", (DateTime.Now - lastTimeFrameDrop).TotalSeconds));
							break;
						}
					}
					// Example: drops stop at 30 MHz, so 27 MHz is recorded for this format.
					var optimalPixelClockInMHz = PixelClockCurrentInMHz - safetyMarginPixelClockInMHz;
					Utils.ReportProgress(string.Format(CultureInfo.InvariantCulture, "Optimal pixelclock for '{0}' to meet {1:F0} [fps]: {2} [MHz]", imageChoiceString, targetFramerate, optimalPixelClockInMHz));
					correspondingPixelClocksInMHz[i] = optimalPixelClockInMHz;
				}
				PixelClockLowResDefaultInMHz = correspondingPixelClocksInMHz[0];
				PixelClockHighResDefaultInMHz = correspondingPixelClocksInMHz[1];
				if (!wasStreaming)
					StopStreaming();
				optimizePixelClockFinished = true;
			}
			catch (OperationCanceledException oce)
			{
				Utils.ReportError(new ApplicationException("Cancellation requested", oce));
			}
			finally
			{
				if (ImageChoiceIndex != oldImageChoiceIndex)
					ApplyImageFormat(oldImageChoiceIndex);
				IntegrationRegValue = oldIntegrationRegValue;
				SaveCameraParametersToFlash();
				Busy = false;
				if (optimizePixelClockFinished)
					Utils.ReportProgress("Optimize pixelclock ready");
				else
					Utils.ReportProgress("Optimize pixelclock aborted");
			}
		}
		#endregion

		#region sanity check, configuration, backup
		/// <summary>
		/// Only real cameras with a fixed field of view must have it set; the problem is reported
		/// instead of thrown.
		/// </summary>
		public void SanityCheck()
		{
			if (FixedFieldOfView && cameraType != enCameraType.Simulated && !FieldOfViewHasBeenSet())
			{
				var ex = new CameraFieldOfViewException(string.Format("The '{0}' camera's field of view has not been set right, so the pixel sizes cannot be calculated", SerialNumber),
					SigmaInterfaceApplicationErrors.CameraFieldOfViewNotSet);
				ex.ErrorSeverity = ErrorSeverity.Error;
				Utils.ReportError(ex);
			}
		}

		/// <summary>
		/// Writes identity only: name, serial number, type and firmware version.
		/// </summary>
		public void ReportConfiguration(XmlWriter writer)
		{
			Trace.WriteLine(string.Format("{0}.{1}", GetType().Name, Utils45.GetNameOfCallingFunction()));
			writer.WriteStartElement("Camera");
			writer.WriteAttributeString("type", GetType().FullName);
			writer.WriteElementString("Name", Name);
			writer.WriteElementString("SerialNumber", SerialNumber);
			writer.WriteElementString("TypeInfo", TypeInfo);
			writer.WriteElementString("SoftwareVersion", SoftwareVersion);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Unlike the automatic backups made before each flash save, this file name has no
		/// timestamp, so each backup overwrites the previous one.
		/// </summary>
		public void Backup(string directory)
		{
			Directory.CreateDirectory(directory);
			var fileName = Path.Combine(directory, "Visiosens_" + SerialNumber + ".txt");
			BackupToFile(fileName);
		}

		/// <summary>
		/// Stores the raw bank 3 text, checksum included, as UTF-8; RestoreFromFile writes such a
		/// file back unchanged.
		/// </summary>
		private void BackupToFile(string file)
		{
			Utils.ReportProgress(string.Format("Backing up camera configuration to '{0}'", file));
			camera.UserFlashGet(UserFlashBank.Bank3, out var s);
			var bytes = Encoding.UTF8.GetBytes(s);
			File.WriteAllBytes(file, bytes);
			Utils.ReportProgress(string.Format("Backed up camera configuration to '{0}'", file));
		}

		/// <summary>
		/// Throws unless the pictures per travel distance times the focal depth cover the travel
		/// distance; e.g. a travel distance of 6 with a depth of 2 needs at least 3 pictures.
		/// </summary>
		public void CheckFindFocusParameters()
		{
			if (TravelDistanceFindFocus > NrOfPicturesPerTravelDistance * FocalDepth)
				throw new VEyeCameraException(string.Format("Camera '{0}': NrOfPicturesPerTravelDistance should be >= {1} (TravelDistanceFindFocus / FocalDepth)",
					Name, Math.Ceiling(TravelDistanceFindFocus / FocalDepth)), ApplicationErrors.FindFocusParametersInvalid);
		}

		/// <summary>
		/// Settings.Upgrade carries user settings over once, guarded by the UpgradeSettings flag,
		/// which is then cleared and saved; the current values are traced on every call.
		/// </summary>
		private static void UpgradeUserSettings()
		{
			var settings = Settings.Default;
			if (settings.UpgradeSettings)
			{
				settings.Upgrade();
				settings.UpgradeSettings = false;
				settings.Save();
			}
			Trace.WriteLine("App.config (" + settings.GetType().FullName + "):");
			Trace.WriteLine(GetAppConfig());
		}

		private static string GetAppConfig()
		{
			var settings = Settings.Default;
			var sb = new StringBuilder();
			var format = "{0,-13}: {1}";
			sb.AppendLine(string.Format(format, "ReverseColors", settings.ReverseColors));
			sb.AppendLine(string.Format(format, "PlaySounds", settings.PlaySounds));
			return sb.ToString();
		}
		#endregion

		#region xml serialization
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reads elements until the first end tag other than GainInfos or GainInfo, then applies
		/// the collected gains and returns. SubsamplingMode and FocusArea are reset first, so input
		/// without them yields HalfSum and no focus area. A different serial number is only traced;
		/// the remaining values are still taken.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			List<MyGainInfo> gainInfos = null;
			SubsamplingMode = SubsamplingMode.HalfSum;
			FocusArea = null;
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						switch (reader.Name)
						{
							case "CameraParameters":
								break;
							case "ExposureParameters":
								break;
							case "SerialNumber":
								var serialNumber = reader.ReadString();
								if (SerialNumber is null)
									SerialNumber = serialNumber;
								else if (SerialNumber != serialNumber)
									Trace.WriteLine(string.Format("For the camera with serial number '{0}', we cannot accept the parameters of camera with serial number '{1}'. (This happens when importing an automation script with fiducial recognition parameters from another Sigma).",
										SerialNumber, serialNumber));
								break;
							// The older zoom element sets both the zoom value and the image-choice
							// index through the same mapping the flash decoder uses.
							case "ZoomFactor":
							case "ZoomFactorValue":
								var zoomFactor = int.Parse(reader.ReadString());
								ZoomFactorValue = (ZoomFactorValues)zoomFactor;
								ImageChoiceIndex = ZoomfactorStuff.ImageChoiceThingToIndex2ImageChoice(zoomFactor);
								break;
							case "ImageChoiceIndex":
								ImageChoiceIndex = int.Parse(reader.ReadString());
								break;
							case "AutoBrightnessEnabled":
								AutoBrightnessEnabled = bool.Parse(reader.ReadString());
								break;
							case "TargetBrightnessValue":
								TargetBrightnessValue = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case "IntegrationRegValue":
								IntegrationRegValue = int.Parse(reader.ReadString());
								break;
							case "IntegrationTime":
								IntegrationTime = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case "SubsamplingMode":
								SubsamplingMode = (SubsamplingMode)Enum.Parse(typeof(SubsamplingMode), reader.ReadString());
								break;
							case "FitImage":
								FitImage = bool.Parse(reader.ReadString());
								break;
							case "ShowToolOverlay":
								ShowToolOverlay = bool.Parse(reader.ReadString());
								break;
							// A GainInfos element starts a fresh list, and each GainInfo element
							// is appended to it.
							case "GainInfos":
								gainInfos = new List<MyGainInfo>();
								break;
							case "GainInfo":
								gainInfos.Add(MyGainInfo.FromXml(reader));
								break;
							case "FocusArea":
								FocusArea = Utils.ReadElementRectangle(reader);
								break;
							case "TravelDistanceFindFocus":
								TravelDistanceFindFocus = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case "NrOfPicturesPerTravelDistance":
								NrOfPicturesPerTravelDistance = int.Parse(reader.ReadString());
								break;
							default:
								XmlUtils.HandleUnhandledElement(reader, reader.Name, GetType(), false, true);
								break;
						}
						break;
					// End tags of GainInfos or GainInfo continue the read; any other end tag
					// finishes it.
					case XmlNodeType.EndElement:
						var name = reader.Name;
						if (name != "GainInfos" && name != "GainInfo")
						{
							CopyGainInfo(gainInfos);
							return;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Writes the values ReadXml understands, doubles in invariant round-trip form; only
		/// supported gains are written, and FocusArea only when set.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteElementString("SerialNumber", SerialNumber);
			writer.WriteElementString("ImageChoiceIndex", ImageChoiceIndex.ToString());
			writer.WriteElementString("AutoBrightnessEnabled", AutoBrightnessEnabled.ToString());
			writer.WriteElementString("TargetBrightnessValue", TargetBrightnessValue.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("IntegrationTime", IntegrationTime.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("SubsamplingMode", SubsamplingMode.ToString());
			writer.WriteElementString("FitImage", FitImage.ToString());
			writer.WriteElementString("ShowToolOverlay", ShowToolOverlay.ToString());
			if (!(MyGainInfos is null))
			{
				writer.WriteStartElement("GainInfos");
				foreach (var myGainInfo in MyGainInfos)
				{
					if (myGainInfo.Supported)
					{
						writer.WriteStartElement("GainInfo");
						myGainInfo.WriteXml(writer);
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
			}
			if (FocusArea.HasValue)
				Utils.WriteElementRectangle(writer, "FocusArea", FocusArea.Value);
			writer.WriteElementString("TravelDistanceFindFocus", TravelDistanceFindFocus.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("NrOfPicturesPerTravelDistance", NrOfPicturesPerTravelDistance.ToString());
		}
		#endregion

		#region equality, dispose
		/// <summary>
		/// Adds subsampling mode and the gain list to the base comparison.
		/// </summary>
		public bool Equals(CameraApiImplWithvEye other)
		{
			if (!base.Equals(other))
				return false;
			if (SubsamplingMode != other.SubsamplingMode)
				return false;
			if (!Utils.CompareLists(MyGainInfos, other.MyGainInfos))
				return false;
			return true;
		}

		public override bool Equals(object other)
		{
			if (!(other is CameraApiImplWithvEye))
				return false;
			return Equals((CameraApiImplWithvEye)other);
		}

		/// <summary>
		/// XORs the base hash with the exposure values and every gain's hash.
		/// </summary>
		public override int GetHashCode()
		{
			var hash = base.GetHashCode();
			hash ^= ImageChoiceIndex.GetHashCode();
			hash ^= AutoBrightnessEnabled.GetHashCode();
			hash ^= TargetBrightnessValue.GetHashCode();
			hash ^= IntegrationTime.GetHashCode();
			hash ^= SubsamplingMode.GetHashCode();
			if (!(MyGainInfos is null))
			{
				foreach (var myGainInfo in MyGainInfos)
					hash ^= myGainInfo.GetHashCode();
			}
			return hash;
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append(base.ToString());
			sb.AppendFormat("; SubsamplingMode = {0}", SubsamplingMode.ToString());
			if (!(MyGainInfos is null))
			{
				sb.Append("; ");
				foreach (var myGainInfo in MyGainInfos)
					sb.AppendLine(myGainInfo.ToString());
			}
			return sb.ToString();
		}

		/// <summary>
		/// Stops streaming, turns lights off and saves settings, handling errors so the device is
		/// still disposed; CannotEncodeCameraParametersException is handled as expected. The flag
		/// is set before base.Dispose, so a repeated call does nothing.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					try
					{
						DeActivate();
						Settings.Default.Save();
					}
					catch (CannotEncodeCameraParametersException e)
					{
						Utils.HandleExpectedException(e, false);
					}
					catch (Exception e)
					{
						Utils.HandleException(e);
					}
					((IDisposable)camera).Dispose();
				}
				_disposed = true;
				base.Dispose();
			}
		}
		#endregion
	}
}
