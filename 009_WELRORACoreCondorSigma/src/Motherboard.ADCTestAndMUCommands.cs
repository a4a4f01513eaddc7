/*
 * Builds the byte packets for device commands and sends them, each method logging its call first.
 * The command groups are configuration, measurement-unit control, ADC, test and combined
 * measurement-unit/motion. Each packet starts with fixed header bytes, often followed by an axis
 * byte, and then each parameter encoded by TesterBitConverter in the order it is appended. Packets
 * go out through SendData, WriteFile or SendBulkData. Many methods return without sending when
 * CheckSoftwareVersion or CheckBuildTime returns false. Some also update host-side state: the
 * axis's active joystick speed, the nulled ADC offset and the forced overload flag. One method
 * sends a request through SendCommandSync and returns a field read after the wait.
 */
namespace WELRORA.CoreCondorSigma
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Threading;

    using WELRORA.MoveApi;
    using WELRORA.PluggableDeviceFactory;
    using WELRORA.SigmaInterfaces;
    using WELRORA.TesterInterface;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    public partial class Motherboard : SimpleINotifyPropertyChangedImplementation, IDataSender, IPluggableDevice, IBasicPluggableDeviceClass, IDeviceWithCommandsForFlashingEeprom, IXmlSerializableConfiguration, INameProvider, System.Xml.Serialization.IXmlSerializable, IEquatable<Motherboard>, ISensorController, System.ComponentModel.INotifyPropertyChanged, IClampingProvider, IDisposable
    {
        /// <summary>
        /// The order of the AddRange calls defines the packet layout: old major, old minor, new
        /// major, new minor. Reordering them changes what is sent.
        /// </summary>
        private void SendCommandConfigurationSwitchProtocolVersion(ushort majorOld, ushort minorOld, ushort majorNew, ushort minorNew)
        {
            LogSendSmartWithParams(($"{majorOld}, {minorOld}, {majorNew}, {minorNew}"));

            List<byte> data = new List<byte>() { 0x06, 0x0F };
            data.AddRange(TesterBitConverter.GetBytes(majorOld));
            data.AddRange(TesterBitConverter.GetBytes(minorOld));
            data.AddRange(TesterBitConverter.GetBytes(majorNew));
            data.AddRange(TesterBitConverter.GetBytes(minorNew));

            SendData(data);
        }

        private void SendCommandConfigurationWorkareaLimitsProfileParameters(MotionAxes motionAxis, double startDistanceAwayFromWorkAreaLimit, double f3, double f2, double f1, double f0)
        {
            // Only the log scales the start distance, by 1e6 to µm with one decimal; for example
            // 0.0025 logs as 2500.0 [µm]. The packet carries the unscaled double.
            LogSend(FormattableString.Invariant($"{Utils45.GetNameOfCallingFunction()}({motionAxis}, {startDistanceAwayFromWorkAreaLimit*1e6:F1} [µm], f3={f3}, f2={f2}, f1={f1}, f0={f0})"));

            // The axis byte comes third, followed by the start distance and then the four
            // coefficients in f3, f2, f1, f0 order.
            List<byte> data = new List<byte>() { 0x06, 0x11, (byte)motionAxis };
            data.AddRange(TesterBitConverter.GetBytes(startDistanceAwayFromWorkAreaLimit));
            data.AddRange(TesterBitConverter.GetBytes(f3));
            data.AddRange(TesterBitConverter.GetBytes(f2));
            data.AddRange(TesterBitConverter.GetBytes(f1));
            data.AddRange(TesterBitConverter.GetBytes(f0));

            SendData(data);
        }

        protected void SendCommandConfigurationSetMaxVelocityJoystick
        (
            BaseAxisLinear axis,
            OperatorJoystickSpeedLevel operatorJoystickSpeedLevel,
            OperatorJoystickSpeedRequestLevel operatorJoystickSpeedRequestLevel
        )
        {
            // The axis works out the limit from the operator speed level and the request level.
            // The result is passed on to the overload that sends it and records it on the axis.
            double maxSpeed = axis.GetMaxJoystickSpeed(operatorJoystickSpeedLevel, operatorJoystickSpeedRequestLevel);

            SendCommandConfigurationSetMaxVelocityJoystick(axis, maxSpeed);
        }

        private void SendCommandConfigurationSetMaxVelocityJoystick(BaseAxisLinear axis, double maxSpeed)
        {
            // The packet uses the axis's AxisId as its axis byte.
            SendCommandConfigurationSetMaxVelocityJoystick(axis.AxisId, maxSpeed);

            // The property is set after the inner call returns, even if that call's version check
            // returned without sending anything.
            axis.MaxSpeedJoystickCurrentlyActive = maxSpeed;
        }

        private void SendCommandConfigurationSetMaxVelocityJoystick(MotionAxes motionAxis, double maxVelocity)
        {
            #region function logging
            // The P axis is logged unscaled in °/s. Other axes are multiplied by 1e3 and logged in
            // mm/s, so 0.05 logs as 50 [mm/s], which implies that linear values are passed in m/s.
            if (motionAxis == MotionAxes.P)
            {
                LogSendSmartWithParams(string.Format(CultureInfo.InvariantCulture, "{0}, {1} [°/s]", motionAxis, maxVelocity));
            }
            else
            {
                LogSendSmartWithParams(string.Format(CultureInfo.InvariantCulture, "{0}, {1} [mm/s]", motionAxis, 1e3 * maxVelocity));
            }
            #endregion function logging

            // Logging happens before this check, so a call on firmware that fails the version_5_4
            // check is still logged even though nothing is sent.
            if (!CheckSoftwareVersion(version_5_4))
            {
                return;
            }

            List<byte> data = new List<byte>() { 0x06, 0x12, (byte)motionAxis };
            data.AddRange(TesterBitConverter.GetBytes(maxVelocity));

            SendData(data);
        }

        private void SendCommandConfigurationSetJoystickMoveSkipVelocities(MotionAxes motionAxis, double startSkipVelocity, double endSkipVelocity)
        {
            // Both skip velocities are logged in µm/s with no decimals; 0.0012 logs as 1200. The
            // packet carries the raw doubles after the axis byte.
            LogSend(FormattableString.Invariant($"{Utils45.GetNameOfCallingFunction()}({motionAxis}, startSkipVelocity: {startSkipVelocity*1e6:F0} [µm/s], endSkipVelocity: {endSkipVelocity*1e6:F0} [µm/s])"));

            List<byte> data = new List<byte>() { 0x06, 0x13, (byte)motionAxis };
            data.AddRange(TesterBitConverter.GetBytes(startSkipVelocity));
            data.AddRange(TesterBitConverter.GetBytes(endSkipVelocity));

            SendData(data);
        }

        private void SendCommandConfigurationLimitJoystickMoveXYaxesIfZaxisIsInSpeedLimitZone(bool enable)
        {
            LogSendSmartWithParams(string.Format(CultureInfo.InvariantCulture, "enable: {0}", enable));

            // The bool becomes a single 1 or 0 byte. This fixed three-byte array goes out through
            // WriteFile instead of SendData.
            byte[] data = { 0x06, 0x14, (enable ? (byte)0x1 : (byte)0x0) };

            WriteFile(data);
        }

        /// <param name="joystickWorkAreaMin">Unit = [m]</param>
        /// <param name="joystickWorkAreaMax">Unit = [m]</param>
        private void SendCommandConfigurationSetJoystickWorkAreaLimits(MotionAxes motionAxis, double joystickWorkAreaMin, double joystickWorkAreaMax)
        {
            #region function logging
            // The limits are logged in µm with one decimal, so -0.01 m logs as -10000.0 [µm]. The
            // packet below carries the values in metres.
            LogSendSmartWithParams(string.Format(CultureInfo.InvariantCulture,
            "{0}, {1}: {2:F1} [µm], {3}: {4:F1} [µm]",
            motionAxis,
            nameof(joystickWorkAreaMin), joystickWorkAreaMin * 1e6,
            nameof(joystickWorkAreaMax), joystickWorkAreaMax * 1e6));
            #endregion function logging

            // When the firmware does not meet minimumVersionJoystickWorkArea, the call is logged
            // but nothing is sent.
            if (!CheckSoftwareVersion(minimumVersionJoystickWorkArea))
            {
                return;
            }

            List<byte> data = new List<byte>() { 0x06, 0x15, (byte)motionAxis };
            data.AddRange(TesterBitConverter.GetBytes(joystickWorkAreaMin));
            data.AddRange(TesterBitConverter.GetBytes(joystickWorkAreaMax));

            SendData(data);
        }

        private void SendCommandConfigurationSwitchToExternalAxis(MotionAxes motionAxis, bool enable)
        {
            // Both preconditions are checked before logging, so a rejected call leaves no send
            // log. The axis must be P, and the device must have an external motion platform;
            // otherwise a CoreCondorSigmaException with ConfigurationNotRight is thrown.
            if (motionAxis != MotionAxes.P)
            {
                throw new CoreCondorSigmaException("Only the P-axis can be switched to/from external axis control.",
                    ApplicationErrors.ConfigurationNotRight);
            }

            if (!HasExternalMotionPlatform())
            {
                throw new CoreCondorSigmaException(
                    "The P-axis can be switched to/from external axis control for the external motion platform only.",
                    ApplicationErrors.ConfigurationNotRight);
            }

            LogSendSmartWithParams(string.Format("{0}, {1}: {2}", motionAxis, nameof(enable), enable));

            // After the preconditions pass, an unmet minimum version makes the method return
            // silently instead of throwing.
            if (!CheckSoftwareVersion(minimumVersionExternalPAxis))
            {
                return;
            }

            // The layout is header, axis byte, then the enable flag as 1 or 0.
            List<byte> data = new List<byte>()
            { 
                0x06,
                0x16,
                (byte)motionAxis, 
                (enable ? (byte)0x1 : (byte)0x0) 
            };

            SendData(data);
        }
    
        internal void SendCommandConfigurationSwitchToVirtualAxis(MotionAxes motionAxis, bool enable)
        {
            // Unlike the external-axis switch, this method accepts any axis. Without an external
            // motion platform it returns before logging and does not throw.
            if (!HasExternalMotionPlatform())
            {
                return;
            }

            LogSendSmartWithParams(($"{motionAxis}, {enable}"));

            if (!CheckSoftwareVersion(minimumVersionExternalPAxis))
            {
                return;
            }

            List<byte> data = new List<byte>()
            {
                0x06,
                0x17,
                (byte)motionAxis,
                (enable ? (byte)0x1 : (byte)0x0)
            };

            SendData(data);
        }

        internal void SendCommandMotionSetHomePositionOffset(MotionAxes motionAxis, double homePositionOffset)
        {
            // The offset is logged and sent unscaled as a double after the axis byte, and only if
            // minimumVersionHomePositionOffset is met.
            LogSendSmartWithParams(string.Format("{0}, {1}: {2}", motionAxis, nameof(homePositionOffset), homePositionOffset));

            if (!CheckSoftwareVersion(minimumVersionHomePositionOffset))
            {
                return;
            }

            List<byte> data = new List<byte>() { 0x06, 0x19, (byte)motionAxis };
            data.AddRange(TesterBitConverter.GetBytes(homePositionOffset));

            SendData(data);
        }

        internal void SendCommandMotionSetEnableInverseHomingDirection(MotionAxes motionAxis, bool inverseDirection)
        {
            LogSendSmartWithParams(string.Format("{0}, {1}: {2}", motionAxis, nameof(inverseDirection), inverseDirection));

            // Gated on minimumVersionInverseHomingDirection; when that check fails the call is
            // logged only.
            if (!CheckSoftwareVersion(minimumVersionInverseHomingDirection))
            {
                return;
            }

            // The direction flag is the fourth byte: 1 for inverse, 0 otherwise.
            List<byte> data = new List<byte>()
            {
                0x02, 0x48, (byte)motionAxis,
                (inverseDirection ? (byte)1 : (byte)0)
            };

            SendData(data);
        }

        internal void SendCommandMeasurementUnitControlSubscribeToEvent(eventGroupMeasurementUnitControl evnt, bool enabled)
        {
            LogSend(($"{Utils45.GetNameOfCallingFunction()}({evnt}, {enabled})"));

            // There is no version gate here. The packet is header, event byte, then 1 to subscribe
            // or 0 to unsubscribe, written through WriteFile.
            byte[] data =
                {
                    0x07, 0x00, (byte)evnt,
                    (enabled ? (byte)0x1 : (byte)0x0)
                };
            WriteFile(data);
        }

        internal void SendCommandMeasurementUnitControlSendEventOnce(eventGroupMeasurementUnitControl evnt)
        {
            LogSend(($"{Utils45.GetNameOfCallingFunction()}({evnt})"));

            // Asks for a single emission of the event without changing the subscription.
            byte[] data =
                {
                    0x07, 0x01, (byte)evnt
                };
            WriteFile(data);
        }

        internal void SendCommandADCNullSensorTimed(double timespan, double maxPeakFraction)
        {
            LogSend((string.Format(CultureInfo.InvariantCulture,
                "{0}(timespan: {1} [s], maxPeakFraction: {2})",
                Utils45.GetNameOfCallingFunction(), timespan, maxPeakFraction)));
            // After the three fixed bytes come the timespan in seconds and then maxPeakFraction,
            // both as doubles.
            List<byte> data = new List<byte>() { 0x08, 0x09, 0xff };
            data.AddRange(TesterBitConverter.GetBytes(timespan));
            data.AddRange(TesterBitConverter.GetBytes(maxPeakFraction));

            SendData(data);
        }

        internal void SendCommandADCNullSensor()
        {
            LogSend((string.Format(CultureInfo.InvariantCulture,
                "{0}()",
                Utils45.GetNameOfCallingFunction())));

            // A parameterless variant of the nulling command, written as a fixed array.
            byte[] data =
                {
                    0x08, 0x0A, 0xff
                };
            WriteFile(data);
        }

        private void SendCommandADCSetCalibrationParameters(double f3, double f2, double f1, double f0)
        {
            // The coefficients are logged as one polynomial string via Utils.PolynomeToString and
            // sent in f3-to-f0 order.
            LogSend((string.Format(CultureInfo.InvariantCulture,
                "{0}('{1}')",
                Utils45.GetNameOfCallingFunction(), Utils.PolynomeToString(new double[] { f3, f2, f1, f0 }))));
            List<byte> data = new List<byte>() { 0x08, 0x0B, 0xff };
            data.AddRange(TesterBitConverter.GetBytes(f3));
            data.AddRange(TesterBitConverter.GetBytes(f2));
            data.AddRange(TesterBitConverter.GetBytes(f1));
            data.AddRange(TesterBitConverter.GetBytes(f0));
            SendData(data);
        }

        /// <summary>
        /// Send the limits to the firmware, so that it can take immediate action.
        /// </summary>
        private void SendCommandADCSetSensorOverloadLimits(int adcLevelMin, int adcLevelMax, bool enabled)
        {
            // The limits are in ADC counts and are logged before the build-time check, so a
            // rejected call still appears in the log.
            LogSend((string.Format(CultureInfo.InvariantCulture,
                "{0}(adcLevelMin: {1} [Counts], adcLevelMax: {2} [Counts], enabled: {3})",
                Utils45.GetNameOfCallingFunction(), adcLevelMin, adcLevelMax, enabled)));


            #region check Backwards compatibility
            System.DateTime firmware20120525 = new DateTime(2012, 5, 25);
            // Returns without sending when CheckBuildTime rejects this fixed build date.
            if (!CheckBuildTime(firmware20120525)) { return; }
            #endregion check Backwards compatibility

            List<byte> data = new List<byte>() { 0x08, 0x0D, 0xff };
            data.AddRange(TesterBitConverter.GetBytes(adcLevelMin));
            data.AddRange(TesterBitConverter.GetBytes(adcLevelMax));
            // The enabled flag is the last byte, after the two int limits.
            data.Add(enabled ? (byte)0x1 : (byte)0x0);
            SendData(data);

            // After sending, firmware older than
            // minimumVersionSupportingAutomaticClearSensorOverload also has
            // ForceSensorOverloadError cleared on the host side. Newer firmware skips this
            // assignment.
            if (VersionFirmware < minimumVersionSupportingAutomaticClearSensorOverload)
            {
                ForceSensorOverloadError = false;
            }
        }

        private void SendCommandADCSetCalibrationSegmentParameters(ushort segmentNr, int start, int stop, double f3, double f2, double f1, double f0)
        {
            // Start and stop are logged zero-padded to seven digits, so 1234 logs as 0001234.
            LogSend((string.Format(CultureInfo.InvariantCulture,
                "{0}(segmentNr: {1}, start: {2:D7}, stop: {3:D7}, polynome: '{4}')",
                Utils45.GetNameOfCallingFunction(), segmentNr, start, stop, Utils.PolynomeToString(new double[] { f3, f2, f1, f0 }))));

            // The layout is header, segmentNr as ushort, start and stop as ints, then the four
            // coefficients.
            List<byte> data = new List<byte>() { 0x08, 0x0E, 0xff };
            data.AddRange(TesterBitConverter.GetBytes(segmentNr));
            data.AddRange(TesterBitConverter.GetBytes(start));
            data.AddRange(TesterBitConverter.GetBytes(stop));
            data.AddRange(TesterBitConverter.GetBytes(f3));
            data.AddRange(TesterBitConverter.GetBytes(f2));
            data.AddRange(TesterBitConverter.GetBytes(f1));
            data.AddRange(TesterBitConverter.GetBytes(f0));
            SendData(data);
        }

        internal void SendCommandADCUndoNullSensor()
        {
            LogSendSmartNoParams();

            byte[] data =
                {
                    0x08, 0x0C, 0xff
                }; WriteFile(data);
            // Reset after the undo command is written, so the stored nulled average no longer
            // reflects the nulling that was undone.
            this.NulledValueAveragedADCounts = 0;
        }

        internal void SendCommandTestSubscribeToEvent(eventGroupTest evnt, bool enabled)
        {
            LogSendSmartWithParams(String.Format("evnt: {0}, enabled: {1}", evnt, enabled));
            // Same layout as the measurement-unit subscription (event byte, then a 1 or 0 flag)
            // but with a different header.
            byte[] data =
                {
                    0x00, 0x00, (byte)evnt,
                    (enabled ? (byte)0x1 : (byte)0x0)
                };
            WriteFile(data);
        }

        internal void SendCommandTestSendEventOnce(eventGroupTest evnt)
        {
            LogSendSmartWithParams(String.Format("evnt: {0}", evnt));
            byte[] data =
                {
                    0x00, 0x01,
                    (byte)evnt
                };
            WriteFile(data);
        }

        internal void SendCommandTestStartSampling()
        {
            LogSendSmartNoParams();

            // A header-only packet with no parameters. Stop sampling and read ADC values below
            // follow the same pattern with their own command byte.
            byte[] data =
                {
                    0x00, 0x0C
                };
            WriteFile(data);
        }

        internal void SendCommandTestStopSampling()
        {
            LogSendSmartNoParams();

            byte[] data =
                {
                    0x00, 0x0D
                };
            WriteFile(data);
        }

        internal void SendCommandTestReadAdcValues()
        {
            LogSendSmartNoParams();

            byte[] data =
                {
                    0x00, 0x0E
                };
            WriteFile(data);
        }

        internal void SendCommandTestConfigDriver(MotionAxes motionAxis)
        {
            LogSendSmartWithParams(String.Format("motionAxis: {0}", motionAxis));
            // The axis byte follows the two header bytes.
            byte[] data =
                {
                    0x00, 0x0F,
                    (byte)motionAxis
                };
            WriteFile(data);
        }

        internal void SendCommandTestSendDebugValuesOnce()
        {
            LogSendSmartNoParams();
            byte[] data =
                {
                    0x00, 0x1E
                };
            WriteFile(data);
        }

        internal void SendCommandTestSendNoiseInjectionGain(double noiseGain)
        {
            LogSendSmartWithParams(String.Format(CultureInfo.InvariantCulture, "noiseGain: {0} [X]", noiseGain));

            // Passing throwExceptionOnFailure: false means an unmet version only returns.
            if (!CheckSoftwareVersion(minimumVersionPidFeedForwardParameters, throwExceptionOnFailure: false))
            {
                return;
            }

            Debug.Assert(false, "Command not implemented");

            UtilsManaged.Utils.ReportError(new CoreCondorSigmaException(string.Format("{0}(): N.Y.I.", Utils45.GetNameOfCallingFunction()), ApplicationErrors.CommandNotImplemented));
        }

        internal void SendCommandTestEnableCloseLoop(bool enable)
        {
            LogSendSmartWithParams(String.Format("enable: {0}", enable));

            // The flag becomes 1 or 0 after the header.
            byte[] data =
                {
                    0x00, 0x20,
                    (enable ? (byte)0x1 : (byte)0x0)
                };
            WriteFile(data);
        }

        internal void SendCommandTestExecuteTest(TestTypes testType)
        {
            LogSendSmartWithParams(String.Format("testType: {0}", testType));

            // The test type enum is cast to one byte.
            byte[] data =
                {
                    0x00, 0x22,
                    (byte)testType
                };
            WriteFile(data);
        }

        internal void SendCommandTestEnableModule(bool enable, ModuleTypes moduleType)
        {
            LogSendSmartWithParams(String.Format("enable: {0}, moduleType: {1}", enable, moduleType));

            // In this packet the enable flag comes before the module-type byte.
            List<byte> data = new List<byte>()
                {
                        0x00, 0x46
                        , (byte)(enable ? (byte)0x1 : (byte)0x0),
                         (byte)moduleType
                };
            SendData(data);
        }

        internal void SendCommandTestBulkDataToDsp(uint index, byte[] data)
        {
            // The package is header, index, the payload length as uint, then the raw payload
            // bytes. It goes through SendBulkData instead of SendData. A null data array makes
            // data.Length throw.
            LogSend(string.Format("{0}(index: {1})", Utils45.GetNameOfCallingFunction(), index));
            List<byte> package = new List<byte>() 
                        { 
                            0x00, 
                            0x50
                        };
            package.AddRange(TesterBitConverter.GetBytes(index));
            package.AddRange(TesterBitConverter.GetBytes((uint)data.Length));
            package.AddRange(data);
            SendBulkData(package.ToArray());
        }

        private void SendCommandTestBulkEchoData(uint index, byte[] data)
        {
            // Same layout as the bulk transfer to the DSP but with its own command byte; the log
            // also records the payload size in bytes.
            LogSend(string.Format("{0}(index: {1}, {2} [bytes])", Utils45.GetNameOfCallingFunction(), index, data.Length));
            List<byte> package = new List<byte>() 
                        { 
                            0x00, 
                            0x51
                        };
            package.AddRange(TesterBitConverter.GetBytes(index));
            package.AddRange(TesterBitConverter.GetBytes((uint)data.Length));
            package.AddRange(data);
            SendBulkData(package.ToArray());
        }

        internal void SendCommandTestBulkDataFromDsp(int nrPackages)
        {
            LogSend(string.Format("{0}(nrPackages: {1})", Utils45.GetNameOfCallingFunction(), nrPackages));
            // Carries only the package count as an int, written through WriteFile.
            List<byte> package = new List<byte>() 
                        { 
                            0x00, 
                            0x52
                        };
            package.AddRange(TesterBitConverter.GetBytes(nrPackages));
            WriteFile(package.ToArray());
        }

        private void SendCommandTestControlEchoData(uint index, byte[] data)
        {
            LogSend(string.Format("{0}(index: {1}, {2} [bytes])", Utils45.GetNameOfCallingFunction(), index, data.Length));
            // Same index/length/payload layout as the bulk echo, but routed through SendData.
            List<byte> package = new List<byte>() 
                        { 
                            0x00, 
                            0x53
                        };
            package.AddRange(TesterBitConverter.GetBytes(index));
            package.AddRange(TesterBitConverter.GetBytes((uint)data.Length));
            package.AddRange(data);
            SendData(package);
        }

        private void SendCommandMUAndMotionPrepareCalibration(bool enable)
        {
            LogSend(($"{Utils45.GetNameOfCallingFunction()}(enable: {enable})"));

            List<byte> data = new List<byte>() { 0x09, 0x04 };
            // The flag is encoded by TesterBitConverter.GetBytes(bool) instead of an explicit 1 or
            // 0 byte.
            data.AddRange(TesterBitConverter.GetBytes(enable));
            SendData(data);
        }

        private double SendCommandMUAndMotionGetRotationalVelocityCorrectionFactorSync()
        {
            string command = string.Format("{0}()", Utils45.GetNameOfCallingFunction());
           
            // Runs the request, then waits on waitConcCorrVelFactor with a timeout argument of 1,
            // logging off, and the default of a single try.
            SendCommandSync(() =>
            {
                SendCommandMUAndMotionGetRotationalVelocityCorrectionFactor();
            }, command, waitConcCorrVelFactor, nameof(waitConcCorrVelFactor), 1, false);

            // Returns whatever _lastConcCorrRotVelFactorReceived holds once SendCommandSync has
            // returned.
            return _lastConcCorrRotVelFactorReceived;
        }

        private void SendCommandMUAndMotionGetRotationalVelocityCorrectionFactor()
        {
            LogSend(($"{Utils45.GetNameOfCallingFunction()}()"));

            // A request with no parameters; the reply is what the synchronous wrapper above waits
            // for.
            List<byte> data = new List<byte>() { 0x09, 0x03 };
            SendData(data);
        }

        private void SendCommandMUAndMotionSetRotationalVelocityCorrectionFactor(double rotVelCorrFactor)
        {
            // Logging happens before validation, so rejected factors are still logged.
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}(factor: {1,9:F2} [-])", Utils45.GetNameOfCallingFunction(), rotVelCorrFactor));

            // NaN, zero and negative factors throw ProgramErrorException before anything is sent;
            // 0 is rejected, 0.5 is sent.
            if (double.IsNaN(rotVelCorrFactor))
            {
                throw new ProgramErrorException("rotVelCorrFactor is NaN");
            }

            if (rotVelCorrFactor <= 0)
            {
                throw new ProgramErrorException("rotVelCorrFactor out of range");
            }

            List<byte> data = new List<byte>() { 0x09, 0x02 };
            data.AddRange(TesterBitConverter.GetBytes(rotVelCorrFactor));
            SendData(data);
        }

        private void SendCommandMUAndMotionMoveRelPositionRotationalWithConcentricityCorrection(double rotationInDeg, double rotationalVelocity, BaseXYVector ccParams)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}(rotation: {1,9:F2} [deg], velocity: {2,9:F2} [deg/s] )",
                                  Utils45.GetNameOfCallingFunction(), rotationInDeg,
                                  rotationalVelocity));

            // Checks run in a fixed order before anything is sent: joysticks enabled, then homing
            // of the first two linear axes, NaN arguments, and a missing measurement unit or P
            // axis. Each failure throws.
            if (JoysticksEnabled)
            {
                throw new CoreCondorSigmaException("Cannot move when joysticks are enabled", ApplicationErrors.CannotMoveStagesWhenJoysticksAreEnabled);
            }

            LinearAxes[0].CheckMustbeHomed();
            LinearAxes[1].CheckMustbeHomed();

            if (double.IsNaN(rotationInDeg))
            {
                throw new ProgramErrorException("rotationInDeg is NaN");
            }

            if (double.IsNaN(rotationalVelocity))
            {
                throw new ProgramErrorException("rotationalVelocity is NaN");
            }

            if (MeasurementUnit == null || MeasurementUnit.AxisP == null)
            {
                throw new NullReferenceException("MeasurementUnit.AxisP is null");
            }

            // Only the upper bound is applied. With MaxSpeed 30, a request of 50 sends 30 and a
            // request of 20 is sent as is.
            if (rotationalVelocity > MeasurementUnit.AxisP.MaxSpeed)
            {
                rotationalVelocity = MeasurementUnit.AxisP.MaxSpeed;
            }

            // The layout is rotation in degrees, velocity, then the concentricity vector's Length
            // and Angle as doubles.
            List<byte> data = new List<byte>() { 0x09, 0x01 };
            data.AddRange(TesterBitConverter.GetBytes(rotationInDeg));
            data.AddRange(TesterBitConverter.GetBytes(rotationalVelocity));
            data.AddRange(TesterBitConverter.GetBytes(ccParams.Length));
            data.AddRange(TesterBitConverter.GetBytes(ccParams.Angle));
            SendData(data);
        }

        /// <summary>
        /// Convenience overload that passes null for the two extra arguments of the full
        /// SendCommandSync and forwards everything else; maxTries defaults to 1.
        /// </summary>
        private void SendCommandSync(Action action, string function, EventWaitHandle evt, string evtName, double timeoutTime, bool log, int maxTries = 1)
        {
            SendCommandSync(action, function, evt, evtName, null, null, timeoutTime, log, maxTries);
        }
    }
}
