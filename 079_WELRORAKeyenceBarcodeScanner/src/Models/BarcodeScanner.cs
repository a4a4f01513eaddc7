/*
 * Holds one scanner's connection settings, its open network handles and the latest results parsed
 * from its replies. Each value is a property that raises a change notification only when the
 * assigned value differs from the stored one. The service reads the address and ports from this
 * object, stores the TCP clients and streams it opens back into it, and writes each parsed reply
 * into the result and error properties. LastKeyenceCommand is set before each command is written,
 * so the service's reader knows how to interpret whatever text arrives next. Connected is the flag
 * the reader consults to decide whether a failed read still needs reporting.
 */
using System.IO;
using System.Net.Sockets;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.Keyence.ScannerIII;


namespace WELRORA.Keyence.Barcode.Scanner.Models
{
    /// <summary>
    /// Setters compare with != before storing, so assigning the same value raises no notification;
    /// strings are compared by value, while streams and clients are compared by reference.
    /// </summary>
    public class BarcodeScanner : BindableBase
    {
        private bool _available;
        private bool _connected;
        /// <summary>
        /// When true, the service also opens a second TCP connection on DataPort and reads it with
        /// its own listener; when false, DataPort is never used.
        /// </summary>
        private bool _useDataSocket;

        private int _commandPort;
        private int _dataPort;
        /// <summary>
        /// Seconds the service waits for a reply before it reports a timeout and disconnects; with
        /// the default of 5, a command that gets no answer blocks its caller for 5 seconds.
        /// </summary>
        private int _maxResponseTimeLimit = 5;

        private string _ipAddressAsString;
        private string _lastError;
        private string _lastResponse;
        private string _lastString;
        private string _macAddress;
        private string _scannedBarcode;
        private string _unitType;
        private string _unitVersion;

        /// <summary>
        /// Any line that arrives, on either socket, is parsed against this value, which stays at
        /// the most recently sent command until the next one is sent.
        /// </summary>
        private KeyenceCommandEnum _lastKeyenceCommand;

        private Stream _commandStream;
        private Stream _dataStream;

        private TcpClient _commandTcpClient;
        private TcpClient _dataTcpClient;

        private GenericScannerType _scannerType;

        public bool Available
        {
            get => _available;
            set
            {
                if (_available != value)
                {
                    _available = value;
                    RaisePropertyChanged(nameof(Available));
                }
            }
        }

        /// <summary>
        /// The service sets this true right after the command socket opens and false at the start
        /// of every disconnect, before any socket is closed.
        /// </summary>
        public bool Connected
        {
            get => _connected;
            set
            {
                if (_connected != value)
                {
                    _connected = value;
                    RaisePropertyChanged(nameof(Connected));
                }
            }
        }

        public bool UseDataSocket
        {
            get => _useDataSocket;
            set
            {
                if (_useDataSocket != value)
                {
                    _useDataSocket = value;
                    RaisePropertyChanged(nameof(UseDataSocket));
                }
            }
        }

        public int CommandPort
        {
            get => _commandPort;
            set
            {
                if (_commandPort != value)
                {
                    _commandPort = value;
                    RaisePropertyChanged(nameof(CommandPort));
                }
            }
        }

        public int DataPort
        {
            get => _dataPort;
            set
            {
                if (_dataPort != value)
                {
                    _dataPort = value;
                    RaisePropertyChanged(nameof(DataPort));
                }
            }
        }

        /// <summary>
        /// Passed as a host string to TcpClient.Connect, so a dotted address or a resolvable host
        /// name both work.
        /// </summary>
        public string IPAddressAsString
        {
            get => _ipAddressAsString;
            set
            {
                if (_ipAddressAsString != value)
                {
                    _ipAddressAsString = value;
                    RaisePropertyChanged(nameof(IPAddressAsString));
                }
            }
        }

        /// <summary>
        /// Holds either a fixed sentence for an unknown failure or the name of a
        /// KeyenceCommandErrorCode member taken from an ER reply; the service only ever assigns
        /// error text to it, so it keeps the last error after later commands succeed.
        /// </summary>
        public string LastError
        {
            get => _lastError;
            set
            {
                if (_lastError != value)
                {
                    _lastError = value;
                    RaisePropertyChanged(nameof(LastError));
                }
            }
        }

