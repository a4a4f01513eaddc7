/*
 * Builds and sends the simulated tester's outgoing event messages for the force measurement,
 * configuration, measurement-unit control, ADC and test groups, and exposes simulator state as
 * properties that raise change notifications. Each sender logs the call through LogSend and builds
 * a byte list that starts with a group byte and an event byte. It then appends the event's fields
 * in a fixed order through TesterBitConverter or as single raw bytes, and hands the list to
 * SendData. The position and work-area properties read and write the motorX, motorY and motorZ
 * objects directly, while the other properties use backing fields. Logging for the EEPROM progress
 * and data events runs only when tsStorage.TraceVerbose is true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using WELRORA.TesterInterface;
using ApplicationId = WELRORA.TesterInterface.ApplicationId;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigmaSimulator
{
    public partial class SimulatePhysicalTester : SimpleINotifyPropertyChangedImplementation, ISimulator, IXmlSerializable, IDisposable, IDataSender
    {
        public ApplicationUnderTest ApplicationUnderTest { get; set; }

        internal SimulatedRMU SimulatedMeasurementUnit { get; set; }
       
        /// <summary>
        /// Sends the lift-detected event. The payload is group byte, event byte, index, the up
        /// flag, force, diff, and the three positions, in exactly the order of the AddRange calls
        /// below. Reordering those calls changes the bytes sent.
        /// </summary>
        private void SendForceMeasurementsEventLiftDetected(UInt32 index, bool up, double force, double diff,
            double xPos, double yPos, double zPos)
        {
            LogSend(
                string.Format(CultureInfo.InvariantCulture,
                    "{0}(index = {1}, force = {2}, diff = {3}, xPos = {4}, yPos = {5}, zPos = {6}))",
                    Utils45.GetNameOfCallingFunction(),
                    index, force, diff, xPos, yPos, zPos));

            // The first two bytes of every message in the ForceMeasurements group are the group
            // and the event. All other fields follow them.
            var content = new List<byte>
            {
                (byte)commandGroups.ForceMeasurements,
                (byte)eventGroupForceMeasurements.LiftDetected
            };
            content.AddRange(TesterBitConverter.GetBytes(index));
            // The up flag goes through the bool overload of TesterBitConverter here, not as an
            // inline 1/0 byte as in some other senders in this class.
            content.AddRange(TesterBitConverter.GetBytes(up));
            content.AddRange(TesterBitConverter.GetBytes(force));
            content.AddRange(TesterBitConverter.GetBytes(diff));
            content.AddRange(TesterBitConverter.GetBytes(xPos));
            content.AddRange(TesterBitConverter.GetBytes(yPos));
            content.AddRange(TesterBitConverter.GetBytes(zPos));
            SendData(content);
        }

        /// <summary>
        /// Sends end-of-test with only the test index after the two header bytes.
        /// </summary>
        private void SendForceMeasurementsEventEndOfTest(UInt32 index)
        {
            LogSend(
                string.Format(CultureInfo.InvariantCulture, "{0}(index = {1}))", Utils45.GetNameOfCallingFunction(),
                    index));

            var content = new List<byte>
            {
                (byte)commandGroups.ForceMeasurements,
                (byte)eventGroupForceMeasurements.EndOfTest
            };
            content.AddRange(TesterBitConverter.GetBytes(index));
            SendData(content);
        }

        /// <summary>
        /// Reports whether the non-destructive PID is on for the given index. The flag is encoded
        /// with the bool overload after the index.
        /// </summary>
        private void SendForceMeasurementsEventNonDestructivePidEnabled(UInt32 index, bool on)
        {
            LogSend(
                string.Format(CultureInfo.InvariantCulture, "{0}(index = {1}, on = {2}))", Utils45.GetNameOfCallingFunction(),
                    index, on));

            var content = new List<byte>
            {
                (byte)commandGroups.ForceMeasurements,
                (byte)eventGroupForceMeasurements.NonDestructivePidEnabled
            };
            content.AddRange(TesterBitConverter.GetBytes(index));
            content.AddRange(TesterBitConverter.GetBytes(on));
            SendData(content);
        }

        /// <summary>
        /// Reports whether null tracking has left its margin. The log shows the deviation rounded
        /// by "F2", for example 0.1234 logs as 0.12, while the payload carries the full double.
        /// </summary>
        private void SendForceMeasurementsEventNullTrackingOutOfMargin(bool outOfMargin, double deviation)
        {
            LogSend(
                string.Format(CultureInfo.InvariantCulture, "{0}(outOfMargin = {1}, deviation = {2:F2}))", Utils45.GetNameOfCallingFunction(),
                    outOfMargin, deviation));

            // Here the outOfMargin flag is written inline as a single byte, 1 for true and 0 for
            // false, directly after the header. The deviation bytes follow it.
            var content = new List<byte>
            {
                (byte)commandGroups.ForceMeasurements,
                (byte)eventGroupForceMeasurements.NullTrackingOutOfMargin,
                (byte)(outOfMargin ? 1 : 0)
            };
            content.AddRange(TesterBitConverter.GetBytes(deviation));
            SendData(content);
        }

        /// <summary>
        /// The index is an int here, unlike the UInt32 indexes of the other force-measurement
        /// events, so the int overload of GetBytes is selected.
        /// </summary>
        private void SendForceMeasurementsEventCurrentIndex(int index)
        {
            LogSend($"{Utils45.GetNameOfCallingFunction()}(index = {index})");

            var content = new List<byte>
            {
                (byte)commandGroups.ForceMeasurements,
                (byte)eventGroupForceMeasurements.CurrentIndex
            };
            content.AddRange(TesterBitConverter.GetBytes(index));
            SendData(content);
        }

        // ReSharper disable once InconsistentNaming
        internal void SendForceMeasurementsEventNothingToFlush()
        {
            LogSend(Utils45.GetNameOfCallingFunction());

            var content = new List<byte>
            {
                (byte)commandGroups.ForceMeasurements,
                (byte) eventGroupForceMeasurements.NothingToFlush
            };
            SendData(content);
        }

        #region Configuration (Dsp => PC)
        /// <summary>
        /// The chip enum is narrowed to a single byte by the cast, so only its low byte is sent
        /// after the header.
        /// </summary>
        private void SendConfigurationEventEepromCleared(DspChip chip)
        {
            LogSend($"{Utils45.GetNameOfCallingFunction()}({chip})");
            var content = new List<byte>
            {
                (byte)commandGroups.Configuration,
                (byte)eventGroupConfiguration.EepromCleared,
                (byte)chip
            };
            SendData(content);
        }

        /// <summary>
        /// Major and minor are each encoded with the UInt16 overload, major first.
        /// </summary>
        private void SendConfigurationEventProtocolVersionInfo(UInt16 major, UInt16 minor)
        {
            LogSend($"{Utils45.GetNameOfCallingFunction()}({major}, {minor})");

            var content = new List<byte>
            {
                (byte)commandGroups.Configuration,
                (byte)eventGroupConfiguration.ProtocolVersionInfo
            };
            content.AddRange(TesterBitConverter.GetBytes(major));
            content.AddRange(TesterBitConverter.GetBytes(minor));
            SendData(content);
        }

        /// <summary>
        /// Same layout as the protocol version event: header, then major, then minor, each as
        /// UInt16. Only the event byte differs.
        /// </summary>
        private void SendConfigurationEventSoftwareVersionInfo(UInt16 major, UInt16 minor)
        {
            LogSend($"{Utils45.GetNameOfCallingFunction()}({major}, {minor})");

            var content = new List<byte>
            {
                (byte)commandGroups.Configuration,
                (byte)eventGroupConfiguration.SoftwareVersionInfo
            };
            content.AddRange(TesterBitConverter.GetBytes(major));
            content.AddRange(TesterBitConverter.GetBytes(minor));
            SendData(content);
        }

        /// <summary>
        /// The invariant culture keeps the log format independent of locale. For example, 1000.5
        /// logs with a decimal point on every system, and the frequency is sent as a double.
        /// </summary>
        private void SendConfigurationEventSampleFrequency(double actualSampleFrequency)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1} [Hz])", Utils45.GetNameOfCallingFunction(),
                actualSampleFrequency));

            var content = new List<byte>
            {
                (byte)commandGroups.Configuration,
                (byte)eventGroupConfiguration.SampleFrequency
            };
            content.AddRange(TesterBitConverter.GetBytes(actualSampleFrequency));
            SendData(content);
        }

        /// <summary>
        /// The build time string is encoded by the string overload of TesterBitConverter. How it is
        /// framed on the wire is decided there, not here.
        /// </summary>
        private void SendConfigurationEventBuildTime(string buildTime)
        {
            LogSend($"{Utils45.GetNameOfCallingFunction()}({buildTime})");

            var content = new List<byte>
            {
                (byte)commandGroups.Configuration,
                (byte)eventGroupConfiguration.BuildTime
            };
            content.AddRange(TesterBitConverter.GetBytes(buildTime));
            SendData(content);
        }

        /// <summary>
        /// Reports the EEPROM layout for one chip. The payload is the chip byte, then size,
        /// totallyStored and maxNrOfBytesToSendInOnePackage as uint, then the uninitialised-byte
        /// value.
        /// </summary>
        private void SendConfigurationEventEepromConfig(DspChip chip, uint size, uint totallyStored,
            uint maxNrOfBytesToSendInOnePackage, Byte byteValueWhenNotInitialized)
        {
            // The log shows the uninitialised-byte value as two hex digits, for example 255 logs
            // as 0xFF.
            LogSend(string.Format("{0}({1}, size = {2}, totallyStored = {3}, maxNrOfBytesToSendInOnePackage = {4}, byteValueWhenNotInitialized = 0x{5:X2})",
                Utils45.GetNameOfCallingFunction(), chip, size, totallyStored, maxNrOfBytesToSendInOnePackage,
                byteValueWhenNotInitialized));

            var content = new List<byte>
            {
                (byte)commandGroups.Configuration,
                (byte)eventGroupConfiguration.EepromConfig,
                (byte)chip
            };
            content.AddRange(TesterBitConverter.GetBytes(size));
            content.AddRange(TesterBitConverter.GetBytes(totallyStored));
            content.AddRange(TesterBitConverter.GetBytes(maxNrOfBytesToSendInOnePackage));
            // This value is added as one raw byte with Add and is not converted, so it takes
            // exactly one byte at the end of the payload.
            content.Add(byteValueWhenNotInitialized);

            SendData(content);
        }

        /// <summary>
        /// Reports storage progress for a chip. The payload is the chip byte, then size, stored and
        /// totallyStored as UInt32.
        /// </summary>
        private void SendConfigurationEventEepromStored(DspChip chip, UInt32 size, UInt32 stored, UInt32 totallyStored)
        {
            // Only the log line depends on the verbose trace switch. The event itself is sent
            // whether or not tracing is on.
            if (tsStorage.TraceVerbose)
            {
                LogSend(string.Format("{0}({1}, size = {2}, stored = {3}, totallyStored = {4})",
                    Utils45.GetNameOfCallingFunction(),
                    chip, size, stored, totallyStored));
            }

            var content = new List<byte>
            {
                (byte)commandGroups.Configuration,
                (byte)eventGroupConfiguration.EepromStored,
                (byte)chip
            };
            content.AddRange(TesterBitConverter.GetBytes(size));
            content.AddRange(TesterBitConverter.GetBytes(stored));
            content.AddRange(TesterBitConverter.GetBytes(totallyStored));

            SendData(content);
        }

        /// <summary>
        /// Sends a block of EEPROM bytes. The payload is the chip byte, then destAddress, then a
        /// length prefix, then the raw bytes. For 3 bytes, the length field holds 3 and is followed
        /// by the 3 data bytes.
        /// </summary>
        private void SendConfigurationEventEepromData(DspChip chip, UInt32 destAddress, byte[] data, UInt32 n)
        {
            if (tsStorage.TraceVerbose)
            {
                LogSend(string.Format("{0}({1}, destAddress = {2}, n = {3})",
                    Utils45.GetNameOfCallingFunction(),
                    chip, destAddress, n));
            }

            var content = new List<byte>
            {
                (byte)commandGroups.Configuration,
                (byte)eventGroupConfiguration.EepromData,
                (byte) chip
            };
            content.AddRange(TesterBitConverter.GetBytes(destAddress));
            // A null array is sent as an empty block: the length field is 0 and no data bytes
            // follow, so the message is still complete.
            if (data != null)
            {
                content.AddRange(TesterBitConverter.GetBytes(data.Length));
                content.AddRange(data);
            }
            else
            {
                // The cast selects the int overload, so the zero length has the same type and
                // width as data.Length in the non-null branch.
                content.AddRange(TesterBitConverter.GetBytes((int)0));
            }

            SendData(content);
        }

        /// <summary>
        /// The enabled flag is written as a single byte, 1 or 0, directly after the header.
        /// </summary>
        private void SendConfigurationEventJoystickMappingEnabled(bool enabled)
        {
            LogSend(Utils45.GetNameOfCallingFunction() + "(" + enabled + ")");

            var content = new List<byte>
            {
                (byte)commandGroups.Configuration,
                (byte) eventGroupConfiguration.JoystickMappingEnabled,
                (byte) (enabled ? 1 : 0)
            };
            SendData(content);
        }

        /// <summary>
        /// Reports that a chip was flashed. The payload is only the chip as one byte.
        /// </summary>
        private void SendConfigurationEventFlashed(DspChip dspChip)
        {
            LogSend(Utils45.GetNameOfCallingFunction() + "(" + dspChip + ")");

            var content = new List<byte>
            {
                (byte) commandGroups.Configuration,
                (byte) eventGroupConfiguration.Flashed,
                (byte) dspChip
            };
            SendData(content);
        }

        /// <summary>
        /// Sends the image location and its validity as two single bytes. The location comes first,
        /// then 1 or 0.
        /// </summary>
        private void SendConfigurationEventValidityFlashImageLocation(FlashImageLocation flashImageLocation,
            bool valid)
        {
            LogSend(Utils45.GetNameOfCallingFunction() + "(" + flashImageLocation + ", " + valid + ")");

            var content = new List<byte>
            {
                (byte) commandGroups.Configuration,
                (byte) eventGroupConfiguration.ValidityFlashImageLocation,
                (byte) flashImageLocation,
                (byte) (valid ? 1 : 0)
            };
            SendData(content);
        }

        /// <summary>
        /// Sends two single bytes: the image location of the running firmware first, then its
        /// application kind. Both enums are narrowed to a byte by the cast.
        /// </summary>
        private void SendConfigurationEventCurrentlyRunningApplication(FlashImageLocation imageLocationCurrentlyRunningDspFirmware,
            ApplicationId kindOfCurrentlyRunningDspFirmware)
        {
            LogSend(Utils45.GetNameOfCallingFunction() + "(" + imageLocationCurrentlyRunningDspFirmware + ", " + kindOfCurrentlyRunningDspFirmware + ")");

            var content = new List<byte>
            {
                (byte) commandGroups.Configuration,
                (byte) eventGroupConfiguration.CurrentlyRunningApplication,
                (byte) imageLocationCurrentlyRunningDspFirmware,
                (byte) kindOfCurrentlyRunningDspFirmware
            };
            SendData(content);
        }

        /// <summary>
        /// Sends the running motion control as one byte after the header.
        /// </summary>
        private void SendConfigurationEventCurrentlyRunningMotionControl(MotionControl motionControl)
        {
            LogSend(Utils45.GetNameOfCallingFunction() + "(" + motionControl + ")");

            var content = new List<byte>
            {
                (byte) commandGroups.Configuration,
                (byte) eventGroupConfiguration.CurrentlyRunningMotionControl,
                (byte) motionControl
            };
            SendData(content);
        }

        /// <summary>
        /// The driver version is encoded with the UInt16 overload as the only payload field.
        /// </summary>
        private void SendConfigurationEventUsbDriverVersion(UInt16 usbDriverVersion)
        {
            LogSend(Utils45.GetNameOfCallingFunction() + "(usbDriverVersion = " + usbDriverVersion + ")");

            var content = new List<byte>
            {
                (byte) commandGroups.Configuration,
                (byte) eventGroupConfiguration.UsbDriverVersion
            };
            content.AddRange(TesterBitConverter.GetBytes(usbDriverVersion));
            SendData(content);
        }
        #endregion

        #region MeasurementUnitControl (Dsp/MPU => PC)
        
        /// <summary>
        /// Reports head attachment as one byte, 1 for attached and 0 for detached, in the
        /// MeasurementUnitControl group.
        /// </summary>
        private void SendMeasurementUnitControlEventHeadAttached(bool attached)
        {
            LogSend(Utils45.GetNameOfCallingFunction() + "(" + attached + ")");
            var content = new List<byte>
            {
                (byte)commandGroups.MeasurementUnitControl,
                (byte)eventGroupMeasurementUnitControl.HeadAttached,
                (byte)(attached ? 1 : 0)
            };
            SendData(content);
        }

        /// <summary>
        /// Sends only the two header bytes. The event byte alone carries the meaning.
        /// </summary>
        private void SendMeasurementUnitControlEventRecoveringFromCommError()
        {
            LogSend(Utils45.GetNameOfCallingFunction() + "()");
            var content = new List<byte>
            {
                (byte)commandGroups.MeasurementUnitControl,
                (byte)eventGroupMeasurementUnitControl.RecoveringFromCommError
            };
            SendData(content);
        }

        /// <summary>
        /// Like the recovering event, this sends only the group and event bytes with no payload.
        /// </summary>
        private void SendMeasurementUnitControlEventChecksumCommError()
        {
            LogSend(Utils45.GetNameOfCallingFunction() + "()");
            var content = new List<byte>
            {
                (byte)commandGroups.MeasurementUnitControl,
                (byte)eventGroupMeasurementUnitControl.ChecksumCommError
            };
            SendData(content);
        }

        #endregion

        #region ADC (Dsp => PC)

        ///<summary>
        ///Event group to pass temporary values from the simulator to the FrontEnd or MCT (This event is also 
        ///sent by the real unit occasionally, however it's not neccessary for normal operation).
        ///</summary>
        private void SendADCEventSampleCalibrated(EnumADCChannels channel, UInt32 index, double value)
        {
            // Unlike most senders in this class, this one writes no log line. The payload is the
            // channel byte, then index as UInt32, then the calibrated value as a double.
            var content = new List<byte>
            {
                (byte) commandGroups.ADC,
                (byte) eventGroupADC.SampleCalibrated,
                (byte) channel
            };
            content.AddRange(TesterBitConverter.GetBytes(index));
            content.AddRange(TesterBitConverter.GetBytes(value));

            SendData(content);
        }

        /// <summary>
        /// Reports a channel going into overload. The payload is the channel byte, then index, then
        /// limitMin, limitMax and the offending value, each encoded with the int overload.
        /// </summary>
        internal void SendADCEventSensorOverloadDetected(EnumADCChannels channel, UInt32 index, int limitMin,
            int limitMax, int value)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture,
                "{0}({1}, index = {2}, limitMin = {3}, limitMax = {4}, value = {5})", Utils45.GetNameOfCallingFunction(),
                channel, index, limitMin, limitMax, value));

            var content = new List<byte>
            {
                (byte) commandGroups.ADC,
                (byte) eventGroupADC.SensorOverloadDetected,
                (byte) channel
            };
            content.AddRange(TesterBitConverter.GetBytes(index));
            content.AddRange(TesterBitConverter.GetBytes(limitMin));
            content.AddRange(TesterBitConverter.GetBytes(limitMax));
            content.AddRange(TesterBitConverter.GetBytes(value));

            SendData(content);
        }

        /// <summary>
        /// Has the same layout as the overload-detected event: channel, index, limitMin, limitMax
        /// and value. Only the event byte differs, so a change to one layout should be matched in
        /// the other.
        /// </summary>
        internal void SendADCEventSensorOverloadRevoked(EnumADCChannels channel, UInt32 index, int limitMin,
            int limitMax, int value)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture,
                "{0}({1}, index = {2}, limitMin = {3}, limitMax = {4}, value = {5})", Utils45.GetNameOfCallingFunction(),
                channel, index, limitMin, limitMax, value));

            var content = new List<byte>
            {
                (byte) commandGroups.ADC,
                (byte) eventGroupADC.SensorOverloadRevoked,
                (byte) channel
            };
            content.AddRange(TesterBitConverter.GetBytes(index));
            content.AddRange(TesterBitConverter.GetBytes(limitMin));
            content.AddRange(TesterBitConverter.GetBytes(limitMax));
            content.AddRange(TesterBitConverter.GetBytes(value));

            SendData(content);
        }

        /// <summary>
        /// Sends the configured overload limits for a channel. There is no index here; the enabled
        /// flag follows the two limits and is encoded with the bool overload, not as an inline
        /// byte.
        /// </summary>
        internal void SendADCEventSensorOverloadLimitsSet(EnumADCChannels channel, int limitMin, int limitMax,
            bool enabled)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture,
                "{0}({1}, limitMin = {2}, limitMax = {3}, enabled = {4})", Utils45.GetNameOfCallingFunction(), channel,
                limitMin, limitMax, enabled));

            var content = new List<byte>
            {
                (byte) commandGroups.ADC,
                (byte) eventGroupADC.SensorOverloadLimitsSet,
                (byte) channel
            };
            content.AddRange(TesterBitConverter.GetBytes(limitMin));
            content.AddRange(TesterBitConverter.GetBytes(limitMax));
            content.AddRange(TesterBitConverter.GetBytes(enabled));

            SendData(content);
        }

        ///<summary>
        ///Event group to pass a nulled value to the PC once it has reach a steady level.
        ///
        /// All members are embedded in the payload.
        ///</summary>
        /// <param name="channel">Identifies the ADC channel. Internally, this is the channel (0 or 1), but
        /// PC-DSP communication uses <see cref="EnumADCChannels"/> which regards the pyhysical hook-up on the 
        /// measurement unit.</param>
        internal void SendADCEventSensorNulled(EnumADCChannels channel, double nulledValue)
        {
            // The gram-force figure appears only in this log line. The payload below carries the
            // Newton value alone.
            LogSend(string.Format(CultureInfo.InvariantCulture,
                "{0}({1}, nulledValue = {2} [N] (= {3} [gf]))", Utils45.GetNameOfCallingFunction(), channel,
                nulledValue, nulledValue / SiUnitsBase.NewtonPerGramForce));

            var content = new List<byte>
            {
                (byte) commandGroups.ADC,
                (byte) eventGroupADC.SensorNulled,
                (byte) channel
            };
            content.AddRange(TesterBitConverter.GetBytes(nulledValue));
            SendData(content);
        }

        ///<summary>
        ///Event group to pass a nulled value to the PC once it has reach a steady level.
        ///
        /// All members are passed using <seealso cref="TesterBitConverter"/> .
        ///</summary>
        /// <param name="channel">Identifies the ADC channel. Internally, this is the channel (0 or 1), but
        /// PC-DSP communication uses <see cref="EnumADCChannels"/> which regards the pyhysical hook-up on the 
        /// measurement unit.</param>
        internal void SendADCEventSensorNulledTimedEx(EnumADCChannels channel, UInt32 index, bool succeeded, double nulledValue, double maxPeakFraction)
        {
            // Like SensorNulled, the gram-force conversion is only for the log. The payload is the
            // channel byte, index, succeeded, nulledValue and maxPeakFraction.
            LogSend(string.Format(CultureInfo.InvariantCulture,
                "{0}({1}, index = {2}, succeeded = {3}, nulledValue = {4} [N] (= {5} [gf]), maxPeakFraction = {6})", Utils45.GetNameOfCallingFunction(), channel,
                index, succeeded, nulledValue, nulledValue / SiUnitsBase.NewtonPerGramForce, maxPeakFraction));

            var content = new List<byte>
            {
                (byte) commandGroups.ADC,
                (byte) eventGroupADC.SensorNulledTimedEx,
                (byte) channel
            };
            content.AddRange(TesterBitConverter.GetBytes(index));
            // Succeeded is written inline as one byte, 1 or 0, between the index and the two
            // doubles, rather than through the bool overload.
            content.Add((byte)(succeeded ? 1 : 0));
            content.AddRange(TesterBitConverter.GetBytes(nulledValue));
            content.AddRange(TesterBitConverter.GetBytes(maxPeakFraction));
            SendData(content);
        }

        ///<summary>
        ///Event group to indicate the hat nulling sequence has started.
        ///
        /// All members are passed using <seealso cref="TesterBitConverter"/> .
        ///</summary>
        /// <param name="channel">Identifies the ADC channel. Internally, this is the channel (0 or 1), but
        /// PC-DSP communication uses <see cref="EnumADCChannels"/> which regards the pyhysical hook-up on the 
        /// measurement unit.</param>
        /// <param name="index">Index that identifies a measurement. The uniqueness is only regarded within a single
        /// test loop. It is used in the PC for interpolation and for deciding if temperature effect compensation
        /// shall be used or not.</param>
        private void SendADCEventSensorNulledTimedStart(EnumADCChannels channel, UInt32 index)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture,
                "{0}({1}, index = {2})", Utils45.GetNameOfCallingFunction(), channel, index));

            // Marks the start of a timed nulling run. The payload is just the channel byte and the
            // index that the matching timed result event also carries.
            var content = new List<byte>
            {
                (byte) commandGroups.ADC,
                (byte) eventGroupADC.SensorNulledTimedStart,
                (byte) channel
            };
            content.AddRange(TesterBitConverter.GetBytes(index));
            SendData(content);
        }
        #endregion

        #region Test

        /// <summary>
        /// Sends a self-describing debug record. Each value is preceded by a one-byte type tag,
        /// giving: 0, GenericDebugData, VT_I4, i1, VT_I4, i2, VT_BOOL, b, VT_R8, d, VT_LPSTR, s.
        /// </summary>
        private void SendGenericDebugDataEvent(int i1, int i2, bool b, double d, string s)
        {
            LogSend($"{Utils45.GetNameOfCallingFunction()}(i1={i1}, i2={i2}, b={b}, d={d}, s='{s}'");

            // Every Test-group sender in this class writes a literal zero as its group byte
            // instead of a commandGroups member. The first type tag is placed here, so the Add
            // calls below start with the second value's tag.
            var content = new List<byte>
            {
                (byte) 0,
                (byte) eventGroupTest.GenericDebugData,
                (byte) VARENUM.VT_I4
            };
            content.AddRange(TesterBitConverter.GetBytes(i1));
            content.Add((byte) VARENUM.VT_I4);
            content.AddRange(TesterBitConverter.GetBytes(i2));
            content.Add((byte) VARENUM.VT_BOOL);
            content.AddRange(TesterBitConverter.GetBytes(b));
            content.Add((byte) VARENUM.VT_R8);
            content.AddRange(TesterBitConverter.GetBytes(d));
            content.Add((byte) VARENUM.VT_LPSTR);
            content.AddRange(TesterBitConverter.GetBytes(s));
            SendData(content);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0"),
         SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
             MessageId = "System.IO.MemoryStream.#ctor(System.Byte[])")]
        private void SendTestEventDebugValues(byte[] debugValues)
        {
            // The debug bytes are appended with no length prefix and no log line, so they fill the
            // rest of the message after the two header bytes. A null array makes AddRange throw
            // ArgumentNullException before anything is sent.
            var content = new List<byte>
            {
                (byte) 0,
                (byte) eventGroupTest.DebugValues
            };
            content.AddRange(debugValues);
            SendData(content);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0"),
         SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
             MessageId = "System.IO.MemoryStream.#ctor(System.Byte[])")]
        private void SendTestEvent(eventGroupTest ev)
        {
            // Sends a header-only Test event whose event byte is the one the caller chose. No
            // payload follows.
            LogSend(Utils45.GetNameOfCallingFunction() + "(" + ev + ")");

            var content = new List<byte>
            {
                (byte) 0,
                (byte) ev
            };
            SendData(content);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        private void SendTestEventBulkEchoData(UInt32 index, byte[] data)
        {
            // The log reads data.Length, so a null array throws NullReferenceException here before
            // any message is built or sent.
            LogSend($"{Utils45.GetNameOfCallingFunction()}({index}, {data.Length} bytes)");

            // The layout is 0, BulkEchoData, index as UInt32, the array length as int, then the
            // raw bytes. For example, 4 bytes produce a length field of 4 followed by those 4
            // bytes.
            var content = new List<byte>
            {
                (byte) 0,
                (byte)eventGroupTest.BulkEchoData
            };
            content.AddRange(TesterBitConverter.GetBytes(index));
            content.AddRange(TesterBitConverter.GetBytes(data.Length));
            content.AddRange(data);
            SendData(content);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        private void SendTestEventControlEchoData(UInt32 index, byte[] data)
        {
            // Same layout and null behaviour as the bulk echo event. Only the event byte differs.
            LogSend($"{Utils45.GetNameOfCallingFunction()}({index}, {data.Length} bytes)");

            var content = new List<byte>
            {
                (byte) 0,
                (byte)eventGroupTest.ControlEchoData
            };
            content.AddRange(TesterBitConverter.GetBytes(index));
            content.AddRange(TesterBitConverter.GetBytes(data.Length));
            content.AddRange(data);
            SendData(content);
        }

        #endregion
        #region Simulator-Properties

        /// <summary>
        /// These two are plain auto-properties, so setting them raises no PropertyChanged, unlike
        /// the other simulator properties below.
        /// </summary>
        public bool JoystickMappingEnabled { get; set; }

        public bool DemoMode { get; set; }

        /// <summary>
        /// The setter assigns and raises PropertyChanged only when the value actually changes.
        /// Writing the current value again stays silent.
        /// </summary>
        public bool SigmaApplicationOnline
        {
            get
            {
                return _sigmaApplicationOnline;

            }
            set
            {
                if (_sigmaApplicationOnline != value)
                {
                    _sigmaApplicationOnline = value;
                    OnPropertyChanged(nameof(SigmaApplicationOnline));
                }

            }
        }

        /// <summary>
        /// Follows the same compare, assign, notify pattern as SigmaApplicationOnline.
        /// </summary>
        public bool WaferloaderOnline
        {
            get
            {
                return _waferloaderOnline;

            }
            set
            {
                if (_waferloaderOnline != value)
                {
                    _waferloaderOnline = value;
                    OnPropertyChanged(nameof(WaferloaderOnline));
                }

            }
        }

        /// <summary>
        /// The 8-inch and 12-inch presence flags are independent fields. Nothing here stops both
        /// from being true at the same time.
        /// </summary>
        public bool Wafer08InchPresent
        {
            get
            {
                return _wafer08InchPresent;

            }
            set
            {
                if (_wafer08InchPresent != value)
                {
                    _wafer08InchPresent = value;
                    OnPropertyChanged(nameof(Wafer08InchPresent));
                }

            }
        }

        public bool Wafer12InchPresent
        {
            get
            {
                return _wafer12InchPresent;

            }
            set
            {
                if (_wafer12InchPresent != value)
                {
                    _wafer12InchPresent = value;
                    OnPropertyChanged(nameof(Wafer12InchPresent));
                }

            }
        }

        #endregion Sigma-Properties

        #region MCM00xMotionControl related Simulation stuff

        /// <summary>
        /// There is no backing field; the value lives in motorX. Changes made directly on motorX
        /// elsewhere raise no notification for xPos. The exact double comparison means even 1.0
        /// versus 1.0000001 counts as a change.
        /// </summary>
        public double xPos
        {
            get { return motorX.Position; }
            set
            {
                if (motorX.Position != value)
                {
                    motorX.Position = value;
                    OnPropertyChanged(nameof(xPos));
                }
            }
        }

        /// <summary>
        /// Same forwarding pattern as xPos, backed by motorY.Position.
        /// </summary>
        public double yPos
        {
            get
            { return motorY.Position; }
            set
            {
                if (motorY.Position != value)
                {
                    motorY.Position = value;
                    OnPropertyChanged(nameof(yPos));
                }
            }
        }
        // ReSharper disable once InconsistentNaming
        public double zPos
        {
            get
            { return motorZ.Position; }
            set
            {
                if (motorZ.Position != value)
                {
                    motorZ.Position = value;
                    OnPropertyChanged(nameof(zPos));
                }
            }
        }

        /// <summary>
        /// Forwards to motorX.WorkAreaMax. The private setter means only this class can change the
        /// work area, and it notifies only on a real change.
        /// </summary>
        public double xMaxWorkArea
        {
            get { return motorX.WorkAreaMax; }
            private set
            {
                if (motorX.WorkAreaMax != value)
                {
                    motorX.WorkAreaMax = value;
                    OnPropertyChanged(nameof(xMaxWorkArea));
                }
            }
        }

        /// <summary>
        /// Same pattern as xMaxWorkArea for motorY.
        /// </summary>
        public double yMaxWorkArea
        {
            get { return motorY.WorkAreaMax; }
            private set
            {
                if (motorY.WorkAreaMax != value)
                {
                    motorY.WorkAreaMax = value;
                    OnPropertyChanged(nameof(yMaxWorkArea));
                }
            }
        }
        // ReSharper disable once InconsistentNaming
        public double zMaxWorkArea
        {
            get { return motorZ.WorkAreaMax; }
            private set
            {
                if (motorZ.WorkAreaMax != value)
                {
                    motorZ.WorkAreaMax = value;
                    OnPropertyChanged(nameof(zMaxWorkArea));
                }
            }
        }

        // ReSharper disable once InconsistentNaming
        public double ToolProtectionForceLimitADCCounts
        {
            get { return _toolProtectionForceLimit; }
            private set
            {
                if (_toolProtectionForceLimit != value)
                {
                    _toolProtectionForceLimit = value;
                    OnPropertyChanged(nameof(ToolProtectionForceLimitADCCounts));
                }
            }
        }

        // ReSharper disable once InconsistentNaming
        public double TemporaryForceLimitADCCounts
        {
            get { return _temporaryForceLimitADCCounts; }
            /* Setter neccessary for serialization */
            set
            {
                if (_temporaryForceLimitADCCounts != value)
                {
                    _temporaryForceLimitADCCounts = value;
                    OnPropertyChanged(nameof(TemporaryForceLimitADCCounts));
                }
            }
        }


        #endregion
    }
}
