/*
 * Drives a measurement unit's eeproms over the command link, and stores and restores the unit's
 * XML configuration. Each command is a byte list that starts with the MU command group, the
 * command and the chip, and goes out through SendData. The *Sync wrappers pass a send action to
 * SendCommandSync along with waitReadyEeprom. They then read the reply that the event handlers in
 * the other partial file stored in eepromConfig, eepromData or eepromStored. WriteMemoryArea and
 * ReadMemoryArea build on these wrappers: they first query the chip's configuration, then loop
 * over store or retrieve requests until the whole buffer has been moved.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.MeasurementUnitInterface;
using WELRORA.ImageStoreImpl;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.BaseClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;

namespace WELRORA.CondorSigma
{
    public abstract partial class BaseMUWithEeproms : BaseMUWithTypeInfo, IDeviceWithCommandsForFlashingEeprom, IXmlSerializableConfiguration, INameProvider, IXmlSerializable, ISupportsReportConfiguration
    {
        #region global definitions

        /// <summary>
        /// Set by the eeprom event handlers once a reply has been stored in its field, and waited
        /// on by SendCommandSync in the *Sync wrappers; null until
        /// ThingsToDoWhenObjectIsCompletelyConstructed runs and again after Dispose.
        /// </summary>
        private EventWaitHandle waitReadyEeprom;  // sync

        private EventWaitHandle waitReadySoftwareVersion;  // sync

        /// <summary>
        /// Timeout, in seconds, that every eeprom *Sync wrapper passes to SendCommandSync.
        /// </summary>
        private readonly double timeOutForSimpleCommands = 3; // sec

        /// <summary>
        /// Lock held by FlushEepromData around the serial-number write and the push, so that
        /// sequence runs as one unit against the front end.
        /// </summary>
        public object syncObjectFECommunication { get; private set; } = new LockClass();

        /// <summary>
        /// Records which of PushEepromData, PushSectionEepromData or RebuildCache was sent most
        /// recently; it is set right after SendData returns.
        /// </summary>
        protected commandGroupMU lastOperationOnEeprom;

        private bool _disposed;

        #endregion



        #region constructors

        protected BaseMUWithEeproms()
        {
        }

        protected BaseMUWithEeproms(IDataSender dataSender)
            : base(dataSender)
        {
        }

        #endregion

        /// <summary>
        /// Both wait handles are created here rather than in the constructors and start unsignaled.
        /// Until then the handlers' null checks skip Set, so replies that arrive earlier signal
        /// nobody.
        /// </summary>
        protected override void ThingsToDoWhenObjectIsCompletelyConstructed()
        {
            base.ThingsToDoWhenObjectIsCompletelyConstructed();

            waitReadyEeprom = new ManualResetEvent(false);
            waitReadySoftwareVersion = new ManualResetEvent(false);
        }

        public const string GenericRootElementName = "MeasurementUnit";

        private string _serialNumber;
        /// <summary>
        /// Serial number of current FE 
        /// </summary>
        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                _serialNumber = value;
                OnPropertyChanged("SerialNumber");
            }
        }

        protected List<ImageStoreImpl.ImageStoreImpl> imageStores; //FE can have more than one eeprom. It's agregate of storage for all eeproms.

        /// <summary>
        /// Flag showing that an operation was performaned on eeprom, flush will be needed to sync eeprom with memory
        /// </summary>
        public bool ConfigIsDirty { get; protected set;  }

        #region Send command

        public abstract void SendCommandMUPushEepromDataSync(MuChip chip);
        public abstract void SendCommandMUPushSectionEepromDataSync(MuChip chip, uint destinationAddress, uint n);

        #endregion

        #region EEPROM Callbacks

        /// <summary>
        /// Most recent reply of each kind, replaced as a whole by each incoming event. A *Sync
        /// wrapper reads the one its command produced after the wait returns, so concurrent
        /// commands would overwrite each other's replies.
        /// </summary>
        EepromConfig eepromConfig;
        EepromData eepromData;
        EepromStored eepromStored;

        #endregion

        #region Send command EEPROM

        /// <summary>
        /// Sends the command and returns at once without waiting; the matching EepromCleared event
        /// is only logged.
        /// </summary>
        public void SendCommandMUClearEeprom(MuChip chip)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), chip));
            List<byte> bytes = new List<byte>() { (byte)commandGroups.MU, (byte)commandGroupMU.ClearEeprom, (byte)chip };
            SendData(bytes);
        }

        private void SendCommandMUGetEepromConfig(MuChip chip)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), chip));
            List<byte> bytes = new List<byte>() { (byte)commandGroups.MU, (byte)commandGroupMU.GetEepromConfig, (byte)chip };
            SendData(bytes);
        }

        /// <summary>
        /// Packet layout: group, command, chip, destAddress, n, then n bytes copied from data
        /// starting at sourceAddress.
        /// </summary>
        private void SendCommandMUStoreEepromData(MuChip chip, uint sourceAddress, uint destAddress, uint n, byte[] data)
        {
            if (tsMuCommunication.TraceVerbose)
            {
                LogSend(string.Format("{0}({1}, sourceAddress = {2}, destAddress = {3}, n = {4}, data.Length = {5})",
                    Utils45.GetNameOfCallingFunction(), chip,
                    sourceAddress, destAddress, n, data.Length));
            }

            // Rejects a slice that runs past the array, e.g. sourceAddress 50 with n 20 on a
            // 60-byte array, and rejects an empty store, before anything is sent.
            if (sourceAddress + n > data.Length)
                throw new EepromException(string.Format("Attempt to store {0} [bytes] from address {1} from array of size {2})",
                    n, sourceAddress, data.Length),
                    ApplicationErrorsStorage.ERR_EEPROM_INVALID_ARGS);

            if (n == 0)
                throw new EepromException("Attempt to store 0 [bytes]",
                    ApplicationErrorsStorage.ERR_EEPROM_INVALID_ARGS);

            List<byte> bytes = new List<byte>() { (byte)commandGroups.MU, (byte)commandGroupMU.StoreEepromData, (byte)chip };
            bytes.AddRange(TesterBitConverter.GetBytes(destAddress));
            bytes.AddRange(TesterBitConverter.GetBytes(n));
            for (int i = 0; i < n; ++i)
            {
                bytes.Add(data[sourceAddress + i]);
            }

            SendData(bytes);
        }

        /// <summary>
        /// The argument order on the wire is n then destAddress, the reverse of the store command.
        /// </summary>
        void SendCommandMURetrieveEepromData(MuChip chip, uint n, uint destAddress)
        {
            if (tsMuCommunication.TraceVerbose)
            {
                LogSend(string.Format("{0}({1}, n = {2}, destAddress = {3})",
                    Utils45.GetNameOfCallingFunction(), chip, n, destAddress));
            }

            List<byte> bytes = new List<byte>() { (byte)commandGroups.MU, (byte)commandGroupMU.RetrieveEepromData, (byte)chip };
            bytes.AddRange(TesterBitConverter.GetBytes(n));
            bytes.AddRange(TesterBitConverter.GetBytes(destAddress));

            SendData(bytes);
        }

        /// <summary>
        /// Fire-and-forget push of the whole chip; the abstract *Sync variants are left to derived
        /// classes.
        /// </summary>
        protected void SendCommandMUPushEepromData(MuChip chip)
        {
            LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), chip));

            List<byte> bytes = new List<byte>() { (byte)commandGroups.MU, (byte)commandGroupMU.PushEepromData, (byte)chip };
            SendData(bytes);

            lastOperationOnEeprom = commandGroupMU.PushEepromData;
        }

        protected void SendCommandMUPushSectionEepromData(MuChip chip, uint destinationAddress, uint n)
        {
            LogSend(string.Format("{0}({1}, {2}, {3})", Utils45.GetNameOfCallingFunction(), chip, destinationAddress, n));

            List<byte> bytes = new List<byte>() { (byte)commandGroups.MU, (byte)commandGroupMU.PushSectionEepromData, (byte)chip };
            bytes.AddRange(TesterBitConverter.GetBytes(destinationAddress));
            bytes.AddRange(TesterBitConverter.GetBytes(n));
            SendData(bytes);

            lastOperationOnEeprom = commandGroupMU.PushSectionEepromData;
        }

        protected void SendCommandMURebuildCache(MuChip chip)
        {
            LogSend(Utils45.GetNameOfCallingFunction());

            List<byte> bytes = new List<byte>() { (byte)commandGroups.MU, (byte)commandGroupMU.RebuildCache, (byte)chip };
            SendData(bytes);

            lastOperationOnEeprom = commandGroupMU.RebuildCache;
        }
        #endregion

        #region Send Commands Sync

        /// <summary>
        /// Requests the chip's eeprom configuration and blocks until HandleMUEventEepromConfig has
        /// filled eepromConfig and set waitReadyEeprom, or the timeout expires.
        /// </summary>
        private void SendCommandEepromConfigSync(MuChip chip)
        {
            string description = string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), chip);

            SendCommandSync(() =>
            {
                SendCommandMUGetEepromConfig(chip);
            },
                description, waitReadyEeprom, "waitReadyEeprom",
                timeOutForSimpleCommands, tsMuCommunication.TraceVerbose, 2, true);
        }

        /// <summary>
        /// The values come from eepromConfig, so maxNrOfBytesToSendInOnePackage is already the
        /// decremented and clamped value, not the raw figure the device reported.
        /// </summary>
        private void SendCommandEepromConfigSync(MuChip chip, out uint size, out uint totallyStored, out uint maxNrOfBytesToSendInOnePackage, out byte byteValueWhenNotInitialized)
        {
            SendCommandEepromConfigSync(chip);
            size = eepromConfig.size;
            totallyStored = eepromConfig.totallyStored;
            maxNrOfBytesToSendInOnePackage = eepromConfig.maxNrOfBytesToSendInOnePackage;
            byteValueWhenNotInitialized = eepromConfig.byteValueWhenNotInitialized;
        }

        private void SendCommandRetrieveEepromDataSync(MuChip chip, uint n, uint destAddress)
        {
            string description = string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), chip);

            SendCommandSync(() =>
            {
                SendCommandMURetrieveEepromData(chip, n, destAddress);
            },
            description, waitReadyEeprom, "waitReadyEeprom",
                timeOutForSimpleCommands, tsMuCommunication.TraceVerbose, 2, true);
        }

        /// <summary>
        /// data is the shared receive buffer from the event, not a copy; the requested bytes start
        /// at index i and nRead of them are valid, which may be fewer than n.
        /// </summary>
        private void SendCommandRetrieveEepromDataSync(MuChip chip, uint n, uint destAddress, out byte[] data, out int i, out uint nRead)
        {
            SendCommandRetrieveEepromDataSync(chip, n, destAddress);

            data = eepromData.data;
            i = eepromData.i;
            nRead = eepromData.n;
        }

        private void SendCommandStoreEepromDataSync(MuChip chip, uint sourceAddress, uint destAddress, uint n, byte[] data)
        {
            string description = string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), chip);

            SendCommandSync(() =>
            {
                SendCommandMUStoreEepromData(chip, sourceAddress, destAddress, n, data);
            },
            description, waitReadyEeprom, "waitReadyEeprom",
            timeOutForSimpleCommands, tsMuCommunication.TraceVerbose, 2, true);
        }

        /// <summary>
        /// stored is the count the device accepted for this request, and the caller advances by
        /// that count.
        /// </summary>
        private void SendCommandStoreEepromDataSync(MuChip chip, uint sourceAddress, uint destAddress, uint n, byte[] data, out uint size, out uint stored)
        {
            SendCommandStoreEepromDataSync(chip, sourceAddress, destAddress, n, data);

            size = eepromStored.size;
            stored = eepromStored.stored;
        }

        #endregion

        #region IXMLSerializable Members

        private static readonly TraceSwitch tsMuConfiguration = new TraceSwitch("logMuConfiguration", "");

        #endregion

        #region Configuration

        /// <summary>
        /// Glob matching every file name that SuggestFilename can produce, e.g.
        /// "MU_*.muconfig.xml".
        /// </summary>
        public string DeletePattern
        {
            get { return prefix + "*" + extensionMu; }
        }

        const string prefix = "MU_";
        protected const string extensionMu = ".muconfig.xml";

        /// <summary>
        /// For a serial number that mkValidFileName leaves unchanged, "12345678" gives
        /// "MU_12345678.muconfig.xml".
        /// </summary>
        public string SuggestFilename()
        {
            return prefix + Utils.mkValidFileName(SerialNumber) + extensionMu;
        }

        /// <summary>
        /// Fallback path: first decodes the bytes to text with TesterBitConverter, then parses that
        /// text as XML.
        /// </summary>
        void SetConfigFromBytesUsingXmlString(byte[] bytes)
        {
            string configXml = TesterBitConverter.ByteArrayToString(bytes);
            Trace.WriteLineIf(tsMuConfiguration.TraceVerbose, String.Format("Configuration = '{0}'", configXml));

            using (StringReader sr = new StringReader(configXml))
            {
                using (XmlReader reader = XmlReader.Create(sr))
                {
                    // Set around ReadXml so that overrides can tell a restore from the device
                    // apart from an ordinary load.
                    restoreMachineConfigInProgress = true;
                    ReadXml(reader);
                    restoreMachineConfigInProgress = false;
                }
            }
        }

        /// <summary>
        /// First attempt: XmlReader reads the raw bytes and detects their encoding itself.
        /// </summary>
        void SetConfigFromBytesUsingMemoryStream(byte[] bytes)
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    restoreMachineConfigInProgress = true;
                    ReadXml(reader);
                    restoreMachineConfigInProgress = false;
                }
            }
        }

        /// <summary>
        /// Tries the byte-stream parse first. On an XmlException it tries again through the string
        /// decoding. A null array clears SerialNumber instead of parsing anything.
        /// </summary>
        public void SetConfigFromBytes(byte[] bytes)
        {
            if (bytes != null)
            {
                try
                {
                    SetConfigFromBytesUsingMemoryStream(bytes);
                }
                catch (XmlException xE)
                {
                    Utils.HandleExpectedException(xE);
                    System.Diagnostics.Trace.WriteLine("Fallback to read xml string");
                    SetConfigFromBytesUsingXmlString(bytes);
                }

            }
            else
            {
                SerialNumber = "";
            }
        }

        protected bool restoreMachineConfigInProgress;
        protected bool writeConfigForStorageInMachineInProgress;

        /// <summary>
        /// The flag lets WriteXml overrides change their output when the result is meant for
        /// storage on the device. The root element is GenericRootElementName.
        /// </summary>
        public byte[] GetConfigAsBytes()
        {
            writeConfigForStorageInMachineInProgress = true;
            byte[] bytes = XmlUtils.XmlWriteWithTypeInfoToByteArray(GenericRootElementName, this);
            writeConfigForStorageInMachineInProgress = false;

            return bytes;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public virtual void ReadXml(XmlReader reader)
        {
        }

        /// <summary>
        /// The base part writes only the version of the assembly that holds the runtime type, so
        /// each subclass's version is recorded; overrides add their own elements.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("AssemblyVersion", Assembly.GetAssembly(GetType()).GetName().Version.ToString());
        }

        #endregion

        #region Serial Number Handling

        /// <summary>
        /// No-op by default; FlushEepromData calls it for every chip except the configuration
        /// eeprom, so an override decides which serial number is written before the push.
        /// </summary>
        protected virtual void FlashSerialNumber(MuChip chip) // overload this method to handle serial number if needed
        {
        }

        /// <summary>
        /// Placeholder built from the chip's byte value, e.g. chip value 3 gives "XXXXXX03".
        /// </summary>
        private static string MuChipToFakeSerialNumber(MuChip chip)
        {
            return "XXXXXX" + string.Format("{0:D2}", (byte)chip);
        }

        /// <summary>
        /// Returns a string of exactly sizeSerialNumber characters when the input is usable. Null,
        /// empty and overlong inputs are reported and replaced by the chip's placeholder.
        /// </summary>
        private static string SanitizeSerialNumber(MuChip chip, string serialNumber)
        {
            if (serialNumber == null)
            {
                var ex = new SerialNumberFormatException ("Serial number = null");
	            Utils.ReportError(ex);
                return MuChipToFakeSerialNumber(chip);
            }

            if (serialNumber.Length == SensorConstants.sizeSerialNumber)
                return serialNumber;

            if (serialNumber.Length < 1)
            {
                var ex = new SerialNumberFormatException(string.Format("Length too small ({0})", serialNumber.Length));
	            Utils.ReportError(ex);
                return MuChipToFakeSerialNumber(chip);
            }

            if (serialNumber.Length > SensorConstants.sizeSerialNumber)
            {
                var ex = new SerialNumberFormatException(string.Format("Length too large ({0})", serialNumber.Length));
	            Utils.ReportError(ex);
                return MuChipToFakeSerialNumber(chip);
            }


            // A leading "s" or "S" takes the branch that pads to one less than the full length and
            // puts "S" in front.
            if (serialNumber.Substring(0, 1).ToUpper() == "S")
                return "S" + serialNumber.PadLeft(SensorConstants.sizeSerialNumber - 1, '0');

            // Otherwise pads with leading zeros; with a size of 8, "123" would become "00000123".
            return serialNumber.PadLeft(SensorConstants.sizeSerialNumber, '0');
        }

        /// <summary>
        /// Sanitizes the value and encodes it with TesterBitConverter.encoding. It then writes it
        /// in a single store request at offsetToSerialNumber, from source index 0. It does not
        /// push, so it changes only the device's working copy until a push follows.
        /// </summary>
        protected void FlashSerialNumber(MuChip chip, string serialNumber)
        {
            Trace.WriteLine(Utils.Timestamp + String.Format(" {0}({1}, '{2}')", Utils.GetFunctionCallDescription(this,
                Utils45.GetNameOfCallingFunction()), chip, serialNumber));

            serialNumber = SanitizeSerialNumber(chip, serialNumber);

            byte[] asciiBytes = TesterBitConverter.encoding.GetBytes(serialNumber);

            SendCommandStoreEepromDataSync(chip, 0, (uint)SensorConstants.offsetToSerialNumber, (uint)asciiBytes.Length, asciiBytes);
            Utils.ReportProgress(0, String.Format("Stored serial number '{0}' to {1}", serialNumber, GetFriendlyName(chip)));

        }

        /// <summary>
        /// While non-null, HandleMUEventEepromData copies incoming bytes here instead of into the
        /// image store; FlashGetSerialNumber sets it only for the length of one retrieve.
        /// </summary>
        byte[] serialNumberBytes = null;
        /// <summary>
        /// Decodes the buffer with the same encoding used when writing, so a reply shorter than
        /// sizeSerialNumber leaves zero bytes at the end of the string.
        /// </summary>
        protected string FlashGetSerialNumber(MuChip chip)
        {
            serialNumberBytes = new byte[SensorConstants.sizeSerialNumber];
            SendCommandRetrieveEepromDataSync(chip, (uint)SensorConstants.sizeSerialNumber, (uint)SensorConstants.offsetToSerialNumber);
            string serialNumber = TesterBitConverter.encoding.GetString(serialNumberBytes);
            serialNumberBytes = null;
            return serialNumber;
        }

        #endregion

        #region IDeviceWithCommandsForFlashingEeprom implementation

        /// <summary>
        /// These interface entry points narrow the int to a byte before casting it to MuChip, so
        /// only the low 8 bits of chip are used.
        /// </summary>
        public void ClearEeprom(int chip)
        {
            SendCommandMUClearEeprom((MuChip)(byte)chip);
        }
        
        public void GetEepromConfig(int chip)
        {
            SendCommandEepromConfigSync((MuChip)(byte)chip);
        }
        
        public void RetrieveEepromData(int chip, uint n, uint destAddress)
        {
            SendCommandRetrieveEepromDataSync((MuChip)(byte)chip, n, destAddress);
        }

        public void StoreEepromData(int chip, uint sourceAddress, uint destAddress, uint n, byte[] data)
        {
            SendCommandStoreEepromDataSync((MuChip)(byte)chip, sourceAddress, destAddress, n, data);
        }

        // command to be used after finishing writing into internal memory of FPGA but before resetting the device
        public void FlushEepromData(int chip, uint destinationAddress, uint n)
        {
            // The configuration eeprom is skipped entirely, but ConfigIsDirty is still cleared for
            // it.
            MuChip chip0 = (MuChip)(byte)chip;

            if (chip0 != MuChip.EepromAssignedToMuConfiguration)
            {
                lock (syncObjectFECommunication)
                {
                    FlashSerialNumber(chip0);

                    // Compares the clock with the fixed buildTimePushSectionEepromData value:
                    // before that point it pushes the whole chip, afterwards only the given
                    // section.
                    if (DateTime.Now < buildTimePushSectionEepromData)
                    {
                        SendCommandMUPushEepromDataSync(chip0);
                    }
                    else
                    {
                        SendCommandMUPushSectionEepromDataSync(chip0, destinationAddress, n);
                    }
                }
            }

            this.ConfigIsDirty = false;
        }


        readonly DateTime buildTimePushSectionEepromData = new DateTime(2012, 8, 28);

        #endregion


        #region Dispose

        /// <summary>
        /// Disposes the wait handles once and sets them to null, so any later reply skips Set
        /// through the handlers' null checks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            if (disposing)
            {
                if (waitReadyEeprom != null)
                {
                    waitReadyEeprom.Dispose();
                    waitReadyEeprom = null;
                }
                if (waitReadySoftwareVersion != null)
                {
                    waitReadySoftwareVersion.Dispose();
                    waitReadySoftwareVersion = null;
                }
            }
            _disposed = true;
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Int32.TryParse accepts only numeric text, so placeholders such as "XXXXXX03" or values
        /// starting with "S" are reported as format errors. Problems are reported, not thrown.
        /// </summary>
        public virtual void SanityCheck()
        {
            if (String.IsNullOrEmpty(SerialNumber))
            {
                Utils.ReportError(new SanityException("The RMU does not have a serial number", SanityExceptionErrors.NO_SERIAL_NUMBER));
            }
            else
            {
                int n;

                if (!Int32.TryParse(SerialNumber, out n))
                {
                    Utils.ReportError(new SanityException(string.Format("The RMU's serial number ('{0}') does not look like a good serial number (should be 8 digits, no alphabetic characters)",SerialNumber),    SanityExceptionErrors.FORMAT_OF_SERIAL_ERROR));
                }
            }
        }

        public virtual void ReportConfiguration(XmlWriter writer)
        {
            writer.WriteElementString("SerialNumber", SerialNumber);
        }

        #region Utility Method

        protected static string GetFriendlyName(MuChip chip)
        {
            switch (chip)
            {
                case MuChip.EepromAssignedToMuConfiguration:
                    return "Eeprom configuration measurement unit";

                case MuChip.EepromSensor0:
                case MuChip.EepromSensor1:
                case MuChip.EepromSensor2:
                case MuChip.EepromSensor3:
                case MuChip.EepromSensor4:
                case MuChip.EepromSensor5:
                    // Gives a 1-based sensor number: EepromSensor0 is "Eeprom sensor 1", and
                    // EepromSensor5 is "Eeprom sensor 6".
                    return string.Format("Eeprom sensor {0}", (byte)((byte)chip - (byte)MuChip.EepromSensor0 + 1));
                default:
                    return chip.ToString();
            }
        }

        /// <summary>
        /// Only the six sensor chips map to a SensorId; any other chip, including the configuration
        /// eeprom, throws.
        /// </summary>
        private static WELRORA.MeasurementUnitInterface.SensorId MuChipToSensorId(MuChip muChip)
        {
            switch (muChip)
            {
                case MuChip.EepromSensor0:
                    return SensorId.SENSOR0;
                case MuChip.EepromSensor1:
                    return SensorId.SENSOR1;
                case MuChip.EepromSensor2:
                    return SensorId.SENSOR2;
                case MuChip.EepromSensor3:
                    return SensorId.SENSOR3;
                case MuChip.EepromSensor4:
                    return SensorId.SENSOR4;
                case MuChip.EepromSensor5:
                    return SensorId.SENSOR5;
                default:
                    throw new EepromException(string.Format("Cannot map {0} to a sensorId", muChip), ApplicationErrorsStorage.ERR_EEPROM_COULD_NOT_MAP_SENSOR_ID);
            }
        }

        protected static MuChip SensorIdToMuChip(SensorId sensorId)
        {
            // Assumes the sensor and chip enums are contiguous in the same order, so SENSOR0 maps
            // to EepromSensor0. A sensorId below SENSOR0 wraps through the byte cast.
            return IndexToMuChip((byte)((int)sensorId - (int)SensorId.SENSOR0));
        }

        public static MuChip IndexToMuChip(int index)
        {
            // Index 0 gives EepromSensor0. There is no range check, so an out-of-range index
            // produces an undefined MuChip value.
            return (MuChip)((byte)((byte)MuChip.EepromSensor0 + (byte)index));
        }


        #endregion

        /// <summary>
        /// Always writes from address 0 and pushes the whole chip afterwards. The chunk size comes
        /// from the chip's configuration, so the config query must come first.
        /// </summary>
        protected void WriteMemoryArea(MuChip chip, byte[] data)
        {
            int startAddress = 0;
            
            uint size, totallyStored, maxNrOfBytesToSendInOnePackage;
            byte byteValueWhenNotInitialized;
            SendCommandEepromConfigSync(chip,
                out size, out totallyStored, out maxNrOfBytesToSendInOnePackage, out byteValueWhenNotInitialized);

            uint storedPrev = 0;
            while (storedPrev < data.Length)
            {
                uint n = (uint)data.Length - storedPrev;
                // With 120 bytes and a limit of 52, the requests carry 52, 52 and 16 bytes to
                // destinations 0, 52 and 104.
                if (n > maxNrOfBytesToSendInOnePackage)
                  n = maxNrOfBytesToSendInOnePackage;

                uint sourceAddress = storedPrev;
                uint destinationAddress = (uint)startAddress + storedPrev;

                uint stored;

                SendCommandStoreEepromDataSync(chip,
                    sourceAddress, destinationAddress, n, data,
                    out size, out stored);

                // A zero count would leave storedPrev unchanged and loop forever, so it throws
                // instead.
                if (stored == 0)
                    throw new EepromException("SendCommandStoreEepromDataSync could not store", ApplicationErrorsStorage.ERR_EEPROM_STORE_FAILED);

                // Advances by what the device accepted, not by n, so a partly accepted chunk
                // resumes at the first byte that was not stored.
                storedPrev += stored;
            }

            SendCommandMUPushEepromDataSync(chip);
        }

        /// <summary>
        /// Reads the whole chip from address 0 into a buffer sized by the configured eeprom size.
        /// Each request asks for everything that is still missing, and the device decides how much
        /// it returns.
        /// </summary>
        protected byte[] ReadMemoryArea(MuChip chip)
        {
            int startAddress = 0; 
            
            uint size, totallyStored, maxNrOfBytesToSendInOnePackage;
            byte byteValueWhenNotInitialized;
            SendCommandEepromConfigSync(chip,
                out size, out totallyStored, out maxNrOfBytesToSendInOnePackage, out byteValueWhenNotInitialized);

            uint readPrev = 0;
            byte[] data = new byte[size];
            while (readPrev < data.Length)
            {
                uint n = (uint)(data.Length - readPrev);
                uint destAddress = (uint)startAddress + readPrev;

                byte[] returnedData;
                int i;
                uint nRead;
                SendCommandRetrieveEepromDataSync(chip,
                    n, destAddress, out returnedData, out i, out nRead);

                // A zero count would never advance readPrev, so it throws instead.
                if (nRead == 0)
                    throw new EepromException("SendCommandRetrieveEepromDataSync could not retrieve", ApplicationErrorsStorage.ERR_EEPROM_RETRIEVE_FAILED);

                // Copies out of the shared receive buffer at the reply's offset i, because that
                // buffer can hold other data around this reply.
                Buffer.BlockCopy(returnedData, i, data, (int)readPrev, (int)nRead);
                readPrev += nRead;
            }

            return data;
        }

        /// <summary>
        /// Writes a range starting at startAddress. Unlike the whole-chip overload it does not push
        /// afterwards.
        /// </summary>
        protected void WriteMemoryArea(MuChip chip, int startAddress, byte[] data)
        {
            uint size, totallyStored, maxNrOfBytesToSendInOnePackage;
            byte byteValueWhenNotInitialized;
            SendCommandConfigurationGetEepromConfigSync(chip,
                out size, out totallyStored, out maxNrOfBytesToSendInOnePackage, out byteValueWhenNotInitialized);
            // The whole range must fit inside the eeprom reported by the configuration.
            Trace.Assert(size >= startAddress + data.Length);

            uint storedPrev = 0;
            while (storedPrev < data.Length)
            {
                uint n = (uint)data.Length - storedPrev;
                if (n > maxNrOfBytesToSendInOnePackage)
                    n = maxNrOfBytesToSendInOnePackage;

                uint sourceAddress = storedPrev;
                uint destinationAddress = (uint)startAddress + storedPrev;

                uint stored;

                SendCommandConfigurationStoreEepromDataSync(chip,
                    sourceAddress, destinationAddress, n, data, out size, out stored);

                storedPrev += stored;
            }
        }

        /// <summary>
        /// Reads nBytes starting at startAddress; the range must lie within the reported eeprom
        /// size.
        /// </summary>
        protected byte[] ReadMemoryArea(MuChip chip, int startAddress, int nBytes)
        {
            uint size, totallyStored, maxNrOfBytesToSendInOnePackage;
            byte byteValueWhenNotInitialized;
            SendCommandConfigurationGetEepromConfigSync(chip,
                out size, out totallyStored, out maxNrOfBytesToSendInOnePackage, out byteValueWhenNotInitialized);
            Trace.Assert(size >= startAddress + nBytes);

            uint readPrev = 0;
            byte[] data = new byte[nBytes];
            while (readPrev < data.Length)
            {
                uint n = (uint)(data.Length - readPrev);
                uint destAddress = (uint)startAddress + readPrev;

                byte[] returnedData;
                int i;
                uint nRead;
                SendCommandConfigurationRetrieveEepromDataSync(chip,
                    n, destAddress, out returnedData, out i, out nRead);

                Buffer.BlockCopy(returnedData, i, data, (int)readPrev, (int)nRead);
                readPrev += nRead;
            }

            return data;
        }

        private void SendCommandConfigurationGetEepromConfigSync(MuChip chip, out uint size, out uint totallyStored, out uint maxNrOfBytesToSendInOnePackage, out byte byteValueWhenNotInitialized)
        {
            SendCommandEepromConfigSync(chip);
            size = eepromConfig.size;
            totallyStored = eepromConfig.totallyStored;
            maxNrOfBytesToSendInOnePackage = eepromConfig.maxNrOfBytesToSendInOnePackage;
            byteValueWhenNotInitialized = eepromConfig.byteValueWhenNotInitialized;
        }

        /// <summary>
        /// Same as the plain retrieve wrapper, but it also asserts that the reply belongs to the
        /// address that was requested.
        /// </summary>
        private void SendCommandConfigurationRetrieveEepromDataSync(MuChip chip, uint n, uint destAddress, out byte[] data, out int i, out uint nRead)
        {
            SendCommandRetrieveEepromDataSync(chip, n, destAddress);

            Trace.Assert(destAddress == eepromData.destAddress);
            data = eepromData.data;
            i = eepromData.i;
            nRead = eepromData.n;
        }

        private void SendCommandConfigurationStoreEepromDataSync(MuChip chip, uint sourceAddress, uint destAddress, uint n, byte[] data, out uint size, out uint stored)
        {
            SendCommandStoreEepromDataSync(chip, sourceAddress, destAddress, n, data);

            size = eepromStored.size;
            stored = eepromStored.stored;
        }
    }
}
