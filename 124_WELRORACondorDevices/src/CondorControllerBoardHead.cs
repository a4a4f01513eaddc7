/*
 * Drives a head controller board through a command channel. It polls the revolving head's
 * optocoupler position and solenoid status, loads the measurement unit's head table and per-sensor
 * records from the head EEPROM, and exposes the loaded unit and the active sensor through change
 * events. Reading HEAD_GET sets OptocouplerValue, whose setter loads the head table when a
 * position is reported and no unit is loaded yet. Reading HEAD_STS sets SolenoidState, whose
 * setter, on Off, maps the optocoupler value to a sensor index and picks the active sensor. EEPROM
 * reads fetch 8 bytes per HEAD_EEL request and writes send one byte per HEAD_EES; both save paths
 * read the data back and compare it.
 */
namespace WELRORA.CondorDevices
{
    #region namespaces

    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using System.Threading;

    using WELRORA.CondorDevices;
    using WELRORA.Lib;
    using WELRORA.UtilsManaged;
    using WELRORA.CondorCommunicationShared;
    using WELRORA.CondorCommunication;
    using WELRORA.CommunicationsManaged;

    #endregion 

    /// <summary>
    /// Builds the head board on the base controller board's channel and command helpers. State
    /// changes are reported through PropertyChanged and the two sensor and unit events.
    /// </summary>
    public class CondorControllerBoardHead : CondorControllerBoard, IHead, IMuInfoSaver, IImageStorageProvider, INotifyPropertyChanged
    {

        #region innerclasses

        /// <summary>
        /// One-byte command codes passed to the base SendCommand overloads, with the member name
        /// used as the command's text label.
        /// </summary>
        public enum Commands : byte
        {
            // 0x00
            HEAD_GET = 0x05,
            HEAD_MUT = 0x06,
            // 0x10
            HEAD_PWM = 0x10,
            HEAD_DIR = 0x12,
            HEAD_SOL = 0x13,
            // 0x20
            HEAD_POS = 0x20,
            HEAD_STS = 0x21,
            // 0x30
            HEAD_I2C = 0x30,
            // 0x50
            HEAD_EEI = 0x50,
            HEAD_EEL = 0x51,
            HEAD_EES = 0x52,
            // 0x70
            HEAD_ERR = 0x70,

            // 0xE0
            CTRL_TYPE = 0xE0,
            CTRL_VERS = 0xE1,
            CTRL_DATE = 0xE2,
            CTRL_ADDR = 0xE3,
        }

        /// <summary>
        /// The byte at index 0 of the HEAD_GET answer is cast straight to this type, so byte values
        /// without a named member are still stored as plain numbers. None (-1) cannot come from a
        /// byte and only marks "not read yet". Other values are compared against
        /// SensorInfo.OptocouplerValue to find a sensor.
        /// </summary>
        public enum EnOptocouplerValues
        {
            None = -1,
            Revolving = 0,
            Pos1 = 1,
            Pos2 = 2,
            unknown03 = 3,
            Pos4 = 4,
            unknown05 = 5,
            unknown06 = 6,
            unknown07 = 7,
            Pos8 = 8,
            unknown09 = 9,
            unknown10 = 10,
            unknown11 = 11,
            unknown12 = 12,
            unknown13 = 13,
            unknown14 = 14,
            NothingMounted = 15
        }

        // head int info:

        public enum V3xHeadInternalMuType
        {
            // Alle TW


            SingleMeasurementUnitType0 = 0,
            SingleMeasurementUnitType1 = 1,

            // Alle RW

            RMU0_WithSolonoidLock = 2,
            RMU1_WithDCMotorLock = 3

        }


        #endregion

        #region constants

        /// <summary>
        /// Fixed number of bytes read at HEAD_TBL_OFFS when loading the head table, whatever size
        /// the parser then consumes. At 8 bytes per request this takes 32 HEAD_EEL commands.
        /// </summary>
        private const int maxSizeHeadTable = 256;
        private const int HEAD_TBL_OFFS = 0;
        /// <summary>
        /// Length read by RetrieveImage. At 8 bytes per HEAD_EEL answer, that is 4096 requests.
        /// </summary>
        public const int HEAD_EEP_SIZE = 32768;

        #endregion constants

        #region events

        /// <summary>
        /// Raised only from the CurrentlyActiveSensor setter, and only when a different reference
        /// is assigned.
        /// </summary>
        public event EventHandler<SensorChangedEventArgs> CurrentlyActiveSensorChanged;
        public event EventHandler<MuChangedEventArgs> MeasurementUnitChanged;

        #endregion

        #region properties

        /// <summary>
        /// Overrides the base class's minimum version value with 122.
        /// </summary>
        public override int MinimumVersion100 => 122;

        #region muFactory

        [XmlIgnore]
        public IMUFactory muFactory { get; set; }

        #endregion muFactory

        #region CurrentlyActiveSensor

        SensorInfo currentlyActiveSensor;


        [XmlIgnore]
        public SensorInfo CurrentlyActiveSensor
        {
            get { return currentlyActiveSensor; }
            set
            {
                // Assigning the same sensor again is a no-op, so subscribers see each change once.
                if (currentlyActiveSensor != value)
                {
                    currentlyActiveSensor = value;

                    OnCurrentlyActiveSensorChanged(new SensorChangedEventArgs(value));
                }
            }
        }

        private void OnCurrentlyActiveSensorChanged(SensorChangedEventArgs e)
        {
            if (CurrentlyActiveSensorChanged != null)
            {
                CurrentlyActiveSensorChanged(this, e);
            }
        }
        #endregion  CurrentlyActiveSensor
        #region currentlyLoadedMeasurementUnit

