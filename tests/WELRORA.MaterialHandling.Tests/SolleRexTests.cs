/*
 * Drives BarcodeToAutomationNameService against SoapPeer, an HttpListener on a free loopback port
 * that plays the SOAP endpoint. The peer answers requests in its own loop. For each one it records
 * the lot it was asked for and writes fixed fields into the reply. The test reads LastAssyLot and
 * changes ResultCode between calls, so both fields are shared with that loop. A second test only
 * checks that the configuration report is well-formed XML naming the service type.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Xml;
using WELRORA.SolleRex;
using Xunit;

namespace WELRORA.MaterialHandling.Tests
{
    /// <summary>
    /// The barcode to automation name lookup (122) calls the SolleRex SOAP service; its URL setting
    /// points it at a loopback HTTP peer that plays the service.
    /// </summary>
    public class SolleRexTests
    {
        /// <summary>Answers DSI_Vender_Service calls with the request's message, result and name parts filled in.</summary>
        private sealed class SoapPeer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public readonly string Url;
            /// <summary>
            /// Written into RESULTCODE of every reply; the test sets it to NG so that the service
            /// refuses the next lookup.
            /// </summary>
            public string ResultCode = "OK";
            public string LastAssyLot;

            public SoapPeer()
            {
                // Binding to port 0 lets the system pick a free port, which is read back and
                // released so that HttpListener can take the same port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = $"http://127.0.0.1:{port}/PS/PSForVenderService.asmx";
                _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                _listener.Start();
                // Serve blocks in GetContext, so it is handed to Loopback.Start rather than run on
                // the constructor's thread.
                Loopback.Start(Serve);
            }

            private void Serve()
            {
                try
                {
                    while (true)
                    {
                        var context = _listener.GetContext();
                        var envelope = new XmlDocument();
                        envelope.Load(context.Request.InputStream);
                        var message = new XmlDocument();
                        // The request carries its message as the text of the xmlData element, so
                        // that text is parsed a second time as a document of its own.
                        message.LoadXml(envelope.GetElementsByTagName("xmlData")[0].InnerText);
                        LastAssyLot = message.SelectSingleNode("SolleRexTN/MSGINFO/ASSYLOT").InnerText;
                        message.SelectSingleNode("SolleRexTN/MSGINFO/RESULTCODE").InnerText = ResultCode;
                        message.SelectSingleNode("SolleRexTN/MSGINFO/CUSTOMER_CODE").InnerText = "C1";
                        message.SelectSingleNode("SolleRexTN/MSGINFO/PIN_PACKAGE").InnerText = "BGA";
                        message.SelectSingleNode("SolleRexTN/MSGINFO/LEAD_FRAME").InnerText = "LF2";

                        // The filled-in message goes back escaped, as the text of
                        // DSI_Vender_ServiceResult, the same way the request nested it in xmlData.
                        var reply = Encoding.UTF8.GetBytes(
                            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                            "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                            "<DSI_Vender_ServiceResponse xmlns=\"http://tempuri.org/\"><DSI_Vender_ServiceResult>" +
                            SecurityElement.Escape(message.OuterXml) +
                            "</DSI_Vender_ServiceResult></DSI_Vender_ServiceResponse></soap:Body></soap:Envelope>");
                        context.Response.ContentType = "text/xml; charset=utf-8";
                        context.Response.ContentLength64 = reply.Length;
                        context.Response.OutputStream.Write(reply, 0, reply.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // the listener was stopped
                }
            }

            /// <summary>
            /// Closing the listener makes the pending GetContext throw, and the catch in Serve then
            /// ends the serving loop.
            /// </summary>
            public void Dispose() => _listener.Close();
        }

        [Fact]
        public void LooksUpTheAutomationNameOfABarcode()
        {
            using (var peer = new SoapPeer())
            {
                var service = new BarcodeToAutomationNameService { UrlBarcodeToAutomationNameService = peer.Url };

                // The barcode is passed with surrounding spaces, and LastAssyLot shows it was sent
                // trimmed. The name joins CUSTOMER_CODE, PIN_PACKAGE and LEAD_FRAME with
                // underscores.
                Assert.Equal("C1_BGA_LF2", service.LookupNameBySampleIdAndTesterId("  A12345 ", "tester"));
                Assert.Equal("A12345", peer.LastAssyLot);

                // A lot the service does not know: no name is made up.
                peer.ResultCode = "NG";
                var refused = Assert.Throws<BarcodeToAutomationNameServiceException>(() => service.LookupNameBySampleIdAndTesterId("B9", "tester"));
                Assert.Contains("RESULTCODE = NG", refused.Message);
            }
        }

        [Fact]
        public void ReportsItsConfigurationAsWellFormedXml()
        {
            var service = new BarcodeToAutomationNameService();
            var report = new StringBuilder();
            // The writer is disposed before the StringBuilder is read, so all of its output has
            // been flushed into it.
            using (var writer = XmlWriter.Create(report))
            {
                service.ReportConfiguration(writer);
            }

            var document = new XmlDocument();
            document.LoadXml(report.ToString());
            Assert.Equal(typeof(BarcodeToAutomationNameService).FullName, document.DocumentElement.GetAttribute("type"));
        }
    }
}
