/*
 * Drives the barcode reader service against a LinePeer that uses a carriage return terminator.
 * Sr750 builds the peer's reply function, and Reader points a scanner model at the peer's port.
 * The first test makes a successful read. The second withholds the reply to the read command and
 * looks for the resulting timeout on the application's static exception event.
 */
using System;
using System.Collections.Concurrent;
using WELRORA.Keyence.Barcode.Scanner.Models;
using WELRORA.Keyence.Barcode.Scanner.ServiceUI;
using WELRORA.Keyence.ScannerIII;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using Xunit;

namespace WELRORA.MaterialHandling.Tests
{
    /// <summary>
    /// The Keyence barcode reader service (079, with the SR-700 family command tables of 135) on a
    /// loopback peer that plays an SR-750. The SR-7xx plug-in classes of 134 and 135 hold WPF
    /// fields and do not load under Mono; their reader logic is not reachable here.
    /// </summary>
    public class KeyenceBarcodeScannerTests
    {
        /// <summary>
        /// The identification and MAC commands get fixed replies, and any other command is
        /// acknowledged as OK followed by the command. With answerReads false, LON yields null, and
        /// LinePeer then writes nothing back.
        /// </summary>
        private static Func<string, string> Sr750(bool answerReads)
        {
            return command =>
            {
                switch (command)
                {
                    case "KEYENCE": return "OK,KEYENCE,SR-750,1.10";
                    case "EMAC": return "OK,EMAC,00-01-FC-12-34-56";
                    case "LON": return answerReads ? "LOT4711-W03" : null;
                    default: return "OK," + command;
                }
            };
        }

        private static BarcodeScanner Reader(LinePeer peer)
        {
            // MaxResponseTimeLimit bounds how long the scanner waits for a reply. The second test
            // relies on this to get its timeout.
            return new BarcodeScanner { IPAddressAsString = "127.0.0.1", CommandPort = peer.Port, MaxResponseTimeLimit = 2 };
        }

        [Fact]
        public void ReadsABarcodeFromTheReader()
        {
            using (var peer = new LinePeer("\r", Sr750(answerReads: true)))
            {
                var reader = Reader(peer);
                var serviceUi = new BarcodeScannerServiceUI();
                // Initialising connects and queries the peer. After it, Connected is set, the
                // scanner type is chosen from the identification reply, and the MAC address is
                // taken from the EMAC reply.
                serviceUi.InitializeBarcodeScanner(reader);

                Assert.True(reader.Connected);
                Assert.IsType<ScannerType750>(reader.ScannerType);
                Assert.Equal("00-01-FC-12-34-56", reader.MACAddress);

                // ScanAndWait returns the line the peer sent for the read command. Disconnect is
                // awaited before the peer is disposed.
                Assert.Equal("LOT4711-W03", serviceUi.ScanAndWait(1.0).GetAwaiter().GetResult());
                serviceUi.Disconnect().GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void AReadThatGetsNoAnswerIsReportedAsTimeout()
        {
            var reported = new BlockingCollection<Exception>();
            // The event is static, so the handler is removed in finally. Otherwise it would
            // outlive this test and collect exceptions from other tests.
            EventHandler<ApplicationExceptionEventArgs> onError = (s, e) => reported.Add(e.ex);
            Utils.ApplicationExceptionOccurred += onError;
            try
            {
                using (var peer = new LinePeer("\r", Sr750(answerReads: false)))
                {
                    var reader = Reader(peer);
                    var serviceUi = new BarcodeScannerServiceUI();
                    serviceUi.InitializeBarcodeScanner(reader);

                    // When no reply arrives, the scan yields null instead of throwing.
                    Assert.Null(serviceUi.ScanAndWait(1.0).GetAwaiter().GetResult());

                    Exception timeout;
                    // Other exceptions may be reported before the one wanted, so they are skipped
                    // until a BarcodeScannerException about LON arrives. Each take is bounded by
                    // Loopback.Timeout.
                    do
                    {
                        timeout = Loopback.Next(reported);
                    }
                    while (!(timeout is BarcodeScannerException) || !timeout.Message.Contains("LON"));
                    Assert.Contains("Timeout", timeout.Message);
                    // After the timeout the reader counts as disconnected.
                    Assert.False(reader.Connected);
                }
            }
            finally
            {
                Utils.ApplicationExceptionOccurred -= onError;
            }
        }
    }
}
