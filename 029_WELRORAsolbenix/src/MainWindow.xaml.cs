/*
 * Runs a WPF window that lists attached USB devices, picks a tweezer among them, shows its
 * controls and serves remote tweezer commands over a named pipe. The constructor fills the device
 * list and selects the first device whose revision identifier is "TW2". USB arrival and removal
 * events rebuild that list, and if the selected tweezer no longer answers they clear the controls
 * and select again. SelectDevice and SelectTweezer set CurrentlySelectedTweezer and
 * descriptorCurrentlyselectedDevice, which the remote calls, menu handlers and sanity check then
 * read. The pipe host opens once the window has loaded, and it is closed with the USB watcher and
 * tweezer when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using WELRORA.BaseClasses;
using WELRORA.CommunicationsManaged;
using WELRORA.Interfaces;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.solbenix.Properties;
using WELRORA.CondorSigma;

namespace WELRORA.solbenix
{
    [ComVisible(true)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public sealed partial class MainWindow : Window, ITweezer2, IGeneralRemotelyControlledApp, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The constructor sets this collection as the list view's ItemsSource, so USB events clear
        /// and refill this same instance instead of assigning a new one.
        /// </summary>
        private ObservableCollection<WelroraUsbDeviceDescriptor> _welroraUsbDevicesAttached;
        /// <summary>
        /// PropertyChanged is raised only when a different collection reference is assigned;
        /// changes inside the collection are reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<WelroraUsbDeviceDescriptor> welroraUsbDevicesAttached
        {
            get { return _welroraUsbDevicesAttached; }

            set
            {
                if (_welroraUsbDevicesAttached != value)
                {
                    _welroraUsbDevicesAttached = value;
                    OnPropertyChanged("welroraUsbDevicesAttached");
                }
            }
        }

        /// <summary>
        /// Holds the device last passed to SelectDevice; the USB event handler adds it back to the
        /// rebuilt list while its tweezer still answers.
        /// </summary>
        private WelroraUsbDeviceDescriptor descriptorCurrentlyselectedDevice;

        /// <summary>
        /// Set by SelectTweezer, which disposes the previous instance first; it is null until a
        /// tweezer has been selected, and the remote calls check for that before using it.
        /// </summary>
        public global::WELRORA.Tweezer.Tweezer CurrentlySelectedTweezer { get; set; }

        /// <summary>
        /// Stays null until the Loaded handler creates the host; Closing and Dispose close it only
        /// if it is non-null.
        /// </summary>
        ServiceHost host = null;
        private UsbEventWatcher usbEventWatcher;
        /// <summary>
        /// Keeps its default unless the window is built in service mode, where it becomes Inhibit;
        /// SelectTweezer passes it to the tweezer and its controls and uses it to decide whether
        /// the properties panel is shown.
        /// </summary>
        private TweezerServiceLevel level;
        /// <summary>
        /// Title as set in XAML, kept so SelectDevice can append a serial number without the
        /// earlier one piling up.
        /// </summary>
        private string baseTitle;
        /// <summary>
        /// SanityCheck replaces this with an empty list on each run, so entries from an earlier run
        /// are not written again.
        /// </summary>
        private List<SanityException> sanityExceptions;


        private string _statusMsg;
        /// <summary>
        /// Each distinct message is also written to the trace output; Utils_ProgressChanged feeds
        /// this from progress reports.
        /// </summary>
        public string StatusMsg
        {
            get { return _statusMsg; }

            set
            {
                if (_statusMsg != value)
                {
                    _statusMsg = value;
                    OnPropertyChanged("StatusMsg");
                    Trace.WriteLine(" StatusMessage: " + StatusMsg);
                }
            }
        }

        /// <summary>
        /// Passing true selects the Inhibit service level for every tweezer this window creates.
        /// </summary>
        public MainWindow(bool serviceMode)
        {
            try
            {
                // A failure here is reported but construction goes on, so the window still
                // subscribes to events and tries to list devices.
                InitializeComponent();

            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }

            if (serviceMode)
            {
                level = TweezerServiceLevel.Inhibit;
            }

            baseTitle = this.Title;


            var myDocumentsPath = Settings.Default;
            // Default folders sit beside the entry assembly; an executable in C:\App gives
            // C:\App\Data and C:\App\User.
            var baseDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // Only empty settings are filled in, so configured directories are kept; the values
            // are persisted when the Closing handler saves the settings.
            if (string.IsNullOrEmpty(Settings.Default.InvariantDataDirectory))
            {
                Settings.Default.InvariantDataDirectory = System.IO.Path.Combine(baseDirectory, "Data");
            }

            if (string.IsNullOrEmpty(Settings.Default.VariantDataDirectory))
            {
                Settings.Default.VariantDataDirectory = System.IO.Path.Combine(baseDirectory, "User");
            }

            // Bindings in the XAML resolve against this window, for example the StatusMsg
            // property.
            DataContext = this;

            // These are static Utils events: reported exceptions go to the error list and progress
            // reports go to the status message.
            Utils.ApplicationExceptionOccurred += Utils_ApplicationExceptionOccurred;
            Utils.ProgressChanged += new ProgressChangedEventHandler(Utils_ProgressChanged);

            usbEventWatcher = new UsbEventWatcher();
            usbEventWatcher.UsbEventOccurred += usbEventWatcher_UsbEventOccurred;

            try
            {
                // Takes the first snapshot of attached devices; SelectFirstTweezer then connects
                // to the first TW2 device or reports that none is attached.
                welroraUsbDevicesAttached = new ObservableCollection<WelroraUsbDeviceDescriptor>(UsbCommunicator.GetAllAttachedWelroraUsbDevices(MicrochipUsbDeviceDescriptor.DescriptorForWelroraDevices));
                lvAttachedUsbDevices.ItemsSource = welroraUsbDevicesAttached;

                SelectFirstTweezer(welroraUsbDevicesAttached);


            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }

            // Hosting waits until Loaded. A ServiceHost built from an instance needs
            // InstanceContextMode.Single, so every pipe client calls this one window.
            Loaded += (s, e) =>
            {
                try
                {
                    var pipeName = ApplicationPipenames.Tweezer;
                    host = new ServiceHost(this, new Uri(pipeName.FullName));
                    // The endpoint address is relative to the pipe base address given to the host.
                    host.AddServiceEndpoint(typeof(ITweezer2), new NetNamedPipeBinding(), pipeName.Endpoint);
                    host.Open();
                    Trace.WriteLine(Utils.Timestamp + string.Format(" listening to endpoint '{0}' of pipe '{1}' ...", pipeName.Endpoint, pipeName.FullName));
                }
                catch (AddressAlreadyInUseException ex)
                {
                    // Another process already listens on this pipe name; the error is wrapped with
                    // an explanation, and the window keeps running without remote control.
                    Utils.HandleException(new ApplicationException("Another application offers tweezer services to WELRORA Condor Classic", ex));
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };

            // Closing disposes the tweezer and watcher, closes the host and then persists the
            // window placement and settings. The inner try lets a failed host close still reach
            // the save.
            Closing += (s, e) =>
            {
                try
                {
                    Utils.SafeDispose(new IDisposable[] { CurrentlySelectedTweezer, usbEventWatcher });

                    if (host != null)
                    {
                        try
                        {
                            host.Close();
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                        }
                    }

                    // OnSourceInitialized restores this placement at the next start.
                    Settings.Default.WindowPlacement = Utils.SerializeWindowPlacement(this);
                    Settings.Default.Save();

                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
        }

        /// <summary>
        /// Called for each USB event the watcher reports. List and control changes are queued with
        /// QueueInvoke because they touch bound collections and UI elements.
        /// </summary>
        private void usbEventWatcher_UsbEventOccurred(object sender, UsbEventArgs e)
        {
            Trace.WriteLine(string.Format("USB: {0}({1})", MethodInfo.GetCurrentMethod().Name, e));

            // Interface and driver events are ignored so that one plug or unplug triggers only one
            // rescan.
            if (!(e.WholeDevice))
            { // Skip interface and driver arrivals

                return;
            }


            // Only events carrying exactly this vendor and product ID pair trigger a rescan; all
            // other devices are ignored.
            if (e.Pid == 0xFF13 && e.Vid == 0x04D8)
            {

                if (e.Removed)
                {
                    Utils.ReportProgress("WELRORA USB device removed");


                }
                else
                {
                    Utils.ReportProgress("WELRORA USB device attached");
                }

                // Something changed, so adapt the list of adapters
                var listAllWelroraDevicesAfterEvent = UsbCommunicator.GetAllAttachedWelroraUsbDevices(MicrochipUsbDeviceDescriptor.DescriptorForWelroraDevices);

                // Decided by trying to read the current position from the selected tweezer; any
                // exception leaves this false.
                bool previouslyConnectedTweezerStillConnected = false;
                if (CurrentlySelectedTweezer != null)
                {
                    try
                    { // But perhaps it's still there...
                        // These values are read only to probe the connection and are then
                        // discarded.
                        short x, y, z1, z2, p1, p2;

                        ((global::WELRORA.Tweezer.TweezerInADCounts)CurrentlySelectedTweezer).GetCurrent(out x, out y, out z1, out z2, out p1, out p2);
                        // At least station is still there to get a position
                        previouslyConnectedTweezerStillConnected = true;
                    }
                    catch (Exception ex)
                    {
                        // An exception is expected here when the tweezer was unplugged; it leaves
                        // the flag false, which forces a new selection below.
                        Utils.HandleExpectedException(ex, true);
                    }

                    // if the adapter we used before is still in the new system list, let's keep using it
                    if (previouslyConnectedTweezerStillConnected && descriptorCurrentlyselectedDevice != null)
                    {
                        // Adds the descriptor in use to the rebuilt list so the view keeps showing
                        // it while its tweezer answers.
                        listAllWelroraDevicesAfterEvent.Add(descriptorCurrentlyselectedDevice);
                    }
                }

                // Both the device list and the controls are updated on the UI thread, after the
                // rescan and probe have already finished.
                this.QueueInvoke(() =>
                {
                    try
                    {
                        welroraUsbDevicesAttached.Clear();
                        foreach (WelroraUsbDeviceDescriptor deviceDescriptor in listAllWelroraDevicesAfterEvent)
                        {
                            welroraUsbDevicesAttached.Add(deviceDescriptor);
                        }

                        // If the previously connected tweezer no longer exists, we don't have a choice ...
                        if (!previouslyConnectedTweezerStillConnected)
                        {
                            // Removes the controls of the vanished tweezer first. If no TW2 device
                            // remains they stay empty and "No tweezer attached" is reported.
                            placeHolderProperties.Content = null;
                            placeHolderManualControl.Content = null;
                            placeholderStatusbar.Content = null;

                            SelectFirstTweezer(listAllWelroraDevicesAfterEvent);
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                });
            }

        }

        /// <summary>
        /// The BaseError is built on the reporting thread with the time of the report, then
        /// inserted at index 0 on the UI thread so the newest error comes first.
        /// </summary>
        private void Utils_ApplicationExceptionOccurred(object sender, ApplicationExceptionEventArgs e)
        {
            var be = new BaseError()
            {
                TimeStamp = DateTimeOffset.Now,
                ErrorString = e.ex.ExceptionToString2Levels()
            };

            this.QueueInvoke(() =>
            {
                try
                {
                    lbErrors.Items.Insert(0, be);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            });

        }

        private void Utils_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // A UserState that is not a string gives a null status message.
            StatusMsg = e.UserState as string;
        }

        override protected void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // SourceInitialized comes after the window handle exists but before the window is
            // shown, so the saved placement applies without a visible jump.
            Utils.RestoreWindowPlacement(this, (byte[])Settings.Default.WindowPlacement);
        }


        /// <summary>
        /// Takes the first device, in enumeration order, whose RevisionIdentifier is exactly "TW2".
        /// Other revisions are skipped, and an empty or unmatched list reports an error and leaves
        /// the selection unchanged.
        /// </summary>
        private void SelectFirstTweezer(IEnumerable<WelroraUsbDeviceDescriptor> welroraDevices)
        {
            foreach (WelroraUsbDeviceDescriptor welroraDevice in welroraDevices)
            {
                if (welroraDevice.RevisionIdentifier == "TW2")
                {
                    // Now we have an available tweezer!
                    // Let's select it!
                    SelectDevice(welroraDevice);
                    return;
                }
            }

            // There seems to be no tweezer attached!
            // Then we can select noting
            Utils.ReportError(new WELRORAApplicationException("No tweezer attached"));
        }

        /// <summary>
        /// Order matters: the old tweezer is disposed, a new one is created with the current level,
        /// its controls are built, and then it connects in the background. The controls therefore
        /// show an unconnected tweezer at first, and connect failures are reported through
        /// HandleException.
        /// </summary>
        private void SelectTweezer(string serialNumber)
        {
            Utils45.LogFunctionCall(this);
            
            Utils.SafeDispose(CurrentlySelectedTweezer);

            CurrentlySelectedTweezer = new global::WELRORA.Tweezer.Tweezer(level);

            var userRightsevaluator = UserRightsEvaluatorSimple.Create_UserRightsEvaluatorWELRORAUser(this);

            // In Inhibit mode the properties panel is filled; in any other level its container is
            // collapsed.
            if (level == TweezerServiceLevel.Inhibit)
            {
                this.placeHolderProperties.Content = new global::WELRORA.Tweezer.UserControlTweezerProperties(CurrentlySelectedTweezer, userRightsevaluator, level);
            }
            else
            {
                uiProperties.Visibility = System.Windows.Visibility.Collapsed;
            }
            this.placeholderStatusbar.Content = new global::WELRORA.Tweezer.UserControlTweezerStatusbar(level)
            {
                DataContext = CurrentlySelectedTweezer
            };
            this.placeHolderManualControl.Content = CurrentlySelectedTweezer.GetUIElementControlManuallyTweezer(level, false, false, userRightsevaluator);

            // connect in the background
            Task.Factory.StartNew(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Connect", "SelectTweezer");
                try
                {
                    bool loadXML;
                    // loadXML is required by Connect's signature but is not used afterwards.
                    CurrentlySelectedTweezer.Connect(serialNumber, out loadXML);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
            );


        }

        private void SelectDevice(WelroraUsbDeviceDescriptor device)
        {

            // The tweezer is created and connecting before the descriptor is stored, so the
            // removal check in the USB handler compares against the newly chosen device.
            this.SelectTweezer(device.SerialNumber);

            // Remember, for determination of removal
            descriptorCurrentlyselectedDevice = device;

            WpfControlExtensions.QueueInvoke(() =>
            {
                // Setting the title this way keeps the serial number from accumulating; "Tweezer"
                // with serial 1234 shows "Tweezer 1234".
                Title = baseTitle + " " + device.SerialNumber;
            });
        }


        /// <summary>
        /// This remote command reads the current tweezer once, so the background toggle uses that
        /// instance even if the selection changes meanwhile. The call returns without waiting, and
        /// errors are reported locally, not to the caller.
        /// </summary>
        public void Trigger()
        {
            Trace.WriteLine(MethodInfo.GetCurrentMethod().Name);
            
            ITweezer tweezer = CurrentlySelectedTweezer;
            if (tweezer != null)
            {
                Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask("Toggle tweezer", "Trigger");
                    try
                    {
                        tweezer.ToggleTweezer();

                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                }
                );


            }

        }

        /// <summary>
        /// Same pattern as Trigger: captures the current tweezer, opens it in the background, and
        /// reports errors locally.
        /// </summary>
        void ITweezer2.Open()
        {
            Trace.WriteLine(MethodInfo.GetCurrentMethod().Name);

            ITweezer tweezer = CurrentlySelectedTweezer;
            if (tweezer != null)
            {
                Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask("Open tweezer", "Open");
                    try
                    {
                        tweezer.OpenTweezer();

                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                }
                );


            }
        }

        /// <summary>
        /// Implemented explicitly, so calls made through ITweezer2 reach this method while Close()
        /// on the window itself still closes the window.
        /// </summary>
        void ITweezer2.Close()
        {
            Trace.WriteLine(MethodInfo.GetCurrentMethod().Name);

            ITweezer tweezer = CurrentlySelectedTweezer;
            if (tweezer != null)
            {
                Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask("Close tweezer", "Close");
                    try
                    {
                        tweezer.CloseTweezer();
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                }
                );
            }
        }

        TweezerState ITweezer2.GetState()
        {
            return TweezerState.Nopower;
        }

        /// <summary>
        /// Remote liveness probe that only traces; a call that returns without a fault shows that
        /// the pipe host answers.
        /// </summary>
        public void TestIsAlive()
        {

            Trace.WriteLine(Utils.Timestamp + " " + this.GetType().Name + "." + MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Closing the window runs the Closing handler, which disposes the tweezer and closes the
        /// pipe host.
        /// </summary>
        public  void CloseApplication()
        {
            Trace.WriteLine(MethodInfo.GetCurrentMethod().Name);

            Close();
        }


        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string name)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        }

        #region Event handlers

        private void miHelpViewLogfile_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                Utils.ViewLogfile();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void miHelpViewAllLogfiles_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                Utils.ViewAllLogfiles();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Double-clicking connects to the highlighted device; if nothing is selected, the cast
        /// yields null and nothing happens.
        /// </summary>
        private void miAttachedUsbDevice_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                var device = this.lvAttachedUsbDevices.SelectedItem as WelroraUsbDeviceDescriptor;
                if (device != null)
                {
                    this.SelectDevice(device);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ListViewErrors_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                if (this.lbErrors is ListView lb && lb.SelectedItem is BaseError selecteditem)
                {
                    // Shows the full text of the selected error, which can be longer than what
                    // fits in the list.
                    this.MessageBoxShow(selecteditem.ToString(), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void miRestoreEeprom_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                // The filters offer TW2_ prefixed dumps, configuration and XML files, plus an
                // option to pick any file.
                var ofd = new OpenFileDialog
                {
                    Filter = "Binary EEProm dump file (TW2_*.bin)|TW2_*.bin" + //
                    "|Tweezer configuration files (TW2_*.tw2)|TW2_*.tw2" + //
                    "|XML files (TW2_*.xml)|TW2_*.xml" + //
                    "|All files (*.*)|*.*"
                };

                var destination = Settings.Default.lastBackupDirectory;

                // Restoring starts in the last backup folder, but only if it still exists.
                if (!String.IsNullOrEmpty(destination) && Directory.Exists(destination))
                {
                    ofd.InitialDirectory = destination;
                }

                if (ofd.ShowDialog() == true)
                {
                    var filename = ofd.FileName;

                    // The restore runs while the please-wait window is shown; its own try reports
                    // restore failures without reaching the outer handler.
                    new WindowModalPleaseWait(this, "Please wait the eeprom has been restored and verified").doAction(() =>
                    {
                        try
                        {
                            CurrentlySelectedTweezer.RestoreMemoryBank(filename);
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void miBackupEeproms_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                var settings = Settings.Default;
                // The using block disposes the WinForms folder dialog.
                using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
                {
                    var originalDirectoryToBackupTo = settings.lastBackupDirectory;

                    if (!String.IsNullOrEmpty(originalDirectoryToBackupTo) && Directory.Exists(originalDirectoryToBackupTo))
                    {
                        fbd.SelectedPath = settings.lastBackupDirectory;
                    }

                    if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        var destinationDirectory = fbd.SelectedPath;
                        // Stored before the backup runs, so the next backup or restore starts here
                        // even if this backup fails; it is persisted when the window closes.
                        settings.lastBackupDirectory = destinationDirectory;

                        new WindowModalPleaseWait(this, "Please wait while all eeproms are being backed up").doAction(() =>
                        {
                            try
                            {
                                CurrentlySelectedTweezer.BackupConfigToDirectory(destinationDirectory);
                            }
                            catch (Exception ex)
                            {
                                Utils.HandleException(ex);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void miFileExit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            // Shutdown closes the windows, which runs the Closing handler's cleanup.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Writes a SanityCheck element that holds the tweezer's configuration report and a
        /// SanityExceptions list. The tweezer runs its own check first.
        /// </summary>
        private void SanityCheck(System.Xml.XmlWriter writer)
        {
            Trace.WriteLine($"{this.GetType().Name}.{MethodInfo.GetCurrentMethod().Name}");
            Trace.WriteLine($"{Utils.Separator2}");

            sanityExceptions = new List<SanityException>();

            writer.WriteStartElement("SanityCheck");

            Trace.WriteLine("Sanity check of connected tweezers");
            ITweezer tweezer = CurrentlySelectedTweezer;
            if (tweezer != null)
            {
                tweezer.SanityCheck();

                // if the tweezer can report, report.
                if (tweezer is IPeripheral peripheral)
                {
                    ((ISupportsReportConfiguration)peripheral).ReportConfiguration(writer);
                }

            }

            writer.WriteStartElement("SanityExceptions");
            foreach (SanityException sanityException in sanityExceptions)
            {
                writer.WriteElementString("SanityException", sanityException.ExceptionToString2Levels());

            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// The writer is closed by the using block before the file is launched, so the viewer opens
        /// a complete document.
        /// </summary>
        private void miSanityCheck_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                var temporaryFilename = Utils.GetTempFileName(".xml");

                using (var writer = System.Xml.XmlWriter.Create(temporaryFilename, Utils.MyXmlWriterSettings))
                {
                    SanityCheck(writer);
                }

                Utils.LaunchByExtension(temporaryFilename);

                // Deletes the temporary file later so the launched viewer has time to open it.
                var t = new System.Threading.Timer((o) =>
                {
                    try
                    {
                        File.Delete(temporaryFilename);
                    }
                    catch (Exception ex)
                    {

                        Utils.HandleException(ex);
                    }
                });
                // A due time of 10 seconds with a period of -1 makes the timer fire once.
                t.Change(TimeSpan.FromSeconds(10), TimeSpan.FromMilliseconds(-1));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        #endregion


        #region IDisposable Members

        private bool disposedValue = false;

        /// <summary>
        /// Managed resources are released only when disposing is true, and only on the first call;
        /// later calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // dispose managed state
                    usbEventWatcher?.Dispose();
                    host?.Close();

                }

            }
            this.disposedValue = true;
        }

        /// <summary>
        /// This public entry point passes true, so the watcher is disposed and the pipe host
        /// closed.
        /// </summary>
        public void Dispose()
        {
            // Call the private Dispose(bool) helper and indicate
            // that we are explicitly disposing
            this.Dispose(true);
        }

        #endregion
    }
}
