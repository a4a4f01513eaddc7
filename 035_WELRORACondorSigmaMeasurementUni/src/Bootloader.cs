/*
 * Turns an Intel HEX firmware file into either its raw records or one contiguous memory image, and
 * drives a measurement unit's bootloader to erase, program, CRC-check and start the firmware. Each
 * command is framed with a CRC, SOH/EOT bytes and a two-byte header, then sent, and the sender
 * blocks on a per-command ManualResetEvent. Replies come in through ParseMUEvent, and ParseAnswer
 * stores their results in properties before setting the matching event. ReadCrc therefore gets its
 * value from the shared CRCFromImageStoredInFlash property, not from a return value. Flashing runs
 * Erase, VerifyErased, Program, Verify and JumpToApp in that order, and each step throws on
 * failure.
 */
using System;
using System.IO;
using System.Collections.Generic;
using WELRORA.UtilsManaged;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using WELRORA.CondorSigma;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SigmaInterfaces;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.Bootloader;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    /// <summary>
    /// Bootloader error type whose code is the MuBootloaderErrors value cast to int, always filed
    /// under the CondorSigmaMeasurementUnits category.
    /// </summary>
    [Serializable]
    public class MuBootloaderException : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.CondorSigmaMeasurementUnits;

        public MuBootloaderException(string message, MuBootloaderErrors error) :
            base(message, errorCategory, (int)error)
        {
        }
        public MuBootloaderException(string message, MuBootloaderErrors error, Exception inner) :
            base(message, errorCategory, (int)error, inner)
        {
        }
    }

    /// <summary>
    /// Thrown for problems in the firmware file's name or content, so a handler that catches
    /// MuBootloaderException also catches it.
    /// </summary>
    [Serializable]
    public class HexFormatException : MuBootloaderException
    {
        public HexFormatException(string message, MuBootloaderErrors error) : 
            base(message, error)
        {
        }
        public HexFormatException(string message, MuBootloaderErrors error, Exception inner) : 
            base(message, error, inner)
        {
        }
    }

    /// <summary>
    /// Gives two views of one HEX file: Read returns each record as bytes for sending one by one,
    /// and GetProgramMemory assembles all data records into the address range the device CRC is
    /// computed over.
    /// </summary>
    static class IntelHexFormatReader
    {
        /// <summary>
        /// Returns one byte array per line, decoded from hex pairs, with no address handling or
        /// checksum use.
        /// </summary>
        public static byte[][] Read(string fileName)
        {
            // Only this method checks the extension. GetProgramMemory, which Verify reaches
            // without calling Read, accepts any name.
            string ext = Path.GetExtension(fileName).ToLower();
            if (ext != ".hex")
            {
                throw new HexFormatException(
                    $"'{Path.GetFileName(fileName)}': " +
                    "Firmware for this device usually has a '.hex' extension!", MuBootloaderErrors.ExtensionError);
            }

            using (StreamReader sr = new StreamReader(fileName))
            {
                List<byte[]> rows = new List<byte[]>();
                while (sr.Peek() >= 0)
                {
                    List<byte> bytes = new List<byte>();
                    string line = sr.ReadLine();

                    // Every record must begin with ':'. The first offending line aborts the whole
                    // read.
                    if (line[0] != ':')
                    {
                        throw new HexFormatException(
                            $"Invalid hex record. Is '{Path.GetFileName(fileName)}' it really for this device?",
                            MuBootloaderErrors.InvalidHexRecord);
                    }

                    // Pairs start after the colon. For example ":10400000..." gives 0x10 (data
                    // length), 0x40 and 0x00 (address), 0x00 (type), then the data bytes and a
                    // trailing checksum byte, which stays in the row.
                    for (int i = 1; i < line.Length; i += 2)
                    {
                        bytes.Add((byte)((Utils.HexCharToNumber(line[i]) << 4) + Utils.HexCharToNumber(line[i + 1])));
                    }
                    // Each row is sent unchanged as one PROGRAM_FLASH command.
                    rows.Add(bytes.ToArray());
                }
                return rows.ToArray();
            }
        }

        /// <summary>
        /// Returns the bytes between the lowest and highest data address, with gaps filled with
        /// 0xFF. The lowest address, in kernel0 form (bit 31 set), is passed out in startAddress.
        /// </summary>
        public static byte[] GetProgramMemory(string fileName, out UInt32 startAddress)
        {
            using (StreamReader sr = new StreamReader(fileName))
            {
                // Index 0 stands for 0x9D000000, so the buffer spans 0x9D000000 to 0x9D4FFFFF. The
                // 0xFF fill decides what any gap between records contributes to the CRC.
                byte[] virtualFlash = new byte[0x500000];
                for (int i = 0; i < virtualFlash.Length; i++)
                {
                    virtualFlash[i] = 0xFF;
                }

                HexFileMetaData hexFileMetaData = new HexFileMetaData();
                // Min starts at the largest value and Max at zero, so the first data record sets
                // both.
                hexFileMetaData.MinAddress = UInt32.MaxValue;
                hexFileMetaData.MaxAddress = 0u;

                // Used only in the error message. It counts from 0.
                int lineNo = 0;
                while (sr.Peek() >= 0)
                {
                    List<byte> bytes = new List<byte>();
                    string line = sr.ReadLine();

                    if (line[0] != ':')
                    {
                        throw new HexFormatException(
                            $"Invalid hex record at line no {lineNo} in file '{fileName}'",
                            MuBootloaderErrors.InvalidHexRecord);
                    }

                    for (int i = 1; i < line.Length; i += 2)
                    {
                        bytes.Add((byte)((Utils.HexCharToNumber(line[i]) << 4) + Utils.HexCharToNumber(line[i + 1])));
                    }

                    // Records must be fed in file order on one metadata object, because extended
                    // address records change the base used by the data records after them.
                    hexFileMetaData.Update(bytes.ToArray(), virtualFlash);
                    lineNo++;
                }

                // Min is rounded down to a multiple of 4, e.g. 0x9D004003 becomes 0x9D004000. Max
                // is increased by its own remainder modulo 4, e.g. 0x9D004012 becomes 0x9D004014.
                hexFileMetaData.MinAddress = hexFileMetaData.MinAddress - (hexFileMetaData.MinAddress % 4);
                hexFileMetaData.MaxAddress = hexFileMetaData.MaxAddress + (hexFileMetaData.MaxAddress % 4);

                startAddress = hexFileMetaData.MinAddress;
                // MaxAddress is one past the last written byte, so the difference is the byte
                // count. For example, 0x9D004000 to 0x9D004010 gives 16 bytes.
                UInt32 numBytes = hexFileMetaData.MaxAddress - hexFileMetaData.MinAddress;
                byte[] image = new byte[numBytes];
                // The copy starts at the buffer index for MinAddress. For example, 0x9D004000 maps
                // to index 0x4000.
                Array.Copy(virtualFlash, HexFileMetaData.ProgramAddressToAddressInVirtualFlash(hexFileMetaData.MinAddress), image, 0, numBytes);
                return image;
            }
        }
    }

    /// <summary>
    /// Holds the running state while HEX records are applied in sequence. It keeps the extended
    /// address bases between records and widens the min/max range for each data record.
    /// </summary>
    class HexFileMetaData
    {
        /// <summary>
        /// Min address in flash (kernel0, in virtual address space)
        /// </summary>
        public uint MinAddress = uint.MaxValue;

        /// <summary>
        /// Max adresse in flash (kernel0, in virtual address space)
        /// </summary>
        public uint MaxAddress;

        /// <summary>
        /// These fields describe the record last passed to Update. ExtSegAddress and ExtLinAddress
        /// carry over to the next call.
        /// </summary>
        private byte RecDataLen;
        private uint Address;
        private HexRecordTypes RecType;
        private uint ExtSegAddress;
        private uint ExtLinAddress;

        /// <summary>
        /// Data at or above the boot sector start is rejected. The application start is the address
        /// that maps to index 0 of the image buffer.
        /// </summary>
        private const UInt32 addressBootSectorBegin = 0x9FC00000;
        private const UInt32 addressApplicationStart = 0x9D000000;

        /// <summary>
        /// Maps a kernel0 address to an index into the image buffer, e.g. 0x9D004000 gives 0x4000.
        /// </summary>
        public static uint ProgramAddressToAddressInVirtualFlash(uint programmAddress)
        {
            return programmAddress - addressApplicationStart;
        }
        /// <summary>
        /// Convert program address back to kernel0 virtual address space
        /// </summary>
        /// <param name="programmAddress"></param>
        /// <returns></returns>
        static uint ProgramAddressToKVirtualFlashAddress0(uint programmAddress)
        {
            // Setting bit 31 maps a physical address to kernel0, e.g. 0x1D004000 becomes
            // 0x9D004000. An address that already has bit 31 set is unchanged.
            return programmAddress | 0x80000000;
        }

        /// <summary>
        /// Expects a decoded record laid out as length, address high, address low, type, then data.
        /// It updates the address bases, or writes data bytes into virtualFlash and extends the
        /// range.
        /// </summary>
        public void Update(byte[] lineInIntelHexFile, byte[] virtualFlash)
        {
            RecDataLen = lineInIntelHexFile[0];
            RecType = (HexRecordTypes)lineInIntelHexFile[3];
            switch (RecType)
            {
                case HexRecordTypes.DATA_RECORD:
                    // The 16-bit record offset is big-endian: bytes 0x40 and 0x00 give 0x4000.
                    Address = (((uint) lineInIntelHexFile[1] << 8) & 0xFF00) | ((uint)lineInIntelHexFile[2] & 0xFF);
                    Address &= 0xFFFF;
                    // Both bases are added because an extended linear record stores its base in
                    // ExtSegAddress and zeroes ExtLinAddress.
                    Address += ExtLinAddress + ExtSegAddress;

                    uint virtualFlashAddress = ProgramAddressToKVirtualFlashAddress0(Address);
                    
                    // Any data byte aimed at the boot sector stops parsing of the file.
                    if (virtualFlashAddress >= addressBootSectorBegin)
                    {
                        throw new HexFormatException(
                            $"File contains data for address {virtualFlashAddress}, which is in the boot sector, starting at {addressBootSectorBegin}", MuBootloaderErrors.AddressError);
                    }

                    // MaxAddress is exclusive. A 16-byte record at 0x9D004000 raises it to
                    // 0x9D004010.
                    if (MaxAddress < virtualFlashAddress + RecDataLen)
                    {
                        MaxAddress = virtualFlashAddress + RecDataLen;
                    }
                    if (MinAddress > virtualFlashAddress)
                    {
                        MinAddress = virtualFlashAddress;
                    }

                    // The data bytes start at offset 4 of the record and are copied to consecutive
                    // buffer indices.
                    uint k = ProgramAddressToAddressInVirtualFlash(virtualFlashAddress);
                    for (int i = 0; i < RecDataLen; i++)
                    {
                        virtualFlash[k++] = lineInIntelHexFile[4 + i];
                    }
                    break;

                // Clears both bases, so a later data record in the same pass would use only its
                // 16-bit offset.
                case HexRecordTypes.END_OF_FILE_RECORD:
                    ExtSegAddress = 0;
                    ExtLinAddress = 0;
                    break;

                // The two data bytes are placed in bits 16 to 23 and 8 to 15 of the base, and any
                // linear base is dropped.
                case HexRecordTypes.EXT_SEG_ADRS_RECORD:
                    ExtSegAddress = ((uint)lineInIntelHexFile[4] << 16) & 0xFF0000;
                    ExtSegAddress |= ((uint)lineInIntelHexFile[5] << 8) & 0xFF00;
                    ExtLinAddress = 0;
                    break;

                // The two data bytes become the upper 16 address bits. For example, data 1D 00
                // gives 0x1D000000, so a following data record at offset 0x4000 lands at
                // 0x9D004000.
                case HexRecordTypes.EXT_LIN_ADRS_RECORD:
                    ExtSegAddress = ((uint)lineInIntelHexFile[4] << 24) & 0xFF000000;
                    ExtSegAddress |= ((uint)lineInIntelHexFile[5] << 16) & 0xFF0000;
                    ExtLinAddress = 0;
                    break;

                // Any record type other than the four handled above aborts parsing.
                default:
                    throw new HexFormatException(
                        $"HexRecordType with value {RecType} has not yet been defined",
                        MuBootloaderErrors.UndefinedRecordType);
            }
        }
    }

    /// <summary>
    /// Measurement unit that talks to the unit's bootloader. It exposes the bootloader version,
    /// CRCs and erased state as bindable properties, and provides the erase, program, verify and
    /// jump steps.
    /// </summary>
    public class MUBootloader : BaseMUWithTypeInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// There is one event per reply type. Each is reset just before its command is sent and set
        /// by ParseAnswer when the reply arrives.
        /// </summary>
        private EventWaitHandle waitResponseEraseFlash;
        private EventWaitHandle waitResponseReadCrc;
        private EventWaitHandle waitResponseProgramFlash;
        private EventWaitHandle waitResponseReadBootInfo;

        private bool _disposed;

        /// <summary>
        /// Filled from the READ_BOOT_INFO reply. Until then Version reads "0.0".
        /// </summary>
        private int major;
        private int minor;
        public string Version => $"{major}.{minor}";

        public MUBootloader()
        {
            waitResponseEraseFlash = new ManualResetEvent(false);
            waitResponseReadCrc = new ManualResetEvent(false);
            waitResponseProgramFlash = new ManualResetEvent(false);
            waitResponseReadBootInfo = new ManualResetEvent(false);
        }

        /// <summary>
        /// bootloader erases only the boot sector, leaving app sector unchanged.
        /// The crc the bootloader calculates when asked if its erased (command 4)
        /// applies to the boot sector, so it would be 1666 or 0x0682 if everything went well.
        /// </summary>
        const ushort crcErased = 1666;

        /// <summary>
        /// Set by Program and by Verify from the file image, using the same CRC routine the device
        /// uses.
        /// </summary>
        private ushort _crcCalculatedFromFile;
        /// <summary>
        /// CRC from scratch for the file just flashed with
        /// </summary>
        public ushort CRCCalculatedFromFile
        {
            get => _crcCalculatedFromFile;
            // PropertyChanged is raised only when the value really changes.
            private set
            {
                if (_crcCalculatedFromFile != value)
                {
                    _crcCalculatedFromFile = value;
                    OnPropertyChanged(nameof(CRCCalculatedFromFile));
                }
            }
        }

        /// <summary>
        /// Written by every READ_CRC reply through HandleCRCRequest, and read back by ReadCrc as
        /// its result.
        /// </summary>
        private ushort _crcFromImageStoredInFlash;
        /// <summary>
        /// CRC from flash, based on marker comparison to the last file used for programming
        /// </summary>
        public ushort CRCFromImageStoredInFlash
        {
            get => _crcFromImageStoredInFlash;
            private set
            {
                if (_crcFromImageStoredInFlash != value)
                {
                    _crcFromImageStoredInFlash = value;
                    OnPropertyChanged(nameof(CRCFromImageStoredInFlash));

                    // Erased is recomputed only when the CRC value changes. It is true exactly
                    // when the CRC equals crcErased.
                    Erased = (_crcFromImageStoredInFlash == crcErased);
                }
            }
        }

        private bool _erased;
        public bool Erased
        {
            get => _erased;
            private set
            {
                if (_erased != value)
                {
                    _erased = value;
                    OnPropertyChanged(nameof(Erased));
                }
            }
        }

        /// <summary>
        /// After construction, a please-wait window is queued. Its action reads the boot info and
        /// whole-flash CRC, then may flash the last-used firmware file.
        /// </summary>
        protected override void ThingsToDoWhenObjectIsCompletelyConstructed()
        {
            base.ThingsToDoWhenObjectIsCompletelyConstructed();
            try
            {
                WpfControlExtensions.QueueInvoke(() =>
                {
                    WindowModalPleaseWait wnd = new WindowModalPleaseWait(null, Resources.Please_wait_while_Flashing, null);
                    wnd.UpdateSubTitle(Resources.Do_not_switch_the_Sigma_off_while_still_updating);
                    wnd.doAction(
                        () =>
                        {
                            try
                            {
                                Utils45.LogStartBackgroundTask(this, "Read bootloader info, optionally updating firmware of measurement unit", "ThingsToDoWhenObjectIsCompletelyConstructed");
                                // ReadBootInfo comes first because it allows many short retries.
                                // The CRC read that follows also updates Erased.
                                ReadBootInfo();
                                ReadCrcWholeFlash();

                                // In FactoryMode, or when UseBootLoader is set, the unit is only
                                // queried and never reprogrammed automatically.
                                if (FactoryMode)
                                {
                                    Trace.WriteLine("Not updating automatically because FactoryMode = true");
                                    return;
                                }
                                else if (UseBootLoader)
                                {
                                    Trace.WriteLine("Not updating automatically because UseBootLoader = true");
                                    return;
                                }
                                else
                                {
                                    Update();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failures are passed to HandleException here and in the outer
                                // catch, and are not rethrown to the caller.
                                Utils.HandleException(ex, false);
                            }
                        });
                });
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Reflashes from LastLocationMuFirmwareImage. An empty setting or a missing file is only
        /// traced, with no exception.
        /// </summary>
        void Update()
        {
            Utils45.LogFunctionCall(this, "Update");
            if (!string.IsNullOrEmpty(LastLocationMuFirmwareImage))
            {
                if (File.Exists(LastLocationMuFirmwareImage))
                {
                    EraseProgrammVerifyRun(LastLocationMuFirmwareImage);
                }
                else
                {
                    Trace.WriteLine($"Cannot open '{LastLocationMuFirmwareImage}'");
                }
            }
            else
            {
                Trace.WriteLine("No LastLocationMuFirmwareImage");
            }
        }

        public override UIElement GetUserControlManualControl(
            IUserRightsEvaluator userRightsEvaluator,
            ISensorController sensorController,
            IMachineParametersResourceDir machineParametersResourceDir,
            IMoveZWithTDDetection moveZWithTDDetection)
        {
            return new UserControlBootloader(this, userRightsEvaluator, machineParametersResourceDir);
        }

        /// <summary>
        /// Validates the file argument, then runs the full flash sequence. Any step that throws
        /// stops the sequence, so the jump to the application happens only after the flash CRC
        /// matches the file.
        /// </summary>
        internal void EraseProgrammVerifyRun(string fileName)
        {
            Utils45.LogFunctionCall(this, nameof(EraseProgrammVerifyRun));
            if (string.IsNullOrEmpty(fileName))
            {
                throw new BootloaderException(
                    "Attempt to programm the measurement unit without passing a file",
                    BootloaderErrors.Programm_Called_without_filename);
            }

            if (!File.Exists(fileName))
            {
                throw new BootloaderException(
                    $"Cannot open '{fileName}' (the file selected to programm the measurement unit with)",
                    BootloaderErrors.Programm_cannot_open_file);
            }

            Erase();
            VerifyErased();
            Program(fileName);
            Verify(fileName);
            JumpToApp();
        }

        /// <summary>
        /// Reads the whole-flash CRC and throws unless it equals crcErased, so programming never
        /// starts on a unit that did not erase.
        /// </summary>
        internal void VerifyErased()
        {
            Utils45.LogFunctionCall(this, nameof(VerifyErased));
            ReadCrcWholeFlash();
            if (CRCFromImageStoredInFlash != crcErased)
            {
                throw new BootloaderException(
                    "Not erased",
                    BootloaderErrors.Erase_error);
            }
        }

        /// <summary>
        /// Recomputes the image and CRC from the file, then asks the device for the CRC over
        /// exactly the same start address and length, and throws on a mismatch.
        /// </summary>
        internal void Verify(string fileName)
        {
            Utils45.LogFunctionCall(this, nameof(Verify));

            CalculateStartAddress(fileName, out uint startAddress, out uint numBytes, out ushort crc);
            CRCCalculatedFromFile = crc;
            CRCFromImageStoredInFlash = ReadCrc(startAddress, numBytes);
            if (CRCFromImageStoredInFlash != CRCCalculatedFromFile)
            {
                throw new BootloaderException(
                    $"The version in flash does not equal '{fileName}'."
                    + $" Crc file = 0x{CRCCalculatedFromFile:X4}."
                    + $" Crc flash = 0x{CRCFromImageStoredInFlash:X4}"
                    + $" (startAddress = 0x{startAddress:X8}, numBytes = {numBytes})",
                    BootloaderErrors.Verify_cannot_verify);
            }
        }

        internal void Erase()
        {
            Utils45.LogFunctionCall(this, nameof(Erase));
            Utils.ReportProgress("Erasing flash");
            // Up to 4 sends, each waiting 5 s for a reply, with 5 s between attempts.
            SendCommand(commandGroupBootLoader.ERASE_FLASH, waitResponseEraseFlash, retries: 3,
                delayBetweenRetries: TimeSpan.FromMilliseconds(5000), timeOut: TimeSpan.FromMilliseconds(5000));
        }

        void ReadCrcWholeFlash()
        {
            Utils45.LogFunctionCall(this, nameof(ReadCrcWholeFlash));
            Utils.ReportProgress("Reading CRC of whole flash");
            // The range starts at 0x9D004000 and covers 0x1C000 bytes, ending before 0x9D020000.
            // This is the same range VerifyErased compares with crcErased.
            CRCFromImageStoredInFlash = ReadCrc(0x9D004000, 0x0001C000);
        }

        /// <summary>
        /// Sends every HEX record, in file order, as its own PROGRAM_FLASH command and waits for
        /// each reply before sending the next.
        /// </summary>
        internal void Program(string fileName)
        {
            Trace.WriteLine($"{Utils.GetFunctionCallDescription(this, Utils45.GetNameOfCallingFunction(nameof(Program)))}('{fileName}')");
            byte[][] lines = IntelHexFormatReader.Read(fileName);

            // calculate crc that equals the crc the bootloader calculates and compares to for aborting if flash contents make sense
            byte[] imageFromFile = IntelHexFormatReader.GetProgramMemory(fileName, out uint dummy_startAddress);
            // Only the CRC is kept from this image. The start address output is not used.
            CRCCalculatedFromFile = UtilsCRCMicrochipBootloader.CalculateCrc(imageFromFile);

            int numPackage = 0;
            int percentLast = -1;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            foreach (var dataLine in lines)
            {
                // Progress is reported only when the rounded percentage changes. With 250 records,
                // record 1 gives 0 %, record 2 gives 1 %, and record 250 gives 100 %.
                int percent = (int)Math.Round(100.0 * ++numPackage / lines.Length);
                if (percentLast != percent)
                {
                    Utils.ReportProgress(percent, $"Programming measurement unit {percent,3} %");
                    percentLast = percent;
                }

                // Each record waits up to 1.6 s for its reply and is resent up to 3 more times,
                // 500 ms apart. These commands are not logged or shown as progress messages.
                SendCommand(commandGroupBootLoader.PROGRAM_FLASH, dataLine, waitResponseProgramFlash, retries: 3,
                    delayBetweenRetries: TimeSpan.FromMilliseconds(500), timeOut: TimeSpan.FromMilliseconds(1600));
            }
            sw.Stop();
            // The records-per-second figure goes to the trace only.
            double linesPerSecond = lines.Length / sw.Elapsed.TotalSeconds;
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "{0} [lines] in {1:F3} [s] = {2:F0} [lines/s]",
                lines.Length, sw.Elapsed.TotalSeconds, linesPerSecond));
        }

        internal void ReadBootInfo()
        {
            Utils45.LogFunctionCall(this, nameof(ReadBootInfo));
            Utils.ReportProgress("Read version of boot loader");
            // Up to 51 sends with a 200 ms timeout and a 200 ms pause, which gives the unit
            // roughly 20 s to answer.
            SendCommand(commandGroupBootLoader.READ_BOOT_INFO, waitResponseReadBootInfo, retries: 50,
                delayBetweenRetries: TimeSpan.FromMilliseconds(200), timeOut: TimeSpan.FromMilliseconds(200));
        }

        /// <summary>
        /// Sends READ_CRC for the given kernel0 address and length. It returns the CRC that the
        /// reply handler stored in CRCFromImageStoredInFlash before the wait ended.
        /// </summary>
        ushort ReadCrc(UInt32 address, UInt32 numBytes)
        {
            var methodName = Utils45.GetNameOfCallingFunction(nameof(ReadCrc));
            Trace.WriteLine($"{methodName}(address = 0x{address:X8}, numBytes = {numBytes} = 0x{numBytes:X4})");
            Utils.ReportProgress("Read CRC of flashed image");

            // The payload is address then length, both little-endian. For example, 0x9D004000 and
            // 0x1C000 encode as 00 40 00 9D 00 C0 01 00.
            byte[] data = new byte[8];
            int i = 0;
            data[i++] = (byte)(address);
            data[i++] = (byte)(address >> 8);
            data[i++] = (byte)(address >> 16);
            data[i++] = (byte)(address >> 24);
            data[i++] = (byte)(numBytes);
            data[i++] = (byte)(numBytes >> 8);
            data[i++] = (byte)(numBytes >> 16);
            data[i++] = (byte)(numBytes >> 24);

            // If no reply arrives after the retries, an exception is thrown, so the return below
            // always reflects a reply to this request.
            SendCommand(commandGroupBootLoader.READ_CRC, data, waitResponseReadCrc, retries: 3,
                delayBetweenRetries: TimeSpan.FromMilliseconds(5000), timeOut: TimeSpan.FromMilliseconds(5000));

            Trace.WriteLine($"CRCFromImageStoredInFlash = 0x{CRCFromImageStoredInFlash:X4}");
            return CRCFromImageStoredInFlash;
        }

        /// <summary>
        /// Sends JMP_TO_APP without waiting for a reply. After a pause, it reports that the unit's
        /// appearance has changed.
        /// </summary>
        internal void JumpToApp()
        {
            Utils45.LogFunctionCall(this, nameof(JumpToApp));
            // With a null wait handle, SendCommand sends once directly, so the retry and timeout
            // arguments have no effect here.
            SendCommand(commandGroupBootLoader.JMP_TO_APP, null, retries: 1,
                delayBetweenRetries: TimeSpan.FromMilliseconds(10), timeOut: TimeSpan.FromMilliseconds(10));
            // This runs on its own long-running task so the caller is not blocked by the 3 s
            // pause. Exceptions are handled inside the task.
            Task.Factory.StartNew(() =>
            {
                Utils45.LogStartBackgroundTask(this, nameof(OnAppearanceHasChanged), nameof(JumpToApp));
                try
                {
                    // Give it time for an orderly reboot
                    Thread.Sleep(TimeSpan.FromSeconds(3));
                    OnAppearanceHasChanged();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
        }
        
        /// <summary>
        /// Entry point for a bootloader reply found at offset i in data. It returns the offset just
        /// past the consumed frame so the caller can continue parsing.
        /// </summary>
        public override int ParseMUEvent(byte minorCommand, byte[] data, int i)
        {
            // Outgoing frames carry 0x00 as their second header byte, and replies must match it.
            if (minorCommand != 0x00)
            {
                throw new BootloaderException(
                    "DSP MU protocol error, 2nd byte (minor command byte) should be 0x00",
                    BootloaderErrors.DSP_Pic32InternalError);
            }
            // numBytes is the count of bytes the frame took up in data.
            byte[] inCommand = Pic32Bootloader.Unwrap_SOH_and_EOT_bytes(data, i, out int numBytes);
            ParseAnswer(inCommand);
            i += numBytes;
            return i;
        }

        /// <summary>
        /// Dispatches on the reply's command byte. It stores any payload first and then releases
        /// the waiting sender. Codes not listed are ignored, so their sender runs into its timeout.
        /// </summary>
        private void ParseAnswer(byte[] data)
        {
            int i = 0;
            var ans = (commandGroupBootLoader)data[i++];
            switch (ans)
            {
                case commandGroupBootLoader.READ_BOOT_INFO: // 0x01
                    byte major = data[i++];
                    byte minor = data[i++];
                    HandleBootLoaderversion(major, minor);
                    // The handles are null after Dispose, so a late reply does nothing.
                    waitResponseReadBootInfo?.Set();
                    break;

                case commandGroupBootLoader.ERASE_FLASH: // 0x02
                    HandleFlashErased();
                    waitResponseEraseFlash?.Set();
                    break;

                case commandGroupBootLoader.PROGRAM_FLASH: // 0x03
                    HandleFlashProgrammed();
                    waitResponseProgramFlash?.Set();
                    break;

                case commandGroupBootLoader.READ_CRC: // 0x04
                    byte ll = data[i++];
                    byte hh = data[i++];
                    // The low byte comes first. ll = 0x82 and hh = 0x06 give 0x0682, which is
                    // 1666, the crcErased value.
                    ushort crc = (ushort)((hh << 8) + ll);
                    HandleCRCRequest(crc);
                    waitResponseReadCrc?.Set();
                    break;
            }
        }

        void HandleBootLoaderversion(byte major, byte minor)
        {
            // Storing both parts before raising PropertyChanged lets bindings read a consistent
            // Version.
            LogReceive($"{Utils45.GetNameOfCallingFunction(nameof(HandleBootLoaderversion))}(major = {major}, minor = {minor})");
            this.major = major;
            this.minor = minor;
            OnPropertyChanged(nameof(Version));
        }

        void HandleFlashErased()
        {
            LogReceive(Utils45.GetNameOfCallingFunction(nameof(HandleFlashErased)));
        }

        void HandleFlashProgrammed()
        {
        }

        /// <summary>
        /// This setter is the only path by which ReadCrc receives its result. It also updates
        /// Erased.
        /// </summary>
        void HandleCRCRequest(ushort crc)
        {
            LogReceive($"{Utils45.GetNameOfCallingFunction(nameof(HandleCRCRequest))}(0x{crc:X4})");
            CRCFromImageStoredInFlash = crc;
        }

        /// <summary>
        /// Overload for commands with no payload.
        /// </summary>
        void SendCommand(commandGroupBootLoader cmd, EventWaitHandle waitHandle, int retries, TimeSpan delayBetweenRetries, TimeSpan timeOut)
        {
            SendCommand(cmd, null, waitHandle, retries, delayBetweenRetries, timeOut);
        }

        /// <summary>
        /// PROGRAM_FLASH is excluded from send logging because it is sent once per HEX record.
        /// </summary>
        static bool log(commandGroupBootLoader cmd)
        {
            if (cmd == commandGroupBootLoader.PROGRAM_FLASH)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Logs, frames and sends a command. It waits for the reply unless no wait handle is given.
        /// </summary>
        void SendCommand(commandGroupBootLoader cmd, byte[] data, EventWaitHandle waitHandle, int retries, TimeSpan delayBetweenRetries, TimeSpan timeOut)
        {
            if (log(cmd))
            {
                if (data != null)
                {
                    LogSend($"{cmd} {Utils.byteArray2a(data)}");
                }
                else
                {
                    LogSend($"{cmd}");
                }
            }

            // The frame is built before the null check, so the same bytes are sent on both paths.
            List<byte> bytes = WrapWith_SOH_and_EOT_bytes_and_CRC(cmd, data);
            // The only command allowed without a wait handle is JMP_TO_APP. After
            // Dispose, any other such command is silently dropped.
            if (waitHandle == null)
            {
                if (cmd != commandGroupBootLoader.JMP_TO_APP)
                {
                    Trace.WriteLine($"MUBootloader.SendCommand: {nameof(_disposed)} = {_disposed}");
                    if (_disposed) return;
                    throw new Exception($"bootloader cmd = {cmd}, Expecting {commandGroupBootLoader.JMP_TO_APP}");
                }
                SendData(bytes);
            }
            else
            {
                SendDataWithRetries(cmd, bytes, waitHandle, retries, delayBetweenRetries, timeOut);
            }
        }

        /// <summary>
        /// Sends the frame and waits for the reply event, the disposing event or a timeout. On a
        /// timeout it pauses and resends, giving up after retries + 1 sends in total.
        /// </summary>
        void SendDataWithRetries(commandGroupBootLoader cmd, List<byte> bytes, EventWaitHandle eventWaitHandle, int retries, TimeSpan delayBetweenRetries, TimeSpan timeOut)
        {
            int attemptNo = 0;
            while (true)
            {
                // The reply event is reset before every send. This stops a signal left over from
                // an earlier reply from ending this wait early.
                List<EventWaitHandle> waits = new List<EventWaitHandle>() { eventWaitHandle };
                foreach (var wait in waits)
                {
                    wait.Reset();
                }
                // The order fixes the WaitAny indices: 0 is the reply and 1 is disposal.
                waits.Add(eventDisposing);

                if (cmd != commandGroupBootLoader.PROGRAM_FLASH)
                {
                    Utils.ReportProgress(
                        string.Format(CultureInfo.InvariantCulture,
                            "Sending {0}, wait max {1} [s]",
                            cmd, timeOut.TotalSeconds));
                }

                SendData(bytes);

                WaitHandle[] waitHandles = waits.ToArray();
                int index = WaitHandle.WaitAny(waitHandles, timeOut);
                switch (index)
                {
                    case 0:
                        if (cmd != commandGroupBootLoader.PROGRAM_FLASH)
                        {
                            Utils.ClearReportProgress();
                        }
                        return;

                    // Disposal during a wait aborts the command at once, with no retry.
                    case 1:
                        throw new DisposingException($"Disposed when executing {nameof(SendDataWithRetries)}({cmd})");

                    default:
                        if (index == WaitHandle.WaitTimeout)
                        {
                            // With retries = 3, the fourth timeout throws. The message includes
                            // the frame bytes.
                            if (++attemptNo > retries)
                            {
                                throw new ApplicationTimeoutException(
                                    string.Format(CultureInfo.InvariantCulture,
                                        "Timeout when sending {0}, after {1:F3} [s], despite {2} retry attempts",
                                        cmd, timeOut.TotalSeconds, retries) + Environment.NewLine
                                        + Utils.byteArray2a(bytes.ToArray()));
                            }
                        }
                        else
                        {
                            Trace.WriteLine($"event with id {index} cause this function to continue");
                            return;
                        }

                        // After the pause, the loop resends the same frame.
                        Utils.Wait($"{cmd} retry attempt {attemptNo} of {retries}, first", delayBetweenRetries);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the frame: command byte and payload, a 16-bit CRC over them in little-endian
        /// order, SOH/EOT wrapping, and finally the 0xC8, 0x00 header.
        /// </summary>
        static List<byte> WrapWith_SOH_and_EOT_bytes_and_CRC(commandGroupBootLoader cmd, byte[] data)
        {
            List<byte> bytes = new List<byte>() { (byte)cmd };
            if (data != null)
            {
                bytes.AddRange(data);
            }

            // The CRC covers only the command byte and payload, before the SOH/EOT wrapping.
            ushort crc = UtilsCRCMicrochipBootloader.CalculateCrc(bytes.ToArray());

            bytes.Add((byte)crc);
            bytes.Add((byte)(crc >> 8));

            bytes = Pic32Bootloader.WrapWith_SOH_and_EOT_bytes(bytes);

            List<byte> bytes1 = new List<byte>() { 0xC8, 0x00 };
            bytes1.AddRange(bytes);
            return bytes1;
        }

        /// <summary>
        /// Produces the start address, length and CRC of the file image that Verify sends to
        /// READ_CRC.
        /// </summary>
        private static void CalculateStartAddress(string fileName, out uint startAddress, out uint numBytes, out ushort crc)
        {
            Trace.WriteLine($"{Utils45.GetNameOfCallingFunction(nameof(CalculateStartAddress))}('{fileName}')");

            // this crc algorithm matches the one the pic32 calculates
            byte[] byteArray = IntelHexFormatReader.GetProgramMemory(fileName, out startAddress);
            numBytes = (uint)byteArray.Length;
            crc = UtilsCRCMicrochipBootloader.CalculateCrc(byteArray);
            Trace.WriteLine($"crc = 0x{crc:X4} ({numBytes} bytes)");
        }

        /// <summary>
        /// Safe to call more than once because of _disposed. The handles are disposed only when
        /// disposing is true, but they are nulled in either case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    waitResponseEraseFlash?.Dispose();
                    waitResponseReadCrc?.Dispose();
                    waitResponseProgramFlash?.Dispose();
                    waitResponseReadBootInfo?.Dispose();
                }
                // Null handles make ParseAnswer skip late replies and make SendCommand return
                // silently for commands issued after disposal.
                waitResponseEraseFlash = null;
                waitResponseReadCrc = null;
                waitResponseProgramFlash = null;
                waitResponseReadBootInfo = null;

                _disposed = true;
                base.Dispose(disposing);
            }
        }
    }
}
