/*
 * Turns binary event buffers from the Sigma into calls and stored state on the Motherboard.
 * ParseEventsFromSigma takes each received buffer. It logs the buffer, passes it to
 * OnDataReceived, and then has ParseEventFromSigma decode either one event or a run of packed
 * events. ParseEventFromSigma reads a command-group byte, a minor byte and, from protocol version
 * 3, a two-byte length. It then hands off to a per-group parser that returns the index just past
 * the event. The handlers store the received values in fields and call Set on signal objects such
 * as waitSensorNulled or waitReadyEchoData, so that code waiting on a reply can continue.
 * HandleError sorts Sigma error codes into trace output, motion-abort events and reported
 * MotherboardExceptions.
 */
#region Using-directives

using MvvmFoundation.Wpf;

using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

using WELRORA.CondorSigma;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

#endregion

namespace WELRORA.CoreCondorSigma
{
#pragma warning disable 67
public partial class Motherboard : SimpleINotifyPropertyChangedImplementation, IDataSender, IPluggableDevice, IBasicPluggableDeviceClass, IDeviceWithCommandsForFlashingEeprom, IXmlSerializableConfiguration, INameProvider, IXmlSerializable, IEquatable<Motherboard>, ISensorController, INotifyPropertyChanged, IClampingProvider, IDisposable
{
    /// <summary>
    /// Logs the revoke. It clears ForceSensorOverloadError only when the firmware version is at
    /// least minimumVersionSupportingAutomaticClearSensorOverload.
    /// </summary>
    private void HandleADCEventSensorOverloadRevoked(EnumADCChannels channel, uint sampleIndex, int limitMin, int limitMax, int value)
    {
        LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1}, sampleIndex = {2}, limitMin = {3}, limitMax = {4}, value = {5})", Utils45.GetNameOfCallingFunction(nameof(HandleADCEventSensorOverloadRevoked)),
                                channel, sampleIndex, limitMin, limitMax, value));

        // On older firmware the flag stays set and only a trace line is written; the trace text
        // points the user to the null button.
        if (VersionFirmware >= minimumVersionSupportingAutomaticClearSensorOverload)
        {
            ForceSensorOverloadError = false;
        }
        else
        {
            Trace.WriteLine(string.Format("ForceSensorOverloadError = {0}. Revoke ignored (press null button)", ForceSensorOverloadError));
        }
    }

    /// <summary>
    /// Only logs the new overload limits, which are in AD counts, and whether they are enabled; no
    /// state changes.
    /// </summary>
    private void HandleADCEventSensorOverloadLimitsSet(EnumADCChannels channel, int limitMin, int limitMax, bool enabled)
    {
        LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1}, limitMin = {2} [AD Counts], limitMax = {3} [AD Counts], enabled = {4})", Utils45.GetNameOfCallingFunction(nameof(HandleADCEventSensorOverloadLimitsSet)),
                                channel, limitMin, limitMax, enabled));
    }

    private void HandleADCEventSensorNulled(EnumADCChannels channel, double nulledValueAveragedADCounts)
    {
        LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1}, nulledValue = {2:F1} [AD Counts])", Utils45.GetNameOfCallingFunction(nameof(HandleADCEventSensorNulled)),
                                channel, nulledValueAveragedADCounts));

        // The value is stored before the signal is set, so a caller released by waitSensorNulled
        // already reads the new NulledValueAveragedADCounts.
        NulledValueAveragedADCounts = nulledValueAveragedADCounts;
        waitSensorNulled?.Set();
    }

    /// <summary>
    /// Handles the timed-nulling event that has no sample index by forwarding it to the Ex handler
    /// with sampleIndex 0. Both forms then share one code path, and this form is logged twice.
    /// </summary>
    private void HandleADCEventSensorNulledTimed(EnumADCChannels channel, bool succeeded, double nulledValueAveragedADCounts, double maxPeakFraction)
    {
        LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1}, succeeded = {2}, nulledValue = {3:F1} [AD Counts], maxPeakFraction = {4:F5})", Utils45.GetNameOfCallingFunction(nameof(HandleADCEventSensorNulledTimed)),
                                channel, succeeded, nulledValueAveragedADCounts, maxPeakFraction));
        HandleADCEventSensorNulledTimedEx(channel, 0, succeeded, nulledValueAveragedADCounts, maxPeakFraction);
    }

    private void HandleADCEventSensorNulledTimedEx(EnumADCChannels channel, uint sampleIndex, bool succeeded, double nulledValueAveragedADCounts, double maxPeakFraction)
    {
        LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1}, sampleIndex = {2}, succeeded = {3}, nulledValue = {4:F1} [AD Counts], maxPeakFraction = {5:F5})", Utils45.GetNameOfCallingFunction(nameof(HandleADCEventSensorNulledTimedEx)),
                                channel, sampleIndex, succeeded, nulledValueAveragedADCounts, maxPeakFraction));
        // Success and failure set different signals, so a waiter can tell the outcome by which one
        // fires. On success the value and fraction are stored and waitSensorNulled is set. On
        // failure only maxPeakFractionNulling is stored and nullingErrorReportedEvent is set.
        if (succeeded)
        {
            NulledValueAveragedADCounts = nulledValueAveragedADCounts;
            TimedNullingFraction = maxPeakFraction;
            waitSensorNulled?.Set();
        }
        else
        {
            maxPeakFractionNulling = maxPeakFraction;
            nullingErrorReportedEvent?.Set();
        }
    }

    /// <summary>
    /// Only logs that timed nulling started for the channel at the given sample index.
    /// </summary>
    private void HandleADCEventSensorNulledTimedStart(EnumADCChannels channel, uint sampleIndex)
    {
        LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1}, sampleIndex = {2})", Utils45.GetNameOfCallingFunction(nameof(HandleADCEventSensorNulledTimedStart)),
                                channel, sampleIndex));
    }

    private void HandleMUAndMotionEventConcentricityCorrectionRotVelFactor(double concCorrRotVelFactor)
    {
        LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}(concCorrRotVelFactor = {1})", Utils45.GetNameOfCallingFunction(nameof(HandleMUAndMotionEventConcentricityCorrectionRotVelFactor)), concCorrRotVelFactor));
        // The factor is stored before waitConcCorrVelFactor is set, so the released waiter sees
        // this value.
        _lastConcCorrRotVelFactorReceived = concCorrRotVelFactor;
        waitConcCorrVelFactor?.Set();
    }

    /// <summary>
    /// Decodes a list of typed values into debugValues, a 10-slot array created on the first call
    /// and reused afterwards. Slots that a shorter list does not overwrite keep their earlier text.
    /// </summary>
    private void HandleTestEventDebugValues(byte[] bytes, int i)
    {
        if (debugValues == null)
        {
            debugValues = new string[10];
        }
        try
        {
            int j = 0;
            // The first byte at i is skipped and the next byte is read as a type, so the tagged
            // values start two bytes after the incoming i.
            i++; // throw away index of string
            VARENUM numType = (VARENUM)bytes[i++];
            // Each value is a VARENUM tag byte followed by its payload. The loop stops at the end
            // of the buffer, at a VT_EMPTY tag, or after 10 values. A tag with no matching case
            // consumes only its tag byte and fills no slot. Example: tag VT_I2 plus 2 bytes, then
            // VT_EMPTY, gives one slot and stops.
            while ((i < bytes.Length) && (bytes[i] != (byte)VARENUM.VT_EMPTY) && (j < debugValues.Length))
            {
                switch ((VARENUM)bytes[i++])
                {
                    case VARENUM.VT_BOOL:
                        debugValues[j++] = TesterBitConverter.ToBoolean(bytes, i).ToString();
                        i++;
                        break;
                    case VARENUM.VT_UI1:
                        debugValues[j++] = "" + TesterBitConverter.ToByte(bytes, i);
                        i++;
                        break;
                    case VARENUM.VT_I2:
                        debugValues[j++] = TesterBitConverter.ToInt16(bytes, i).ToString();
                        i += 2;
                        break;
                    case VARENUM.VT_I4:
                        debugValues[j++] = TesterBitConverter.ToInt32(bytes, i).ToString();
                        i += 4;
                        break;
                    case VARENUM.VT_R4:
                        debugValues[j++] = TesterBitConverter.ToSingle(bytes, i).ToString();
                        i += 4;
                        break;
                    case VARENUM.VT_R8:
                        debugValues[j++] = TesterBitConverter.ToDouble(bytes, i).ToString();
                        i += 8;
                        break;
                    case VARENUM.VT_I1:
                        debugValues[j++] = "" + TesterBitConverter.ToChar(bytes, i);
                        i++;
                        break;
                    case VARENUM.VT_UI4:
                        debugValues[j++] = TesterBitConverter.ToUInt32(bytes, i).ToString();
                        i += 4;
                        break;
                    case VARENUM.VT_UI2:
                        debugValues[j++] = TesterBitConverter.ToUInt16(bytes, i).ToString();
                        i += 2;
                        break;
                    case VARENUM.VT_UI8:
                        debugValues[j++] = TesterBitConverter.ToUInt32(bytes, i).ToString();
                        i += 4;
                        break;
                    // TesterBitConverter.ToString takes i by ref and advances it past the string
                    // itself, so this case has no explicit increment.
                    case VARENUM.VT_LPSTR:
                        debugValues[j++] = TesterBitConverter.ToString(bytes, ref i);
                        break;
                }
            }
        }
        catch (IndexOutOfRangeException e)
        {
            Utils.HandleException(e);
        }
    }

    private void HandleTestEventBulkDataToDsp(uint index, bool ok)
    {
        LogReceive(string.Format("{0}(index = {1}, ok = {2})", Utils45.GetNameOfCallingFunction(nameof(HandleTestEventBulkDataToDsp)), index, ok));
    }

    /// <summary>
    /// Copies the n echoed bytes starting at data[i] into testDataReceived and then sets
    /// waitReadyEchoData. Only n from 0 to 1023 is accepted.
    /// </summary>
    private void HandleTestEventBulkEchoData(uint index, byte[] data, int i, uint n)
    {
        LogReceive(string.Format("{0}(index = {1}, i = {2}, n = {3})", Utils45.GetNameOfCallingFunction(nameof(HandleTestEventBulkEchoData)), index, i, n));
        if (n < 1024)
        {
            testDataReceived = new byte[n];
            Array.Copy(data, i, testDataReceived, 0, n);
        }
        else
        {
            // Throwing here skips the Set below, so a caller waiting on waitReadyEchoData is not
            // released by this event.
            throw new MotherboardException("Not prepared to receive more than 1024 bytes", ApplicationErrors.DataCommunicationFormatError);
        }

        waitReadyEchoData?.Set();
    }

    /// <summary>
    /// Measures bulk throughput from the DSP with packNr, totalBytes, startBytes and stopWatch. On
    /// packet 0 its size is saved and the clock starts. On packet 16 the bytes of packets 1 to 16
    /// are divided by the elapsed time. Example: 17 packets of 512 bytes give 8704 total, minus
    /// 512, which is 8192 bytes. Over 0.5 s that is 16384 bytes/s, or 131072 bits/s.
    /// </summary>
    private void HandleTestEventBulkDataFromDsp(uint index, byte[] data, int i, uint nBytes)
    {
        LogReceive(string.Format("{0}(i = {1}, nBytes = {2}): packNr = {3}", Utils45.GetNameOfCallingFunction(nameof(HandleTestEventBulkDataFromDsp)), i, nBytes, packNr));
        totalBytes += nBytes;
        if (packNr == 0)
        {
            startBytes = nBytes;
            stopWatch.Start();
        }
        else if (packNr == 16)
        {
            stopWatch.Stop();
            // ReSharper disable once InconsistentNaming
            uint bytesSent = totalBytes - startBytes;
            // ReSharper disable once InconsistentNaming
            double bytesSentPerSecond = bytesSent / stopWatch.Elapsed.TotalSeconds;
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:D3}: {1} [bytes] in {2:F3} [s] = {3:F0} [bytes/s] = {4:F0} [bits/s]",
                            packNr, bytesSent, stopWatch.Elapsed.TotalSeconds, bytesSentPerSecond, 8.0 * bytesSentPerSecond));
            stopWatch.Start();
        }

        // packNr only counts up in this method, so a report is written once, when packNr is 16,
        // unless packNr is reset elsewhere.
        packNr++;
    }

    /// <summary>
    /// Same as the bulk echo handler, but only n from 0 to 63 is accepted before the bytes are
    /// copied and waitReadyEchoData is set.
    /// </summary>
    private void HandleTestEventControlEchoData(uint index, byte[] data, int i, uint n)
    {
        LogReceive(string.Format("{0}(index = {1}, i = {2}, n = {3})", Utils45.GetNameOfCallingFunction(nameof(HandleTestEventControlEchoData)), index, i, n));
        if (n < 64)
        {
            testDataReceived = new byte[n];
            Array.Copy(data, i, testDataReceived, 0, n);
        }
        else
        {
            throw new MotherboardException("Not prepared to receive more than 64 bytes", ApplicationErrors.DataCommunicationFormatError);
        }

        waitReadyEchoData?.Set();
    }

    /// <summary>
    /// Rewrites the message only when it splits into exactly six space-separated words and the
    /// fourth word is an integer. That integer is cast to StagePosition and named in the new text;
    /// any other message is returned unchanged.
    /// </summary>
    private static string ImproveErrorMessageMotionSizeOfSegmentArrayExceeded(string originalMessage)
    {
        string[] msgParts = originalMessage.Split(' ');
        int value;
        if ((msgParts.Length == 6) && (int.TryParse(msgParts[3], out value)))
        {
            StagePosition enumVal = (StagePosition)value;
            return string.Format("No table map has been recorded for the {0})", enumVal);
        }
        else
        {
            return originalMessage;
        }
    }

    private void HandleError(MessageTypes msgType, errorEnums error, string msg)
    {
        // The error number given to reported exceptions is the error code plus 0x40000000; for
        // example, code 5 becomes 0x40000005.
        int mapErrorToSculptureCode = 0x40000000 + (int)error;
        if (error == errorEnums.NoError)
        {
            return;
        }

        // This error is only traced, with the improved message, and never reported as an
        // exception.
        if (error == errorEnums.MotionSizeOfSegmentArrayExceeded)
        {
            Trace.WriteLine(string.Format("Sigma reports '{0}': '{1}'", error, ImproveErrorMessageMotionSizeOfSegmentArrayExceeded(msg)));
            return;
        }

        if (error == errorEnums.MotionAborted)
        {
            // The motion-abort event is raised first, then the error is reported, and the
            // measurement unit is aborted last if one is present.
            SetMotionAbortedEvent(GetMachineStalledCause());
            var exception = new MotherboardException(string.Format("The Sigma aborted all motion (state: {0}). Additional error information: '{1}'", reasonMotionAborted, msg))
            {
                ErrorSeverity = ErrorSeverity.ModerateAccumulate,
                ErrorNumber = mapErrorToSculptureCode
            };
            Utils.ReportError(exception);
            MeasurementUnit?.Abort();
            return;
        }

        if (error == errorEnums.SensorOverload)
        {
            // A sensor overload only sets forceSensorOverloadEvent; no exception is reported here.
            forceSensorOverloadEvent?.Set();
            return;
        }

        if (error == errorEnums.MotionPositionCheckFailed)
        {
            Utils.ReportError(new MotherboardException("The encoder strips are possibly dirty or damaged. A workaround is to use the joysticks to move the stage to another position before homing." + Environment.NewLine +
                                                    string.Format("(error '{0}': '{1}')", error, msg))
            {
                ErrorSeverity = ErrorSeverity.Fatal,
                ErrorNumber = mapErrorToSculptureCode
            });
            return;
        }

        if (error == errorEnums.ErrorNotYetCategorized)
        {
            // Flashing failure is matched exactly, while the joystick text is matched with
            // Contains. After signalling waitReadyFlashing, the flashing case still falls through
            // to the report below; only the joystick case returns early without reporting.
            if (msg == "Flash programming failed")
            {
                if (waitReadyFlashing != null)
                {
                    waitReadyFlashing.Set();
                }
            }
            else if (msg.Contains("Joystick ADC value out of range, ignoring!"))
            {
                Trace.WriteLine(string.Format("{0}: {1}", error, msg));
                return;
            }
            Utils.ReportError(new MotherboardException(string.Format("Problem reported by the Sigma (error '{0}': '{1}'", error, msg))
            {
                ErrorSeverity = ErrorSeverity.ModerateAccumulate,
                ErrorNumber = mapErrorToSculptureCode
            });
            return;
        }

        if (error == errorEnums.ERR_SYSTEM_POWER_GLITCH_DETECTED_DURING_MOTION)
        {
            // Accumulate is set to true here, unlike the other ModerateAccumulate reports in this
            // method.
            Utils.ReportError(new MotherboardException("The encoder strips are possibly dirty or damaged. To recover incidentally do an unconditional homing of the axes again." + Environment.NewLine +
                                                    string.Format("(error '{0}': '{1}')", error, msg))
            {
                ErrorSeverity = ErrorSeverity.ModerateAccumulate,
                ErrorNumber = mapErrorToSculptureCode,
                Accumulate = true
            });
            return;
        }

        // The following is not very nice...
        if (SystemShouldBeAborted(error))
        {
            switch (error)
            {
                case errorEnums.EmergencySwitchApplied:
                    // The flag becomes true only when the message contains "pressed"; any other
                    // text sets it to false.
                    EmergencySwitchApplied = msg.Contains("pressed");
                    SetMotionAbortedEvent(GetMachineStalledCause());
                    break;
                case errorEnums.HomingFatalError:
                    // homingFatalError is set before the abort event is raised, and the abort
                    // cause is the fixed text instead of GetMachineStalledCause.
                    homingFatalError = true;
                    SetMotionAbortedEvent("homing fatal error");
                    break;
                default:
                    SetMotionAbortedEvent(GetMachineStalledCause());
                    break;
            }
        }

        // This is checked separately from the abort check above, so one error can both raise the
        // abort event and ask for a power cycle. A power-cycle request is reported as fatal and
        // shown in a message box; everything else is reported as ModerateAccumulate.
        if (SystemShouldBePowerCycled(error))
        {
            string warning = string.Format("Please powercycle the Sigma (error '{0}': '{1}')", error, msg);
            if (error == errorEnums.HomingFatalError)
            {
                warning += ". If the problem persists, have encoder strips or lens checked.";
            }
            else if (error == errorEnums.ERR_SYSTEM_POWER_GLITCH_DETECTED_DURING_MOTION)
            {
                warning += ". The position-encoder strips are possibly dirty or damaged.";
            }
                                                       
            Utils.ReportError(new MotherboardException(warning)
            {
                ErrorNumber = mapErrorToSculptureCode,
                ErrorSeverity = ErrorSeverity.Fatal,
                ShowInMessageBox = true
            });
        }
        else
        {
            Utils.ReportError(new MotherboardException(string.Format("Problem reported by the Sigma (error '{0}': '{1}')", error, msg))
            {
                ErrorSeverity = ErrorSeverity.ModerateAccumulate,
                ErrorNumber = mapErrorToSculptureCode
            });
        }
    }

    /// <summary>
    /// Returns 0 unless there is an active sensor with temperature calibration data. Otherwise the
    /// raw counts are first corrected with temperatureOfForceSensorInAdCounts, and that result is
    /// then passed through the sensor's main calibration.
    /// </summary>
    private double GetForceFromADCCounts(double forceInADCCounts)
    {
        if (CurrentlyActiveSensor != null)
        {
            ICalibrationData calibrationData = CurrentlyActiveSensor.CalibrationData;
            ITemperatureCalibrationData temperatureCalibrationData = CurrentlyActiveSensor.TemperatureCalibrationData;
            if (temperatureCalibrationData != null)
            {
                double zeroPointCorrectedForce = temperatureCalibrationData.ApplyCalibration(forceInADCCounts, temperatureOfForceSensorInAdCounts);
                return calibrationData.ApplyCalibration(zeroPointCorrectedForce);
            }
        }

        return 0;
    }
    
    private void ParseEventsFromSigma(byte[] data)
    {
        if (LoggingEventOk(data))
        {
            LogEvent(data);
        }

        // Listeners get the raw buffer before parsing, so they still see it if a parser throws.
        OnDataReceived(data);
        if (communicationprotocolIsMessageBased)
        {
            // In message-based mode each buffer holds one event, and the returned index is not
            // used.
            ParseEventFromSigma(data, 0);
        }
        else
        {

            // In stream mode the buffer holds packed events. Each parse returns the start of the
            // next event, and the loop ends once that index reaches data.Length, which unknown
            // events return to discard the rest. The lock is taken once per event.
            int i = 0;
            while (i < data.Length)
            {
                lock (syncObjectReadDataFromDsp)
                {
                    // This function is called asynchronously by Channel.InputEvent
                    i = ParseEventFromSigma(data, i);
                }
            }
        }
    }

    internal int ParseEventFromSigma(byte[] data, int i)
    {
        // Any received event shows the DSP is sending, so the no-data error flag is cleared first.
        CommunicationErrorNoDataFromDsp = false;
        int start = i;
        commandGroups mayorCommand = (commandGroups)data[i++];
        byte minorCommand = data[i++];
        // Just ignore length for message based events
        if (ProtocolVersion >= 3)
        {
            TesterBitConverter.ToUInt16(data, i);
            i += 2;
        }

        switch (mayorCommand)
        {
            case commandGroups.Test:
                return ParseTestEvent(minorCommand, data, i);
            case commandGroups.Generic:
                return ParseGenericEvent(minorCommand, data, i);
            case commandGroups.Motion:
                return ParseMotionEvent(minorCommand, data, i);
            case commandGroups.Joysticks:
                return ParseJoysticksEvent(minorCommand, data, i);
            case commandGroups.ForceMeasurements:
                return ParseForceMeasurementsEvent(minorCommand, data, i);
            case commandGroups.Configuration:
                return ParseConfigurationEvent(minorCommand, data, i);
            case commandGroups.MeasurementUnitControl:
                return ParseMeasurementUnitControlEvent(minorCommand, data, i);
            case commandGroups.ADC:
                return ParseADCEvent(minorCommand, data, i);
            case commandGroups.MU:
                // Without muCommandParser, MU events go to FakeMuParser so that the stream
                // position can still advance.
                return muCommandParser != null ? muCommandParser.ParseMUEvent(minorCommand, data, i) : FakeMuParser(minorCommand, data, i);
            case commandGroups.BootLoader:
                // Without an MU parser, bootloader events cannot be measured, so the buffer is
                // traced and the rest of it is discarded.
                if (muCommandParser != null)
                {
                    return muCommandParser.ParseMUEvent(minorCommand, data, i);
                }
                else
                {
                    Trace.WriteLine("ParseEventsFromSigma: No MU (Bootloader)");
                    Trace.WriteLine(Utils.byteArray2a(data));
                    return data.Length;
                }
            case commandGroups.MUAndMotion:
                try
                {
                    return ParseMUAndMotionEvent(minorCommand, data, i);
                }
                catch (MustBeHomedException)
                {
                    // Not homed; so, disallow subsequent MO and MU commands until homing is done
                    SetHomingStateP(false);
                    throw;
                }
            case commandGroups.ExternalMotionPlatformGen2:
                return QueueOrPassExternalMotionPlatformCommand(minorCommand, data, i);
            default:
                // Traces the offset and value of the unknown group byte in decimal and hex, plus
                // the whole buffer, then discards the rest of the buffer.
                Trace.WriteLine(string.Format("{0}.{1}(data[{2}] - {3}, 0x{3:X2} is not a recognized commandGroup): N.Y.I.",
                                              GetType().Name, Utils45.GetNameOfCallingFunction(nameof(ParseEventFromSigma)), start, (int)mayorCommand));
                Trace.WriteLine(string.Format("Look around {0}th byte", i - 1));
                Trace.WriteLine(Utils.byteArray2a(data));
                return data.Length; //Just discard buffer
        }
    }

    /// <summary>
    /// Without an MU parser, a PositionRotational event is skipped by moving 2 * 4 + 1 = 9 bytes
    /// past i. Any other minor command is traced and ends parsing of the buffer.
    /// </summary>
    private static int FakeMuParser(byte minorCommand, byte[] data, int i)
    {
        if (minorCommand == (byte)WELRORA.MeasurementUnitInterface.eventGroupMU.PositionRotational)
        {
            return i + 2 * 4 + 1;
        }
        else
        {
            Trace.WriteLine("ParseEventsFromSigma: No MU");
            Trace.WriteLine(Utils.byteArray2aWithAscii(data, data.Length));
            return data.Length;
        }
    }

    /// <summary>
    /// Each case reads a fixed field layout starting at i, calls its handler, and returns the index
    /// just past the event. An unknown minor command returns data.Length.
    /// </summary>
    private int ParseGenericEvent(byte minorCommand, byte[] data, int i)
    {
        eventGroupGeneric command = (eventGroupGeneric)minorCommand;
        switch (command)
        {
            case eventGroupGeneric.ErrorOccurred:
                {
                    errorEnums error = (errorEnums)TesterBitConverter.ToInt32(data, i);
                    i += 4;
                    string message = TesterBitConverter.ToString(data, ref i);
                    HandleGenericEventErrorOccurred(error, message);
                    return i;
                }
            // Layout: one type byte, a 4-byte error code, a 4-byte count nStr, nStr raw bytes, and
            // then a string. An nStr of 70 first trips the Trace.Assert and then throws. An nStr
            // of 10 with only 8 bytes left throws.
            case eventGroupGeneric.Message:
                {
                    MessageTypes mtype = (MessageTypes)data[i++];
                    errorEnums error = (errorEnums)TesterBitConverter.ToInt32(data, i);
                    i += 4;
                    int nStr = TesterBitConverter.ToInt32(data, i);
                    Trace.Assert(nStr <= 64);
                    i += 4;
                    if ((nStr < 0) || (nStr > 64) || (nStr > data.Length - i))
                    {
                        throw new MotherboardException(string.Format("Invalid message data length {0}", nStr), ApplicationErrors.DataCommunicationFormatError);
                    }
                    byte[] ptr = new byte[nStr];
                    for (int j = 0; j < nStr; j++)
                    { ptr[j] = data[i++]; }

                    string message = TesterBitConverter.ToString(data, ref i);
                    HandleGenericEventMessage(mtype, error, ptr, message);
                    return i;
                }
            // Carries the group and minor bytes of a command the Sigma did not implement; each is
            // one byte.
            case eventGroupGeneric.CommandNotImplemented:
                {
                    byte mayorCommand = (data[i++]);
                    byte minorCommand2 = data[i++];
                    HandleGenericEventCommandNotImplemented(mayorCommand, minorCommand2);
                    return i;
                }
            // Payload is a 4-byte index followed by a 2-byte parameter, so 6 bytes are consumed.
            case eventGroupGeneric.ExternalTrigger:
                {
                    uint index = TesterBitConverter.ToUInt32(data, i);
                    i += 4;
                    ushort parameter = TesterBitConverter.ToUInt16(data, i);
                    i += 2;
                    HandleGenericEventExternalTrigger(index, parameter);
                    return i;
                }
            case eventGroupGeneric.UserData:
                {
                    uint userData = TesterBitConverter.ToUInt32(data, i);
                    i += 4;
                    HandleGenericEventUserData(userData);
                    return i;
                }
            case eventGroupGeneric.Light:
                {
                    double lightIntensity = TesterBitConverter.ToDouble(data, i);
                    i += 8;
                    HandleGenericEventLight(lightIntensity);
                    return i;
                }
            case eventGroupGeneric.Led:
                {
                    byte led = data[i++];
                    bool ledState = TesterBitConverter.ToBoolean(data, i);
                    i++;
                    HandleGenericEventSetLed(led, ledState);
                    return i;
                }
            // One sensor-id byte followed by an 8-byte double, 9 bytes in all.
            case eventGroupGeneric.Temperature:
                {
                    TemperatureSensorId id = (TemperatureSensorId)data[i++];
                    double temperature = TesterBitConverter.ToDouble(data, i);
                    i += 8;
                    HandleGenericEventTemperature(id, temperature);
                    return i;
                }
            case eventGroupGeneric.ExternalInput:
                {
                    GPIN_port gpinPort = (GPIN_port)data[i++];
                    bool inState = TesterBitConverter.ToBoolean(data, i);
                    i++;
                    GenericEventExternalInput(gpinPort, inState);
                    return i;
                }
            // A 4-byte port bit field, one byte naming the changed input, and one boolean byte, 6
            // bytes in all.
            case eventGroupGeneric.GPInChanged:
                {
                    uint portBits = TesterBitConverter.ToUInt32(data, i);
                    i += 4;
                    GPIN_port gpinBitIndex = (GPIN_port)data[i++];
                    bool inState = TesterBitConverter.ToBoolean(data, i);
                    i++;
                    GenericEventExternalInputChanged(portBits, gpinBitIndex, inState);
                    return i;
                }
            case eventGroupGeneric.GPOutValue:
                {
                    GPOUT_port gpoutPort = (GPOUT_port)data[i++];
                    double volts = TesterBitConverter.ToDouble(data, i);
                    i += 8;
                    GenericEventExternalOutput(gpoutPort, volts);
                    return i;
                }
            case eventGroupGeneric.TimeSinceStart:
                {
                    double timestampIn_s = TesterBitConverter.ToDouble(data, i);
                    i += 8;
                    GenericEventTimeSinceStart(timestampIn_s);
                    return i;
                }
            case eventGroupGeneric.SigmaConfigurationFlags:
                {
                    SigmaConfigurationFlags configurationFlags = (SigmaConfigurationFlags)TesterBitConverter.ToInt32(data, i);
                    i += 4;
                    GenericEventSigmaConfigurationFlags(configurationFlags);
                    return i;
                }
            case eventGroupGeneric.EmergencySwitchApplied:
                {
                    bool anyEmergencySwitchApplied = TesterBitConverter.ToBoolean(data, i);
                    i++;
                    GenericEventEmergencySwitchApplied(anyEmergencySwitchApplied);
                    return i;
                }
            // Three one-byte booleans in a fixed order: in, up and exit door.
            case eventGroupGeneric.DoorSwitchStatus:
                {
                    bool inDoor = TesterBitConverter.ToBoolean(data, i);
                    i++;
                    bool upDoor = TesterBitConverter.ToBoolean(data, i);
                    i++;
                    bool exitDoor = TesterBitConverter.ToBoolean(data, i);
                    i++;
                    GenericEventDoorSwitches(inDoor, upDoor, exitDoor);
                    return i;
                }

            // Layout: id byte, boolean, 8-byte temperature, boolean, 8-byte relative humidity, so
            // 1 + 1 + 8 + 1 + 8 = 19 bytes are consumed.
            case eventGroupGeneric.Environment:
                {
                    TemperatureSensorId id = (TemperatureSensorId)data[i++];
                    bool hasExternalTemperatureSensor = TesterBitConverter.ToBoolean(data, i);
                    i++;

                    double sigmaTemperature = TesterBitConverter.ToDouble(data, i);
                    i += 8;


                    bool sigmaHasHumiditySensor = TesterBitConverter.ToBoolean(data, i);
                    i++;

                    double sigmaRelativeHumidity_percent = TesterBitConverter.ToDouble(data, i);
                    i += 8;


                    HandleGenericEventClimateValues(id, hasExternalTemperatureSensor, sigmaTemperature, sigmaHasHumiditySensor, sigmaRelativeHumidity_percent);
                    return i;
                }
            // An unknown generic event has no known length, so it is traced and the rest of the
            // buffer is discarded.
            default:
                Trace.WriteLine(string.Format("{0}({1}): N.Y.I.", Utils45.GetNameOfCallingFunction(nameof(ParseGenericEvent)), command));
                return data.Length;
        }
    }
}
}
