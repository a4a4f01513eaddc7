/*
 * Drives a Keyence scanner over TCP by sending ASCII command names and interpreting its text
 * replies through a background reader. InitializeBarcodeScanner must run first: it stores the
 * model, creates the shared reset event, opens the command socket, starts the reader and queries
 * the unit type and MAC address, and optionally opens a data socket with its own reader. Each send
 * records the command in the model, writes it with a trailing carriage return, then blocks on the
 * event until a reader has parsed a chunk and signalled, or until MaxResponseTimeLimit seconds
 * pass, after which it reports a timeout and disconnects. The parser decides how to react from the
 * last command sent and writes results and errors back into the model. Synchronous interface
 * members wrap the async ones by blocking on their results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.Keyence.Barcode.Scanner.Models;
using WELRORA.Keyence.ScannerIII;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;


namespace WELRORA.Keyence.Barcode.Scanner.Service
{
    public class BarcodeScannerService : IBarcodeScannerService, IBarcodeScanner
    {
        private BarcodeScanner _barcodeScanner;

        /// <summary>
        /// Static, so one event is shared by every instance of this service. A reader sets it after
        /// each parsed chunk, the sender resets it after its wait, and a disconnect disposes and
        /// nulls it, which also stops any further sends.
        /// </summary>
        private static ManualResetEvent _receiveDone;

        /// <summary>
        /// Runs the same teardown as Disconnect on a pool thread. Connected goes false before the
        /// sockets close, so the reader thread, whose blocked Read then fails, does not report that
        /// failure as an error.
        /// </summary>
        public async Task DisconnectAsync()
        {
            await Task.Run(() =>
                {
                    _barcodeScanner.Connected = false;

                    _barcodeScanner.CommandTcpClient?.Close();
                    _barcodeScanner.CommandTcpClient?.Dispose();
                    _barcodeScanner.CommandTcpClient = null;

                    _barcodeScanner.DataTcpClient?.Close();
                    _barcodeScanner.DataTcpClient?.Dispose();
                    _barcodeScanner.DataTcpClient = null;

                    _receiveDone?.Dispose();
                    _receiveDone = null;
                })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Blocking teardown, called by SendCommand on a timeout and by the reader after a read
        /// failure. It needs a model already stored by InitializeBarcodeScanner; a second call
        /// finds the clients and the event null and skips them.
        /// </summary>
        public void Disconnect()
        {
            _barcodeScanner.Connected = false;

            _barcodeScanner.CommandTcpClient?.Close();
            _barcodeScanner.CommandTcpClient?.Dispose();
            _barcodeScanner.CommandTcpClient = null;

            _barcodeScanner.DataTcpClient?.Close();
            _barcodeScanner.DataTcpClient?.Dispose();
            _barcodeScanner.DataTcpClient = null;

            _receiveDone?.Dispose();
            _receiveDone = null;
        }

        /// <summary>
        /// One read chunk can hold several replies, so the text is split on carriage returns and
        /// each non-empty line is parsed on its own. For example, 'X,Y\rZ\r' gives the lines 'X,Y'
        /// and 'Z', and the empty piece after the last CR is skipped. A reply split across two
        /// reads is parsed as two separate lines.
        /// </summary>
        private void Parse(byte[] bytes)
        {
            // Decoded as ASCII, so any byte above 127 becomes '?'.
            _barcodeScanner.LastResponse = System.Text.Encoding.ASCII.GetString(bytes);

            System.Diagnostics.Trace.WriteLine(Utils.Timestamp + " < " + GetType().Name + "."
                                               + _barcodeScanner.LastResponse);

            foreach (var line in _barcodeScanner.LastResponse.Split('\r'))
            {
                if (!string.IsNullOrEmpty(line)) Parse(line);
            }
        }

        /// <summary>
        /// Interprets one line by the last command sent, not by the reply's own text. Field 0 is
        /// the status, field 1 echoes the command in the checks below, and later fields carry data
        /// or an error code. If the last command has no case here, the model is left unchanged.
        /// </summary>
        private void Parse(string receiveString)
        {
            var parts = receiveString.Split(',');
            if (!(parts.Length > 0)) return;

            switch (_barcodeScanner.LastKeyenceCommand)
            {
                case KeyenceCommandEnum.AMOFF:
                    if (parts[0] == KeyenceCommandResponseEnum.ER.ToString()
                        && parts[1] == KeyenceCommandEnum.AMOFF.ToString())
                    {
                        // Field 2 is parsed as an integer and cast to the error enum, whose
                        // ToString gives the member name, or the bare number when no member has
                        // that value; 'ER,AMOFF,99' stores '99' unless a member equals 99.
                        _barcodeScanner.LastError = ((KeyenceCommandErrorCode)int.Parse(parts[2])).ToString();
                    }

                    break;

                case KeyenceCommandEnum.AMON:
                    if (parts[0] == KeyenceCommandResponseEnum.ER.ToString()
                        && parts[1] == KeyenceCommandEnum.AMON.ToString())
                    {
                        _barcodeScanner.LastError = ((KeyenceCommandErrorCode)int.Parse(parts[2])).ToString();
                    }

                    break;

                case KeyenceCommandEnum.LOFF:
                    // Unlike the AMON and AMOFF cases, an ER status is accepted here without
                    // checking field 1.
                    if (parts[0] == KeyenceCommandResponseEnum.ERROR.ToString())
                    {
                        _barcodeScanner.LastError =
                            "There is an unknown error during barcode scanner finish reading process!";
                    }
                    else if (parts[0] == KeyenceCommandResponseEnum.ER.ToString())
                    {
                        _barcodeScanner.LastError = ((KeyenceCommandErrorCode)int.Parse(parts[2])).ToString();
                    }

                    break;

                case KeyenceCommandEnum.CANCEL:
                    // A line that starts with a comma has an empty first field and counts as an
                    // unknown error.
                    if (string.IsNullOrEmpty(parts[0]) || parts[0] == KeyenceCommandResponseEnum.ERROR.ToString())
                    {
                        _barcodeScanner.LastError =
                            "There is an unknown error during barcode scanner cancelling process!";
                    }
                    else if (parts[0] == KeyenceCommandResponseEnum.ER.ToString())
                    {
                        _barcodeScanner.LastError = ((KeyenceCommandErrorCode)int.Parse(parts[2])).ToString();
                    }

                    break;

                case KeyenceCommandEnum.EMAC:
                    if (parts[0] == KeyenceCommandResponseEnum.OK.ToString()
                        && parts[1] == KeyenceCommandEnum.EMAC.ToString())
                    {
                        _barcodeScanner.MACAddress = parts[2];
                    }
                    else if (parts[0] == KeyenceCommandResponseEnum.ER.ToString()
                             && parts[1] == KeyenceCommandEnum.EMAC.ToString())
                    {
                        _barcodeScanner.LastError = ((KeyenceCommandErrorCode)int.Parse(parts[2])).ToString();
                    }

                    break;

                case KeyenceCommandEnum.KEYENCE:
                    if (parts[0] == KeyenceCommandResponseEnum.OK.ToString()
                        && parts[1] == KeyenceCommandEnum.KEYENCE.ToString())
                    {
                        // Field 2 becomes UnitType and field 3 becomes UnitVersion.
                        _barcodeScanner.UnitType = parts[2];
                        _barcodeScanner.UnitVersion = parts[3];

                        // Hyphens are removed before matching, so 'SR-750' and 'SR750' both select
                        // ScannerType750. Any other model leaves ScannerType as it was, and while
                        // it is null the laser pointer methods send nothing.
                        switch (_barcodeScanner.UnitType.Replace("-", string.Empty))
                        {
                            case "SR700":
                                _barcodeScanner.ScannerType = new ScannerType700();
                                break;

                            case "SR750":
                                _barcodeScanner.ScannerType = new ScannerType750();
                                break;

                            case "SR1000":
                                _barcodeScanner.ScannerType = new ScannerType1000();
                                break;
                        }
                    }
                    else if (parts[0] == KeyenceCommandResponseEnum.ER.ToString()
                             && parts[1] == KeyenceCommandEnum.KEYENCE.ToString())
                    {
                        _barcodeScanner.LastError = ((KeyenceCommandErrorCode)int.Parse(parts[2])).ToString();
                    }

                    break;

                case KeyenceCommandEnum.LON:
                    if (string.IsNullOrEmpty(parts[0]) || parts[0] == KeyenceCommandResponseEnum.ERROR.ToString())
                    {
                        _barcodeScanner.LastError =
                            "There is an unknown error during barcode scanner start reading process!";
                    }
                    else if (parts[0] == KeyenceCommandResponseEnum.ER.ToString())
                    {
                        _barcodeScanner.LastError = ((KeyenceCommandErrorCode)int.Parse(parts[2])).ToString();
                    }
                    else
                    {
                        // Any line that is not empty, ERROR or ER is taken as the scanned code,
                        // and only the text before the first comma is kept, so 'ABC,123' yields
                        // 'ABC'.
                        _barcodeScanner.ScannedBarcode = parts[0];
                    }

                    break;

                case KeyenceCommandEnum.RESET:
                    if (string.IsNullOrEmpty(parts[0]) || parts[0] == KeyenceCommandResponseEnum.ERROR.ToString())
                    {
                        _barcodeScanner.LastError =
                            "There is an unknown error during barcode scanner reseting process!";
                    }
                    else if (parts[0] == KeyenceCommandResponseEnum.ER.ToString())
                    {
                        _barcodeScanner.LastError = ((KeyenceCommandErrorCode)int.Parse(parts[2])).ToString();
                    }

                    break;

                case KeyenceCommandEnum.LDON:
                    if (parts[0] == KeyenceCommandResponseEnum.ER.ToString()
                        && parts[1] == KeyenceCommandEnum.LDON.ToString())
                    {
                        _barcodeScanner.LastError = ((KeyenceCommandErrorCode)int.Parse(parts[2])).ToString();
                    }

                    break;

                case KeyenceCommandEnum.LDOFF:
                    if (parts[0] == KeyenceCommandResponseEnum.ER.ToString()
                        && parts[1] == KeyenceCommandEnum.LDOFF.ToString())
                    {
                        _barcodeScanner.LastError = ((KeyenceCommandErrorCode)int.Parse(parts[2])).ToString();
                    }

                    break;
            }
        }

        /// <summary>
        /// Clearing ScannedBarcode first means a value left over from an earlier scan is not
        /// returned. The result is null if the wait times out or the reply is an error. maxWaitTime
        /// only decides whether to wait at all: any non-zero value waits up to MaxResponseTimeLimit
        /// seconds, and 0 returns right after the write.
        /// </summary>
        public async Task<string> ScanAndWait(double maxWaitTime)
        {
            _barcodeScanner.ScannedBarcode = null;

            await SendAsyncCommand(KeyenceCommandEnum.LON, maxWaitTime).ConfigureAwait(false);

            return _barcodeScanner.ScannedBarcode;
        }


        /// <summary>
        /// Maps a command name to its enum value by exact, case-sensitive match. Only the nine
        /// names below are accepted; any other string, LOFF included, is ignored without error, and
        /// each accepted command waits for its reply.
        /// </summary>
        public async Task Send(string cmd)
        {
            switch (cmd)
            {
                case nameof(KeyenceCommandEnum.LON):
                    await SendAsyncCommand(KeyenceCommandEnum.LON).ConfigureAwait(false);
                    break;

                case nameof(KeyenceCommandEnum.CANCEL):
                    await SendAsyncCommand(KeyenceCommandEnum.CANCEL).ConfigureAwait(false);
                    break;

                case nameof(KeyenceCommandEnum.KEYENCE):
                    await SendAsyncCommand(KeyenceCommandEnum.KEYENCE).ConfigureAwait(false);
                    break;

                case nameof(KeyenceCommandEnum.RESET):
                    await SendAsyncCommand(KeyenceCommandEnum.RESET).ConfigureAwait(false);
                    break;

                case nameof(KeyenceCommandEnum.AMON):
                    await SendAsyncCommand(KeyenceCommandEnum.AMON).ConfigureAwait(false);
                    break;

                case nameof(KeyenceCommandEnum.AMOFF):
                    await SendAsyncCommand(KeyenceCommandEnum.AMOFF).ConfigureAwait(false);
                    break;

                case nameof(KeyenceCommandEnum.LDON):
                    await SendAsyncCommand(KeyenceCommandEnum.LDON).ConfigureAwait(false);
                    break;

                case nameof(KeyenceCommandEnum.LDOFF):
                    await SendAsyncCommand(KeyenceCommandEnum.LDOFF).ConfigureAwait(false);
                    break;

                case nameof(KeyenceCommandEnum.EMAC):
                    await SendAsyncCommand(KeyenceCommandEnum.EMAC).ConfigureAwait(false);
                    break;
            }
        }

        /// <summary>
        /// Does nothing unless a command stream exists and the event is present, that is, after
        /// InitializeBarcodeScanner and before a disconnect. The command is its enum name in ASCII
        /// followed by a carriage return, so LON becomes the bytes 'L', 'O', 'N', 13.
        /// </summary>
        private async Task SendAsyncCommand(KeyenceCommandEnum cmd, double waitMaxTime = 1.0)
        {
            if (_barcodeScanner.CommandStream != null && _receiveDone != null)
            {
                var data = new List<byte>(System.Text.Encoding.ASCII.GetBytes(cmd.ToString())) { (byte)13 };

                // Recorded before writing, so a reply that arrives as soon as the bytes leave is
                // already parsed under this command.
                _barcodeScanner.LastKeyenceCommand = cmd;
                await _barcodeScanner.CommandStream.WriteAsync(data.ToArray(), 0, data.Count).ConfigureAwait(false);

                // waitMaxTime is only compared with zero; the length of the wait comes from
                // MaxResponseTimeLimit.
                if (waitMaxTime != 0.0)
                {
                    // WaitOne blocks whichever thread runs this continuation for up to
                    // MaxResponseTimeLimit seconds.
                    if (!_receiveDone.WaitOne(TimeSpan.FromSeconds(_barcodeScanner.MaxResponseTimeLimit)))
                    {
                        Utils.ReportError(
                            new BarcodeScannerException(
                                $"Timeout while waiting response for {cmd} command from the barcode scanner host!",
                                SigmaInterfaceApplicationErrors.IOError));

                        // On a timeout the connection is torn down, which nulls the event; the
                        // null-conditional Reset below depends on that.
                        await DisconnectAsync().ConfigureAwait(false);
                    }
                }

                // Re-arms the event so the next command waits for its own reply.
                _receiveDone?.Reset();
            }
        }

        /// <summary>
        /// Blocking twin of SendAsyncCommand, used during initialization, where each query must be
        /// answered before the next is sent.
        /// </summary>
        private void SendCommand(KeyenceCommandEnum cmd, double waitMaxTime = 1.0)
        {
            if (_barcodeScanner.CommandStream != null && _receiveDone != null)
            {
                var data = new List<byte>(System.Text.Encoding.ASCII.GetBytes(cmd.ToString())) { (byte)13 };

                _barcodeScanner.LastKeyenceCommand = cmd;
                _barcodeScanner.CommandStream.Write(data.ToArray(), 0, data.Count);

                if (waitMaxTime != 0.0)
                {
                    if (!_receiveDone.WaitOne(TimeSpan.FromSeconds(_barcodeScanner.MaxResponseTimeLimit)))
                    {
                        Utils.ReportError(
                            new BarcodeScannerException(
                                $"Timeout while waiting response for {cmd} command from the barcode scanner host!",
                                SigmaInterfaceApplicationErrors.IOError));

                        Disconnect();
                    }
                }

                _receiveDone?.Reset();
            }
        }

        /// <summary>
        /// The command comes from ScannerType, which is set only when the KEYENCE reply names a
        /// recognised model; until then this returns without sending.
        /// </summary>
        public async Task StartLaserPointerOn()
        {
            if (_barcodeScanner.ScannerType != null)
                await SendAsyncCommand(_barcodeScanner.ScannerType.LaserPointerOn.KeyenceCommandEnum)
                    .ConfigureAwait(false);
        }

        public async Task StartScanning()
        {
            await SendAsyncCommand(KeyenceCommandEnum.LON).ConfigureAwait(false);
        }

        public async Task StopLaserPointerOff()
        {
            if (_barcodeScanner.ScannerType != null)
                await SendAsyncCommand(_barcodeScanner.ScannerType.LaserPointerOff.KeyenceCommandEnum)
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// For LOFF the parser records only errors, so ScannedBarcode keeps its value.
        /// </summary>
        public async Task StopScanning()
        {
            await SendAsyncCommand(KeyenceCommandEnum.LOFF).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts a reader on a pool thread and does not wait for it. Each opened stream gets its
        /// own reader, so with the data socket enabled two readers call Parse and set the same
        /// event. The loop ends when Read returns 0, which happens when the scanner closes the
        /// connection.
        /// </summary>
        private void StartListening(Stream stream)
        {
            Task.Run(() =>
            {
                try
                {
                    int nBytes;
                    var bytes = new byte[1024];

                    while ((nBytes = stream.Read(bytes, 0, bytes.Length)) != 0)
                    {
                        // The 1024-byte buffer is reused by the next Read, so each chunk is copied
                        // into an array of exactly nBytes before parsing.
                        var data = new byte[nBytes];
                        Array.Copy(bytes, data, data.Length);

                        Parse(data);

                        // Signals only after the whole chunk is parsed, so a waiting sender wakes
                        // to a model that is already updated.
                        _receiveDone.Set();
                    }
                }
                catch (Exception ex)
                {
                    // Reported only while Connected is true: a disconnect sets it false before
                    // closing the socket, so the read failure that the close causes stays silent.
                    if (_barcodeScanner.Connected)
                    {
                        var barcodeScannerException = new BarcodeScannerException(ex.Message,
                            SigmaInterfaceApplicationErrors.IOError,
                            ex)
                        {
                            ShowInMessageBox = true
                        };
                        Utils.ReportError(barcodeScannerException);

                        Disconnect();
                    }
                }
            });
        }

        public bool Connected => _barcodeScanner.Connected;

        public string ScannedBarcode => _barcodeScanner.ScannedBarcode;

        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            return null;
        }

        public UIElement GetUIElementManualControl()
        {
            return null;
        }

        public void Initialize(CancellationToken cancellationToken)
        {
        }

        public void ReportConfiguration(System.Xml.XmlWriter writer)
        {
        }

        public void SanityCheck()
        {
        }

        public string Name => _barcodeScanner.Name;

        /// <summary>
        /// Blocks the caller until the async scan finishes; the inner awaits use
        /// ConfigureAwait(false), so their continuations do not need the caller's context while it
        /// is blocked here.
        /// </summary>
        string IBarcodeScanner.ScanAndWait(double maxWaitTime)
        {
            return ScanAndWait(maxWaitTime).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Blocks until LON has been written and its reply awaited or timed out.
        /// </summary>
        public void StartScanning(IBarcodeHost barcodeHost)
        {
            StartScanning().GetAwaiter().GetResult();
        }

        void IBarcodeScanner.StopScanning()
        {
            StopScanning().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Replaces the static event with a fresh unsignalled one before connecting. KEYENCE and
        /// then EMAC are sent only after the reader is started, because without a reader nothing
        /// would set the event and each wait would time out.
        /// </summary>
        public void InitializeBarcodeScanner(BarcodeScanner barcodeScanner)
        {
            _barcodeScanner = barcodeScanner;

            _receiveDone = new ManualResetEvent(false);

            try
            {
                try
                {
                    _barcodeScanner.CommandTcpClient = new TcpClient();
                    _barcodeScanner.CommandTcpClient.Connect(_barcodeScanner.IPAddressAsString,
                        _barcodeScanner.CommandPort); // Sırasıyla: IP - Host, PORT - Komut

                    _barcodeScanner.CommandStream = _barcodeScanner.CommandTcpClient.GetStream();

                    // Set before the reader starts, so a read failure from the very first moment
                    // is reported and leads to Disconnect.
                    _barcodeScanner.Connected = true;

                    StartListening(_barcodeScanner.CommandStream);

                    SendCommand(KeyenceCommandEnum.KEYENCE);
                    SendCommand(KeyenceCommandEnum.EMAC);

                }
                catch (Exception tcpcex)
                {
                    // A failed command connection is closed and reported, but the method still
                    // goes on to try the data socket.
                    _barcodeScanner.CommandStream?.Close();
                    _barcodeScanner.CommandStream?.Dispose();

                    _barcodeScanner.CommandTcpClient?.Close();
                    _barcodeScanner.CommandTcpClient?.Dispose();

                    _barcodeScanner.Connected = false;

                    Utils.ReportError(new BarcodeScannerException(
                        "Connection to Keyence scanner tcp command client broken",
                        SigmaInterfaceApplicationErrors.ConnectionError, tcpcex));
                }

                // The data socket is tried whatever the outcome of the command socket; if it
                // fails, the failure is reported and Connected is left as it is.
                if (_barcodeScanner.UseDataSocket)
                {
                    try
                    {
                        _barcodeScanner.DataTcpClient = new TcpClient();
                        _barcodeScanner.DataTcpClient.Connect(_barcodeScanner.IPAddressAsString,
                            _barcodeScanner.DataPort);

                        _barcodeScanner.DataStream = _barcodeScanner.DataTcpClient.GetStream();

                        StartListening(_barcodeScanner.DataStream);
                    }
                    catch (Exception tdcex)
                    {
                        _barcodeScanner.DataStream?.Close();
                        _barcodeScanner.DataStream?.Dispose();

                        _barcodeScanner.DataTcpClient?.Close();
                        _barcodeScanner.DataTcpClient?.Dispose();

                        Utils.ReportError(new BarcodeScannerException(
                            "Connection to Keyence scanner tcp data client broken",
                            SigmaInterfaceApplicationErrors.ConnectionError, tdcex));
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything the inner handlers let escape, and reports the configured
                // address and ports in a message box.
                var notConnectedEx = new BarcodeScannerException(
                    @"Either the scanner is not connected or the IP parameters are not correct" + Environment.NewLine +
                    $@"Currently configured IP address: '{_barcodeScanner.IPAddressAsString}', CommandPort: {_barcodeScanner.CommandPort}, DataPort: {_barcodeScanner.DataPort}, UseDataPort: {_barcodeScanner.UseDataSocket}",
                    SigmaInterfaceApplicationErrors.IOError, ex)
                {
                    ShowInMessageBox = true
                };

                Utils.ReportError(notConnectedEx);
            }
        }
    }
}
