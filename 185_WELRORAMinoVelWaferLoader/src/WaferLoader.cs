/*
 * Connects the bond tester to an external wafer loader over TCP. The tester is the server and the
 * loader is the client. Initialize starts a listener and a long-running ListenLoop, which accepts
 * one loader connection at a time, splits the byte stream into CRLF-terminated text commands and
 * sends each to ParseEnumeratableMessage. That method dispatches on the first comma-separated
 * field, drives the wafer table and tester through the Handle* methods, and replies with
 * "command,ACK" or "command,NAK,xx". Outgoing requests that need an answer go through SendSync,
 * which waits on the shared ACK/NAK events that the receive thread sets. Connection, port and
 * pin-timing settings persist in application settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using WELRORA.CoreCondorSigma;
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.MinoVel.WaferLoader
{
    public class WaferLoader : SimpleINotifyPropertyChangedImplementation, IWaferLoader, IPeripheral
    {
        /// <summary>
        /// Stored by GetOverView and then passed to each manual-mode control that UserControl
        /// creates; it stays null until GetOverView has been called.
        /// </summary>
        IUserRightsEvaluator userRightsEvaluator;
        #region Variables

        /// <summary>
        /// UTF-8 is used in both directions, for decoding received bytes in Parse and for encoding
        /// outgoing lines in SendAsync.
        /// </summary>
        static readonly Encoding encoding = Encoding.UTF8;
        /// <summary>
        /// Set only by InjectBondtester. Most handlers dereference it without a null check, so it
        /// must be injected before the loader sends START or later commands.
        /// </summary>
        WELRORA.CoreCondorSigma.CoreCondorSigma _bondTester;

        /// <summary>
        /// Static, so every instance shares the one listener that the most recent Initialize call
        /// created.
        /// </summary>
        static TcpListener tcpListener;

        /// <summary>
        /// The socket of the loader that most recently connected. All replies and requests are
        /// written to it, including those from the receive thread.
        /// </summary>
        Socket socket;

        /// <summary>
        /// Keep-alive traffic that MayBeLogged filters out so the trace is not flooded with
        /// heartbeat lines.
        /// </summary>
        static readonly WaferLoaderCommands[] CommandsNotToLog = { WaferLoaderCommands.SERVER_ALIVE, WaferLoaderCommands.CLIENT_ALIVE };

        /// <summary>
        /// Manual-reset so that, once Dispose sets it, it stays signalled and wakes every pending
        /// SendOnceSync wait.
        /// </summary>
        EventWaitHandle eventDisposing;
        /// <summary>
        /// Set by the receive thread when an UNLOAD,ACK reply arrives. It is auto-reset, so each
        /// signal releases exactly one waiting SendOnceSync.
        /// </summary>
        EventWaitHandle eventAck;
        /// <summary>
        /// Counterpart of eventAck for an UNLOAD,NAK reply. SendOnceSync waits on both events.
        /// </summary>
        EventWaitHandle eventNak;

        /// <summary>
        /// Passed as the lift/hold flag to the wafer-table calls, so the pins always lift the wafer
        /// and pin vacuum is switched on where this flag is the hold argument.
        /// </summary>
        const bool liftWafer = true;

        #endregion //Variables

        #region Constructor

        /// <summary>
        /// Serializes SendSync so that only one request at a time waits on the shared ACK/NAK
        /// events. Otherwise one caller could consume another caller's reply.
        /// </summary>
        readonly object syncObjectWriteWaferLoader = new LockClass();

        static WaferLoader()
        {
            // Runs once per process before the first instance is created, so migrated user
            // settings are already in place when the constructor reads IPAddressAsString.
            UpgradeUserSettings();
        }

        public WaferLoader()
        {
            // On first use no listen address is stored, so the first IPv4 candidate of this
            // machine is taken; the setter saves it, so later starts reuse it.
            if (string.IsNullOrEmpty(this.IPAddressAsString))
            {
                var result = Utils.GetPossibleIPAddresses(AddressFamily.InterNetwork);
                if (result != null)
                    this.IPAddressAsString = result[0];
            }

            // The acknowledgement events must exist before Initialize starts the receive thread,
            // because the UNLOAD handler sets them from that thread.
            this.eventDisposing = new ManualResetEvent(false);
            this.eventAck = new AutoResetEvent(false);
            this.eventNak = new AutoResetEvent(false);
        }

        #endregion //Constructor

        #region Logging

        /// <summary>
        /// Outgoing lines are prefixed with "&gt;" and incoming lines with "&lt;" so the trace
        /// shows direction. The trailing CR/LF is trimmed so each message stays on one trace line.
        /// </summary>
        static void LogSend(string msg)
        {
            // withAck is true because the keep-alive messages this side sends are replies such as
            // "CLIENT_ALIVE,ACK", which split into two fields.
            if (MayBeLogged(msg, withAck: true))
                Trace.WriteLine(Utils.Timestamp + " > WaferLoaderMinoVel." + msg.TrimEnd(new[] { '\r', '\n' }));
        }

        internal static void LogReceive(string msg)
        {
            // Incoming keep-alives are bare commands, one field, so withAck is false here.
            if (MayBeLogged(msg, withAck: false))
                Trace.WriteLine(Utils.Timestamp + " < WaferLoaderMinoVel." + msg);
        }

        #endregion //Logging

        #region IWaferLoader

        public string Name => "Minovel waferloader";
        public bool IgnoreWaferPresent { get; set; }

        public UIElement UserControl
        {
            get
            {
                // A new control is built on every read, so each caller gets its own view bound to
                // this instance.
                return new UserControlWaferLoaderManualMode(this, this.userRightsEvaluator);
            }
        }

        public event EventHandler<EventArgs> OnlineStateChanged;
        public event EventHandler<EventArgs> OnlineRemoteIsLocked;

        /// <summary>
        /// Must be called once before any exchange with the loader. It binds the shared listener
        /// and starts the receive loop on a dedicated long-running task that runs until ListenLoop
        /// gives up.
        /// </summary>
        public void Initialize(CancellationToken cancellationToken)
        {
            try
            {
                // AnyIPAddress listens on all interfaces; otherwise the stored address is parsed,
                // and it must belong to this machine or Start fails with a SocketException.
                if (AnyIPAddress)
                    tcpListener = new TcpListener(IPAddress.Any, this.Port);
                else
                    tcpListener = new TcpListener(IPAddress.Parse(this.IPAddressAsString), this.Port);
                tcpListener.Start();

                Task.Factory.StartNew(ListenLoop, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
            }
            catch (SocketException ex)
            {
                // A SocketException here usually means the stored address is no longer on this
                // machine. It is rethrown as a warning that tells the operator how to pick a new
                // address.
                throw new MinoVelWaferLoaderException("The network configuration for the waferloader may have changed. Please change the IP address to listen to (info screen, right mouse click on waferloader, select any suggested address from the combobox)", ApplicationErrors.NetworkConfigurationMayHaveChanged, ex) { ErrorSeverity = ErrorSeverity.WarningWhichShouldBeFixedAsoonAsPossible };
            }
        }

        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            // Remembered so the UserControl property can later build manual-mode controls with the
            // same rights.
            this.userRightsEvaluator = userRightsEvaluator;
            IPeripheral peripheral = this;
            return new UserControlPeripheralOverview(ref peripheral, ref userRightsEvaluator);
        }

        /// <summary>
        /// Port, AnyIPAddress, IPAddressAsString, MovePinsUpEarlier and FormNameForLotIdWaferId all
        /// store their value in application settings and save on every real change. They raise
        /// PropertyChanged only when the value differs. A new port or address takes effect only at
        /// the next Initialize.
        /// </summary>
        public int Port
        {
            get { return Properties.Settings.Default.Port; }
            set
            {
                if (Properties.Settings.Default.Port != value)
                {
                    Properties.Settings.Default.Port = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged(nameof(this.Port));
                }
            }
        }

        public bool AnyIPAddress
        {
            get { return Properties.Settings.Default.AnyIPAddress; }
            set
            {
                if (Properties.Settings.Default.AnyIPAddress != value)
                {
                    Properties.Settings.Default.AnyIPAddress = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged(nameof(this.AnyIPAddress));
                }
            }
        }
        public string IPAddressAsString
        {
            get { return Properties.Settings.Default.IPAddress; }
            set
            {
                if (Properties.Settings.Default.IPAddress != value)
                {
                    Properties.Settings.Default.IPAddress = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged(nameof(this.IPAddressAsString));
                }
            }
        }

        bool _online;
        /// <summary>
        /// Set true by ListenLoop when a loader connects and false on disconnect. Each change
        /// raises both PropertyChanged and OnlineStateChanged. The receive loop keeps reading only
        /// while this is true.
        /// </summary>
        public bool Online
        {
            get { return _online; }
            set
            {
                if (_online != value)
                {
                    _online = value;
                    this.OnPropertyChanged(nameof(this.Online));
                    if (this.OnlineStateChanged != null)
                        this.OnlineStateChanged(this, EventArgs.Empty);
                }
            }
        }
        bool _isRemoteLocked;
        /// <summary>
        /// True while the loader is handling a wafer: set by PUT, GET and GetReadyToUnload, and
        /// cleared by PUT_COMPLETE, GET_COMPLETE or a failed handler. Each change raises
        /// OnlineRemoteIsLocked.
        /// </summary>
        public bool IsRemoteLocked
        {
            get { return _isRemoteLocked; }
            set
            {
                if (_isRemoteLocked != value)
                {
                    _isRemoteLocked = value;
                    this.OnPropertyChanged(nameof(this.IsRemoteLocked));
                    if (this.OnlineRemoteIsLocked != null)
                        this.OnlineRemoteIsLocked(this, EventArgs.Empty);
                }
            }
        }

        [Obsolete("The stand-alone Minovel VL300BT wafer loader communicates directly with it's customers, not with the Sigma")]
        public bool RecipeStartRequiresApprovalFromHost { get { return false; } }

        [Obsolete("The stand-alone Minovel VL300BT wafer loader communicates directly with it's customers, not with the Sigma")]
        public bool WhenProcessFinishedUnloadAutomatically { get { return true; } }

        /// <summary>
        /// Always true, so ReportOnlineState always checks the load/unload position when going
        /// online remote.
        /// </summary>
        public bool MoveToUnloadAutomatically
        {
            get { return true; }
        }

        /// <summary>
        /// Chooses when the pins lift. When true, the pin sequence runs on LOAD (HandeLoad) and the
        /// release preparation runs in GetReadyToUnload. When false, both move to PUT (HandlePut)
        /// and GET (HandleGet).
        /// </summary>
        public bool MovePinsUpEarlier
        {
            get { return Properties.Settings.Default.MovePinsUpEarlier; }
            set
            {
                if (Properties.Settings.Default.MovePinsUpEarlier != value)
                {
                    Properties.Settings.Default.MovePinsUpEarlier = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged(nameof(this.MovePinsUpEarlier));
                }
            }
        }

        #region Waferloader specific properties

        string _lastMessageFromHost;
        public string LastMessageFromHost
        {
            get { return _lastMessageFromHost; }
            set
            {
                if (_lastMessageFromHost != value)
                {
                    _lastMessageFromHost = value;
                    OnPropertyChanged(nameof(this.LastMessageFromHost));
                    Trace.WriteLine(string.Format("{0} = {1}", nameof(this.LastMessageFromHost), this.LastMessageFromHost));
                }
            }
        }

        string _waferLoaderType;
        public string WaferLoaderType
        {
            get { return _waferLoaderType; }
            set
            {
                if (_waferLoaderType != value)
                {
                    _waferLoaderType = value;
                    this.OnPropertyChanged(nameof(this.WaferLoaderType));
                }
            }
        }

        string _softwareVersionString;
        public string SoftwareVersionString
        {
            get { return _softwareVersionString; }
            set
            {
                if (_softwareVersionString != value)
                {
                    _softwareVersionString = value;
                    this.OnPropertyChanged(nameof(this.SoftwareVersionString));
                }
            }
        }

        Version _softwareVersion;
        public Version SoftwareVersion
        {
            get { return _softwareVersion; }
            set
            {
                if (_softwareVersion != value)
                {
                    _softwareVersion = value;
                    this.OnPropertyChanged(nameof(this.SoftwareVersion));
                }
            }
        }

        WaferLoaderCommands _lastCommand;
        public WaferLoaderCommands LastCommand
        {
            get { return _lastCommand; }
            set
            {
                if (_lastCommand != value)
                {
                    _lastCommand = value;
                    this.OnPropertyChanged(nameof(this.LastCommand));
                }
            }
        }

        SelectAutomationRecipyBy _barcodeCaptureMode;
        public SelectAutomationRecipyBy BarcodeCaptureMode
        {
            get { return _barcodeCaptureMode; }
            set
            {
                if (_barcodeCaptureMode != value)
                {
                    _barcodeCaptureMode = value;
                    this.OnPropertyChanged(nameof(this.BarcodeCaptureMode));
                }
            }
        }

        /// <summary>
        /// When set, a START still records the barcode but selects no recipe, and PUT_COMPLETE
        /// starts no automated test.
        /// </summary>
        bool _forceManualMode;
        public bool ForceManualMode
        {
            get { return _forceManualMode; }
            set
            {
                if (_forceManualMode != value)
                {
                    _forceManualMode = value;
                    Trace.WriteLine(string.Format("Minovel, {0}: {1}", nameof(this.ForceManualMode), this.ForceManualMode));
                    OnPropertyChanged(nameof(this.ForceManualMode));
                }
            }
        }

        bool _manualModeRequestedFromLoader;
        /// <summary>
        /// Derived from each START: true when the loader sent capture mode "M". It has the same
        /// effect as ForceManualMode.
        /// </summary>
        public bool ManualModeRequestedFromLoader
        {
            get { return _manualModeRequestedFromLoader; }
            set
            {
                if (_manualModeRequestedFromLoader != value)
                {
                    _manualModeRequestedFromLoader = value;
                    Trace.WriteLine(string.Format("Minovel, {0}: {1}", nameof(this.ManualModeRequestedFromLoader), this.ManualModeRequestedFromLoader));
                    OnPropertyChanged(nameof(this.ManualModeRequestedFromLoader));
                }
            }
        }

        string _barcode;
        public string Barcode
        {
            get { return _barcode; }
            set
            {
                if (_barcode != value)
                {
                    _barcode = value;
                    this.OnPropertyChanged(nameof(this.Barcode));
                }
            }
        }

        string _slotNumber;
        public string SlotNumber
        {
            get { return _slotNumber; }
            set
            {
                if (_slotNumber != value)
                {
                    _slotNumber = value;
                    this.OnPropertyChanged(nameof(this.SlotNumber));
                }
            }
        }

        public string FormNameForLotIdWaferId
        {
            get { return Properties.Settings.Default.FormNameForLotIdWaferId; }
            set
            {
                if (Properties.Settings.Default.FormNameForLotIdWaferId != value)
                {
                    Properties.Settings.Default.FormNameForLotIdWaferId = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged(nameof(this.FormNameForLotIdWaferId));
                }
            }
        }
        #endregion //Waferloader specific properties

        /// <summary>
        /// Writes an empty WaferLoader element whose only content is the implementing type's full
        /// name.
        /// </summary>
        public void ReportConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("WaferLoader");
            writer.WriteAttributeString("type", this.GetType().FullName);
            writer.WriteEndElement();
        }

        public void SanityCheck()
        {
        }

        public void ReportBarcode(string barcode)
        {
        }

        public void ReportException(Exception ex)
        {
        }

        public void ReportMaterialReceived()
        {
        }

        public void ReportMaterialRemoved()
        {
        }

        public void ReportMethodParameters(IMethodExport methodExport)
        {
        }

        /// <summary>
        /// Prepares the wafer table for a hand-over. Going online remote, it raises the pushers,
        /// lowers the cleaner, retracts the pins, checks the hand-over conditions, moves the stage
        /// to the robot load/unload position after confirmation, refuses if a wafer is on the
        /// workholder, and releases workholder vacuum. Going local, it releases pin vacuum, leaves
        /// automatic operation and retracts the pins.
        /// </summary>
        public void ReportOnlineState(bool onlineRemote)
        {
            try
            {
                if (onlineRemote)
                {
                    try
                    {
                        // Pusher and cleaner are moved first so neither is in the robot's path.
                        // Each failure is rethrown with its own error code so the operator sees
                        // which device is blocking.
                        if (_bondTester.WaferPusher != null)
                            _bondTester.WaferPusher.MovePushersUp();
                    }
                    catch (Exception ex)
                    {
                        throw new WaferLoaderException("The pusher cannot be moved to a safe position", ApplicationErrors.PusherCannotBeMovedToSafePosition, ex);
                    }

                    try
                    {
                        if (_bondTester.WaferTableCleaner != null)
                            _bondTester.WaferTableCleaner.MoveCleanerDown(false);
                    }
                    catch (Exception ex)
                    {
                        throw new WaferLoaderException("The cleaner cannot be moved to a safe position", ApplicationErrors.CleanerCannotBeMovedToSafePosition, ex);
                    }

                    // A missing wafer table is only accumulated as a silent error and does not
                    // stop the sequence. The later null check returns before any table access.
                    if (_bondTester.WaferTable == null)
                    {
                        Utils.HandleExpectedException(
                            new WaferLoaderRelatedException("No wafer table configured", SubstrateLoadingErrors.NoWaferTableConfigured) { Accumulate = true }, displayMessageToUser: false);
                    }
                    else
                    {
                        _bondTester.WaferTable.EjectWaferPins(false, true, CancellationToken.None);
                        _bondTester.WaferTable.CheckConditionsForGiveControlToWaferLoader(IgnoreWaferPresent);
                    }

                    // Special positions are re-evaluated first so AtPosition reflects where the
                    // stage actually is now.
                    if (this.MoveToUnloadAutomatically)
                    {
                        _bondTester.EvaluateSpecialPositions();
                        Trace.WriteLine(string.Format("{0}: {1}", nameof(_bondTester.SpecialPositionRobotLoadUnload), _bondTester.SpecialPositionRobotLoadUnload.AtPosition));
                        if (_bondTester.SpecialPositionRobotLoadUnload.AtPosition == false)
                        {
                            // Cancelling the confirmation returns without an error, so the tester
                            // stays where it is and the rest of the preparation is skipped.
                            if (MessageBoxResult.OK != Utils.MessageBoxImpl.MessageBoxShow("About to move to the load/unload position. Is that OK? Is it safe?", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.OK))
                                return;
                            // The move runs on its own task and is awaited for at most 50 s. A
                            // timeout throws, but the move itself keeps running. Errors inside the
                            // move are handled in the task, so they do not reach Wait.
                            if (!Task.Factory.StartNew(() =>
                         {
                             Utils45.LogStartBackgroundTask(this, "Go to wafer unload position");
                             try
                             {
                                 _bondTester.GotoNamedSpecialPosition(_bondTester.SpecialPositionRobotLoadUnload.Name);
                             }
                             catch (Exception ex)
                             {
                                 Utils.HandleException(ex, false);
                             }
                         }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default).Wait(TimeSpan.FromSeconds(50.0)))
                            {
                                throw new WaferLoaderException(string.Format(CultureInfo.InvariantCulture, "Moving to the wafer unload position takes longer as expected (max {0:F0} [s])", 50.0), ApplicationErrors.MoveToWaferLoadUnloadTakesTooLong);
                            }
                        }
                    }
                    if (_bondTester.WaferTable == null)
                        return; //When this machine is a cable checker, it doesn't have a wafer handler.

                    // IgnoreWaferPresent lets an operator go online remote with a wafer still
                    // detected on the workholder.
                    if (!this.IgnoreWaferPresent && _bondTester.WaferTable.AnyWaferOnWorkholder)
                        throw new WaferLoaderException("Please remove the wafer from the workholder. Cannot go online remote to receive a wafer", ApplicationErrors.CannotGoOnlineRemoteSinceThereIsAWaferOnTheWorkholder) { ShowInMessageBox = true };

                    // Workholder vacuum is released last so the loader can later lift the wafer
                    // off.
                    _bondTester.WaferTable.HoldWaferToWorkholder(hold: false, check: true, cancellationToken: CancellationToken.None);
                }

                else if (_bondTester.WaferTable != null)
                {
                    _bondTester.WaferTable.HoldWaferToPins(hold: false, check: false, cancellationToken: CancellationToken.None);
                    _bondTester.WaferTable.ConfigureForAutomaticOperation(false);
                    _bondTester.WaferTable.EjectWaferPins(false, false, default(CancellationToken));
                }
            }
            catch (Exception ex)
            {
                // Failures while going online remote are reported under the "??" abbreviation with
                // an I/O-status error code; failures while going local are only handled and
                // logged.
                if (onlineRemote)
                    Utils.ReportError(new WaferLoaderRelatedExceptionWithTwoLetterAbbreviation("??", "Cannot give control to wafer loader", SubstrateLoadingErrors.LoaderIOStatusMayBeWrong, ex));
                else
                    Utils.HandleException(ex, false);
            }
        }

        public void ReportProcessingCompleted()
        {
        }

        public void ReportProcessingStopped()
        {
        }

        public void ReportProcessStarted()
        {
        }

        public void ReportRecipeDeleted(string recipeName)
        {
            Utils45.LogFunctionCall($"recipeName: '{recipeName}'");
        }

        public void ReportRecipeInserted(string recipeName)
        {
            Utils45.LogFunctionCall($"recipeName: '{recipeName}'");
        }

        public void ReportRecipeUpdated(string recipeName)
        {
            Utils45.LogFunctionCall($"recipeName: '{recipeName}'");
        }

        public void ReportSelectedRecipe(string recipeName)
        {
        }

        public void ReportStripIdFail()
        {
        }

        public void ReportStripUnloaded()
        {
        }

        public void RequestApprovalToStartRecipeFromHost(string recipeName)
        {
        }

        public void SetMaterialDesignType(string materialDesignType)
        {
        }

        public void UnselectRecipe()
        {
        }

        public void ClearError()
        {
        }

        public string GetLastMessageAndClear()
        {
            // Returns the last message from the host without changing it.
            return this.LastMessageFromHost;
        }

        public void PerformBeforeUnloading()
        {
        }
        #endregion //IWaferLoader

        public UIElement GetUIElementManualControl(IUserRightsEvaluator userRightsEvaluator)
        {
            return new UserControlWaferLoaderManualMode(this, userRightsEvaluator);
        }

        /// <summary>
        /// Asks the loader to fetch the wafer. With MovePinsUpEarlier the pins are raised here
        /// instead of in HandleGet. The lock is set before the request. The UNLOAD request allows
        /// 15 s per attempt, so up to 45 s over SendSync's three attempts, for an UNLOAD,ACK.
        /// </summary>
        public void GetReadyToUnload(bool dummyRecovery, bool dummyExplicitCommandToRecoverFromWaferLoader)
        {
            if (MovePinsUpEarlier)
                PrepareToReleaseWafer(liftWafer, default(CancellationToken));
            this.IsRemoteLocked = true;
            SendSync(socket, $"{WaferLoaderCommands.UNLOAD},{"00"}", timeoutTime: 15.0);
        }

        public void InjectBondtester(object bondTester)
        {
            // Any object that is not this bond tester type leaves the field null.
            _bondTester = bondTester as WELRORA.CoreCondorSigma.CoreCondorSigma;
        }

        public void InjectMapVariableNamesToFieldNamesService(object mapVariableNamesToFieldNamesObject)
        {
        }

        public void ReportIOStatusWaferTable()
        {
        }

        public void SolveAnyIssues(Window e)
        {
        }

        public void WaferloaderMayMoveInWithAnotherWafer()
        {
        }

        #region Helper functions

        /// <summary>
        /// Lifts the wafer off the workholder onto the pins so the robot can take it. The stage
        /// must already be at the robot load/unload position or the "SP" error is thrown, which
        /// becomes a NAK code when raised during a command.
        /// </summary>
        void PrepareToReleaseWafer(bool liftWafer, CancellationToken cancellationToken)
        {
            Utils45.LogFunctionCall($"{nameof(liftWafer)}: {liftWafer}");
            _bondTester.EvaluateSpecialPositions();
            if (_bondTester.SpecialPositionRobotLoadUnload.AtPosition == false)
                throw new WaferLoaderRelatedExceptionWithTwoLetterAbbreviation("SP", "The Sigma's stage is not at load/unload position for robot loader. Move stage and retry", SubstrateLoadingErrors.MustBeAtLoadUnloadPositionForTheRobotLoader);

            // The previous busy state is restored in finally instead of being cleared, so a caller
            // that was already busy (for example through WrapAroundMachineBusy) stays busy
            // afterwards.
            var prevBusy = _bondTester.MachineBusy;

            _bondTester.MachineBusy = true;
            try
            {
                _bondTester.WaferTable.PrepareToReleaseWafer(liftWafer, cancellationToken);
                // The pin-vacuum check runs only when vacuum detection is not skipped, and it
                // throws "NV" only when GPSafetySwitch3 is set and Vacuum1 detection is not
                // bypassed.
                if (!_bondTester.WaferTable.SkipVacuumDetectionLiftingPins)
                {
                    if (_bondTester.GPSafetySwitch3 && !_bondTester.WaferTable.ByPassVacuum1Detection)
                        throw new WaferLoaderRelatedExceptionWithTwoLetterAbbreviation("NV", "No vacuum on wafer lifting pins. Unloading might damage the wafer", SubstrateLoadingErrors.VacuumOnWaferLiftingPinsMissing);
                }
            }
            finally
            {
                _bondTester.MachineBusy = prevBusy;
            }
        }

        /// <summary>
        /// Accepts one loader at a time and reads its stream until it disconnects or Online becomes
        /// false, then waits for the next connection. Bytes are collected until a newline is
        /// present. Everything up to and including the last newline is parsed and the remainder is
        /// kept. For example, "START,AB,A\r\nLO" puts the newline at index 11, so end = 12: the
        /// first 12 bytes are parsed and "LO" waits for more data.
        /// </summary>
        async void ListenLoop()
        {
            Utils45.LogStartBackgroundTask(null, nameof(ListenLoop));
            // Back-off for errors outside a connection, such as a failed accept. It sleeps 1 s,
            // then 2 s and so on, and the counter is never reset. After the 60 s sleep the counter
            // reaches 61 and the loop ends, about 30 minutes of sleeping in all.
            int sleepTime = 1;

            while (true)
            {
                try
                {
                    Trace.WriteLine("Waiting for waferloader");
                    var socketIncoming = await tcpListener.AcceptSocketAsync().ConfigureAwait(false);
                    // Replacing the field means replies always go to the newest connection.
                    socket = socketIncoming;
                    Trace.WriteLine($"Wafer loader connected @ '{socket.RemoteEndPoint}'");
                    this.Online = true;
                    try
                    {
                        var pending = new List<byte>();
                        while (this.Online)
                        {
                            byte[] bytes = new byte[128];
                            // Receive blocks this thread; a zero count means the peer closed the
                            // connection in an orderly way.
                            int count = socket.Receive(bytes);
                            if (count == 0)
                                throw new MinoVelWaferLoaderDisconnectedException("The wafer loader has been disconnected (it may be shutdown)", ApplicationErrors.RemoteHostHasShutDownSocket);
                            byte[] receivedBytes = new byte[count];
                            Array.Copy(bytes, receivedBytes, receivedBytes.Length);
                            pending.AddRange(receivedBytes);
                            int end = pending.LastIndexOf((byte)'\n') + 1;
                            if (end == 0)
                                continue;
                            receivedBytes = pending.GetRange(0, end).ToArray();
                            pending.RemoveRange(0, end);
                            // A failure while handling one batch of commands is logged, and the
                            // connection keeps reading.
                            try
                            {
                                Parse(receivedBytes);
                            }
                            catch (Exception ex)
                            {
                                Utils.HandleException(ex, false);
                            }
                        }
                    }
                    catch (SocketException ex)
                    {
                        Utils.HandleExpectedException(ex, displayMessageToUser: false);
                        await this.HandleDisconnection().ConfigureAwait(false);
                        continue;
                    }
                    catch (MinoVelWaferLoaderDisconnectedException ex)
                    {
                        Utils.HandleExpectedException(ex, displayMessageToUser: false);
                        await this.HandleDisconnection().ConfigureAwait(false);
                        continue;
                    }
                    catch (Exception ex)
                    {
                        // Any other error ends this connection by clearing Online and is logged;
                        // the outer loop then accepts the next connection.
                        this.Online = false;
                        Utils.HandleException(ex, false);
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                    int secondsToSleep = sleepTime;
                    sleepTime = secondsToSleep + 1;
                    Thread.Sleep(TimeSpan.FromSeconds(secondsToSleep));
                    if (sleepTime > 60)
                    {
                        Trace.WriteLine("Too many errors, give up");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the connection state on a pool thread: Online, last command, capture mode,
        /// barcode and slot number. That way the next session does not start with values from the
        /// previous loader.
        /// </summary>
        async Task HandleDisconnection()
        {
            try
            {
                await Task.Run((Action)delegate  //The crash was with Task.Run(() => this.OnlineLocal(false)) which gave an exception deep inside Windows.
                {
                    Utils45.LogStartBackgroundTask("Go online local", nameof(HandleDisconnection));

                    try
                    {
                        this.Online = false;
                        LastCommand = WaferLoaderCommands.Unknown;
                        BarcodeCaptureMode = SelectAutomationRecipyBy.NotImportant;
                        Barcode = null;
                        SlotNumber = null;
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Handles one command line of the form "COMMAND,arg1,arg2,…". Most cases end in a single
        /// "COMMAND,ACK" after the switch. Cases that return (the UNLOAD ACK reply, GETRECIPES,
        /// TYPE, VERSION) skip it because they either are a reply or send their own ACK with data.
        /// Any exception becomes "COMMAND,NAK,xx". An unknown command makes Enum.Parse throw an
        /// ArgumentException, and a missing argument throws IndexOutOfRangeException; both end in
        /// the general catch and give "EX".
        /// </summary>
        void ParseEnumeratableMessage(string message)
        {
            var commands = message.Split(new[] { ',' });
            var commandAsString = commands[0];

            try
            {
                this.LastCommand = (WaferLoaderCommands)Enum.Parse(typeof(WaferLoaderCommands), commandAsString);
                switch (this.LastCommand)
                {
                    case WaferLoaderCommands.START:
                        // A wafer may be started only while the tester is online remote; otherwise
                        // the loader gets NAK "OL".
                        if (_bondTester == null || _bondTester.OnlineRemote == false)
                            throw new WaferLoaderRelatedExceptionWithTwoLetterAbbreviation("OL", "The Sigma should be online remote", SubstrateLoadingErrors.BarcodeMatchingProblem);
                        var barcode = commands[1];
                        // The third field is a one-letter capture mode. "START,LOT42,A" selects by
                        // barcode automatically, and a fourth field, as in "START,LOT42,A,Rec1",
                        // overrides this and selects recipe "Rec1" by name.
                        var barcodeCaptureMode = SelectAutomationRecipyByFromIdentifier(commands[2]);
                        this.Barcode = barcode;
                        this.BarcodeCaptureMode = barcodeCaptureMode;

                        this.ManualModeRequestedFromLoader = (barcodeCaptureMode == SelectAutomationRecipyBy.Manual);

                        // In manual mode the barcode is only recorded and no recipe is selected,
                        // but the START is still acknowledged.
                        if (this.ForceManualMode || this.ManualModeRequestedFromLoader)
                            break;

                        if (commands.Count() > 3)
                            HandleStart(SelectAutomationRecipyBy.OnName, barcode, recipeName: commands[3]);
                        else
                            HandleStart(barcodeCaptureMode, barcode);
                        break;

                    case WaferLoaderCommands.LOAD:
                        this.SlotNumber = commands[1];
                        // WrapAroundMachineBusy runs the handler while the tester is flagged busy.
                        // LOAD first records the slot number sent in the second field.
                        _bondTester.WrapAroundMachineBusy(HandeLoad);
                        break;

                    case WaferLoaderCommands.PUT:
                        _bondTester.WrapAroundMachineBusy(HandlePut);
                        break;

                    case WaferLoaderCommands.PUT_COMPLETE:
                        _bondTester.WrapAroundMachineBusy(HandlePutComplete);
                        break;

                    case WaferLoaderCommands.GET:
                        _bondTester.WrapAroundMachineBusy(HandleGet);
                        break;

                    case WaferLoaderCommands.GET_COMPLETE:
                        _bondTester.WrapAroundMachineBusy(HandleGetComplete);
                        break;

                    case WaferLoaderCommands.UNLOAD:
                        // UNLOAD from the loader is its answer to the request from
                        // GetReadyToUnload. ACK releases the waiting SendOnceSync and is not
                        // acknowledged again.
                        if (commands.Length > 1)
                        {
                            if (commands[1] == "ACK")
                            {
                                if (eventAck != null)
                                    eventAck.Set();
                                return;
                            }
                            else if (commands[1] == "NAK")
                            {
                                if (eventNak != null)
                                    eventNak.Set();
                                throw new MinoVelWaferLoaderException("Loader NAKs UNLOAD request. Handle it manually", ApplicationErrors.ToBeImplemented);
                            }
                        }
                        else
                            throw new MinoVelWaferLoaderException("Protocol error", ApplicationErrors.CommunicationSyntaxError);
                        break;

                    case WaferLoaderCommands.END:
                        _bondTester.WrapAroundMachineBusy(HandleEnd);
                        break;

                    case WaferLoaderCommands.GETRECIPES:
                        HandleGetRecipes();
                        return;

                    case WaferLoaderCommands.RECOVERY:
                        // Recovery runs in the background with its own error handling, so the
                        // loader gets its ACK at once instead of after the substrate has been
                        // unloaded.
                        Task.Run(() => //Task crashed the app
                        {
                            try
                            {
                                HandleRecovery();
                            }
                            catch (Exception ex)
                            {
                                Utils.HandleException(ex, false);
                            }
                        });
                        break;

                    case WaferLoaderCommands.TYPE:
                        this.WaferLoaderType = commands[1];
                        // The reply carries this program's entry assembly name, so the loader
                        // learns who it is talking to.
                        SendAsync(socket, $"{WaferLoaderCommands.TYPE.ToString()},ACK,{Utils.GetEntryAssemblyName()}");
                        return;

                    case WaferLoaderCommands.VERSION:
                        var swString = commands[1];
                        this.SoftwareVersionString = swString;

                        // Version parsing throws on text that is not a dotted number such as
                        // "1.2.3". The string property is already set by then, and the loader gets
                        // NAK "EX".
                        var swVersion = new Version(swString);
                        this.SoftwareVersion = swVersion;
                        SendAsync(socket, $"{WaferLoaderCommands.VERSION.ToString()},ACK,{Utils.GetEntryAssemblyVersion()}");
                        return;

                    case WaferLoaderCommands.BLOCK_TESTER:
                        // BLOCK_TESTER and UNBLOCK_TESTER only toggle the tester's
                        // RunningAutomation flag; both are then acknowledged.
                        _bondTester.RunningAutomation = true;
                        break;

                    case WaferLoaderCommands.UNBLOCK_TESTER:
                        _bondTester.RunningAutomation = false;
                        break;

                    case WaferLoaderCommands.SERVER_ALIVE:
                        //non-epson/minovel loaders occasionally need to test if Sigma's server is alive. Remote
                        break;

                    case WaferLoaderCommands.CLIENT_ALIVE:
                        //non-epson/minovel loaders occasionally need to test if the client is alive
                        break;

                    default:
                        Trace.WriteLine($"{Utils45.GetNameOfCallingFunction(nameof(this.ParseEnumeratableMessage))}('{message}'): N.Y.I.");
                        SendNak(socket, commandAsString, "UC");
                        break;
                }
                SendAck(socket, commandAsString);
            }
            catch (WaferLoaderRelatedExceptionWithTwoLetterAbbreviation ex)
            {
                // A wafer-loader error carries its own two-letter code. If it has none or it is
                // shorter than two characters, "E2" is sent instead.
                Utils.HandleException(ex, false);

                var errorCode = ex.TwoLetterAbbreviation;
                if (errorCode != null && errorCode.Length >= 2)
                    SendNak(socket, commandAsString, errorCode);
                else
                    SendNak(socket, commandAsString, "E2");
            }
            catch (ApplicationException ex)
            {
                Utils.HandleException(ex, false);

                // For other application exceptions the first two characters of the message become
                // the code. Messages that start with a prefix, such as "AM: …" or "BA: …" in
                // HandleStart, thus send "AM" or "BA".
                if (ex.Message != null && ex.Message.Length >= 2)
                    SendNak(socket, commandAsString, ex.Message.Substring(0, 2));
                else
                    SendNak(socket, commandAsString, "E2");
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);

                SendNak(socket, commandAsString, "EX");
            }
        }

        /// <summary>
        /// One received batch can hold several CRLF-terminated commands. They are handled one after
        /// another on the receive thread, and empty entries from the trailing CRLF are dropped.
        /// </summary>
        void Parse(byte[] bytes)
        {
            string message = encoding.GetString(bytes);
            LogReceive(message.TrimEnd(new[] { '\r', '\n' }));

            var cmds = message.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in cmds)
            {
                ParseEnumeratableMessage(item);
            }
        }

        void HandleStart(SelectAutomationRecipyBy barcodeCaptureMode, string barcode)
        {
            HandleStart(barcodeCaptureMode, barcode, recipeName : null);
        }

        /// <summary>
        /// Selects the recipe for the wafer the loader is about to bring and prepares the table to
        /// receive it. The recipe is looked up by name when one is given, otherwise by the barcode.
        /// If the table is configured for it, the table is cleaned first.
        /// </summary>
        void HandleStart(SelectAutomationRecipyBy barcodeCaptureMode, string barcode, string recipeName)
        {
            var message = string.Format("{0}, {1} : '{2}'", barcodeCaptureMode, nameof(barcode), barcode);
            if (!string.IsNullOrEmpty(recipeName))
                message += $", {nameof(recipeName)} : '{recipeName}'";
            Utils45.LogFunctionCall(message);
            if (_bondTester == null)
            {
                // The message starts with "AM:", so when this is caught as an application
                // exception in ParseEnumeratableMessage the loader receives NAK "AM".
                throw new MinoVelWaferLoaderException("AM: Please check the 'add support for Minovel VL300BT wafer loaders' option on the Sigma (general software settings) and restart it the Sigma software", ApplicationErrors.SigmaNotInAutomationModeListeningToWaferLoader);
            }

            try
            {
                var waferTable = _bondTester.WaferTable;
                if (waferTable != null && waferTable.CleanWaferTableBeforeLoad)
                    _bondTester.CleanWaferOrWaferTable();

                _bondTester.SelectRecipeForExecution(barcodeCaptureMode, string.IsNullOrEmpty(recipeName) ? barcode : recipeName);

                _bondTester.PrepareToReceiveWafer(liftWafer, applyVacuumToPinsBeforeReceivingWafer: false, cancellationToken: CancellationToken.None);
            }
            catch (WaferLoaderRelatedException)
            {
                throw;
            }
            catch (RemoteHostException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new MinoVelWaferLoaderException(
                    "BA: The Sigma cannot match the (parsed) barcode to an automation or it matches more than one automation. So change the barcode in the Sigma automation (or in the loader job description) and retry",
                    ApplicationErrors.BarcodeMatchingProblem, ex);
            }
        }

        /// <summary>
        /// With MovePinsUpEarlier the pins are raised here, on LOAD, so they are already up when
        /// the wafer arrives. Pin vacuum goes on, workholder vacuum goes off, 2 s are allowed for
        /// the workholder vacuum to leak away, and only then are the pins ejected.
        /// </summary>
        void HandeLoad()
        {
            Utils45.LogFunctionCall(this);
            if (this.MovePinsUpEarlier)
            {
                var waferTable = _bondTester.WaferTable;
                if (waferTable == null)
                    throw new MinoVelWaferLoaderException("No wafer table configured", ApplicationErrors.NoWaferTableConfigured) { Accumulate = true };
                waferTable.HoldWaferToPins(hold: liftWafer, check: false, cancellationToken: CancellationToken.None);
                waferTable.HoldWaferToWorkholder(hold: false, check: true, cancellationToken: default(CancellationToken));
                Utils.Wait("Wait for vacuum on workholder to leak", TimeSpan.FromSeconds(2), CancellationToken.None);
                waferTable.EjectWaferPins(eject: true, check: true, cancellationToken: CancellationToken.None);
            }
        }

        /// <summary>
        /// Called when the loader is about to place the wafer. After the acceptance check the lock
        /// is set; it stays set until PUT_COMPLETE, unless the pin sequence fails, in which case it
        /// is cleared before the error becomes a NAK.
        /// </summary>
        void HandlePut()
        {
            Utils45.LogFunctionCall(this);
            _bondTester.CheckConditionsForAcceptingAWafer();
            var waferTable = _bondTester.WaferTable;
            if (waferTable == null)
                throw new MinoVelWaferLoaderException("No wafer table configured", ApplicationErrors.NoWaferTableConfigured) { Accumulate = true };

            this.IsRemoteLocked = true;
            try
            {
                // When the pins were not raised on LOAD, the same vacuum-then-eject sequence as in
                // HandeLoad runs here.
                if (!this.MovePinsUpEarlier)
                {
                    waferTable.HoldWaferToPins(hold: liftWafer, check: false, cancellationToken: CancellationToken.None);
                    waferTable.HoldWaferToWorkholder(hold: false, check: true, cancellationToken: default(CancellationToken));
                    Utils.Wait("Wait for vacuum on workholder to leak", TimeSpan.FromSeconds(2), CancellationToken.None);
                    waferTable.EjectWaferPins(eject: true, check: true, cancellationToken: CancellationToken.None);
                }
            }
            catch (Exception)
            {
                this.IsRemoteLocked = false;
                throw;
            }
        }

        /// <summary>
        /// Called after the loader has put the wafer on the pins. The pins retract, the wafer is
        /// held by workholder vacuum and pin vacuum is released. The lock is cleared even if this
        /// fails.
        /// </summary>
        void HandlePutComplete()
        {
            Utils45.LogFunctionCall(this);
            var waferTable = _bondTester.WaferTable;
            try
            {
                if (waferTable == null)
                    throw new MinoVelWaferLoaderException("No wafer table configured", ApplicationErrors.NoWaferTableConfigured) { Accumulate = true };
                waferTable.EjectWaferPins(eject: false, check: true, cancellationToken: CancellationToken.None);
                waferTable.HoldWaferToWorkholder(hold: true, check: true, cancellationToken: CancellationToken.None);
                waferTable.HoldWaferToPins(hold: false, check: true, cancellationToken: CancellationToken.None);
            }
            finally
            {
                this.IsRemoteLocked = false;
            }

            //This statement SHOULD match logic 'hold to wafer', because otherwise 'Test DIE positions' will lead to wafer being moved to pins
            if (waferTable.AnyWaferOnWorkholder == false)
            {
                // If no wafer is detected, workholder vacuum is released again and the exception
                // makes the loader receive a NAK.
                waferTable.HoldWaferToWorkholder(hold: false, check: true, cancellationToken: CancellationToken.None);
                throw new MinoVelWaferLoaderException("The Minovel waferloader indicated that it has put a wafer on the workholder, but the Sigma cannot detect it",
                    ApplicationErrors.NoWaferOnWorkholder) { ErrorSeverity = WELRORA.UtilsManaged.ErrorSeverity.WarningWhichShouldBeFixedAsoonAsPossible };
            }

            // The test runs on a long-running background task, so this handler returns and the
            // loader gets its PUT_COMPLETE ACK while pushing and testing continue. Errors in the
            // task are only logged.
            Task.Factory.StartNew(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Started automated test controlled by wafer loader");
                try
                {
                    if (this.ForceManualMode == false && this.ManualModeRequestedFromLoader == false)
                    {
                        // The pusher is always called with size 0 here.
                        var waferSize = 0;
                        
                        if (_bondTester.WaferMustBePushed && _bondTester.WaferPusher != null)
                        {
                            Utils45.LogFunctionCall($"{nameof(waferSize)}: {waferSize}");
                            Utils.ReportProgress(WELRORA.MinoVel.WaferLoader.Properties.Resources.Pushing_wafer);
                            var pushPosition = _bondTester.SpecialPositionWaferPush;
                            _bondTester.GotoPositionMaxSpeed(pushPosition.Position);
                            _bondTester.EvaluateSpecialPositions();
                            // The stage is moved to the push position at full speed and special
                            // positions are re-evaluated; the pusher is lowered only if the stage
                            // is confirmed there.
                            if (pushPosition.AtPosition == false)
                                throw new WaferLoaderRelatedException("Not in position for pusher", SubstrateLoadingErrors.NotAtPusherPosition);
                            try
                            {
                                _bondTester.WaferPusher.MovePusherDown(waferSize);

                                if (_bondTester.WaferTable != null)
                                    _bondTester.WaferTable.HoldWaferToWorkholder(hold: true, check: true, cancellationToken: CancellationToken.None);
                                //the pushers with mems are able to vaccum the wafer to the workholder
                            }
                            finally
                            {
                                // The pushers are raised again even if pushing or vacuum hold
                                // failed, so the stage can move afterwards.
                                _bondTester.WaferPusher.MovePushersUp();
                            }
                            Utils.ReportProgress(WELRORA.MinoVel.WaferLoader.Properties.Resources.Pushing_wafer_ready);
                        }

                        Utils.Wait("Wait for vacuum on workholder to settle and vacuum on pins to leak", TimeSpan.FromSeconds(2), CancellationToken.None);
                        // After the 2 s settle time, the remote session is handed to this loader
                        // and the recipe chosen at START is run.
                        _bondTester.ExchangeRemoteOnline(this);
                        _bondTester.ExecuteSelectedRecipe(null, null);
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Called when the loader is about to take the wafer. If the pins were not raised in
        /// GetReadyToUnload, they are raised here. Pin vacuum is then released so the robot can
        /// lift the wafer, and the lock stays set until GET_COMPLETE unless a step fails.
        /// </summary>
        void HandleGet()
        {
            Utils45.LogFunctionCall(this);

            if (this.MovePinsUpEarlier == false)
                PrepareToReleaseWafer(liftWafer, default(CancellationToken));
            this.IsRemoteLocked = true;

            try
            {
                var waferTable = _bondTester.WaferTable;
                waferTable.HoldWaferToPins(hold: false, check: true, cancellationToken: CancellationToken.None);
                waferTable.CheckConditionsForUnloadingAWafer();
            }
            catch (Exception)
            {
                this.IsRemoteLocked = false;
                throw;
            }
        }

        /// <summary>
        /// Records that the wafer has gone and retracts the pins. The lock is cleared in finally,
        /// so the tester is unlocked even if either step fails.
        /// </summary>
        void HandleGetComplete()
        {
            Utils45.LogFunctionCall(this);
            try
            {
                _bondTester.WaferHasBeenRemoved();
                _bondTester.WaferTable.EjectWaferPins(eject: false, check: true, cancellationToken: CancellationToken.None);
            }
            finally
            {
                this.IsRemoteLocked = false;
            }
        }

        void HandleEnd()
        {
            Utils45.LogFunctionCall(this);
        }

        /// <summary>
        /// Replies with the automation recipe names, for example "GETRECIPES,ACK,R1,R2" for recipes
        /// R1 and R2, or "GETRECIPES,ACK," when the tester returns no list. Before a bond tester
        /// has been injected, it throws and the loader is told to retry.
        /// </summary>
        void HandleGetRecipes()
        {
            Utils45.LogFunctionCall(this);
            if (_bondTester == null)
                throw new MinoVelWaferLoaderException("System not yet initialized. The Minovel system should wait and retry", ApplicationErrors.RecipeListNotAvailableYet);

            var recipes = _bondTester.GetAutomationRecipes();

            if (recipes != null)
            {
                Trace.WriteLine("received recipes:" + Environment.NewLine + Utils.ToString(recipes));

                var definitiereply = AutomationRecipes2ReplyMessage(recipes);
                SendAsync(socket, $"{WaferLoaderCommands.GETRECIPES},ACK,{definitiereply}");
                Utils.ReportProgress("Recipes sent to loader");
            }
            else
            {
                SendAsync(socket, $"{WaferLoaderCommands.GETRECIPES},ACK,{string.Empty}");
            }
        }

        void HandleRecovery()
        {
            Utils45.LogFunctionCall(this);
            _bondTester.UnloadSubstrate(false, true);
        }

        /// <summary>
        /// Sends a command that needs an answer, with the default 1 s wait per attempt. Within this
        /// class only an UNLOAD reply signals the acknowledgement events.
        /// </summary>
        internal void Send(string command)
        {
            SendSync(socket, command);
        }

        static void SendAck(Socket socket, string command)
        {
            SendAsync(socket, command + ",ACK");
        }

        /// <summary>
        /// The protocol carries exactly two characters of error code; any other length throws
        /// before anything is sent.
        /// </summary>
        static void SendNak(Socket socket, string command, string errorCode)
        {
            if (errorCode.Length != 2)
                throw new ArgumentException("Argument out of range", nameof(errorCode));
            SendAsync(socket, $"{command},NAK,{errorCode}");
        }

        /// <summary>
        /// Sends a command and waits for the loader's acknowledgement, resending on timeout. Both
        /// timeout exception types count toward the same limit: the first and second timeouts
        /// resend and report "Retry attempt no 1" and "no 2", and the third is rethrown. That gives
        /// at most three sends and three times timeoutTime in total.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Threading.WaitHandle.WaitOne(System.TimeSpan)")]
        void SendSync(Socket socket, string data, double timeoutTime = 1.0)
        {
            lock (syncObjectWriteWaferLoader)
            {
                int retryCounter = 0;
                while (true)
                {
                    try
                    {
                        SendOnceSync(socket, data, timeoutTime);
                        break;
                    }
                    catch (ApplicationTimeoutException ex)
                    {
                        if (++retryCounter >= 3)
                            throw;
                        Utils.HandleExpectedException(ex, displayMessageToUser: false); //The message is re-send
                    }
                    catch (TimeoutException ex)
                    {
                        if (++retryCounter >= 3)
                            throw;
                        Utils.HandleExpectedException(ex, displayMessageToUser: false); //The message is re-send
                    }
                    Utils.ReportProgress($"Retry attempt no {retryCounter} sending data to wafer loader");
                }
            }
        }

        /// <summary>
        /// Sends once and blocks until an ACK or NAK arrives, Dispose is called, or timeoutTime
        /// seconds pass. A NAK also counts as an answer here, and only a timeout or disposal
        /// throws.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes - It's not easy to prevent 'An unhanded exception usually causes this view to close'")]
        void SendOnceSync(Socket socket, string data, double timeoutTime)
        {
            var OkEvents = new List<EventWaitHandle>
            {
                eventAck,
                eventNak
            };

            // Stale signals from an earlier reply are cleared before sending, so they cannot be
            // mistaken for the answer to this command.
            foreach (var item in OkEvents)
                item.Reset();

            var events = new List<WaitHandle>();
            events.AddRange(OkEvents);
            events.Add(eventDisposing);
            SendAsync(socket, data);

            // The wait index follows the order the handles were added: 0 is ACK, 1 is NAK, 2 is
            // disposing.
            var eventId = WaitHandle.WaitAny(events.ToArray(), TimeSpan.FromSeconds(timeoutTime));
            switch (eventId)
            {
                case WaitHandle.WaitTimeout:
                    throw new ApplicationTimeoutException("WaferLoader: Timeout while waiting for ACK");

                case 0:
                case 1:
                    break;

                case 2: //Disposing 
                    throw new DisposingException("Disposed while waiting for ACK");

                default:
                    Trace.WriteLine($"event with id {eventId} causes this function to continue");
                    break;
            }
        }

        /// <summary>
        /// Writes one CRLF-terminated line. The call blocks on Socket.Send but does not wait for
        /// any reply.
        /// </summary>
        static void SendAsync(Socket socket, string data)
        {
            LogSend(data);
            var buffer = new List<byte>(encoding.GetBytes(data));
            buffer.Add((byte)'\r');
            buffer.Add((byte)'\n');
            socket.Send(buffer.ToArray());
        }

        static string AutomationRecipes2ReplyMessage(IEnumerable<AutomationRecipe> automationRecipes)
        {
            return string.Join(",", automationRecipes.Select(p => p.Name));
        }

        /// <summary>
        /// Maps the one-letter capture mode of a START: "A" is automatic, "M" is manual and "N" is
        /// by name. Any other letter throws a syntax error, which makes START fail with a NAK.
        /// </summary>
        static SelectAutomationRecipyBy SelectAutomationRecipyByFromIdentifier(string identifier)
        {
            switch (identifier)
            {
                case "A":
                    return SelectAutomationRecipyBy.Automatic;
                case "M":
                    return SelectAutomationRecipyBy.Manual;
                case "N":
                    return SelectAutomationRecipyBy.OnName;
                default:
                    throw new MinoVelWaferLoaderException(Utils45.GetNameOfCallingFunction(nameof(SelectAutomationRecipyByFromIdentifier)) + $"('{identifier}')", ApplicationErrors.CommunicationSyntaxError);
            }
        }

        #endregion //Helper functions

        //See http://msdn.microsoft.com/en-us/library/27fe5d4h.aspx
        static void UpgradeUserSettings()
        {
            // The UpgradeSettings flag is true only until the first run has copied settings from
            // an earlier installation; it is then cleared and saved so the upgrade runs once. The
            // effective configuration is traced on every start.
            var properties = Properties.Settings.Default;
            if (properties.UpgradeSettings)
            {
                properties.Upgrade();
                properties.UpgradeSettings = false;
                properties.Save();
            }
            Trace.WriteLine($"App.config ({properties.GetType().FullName}):");
            Trace.WriteLine(GetAppConfig());
        }

        /// <summary>
        /// Lists each setting name left-aligned in a 12-character column. The two string settings
        /// are shown in quotes, so an empty address shows as ''.
        /// </summary>
        static string GetAppConfig()
        {
            const string formatDefaultTrue = "{0,-12}: {1}";
            const string format = "{0,-12}: '{1}'";
            var properties = Properties.Settings.Default;
            var result = new StringBuilder();
            result.AppendLine(string.Format(formatDefaultTrue, nameof(properties.Port), properties.Port));
            result.AppendLine(string.Format(formatDefaultTrue, nameof(properties.AnyIPAddress), properties.AnyIPAddress));
            result.AppendLine(string.Format(format, nameof(properties.IPAddress), properties.IPAddress));
            result.AppendLine(string.Format(formatDefaultTrue, nameof(properties.MovePinsUpEarlier), properties.MovePinsUpEarlier));
            result.AppendLine(string.Format(format, nameof(properties.FormNameForLotIdWaferId), properties.FormNameForLotIdWaferId));
            return result.ToString();
        }

        /// <summary>
        /// Returns false only for keep-alive messages with the expected number of fields. For
        /// example, "SERVER_ALIVE" checked with withAck false is suppressed, while
        /// "SERVER_ALIVE,ACK" checked with withAck false has two fields and is still logged.
        /// </summary>
        static bool MayBeLogged(string data, bool withAck)
        {
            var parts = data.Split(new[] { ',' });
            int count = withAck ? 2 : 1;
            if (parts.Length == count)
            {
                var part0 = parts[0];
                foreach (var item in CommandsNotToLog)
                    if (part0 == item.ToString())
                        return false;
            }
            return true;
        }

        #region IDisposable

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool _disposed;
        /// <summary>
        /// Signals eventDisposing before disposing anything, so a SendOnceSync still waiting wakes
        /// with a DisposingException instead of waiting for its timeout. The handles are nulled
        /// after disposal, so later UNLOAD replies skip them. The loader socket is shut down in
        /// both directions, which ends the receive loop's current connection.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly - 'Dispose(bool)' does not suppress finalization, because the object was not finalizable, and MyDisposableClass.Finalize() does not exist")]
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    try
                    {
                        if (eventDisposing != null)
                            eventDisposing.Set();
                        if (eventAck != null)
                        {
                            eventAck.Dispose();
                            eventAck = null;
                        }
                        if (eventNak != null)
                        {
                            eventNak.Dispose();
                            eventNak = null;
                        }
                        if (eventDisposing != null)
                        {
                            eventDisposing.Dispose();
                            eventDisposing = null;
                        }

                        if (socket != null)
                        {
                            socket.Shutdown(SocketShutdown.Both);
                            socket.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                    _disposed = true;
                }
            }
        }
        #endregion //IDisposable

        /// <summary>
        /// Private empty type used only as the instance of the send lock.
        /// </summary>
        private class LockClass
        {
        }
    }
}