        /// <summary>
        /// The whole ASCII text of the most recent read chunk, which may hold several
        /// carriage-return-separated lines before they are split.
        /// </summary>
        public string LastResponse
        {
            get => _lastResponse;
            set
            {
                if (_lastResponse != value)
                {
                    _lastResponse = value;
                    RaisePropertyChanged(nameof(LastResponse));
                }
            }
        }

        public string LastString
        {
            get => _lastString;
            set
            {
                if (_lastString != value)
                {
                    _lastString = value;
                    RaisePropertyChanged(nameof(LastString));
                }
            }
        }

        /// <summary>
        /// Filled from the EMAC reply that the service requests during initialization.
        /// </summary>
        public string MACAddress
        {
            get => _macAddress;
            set
            {
                if (_macAddress != value)
                {
                    _macAddress = value;
                    RaisePropertyChanged(nameof(MACAddress));
                }
            }
        }

        /// <summary>
        /// Whole seconds only, since it is an int; with 0, a waiting command times out at once
        /// unless a reply has already signalled.
        /// </summary>
        public int MaxResponseTimeLimit
        {
            get => _maxResponseTimeLimit;
            set
            {
                if (_maxResponseTimeLimit != value)
                {
                    _maxResponseTimeLimit = value;
                    RaisePropertyChanged(nameof(MaxResponseTimeLimit));
                }
            }
        }

        /// <summary>
        /// Returns the runtime type name, so a subclass reports its own class name; the service
        /// forwards this as its Name.
        /// </summary>
        public string Name => GetType().Name;

        /// <summary>
        /// Set to the first comma-separated field of a non-error reply to LON; ScanAndWait clears
        /// it to null before each scan.
        /// </summary>
        public string ScannedBarcode
        {
            get => _scannedBarcode;
            set
            {
                if (_scannedBarcode != value)
                {
                    _scannedBarcode = value;
                    RaisePropertyChanged(nameof(ScannedBarcode));
                }
            }
        }

        /// <summary>
        /// Kept exactly as received, hyphen included; only the scanner type lookup strips the
        /// hyphen.
        /// </summary>
        public string UnitType
        {
            get => _unitType;
            set
            {
                if (_unitType != value)
                {
                    _unitType = value;
                    RaisePropertyChanged(nameof(UnitType));
                }
            }
        }

        public string UnitVersion
        {
            get => _unitVersion;
            set
            {
                if (_unitVersion != value)
                {
                    _unitVersion = value;
                    RaisePropertyChanged(nameof(UnitVersion));
                }
            }
        }

        public KeyenceCommandEnum LastKeyenceCommand
        {
            get => _lastKeyenceCommand;
            set
            {
                if (_lastKeyenceCommand != value)
                {
                    _lastKeyenceCommand = value;
                    RaisePropertyChanged(nameof(LastKeyenceCommand));
                }
            }
        }

        /// <summary>
        /// This stream comes from CommandTcpClient, so closing that client also ends the stream the
        /// reader thread is blocked on. Disconnect nulls the client but leaves this property set,
        /// so sends are stopped by the service's null event instead.
        /// </summary>
        public Stream CommandStream
        {
            get => _commandStream;
            set
            {
                if (_commandStream != value)
                {
                    _commandStream = value;
                    RaisePropertyChanged(nameof(CommandStream));
                }
            }
        }

        public TcpClient CommandTcpClient
        {
            get => _commandTcpClient;
            set
            {
                if (_commandTcpClient != value)
                {
                    _commandTcpClient = value;
                    RaisePropertyChanged(nameof(CommandTcpClient));
                }
            }
        }

        public Stream DataStream
        {
            get => _dataStream;
            set
            {
                if (_dataStream != value)
                {
                    _dataStream = value;
                    RaisePropertyChanged(nameof(DataStream));
                }
            }
        }

        public TcpClient DataTcpClient
        {
            get => _dataTcpClient;
            set
            {
                if (_dataTcpClient != value)
                {
                    _dataTcpClient = value;
                    RaisePropertyChanged(nameof(DataTcpClient));
                }
            }
        }

        public GenericScannerType ScannerType
        {
            get => _scannerType;
            set
            {
                // The cast to object turns this into a reference comparison, so each KEYENCE
                // reply, which builds a new instance, raises a notification even when the model is
                // unchanged.
                if ((object)_scannerType != value)
                {
                    _scannerType = value;
                    RaisePropertyChanged(nameof(ScannerType));
                }
            }
        }
    }
}
