using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using MvvmFoundation.Wpf;
using WELRORA.BaseClasses;
using WELRORA.ByteDataStore;
using WELRORA.CondorSigma;
using WELRORA.EasyJoysticks;
using WELRORA.ImageStoreImpl;
using WELRORA.MoveApi;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using Utils = WELRORA.UtilsManaged.Utils;

/// This file defines the CondorSigma object.  It provides the serial port
/// communications software with a stub representing the CondorSigma.

namespace WELRORA.CoreCondorSigma
	{
	public partial class Motherboard : SimpleINotifyPropertyChangedImplementation, IDataSender, IPluggableDevice, IBasicPluggableDeviceClass, IDeviceWithCommandsForFlashingEeprom, IXmlSerializableConfiguration,
	                           INameProvider, IXmlSerializable, IEquatable<Motherboard>, ISensorController, System.ComponentModel.INotifyPropertyChanged, IClampingProvider, IDisposable
		{
	#region Tester configuration/properties
	#region Unmanaged
		private void   FlashFirmwareImage(WELRORA.ImageStoreImpl.ImageStoreImpl      imageStore,
		                                  TesterInterface.FlashImageLocation flashImageLocation,
		                                  string              location)
			{
			Trace.WriteLine(string.Format("{0}('{1}', {2}, '{3}')", Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this, "FlashFirmwareImage"), imageStore.Name, flashImageLocation, location));
			Flashing = true;
			double originalSampleFrequency = SampleFrequency;

			try
				{
				// Sampling is stopped for the duration of the transfer; the finally block restores
				// the previous frequency even when a check below throws or the transfer fails.
				SampleFrequency = 0;

				// Firmware older than 5.1 can only be flashed to the bootloader location, so any
				// other target is refused before any data is transmitted.
				if (!CheckSoftwareVersion(5, 1) && flashImageLocation != TesterInterface.FlashImageLocation.BootLoader)
					{
					throw new CoreCondorSigmaException(string.Format("Attempt to transmit '{0}' to '{1}'. This firmware version only support flashing to the bootloader location", Path.GetFileName(location), flashImageLocation), ApplicationErrors.OnlyUpdateOfBootLoaderAllowed);
					}

				bool currentlyUpdatingFirmwareSafely;
				// For locations that require the measurement unit to be removed, flashing is
				// refused unless the update is reported safe or the application runs in factory
				// mode.
				if (FlashingOnlyAllowedWhenHeadRemoved(flashImageLocation) && !IsUpdateFirmwareSafe(out currentlyUpdatingFirmwareSafely) && !Settings.Default.FactoryMode)
					{
					throw new CoreCondorSigmaException(string.Format("When flashing '{0}' the measurement unit should have been removed (prior to powering up the machine)", flashImageLocation), ApplicationErrors.RemoveHeadBeforeUpdating);
					}

				Utils.ReportProgress(string.Format("Transmitting '{0}' ...", Path.GetFileName(location)));

				imageStore.TransmitFileContents(location);

				Utils.ReportProgress(string.Format("'{0}' has been transmitted, flashing to {1}", Path.GetFileName(location), flashImageLocation));

				// The program location must be set before FlashImage is issued, because FlashImage
				// does not take the location itself.
				SendCommandConfigurationSetFlashImageProgramLocation(flashImageLocation);
				// The timeout depends on the target location, so it is looked up here rather than
				// fixed.
				double nanoseconds = GetTimeoutTime(flashImageLocation);
				// The chip number is cast through byte, so only its low 8 bits select the chip.
				FlashImage((DspChip) (byte) imageStore.Chip, nanoseconds);
				}
			finally
				{
				// Restoring happens before Flashing is cleared, so anything watching Flashing sees
				// the original frequency once flashing has ended.
				SampleFrequency = originalSampleFrequency;
				Flashing = false;
				}
			}
		#endregion

		public void ClearEeprom(int chip)
			{
			SendCommandConfigurationClearEeprom((DspChip)(byte)chip);
			}

		/// <summary>
		/// Read back the configuration data from the Sigma
		/// </summary>
		/// <param name="chip">Nr of DSP chip</param>
		public void GetEepromConfig(int chip)
			{
			SendCommandConfigurationGetEepromConfigSync((DspChip)(byte) chip);
			}

		public void RetrieveEepromData(int chip, uint n, uint destAddress)
			{
			// Read from eeprom, data will be present in eepromData
			SendCommandConfigurationRetrieveEepromDataSync((DspChip)(byte) chip, n, destAddress);
			}

		public void StoreEepromData(int chip, uint sourceAddress, uint destAddress, uint n, byte[] data)
			{
			SendCommandConfigurationStoreEepromDataSync((DspChip)(byte) chip, sourceAddress, destAddress, n, data);
			}

		public void FlushEepromData(int chip, uint destinationAddress, uint n)
			{
			// The dirty flag is cleared for every chip, but a flash command is sent only for the
			// Flash chip; the other chips get no command here.
			configIsDirty = false;

			// NOTE: With the original code Eeprom data was never flushed in the case of a store to the DSP-ROM (bug #5864)
			// With revision 1936 a new command has been implemented to achieve this and this command is used here
			if ((byte) chip == (int) DspChip.FlashAssignedToTesterConfiguration)
				{
				SendCommandConfigurationFlash((DspChip)(byte) chip);
				}
			}

		#region Configuration

		private string GetNewestConfigBackupFile()
			{
			string        directory               = MachineParameters.AutomaticBackupsDir;
			const string  autoBackupSearchPattern = "CondorSigma_*_*.sigmaconfig.xml";
			// Without a serial number, any automatic backup is a candidate; with one, only backups
			// carrying this serial number are considered.
			string        searchPattern           = string.IsNullOrEmpty(SerialNumber) ? autoBackupSearchPattern : prefix + SerialNumber + "_*.sigmaconfig.xml";
			return Utils.GetNewestFile(directory, searchPattern);
			}

		public string DeletePattern
			{ get { return "CondorSigma_*.sigmaconfig.xml"; } }

		/// <summary>
		/// Calculate the default filename to use for the backup of the machine configuration
		/// </summary>
		/// <returns></returns>
		public string SuggestFilename()
			{
			return prefix + WELRORA.UtilsManaged.Utils.mkValidFileName(SerialNumber) + extensionSigmaConfig;
			}


		/// <summary>
		/// Get the firmware version and set the configuration.
		/// This serves one cause/effect line, so having a member function
		/// with a misleading name that does so much is acceptable
		/// </summary>
		public void GetVersionAndSetConfiguration()
			{
			VersionFirmware = GetVersionAsVersion();

			// Both configuration stores are rebuilt on every call, with capacities taken from
			// their memory areas; this must happen before SetConfiguration, which reads from them.
			imageStoreConfigImageEeprom = new ImageStoreForConfigurationDataLimitedCapacity("TesterEeprom", (int)DspChip.EepromAssignedToTesterConfiguration, this, memoryAreaConfigEeprom.size);
			imageStoreConfigImageFlash  = new ImageStoreForConfigurationDataLimitedCapacity("TesterFlash",  (int)DspChip.FlashAssignedToTesterConfiguration, this,  memoryAreaConfigFlash.size);
			imageStores  = new WELRORA.ImageStoreImpl.ImageStoreImpl[]
				{
				imageStoreConfigImageEeprom,
				imageStoreConfigImageFlash,
				imageStoreDspFirmwareImage,
				imageStoreMotorDriverConfiguration,
				new ImageStoreForRawData("TesterConfigInFlash", (int) DspChip.FlashAssignedToTesterConfiguration, this)
				};
			// This must come after the image stores are created and VersionFirmware is set,
			// because GetConfigurationBytes uses both.
			SetConfiguration();
			}

		private void SetConfiguration()
			{
			try
				{
				// The flag is cleared only if the device configuration parses; after the backup
				// fallback below it stays true.
				configurationInvalid = true;
				bool               xmlStringFirst;
				byte[] tmp = GetConfigurationBytes(out xmlStringFirst);
				SetConfigFromBytes(tmp, xmlStringFirst);
				configurationInvalid = false;
				}
			catch (XmlException e)
				{
				Utils.ReportError(new CoreCondorSigmaEepromConfigurationException("Invalid configuration", ApplicationErrors.ConfigurationHasInvalidxml, e) {ShowInMessageBox = true}, false, false);

				// Only an XmlException leads to the backup file; any other exception from parsing
				// propagates to the caller.
				string newestConfigBackupFile = GetNewestConfigBackupFile();
				Trace.WriteLine("Fallback to last backup file of the configuration ('" + newestConfigBackupFile + "')");
				byte[] tmp = File.ReadAllBytes(newestConfigBackupFile);
				SetConfigFromBytes(tmp, true);
				}
			}

		/// <summary>
		/// Get the configuration from the 'tester/Motherboard' eeprom or from a backup file
		/// (or any other automated source '# of things to try')
		/// </summary>
		/// <param name="xmlStringFirst"></param>
		/// <returns></returns>
		private byte[] GetConfigurationBytes(out bool xmlStringFirst)
			{
			try
				{
				// Firmware at or above the minimum version keeps the configuration in flash, which
				// is tried first; an uninitialised or empty flash store falls through to the
				// eeprom.
				if (VersionFirmware >= minimumVersionTesterConfigInFlash)
					{
					try
						{
						xmlStringFirst = false;
						return imageStoreConfigImageFlash.Retrieve(0);
						}
					catch (NotInitializedException ex)
						{
						Utils.HandleExpectedException(ex, false, false);
						}
					catch (NoBytesRetrievedException ex)
						{
						Utils.HandleExpectedException(ex, false, false);
						}

					Trace.WriteLine("This tester's config-FLASH probably has not yet been configured, try 'old' eeprom");
					}

				// Both device sources hold image-store data, so the memory-stream parse is tried
				// first.
				xmlStringFirst = false;
				return imageStoreConfigImageEeprom.Retrieve(0);
				}
			catch (ApplicationTimeoutException e)
				{
				// A timeout here is reported as a likely swap of the control and bulk serial
				// ports, and the backup file is then used.
				Settings settings = Settings.Default;
				Utils.ReportError(new SerialPortsConfigurationException($"Expected to receive data from {settings.SerialPortControl}. Consider swapping {settings.SerialPortControl} and {settings.SerialPortBulk} using Windows device manager", e) {ShowInMessageBox = true});
				}
			catch (WELRORA.ByteDataStore.InvalidDataStructureException e)
				{
				Utils.ReportError(new CoreCondorSigmaEepromConfigurationException("Problem with tester's eeprom?", ApplicationErrors.ConfigurationError, e) {ShowInMessageBox = true});
				}
			catch (NotInitializedException e)
				{
				Utils.ReportError(new CoreCondorSigmaEepromConfigurationException("This tester probably has not yet been configured", ApplicationErrors.ConfigurationError, e) {ShowInMessageBox = true});
				}
			catch (NoBytesRetrievedException e)
				{
				Utils.ReportError(new CoreCondorSigmaEepromConfigurationException("Error reading eeprom", ApplicationErrors.CannotReadEeprom, e) { ShowInMessageBox = true });
				}

			// Every reported failure above ends here; the backup file holds a plain XML string,
			// hence xmlStringFirst is true.
			Trace.WriteLine("Fallback to last backup file of the configuration");
			xmlStringFirst = true;
			return File.ReadAllBytes(GetNewestConfigBackupFile());
			}

		private void SetConfigFromBytesUsingXmlString(byte[] bytes)
			{
			Utils45.LogFunctionCallWithoutTimeStamp(this, "SetConfigFromBytesUsingXmlString");
			// The bytes are converted to a string before parsing, unlike the memory-stream
			// variant, which parses the raw bytes.
			string xmlString = TesterBitConverter.ByteArrayToString(bytes);

			Trace.WriteLineIf(tsTesterConfiguration.TraceVerbose, string.Format("Configuration = '{0}'", xmlString));

			using (TextReader tr = new StringReader(xmlString))
				{
				using (XmlReader reader = XmlReader.Create(tr))
					{
					// The flag is set only for the duration of ReadXml, so the property setters
					// can tell a restore from a user edit.
					restoreMachineConfigInProgress = true;
					ReadXml(reader);
					restoreMachineConfigInProgress = false;
					}
				}
			}

		private void SetConfigFromBytesUsingMemoryStream(byte[] bytes)
			{
			using (MemoryStream tr = new MemoryStream(bytes))
				{
				using (XmlReader reader = XmlReader.Create(tr))
					{
					restoreMachineConfigInProgress = true;
					ReadXml(reader);
					restoreMachineConfigInProgress = false;
					}
				}
			}

		public static Motherboard FromXml(string path)
			{
			// This builds a fresh instance from a file; it does not touch a connected device.
			using (XmlReader reader = XmlReader.Create(path))
				{
				Motherboard result = new Motherboard();
				result.ReadXml(reader);
				return result;
				}
			}

		/// <summary>
		/// Set configation properties (path to machine directory, motherboard psn, configuration of axes, etc)
		/// </summary>
		/// <param name="bytes">The bytes that represent the configuration in xml format</param>
		public void SetConfigFromBytes(byte[] bytes)
			{
			SetConfigFromBytes(bytes, false);
			}

		/// <summary>
		/// An ugly workaround to a problem with serial port swap:
		/// in this case I receive an xml string instead of image store configation. This solution fails
		/// to work because ReadXml() will return false when it finds the xml string 'Tester', therefore the called member function
		/// can't know whether all is well.
		///  
		/// </summary>
		/// <param name="bytes"></param>
		/// <param name="xmlStringFirst"><c>true</c> if algorithm to use is, <c>false</c> if algorithm to use is
		/// if normal image store configuration data comes in first</param>
		private void SetConfigFromBytes(byte[] bytes, bool xmlStringFirst)
			{
			if (bytes != null)
				{
				// The raw bytes are parsed first; only an XmlException makes the same bytes be
				// parsed again as a string.
				if (!xmlStringFirst)
					{
					try
						{
						SetConfigFromBytesUsingMemoryStream(bytes);
						}
					catch (XmlException e)
						{
						Utils.HandleExpectedException(e, true, false);
						Trace.WriteLine("Fallback to read xml string");
						SetConfigFromBytesUsingXmlString(bytes);
						}
					}
				else
					{
					SetConfigFromBytesUsingXmlString(bytes);
					}
				}
			else
				{
				// Null input clears the identity and axis configuration instead of keeping stale
				// values.
				Name                = null;
				SerialNumber        = null;
				BuildTime           = default(DateTime);
				ManufacturingDate   = default(DateTime);
				Axes                = null;
				}
			}

		/// <summary>
		/// Construct configuration in bytes
		/// </summary>
		/// <returns></returns>
		public byte[] GetConfigAsBytes()
			{
			// Both flags are set only while serializing, so that the full configuration is written
			// for storage in the machine; they are reset before returning.
			writeConfigForStorageInMachineInProgress    = true;
			writeAllConfigurationData                   = true;
			byte[] bytes = XmlUtils.XmlWriteWithTypeInfoToByteArray("Tester", this);
			writeAllConfigurationData                   = false;
			writeConfigForStorageInMachineInProgress    = false;
			return bytes;
			}

		private void CheckParkAndRmuRotationPosition()
			{
			CheckParkOrRmuRotationPosition(AbsPositionRmuRotation, "RMU rotation position");
			CheckParkOrRmuRotationPosition(AbsPositionPark, "Park position");
			}

		private static void CheckParkOrRmuRotationPosition(PositionWithEnabledAxes position, string prefix)
			{
			// The findings are joined with ";" and a line break, and one SanityException is
			// reported per position, carrying the given prefix.
			StringBuilder sb = new StringBuilder();
			if (!position.MoveZ)
				{
				if (sb.Length > 0)
					{
					sb.AppendLine(";");
					}

				sb.Append("z-axis will not move");
				}

			if (!position.MoveZOnlyIfLower)
				{
				if (sb.Length > 0)
					{
					sb.AppendLine(";");
					}

				sb.Append("the z-axis may unnecessarily be moved downward (when above park or RMU rotation position). In service screen, configuration tester, special positions, right mouse click the 'update button' and select 'edit details ...' to improve this");
				}

			if (sb.Length > 0)
				{
				Utils.ReportError(new SanityException($"{prefix}: {sb.ToString()}"));
				}
			}

		public string GetSummary()
			{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(GetSummaryOfMachine());
			if (MeasurementUnit != null)
				{
				sb.AppendLine(MeasurementUnit.GetSummary());
				}

			return sb.ToString();
			}

		public virtual void SanityCheck()
			{
			// A disconnected tester is not checked at all, so no sanity errors are reported for
			// it.
			if (!IsConnected)
				{
				return;
				}

			if (string.IsNullOrEmpty(SerialNumber))
				{
				Utils.ReportError(new SanityException("The Sigma does not have a serial number", SanityExceptionErrors.SigmaSerialNumberEmpty));
				}
			else
				{
				int serialNumber;
				// Any text that int.TryParse accepts passes this check, regardless of its length.
				if (!int.TryParse(SerialNumber, out serialNumber))
					{
					Utils.ReportError(new SanityException(string.Format("The Sigma's serial number ('{0}') does not look like a good serial number (should be 8 digits, no alphabetic characters)", SerialNumber), SanityExceptionErrors.SigmaSerialNumberNotInteger));
					}
				}

			if (VersionFirmware < minimumVersionRecommended)
				{
				Utils.ReportError(new SanityException(string.Format("Sigma's firmware has version {0}. Minimum version recommended = {1}. Please upgrade", VersionFirmware, minimumVersionRecommended), SanityExceptionErrors.FirmwareVersionTooLow));
				}

			if (OneOrMoreAxesNotReferenced)
				{
				Utils.ReportError(new SanityException("One or more axes not referenced"));
				}

			if (JoysticksConnected)
				{
				bool thereIsAnAxisNotYetCalibrated = false;
				if (JoystickParametersList != null)
					{
					foreach (JoystickParameters joystickParameter in JoystickParametersList)
						{
						// A ZeroPoint of 0 is taken to mean the joystick axis was never
						// calibrated. Every such axis is traced, but only one error is reported.
						if (joystickParameter.ZeroPoint == 0)
							{
							thereIsAnAxisNotYetCalibrated = true;
							Trace.WriteLine(string.Format("Joystick {0} has not yet been calibrated", joystickParameter.JoystickAxis));
							}
						}
					}

				if (thereIsAnAxisNotYetCalibrated)
					{
					Utils.ReportError(new SanityException("Please calibrate the joysticks", SanityExceptionErrors.JoystickNotCalibrated));
					}
				}

			// The park and RMU rotation positions are always checked once the tester is connected,
			// independent of the joystick state.
			CheckParkAndRmuRotationPosition();

			if (LinearAxes != null)
				{
				foreach (BaseAxisLinear axis in LinearAxes)
					{
					axis.SanityCheck();
					}
				}
			}
		#endregion
		#region Temperature
		/// <summary>
		/// Get one (fresh) temperature measurement of the temperature sensor in the force measurement unit
		/// </summary>
		public double GetTemperatureOfForceSensor()
			{
			// Both out values are discarded; only the temperature is returned.
			ushort adCounts;
			uint sampleIndex;
			return GetTemperatureOfForceSensor(out adCounts, out sampleIndex);
			}

		internal static TemperatureSensorId MotionAxisToTemperatureSensorId(MotionAxes motionAxis)
			{
			switch (motionAxis)
				{
				case MotionAxes.Z:
					return TemperatureSensorId.Z_Axis;
				case MotionAxes.X:
					return TemperatureSensorId.X_Axis;
				case MotionAxes.Y:
					return TemperatureSensorId.Y_Axis;
				default:
					throw new CoreCondorSigmaException(string.Format("No temperature associated with {0}-axis", motionAxis), ApplicationErrors.NoTemperatureConfiguredForThisAxis);
				}
			}

		/// <summary>
		/// Get one (fresh) temperature measurement of the temperature sensor in the force measurement unit
		/// </summary>
		/// <param name = "temperatureInADCounts"></param>
		/// <param name = "measurementSampleIndex"></param>
		/// <returns></returns>
		public double GetTemperatureOfForceSensor(out ushort temperatureInADCounts, out uint measurementSampleIndex)
			{
			// The sample index is the last force sample index at the moment of the call, not one
			// tied to this temperature reading.
			measurementSampleIndex = lastForceSampleIndex;
			if (MeasurementUnit != null)
				{
				double temperature                      = MeasurementUnit.RetrieveSensorTemperature(out temperatureInADCounts);
				// The raw AD counts are cached in temperatureOfForceSensorInAdCounts as well as
				// returned to the caller.
				temperatureOfForceSensorInAdCounts      = temperatureInADCounts;
				return temperature;
				}

			// Without a measurement unit no value is returned; the caller always gets an
			// exception.
			throw new BogusTemperatureMeasurementException("No measurement unit", SigmaInterfaceApplicationErrors.BogusTemperatureMeasured);
			}

		/// <summary>
		/// Find out whether we can update the firmware in one go including the bootloader
		/// </summary>
		/// <returns></returns>
		private bool FirmwareSupportsBootLoader()
			{
			// Both conditions must hold: software version 5.1 and the given build time.
			if (CheckSoftwareVersion(5, 1) && CheckBuildTime(new DateTime(2013, 1, 23)))
				{
				return true;
				}

			return false;
			}
		#endregion

		internal void UpdateValidityProperties()
			{
			BootloaderAppValid = SendCommandConfigurationCheckFlashImageProgramLocationSync(TesterInterface.FlashImageLocation.BootLoader);
			ServiceAppValid = SendCommandConfigurationCheckFlashImageProgramLocationSync(TesterInterface.FlashImageLocation.ServiceApp);
			DspAppValid = SendCommandConfigurationCheckFlashImageProgramLocationSync(TesterInterface.FlashImageLocation.DspApp);
			}

		internal void InitiallyProgramFirmware()
			{
			Utils45.LogFunctionCall(this, "InitiallyProgramFirmware");
			// Due to a firmware defect (TRUS-8619) the Sigma *Plus* might go wild. As a workaround I stop all this. The provided firmware doesn't do anything.
			SetSampleFrequency(0);

			Trace.WriteLine("pathServiceApp    = '" + pathServiceApp + "'");
			Trace.WriteLine("pathBootloaderApp = '" + pathBootloaderApp + "'");
			CheckFirmwareVersion();
			Trace.WriteLine("pathNewestDspApp  = '" + pathNewestDspApp + "'");

			// The images are flashed in the order service, bootloader, application, and validity
			// is checked only after all three are done.
			FlashDspFirmwareImage(TesterInterface.FlashImageLocation.ServiceApp, pathServiceApp);
			FlashDspFirmwareImage(TesterInterface.FlashImageLocation.BootLoader, pathBootloaderApp);
			FlashDspFirmwareImage(TesterInterface.FlashImageLocation.DspApp, pathNewestDspApp);

			Utils.ReportProgress("Checking validity");
			UpdateValidityProperties();
			}

		/// <summary>
		/// Need for flashing the initial firmware and update
		/// </summary>
		internal void UpdateFirmware(Window parent)
			{
			Utils45.LogFunctionCall(this, "UpdateFirmware");
			// Due to a firmware defect (TRUS-8619) the Sigma *Plus* might go wild. As a workaround I stop all this. The provided firmware doesn't do anything.
			SetSampleFrequency(0);

			string          firmwareDirectory = Path.Combine(((IMachineParametersResourceDir) MachineParameters).ResourceDir, "Firmware");

			bool firmwareSupportsBootloader = FirmwareSupportsBootLoader();
			Trace.WriteLine(string.Format("firmwareSupportsBootloader     = {0}", firmwareSupportsBootloader));
			// Older firmware needs two runs: this run puts the service app in the bootloader
			// location and shuts down, and the update resumes after a restart.
			if (!firmwareSupportsBootloader)
				{
				// Only this call combines the path with the firmware directory; the other calls
				// pass the path fields unchanged.
				FlashDspFirmwareImage(TesterInterface.FlashImageLocation.BootLoader, Path.Combine(firmwareDirectory, pathServiceApp));
				StringBuilder sb = new StringBuilder();
				sb.AppendLine("The first step in the Sigma firmware update process has been completed.");
				sb.AppendLine("Please power cycle the Sigma. ");
				sb.AppendLine("This application will now shutdown as well.");
				sb.AppendLine("After the restart, the update process continues.");
				Utils.MessageBoxImpl.MessageBoxShow(parent, sb.ToString(), MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, false);
				// The shutdown follows the modal message box, so the user sees the instruction
				// before the application closes.
				WpfControlExtensions.ShutDownInUIThread();
				}
			else
				{
				bool serviceAppInBootloaderLocation = ServiceAppInBootloaderLocation();
				Trace.WriteLine(string.Format("serviceAppInBootloaderLocation = {0}", serviceAppInBootloaderLocation));
				if (serviceAppInBootloaderLocation)
					{
					// This can destroy the preinstalled bootloader-Service-App  (call it X), overwriting it with a Service-App. If you have a service app already, then program at=Update/Bootload location
					// If you have software that is slightly older, you program it in location=Service  (X will be in here).
					//                          and in both cases asks to restart. The software is functional after the restart. 
					//                          One can implement a slightly more complicated procedure such that after the first restart - the software asks to update. This will install the application in location=Service.
					//                          New software will always be installed only at location={Update/Bootload). So after the restart the new software will be installed on Update/Bootload, which is okay then.
					Utils.ReportProgress("Checking validity ServiceApp at its ultimate location");
					// The service app is reflashed only when the tester reports its service
					// location as invalid.
					ServiceAppValid = SendCommandConfigurationCheckFlashImageProgramLocationSync(TesterInterface.FlashImageLocation.ServiceApp);
					if (!ServiceAppValid)
						{
						FlashDspFirmwareImage(TesterInterface.FlashImageLocation.ServiceApp, pathServiceApp);
						}

					FlashDspFirmwareImage(TesterInterface.FlashImageLocation.BootLoader, pathBootloaderApp);
					}

				// The application image is flashed in both cases, and the application shuts down
				// afterwards.
				FlashDspFirmwareImage(TesterInterface.FlashImageLocation.DspApp, pathNewestDspApp);

				StringBuilder sb = new StringBuilder();
				sb.AppendLine("The Sigma firmware update has been completed");
				sb.AppendLine("Please power cycle the Sigma. ");
				sb.AppendLine("This application will now shutdown as well.");
				Utils.MessageBoxImpl.MessageBoxShow(parent, sb.ToString(), MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, false);
				WpfControlExtensions.ShutDownInUIThread();
				}
			}

		private void InitializeNewlyIntroducedParameters(in IEnumerable<BaseAxisLinear> axes)
			{
			if (axes == null)
				{
				return;
				}

			foreach (BaseAxisLinear axis in axes)
				{
				axis.InitializeNewlyIntroducedParameters();
				if (axis is IHasTechnosoftMotorDriver)
					{
					// One axis with a Technosoft driver is enough to set this. The flag is never
					// cleared here.
					SigmaDoesMotionControl = true;
					}
				}
			}

		/// <summary>
		/// Test whether axisIndex is not out of bounds
		/// </summary>
		/// <param name="axisIndex"></param>
		/// <returns><c>true</c> if axisIndex is valid, <c>false</c> otherwise</returns>
		private bool CheckAxis(int axisIndex)
			{
			if (LinearAxes == null)
				{
				Trace.WriteLine("No axes (legitimate if PC receives data from DSP while not yet initialized)");
				return false;
				}

			// Only the upper bound is tested here.
			if (axisIndex > LinearAxes.Count - 1)
				{
				Trace.WriteLine("Attempt to address non existing axis");
				return false;
				}

			return true;
			}

		/// <summary>
		/// Convert the (internal) axis index to the corresponding axis object.
		/// For test purposes it does no harm to return null, because when the PC receives info from the DSP and one
		/// test sends a command that isn't yet fully implemented the PC sometimes sends faulty data
		/// The PC will crash if it can't find the motion axis associated with the data (null pointer)
		/// </summary>
		/// <param name="axisIndex"></param>
		/// <returns></returns>
		private BaseAxisLinear AxisIndexToAxis(int axisIndex)
			{
			if (!CheckAxis(axisIndex))
				{
				return null;
				}

			return LinearAxes[axisIndex];
			}

		private BaseAxisLinear AxisIndexToAxis(TesterInterface.MotionAxes motionAxis)
			{
			// The subtraction is done on bytes, so an axis below WorkholderLike wraps to a large
			// index, which CheckAxis then rejects. For example, WorkholderLike itself maps to
			// index 0, and the next axis maps to index 1.
			byte index = (byte) ((byte) motionAxis - (byte) MotionAxes.X);
			return AxisIndexToAxis(index);
			}
		#endregion
		#region Properties

		/// <summary>
		/// Signal all (GUI) properties that depend on TesterState
		/// </summary>
		protected void SignalAllTesterStateDependentProperties()
			{
			OnPropertyChanged("ToolProtectStateColor");
			OnPropertyChanged("MachineStalledCause");
			OnPropertyChanged("MachineStalled");
			OnPropertyChanged("TesterState");
			}

		/// <summary>
		/// Updates the properties AbortStateAborting and AbortStateAborted and correctly signals the changes in value
		/// These two properties were introduced to simplify the GUI.
		/// </summary>
		private void EvaluateAbortStates()
			{
			//! [0] we're terminating a sequence and the machine is still busy
			AbortStateAborting = AbortInProgress && MachineBusy;

			//! [1] we're terminating a sequence and the machine has already stopped etc.
			AbortStateAborted = AbortInProgress && !MachineBusy;
			}

		protected virtual void EvaluatePauseRequest()
			{
			}
		#endregion
		#region Serial port
		private bool IsBulkportRequired()
			{
			if (usbDriverVersion == UsbDriverVersion.CompositeDriver_2_ComPorts)
				{
				return true;
				}

			return false;
			}

		/// <summary>
		/// Description of the event being reported to the user helping in
		/// debugging / diagnosing problems.
		/// 
		/// Trace.WriteLine(WELRORA.Calibration.Utils.byteArray2aWithAscii(data, data.Length) is just an extending an abbreviation: yes, it does
		/// provide a more visually representation of the data sent; which is only accessible when building a special debug version of the software
		/// 
		/// Trace.WriteLine(string.Format("'{0}'", WELRORA.UtilsManaged.Utils.ByteArrayToString(data)));
		///
		/// is a good way to add info about symbols.
		/// </summary>
		private static void LogEvent(byte[] data)
			{
			// Dumps longer than one 16-byte row start on a new line, so that the rows line up.
			if (data.Length > 16)
				{
				Trace.WriteLine("< " + Environment.NewLine + Utils.byteArray2aWithAscii(data, data.Length));
				}
			else
				{
				Trace.WriteLine("< " + Utils.byteArray2aWithAscii(data, data.Length));
				}
			}

		/// <summary>
		/// Raise the DataReceived event for the received data.
		/// </summary>
		private void OnDataReceived(byte[] data)
			{
			// The handler is read twice; it is not copied to a local before the call.
			if (DataReceived != null)
				{
				DataReceived(this, new DataWrittenOrReceivedEventArgs(data));
				}
			}
		#endregion

		internal void SendFilterParametersForceMeasurement(FilteredSignal filteredSignal, bool enable, string nameFilter)
			{
			if (string.IsNullOrEmpty(nameFilter))
				{
				Trace.WriteLine(string.Format("No filter set for {0}", filteredSignal));
				return;
				}

			// When the filter is disabled, no filter file is read and the filter stays null.
			IDspFilter filter = null;
			if (enable)
				{
				filter = DspFilterDefinedByCoefficients.ReadFilterDefinition(Path.Combine(((IMachineParametersSensorsWithFilters) MachineParameters).FiltersDir, nameFilter));
				}

			SendFilterParametersForceMeasurement(filteredSignal, enable, nameFilter, filter);
			}

		internal void SendFilterParametersForceMeasurement(FilteredSignal filteredSignal, bool enable, string nameFilter, IDspFilter filter)
			{
			Utils45.LogFunctionCall($"{nameof(enable)}: {enable}, {nameof(nameFilter)}: '{nameFilter}'", "SendFilterParametersForceMeasurement");

			// A filter that is missing, not defined by coefficients or invalid leads to disabling
			// the filter on the DSP instead of an error.
			if (enable)
				{
				DspFilterDefinedByCoefficients dspFilterDefinedByCoefficients = filter as DspFilterDefinedByCoefficients;
				if (dspFilterDefinedByCoefficients != null)
					{
					bool isValidFilter = dspFilterDefinedByCoefficients.IsValidFilter();
					Trace.WriteLine($"  {nameof(isValidFilter)}: {isValidFilter}");
					Trace.WriteLine("  Description  : " + dspFilterDefinedByCoefficients.Description);

					if (isValidFilter)
						{
						if (tsLogTesterCommandsAndEvents.TraceInfo)
							{
							Trace.WriteLine(filter.ToString());
							}

						// Coefficients are sent again only when the filter name differs from the
						// last one sent; the enable command is sent either way.
						if (LastForceFilterSent != nameFilter || string.IsNullOrEmpty(nameFilter))
							{
							SendFilterParameters(filteredSignal, nameFilter, dspFilterDefinedByCoefficients);
							LastForceFilterSent = nameFilter;
							}
						else
							{
							Trace.WriteLine($"Filter '{nameFilter}' is already loaded");
							}

						SendCommandForceMeasurementsEnableFilter(filteredSignal, true);
						}
					else
						{
						SendCommandForceMeasurementsEnableFilter(filteredSignal, false);
						}
					}
				else
					{
					SendCommandForceMeasurementsEnableFilter(filteredSignal, false);
					}
				}
			else
				{
				SendCommandForceMeasurementsEnableFilter(filteredSignal, false);
				}
			}

		private void SendFilterParameters(FilteredSignal filteredSignal, string nameFilter, DspFilterDefinedByCoefficients dspFilter)
			{
			// Newer firmware receives the coefficients in a framed sequence of start, numerator
			// chunks, denominator chunks and end. Older firmware gets them all in one command.
			if (VersionFirmware >= minimumVersionOneComport)
				{
				// The lock keeps other writers from interleaving messages inside the start/end
				// frame.
				lock (syncObjectWriteDataToDsp)
					{
					SendCommandForceMeasurementsStartTransmittingFilterCoefficients(filteredSignal, dspFilter.DspFilterDefinedByCoefficientsType, dspFilter.Numerator.Count, dspFilter.Denominator.Count);
					SendFilterNumeratorCoefficients(dspFilter.Numerator, 6);
					SendFilterDenominatorCoefficients(dspFilter.Denominator, 6);
					SendCommandForceMeasurementsEndTransmittingFilterCoefficients();
					}
				}
			else
				{
				SendCommandForceMeasurementsSetFilterCoefficients(filteredSignal, dspFilter.DspFilterDefinedByCoefficientsType, dspFilter.Numerator, dspFilter.Denominator);
				}
			}

		private void SendFilterNumeratorCoefficients(IList<double> coefficients, int maxNrOfCoefficientPerMessage)
			{
			// The coefficients are sent in chunks of at most the given size. For example, 14
			// coefficients with a chunk size of 6 go as chunks at offsets 0, 6 and 12, holding 6,
			// 6 and 2 values. An empty list sends nothing.
			for (int i = 0; i < coefficients.Count; i += maxNrOfCoefficientPerMessage)
				{
				SendCommandForceMeasurementsSendingFilterNumeratorCoefficients(coefficients, i, Math.Min(maxNrOfCoefficientPerMessage, coefficients.Count - i));
				}
			}

		private void SendFilterDenominatorCoefficients(IList<double> coefficients, int maxNrOfCoefficientPerMessage)
			{
			// The chunking is the same as for the numerator: with a chunk size of 6, 8
			// coefficients go as 6 and 2.
			for (int i = 0; i < coefficients.Count; i += maxNrOfCoefficientPerMessage)
				{
				SendCommandForceMeasurementsSendingFilterDenominatorCoefficients(coefficients, i, Math.Min(maxNrOfCoefficientPerMessage, coefficients.Count - i));
				}
			}

		}
	}
