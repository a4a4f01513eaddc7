/*
 * Builds and sends the event messages of a simulated tester: generic input, output and status
 * events, motion axis events, joystick events and force measurement events. Most methods follow
 * one shape: an optional log line through LogSend, a byte list that starts with a command group
 * byte and an event byte from that group, then any axis or port byte, then payload fields appended
 * in a fixed order with TesterBitConverter, and finally a call to SendData. The order of appends
 * inside each method is the wire layout, so reordering or adding a field changes what a receiver
 * must decode. Booleans go out as one byte, 1 for true and 0 for false, and enums are cast to a
 * byte, ushort or uint. GetBlockWithDetailedPositionInformation returns its message instead of
 * sending it, splitting an array of position entries into blocks of at most four.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Timers;
using System.Xml.Serialization;
using WELRORA.SensorAssemblies;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigmaSimulator
{
    public partial class SimulatePhysicalTester : SimpleINotifyPropertyChangedImplementation, ISimulator, IXmlSerializable, IDisposable, IDataSender
    {
        #region Tester Interface Methodes from SigmaComInterface

        /// <summary>
        /// Reports a change on a general-purpose input. After the two header bytes come the sample
        /// index, then the port as one byte, then the state as 1 or 0; the port follows the index
        /// here, while the output event below puts its port directly after the header.
        /// </summary>
        internal void SendGenericEventExternalInputChanged(uint sampleIndex, GPIN_port gpIn_port, bool state)
        {
            this.LogSend(string.Format(
                CultureInfo.InvariantCulture,
                "{0}(sampleIndex: {1}, In port: {2}, state: {3})",
                Utils45.GetNameOfCallingFunction(),
                sampleIndex,
                gpIn_port,
                state));
            // Group byte then event byte form the header that every message in this file starts
            // with.
            var message = new List<byte>()
            {
                (byte)commandGroups.Generic,
                (byte)eventGroupGeneric.GPInChanged
            };
            message.AddRange(TesterBitConverter.GetBytes(sampleIndex));
            message.Add((byte)gpIn_port);
            message.Add((byte)(state ? 1 : 0));
            this.SendData(message);
        }

        /// <summary>
        /// Sends the value of a general-purpose output as a double. The port byte is part of the
        /// initial list, so the layout is group, event, port, value.
        /// </summary>
        private void SendGenericEventExternalOutput(GPOUT_port gpOut_port, double fraction)
        {
            this.LogSend(string.Format(
                CultureInfo.InvariantCulture,
                "{0}({1}, {2} [°C])",
                Utils45.GetNameOfCallingFunction(),
                gpOut_port,
                fraction));
            var message = new List<byte>()
           {
               (byte)commandGroups.Generic,
               (byte)eventGroupGeneric.GPOutValue,
               (byte)gpOut_port
           };
            message.AddRange(TesterBitConverter.GetBytes(fraction));
            this.SendData(message);
        }

        /// <summary>
        /// Elapsed time in seconds is the only payload, one double after the header, with no index
        /// or axis byte.
        /// </summary>
        private void SendGenericEventTimeSinceStart(double seconds)
        {
            this.LogSend(string.Format(
                CultureInfo.InvariantCulture,
                "{0}({1} [s])",
                Utils45.GetNameOfCallingFunction(),
                seconds));
            var message = new List<byte>()
                {
                    (byte)commandGroups.Generic,
                    (byte)eventGroupGeneric.TimeSinceStart
                };
            message.AddRange(TesterBitConverter.GetBytes(seconds));
            this.SendData(message);
        }

        /// <summary>
        /// The flag set is cast to uint before conversion, so all flags combined with bitwise OR
        /// travel as one integer field.
        /// </summary>
        private void SendGenericEventSigmaConfigurationFlags(SigmaConfigurationFlags flags)
        {
            this.LogSend(string.Format(
                CultureInfo.InvariantCulture,
                "{0}({1})",
                Utils45.GetNameOfCallingFunction(),
                flags));
            var message = new List<byte>()
            {
                (byte)commandGroups.Generic,
                (byte)eventGroupGeneric.SigmaConfigurationFlags
            };
            message.AddRange(TesterBitConverter.GetBytes((uint)flags));
            this.SendData(message);
        }

        /// <summary>
        /// The switch state is the third and last byte, 1 when emergencyAlert is true, so the whole
        /// message is three bytes.
        /// </summary>
        internal void SendGenericEventSigmaEmergencySwitchApplied(bool emergencyAlert)
        {
            this.LogSend(string.Format(
                CultureInfo.InvariantCulture,
                "{0}({1})",
                 Utils45.GetNameOfCallingFunction(),
                emergencyAlert));

            var message = new List<byte>()
            {
                (byte)commandGroups.Generic,
                (byte)eventGroupGeneric.EmergencySwitchApplied,
                (byte)(emergencyAlert ? 1 : 0)
            };

            SendData(message);
        }

        /// <summary>
        /// Each of the three safety switches takes one byte in parameter order, giving a five-byte
        /// message.
        /// </summary>
        internal void SendGenericEventSigmaDoorSwitches(bool gpSafetySwitch1, bool gpSafetySwitch2, bool gpSafetySwitch3)
        {
            this.LogSend(string.Format(
                 CultureInfo.InvariantCulture,
                 "{0}(gpSafetyswitch1: {1}, gpSafetySwitch2: {2}, gpSafetySwitch3: {3})",
                 Utils45.GetNameOfCallingFunction(),
                 gpSafetySwitch1, gpSafetySwitch2, gpSafetySwitch3));

            var message = new List<byte>()
            {
                (byte)commandGroups.Generic,
                (byte)eventGroupGeneric.DoorSwitchStatus,
                (byte)(gpSafetySwitch1 ? 1 : 0),
                (byte)(gpSafetySwitch2 ? 1 : 0),
                (byte)(gpSafetySwitch3 ? 1 : 0)
            };

            SendData(message);
        }

        #region MotionEvents

        /// <summary>
        /// Position update for one axis: group, event, axis byte, then the position as a double. No
        /// log line is written, unlike most motion events below.
        /// </summary>
        private void SendMotionEventPositionLinear(MotionAxes motionAxis, double position)
        {
            var msg = new List<byte>()
            {
                (byte)commandGroups.Motion,
                (byte)eventGroupMotion.PositionLinear,
                (byte)motionAxis
            };

            msg.AddRange(TesterBitConverter.GetBytes(position));
            this.SendData(msg);
        }

        /// <summary>
        /// Same layout as the position event with the velocity event code; also not logged.
        /// </summary>
        private void SendMotionEventVelocityLinear(MotionAxes motionAxis, double speed)
        {
            var msg = new List<byte>()
            {
                (byte)commandGroups.Motion,
                (byte)eventGroupMotion.VelocityLinear,
                (byte)motionAxis
            };

            msg.AddRange(TesterBitConverter.GetBytes(speed));
            this.SendData(msg);
        }

        /// <summary>
        /// The status is a single byte after the axis, so the message is four bytes long. The log
        /// call passes no culture, but both arguments are enums, so the text does not depend on it.
        /// </summary>
        private void SendMotionEventState(MotionAxes motionAxis, MotionState motionState)
        {
            this.LogSend(string.Format(
                 "{0}({1}, {2})",
                 Utils45.GetNameOfCallingFunction(),
                 motionAxis, motionState));
            var msg = new List<byte>()
            {
                (byte)commandGroups.Motion,
                (byte)eventGroupMotion.MotionStatus,
                (byte)motionAxis,
                (byte)motionState
            };

            SendData(msg);
        }

        /// <summary>
        /// Payload is axis, direction and enabled flag, one byte each. The log line shows direction
        /// and flag only; the axis is in the message but not in the text.
        /// </summary>
        private void SendMotionEventAxisEnabled(MotionAxes motionAxis, MotionDirection motionDirection, bool isEnabled)
        {
            this.LogSend(string.Format(
                 "{0}({1}, {2})",
                 Utils45.GetNameOfCallingFunction(),
                 motionDirection, isEnabled));

            var msg = new List<byte>()
            {
                (byte)commandGroups.Motion,
                (byte)eventGroupMotion.MotionAxisEnabled,
                (byte)motionAxis,
                (byte)motionDirection,
                (byte)(isEnabled ? 1 : 0)
            };

            SendData(msg);
        }

        /// <summary>
        /// After the axis byte come the uint index and then the force as a double; the
        /// hold-force-dropped event uses the same layout.
        /// </summary>
        private void SendMotionEventHoldForceReached(MotionAxes motionAxis, uint index, double holdForce)
        {
            this.LogSend(string.Format(
                 CultureInfo.InvariantCulture,
                 "{0}({1}, {2}, {3})",
                 Utils45.GetNameOfCallingFunction(),
                 motionAxis,
                 index,
                 holdForce));

            var msg = new List<byte>()
            {
                (byte)commandGroups.Motion,
                (byte)eventGroupMotion.HoldForceReached,
                (byte)motionAxis,
            };

            msg.AddRange(TesterBitConverter.GetBytes(index));
            msg.AddRange(TesterBitConverter.GetBytes(holdForce));
            SendData(msg);
        }

        /// <summary>
        /// Same layout as the hold-force-reached event, with the drop percentage as the double.
        /// </summary>
        private void SendMotionEventHoldForceDropped(MotionAxes motionAxis, uint index, double dropPercentage)
        {
            this.LogSend(string.Format(
                 CultureInfo.InvariantCulture,
                 "{0}({1}, {2}, {3})",
                 Utils45.GetNameOfCallingFunction(),
                 motionAxis,
                 index,
                 dropPercentage));

            var msg = new List<byte>()
            {
                (byte)commandGroups.Motion,
                (byte)eventGroupMotion.HoldForceDropped,
                (byte)motionAxis,
            };

            msg.AddRange(TesterBitConverter.GetBytes(index));
            msg.AddRange(TesterBitConverter.GetBytes(dropPercentage));
            SendData(msg);
        }

        /// <summary>
        /// End of test carries only the axis byte and the index.
        /// </summary>
        private void SendMotionEventEndOfTest(MotionAxes motionAxis, uint index)
        {
            this.LogSend(string.Format(
                 "{0}({1}, {2})",
                 Utils45.GetNameOfCallingFunction(),
                 motionAxis,
                 index));

            var msg = new List<byte>()
            {
                (byte)commandGroups.Motion,
                (byte)eventGroupMotion.EndOfTest,
                (byte)motionAxis,
            };

            msg.AddRange(TesterBitConverter.GetBytes(index));
            SendData(msg);
        }

        /// <summary>
        /// Payload order is index, limit, force; the log labels both doubles in newtons and uses
        /// InvariantCulture so they print with a period decimal separator.
        /// </summary>
        private void SendMotionEventFallbackDetected(MotionAxes motionAxis, uint index, double limit, double force)
        {
            this.LogSend(string.Format(
                  CultureInfo.InvariantCulture,
                  "{0}({1}, {2}, limit = {3} [N], force = {4} [N])",
                  Utils45.GetNameOfCallingFunction(),
                  motionAxis,
                  index,
                  limit,
                  force));

            var msg = new List<byte>()
            {
                (byte)commandGroups.Motion,
                (byte)eventGroupMotion.FallbackDetected,
                (byte)motionAxis,
            };

            msg.AddRange(TesterBitConverter.GetBytes(index));
            msg.AddRange(TesterBitConverter.GetBytes(limit));
            msg.AddRange(TesterBitConverter.GetBytes(force));
            SendData(msg);
        }

        /// <summary>
        /// The homing outcome is one byte following the axis byte.
        /// </summary>
        private void SendMotionEventHomingResult(MotionAxes motionAxis, HomingResult homingResult)
        {
            this.LogSend(string.Format(
                 "{0}({1}, {2})",
                 Utils45.GetNameOfCallingFunction(),
                 motionAxis,
                 homingResult));
            var msg = new List<byte>()
            {
                (byte)commandGroups.Motion,
                (byte)eventGroupMotion.HomingDone,
                (byte)motionAxis,
                (byte)homingResult
            };

            SendData(msg);
        }

        /// <summary>
        /// The log multiplies both limits by 1,000,000 and labels them µm, so a minimum of 0.0025
        /// logs as 2500, while the message carries the unscaled doubles, minimum first, then
        /// maximum.
        /// </summary>
        private void SendMotionEventPropertiesLinearWorkArea(MotionAxes motionAxis, double workAreaMin, double workAreaMax)
        {
            this.LogSend(string.Format(
                   CultureInfo.InvariantCulture,
                   "{0}({1}, {2} [µm], {3} [µm])",
                   Utils45.GetNameOfCallingFunction(),
                   motionAxis,
                   1000000 * workAreaMin,
                   1000000 * workAreaMax));

            var msg = new List<byte>()
            {
                (byte)commandGroups.Motion,
                (byte)eventGroupMotion.PropertiesLinearWorkArea,
                (byte)motionAxis,
            };

            msg.AddRange(TesterBitConverter.GetBytes(workAreaMin));
            msg.AddRange(TesterBitConverter.GetBytes(workAreaMax));
            SendData(msg);
        }

        private void SendMotionEventBlockWithDetailedPositionInformation(
                MotionAxes motionAxis,
                ushort nTotalPackages,
                ushort index,
                DetailedPositionInformation[] data)
        {
            var msg = new List<byte>()
            {
                (byte)commandGroups.Motion,
                (byte)eventGroupMotion.BlockWithDetailedPositionInformation,
                (byte)motionAxis,
            };

            msg.AddRange(TesterBitConverter.GetBytes(nTotalPackages));
            msg.AddRange(TesterBitConverter.GetBytes(index));
        }

        private void SendBlocksWithDetailedPositionInformation(MotionAxes motionAxis, DetailedPositionInformation[] detailedPositionInformations)
        {
        }

        /// <summary>
        /// Builds one block of at most four entries taken from the array starting at index, and
        /// reports through nrOfPackagesCopied how many entries it used, so a caller can advance
        /// index by that count until the array is covered. It is static, touches no instance state
        /// and returns the list rather than passing it to SendData.
        /// </summary>
        private static List<byte> GetBlockWithDetailedPositionInformation(MotionAxes motionAxis, DetailedPositionInformation[] detailedPositionInformations, int index, out int nrOfPackagesCopied)
        {
            // This goes through Trace.WriteLine to the Trace listeners, not through LogSend.
            Trace.WriteLine(string.Format(
                "{0}({1}, {2}, {3})",
                Utils45.GetNameOfCallingFunction(),
                motionAxis,
                detailedPositionInformations.Length,
                index));

            var msg = new List<byte>()
            {
                (byte)commandGroups.Motion,
                (byte)eventGroupMotion.BlockWithDetailedPositionInformation,
                (byte)motionAxis,
            };

            // The full array length goes first, cast to ushort, so every block of one series
            // carries the same total; a length above 65535 would wrap in the cast.
            msg.AddRange(TesterBitConverter.GetBytes((ushort)detailedPositionInformations.Length));
            // Four entries per block is the cap; raising it makes each block longer and can trip
            // the 64-byte assert at the end.
            int nbOfPackagesToTransfer = 4;
            int nbOfPackagestotal = detailedPositionInformations.Length - index;
            // Example: with 10 entries and index 8, 10 - 8 = 2 remain and Math.Min(4, 2) gives 2,
            // so entries 8 and 9 are copied; with index 0 it gives 4. When index equals the length
            // the count is 0 and only the header, total and count are written.
            ushort nbOfPackages = (ushort)Math.Min(nbOfPackagesToTransfer, nbOfPackagestotal);
            msg.AddRange(TesterBitConverter.GetBytes(nbOfPackages));
            for (int i = index; i < index + nbOfPackages; i++)
            {
                // Each entry is preceded by its absolute position in the source array, not its
                // position inside the block, so an entry can be placed in the full array whichever
                // block carried it.
                msg.AddRange(TesterBitConverter.GetBytes((ushort)i));
                DetailedPositionInformation p = detailedPositionInformations[i];
                // Per entry the order is sine, cosine, angle.
                msg.AddRange(TesterBitConverter.GetBytes(p.sinus));
                msg.AddRange(TesterBitConverter.GetBytes(p.cosinus));
                msg.AddRange(TesterBitConverter.GetBytes(p.angle));
            }

            // The out value equals the count written into the block, so caller and receiver see
            // the same number.
            nrOfPackagesCopied = nbOfPackages;
            // Trace.Assert reports a block above 64 bytes through the Trace listeners; it does not
            // trim the list.
            Trace.Assert(msg.Count <= 64);
            return msg;
        }

        /// <summary>
        /// Ready positioning is signalled by the three-byte header alone: group, event, axis.
        /// </summary>
        private void SendMotionEventReadyPositioning(MotionAxes motionAxis)
        {
            this.LogSend(string.Format(
                "{0}({1})",
                Utils45.GetNameOfCallingFunction(),
                motionAxis));
            var msg = new List<byte>()
            {
                (byte)commandGroups.Motion,
                (byte)eventGroupMotion.ReadyPositioning,
                (byte)motionAxis
            };

            SendData(msg);
        }

        /// <summary>
        /// Payload is the index then the temperature as a double; the log uses InvariantCulture so
        /// the temperature prints with a period decimal separator.
        /// </summary>
        private void SendMotionEventTemperature(MotionAxes motionAxis, uint index, double temperature)
        {
            this.LogSend(string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}({1}, index = {2}, temperature = {3})",
                    Utils45.GetNameOfCallingFunction(),
                    motionAxis,
                    index,
                    temperature));

            var msg = new List<byte>()
             {
                (byte)commandGroups.Motion,
                (byte)eventGroupMotion.Temperature,
                (byte)motionAxis
             };
            msg.AddRange(TesterBitConverter.GetBytes((UInt32)index));
            msg.AddRange(TesterBitConverter.GetBytes(temperature));
            SendData(msg);
        }

        /// <summary>
        /// The location is one byte after the axis byte, giving a four-byte message.
        /// </summary>
        private void SendMotionEventLocationFromReference(MotionAxes motionAxis, LocationFromReference locationFromReference)
        {
            this.LogSend(string.Format(
                "{0}({1}, {2})",
                Utils45.GetNameOfCallingFunction(),
                motionAxis,
                locationFromReference));
            var msg = new List<byte>()
            {
                (byte)commandGroups.Motion,
                (byte)eventGroupMotion.LocationFromReference,
                (byte)motionAxis,
                (byte)locationFromReference
            };

            SendData(msg);
        }

        /// <summary>
        /// Like ready positioning, this event carries no payload beyond the axis byte.
        /// </summary>
        private void SendMotionEventCalibrationRunCompleted(MotionAxes motionAxis)
        {
            this.LogSend(string.Format(
                "{0}({1})",
                Utils45.GetNameOfCallingFunction(),
                motionAxis));
            var msg = new List<byte>()
            {
                (byte)commandGroups.Motion,
                (byte)eventGroupMotion.CalibrationRunCompleted,
                (byte)motionAxis,
            };

            SendData(msg);
        }

        /// <summary>
        /// Payload is index, width, position, then the two flags as one byte each. As in the
        /// work-area event, the log scales width and position by 1,000,000 and labels them µm, so
        /// 0.00015 logs as 150 while the message keeps the raw doubles.
        /// </summary>
        private void SendMotionEventSegmentPosition(MotionAxes motionAxis, UInt32 index, double width, double position, bool blackToWhiteTransition, bool angleFlag)
        {
            this.LogSend(string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}({1}, {2}, {3} [µm], {4} [µm], {5}, {6})",
                    Utils45.GetNameOfCallingFunction(),
                    motionAxis,
                    index,
                    width * 1000000,
                    position * 1000000,
                    blackToWhiteTransition,
                    angleFlag));

            var msg = new List<byte>()
            {
                (byte)commandGroups.Motion,
                (byte)eventGroupMotion.SegmentPosition,
                (byte)motionAxis,
            };
            msg.AddRange(TesterBitConverter.GetBytes((UInt32)index));
            msg.AddRange(TesterBitConverter.GetBytes(width));
            msg.AddRange(TesterBitConverter.GetBytes(position));
            msg.Add((byte)(blackToWhiteTransition ? 1 : 0));
            msg.Add((byte)(angleFlag ? 1 : 0));
            SendData(msg);
        }

        /// <summary>
        /// Only the first four ASCII bytes of version are sent, so "1.23abc" goes out as "1.23". A
        /// string shorter than four characters throws IndexOutOfRangeException when a missing byte
        /// is read, and Encoding.ASCII turns non-ASCII characters into '?'.
        /// </summary>
        private void SendMotionEventDriverFirmwareVersion(MotionAxes motionAxis, string version)
        {
            this.LogSend(string.Format(
                 "{0}({1}, '{2}')",
                 Utils45.GetNameOfCallingFunction(),
                 motionAxis,
                 version));
            var message = new List<byte>()
            {
                (byte)commandGroups.Motion,
                (byte)eventGroupMotion.DriverFirmwareVersion,
                (byte)motionAxis,
            };
            byte[] versionByteArray = Encoding.ASCII.GetBytes(version);
            message.Add(versionByteArray[0]);
            message.Add(versionByteArray[1]);
            message.Add(versionByteArray[2]);
            message.Add(versionByteArray[3]);
            SendData(message);
        }

        /// <summary>
        /// Same four-byte ASCII rule as the firmware version, under the application ID event code;
        /// a shorter string throws in the same way.
        /// </summary>
        private void SendMotionEventDriverApplicationID(MotionAxes motionAxis, string version)
        {
            this.LogSend(string.Format(
                "{0}({1}, '{2}')",
                Utils45.GetNameOfCallingFunction(),
                motionAxis,
                version));
            var message = new List<byte>()
            {
                (byte)commandGroups.Motion,
                (byte)eventGroupMotion.DriverApplicationID,
                (byte)motionAxis,
            };
            byte[] versionByteArray = Encoding.ASCII.GetBytes(version);
            message.Add(versionByteArray[0]);
            message.Add(versionByteArray[1]);
            message.Add(versionByteArray[2]);
            message.Add(versionByteArray[3]);
            SendData(message);
        }
        #endregion 

        #region JoystickEvents

        /// <summary>
        /// Public entry point; the button set is cast to ushort, so several buttons pressed
        /// together go out as one bit mask and any bits above the low 16 are dropped by the cast.
        /// </summary>
        public void SendJoystickBtnsPressed(JoystickButtons btns)
        {
            LogSend(string.Format(
                 "{0}({1})",
                 Utils45.GetNameOfCallingFunction(),
                 btns));
            var message = new List<byte>()
            {
                (byte)commandGroups.Joysticks,
                (byte)eventGroupJoysticks.ButtonPressed
            };
            message.AddRange(TesterBitConverter.GetBytes((ushort)btns));
            SendData(message);
        }

        /// <summary>
        /// Mirror of the pressed event with the released event code and the same ushort mask.
        /// </summary>
        public void SendJoystickBtnsReleased(JoystickButtons btns)
        {
            LogSend(string.Format(
                 "{0}({1})",
                 Utils45.GetNameOfCallingFunction(),
                 btns));

            var message = new List<byte>()
            {
                (byte)commandGroups.Joysticks,
                (byte)eventGroupJoysticks.ButtonReleased
            };
            message.AddRange(TesterBitConverter.GetBytes((ushort)btns));
            SendData(message);
        }

        /// <summary>
        /// Sends the joystick value event without an axis byte and without a log line;
        /// SendJoystickEventJoystickValue below uses the same event code but puts the axis byte
        /// between header and value.
        /// </summary>
        private void SendJoysticksEventJoystickValue(double value)
        {
            var message = new List<byte>()
            {
                (byte)commandGroups.Joysticks,
                (byte)eventGroupJoysticks.JoystickValue
            };
            message.AddRange(TesterBitConverter.GetBytes(value));
            SendData(message);
        }

        /// <summary>
        /// The zero point goes out as a ushort after the axis byte.
        /// </summary>
        private void SendJoysticksEventZeroPoint(JoystickAxes joystickAxis, ushort value)
        {
            LogSend(string.Format(
                  "{0}({1}, {2})",
                  Utils45.GetNameOfCallingFunction(),
                  joystickAxis,
                  value));

            var message = new List<byte>()
            {
                (byte)commandGroups.Joysticks,
                (byte)eventGroupJoysticks.ZeroPoint,
                (byte)joystickAxis
            };
            message.AddRange(TesterBitConverter.GetBytes(value));
            SendData(message);
        }

        /// <summary>
        /// The log call passes no culture, so the double is formatted with the current culture and
        /// 0.5 can appear as "0,5".
        /// </summary>
        private void SendJoystickEventJoystickValue(JoystickAxes joystickAxis, double value)
        {
            LogSend(string.Format(
                  "{0}({1}, {2})",
                  Utils45.GetNameOfCallingFunction(),
                  joystickAxis,
                  value));
            var message = new List<byte>()
            {
                (byte)commandGroups.Joysticks,
                (byte)eventGroupJoysticks.JoystickValue,
                (byte)joystickAxis
            };
            message.AddRange(TesterBitConverter.GetBytes(value));
            SendData(message);
        }
        #endregion

        #region ForceMeasurementEvents

        /// <summary>
        /// Calibrated sample in this order: index, time, x, y and z position, force, then filtered
        /// force counts. No log line is written for samples.
        /// </summary>
        private void SendForceMeasurementsEventSampleCalibrated(UInt32 index, double time, double xPos, double yPos, double zPos, double force, float filteredForceCounts)
        {
            var message = new List<byte>()
            {
                (byte)commandGroups.ForceMeasurements,
                (byte)eventGroupForceMeasurements.SampleCalibrated
            };
            message.AddRange(TesterBitConverter.GetBytes(index));
            message.AddRange(TesterBitConverter.GetBytes(time));
            message.AddRange(TesterBitConverter.GetBytes(xPos));
            message.AddRange(TesterBitConverter.GetBytes(yPos));
            message.AddRange(TesterBitConverter.GetBytes(zPos));
            message.AddRange(TesterBitConverter.GetBytes(force));
            message.AddRange(TesterBitConverter.GetBytes(filteredForceCounts));

            SendData(message);
        }

        /// <summary>
        /// Raw sample: index and time, then for x, y and z in turn the Int32 count followed by
        /// Int16 sine and cosine, then the Int32 force counts. The static parameter types choose
        /// the TesterBitConverter overload, so changing a type can change a field's width in the
        /// message.
        /// </summary>
        private void SendForceMeasurementsEventSampleRawPositionRaw(UInt32 index, double time, Int32 xPosCount, Int16 xPosSin, Int16 xPosCos, Int32 yPosCount, Int16 yPosSin, Int16 yPosCos, Int32 zPosCount, Int16 zPosSin, Int16 zPosCos, Int32 forceCounts)
        {
            var message = new List<byte>()
            {
                (byte)commandGroups.ForceMeasurements,
                (byte)eventGroupForceMeasurements.SampleRawPositionRaw
            };
            message.AddRange(TesterBitConverter.GetBytes(index));
            message.AddRange(TesterBitConverter.GetBytes(time));
            message.AddRange(TesterBitConverter.GetBytes(xPosCount));
            message.AddRange(TesterBitConverter.GetBytes(xPosSin));
            message.AddRange(TesterBitConverter.GetBytes(xPosCos));
            message.AddRange(TesterBitConverter.GetBytes(yPosCount));
            message.AddRange(TesterBitConverter.GetBytes(yPosSin));
            message.AddRange(TesterBitConverter.GetBytes(yPosCos));
            message.AddRange(TesterBitConverter.GetBytes(zPosCount));
            message.AddRange(TesterBitConverter.GetBytes(zPosSin));
            message.AddRange(TesterBitConverter.GetBytes(zPosCos));
            message.AddRange(TesterBitConverter.GetBytes(forceCounts));
            this.SendData(message);
        }

        /// <summary>
        /// Payload is index, limit, force, all in ADC counts; the index is sent but not written to
        /// the log.
        /// </summary>
        private void SendForceMeasurementsEventMeasurementUnitForceLimitExceededADCCounts(UInt32 index, double limitADCCounts, double forceADCCounts)
        {
            this.LogSend(string.Format(
                 CultureInfo.InvariantCulture,
                 "{0}(limit = {1} [ADC Counts], force = {2} [ADC Counts])",
                 Utils45.GetNameOfCallingFunction(),
                 limitADCCounts,
                 forceADCCounts));

            var message = new List<byte>()
            {
                (byte)commandGroups.ForceMeasurements,
                (byte)eventGroupForceMeasurements.ForceLimitExceededInADCCounts
            };
            message.AddRange(TesterBitConverter.GetBytes(index));
            message.AddRange(TesterBitConverter.GetBytes(limitADCCounts));
            message.AddRange(TesterBitConverter.GetBytes(forceADCCounts));
            SendData(message);
        }

        /// <summary>
        /// Public counterpart for the revoked event with the same layout and log format as the
        /// exceeded event.
        /// </summary>
        public void SendForceMeasurementsEventMeasurementUnitForceLimitExceededRevokedADCCounts(UInt32 index, double limitADCCounts, double forceADCCounts)
        {
            LogSend(string.Format(
                CultureInfo.InvariantCulture,
                "{0}(limit = {1} [ADC Counts], force = {2} [ADC Counts])",
                Utils45.GetNameOfCallingFunction(),
                limitADCCounts,
                forceADCCounts));

            var message = new List<byte>()
            {
                (byte)commandGroups.ForceMeasurements,
                (byte)eventGroupForceMeasurements.ForceLimitExceededRevokedInADCCounts
            };
            message.AddRange(TesterBitConverter.GetBytes(index));
            message.AddRange(TesterBitConverter.GetBytes(limitADCCounts));
            message.AddRange(TesterBitConverter.GetBytes(forceADCCounts));
            SendData(message);
        }

        /// <summary>
        /// Unlike the exceeded and revoked events there is no index, only limit then current force.
        /// The log rounds both to four decimals, so 1234.56789 logs as 1234.5679, while the message
        /// carries the full doubles.
        /// </summary>
        internal void SendForceMeasurementsEventMeasurementUnitForceLimitSetADCCounts(double limitADCCounts, double currentForceADCCounts)
        {
            this.LogSend(
                string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}(forceLimit = {1:F4} [ADC Counts], currentForce = {2:F4} [ADC Counts])",
                    Utils45.GetNameOfCallingFunction(),
                    limitADCCounts,
                    currentForceADCCounts));

            var message = new List<byte>()
            {
                (byte)commandGroups.ForceMeasurements,
                (byte)eventGroupForceMeasurements.ForceLimitSetInADCCounts
            };
            message.AddRange(TesterBitConverter.GetBytes(limitADCCounts));
            message.AddRange(TesterBitConverter.GetBytes(currentForceADCCounts));
            SendData(message);
        }
        #endregion
        #endregion
    }
}