        /// <summary>
        /// Head table from the last successful load. DetermineCurrentlyActiveSensor and
        /// OptocouplerValueToPositionIndex read its sensorsInfo. It is cleared when the loaded unit
        /// is set to null.
        /// </summary>
        V3xHeadTable v3xHeadTable;
        /// <summary>
        /// Filled by UpdateCurrentlyLoadedMU(V3xHeadTable) before the unit is assigned, because the
        /// CurrentlyLoadedMeasurementUnit setter reads its SerialNumber.
        /// </summary>
        BaseMUInfo muInfo;


        /// <summary>
        /// Serial number of the unit last announced through MeasurementUnitChanged. A reload of the
        /// same head can then skip the event.
        /// </summary>
        string previousMuSerialNumber;

        IMeasurementUnit _currentlyLoadedMeasurementUnit;

        /// <summary>
        /// Set after the head table has been written to the EEPROM. It forces the next unit
        /// assignment to raise MeasurementUnitChanged even when the serial number is unchanged, and
        /// is reset once the event is raised.
        /// </summary>
        bool eepromOverwritten;

        [XmlIgnore]
        public IMeasurementUnit CurrentlyLoadedMeasurementUnit
        {
            get { return _currentlyLoadedMeasurementUnit; }
            set
            {
                if (_currentlyLoadedMeasurementUnit != value)
                {
                    Trace.WriteLine("CurrentlyLoadedMeasurementUnit changed");
                    if (_currentlyLoadedMeasurementUnit != null)
                    {
                        // The previous unit is disposed before it is replaced. Exceptions from
                        // Dispose are only traced, so swapping units always goes on.
                        var disposable = _currentlyLoadedMeasurementUnit as IDisposable;
                        if (disposable != null)
                        {
                            try
                            {
                                disposable.Dispose();
                            }
                            catch (UsbCommunicationException e)
                            {
                                Trace.WriteLine($"{Utils.DescribeExpectedException(e)}");
                            }
                            catch (Exception e)
                            {
                                Trace.WriteLine($"{Utils.DescribeException(e)}");
                            }
                        }
                    }
                    _currentlyLoadedMeasurementUnit = value;
                    string muSerialNumber;
                    // Clearing the unit also drops the head table and unit info, so later position
                    // lookups trace "headtable not yet read" until a new load.
                    if (_currentlyLoadedMeasurementUnit == null)
                    {
                        v3xHeadTable = null;
                        muInfo = null;
                        muSerialNumber = null;
                    }
                    else
                    {
                        // The serial number comes from the muInfo field, not from the assigned
                        // object, so muInfo must already describe the new unit.
                        muSerialNumber = muInfo.SerialNumber;
                    }
                    // A re-read of the same head gives the same serial number: no event is raised,
                    // yet the new unit object still replaces and disposes the old one. Going from
                    // serial "A" to null (head removed) differs and raises the event with a null
                    // unit. After an EEPROM save, eepromOverwritten raises it regardless.
                    if ((muSerialNumber != previousMuSerialNumber) || eepromOverwritten)
                    {
                        // Resetting to None means the next status read reporting Off is a real
                        // change. The setter's Off branch then selects the active sensor from the
                        // new unit's table.
                        SolenoidState = EnSolenoidState.None;
                        OnMeasurementUnitChanged(new MuChangedEventArgs(value));
                        previousMuSerialNumber = muSerialNumber;
                        eepromOverwritten = false;
                    }
                    else
                    {
                        Trace.WriteLine("MU's serial number does not differ");
                    }
                }
            }
        }


        /// <summary>
        /// Attaches the unit's error forwarding before notifying subscribers. Exceptions thrown by
        /// subscribers are turned into error messages (ExceptionForUI, ApplicationException) or
        /// traced, so none reach the property setter that raised the event.
        /// </summary>
        protected virtual void OnMeasurementUnitChanged(MuChangedEventArgs e)
        {
            // the idea with using an extra eventhandler (instead of mu.NewErrorMsg += ...) is that we have to do this only once!
            if (e != null)
            {
                IMeasurementUnit mu = e.mu;
                if (mu != null)
                {
                    mu.NewErrorMsg += mu_NewErrorMsg;
                }
            }
            // Copying the delegate to a local means a concurrent unsubscribe cannot null it
            // between the check and the call.
            EventHandler<MuChangedEventArgs> handler = MeasurementUnitChanged;
            if (handler != null)
            {
                try
                {
                    handler(this, e);
                }
                catch (ExceptionForUI uex)
                {
                    OnNewErrorMsg(uex.ErrorMsg);
                }
                catch (ApplicationException appex)
                {
                    OnNewErrorMsg(appex);
                }
                catch (Exception exx) // no idear what to do here, if the user chooses 'continue' we should be able to continue as good as possible ...
                {
                    Trace.WriteLine(Utils.DescribeException(exx));
                }
            }
        }

        #endregion currentlyLoadedMeasurementUnit

        /// <summary>
        /// Forwards a unit's error messages through this board's own OnNewErrorMsg, so listeners
        /// only subscribe to the board.
        /// </summary>
        void mu_NewErrorMsg(object sender, NewErrorMsgEventArgs e)
        {
            OnNewErrorMsg(e);
        }

        #region solenoidState

        /// <summary>
        /// Starts at None so the first status read is always seen as a change.
        /// </summary>
        EnSolenoidState _solenoidState = EnSolenoidState.None;

