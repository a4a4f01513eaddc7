/*
 * Builds the binary command frames the motherboard object sends to its controller, and parses
 * three families of incoming event payloads. Each outgoing frame starts with a group byte, 1 for
 * generic commands and 2 for motion commands. The command code from the matching enum follows,
 * then the arguments, either as single bytes or as values encoded by TesterBitConverter. Most
 * senders log first, then run a firmware version or build-time check; when that check fails they
 * return without sending and without an error. The Parse methods take the minor command byte, the
 * buffer and an offset, read that event's payload, call a handler and return the offset just past
 * what they read, or data.Length when the event is unknown. CheckIndex tracks running sequence
 * numbers across calls through a ref argument.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.BridgeInterfaces;
using WELRORA.EasyJoysticks;
using WELRORA.LightCurtain;
using WELRORA.MoveApi;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using static WELRORA.CoreCondorSigma.Motherboard;

namespace WELRORA.CoreCondorSigma
{
    public partial class Motherboard : SimpleINotifyPropertyChangedImplementation, IDataSender, IPluggableDevice, IBasicPluggableDeviceClass, IDeviceWithCommandsForFlashingEeprom, IXmlSerializableConfiguration, INameProvider, IXmlSerializable, IEquatable<Motherboard>, ISensorController, INotifyPropertyChanged, IClampingProvider, IDisposable
    {
        /// <summary>
        /// Blocking form of the external-input query: SendCommandSync is given the send as a
        /// delegate, the wait object waitReadyGetExternalInput with its name,
        /// timeOutForSimpleCommands, and the verbose flag of the command trace switch. The result
        /// is read from the field lastInputReceived after SendCommandSync returns; this method
        /// never sets that field itself.
        /// </summary>
        private bool SendCommandGenericGetExternalInputSync(GPIN_port gpIn_port)
        {
            // The label combines the calling function's name with the port and is handed to
            // SendCommandSync as its description.
            string message = string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), gpIn_port);
            
            SendCommandSync(
                () => SendCommandGenericGetExternalInput(gpIn_port), message, waitReadyGetExternalInput, "waitReadyGetExternalInput", timeOutForSimpleCommands, tsLogTesterCommandsAndEvents.TraceVerbose);

            return lastInputReceived;
        }

        /// <summary>
        /// Frame layout: group 1, GetExternalInput code, port byte. If the firmware is older than
        /// version_5_3, nothing is sent and no error is raised here.
        /// </summary>
        private void SendCommandGenericGetExternalInput(GPIN_port gpIn_port)
        {
            LogSendSmartWithParams(string.Format("{0}", gpIn_port), "SendCommandGenericGetExternalInput");
            if (!CheckSoftwareVersion(version_5_3, "SendCommandGenericGetExternalInput")) return;
            List<byte> list = new List<byte>
            {
                1, (byte)commandGroupGeneric.GetExternalInput,
                (byte)gpIn_port
            };
            SendData(list);
        }

        internal void SendCommandGenericSetExternalOutput(GPOUT_port gpOut_port, double fraction)
        {
            LogSendSmartWithParams($"{gpOut_port}, {fraction}", "SendCommandGenericSetExternalOutput");

            // Checks run in a fixed order: connection, then fraction range, then firmware version.
            // The first two throw, while the version check only returns. A fraction of 0.5 passes;
            // 1.2 throws ArgumentOutOfRange instead of being clamped, unlike brightness in
            // SendCommandGenericSetLightChannel.
            if (!IsConnected) throw new CoreCondorSigmaException("Sigma not connected", ApplicationErrors.TesterDisconnectedException);
            if (fraction < 0 || fraction > 1)
            {
                throw new CoreCondorSigmaException("Set external output: fraction must be in the range [0, 1]", ApplicationErrors.ArgumentOutOfRange);
            }
            if (!CheckSoftwareVersion(version_5_3, "SendCommandGenericSetExternalOutput")) return;

            // Local indicators are updated before the frame is built, so they already show the
            // requested value by the time SendData runs.
            SetIoDependingIndicators(gpOut_port, fraction);

            List<byte> list = new List<byte>
            {
                1, (byte)commandGroupGeneric.SetExternalOutput,
                (byte)gpOut_port
            };
            
            // The fraction follows the port byte and is encoded by TesterBitConverter.
            list.AddRange(TesterBitConverter.GetBytes(fraction));
            SendData(list);
        }

        internal void SendCommandGenericEnableUsb(bool dontCare)
        {
            LogSendSmartWithParams($"dontCare: {dontCare}", "SendCommandGenericEnableUsb");

            // Gated by minimumVersionGetTimeSinceStartEtc, the same minimum used by the time, log
            // and configuration-flag requests below. The flag travels as one byte, 1 or 0.
            if (!CheckSoftwareVersion(minimumVersionGetTimeSinceStartEtc, "SendCommandGenericEnableUsb")) return;

            List<byte> list = new List<byte>
            {
                1, (byte)commandGroupGeneric.EnableUsb, dontCare ? (byte)1 : (byte)0
            };
            SendData(list);
        }

        private void SendCommandGenericEnableEventOnInputChange(GPIN_port gpIn_port, bool enable)
        {
            // Frame layout: group 1, code, port, then 1 to enable or 0 to disable the event for
            // that input.
            LogSendSmartWithParams($"{gpIn_port}, {enable}", "SendCommandGenericEnableEventOnInputChange");
            if (!CheckSoftwareVersion(version_5_3, "SendCommandGenericEnableEventOnInputChange")) return;

            List<byte> list = new List<byte>
            {
                1, (byte)commandGroupGeneric.EnableEventOnInputChange,
                (byte)gpIn_port, enable ? (byte)1 : (byte)0
            };
            SendData(list);
        }

        internal void SendCommandGenericGetTemperature(TemperatureSensorId temperatureSensorId)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), temperatureSensorId));

            // Only the sensor id byte is sent; no temperature value is read here. Nothing is sent
            // when the check fails.
            if (!CheckSoftwareVersion(5, 1)) return;
            List<byte> list = new List<byte>
            {
                1, (byte)commandGroupGeneric.GetTemperature, (byte)temperatureSensorId
            };
            SendData(list);
        }

        internal void SendCommandGenericSetLightChannel(LightChannel lightChannel, double brightness)
        {
            // InvariantCulture keeps a decimal point in the log whatever the machine's locale. F3
            // gives three decimals, so 0.25 logs as 0.250.
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1}, brightness: {2:F3})", Utils45.GetNameOfCallingFunction(), lightChannel, brightness));
            // Both version and build time must pass. Otherwise the method returns before clamping
            // and sends nothing.
            if (!CheckSoftwareVersionAndBuildTime(5, 1, new DateTime(2013, 2, 28))) return;

            // Out-of-range brightness is clamped rather than rejected: 1.4 is sent as 1.0 and -0.1
            // as 0.0. A NaN fails both comparisons and passes through unchanged.
            if (brightness > 1.0)
            {
                brightness = 1.0;
            }
            if (brightness < 0.0)
            {
                brightness = 0.0;
            }
            List<byte> list = new List<byte>
            {
                1, (byte)commandGroupGeneric.SetLightChannel, (byte)lightChannel
            };
            list.AddRange(TesterBitConverter.GetBytes(brightness));
            SendData(list);
        }

        internal void SendCommandGenericSetUserData(uint userdata)
        {
            // Logged in hexadecimal with at least four digits, so 255 appears as 00FF. No version
            // check applies here, so the frame is always sent.
            LogSend(string.Format("{0}({1:X4})", Utils45.GetNameOfCallingFunction(), userdata));
            List<byte> list = new List<byte>
            {
                1, (byte)commandGroupGeneric.SetUserData
            };
            list.AddRange(TesterBitConverter.GetBytes(userdata));
            SendData(list);
        }

        private void SendCommandGenericSubscribeToEvent(eventGroupGeneric evnt, bool enabled)
        {
            LogSend(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), evnt, enabled));
            // Unlike the List-based senders, this frame is a fixed byte array written straight to
            // WriteFile, with no version check. Layout: group 1, SubscribeToEvent code, event
            // byte, then 1 or 0.
            byte[] buffer = new byte[]
            {
                1, (byte)commandGroupGeneric.SubscribeToEvent, (byte)evnt, enabled ? (byte)1 : (byte)0
            };
            WriteFile(buffer);
        }

        internal void SendCommandGenericSendEventOnce(eventGroupGeneric evnt)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), evnt));
            // Requests a single occurrence of the event. Layout: group 1, SendEventOnce code,
            // event byte, written with WriteFile and without a version check.
            byte[] buffer = new byte[]
            {
                1, (byte)commandGroupGeneric.SendEventOnce, (byte)evnt
            };
            WriteFile(buffer);
        }

        private void SendCommandGenericGetTimeSinceStart()
        {
            LogSendSmartNoParams("SendCommandGenericGetTimeSinceStart");
            // The request carries nothing beyond the command code.
            if (!CheckSoftwareVersion(minimumVersionGetTimeSinceStartEtc, "SendCommandGenericGetTimeSinceStart")) return;

            List<byte> list = new List<byte>
            {
                1, (byte)commandGroupGeneric.GetTimeSinceStart
            };
            SendData(list);
        }

        private void SendCommandGenericInsertIntoLog(string text)
        {
            LogSendSmartWithParams("'" + text + "'", "SendCommandGenericInsertIntoLog");
            if (!CheckSoftwareVersion(minimumVersionGetTimeSinceStartEtc, "SendCommandGenericInsertIntoLog")) return;
            // Text longer than 60 characters is cut to its first 60, and the shortened form is
            // traced, so a 75-character string loses its last 15. A null text would throw at the
            // Length access, after the version check has passed.
            if (text.Length > 60)
            {
                text = text.Substring(0, 60);
                Trace.WriteLine(string.Format("{0}: Truncating to '{1}'", Utils45.GetNameOfCallingFunction(), text));
            }

            List<byte> list = new List<byte>
            {
                1, (byte)commandGroupGeneric.InsertIntoLog
            };
            // The text, possibly truncated, is encoded by TesterBitConverter right after the
            // command code.
            list.AddRange(TesterBitConverter.GetBytes(text));
            SendData(list);
        }

        private void SendCommandGenericGetSigmaConfigurationFlags()
        {
            LogSendSmartNoParams("SendCommandGenericGetSigmaConfigurationFlags");
            // A payload-free request under the same version minimum as the time-since-start
            // request.
            if (!CheckSoftwareVersion(minimumVersionGetTimeSinceStartEtc, "SendCommandGenericGetSigmaConfigurationFlags")) return;

            List<byte> list = new List<byte>
            {
                1, (byte)commandGroupGeneric.GetSigmaConfigurationFlags
            };
            SendData(list);
        }

        //
        // ------------------------------ Motion Events --------------------------
        //
        internal void SendCommandMotionSubscribeToEvent(MotionAxes motionAxis, eventGroupMotion evnt, bool enabled)
        {
            // Subscription changes are logged only when the command trace switch is verbose.
            if (tsLogTesterCommandsAndEvents.TraceVerbose)
            {
                LogSend(string.Format("{0}({1}, {2}, {3})", Utils45.GetNameOfCallingFunction(), motionAxis, evnt, enabled));
            }
            // Motion frames start with group byte 2. Here the axis comes before the event byte and
            // the enable flag.
            byte[] buffer = new byte[]
            {
                2, (byte)commandGroupMotion.SubscribeToEvent, (byte)motionAxis,
                (byte)evnt, enabled ? (byte)1 : (byte)0
            };
            WriteFile(buffer);
        }

        internal void SendCommandMotionSendEventOnce(MotionAxes motionAxis, eventGroupMotion evnt)
        {
            // ReadyPositioning requests are logged only when the trace switch is at Info level or
            // above; every other event is always logged.
            if (evnt != eventGroupMotion.ReadyPositioning || tsLogTesterCommandsAndEvents.TraceInfo)
            {
                LogSend(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), motionAxis, evnt));
            }
            byte[] buffer = new byte[]
            {
                2, (byte)commandGroupMotion.SendEventOnce, (byte)motionAxis, (byte)evnt
            };
            WriteFile(buffer);
        }

        //
        // ------------------------------ Motion Services --------------------------
        //

        private void SendCommandMotionAbort()
        {
            LogSend(Utils45.GetNameOfCallingFunction());
            // The flag is set before the frame is written, so it is already true while the abort
            // is being sent; this method never clears it. The abort frame carries no axis byte,
            // unlike Stop.
            AbortInProgress = true;
            byte[] buffer = new byte[]
            {
                2,
                (byte)commandGroupMotion.Abort
            };
            WriteFile(buffer);
        }

        private void SendCommandMotionStop(MotionAxes motionAxis)
        {
            // Only the method name is logged, not the axis, although the axis byte is sent.
            LogSend(Utils45.GetNameOfCallingFunction());
            byte[] buffer = new byte[]
            {
                2, (byte)commandGroupMotion.Stop, (byte)motionAxis
            };
            WriteFile(buffer);
        }

        internal void SendCommandMotionClearPosition(MotionAxes motionAxis)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), motionAxis));
            byte[] buffer = new byte[]
            {
                2, (byte)commandGroupMotion.ClearPosition, (byte)motionAxis
            };
            WriteFile(buffer);
            // Clearing the Z position also clears the lower limit, after the frame has been
            // written. The other axes leave it as it is.
            if (motionAxis == MotionAxes.Z)
            {
                ClearLowerLimit();
            }
        }

        protected void CheckMustbeHomed(MotionAxes motionAxis)
        {
            // LinearAxes is indexed by the axis's offset from MotionAxes.X, so X maps to element 0
            // and the next enum member to element 1.
            BaseAxisLinear m = LinearAxes[motionAxis - MotionAxes.X];
            m.CheckMustbeHomed();
        }

        internal void SendCommandMotionMoveAbsPositionLinear(in MotionAxes motionAxis, double position, double speed)
        {
            // The joystick check runs before logging, so a refused move leaves no send entry in
            // the log.
            if (JoysticksEnabled)
            {
                throw new CoreCondorSigmaException("Cannot move stages when joysticks are enabled", ApplicationErrors.CannotMoveStagesWhenJoysticksAreEnabled);
            }
            // Position is scaled by 1e6 and speed by 1000 for the log, so it reads them in µm and
            // mm/s. For example, 0.0125 and 0.002 log as 12500.00 µm and 2.0000 mm/s.
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2,9:F2} [µm], {3,9:F4} [mm/s])",
                Utils45.GetNameOfCallingFunction(), motionAxis, position * 1e6, speed * 1000));

            BaseAxisLinear m = LinearAxes[motionAxis - MotionAxes.X];
            // The homing check runs after logging, so a move rejected here still appears in the
            // log.
            m.CheckMustbeHomed();
            // Speed is capped at the axis's MaxSpeedUser first and raised to the floor below
            // afterwards. If MaxSpeedUser were under 1e-5, the floor would win.
            if (speed > m.MaxSpeedUser)
            {
                speed = m.MaxSpeedUser;
            }
            // For the two motion types listed in SpeedClippingRequired, speeds below 1e-5 are
            // raised to 1e-5. A request of 2e-6 is sent as 1e-5 and traced as 10.00 µm/s.
            if (SpeedClippingRequired(this.MotionControl) && speed < 1e-5)
            {
                speed = 1e-5;
                Trace.WriteLine(string.Format("Clipped speed to {0,9:F2} [µm/s] (This may be configured for creep tests, see 'Allow very low speeds' in Axes section of the configuration)", 1e6 * speed));
            }
            List<byte> list = new List<byte>
            {
                2, (byte)commandGroupMotion.MoveAbsPositionLinear,
                (byte)motionAxis
            };
            // Position then speed, each encoded by TesterBitConverter after the axis byte.
            list.AddRange(TesterBitConverter.GetBytes(position));
            list.AddRange(TesterBitConverter.GetBytes(speed));
            SendData(list);
        }

        private bool SpeedClippingRequired(MotionControl motionControl)
        {
            // AllowVeryLowSpeeds overrides the motion type, so when it is set no type clips.
            if (AllowVeryLowSpeeds) return false;

            switch (motionControl)
            {
                // Only these two MotionControl values request clipping; every other value falls to
                // the default and returns false.
                case MotionControl.motiontype_xay_angularSimulation:
                case MotionControl.motiontype_xay_concentricityCorrectedZ:
                    return true;
                default:
                    return false;
            }
        }

        internal void SendCommandMotionMoveRelPositionLinear(in MotionAxes motionAxis, double distance, double speed)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2} [µm], {3} [mm/s])",
                Utils45.GetNameOfCallingFunction(), motionAxis, distance * 1e6, speed * 1000));

            // Distance and speed are sent as given, in that order after the axis byte.
            List<byte> list = new List<byte>
            {
                2, (byte)commandGroupMotion.MoveRelPositionLinear,
                (byte)motionAxis
            };
            list.AddRange(TesterBitConverter.GetBytes(distance));
            list.AddRange(TesterBitConverter.GetBytes(speed));
            SendData(list);
        }

        internal void SendCommandMotionStartHoming(in MotionAxes motionAxis)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), motionAxis));

            // Homing is refused with a HomingException while the XY table map is enabled. The log
            // entry has already been written by then.
            if (XYTableMapEnabled)
            {
                throw new HomingException("XY table map should be disabled prior to homing or referencing");
            }

            byte[] buffer = new byte[]
            {
                2, (byte)commandGroupMotion.StartHoming, (byte)motionAxis
            };
            WriteFile(buffer);
        }

        internal void SendCommandMotionSetMotorCurrentStages(double currentXaxis, double currentYaxis, double currentZaxis)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}(currentXaxis: {1:F1} [A], currentYaxis: {2:F1} [A], currentZaxis: {3:F1} [A])",
                    Utils45.GetNameOfCallingFunction(), currentXaxis, currentYaxis, currentZaxis));

            // Firmware built before the required build time gets no frame and no error. The
            // currents go in X, Y, Z order, logged in amperes with one decimal.
            if (!CheckBuildTime(new DateTime(2012, 7, 9))) return;
            List<byte> list = new List<byte>
            {
                2, (byte)commandGroupMotion.SetMotorCurrentStages
            };
            list.AddRange(TesterBitConverter.GetBytes(currentXaxis));
            list.AddRange(TesterBitConverter.GetBytes(currentYaxis));
            list.AddRange(TesterBitConverter.GetBytes(currentZaxis));
            SendData(list);
        }

        internal void SendCommandMotionSetStandbyMotorCurrentStages(double currentXaxis, double currentYaxis, double currentZaxis)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}(currentXaxis: {1:F1} [A], currentYaxis: {2:F1} [A], currentZaxis: {3:F1} [A])",
                    Utils45.GetNameOfCallingFunction(), currentXaxis, currentYaxis, currentZaxis));

            // Same layout and build-time gate as the running currents above, under the
            // SetStandbyMotorCurrentStages code.
            if (!CheckBuildTime(new DateTime(2012, 7, 9))) return;
            List<byte> list = new List<byte>
            {
                2, (byte)commandGroupMotion.SetStandbyMotorCurrentStages
            };
            list.AddRange(TesterBitConverter.GetBytes(currentXaxis));
            list.AddRange(TesterBitConverter.GetBytes(currentYaxis));
            list.AddRange(TesterBitConverter.GetBytes(currentZaxis));
            SendData(list);
        }

        /// <summary>
        /// Reset multiple moves data to position of all axes, 
        /// or initialize data for multi peel move by multiple axes accordingly.
        /// </summary>
        private void SendCommandMotionPrepareMoves(bool prepare)
        {
            // Firmware built before minimumBuildTime4SeparatedStopCriteria cannot run multi-axis
            // moves. A prepare request throws CommandNotAvailable, while a reset (prepare false)
            // is dropped silently, so a reset never fails on such firmware.
            if (BuildTime < minimumBuildTime4SeparatedStopCriteria)
            {
                if (prepare)
                    throw new CoreCondorSigmaException(string.Format("Command not available (This version of the firmware does not support simultanous move of multiple axes, like needed in a peel test)"), ApplicationErrors.CommandNotAvailable);
                return; // discard unnecessary reset command
            }
            // Logged only when the command or the positioning trace switch is verbose.
            if (tsLogTesterCommandsAndEvents.TraceVerbose || tsTesterPositioningCommands.TraceVerbose)
                LogSend(string.Format(CultureInfo.InvariantCulture, "{0}(prepare: {1})", Utils45.GetNameOfCallingFunction(), prepare));

            // One flag byte follows the code: 1 prepares, 0 resets.
            WriteFile(new byte[] { 2, (byte)commandGroupMotion.PrepareMoves, (byte)(prepare ? 1 : 0) });
        }

        private void SendCommandMotionExecuteMoves()
        {
            // Payload-free frame. Unlike PrepareMoves, this method applies no build-time check.
            if (tsLogTesterCommandsAndEvents.TraceVerbose || tsTesterPositioningCommands.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction());

            WriteFile(new byte[] { 2, (byte)commandGroupMotion.ExecuteMoves });
        }

        internal void SendCommandGenericEnableSafetySwitch(byte switchnr, bool enable)
        {
            LogSendSmartWithParams($"switchnr: {switchnr}, enable: {enable}", "SendCommandGenericEnableSafetySwitch");
            // When the version check fails, nothing is sent and the SafetySwitchNCausesAbort
            // properties below are not updated.
            if (!CheckSoftwareVersion(minimumVersionEnableSafetySwitches, "SendCommandGenericEnableSafetySwitch")) return;
            List<byte> list = new List<byte>
            {
                1, (byte)commandGroupGeneric.EnableSafetySwitch, switchnr,
                enable ? (byte)1 : (byte)0
            };
            SendData(list);
            // remember it in the calibration structure of the software.
            // This information is needed to assess the causes of an abort AND to draw conclusions for the next startup
            switch (switchnr)
            {
                // Only switch numbers 1 to 3 are recorded. Any other number is still sent to the
                // controller but leaves all three properties unchanged.
                case 1:
                    this.SafetySwitch1CausesAbort = enable;
                    break;
                case 2:
                    this.SafetySwitch2CausesAbort = enable;
                    break;
                case 3:
                    this.SafetySwitch3CausesAbort = enable;
                    break;
            }
        }

        internal void SendCommandGenericEnableSensorOverHeatedProtection(bool enable)
        {
            LogSendSmartWithParams($"enable: {enable}", "SendCommandGenericEnableSensorOverHeatedProtection");

            // The enable value is passed to this version check together with the method name.
            if (!CheckSoftwareVersion(minimumVersionEnableSensorOverHeatedProtection, enable,
                "SendCommandGenericEnableSensorOverHeatedProtection")) return;

            List<byte> list = new List<byte>
            {
                1, (byte)commandGroupGeneric.EnableSensorOverHeatedProtection, enable ? (byte)1 : (byte)0
            };
            SendData(list);
        }

        /// <summary>
        /// Base hook for external motion platform commands. It traces that it is not implemented
        /// and returns data.Length, which moves the parse offset to the end of the buffer so the
        /// remaining bytes go unread. An override should keep the contract of the Parse methods
        /// below: return the offset just past the bytes it used.
        /// </summary>
        protected virtual int QueueOrPassExternalMotionPlatformCommand(byte minorCommand, byte[] data, int i)
        {
            Trace.WriteLine(string.Format("{0}(): To override - N.I.", Utils45.GetNameOfCallingFunction()));
            return data.Length;
        }

        //
        // ------------------------------ ADC Services --------------------------
        //
        private int ParseADCEvent(byte minorCommand, byte[] data, int i)
        {
            // The minor command byte selects the ADC event. Each case reads its fields in a fixed
            // order and advances i by each field's width: 1 for the channel byte and booleans, 4
            // for 32-bit integers, 8 for doubles.
            eventGroupADC eventGroupADC = (eventGroupADC)minorCommand;
            switch (eventGroupADC)
            {
                // Fields are channel, sample index and calibrated value, 13 bytes in all, so an
                // offset of 3 comes back as 16.
                case eventGroupADC.SampleCalibrated:
                    {
                        EnumADCChannels channel = (EnumADCChannels)data[i++];
                        uint sampleIndex = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        double value = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        HandleADCEventSampleCalibrated(channel, sampleIndex, value);
                        break;
                    }
                // An overload event carries channel, sample index, lower and upper digital limits
                // and the offending raw value: 17 bytes.
                case eventGroupADC.SensorOverloadDetected:
                    {
                        EnumADCChannels channel = (EnumADCChannels)data[i++];
                        uint sampleIndex = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        int lower_digital_limit = TesterBitConverter.ToInt32(data, i);
                        i += 4;
                        int upper_digital_limit = TesterBitConverter.ToInt32(data, i);
                        i += 4;
                        int overload_value = TesterBitConverter.ToInt32(data, i);
                        i += 4;
                        HandleADCEventSensorOverloadDetected(channel, sampleIndex, lower_digital_limit, upper_digital_limit, overload_value);
                        break;
                    }
                // Same 17-byte layout as a detected overload, dispatched to the revoked handler.
                case eventGroupADC.SensorOverloadRevoked:
                    {
                        EnumADCChannels channel = (EnumADCChannels)data[i++];
                        uint sampleIndex = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        int lower_digital_limit = TesterBitConverter.ToInt32(data, i);
                        i += 4;
                        int upper_digital_limit = TesterBitConverter.ToInt32(data, i);
                        i += 4;
                        int overload_value = TesterBitConverter.ToInt32(data, i);
                        i += 4;
                        HandleADCEventSensorOverloadRevoked(channel, sampleIndex, lower_digital_limit, upper_digital_limit, overload_value);
                        break;
                    }
                // Fields are channel, the two digital limits and one boolean: 10 bytes.
                case eventGroupADC.SensorOverloadLimitsSet:
                    {
                        EnumADCChannels channel = (EnumADCChannels)data[i++];
                        int lower_digital_limit = TesterBitConverter.ToInt32(data, i);
                        i += 4;
                        int upper_digital_limit = TesterBitConverter.ToInt32(data, i);
                        i += 4;
                        bool adc_all = TesterBitConverter.ToBoolean(data, i);
                        i++;
                        HandleADCEventSensorOverloadLimitsSet(channel, lower_digital_limit, upper_digital_limit, adc_all);
                        break;
                    }
                // Fields are channel and the nulled value: 9 bytes.
                case eventGroupADC.SensorNulled:
                    {
                        EnumADCChannels channel = (EnumADCChannels)data[i++];
                        double nulled_value = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        HandleADCEventSensorNulled(channel, nulled_value);
                    }
                    break;
                // Reads channel, the in-range flag, the range in grams and the duration in seconds
                // (18 bytes), and passes them to HandleADCEventSensorNulledTimed.
                case eventGroupADC.SensorNulledTimedStart:
                    {
                        EnumADCChannels channel = (EnumADCChannels)data[i++];
                        bool finish_within_range_required = TesterBitConverter.ToBoolean(data, i);
                        i++;
                        double nulling_range_in_gram = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double duration_in_seconds = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        HandleADCEventSensorNulledTimed(channel, finish_within_range_required, nulling_range_in_gram, duration_in_seconds);
                    }
                    break;
                // Same as the previous case, with a measurement start index after the channel: 22
                // bytes.
                case eventGroupADC.SensorNulledTimedEx:
                    {
                        EnumADCChannels channel = (EnumADCChannels)data[i++];
                        uint measurement_start_index = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        bool finish_within_range_required = TesterBitConverter.ToBoolean(data, i);
                        i++;
                        double nulling_range_in_gram = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double duration_in_seconds = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        HandleADCEventSensorNulledTimedEx(channel, measurement_start_index, finish_within_range_required, nulling_range_in_gram, duration_in_seconds);
                    }
                    break;
                // Reads only channel and measurement start index (5 bytes) and passes them to
                // HandleADCEventSensorNulledTimedStart.
                case eventGroupADC.SensorNulledTimed:
                    {
                        EnumADCChannels channel = (EnumADCChannels)data[i++];
                        uint measurement_start_index = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        HandleADCEventSensorNulledTimedStart(channel, measurement_start_index);
                    }
                    break;
                default:
                    {
                        // An unknown ADC event is traced, and the rest of the buffer is skipped
                        // because its payload length is not known.
                        Trace.WriteLine(string.Format("{0}({1}): N.Y.I.", Utils45.GetNameOfCallingFunction(), eventGroupADC));
                        return data.Length;
                    }
            }
            return i;
        }

        //
        // ------------------------------ Test Events --------------------------
        //
        private int ParseTestEvent(byte minorCommand, byte[] data, int i)
        {
            // Test events follow the same rule: return the offset just past the consumed payload.
            eventGroupTest eventGroupTest = (eventGroupTest)minorCommand;
            switch (eventGroupTest)
            {
                // The debug values carry no length and take the rest of the buffer, so all of it
                // is consumed.
                case eventGroupTest.DebugValues:
                    HandleTestEventDebugValues(data, i);
                    return data.Length;
                case eventGroupTest.BulkDataToDsp:
                    {
                        // Fields are reply index and mode flag: 5 bytes.
                        uint replyWithIndex = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        bool mode = TesterBitConverter.ToBoolean(data, i);
                        i++;
                        HandleTestEventBulkDataToDsp(replyWithIndex, mode);
                        break;
                    }
                case eventGroupTest.BulkEchoData:
                    {
                        // An 8-byte header of echo index and byte count precedes n payload bytes.
                        // With i at 3 and n at 100, the returned offset is 111.
                        uint echoIndex = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        uint n = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        // The handler receives the buffer and offset and reads n bytes itself.
                        // The skip that follows must use the same n so the parser stays aligned.
                        HandleTestEventBulkEchoData(echoIndex, data, i, n);
                        i += (int)n;
                        break;
                    }
                case eventGroupTest.BulkDataFromDsp:
                    {
                        // Same header-then-payload layout as BulkEchoData: the handler gets the
                        // payload offset, and i then skips nBytes.
                        uint index = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        uint nBytes = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        HandleTestEventBulkDataFromDsp(index, data, i, nBytes);
                        i += (int)nBytes;
                        break;
                    }
                case eventGroupTest.ControlEchoData:
                    {
                        // Same layout again, handed to the control echo handler.
                        uint replyWithIndex = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        uint n = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        HandleTestEventControlEchoData(replyWithIndex, data, i, n);
                        i += (int)n;
                        break;
                    }
                default:
                    {
                        // An unknown test event is traced, and the rest of the buffer is skipped.
                        Trace.WriteLine(string.Format("{0}({1}): N.Y.I.", Utils45.GetNameOfCallingFunction(), eventGroupTest));
                        return data.Length;
                    }
            }
            return i;
        }


        //
        // ------------------------------ MuAndMotion Events --------------------------
        //
        private int ParseMUAndMotionEvent(byte minorCommand, byte[] data, int i)
        {
            // Only two MU-and-motion events are handled; anything else takes the default branch.
            eventGroupMUAndMotion eventGroupMUAndMotion = (eventGroupMUAndMotion)minorCommand;
            switch (eventGroupMUAndMotion)
            {
                case eventGroupMUAndMotion.homing_finished:
                    // homing_finished reads no payload. It is traced as not implemented and
                    // returns i unchanged, whereas the default case skips the whole buffer.
                    Trace.WriteLine(string.Format("{0}({1}): N.Y.I.", Utils45.GetNameOfCallingFunction(), eventGroupMUAndMotion));
                    return i;
                case eventGroupMUAndMotion.concentricity_correction_rot_vel_factor:
                    {
                        // The payload is a single double: 8 bytes.
                        double rotationVelocityFactor = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        HandleMUAndMotionEventConcentricityCorrectionRotVelFactor(rotationVelocityFactor);
                        break;
                    }
                default:
                    {
                        Trace.WriteLine(string.Format("{0}({1}): N.Y.I.", Utils45.GetNameOfCallingFunction(), eventGroupMUAndMotion));
                        return data.Length;
                    }
            }
            return i;
        }

        private static bool CheckIndex(uint index, ref uint expectedIndex)
        {
            // Compares a running sequence number with expectedIndex and advances the expectation.
            // It returns false only when a forward gap is found.
            bool result = true;
            // Indices at or above int.MaxValue (2147483647) reset the expectation to 0 and are
            // accepted.
            if (index >= 2147483647U)
            {
                expectedIndex = 0U;
                return true;
            }
            if (expectedIndex != index)
            {
                // While expectedIndex is 0, any non-zero index is accepted without being adopted.
                // The expectation stays at 0 until an index of 0 arrives, matches, and moves it to
                // 1.
                if (expectedIndex == 0U)
                {
                    return true;
                }
                else if (expectedIndex < index)
                {
                    // A forward jump is reported. Expecting 5 and receiving 8 traces "Missing
                    // index 5 to 7", returns false and leaves expectedIndex at 9.
                    Trace.WriteLine(string.Format("Missing index {0} to {1}", expectedIndex, index - 1U));
                    result = false;
                }
                // An index lower than expected is accepted silently and becomes the new baseline:
                // expecting 8 and receiving 5 sets expectedIndex to 6 and returns true.
                expectedIndex = index;
            }
            // On a match the expectation moves on by one, so receiving 5 while expecting 5 leaves
            // 6.
            expectedIndex += 1U;
            return result;
        }
    }
}
