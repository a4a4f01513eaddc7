/*
 * Turns the tweezer's one-byte commands into typed service calls. Every read goes through Ask,
 * which sends the command through the communicator and checks the answer's length. ReadShorts then
 * splits a reply into big-endian 16-bit pairs, while plain commands go through Send. Read values
 * land in properties that raise change notification, and Position and Force derive from them
 * through the configuration's scale factors. Movements set a target, then WaitUntil polls
 * UpdateCurrent until a condition holds or five seconds pass. Every EEPROM write is read back and
 * compared byte by byte in WriteAndVerify.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using WELRORA.CommunicationsManaged;
using WELRORA.SigmaInterfaces.front_end;
using WELRORA.UtilsManaged;

namespace WELRORA.Tweezer
{
    /// <summary>
    /// The service functions of a TW2 tweezer (solbenix and the manual control): its current values,
    /// state, controllers, ports, front end, and its EEPROM banks as files.
    /// </summary>
    public partial class TweezerInADCounts
    {
        /// <summary>
        /// Bank 0 holds the serial number, 1 the configuration, 2 the image of the force front end.
        /// </summary>
        public const int NrOfMemoryBanks = 3;
        /// <summary>
        /// RetrieveFrontEndData reads exactly this many bytes from bank 2. StoreFrontEndData writes
        /// whatever length it is given, as long as it fits into EepromSize.
        /// </summary>
        private const byte BankFrontEnd = 2;
        private const int FrontEndImageSize = 128;
        /// <summary>
        /// Both end checks accept a margin of 10 counts. The tweezer counts as open at a position
        /// of 10 or less, and as closed at 3990 (4000 − 10) or more.
        /// </summary>
        private const int PositionToleranceInCounts = 10;
        /// <summary>
        /// WaitUntil checks every 50 ms and gives up after 5 s, so one wait makes roughly 100 reads
        /// at most.
        /// </summary>
        private static readonly TimeSpan MovementTimeout = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(50);

        /// <summary>
        /// This file only hands the lock out through syncObjectFECommunication and never takes it
        /// itself. Locking around front-end traffic is left to the callers.
        /// </summary>
        private readonly object _syncObjectFECommunication = new object();
        private short _positionInCounts;
        private short _forceInADCounts;
        private TypeDeviceState _deviceState;

        #region current values
        /// <summary>
        /// The setters notify only on a real change. They also notify for the derived Position or
        /// Force, so bindings to the meters refresh together with the counts.
        /// </summary>
        public short PositionInCounts { get => _positionInCounts; private set { if (_positionInCounts != value) { _positionInCounts = value; OnPropertyChanged(); OnPropertyChanged(nameof(Position)); } } }
        public short ForceInADCounts { get => _forceInADCounts; private set { if (_forceInADCounts != value) { _forceInADCounts = value; OnPropertyChanged(); OnPropertyChanged(nameof(Force)); } } }

        /// <summary>
        /// Tip distance [m] at the last <see cref="UpdateCurrent"/>.
        /// </summary>
        public double Position => (TweezerInterface.PARM_SET_ENCODER_MAX - PositionInCounts) / configuration.PositionCountsPerMeter;

        /// <summary>
        /// Force [N] at the last <see cref="UpdateCurrent"/>.
        /// </summary>
        public double Force => (ForceInADCounts - configuration.ForceOffsetInADCounts) / configuration.ForceADCountsPerNewton;

        /// <summary>
        /// A state byte is stored even if it has no name in TypeDeviceState, because it is cast as
        /// it stands.
        /// </summary>
        public TypeDeviceState DeviceState { get => _deviceState; private set { if (_deviceState != value) { _deviceState = value; OnPropertyChanged(); } } }

        /// <summary>
        /// These three values change only in UpdateTarget. MoveTargetBy reads them right after
        /// calling it, so each step starts from the target the tweezer reports.
        /// </summary>
        public short TargetPositionInCounts { get; private set; }
        public short TargetForceThresholdInADCounts { get; private set; }
        public short TargetForceInADCounts { get; private set; }

        /// <summary>
        /// Position, force, supply voltage, motor current, velocity and encoder, in counts.
        /// </summary>
        public void GetCurrent(out short x, out short y, out short z1, out short z2, out short p1, out short p2)
        {
            // Ask throws unless at least 12 bytes come back, which is six pairs, so the six
            // indices below always exist.
            short[] values = ReadShorts(TweezerCommands.ReadCurrent, 6);
            x = values[0];
            y = values[1];
            z1 = values[2];
            z2 = values[3];
            p1 = values[4];
            p2 = values[5];
        }

        public void UpdateCurrent()
        {
            // Only position and force are kept. The supply voltage, motor current, velocity and
            // encoder values are discarded.
            GetCurrent(out short position, out short force, out _, out _, out _, out _);
            PositionInCounts = position;
            ForceInADCounts = force;
        }

        public void UpdateStatus()
        {
            DeviceState = (TypeDeviceState)Ask(TweezerCommands.ReadStatus, 1)[0];
        }

        public void UpdateTarget()
        {
            // The three values come back in the order SetTarget sends them: position, force
            // threshold, force.
            short[] values = ReadShorts(TweezerCommands.ReadTarget, 3);
            TargetPositionInCounts = values[0];
            TargetForceThresholdInADCounts = values[1];
            TargetForceInADCounts = values[2];
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} target: position {1}, force threshold {2}, force {3} [counts]", Name, values[0], values[1], values[2]));
        }

        /// <summary>
        /// Channel, velocity, encoder and time of the last sample, the minutes it has been idle, and
        /// how long it was in each of the four encoder states.
        /// </summary>
        public void GetCache(out TypeADChannel channel, out sbyte velocity, out byte encoder, out ushort time, out ushort[] sandpaperData, out int idleTimeInMinutes)
        {
            // The 15 bytes are 7 single-field bytes followed by four 16-bit times (7 + 4 × 2).
            byte[] answer = Ask(TweezerCommands.ReadCache, 15);
            channel = (TypeADChannel)answer[0];
            velocity = (sbyte)answer[1];
            encoder = answer[2];
            // For example, the bytes 0x01 and 0x2C give 256 + 44 = 300.
            time = (ushort)((answer[3] << 8) + answer[4]);
            // This is built from unsigned bytes, so it never goes negative and ranges from 0 to
            // 65535.
            idleTimeInMinutes = (answer[5] << 8) + answer[6];
            sandpaperData = new ushort[4];
            for (int i = 0; i < sandpaperData.Length; i++)
            {
                // Time i sits at bytes 7 + 2i and 8 + 2i, so the last one (i = 3) uses bytes 13
                // and 14.
                sandpaperData[i] = (ushort)((answer[7 + 2 * i] << 8) + answer[8 + 2 * i]);
            }
        }

        /// <summary>
        /// Each value as a percentage of their sum (all 0 when the sum is 0).
        /// </summary>
        public static double[] array2percentages(ushort[] values)
        {
            // The sum is taken as a double, so it cannot overflow ushort. For example, {1, 1, 2,
            // 0} sums to 4 and gives 25, 25, 50 and 0.
            double sum = values.Sum(v => (double)v);
            return values.Select(v => sum == 0 ? 0.0 : 100.0 * v / sum).ToArray();
        }

        /// <summary>
        /// The encoder's states come in 2-bit Gray order (00, 01, 11, 10): swaps the last two, so
        /// the values are in binary order (00, 01, 10, 11).
        /// </summary>
        public static double[] Swap2BitGray(double[] values)
        {
            // The array is cloned so the caller's copy stays unchanged. It needs at least four
            // entries, or the indexing throws.
            var result = (double[])values.Clone();
            result[2] = values[3];
            result[3] = values[2];
            return result;
        }
        #endregion

        #region state, controllers and raw outputs
        public void SetStatus(TypeDeviceState deviceState)
        {
            // DeviceState is not changed here. UpdateStatus reads the state back from the tweezer.
            Send(new[] { (byte)TweezerCommands.SetStatus, (byte)deviceState });
        }

        /// <summary>
        /// Motor and light off; the next target wakes it up.
        /// </summary>
        public void PowerDown()
        {
            SetStatus(TypeDeviceState.PWR_SAVE);
        }

        public void Stop()
        {
            Send(new[] { (byte)TweezerCommands.Stop });
        }

        public void GetPortIO(out byte portIO_A, out byte portIO_B, out byte portIO_C, out byte portIO_D, out byte portIO_E)
        {
            // Ports A to E come back in that order, the same order SetPortIO sends them, so a read
            // can be written back unchanged.
            byte[] answer = Ask(TweezerCommands.ReadPortIO, 5);
            portIO_A = answer[0];
            portIO_B = answer[1];
            portIO_C = answer[2];
            portIO_D = answer[3];
            portIO_E = answer[4];
        }

        public void SetPortIO(byte portIO_A, byte portIO_B, byte portIO_C, byte portIO_D, byte portIO_E)
        {
            Send(new[] { (byte)TweezerCommands.SetPortIO, portIO_A, portIO_B, portIO_C, portIO_D, portIO_E });
        }

        /// <summary>
        /// The position and force controllers share one three-byte format, so both pairs use the
        /// same GetPid and SetPid, differing only by command.
        /// </summary>
        public void GetPidPos(out double kP, out byte windowInADCounts) => GetPid(TweezerCommands.ReadPidPos, out kP, out windowInADCounts);
        public void SetPidPos(double kP, byte windowInADCounts) => SetPid(TweezerCommands.SetPidPos, kP, windowInADCounts);
        public void GetPidFrc(out double kP, out byte windowInADCounts) => GetPid(TweezerCommands.ReadPidFrc, out kP, out windowInADCounts);
        public void SetPidFrc(double kP, byte windowInADCounts) => SetPid(TweezerCommands.SetPidFrc, kP, windowInADCounts);

        private void GetPid(TweezerCommands command, out double kP, out byte windowInADCounts)
        {
            byte[] answer = Ask(command, 3);
            // kP is a fixed-point value in units of 1/256. For example, the bytes 0x01 and 0x80
            // give 384 / 256 = 1.5.
            kP = ((answer[0] << 8) + answer[1]) / 256.0;
            windowInADCounts = answer[2];
        }

        private void SetPid(TweezerCommands command, double kP, byte windowInADCounts)
        {
            // The value is clamped to the range 0 to 65535 before the cast, so it cannot wrap. A
            // kP of 1.5 becomes 384 (0x01, 0x80), 300 would be 76800 and is clamped to 65535, and
            // a negative kP becomes 0.
            ushort fixedPoint = (ushort)Math.Round(Math.Max(0, Math.Min(ushort.MaxValue, kP * 256.0)));
            Send(new[] { (byte)command, (byte)(fixedPoint >> 8), (byte)fixedPoint, windowInADCounts });
        }

        public void SetVoltage(byte voltage) => Send(new[] { (byte)TweezerCommands.SetVoltage, voltage });
        /// <summary>
        /// The signed velocity goes out as its two's-complement byte, so −1 is sent as 0xFF.
        /// </summary>
        public void SetVelocity(sbyte velocity) => Send(new[] { (byte)TweezerCommands.SetVelocity, (byte)velocity });
        public void SetEncoder(byte encoder) => Send(new[] { (byte)TweezerCommands.SetEncoder, encoder });

        /// <summary>
        /// The position controllers, settings, ports, state and firmware, read one after the other
        /// and traced.
        /// </summary>
        public void GetSettingsWrapped(out double positionKp, out byte positionWindowInADCounts, out double forceKp, out byte forceWindowInADCounts,
            out byte portIO_A, out byte portIO_B, out byte portIO_C, out byte portIO_D, out byte portIO_E, out TypeDeviceState deviceState, out int firmwareVersion)
        {
            // Each value is a separate round trip. If any read throws, the call ends there and the
            // trace is not written.
            GetPidPos(out positionKp, out positionWindowInADCounts);
            GetPidFrc(out forceKp, out forceWindowInADCounts);
            GetPortIO(out portIO_A, out portIO_B, out portIO_C, out portIO_D, out portIO_E);
            UpdateStatus();
            deviceState = DeviceState;
            firmwareVersion = FirmwareVersion;
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} settings: position kP {1} window {2}, force kP {3} window {4}, ports {5:X2} {6:X2} {7:X2} {8:X2} {9:X2}, state {10}, firmware {11}",
                Name, positionKp, positionWindowInADCounts, forceKp, forceWindowInADCounts, portIO_A, portIO_B, portIO_C, portIO_D, portIO_E, deviceState, UsbCommunicator.VersionToString(firmwareVersion)));
        }
        #endregion

        #region movements
        public void IncrementPosition() => MoveTargetBy(1);
        public void DecrementPosition() => MoveTargetBy(-1);

        private void MoveTargetBy(short counts)
        {
            // The target is re-read first, so a step is relative to the tweezer's current target.
            // The force threshold and held force are resent unchanged.
            UpdateTarget();
            // Each call moves the target by one count, for example from 2000 to 2001.
            SetTargetInADCountsAndWakeUp((short)(TargetPositionInCounts + counts), TargetForceThresholdInADCounts, TargetForceInADCounts);
        }

        /// <summary>
        /// Moves towards the opening (1.0 fully open, 0.0 closed), holding force [N] once the tips
        /// meet; it keeps moving until <see cref="Stop"/> or the end.
        /// </summary>
        public void PositionControl(double opening, double force)
        {
            // A threshold of 1023 counts is never reached, so the position target alone governs
            // the movement. The force is what the tweezer holds once the tips meet.
            SetTargetInADCountsAndWakeUp(OpeningToPositionInCounts(opening), TweezerInterface.PARM_SET_FORCE_MAX, ForceToADCounts(force));
        }

        /// <summary>
        /// As <see cref="PositionControl"/>, but stops moving at forceLimit [N] and holds it.
        /// </summary>
        public void PositionControlWithForceLimit(double opening, double forceLimit)
        {
            // The threshold and the held force are the same, so the tweezer stops at the limit and
            // keeps pressing with exactly that force.
            short limit = ForceToADCounts(forceLimit);
            SetTargetInADCountsAndWakeUp(OpeningToPositionInCounts(opening), limit, limit);
        }

        private static short OpeningToPositionInCounts(double opening)
        {
            // Counts grow towards closed, so the opening is clamped to 0..1 and then inverted. For
            // example, 0.25 gives round(0.75 × 4000) = 3000, and 1.5 is clamped to 1 and gives 0.
            return (short)Math.Round((1.0 - Math.Max(0.0, Math.Min(1.0, opening))) * TweezerInterface.PARM_SET_ENCODER_MAX);
        }

        private short ForceToADCounts(double force)
        {
            // This is the inverse of Force. With an offset of 100 counts and 50 counts per newton,
            // 2 N gives 100 + 2 × 50 = 200 counts.
            return (short)Math.Round(configuration.ForceOffsetInADCounts + force * configuration.ForceADCountsPerNewton);
        }

        public void OpenCompletely()
        {
            OpenTweezer(true, 0.0);
        }

        public void OpenCompletelyAndWait()
        {
            OpenCompletely();
            // OpenState becomes Opened only after the position is within 10 counts of fully open.
            // Otherwise WaitUntil throws after 5 s and OpenState is left as it was.
            WaitUntil(() => PositionInCounts <= PositionToleranceInCounts, "fully open");
            OpenState = TweezerOpenState.Opened;
        }

        /// <summary>
        /// Closes until the tips sense forceThreshold [N] (or it is closed), tracing the distance and
        /// force on the way; a force above maxForce [N] stops it.
        /// </summary>
        public void CloseTweezerWithLoggingOfForceDistanceData(double forceThreshold, double maxForce)
        {
            // The limit is checked before any command is sent, so a limit above the tweezer's
            // maximum never starts a movement.
            if (maxForce > MaxForce)
            {
                throw new TweezerForceProtectionException(string.Format(CultureInfo.InvariantCulture, "A force of {0:F1} [N] exceeds the max force {1:F1} [N] of tweezer '{2}'", maxForce, MaxForce, SerialNumber));
            }
            short threshold = ForceToADCounts(forceThreshold);
            // The target is fully closed. The closing stops once the threshold force is reached,
            // and that same force is then held.
            SetTargetInADCountsAndWakeUp(TweezerInterface.PARM_SET_ENCODER_MAX, threshold, threshold);
            OpenState = TweezerOpenState.Closing;
            Trace.WriteLine(Name + " distance [m];force [N]");
            // On each poll, one "distance;force" line is traced to match the header above. The
            // protection limit is checked before the finish condition.
            WaitUntil(() =>
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:E3};{1:F2}", Position, Force));
                if (Force > maxForce)
                {
                    // The tweezer is stopped before the exception leaves this method, so it does
                    // not keep pressing after the error.
                    Stop();
                    throw new TweezerForceProtectionException(string.Format(CultureInfo.InvariantCulture, "Tweezer '{0}' sensed {1:F1} [N], more than {2:F1} [N]", SerialNumber, Force, maxForce));
                }
                // The wait is done once the threshold force is sensed, or, when nothing lies
                // between the tips, once the position is within 10 counts of fully closed.
                return Force >= forceThreshold || PositionInCounts >= TweezerInterface.PARM_SET_ENCODER_MAX - PositionToleranceInCounts;
            }, "closed");
            // This is reached only when the wait succeeded. After a timeout or a force protection
            // exception, OpenState stays Closing.
            OpenState = TweezerOpenState.Closed;
        }

        private void WaitUntil(Func<bool> reached, string what)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                // The current values are read before every check, so the condition always sees
                // fresh position and force. The condition is tested before the timeout, so a
                // success on the last poll still counts.
                UpdateCurrent();
                if (reached())
                {
                    return;
                }
                if (watch.Elapsed > MovementTimeout)
                {
                    // The message includes the last position and force, so a timeout shows where
                    // the tweezer got stuck.
                    throw new StatusNotReachedException(string.Format(CultureInfo.InvariantCulture, "Tweezer '{0}' is not {1} after {2} [s] (position {3}, force {4} [counts])",
                        SerialNumber, what, MovementTimeout.TotalSeconds, PositionInCounts, ForceInADCounts));
                }
                Thread.Sleep(PollInterval);
            }
        }
        #endregion

        #region front end
        public object syncObjectFECommunication => _syncObjectFECommunication;

        public double RetrieveSensorTemperatureInCelsius()
        {
            ReadHwParameters(out _, out _, out double temperature);
            return temperature;
        }

        /// <summary>
        /// A temperature as the tweezer tells it: 0.1 [°C] per count, signed.
        /// </summary>
        public double RetrieveSensorTemperatureInCelsius(ushort temperatureInADCounts)
        {
            // The count is cast to short first so the sign is kept. For example, 0xFFF6 is −10 and
            // gives −1.0 °C, and 235 gives 23.5 °C.
            return (short)temperatureInADCounts / 10.0;
        }

        public ushort RetrieveRegisterValue(int registerIndex)
        {
            // The register index goes out as a single byte, so only its low 8 bits are sent. The
            // answer is read high byte first.
            byte[] answer = Ask(new[] { (byte)TweezerCommands.ReadFrontEndRegister, (byte)registerIndex }, 2);
            return (ushort)((answer[0] << 8) + answer[1]);
        }

        public void SetRegisterValue(int registerIndex, ushort value)
        {
            // The value is sent high byte first, the same order RetrieveRegisterValue reads it.
            Send(new[] { (byte)TweezerCommands.WriteFrontEndRegister, (byte)registerIndex, (byte)(value >> 8), (byte)value });
        }

        public bool TestPin { get; private set; }

        public bool GetTestPin()
        {
            // Any nonzero answer byte counts as high.
            TestPin = Ask(TweezerCommands.ReadTestPin, 1)[0] != 0;
            return TestPin;
        }

        public void SetTestPin(bool enable, string description)
        {
            Trace.WriteLine(string.Format("{0}.SetTestPin({1}): {2}", Name, enable, description));
            Send(new[] { (byte)TweezerCommands.SetTestPin, (byte)(enable ? 1 : 0) });
            // TestPin holds the level that was requested, not a read-back. GetTestPin asks the
            // tweezer for the actual level.
            TestPin = enable;
        }

        public byte[] RetrieveFrontEndData()
        {
            // The image is read from address 0 of bank 2 and is always 128 bytes long.
            return ReadEeprom(BankFrontEnd, 0, FrontEndImageSize);
        }

        public void StoreFrontEndData(byte[] bytes)
        {
            WriteAndVerify(BankFrontEnd, bytes);
        }
        #endregion

        #region memory banks and files
        /// <summary>
        /// The USB tweezer with that serial number (or the tweezer on its channel); loadXML tells
        /// whether its EEPROM held a configuration (else it uses the defaults).
        /// </summary>
        public void Connect(string serialNumber, out bool loadXML)
        {
            SerialNumber = serialNumber;
            Initialize(CancellationToken.None);
            // The first two bytes of the configuration bank are read as a big-endian length.
            byte[] header = ReadEeprom(BankConfiguration, 0, 2);
            int length = (header[0] << 8) + header[1];
            // A length of 0, or one that cannot fit after the 2 header bytes, means no stored
            // configuration. For example, with 256-byte banks a length from 1 to 254 counts as
            // present.
            loadXML = length != 0 && length <= EepromSize - 2;
        }

        /// <summary>
        /// Overwrites the whole bank with a pattern and reads it back.
        /// </summary>
        public void TestMemoryBank(int bank)
        {
            // The pattern depends on both the address and the bank, so shifted or swapped data
            // shows up on read-back. For example, address 2 of bank 1 gets (2 × 7 + 1 + 0x5A) =
            // 0x69.
            byte[] pattern = Enumerable.Range(0, EepromSize).Select(i => (byte)(i * 7 + bank + 0x5A)).ToArray();
            // The bank's previous contents are not restored afterwards. The first mismatch throws
            // out of WriteAndVerify, so the progress message appears only when every byte matched.
            WriteAndVerify((byte)bank, pattern);
            Utils.ReportProgress(string.Format("Memory bank {0} of tweezer '{1}' is OK", bank, SerialNumber));
        }

        /// <summary>
        /// Each bank as "TW2_serial_Bank&lt;n&gt;.bin", and the configuration as "TW2_serial.tw2".
        /// </summary>
        public void BackupConfigToDirectory(string directory)
        {
            Utils.CreateDirectories(directory);
            string baseName = Path.GetFileNameWithoutExtension(SuggestFilename());
            for (byte bank = 0; bank < NrOfMemoryBanks; bank++)
            {
                // The bank number is always one digit because there are only three banks. That
                // matches the single-digit "_Bank" pattern RestoreMemoryBank looks for.
                string path = Path.Combine(directory, string.Format(CultureInfo.InvariantCulture, "{0}_Bank{1}.bin", baseName, bank));
                // Each bank is read whole, EepromSize bytes from address 0, whatever part of it is
                // in use.
                File.WriteAllBytes(path, ReadEeprom(bank, 0, EepromSize));
                Utils.ReportProgress(string.Format("Memory bank {0} of tweezer '{1}' has been backed up to '{2}'", bank, SerialNumber, path));
            }
            TweezerStorageHelper.MakeBackup(Path.Combine(directory, SuggestFilename()), this);
        }

        /// <summary>
        /// A .bin file goes as it is into the bank its name tells ("_Bank&lt;n&gt;", else the configuration's);
        /// any other file holds a configuration, which is taken and stored.
        /// </summary>
        public void RestoreMemoryBank(string filename)
        {
            byte[] bytes = File.ReadAllBytes(filename);
            if (string.Equals(Path.GetExtension(filename), ".bin", StringComparison.OrdinalIgnoreCase))
            {
                // Only one digit after "_Bank" is taken, so "_Bank12" goes to bank 1. A .bin name
                // without the pattern goes to the configuration bank.
                Match match = Regex.Match(Path.GetFileName(filename), @"_Bank(\d)", RegexOptions.IgnoreCase);
                byte bank = match.Success ? byte.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : BankConfiguration;
                WriteAndVerify(bank, bytes);
                if (bank == BankConfiguration)
                {
                    // After a raw write to the configuration bank, the configuration is read back
                    // from the tweezer, so the settings in memory match what the EEPROM now holds.
                    SetConfigFromBytes(RetrieveConfiguration());
                }
            }
            else
            {
                // The configuration is applied in memory before it is stored. If
                // SetConfigFromBytes throws, nothing is written to the tweezer.
                SetConfigFromBytes(bytes);
                StoreConfiguration(bytes);
            }
            Utils.ReportProgress(string.Format("Tweezer '{0}' has been restored from '{1}'", SerialNumber, Path.GetFileName(filename)));
        }

        private void WriteAndVerify(byte bank, byte[] bytes)
        {
            // The size check runs before the write, so an image that is too large leaves the bank
            // untouched.
            if (bytes.Length > EepromSize)
            {
                throw new EepromException(string.Format("{0} bytes do not fit into EEPROM bank {1} of tweezer '{2}'", bytes.Length, bank, SerialNumber));
            }
            WriteEeprom(bank, 0, bytes);
            // Only the written length is read back, so bytes beyond the image are not compared.
            byte[] readBack = ReadEeprom(bank, 0, bytes.Length);
            for (int i = 0; i < bytes.Length; i++)
            {
                if (readBack[i] != bytes[i])
                {
                    throw new EepromVerificationException(string.Format("EEPROM bank {0} of tweezer '{1}' reads 0x{2:X2} at address {3}, 0x{4:X2} was written", bank, SerialNumber, readBack[i], i, bytes[i]));
                }
            }
        }
        #endregion

        private byte[] Ask(TweezerCommands command, int length) => Ask(new[] { (byte)command }, length);

        private byte[] Ask(byte[] command, int length)
        {
            // A tweezer without a communicator fails with NoTweezerConnected before anything is
            // sent.
            if (communicator == null)
            {
                throw new TweezerException(string.Format("Tweezer '{0}' is not connected", SerialNumber), ApplicationErrors.NoTweezerConnected);
            }
            byte[] answer = communicator.WriteFile(command, true);
            // Only a minimum length is checked. Longer answers pass, and callers read just the
            // bytes they need.
            if (answer == null || answer.Length < length)
            {
                // The message names the command from the first byte of what was sent.
                throw new TweezerException(string.Format("Tweezer '{0}' answered {1} bytes to {2}, {3} expected", SerialNumber, answer?.Length ?? 0, (TweezerCommands)command[0], length), ApplicationErrors.Unspecified);
            }
            return answer;
        }

        private short[] ReadShorts(TweezerCommands command, int count)
        {
            // Each value takes two bytes, so three values need an answer of at least 6 bytes.
            byte[] answer = Ask(command, 2 * count);
            var values = new short[count];
            for (int i = 0; i < count; i++)
            {
                // Each pair is read big-endian and as signed. For example, 0x01, 0x2C gives 300,
                // and 0xFF, 0xFE gives (short)0xFFFE = −2.
                values[i] = (short)((answer[2 * i] << 8) + answer[2 * i + 1]);
            }
            return values;
        }
    }
}
