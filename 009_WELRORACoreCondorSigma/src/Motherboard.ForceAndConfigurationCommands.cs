/*
 * Builds binary command frames for the tester's DSP and sends them, covering the joystick profile,
 * force-measurement and configuration command groups. Every method first logs its call. Some then
 * stop early on a firmware build-time or software-version gate. Each frame starts with a group
 * byte (3, 4 or 6) and a command byte, then the parameters serialized in order by
 * TesterBitConverter. Small fixed frames go out through WriteFile, list-built frames through
 * SendData, and the single-frame filter upload through SendBulkData. Filter coefficients can also
 * be sent in pieces: a start frame with the type and counts, numerator and denominator slice
 * frames, then an end frame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Xml.Serialization;
using WELRORA.ImageStoreImpl;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    public partial class Motherboard : SimpleINotifyPropertyChangedImplementation, IDataSender, IPluggableDevice, IBasicPluggableDeviceClass, IDeviceWithCommandsForFlashingEeprom, IXmlSerializableConfiguration, INameProvider, IXmlSerializable, IEquatable<Motherboard>, ISensorController, INotifyPropertyChanged, IClampingProvider, IDisposable
    {
        /// <summary>
        /// Sends group 3, command 11 for one joystick axis: zero point, dead zone, and the four
        /// values f3 down to f0, in that order.
        /// </summary>
        internal void SendCommandJoysticksSetProfileParameters(JoystickAxes joystickAxis, ushort zeroPointInADCounts, double deadZoneFractionOfJoystickAxisRange, double f3, double f2, double f1, double f0)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1,-23}, zeroPoint: {2} [AD Counts], deadZone: {3} [fraction of joystickAxis range], f3: {4}, f2: {5}, f1: {6}, f0: {7})",
                Utils45.GetNameOfCallingFunction(nameof(SendCommandJoysticksSetProfileParameters)), joystickAxis, zeroPointInADCounts, deadZoneFractionOfJoystickAxisRange, f3, f2, f1, f0));
            var command = new List<byte> { 3, 11, (byte)joystickAxis };
            // The zero-point field is only added when the firmware build time reaches
            // minimumBuildTime4ZeroPoint. Older firmware gets a frame without it, and the dead
            // zone directly follows the axis byte.
            if (BuildTime >= minimumBuildTime4ZeroPoint)
            {
                command.AddRange(TesterBitConverter.GetBytes(zeroPointInADCounts));
            }
            command.AddRange(TesterBitConverter.GetBytes(deadZoneFractionOfJoystickAxisRange));
            command.AddRange(TesterBitConverter.GetBytes(f3));
            command.AddRange(TesterBitConverter.GetBytes(f2));
            command.AddRange(TesterBitConverter.GetBytes(f1));
            command.AddRange(TesterBitConverter.GetBytes(f0));
            SendData(command);
        }

        /// <summary>
        /// Turns one force-measurement event subscription on or off. The frame is 4, 0, event and a
        /// 1/0 flag.
        /// </summary>
        private void SendCommandForceMeasurementsSubscribeToEvent(eventGroupForceMeasurements evnt, bool enabled)
        {
            LogSend(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(nameof(SendCommandForceMeasurementsSubscribeToEvent)), evnt, enabled));
            byte[] command = { 4, 0, (byte)evnt, (byte)(enabled ? 1 : 0) };
            WriteFile(command);
        }

        /// <summary>
        /// Requests a single immediate report of the given force-measurement event.
        /// </summary>
        private void SendCommandForceMeasurementsSendEventOnce(eventGroupForceMeasurements evnt)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(nameof(SendCommandForceMeasurementsSendEventOnce)), evnt));
            byte[] command = { 4, 1, (byte)evnt };
            WriteFile(command);
        }

        /// <summary>
        /// A limit of exactly 0 is logged as unlimited. The 0 itself is still sent unchanged, so
        /// the firmware sees 0 as the limit value.
        /// </summary>
        private void SendCommandForceMeasurementsSetForceLimitADCCounts(double forceLimitADCCounts)
        {
            if (forceLimitADCCounts == 0d)
            {
                LogSend(string.Format(CultureInfo.InvariantCulture, "{0}('<unlimited>')", Utils45.GetNameOfCallingFunction(nameof(SendCommandForceMeasurementsSetForceLimitADCCounts))));
            }
            else
            {
                LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1:F0} [ADC Counts])", Utils45.GetNameOfCallingFunction(nameof(SendCommandForceMeasurementsSetForceLimitADCCounts)), forceLimitADCCounts));
            }
            var command = new List<byte> { 4, 36 };
            command.AddRange(TesterBitConverter.GetBytes(forceLimitADCCounts));
            SendData(command);
        }

        /// <summary>
        /// Sends the bare two-byte command 4, 13, which carries no parameters.
        /// </summary>
        private void SendCommandForceMeasurementsResetIndex()
        {
            LogSend(Utils45.GetNameOfCallingFunction(nameof(SendCommandForceMeasurementsResetIndex)));
            byte[] command = { 4, 13 };
            WriteFile(command);
        }

        internal void SendCommandForceMeasurementsEnableFilter(FilteredSignal filteredSignal, bool enable)
        {
            LogSend(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(nameof(SendCommandForceMeasurementsEnableFilter)), filteredSignal, enable));
            // If the build-time gate fails, nothing is sent and ForceFilterEnabled keeps its old
            // value.
            if (!CheckBuildTime(new DateTime(2012, 2, 8)))
            {
                return;
            }
            var command = new List<byte> { 4, 15, (byte)filteredSignal, (byte)(enable ? 1 : 0) };
            SendData(command);
            // The local ForceFilterEnabled flag only tracks the force-sensor measurement signal,
            // and it is updated only after the frame has been handed to SendData.
            if (filteredSignal == FilteredSignal.ForceSensor_Measurement)
            {
                ForceFilterEnabled = enable;
            }
        }

        private void SendCommandForceMeasurementsSetFilterCoefficients(FilteredSignal filteredSignal, DspFilterDefinedByCoefficientsType dspFilterDefinedByCoefficientsType, IList<double> numeratorCoefficients, IList<double> denominatorCoefficients)
        {
            // A null coefficient list counts as zero entries, so its count field is sent as 0 with
            // no values after it.
            int nrOfNullPoints = numeratorCoefficients != null ? numeratorCoefficients.Count : 0;
            int nrOfPoles = denominatorCoefficients != null ? denominatorCoefficients.Count : 0;
            LogSend(string.Format("{0}({1}, {2}, {3} null points, {4} poles)", Utils45.GetNameOfCallingFunction(nameof(SendCommandForceMeasurementsSetFilterCoefficients)), filteredSignal, dspFilterDefinedByCoefficientsType, nrOfNullPoints, nrOfPoles));
            if (!CheckBuildTime(new DateTime(2012, 2, 28)))
            {
                return;
            }
            var command = new List<byte> { 4, 16, (byte)filteredSignal };
            // The filter-type enum is narrowed to ushort before serializing, so the type field has
            // a fixed width in the frame.
            ushort filterType = (ushort)dspFilterDefinedByCoefficientsType;
            command.AddRange(TesterBitConverter.GetBytes(filterType));
            // Each coefficient block is preceded by its count. For example, 3 numerator and 2
            // denominator values give: 4, 16, signal, type, 3, n0, n1, n2, 2, d0, d1.
            command.AddRange(TesterBitConverter.GetBytes(nrOfNullPoints));
            if (numeratorCoefficients != null)
            {
                foreach (double coefficient in numeratorCoefficients)
                {
                    command.AddRange(TesterBitConverter.GetBytes(coefficient));
                }
            }
            command.AddRange(TesterBitConverter.GetBytes(nrOfPoles));
            if (denominatorCoefficients != null)
            {
                foreach (double coefficient in denominatorCoefficients)
                {
                    command.AddRange(TesterBitConverter.GetBytes(coefficient));
                }
            }
            // The whole filter goes as one array through SendBulkData instead of SendData.
            SendBulkData(command.ToArray());
        }

        /// <summary>
        /// Opens the chunked filter upload. It announces the signal, filter type and both
        /// coefficient counts but carries no coefficient values.
        /// </summary>
        private void SendCommandForceMeasurementsStartTransmittingFilterCoefficients(FilteredSignal filteredSignal, DspFilterDefinedByCoefficientsType dspFilterDefinedByCoefficientsType, int nrOfNullPoints, int nrOfPoles)
        {
            LogSendSmartWithParams(string.Format("{0}, {1}, {2} null points, {3} poles", filteredSignal, dspFilterDefinedByCoefficientsType, nrOfNullPoints, nrOfPoles), nameof(SendCommandForceMeasurementsStartTransmittingFilterCoefficients));
            // The returned value of this version check is not used, so sending continues unless
            // the call itself throws.
            CheckSoftwareVersion(minimumVersionOneComport, true, true, nameof(SendCommandForceMeasurementsStartTransmittingFilterCoefficients));
            var command = new List<byte> { 4, 40, (byte)filteredSignal };
            ushort filterType = (ushort)dspFilterDefinedByCoefficientsType;
            command.AddRange(TesterBitConverter.GetBytes(filterType));
            command.AddRange(TesterBitConverter.GetBytes(nrOfNullPoints));
            command.AddRange(TesterBitConverter.GetBytes(nrOfPoles));
            SendData(command);
        }

        /// <summary>
        /// Picks the numerator command id and forwards the slice to the shared chunk sender.
        /// </summary>
        private void SendCommandForceMeasurementsSendingFilterNumeratorCoefficients(IList<double> coefficients, int first, int size)
        {
            SendCommandForceMeasurementsSendingFilterCoefficients(commandGroupForceMeasurements.SendingFilterNumeratorCoefficients, coefficients, first, size);
        }

        /// <summary>
        /// Picks the denominator command id and forwards the slice to the shared chunk sender.
        /// </summary>
        private void SendCommandForceMeasurementsSendingFilterDenominatorCoefficients(IList<double> coefficients, int first, int size)
        {
            SendCommandForceMeasurementsSendingFilterCoefficients(commandGroupForceMeasurements.SendingFilterDenominatorCoefficients, coefficients, first, size);
        }

        /// <summary>
        /// Sends the slice coefficients[first] to coefficients[first + size - 1], preceded by first
        /// and size. For example, first 4 and size 3 sends entries 4, 5 and 6. first + size must
        /// not exceed the list's count.
        /// </summary>
        private void SendCommandForceMeasurementsSendingFilterCoefficients(commandGroupForceMeasurements cmd, IList<double> coefficients, int first, int size)
        {
            int coefficientCount = coefficients != null ? coefficients.Count : 0;
            LogSendSmartWithParams(string.Format("{0,-36}, first: {1,2}, size: {2} from array of {3} coefficients", cmd, first, size, coefficientCount), nameof(SendCommandForceMeasurementsSendingFilterCoefficients));
            CheckSoftwareVersion(minimumVersionOneComport, true, true, nameof(SendCommandForceMeasurementsSendingFilterCoefficients));
            var command = new List<byte> { 4, (byte)cmd };
            command.AddRange(TesterBitConverter.GetBytes(first));
            command.AddRange(TesterBitConverter.GetBytes(size));
            if (coefficients != null)
            {
                for (int i = 0; i < size; i++)
                {
                    // Values are read by absolute index first + i. This lets callers walk one list
                    // in consecutive slices without copying it.
                    command.AddRange(TesterBitConverter.GetBytes(coefficients[first + i]));
                }
            }
            SendData(command);
            // Each slice blocks the calling thread for 100 ms after sending. A filter split into 5
            // slices therefore takes at least 0.5 s to upload.
            Thread.Sleep(TimeSpan.FromSeconds(0.1));
        }

        /// <summary>
        /// Closes the chunked filter upload with the parameterless command 4, 43.
        /// </summary>
        private void SendCommandForceMeasurementsEndTransmittingFilterCoefficients()
        {
            LogSendSmartNoParams(nameof(SendCommandForceMeasurementsEndTransmittingFilterCoefficients));
            CheckSoftwareVersion(minimumVersionOneComport, true, true, nameof(SendCommandForceMeasurementsEndTransmittingFilterCoefficients));
            var command = new List<byte> { 4, 43 };
            SendData(command);
        }

        /// <summary>
        /// Enables or disables lift detection with a single rate threshold. The threshold is logged
        /// only when enabling.
        /// </summary>
        internal void SendCommandForceMeasurementsEnableLiftDetection(bool enable, double threshold)
        {
            if (enable)
            {
                LogSendSmartWithParams(string.Format(CultureInfo.InvariantCulture, "enable: {0}, threshold: {1:F1} [ADCounts/s]", enable, threshold), nameof(SendCommandForceMeasurementsEnableLiftDetection));
            }
            else
            {
                LogSendSmartWithParams(string.Format("{0}: {1}", "enable", enable), nameof(SendCommandForceMeasurementsEnableLiftDetection));
            }
            // This version overload returns a bool. On false the method returns before building
            // the frame, so nothing is sent.
            if (!CheckSoftwareVersion(version_5_3, nameof(SendCommandForceMeasurementsEnableLiftDetection)))
            {
                return;
            }
            var command = new List<byte> { 4, 25, (byte)(enable ? 1 : 0) };
            // The threshold is serialized even when disabling, so the frame length is the same in
            // both cases.
            command.AddRange(TesterBitConverter.GetBytes(threshold));
            SendData(command);
        }

        /// <summary>
        /// Extended lift detection with separate start and end thresholds, each with a minimum
        /// dwell time in seconds.
        /// </summary>
        protected void SendCommandForceMeasurementsEnableLiftDetectionExtended(bool enable, double startThresholdInCounts, double minTimeAboveStartThresholdInS, double endThresholdInCounts, double minTimeBelowEndThresholdInS)
        {
            if (enable)
            {
                LogSendSmartWithParams(string.Format(CultureInfo.InvariantCulture, "enable: {0}, startThreshold: {1} [ADCounts], minTimeAboveStartThreshold: {2} [s], endThresholdInCounts: {3} [ADCounts], minTimeBelowEndThreshold: {4} [s]",
                    enable, startThresholdInCounts, minTimeAboveStartThresholdInS, endThresholdInCounts, minTimeBelowEndThresholdInS), nameof(SendCommandForceMeasurementsEnableLiftDetectionExtended));
            }
            else
            {
                LogSendSmartWithParams(string.Format("{0}: {1}", "enable", enable), nameof(SendCommandForceMeasurementsEnableLiftDetectionExtended));
            }
            if (!CheckSoftwareVersion(version_5_3, nameof(SendCommandForceMeasurementsEnableLiftDetectionExtended)))
            {
                return;
            }
            var command = new List<byte> { 4, 33, (byte)(enable ? 1 : 0) };
            // Field order on the wire is: start threshold, time above start, end threshold, time
            // below end.
            command.AddRange(TesterBitConverter.GetBytes(startThresholdInCounts));
            command.AddRange(TesterBitConverter.GetBytes(minTimeAboveStartThresholdInS));
            command.AddRange(TesterBitConverter.GetBytes(endThresholdInCounts));
            command.AddRange(TesterBitConverter.GetBytes(minTimeBelowEndThresholdInS));
            SendData(command);
        }

        /// <summary>
        /// Reads the PID gains and error threshold from NonDestructParameters and forwards them to
        /// the overload that does the actual send.
        /// </summary>
        internal void SendForceMeasurementsNonDestructivePidSetParams()
        {
            PIDParameters pidParameters = NonDestructParameters.PidParameters;
            SendForceMeasurementsNonDestructivePidSetParams(pidParameters.pGain, pidParameters.iGain, pidParameters.dGain, NonDestructParameters.ErrorThreshold);
        }

        private void SendForceMeasurementsNonDestructivePidSetParams(double p, double i, double d, double errorThreshold)
        {
            LogSendSmartWithParams(string.Format(CultureInfo.InvariantCulture, "p: {0}, i: {1}, d: {2}, errorThreshold: {3}", p, i, d, errorThreshold), nameof(SendForceMeasurementsNonDestructivePidSetParams));
            if (!CheckSoftwareVersion(version_5_3, nameof(SendForceMeasurementsNonDestructivePidSetParams)))
            {
                return;
            }
            // The error threshold is clamped into the range 0 to 1 before sending, with a trace
            // line. For example, 1.5 becomes 1 and -0.2 becomes 0.
            if (errorThreshold < 0d)
            {
                errorThreshold = 0d;
                Trace.WriteLine("Clipping error threshold to 0");
            }
            else if (errorThreshold > 1d)
            {
                errorThreshold = 1d;
                Trace.WriteLine("Clipping error threshold to 1");
            }
            var command = new List<byte> { 4, 31 };
            command.AddRange(TesterBitConverter.GetBytes(p));
            command.AddRange(TesterBitConverter.GetBytes(i));
            command.AddRange(TesterBitConverter.GetBytes(d));
            command.AddRange(TesterBitConverter.GetBytes(errorThreshold));
            SendData(command);
        }

        private void SendForceMeasurementsNonDestructivePidEnableADCCounts(bool enable, double forceTargetInADCCounts, double forceMarginInADCCounts, bool oneShot)
        {
            if (enable)
            {
                LogSendSmartWithParams(string.Format(CultureInfo.InvariantCulture, "enable: {0}, forceTarget: {1:F0} [ADC counts], forceMargin: {2:F0} [ADC counts], oneShot: {3}", enable, forceTargetInADCCounts, forceMarginInADCCounts, oneShot), nameof(SendForceMeasurementsNonDestructivePidEnableADCCounts));
            }
            else
            {
                LogSendSmartWithParams(string.Format("{0}: {1}", "enable", enable), nameof(SendForceMeasurementsNonDestructivePidEnableADCCounts));
            }
            if (!CheckSoftwareVersion(version_5_3, nameof(SendForceMeasurementsNonDestructivePidEnableADCCounts)))
            {
                return;
            }
            // Starting with a zero target throws a warning-level exception marked for a message
            // box. Disabling with a zero target is allowed. Because this check comes after the
            // version gate, older firmware returns silently instead of throwing.
            if (enable && forceTargetInADCCounts == 0d)
            {
                throw new CoreCondorSigmaException("Please do not start a non-destructive test with a force of 0!", ApplicationErrors.StartingNonDestructTestWithZeroForce)
                {
                    ErrorSeverity = ErrorSeverity.Warning,
                    ShowInMessageBox = true
                };
            }
            // Frame layout: 4, 35, enable flag, target, margin, then oneShot as one trailing byte.
            var command = new List<byte> { 4, 35, (byte)(enable ? 1 : 0) };
            command.AddRange(TesterBitConverter.GetBytes(forceTargetInADCCounts));
            command.AddRange(TesterBitConverter.GetBytes(forceMarginInADCCounts));
            command.Add((byte)(oneShot ? 1 : 0));
            SendData(command);
        }

        /// <summary>
        /// Unlike the PID enable, this command has no version gate and no check for a zero hold
        /// force.
        /// </summary>
        private void SendCommandForceMeasurementsEnableNonDestructiveADCCounts(bool enable, double holdForceADCCounts)
        {
            if (enable)
            {
                LogSend(string.Format(CultureInfo.InvariantCulture, "{0}(enable: {1}, holdForce: {2:F0} ADC Counts] )", Utils45.GetNameOfCallingFunction(nameof(SendCommandForceMeasurementsEnableNonDestructiveADCCounts)), enable, holdForceADCCounts));
            }
            else
            {
                LogSend(string.Format(CultureInfo.InvariantCulture, "{0}(enable: {1})", Utils45.GetNameOfCallingFunction(nameof(SendCommandForceMeasurementsEnableNonDestructiveADCCounts)), enable));
            }
            var command = new List<byte> { 4, 37, (byte)(enable ? 1 : 0) };
            command.AddRange(TesterBitConverter.GetBytes(holdForceADCCounts));
            SendData(command);
        }

        private void SendCommandForceMeasurementsEnableFallbackADCCounts(bool enable, double forceThresholdADCCounts, bool expectNegativeForces)
        {
            if (enable)
            {
                LogSendSmartWithParams(string.Format(CultureInfo.InvariantCulture, "enable: {0}, forceThreshold: {1:F0} [ADC counts], expectNegativeForces: {2})", enable, forceThresholdADCCounts, expectNegativeForces), nameof(SendCommandForceMeasurementsEnableFallbackADCCounts));
            }
            else
            {
                LogSendSmartWithParams(string.Format("{0}: {1}", "enable", enable), nameof(SendCommandForceMeasurementsEnableFallbackADCCounts));
            }
            // The result of the fallback version check is ignored here. Any stop has to come from
            // the call itself throwing.
            CheckSoftwareVersion(minimumVersionFallbackDetectionPushTest, true, true, nameof(SendCommandForceMeasurementsEnableFallbackADCCounts));
            // Enabling with a zero threshold only writes a trace line and sends nothing, whereas
            // the PID enable throws in the same case. Disabling with 0 is still sent.
            if (enable && forceThresholdADCCounts == 0d)
            {
                Trace.WriteLine("  ..ignoring since forceThreshold = 0");
                return;
            }
            var command = new List<byte> { 4, 38, (byte)(enable ? 1 : 0) };
            command.AddRange(TesterBitConverter.GetBytes(forceThresholdADCCounts));
            command.Add((byte)(expectNegativeForces ? 1 : 0));
            SendData(command);
        }

        /// <summary>
        /// Sends the parameterless command 4, 28 through SendData.
        /// </summary>
        private void SendCommandForceMeasurementsFlush()
        {
            LogSend(Utils45.GetNameOfCallingFunction(nameof(SendCommandForceMeasurementsFlush)));
            var command = new List<byte> { 4, 28 };
            SendData(command);
        }

        /// <summary>
        /// The version check is called before the frame is built, but its result is not examined.
        /// </summary>
        protected void SendCommandForceMeasurementsStopMeasurementGracefully()
        {
            LogSendSmartNoParams(nameof(SendCommandForceMeasurementsStopMeasurementGracefully));
            CheckSoftwareVersion(minimumVersionSupportingStopMeasurementGracefully, true, true, nameof(SendCommandForceMeasurementsStopMeasurementGracefully));
            var command = new List<byte> { 4, 34 };
            SendData(command);
        }

        /// <summary>
        /// Configuration group 6: requests a single report of the given configuration event.
        /// </summary>
        internal void SendCommandConfigurationSendEventOnce(eventGroupConfiguration evnt)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(nameof(SendCommandConfigurationSendEventOnce)), evnt));
            byte[] command = { 6, 1, (byte)evnt };
            WriteFile(command);
        }

        /// <summary>
        /// Plain initialize without parameters. The extended form below adds a motion-control byte.
        /// </summary>
        private void SendCommandConfigurationInitialize()
        {
            LogSend(Utils45.GetNameOfCallingFunction(nameof(SendCommandConfigurationInitialize)));
            byte[] command = { 6, 2 };
            WriteFile(command);
        }

        /// <summary>
        /// Same group as the plain initialize, but command 16 carries the motion-control selection
        /// as one byte.
        /// </summary>
        private void SendCommandConfigurationInitializeExtended(MotionControl motionControl)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(nameof(SendCommandConfigurationInitializeExtended)), motionControl));
            byte[] command = { 6, 16, (byte)motionControl };
            WriteFile(command);
        }

        /// <summary>
        /// Sends the parameterless command 6, 3.
        /// </summary>
        internal void SendCommandConfigurationExiting()
        {
            LogSend(Utils45.GetNameOfCallingFunction(nameof(SendCommandConfigurationExiting)));
            byte[] command = { 6, 3 };
            WriteFile(command);
        }

        /// <summary>
        /// The requested frequency is sent as given. This method does not check or round it.
        /// </summary>
        private void SendCommandConfigurationSetSampleFrequency(double requestedSampleFrequency)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1} [Hz])", Utils45.GetNameOfCallingFunction(nameof(SendCommandConfigurationSetSampleFrequency)), requestedSampleFrequency));
            var command = new List<byte> { 6, 4 };
            command.AddRange(TesterBitConverter.GetBytes(requestedSampleFrequency));
            SendData(command);
        }

        /// <summary>
        /// Erases the EEPROM of the selected DSP chip.
        /// </summary>
        private void SendCommandConfigurationClearEeprom(DspChip chip)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(nameof(SendCommandConfigurationClearEeprom)), chip));
            byte[] command = { 6, 5, (byte)chip };
            WriteFile(command);
        }

        /// <summary>
        /// Asks the selected chip to report its EEPROM configuration. The reply is not read here.
        /// </summary>
        private void SendCommandConfigurationGetEepromConfig(DspChip chip)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(nameof(SendCommandConfigurationGetEepromConfig)), chip));
            byte[] command = { 6, 6, (byte)chip };
            WriteFile(command);
        }

        /// <summary>
        /// Copies n bytes from data, starting at sourceAddress, into the chip's EEPROM at
        /// destAddress.
        /// </summary>
        private void SendCommandConfigurationStoreEepromData(DspChip chip, uint sourceAddress, uint destAddress, uint n, byte[] data)
        {
            // Argument logging only happens at verbose trace level, because this is typically
            // called many times in a row during EEPROM writes.
            if (tsLogTesterCommandsAndEvents.TraceVerbose)
            {
                LogSend(string.Format("{0}({1}, sourceAddress: {2}, destAddress: {3}, n: {4}, data.Length: {5}", Utils45.GetNameOfCallingFunction(nameof(SendCommandConfigurationStoreEepromData)), chip, sourceAddress, destAddress, n, data.Length));
            }
            // Rejects slices that run past the end of data. For example, a length of 100 with
            // sourceAddress 90 and n 20 gives 110 > 100 and throws before anything is sent.
            if ((ulong)(sourceAddress + n) > (ulong)data.Length)
            {
                throw new EepromException(string.Format("Attempt to store {0} [bytes] from address {1} from array of size {2}", n, sourceAddress, data.Length), ApplicationErrorsStorage.InvalidArgument);
            }
            // A zero-byte store is rejected explicitly, after the range check.
            if (n == 0u)
            {
                throw new EepromException("Attempt to store 0 [bytes]", ApplicationErrorsStorage.InvalidArgument);
            }
            var command = new List<byte> { 6, 7, (byte)chip };
            // Frame layout: chip, then destAddress, then n, then the n raw data bytes.
            command.AddRange(TesterBitConverter.GetBytes(destAddress));
            command.AddRange(TesterBitConverter.GetBytes(n));
            // Copies the bytes one at a time from the source offset. For example, sourceAddress 16
            // and n 4 appends data[16] to data[19].
            for (int i = 0; i < n; i++)
            {
                command.Add(data[sourceAddress + i]);
            }
            SendData(command);
        }

        /// <summary>
        /// Requests n bytes from the chip's EEPROM at destAddress. The data comes back outside this
        /// method.
        /// </summary>
        private void SendCommandConfigurationRetrieveEepromData(DspChip chip, uint n, uint destAddress)
        {
            if (tsLogTesterCommandsAndEvents.TraceVerbose)
            {
                LogSend(string.Format("{0}({1}, n: {2}, destAddress: {3})", Utils45.GetNameOfCallingFunction(nameof(SendCommandConfigurationRetrieveEepromData)), chip, n, destAddress));
            }
            var command = new List<byte> { 6, 8, (byte)chip };
            // The field order here is n then address, which is the reverse of the store command's
            // address then n.
            command.AddRange(TesterBitConverter.GetBytes(n));
            command.AddRange(TesterBitConverter.GetBytes(destAddress));
            SendData(command);
        }

        /// <summary>
        /// Turns the overall joystick-to-axis mapping on or off.
        /// </summary>
        protected void SendCommandConfigurationEnableJoystickMapping(bool enabled)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(nameof(SendCommandConfigurationEnableJoystickMapping)), enabled));
            byte[] command = { 6, 9, (byte)(enabled ? 1 : 0) };
            WriteFile(command);
        }

        protected void SendCommandConfigurationEnableExternalTouchdownInterrupt(bool enabled)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(nameof(SendCommandConfigurationEnableExternalTouchdownInterrupt)), enabled));
            // Takes the command id from the commandGroupConfiguration enum instead of a literal,
            // unlike its neighbours.
            byte[] command = { 6, (byte)commandGroupConfiguration.EnableExternalTouchdownInterrupt, (byte)(enabled ? 1 : 0) };
            WriteFile(command);
        }

        /// <summary>
        /// Assigns one joystick axis to a mapping. The last byte selects the increment direction
        /// for up and right.
        /// </summary>
        private void SendCommandConfigurationMapJoystick(JoystickAxes joystickAxis, JoystickMapping joystickMapping, bool up_and_right_increments)
        {
            LogSend(string.Format("{0}({1,-23}, {2}, up_and_right_increments: {3})", Utils45.GetNameOfCallingFunction(nameof(SendCommandConfigurationMapJoystick)), joystickAxis, joystickMapping, up_and_right_increments));
            // Every field is one byte, so the axis and mapping enum values must fit in a byte.
            byte[] command = { 6, 10, (byte)joystickAxis, (byte)joystickMapping, (byte)(up_and_right_increments ? 1 : 0) };
            WriteFile(command);
        }

        /// <summary>
        /// Sends command 6, 11 for the selected chip through SendData.
        /// </summary>
        private void SendCommandConfigurationFlash(DspChip chip)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(nameof(SendCommandConfigurationFlash)), chip));
            var command = new List<byte> { 6, 11, (byte)chip };
            SendData(command);
        }

        private void SendCommandConfigurationSetFlashImageProgramLocation(FlashImageLocation flashImageLocation)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(nameof(SendCommandConfigurationSetFlashImageProgramLocation)), flashImageLocation));
            // On firmware built before this date the method returns silently and the location is
            // never sent.
            if (!CheckBuildTime(new DateTime(2012, 11, 1)))
            {
                return;
            }
            var command = new List<byte> { 6, 12, (byte)flashImageLocation };
            SendData(command);
        }

        /// <summary>
        /// Sends command 6, 13 with the same location byte layout as the set command above.
        /// </summary>
        private void SendCommandConfigurationCheckFlashImageProgramLocation(FlashImageLocation flashImageLocation)
        {
            LogSendSmartWithParams(flashImageLocation.ToString(), nameof(SendCommandConfigurationCheckFlashImageProgramLocation));
            // Uses the (5, 1) software-version gate. On false nothing is sent.
            if (!CheckSoftwareVersion((ushort)5, (ushort)1))
            {
                return;
            }
            var command = new List<byte> { 6, 13, (byte)flashImageLocation };
            SendData(command);
        }

        /// <summary>
        /// Sends the parameterless command 6, 14, behind the same (5, 1) version gate as the
        /// flash-location check.
        /// </summary>
        internal void SendCommandConfigurationRebootDsp()
        {
            LogSendSmartNoParams(nameof(SendCommandConfigurationRebootDsp));
            if (!CheckSoftwareVersion((ushort)5, (ushort)1))
            {
                return;
            }
            var command = new List<byte> { 6, 14 };
            SendData(command);
        }
    }
}