        [XmlIgnore]
        public EnSolenoidState SolenoidState
        {
            get { return _solenoidState; }
            set
            {
                if (_solenoidState != value)
                {
                    Trace.WriteLine($"{Utils.MkHeader($"SolenoidState = '{_solenoidState}' -> '{value}', OptocouplerValue = '{OptocouplerValue}'")}");
                    _solenoidState = value;
                    OnPropertyChanged("SolenoidState");
                    // Only the transition to Off picks a sensor: it maps the current optocoupler
                    // value to an index, then selects the sensor. For example, optocoupler Pos2
                    // with sensorsInfo[1].OptocouplerValue == 2 gives PositionIndex 1 and
                    // CurrentlyActiveSensor = sensorsInfo[1]. Other states only notify.
                    if (_solenoidState == EnSolenoidState.Off)
                    {
                        PositionIndex = OptocouplerValueToPositionIndex(OptocouplerValue);
                        DetermineCurrentlyActiveSensor();
                    }
                }
            }
        }

        #endregion  solenoidState
        #region solenoid
        bool _solenoid;

        [XmlIgnore]
        public bool Solenoid
        {
            get { return _solenoid; }
            set
            {
                if (_solenoid != value)
                {
                    _solenoid = value;
                    OnPropertyChanged("Solenoid");
                }
            }
        }

        #endregion solenoid
        #region optocouplerValue

        /// <summary>
        /// Starts at None so the first HEAD_GET answer always runs the setter logic.
        /// </summary>
        EnOptocouplerValues _optocouplerValue = EnOptocouplerValues.None;

        [XmlIgnore]
        public EnOptocouplerValues OptocouplerValue
        {
            get { return _optocouplerValue; }
            set
            {
                if (_optocouplerValue != value)
                {
                    Trace.WriteLine($"{Utils.MkHeader("SolenoidState = '" + SolenoidState + "', OptocouplerValue = '" + _optocouplerValue + "' -> '" + value + "'")}");
                    _optocouplerValue = value;
                    OnPropertyChanged("OptocouplerValue");
                    // Revolving does nothing while the head turns. NothingMounted unloads the
                    // unit, disposing it. Any other value loads the EEPROM only if no unit is
                    // loaded yet, so moving between positions of the same head does not reread the
                    // table.
                    switch (_optocouplerValue)
                    {
                        case EnOptocouplerValues.Revolving:
                            break;
                        case EnOptocouplerValues.NothingMounted:
                            CurrentlyLoadedMeasurementUnit = null;
                            break;
                        default:
                            if (CurrentlyLoadedMeasurementUnit == null)
                            {
                                UpdateCurrentlyLoadedMU();
                            }
                            break;
                    }
                }
            }
        }
        #endregion optocouplerValue
        #region positionIndex
        /// <summary>
        /// Index into v3xHeadTable.sensorsInfo. It is null when no table is loaded or no sensor
        /// matches the optocoupler value, and DetermineCurrentlyActiveSensor then leaves the active
        /// sensor as it is.
        /// </summary>
        int? _positionIndex;

        [XmlIgnore]
        public int? PositionIndex
        {
            get { return _positionIndex; }
            set
            {
                if (_positionIndex != value)
                {
                    _positionIndex = value;
                    OnPropertyChanged("PositionIndex");
                }
            }
        }

        #endregion  positionIndex

        #endregion properties

        #region propertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion  propertyChanged

        #region extenral commands (like from web interface)

        /// <summary>
        /// Returns false for HEAD_PWM and HEAD_EEL, the latter sent once per 8 EEPROM bytes (4096
        /// times for a full image). Any other byte, including values without a Commands member,
        /// returns true.
        /// </summary>
        public static bool CommandMayBeLogged(byte b)
        {
            Commands cmd = (Commands)b;
            switch (cmd)
            {
                case Commands.HEAD_PWM:
                case Commands.HEAD_EEL:     // - reading eeprom
                    return false;
                default:
                    break;
            }

            return true;

        }
        #endregion extenral commands

        #region ctor
        /// <summary>
        /// Defaults to bus address 1 and node 0x60 with no channel. With m_channel null,
        /// UpdateControllerBoardHeadState returns at once.
        /// </summary>
        public CondorControllerBoardHead() : this((BusAddress)0x01, 0x60) { }
        public CondorControllerBoardHead(BusAddress a, byte nodeAddress) : this(null, a, nodeAddress, null) { }

        public CondorControllerBoardHead(ICommunicateLikeCondorExtended channel, BusAddress busAddress, byte nodeAddress, string type)
            : base(channel, busAddress, nodeAddress, type)
        {
        }
        #endregion ctor

        #region setup

        /// <summary>
        /// Guards the polling sequences in Initialize and UpdateControllerBoardHeadState. Monitor
        /// locks are reentrant, so the same thread can enter again without blocking. The EEPROM
        /// load and save methods do not take it themselves.
        /// </summary>
        private readonly object syncObject = new LockClass(); 
        internal class LockClass { }

        /// <summary>
        /// Turns the light off, then reads the optocoupler before the status. The head table can
        /// thus load through the OptocouplerValue setter before an Off solenoid state picks the
        /// active sensor from it.
        /// </summary>
        public override void Initialize()
        {
            Utils.DisplayHeader($"{GetType().Name}.{System.Reflection.MethodBase.GetCurrentMethod().Name}");

            // The writable counter is only created when the category already exists on the
            // machine; otherwise CommunicationProblemCounter keeps the value the base class gave
            // it.
            if (PerformanceCounterCategory.Exists("WELRORA"))
            {
                this.CommunicationProblemCounter = new PerformanceCounter("WELRORA", "# communication problems head", "", false);
            }

            bool lockTaken = false;
            try
            {
                Monitor.Enter(syncObject, ref lockTaken);

                SetLight(0);

                UpdateOptocouplerValue();
                UpdateControllerBoardHeadState();

            }
            finally
            {
                // ALWAYS release the lock if it was taken
                if (lockTaken) Monitor.Exit(syncObject);
            }
            Trace.Flush(); // for flushing the buffered log
        }

