/*
 * Maintenance view model for a barcode scanner, calling the scanner service from UI commands.
 * InitializeViewModelLoadportBarcodeScannerModule must run first: it builds a BarcodeScanner from
 * the settings, hands it to the service and then creates the commands. Most commands are async
 * void methods that await one service call with ConfigureAwait(false) and return to the UI at
 * once. Send takes the command parameter and calls the service on a thread-pool task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using WELRORA.ApplicationService.Models;
using WELRORA.CondorSigma.Helper;
using WELRORA.Keyence.Barcode.Scanner.Models;
using WELRORA.Keyence.Barcode.Scanner.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CondorSigma.ViewModels.Maintenance
{
    public class ViewModelBarcodeScannerModule
        : ViewModelModuleBase
    {
        #region Fields

        private IBarcodeScannerServiceUI _barcodeScannerServiceUI;
        private CancellationTokenSource _cancellationTokenSource;

        #endregion

        #region Properties

        public BarcodeScanner BarcodeScanner { get; set; }

        /// <summary>
        /// PropertyChanged is raised only when a different instance is assigned; reassigning the
        /// same source is ignored.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource
        {
            get
            {
                return _cancellationTokenSource;
            }

            set
            {
                if ( !ReferenceEquals (_cancellationTokenSource, value))
                {
                    _cancellationTokenSource = value;
                    RaisePropertyChanged( "CancellationTokenSource" );
                }
            }
        }

        public ICommand ConnectCommand { get; private set; }

        public ICommand DisconnectCommand { get; private set; }

        public ICommand LaserPointerOnCommand { get; private set; }

        public ICommand LaserPointerOffCommand { get; private set; }

        public ICommand ScanAndWaitCommand { get; set; }

        public ICommand SendCommand { get; private set; }

        public ICommand StartScanningCommand { get; set; }

        public ICommand StopScanningCommand { get; set; }

        #endregion

        #region Initialization

        public void InitCommands()
        {
            // Each command is named "ViewModelBarcodeScannerModule.<method>" through nameof, so
            // renaming a method changes the command's name.
            var moduleName = nameof( ViewModelBarcodeScannerModule );

            ConnectCommand = new RelayCommand( Connect, $"{moduleName}.{nameof (Connect)}", true );
            DisconnectCommand = new RelayCommand( Disconnect, $"{moduleName}.{nameof (Disconnect)}", true );
            LaserPointerOnCommand = new RelayCommand( LaserPointerOn, $"{moduleName}.{nameof (LaserPointerOn)}", true );
            LaserPointerOffCommand = new RelayCommand( LaserPointerOff, $"{moduleName}.{nameof (LaserPointerOff)}", true );
            ScanAndWaitCommand = new RelayCommand( ScanAndWait, $"{moduleName}.{nameof (ScanAndWait)}", true );
            // Send() is called here once to build the delegate. The DelegateCommand passes the
            // command parameter to that delegate.
            SendCommand = new DelegateCommand( Send(), $"{moduleName}.{nameof (Send)}", true );
            StartScanningCommand = new RelayCommand( StartScanning, $"{moduleName}.{nameof (StartScanning)}", true );
            StopScanningCommand = new RelayCommand( StopScanning, $"{moduleName}.{nameof (StopScanning)}", true );
        }

        /// <summary>
        /// The same BarcodeScanner instance is given to InitializeBarcodeScanner here and later to
        /// Connect, so settings read now are the ones used on connect.
        /// </summary>
        public virtual void InitializeViewModelLoadportBarcodeScannerModule(
            IBarcodeScannerServiceUI barcodeScannerServiceUI,
            BarcodeScannerServiceSettings barcodeScannerConfigModel,
            IUserRightsEvaluator userRightsEvaluator)
        {
            BarcodeScanner = new BarcodeScanner
            {
                CommandPort = barcodeScannerConfigModel.CommandPort,
                DataPort = barcodeScannerConfigModel.DataPort,
                IPAddressAsString = barcodeScannerConfigModel.IPAddressAsString,
                UseDataSocket = barcodeScannerConfigModel.UseDataPort,
            };
            CancellationTokenSource = new CancellationTokenSource();
            UserRightsEvaluator = userRightsEvaluator;
            _barcodeScannerServiceUI = barcodeScannerServiceUI;
            _barcodeScannerServiceUI.InitializeBarcodeScanner( BarcodeScanner );
            InitCommands();
        }

        #endregion

        #region Protected Members

        protected virtual void Connect()
        {
            // Unlike the other commands, Connect is synchronous and runs on the calling thread.
            _barcodeScannerServiceUI.Connect(BarcodeScanner);
        }

        protected virtual async void Disconnect()
        {
            // Nothing follows the await, so ConfigureAwait(false) only means the method's end does
            // not return to the UI context.
            await _barcodeScannerServiceUI.Disconnect().ConfigureAwait (false);
        }

        protected virtual async void LaserPointerOn()
        {
            await _barcodeScannerServiceUI.StartLaserPointerOn().ConfigureAwait (false);
        }

        protected virtual async void LaserPointerOff()
        {
            await _barcodeScannerServiceUI.StopLaserPointerOff().ConfigureAwait (false);
        }

        protected virtual async void ScanAndWait()
        {
            await _barcodeScannerServiceUI.ScanAndWait( 5 ).ConfigureAwait (continueOnCapturedContext: false);
        }

        /// <summary>
        /// Returns a delegate instead of acting itself, so that DelegateCommand can pass its
        /// parameter. A parameter that is not a string is ignored.
        /// </summary>
        protected virtual Action<object> Send()
        {
            return x =>
            {
                if ( x is String command)
                {
                    // The task is not awaited, so the command returns at once and any exception
                    // from Send is not observed here.
                    Task.Run ( () => _barcodeScannerServiceUI.Send( command ) );
                }
            };
        }

        protected virtual async void StartScanning()
        {
            await _barcodeScannerServiceUI.StartScanning().ConfigureAwait (false);
        }

        protected virtual async void StopScanning()
        {
            await _barcodeScannerServiceUI.StopScanning().ConfigureAwait (false);
        }

        #endregion

        #region ViewModelModuleBase Properties

        /// <summary>
        /// The template is given by its key name as a string.
        /// </summary>
        public override String ModuleName { get; set; } = "Barcode scanner module";
        public override Object ModuleTemplate { get; } = "ViewBarcodeScannerModuleTemplate";

        #endregion
    }
}
