/*
 * Simulates a physical tester: it keeps observable state for a UI, stores EEPROM and flash images
 * in files, simulates three linear axes and a measurement unit, and talks to clients over two
 * named pipes. The constructor builds the stores and axes, restores saved state from
 * simulatorState.xml, and wires the head. It then opens pipes for the main application and the
 * wafer loader simulator and starts one long-running listener task for each, sharing one
 * cancellation token. A separate motion thread, once started, advances the axes about every 10 ms
 * while the application is connected and sends changed motion values and force samples. Dispose
 * cancels the listeners, stops the motion loop, writes state back to XML and disposes stores and
 * pipes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.MeasurementUnitInterface;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using Position = WELRORA.CoreCondorSigmaSimulator.Position;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigmaSimulator
{
    public partial class SimulatePhysicalTester : SimpleINotifyPropertyChangedImplementation, ISimulator, IXmlSerializable, IDisposable, IDataSender
    {
        /// <summary>
        /// Like the other notifying properties below, the setter raises PropertyChanged only when
        /// the value actually changes, so bound UI is not refreshed for repeated writes of the same
        /// value.
        /// </summary>
        public int SensorOverloadValue
        {
            get {  return _sensorOverloadValue; }
            set
            {
                if (_sensorOverloadValue != value)
                {
                    _sensorOverloadValue = value;
                    OnPropertyChanged("SensorOverloadValue");
                }
            }
        }

        /// <summary>
        /// Plain auto-property: unlike its neighbours, setting it raises no PropertyChanged.
        /// </summary>
        public int OverloadLimitMin { get; set; }

        public int OverloadLimitMax { get; set; }

        /// <summary>
        /// It means that the users wants force values, by default send force value 
        /// for every sample without being asked for it
        /// </summary>
        public bool ContinuouslySendForceMeasurementsEvents
        {
            // Backed by the application Settings rather than a field, so the choice survives
            // restarts; NextMotionSimulation reads it on every cycle to decide whether to send a
            // calibrated force sample.
            get { return Settings.Default.ContinuouslySendForceMeasurementsEvents; }
            set
            {
                // Save runs only when the value changes, so repeated writes with the same value do
                // not rewrite the user settings file.
                Settings settings = Settings.Default;
                if (settings.ContinuouslySendForceMeasurementsEvents != value)
                {
                    Settings.Default.ContinuouslySendForceMeasurementsEvents = value;
                    settings.Save();
                    OnPropertyChanged("ContinuouslySendForceMeasurementsEvents");
                }
            }
        }

        /// <summary>
        /// Defaults to attached; the constructor's ReadXml may overwrite it from saved state before
        /// AttachHead acts on it.
        /// </summary>
        private bool _headAttached = true;
        public bool HeadAttached
        {
            get { return _headAttached; }
            set
            {
                if (_headAttached != value)
                {
                    _headAttached = value;
                    OnPropertyChanged("HeadAttached");
                }
            }
        }

        public double SampleFrequency
        {
            get { return _sampleFrequency; }
            // The private setter limits changes to code inside this class; outside callers can
            // only read it.
            private set
            {
                if (_sampleFrequency != value)
                {
                    _sampleFrequency = value;
                    OnPropertyChanged("SampleFrequency");
                }
            }
        }

        public double RequestedSampleFrequency
        {
            get { return _requestedSampleFrequency; }
            private set
            {
                if (_requestedSampleFrequency != value)
                {
                    _requestedSampleFrequency = value;
                    OnPropertyChanged("RequestedSampleFrequency");
                }
            }
        }

        public uint UserData
        {
            get { return _userdata; }
            private set
            {
                if (_userdata != value)
                {
                    _userdata = value;
                    OnPropertyChanged("UserData");
                }
            }
        }

        public double LightIntensity
        {
            get { return _lightIntensity; }
            private set
            {
                if (_lightIntensity != value)
                {
                    _lightIntensity = value;
                    OnPropertyChanged("LightIntensity");
                }
            }
        }

        public bool Vacuum0
        {
            get { return _vacuum0; }
            private set
            {
                if (_vacuum0 != value)
                {
                    _vacuum0 = value;
                    OnPropertyChanged("Vacuum0");
                }
            }
        }

        public bool Vacuum1
        {
            get { return _vacuum1; }
            private set
            {
                if (_vacuum1 != value)
                {
                    _vacuum1 = value;
                    OnPropertyChanged("Vacuum1");
                }
            }
        }

        /// <summary>
        /// Packed version number: SendInitializeReply sends the high 16 bits as major and the low
        /// 16 bits as minor.
        /// </summary>
        public int ProtocolVersion
        {
            get { return _protocolVersion; }
            private set
            {
                if (_protocolVersion != value)
                {
                    _protocolVersion = value;
                    OnPropertyChanged("ProtocolVersion");
                }
            }
        }

        public int SoftwareVersion
        {
            get { return _softwareVersion; }
            private set
            {
                if (_softwareVersion != value)
                {
                    _softwareVersion = value;
                    OnPropertyChanged("SoftwareVersion");
                }
            }
        }

        /// <summary>
        /// Four input port states indexed by the integer value of GPIN_port; SimulateInputChange
        /// writes here, and an index outside 0..3 throws IndexOutOfRangeException.
        /// </summary>
        internal bool[] InPortStates = new bool[4];

        // Why this static constructor for upgrading the user settings?
        // Running a unittest the BaseDir is evaluated in the directory 
        // c:\coverage\WELRORA\CondorSigma\a1cgunbt\unittest\out\CoreCondorSigmaSimulator.dll
        // instead of
        // E:\WELRORA\CondorSigma\Software\unittest\out
        // All through the following static constructor.
        // We need to upgrade the UserSettings for evaluating the BaseDir at the right time.
        // Once we need to access CoreCondorSigmaSimulator from within WELRORA unittest .
        static SimulatePhysicalTester()
        {
            // Static state shared by every instance, set once before the first instance is
            // created.
            ledIndex = 0;
            ledOn = true;

            tsStorage = new TraceSwitch("logStorage", "");

            // Settings are migrated here, before any constructor or property reads
            // Settings.Default.
            UpgradeUserSettings();
        }

        public SimulatePhysicalTester(bool demoMode)
        {
            Utils45.LogFunctionCall(string.Format("{0}: {1}", "demoMode", demoMode));

            DemoMode = demoMode;

            // Default application under test; replaced if the saved state contains an
            // ApplicationUnderTest element.
            ApplicationUnderTest = ApplicationUnderTest.CreateDefault();

            // Protocol version 0.2, packed by MajorMinorToVersion.
            ProtocolVersion = Utils.MajorMinorToVersion(0, 2);

            // All image files and the saved simulator state live in an eepromImages folder under
            // Utils.BaseDir, which is created if it does not exist.
            eepromImageDir = Path.Combine(Utils.BaseDir, "eepromImages");
            Utils.CreateDirectories(eepromImageDir);

            // Defaults are extracted only when the folder holds no files at all; if even one file
            // exists, nothing is copied, so an individually deleted image is not restored.
            bool copyDefaultSimulatorFiles = Directory.GetFiles(eepromImageDir).Length == 0;
            if (copyDefaultSimulatorFiles)
            {
                CopyDefaultConfigurationFiles(eepromImageDir);
            }

            string eepromStoreConfigurationImageFilename = Path.Combine(eepromImageDir, "eepromSigmaSimulation.bin");
            string eepromStoreDspFirmwareImageFilename = Path.Combine(eepromImageDir, "eepromSimulationDspFirmwareImage.bin");
            string eepromStoreMotorDriverImageFilename = Path.Combine(eepromImageDir, "eepromSimulationMotorDriverImage.bin");

            fileSimulatorState = Path.Combine(eepromImageDir, "simulatorState.xml");

            // Each store is an EepromSimulator on a file with a fixed capacity in bytes: 16 KiB
            // here, 1 MiB for the flash store and DSP firmware image, 10 KiB for the motor driver
            // image; the two trailing arguments are the same for all four.
            eepromStoreConfigurationImage = new EepromSimulator(eepromStoreConfigurationImageFilename,
                16 * 1024,
                53,
                51);

            flashStoreConfigurationImage = new EepromSimulator(eepromStoreConfigurationImageFilename,
                1 * 1024 * 1024,
                53,
                51);

            eepromStoreDspFirmwareImage = new EepromSimulator(eepromStoreDspFirmwareImageFilename,
                1024 * 1024,
                53,
                51);

            eepromStoreMotorDriverImage = new EepromSimulator(eepromStoreMotorDriverImageFilename,
                (10) * 1024,
                53,
                51);

            // Maps each DspChip target to its backing store, so commands addressing a chip can
            // look up the store by key.
            stores = new Dictionary<DspChip, IStore>
                         {
                              {DspChip.EepromAssignedToTesterConfiguration, eepromStoreConfigurationImage}
                            , {DspChip.DspFirmwareImage, eepromStoreDspFirmwareImage}
                            , {DspChip.IPosImage, eepromStoreMotorDriverImage}
                            , {DspChip.FlashAssignedToTesterConfiguration, flashStoreConfigurationImage}
                         };

            // The reported manufacturing time is the last write time of this assembly's file, so
            // it changes whenever the assembly is rebuilt or replaced.
            FileInfo fileInfo = new FileInfo(Assembly.GetAssembly(GetType()).Location);
            manufacturingTime = fileInfo.LastWriteTime;

            // The list must hold X, Y, Z in that order: every lookup elsewhere indexes it with
            // axis - MotionAxes.X, so X is 0, Y is 1 and Z is 2.
            simulatedAxes = new List<SimulatedAxisLinear>();
            motorX = new SimulatedAxisLinear(MotionAxes.X);
            // Each axis's property changes are forwarded as xPos, yPos or zPos notifications on
            // this object.
            motorX.PropertyChanged += motorX_PropertyChanged;
            motorY = new SimulatedAxisLinear(MotionAxes.Y);
            motorY.PropertyChanged += motorY_PropertyChanged;
            motorZ = new SimulatedAxisLinear(MotionAxes.Z);
            motorZ.PropertyChanged += motorZ_PropertyChanged;

            simulatedAxes.Add(motorX);
            simulatedAxes.Add(motorY);
            simulatedAxes.Add(motorZ);

            // The measurement unit must exist before ReadXml, because a saved MeasurementUnit
            // element is copied into this instance rather than replacing it.
            SimulatedMeasurementUnit = new SimulatedRMU(this, eepromImageDir, demoMode);

            // Restores head state, measurement unit, application under test and per-axis values
            // saved by Dispose.
            if (File.Exists(fileSimulatorState))
            {
                using (XmlReader xmlReader = XmlReader.Create(fileSimulatorState))
                {
                    ReadXml(xmlReader);
                }
            }

            // Runs after the restore so the saved HeadAttached value decides whether the
            // measurement unit stays the command parser or is moved to the backup slot.
            AttachHead(HeadAttached);

            // Server pipe with 1024-byte in and out buffers, matching the 1024-byte read buffer in
            // SimulationThread; asynchronous mode is requested.
            streamToSigmaApplication = Utils.GetNamedPipeServerStream("simDsp", 1024, 1024, PipeOptions.Asynchronous);
            Trace.WriteLine(string.Format(" TransmissionMode simDsp = {0}", streamToSigmaApplication.TransmissionMode));

            streamToWaferLoaderSimulator = Utils.GetNamedPipeServerStream("simDspForSimWaferLoader", 1024, 1024, PipeOptions.Asynchronous);

            // Major and minor come from settings and are cast to ushort before packing, so values
            // above 65535 wrap.
            this.SoftwareVersion = Utils.MajorMinorToVersion((ushort)Settings.Default.SoftwareVersionMajor, (ushort)Settings.Default.SoftwareVersionMinor);
            // The flag is a readonly field initialised to true, so this always runs:
            // liftWaferPinUpInverted is port_1, making InPortStates[1] true and sending the input
            // event.
            if (simulateWaferLoaderRelatedHardware)
            {
                SimulateInputChange((int)liftWaferPinUpInverted, true);
            }

            // One token source serves both listener tasks; Dispose cancels it, and the listeners
            // observe it between reads.
            cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;

            // LongRunning gives the listener its own thread, since it blocks on WaitForConnection
            // and Read indefinitely; the token passed to StartNew only prevents the start if
            // already cancelled.
            Task.Factory.StartNew(
                () =>
                {
                    Utils45.LogStartBackgroundTask("Listen Sigma application");
                    try
                    {
                        SimulationThread(streamToSigmaApplication, cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        // Anything escaping the listener is logged here instead of leaving an
                        // unobserved faulted task.
                        Utils.HandleException(ex);
                    }
                },
                cancellationToken,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default);

            Task.Factory.StartNew(
                () =>
                {
                    Utils45.LogStartBackgroundTask("Listen to waferloader simulator");
                    try
                    {
                        ListenToWaferLoaderSimulator(streamToWaferLoaderSimulator, cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                },
                cancellationToken,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Wafer loader messages are decoded as UTF-8 and matched as whole strings in
        /// ParseCommandsFromWaferloaderSimulator.
        /// </summary>
        private readonly Encoding encodingWaferloaderSimulator = new UTF8Encoding();
        private readonly bool simulateWaferLoaderRelatedHardware = true;
        /// <summary>
        /// Port assignments for the wafer-loader-related input and output signals used by the
        /// simulated hardware.
        /// </summary>
        private readonly GPIN_port liftWaferPinUpInverted = GPIN_port.port_1;
        private readonly GPIN_port waferHandleSafeForLoaderInverted = GPIN_port.port_2;
        private readonly GPIN_port waferOnWorkholder08Inch = GPIN_port.port_2;
        private readonly GPIN_port waferOnWorkholder12Inch = GPIN_port.port_3;
        private readonly GPOUT_port liftWaferPins = GPOUT_port.port_3;

        /// <summary>
        /// Initial configuration flags combined with bitwise OR.
        /// </summary>
        private SigmaConfigurationFlags sigmaConfigurationFlags = SigmaConfigurationFlags.LedsGreenBarHorizontal
                                                                  | SigmaConfigurationFlags.LedFocusRedOn
                                                                  | SigmaConfigurationFlags.AutolightingOn;

        /// <summary>
        /// Extracts every WPF resource under the assembly's Images folder into destinationDir,
        /// building each resource URI from the assembly's pack-notation directory plus the resource
        /// name.
        /// </summary>
        void CopyDefaultConfigurationFiles(string destinationDir)
        {
            Assembly assembly = Assembly.GetAssembly(GetType());

            string assemblyDir = Utils.TypeToResourceDirectoryInPackNotation(assembly);
            List<string> imagesInAssembly = Utils.GetListOfWpfResources(assembly, "Images");
            foreach (string image in imagesInAssembly)
            {
                Utils.ExtractResource(new Uri(assemblyDir + image, UriKind.RelativeOrAbsolute), destinationDir);
            }
        }

        /// <summary>
        /// Outer loop reconnects after pipe errors; inner loop reads one chunk at a time and treats
        /// each non-empty read as one complete text message. Any exception other than IOException,
        /// including the SimulatorException for an unknown message or the cancellation exception,
        /// leaves both loops and ends the listener.
        /// </summary>
        private void ListenToWaferLoaderSimulator(NamedPipeServerStream streamToWaferloaderSimulator, CancellationToken cancellationToken)
        {
            const string pipeServerName = "waferloader simulator";

            try
            {
                while (true)
                {
                    try
                    {
                        Trace.WriteLine("Wait for connection from waferloader simulator");
                        streamToWaferloaderSimulator.WaitForConnection();
                        Trace.WriteLine("Connected to waferloader simulator");
                        // WaferloaderOnline becomes true on each connection and false after an
                        // IOException and when the listener ends.
                        this.WaferloaderOnline = true;

                        byte[] buffer = new byte[1024];

                        // loop as long as a read command returns something
                        while (true)
                        {
                            // Blocks until data arrives or the client closes; cancellation is not
                            // observed while blocked here.
                            int nrOfBytesRead = streamToWaferloaderSimulator.Read(buffer, 0, buffer.Length);

                            // reading 0 bytes from the stream results in disconnection
                            if (nrOfBytesRead == 0)
                            {
                                // A zero-byte read means the client closed its end; the pipe must
                                // be disconnected before it can accept the next client.
                                streamToWaferloaderSimulator.Disconnect();
                                Trace.WriteLine("Wait for renewed connection to " + pipeServerName);
                                streamToWaferloaderSimulator.WaitForConnection();
                                Trace.WriteLine("Connected to " + pipeServerName);
                                this.WaferloaderOnline = true;
                            }
                            else
                            {
                                // copy only what has been read !!!
                                byte[] bytes = new byte[nrOfBytesRead];
                                // Decoding the whole 1024-byte buffer would append leftover bytes
                                // from earlier reads and zeros, and no command string would match;
                                // e.g. a 13-byte "WAFERUNLOADED" decodes correctly only from a
                                // 13-byte copy.
                                Array.Copy(buffer, 0, bytes, 0, nrOfBytesRead);
                                ParseCommandsFromWaferloaderSimulator(bytes);
                            }

                            // The ThrowIfCancellationRequested exception is not an IOException, so
                            // it is caught by the general handler below, which logs it and reports
                            // a restart message.
                            cancellationToken.ThrowIfCancellationRequested();

                            if ((nrOfBytesRead > 0) && streamToWaferloaderSimulator.ReadMode == PipeTransmissionMode.Message && (!streamToWaferloaderSimulator.IsMessageComplete))
                            {
                                continue;
                            }

                            cancellationToken.ThrowIfCancellationRequested();
                        }
                    }
                    catch (IOException ex)
                    {
                        // A broken pipe lands here: the loader is marked offline, the pipe is
                        // disconnected, and the outer loop then waits for a fresh connection.
                        Trace.WriteLine(ex.Message + ": Waiting for renewed connection to " + pipeServerName);
                        Utils.HandleExpectedException(ex);
                        this.WaferloaderOnline = false;
                        // A broken pipe has to be disconnected before WaitForConnection takes a renewed connection.
                        try { streamToWaferloaderSimulator.Disconnect(); } catch (InvalidOperationException) { }
                        // Waits on the cancellation handle rather than sleeping, so a Cancel
                        // during the half-second pause ends the wait at once.
                        cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(0.5));
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            catch (ObjectDisposedException ode)
            {
                Utils.HandleException(ode);
                Trace.WriteLine("Application is being closed");
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
                Utils.ReportProgress(ex.Message + Environment.NewLine + "Restart this simulation");
            }

            // Reached after either catch block, so the loader is reported offline whenever the
            // listener stops.
            this.WaferloaderOnline = false;
        }

        /// <summary>
        /// This simulator acquires the streams from the pipe server based on named pipe and lets it respond according to the
        /// protocol that has been agreed upon. It continuously waits for new client connections for renewed 
        /// communications.
        /// </summary>
        private void SimulationThread(NamedPipeServerStream streamToSigmaApplication, CancellationToken cancellationToken)
        {
            // Serves the main application's command pipe with the same reconnect structure as the
            // wafer loader listener, but it also drives SigmaApplicationOnline, which gates the
            // motion thread: set on connect, cleared on a clean disconnect and set again on
            // reconnect.
            const string pipeServerName = "Sigma application";

            try
            {
                while (true)
                {
                    try
                    {
                        Utils.ReportProgress("Wait for connection to " + pipeServerName);
                        streamToSigmaApplication.WaitForConnection();
                        Utils.ReportProgress("Connected to " + pipeServerName);

                        // StartSimulation, ResumeSimulation and StopSimulation only toggle
                        // SigmaApplicationOnline; the motion thread polls that flag.
                        StartSimulation();

                        byte[] buffer = new byte[1024];

                        // loop as long as a read command returns something
                        while (true)
                        {
                            int nrOfBytesRead = streamToSigmaApplication.Read(buffer, 0, buffer.Length);

                            // reading 0 bytes from the stream results in disconnection
                            if (nrOfBytesRead == 0)
                            {
                                // Disconnect comes before StopSimulation so the pipe is released
                                // first; while no client is connected the motion thread idles in
                                // 100 ms steps.
                                streamToSigmaApplication.Disconnect();
                                StopSimulation();
                                Utils.ReportProgress("Wait for renewed connection to " + pipeServerName);
                                streamToSigmaApplication.WaitForConnection();
                                Utils.ReportProgress("Connected to " + pipeServerName);
                                Trace.WriteLine(Utils.Separator2 + Environment.NewLine);
                                ResumeSimulation();
                            }
                            else if (streamToSigmaApplication.ReadMode == PipeTransmissionMode.Message)
                            {
                                // In message mode Parse receives the full 1024-byte buffer, not
                                // only the bytes read, and its return value is not used here.
                                Parse(buffer);
                            }
                            else
                            {
                                // A byte-mode pipe (Mono) can deliver several commands in one
                                // read: each Parse takes the command at the start and returns its
                                // length.
                                for (int start = 0; start < nrOfBytesRead;)
                                {
                                    byte[] command = new byte[nrOfBytesRead - start];
                                    Array.Copy(buffer, start, command, 0, command.Length);
                                    start += Parse(command);
                                }
                            }

                            cancellationToken.ThrowIfCancellationRequested();

                            // For a message-mode pipe with a partly read message, this jumps
                            // straight to the next Read for the remainder.
                            if ((nrOfBytesRead > 0) && streamToSigmaApplication.ReadMode == PipeTransmissionMode.Message && (!streamToSigmaApplication.IsMessageComplete))
                            {
                                continue;
                            }

                            cancellationToken.ThrowIfCancellationRequested();
                        }
                    }
                    catch (IOException ex)
                    {
                        // Unlike the wafer loader listener, the connection status is shown through
                        // ReportProgress as well as logged.
                        Utils.ReportProgress(ex.Message + ": Waiting for renewed connection to " + pipeServerName);
                        Utils.HandleExpectedException(ex);
                        // A broken pipe has to be disconnected before WaitForConnection takes a renewed connection.
                        try { streamToSigmaApplication.Disconnect(); } catch (InvalidOperationException) { }
                        cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(0.5));
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            catch (ObjectDisposedException ode)
            {
                // Raised when Dispose has disposed the pipe stream while this thread still uses
                // it.
                Utils.HandleException(ode);
                Trace.WriteLine("Application is being closed");
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
                Utils.ReportProgress(ex.Message + Environment.NewLine + "Restart this simulation");
            }
        }

        /// <summary>
        /// For the time being I just created a simulate action on the gpin portes which will send an event over to the client
        /// using inputstate changes.
        /// </summary>
        internal void SimulateInputChange(int index, bool state)
        {
            // Stores the state, always sends an ExternalInput event, and sends the
            // ExternalInputChanged event only when the client has subscribed; messageIndex is
            // passed as it is and not incremented here.
            InPortStates[index] = state;

            GPIN_port gpinPort = (GPIN_port)index;
            SendGenericEventExternalInput(gpinPort, state);

            if (clientSubscribedToInputChangeEvents)
            {
                SendGenericEventExternalInputChanged(messageIndex, gpinPort, state);
            }
        }

        /// <summary>
        /// Attaching restores the backed-up unit if there is one, subscribes to its bootloader
        /// request and makes it the command parser. Detaching unsubscribes, keeps the unit in
        /// backupSimulatedMeasurementUnit and clears both references, so commands for the
        /// measurement unit then have no parser.
        /// </summary>
        private void AttachHead(bool attach)
        {
            HeadAttached = attach;
            if (HeadAttached)
            {
                if (backupSimulatedMeasurementUnit != null)
                {
                    SimulatedMeasurementUnit = backupSimulatedMeasurementUnit;
                }
                SimulatedMeasurementUnit.BootloaderModeRequested += SimulatedMeasurementUnit_BootloaderModeRequested;
                commandParserMeasurementUnitOrBootloader = SimulatedMeasurementUnit;
                Trace.WriteLine(string.Format("commandParser = '{0}'", commandParserMeasurementUnitOrBootloader.GetType().Name));
            }
            else
            {
                SimulatedMeasurementUnit.BootloaderModeRequested -= SimulatedMeasurementUnit_BootloaderModeRequested;
                backupSimulatedMeasurementUnit = SimulatedMeasurementUnit;
                SimulatedMeasurementUnit = null;
                commandParserMeasurementUnitOrBootloader = null;
                Trace.WriteLine("commandParser = null");
            }
        }

        /// <summary>
        /// The measurement unit is dropped without a backup and a new SimulatedBootloader becomes
        /// the command parser; with SimulatedMeasurementUnit null, NextMotionSimulation stops
        /// simulating forces.
        /// </summary>
        private void SimulatedMeasurementUnit_BootloaderModeRequested(object sender, EventArgs e)
        {
            Utils45.LogStartBackgroundTask();

            SimulatedMeasurementUnit = null;
            commandParserMeasurementUnitOrBootloader = new SimulatedBootloader(this);
            Trace.WriteLine(string.Format("commandParser = '{0}'", commandParserMeasurementUnitOrBootloader.GetType().Name));
        }

        /// <summary>
        /// Creates the motion thread only on the first call; later calls do nothing. As a
        /// background thread it does not keep the process alive, and it ends when
        /// abortSimulationRequested is set.
        /// </summary>
        private void StartOrResumeMotionSimulation()
        {
            if (simulateMotionThread == null)
            {
                simulateMotionThread = new Thread(SimulateMotionThread)
                {
                    Name = "SimulateMotionThread",
                    IsBackground = true
                };
                simulateMotionThread.Start();
            }
        }

        private void StartSimulation()
        {
            SigmaApplicationOnline = true;
        }

        private void ResumeSimulation()
        {
            SigmaApplicationOnline = true;
        }

        private void StopSimulation()
        {
            SigmaApplicationOnline = false;
        }

        private void StopMotion(MotionAxes motionAxis)
        {
            // All stops all three axes. Any other value stops the single axis it names.
            if (motionAxis == MotionAxes.All)
            {
                for (MotionAxes axis = MotionAxes.X; axis <= MotionAxes.Z; axis++)
                {
                    simulatedAxes[axis - MotionAxes.X].Stop();
                }
            }
            else
            {
                // The enum offset picks the list entry, e.g. MotionAxes.Y gives index 1.
                simulatedAxes[motionAxis - MotionAxes.X].Stop();
            }
        }

        public object GetUIElementSimulator()
        {
            // Returns a new control bound to this simulator on every call.
            return new UserControlCondorSigmaSimulator(this);
        }

        public void SimulateLoadApplication()
        {
            ApplicationUnderTest.Loaded = true;
        }

        public void SimulateUnloadApplication()
        {
            ApplicationUnderTest.Loaded = false;
        }

        public void SimulateError()
        {
            SendGenericEventErrorOccurred(errorEnums.ErrorNotYetCategorized, "just a test propagation of an error");
        }

        internal void SimulateTPError()
        {
            // Reports a tool protection violation with the limit and a value one ADC count above
            // it, for sample index 0.
            SendForceMeasurementsEventMeasurementUnitForceLimitExceededADCCounts(0, ToolProtectionForceLimitADCCounts, ToolProtectionForceLimitADCCounts + 1);
        }

        internal void SimulateChangeHeadAttached(bool attached)
        {
            Utils45.LogFunctionCall(string.Format("{0}: {1}", "attached", attached));
            AttachHead(attached);
            // Sends the state that AttachHead left in HeadAttached.
            SendMeasurementUnitControlEventHeadAttached(HeadAttached);
        }

        /// <summary>
        /// For each axis, sends position, velocity and motion state only when they differ from the
        /// last value sent, then records what was sent. ReadyPositioning is sent only in a cycle
        /// where the speed changes to exactly 0.0; e.g. speed 5.0 then 0.0 sends a velocity event
        /// and ReadyPositioning once, and later cycles at 0.0 send neither.
        /// </summary>
        private void SendMotionStateInfo()
        {
            for (MotionAxes iAxis = MotionAxes.X; iAxis <= MotionAxes.Z; iAxis++)
            {
                bool motionStateReadyPositioning = false;
                var axis = simulatedAxes[iAxis - MotionAxes.X];
                if (axis.PositionLastSent != axis.Position)
                {
                    SendMotionEventPositionLinear(iAxis, axis.Position);
                    axis.PositionLastSent = axis.Position;
                }

                if (axis.SpeedLastSent != axis.Speed)
                {
                    SendMotionEventVelocityLinear(iAxis, axis.Speed);
                    axis.SpeedLastSent = axis.Speed;
                    if (axis.Speed == 0.0)
                    {
                        motionStateReadyPositioning = true;
                    }
                }

                if (axis.MotionStateLastSent != axis.MotionState)
                {
                    SendMotionEventState(iAxis, axis.MotionState);
                    axis.MotionStateLastSent = axis.MotionState;
                }

                if (motionStateReadyPositioning)
                {
                    // Sent after the state event of the same cycle, so a client sees the new
                    // motion state before the ready notice.
                    SendMotionEventReadyPositioning(iAxis);
                }
            }
        }

        private void SimulateSendDetailedPositionInformation()
        {
            Utils45.LogFunctionCall(this);

            // Fills all MaxArraySize blocks with test values: sinus is the block index cast to
            // short, cosinus 1 and angle 3.14.
            DetailedPositionInformation[] blocks = new DetailedPositionInformation[DetailedPositionInformation.MaxArraySize];
            for (int ix = 0; ix < blocks.Length; ix++)
            {
                var p = new DetailedPositionInformation
                {
                    sinus = (short)ix,
                    cosinus = 1,
                    angle = 3.14
                };
                blocks[ix] = p;
            }

            SendBlocksWithDetailedPositionInformation(MotionAxes.X, blocks);    // this does break the protocol and looks like a mistake but it is deliberate
        }

        /// <summary>
        /// One simulation step: the axes are advanced first, so the motion events and the force
        /// sample both use the same timestamp and position.
        /// </summary>
        private void NextMotionSimulation()
        {
            var now = DateTime.Now;

            // Simulate motors
            Position position = SimulateMotors(now);

            // Send Linear and/or Rotating Motion Info
            SendMotionStateInfo();

            // Simulate Forces in the RMU
            if (SimulatedMeasurementUnit == null) // while not attached nothing to do
            {
                return;
            }

            // With touchdown detection enabled, motion is aborted and a touchdown event reporting
            // the limit and limit + 1.0 is sent once; tdEventHasBeenSent is cleared only after
            // detection is disabled, which re-arms it.
            if (SimulatedMeasurementUnit.TDDetectionEnabled)
            {
                if (!tdEventHasBeenSent)
                {
                    Motion_Abort(AbortReason.Touchdown);
                    SimulatedMeasurementUnit.SendMUEventTouchdownForceExceeded((SensorId)SimulatedMeasurementUnit.PositionCurrentSensor, SimulatedMeasurementUnit.TouchdownLimit, SimulatedMeasurementUnit.TouchdownLimit + 1.0);
                    tdEventHasBeenSent = true;
                }
            }
            else
            {
                tdEventHasBeenSent = false;
                // Force is modelled by the application under test from the current position;
                // samples are sent only while touchdown detection is off.
                double simulatedForce = ApplicationUnderTest.GetSimulatedForceValue(position);
                if (ContinuouslySendForceMeasurementsEvents)
                {
                    var forceCounts = force2RawAdCounts(simulatedForce);
                    // Post-increment: the sample carries the current index and the next sample
                    // gets the following one.
                    var sampleIndex = messageIndex++;
                    SendForceMeasurementsEventSampleCalibrated(sampleIndex, now.TimeOfDay.TotalSeconds, position.xPos, position.yPos, position.zPos, simulatedForce, forceCounts);
                }
            }
        }

        /// <summary>
        /// Inverts the linear calibration force = f0 + f1 * counts, e.g. f0 = 0.5, f1 = 0.01 and
        /// force 1.5 give (1.5 - 0.5) / 0.01 = 100 counts; the cast truncates toward zero. Without
        /// parameters or with f1 = 0 it returns 0 and avoids dividing by zero.
        /// </summary>
        private int force2RawAdCounts(double force)
        {
            if (calibrationParameters == null ||
                calibrationParameters.f1 == 0)
            {
                return 0;
            }

            return (int)((force - calibrationParameters.f0) / calibrationParameters.f1);
        }

        /// <summary>
        /// All three axes are advanced to the same timestamp; Math.Sign maps the speed to -1, 0 or
        /// 1, which is cast to MoveDirection for each axis.
        /// </summary>
        private Position SimulateMotors(DateTime now)
        {
            Position position = new Position();
            for (MotionAxes iAxis = MotionAxes.X; iAxis <= MotionAxes.Z; iAxis++)
            {
                SimulatedAxisLinear axis = simulatedAxes[iAxis - MotionAxes.X];
                axis.CalculateNewValues(now);
                switch (iAxis)
                {
                    case MotionAxes.X:
                        position.xPos = axis.Position;
                        position.xPosMoveDirection = (MoveDirection)Math.Sign(axis.Speed);
                        break;
                    case MotionAxes.Y:
                        position.yPos = axis.Position;
                        position.yPosMoveDirection = (MoveDirection)Math.Sign(axis.Speed);
                        break;
                    case MotionAxes.Z:
                        position.zPos = axis.Position;
                        position.zPosMoveDirection = (MoveDirection)Math.Sign(axis.Speed);
                        break;
                }
            }

            return position;
        }

        private bool TouchdownForceLimitExceeded(double force)
        {
            // Strictly greater: a force equal to the limit does not count as exceeded.
            if (force > SimulatedMeasurementUnit.TouchdownLimit)
            {
                return true;
            }

            return false;
        }
        private bool ToolprotectForceLimitExceededADCCounts(double forceInADCCounts)
        {
            // A limit of 0.0 disables the check; with a limit of 1000, 1000 counts returns false
            // and 1001 returns true.
            if (ToolProtectionForceLimitADCCounts != 0.0 && forceInADCCounts > ToolProtectionForceLimitADCCounts)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// While the application is offline the thread only polls every 100 ms; online, it runs one
        /// step and sleeps 10 ms, so steps come at most about 100 times a second.
        /// </summary>
        private void SimulateMotionThread()
        {
            Utils45.LogStartBackgroundTask();
            do
            {
                if (!SigmaApplicationOnline)
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(100));
                    // In a do-while, continue jumps to the loop condition, so
                    // abortSimulationRequested is still checked while idle.
                    continue;
                }

                NextMotionSimulation();
                Thread.Sleep(TimeSpan.FromMilliseconds(10));
            }
            while (!abortSimulationRequested);
        }

        /// <summary>
        /// Calls to this method are removed by the compiler in builds without the DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        private void DemonstrateDebugValues()
        {
            var sampleIndex = 100;
            int pause = 200;
            bool flag = false;
            double testValue = 1.14;
            string testString = "Hello WELRORA";

            // Post-increment and post-decrement pass the original values, so 100 and 200 are sent.
            SendGenericDebugDataEvent(sampleIndex++, pause--, flag, testValue, testString);

            var error = errorEnums.ErrorNotYetCategorized;
            SendGenericEventErrorOccurred(error, $"Error '{error}' coming from the motherboard");
        }

        private void SendInitializeReply()
        {
            // The packed value is split into its high and low 16 bits, e.g. a packed value of 2 is
            // sent as major 0, minor 2.
            SendConfigurationEventProtocolVersionInfo((ushort)(ProtocolVersion >> 16), (ushort)ProtocolVersion);
            SendConfigurationEventSoftwareVersionInfo((ushort)(SoftwareVersion >> 16), (ushort)SoftwareVersion);
            // The reply order is protocol version, software version, then build time.
            HandleCommandConfigurationGetBuildTime();
        }

        private void Motion_Abort(AbortReason abortReason)
        {
            // Sets the shared abort flag and then aborts every axis with the same reason.
            abortMotionRequested = true;
            for (MotionAxes i = MotionAxes.X; i <= MotionAxes.Z; i++)
            {
                simulatedAxes[i - MotionAxes.X].Abort(abortReason);
            }
        }
        private void SendData(List<byte> data)
        {
            // Copies the accumulated bytes into an array and writes them with WriteFile.
            WriteFile(data.ToArray());
        }

        public void ParseCommandsFromWaferloaderSimulator(byte[] bytes)
        {
            // The whole decoded string must equal a command exactly and case-sensitively; no
            // trimming is done, so a trailing newline or two messages in one read match nothing.
            string message = encodingWaferloaderSimulator.GetString(bytes);
            Utils45.LogFunctionCall("'" + message + "'");

            switch (message)
            {
                case "WAFER08INCHLOADED":
                    Wafer08InchPresent = true;
                    break;
                case "WAFER12INCHLOADED":
                    Wafer12InchPresent = true;
                    break;
                case "WAFERUNLOADED":
                    Wafer08InchPresent = false;
                    Wafer12InchPresent = false;
                    break;
                default:
                    // Unknown messages throw; in ListenToWaferLoaderSimulator this ends the
                    // listener with a restart message.
                    throw new SimulatorException("Command '" + message + "' from waferloader simulator not yet accepted");
            }
        }

        #region IDisposable support

        protected virtual void Dispose(bool disposing)
        {
            Utils45.LogFunctionCall(this);

            // Cancellation runs on every call, even after disposal, so the listener tasks are
            // always asked to stop.
            cancellationTokenSource?.Cancel();

            if (!_disposed)
            {
                if (disposing)
                {
                    // Ends the motion thread's do-while after its current iteration.
                    abortSimulationRequested = true;

                    // Overwrites simulatorState.xml under a Simulator root element, which ReadXml
                    // skips over while reading the saved children on the next start.
                    using (XmlWriter xmlWriter = XmlWriter.Create(this.fileSimulatorState, Utils.MyXmlWriterSettings))
                    {
                        xmlWriter.WriteStartElement("Simulator");
                        WriteXml(xmlWriter);
                        xmlWriter.WriteEndElement();
                    }

                    // State is written before the measurement unit and pipes are disposed, so
                    // WriteXml still sees live objects.
                    Utils.SafeDispose(
                        eepromStoreConfigurationImage as IDisposable,
                        SimulatedMeasurementUnit,
                        streamToSigmaApplication,
                        streamToWaferLoaderSimulator);

                    cancellationTokenSource?.Dispose();

                    _disposed = true;
                }
            }
        }

        public void Dispose()
        {
            // The standard pattern: dispose managed resources, then skip finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable support

        /// <summary>
        /// Any property change on the X axis is published as a change of xPos, whatever property
        /// changed.
        /// </summary>
        private void motorX_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("xPos");
        }

        private void motorY_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("yPos");
        }

        private void motorZ_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("zPos");
        }

        /// <summary>
        /// Simulator log message
        /// </summary>
        /// <param name="parameters">parameters to log</param>
        private void LogSendSmart(string parameters, [System.Runtime.CompilerServices.CallerMemberName] string nameCallingFunction = "")
        {
            Trace.WriteLine(Utils.Timestamp + " > Controller." + nameCallingFunction + "(" + parameters + ")");
        }

        private void LogReceiveSmart(string parameters = null, [System.Runtime.CompilerServices.CallerMemberName] string nameCallingFunction = "")
        {
            Trace.WriteLine(Utils.Timestamp + " < Controller." + nameCallingFunction + "(" + parameters + ")");
        }

        private void LogSend(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " > Controller." + msg);
        }

        private void LogReceive(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " < Controller." + msg);
        }

        #region IXmlSerializable

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // Returns null, as IXmlSerializable implementations normally do.
            return null;
        }

        /// <summary>
        /// Reads nodes in order and reacts to element names; Simulator and Axes are only containers
        /// whose children are then read in turn, and end elements are consumed as they appear.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                    {
                        // Empty elements carry no content, so they are skipped without effect.
                        if (reader.IsEmptyElement)
                        {
                            break;
                        }

                        string elementName = reader.Name;
                        switch (elementName)
                        {
                            case "Simulator":
                                break;

                            case "Axes":
                                break;

                            case "HeadAttached":
                                // Boolean.Parse accepts only "true" or "false" in any letter case
                                // and throws FormatException otherwise.
                                HeadAttached = Boolean.Parse(reader.ReadString());
                                break;

                            case "MeasurementUnit":
                                SimulatedRMU simulatedMeasurementUnit = LocalXmlUtils.Read<SimulatedRMU>(reader);
                                // Copies into the existing unit, so SimulatedMeasurementUnit must
                                // be non-null here; the constructor creates it before calling
                                // ReadXml.
                                SimulatedMeasurementUnit.Copy(simulatedMeasurementUnit);
                                break;


                            case "ApplicationUnderTest":
                                this.ApplicationUnderTest = new ApplicationUnderTest();
                                this.ApplicationUnderTest.ReadXml(reader);
                                break;

                            case "Axis":
                                // The saved axis is matched by AxisId to a live axis; a saved axis
                                // with no match is ignored.
                                SimulatedAxis simulatedAxis = LocalXmlUtils.Read<SimulatedAxis>(reader);
                                foreach (var axis in simulatedAxes)
                                {
                                    if (axis.AxisId == simulatedAxis.AxisId)
                                    {
                                        axis.Copy(simulatedAxis);
                                    }
                                }
                                break;

                            default:
                                // Unknown elements go to HandleUnhandledElement with false as its
                                // last argument.
                                XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false);
                                break;
                        }
                    }
                    break;

                    case System.Xml.XmlNodeType.EndElement:
                        // ReadEndElement consumes the end tag.
                        reader.ReadEndElement();
                        break;
                }
            }
        }

        #endregion IXmlSerializable
    }
}
