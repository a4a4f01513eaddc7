using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using WELRORA.CondorSigma;
using WELRORA.MeasurementUnitInterface;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    /// <summary>
    /// Members of the measurement unit that its other parts use and none of them holds: the
    /// number of sensor positions, the one-shot event request, the software/protocol version and
    /// device type the unit reports, and the helpers around them.
    /// </summary>
    public sealed partial class MU
    {
        /// <summary>
        /// Sensor positions of the head, one per sensor EEPROM (MuChip.EepromSensor0 to 5, SensorId
        /// SENSOR0 to SENSOR5).
        /// </summary>
        public const int MaxNrOfAssemblies = 6;

        /// <summary>
        /// The sensor EEPROMs are numbered from MuChip.EepromSensor0 (0xA); chip minus this is the
        /// sensor index.
        /// </summary>
        private const byte MuChipIdToIndex = (byte)MuChip.EepromSensor0;

        /// <summary>
        /// Base name of the firmware images shipped for the unit; the versioned file names are
        /// matched by SoftwareVersionMatcher_Major_Minor_Build_Revision.
        /// </summary>
        internal const string baseFilenameFirmware = "CondorSigmaMeasurementUnitFirmware.hex";

        private static readonly TraceSwitch tsMuPositioningCommands = new TraceSwitch("logMuPositioningCommands", "");

        /// <summary>
        /// Set (with the reason in lastMsgRelatedToGenericErrorHandle) when the unit reports that a
        /// command cannot be carried out, or when motion is aborted.
        /// </summary>
        private EventWaitHandle genericErrorHandle;
        private string lastMsgRelatedToGenericErrorHandle;

        private readonly EventWaitHandle waitReadySoftwareVersionInfo = new ManualResetEvent(false);
        private readonly EventWaitHandle waitReadyDeviceType = new ManualResetEvent(false);

        #region Versions and device type reported by the unit

        private ushort _softwareVersionMajor;
        private ushort _softwareVersionMinor;
        private string _softwareVersionAsString;

        /// <summary>
        /// Major and minor of the firmware, packed by Utils.MajorMinorToVersion.
        /// </summary>
        private int SoftwareVersion { get; set; }

        private int ProtocolVersion { get; set; }

        public string ProtocolVersionAsString { get; private set; }

        private DeviceType _deviceType;
        /// <summary>
        /// The kind of unit; a unit whose firmware predates the GetDeviceType command (5.1) is a
        /// revolving unit (RMU).
        /// </summary>
        public DeviceType DeviceType
        {
            get { return _deviceType; }
            private set
            {
                if (_deviceType != value)
                {
                    _deviceType = value;
                    OnPropertyChanged("DeviceType");
                    OnPropertyChanged("HasHeadRotation");
                }
            }
        }

        /// <summary>
        /// Only the revolving unit turns its head to select one of its sensors.
        /// </summary>
        public bool HasHeadRotation
        {
            get { return DeviceType == DeviceType.RMU; }
        }

        private void HandleMUEventProtocolVersionInfo(ushort major, ushort minor)
        {
            LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), major, minor));
            ProtocolVersion = Utils.MajorMinorToVersion(major, minor);
            ProtocolVersionAsString = Utils.Version2a(ProtocolVersion);
        }

        private void HandleMUEventSoftwareVersionInfo(ushort major, ushort minor)
        {
            LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), major, minor));
            // The parts are stored before the handle is set, so a waiter reads the new values.
            _softwareVersionMajor = major;
            _softwareVersionMinor = minor;
            SoftwareVersion = Utils.MajorMinorToVersion(major, minor);
            _softwareVersionAsString = Utils.Version2a(SoftwareVersion);
            waitReadySoftwareVersionInfo.Set();
        }

        private void HandleMUEventDeviceType(DeviceType deviceType)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), deviceType));
            DeviceType = deviceType;
            waitReadyDeviceType.Set();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Asks the unit to send the given event once, now.
        /// </summary>
        public void SendCommandMUSendEventOnce(eventGroupMU evnt)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), evnt));
            SendData(new List<byte> { (byte)commandGroups.MU, (byte)commandGroupMU.SendEventOnce, (byte)evnt });
        }

        /// <summary>
        /// Asks for the software version and waits until it has arrived.
        /// </summary>
        private void SendCommandMURetrieveSoftwareVersionSync()
        {
            SendCommandSync(() => SendCommandMUSendEventOnce(eventGroupMU.SoftwareVersionInfo),
                Utils45.GetNameOfCallingFunction(), waitReadySoftwareVersionInfo, "waitReadySoftwareVersionInfo", 3, tsMuCommunication.TraceVerbose, 2);
        }

        public void SendCommandMUGetDeviceType()
        {
            LogSend(Utils45.GetNameOfCallingFunction());
            SendData(new List<byte> { (byte)commandGroups.MU, (byte)commandGroupMU.GetDeviceType });
        }

        private DeviceType SendCommandMUGetDeviceTypeSync()
        {
            SendCommandSync(SendCommandMUGetDeviceType, Utils45.GetNameOfCallingFunction(), waitReadyDeviceType, "waitReadyDeviceType", 3, tsMuCommunication.TraceVerbose, 2);
            return DeviceType;
        }

        /// <summary>
        /// Stores the kind of unit in the unit, which then restarts as that kind.
        /// </summary>
        public void SendSetTypeAndReboot(DeviceType deviceType)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), deviceType));
            SendData(new List<byte> { (byte)commandGroups.MU, (byte)commandGroupMU.SetTypeAndReboot, (byte)deviceType });
        }

        #endregion

        /// <summary>
        /// Lets the user pick the firmware image (Intel hex) that the boot loader programs the unit
        /// with.
        /// </summary>
        public void BrowseLocationMuFirmwareImage(string resourceDir)
        {
            UserControlBootloader.BrowseFirmwareImage(this, resourceDir);
        }

        /// <summary>
        /// The target expressed next to the current position along the shorter way round, and the
        /// direction of that way: from 170° to -170° is +20° (to 190°), clockwise.
        /// </summary>
        private double GetOptimalPosition(double currentPositionInDegrees, double targetPositionInDegrees, out RotationalDirection direction)
        {
            double delta = (targetPositionInDegrees - currentPositionInDegrees).NormateBetweenMinus180InclusiveAnd180();
            direction = delta >= 0 ? RotationalDirection.CW : RotationalDirection.CCW;
            return currentPositionInDegrees + delta;
        }

        /// <summary>
        /// The bearing and position detect flag a unit with this serial number is built with. No
        /// rule relates them to the serial number here, so a unit with a serial number is expected
        /// to have the factory defaults that GenerateDefaultConfig gives; a unit without one throws.
        /// </summary>
        private void GetSuggestedBearingAndPositionDetectFlag(out HeadRotationBearing bearing, out HeadRotationPositionDetectFlag positionDetectFlag)
        {
            if (string.IsNullOrWhiteSpace(SerialNumber))
            {
                throw new MeasurementUnitException("Cannot suggest the bearing: the measurement unit has no serial number",
                    ApplicationErrors.CanOnlySuggestBearingWhenSerialNumberIsValid);
            }

            bearing = HeadRotationBearing.Cylindrical;
            positionDetectFlag = HeadRotationPositionDetectFlag.Small;
        }
    }
}
