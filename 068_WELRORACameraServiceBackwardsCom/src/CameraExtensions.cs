/*
 * Keeps per-camera view flags in a static map keyed by camera serial number and exposes them,
 * along with GenICam gain and flip setters, as extension methods on ICameraServiceUi. The map can
 * be loaded from and saved to a JSON file. Getters read the map, setters create an entry on first
 * use, and AddOnPropertyChanged subscribes handlers to an entry's change events.
 * GetExposureParameters captures gain, frame rate, exposure, auto modes and dome/coaxial light
 * state as compressed XML, and ApplyCameraExposure reverses that path to push the values back to
 * the camera and lights. CameraManager must be assigned before either exposure method runs,
 * because both look up lights through it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WELRORA.CameraManagementService.ServiceUI;
using WELRORA.CameraService.uEyeIds.ServiceUI;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.Lights.Common;
using WELRORA.NuGet.SerializationService.Helper;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.UtilsManaged;

namespace WELRORA.CameraService.BackwardsCompatibility
{
	public static class CameraExtensions
	{
		/// <summary>
		/// Boundary used by GetExposureTimeInMicroSeconds: stored exposure values below it are
		/// scaled by it, and values at or above it pass through unchanged.
		/// </summary>
		private const Double MilliMicroThreshold = 1000.0;

		/// <summary>
		/// Source of the lights attached to a camera. GetExposureParameters and ApplyCameraExposure
		/// dereference it without a null check, so it must be set before either is called.
		/// </summary>
		public static ICameraManagementServiceUi CameraManager { get; set; }

		/// <summary>
		/// Loads the camera extension settings from the specified file path and initializes the camera view settings map.
		/// </summary>
		public static void LoadCameraExtensionSettings(String filePath)
		{
			// A missing path or file leaves the current map exactly as it is rather than clearing
			// it.
			if (String.IsNullOrEmpty(filePath) || !File.Exists(filePath))
			{
				return; // No existing settings file found, nothing to load
			}

			SerializationServiceUi camSerializationServiceUi = new SerializationServiceUi();
			camSerializationServiceUi.Initialize(SerializationType.Json);

			// Replaces the whole map instead of merging into it, so entries added earlier in the
			// session are no longer reached through it. A null result from deserialization becomes
			// an empty map.
			_cameraViewSettingsMap = camSerializationServiceUi.Deserialize<Dictionary<String, CameraViewSettings>>(filePath)
				?? new Dictionary<String, CameraViewSettings>();
		}

		/// <summary>
		/// Saves the current camera view settings to the specified file path.
		/// </summary>
		public static void SaveCameraExtensionSettings(String filePath)
		{
			if (String.IsNullOrEmpty(filePath) || _cameraViewSettingsMap == null)
			{
				return; // No settings to save
			}

			SerializationServiceUi camSerializationServiceUi = new SerializationServiceUi();
			camSerializationServiceUi.Initialize(SerializationType.Json);

			// Writes every entry, including entries that setters or AddOnPropertyChanged created
			// only in memory.
			camSerializationServiceUi.Serialize(filePath, _cameraViewSettingsMap);
		}

		/// <summary>
		/// Gate used by every extension method: a null camera or an empty serial makes the caller
		/// return its default (false, null or nothing) without touching the map or the camera.
		/// </summary>
		private static Boolean TryGetSerialNumber(ICameraServiceUi camera, out String serialNumber)
		{
			serialNumber = null;
			if (camera == null)
			{
				return false;
			}

			String camSerial = camera.GetSerialNumber();
			if (String.IsNullOrEmpty(camSerial))
			{
				return false;
			}

			serialNumber = camSerial;
			return true;
		}

		public static Boolean GetShowToolOverlay(this ICameraServiceUi camera)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return false;
			}
			
			// A camera with no entry reads as false. Note that this differs from a freshly created
			// CameraViewSettings, whose FitImage starts true.
			return _cameraViewSettingsMap.ContainsKey(serialNumber) && _cameraViewSettingsMap[serialNumber].ShowToolOverlay;
		}

		public static void SetShowToolOverlay(this ICameraServiceUi camera, Boolean showToolOverlay)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return;
			}

			// Updates the existing entry in place so its PropertyChanged subscribers are kept;
			// otherwise a new entry is created with only this flag set.
			if (_cameraViewSettingsMap.ContainsKey(serialNumber))
			{
				_cameraViewSettingsMap[serialNumber].ShowToolOverlay = showToolOverlay;
			}
			else
			{
				_cameraViewSettingsMap[serialNumber] = new CameraViewSettings { ShowToolOverlay = showToolOverlay };
			}
		}

		public static Boolean GetAllowRelativeMoves(this ICameraServiceUi camera)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return false;
			}

			return _cameraViewSettingsMap.ContainsKey(serialNumber) && _cameraViewSettingsMap[serialNumber].AllowRelativeMoves;
		}

		public static void SetAllowRelativeMoves(this ICameraServiceUi camera, Boolean allowRelativeMoves)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return;
			}
			
			if (_cameraViewSettingsMap.ContainsKey(serialNumber))
			{
				_cameraViewSettingsMap[serialNumber].AllowRelativeMoves = allowRelativeMoves;
			}
			else
			{
				_cameraViewSettingsMap[serialNumber] = new CameraViewSettings { AllowRelativeMoves = allowRelativeMoves };
			}
		}

		public static Boolean GetFitImage(this ICameraServiceUi camera)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return false;
			}

			// Returns false for an unknown camera, even though SetFitImage or AddOnPropertyChanged
			// would create an entry whose FitImage defaults to true.
			return _cameraViewSettingsMap.ContainsKey(serialNumber) && _cameraViewSettingsMap[serialNumber].FitImage;
		}

		public static void SetFitImage(this ICameraServiceUi camera, Boolean fitImage)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return;
			}

			if (_cameraViewSettingsMap.ContainsKey(serialNumber))
			{
				_cameraViewSettingsMap[serialNumber].FitImage = fitImage;
			}
			else
			{
				// The new entry gets FitImage from the argument; its other flags keep their
				// constructor defaults.
				_cameraViewSettingsMap[serialNumber] = new CameraViewSettings { FitImage = fitImage };
			}
		}

		public static Boolean GetAllowShowToolOverlay(this ICameraServiceUi camera)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return false;
			}

			return _cameraViewSettingsMap.ContainsKey(serialNumber) && _cameraViewSettingsMap[camera.GetSerialNumber()].AllowShowToolOverlay;
		}

		public static void SetAllowShowToolOverlay(this ICameraServiceUi camera, Boolean allowShowToolOverlay)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return;
			}

			if (_cameraViewSettingsMap.ContainsKey(serialNumber))
			{
				_cameraViewSettingsMap[serialNumber].AllowShowToolOverlay = allowShowToolOverlay;
			}
			else
			{
				_cameraViewSettingsMap[serialNumber] = new CameraViewSettings { AllowShowToolOverlay = allowShowToolOverlay };
			}

			// Withdrawing permission also switches the overlay off. Granting permission leaves
			// ShowToolOverlay unchanged, so the overlay is not turned on automatically.
			if (!allowShowToolOverlay)
			{
				camera.SetShowToolOverlay(false);
			}
		}

		public static Boolean GetShouldAutoFocusWhenTakingPictures(this ICameraServiceUi camera)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return false;
			}

			return _cameraViewSettingsMap.ContainsKey(serialNumber) && _cameraViewSettingsMap[serialNumber].ShouldAutoFocusWhenTakingPictures;
		}

		public static void SetShouldAutoFocusWhenTakingPictures(this ICameraServiceUi camera, Boolean shouldAutoFocusWhenTakingPictures)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return;
			}

			if (_cameraViewSettingsMap.ContainsKey(serialNumber))
			{
				_cameraViewSettingsMap[serialNumber].ShouldAutoFocusWhenTakingPictures = shouldAutoFocusWhenTakingPictures;
			}
			else
			{
				_cameraViewSettingsMap[serialNumber] = new CameraViewSettings { ShouldAutoFocusWhenTakingPictures = shouldAutoFocusWhenTakingPictures };
			}
		}

		public static Boolean GetFlipXCoordinate(this ICameraServiceUi camera)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return false;
			}

			return _cameraViewSettingsMap.ContainsKey(serialNumber) && _cameraViewSettingsMap[serialNumber].FlipXCoordinate;
		}

		public static void SetFlipXCoordinate(this ICameraServiceUi camera, Boolean flipXCoordinate)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return;
			}

			if (_cameraViewSettingsMap.ContainsKey(serialNumber))
			{
				_cameraViewSettingsMap[serialNumber].FlipXCoordinate = flipXCoordinate;
			}
			else
			{
				_cameraViewSettingsMap[serialNumber] = new CameraViewSettings { FlipXCoordinate = flipXCoordinate };
			}
		}

		public static void SetShouldFlipImageHorizontally(this ICameraServiceUi camera, Boolean shouldFlipImageHorizontally)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return;
			}

			// Writes straight to the camera's GenICam ReverseX parameter; nothing is stored in the
			// view-settings map, so no getter or saved file reflects this value.
			camera.SetParameterValue(GenICamParameterId.ReverseX, shouldFlipImageHorizontally);
		}

		public static void SetShouldFlipImageVertically(this ICameraServiceUi camera, Boolean shouldFlipImageVertically)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return;
			}

			camera.SetParameterValue(GenICamParameterId.ReverseY, shouldFlipImageVertically);
		}

		public static Boolean SetMasterGain(this ICameraServiceUi camera, Double masterGain)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return false;
			}

			// The gain setters return whatever SetParameterValue reports, and return false only
			// early when the camera has no serial.
			return camera.SetParameterValue(GenICamParameterId.Gain, masterGain);
		}

		public static Boolean SetRedGain(this ICameraServiceUi camera, Double redGain)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return false;
			}

			return camera.SetParameterValue(GenICamParameterId.GainRed, redGain);
		}

		public static Boolean SetGreenGain(this ICameraServiceUi camera, Double greenGain)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return false;
			}

			return camera.SetParameterValue(GenICamParameterId.GainGreen, greenGain);
		}

		public static Boolean SetBlueGain(this ICameraServiceUi camera, Double blueGain)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return false;
			}

			return camera.SetParameterValue(GenICamParameterId.GainBlue, blueGain);
		}

		public static Boolean GetAllowFullResolution(this ICameraServiceUi camera)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return false;
			}

			return _cameraViewSettingsMap.ContainsKey(serialNumber) && _cameraViewSettingsMap[serialNumber].AllowFullResolution;
		}

		public static void SetAllowFullResolution(this ICameraServiceUi camera, Boolean allowFullResolution)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return;
			}

			if (_cameraViewSettingsMap.ContainsKey(serialNumber))
			{
				_cameraViewSettingsMap[serialNumber].AllowFullResolution = allowFullResolution;
			}
			else
			{
				_cameraViewSettingsMap[serialNumber] = new CameraViewSettings { AllowFullResolution = allowFullResolution };
			}
		}

		/// <summary>
		/// Attach a property-changed-event-handler to the CameraViewSettings of the given camera.
		/// </summary>
		public static void AddOnPropertyChanged(this ICameraServiceUi camera, PropertyChangedEventHandler propertyChangedEventHandler)
		{
			// The handler is attached to the entry object itself. If the entry is later replaced
			// by LoadCameraExtensionSettings or dropped by RemoveCamera, the handler stays on the
			// old object.
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return;
			}

			if (_cameraViewSettingsMap.ContainsKey(serialNumber))
			{
				_cameraViewSettingsMap[serialNumber].PropertyChanged += propertyChangedEventHandler;
			}
			else
			{
				// Even without a loaded view setting, we still want to attach the event handler
				_cameraViewSettingsMap[serialNumber] = new CameraViewSettings();
				_cameraViewSettingsMap[serialNumber].PropertyChanged += propertyChangedEventHandler;
			}
		}

		/// <summary>
		/// Remove the attached property-changed-event-handler from the CameraViewSettings of the given camera.
		/// </summary>
		public static void RemoveOnPropertyChanged(this ICameraServiceUi camera, PropertyChangedEventHandler propertyChangedEventHandler)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return;
			}

			// Nothing happens when the camera has no entry, so removing a handler that was never
			// added is harmless.
			if (_cameraViewSettingsMap.ContainsKey(serialNumber))
			{
				_cameraViewSettingsMap[serialNumber].PropertyChanged -= propertyChangedEventHandler;
			}
		}

		/// <summary>
		/// Getting the exposure parameters such as gain, framerate, exoisure etc. shown in the ExposureTimeDetails View and converts them to a compressed array of bytes.
		/// </summary>
		/// <returns>Compressed array of bytes</returns>
		public static Byte[] GetExposureParameters(this ICameraServiceUi camera)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return null;
			}

			SerializationServiceUi camSerializationServiceUi = new SerializationServiceUi();
			// Exposure data uses XML, unlike the JSON view-settings file; ApplyCameraExposure must
			// deserialize with the same format.
			camSerializationServiceUi.Initialize(SerializationType.Xml);

			// Important for the saving-process: 
			//We can not just substitute the cameras in the exisitng .bpics with the cameras of another machine, that use different lights. 
			//If not for some reason there are also lights required to be found with the serial number of the ORIGINAL cameras
			//Information about lights are NOT saved in the exposures (.fst), but in the (.bpic)
			List<ILight> cameraLights = CameraManager.GetLightsForCamera(serialNumber).ToList();
			// Only the first light of each type is captured; additional dome or coaxial lights for
			// the same camera are ignored.
			ILight domeLight = cameraLights.FirstOrDefault(l => (l.GetLightType() == LightType.Dome));
			ILight coaxialLight = cameraLights.FirstOrDefault(l => (l.GetLightType() == LightType.Coaxial));

			ExposureParameters exposureParameters = new ExposureParameters();

			Double exposure;
			// The return values of these reads are not checked, so a failed read leaves that local
			// at 0.0 and that zero is what gets stored.
			camera.GetParameterValue(GenICamParameterId.ExposureTime, out exposure);

			Double frameRate;
			camera.GetParameterValue(GenICamParameterId.AcquisitionFrameRate, out frameRate);

			Double pixelClock;
			camera.GetParameterValue(GenICamParameterId.DeviceStreamChannelPacketDelay, out pixelClock);

			Double masterGain;
			camera.GetParameterValue(GenICamParameterId.Gain, out masterGain);

			// uEye gain is stored as-is, truncated to Int32. Other cameras store gain times ten:
			// 2.4 becomes (2.4 + 0.005) * 10 = 24.05, which truncates to 24, and
			// ApplyCameraExposure divides by ten to return 2.4.
			if(camera is IUEyeCameraServiceUi)
            {
				exposureParameters.MasterGain = (Int32)masterGain;
			} 
			else
            {
				masterGain = (masterGain + 0.005) * 10.0;
				exposureParameters.MasterGain = (Int32)masterGain;
			}

			// The image format enum is stored as its integer value; ApplyCameraExposure casts it
			// back, so the enum's numbering must stay stable across saved files.
			exposureParameters.ImageChoiceIndex = (Int32)camera.GetDefaultImageFormat();
			// The raw ExposureTime reading goes into the ms-named field; on apply,
			// GetExposureTimeInMicroSeconds decides the scale by magnitude alone.
			exposureParameters.ExposureTimeInMs = exposure;
			exposureParameters.FrameRate = frameRate;
			// Divides by one million and truncates: a reading of 40,000,000 stores 40, and
			// anything under 1,000,000 stores 0.
			exposureParameters.PixelClockInMHz = (Int32)(pixelClock / 1000000.0);

			if (domeLight != null)
			{
				exposureParameters.DomeLightOnAtActivation = domeLight.IsOn().ToString();
				// A light without a dimmer records brightness 0.
				exposureParameters.BrightnessDomeLight = domeLight.GetDimmer()?.GetCurrentBrightnessFactor() ?? 0;
			}

			if (coaxialLight != null)
			{
				exposureParameters.CoaxialLightOnAtActivation = coaxialLight.IsOn().ToString();
				exposureParameters.BrightnessCoaxialLight = coaxialLight.GetDimmer()?.GetCurrentBrightnessFactor() ?? 0;
			}

			// The auto flags are written only when the camera exposes the parameter; otherwise
			// they stay null, and on apply Boolean.TryParse fails on null so they read as false.
			if (camera.GetParameter(GenICamParameterId.AutoExposureTimeMode) != null)
			{
				camera.GetParameterValue(GenICamParameterId.AutoExposureTimeMode, out String autoExposureTimeModeString);
				// Stored as "True" only when the mode string equals Continuous; any other mode is
				// stored as "False".
				exposureParameters.AutoExposure = autoExposureTimeModeString == CameraAutoSetting.Continuous.ToString() ? Boolean.TrueString : Boolean.FalseString;
			}

			if (camera.GetParameter(GenICamParameterId.AutoGainMode) != null)
			{
				camera.GetParameterValue(GenICamParameterId.AutoGainMode, out String autoGainFlag);
				exposureParameters.AutoGain = autoGainFlag == CameraAutoSetting.Continuous.ToString() ? Boolean.TrueString : Boolean.FalseString;
			}

			return UtilsCompress.compress(camSerializationServiceUi.Serialize(exposureParameters));
		}

		/// <summary>
		/// Applying the exposure parameters specified in the .fst files (decompression) with the current camera, to sync the files with the currently used camera
		/// </summary>
		/// <returns>..if it was applied with no exception</returns>
		public static Boolean ApplyCameraExposure(this ICameraServiceUi camera, Byte[] exposure, String message)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return false;
			}

			// Rejects null, empty and all-zero buffers. The sum is computed as Int32 per byte, so
			// a buffer of zero bytes of any length is refused.
			if (exposure == null || exposure.Length == 0 || exposure.Sum(b => (Int32)b) == 0)
			{
				return false;
			}

			// A null request list counts as no live mode, so the exposure is applied.
			if (camera.GetActiveCameraModeRequests()?.Exists(r => (r.Mode == CameraMode.ContinuousAcquisition)) ?? false)
			{
				return false; // Live mode is active, we must not change exposure
			}

			Byte[] exposureParameters = UtilsCompress.decompress(exposure);

			SerializationServiceUi camSerializationServiceUi = new SerializationServiceUi();
			camSerializationServiceUi.Initialize(SerializationType.Xml);

			ExposureParameters param = camSerializationServiceUi.Deserialize<ExposureParameters>(exposureParameters);

			// Returns false without touching the camera or lights when deserialization yields
			// nothing.
			if (param == null)
			{
				return false;
			}
			List<ILight> cameraLights = CameraManager.GetLightsForCamera(serialNumber).ToList();
			ILight domeLight = cameraLights.FirstOrDefault(l => (l.GetLightType() == LightType.Dome));
			ILight coaxialLight = cameraLights.FirstOrDefault(l => (l.GetLightType() == LightType.Coaxial));

			// Parse parameters
			Boolean turnOnDomeLight = false;
			// Each flag defaults to false when its stored string is missing or is not
			// "True"/"False" (case-insensitive).
			if (Boolean.TryParse(param.DomeLightOnAtActivation, out Boolean tmpOnDome))
			{
				turnOnDomeLight = tmpOnDome;
			}

			Boolean turnOnCoaxLight = false;
			if (Boolean.TryParse(param.CoaxialLightOnAtActivation, out Boolean tmpOnCoax))
			{
				turnOnCoaxLight = tmpOnCoax;
			}

			Boolean autoExposure = false;
			if (Boolean.TryParse(param.AutoExposure, out Boolean tmpAutoExposure))
			{
				autoExposure = tmpAutoExposure;
			}

			Boolean autoGain = false;
			if (Boolean.TryParse(param.AutoGain, out Boolean tmpAutoGain))
			{
				autoGain = tmpAutoGain;
			}

			Trace.WriteLine(message);
			// Example: a stored 12.5 becomes 12500 µs, while a stored 2000 is already treated as
			// µs and stays 2000.
			Double exposureTimeInUs = GetExposureTimeInMicroSeconds(param.ExposureTimeInMs);
			ImageFormatType imageFormatType = (ImageFormatType) param.ImageChoiceIndex;
			// Format and frame rate are set before exposure time; the frame rate is written both
			// as the camera default and as the live GenICam value.
			camera.SetDefaultImageFormat(imageFormatType);
			camera.SetDefaultFrameRate(param.FrameRate);
			camera.SetParameterValue(GenICamParameterId.AcquisitionFrameRate, param.FrameRate);
			camera.SetParameterValue(GenICamParameterId.ExposureTime, exposureTimeInUs);

			if (camera is IUEyeCameraServiceUi)
			{
				camera.SetParameterValue(GenICamParameterId.Gain, param.MasterGain);
			}
			else
			{
				// Undoes the ×10 scaling used by GetExposureParameters for non-uEye cameras; for
				// example, a stored 24 is written as a gain of 2.4.
				camera.SetParameterValue(GenICamParameterId.Gain, param.MasterGain / 10.0);
			}

			if (domeLight != null)
			{
				if (turnOnDomeLight)
				{
					domeLight.TurnOn();
					// Brightness is applied only when the light is turned on, and only if it has a
					// dimmer.
					domeLight.GetDimmer()?.Dim(param.BrightnessDomeLight);
				}
				else
				{
					domeLight.TurnOff();
				}
				// Every registered callback runs once per light handled, so with both a dome and a
				// coaxial light each callback fires twice.
				foreach (var OnChange in OnLightChanged)
				{
					OnChange();
				}
			}

			if (coaxialLight != null)
			{
				if (turnOnCoaxLight)
				{
					coaxialLight.TurnOn();
					coaxialLight.GetDimmer()?.Dim(param.BrightnessCoaxialLight);
				}
				else
				{
					coaxialLight.TurnOff();
				}

				foreach (var OnChange in OnLightChanged)
				{
					OnChange();
				}
			}

			// We need to set the exposure time again, else it won't have any effect in case a different light is selected
			camera.SetParameterValue(GenICamParameterId.ExposureTime, exposureTimeInUs);

			// Auto modes are applied after the manual values, so Continuous can take over from the
			// exposure and gain just written.
			if (camera.GetParameter(GenICamParameterId.AutoExposureTimeMode) != null)
			{
				camera.SetParameterValue(GenICamParameterId.AutoExposureTimeMode, autoExposure ? CameraAutoSetting.Continuous.ToString() : CameraAutoSetting.Off.ToString());
			}

			if (camera.GetParameter(GenICamParameterId.AutoGainMode) != null)
			{
				camera.SetParameterValue(GenICamParameterId.AutoGainMode, autoGain ? CameraAutoSetting.Continuous.ToString() : CameraAutoSetting.Off.ToString());
			}

			return true;
		}

		/// <summary>
		/// Values at or above 1000 are assumed to be µs already; smaller values are assumed to be
		/// ms and multiplied by 1000.
		/// </summary>
		private static Double GetExposureTimeInMicroSeconds(Double exposureTime)
		{
			if (exposureTime >= MilliMicroThreshold)
			{
				return exposureTime;
			}

			return exposureTime * MilliMicroThreshold;
		}

		/// <summary>
		/// Based on the current FlipXCoordinate setting, correct the position given by the camera for the flip, so that the position of the center of the Settings Rectangle is correct.
		/// </summary>
		public static void CorrectPositionUnderCameraForFlipping(this ICameraServiceUi camera, out Boolean negateX, out Boolean negateY)
		{
			// negateY stays false on every path; only the X direction is ever reported as flipped.
			negateX = false;
			negateY = false;

			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return;
			}

			// A camera with no entry reports no flip.
			if (!_cameraViewSettingsMap.ContainsKey(serialNumber))
			{
				return;
			}

			negateX = _cameraViewSettingsMap[serialNumber].FlipXCoordinate;
		}

		/// <summary>
		/// Based on the current FlipXCoordinate setting, correct the position given by the camera for the flip, so that the position of the center of the Picture Rectangle is correct.
		/// </summary>
		public static void CorrectPixelLocationsFiducialsForFlipping(this ICameraServiceUi camera, ref Double fiducialLocationXInPixels, ref Double fiducialLocationYInPixels)
		{
			if (!TryGetSerialNumber(camera, out String serialNumber))
			{
				return;
			}

			if (!_cameraViewSettingsMap.ContainsKey(serialNumber))
			{
				return;
			}

			// Only X is mirrored, by negating it about zero; Y is passed by ref but is never
			// changed.
			fiducialLocationXInPixels = _cameraViewSettingsMap[serialNumber].FlipXCoordinate ? -fiducialLocationXInPixels : fiducialLocationXInPixels;
		}

		/// <summary>
		/// Save picture with metadata to the disk.
		/// Returns the pixel sizes used.
		/// </summary>
		public static async Task<(Double pixelWidth, Double pixelHeight)> SaveCameraPictureAsync(this ICameraServiceUi camera, Object requester, String filePath, ImageFormatType imageFormat)
		{
			// The requested mode and format must be pushed before capturing; every path that
			// reaches the end pops it again with the same requester.
			await camera.PushCameraModeAsync(requester, CameraMode.SingleTrigger, imageFormat).ConfigureAwait(continueOnCapturedContext: false);

			try
			{
				using (Bitmap bitmap = await camera.TakePictureAsync().ConfigureAwait(continueOnCapturedContext: false))
				{
					Dictionary<String, String> metadata = camera.GetCameraMetaData(bitmap);
					UtilsBitmaps.SaveBitmapWithMetadata(bitmap, filePath, metadata);
				}
			}
			catch (Exception ex)
			{
				// Capture and save errors are handled here and not rethrown, so pixel sizes are
				// still read, the mode is still popped and the method still returns normally.
				Utils.HandleException(ex);
			}

			// Read before the pop so the sizes reflect the pushed single-trigger mode and format.
			camera.GetCurrentPixelSizes(out Double pixelWidth, out Double pixelHeight);

			await camera.PopCameraModeAsync(requester).ConfigureAwait(continueOnCapturedContext: false);

			return (pixelWidth, pixelHeight);
		}

		/// <summary>
		/// Removes the camera settings associated with the specified serial number from the internal camera-view-settings map.
		/// </summary>
		public static void RemoveCamera(String serialNumber)
		{
			// A missing serial is ignored by Dictionary.Remove, but a null serial throws
			// ArgumentNullException.
			_cameraViewSettingsMap.Remove(serialNumber);
		}

		/// <summary>
		/// Process-wide state shared by every camera, keyed by serial number; created empty and
		/// replaced only by LoadCameraExtensionSettings.
		/// </summary>
		private static Dictionary<String, CameraViewSettings> _cameraViewSettingsMap = new Dictionary<String, CameraViewSettings>();
		/// <summary>
		/// Callbacks that ApplyCameraExposure invokes after switching a dome or coaxial light;
		/// callers add and remove entries directly on this public list.
		/// </summary>
		public static List<Action> OnLightChanged = new List<Action>();
	}

	/// <summary>
	/// Per-camera flag set stored in the map and in the JSON file. Handlers added through
	/// AddOnPropertyChanged subscribe to its PropertyChanged event.
	/// </summary>
	public class CameraViewSettings : BindableBase
	{
		public Boolean ShowToolOverlay
		{
			get => GetProperty<Boolean>();
			set => SetProperty<Boolean>(value);
		}

		/// <summary>
		/// Indicates whether showing Tool Overlay is allowed for this camera.
		/// (Reason: Some cameras can't show overlays, no way to find out why.)
		/// </summary>
		public Boolean AllowShowToolOverlay
		{
			get => GetProperty<Boolean>();
			set => SetProperty<Boolean>(value);
		}

		public Boolean AllowRelativeMoves
		{
			get => GetProperty<Boolean>();
			set => SetProperty<Boolean>(value);
		}

		public Boolean FitImage
		{
			get => GetProperty<Boolean>();
			set => SetProperty<Boolean>(value);
		}

		public Boolean FlipXCoordinate
		{
			get => GetProperty<Boolean>();
			set => SetProperty<Boolean>(value);
		}

		public Boolean ShouldAutoFocusWhenTakingPictures
		{
			get => GetProperty<Boolean>();
			set => SetProperty<Boolean>(value);
		}

		/// <summary>
		/// Indicates whether showing Full Resolution is allowed for this camera.
		/// </summary>
		public Boolean AllowFullResolution
		{
			get => GetProperty<Boolean>();
			set => SetProperty<Boolean>(value);
		}

		public CameraViewSettings()
		{
			// FitImage is the only flag the constructor sets to true; a new entry therefore fits
			// the image unless told otherwise.
			FitImage = true;
		}
	}
}
