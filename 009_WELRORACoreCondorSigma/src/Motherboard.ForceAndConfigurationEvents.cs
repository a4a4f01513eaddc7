/*
 * Handles events reported by the tester's DSP board for force measurements, configuration, the
 * measurement unit and the ADC. Most handlers log the event with LogReceive, store the reported
 * values in fields or properties, and then Set a wait handle so that code blocked on that reply
 * can continue. Values are always stored before the handle is Set, so a woken waiter reads the new
 * data. StartNewFilePidEvents must run before any PID progress event: it sets pathPidEvents, and
 * without it the progress handler writes nothing. EEPROM events are also passed on to the image
 * store that belongs to the reporting chip, and a head-attached change starts measurement unit
 * detection on the UI thread.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Principal;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Xml.XPath;
using System.Globalization;
using System.Runtime.Remoting;
using System.Linq;
using System.Windows;

using WELRORA.UtilsManaged45;
using WELRORA.UtilsManaged;
using WELRORA.BaseClasses;
using WELRORA.TesterInterface;
using WELRORA.SharedClasses;
using ApplicationErrorsStorage = WELRORA.UtilsManaged.ApplicationErrorsStorage;
using WELRORA.SigmaInterfaces;
using WELRORA.ImageStoreImpl;
using WELRORA.CondorSigma;
using WELRORA.CondorSigmaMeasurementUnits;

namespace WELRORA.CoreCondorSigma
{
	public partial class Motherboard
	{
#region Forces: ForceMeasurements events

/// <summary>
/// Both ADC values are converted to newtons, logged with their gram-force equivalents, and the
/// limit in newtons becomes CurrentTemporaryForceLimit. A zero limit only changes the log text; the
/// stored value is still whatever GetForceFromADCCounts returns for zero counts.
/// </summary>
void HandleForceMeasurementsEventForceLimitSetADCCounts(double limitADCCounts, double currentForceADCCounts)
{
	double forceLimit = GetForceFromADCCounts(limitADCCounts);
	double currentForce = GetForceFromADCCounts(currentForceADCCounts);
	if (limitADCCounts == 0)	// zero ADC counts means unlimited force
	{
		LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}('<unlimited>', currentForce = {1:F0} [ADC counts] (= {2:F4} [N]) (= {3:F2} [gf]))"
			, Utils45.GetNameOfCallingFunction(), currentForceADCCounts, currentForce, currentForce / SiUnitsBase.NewtonPerGramForce));
	}
	else
	{
		// The width specifiers (for example {2,7:F2}) pad the numbers so that successive log lines
		// line up in columns.
		LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}(forceLimit = {1:F0} [ADC counts] (= {2,7:F2} [N]) (= {3,6:F0} [gf]), currentForce = {4:F0} [ADC counts] (= {5,7:F2} [N]) (= {6,6:F0} [gf]))"
			, Utils45.GetNameOfCallingFunction(), limitADCCounts, forceLimit, forceLimit / SiUnitsBase.NewtonPerGramForce, currentForceADCCounts, currentForce, currentForce / SiUnitsBase.NewtonPerGramForce));
	}
	CurrentTemporaryForceLimit = forceLimit;
}

void HandleForceMeasurementsEventNonDestructivePidEnabled(uint sampleIndex, bool on)
{
	LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}(sampleIndex = {1}, on = {2})"
		, Utils45.GetNameOfCallingFunction(), sampleIndex, on));
}

/// <summary>
/// Positions are multiplied by 1,000,000 and labelled µm, so they arrive in metres; for example,
/// 0.0012 m is logged as "1200 [µm]".
/// </summary>
void HandleForceMeasurementsEventLiftDetected(uint index, bool up, double forceInADCounts, double diffInADCounts,
	double xPos, double yPos, double zPos)
{
	StringBuilder sb = new StringBuilder();
	sb.Append(Utils45.GetNameOfCallingFunction());
	sb.Append('(');
	sb.AppendFormat("up = {0}, ", up);
	sb.AppendFormat(CultureInfo.InvariantCulture, "force = {0:F1} [ADCounts], ", forceInADCounts);
	sb.AppendFormat(CultureInfo.InvariantCulture, "diff = {0:F1} [ADCounts], ", diffInADCounts);
	sb.AppendFormat(CultureInfo.InvariantCulture, "xPos = {0:F0} [µm], ", xPos * 1000000);
	sb.AppendFormat(CultureInfo.InvariantCulture, "yPos = {0:F0} [µm], ", yPos * 1000000);
	sb.AppendFormat(CultureInfo.InvariantCulture, "zPos = {0:F0} [µm]", zPos * 1000000);
	sb.Append(')');
	LogReceive(sb.ToString());
	// The index is stored before liftDetectedEvent is Set, so the waiting thread reads the index
	// of this lift.
	sampleIndexLiftDetected = index;
	liftDetectedEvent?.Set();
}

void HandleForceMeasurementsEventNullTrackingOutOfMargin(bool outOfMargin, double deviation)
{
	LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}(outOfMargin = {1}, deviation = {2})"
		, Utils45.GetNameOfCallingFunction(), outOfMargin, deviation));
}

void HandleForceMeasurementsEventHoldForceReachedInAdcCounts(uint sampleIndex, double holdForceInADCCounts)
{
	double holdForce = GetForceFromADCCounts(holdForceInADCCounts);
	LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}(sampleIndex = {1}, {2:F0} [ADC counts]) (= {3:F4} [N]) (= {4:F2} [gf]))"
		, Utils45.GetNameOfCallingFunction(), sampleIndex, holdForceInADCCounts, holdForce, holdForce / SiUnitsBase.NewtonPerGramForce));
	// lastIndexThatShouldAtLeastBeAvailable is also overwritten by the hold-dropped, end-of-test
	// and fallback handlers, so it holds the sample index of whichever of these events came last.
	lastIndexThatShouldAtLeastBeAvailable = sampleIndex;
}

void HandleForceMeasurementsEventHoldForceDroppedInADCCounts(uint sampleIndex, double dropForceADCCounts)
{
	double dropForce = GetForceFromADCCounts(dropForceADCCounts);
	LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}(sampleIndex = {1}, {2:F0} [ADC counts]) (= {3:F4} [N]) (= {4:F2} [gf]))"
		, Utils45.GetNameOfCallingFunction(), sampleIndex, dropForceADCCounts, dropForce, dropForce / SiUnitsBase.NewtonPerGramForce));
	lastIndexThatShouldAtLeastBeAvailable = sampleIndex;
}

void HandleForceMeasurementsEventEndOfTest(uint sampleIndex)
{
	LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}(sampleIndex = {1})"
		, Utils45.GetNameOfCallingFunction(), sampleIndex));
	// The index is updated before endOfTestEvent is Set, so a waiter that wakes on end of test
	// already sees the final sample index.
	lastIndexThatShouldAtLeastBeAvailable = sampleIndex;
	endOfTestEvent?.Set();
}

/// <summary>
/// Besides logging the limit and the force, this records where the fallback happened.
/// FallbackDetected is only set to true here; nothing in this handler clears it.
/// </summary>
void HandleForceMeasurementsEventFallbackDetectedInAdcCounts(uint sampleIndex, double limitInADCCounts, double forceInADCCounts)
{
	double fallbackLimit = GetForceFromADCCounts(limitInADCCounts);
	double fallbackForce = GetForceFromADCCounts(forceInADCCounts);
	LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}(sampleIndex = {1}, limit = {2:F0} [ADC counts] (= {3:F4} [N]) (= {4:F2} [gf]), force = {5:F0} [ADC counts] (= {6:F4} [N]) (= {7:F2} [gf]))"
		, Utils45.GetNameOfCallingFunction(), sampleIndex, limitInADCCounts, fallbackLimit, fallbackLimit / SiUnitsBase.NewtonPerGramForce, forceInADCCounts, fallbackForce, fallbackForce / SiUnitsBase.NewtonPerGramForce));
	lastIndexThatShouldAtLeastBeAvailable = sampleIndex;
	SampleIndexFallback = sampleIndex;
	FallbackDetected = true;
}

void HandleForceMeasurementsEventCurrentIndex(uint sampleIndex)
{
	LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), sampleIndex));
	// The index is stored before waitCurrentSampleIndex is Set, so the thread that requested it
	// reads this value.
	_currentSampleIndex = sampleIndex;
	waitCurrentSampleIndex?.Set();
}

void HandleForceMeasurementsEventNothingToFlush()
{
	// Logging is skipped in production mode, but the handle is still Set so that a waiter is not
	// left blocking.
	if (!inProductionMode) LogReceiveSmartNoParams();
	waitSamplesArrivedOrNothingToFlush?.Set();
}

/// <summary>
/// Creates a CSV file under a WELRORASigmaPidEvents folder in the temp directory, named after the
/// current time. It writes a block of "name, value, unit" parameter rows, a blank line and a column
/// header row. Storing the path in pathPidEvents is what enables the per-sample rows written by the
/// progress handler.
/// </summary>
void StartNewFilePidEvents(double holdForce, NonDestructParameters nonDestructParameters, double holdTime, bool oneShot)
{
	string pathPidEventsDir = Path.Combine(Utils.GetTempDirectory(), @"WELRORASigmaPidEvents");
	Utils.CreateDirectories([pathPidEventsDir]);
	string outFileName = Utils.FormatDateTimeForFileName(DateTime.Now);
	outFileName = Path.ChangeExtension(outFileName, ".csv");
	pathPidEvents = Path.Combine(pathPidEventsDir, outFileName);

	double holdForceInADCCounts = GetForceInADCCounts(holdForce);
	StringBuilder sb = new();
	sb.AppendLine(string.Format("Time, {0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
	// The period row is written as a fixed value; it is not read from the device.
	sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "period, {0}, [s], (bios.tcf)", 0.02));
	sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "HoldForceInADCCounts, {0}, [ADC Counts]", holdForceInADCCounts));
	sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "HoldForce, {0}, [N], {1}, [gf]", holdForce, holdForce / SiUnitsBase.NewtonPerGramForce));
	sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "HoldTime, {0}, [s]", holdTime));
	PIDParameters pidParameters = nonDestructParameters.PidParameters;
	sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "pGain, {0}", pidParameters.pGain));
	sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "iGain, {0}", pidParameters.iGain));
	sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "dGain, {0}", pidParameters.dGain));
	sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "ErrorThreshold, {0}", nonDestructParameters.ErrorThreshold));
	sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "ForceMarginFactor, {0}", nonDestructParameters.ForceMarginFactor));
	// The margin is holdForce times ForceMarginFactor; for example, a hold force of 2 N with a
	// factor of 0.1 gives 0.2 N.
	double forceMargin = holdForce * nonDestructParameters.ForceMarginFactor;
	sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "ForceMargin, {0}, [N], {1}, [gf]", forceMargin, forceMargin / SiUnitsBase.NewtonPerGramForce));
	sb.AppendLine(string.Format("OneShot, {0}", oneShot));
	sb.AppendLine();
	// These seven column names must stay in the same order as the seven values appended per row in
	// HandleForceMeasurementsEventForceControlledSpeedPidControlProgressInAdcCounts.
	sb.Append("time [ms], ");
	sb.Append("force [ADC Counts], ");
	sb.Append("force [N], ");
	sb.Append("err, ");
	sb.Append("diff, ");
	sb.Append("integral, ");
	sb.Append("ctrlVelocityFactor");
	sb.AppendLine();

	// File.AppendAllText creates the file if it does not exist yet; later rows are appended to it.
	File.AppendAllText(pathPidEvents, sb.ToString(), Encoding.UTF8);
}

/// <summary>
/// A row is written only when LogPidEvents is on and StartNewFilePidEvents has set a path. Each
/// call reopens the file and appends one line.
/// </summary>
void HandleForceMeasurementsEventForceControlledSpeedPidControlProgressInAdcCounts(float forceInADCCounts, float err, float diff, float integral, float ctrlVelocityFactor)
{
	if (LogPidEvents && !string.IsNullOrEmpty(pathPidEvents))
	{
		TimeSpan ts = DateTime.Now.TimeOfDay;
		double force = GetForceFromADCCounts(forceInADCCounts);
		StringBuilder sb = new StringBuilder();
		// The time column is milliseconds since local midnight, for example 13:00:00.250 gives
		// 46800250, so it restarts from zero when the date changes.
		sb.AppendFormat(CultureInfo.InvariantCulture, "{0:F0}, ", ts.TotalMilliseconds);
		sb.AppendFormat(CultureInfo.InvariantCulture, "{0:F0}, ", forceInADCCounts);
		sb.AppendFormat(CultureInfo.InvariantCulture, "{0}, ", force);
		sb.AppendFormat(CultureInfo.InvariantCulture, "{0}, ", err);
		sb.AppendFormat(CultureInfo.InvariantCulture, "{0}, ", diff);
		sb.AppendFormat(CultureInfo.InvariantCulture, "{0}, ", integral);
		sb.AppendFormat(CultureInfo.InvariantCulture, "{0}, ", ctrlVelocityFactor);
		sb.AppendLine();
		File.AppendAllText(pathPidEvents, sb.ToString(), Encoding.UTF8);
	}
}
#endregion

#region Configuration events

void HandleConfigurationEventEepromCleared(DspChip chip)
{
	LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), chip));
	// Shows "Eeprom cleared" as progress to the user; no state changes and no wait handle is Set.
	Utils.ReportProgress("Eeprom cleared");
}

void HandleConfigurationEventProtocolVersionInfo(ushort major, ushort minor)
{
	LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), major, minor));
	// Major and minor are combined by Utils.MajorMinorToVersion, and the string form is derived
	// from that result. Both are set before waitProtocolVersion is Set.
	ProtocolVersion = Utils.MajorMinorToVersion(major, minor);
	ProtocolVersionAsString = Utils.Version2a(ProtocolVersion);
	waitProtocolVersion?.Set();
}

void HandleConfigurationEventSoftwareVersionInfo(ushort major, ushort minor)
{
	LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), major, minor));
	// The raw major and minor are kept as well as the combined version. genericWaitHandle is also
	// Set by the build time, running application and USB driver version handlers, so a waiter on
	// it cannot tell which reply arrived.
	_softwareVersionMajor = major;
	_softwareVersionMinor = minor;
	SoftwareVersion = Utils.MajorMinorToVersion(major, minor);
	_softwareVersionAsString = Utils.Version2a(SoftwareVersion);
	genericWaitHandle?.Set();
}

void HandleConfigurationEventSampleFrequency(double actualSampleFrequency)
{
	LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1:F3} [Hz])"
	, Utils45.GetNameOfCallingFunction(), actualSampleFrequency));
	// Only stored; no wait handle is Set for this reply.
	SampleFrequency = actualSampleFrequency;
}

void HandleConfigurationEventEepromConfig(DspChip chip, uint size, uint totallyStored,
	uint maxNrOfBytesToSendInOnePackage, byte byteValueWhenNotInitialized)
{
	// EEPROM traffic can be frequent, so it is logged only when the trace switch is at verbose
	// level.
	if (tsLogTesterCommandsAndEvents.TraceVerbose)
	{
		LogReceive(string.Format("{0}({1}, size = {2}, totallyStored = {3}, maxNrOfBytesToSendInOnePackage = {4}, byteValueWhenNotInitialized = 0x{5:X2})"
			, Utils45.GetNameOfCallingFunction(), chip, size, totallyStored, maxNrOfBytesToSendInOnePackage, byteValueWhenNotInitialized));
	}

	eepromConfig = new EepromConfig {
		size = size,
		totallyStored = totallyStored,
		maxNrOfBytesToSendInOnePackage = maxNrOfBytesToSendInOnePackage,
		byteValueWhenNotInitialized = byteValueWhenNotInitialized
	};

	if (imageStores != null) {
		// The chip enum is cast to int to select the matching image store from imageStores.
		ImageStoreImpl.ImageStoreImpl imageStore = ImageStoreImpl.ImageStoreImpl.ChiptoImageStore((int) chip, imageStores);
		imageStore.HandleEepromConfig(size, totallyStored, maxNrOfBytesToSendInOnePackage, byteValueWhenNotInitialized);
	}

	// waitReadyEeprom is shared by the config, stored and data handlers, so it marks that some
	// EEPROM reply arrived, not which one.
	waitReadyEeprom?.Set();
}

void HandleConfigurationEventEepromStored(DspChip chip, uint size, uint stored, uint totallyStored)
{
	if (tsLogTesterCommandsAndEvents.TraceVerbose)
	{
		LogReceive(string.Format("{0}({1}, size = {2}, stored = {3}, totallyStored = {4})"
			, Utils45.GetNameOfCallingFunction(), chip, size, stored, totallyStored));
	}
	// The latest progress report replaces the previous one in eepromStored.
	eepromStored = new EepromStored{ size = size, stored = stored, totallyStored = totallyStored };

	if (imageStores != null) {
		ImageStoreImpl.ImageStoreImpl imageStore = ImageStoreImpl.ImageStoreImpl.ChiptoImageStore((int) chip, imageStores);
		imageStore.HandleEepromStored(size, stored, totallyStored);
	}

	waitReadyEeprom?.Set();
}

void HandleConfigurationEventEepromData(DspChip chip, uint destAddress, byte[] data, int i, uint n)
{
	if (tsLogTesterCommandsAndEvents.TraceVerbose)
	{
		LogReceive(string.Format("{0}({1}, destAddress = {2}, i = {3}, n = {4})"
			, Utils45.GetNameOfCallingFunction(), chip, destAddress, i, n));
	}
	// i is an int and n a uint, so the sum is computed as a long and cannot wrap. For example,
	// with a 256-byte array, i = 200 and n = 64 give 264 > 256, which is rejected.
	// genericErrorHandle is Set before the throw so that a waiter wakes and can read the message.
	// On this path waitReadyEeprom is not Set.
	if (i + n > data.Length) {
		lastMsgRelatedToGenericErrorHandle = string.Format("{0}: Trying to put {1} bytes from address {2} in an array of length {3}", chip, n, i, data.Length);
		genericErrorHandle?.Set();
		throw new EepromException(lastMsgRelatedToGenericErrorHandle, ApplicationErrorsStorage.EepromUnexpectedByteStreamError);
	}

	eepromData = new EepromData{destAddress = destAddress, data = data, i = i, n = n};
	if (imageStores != null) {
		ImageStoreImpl.ImageStoreImpl imageStore = ImageStoreImpl.ImageStoreImpl.ChiptoImageStore((int) chip, imageStores);
		try {
			imageStore.HandleEepromData(destAddress, data, i, n);
		} catch (EepromException ex) {
			lastMsgRelatedToGenericErrorHandle = chip.ToString();
			genericErrorHandle?.Set();
			throw new EepromException(lastMsgRelatedToGenericErrorHandle, ApplicationErrorsStorage.NoImageDataYet, ex);
		}
	}
	waitReadyEeprom?.Set();
}

void HandleConfigurationEventJoystickMappingEnabled(bool enabled)
{
	LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), enabled));
	// The mapping state is stored before waitReadyEnableJoystickMapping is Set.
	JoysticksEnabled = enabled;
	waitReadyEnableJoystickMapping?.Set();
}

void HandleConfigurationEventFlashed(DspChip chip)
{
	LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), chip));
	waitReadyFlashing?.Set();
}

void HandleConfigurationEventBuildTime(string datetime)
{
	LogReceive(string.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction(), datetime));
	// This reply Sets two handles; waitReadyInitialisation is Set only here, so the build time
	// reply marks initialisation as ready.
	BuildTime = Utils.CompilerDateTimeToDateTime(datetime);

	genericWaitHandle?.Set();
	waitReadyInitialisation?.Set();
}

void HandleConfigurationEventValidityFlashImageLocation(FlashImageLocation flashImageLocation, bool valid)
{
	LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), flashImageLocation, valid));
	// An invalid image is reported through Utils.ReportError rather than thrown, so the validity
	// is still stored and the waiter is still released.
	if (!valid) {
		StringBuilder sb = new StringBuilder();
		sb.AppendFormat("Image at '{0}' not valid", flashImageLocation);

		if (flashImageLocation == FlashImageLocation.Emulator)
		{
			sb.Append(" (This is OK when running from emulator)");
		}

		Utils.ReportError(new MotherboardException(sb.ToString(), ApplicationErrors.FirmwareImageNotValid));
	}

	_lastValidityFlashImageLocation = valid;

	waitValidityFlashImageLocation?.Set();
}

void HandleConfigurationEventCurrentlyRunningApplication(FlashImageLocation imageLocationCurrentlyRunningDspFirmware, ApplicationId kindOfCurrentlyRunningDspFirmware)
{
	LogReceive(string.Format("{0}(imageLocationCurrentlyRunningDspFirmware={1}, kindOfCurrentlyRunningDspFirmware={2})", Utils45.GetNameOfCallingFunction(), imageLocationCurrentlyRunningDspFirmware, kindOfCurrentlyRunningDspFirmware));
	ImageLocationCurrentlyRunningDspFirmware = imageLocationCurrentlyRunningDspFirmware;
	KindOfCurrentlyRunningDspFirmware = kindOfCurrentlyRunningDspFirmware;

	genericWaitHandle?.Set();
}

void HandleConfigurationEventCurrentlyRunningMotionControl(MotionControl motionControl)
{
	LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), motionControl));
	// The motion control value is only logged, not stored.
	waitReadyMotionControl?.Set();
}

void HandleConfigurationEventUsbDriverVersion(UsbDriverVersion usbDriverVersion)
{
	LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), usbDriverVersion));
	// this. separates the field from the parameter of the same name.
	this.usbDriverVersion = usbDriverVersion;
	genericWaitHandle?.Set();
}
#endregion

#region MeasurementUnitControl events

/// <summary>
/// A temporary BaseMUWithTypeInfo is used to ask the unit for its type; the final instance then
/// takes a copy of its state. muCommandParser first points at the temporary object and is then
/// replaced by the result. It returns null, leaving muCommandParser at the temporary object, when
/// no type was reported or there is no objectFactory. When the factory returns null,
/// muCommandParser also becomes null and the temporary object is disposed.
/// </summary>
IMuCommandParser GetInstanceOfMeasurementUnit()
{
	int i = 0;

	BaseMUWithTypeInfo muTemp = new BaseMUWithTypeInfo(this);
	muCommandParser = muTemp;
	// The pre-increment makes the first step shown as step 1.
	Utils.ReportProgress(string.Format("Measurement Unit attached step {0}, Find out what measurement unit is connected", ++i));

	// This call is synchronous; a TimeoutException from it is handled by SafeRetrieveMuType.
	muTemp.SendCommandMURetrieveTypeSync();

	string typeAsString = muTemp.MuType;
	if (typeAsString is not null) {
		Trace.WriteLine(Environment.NewLine + string.Format("Found measurement unit of type '{0}'", typeAsString));

		// A bootloader is recognised by its full type name and built directly, without the object
		// factory.
		if (typeAsString == typeof(MUBootloader).FullName) {
			Utils.ReportProgress("Bootloader attached");
			MUBootloader mub = new MUBootloader();
			muCommandParser = mub;
			mub.Copy(muTemp);
			return mub;
		}

		if (objectFactory is not null) {
			// ConvertOldTypes maps the reported type name before the factory is asked for a
			// matching measurement unit.
			typeAsString = BaseObjectFactory4MEF.ConvertOldTypes(typeAsString);
			IMeasurementUnit mu = objectFactory.CreateMeasurementUnit(typeAsString);
			muCommandParser = mu;
			if (mu is not null) {
				mu.Copy(muTemp);
				mu.GetDeviceType();
			} else {
				Trace.WriteLine(string.Format("'{0}' is not a IMeasurementUnit", typeAsString));
				muTemp.Dispose();
			}
			return mu;
		}
	}

	return null;
}

/// <summary>
/// OnMuChanged always runs exactly once per call. It runs with attached true when detection
/// succeeds; otherwise, when the head is detached or an exception is caught, it runs with attached
/// false. muTemp stays null if GetInstanceOfMeasurementUnit threw.
/// </summary>
void SafeRetrieveMuType(CancellationToken cancellationToken, bool attached)
{
	IMuCommandParser muTemp = null;

	if (attached) {
		try	{
			muTemp = GetInstanceOfMeasurementUnit();
			OnMuChanged(cancellationToken, muTemp, attached: true);
			return;
		}
		catch (TimeoutException ex) {
			// Timeouts get a message that suggests resetting the RMU; any other exception goes to
			// Utils.HandleException.
			Utils.ReportError(new ApplicationTimeoutException("Timeout while requesting type of Measurement Unit (communication problem? Try to reset the RMU)", ex));
		}
		catch (Exception ex) {
			Utils.HandleException(ex);
		}
	}
	OnMuChanged(cancellationToken, muTemp, attached: false);
}

/// <summary>
/// In production mode the early return comes before the try, so waitReadyHeadAttached is not Set on
/// that path. Otherwise only a change of HeadMounted starts detection, and a repeated value does
/// nothing.
/// </summary>
void HandleMeasurementUnitControlEventHeadAttached(bool attached)
{
	LogReceiveSmartWithParams(string.Format("{0}: {1}", nameof(attached), attached));
	if (inProductionMode) {
		Trace.WriteLine(string.Format("Skipped since {0} = {1}", nameof(inProductionMode), inProductionMode));
		return;
	}
	try	{
		if (HeadMounted != attached) {
			HeadMounted = attached;
			if (!ignoreAsyncHeadAttachedMessages) {
				// Detection is queued to the UI thread and runs inside a modal wait dialog.
				// waitReadyHeadAttached can therefore be Set before the queued work has run.
				WpfControlExtensions.QueueInvoke(() =>
				{
					// The token source goes to the dialog, and its token goes to
					// SafeRetrieveMuType; the source is disposed when the using block ends.
					using (CancellationTokenSource cancellationTokenSource = new()) {
						WindowModalPleaseWait dialog = new WindowModalPleaseWait(Application.Current.MainWindow, Resources.Please_wait_until_measurement_unit_has_been_initialized, cancellationTokenSource);
						dialog.doAction(() => SafeRetrieveMuType(cancellationTokenSource.Token, attached));
					}
					return;
				});
			} else {
				Trace.WriteLine("... ignoring (not yet ready for it)");
			}
		}
	} finally {
		// The finally block Sets the handle even if an exception escapes, so a waiter is released
		// whether or not the state changed.
		waitReadyHeadAttached?.Set();
	}
}

void HandleMeasurementUnitControlEventRecoveringFromCommError()
{
	LogReceiveSmartNoParams();
	// These three communication handlers differ only in their message; all of them report
	// RMUCommunicationError and change no state.
	Utils.ReportError(new MotherboardException("DSP - RMU communication error (recoverable)", ApplicationErrors.RMUCommunicationError));
}

void HandleMeasurementUnitControlEventChecksumCommError()
{
	LogReceiveSmartNoParams();
	Utils.ReportError(new MotherboardException("DSP - RMU communication error (checksum)", ApplicationErrors.RMUCommunicationError));
}

void HandleMeasurementUnitControlEventRecoveringFromErrorAborted()
{
	LogReceiveSmartNoParams();
	Utils.ReportError(new MotherboardException("DSP - RMU communication error (Recovering from error aborted)", ApplicationErrors.RMUCommunicationError));
}

#endregion

#region ADC events

void HandleADCEventSampleCalibrated(EnumADCChannels channel, uint index, double value)
{
	LogReceive(Utils45.GetNameOfCallingFunction() + ": Not implemented");
}

/// <summary>
/// Every overload is logged, and ForceSensorOverloadError and forceSensorOverloadEvent are Set in
/// every case. A user-facing error is raised only when the value equals cMaxADCount.
/// </summary>
void HandleADCEventSensorOverloadDetected(EnumADCChannels channel, uint sampleIndex, int limitMin, int limitMax, int value)
{
	LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1}, sampleIndex = {2}, limitMin = {3}, limitMax = {4}, value = {5})",
		Utils45.GetNameOfCallingFunction(), channel, sampleIndex, limitMin, limitMax, value));
	if (value == cMaxADCount) {
		string msg = "Sensor overload";
		if (MeasurementUnit is not null) {
			// When a measurement unit is present, the active sensor's human position index is
			// added to the message.
			msg += $" (Sensor no {MeasurementUnit.HumanPositionIndexActiveSensor})";
		}
		Utils.ReportError(new SensorOverloadException(msg));
	}
	ForceSensorOverloadError = true;
	forceSensorOverloadEvent?.Set();
}

#endregion
}
}
