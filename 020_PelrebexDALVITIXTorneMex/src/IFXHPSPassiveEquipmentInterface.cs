/*
 * Connects equipment to a host in one of two modes chosen from configuration. In demo mode,
 * incoming commands are XML files dropped into a watched folder and outgoing events are written as
 * files. Otherwise, an IFXHPSAbstractClient carries XmlMessage traffic. Commands from either
 * source become an IFXHPSCommand passed to OnCommandWithResonse and then OnCommand. SendEvent
 * reports failures through State "ERROR" and ErrorMessage. Each constructor loads configuration
 * before InitializeInterface picks the mode, and Dispose stops the network client when one was
 * started.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Pelrebex.HPSEAFA.XMLAdapter;

namespace Pelrebex.DALVITIX.TorneMex
{
    #region Delegates

    /// <summary>
    /// Handler for OnCommand; in network mode its normal return makes the reply "&lt;ACK/&gt;".
    /// </summary>
    public delegate void IFXHPSOnCommandInterface(IFXHPSCommand command);
    /// <summary>
    /// Handler whose returned response supplies the reply text in network mode; in demo mode the
    /// return value is dropped.
    /// </summary>
    public delegate IFXHPSResponse IFXHPSOnCommandWithResponseInterface(IFXHPSCommand command);
    public delegate void IMESEvent(IFXHPSResponse response); 

    #endregion

    public class IFXHPSPassiveEquipmentInterface : IDisposable
    {
        /// <summary>
        /// In demo mode, sending is replaced by writing the event twice into DemoDataPath: once as
        /// the XmlSerializer form of the whole object and once as the raw Event text. Both names
        /// share a yyyyMMdd_HHmmssfff timestamp. Any failure, including a missing folder, is
        /// rethrown as a plain Exception carrying only the inner message, which SendEvent turns
        /// into an ERROR response.
        /// </summary>
        private void SerializeEvent(IFXHPSEquipmentEvent aEvent)
        {
            if (Directory.Exists(_config.DemoDataPath))
            {
                string now = string.Format("{0:yyyyMMdd_HHmmssfff}", DateTime.Now);

                string fname = Path.Combine(_config.DemoDataPath, string.Format("SendEvent_{0}.xml", now));
                try
                {
                    var serializer = new XmlSerializer(typeof(IFXHPSEquipmentEvent));
                    using (var writer = new XmlTextWriter(fname, Encoding.Default))
                    {
                        serializer.Serialize(writer, aEvent);
                    }

                    string fnameEventData = Path.Combine(_config.DemoDataPath, string.Format("SendEvent_{0}_Event.xml", now));
                    File.WriteAllText(fnameEventData, aEvent.Event);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Error serializing event object to folder {0}: {1}", _config.DemoDataPath, ex.Message));
                }
            }
            else
                throw new Exception(string.Format("DemoDataPath configured does not exist: {0}", _config.DemoDataPath));
        }

        /// <summary>
        /// The empty namespace mapping stops XmlSerializer from adding xsi and xsd declarations to
        /// the root. The stream is rewound because Serialize leaves it at the end. On failure, the
        /// exception text is returned in place of XML.
        /// </summary>
        public static string SerializeResonseToXML(IFXHPSResponse value)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);

            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(IFXHPSResponse));

                using (var stream = new MemoryStream())
                {
                    xmlSerializer.Serialize(stream, value, ns);
                    stream.Position = 0;
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        #region Events

        public event IFXHPSOnCommandInterface OnCommand;
        public event IFXHPSOnCommandWithResponseInterface OnCommandWithResonse;

        /// <summary>
        /// Each new *.xml file in EventDataPath becomes one command with AckNeeded true and
        /// MessageID "1". The file is deleted only after both handlers return. If anything throws,
        /// the file stays, and a command starting with "Error:" goes to OnCommandWithResonse only.
        /// </summary>
        private void FsWatcherCreated(object sender, FileSystemEventArgs e)
        {
            try
            {
                // Reading starts one second after the Created notification; a file removed in that
                // time is skipped by the existence check.
                Thread.Sleep(1000);
                string fname = e.FullPath;
                var cmd = new IFXHPSCommand();
                if (File.Exists(fname))
                {
                    string src = File.ReadAllText(fname);
                    cmd.AckNeeded = true;
                    cmd.Command = src;
                    cmd.MessageID = "1";

                    if (OnCommandWithResonse != null)
                    {
                        OnCommandWithResonse(cmd);
                    }
                    if (OnCommand != null)
                    {
                        OnCommand(cmd);
                    }
                    File.Delete(fname);
                }
            }
            catch (Exception aEx)
            {
                var cmd = new IFXHPSCommand();
                cmd.Command = string.Format("Error:\r\n {0}", aEx.Message);
                cmd.MessageID = "1";

                if (OnCommandWithResonse != null)
                {
                    OnCommandWithResonse(cmd);
                }
            }
        }



        /// <summary>
        /// Reads the fixed file SendEventRESPONSE.xml into Message, so every event gets the same
        /// reply text. A missing or unreadable file yields State "ERROR" with the I/O message.
        /// </summary>
        private IFXHPSResponse GetEventResponse(IFXHPSEquipmentEvent aEvent, IFXHPSResponse response)
        {
            try
            {
                string fname = Path.Combine(_config.DemoDataPath, string.Format("SendEventRESPONSE.xml"));
                response.Message = File.ReadAllText(fname);
                response.State = "OK";
            }
            catch (Exception ex)
            {
                response.State = "ERROR";
                response.ErrorMessage = ex.Message;
            }
            return response;
        }

        #endregion

        #region Fields section

        /// <summary>
        /// DemoMode in this configuration decides between the watcher and the network client for
        /// the object's whole life.
        /// </summary>
        private readonly AssemblyConfiguration _config;
        /// <summary>
        /// Set only in demo mode, and only when EventDataPath exists.
        /// </summary>
        private FileSystemWatcher _fsWatcher;
        /// <summary>
        /// Set only outside demo mode; Dispose stops it and then clears it.
        /// </summary>
        private IFXHPSAbstractClient _communication;
        private bool _disposed;
        #endregion

        #region ctor section

        /// <summary>
        /// Runs only if Dispose was not called. It still stops the network client, but the watcher
        /// branch needs disposing true.
        /// </summary>
        ~IFXHPSPassiveEquipmentInterface()
        {
            Dispose(false);
        }

        public IFXHPSPassiveEquipmentInterface()
        {
            _config = AssemblyConfiguration.GetConfiguration();
            InitializeInterface();
        }

        /// <summary>
        /// DemoMode must be overridden before InitializeInterface reads it; changing it afterwards
        /// would not switch transports.
        /// </summary>
        public IFXHPSPassiveEquipmentInterface(bool demoMode)
        {
            _config = AssemblyConfiguration.GetConfiguration();
            _config.DemoMode = demoMode;
            InitializeInterface();
        }

        /// <summary>
        /// Replaces the connection list with one host and port entry and sets ListenerPort.
        /// </summary>
        public IFXHPSPassiveEquipmentInterface(string host, int port, int listenerPort)
        {
            _config = AssemblyConfiguration.GetConfiguration();
            _config.Connections = new Connection[] { new Connection { Host = host, Port = port } };
            _config.ListenerPort = listenerPort;
            InitializeInterface();
        }

        /// <summary>
        /// In demo mode, a missing EventDataPath means no watcher and no error, so no commands
        /// arrive. Otherwise, the client is subscribed to OnMessage before Start.
        /// </summary>
        private void InitializeInterface()
        {
            if (_config.DemoMode)
            {
                if (Directory.Exists(_config.EventDataPath))
                {
                    _fsWatcher = new FileSystemWatcher(_config.EventDataPath, "*.xml");
                    _fsWatcher.Created += FsWatcherCreated;
                    _fsWatcher.EnableRaisingEvents = true;
                }
            }
            else
            {
                string dstHost = "127.0.0.1";
                int dstPort = 8080;
                if (_config.Connections.Length > 0)
                {
                    dstHost = _config.Connections[0].Host;
                    dstPort = _config.Connections[0].Port;
                }
                _communication = new IFXHPSAbstractClient();
                _communication.OnMessage += OnMessage;
                _communication.Start();
            }
        }

        /// <summary>
        /// The reply reuses the parsed XmlMessage, so its other fields are echoed and only Message
        /// changes. First it takes the OnCommandWithResonse result, or its ErrorMessage wrapped as
        /// XmlExceptionMessage. Then "&lt;ACK/&gt;" replaces that if OnCommand also runs. With no
        /// subscribers, the incoming Message comes back unchanged. A parse failure returns a fresh
        /// XmlMessage holding only the exception.
        /// </summary>
        private string OnMessage(string message)
        {
            IFXHPSResponse response;
            XmlMessage msg = new XmlMessage();

            try
            {
                var command = new IFXHPSCommand();
                msg = XmlMessage.DeserializeFromXml(message);
                command.MessageID = msg.RequestID;
                command.AckNeeded = msg.ACKNeeded;
                command.Command = msg.Message;

                if (OnCommandWithResonse != null)
                {
                    try
                    {
                        response = OnCommandWithResonse(command);
                        // Any State other than exactly "OK" counts as failure; a null response
                        // throws and is reported by the catch below.
                        if (response.State == "OK")
                        {
                            msg.Message = response.Message;
                        }
                        else
                        {
                            var exceptionMessage = new XmlExceptionMessage();
                            exceptionMessage.ExceptionMessage = response.ErrorMessage;
                            msg.Message = XmlExceptionMessage.SerializeToXml(exceptionMessage);
                        }
                    }
                    catch (Exception ex)
                    {
                        var exceptionMessage = new XmlExceptionMessage();
                        exceptionMessage.ExceptionMessage = ex.Message;
                        msg.Message = XmlExceptionMessage.SerializeToXml(exceptionMessage);
                    }
                }
                if (OnCommand != null)
                {
                    try
                    {
                        OnCommand(command);
                        msg.Message = "<ACK/>";
                    }
                    catch (Exception ex)
                    {
                        var exceptionMessage = new XmlExceptionMessage();
                        exceptionMessage.ExceptionMessage = ex.Message;
                        msg.Message = XmlExceptionMessage.SerializeToXml(exceptionMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                var exceptionMessage = new XmlExceptionMessage();
                exceptionMessage.ExceptionMessage = ex.Message;
                msg.Message = XmlExceptionMessage.SerializeToXml(exceptionMessage);
            }

            return XmlMessage.SerializeToXml(msg);
        }

        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Private methods

        /// <summary>
        /// The _disposed flag makes it run once. The watcher only stops raising events, and only on
        /// the disposing path in demo mode; the client is stopped on both paths.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_config.DemoMode)
                    {
                        if (_fsWatcher != null)
                        {
                            _fsWatcher.EnableRaisingEvents = false;
                        }
                    }
                }

                if (_communication != null)
                {
                    _communication.Stop();
                    _communication = null;
                }

                _disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// method used to send event data to cim
        /// </summary>
        /// <param name="eventData">event data to send</param>
        /// <returns>response with state and message</returns>
        public IFXHPSResponse SendEvent(IFXHPSEquipmentEvent eventData)
        {
            // In demo mode, a serialization failure returns ERROR at once. Otherwise the result is
            // OK, or, when AckNeeded is set, the reply read by GetEventResponse with the event's
            // MessageID.
            var response = new IFXHPSResponse();

            if (_config.DemoMode)
            {
                try
                {
                    SerializeEvent(eventData);
                }
                catch (Exception ex)
                {
                    response.State = "ERROR";
                    response.ErrorMessage = ex.Message;

                    return response;
                }
                if (eventData.AckNeeded)
                {
                    response.RequestID = eventData.MessageID;
                    try
                    {
                        response = GetEventResponse(eventData, response);
                    }
                    catch (Exception ex)
                    {
                        response.State = "ERROR";
                        response.ErrorMessage = ex.Message;
                    }
                }
                else
                {
                    response.State = "OK";
                }
            }
            else
            {
                // Sends an asynchronous XmlMessage stamped with EquipmentID and Operation from
                // configuration, waiting up to Timeout. Any non-empty reply is success, and it is
                // parsed only when AckNeeded is set. An empty or null reply becomes ERROR.
                try
                {
                    var msg = new XmlMessage();
                    msg.IsAsynchronous = true;
                    msg.RequestID = eventData.MessageID;
                    msg.Equipment = _config.EquipmentID;
                    msg.Operation = _config.Operation;
                    msg.Message = eventData.Event;
                    msg.ACKNeeded = eventData.AckNeeded;

                    var res = _communication.SendData(XmlMessage.SerializeToXml(msg), _config.Timeout);
                    if (String.IsNullOrEmpty(res))
                    {
                        throw new Exception("No answer from host!");
                    }
                    if (msg.ACKNeeded)
                    {
                        msg = XmlMessage.DeserializeFromXml(res);
                        response.Message = msg.Message;
                    }
                    response.State = "OK";
                    response.ErrorMessage = string.Empty;
                }
                catch (Exception ex)
                {
                    response.State = "ERROR";
                    response.ErrorMessage = ex.Message;
                }
                finally
                {
                    // Every network-mode response gets the event's MessageID; in demo mode without
                    // AckNeeded, RequestID stays unset.
                    response.RequestID = eventData.MessageID;
                }
            }

            return response;
        }

        /// <summary>
        /// Outside demo mode, only a new GUID RequestID is set. In demo mode, a failed read of
        /// DiagnosisResponse.xml switches State to ERROR, while Summary and Report keep their demo
        /// text.
        /// </summary>
        public IFXHPSDiagnosisResponse Diagnosis()
        {
            var response = new IFXHPSDiagnosisResponse();
            response.RequestID = Guid.NewGuid().ToString();
            if (_config.DemoMode)
            {
                try
                {
                    response.State = "OK";
                    response.Summary = "DEMO mode summary: Interface is running.";
                    response.Report = "DEMO mode report: Interface is running in DEMO mode.";
                    string fname = Path.Combine(_config.DemoDataPath, string.Format("DiagnosisResponse.xml"));
                    response.Message = File.ReadAllText(fname);
                }
                catch (Exception ex)
                {
                    response.State = "ERROR";
                    response.ErrorMessage = ex.Message;
                }
            }

            return response;
        }
    }
}
