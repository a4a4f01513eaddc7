/*
 * Drives a uEye camera through its SDK. It covers colour lookup tables, white-balance gains,
 * colour correction and saturation, and the dome and coaxial lights, which are switched either by
 * GPIO pins or by a dimmer. It also handles binning, subsampling, the AOI, image memory and the
 * polled timing values: frame rate, pixel clock, exposure and bandwidth. Most methods log the
 * call, invoke the SDK, pass the returned Status to CheckStatus and copy the result into a
 * property. GPIO access has two paths, chosen by comparing IDSCameraContainer.ApiVersion with
 * versionGpIoSetConfiguration: newer versions use GetConfiguration and SetConfiguration, older
 * ones use the IOGpio state and direction calls. Multi-step command sequences hold
 * syncObjectKeepCommandsTogether, and buffer reallocation holds syncObjectIdsMemory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;

using uEye;
using uEye.Defines;
using uEye.Defines.IO;
using uEye.Types;

using WELRORA.CameraUtils;
using WELRORA.ColorCalibration;
using WELRORA.Interfaces;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

using static WELRORA.UtilsManaged.Utils;
using static WELRORA.UtilsManaged45.Utils45;

using Point = System.Drawing.Point;
using Size = uEye.Types.Size<int>;

namespace WELRORA.xuEye
{
	public sealed partial class uEyeCamera : SimpleINotifyPropertyChangedImplementation, II2CService
	{
		#region implementation via uEye Cockpit
		/// <summary>
		/// Reads and logs every LUT setting in turn. The returned statuses are not passed to
		/// CheckStatus, so one failing getter does not stop the ones after it.
		/// </summary>
		internal void LogLookupTableColorCalibrationValues()
		{
			Lut lut = Camera.Lut;

			bool enable;

			lut.GetEnable(out enable);
			LogReceive($"Lut.{nameof(lut.GetEnable)}(out {nameof(enable)}: {enable})");

			LutMode lutMode;

			lut.GetMode(out lutMode);
			LogReceive($"Lut.{nameof(lut.GetMode)}(out {nameof(lutMode)}: {lutMode})");

			uEye.Defines.LutState lutState;

			lut.GetState(out lutState);
			LogReceive($"Lut.{nameof(lut.GetState)}(out {nameof(lutState)}: {lutState})");

			uEye.Types.LutState lutStateInfo;

			lut.GetStateInfo(out lutStateInfo);
			LogReceive($"Lut.{nameof(lut.GetStateInfo)}(out {nameof(lutStateInfo)}: {lutStateInfo})");

			LutSupportInfo lutSupportInfo;

			lut.GetSupportedInfo(out lutSupportInfo);
			LogReceive($"Lut.{nameof(lut.GetSupportedInfo)}(out {nameof(lutSupportInfo)}: {lutSupportInfo})");

			double[] f64Red;
			double[] f64Green;
			double[] f64Blue;

			lut.GetValuesComplete(out f64Red, out f64Green, out f64Blue);
			LogReceive($"Lut.{nameof(lut.GetValuesComplete)}(out {nameof(f64Red)}, out {nameof(f64Green)}, out {nameof(f64Blue)})");

			// The three out arrays are reused, so the values from GetValuesComplete are replaced
			// by the user values. Only the call names are logged, never the array contents.
			lut.GetValuesUser(out f64Red, out f64Green, out f64Blue);
			LogReceive($"Lut.{nameof(lut.GetValuesUser)}(out {nameof(f64Red)}, out {nameof(f64Green)}, out {nameof(f64Blue)})");
		}

		/// <summary>
		/// Loads a LUT from the path, enables it and switches it to user mode. Each step's status
		/// goes to CheckStatus before the next step is sent. Once the LUT is active, the hardware
		/// RGB gains are zeroed through SetWhiteBalanceToZero, and the properties are updated to
		/// show that a LUT was found and is enabled.
		/// </summary>
		internal void SendLutFileColorCalibrationLut(string path)
		{
			Lut lut = Camera.Lut;

			LogSend($"Lut.{nameof(lut.Load)}('{path}')");
			Status status = lut.Load(path);

			CheckStatus(status);

			bool enable = true;
			LogSend($"Lut.{nameof(lut.SetEnable)}({nameof(enable)}: {enable})");

			status = lut.SetEnable(enable);
			CheckStatus(status);

			// User mode makes the camera apply the values just loaded from the file.
			LutMode lutMode = LutMode.User;

			LogSend($"Lut.{nameof(lut.SetMode)}({nameof(lutMode)}: {lutMode})");

			status = lut.SetMode(lutMode);
			CheckStatus(status);

			EnableLut = true;
			SetWhiteBalanceToZero();
			LutCouldNotBeFound = false;
		}

		/// <summary>
		/// Saves the active LUT into lutDirectory under a name built from the light states and the
		/// saturation values. For example, dome on, coax off and U = V = 100 give
		/// Ids_Color_Lut_Dome_True_Coax_False_Uvalue_100_Vvalue_100.xml, because bool interpolates
		/// as True or False.
		/// </summary>
		private void SaveLastLoadedLut()
		{
			Lut lut = Camera.Lut;

			string path = Path.Combine(lutDirectory, $@"Ids_Color_Lut_Dome_{DomeLightOn}_Coax_{CoaxialLightOn}_Uvalue_{SaturationU}_Vvalue_{SaturationV}.xml");

			LogSend($"Lut.{nameof(lut.Save)}('{path}')");
			Status status = lut.Save(path);

			CheckStatus(status);
		}

		/// <summary>
		/// Auto white balance is switched off before the gains are written, and the whole sequence
		/// runs under the command lock so that no other locked sequence can interleave with it.
		/// </summary>
		internal void SetWhiteBalanceToZero()
		{
			lock (syncObjectKeepCommandsTogether)
			{
				//
				// sending information to camera
				// 
				LogSend($"{nameof(SetAutoWhiteBalanceActivateMode)}({ActivateMode.Off})");
				SetAutoWhiteBalanceActivateMode(ActivateMode.Off);  // only visible when set ins after uEye/.../Scaled...
				Status status = Camera.Gain.Hardware.Scaled.SetRed(0);

				CheckStatus(status);
				status = Camera.Gain.Hardware.Scaled.SetBlue(0);
				CheckStatus(status);
				status = Camera.Gain.Hardware.Scaled.SetGreen(0);
				CheckStatus(status);

				// The gain properties are set to zero only after all three SDK calls have run.
				RedGain = 0;
				BlueGain = 0;
				GreenGain = 0;
			}
		}

		/// <summary>
		/// Pushes the current RedGain, BlueGain and GreenGain properties to the camera, in the same
		/// order and under the same lock as SetWhiteBalanceToZero. The properties themselves are
		/// not changed here.
		/// </summary>
		internal void SetWhiteBalance()
		{
			lock (syncObjectKeepCommandsTogether)
			{
				//
				// sending information to camera
				// 
				LogSend($"{nameof(SetAutoWhiteBalanceActivateMode)}({ActivateMode.Off})");
				SetAutoWhiteBalanceActivateMode(ActivateMode.Off); // only visible when set ins after uEye/.../Scaled...
				Status status = Camera.Gain.Hardware.Scaled.SetRed(RedGain);
				CheckStatus(status);
				status = Camera.Gain.Hardware.Scaled.SetBlue(BlueGain);
				CheckStatus(status);
				status = Camera.Gain.Hardware.Scaled.SetGreen(GreenGain);
				CheckStatus(status);
			}
		}

		/// <summary>
		/// Only the camera's LUT is switched off. The status is not checked, and the EnableLut
		/// property keeps its value.
		/// </summary>
		internal void DisableLut()
		{
			Lut lut = Camera.Lut;

			bool enable = false;

			LogSend($"Lut.{nameof(lut.SetEnable)}({nameof(enable)}: {enable})");
			lut.SetEnable(enable);
		}

		/// <summary>
		/// Selects enhanced high-quality colour correction and marks infrared as enabled. The
		/// status returned by Set is not checked.
		/// </summary>
		internal void ActivateInfrared()
		{
			Color color = Camera.Color;

			LogSend($"Color.{nameof(color.Correction)}.{nameof(color.Correction.Set)}({ColorCorrectionMode.HQEnhanced})");
			color.Correction.Set(ColorCorrectionMode.HQEnhanced);
			EnableInfrared = true;
		}

		/// <summary>
		/// Counterpart of ActivateInfrared: colour correction is disabled and EnableInfrared is
		/// cleared.
		/// </summary>
		internal void DisableInfrafred()
		{
			Color color = Camera.Color;

			LogSend($"Color.{nameof(color.Correction)}.{nameof(color.Correction.Set)}({ColorCorrectionMode.Disable})");
			color.Correction.Set(ColorCorrectionMode.Disable);
			EnableInfrared = false;
		}

		/// <summary>
		/// Sends both chroma saturation values in one call. The returned status is not checked.
		/// </summary>
		internal void SetSaturation()
		{
			Saturation saturation = Camera.Saturation;

			LogSend($"Saturation.{nameof(saturation.Set)}({nameof(SaturationU)}: {SaturationU}, {nameof(SaturationV)}: {SaturationV})");
			saturation.Set(SaturationU, SaturationV);
		}

		/// <summary>
		/// Appends every value followed by ", ", so a trailing separator remains: {1.5, 2} gives
		/// "1.5, 2, " (decimal mark per current culture). A null input gives "&lt;null&gt;" and an
		/// empty one gives an empty string.
		/// </summary>
		private static string doubles2string(IEnumerable<double> doubles)
		{
			if (doubles == null)
			{
				return "<null>";
			}

			StringBuilder sb = new StringBuilder();

			foreach (double item in doubles)
			{
				sb.Append($"{item}, ");
			}

			return sb.ToString();
		}

		/// <summary>
		/// Raised when the camera finishes a white-balance run. It traces the serial number,
		/// re-reads the activate mode and clears the in-progress flag. The slower refresh of
		/// auto-feature info and gains is then pushed to a background task so the handler itself
		/// returns quickly.
		/// </summary>
		private void Camera_EventWhitebalanceFinished(object sender, EventArgs e)
		{
			Utils45.LogStartBackgroundTask();

			// A sender that is not a Camera becomes null here, and the resulting exception on the
			// next call goes to the catch below.
			Camera idsCamera = sender as Camera;

			try
			{
				Status status = idsCamera.Information.GetCameraInfo(out CameraInfo pInfo);

				CheckStatus(status);

				Trace.WriteLine($"{GetNameOfCallingFunction()}(S/N '{pInfo.SerialNumber}')");
				ActivateModeWhiteBalance = GetAutoWhiteBalanceActivateMode(true);
				WhiteBalanceCalculationInProgress = false;

				// The outer try no longer covers this work once Task.Run returns, so the task has
				// its own handler.
				Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask();

					try
					{
						GetAutofeaturesInfo(false);
						GetWhiteBalanceParameters(true);
					}
					catch (Exception exception)
					{
						Utils.HandleException(exception);
					}
				}
				   );
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}

		/// <summary>
		/// Only traces the serial number of the camera that finished auto brightness; no state is
		/// changed.
		/// </summary>
		private void Camera_EventAutoBrightnessFinished(object sender, EventArgs e)
		{
			Utils45.LogStartBackgroundTask();

			Camera idsCamera = sender as Camera;

			try
			{
				Status status = idsCamera.Information.GetCameraInfo(out CameraInfo pInfo);

				CheckStatus(status);

				Trace.WriteLine($"{GetNameOfCallingFunction()}(S/N '{pInfo.SerialNumber}')");
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}

		/// <summary>
		/// Periodic refresh of the live values. TraceInfo is read once before locking, so one
		/// refresh logs either all values or none. Under the lock it reads the current fps and
		/// capture status, then the white-balance gains if auto white balance is active. Finally it
		/// reads bandwidth, pixel clock, frame-rate range, target frame rate, exposure and master
		/// gain.
		/// </summary>
		internal void UpdateValues()
		{
			bool traceInfo = tsIdsCommunication.TraceInfo;

			lock (syncObjectKeepCommandsTogether)
			{
				Status status = Camera.Timing.Framerate.GetCurrentFps(out double currentFps);

				// The received value is logged before CheckStatus, so it appears in the log even
				// when the status reports an error.
				if (traceInfo)
				{
					LogReceive(FormattableString.Invariant($"{nameof(Camera.Timing)}.{nameof(Camera.Timing.Framerate)}.{nameof(Camera.Timing.Framerate.GetCurrentFps)}(out {currentFps:F1} [fps])"));
				}

				CheckStatus(status);

				FrameRate = currentFps;

				status = Camera.Information.GetCaptureStatus(out CaptureStatus status2);

				if (traceInfo)
				{
					LogReceive($"{nameof(Camera.Information)}.{nameof(Camera.Information.GetCaptureStatus)}(out {status2})");
				}

				CheckStatus(status, nameof(Camera.Information.GetCaptureStatus));

				CaptureStatus = status2;

				// The gains are re-read only while auto white balance is running once or
				// continuously.
				if (ActivateModeWhiteBalance == ActivateMode.OnOnce || ActivateModeWhiteBalance == ActivateMode.OnContinuous)
				{
					GetWhiteBalanceParameters(traceInfo);
				}

				UpdateBandwidthParameters(traceInfo);
				UpdatePixelclock(traceInfo);
				UpdateFramerateRange(traceInfo);
				UpdateFramerate(traceInfo);
				UpdateExposure(traceInfo);
				UpdateMasterGain(traceInfo);
			}
		}

		/// <summary>
		/// Returns the six GPIO identifiers in ascending order; their names follow a power-of-two
		/// sequence.
		/// </summary>
		private static List<GPIO> GetAllGpios()
		{
			List<GPIO> gpios = new List<GPIO>() { GPIO._1, GPIO._2, GPIO._4, GPIO._8, GPIO._16, GPIO._32 };

			return gpios;
		}

		/// <summary>
		/// Filters the list down to supported GPIOs but stops at the first unsupported one. If _4
		/// fails, for example, _8, _16 and _32 are dropped even if supported, so the result is
		/// always a leading run of the input. With the newer API, "supported" means the support
		/// info contains the Output flag; with the older API, it is the supported flag from
		/// GetSupported.
		/// </summary>
		private List<GPIO> GetAllSupportedGpios(IEnumerable<GPIO> gpios)
		{
			Trace.WriteLine($@"{GetType().Name}.{GetNameOfCallingFunction()}()");

			IOGpio gpio = Camera.IO.Gpio;

			List<GPIO> supportedGpios = new List<GPIO>();

			if (IDSCameraContainer.ApiVersion >= versionGpIoSetConfiguration)
			{
				foreach (GPIO id in gpios)
				{
					GPIOConfiguration supportInfo;

					GPIOConfiguration currentConfig;
					State outputState;

					// The status of this call is not checked, and only supportInfo is used.
					GetConfiguration(id, out supportInfo, out currentConfig, out outputState);  // of no interest here

					if (supportInfo.HasFlag(GPIOConfiguration.Output) == false)
					{
						break;
					}

					supportedGpios.Add(id);
				}
			}
			else
			{
				foreach (GPIO id in gpios)
				{
					Status status = gpio.GetSupported(id, out bool supported, out bool input, out bool output);

					CheckStatus(status);

					LogReceive($@"IO.Gpio.{nameof(IOGpio.GetSupported)}(gpio: {id,-5}, out {nameof(supported)}: {supported,-5}, out {nameof(input)}: {input,-5}, out {nameof(output)}: {output,-5})");

					if (supported == false)
					{
						break;
					}

					supportedGpios.Add(id);
				}
			}

			return supportedGpios;
		}

		/// <summary>
		/// Unlike GetAllSupportedGpios, this continues past a miss and keeps every GPIO whose
		/// support mask contains the Output bit. A mask with both Input and Output bits passes the
		/// test below.
		/// </summary>
		private List<GPIO> GetAllPossibleOutputs(IEnumerable<GPIO> gpios)
		{
			Utils45.LogFunctionCall(this);

			List<GPIO> outputs = new List<GPIO>();

			foreach (GPIO gpio in gpios)
			{
				Status status = GetConfiguration(gpio, out GPIOConfiguration supportInfo, out GPIOConfiguration currentConfig, out State outputState);

				CheckStatus(status);

				if (((int)supportInfo & (int)GPIOConfiguration.Output) == (int)GPIOConfiguration.Output)
				{
					outputs.Add(gpio);
				}
			}

			return outputs;
		}

		/// <summary>
		/// Older API only: makes every given GPIO an output. Configuration and direction are each
		/// set only when the current value read back differs. The Trace.Assert expects the input to
		/// have been filtered by GetAllPossibleOutputs first.
		/// </summary>
		private void SetGpiosInOutputMode(IEnumerable<GPIO> gpios)
		{
			if (IDSCameraContainer.ApiVersion >= versionGpIoSetConfiguration)
			{
				// implicitely done afterwards
				return;
			}

			Trace.WriteLine($@"{GetType().Name}.{GetNameOfCallingFunction()}()");

			IOGpio gpio = Camera.IO.Gpio;

			foreach (GPIO id in gpios)
			{
				Status status = GetConfiguration(id, out GPIOConfiguration supportInfo, out GPIOConfiguration currentConfig, out State outputState);

				CheckStatus(status);

				// The bit test here is the same one used in GetAllPossibleOutputs.
				Trace.Assert(((int)supportInfo & (int)GPIOConfiguration.Output) == (int)GPIOConfiguration.Output);

				if (currentConfig != GPIOConfiguration.Output)
				{
					GPIOConfiguration gpioConfiguration = GPIOConfiguration.Output;

					status = SetConfiguration(id, gpioConfiguration);

					CheckStatus(status);
				}

				status = gpio.GetDirection(id, out Direction currentDirection);

				LogReceive($@"IO.Gpio.{nameof(IOGpio.GetDirection)}(gpio: {id,-5}, out direction: {currentDirection})");

				CheckStatus(status);

				if (currentDirection != Direction.Output)
				{
					Direction direction = Direction.Output;

					LogSend($@"IO.Gpio.{nameof(IOGpio.SetDirection)}(gpio: {id,-5}, {nameof(direction)}: {direction})");

					status = gpio.SetDirection(id, direction);

					CheckStatus(status);
				}
			}
		}

		/// <summary>
		/// Startup order: all ids, then the leading supported run, then the output-capable ones,
		/// then (older API only) forcing output mode. Finally each output is read, and that read
		/// updates DomeLightOn and CoaxialLightOn as a side effect.
		/// </summary>
		private void InitGpIO()
		{
			List<GPIO> gpios = GetAllGpios();
			List<GPIO> supportedGpios = GetAllSupportedGpios(gpios);
			List<GPIO> outputs = GetAllPossibleOutputs(supportedGpios);

			if (IDSCameraContainer.ApiVersion < versionGpIoSetConfiguration)
			{
				SetGpiosInOutputMode(outputs);
			}

			foreach (GPIO output in outputs)
			{
				GetOutput(output);
			}
		}

		/// <summary>
		/// With the newer API, the output configuration and the level are sent in one
		/// SetConfiguration call; with the older API, only the state is set.
		/// </summary>
		private void SetOutput(GPIO gpio, State state)
		{
			Trace.WriteLine($@"{GetType().Name}.{GetNameOfCallingFunction()}({nameof(gpio)}: {gpio}, {nameof(state)}: {state})");

			IOGpio ioGpio = Camera.IO.Gpio;

			if (IDSCameraContainer.ApiVersion >= versionGpIoSetConfiguration)
			{
				GPIOConfiguration gpioConfiguration = GPIOConfiguration.Output;

				Status status = SetConfiguration(gpio, gpioConfiguration, state);

				CheckStatus(status);

				return;
			}

			LogSend($@"IO.Gpio.{nameof(IOGpio.SetState)}(gpio: {gpio}, State: {state})");

			Status statusx = ioGpio.SetState(gpio, state);

			CheckStatus(statusx);
		}

		/// <summary>
		/// Returns the current level of a GPIO. For _1 and _2 without a dimmer it also updates
		/// DomeLightOn or CoaxialLightOn, where High means on. Every other pin's state is only
		/// returned.
		/// </summary>
		private State GetOutput(GPIO gpio)
		{
			IOGpio ioGpio = Camera.IO.Gpio;

			State state;

			if (IDSCameraContainer.ApiVersion >= versionGpIoSetConfiguration)
			{
				GPIOConfiguration supportInfo;
				GPIOConfiguration currentConfig;

				Status statusx = GetConfiguration(gpio, out supportInfo, out currentConfig, out state);

				CheckStatus(statusx);
			}
			else
			{
				Status status = ioGpio.GetState(gpio, out state);

				LogReceive($@"IO.Gpio.{nameof(IOGpio.GetState)}(gpio: {gpio}, out {nameof(state)}: {state})");

				CheckStatus(status);
			}

			// GPIO _1 is the dome light and _2 the coaxial light, matching the pins passed by
			// SwitchDomeLightOn and SwitchCoaxialLightOn.
			switch (gpio)
			{
				case GPIO._1:

					if (Dimmer == null)
					{
						DomeLightOn = state == State.High;
					}

					break;

				case GPIO._2:

					if (Dimmer == null)
					{
						CoaxialLightOn = state == State.High;
					}

					break;

				case GPIO._4:
				case GPIO._8:
				case GPIO._16:
				case GPIO._32:
				default:
					break;
			}

			return state;
		}

		/// <summary>
		/// Valid only without a dimmer. The pin is read first, written only if its level differs
		/// from the desired one, and then read again so the light property follows the camera.
		/// </summary>
		private void SwitchLightOn(GPIO gpio, bool on)
		{
			//
			// Cockpit might have manipulatd the condition earlier
			// So don't fully trust camera states
			//
			if (Dimmer != null)
			{
				throw new NotImplementedException($"Ids{DeviceId}: Programming error");
			}

			State fetchedState = GetOutput(gpio);
			State desiredState = on ? State.High : State.Low;

			if (fetchedState != desiredState)
			{
				SetOutput(gpio, on ? State.High : State.Low);
				GetOutput(gpio);
			}
		}

		/// <summary>
		/// Without a dimmer, GPIO _1 is switched. With a dimmer, max passes 1 when on and 0 when
		/// off instead of BrightnessDomeLight. DomeLightOn is set directly here because GetOutput
		/// does not update it when a dimmer exists. It is set even when DomeLight is null and no
		/// dimming call is made.
		/// </summary>
		internal void SwitchDomeLightOn(bool on, bool max = false)
		{
			if (Dimmer == null)
			{
				SwitchLightOn(GPIO._1, on);
			}
			else
			{
				if (max)
				{
					int percent = (on) ? 1 : 0;
					DomeLight?.Dim(percent);
				}
				else
				{
					double percent = (on) ? BrightnessDomeLight : 0;
					DomeLight?.Dim(percent);
				}

				DomeLightOn = on;
			}
		}

		/// <summary>
		/// Same logic as SwitchDomeLightOn, applied to GPIO _2, CoaxialLight and
		/// BrightnessCoaxialLight.
		/// </summary>
		internal void SwitchCoaxialLightOn(bool on, bool max = false)
		{
			if (Dimmer == null)
			{
				SwitchLightOn(GPIO._2, on);
			}
			else
			{
				if (max)
				{
					CoaxialLight?.Dim((on) ? 1d : 0d);
				}
				else
				{
					double percent = (on) ? BrightnessCoaxialLight : 0;
					CoaxialLight?.Dim(percent);
				}
				CoaxialLightOn = on;
			}
		}

		/// <summary>
		/// The horizontal and vertical factors are read only for the log; only the binning mode is
		/// returned.
		/// </summary>
		private BinningMode UpdateBinning()
		{
			Status status = Camera.Size.Binning.GetFactorHorizontal(out int horzFactor);

			LogReceive($@"{nameof(Camera.Size)}.{nameof(Camera.Size.Binning)}.{nameof(Camera.Size.Binning.GetFactorHorizontal)}(out {horzFactor})");

			CheckStatus(status);

			status = Camera.Size.Binning.GetFactorVertical(out int vertFactor);

			LogReceive($@"{nameof(Camera.Size)}.{nameof(Camera.Size.Binning)}.{nameof(Camera.Size.Binning.GetFactorVertical)}(out {vertFactor})");

			CheckStatus(status);

			status = Camera.Size.Binning.Get(out BinningMode mode);
			
			LogReceive($@"{nameof(Camera.Size)}.{nameof(Camera.Size.Binning)}.{nameof(Camera.Size.Binning.Get)}({mode})");

			CheckStatus(status);

			return mode;
		}

		/// <summary>
		/// Disable is always accepted. Any other mode must have all its flag bits present in
		/// binningModesSupported, so a combined mode with one unsupported bit is rejected with
		/// uEyeCameraException before the camera is called.
		/// </summary>
		private void SetBinning(BinningMode mode)
		{
			if (mode != BinningMode.Disable && (binningModesSupported & mode) != mode)
			{
				throw new uEyeCameraException($"Ids{DeviceId}: {nameof(BinningMode)} = {mode} not supported", ApplicationErrors.BinningModeNotSupported);
			}

			LogSend($@"{nameof(Camera.Size)}.{nameof(Camera.Size.Binning)}.{nameof(Camera.Size.Binning.Set)}({mode})");

			Status status = Camera.Size.Binning.Set(mode);

			CheckStatus(status);
		}

		/// <summary>
		/// Same flag check as SetBinning, against subsamplingModesSupported.
		/// </summary>
		private void SetSubSampling(SubsamplingMode mode)
		{
			if (mode != SubsamplingMode.Disable && (subsamplingModesSupported & mode) != mode)
			{
				throw new uEyeCameraException($"Ids{DeviceId}: {nameof(SubsamplingMode)} = {mode} not supported", 
					ApplicationErrors.SubsamplingModeNotSupported);
			}

			LogSend($@"{nameof(Camera.Size)}.{nameof(Camera.Size.Subsampling)}.{nameof(Camera.Size.Subsampling.Set)}({mode})");


			Status status = Camera.Size.Subsampling.Set(mode);

			CheckStatus(status);
		}

		/// <summary>
		/// Unlike UpdateBinning, none of these statuses is checked, so the mode is returned even if
		/// a call failed.
		/// </summary>
		private SubsamplingMode UpdateSubsampling()
		{
			Camera.Size.Subsampling.GetFactorHorizontal(out int horzFactor);

			LogReceive($@"{nameof(Camera.Size)}.{nameof(Camera.Size.Subsampling)}.{nameof(Camera.Size.Subsampling.GetFactorHorizontal)}({horzFactor})");

			Camera.Size.Subsampling.GetFactorVertical(out int vertFactor);

			LogReceive($@"{nameof(Camera.Size)}.{nameof(Camera.Size.Subsampling)}.{nameof(Camera.Size.Subsampling.GetFactorVertical)}({vertFactor})");

			Camera.Size.Subsampling.Get(out SubsamplingMode mode);

			LogReceive($@"{nameof(Camera.Size)}.{nameof(Camera.Size.Subsampling)}.{nameof(Camera.Size.Subsampling.Get)}(out {mode})");

			return mode;
		}

		private System.Drawing.Rectangle UpdateAoi()
		{
			Status status = Camera.Size.AOI.Get(out System.Drawing.Rectangle rect);

			LogReceive($@"{nameof(Camera.Size)}.{nameof(Camera.Size.AOI)}.{nameof(Camera.Size.AOI.Get)}(out {nameof(rect)}: {rect})");

			CheckStatus(status);

			return rect;
		}

		/// <summary>
		/// Only logs the width and height limits; no property is updated.
		/// </summary>
		private void UpdateSizeRange()
		{
			Status status = Camera.Size.AOI.GetSizeRange(out Range<int> widthRange, out Range<int> heightRange);

			LogReceive($@"{nameof(Camera.Size)}.{nameof(Camera.Size.AOI)}.{nameof(Camera.Size.AOI.GetSizeRange)}(out minWidth: {widthRange.Minimum}, out maxWidth: {widthRange.Maximum}, out minHeight: {heightRange.Minimum}, out maxHeight: {heightRange.Maximum})");

			CheckStatus(status);
		}

		/// <summary>
		/// Convenience overload that refreshes the position range only for its log entry and
		/// discards the results.
		/// </summary>
		private void UpdatePosRange()
		{
			int xIncr;
			int yIncr;

			int xMax;
			int yMax;

			UpdatePosRange(out xIncr, out yIncr, out xMax, out yMax);
		}

		/// <summary>
		/// Returns the increments and maxima of the AOI position. The minima appear only in the
		/// log, and the out values are assigned after CheckStatus.
		/// </summary>
		private void UpdatePosRange(out int xIncr, out int yIncr, out int xMax, out int yMax)
		{
			Status status = Camera.Size.AOI.GetPosRange(out Range<int> xRange, out Range<int> yRange);

			LogReceive($@"{nameof(Camera.Size)}.{nameof(Camera.Size.AOI)}.{nameof(Camera.Size.AOI.GetPosRange)}(out xMin: {xRange.Minimum}, out {nameof(xMax)}: {xRange.Maximum}, out {nameof(xIncr)}: {xRange.Increment}, out yMin: {yRange.Minimum}, out {nameof(yMax)}: {yRange.Maximum}, out {nameof(yIncr)}: {yRange.Increment})");

			CheckStatus(status);

			xIncr = xRange.Increment;
			yIncr = yRange.Increment;

			xMax = xRange.Maximum;
			yMax = yRange.Maximum;
		}

		/// <summary>
		/// Logs whether arbitrary AOIs are supported and writes a table of the camera's image
		/// formats to the trace.
		/// </summary>
		private void RequestAoiPossibilities()
		{
			Status status = Camera.Size.ImageFormat.GetArbitraryAOISupported(out bool arbitraryAoiSupported);

			LogReceive($@"{nameof(Camera.Size)}.{nameof(Camera.Size.ImageFormat)}.{nameof(Camera.Size.ImageFormat.GetArbitraryAOISupported)}(out {arbitraryAoiSupported})");

			CheckStatus(status);

			status = Camera.Size.ImageFormat.GetList(out ImageFormatInfo[] imageFormatInfoList);

			LogReceive($@"{nameof(Camera.Size)}.{nameof(Camera.Size.ImageFormat)}.{nameof(Camera.Size.ImageFormat.GetList)}(out {imageFormatInfoList.Length})");

			CheckStatus(status);

			Trace.WriteLine(ImageFormatInfo2a(imageFormatInfoList) ?? "");
		}

		/// <summary>
		/// Builds a fixed-width text table. Positive alignments right-align and negative ones
		/// left-align, so FormatID 5 becomes eight spaces and "5", and the name is padded on the
		/// right to 30 characters.
		/// </summary>
		private string ImageFormatInfo2a(IEnumerable<ImageFormatInfo> formatInfoList)
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendLine(@"Format ID|            Name              | Resolution|  Position |          Binning         |         SubSampling      |SensorScalerFactor");
			sb.AppendLine(@"---------+------------------------------+-----------+-----------+--------------------------+--------------------------+------------------");

			foreach (ImageFormatInfo pInfo in formatInfoList)
			{
				Size<int> sampling = pInfo.Size;
				Point<int> offset = pInfo.Position;

				sb.AppendLine
				(
					$"{pInfo.FormatID,9}|{pInfo.FormatName,-30}|{sampling.Width,4} X {sampling.Height,4}| {offset.X,4}, {offset.Y,4}| {pInfo.BinningMode,-25}| {pInfo.SubsamplingMode,-25}| {pInfo.SensorScalerFactor,-10}"
				);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Sends the rectangle as is; any alignment to the position increments is left to the
		/// caller and the SDK.
		/// </summary>
		private void SetAoi(System.Drawing.Rectangle rect)
		{
			LogSend($@"{nameof(Camera.Size)}.{nameof(Camera.Size.AOI)}.{nameof(Camera.Size.AOI.Set)}({rect})");

			Status status = Camera.Size.AOI.Set(rect);

			CheckStatus(status);
		}

		/// <summary>
		/// Under the memory lock, frees all buffers the SDK lists and then allocates new ones. When
		/// Memory is null, nothing is done apart from a trace line.
		/// </summary>
		private void ReallocateMemory()
		{
			lock (syncObjectIdsMemory)
			{
				Memory idsMemory = Camera.Memory;

				if (idsMemory == null)
				{
					Trace.WriteLine(@"memory = null: not streaming?");
					return;
				}

				{
					Status status;

					status = idsMemory.GetList(out int[] ids);

					CheckStatus(status);

					// A null id list skips the Free call, and allocation still follows.
					if (ids != null)
					{
						LogReceive($@"{nameof(Memory)}.{nameof(Memory.GetList)}(out {ids.Length})");

						LogSend($@"{nameof(Memory)}.{nameof(Memory.Free)}()");

						status = idsMemory.Free(ids);

						CheckStatus(status);
					}
					else
					{
						LogReceive($@"{nameof(Memory)}.{nameof(Memory.GetList)}(out {0})");
					}

					LogSend($@"{nameof(Memory)}.{nameof(Memory.Allocate)}()");

					status = idsMemory.Allocate();

					CheckStatus(status);
				}
			}
		}

		/// <summary>
		/// The bus speed is only logged and checked; the stored values come from
		/// UpdateBandwidthParameters.
		/// </summary>
		internal void UpdateBandwidth()
		{
			Status status = Camera.Information.GetBusSpeed(out int speed);

			LogReceive($@"{nameof(Camera.Information)}.{nameof(Camera.Information.GetBusSpeed)}(out {speed}) ({nameof(status)} = {status})");

			CheckStatus(status);
			UpdateBandwidthParameters();
		}

		/// <summary>
		/// Neither status is checked. Invariant formatting keeps '.' as the decimal mark in the
		/// log; the peak is logged unrounded and the average to one decimal.
		/// </summary>
		private void UpdateBandwidthParameters(bool log = true)
		{
			Camera.Information.GetPeakBandwidth(out double peakMbPerSecond);

			if (log)
			{
				LogReceive(FormattableString.Invariant($@"{nameof(Camera.Information)}.{nameof(Camera.Information.GetPeakBandwidth)}(out {peakMbPerSecond} [MB/s])"));
			}

			PeakBandWidthInMBpS = peakMbPerSecond;

			Camera.Information.GetAvgBandwidth(out double avgMbPerSecond);

			if (log)
			{
				LogReceive(FormattableString.Invariant($@"{nameof(Camera.Information)}.{nameof(Camera.Information.GetAvgBandwidth)}(out {avgMbPerSecond:F1} [MB/s])"));
			}

			AvgBandWidthInMBpS = avgMbPerSecond;
		}

		/// <summary>
		/// Stores the pixel-clock limits and the list of discrete clocks. The status of GetList is
		/// not checked, and the array is copied into a new List.
		/// </summary>
		private void UpdatePixelclockRange(bool log = true)
		{
			Status status = Camera.Timing.PixelClock.GetRange(out Range<int> range);

			if (log)
			{
				LogReceive($@"{nameof(Camera.Timing)}.{nameof(Camera.Timing.PixelClock)}.{nameof(Camera.Timing.PixelClock.GetRange)}(out {range} [MHz])");
			}

			CheckStatus(status);

			PixelClockMinInMHz = range.Minimum;
			PixelClockMaxInMHz = range.Maximum;

			status = Camera.Timing.PixelClock.GetList(out int[] pixelclockListInMHz);

			if (log)
			{
				LogReceive($@"{nameof(Camera.Timing)}.{nameof(Camera.Timing.PixelClock)}.{nameof(Camera.Timing.PixelClock.GetList)}(out {string.Join(",", pixelclockListInMHz)} [MHz])");
			}

			PixelclockList = new List<int>(pixelclockListInMHz);
		}

		/// <summary>
		/// Only ever lowers the clock. For example, with the reduction flag set and 86 MHz above a
		/// system-wide maximum of 43, SetPixelClock(43) is called; otherwise nothing happens.
		/// </summary>
		private void ReducePixelclockIfRequired()
		{
			if (SubjectToPixelclockReduction && PixelClockInMHz > SystemwideMaxPixelClockInMHz)
			{
				SetPixelClock(SystemwideMaxPixelClockInMHz);
			}
		}

		private void UpdatePixelclock(bool log = true)
		{
			Status status;

			status = Camera.Timing.PixelClock.Get(out int pixelClockInMHz);

			if (log)
			{
				LogReceive($@"{nameof(Camera.Timing)}.{nameof(Camera.Timing.PixelClock)}.{nameof(Camera.Timing.PixelClock.Get)}(out {pixelClockInMHz} [MHz])");
			}

			CheckStatus(status);

			PixelClockInMHz = pixelClockInMHz;
		}

		/// <summary>
		/// Stores the minimum and maximum frame rates reported by the camera.
		/// </summary>
		private void UpdateFramerateRange(bool log = true)
		{
			Status status;

			status = Camera.Timing.Framerate.GetFrameRateRange(out Range<double> range);

			if (log)
			{
				LogReceive(FormattableString.Invariant($@"{nameof(Camera.Timing)}.{nameof(Camera.Timing.Framerate)}.{nameof(Camera.Timing.Framerate.GetFrameRateRange)}(out {range.Minimum:F1} - {range.Maximum:F1})"));
			}

			CheckStatus(status);

			FramerateMin = range.Minimum;
			FramerateMax = range.Maximum;
		}

		/// <summary>
		/// While HoldFramerate is set, the camera's target frame rate is read and checked but does
		/// not overwrite TargetFrameRate. The log text says "(ignoring)" in every case.
		/// </summary>
		private void UpdateFramerate(bool log = true)
		{
			Status status = Camera.Timing.Framerate.Get(out double targetFrameRate);

			if (log)
			{
				LogReceive(FormattableString.Invariant($@"{nameof(Camera.Timing)}.{nameof(Camera.Timing.Framerate)}.{nameof(Camera.Timing.Framerate.Get)}(out {nameof(targetFrameRate)}: {targetFrameRate:F1}) (ignoring)"));
			}

			CheckStatus(status);

			if (!HoldFramerate)
			{
				TargetFrameRate = targetFrameRate;
			}
		}

		private void UpdateExposureRange(bool log = true)
		{
			Status status = Camera.Timing.Exposure.GetRange(out Range<double> range);

			if (log)
			{
				LogReceive(FormattableString.Invariant($@"{nameof(Camera.Timing)}.{nameof(Camera.Timing.Exposure)}.{nameof(Camera.Timing.Exposure.GetRange)}(out {range.Minimum:F1} - {range.Maximum:F1})"));
			}

			CheckStatus(status);

			ExposureTimeMinInMs = range.Minimum;
			ExposureTimeMaxInMs = range.Maximum;
		}

		/// <summary>
		/// The range is refreshed before the value. While HoldExposureTime is set, neither
		/// ExposureTimeInMs nor the auto-brightness target is updated.
		/// </summary>
		private void UpdateExposure(bool log = true)
		{
			UpdateExposureRange(log);

			Status status = Camera.Timing.Exposure.Get(out double exposureTime);

			if (log)
			{
				LogReceive(FormattableString.Invariant($@"{nameof(Camera.Timing)}.{nameof(Camera.Timing.Exposure)}.{nameof(Camera.Timing.Exposure.Get)}(out exposureTime {exposureTime:F2})"));
			}

			CheckStatus(status);

			if (!HoldExposureTime)
			{
				ExposureTimeInMs = exposureTime;

				UpdateAutoBrightnessTarget(log);
			}
		}

		/// <summary>
		/// Stores the limits of the software auto-brightness reference as unsigned values.
		/// </summary>
		private void UpdateAutoBrightnessTargetRange(bool log)
		{
			Status status = Camera.AutoFeatures.Software.Reference.GetRange(out Range<uint> autoBrightnessTargetRange);

			if (log)
			{
				LogReceive($@"{nameof(Camera.AutoFeatures)}.{nameof(Camera.AutoFeatures.Software)}.{nameof(Camera.AutoFeatures.Software.Reference)}.{nameof(Camera.AutoFeatures.Software.Reference.GetRange)}(out {nameof(autoBrightnessTargetRange)}: {autoBrightnessTargetRange})");
			}

			CheckStatus(status);

			AutoBrightnessTargetMin = autoBrightnessTargetRange.Minimum;
			AutoBrightnessTargetMax = autoBrightnessTargetRange.Maximum;
		}
		#endregion implementation via uEye Cockpit
	}
}
