/*
 * Part of the measurement unit class that covers value equality, hashing and text forms, reaction
 * to a change of the active sensor position, firmware version and build-time gates, configuration
 * backup to files, sanity checks and XML configuration reporting. A sensor-position change flows
 * from ProcessSensorPosition, which maps the reported SensorId to an array index, moves the
 * IsSelected flag and sets the temperature-monitoring support. OnActiveSensorAssemblyChanged then
 * evaluates capabilities, sends sensor-specific data and raises ActiveSensorAssemblyChanged for
 * other subscribers. SanityCheck walks every sensor assembly, finds duplicate serial numbers,
 * checks P-axis and touchdown-provider pairing through VerifyTouchdownProvider, and checks the
 * head-rotation settings against serial-number suggestions. Dispose releases the shared wait
 * handles and sets each field to null, so that later null-conditional Set calls on them do
 * nothing.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml;
using System.Collections.Generic;
using System.Windows;
using System.Globalization;
using System.Runtime.CompilerServices;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.BaseClasses;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.CondorSigma;
using WELRORA.FrontEnd;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    /// <summary>
    /// Representation of hardware component
    /// Here we define and implement:
    /// - specific behaviour
    /// - GUI specific interaction
    /// Class is aware of MVVM and should be treated accordingly
    /// </summary>
    public sealed partial class MU : BaseMU, IHasMaintenanceTasks, ILightController, IMeasurementUnit, IMuCommandParser, ISupportsReportConfiguration,
        ISupportsSanityCheck, ISupportsGetOverView, IRotatingAxisControl, IXmlSerializable, IEquatable<MU>,
        IFrontEndCommunicator, ISelfStorable, ISanityCheckTemperature, IAngleProvider
    {
        /// <summary>
        /// Returns a hash code for the mutable fields.
        /// </summary>
        public override int GetHashCode()
        {
            // Combines field hashes with XOR, starting from 0. A null reference field is skipped,
            // so it adds nothing. Because XOR does not depend on order, reordering the sensor
            // assemblies or reference segments gives the same hash.
            int h = 0;
            if (Name != null) h ^= Name.GetHashCode();
            if (SerialNumber != null) h ^= SerialNumber.GetHashCode();
            h ^= BuildTime.GetHashCode();
            h ^= ManufacturingDate.GetHashCode();
            if (ProtocolVersionAsString != null) h ^= ProtocolVersionAsString.GetHashCode();
            if (_softwareVersionAsString != null) h ^= _softwareVersionAsString.GetHashCode();

            if (SensorAssemblies != null)
            {
                foreach (var f in SensorAssemblies)
                {
                    // Null slots in the assembly array are skipped, so an empty position adds
                    // nothing to the hash.
                    if (f != null) h ^= f.GetHashCode();
                }
            }

            if (this.ReferenceSegments != null)
            {
                foreach (var f in this.ReferenceSegments)
                {
                    h ^= f.GetHashCode();
                }
            }

            // The setting flags and enum values are always mixed in, whatever their value, so two
            // units differing only in one setting usually hash differently.
            h ^= HysteresisCompensation.GetHashCode();
            h ^= this.AskConfirmationPriorToSensorSelection.GetHashCode();
            h ^= this.HeadRotationPositionDetectFlag.GetHashCode();
            h ^= this.HeadRotationBearing.GetHashCode();
            h ^= this.MonitorTemperature.GetHashCode();
            h ^= this.EnableRotateToSetSensorPositionAfterPark.GetHashCode();
            h ^= this.SensorPositionAfterPark.GetHashCode();

            if (MonitorTemperatureImpl != null) h ^= MonitorTemperatureImpl.GetHashCode();

            return h;
        }

        /// <summary>
        /// Returns a string representation of the mutable fields.
        /// Tip: This string may also be useful for debugging purposes
        /// </summary>
        public override string ToString()
        {
            // Builds a header of quoted name, quoted serial and the two formatted dates, separated
            // by ';'. For example, name "A" with a null serial gives
            // "'A';;<build>;<manufacturing>". A null name or serial leaves an empty field, but the
            // separator is still written.
            var stringBuilder = new StringBuilder();

            if (Name != null) stringBuilder.AppendFormat("'{0}'", Name);
            stringBuilder.Append(';');
            if (SerialNumber != null) stringBuilder.AppendFormat("'{0}'", SerialNumber);
            stringBuilder.Append(';');
            stringBuilder.Append(Utils.FormatDateTime(BuildTime));
            stringBuilder.Append(';');
            stringBuilder.Append(Utils.FormatDateTime(ManufacturingDate));

            // Counts every slot, including null ones, so the printed position always equals the
            // array index of the assembly.
            var position = 0;

            if (SensorAssemblies != null)
            {
                // Ends the header with ';' and a newline only when there is an assembly array, so
                // each assembly then gets its own line.
                stringBuilder.AppendLine(";");

                foreach (var f in SensorAssemblies)
                {
                    stringBuilder.AppendFormat("SensorAssembly @ position {0}: ", position++);
                    // A null slot is printed as "(null)" rather than skipped, so the gaps between
                    // positions stay visible.
                    if (f != null)  stringBuilder.Append(f.ToString());
                    else            stringBuilder.Append("(null)");
                    stringBuilder.AppendLine(";");
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Check that the properties of the current instance are identical 
        /// to the properties of the other instance.
        /// </summary>
        /// <param name="other">
        /// The other instance to compare with.
        /// </param>
        /// <returns>
        /// True if all checked properties are identical, otherwise false.
        /// </returns>
        public bool Equals(MU other)
        {
            // Compares field by field and returns false at the first difference. Strings use the
            // == operator, so they are compared by value and two nulls count as equal.
            if (Name != other.Name) return false;
            if (SerialNumber != other.SerialNumber) return false;
            if (BuildTime != other.BuildTime) return false;
            if (ManufacturingDate != other.ManufacturingDate) return false;
            if (ProtocolVersionAsString != other.ProtocolVersionAsString) return false;
            if (_softwareVersionAsString != other._softwareVersionAsString) return false;

            // Reference segment lists are compared through Utils.CompareLists rather than by
            // reference, so two separately loaded units with the same segments can still be equal.
            if (!Utils.CompareLists(this.ReferenceSegments, other.ReferenceSegments)) return false;

            if (this.HysteresisCompensation != other.HysteresisCompensation) return false;
            if (AskConfirmationPriorToSensorSelection != other.AskConfirmationPriorToSensorSelection) return false;
            if (HeadRotationPositionDetectFlag != other.HeadRotationPositionDetectFlag) return false;
            if (HeadRotationBearing != other.HeadRotationBearing) return false;
            if (EnableRotateToSetSensorPositionAfterPark != other.EnableRotateToSetSensorPositionAfterPark) return false;
            if (SensorPositionAfterPark != other.SensorPositionAfterPark) return false;

            if (MonitorTemperature != other.MonitorTemperature) return false;
            if (!Utils.Equals(MonitorTemperatureImpl, other.MonitorTemperatureImpl)) return false;
            return true;
        }

        /// <summary>
        /// Handles notification that we have found a different sensor assembly on the currently active position.
        /// 
        /// We would like to know if the sensor wants a P-axis, and if so, if this P-axis is to be controlled 
        /// by this Measurement Unit.
        /// </summary>
        /// <param name="e">Event argument containing the new ISensorAssembly</param>
        void OnActiveSensorAssemblyChanged(ActiveSensorAssemblyChangedEventArgs e)
        {
            // The order matters. Capabilities are evaluated before the sensor-specific data is
            // sent, and subscribers are notified only after this unit has sent its own
            // initialization.
            Utils45.LogFunctionCallWithoutTimeStamp(this);

            ISensorAssembly sensorAssembly = e.SensorAssembly;

            // just for debugging
            if (sensorAssembly == null)
            {
                // e.Position is zero-based and is shown one-based, so position 0 is traced as
                // "(1)".
                Trace.WriteLine(string.Format("No sensor detected at current sensor position ({0})", e.Position + 1));
            }
            else
            {
                Trace.WriteLine(sensorAssembly.GetSummaryOfSensorAssembly());
            }

            // Runs even when no sensor assembly is present, so the capabilities are re-evaluated
            // for an empty position too.
            EvaluateCapabilities(sensorAssembly);

            SendCommandMUSendEventOnce(eventGroupMU.CurrentSensor);

            // Sensor-specific initialization needs both the assembly and its sensor. An assembly
            // without a sensor is treated like an empty position.
            if ((sensorAssembly != null) && (sensorAssembly.Sensor != null))
            {
                SendSensorSpecificInitialization(sensorAssembly, e.Position, false);
            }
            else
            {
                Trace.WriteLine("  Skipping 'send sensor specific data to MU' (there is no sensor)");
            }

            AllowTesterToSendSensorSpecificDataToDsp(e);

            Utils.ReportProgress("Sensor specific initialization finished");

            // Sensor properties are set last, after subscribers have handled the event.
            SetSensorProperties();
        }

        void AllowTesterToSendSensorSpecificDataToDsp(ActiveSensorAssemblyChangedEventArgs e)
        {
            // With no subscribers, the null-conditional invoke does nothing.
            ActiveSensorAssemblyChanged?.Invoke(this, e);
        }

        protected override void FlashSerialNumber(MuChip muChip)
        {
            // The chip id minus MuChipIdToIndex gives the array slot, so a chip whose byte value
            // equals MuChipIdToIndex maps to slot 0. Nothing is flashed when the slot has no
            // assembly or the assembly has no sensor.
            var sensorAssembly = this.SensorAssemblies[(byte)muChip - MuChipIdToIndex];

            if (sensorAssembly != null)
            {
                var sensor = sensorAssembly.Sensor;

                if (sensor != null)
                {
                    base.FlashSerialNumber(muChip, sensor.SerialNumber);
                }
            }
        }

        /// <summary>
        /// Free memory and disconnect communication
        /// </summary>
        /// <param name="disposing"> true if called from Dispose() and false from finalizer </param>
        protected override void Dispose(bool disposing)
        {
            // The _disposed flag makes repeated calls do nothing, and it ensures that base.Dispose
            // runs only once. Managed cleanup runs only when disposing is true, never from the
            // finalizer.
            if (!_disposed)
            {
                if (disposing)
                {
                    // User settings are saved only on an explicit Dispose, before any handle is
                    // released.
                    Settings.Default.Save();

                    // Each handle is disposed and then set to null. Code such as
                    // StopWaitingForEventsIfApplicable uses ?.Set(), so after disposal it does
                    // nothing instead of touching a disposed handle.
                    eventMotionAborted?.Dispose(); eventMotionAborted = null;

                    waitReadyReceivedPositionIndexActiveSensor?.Dispose(); waitReadyReceivedPositionIndexActiveSensor = null;
                    waitReadyInitialize?.Dispose(); waitReadyInitialize = null;
                    waitReadyToolProtectUpperLimit?.Dispose(); waitReadyToolProtectUpperLimit = null;
                    waitReadyBuildTimeEventReceived?.Dispose(); waitReadyBuildTimeEventReceived = null;
                    waitReadyToolClamped?.Dispose(); waitReadyToolClamped = null;
                    waitReadyHoming?.Dispose(); waitReadyHoming = null;
                    waitReadyMoveAbsPositionRotational?.Dispose(); waitReadyMoveAbsPositionRotational = null;
                    waitReadyReceivedSensorState?.Dispose(); waitReadyReceivedSensorState = null;
                    waitReadyPushEepromData?.Dispose(); waitReadyPushEepromData = null;
                    waitReadyRebuildCache?.Dispose(); waitReadyRebuildCache = null;
                    waitReadyReceivedFrontEndRegisterValue?.Dispose(); waitReadyReceivedFrontEndRegisterValue = null;
                    waitReadyReceivedSensorTemperature?.Dispose(); waitReadyReceivedSensorTemperature = null;
                    waitReadyCalibrationRun?.Dispose(); waitReadyCalibrationRun = null;
                    waitReadyTouchdownSensorADC?.Dispose(); waitReadyTouchdownSensorADC = null;
                    waitReadySensorOutputAnalog?.Dispose(); waitReadySensorOutputAnalog = null;
                    waitReadySensorOutputDigital?.Dispose(); waitReadySensorOutputDigital = null;
                    waitReadyGetTestPin?.Dispose(); waitReadyGetTestPin = null;
                    waitReadyGetShearHeightClampEncoderCounter?.Dispose(); waitReadyGetShearHeightClampEncoderCounter = null;
                    waitReadyGetTouchdownSensorRange?.Dispose(); waitReadyGetTouchdownSensorRange = null;
                    waitReadyGeneric?.Dispose(); waitReadyGeneric = null;
                    waitReadyGetPosition?.Dispose(); waitReadyGetPosition = null;

                    waitReadyReceivedEepromState?.Dispose(); waitReadyReceivedEepromState = null;

                    monitorTemperatureTimer?.Dispose(); monitorTemperatureTimer = null;
                }

                _disposed = true;

                base.Dispose(disposing);
            }
        }

        string GetSummaryOfMeasurementUnit()
        {
            // Builds a block between two separator lines. It lists the name, device type, serial
            // number, manufacturing time, build time and firmware version.
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(Utils.Separator2);
            builder.AppendLine("Measurement unit summary");

            // Left-aligns each label in 20 characters and quotes the value, so a unit named MU1
            // gives "Name" padded to 20 characters followed by ": 'MU1'".
            string format = "{0,-20}: '{1}'";

            // A null name or serial number is shown as '(Null)' so the line is never empty.
            builder.AppendLine(string.Format(format, "Name", Name ?? "(Null)"));
            builder.AppendLine(string.Format(format, "Device type", DeviceType));
            builder.AppendLine(string.Format(format, "Serial number", SerialNumber ?? "(Null)"));
            builder.AppendLine(string.Format(format, "Manufacturing time", ManufacturingDate.ToString("yyyy-MM-dd HH:mm:ss")));
            builder.AppendLine(string.Format(format, "Software build time", BuildTime.ToString("yyyy-MM-dd HH:mm:ss")));
            builder.AppendLine(string.Format(format, "Software version", VersionFirmware));

            builder.AppendLine(Utils.Separator2);

            return builder.ToString();
        }

        /// <summary>
        /// Reads all internal sensors (head sensors) from Measurement Unit controller and faciliates NOTIFY_PROPERTY_CHANGE
        /// so we'll get notification in GUI.
        /// </summary>
        internal void UpdateReadingsOfInternalHeadSensors()
        {
            // When the unit is too busy, nothing at all is read, and the GUI keeps its previous
            // values.
            if (tooBusy)
            {
                return;
            }

            // Both supply voltages are read before the firmware gate, so they are refreshed even
            // on firmware too old for the rest.
            UpdatePowerSupply12V_Voltage();
            UpdatePowerSupply48V_Voltage();

            // Firmware built before minimumBuildTimeForAllDigital is reported as an error, and the
            // digital, clamp and touchdown readings are skipped.
            if (BuildTime < minimumBuildTimeForAllDigital)
            {
                Utils.ReportError(new MeasurementUnitException(
                    string.Format("Reading of internal sensors in Measurement Unit with firmware < {0} is no longer supported",
                        Utils.FormatDateTime(minimumBuildTimeForAllDigital)), ApplicationErrors.HigherVersionRequired));

                return;
            }

            UpdateAllDigitalSensors();

            SendCommandMUGetShearHeightClampEncoderCounter();

            // Reads the property once, so the null test and the type test act on the same
            // assembly.
            var activeSensorAssembly = ActiveSensorAssembly;

            // Touchdown voltage and ADC count are read only when the active sensor implements
            // IHasTDSensor.
            if ((activeSensorAssembly != null) && ((activeSensorAssembly.Sensor as IHasTDSensor) != null))
            {
                UpdateTouchdownSensorVoltage();

                UpdateTouchdownSensorADCount();
            }
        }

        void UpdateHomedState(bool homed)
        {
            // The Homed bit is tracked here only when there is no P-axis, or when the P-axis
            // cannot report its homing status. It is also tracked only while a sensor is at the
            // active position.
            if ((AxisP == null) || !AxisP.CanHomingStatusBeRetrieved)
            {
                // the homed input (obtained from p-axis homing) can only be false when moving out of this position, because SensorAssemblyChanged is triggered by MUSendSensorState
                // so we should not push the EEPROM every time we see this state.
                if ((ActiveSensorAssembly != null) && (ActiveSensorAssembly.Sensor != null))
                {
                    // keep track of this, otherwise the touchdown provider will kick the p-axis when adjusting the offset
                    // this is for merlin internal processor homing state

                    if (homed)
                    {
                        // Sets or clears only the Homed bit and leaves the other UserData bits
                        // unchanged.
                        UserData |= EnRmuUserData.Homed;
                    }
                    else
                    {
                        UserData &= ~EnRmuUserData.Homed;
                    }
                }
            }
        }

        // for future use (coming from servo processor)
        void UpdatePositionIndexActiveSensor()
        {
            // Sends the one-shot current-sensor event request through SendCommandSync, which is
            // handed waitReadyReceivedPositionIndexActiveSensor. ProcessSensorPosition is called
            // only after that call returns.
            string name = Utils45.GetNameOfCallingFunction();

            SendCommandSync(
                new Action(() =>
                {
                    SendCommandMUSendEventOnce(eventGroupMU.CurrentSensor); // event SENSOR_POSITION will set PositionIndexActiveSensor
                }),
                name, waitReadyReceivedPositionIndexActiveSensor, nameof(waitReadyReceivedPositionIndexActiveSensor), 1d,
                tsMuCommunication.TraceVerbose, 2, true);

            ProcessSensorPosition();
        }

        #region Action helpers and interpreter

        /// <summary>
        /// Maps SENSOR0 to SENSOR5 to their underlying enum value and UnKnown to -1. Any other
        /// value throws with NoSensorOnThisPosition.
        /// </summary>
        static int SensorIdToIndex(SensorId sensorId)
        {
            switch (sensorId)
            {
                case SensorId.SENSOR0:
                case SensorId.SENSOR1:
                case SensorId.SENSOR2:
                case SensorId.SENSOR3:
                case SensorId.SENSOR4:
                case SensorId.SENSOR5:
                {
                    return (byte)sensorId;
                }

                case SensorId.UnKnown:
                {
                    return -1;
                }

                default:
                {
                    throw new MeasurementUnitException(string.Format("SensorId {0} not expected", sensorId), ApplicationErrors.NoSensorOnThisPosition);
                }
            }
        }

        /// <summary>
        /// Ignores a missing array, an index of -1 or past the end, and an empty slot, so callers
        /// can pass the raw position index without checking it.
        /// </summary>
        void SetSelected(int positionIndex, bool value)
        {
            if (this.SensorAssemblies != null)
            {
                if ((positionIndex >= 0) && (positionIndex < this.SensorAssemblies.Length))
                {
                    var sensorAssembly = this.SensorAssemblies[positionIndex];

                    if (sensorAssembly != null)
                    {
                        sensorAssembly.IsSelected = value;
                    }
                }
            }
        }
        /// <summary>
        /// Got response MU_SENSOR_POSITION
        /// Sets the status of the sensorPosition in the Measurement Unit model.
        /// This information is used by the calibration and switching functionality.
        /// </summary>
        internal void ProcessSensorPosition()
        {
            // Clears the flag on the previous slot before computing the new index. As a result,
            // when the position changes, this method leaves only the new slot marked as selected.
            SetSelected(PositionIndexActiveSensor, false);

            PositionIndexActiveSensor = SensorIdToIndex(sensorPosition);

            SetSelected(PositionIndexActiveSensor, true);

            // An unknown position means the head is between two sensors. Asking for the full MU
            // state lets a missed sensor-change event be recovered.
            if (sensorPosition == SensorId.UnKnown)
            {
                Trace.WriteLine("No sensor selected (in between two sensors, or maybe rotating)");
                Trace.WriteLine("If this is not expected, 'start calibration run' in RMU manual mode and store the results");

                // We missed a 'sensor state change event'; let's find out which sensor is placed in the clamp 
                SendCommandMURetrieveState();
            }
            else
            {
                // Until the configuration has been read, the selected sensor is not reported, so
                // that upper layers are not told about it too early.
                if (this.configurationRead)
                {
                    ReportSelectedSensor(PositionIndexActiveSensor);
                }
                else
                {
                    Trace.WriteLine("Ignoring until configuration has been read");
                }
            }

            // Index -1 stops here, before any array access, so the temperature-monitoring flag
            // keeps its previous value.
            if (PositionIndexActiveSensor == -1)
            {
                Trace.WriteLine(string.Format("{0} = {1} (in between 2 positions)", nameof(PositionIndexActiveSensor), PositionIndexActiveSensor));

                return;
            }

            try
            {
                var sensorAssembly = this.SensorAssemblies[PositionIndexActiveSensor];

                // Temperature monitoring is supported only when the slot has both a sensor and a
                // front-end EEPROM. It then follows the EEPROM's continuous conversion mode.
                if (sensorAssembly?.Sensor == null)
                {
                    SelectedSensorSupportsMonitoringTemperature = false;
                }
                else if (sensorAssembly?.FrontEndEeprom == null)
                {
                    SelectedSensorSupportsMonitoringTemperature = false;
                }
                else
                {
                    SelectedSensorSupportsMonitoringTemperature = sensorAssembly.FrontEndEeprom.ContinousTemperatureConversionMode;
                }

                // The label is one-based, so SENSOR0 is described as "Sensor on position 1".
                MonitorTemperatureImpl?.SetMonitoree($"Sensor on position {1 + (byte)sensorPosition}", SelectedSensorSupportsMonitoringTemperature);
            }
            catch (IndexOutOfRangeException x)
            {
                // An index past the end of the assembly array is handled without rethrowing, and
                // the index is traced for diagnosis.
                Utils.HandleException(x, false);
                Trace.WriteLine(string.Format("{0} = {1}", nameof(PositionIndexActiveSensor), PositionIndexActiveSensor));
            }
        }

        /// <summary>
        /// Errors listed here are not shown to the user in a message box; every other error is.
        /// MUerrorEnums has none of the errors once listed.
        /// </summary>
        static bool ShowInMessageBox(MUerrorEnums muError)
        {
            // The firmware's error list (MUerrorEnums) has no "no EEPROM writer type" or "no sensor
            // selected" error, so every error it reports is shown.
            return true;
        }

        /// <summary>
        /// Meant for a "not homed" error, which the user may cause several times while the message
        /// is shown; MUerrorEnums has none.
        /// </summary>
        static bool PreventMultipleMessages(MUerrorEnums muError)
        {
            // The firmware's error list (MUerrorEnums) has no "not homed" error, so no error is
            // deduplicated.
            return false;
        }

        /// <summary>
        /// A P-axis index failure releases the thread waiting for homing. Shear-height clamp index
        /// or current-protection failures release the thread waiting for the clamp. In both cases
        /// the waiting thread stops blocking instead of waiting for an event that will not come.
        /// Other errors leave every handle untouched.
        /// </summary>
        void StopWaitingForEventsIfApplicable(WELRORA.MeasurementUnitInterface.MUerrorEnums muError)
        {
            switch (muError)
            {
                case MUerrorEnums.MUPaxisFindingIndexFailure:
                    {
                        waitReadyHoming?.Set();

                        break;
                    }
                case MUerrorEnums.MUShearheightClampIndexFailure:
                case MUerrorEnums.MUShearheightClampCurrentProtection:
                    {
                        waitReadyToolClamped?.Set();

                        break;
                    }
            }
        }

        /// <summary>
        /// Determines whether to show REGISTER_TOO_OFTEN_READ_OR_WRITTEN_TO_LOG in log.
        /// </summary>
        static bool RegisterTooOftenReadOrWrittenToLog(FrontEndRegister reg)
        {
            // Only the alarm-status register returns true. Every other register returns false.
            switch (reg)
            {
                case FrontEndRegister.Reg08_AlarmStatus_Out:
                    {
                        return true;
                    }
            }

            return false;
        }
        #endregion

        #region Processing of received information from MU
        bool CheckSoftwareVersion(Version minimumVersion, bool @throw, [CallerMemberName] string nameOfCallingFunction = "")
        {
            if (VersionFirmware >= minimumVersion)
            {
                return true;
            }

            string message = nameOfCallingFunction + " requires version " + minimumVersion + " or up";

            if (@throw)
            {
                throw new MeasurementUnitException(message, ApplicationErrors.HigherVersionRequired);
            }

            Trace.WriteLine(message);

            return false;
        }

        /// <summary>
        /// Accepts a software version strictly above major.minor without looking at the build time.
        /// At this point the version is at or below major.minor: a lower version fails, and an
        /// equal version passes only if the build is at least minimumBuildTime.
        /// </summary>
        bool CheckSoftwareVersionAndBuildTime(ushort major, ushort minor, System.DateTime minimumBuildTime)
        {
            var comparisonVersion = Utils.MajorMinorToVersion(major, minor);
            if (SoftwareVersion > comparisonVersion)
            {
                return true;
            }

            // CheckSoftwareVersion() writes a tracemessage if false is returned
            if (!CheckSoftwareVersion(major, minor))
            {
                return false;
            }

            // CheckBuildTime() writes a trace message if false is returned
            return CheckBuildTime(minimumBuildTime);
        }

        /// <summary>
        /// Converts major and minor into the comparison value and routes it to the integer
        /// overload, which traces when the version is too low.
        /// </summary>
        bool CheckSoftwareVersion(UInt16 major, UInt16 minor)
        {
            var minimumVersion = Utils.MajorMinorToVersion(major, minor);

            return CheckSoftwareVersion(minimumVersion);
        }

        bool CheckSoftwareVersion(int miniumumSoftwareVersion)
        {
            // A version equal to the minimum passes. Only a strictly lower version is rejected and
            // traced.
            if (SoftwareVersion < miniumumSoftwareVersion)
            {
                Trace.WriteLine(Utils.Timestamp + string.Format(" ... ignoring MU command (requires software version {0}, this software version is {1})",
                    Utils.Version2a(miniumumSoftwareVersion), Utils.Version2a(SoftwareVersion)));
                return false;
            }

            return true;
        }

        bool CheckBuildTime(System.DateTime minimumBuildTime)
        {
            // A build time equal to the minimum passes. Only an earlier build is rejected.
            if (BuildTime < minimumBuildTime)
            {
                Trace.WriteLine(Utils.Timestamp + string.Format(".. ignoring MU command, required build for this command = {0}, this build is {1}",
                    minimumBuildTime, BuildTime));
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// First writes the unit's own configuration bytes to destinationDirectory under the
        /// suggested file name. Then, for each slot with a sensor, it backs up the assembly into
        /// the "Sensors" subfolder and writes that sensor's raw memory as a .bin file.
        /// File.WriteAllBytes overwrites any existing file.
        /// </summary>
        public void CompleteConfigurationBackup(string destinationDirectory)
        {
            var bytes = GetConfigAsBytes();

            var filename = SuggestFilename();

            var destinationFilename = Path.Combine(destinationDirectory, filename);

            Trace.WriteLine(string.Format("Saving '{0}' config into '{1}'", GetType().Name, destinationFilename));

            File.WriteAllBytes(destinationFilename, bytes);

            // ----------------------------------------------------
            // Storing sensors
            string directoryForSensorConfigurationFiles = Path.Combine(destinationDirectory, "Sensors");
            Utils.CreateDirectories(directoryForSensorConfigurationFiles);

            // Starts at the enum's zero value and follows the array index, so the memory read
            // targets the chip of the same slot as the assembly being backed up.
            var sensorId = default(SensorId);

            foreach (var sensorAssembly in this.SensorAssemblies)
            {
                if (sensorAssembly != null && (sensorAssembly.Sensor != null))
                {
                    sensorAssembly.CompleteConfigurationBackup(directoryForSensorConfigurationFiles);

                    #region Read sensor config as array of bytes (the algorithm is taken from the BaseMUWithEeproms.RetrieveEepromState() )
                    // if we are in the middle of PushSensorEepromContents(), we do not want to cache (eeprom) state
                    // ReadMemoryArea() has to be sequenced, so we cannot use parallellism
                    var muChip = IndexToMuChip(SensorIdToIndex(sensorId));
                    var bytes2 = ReadMemoryArea(muChip);
                    #endregion

                    // Reuses the assembly's suggested name with a .bin extension, so a suggested
                    // "X.xml" becomes "Sensors/X.bin" beside the assembly backup.
                    var infoFile = Path.GetFileNameWithoutExtension(sensorAssembly.SuggestFilename());
                    var fullPathInfoFile = Path.Combine(directoryForSensorConfigurationFiles, infoFile);
                    fullPathInfoFile = Path.ChangeExtension(fullPathInfoFile, ".bin");

                    // Raw memory is written only when it looks like a programmed EEPROM, so
                    // unprogrammed chips leave no .bin file.
                    if (Utils.RepresentsProgrammedEeprom(bytes2))
                    {
                        Utils.ReportProgress(string.Format("Backing up sensor data to '{0}'",fullPathInfoFile));

                        File.WriteAllBytes(fullPathInfoFile, bytes2);
                    }
                }

                // Advances for every slot, empty or not, keeping sensorId aligned with the array
                // position.
                sensorId = sensorId + 1;
            }
        }

        /// <summary>
        /// A null search string or a null list gives false. The comparison ignores case, so "ab12"
        /// matches "AB12". A null entry never matches a non-null search string.
        /// </summary>
        static bool Contains(IEnumerable<string> strings, string s)
        {
            if (s == null) return false;
            if (strings == null) return false;

            foreach (var f in strings)
            {
                if (string.Compare(f, s, ignoreCase: true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Implementation of ISupportsGetOverView
        /// </summary>
        /// <returns>a typical summary about a MU as a string is returned</returns>
        public string GetSummary()
        {
            return GetSummaryOfMeasurementUnit();
        }

        static void UpgradeUserSettings()
        {
            // When the UpgradeSettings flag is set, values are copied from the previous settings.
            // The flag is then cleared and saved, so the upgrade happens only once. The current
            // values are traced in every case.
            var instance = Settings.Default;

            if (instance.UpgradeSettings)
            {
                instance.Upgrade();
                instance.UpgradeSettings = false;
                instance.Save();
            }

            Trace.WriteLine("App.config (" + instance.GetType().FullName + "):");
            Trace.WriteLine(GetAppConfig());
        }

        static string GetAppConfig()
        {
            var settings = Settings.Default;

            var stringBuilder = new StringBuilder();

            // Labels are padded to 48 characters. Light intensity is formatted with two decimals
            // in the invariant culture, so 75.5 is written as "75.50" whatever the user's locale.
            const string stringFormat = "{0,-48}: {1}";
            const string floatFormat = "{0,-48}: {1:F2}";

            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, floatFormat, "LightIntensity", settings.LightIntensity));
            stringBuilder.AppendLine(string.Format(stringFormat, "WhenOptimizingForCalibrationSwitchOffPAxis", settings.WhenOptimizingForCalibrationSwitchOffPAxis));
            stringBuilder.AppendLine(string.Format(stringFormat, "UseWorkAroundForClampingAfterMoveBetween2Sensors", settings.UseWorkAroundForClampingAfterMoveBetween2Sensors));

            return stringBuilder.ToString();
        }

        void VerifyTouchdownProvider(ISensor sensor)
        {
            try
            {
                // Index -1 and indices 0 or 1 continue to the check. Any larger index is traced
                // and skipped. An empty assembly array makes the first read throw
                // IndexOutOfRangeException, which is handled at the end without rethrowing.
                if (_lastSensorPositionIndexReportedToUpperLayers == -1)
                {
                    var firstSensor = SensorAssemblies[0];
                }
                else if (_lastSensorPositionIndexReportedToUpperLayers <= 1)
                {
                    // The test means the index is below the length. For example, index 1 with a
                    // single assembly gives 1 >= 2, which is false, so the index is traced and the
                    // check is skipped.
                    if (this.SensorAssemblies.Length >= _lastSensorPositionIndexReportedToUpperLayers + 1)
                    {
                        var sensorAssembly = SensorAssemblies[_lastSensorPositionIndexReportedToUpperLayers];
                    }
                    else
                    {
                        Trace.WriteLine(string.Format($"{nameof(VerifyTouchdownProvider)}: {nameof(SensorAssemblies)}.Length = {SensorAssemblies.Length}, {nameof(_lastSensorPositionIndexReportedToUpperLayers)} = {_lastSensorPositionIndexReportedToUpperLayers}"));
                        return;
                    }
                }
                else
                {
                    Trace.WriteLine(string.Format($"{nameof(VerifyTouchdownProvider)}: {nameof(_lastSensorPositionIndexReportedToUpperLayers)} = {_lastSensorPositionIndexReportedToUpperLayers}"));
                    return;
                }

                if (sensor == null)
                {
                    return;
                }

                // Only sensors with a P-axis are checked. An external P-axis controller must come
                // with the soft-synced touchdown provider, and the soft-synced provider must come
                // with an external controller. Either mismatch throws to the caller.
                var hasPAxis = sensor as IHasPAxis;

                if (hasPAxis != null)
                {
                    if (hasPAxis.Axis != null && hasPAxis.Axis.HasExternalAxisController)
                    {
                        if (sensor.TouchdownProviderType != TouchdownProviderType.eTPT_SOFTSYNCED)
                        {
                            throw new MeasurementUnitException("On sensors with an external P-axis controller, we also expect an external touchdown provider (check sensor configuration: '" 
                                + sensor.Name + "')", ApplicationErrors.ConfigurationErrorWrongTouchdownProvider);
                        }
                    }
                    else if (sensor.TouchdownProviderType == TouchdownProviderType.eTPT_SOFTSYNCED)
                    {
                        throw new MeasurementUnitException("On sensors with an external touchdown provider, we also expect an external P-axis controller (check sensor configuration: '" + sensor.Name + "').", ApplicationErrors.ConfigurationErrorWrongTouchdownProvider);
                    }
                }
            }
            catch (IndexOutOfRangeException x)
            {
                Utils.HandleException(x, false);
            }
        }

        /// <summary>
        /// Validates consistency of this instance.
        /// </summary>
        public override void SanityCheck()
        {
            // Problems are passed to Utils.ReportError rather than thrown here, so one run can
            // list several inconsistencies.
            base.SanityCheck();

            // Firmware below the recommended version is reported but does not stop the rest of the
            // check.
            if (VersionFirmware < minimumVersionRecommended)
            {
                Utils.ReportError(new SanityException(string.Format("MU firmware has version {0}. Minimum version recommended = {1}. Please upgrade.",
                    VersionFirmware, minimumVersionRecommended)));
            }

            if(this.SensorAssemblies != null)
            {
                var listOfFoundSerialNumbers = new List<string>();

                foreach (var sensorAssembly in this.SensorAssemblies)
                {
                    if (sensorAssembly != null)
                    {
                        sensorAssembly.SanityCheck(false);

                        var sensor = sensorAssembly.Sensor;

                        if (sensor != null)
                        {
                            if (!string.IsNullOrEmpty(sensor.SerialNumber))
                            {
                                // Serial numbers are matched without regard to case. Each later
                                // occurrence of an already seen serial is reported, so "ab12"
                                // followed by "AB12" gives one report. Null or empty serials are
                                // never compared.
                                if (Contains(listOfFoundSerialNumbers, sensor.SerialNumber))
                                {
                                    Utils.ReportError(new SanityException(string.Format("There is more than 1 sensor with serial number '{0}'", sensor.SerialNumber)));
                                }

                                listOfFoundSerialNumbers.Add(sensor.SerialNumber);
                            }

                            try
                            {
                                // A pairing error from VerifyTouchdownProvider is wrapped as
                                // PAxisSettingsNotOk, and the loop goes on to the next assembly.
                                VerifyTouchdownProvider(sensor);
                            }
                            catch (Exception x)
                            {
                                Utils.ReportError(new SanityException("P-axis related settings are not consistent", SanityExceptionErrors.PAxisSettingsNotOk, x));
                            }
                        }
                    }
                }
            }

            // The bearing and detect-flag check applies only to units with head rotation.
            if (this.HasHeadRotation)
            {
                SanityCheckAngularBearing();
            }
        }

        void SanityCheckAngularBearing()
        {
            try
            {
                HeadRotationBearing bearingSuggestedBySerialNumber;
                HeadRotationPositionDetectFlag headRotationPositionDetectFlagSuggestedBySerialNumber;

                // Derives the expected bearing and position-detect flag from the serial number,
                // then reports each setting that differs from it.
                GetSuggestedBearingAndPositionDetectFlag(out bearingSuggestedBySerialNumber, out headRotationPositionDetectFlagSuggestedBySerialNumber);

                if (this.HeadRotationBearing != bearingSuggestedBySerialNumber)
                {
                    Utils.ReportError(new SanityException(string.Format("A revolving measurement unit with serial number '{0}' usually has '{1}' bearing",
                        this.SerialNumber, bearingSuggestedBySerialNumber)));
                }

                if (headRotationPositionDetectFlagSuggestedBySerialNumber != this.HeadRotationPositionDetectFlag)
                {
                    Utils.ReportError(new SanityException(string.Format("A revolving measurement unit with serial number '{0}' usually has '{1}' Measurement Unit rotation position detect flag",
                        this.SerialNumber, headRotationPositionDetectFlagSuggestedBySerialNumber)));
                }
            }
            catch (Exception x)
            {
                Utils.ReportError(new SanityException(string.Format("A revolving measurement unit with serial number '{0}' cannot be checked for bearing or Measurement Unit rotation position detect flag. Please check the RMU's serial number (should be 8 digits, no alphabetic characters)",
                        this.SerialNumber), SanityExceptionErrors.AngularBearingCorruptSerialNumber, x));
            }
        }


        /// <summary>
        /// Write configuration of this measurement unit to log
        /// </summary>
        /// <param name="writer">xml writer object referring to the output log file</param>
        public override void ReportConfiguration(XmlWriter writer)
        {
            // Writes the base configuration first, then this unit's fields. The SoftwareVersion
            // element takes VersionFirmware. Dates use the same fixed yyyy-MM-dd HH:mm:ss form as
            // the summary.
            base.ReportConfiguration(writer);

            writer.WriteElementString("Name", Name);
            writer.WriteElementString("BuildTime", this.BuildTime.ToString("yyyy-MM-dd HH:mm:ss"));
            writer.WriteElementString("ManufacturingDate", this.ManufacturingDate.ToString("yyyy-MM-dd HH:mm:ss"));
            writer.WriteElementString("SoftwareVersion", VersionFirmware.ToString());

            // The SensorAssemblies element is left out only when the array is null. Null slots are
            // skipped, so an array of only null slots gives an empty element.
            if (this.SensorAssemblies != null)
            {
                writer.WriteStartElement("SensorAssemblies");

                foreach (var sensorAssembly in this.SensorAssemblies)
                {
                    if (sensorAssembly != null)
                    {
                        writer.WriteStartElement("SensorAssembly");
                        sensorAssembly.ReportConfiguration(writer);
                        writer.WriteEndElement();
                    }
                }

                writer.WriteEndElement();
            }
        }

        #region Control
        /// <summary>
        /// Reads all digital head sensors with one synchronous command.
        /// </summary>
        void UpdateAllDigitalSensors()
        {
            SendCommandMUGetSensorOutput_AllDigitalSync();
        }
        #endregion
    }
}
