/*
 * Decodes device events from a byte buffer, one event per call, for five groups: motion,
 * joysticks, force measurements, configuration and measurement unit control. Each parser casts the
 * minor command byte to its group's enum and reads that event's fields from data at offset i, in a
 * fixed order. It passes the decoded values to the matching Handle method and returns the advanced
 * offset, so a caller can go on reading from the same buffer. Unrecognised minor commands are
 * traced and answered with data.Length, which ends reading of that buffer. Sample decoding shares
 * class state through BuildTime and expectedIndex.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using WELRORA.BaseClasses;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SigmaInterfaces;
using WELRORA.SigmaOptions;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    public partial class Motherboard : SimpleINotifyPropertyChangedImplementation, IDataSender, IPluggableDevice, IBasicPluggableDeviceClass, IDeviceWithCommandsForFlashingEeprom, IXmlSerializableConfiguration, INameProvider, IXmlSerializable, IEquatable<Motherboard>, ISensorController, INotifyPropertyChanged, IClampingProvider, IDisposable
    {
        /// <summary>
        /// Reads one motion event. Almost every case starts with a single axis byte read with i++,
        /// so the byte at i is used and i then moves one on; StageCalibrationMapEnabled is the
        /// exception. Casting a byte to an enum does not check that the value is defined, so an
        /// unknown axis, state or result value reaches the handler unchanged.
        /// </summary>
        int ParseMotionEvent(byte minorCommand, Byte[] data, int i)
        {
            eventGroupMotion eventGroup = (eventGroupMotion)minorCommand;
            // A minor command that is not a defined member of eventGroupMotion still converts and
            // simply lands in the default case below.
            switch (eventGroup)
            {
                case eventGroupMotion.PositionLinear:
                // Example: with i = 5 the axis is data[5], the double occupies data[6] to data[13]
                // and the method returns 14. Every later field relies on the reads above it
                // consuming exactly their width, so reordering or resizing one read shifts all
                // that follow.
                MotionAxes axis = (MotionAxes)data[i++];
                double position = TesterBitConverter.ToDouble(data, i); i += 8;
                HandleMotionEventPositionLinear(axis, position);
                return i;

                // Same layout as the position event: axis byte then a double, 9 bytes.
                case eventGroupMotion.VelocityLinear:
                axis = (MotionAxes)data[i++];
                double velocity = TesterBitConverter.ToDouble(data, i); i += 8;
                HandleMotionEventVelocityLinear(axis, velocity);
                return i;

                // Two single-byte fields, axis then state; returns i + 2.
                case eventGroupMotion.MotionStatus:
                axis = (MotionAxes)data[i++];
                MotionState state = (MotionState)data[i++];
                HandleMotionEventState(axis, state);
                return i;

                // Direction and enabled flag follow the axis; any non-zero byte counts as enabled,
                // so 0x01 and 0xFF both give true.
                case eventGroupMotion.MotionAxisEnabled:
                axis = (MotionAxes)data[i++];
                MotionDirection direction = (MotionDirection)data[i++];
                bool axisEnabled = data[i++] != 0;
                HandleMotionEventAxisEnabled(axis, direction, axisEnabled);
                return i;

                // Axis then a one-byte homing result, 2 bytes.
                case eventGroupMotion.HomingDone:
                axis = (MotionAxes)data[i++];
                HomingResult result = (HomingResult)data[i++];
                HandleMotionEventHomingResult(axis, result);
                return i;

                // Minimum and maximum of the work area arrive as two consecutive doubles, 17 bytes
                // with the axis byte.
                case eventGroupMotion.PropertiesLinearWorkArea:
                axis = (MotionAxes)data[i++];
                double motionAreaMin = TesterBitConverter.ToDouble(data, i); i += 8;
                double motionAreaMax = TesterBitConverter.ToDouble(data, i); i += 8;
                HandleMotionEventPropertiesLinearWorkArea(axis, motionAreaMin, motionAreaMax);
                return i;

                // After the axis come three 16-bit values, 6 bytes. The handler is also given the
                // buffer and the offset after them, so it can read further content of this event
                // from i on.
                case eventGroupMotion.BlockWithDetailedPositionInformation:
                axis = (MotionAxes)data[i++];
                ushort affectedBlockIndex = TesterBitConverter.ToUInt16(data, i); i += 2;
                ushort plannedMotionLength = TesterBitConverter.ToUInt16(data, i); i += 2;
                ushort theoreticalWeightedMaximumForce = TesterBitConverter.ToUInt16(data, i); i += 2;
                HandleMotionEventBlockWithDetailedPositionInformation(axis, affectedBlockIndex, plannedMotionLength, theoreticalWeightedMaximumForce, data, i);
                return i;

                // Only the axis byte is read.
                case eventGroupMotion.ReadyPositioning:
                axis = (MotionAxes)data[i++];
                HandleMotionEventReadyPositioning(axis);
                return i;

                // Axis, a double and a 32-bit block index: 1 + 8 + 4 = 13 bytes.
                case eventGroupMotion.ReadyPositioning2:
                axis = (MotionAxes)data[i++];
                double readyPositionRelevant4Reaching = TesterBitConverter.ToDouble(data, i); i += 8;
                uint readyPositionLastBlockIndex = TesterBitConverter.ToUInt32(data, i); i += 4;
                HandleMotionEventReadyPositioning2(axis, readyPositionRelevant4Reaching, readyPositionLastBlockIndex);
                return i;

                // The sensor id is read before the temperature, so the id must come first in the
                // payload.
                case eventGroupMotion.Temperature:
                axis = (MotionAxes)data[i++];
                uint sensorId = TesterBitConverter.ToUInt32(data, i); i += 4;
                double temperatureC = TesterBitConverter.ToDouble(data, i); i += 8;
                HandleMotionEventTemperature(axis, sensorId, temperatureC);
                return i;

                case eventGroupMotion.LocationFromReference:
                axis = (MotionAxes)data[i++];
                LocationFromReference locationFromReference = (LocationFromReference)data[i++];
                HandleMotionEventLocationFromReference(axis, locationFromReference);
                return i;

                case eventGroupMotion.CalibrationRunCompleted:
                axis = (MotionAxes)data[i++];
                HandleMotionEventCalibrationRunCompleted(axis);
                return i;

                // Largest motion payload in this method: 1 + 4 + 8 + 8 + 1 + 1 = 23 bytes. The two
                // flags are read with i++ inside the call, so each is read at its own offset
                // before i moves on.
                case eventGroupMotion.SegmentPosition:
                axis = (MotionAxes)data[i++];
                uint blockIndex = TesterBitConverter.ToUInt32(data, i); i += 4;
                double positionNull = TesterBitConverter.ToDouble(data, i); i += 8;
                double positionStop = TesterBitConverter.ToDouble(data, i); i += 8;
                bool wasNullSuccessfullyDetected = TesterBitConverter.ToBoolean(data, i++);
                bool wasStopSuccessfullyDetected = TesterBitConverter.ToBoolean(data, i++);
                HandleMotionEventSegmentPosition(axis, blockIndex, positionNull, positionStop, wasNullSuccessfullyDetected, wasStopSuccessfullyDetected);
                return i;

                // ASCII decoding gives one char per byte, so chars.Length is 4 and i advances by
                // 4. A byte above 0x7F comes back as '?' under the default ASCII decoder rather
                // than raising.
                case eventGroupMotion.DriverFirmwareVersion:
                axis = (MotionAxes)data[i++];
                char[] chars = System.Text.Encoding.ASCII.GetChars(data, i, 4); i += chars.Length;
                HandleMotionEventDriverFirmwareVersion(axis, new string(chars));
                return i;

                case eventGroupMotion.DriverApplicationID:
                axis = (MotionAxes)data[i++];
                // Only the first of the four bytes is tested. When Utils.IsAscii rejects it, the
                // four raw bytes are traced through Utils.byteArray2a so their value stays
                // visible, and decoding still goes ahead.
                if (!Utils.IsAscii(data[i]))
                {
                    Trace.WriteLine(string.Format("Version number of axis-'{0}' ('DriverApplicationID') = '{1}'", axis, Utils.byteArray2a(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Take(System.Linq.Enumerable.Skip(data, i), 4)))));
                }
                // The four bytes are consumed whether or not the trace above fired, and the
                // resulting string goes to the configuration-version handler.
                chars = System.Text.Encoding.ASCII.GetChars(data, i, 4); i += chars.Length;
                HandleMotionEventDriverConfigurationVersion(axis, new string(chars));
                return i;

                // Axis then joystick direction, 2 bytes in all.
                case eventGroupMotion.JoystickMotionStateChanged:
                axis = (MotionAxes)data[i++];
                MotionDirection joystickMotionDirection = (MotionDirection)data[i++];
                HandleMotionEventJoystickMotionStateChanged(axis, joystickMotionDirection);
                return i;

                // One boolean byte follows the axis.
                case eventGroupMotion.HomingOpto:
                axis = (MotionAxes)data[i++];
                bool centerFound = TesterBitConverter.ToBoolean(data, i++);
                HandleMotionEventHomingOpto(axis, centerFound);
                return i;

                // Unlike the other motion events, no axis byte leads here: the first byte is the
                // map number, then a boolean.
                case eventGroupMotion.StageCalibrationMapEnabled:
                byte stageCalibrationMapNumber = data[i++];
                bool stageCalibrationMapEnabled = TesterBitConverter.ToBoolean(data, i++);
                HandleMotionEventStageCalibrationMapEnabled(stageCalibrationMapNumber, stageCalibrationMapEnabled);
                return i;

                // The payload size of an unknown event cannot be known here. Returning data.Length
                // skips everything left in the buffer instead of misreading it. The trace names
                // the calling function and the enum value.
                default:
                Trace.WriteLine(string.Format("{0}({1}): N.Y.I.", Utils45.GetNameOfCallingFunction("ParseMotionEvent"), eventGroup));
                return data.Length;
            }
        }

        /// <summary>
        /// Reads one joystick event. Button events carry a 16-bit value cast to JoystickButtons;
        /// axis events carry a one-byte axis followed by their value.
        /// </summary>
        int ParseJoysticksEvent(byte minorCommand, Byte[] data, int i)
        {
            eventGroupJoysticks eventGroup = (eventGroupJoysticks)minorCommand;
            switch (eventGroup)
            {
                case eventGroupJoysticks.ButtonPressed:
                JoystickButtons buttonVal = (JoystickButtons)TesterBitConverter.ToUInt16(data, i); i += 2;
                HandleJoysticksEventButtonPressed(buttonVal);
                return i;

                // Axis byte plus a double; returns i + 9.
                case eventGroupJoysticks.JoystickValue:
                JoystickAxes axisVal = (JoystickAxes)data[i++];
                double val = TesterBitConverter.ToDouble(data, i); i += 8;
                HandleJoysticksEventJoystickValue(axisVal, val);
                return i;

                // Same 2-byte layout as ButtonPressed.
                case eventGroupJoysticks.ButtonReleased:
                buttonVal = (JoystickButtons)TesterBitConverter.ToUInt16(data, i); i += 2;
                HandleJoysticksEventButtonReleased(buttonVal);
                return i;

                // The zero point is an unsigned 16-bit value, so 3 bytes are consumed with the
                // axis.
                case eventGroupJoysticks.ZeroPoint:
                axisVal = (JoystickAxes)data[i++];
                ushort zeroPoint = TesterBitConverter.ToUInt16(data, i); i += 2;
                HandleJoysticksEventZeroPoint(axisVal, zeroPoint);
                return i;

                default:
                Trace.WriteLine(string.Format("{0}({1}): N.Y.I.", Utils45.GetNameOfCallingFunction("ParseJoysticksEvent"), eventGroup));
                return data.Length;
            }
        }

        /// <summary>
        /// Reads one force measurement event. The two sample events each consume 48 bytes and check
        /// their sample index against expectedIndex. The other events report limits, lifts, hold
        /// force and control progress, most of them starting with a 32-bit sample index.
        /// </summary>
        int ParseForceMeasurementsEvent(byte minorCommand, Byte[] data, int i)
        {
            eventGroupForceMeasurements eventGroup = (eventGroupForceMeasurements)minorCommand;
            switch (eventGroup)
            {
                case eventGroupForceMeasurements.SampleCalibrated:
                // Index (4) + five doubles (40) + raw position (4) = 48 bytes.
                uint index = TesterBitConverter.ToUInt32(data, i); i += 4;
                double force = TesterBitConverter.ToDouble(data, i); i += 8;
                double forceThresholdReached = TesterBitConverter.ToDouble(data, i); i += 8;
                double positionLinear = TesterBitConverter.ToDouble(data, i); i += 8;
                double linearTime = TesterBitConverter.ToDouble(data, i); i += 8;
                double timeSinceStart = TesterBitConverter.ToDouble(data, i); i += 8;
                float positionLinearRaw;
                // The raw position is always 4 bytes, but its encoding depends on the firmware
                // build. When BuildTime is less than minimumBuildTime4SeparatedStopCriteria, a
                // 32-bit integer is read and converted to float; otherwise a float is read.
                // Picking the wrong branch gives a meaningless value without shifting later
                // fields.
                if (BuildTime < minimumBuildTime4SeparatedStopCriteria)
                {
                    positionLinearRaw = TesterBitConverter.ToInt32(data, i); i += 4;
                }
                else
                {
                    positionLinearRaw = TesterBitConverter.ToSingle(data, i); i += 4;
                } // else                         
                // expectedIndex is passed by ref, so CheckIndex can update the counter that both
                // sample events share. It runs after all fields are read, so i is already past the
                // sample.
                CheckIndex(index, ref this.expectedIndex);
                // True when this sample ends exactly at the end of the buffer, or for any buffer
                // shorter than 1024 bytes. Example: in a 2048-byte buffer only the sample ending
                // at offset 2048 is flagged; in a 500-byte buffer every sample is flagged.
                bool lastSampleOfMessage = i == data.Length || (data.Length < 1024);
                HandleForceMeasurementsEventSampleCalibrated(index, force, forceThresholdReached, positionLinear, linearTime, timeSinceStart, positionLinearRaw, lastSampleOfMessage);
                return i;

                case eventGroupForceMeasurements.SampleRawPositionRaw:
                // 4 + 8 + 4 + 2 + 2 + 4 + 2 + 2 + 4 + 2 + 2 + 8 + 4 = 48 bytes, the same width as
                // a calibrated sample. The fields mix signed 16-bit and 32-bit values, so each
                // read must keep its width.
                index = TesterBitConverter.ToUInt32(data, i); i += 4;
                double forceRaw = TesterBitConverter.ToDouble(data, i); i += 8;
                int secCounter = TesterBitConverter.ToInt32(data, i); i += 4;
                short subSecCounter = TesterBitConverter.ToInt16(data, i); i += 2;
                short posWtPg = TesterBitConverter.ToInt16(data, i); i += 2;
                int posLiRaw = TesterBitConverter.ToInt32(data, i); i += 4;
                short posLiShutterSyncRaw = TesterBitConverter.ToInt16(data, i); i += 2;
                short posLiRawPlannedWithoutJitter = TesterBitConverter.ToInt16(data, i); i += 2;
                int posLiRawShutterSyncMeanDelta = TesterBitConverter.ToInt32(data, i); i += 4;
                short posWtPgLimit = TesterBitConverter.ToInt16(data, i); i += 2;
                short posLiShutterSyncRawPlannedWithoutJitter = TesterBitConverter.ToInt16(data, i); i += 2;
                double linearTimeRaw = TesterBitConverter.ToDouble(data, i); i += 8;
                float forceRaw32 = TesterBitConverter.ToSingle(data, i); i += 4;
                CheckIndex(index, ref this.expectedIndex);
                // Same last-sample rule as for the calibrated sample.
                bool lastSampleOfMessage2 = i == data.Length || (data.Length < 1024);
                HandleForceMeasurementsEventSampleRawPositionRaw(index, forceRaw, secCounter, subSecCounter, posWtPg, posLiRaw, posLiShutterSyncRaw, posLiRawPlannedWithoutJitter, posLiRawShutterSyncMeanDelta, posWtPgLimit, posLiShutterSyncRawPlannedWithoutJitter, linearTimeRaw, forceRaw32, lastSampleOfMessage2);
                return i;

                case eventGroupForceMeasurements.ForceLimitExceededInADCCounts:
                // Index, then limit and overload as doubles: 20 bytes.
                uint indexX = TesterBitConverter.ToUInt32(data, i); i += 4;
                double forceLimitInAdcCounts = TesterBitConverter.ToDouble(data, i); i += 8;
                double overload = TesterBitConverter.ToDouble(data, i); i += 8;
                HandleForceMeasurementsEventForceLimitExceededADCCounts(indexX, forceLimitInAdcCounts, overload);
                return i;

                case eventGroupForceMeasurements.ForceLimitExceededRevokedInADCCounts:
                // Same 20-byte layout as the exceeded event.
                uint indexY = TesterBitConverter.ToUInt32(data, i); i += 4;
                double forceLimitInAdcCountsRevoked = TesterBitConverter.ToDouble(data, i); i += 8;
                double overloadRevoked = TesterBitConverter.ToDouble(data, i); i += 8;
                HandleForceMeasurementsEventForceLimitExceededRevokedADCCounts(indexY, forceLimitInAdcCountsRevoked, overloadRevoked);
                return i;

                case eventGroupForceMeasurements.ForceLimitSetInADCCounts:
                // Two doubles and no index, 16 bytes.
                double forceLimitInAdcCounts2 = TesterBitConverter.ToDouble(data, i); i += 8;
                double forceCounts = TesterBitConverter.ToDouble(data, i); i += 8;
                HandleForceMeasurementsEventForceLimitSetADCCounts(forceLimitInAdcCounts2, forceCounts);
                return i;

                case eventGroupForceMeasurements.LiftDetected:
                // Index, a boolean byte advanced by its own i++, then five doubles: 4 + 1 + 40 =
                // 45 bytes.
                uint indexOfLift = TesterBitConverter.ToUInt32(data, i); i += 4;
                bool deviceIsAttached = TesterBitConverter.ToBoolean(data, i); i++;
                double forceLiftedInAdcCounts = TesterBitConverter.ToDouble(data, i); i += 8;
                double forceLiftedCalibratedInGrams = TesterBitConverter.ToDouble(data, i); i += 8;
                double positionLinearBeforeLifting = TesterBitConverter.ToDouble(data, i); i += 8;
                double positionSecondLinearBeforeLifting = TesterBitConverter.ToDouble(data, i); i += 8;
                double linearTimeFromLiftDetection = TesterBitConverter.ToDouble(data, i); i += 8;
                HandleForceMeasurementsEventLiftDetected(indexOfLift, deviceIsAttached, forceLiftedInAdcCounts, forceLiftedCalibratedInGrams, positionLinearBeforeLifting, positionSecondLinearBeforeLifting, linearTimeFromLiftDetection);
                return i;

                case eventGroupForceMeasurements.NonDestructivePidEnabled:
                // Index of the first affected sample plus a boolean, 5 bytes.
                uint indexOfFirstSample = TesterBitConverter.ToUInt32(data, i); i += 4;
                bool nonDestructivePidEnabled = TesterBitConverter.ToBoolean(data, i); i++;
                HandleForceMeasurementsEventNonDestructivePidEnabled(indexOfFirstSample, nonDestructivePidEnabled);
                return i;

                case eventGroupForceMeasurements.NullTrackingOutOfMargin:
                // No index here: a direction flag followed by the offset as a double, 9 bytes.
                bool isUp = TesterBitConverter.ToBoolean(data, i); i++;
                double offsetInAdcCounts = TesterBitConverter.ToDouble(data, i); i += 8;
                HandleForceMeasurementsEventNullTrackingOutOfMargin(isUp, offsetInAdcCounts);
                return i;

                case eventGroupForceMeasurements.HoldForceReachedInADCCounts:
                // Index then hold force, 12 bytes; the dropped event below has the same layout.
                uint firstSamplewithIndicationAfterReachingHoldForce = TesterBitConverter.ToUInt32(data, i); i += 4;
                double holdForceInAdcCounts = TesterBitConverter.ToDouble(data, i); i += 8;
                HandleForceMeasurementsEventHoldForceReachedInAdcCounts(firstSamplewithIndicationAfterReachingHoldForce, holdForceInAdcCounts);
                return i;

                case eventGroupForceMeasurements.HoldForceDroppedInADCCounts:
                uint indexFl = TesterBitConverter.ToUInt32(data, i); i += 4;
                double holdForceInAdcCounts2 = TesterBitConverter.ToDouble(data, i); i += 8;
                HandleForceMeasurementsEventHoldForceDroppedInADCCounts(indexFl, holdForceInAdcCounts2);
                return i;

                case eventGroupForceMeasurements.EndOfTest:
                // Only the index of the last sample before the stop, 4 bytes.
                uint lastSampleBeforeStop = TesterBitConverter.ToUInt32(data, i); i += 4;
                HandleForceMeasurementsEventEndOfTest(lastSampleBeforeStop);
                return i;

                case eventGroupForceMeasurements.FallbackDetectedInADCCounts:
                // Index, then two doubles, 20 bytes.
                uint firstSampleWithIndicationOfFallback = TesterBitConverter.ToUInt32(data, i); i += 4;
                double thresholdForForceLimitInAdcCounts = TesterBitConverter.ToDouble(data, i); i += 8;
                double forceCountsAtFallbackDetection = TesterBitConverter.ToDouble(data, i); i += 8;
                HandleForceMeasurementsEventFallbackDetectedInAdcCounts(firstSampleWithIndicationOfFallback, thresholdForForceLimitInAdcCounts, forceCountsAtFallbackDetection);
                return i;

                case eventGroupForceMeasurements.CurrentIndex:
                uint currentIndex = TesterBitConverter.ToUInt32(data, i); i += 4;
                HandleForceMeasurementsEventCurrentIndex(currentIndex);
                return i;

                case eventGroupForceMeasurements.NothingToFlush:
                // This event has no payload, so i is returned unchanged.
                HandleForceMeasurementsEventNothingToFlush();
                return i;

                case eventGroupForceMeasurements.ForceControlledSpeedPidControlProgressInADCCounts:
                // Five 32-bit floats, 20 bytes; unlike most events in this group it carries no
                // sample index.
                float forceSetPoint = TesterBitConverter.ToSingle(data, i); i += 4;
                float forceFedback = TesterBitConverter.ToSingle(data, i); i += 4;
                float indexControlOutput = TesterBitConverter.ToSingle(data, i); i += 4;
                float transformedControlOutput = TesterBitConverter.ToSingle(data, i); i += 4;
                float limitedControlOutput = TesterBitConverter.ToSingle(data, i); i += 4;
                HandleForceMeasurementsEventForceControlledSpeedPidControlProgressInAdcCounts(forceSetPoint, forceFedback, indexControlOutput, transformedControlOutput, limitedControlOutput);
                return i;

                default:
                Trace.WriteLine(string.Format("{0}({1}): N.Y.I.", Utils45.GetNameOfCallingFunction("ParseForceMeasurementsEvent"), eventGroup));
                return data.Length;
            }
        }

        /// <summary>
        /// Reads one configuration event. Being internal rather than private, it can also be called
        /// from other classes in the same assembly.
        /// </summary>
        internal int ParseConfigurationEvent(byte minorCommand, Byte[] data, int i)
        {
            eventGroupConfiguration eventGroup = (eventGroupConfiguration)minorCommand;
            switch (eventGroup)
            {
                case eventGroupConfiguration.EepromCleared:
                DspChip dspChip = (DspChip)data[i++];
                HandleConfigurationEventEepromCleared(dspChip);
                return i;

                case eventGroupConfiguration.ProtocolVersionInfo:
                // Major then minor as 16-bit values; the software version event below uses the
                // same 4-byte layout.
                ushort versionMajor = TesterBitConverter.ToUInt16(data, i); i += 2;
                ushort versionMinor = TesterBitConverter.ToUInt16(data, i); i += 2;
                HandleConfigurationEventProtocolVersionInfo(versionMajor, versionMinor);
                return i;

                case eventGroupConfiguration.SoftwareVersionInfo:
                ushort softwareVersionMajor = TesterBitConverter.ToUInt16(data, i); i += 2;
                ushort softwareVersionMinor = TesterBitConverter.ToUInt16(data, i); i += 2;
                HandleConfigurationEventSoftwareVersionInfo(softwareVersionMajor, softwareVersionMinor);
                return i;

                case eventGroupConfiguration.SampleFrequency:
                double frequency = TesterBitConverter.ToDouble(data, i); i += 8;
                HandleConfigurationEventSampleFrequency(frequency);
                return i;

                case eventGroupConfiguration.EepromConfig:
                // Chip byte, then offset, size and CRC as 32-bit values, then a version byte: 1 +
                // 12 + 1 = 14 bytes.
                dspChip = (DspChip)data[i++];
                uint offset = TesterBitConverter.ToUInt32(data, i); i += 4;
                uint size = TesterBitConverter.ToUInt32(data, i); i += 4;
                uint dataCrc = TesterBitConverter.ToUInt32(data, i); i += 4;
                byte dataVersion = data[i++];
                HandleConfigurationEventEepromConfig(dspChip, offset, size, dataCrc, dataVersion);
                return i;

                case eventGroupConfiguration.EepromStored:
                // Chip, offset and size as in EepromConfig, then the EEPROM size as a third 32-bit
                // value: 13 bytes.
                dspChip = (DspChip)data[i++];
                offset = TesterBitConverter.ToUInt32(data, i); i += 4;
                size = TesterBitConverter.ToUInt32(data, i); i += 4;
                uint eepromSize = TesterBitConverter.ToUInt32(data, i); i += 4;
                HandleConfigurationEventEepromStored(dspChip, offset, size, eepromSize);
                return i;

                case eventGroupConfiguration.EepromData:
                dspChip = (DspChip)data[i++];
                offset = TesterBitConverter.ToUInt32(data, i); i += 4;
                size = TesterBitConverter.ToUInt32(data, i); i += 4;
                // The handler receives the whole buffer, the start of the EEPROM bytes and their
                // count, and reads them itself. i is advanced by size only afterwards, so the next
                // event starts after the data block. Example: at i = 10 the header ends at 19, and
                // with size 32 the method returns 51.
                HandleConfigurationEventEepromData(dspChip, offset, data, i, size);
                i += (int)size;
                return i;

                case eventGroupConfiguration.JoystickMappingEnabled:
                bool mapDriveXToJoystick1 = TesterBitConverter.ToBoolean(data, i); i++;
                HandleConfigurationEventJoystickMappingEnabled(mapDriveXToJoystick1);
                return i;

                case eventGroupConfiguration.Flashed:
                dspChip = (DspChip)data[i++];
                HandleConfigurationEventFlashed(dspChip);
                return i;

                case eventGroupConfiguration.BuildTime:
                // The string reader advances i itself through ref, so no explicit step follows;
                // how the string's length is encoded is decided inside
                // TesterBitConverter.ToString.
                string buildTime = TesterBitConverter.ToString(data, ref i);
                HandleConfigurationEventBuildTime(buildTime);
                return i;

                case eventGroupConfiguration.ValidityFlashImageLocation:
                // Image location byte then a validity boolean, 2 bytes.
                FlashImageLocation flashImageLocation = (FlashImageLocation)data[i++];
                bool flashImageIsValid = TesterBitConverter.ToBoolean(data, i); i++;
                HandleConfigurationEventValidityFlashImageLocation(flashImageLocation, flashImageIsValid);
                return i;

                case eventGroupConfiguration.CurrentlyRunningApplication:
                // Two single-byte enums: image location, then application id.
                FlashImageLocation currentlyActiveFlashImageLocation = (FlashImageLocation)data[i++];
                ApplicationId currentlyRunningApplicationId = (ApplicationId)data[i++];
                HandleConfigurationEventCurrentlyRunningApplication(currentlyActiveFlashImageLocation, currentlyRunningApplicationId);
                return i;

                case eventGroupConfiguration.CurrentlyRunningMotionControl:
                MotionControl currentMotionControl = (MotionControl)data[i++];
                HandleConfigurationEventCurrentlyRunningMotionControl(currentMotionControl);
                return i;

                case eventGroupConfiguration.UsbDriverVersion:
                // Read as a 16-bit value and cast to UsbDriverVersion at the call.
                ushort usbDriverVersion = TesterBitConverter.ToUInt16(data, i); i += 2;
                HandleConfigurationEventUsbDriverVersion((UsbDriverVersion)usbDriverVersion);
                return i;

                default:
                Trace.WriteLine(string.Format("{0}({1}): N.Y.I.", Utils45.GetNameOfCallingFunction("ParseConfigurationEvent"), eventGroup));
                return data.Length;
            }
        }

        /// <summary>
        /// Reads one measurement unit control event. Only HeadAttached carries a payload, one
        /// boolean byte. The three communication error events consume nothing and return i
        /// unchanged.
        /// </summary>
        int ParseMeasurementUnitControlEvent(byte minorCommand, Byte[] data, int i)
        {
            eventGroupMeasurementUnitControl eventGroup = (eventGroupMeasurementUnitControl)minorCommand;
            switch (eventGroup)
            {
                case eventGroupMeasurementUnitControl.HeadAttached:
                bool headIsAttached = TesterBitConverter.ToBoolean(data, i); i++;
                HandleMeasurementUnitControlEventHeadAttached(headIsAttached);
                return i;

                case eventGroupMeasurementUnitControl.RecoveringFromCommError:
                HandleMeasurementUnitControlEventRecoveringFromCommError();
                return i;

                case eventGroupMeasurementUnitControl.ChecksumCommError:
                HandleMeasurementUnitControlEventChecksumCommError();
                return i;

                case eventGroupMeasurementUnitControl.RecoveringFromErrorAborted:
                HandleMeasurementUnitControlEventRecoveringFromErrorAborted();
                return i;

                default:
                // As in the other parsers, an unknown event consumes the rest of the buffer.
                Trace.WriteLine(string.Format("{0}({1}): N.Y.I.", Utils45.GetNameOfCallingFunction("ParseMeasurementUnitControlEvent"), eventGroup));
                return data.Length;
            }
        }

    }

}
