/*
 * Manual-control panel for one scanner instance, which it also uses as its DataContext so the XAML
 * binds to the scanner's properties and settings. Each handler logs the operator action, calls one
 * scanner method and passes any exception to HandleException. Scan, Trial, send-with-connect and
 * the Available checkbox run their socket work on background tasks so the UI thread does not wait
 * on the network. Connect, Disconnect, Receive and Send-tag run directly on the UI thread.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;
using System.Threading.Tasks;

namespace WELRORA.Keyence.Scanner
{
    using System.Runtime.CompilerServices;
    using UtilsManaged;
    using UtilsManaged45;

    /// <summary>
    /// Interaction logic for UserControl
    /// </summary>
    public partial class UserControlScannerSR750Family : UserControl, INotifyPropertyChanged
    {
        private ScannerSR750Family scanner;

        public bool ShowDebugCommands
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Handlers call through the scanner field, which only the other constructor sets.
        /// </summary>
        public UserControlScannerSR750Family()
        {
            InitializeComponent();
        }

        public UserControlScannerSR750Family(ScannerSR750Family scanner)
            : this()
        {
            this.scanner = scanner;
            // Bindings in the XAML therefore resolve against the scanner, not this control.
            this.DataContext = scanner;
        }

        /// <summary>
        /// Raises this control's own PropertyChanged event, which is separate from the scanner's
        /// notifications.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        // Connect to IP address
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                scanner.Connect();
            }
            catch (Exception exception)
            {
                exception.HandleException();
            }
        }

        // disconnect
        private void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                scanner.Disconnect();
            }
            catch (Exception exception)
            {
                exception.HandleException();
            }
        }

        /// <summary> receives data and parses it
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReceive_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Blocks the UI thread for at most the receive timeout set by the last Connect or
                // ScanAndWait.
                scanner.ReceiveAndParseData();
            }
            catch (Exception exception)
            {
                exception.HandleException();
            }
        }

        private async void btnScan_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // ScanAndWait connects and disconnects by itself and waits up to 5 s off the UI
                // thread. An exception from the task is rethrown at the await and caught below.
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(functionBackgroundTask: "Scan");
                    scanner.ScanAndWait(5.0);
                }).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                exception.HandleException();
            }
        }

        /// <summary> sends the string in the 'Tag' property of the button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSendTag_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The command text comes from the button's Tag. Send throws unless Connect was
                // pressed first.
                string s = (sender as Button).Tag as String;
                Utils.OperatorLogSend($"{Utils45.GetNameOfCallingFunction()}('{s}')");
                scanner.Send(s);
            }
            catch (Exception exception)
            {
                exception.HandleException();
            }
        }

        private async void btnTrial_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Trial");
                    // Trial opens and closes its own socket, so it does not need the Connect
                    // button.
                    scanner.Trial();
                }).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                exception.HandleException();
            }
        }

        private async void btnSendTagConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button b = sender as Button;
                string command = b.Tag as String;
                Utils.OperatorLogSend($"{Utils45.GetNameOfCallingFunction()}('{command}')");
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(functionBackgroundTask: "Connect");
                    // SendConnect opens a connection for this one command and closes it again
                    // afterwards.
                    scanner.SendConnect(command);
                }).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                exception.HandleException();
            }
        }

        private async void cbAvailable_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(functionBackgroundTask: "Initialize");
                    // Initialize reads Available from settings: when it is false, type, version
                    // and MAC are cleared; otherwise the scanner is queried.
                    scanner.Initialize(default);
                }).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                exception.HandleException();
            }
        }
        #endregion events
    }
}