        #endregion  setup

        #region commands

        /// <summary>
        /// Scales the percentage by the active sensor's MaxLight, rounds it and clamps it to 255.
        /// For example, 50 % with MaxLight 200 gives 100, and 100 % with MaxLight 300 gives 300,
        /// clamped to 255. Zero, negative or no active sensor sends 0.
        /// </summary>
        public void SetLight(double percentage)
        {
            int n = 0;

            if (percentage > 0 && CurrentlyActiveSensor != null)
            {
                n = Math.Min(255, (int)Math.Round(percentage * CurrentlyActiveSensor.MaxLight / 100.0));
            }
            SendCommand(Commands.HEAD_PWM, (byte)n);
        }

        /// <summary>
        /// Waits up to 15 seconds for the head to report the position; the success flag is
        /// discarded here.
        /// </summary>
        public void SelectSensorBySensorInfo(int positionId)
        {
            SelectSensorBySensorInfo(positionId, true);
        }

        /// <summary>
        /// Same read order as Initialize, optocoupler then status, under the shared lock.
        /// SelectSensorBySensorInfo calls it on every poll.
        /// </summary>
        public void UpdateControllerBoardHeadState()
        {
            if (m_channel == null) { return; } // 2020-10-08 added for this case , needed for Unit test windows

            if (ts.TraceVerbose)
            {
                Utils.DisplayHeader($"{GetType().Name}.{System.Reflection.MethodBase.GetCurrentMethod().Name}");
            }

            bool lockTaken = false;
            try
            {
                Monitor.Enter(syncObject, ref lockTaken);

                UpdateOptocouplerValue();
                ReadHeadStatus();
            }
            finally
            {
                // ALWAYS release the lock if it was taken
                if (lockTaken) Monitor.Exit(syncObject);
            }

        }

        /// <summary>
        /// Nominal forces in [20, 400) N get 5 %, all others 10 %, plus 1.5 N for load cells. For
        /// example, 100 N on a load cell gives 5 + 1.5 = 6.5 N, and 500 N gives 50 N. Returns 0
        /// without an active sensor or calibration info.
        /// </summary>
        public double GetOptimalToolProtectionForce()
        {
            if (CurrentlyActiveSensor != null)
            {
                CalibrationInfo ci = CurrentlyActiveSensor.calibrationInfo;
                if (ci != null)
                {
                    double nominalForce = ci.nominalValue; // nominal values are stored in Newton
                    double optimalToolProtectionForce;
                    if (nominalForce >= 20 && nominalForce < 400)
                    {
                        optimalToolProtectionForce = 0.05 * nominalForce; //cf T1704RW15-FA052: 2% would be better, but as for instance cabling (the 10m cable that we are using) is delivering different force values with respect to direction (aka twisting the head along the major axis) ...
                    }
                    else
                    {
                        optimalToolProtectionForce = 0.1 * nominalForce; // cf T1704RW15ES04_230203 
                    }
                    // The field and the property refer to the same sensor object.
                    if (currentlyActiveSensor.SensorType == SensorType.LoadCell)
                    {
                        optimalToolProtectionForce += 1.50; // empirisch vastgesteld: male tip mushroom 10N kost 1.5N protectie-force
                    }

                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "optimalToolProtectionForce = {0:F3} [N] (nominalForce = {1} [N])", optimalToolProtectionForce, nominalForce));

                    return optimalToolProtectionForce;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the sensor's calibrated maximal value unchanged, or 0 without an active sensor
        /// or calibration info.
        /// </summary>
        public double GetOptimalToolProtectionForceDestructiveTest()
        {
            if (CurrentlyActiveSensor != null)
            {
                CalibrationInfo ci = CurrentlyActiveSensor.calibrationInfo;
                if (ci != null)
                {
                    double optimalForceDestructiveTest = ci.maximalValue;
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "GetOptimalToolProtectionForceDestructiveTest = {0:F3} [N] (nominalForce = {1:F3} [N])", optimalForceDestructiveTest, ci.nominalValue));

                    return optimalForceDestructiveTest;
                }
            }
            return 0;
        }
        #endregion commands

        #region IImageStorageProvider

        /// <summary>
        /// Writes the whole image from address 0, one byte per command. It re-initialises EEPROM
        /// access and reads back exactly image.Length bytes, then compares them with
        /// ArraysEqualWithExceptions. A communication failure during the read yields null for the
        /// copy.
        /// </summary>
        public void StoreVerifyImage(byte[] image)
        {
            InitEeprom();
            StoreEEPromImage(0, image);
            InitEeprom();
            byte[] imageCopy = RetrieveEEPromImage(0, image.Length, "image");
            ErrorHandlingUtils.ArraysEqualWithExceptions(image, imageCopy);
        }

        /// <summary>
        /// Reads all 32768 bytes from address 0. Returns null if any 8-byte answer fails.
        /// </summary>
        public byte[] RetrieveImage()
        {
            InitEeprom();
            return RetrieveEEPromImage(0, HEAD_EEP_SIZE, "full image");
        }

        #endregion IImageStorageProvider

        #region IHeadInfoSaver
        // so the eeprom access ist different for machine and head though the same "type" memory is used!

        public BaseMUInfo LoadMuInfoFromDevice()
        {
            // Unlike UpdateCurrentlyLoadedMU, this path does not retry on a CheckSumException.
            V3xHeadTable headTable = LoadHeadTableAndSensorInfoFromDevice();
            if (headTable != null)
            {
                return headTable.GetMUInfo();
            }
            return null;
        }

