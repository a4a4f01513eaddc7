using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.CommunicationsManaged;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Tweezer
{
    /// <summary>
    /// Configuration of a tweezer, kept as XML in bank 1 of its EEPROM. Distances are tip distances in
    /// [m], forces in [N]. The conversions default to the tweezer's sample targets: 0 counts is fully
    /// open, <see cref="TweezerInterface.PARM_SET_ENCODER_MAX"/> closed, 1000 counts less opens 1 [mm];
    /// a force of 20 [N] is 300 AD counts, 2 [N] 120.
    /// </summary>
    public class TweezerConfiguration
    {
        public DateTime ManufacturingDate { get; set; }
        public double OpeningDistance { get; set; } = 0.001;
        public double ClosingDistance { get; set; } = 0.00004;
        public double DefaultCloseForce { get; set; } = 20.0;
        public double MaxForce { get; set; } = 50.0;
        /// <summary>
        /// Force that tells the tips touch each other (or a part).
        /// </summary>
        public double ForceThresholdForDetectedTips { get; set; } = 2.0;
        /// <summary>
        /// Light intensity (0..1) at full master light.
        /// </summary>
        public double Brightness { get; set; } = 0.5;
        public double PositionCountsPerMeter { get; set; } = 1e6;
        public double ForceOffsetInADCounts { get; set; } = 100.0;
        public double ForceADCountsPerNewton { get; set; } = 10.0;
        /// <summary>
        /// Supply voltage and motor current of this tweezer when it was set up.
        /// </summary>
        public ushort VoltageCheckInADCounts { get; set; }
        public ushort CurrentCheckInADCounts { get; set; }
        /// <summary>
        /// [°C] above which the sensor must not move down (to the hot part) with this tweezer.
        /// </summary>
        public double MaxTemperature { get; set; } = 60.0;
    }

    /// <summary>
    /// A TW2 tweezer as its commands see it, in counts: found over USB by serial number, or given a
    /// channel (the pipe of the simulator). It holds no views, so it loads where WPF does not;
    /// <see cref="Tweezer"/> adds them.
    /// </summary>
    public partial class TweezerInADCounts : SimpleINotifyPropertyChangedImplementation, IXmlSerializableConfiguration, INameProvider, IDisposable
    {
        public const string RevisionIdentifier = "TW2";
        public const int EepromSize = 1024;
        private const byte BankSerialNumber = 0;
        private const int AddressSerialNumber = 0x20;
        private const int LengthSerialNumber = 8;
        /// <summary>
        /// The configuration image: its length (2 bytes, big-endian) at address 0, the XML after it.
        /// </summary>
        private const byte BankConfiguration = 1;
        /// <summary>
        /// A USB report holds 64 bytes; the write header takes 6 of them.
        /// </summary>
        private const int MaxDataPerWrite = UsbCommunicator.USBGEN_EP_SIZE - 6;
        private const int NrOfSamplesForChecks = 10;

        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(TweezerConfiguration));

        private ICommunicator communicator;
        private TweezerConfiguration configuration = new TweezerConfiguration();
        private readonly List<KeyValuePair<DateTime, double>> temperatureCourse = new List<KeyValuePair<DateTime, double>>();
        private bool tooHot;
        private bool _initialized;
        private TweezerOpenState _openState;

        /// <summary>
        /// A USB tweezer: <see cref="Initialize"/> opens the one with <see cref="SerialNumber"/>.
        /// </summary>
        public TweezerInADCounts()
        {
        }

        /// <summary>
        /// A tweezer on an open channel; it tells its serial number at once.
        /// </summary>
        public TweezerInADCounts(ICommunicator communicator)
        {
            this.communicator = communicator;
            SerialNumber = ReadSerialNumber();
        }

        public event EventHandler<SensorMayMoveDownEventArgs> SensorMayMoveDownStateChanged;

        public string SerialNumber { get; set; }

        public string Name => RevisionIdentifier + " " + SerialNumber;

        /// <summary>
        /// Firmware version as the USB device reports it (e.g. 0x0105 is 1.005); 0 when not known.
        /// </summary>
        public int FirmwareVersion { get; private set; }

        public bool Initialized
        {
            get => _initialized;
            private set { if (_initialized != value) { _initialized = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// The last movement it was told to make.
        /// </summary>
        public TweezerOpenState OpenState
        {
            get => _openState;
            private set { if (_openState != value) { _openState = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsClosed)); } }
        }

        public bool IsClosed => OpenState == TweezerOpenState.Closing || OpenState == TweezerOpenState.Closed;

        #region configuration
        public DateTime ManufacturingDate { get => configuration.ManufacturingDate; set { configuration.ManufacturingDate = value; OnPropertyChanged(); } }
        public double OpeningDistance { get => configuration.OpeningDistance; set { configuration.OpeningDistance = value; OnPropertyChanged(); } }
        public double DefaultOpeningDistance => OpeningDistance;
        public double ClosingDistance { get => configuration.ClosingDistance; set { configuration.ClosingDistance = value; OnPropertyChanged(); } }
        public double DefaultCloseForce { get => configuration.DefaultCloseForce; set { configuration.DefaultCloseForce = value; OnPropertyChanged(); } }
        public double MaxForce { get => configuration.MaxForce; set { configuration.MaxForce = value; OnPropertyChanged(); } }
        public double ForceThresholdForDetectedTips { get => configuration.ForceThresholdForDetectedTips; set { configuration.ForceThresholdForDetectedTips = value; OnPropertyChanged(); } }
        public double Brightness { get => configuration.Brightness; set { configuration.Brightness = value; OnPropertyChanged(); } }
        #endregion

        /// <summary>
        /// Opens the USB tweezer (when it has no channel yet) and loads its configuration; an EEPROM that
        /// holds none gives the defaults.
        /// </summary>
        public void Initialize(CancellationToken cancellationToken)
        {
            if (communicator == null)
            {
                var d = MicrochipUsbDeviceDescriptor.DescriptorForWelroraDevices;
                communicator = new UsbCommunicator(d.VidString, WelroraUsbDeviceDescriptor.PidWelrora, d.PipeName, RevisionIdentifier, SerialNumber,
                    out _, out _, out int version);
                FirmwareVersion = version;
            }
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                SetConfigFromBytes(RetrieveConfiguration());
            }
            catch (EmptyEepromException ex)
            {
                Utils.HandleExpectedException(ex);
                SetConfigurationToDefault();
                Utils.ReportProgress(string.Format("Tweezer '{0}' uses the default configuration", SerialNumber));
            }
            Initialized = true;
        }

        public void Activate(CancellationToken cancellationToken)
        {
            if (!Initialized)
            {
                Initialize(cancellationToken);
            }
        }

        /// <summary>
        /// Another tool takes over: its light goes off.
        /// </summary>
        public void DeActivate()
        {
            SetLight(0);
        }

        #region open and close
        public void OpenTweezer()
        {
            OpenTweezer(false, OpeningDistance);
        }

        /// <summary>
        /// Opens to the given tip distance, or fully; the force does not stop it.
        /// </summary>
        public void OpenTweezer(bool openMaximally, double openingDistance)
        {
            Trace.WriteLine(Utils.Timestamp + string.Format(CultureInfo.InvariantCulture, " {0}.OpenTweezer(openMaximally = {1}, {2} [m])", Name, openMaximally, openingDistance));
            SetTargetInADCountsAndWakeUp(openMaximally ? (short)0 : DistanceToPositionInCounts(openingDistance), TweezerInterface.PARM_SET_FORCE_MAX, 0);
            OpenState = TweezerOpenState.Opening;
        }

        public void CloseTweezer()
        {
            CloseTweezer(DefaultCloseForce);
        }

        public void CloseTweezer(double closeForce)
        {
            CloseTweezer(true, closeForce, ClosingDistance);
        }

        /// <summary>
        /// Closes fully with the force, or to the tip distance, holding the force when it is reached on
        /// the way (a part between the tips).
        /// </summary>
        public void CloseTweezer(bool closeMaximally, double force, double closingDistance)
        {
            Trace.WriteLine(Utils.Timestamp + string.Format(CultureInfo.InvariantCulture, " {0}.CloseTweezer(closeMaximally = {1}, {2} [N], {3} [m])", Name, closeMaximally, force, closingDistance));
            if (force > MaxForce)
            {
                throw new TweezerForceProtectionException(string.Format(CultureInfo.InvariantCulture, "A force of {0:F1} [N] exceeds the max force {1:F1} [N] of tweezer '{2}'", force, MaxForce, SerialNumber));
            }
            short forceInADCounts = (short)Math.Round(configuration.ForceOffsetInADCounts + force * configuration.ForceADCountsPerNewton);
            SetTargetInADCountsAndWakeUp(closeMaximally ? TweezerInterface.PARM_SET_ENCODER_MAX : DistanceToPositionInCounts(closingDistance),
                closeMaximally ? (short)0 : forceInADCounts, forceInADCounts);
            OpenState = TweezerOpenState.Closing;
        }

        public void ToggleTweezer()
        {
            if (IsClosed) OpenTweezer(); else CloseTweezer();
        }

        public void ToggleTweezer(bool openMaximally, double openingDistance, bool closeMaximally, double force, double closingDistance)
        {
            if (IsClosed) OpenTweezer(openMaximally, openingDistance); else CloseTweezer(closeMaximally, force, closingDistance);
        }

        public void SetTargetInADCountsAndWakeUp(short positionInCounts, short forceThresholdInADCounts, short forceInADCounts)
        {
            Send(new[] { (byte)TweezerCommands.SetTarget,
                (byte)(positionInCounts >> 8), (byte)positionInCounts,
                (byte)(forceThresholdInADCounts >> 8), (byte)forceThresholdInADCounts,
                (byte)(forceInADCounts >> 8), (byte)forceInADCounts });
        }

        private short DistanceToPositionInCounts(double distance)
        {
            double counts = TweezerInterface.PARM_SET_ENCODER_MAX - distance * configuration.PositionCountsPerMeter;
            return (short)Math.Round(Math.Max(0, Math.Min(TweezerInterface.PARM_SET_ENCODER_MAX, counts)));
        }
        #endregion

        #region light
        /// <summary>
        /// Lights with its <see cref="Brightness"/> scaled by the machine's master light (0..1).
        /// </summary>
        public void ApplyMasterLight(double masterLightIntensity)
        {
            SetLight((int)Math.Round(Math.Max(0.0, Math.Min(1.0, Brightness * masterLightIntensity)) * TweezerInterface.LIGHT_MAX));
        }

        private void SetLight(int intensity)
        {
            Send(new[] { (byte)TweezerCommands.SetLight, (byte)(intensity >> 8), (byte)intensity });
        }
        #endregion

        #region supply and temperature
        private void ReadHwParameters(out ushort voltageInADCounts, out ushort currentInADCounts, out double temperature)
        {
            byte[] answer = communicator.WriteFile(new[] { (byte)TweezerCommands.ReadHwParameters }, true);
            if (answer == null || answer.Length < 6)
            {
                throw new TweezerException(string.Format("Tweezer '{0}' answered {1} bytes to {2}, 6 expected", SerialNumber, answer?.Length ?? 0, TweezerCommands.ReadHwParameters), ApplicationErrors.Unspecified);
            }
            voltageInADCounts = (ushort)((answer[0] << 8) + answer[1]);
            currentInADCounts = (ushort)((answer[2] << 8) + answer[3]);
            temperature = (short)((answer[4] << 8) + answer[5]) / 10.0;
            AddTemperature(temperature);
        }

        /// <summary>
        /// The supply voltage and motor current the tweezer has now (the mean of several readings) become
        /// the values it is checked against.
        /// </summary>
        public void DetermineMostAccurateValuesForVoltageCheckAndCurrentCheck()
        {
            double voltage = 0, current = 0;
            for (int i = 0; i < NrOfSamplesForChecks; i++)
            {
                ReadHwParameters(out ushort v, out ushort c, out _);
                voltage += v;
                current += c;
            }
            configuration.VoltageCheckInADCounts = (ushort)Math.Round(voltage / NrOfSamplesForChecks);
            configuration.CurrentCheckInADCounts = (ushort)Math.Round(current / NrOfSamplesForChecks);
            Utils.ReportProgress(string.Format("Tweezer '{0}': voltage check {1}, current check {2} [AD counts]", SerialNumber, configuration.VoltageCheckInADCounts, configuration.CurrentCheckInADCounts));
        }

        /// <summary>
        /// Every temperature read so far (a new one is read first), as CSV.
        /// </summary>
        public string GetTemperatureCourse()
        {
            ReadHwParameters(out _, out _, out _);
            var csv = new StringBuilder("Time;Temperature [°C]" + Environment.NewLine);
            lock (temperatureCourse)
            {
                foreach (var sample in temperatureCourse)
                {
                    csv.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss};{1:F1}", sample.Key, sample.Value));
                }
            }
            return csv.ToString();
        }

        /// <summary>
        /// Crossing <see cref="TweezerConfiguration.MaxTemperature"/> forbids (or again allows) moving the
        /// sensor down.
        /// </summary>
        private void AddTemperature(double temperature)
        {
            lock (temperatureCourse)
            {
                temperatureCourse.Add(new KeyValuePair<DateTime, double>(DateTime.Now, temperature));
            }
            bool nowTooHot = temperature > configuration.MaxTemperature;
            if (nowTooHot != tooHot)
            {
                tooHot = nowTooHot;
                SensorMayMoveDownStateChanged?.Invoke(this, new SensorMayMoveDownEventArgs(Name, !tooHot));
            }
        }
        #endregion

        #region checks
        public void SanityCheck()
        {
            if (!Initialized)
            {
                throw new TweezerException(string.Format("Tweezer '{0}' is not connected", SerialNumber), ApplicationErrors.NoTweezerConnected);
            }
        }

        /// <summary>
        /// Also compares its firmware with the newest "TW2_major_minor_build.hex" in the directory.
        /// </summary>
        public void SanityCheck(string firmwareDir)
        {
            SanityCheck();
            if (FirmwareVersion == 0)
            {
                return;     // not known (the simulator)
            }
            Version shipped;
            try
            {
                shipped = SoftwareVersionMatcher_Major_Minor_Build_Revision.GetNewestVersion(firmwareDir, RevisionIdentifier + ".hex", out _);
            }
            catch (SoftwareVersionMatcherException ex)
            {
                Utils.HandleExpectedException(ex);
                return;
            }
            var loaded = new Version(FirmwareVersion >> 8, FirmwareVersion & 0xFF, 0);
            if (loaded < shipped)
            {
                throw new TweezerFirmwareVersionException(string.Format("Tweezer '{0}' runs firmware {1}, older than {2} in '{3}'. Update the tweezer's firmware",
                    SerialNumber, UsbCommunicator.VersionToString(FirmwareVersion), shipped, firmwareDir));
            }
        }

        public void ReportConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("Tweezer");
            writer.WriteAttributeString("SerialNumber", SerialNumber);
            writer.WriteAttributeString("Firmware", UsbCommunicator.VersionToString(FirmwareVersion));
            serializer.Serialize(writer, configuration);
            writer.WriteEndElement();
        }
        #endregion

        #region EEPROM
        public byte[] GetConfigAsBytes()
        {
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, configuration);
                return stream.ToArray();
            }
        }

        public void SetConfigFromBytes(byte[] bytes)
        {
            try
            {
                configuration = bytes == null ? new TweezerConfiguration() : (TweezerConfiguration)serializer.Deserialize(new MemoryStream(bytes));
            }
            catch (InvalidOperationException ex) when (ex.InnerException is XmlException xmlException)
            {
                throw xmlException;
            }
            OnPropertyChanged(string.Empty);
        }

        public void SetConfigurationToDefault()
        {
            SetConfigFromBytes(null);
        }

        public string DeletePattern => RevisionIdentifier + "_*.*";

        public string SuggestFilename()
        {
            string serialNumber = new string((SerialNumber ?? string.Empty).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            return RevisionIdentifier + "_" + serialNumber + ".tw2";
        }

        /// <summary>
        /// The configuration image stored in the EEPROM.
        /// </summary>
        public byte[] RetrieveConfiguration()
        {
            byte[] header = ReadEeprom(BankConfiguration, 0, 2);
            int length = (header[0] << 8) + header[1];
            if (length == 0 || length > EepromSize - 2)
            {
                throw new EmptyEepromException(string.Format("The EEPROM of tweezer '{0}' holds no configuration", SerialNumber));
            }
            return ReadEeprom(BankConfiguration, 2, length);
        }

        /// <summary>
        /// Writes the image into the EEPROM and reads it back to verify it.
        /// </summary>
        public void StoreConfiguration(byte[] bytes)
        {
            if (bytes.Length > EepromSize - 2)
            {
                throw new EepromException(string.Format("The configuration ({0} bytes) does not fit into the EEPROM of tweezer '{1}'", bytes.Length, SerialNumber));
            }
            byte[] image = new byte[2 + bytes.Length];
            image[0] = (byte)(bytes.Length >> 8);
            image[1] = (byte)bytes.Length;
            Array.Copy(bytes, 0, image, 2, bytes.Length);
            WriteEeprom(BankConfiguration, 0, image);
            if (!ReadEeprom(BankConfiguration, 0, image.Length).SequenceEqual(image))
            {
                throw new EepromVerificationException(string.Format("The configuration read back from tweezer '{0}' differs from the one stored", SerialNumber));
            }
            Utils.ReportProgress(string.Format("The configuration of tweezer '{0}' has been stored", SerialNumber));
        }

        private string ReadSerialNumber()
        {
            byte[] bytes = ReadEeprom(BankSerialNumber, AddressSerialNumber, LengthSerialNumber);
            // An EEPROM never programmed reads 0xFF (or 0)
            return bytes[0] == 0xFF || bytes[0] == 0 ? UsbCommunicator.SerialNumberNone : Encoding.ASCII.GetString(bytes).TrimEnd('\0');
        }

        /// <summary>
        /// Asks at most one USB report per answer; the device may answer fewer bytes than asked.
        /// </summary>
        private byte[] ReadEeprom(byte bank, int address, int length)
        {
            var data = new List<byte>(length);
            while (data.Count < length)
            {
                int n = Math.Min(length - data.Count, UsbCommunicator.USBGEN_EP_SIZE);
                int a = address + data.Count;
                byte[] answer = communicator.WriteFile(new[] { (byte)TweezerCommands.ReadEeprom, bank, (byte)(a >> 8), (byte)a, (byte)(n >> 8), (byte)n }, true);
                if (answer == null || answer.Length == 0)
                {
                    throw new EepromException(string.Format("Tweezer '{0}' does not answer reading {1} bytes at {2} of EEPROM bank {3}", SerialNumber, n, a, bank));
                }
                data.AddRange(answer.Take(n));
            }
            return data.ToArray();
        }

        private void WriteEeprom(byte bank, int address, byte[] bytes)
        {
            for (int done = 0; done < bytes.Length; done += MaxDataPerWrite)
            {
                int n = Math.Min(bytes.Length - done, MaxDataPerWrite);
                int a = address + done;
                byte[] command = new byte[6 + n];
                new[] { (byte)TweezerCommands.WriteImageEeprom, bank, (byte)(a >> 8), (byte)a, (byte)(n >> 8), (byte)n }.CopyTo(command, 0);
                Array.Copy(bytes, done, command, 6, n);
                Send(command);
            }
        }
        #endregion

        private void Send(byte[] command)
        {
            if (communicator == null)
            {
                throw new TweezerException(string.Format("Tweezer '{0}' is not connected", SerialNumber), ApplicationErrors.NoTweezerConnected);
            }
            communicator.WriteFile(command, false);
        }

        public void Dispose()
        {
            (communicator as IDisposable)?.Dispose();
            communicator = null;
            Initialized = false;
        }
    }
}
