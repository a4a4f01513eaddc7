/*
 * When a sensor changes, pushes that sensor's settings to the DSP. Also picks and sends stage
 * motor currents, gates commands by firmware version and build time, drives lights and outputs,
 * and moves compressed blocks of the tester-configuration EEPROM in packet-sized chunks. Each
 * EEPROM helper sends a synchronous command and then reads the reply fields (eepromConfig,
 * eepromData, eepromStored). Force graph samples are collected under syncObjectForceGraphData and
 * checked against a one-shot trigger armed by SetTriggerForce. Stored blocks are compressed before
 * writing and decompressed after reading, so both directions must use the matching BaseStore pair.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

using WELRORA.BaseClasses;
using WELRORA.BridgeInterfaces;
using WELRORA.ByteDataStore;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma {
	public partial class Motherboard : SimpleINotifyPropertyChangedImplementation, IDataSender, IPluggableDevice, IBasicPluggableDeviceClass, IDeviceWithCommandsForFlashingEeprom, IXmlSerializableConfiguration, INameProvider, IXmlSerializable, IEquatable<Motherboard>, ISensorController, INotifyPropertyChanged, IClampingProvider, IDisposable {
		/// <summary>
		/// Sends a sensor's settings to the DSP as numbered, progress-reported steps; when delay is
		/// true, each step waits 5 s first. A disabled sensor gets its overload, tool protection
		/// and touchdown detection switched off and a neutral calibration. An enabled sensor gets
		/// overload limits, calibration, filters and nulling, and its tool protection limits are
		/// set last. A null sensor is left untouched.
		/// </summary>
		internal void SendSensorSpecificDataToDsp(ISensorAssembly sensorAssembly, bool delay = false) {
			Utils45.LogFunctionCall(this, "SendSensorSpecificDataToDsp");
			int step = 0;

			// Cleared on every call, before the sensor is checked, so nulling is re-enabled even
			// when the assembly has no sensor.
			disableNulling = false;
			ISensor sensor = sensorAssembly.Sensor;

			if (sensor != null) {
				if (sensorAssembly.Disabled) {
					if (delay) {
						Thread.Sleep(TimeSpan.FromSeconds(5));
					}
					Utils.ReportProgress(
						$"Tester: Sensor changed, sending sensor specific data to dsp " +
							$"step {++step}, disabled sensor, disable and clear sensor overload"
					);
					DisableSensorOverLoad();

					if (delay) {
						Thread.Sleep(TimeSpan.FromSeconds(5));
					}
					Utils.ReportProgress(
						$"Tester: Sensor changed, sending sensor specific data to dsp " +
							$"step {++step}, disabled sensor, disable tool protection"
					);
					DisableToolProtection();

					if (delay) {
						Thread.Sleep(TimeSpan.FromSeconds(5));
					}
					Utils.ReportProgress(
						$"Tester: Sensor changed, sending sensor specific data to dsp " +
							$"step {++step}, disabled sensor, send bogus calibration values for the force sensor"
					);
					// Only the linear coefficient is nonzero, so whatever the ADC reports yields
					// no meaningful force while the sensor is disabled.
					SendCommandADCSetCalibrationParameters(
						f3: 0d,
						f2: 0d,
						f1: 0.000001,
						f0: 0d
					); // calibration that has value=0 for any force

					if (MeasurementUnit != null) {
						if (delay) {
							Thread.Sleep(TimeSpan.FromSeconds(5));
						}
						Utils.ReportProgress(
							$"Tester: Sensor changed, sending sensor specific data to dsp " +
								$"step {++step}, disabled sensor, disable touchdown detection"
						);
						// Touchdown detection lives on the measurement unit, so this step is
						// skipped when no unit is attached.
						MeasurementUnit.EnableTouchdownDetection(false);
					}
				} else {
					if (delay) {
						Thread.Sleep(TimeSpan.FromSeconds(5));
					}
					Utils.ReportProgress(
						$"Tester: Sensor changed, sending sensor specific data to dsp " +
							$"step {++step}, sending sensor overload limits"
					);
					// Limits are sent in raw ADC counts; the matching forces in newtons are
					// derived further down, and only when calibration data exists.
					SendCommandADCSetSensorOverloadLimits(sensor.AdcLevelMin, sensor.AdcLevelMax, true);

					ICalibrationData calibrationData = sensor.CalibrationData;

					if (calibrationData != null) {
						if (delay) {
							Thread.Sleep(TimeSpan.FromSeconds(5));
						}
						Utils.ReportProgress(
							$"Tester: Sensor changed, sending sensor specific data to dsp " +
								$"step {++step}, disable tool protection prior to changing the calibration values"
						);
						// always disable before updating the values
						DisableToolProtection();

						if (delay) {
							Thread.Sleep(TimeSpan.FromSeconds(5));
						}
						Utils.ReportProgress(
							$"Tester: Sensor changed, sending sensor specific data to dsp " +
							$"step {++step}, set calibration values force sensor"
						);
						SetCalibrationParameters(calibrationData);

						// Temperature calibration is only traced here; no temperature value is
						// sent to the DSP in this method.
						if (sensor.TemperatureCalibrationData is { } temperatureCalibrationData) {
							Trace.WriteLine(
								string.Format(
									CultureInfo.InvariantCulture,
									"Applying temperature calibration data: '{0}'",
									temperatureCalibrationData
								)
							);
						}

						// Without calibration data this block is skipped, so these four overload
						// properties keep the values of the previously installed sensor.
						SensorOverloadForceMinInAdCounts = sensor.AdcLevelMin;
						SensorOverloadForceMaxInAdCounts = sensor.AdcLevelMax;
						// The force limits come from passing the ADC limits through the sensor's
						// own calibration, so they always correspond to the limits just sent.
						SensorOverloadForceMin = calibrationData.ApplyCalibration(sensor.AdcLevelMin);
						SensorOverloadForceMax = calibrationData.ApplyCalibration(sensor.AdcLevelMax);

						Trace.WriteLine(
							string.Format(
								CultureInfo.InvariantCulture,
								"sensorOverloadForceMin = {0,12:F4} [N] (= {1,12:F2} [gf])",
								SensorOverloadForceMin, SensorOverloadForceMin / SiUnitsBase.NewtonPerGramForce
							)
						);
						Trace.WriteLine(
							string.Format(
								CultureInfo.InvariantCulture,
								"sensorOverloadForceMax = {0,12:F4} [N] (= {1,12:F2} [gf])",
								SensorOverloadForceMax, SensorOverloadForceMax / SiUnitsBase.NewtonPerGramForce
							)
						);
					}

					if (delay) {
						Thread.Sleep(TimeSpan.FromSeconds(5));
					}
					Utils.ReportProgress(
						$"Tester: Sensor changed, sending sensor specific data to dsp " +
							$"step {++step}, sending filter parameters"
					);
					// A named filter is sent by name. Otherwise the sensor's own filter object
					// goes out under the label "<built-in>". The tool protection/touchdown filter
					// is only sent when it has a name.
					if (!string.IsNullOrEmpty(sensor.NameFilterMeasurement)) {
						SendFilterParametersForceMeasurement(
							FilteredSignal.ForceSensor_Measurement, sensor.EnableFilterMeasurement,
							sensor.NameFilterMeasurement
						);
					} else {
						SendFilterParametersForceMeasurement(
							FilteredSignal.ForceSensor_Measurement, sensor.EnableFilterMeasurement,
							/*the name of the filter*/"<built-in>", sensor.FilterMeasurement
						);
					}
					if (!string.IsNullOrEmpty(sensor.NameFilterToolProtectAndTouchdownDetection)) {
						SendFilterParametersForceMeasurement(
							FilteredSignal.ForceSensor_ToolProtectionAndTouchdownDetection, sensor.EnableFilterToolProtectAndTouchdownDetection,
							sensor.NameFilterToolProtectAndTouchdownDetection
						);
					}

					if (delay) {
						Thread.Sleep(TimeSpan.FromSeconds(5));
					}
					Utils.ReportProgress(
						$"Tester: Sensor changed, sending sensor specific data to dsp " +
							$"step {++step}, null force sensor"
					);
					// is required ... this is not done automatically,
					// but the reason to overwrite the old null level of the previous installed sensor
					NullSensor();

					// Repeats nulling up to 10 more times, 20 ms apart, until two averages differ
					// by less than 1% relative. Example: old 1000, new 1005 gives |−5/1005| ≈
					// 0.005, so it stops. An average of exactly 0 never counts as settled, so all
					// 10 retries run.
					double oldValue = NulledValueAveragedADCounts;
					for (int i = 0; i < 10; i++) {
						Thread.Sleep(TimeSpan.FromSeconds(0.020));
						NullSensor();
						if (NulledValueAveragedADCounts != 0 &&
							Math.Abs((oldValue - NulledValueAveragedADCounts) / NulledValueAveragedADCounts) < 0.010) {
							break;
						} else {
							oldValue = NulledValueAveragedADCounts;
						}
					}

					Utils.ReportProgress(
						$"Tester: Sensor changed, sending sensor specific data to dsp " +
							$"step {++step}, set force limits for collision detect"
					);
					// don't assume any force can be detected ... the values required are updated only after nulling

					if (delay) {
						Thread.Sleep(TimeSpan.FromSeconds(5));
					}
					// Runs after nulling because the collision limits depend on the fresh null
					// level.
					SetToolProtectionLimits(false, true, "now we know the values for this sensor");
				}
			}
		}

		/// <summary>
		/// Maps only X, Y and Z; any other axis, such as WAxis, throws with AxisNotAvailable.
		/// </summary>
		private static MotionAxes LinearAxisToMotorAxis(LinearAxis linearAxis) {
			switch (linearAxis) {
				case LinearAxis.X: return MotionAxes.X;
				case LinearAxis.Y: return MotionAxes.Y;
				case LinearAxis.Z: return MotionAxes.Z;
				default: throw new CoreCondorSigmaException(string.Format("Connot convert {0} to a motionAxis", linearAxis), ApplicationErrors.AxisNotAvailable);
			}
		}
		/// <summary>
		/// Needs at least three configured axes. LinearAxes[0], [1] and [2] supply the X, Y and Z
		/// results, and an axis without a Technosoft driver yields 0 for both currents. Homing uses
		/// the axis's homing currents only when the firmware supports custom homing current.
		/// Otherwise standby comes from the axis and running from GetAdvisedCurrent(0).
		/// </summary>
		public virtual void GetOptimalCurrentsTechnosoftMotorDrivers(double expectedForce,
				IEnumerable<LinearAxis> axesThatWillbeUsed, bool forHoming, out double standbyCurrentX, out double runningCurrentX,
				out double standbyCurrentY, out double runningCurrentY,
				out double standbyCurrentZ, out double runningCurrentZ) {

			if (!Utils.HasMinimalElements(LinearAxes, 3)) {
				throw new CoreCondorSigmaException("The axes have not yet been configured", ApplicationErrors.AxesHaveNotYetBeenConfigured);
			}

			if (LinearAxes[0] is IHasTechnosoftMotorDriver linearAxis0) {
				// This overload reports a failed check instead of throwing, so an old firmware can
				// report once per Technosoft axis, up to three times.
				if (forHoming && CheckSoftwareVersion(minimumVersionSetCustomHomingCurrent, true, "Custom homing motorcurrent settings")) {
					standbyCurrentX = linearAxis0.HomingLowCurrent;
					runningCurrentX = linearAxis0.HomingHighCurrent;
				} else {
					standbyCurrentX = linearAxis0.StandbyCurrent;
					runningCurrentX = linearAxis0.GetAdvisedCurrent(0);
				}
			} else {
				standbyCurrentX = 0;
				runningCurrentX = 0;
			}

			if (LinearAxes[1] is IHasTechnosoftMotorDriver linearAxis1) {
				if (forHoming && CheckSoftwareVersion(minimumVersionSetCustomHomingCurrent, true, "Custom homing motorcurrent settings")) {
					standbyCurrentY = linearAxis1.HomingLowCurrent;
					runningCurrentY = linearAxis1.HomingHighCurrent;
				} else {
					standbyCurrentY = linearAxis1.StandbyCurrent;
					runningCurrentY = linearAxis1.GetAdvisedCurrent(0);
				}
			} else {
				standbyCurrentY = 0;
				runningCurrentY = 0;
			}

			if (LinearAxes[2] is IHasTechnosoftMotorDriver linearAxis2) {
				if (forHoming && CheckSoftwareVersion(minimumVersionSetCustomHomingCurrent, true, "Custom homing motorcurrent settings")) {
					standbyCurrentZ = linearAxis2.HomingLowCurrent;
					runningCurrentZ = linearAxis2.HomingHighCurrent;
				} else {
					standbyCurrentZ = linearAxis2.StandbyCurrent;
					runningCurrentZ = linearAxis2.GetAdvisedCurrent(0);
				}
			} else {
				standbyCurrentZ = 0;
				runningCurrentZ = 0;
			}

			// Each axis that will be used is matched to a configured axis by AxisId. Its running
			// current is replaced with the advised current for expectedForce, and standby is set
			// to the same value, so a loaded axis holds full current while idle. Passing WAxis
			// here throws in LinearAxisToMotorAxis.
			if (axesThatWillbeUsed != null) {
				foreach (LinearAxis linearAxis in axesThatWillbeUsed) {
					MotionAxes motionAxis = LinearAxisToMotorAxis(linearAxis);
					foreach (BaseAxisLinear axis in LinearAxes) {
						if (motionAxis == axis.AxisId) {
							IHasTechnosoftMotorDriver axisWithTechnosoftMotorDriver = axis as IHasTechnosoftMotorDriver;
							switch (motionAxis) {
								case MotionAxes.X:
									runningCurrentX = axisWithTechnosoftMotorDriver == null ? 0 : axisWithTechnosoftMotorDriver.GetAdvisedCurrent(expectedForce);
									standbyCurrentX = runningCurrentX;
									break;
								case MotionAxes.Y:
									runningCurrentY = axisWithTechnosoftMotorDriver == null ? 0 : axisWithTechnosoftMotorDriver.GetAdvisedCurrent(expectedForce);
									standbyCurrentY = runningCurrentY;
									break;
								case MotionAxes.Z:
									runningCurrentZ = axisWithTechnosoftMotorDriver == null ? 0 : axisWithTechnosoftMotorDriver.GetAdvisedCurrent(expectedForce);
									standbyCurrentZ = runningCurrentZ;
									break;
								default:
									throw new CoreCondorSigmaException(string.Format("{0} not supported", motionAxis), ApplicationErrors.AxisNotAvailable);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Throws a configuration error when LinearAxes is null; an empty list returns false.
		/// </summary>
		private bool AtLeastOneAxisUsesTechnosoftMotorDriver() {
			if (LinearAxes == null) {
				throw new CondorSigmaException("The system has not be configured yet. Restore a backup or generate a default configuration and restart", WELRORA.CondorSigma.ApplicationErrors.ConfigurationError);
			}

			foreach (BaseAxisLinear linearAxis in LinearAxes) {
				if (linearAxis is IHasTechnosoftMotorDriver) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The Technosoft check is computed once and cached in a nullable field, so later changes
		/// to LinearAxes are not picked up. Systems without such drivers return before anything is
		/// logged or sent.
		/// </summary>
		public void PrepareStages(double expectedForce, IEnumerable<LinearAxis> axesThatWillbeUsed, bool forHoming = false) {
			if (!atLeastOneAxisUsesTechnosoftMotorDriverCached.HasValue) {
				atLeastOneAxisUsesTechnosoftMotorDriverCached = AtLeastOneAxisUsesTechnosoftMotorDriver();
			}

			if (atLeastOneAxisUsesTechnosoftMotorDriverCached == false) {
				return; // this system doesn't use technosoft motor drivers
			}
			Trace.WriteLine(
				string.Format(CultureInfo.InvariantCulture,
					"{0}(expectedForce = {1:F2} [N], axes = {2}, forHoming = {3})",
					Utils45.GetNameOfCallingFunction(),
					expectedForce, Utils.array2a(axesThatWillbeUsed), forHoming
				)
			);
			GetOptimalCurrentsTechnosoftMotorDrivers(expectedForce, axesThatWillbeUsed, forHoming, out var standbyCurrentX, out var runningCurrentX, out var standbyCurrentY, out var runningCurrentY, out var standbyCurrentZ, out var runningCurrentZ);

			// Standby currents are sent before running currents, in that order, for all three
			// stages at once.
			SendCommandMotionSetStandbyMotorCurrentStages(standbyCurrentX, standbyCurrentY, standbyCurrentZ);

			SendCommandMotionSetMotorCurrentStages(runningCurrentX, runningCurrentY, runningCurrentZ);
		}

		/// <summary>
		/// Picks the calibration or the measurement filter name. The enable flag is always
		/// EnableFilterMeasurement, and the filter always targets the measurement signal. Nothing
		/// is sent when no measurement unit, active assembly or sensor is present.
		/// </summary>
		public void ApplySensorFilter(bool calibrationFilter) {
			Utils45.LogFunctionCall($"{nameof(calibrationFilter)}: {calibrationFilter}");

			if (MeasurementUnit?.ActiveSensorAssembly?.Sensor is { } sensor) {
				string filterName = calibrationFilter ? sensor.NameFilterCalibration : sensor.NameFilterMeasurement;
				SendFilterParametersForceMeasurement(
					FilteredSignal.ForceSensor_Measurement,
					sensor.EnableFilterMeasurement,
					filterName
				);
			}
		}

		/// <summary>
		/// Trace helpers: "&lt;" marks traffic received from Sigma and "&gt;" traffic sent to it.
		/// CallerMemberName fills in the calling method's name when none is passed.
		/// </summary>
		private static void LogReceiveSmartNoParams([CallerMemberName] string nameCallingFunction = "") {
			Trace.WriteLine(Utils.Timestamp + " < Sigma." + nameCallingFunction + "()");
		}
		private static void LogReceiveSmartWithParams(string parameters, [CallerMemberName] string nameCallingFunction = "") {
			Trace.WriteLine(Utils.Timestamp + " < Sigma." + nameCallingFunction + "(" + parameters + ")");
		}
		private static void LogSendSmartNoParams([CallerMemberName] string nameCallingFunction = "") {
			Trace.WriteLine(Utils.Timestamp + " > Sigma." + nameCallingFunction + "()");
		}
		private static void LogSendSmartWithParams(string parameters, [CallerMemberName] string nameCallingFunction = "") {
			Trace.WriteLine(Utils.Timestamp + " > Sigma." + nameCallingFunction + "(" + parameters + ")");
		}
		private static void LogSend(string msg) {
			Trace.WriteLine(Utils.Timestamp + " > Sigma." + msg);
		}
		internal static void LogReceive(string msg) {
			Trace.WriteLine(Utils.Timestamp + " < Sigma." + msg);
		}

		/// <summary>
		/// Runs ApplicationSettingsBase.Upgrade only while the UpgradeSettings flag is set. The
		/// flag is cleared and saved at once, so the upgrade happens once per settings version. The
		/// current App.config is traced on every call.
		/// </summary>
		private static void UpgradeUserSettings() {
			Settings settings = Settings.Default;

			if (settings.UpgradeSettings) {
				settings.Upgrade();
				settings.UpgradeSettings = false; // never re-upgrade
				settings.Save();
			}

			Trace.WriteLine("App.config (" + settings.GetType().FullName + "):");
			Trace.WriteLine(GetAppConfig());
		}

		/// <summary>
		/// A strictly newer software version passes at once and an older one fails. Only an equal
		/// version goes on to the build-time check.
		/// </summary>
		private bool CheckSoftwareVersionAndBuildTime(ushort major, ushort minor, DateTime minimumBuildTime) {
			int minimumSoftwareVersion = Utils.MajorMinorToVersion(major, minor);

			if (SoftwareVersion > minimumSoftwareVersion) {
				return true; // this should always be possible for later versions of the DSP software
			}

			if (!CheckSoftwareVersion(minimumSoftwareVersion)) {
				return false;
			}

			return CheckBuildTime(minimumBuildTime);
		}

		protected bool CheckSoftwareVersion(Version minimumVersion, [CallerMemberName] string operation = "") {
			return CheckSoftwareVersion(minimumVersion, false, true, operation);
		}

		private bool CheckSoftwareVersion(Version minimumVersion, bool report, [CallerMemberName] string operation = "") {
			return CheckSoftwareVersion(minimumVersion, false, report, operation);
		}

		/// <summary>
		/// Compares VersionFirmware, while the integer overloads below compare SoftwareVersion.
		/// Depending on the flags, a failure throws, is reported through Utils.ReportError, or is
		/// only traced, and in the non-throwing cases returns false.
		/// </summary>
		private bool CheckSoftwareVersion(Version minimumVersion, bool throwExceptionOnFailure,
				bool report = true, [CallerMemberName] string operation = "") {

			if (VersionFirmware < minimumVersion) {
				VersionException ex = new VersionException(VersionFirmware, minimumVersion, operation);

				if (throwExceptionOnFailure) {
					throw ex;
				}
				if (report) {
					Utils.ReportError(ex);
				} else {
					Trace.WriteLine(ex.Message);
				}

				return false;
			}

			return true;
		}

		internal bool CheckSoftwareVersion(ushort major, ushort minor) {
			int minimumSoftwareVersion = Utils.MajorMinorToVersion(major, minor);
			return CheckSoftwareVersion(minimumSoftwareVersion);
		}

		/// <summary>
		/// Only traces a lower version and returns false, so callers quietly skip the command.
		/// </summary>
		private bool CheckSoftwareVersion(int miniumumSoftwareVersion) {
			if (SoftwareVersion < miniumumSoftwareVersion) {
				Trace.WriteLine(Utils.Timestamp +
					string.Format(" ... ignoring Sigma command (requires software version {0}, this software version is {1})",
					Utils.Version2a(miniumumSoftwareVersion), Utils.Version2a(SoftwareVersion)));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Uses &lt;=, so a build made exactly at minimumBuildTime is also rejected; only strictly
		/// later builds pass.
		/// </summary>
		protected bool CheckBuildTime(DateTime minimumBuildTime) {
			if (BuildTime <= minimumBuildTime) {
				Trace.WriteLine(Utils.Timestamp + string.Format(".. ignoring Sigma command, required build for this command = {0}, this build is {1}", minimumBuildTime, BuildTime));
				return false;
			}

			return true;
		}

		/// <summary>
		/// The port's enum value is used as the index into DigitalOutputs, and any nonzero fraction
		/// switches the output on. With no digital outputs configured, nothing happens.
		/// </summary>
		private void SetIoDependingIndicators(GPOUT_port gpOut_port, double fraction) {
			int i = (int)gpOut_port;
			if (DigitalOutputs != null) {
				DigitalOutputs[i].Value = fraction != 0;
			}
		}

		/// <summary>
		/// Each channel receives the master intensity scaled by its own setting. Example: master
		/// 0.5 with LightIntensityChannel1 = 0.8 sends 0.4 to channel 1.
		/// </summary>
		public void ApplyMasterLight(double masterLightIntensity) {
			Settings settings = Settings.Default;
			SendCommandGenericSetLightChannel(LightChannel.LightChannel_0, masterLightIntensity * settings.LightIntensityChannel0);
			SendCommandGenericSetLightChannel(LightChannel.LightChannel_1, masterLightIntensity * settings.LightIntensityChannel1);
			SendCommandGenericSetLightChannel(LightChannel.LightChannel_2, masterLightIntensity * settings.LightIntensityChannel2);
		}

		public virtual void ApplyMasterLight() {
			// do nothing
		}

		/// <summary>
		/// Sets a single channel with the same scaling as the three-channel overload; channels
		/// other than 0–2 throw NotImplementedException.
		/// </summary>
		internal void ApplyMasterLight(LightChannel lightChannel, double masterLightIntensity) {
			Settings settings = Settings.Default;

			switch (lightChannel) {
				case LightChannel.LightChannel_0:
					SendCommandGenericSetLightChannel(lightChannel, masterLightIntensity * settings.LightIntensityChannel0);
					break;
				case LightChannel.LightChannel_1:
					SendCommandGenericSetLightChannel(lightChannel, masterLightIntensity * settings.LightIntensityChannel1);
					break;
				case LightChannel.LightChannel_2:
					SendCommandGenericSetLightChannel(lightChannel, masterLightIntensity * settings.LightIntensityChannel2);
					break;
				default:
					throw new NotImplementedException(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), lightChannel));
			}
		}

		/// <summary>
		/// Ports 0 to 3 are set to 0. An exception is passed to Utils.HandleException and not
		/// rethrown, and any ports after the failing one are not sent.
		/// </summary>
		private void SwitchOffAllOutputPorts() {
			try {
				for (byte i = 0; i < 4; i++) {
					SendCommandGenericSetExternalOutput((GPOUT_port)i, 0);
				}
			} catch (Exception exc) {
				Utils.HandleException(exc, false);
			}
		}

		/// <summary>
		/// Always targets the EEPROM assigned to the tester configuration. The data is compressed
		/// first, and the compressed length must fit memoryArea.size, as asserted in
		/// WriteMemoryArea.
		/// </summary>
		internal void StoreMemoryArea(MemoryArea memoryArea, byte[] data) {
			const DspChip dspChip = DspChip.EepromAssignedToTesterConfiguration;
			Utils.ReportProgress(string.Format("storing '{0}' in '{1}'", memoryArea.description, ParameterNameToHumanReadableConverter.Convert(dspChip.ToString(), false)));
			byte[] compressedData = BaseStore.CompressByteArrayForEeprom(data);
			WriteMemoryArea(dspChip, memoryArea, compressedData);
			Utils.ReportProgress(string.Format("'{0}' stored", memoryArea.description));
		}

		/// <summary>
		/// Reads the full area size, not just the length that was stored, and passes all of it to
		/// the decompressor.
		/// </summary>
		internal byte[] ReadMemoryArea(MemoryArea memoryArea) {
			const DspChip dspChip = DspChip.EepromAssignedToTesterConfiguration
				;
			return BaseStore.DecompressByteArrayFromEeprom(ReadMemoryArea(dspChip, memoryArea));
		}

		internal void WriteMemoryArea(DspChip dspChip, MemoryArea memoryArea, byte[] data) {
			Trace.Assert(memoryArea.size >= data.Length);
			WriteMemoryArea(dspChip, memoryArea.address, data);
		}

		/// <summary>
		/// Queries the chip for its size and maximum package length, then writes in chunks no
		/// larger than that package limit. It advances by the byte count the device reports as
		/// stored, so the loop ends only once those counts add up to data.Length. Example: 300
		/// bytes with a 128-byte limit, fully stored each time, goes out as 128, 128 and 44.
		/// </summary>
		void WriteMemoryArea(DspChip dspChip, int startAddress, byte[] data) {
			SendCommandConfigurationGetEepromConfigSync(dspChip, out uint size, out uint _, out uint limitMaxNrOfBytesToSendInOnePackage, out byte _);

			Trace.Assert(size >= startAddress + data.Length);
			uint i = 0;
			while (i < data.Length) {
				uint dataLength = (uint)data.Length - i;
				if (dataLength > limitMaxNrOfBytesToSendInOnePackage) {
					dataLength = limitMaxNrOfBytesToSendInOnePackage;
				}
				// i serves both as the source offset in data and as the offset added to
				// startAddress on the chip.
				SendCommandConfigurationStoreEepromDataSync(dspChip, i, (uint)startAddress + i, dataLength, data, out _, out uint n);
				i += n;
			}
		}

		internal byte[] ReadMemoryArea(DspChip dspChip, MemoryArea memoryArea) {
			return ReadMemoryArea(dspChip, memoryArea.address, memoryArea.size);
		}

		/// <summary>
		/// Each request asks for all remaining bytes. The device may return fewer (nRead), starting
		/// at offset j in its own buffer, so those bytes are copied and the loop repeats until
		/// nBytes have arrived.
		/// </summary>
		byte[] ReadMemoryArea(DspChip dspChip, int startAddress, int nBytes) {
			SendCommandConfigurationGetEepromConfigSync(dspChip, out uint size, out _, out uint limitMaxNrOfBytesToSendInOnePackage, out _);

			Trace.Assert(size >= startAddress + nBytes);
			uint i = 0;
			byte[] result = new byte[nBytes];
			while (i < result.Length) {
				uint n = (uint)(result.Length - i);
				SendCommandConfigurationRetrieveEepromDataSync(dspChip, n, (uint)startAddress + i, out byte[] data, out int j, out uint nRead);

				Buffer.BlockCopy(data, j, result, (int)i, (int)nRead);
				i += nRead;
			}
			return result;
		}

		/// <summary>
		/// Sends the synchronous request, then copies the fields that the reply left in
		/// eepromConfig.
		/// </summary>
		void SendCommandConfigurationGetEepromConfigSync(DspChip chip,
			out uint size, out uint totallyStored,
			out uint maxNrOfBytesToSendInOnePackage, out byte byteValueWhenNotInitialized) {

			SendCommandConfigurationGetEepromConfigSync(chip);
			size = eepromConfig.size;
			totallyStored = eepromConfig.totallyStored;
			maxNrOfBytesToSendInOnePackage = eepromConfig.maxNrOfBytesToSendInOnePackage;
			byteValueWhenNotInitialized = eepromConfig.byteValueWhenNotInitialized;
		}

		/// <summary>
		/// The reply must echo the requested address; a mismatch throws, with the exception marked
		/// to be shown in a message box.
		/// </summary>
		void SendCommandConfigurationRetrieveEepromDataSync(DspChip chip,
			uint n, uint destAddress,
			out byte[] data, out int i, out uint nRead) {

			SendCommandConfigurationRetrieveEepromDataSync(chip, n, destAddress);
			if (destAddress != eepromData.destAddress) {
				throw new ConfigurationException(
					string.Format("Error reading eeprom (destAddress ({0:F8}) != eepromData.destAddress ({1:F8}))", destAddress, eepromData.destAddress), ApplicationErrors.NoModuleImplementingOutputTriggerHasBeenConfigured){
					ShowInMessageBox = true
				};
			}

			data = eepromData.data;
			i = eepromData.i;
			nRead = eepromData.n;
		}

		/// <summary>
		/// Returns the size and stored count that the reply left in eepromStored; WriteMemoryArea
		/// advances by the stored count.
		/// </summary>
		void SendCommandConfigurationStoreEepromDataSync(DspChip chip,
			uint sourceAddress, uint destAddress, uint n, byte[] data, out uint size, out uint stored) {
			SendCommandConfigurationStoreEepromDataSync(chip, sourceAddress, destAddress, n, data);
			size = eepromStored.size;
			stored = eepromStored.stored;
		}

		/// <summary>
		/// Arms a one-shot trigger; the sign of triggerForce picks the direction in
		/// AddForceGraphData. The trigger is armed before the DoTriggers check, so it stays armed
		/// even when the exception is thrown.
		/// </summary>
		public void SetTriggerForce(double triggerForce) {
			this.triggerForce = triggerForce;
			triggerOnForceExceeded = true;
			if (DoTriggers == null) {
				throw new ConfigurationException("No module implementing output trigger has been configured", ApplicationErrors.NoModuleImplementingOutputTriggerHasBeenConfigured){
					ShowInMessageBox = true
				};
			}
		}

		public void EnableStopTestingOnExternalTrigger() {
			stopTestingOnExternalTrigger = true;
		}

		/// <summary>
		/// Shares the force graph lock, so events and samples are never added concurrently; the
		/// list is created on first use.
		/// </summary>
		private void AddMeasurementEvent(IMeasurementEvent measurementEvent) {
			lock (syncObjectForceGraphData) {
				if (MeasurementEvents == null) {
					MeasurementEvents = new List<IMeasurementEvent>();
				}
				MeasurementEvents.Add(measurementEvent);
			}
		}

		/// <summary>
		/// Appends a sample under the lock while keeping indexes strictly increasing. With more
		/// than 1000 samples, the list is emptied when the machine is idle. A sample with index 0
		/// empties a non-empty list and is itself dropped, so the next sample starts the new list.
		/// Samples whose index is not above the last one are ignored.
		/// </summary>
		private void AddForceGraphData(ForceGraphData forceGraphData) {
			lock (syncObjectForceGraphData) {
				if (ForceGraphDatas == null) {
					ForceGraphDatas = new List<ForceGraphData>();
				}

				// hardcoded
				if (ForceGraphDatas.Count > 1000) {
					if (!MachineBusy) {
						ForceGraphDatas = new List<ForceGraphData>();
					}
				}

				if (ForceGraphDatas.Count > 0) {
					if (forceGraphData.Index == 0) {
						// a very simple test that didn't require any motions could not detect any reset (as the reset happened before)
						ForceGraphDatas = new List<ForceGraphData>();
					} else if (forceGraphData.Index > ForceGraphDatas[ForceGraphDatas.Count - 1].Index) {
						// Only add if this item has a larger index than the last one. This is the way to get
						// rid of the old force graph data when we take out our fingers when the max measurement furce is 5gf or higher
						ForceGraphDatas.Add(forceGraphData);
					}
				} else {
					ForceGraphDatas.Add(forceGraphData);
				}
			}

			// Runs outside the lock. A positive triggerForce fires when force ≥ it, and zero or
			// negative fires when force ≤ it; example: −2 N fires at −2.1 N. After firing, the
			// trigger sends the output, records an event and disarms itself.
			if (triggerOnForceExceeded) {
				bool trigger = false;
				if (triggerForce > 0) {
					if (forceGraphData.Force >= triggerForce) {
						trigger = true;
					}
				} else {
					if (forceGraphData.Force <= triggerForce) {
						trigger = true;
					}
				}
				if (trigger) {
					SendTriggerForceExceeded(DoTriggers);
					AddMeasurementEvent(new MeasurementEventForceExceeded(forceGraphData.Index, forceGraphData.Force));
					Trace.WriteLine(
						string.Format(CultureInfo.InvariantCulture, "Force of {0:F2} [N] detected, {1} triggerForce ({2:F2} [N])",
							forceGraphData.Force, triggerForce > 0 ? ">" : "<", triggerForce)
					);
					triggerOnForceExceeded = false;
					this.triggerForce = 0;
				}
			}
		}

		/// <summary>
		/// WAxis maps to the P joystick axis; any other value besides X, Y and Z throws
		/// ArgumentException.
		/// </summary>
		private static JoystickMapping LinearAxisToJoystickMapping(LinearAxis linearAxis) {
			switch (linearAxis) {
				case LinearAxis.X: return JoystickMapping.MotionAxis_X;
				case LinearAxis.Y: return JoystickMapping.MotionAxis_Y;
				case LinearAxis.Z: return JoystickMapping.MotionAxis_Z;
				case LinearAxis.WAxis: return JoystickMapping.MotionAxis_P;
				default: throw new ArgumentException("linearAxis");
			}
		}

		/// <summary>
		/// Does nothing unless joysticks are connected, so an unsupported axis only throws when
		/// they are.
		/// </summary>
		public void EnableAxis(LinearAxis linearAxis, bool enable) {
			if (JoysticksConnected) {
				JoystickMapping joystickMapping = LinearAxisToJoystickMapping(linearAxis);
				MapJoyStickAxis(joystickMapping, enable);
			}
		}
	}
}