        /// <summary>
        /// Returns false without touching the EEPROM when the unit info does not convert to a
        /// V3xHeadTable.
        /// </summary>
        public bool SaveVerifyMuInfoToDevice(BaseMUInfo muInfo)
        {
            V3xHeadTable headTable = muInfo.V3xHeadTableFromMUInfo() as V3xHeadTable;
            if (headTable != null)
            {
                SaveVerifyHeadTableAndSensorInfoToDevice(headTable);
                return true;
            }
            return false;
        }

        // head table and sensor information:

        private static TraceSwitch ts = new TraceSwitch("logControllerBoardHead", "");

        /// <summary>
        /// True for every value except None and NothingMounted, Revolving included.
        /// </summary>
        private bool IsHeadLoaded()
        {
            EnOptocouplerValues optocoupler = OptocouplerValue;

            if (optocoupler == EnOptocouplerValues.None || optocoupler == EnOptocouplerValues.NothingMounted)
            { // don't try to read the eeprom if the optocoupler isn't activated!
                return false;
            }
            return true;
        }


        /// <summary>
        /// Allows two attempts in total: the first CheckSumException is retried and the second is
        /// rethrown. Other exceptions propagate immediately.
        /// </summary>
        private V3xHeadTable LoadHeadTableAndSensorInfoFromDeviceWithRetry()
        {
            int retryCounter = 0;
            while (true)
            {
                try
                {
                    return LoadHeadTableAndSensorInfoFromDevice();
                }
                catch (CheckSumException)
                {
                    retryCounter++;
                    if (retryCounter <= 1)
                    {
                        Trace.WriteLine($"Retry nr {retryCounter}");
                        // ok, just retry it for once
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the fixed 256-byte table at offset 0 and parses it. It then fetches one record per
        /// sensor listed in the summaries. Returns null if the table read fails or does not parse,
        /// and returns a partial table after reporting an error when the summaries are missing or
        /// shorter than NrOfSensors.
        /// </summary>
        private V3xHeadTable LoadHeadTableAndSensorInfoFromDevice()
        {
            ReportProgressChange(0, "loading sensor configuration ...");
            InitEeprom();

            byte[] serializedHeadTable;
            serializedHeadTable = RetrieveEEPromImage(HEAD_TBL_OFFS, maxSizeHeadTable, "Measurement Unit");
            if (serializedHeadTable != null)
            {
                int bytesUsed;
                V3xHeadTable headTable = V3xHeadTable.BytesToHeadTable(serializedHeadTable, 0, out bytesUsed);
                if (headTable != null)
                {
                    headTable.sensorsInfo = new List<SensorInfo>();
                    for (int i = 0; i < headTable.NrOfSensors; i++)
                    {
                        // Progress runs from 100/n to 100; with 4 sensors it reports 25, 50, 75
                        // and 100. With zero sensors the loop never runs, so there is no division
                        // by zero.
                        ReportProgressChange((1 + i) * 100 / headTable.NrOfSensors, "loading sensor configuration ...");
                        if (headTable.sensorInfoSummary != null)
                        {
                            if (i < headTable.sensorInfoSummary.Length)
                            {
                                SensorInfoSummaryForHeadTable sensorInfoSummary = headTable.sensorInfoSummary[i];
                                // Skipped summaries add nothing to sensorsInfo, so the list can be
                                // shorter than NrOfSensors and its indexes then no longer match
                                // the summary indexes.
                                if (sensorInfoSummary.Position > 32) // hier kan er iets niet kloppen ...zie 2885 op pagina 81 ..
                                {
                                    // fix the wrong documentation, see TowerProbeFile_AddendumAug2006 
                                    // (i.e. Head Position 0 .. 15  <=> SensorAddress 0x04 .. 0x43)
                                    continue;
                                }
                                else
                                {
                                    // we have 32 sensors at max (i8K = 4sensors, 4k = 32sensors)
                                    byte[] serializedSensorInfo = RetrieveEEPromImage(16384 + sensorInfoSummary.Position * 512, SensorInfo.GetSize(headTable.Version100), $"Sensor no {i}");
                                    // The record was read from 16384 + Position × 512 with
                                    // SensorInfo.GetSize(Version100) bytes; position 3, for
                                    // example, starts at 17920. A failed read skips only this
                                    // sensor.
                                    if (serializedSensorInfo != null)
                                    {
                                        // ok we got it 
                                        SensorInfo newSensor = new SensorInfo();
                                        newSensor.BytesToSensorInfo(serializedSensorInfo, 0, headTable.Version100);
                                        newSensor.AddMissingData();
                                        headTable.sensorsInfo.Add(newSensor);
                                    }
                                }
                            }
                            else
                            {   // out of sync?
                                // Leaving the loop keeps the sensors read so far, and the table is
                                // still returned.
                                Trace.WriteLine($"i = {i}, hTable.sensorInfoSummary.Length = {headTable.sensorInfoSummary.Length}, hTable.NrOfSensors = {headTable.NrOfSensors}");
                                OnNewErrorMsg($"Error reading sensor information (binary format error)");
                                break;
                            }
                        }
                        else
                        {
                            Trace.WriteLine("hTable.sensorInfoSummary = null");
                            OnNewErrorMsg($"Error reading sensor information");
                            break;
                        }
                    }
                    return headTable;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the head table at offset 0, reads back its exact length and compares. It then
        /// writes each sensor record into its 512-byte slot at 16384 + Position × 512 in the latest
        /// format and compares each one. EEPROM access is initialised once for the whole sequence.
        /// Finally it reloads the unit from the in-memory table rather than from the device.
        /// </summary>
        private void SaveVerifyHeadTableAndSensorInfoToDevice(V3xHeadTable hTable)
        {
            Trace.WriteLine($"SaveVerifyHeadTableAndSensorInfoToDevice");

            ReportProgressChange(0, "saving sensor configuration ...");
            InitEeprom();

            // store head table
            byte[] serializedHeadTable = hTable.GetV3xImage();

            // write via eeprom:
            StoreEEPromImage(HEAD_TBL_OFFS, serializedHeadTable);

            byte[] imageCopy = RetrieveEEPromImage(HEAD_TBL_OFFS, serializedHeadTable.Length, "head table");

            ErrorHandlingUtils.ArraysEqualWithExceptions(serializedHeadTable, imageCopy);

            // now store the sensors:
            for (int idx = 0; idx < hTable.NrOfSensors; idx++)
            {
                ReportProgressChange((1 + idx) * 100 / hTable.NrOfSensors, "saving sensor configuration ...");
                // sensorsInfo and sensorInfoSummary are indexed in step up to NrOfSensors, so both
                // need at least that many entries.
                SensorInfo sensorInfo = hTable.sensorsInfo[idx];
                if (sensorInfo != null)
                {
                    SensorInfoSummaryForHeadTable sensorInfoSummary = hTable.sensorInfoSummary[idx];
                    if (sensorInfoSummary != null)
                    {
                        byte[] serializedSensorInfo = sensorInfo.GetBytes(V3xHeadTable.LatestVersion100);

                        StoreEEPromImage(16384 + sensorInfoSummary.Position * 512, serializedSensorInfo);

                        imageCopy = RetrieveEEPromImage(16384 + sensorInfoSummary.Position * 512, serializedSensorInfo.Length, "sensor info");

                        ErrorHandlingUtils.ArraysEqualWithExceptions(serializedSensorInfo, imageCopy);
                    }
                }
            }
            ReportProgressChange(0, "Ready flashing eeprom");
            // Forces MeasurementUnitChanged on the following assignment even though the serial
            // number has not changed.
            eepromOverwritten = true;
            UpdateCurrentlyLoadedMU(hTable);
        }
        #endregion IHeadInfoSaver

        #region private helpers
        /// <summary>
        /// Same as the public overload but returns whether the head reached the position in time.
        /// </summary>
        private bool SelectSensorBySensorInfoAndWait(int positionId)
        {
            return SelectSensorBySensorInfo(positionId, true);
        }

        /// <summary>
        /// Loads the table with one checksum retry. A null table (failed read) ends the call
        /// without changing the unit. EpromNotProgrammedException and CheckSumException are
        /// reported and the code still continues with v3xHeadTable holding its value from before
        /// the attempt. Other ExceptionForUI types are reported by the outer catch, and any other
        /// exception reaches the caller.
        /// </summary>
        private void UpdateCurrentlyLoadedMU()
        {
            Trace.WriteLine($"UpdateCurrentlyLoadedMU");
            if (OptocouplerValue == EnOptocouplerValues.NothingMounted)
            {
                Trace.WriteLine("No head mounted");
                return;
            }
            try
            {
                try
                {
                    v3xHeadTable = LoadHeadTableAndSensorInfoFromDeviceWithRetry();
                    if (v3xHeadTable == null)
                    {
                        // na het crash verhaal 11/12/2009 zorgen dat software niet meer in een LOOP blijft hangen en de CPU overbelast (>100%)
                        Trace.WriteLine($"No head mounted");
                        return;
                    }
                }
                catch (ExceptionForUI uiex)
                {
                    if ((uiex is EpromNotProgrammedException) || (uiex is CheckSumException))
                    {
                        ErrorMsgExtended errorMsgEx = uiex.ErrorMsg;
                        if (errorMsgEx != null)
                        {
                            OnNewErrorMsg(errorMsgEx);
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                UpdateCurrentlyLoadedMU(v3xHeadTable);
            }
            catch (ExceptionForUI uiex)
            {
                ErrorMsgExtended errorMsgEx = uiex.ErrorMsg;
                if (errorMsgEx != null)
                {
                    OnNewErrorMsg(errorMsgEx);
                }
            }
        }

        /// <summary>
        /// Sends the unit type to the board (HEAD_MUT) before building the unit info. Without a
        /// factory, muInfo is updated but no unit is loaded. With a null table, any earlier muInfo
        /// is reused.
        /// </summary>
        private void UpdateCurrentlyLoadedMU(V3xHeadTable hTable)
        {
            if (ts.TraceVerbose)
            {
                Trace.WriteLine($"UpdateCurrentlyLoadedMU");
                Trace.WriteLine($"headTable: {Environment.NewLine}{hTable}{Environment.NewLine}");
            }
            if (hTable != null)
            {
                SetMeasurementUnitType(hTable.v3xMUType);
                muInfo = hTable.GetMUInfo();
            }
            else
            {
                Trace.WriteLine("MU cannot be recognized. Possibly not yet been programmed.");
            }

            if (muInfo != null)
            {
                if (ts.TraceInfo)
                {
                    Trace.WriteLine($"MUInfo: {Environment.NewLine}{muInfo}{Environment.NewLine}");
                }

                if (muFactory != null)
                {
                    // The factory is asked for a new object on each call; the setter compares
                    // references, so even the same head replaces and disposes the previous unit.
                    CurrentlyLoadedMeasurementUnit = muFactory.GetMeasurementUnit(muInfo);
                }
            }
        }

        /// <summary>
        /// The position comparison only traces mismatches. Selection depends solely on
        /// PositionIndex: index 2 with three sensors picks sensorsInfo[2], while null or 3 leaves
        /// the active sensor unchanged.
        /// </summary>
        private void DetermineCurrentlyActiveSensor()
        {
            Trace.WriteLine($"DetermineCurrentlyActiveSensor");
            if (v3xHeadTable != null)
            {
                List<SensorInfo> sensorInfo = v3xHeadTable.sensorsInfo;
                if (sensorInfo != null)
                {
                    SensorInfoSummaryForHeadTable[] sensorInfoSummaries = v3xHeadTable.sensorInfoSummary;
                    if (sensorInfoSummaries != null)
                    {
                        // This check keeps sensorInfoSummary[i] in range inside the comparison
                        // loop.
                        if (sensorInfo.Count <= sensorInfoSummaries.Length)
                        {
                            for (int i = 0; i < sensorInfo.Count; i++)
                            {
                                SensorInfo si = sensorInfo[i];
                                if (si != null && (v3xHeadTable.sensorInfoSummary[i].Position != si.OptocouplerValue))
                                {
                                    Trace.WriteLine("Panic: Position fields differ in " + GetType().Name);
                                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "headTable.sensorInfo[{0}].Position = {1}", i, v3xHeadTable.sensorInfoSummary[i].Position));
                                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "sensorInfo[{0}].Position = {1}", i, sensorInfo[i].OptocouplerValue));
                                }
                            }
                        }
                        else
                        {
                            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Panic: sensorInfo.Count ({0}) > sensorInfoSummaries.Length ({1})", sensorInfo.Count, sensorInfoSummaries.Length));
                        }
                        if ((PositionIndex != null) && PositionIndex >= 0 && PositionIndex < sensorInfo.Count)
                        {
                            // is foutief om via de solenoid state te bepalen of er rotation bezig is!!! 
                            // Als je enkel drie sensors op een 4k hebt mag dit niet werken.
                            CurrentlyActiveSensor = sensorInfo[(int)PositionIndex];
                        }
                    }
                    else
                    {
                        Trace.WriteLine("Panic: No sensorInfoSummaries");
                    }
                }
                else
                {
                    Trace.WriteLine("Panic: No SensorInfo");
                }
            }
        }
        #endregion

        /// <summary>
        /// Sent before each EEPROM load or save sequence.
        /// </summary>
        private void InitEeprom()
        {
            SendCommand(Commands.HEAD_EEI);     // - initializes eeprom programming
        }

        // private helpers:

        /// <summary>
        /// SelectSensorBySensorInfo
        /// </summary>
        /// <param name="positionId"></param>
        /// <returns>false if timeout occurred</returns>
        private bool SelectSensorBySensorInfo(int positionId, bool wait)
        {
            // The position id is cast straight to the optocoupler value, so 4 means Pos4. With
            // wait, it polls every 50 ms, each poll sending HEAD_GET and HEAD_STS under the lock,
            // until the head reports that value or 15 seconds of wall-clock time pass.
            EnOptocouplerValues optocouplerValue = (EnOptocouplerValues)positionId;
            SelectSensorByOptocouplerValue(optocouplerValue);
            System.Diagnostics.Trace.Flush();
            if (wait)
            {
                DateTime timeOut = DateTime.Now + TimeSpan.FromSeconds(15);
                while (true)
                {   // OptocouplerValue was niet up date ...
                    UpdateControllerBoardHeadState();
                    if (OptocouplerValue == optocouplerValue)
                    {
                        return true;
                    }
                    if (DateTime.Now > timeOut)
                    {
                        OnNewErrorMsg("Timeout while revolving");
                        return false; // we stoppen nu met wat we aan het doen waren ...
                    }
                    System.Threading.Thread.Sleep(50);
                }
            }
            return true;

        }

        private void SelectSensorByOptocouplerValue(EnOptocouplerValues optocouplerValue)
        {
            Trace.WriteLine($"SelectSensorByOptocouplerValue('{optocouplerValue}')");
            // Asking for Revolving (0) sends nothing, so a waiting call only succeeds if the head
            // already reports 0 within the timeout.
            if (!(optocouplerValue == EnOptocouplerValues.Revolving))
            { // alleen nuttig als we iets anders zouden willen dan rotation (dat is zeker niet zo) ...
                SendCommand(Commands.HEAD_POS, (byte)optocouplerValue);    // - sets new position
            }
        }



        /// <summary>
        /// Linear search returning the index of the first sensor whose OptocouplerValue matches.
        /// For example, sensors on 1, 2 and 8 with Pos8 give 2. No match raises an error message
        /// and returns null; a missing table or list only traces and returns null.
        /// </summary>
        private int? OptocouplerValueToPositionIndex(EnOptocouplerValues optocouplerValue)
        {
            if (v3xHeadTable != null)
            {
                List<SensorInfo> sis = v3xHeadTable.sensorsInfo;
                if (sis != null)
                {
                    for (int i = 0; i < sis.Count; i++)
                    {
                        SensorInfo si = sis[i];
                        if ((si != null) && (si.OptocouplerValue == (int)optocouplerValue))
                        {
                            return i;
                        }
                    }
                    OnNewErrorMsg(String.Format("The measurement unit's configuration does not reflect that a sensor has been mounted on position '{0}'", optocouplerValue));
                    return null;
                }
            }
            Trace.WriteLine("headtable not yet read");
            return null;
        }

        #region SendCommand
        /// <summary>
        /// Uses byte 2 for the solenoid state and byte 3 as the solenoid flag, which is true when
        /// non-zero. Bytes 0, 1, 4 and 5 only go to the verbose trace, byte 5 cast to
        /// V3xHeadInternalMuType. Indexing expects at least 6 bytes. Setting SolenoidState can
        /// select the active sensor.
        /// </summary>
        private void ReadHeadStatus()
        {
            byte[] ans = SendCommandGetAnswer(Commands.HEAD_STS);
            if (ans != null)
            {
                                        // ans.length == 6

                SolenoidState = (EnSolenoidState)ans[2];
                Solenoid = (ans[3] == 0) ? false : true;

                int src = ans[0];
                int des = ans[1];
                int cur = ans[4];

                V3xHeadInternalMuType mut = (V3xHeadInternalMuType)ans[5];

                if (ts.TraceVerbose)
                {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "src={0}, des={1}, SolenoidState={2}, solenoid={3}, cur={4}, mut={5}", src, des, SolenoidState, Solenoid, cur, mut));
                }
            }
            return;
        }


        /// <summary>
        /// The assignment runs the OptocouplerValue setter, which may load the whole head table
        /// from the EEPROM while the caller holds the lock.
        /// </summary>
        private void UpdateOptocouplerValue()
        {
            byte[] ans = SendCommandGetAnswer(Commands.HEAD_GET);
            if (ans != null)
            {
                if (ts.TraceVerbose)
                {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "OptocouplerValue = 0x{0:X2} = {0}", ans[0]));
                }
                OptocouplerValue = (EnOptocouplerValues)ans[0];
            }
        }

        private void SetMeasurementUnitType(V3xMUType mUType)
        {
            SendCommand(Commands.HEAD_MUT, (byte)mUType);
        }

        /// <summary>
        /// Reads in 8-byte chunks, sending each address as two big-endian bytes, so only the low 16
        /// bits go out. A size that is not a multiple of 8 truncates the last chunk; size 20 takes
        /// 3 requests, the last copying 4 bytes. Any answer that is not exactly 8 bytes aborts with
        /// an error message and null.
        /// </summary>
        private byte[] RetrieveEEPromImage(int address, int size, string msg)
        {
            if (ts.TraceVerbose)
            {
                Trace.WriteLine(GetType().Name + String.Format(CultureInfo.InvariantCulture, ".RetrieveEEPromImage(0x{0} ( = {1,6}), {2})", address.ToString("X4"), address, size));
            }

            byte[] bytes = new byte[size];

            byte[] addr = new byte[2];
            int numBytesRetrieved = 0;
            while (numBytesRetrieved < bytes.Length)
            {
                // Progress is reported every 320 bytes (40 chunks). For the 256-byte head table
                // that is only at 0, since no later offset reaches 320.
                if (numBytesRetrieved % (8 * 40) == 0)
                {
                    ReportProgressChange((100 * numBytesRetrieved) / bytes.Length, $"Reading Eeprom ({msg}) ...");
                }
                addr[0] = (byte)(address >> 8);
                addr[1] = (byte)(address);

                byte[] ans = SendCommandGetAnswer(Commands.HEAD_EEL, addr);
                if (ans == null || ans.Length != 8)
                {
                    OnNewErrorMsg("RetrieveEEPromImage: Communication problem");
                    return null;
                }
                for (int i = 0; i < 8; i++)
                {
                    if (numBytesRetrieved + i >= size) { break; }
                    bytes[numBytesRetrieved + i] = ans[i];
                }
                numBytesRetrieved += 8;
                address += 8;
            }
            ReportProgressChange(0, "Eeprom read");
            return bytes;
        }

        /// <summary>
        /// Sends one HEAD_EES command per byte with the address high byte, low byte and data byte.
        /// Progress is reported every 160 bytes: 256 bytes report 0 % and then (100 × 160) / 256 =
        /// 62 %. There is no read-back here; callers compare. An empty array sends nothing.
        /// </summary>
        private void StoreEEPromImage(int address, byte[] bytes)
        {
            Trace.WriteLine(GetType().Name + String.Format(CultureInfo.InvariantCulture, ".StoreEEPromImage(0x{0:X4} ( = {0,6}), {1} bytes)", address, bytes.Length));
            byte[] buffer = new byte[3];
            for (int numBytesStored = 0; numBytesStored < bytes.Length; numBytesStored++)
            {
                if (numBytesStored % (8 * 20) == 0)
                {
                    ReportProgressChange((100 * numBytesStored) / bytes.Length, "Writing Eeprom ...");
                }
                buffer[0] = (byte)(address >> 8);
                buffer[1] = (byte)(address & 0xFF);
                buffer[2] = bytes[numBytesStored];
                SendCommand(Commands.HEAD_EES, buffer);

                address++;
            }
            ReportProgressChange(0, "Eeprom written");
        }

        /// <summary>
        /// Copies the delegate locally before the null check so an unsubscribe between check and
        /// call cannot cause a null call.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// These wrappers pass the command byte and its member name to the base class overloads.
        /// </summary>
        private void SendCommand(Commands cmd)
        {
            SendCommand((byte)cmd, cmd.ToString());
        }

        private void SendCommand(Commands cmd, byte b)
        {
            SendCommand((byte)cmd, cmd.ToString(), new byte[] { b });
        }

        private byte[] SendCommandGetAnswer(Commands cmd)
        {
            return SendCommandGetAnswer((byte)cmd, cmd.ToString(), true);
        }

        private byte[] SendCommandGetAnswer(Commands cmd, byte[] data)
        {
            return SendCommandGetAnswer((byte)cmd, cmd.ToString(), data, true);
        }

        private void SendCommand(Commands cmd, byte[] data)
        {
            SendCommand((byte)cmd, cmd.ToString(), data);
        }

        #endregion SendCommand

        /// <summary>
        /// On explicit disposal, turns the light off before calling the base Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SetLight(0);
            }
            base.Dispose(disposing);
        }
    }
}
