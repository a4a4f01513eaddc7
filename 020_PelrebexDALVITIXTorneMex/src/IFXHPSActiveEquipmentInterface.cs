/*
 * Provides an equipment interface that either talks to a live host through IFXHPSAbstractClient
 * or, in demo mode, plays back prepared files. Invoke and InvokeAsync wrap each request in an
 * XmlMessage envelope, send it and turn the reply into an IFXHPSResponse. In demo mode they
 * instead write the request to disk and read a response file named after the payload's root
 * element. Subscribers receive pushed data through OnEvent from three sources: the transport via
 * OnMessage, XML files dropped into EventDataPath via a FileSystemWatcher, and a one-shot timer
 * for demo InvokeAsync. The mode is acted on once, by InitializeInterface in the constructor, so
 * at most one of the watcher and the client exists.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Threading;
using Pelrebex.HPSEAFA.XMLAdapter;
using Pelrebex.DALVITIX.TorneMex;

namespace Pelrebex.DALVITIX.TorneMex
{
#pragma warning disable CA1062 // Validate arguments of public methods

    public class IFXHPSActiveEquipmentInterface : IDisposable
    {
        // *****************************************************************************************************
        // * Member Variables                                                                                  *
        // *****************************************************************************************************
        private readonly AssemblyConfiguration _config = null;
        /// <summary>
        /// Holds the one-shot timer of the latest demo InvokeAsync; each call replaces the
        /// reference.
        /// </summary>
        private Timer _timer = null;
        private FileSystemWatcher _fsWatcher = null;
        private bool _disposed = false;
        /// <summary>
        /// Null in demo mode; Dispose stops it and sets it back to null.
        /// </summary>
        private IFXHPSAbstractClient _communication = null;
        public event IMESEvent OnEvent = null;

        /// <summary>
        /// Writes a demo request as two files sharing one timestamp. The first is the serialized
        /// IFXHPSRequest under DemoDataPath[/RootMessageFolder][/InvokeMessageFolder] as
        /// &lt;method&gt;_&lt;stamp&gt;.xml. The second is the raw payload under the root
        /// path[/OriginalMessageFolder][/&lt;payload root name&gt; when SplitMessageFolder] as
        /// &lt;method&gt;_&lt;stamp&gt;_Message.xml. Failures, including a missing DemoDataPath,
        /// surface as a plain Exception naming the folder.
        /// </summary>
        private void SerializeRequest(IFXHPSRequest request, String methodName)
        {
            if (Directory.Exists(_config.DemoDataPath))
            {
                String pathRoot = _config.DemoDataPath;

                // configure path for request files
                String pathReq = pathRoot;

                // The stamp has millisecond resolution and pairs the two files written for one
                // request.
                string serialID = string.Format("{0:yyyyMMdd_HHmmssfff}", DateTime.Now);

                // add root folder name
                if (_config.RootMessageFolder.Trim() != String.Empty)
                {
                    pathRoot = Path.Combine(pathRoot, _config.RootMessageFolder);
                    CreateFolder(pathRoot);
                }

                // add invoke folder
                if (_config.InvokeMessageFolder.Trim() != String.Empty)
                {
                    pathReq = Path.Combine(pathRoot, _config.InvokeMessageFolder);
                    CreateFolder(pathReq);
                }
                else
                {
                    pathReq = pathRoot;
                }

                // build filename
                String fileName = Path.Combine(pathReq, String.Format("{0}_{1}.xml", methodName, serialID));

                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(IFXHPSRequest));
                    // Encoding.Default depends on the runtime and machine, so the file's encoding
                    // can differ between hosts.
                    using (XmlTextWriter writer = new XmlTextWriter(fileName, System.Text.Encoding.Default))
                    {
                        //Serialize sourceclass
                        serializer.Serialize(writer, request);
                    }

                    // configure path for message files
                    if (_config.OriginalMessageFolder.Trim() != String.Empty)
                    {
                        pathReq = Path.Combine(pathRoot, _config.OriginalMessageFolder);
                        CreateFolder(pathReq);
                    }
                    else
                    {
                        pathReq = pathRoot;
                    }

                    // add splitting folder name
                    if (_config.SplitMessageFolder == true)
                    {
                        // Puts message files into one subfolder per payload root element; for
                        // example, a <StatusRequest> payload goes to .../StatusRequest/. A payload
                        // that isn't well-formed XML throws here, after the request file has
                        // already been written.
                        pathReq = Path.Combine(pathReq, GetFolderName(request.Message));
                        CreateFolder(pathReq);
                    }

                    fileName = Path.Combine(pathReq, String.Format("{0}_{1}_Message.xml", methodName, serialID));
                    File.WriteAllText(fileName, request.Message);
                }
                catch (Exception ex)
                {
                    throw new Exception(String.Format("Error serializing request object to folder {0}: {1}", _config.DemoDataPath, ex.Message));
                }
            }
            else
            {
                throw new Exception(String.Format("DemoDataPath configured does not exist: {0}", _config.DemoDataPath));
            }
        }

        private String GetFolderName(String message)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(message);

            return doc.DocumentElement.Name;
        }

        /// <summary>
        /// Creates the folder only when it is absent and rewraps any IO error with the folder path.
        /// Calls made inside SerializeRequest's try block get wrapped a second time.
        /// </summary>
        private void CreateFolder(String folder)
        {
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error creating folder {0}: {1}", folder, ex.Message));
            }
        }

        /// <summary>
        /// Fills the demo reply from DemoDataPath/&lt;payload root name&gt;RESPONSE.xml; for
        /// example, &lt;StatusRequest&gt; reads StatusRequestRESPONSE.xml. An unparsable payload or
        /// a missing file does not throw; it sets State to ERROR with the exception text and leaves
        /// Message untouched.
        /// </summary>
        private IFXHPSResponse GetResponseMessage(IFXHPSRequest request, IFXHPSResponse response)
        {
            try
            {
                // Build response document name
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(request.Message);

                XmlElement root = doc.DocumentElement;

                if (root != null)
                {
                    String xmlName = root.Name;
                    String responseDoc = Path.Combine(_config.DemoDataPath, String.Format("{0}RESPONSE.xml", xmlName));

                    response.Message = File.ReadAllText(responseDoc);
                }
                else
                {
                    response.State = "ERROR";
                    response.ErrorMessage = "Root node of the XML document could not be found!";
                }
            }
            catch (Exception ex)
            {
                response.State = "ERROR";
                response.ErrorMessage = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Timer callback that raises OnEvent on a thread-pool thread, using the same response
        /// object the caller already received.
        /// </summary>
        private void OnDemoTimer(object state)
        {
            if (OnEvent != null)
            {
                OnEvent((IFXHPSResponse)state);
            }
        }

        /// <summary>
        /// Runs on a watcher thread for each *.xml file created in EventDataPath. It raises OnEvent
        /// with RequestID "1" and the file text as Message, then deletes the file. Any failure
        /// raises an ERROR event with the exception text in both ErrorMessage and Message. A failed
        /// delete therefore yields an OK event followed by an ERROR one, and a failed read or
        /// handler leaves the file in place.
        /// </summary>
        private void FsWatcherCreated(object sender, FileSystemEventArgs e)
        {
            String fullPath = e.FullPath;
            IFXHPSResponse response = new IFXHPSResponse();

            // A file already removed before this check raises no event.
            if (File.Exists(fullPath))
            {
                try
                {
                    // WAIT FOR FINISHED FILECOPY
                    Thread.Sleep(1000);

                    String fileContent = File.ReadAllText(fullPath);

                    response.ErrorMessage = String.Empty;
                    response.Message = fileContent;
                    response.RequestID = "1";
                    response.State = "OK";

                    if (OnEvent != null)
                    {
                        OnEvent(response);
                    }

                    File.Delete(fullPath);
                }
                catch (Exception ex)
                {
                    response.State = "ERROR";
                    response.RequestID = "1";
                    response.ErrorMessage = ex.Message;
                    response.Message = ex.Message;

                    if (OnEvent != null)
                    {
                        OnEvent(response);
                    }
                }
            }
        }

        // *****************************************************************************************************
        // * Constructor | Destructor                                                                          *
        // *****************************************************************************************************

        public IFXHPSActiveEquipmentInterface()
        {
            _config = AssemblyConfiguration.GetConfiguration();
            InitializeInterface();
        }

        public IFXHPSActiveEquipmentInterface(bool demoMode)
        {
            _config = AssemblyConfiguration.GetConfiguration();
            // Overrides DemoMode on the configuration object before InitializeInterface acts on
            // it.
            _config.DemoMode = demoMode;

            InitializeInterface();
        }

        public IFXHPSActiveEquipmentInterface(String host, int port, int listenerPort)
        {
            _config = AssemblyConfiguration.GetConfiguration();
            // Replaces the configured connections with the single given endpoint before
            // InitializeInterface runs.
            _config.Connections = new Connection[] { new Connection { Host = host, Port = port } };
            _config.ListenerPort = listenerPort;

            InitializeInterface();
        }

        /// <summary>
        /// Demo mode only watches EventDataPath and skips watching if that folder doesn't exist.
        /// Live mode builds the client, subscribing to it before Start so messages arriving at
        /// startup reach OnMessage; an invalid ClientType throws out of the constructor.
        /// </summary>
        void InitializeInterface()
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
                _communication = new IFXHPSAbstractClient();
                _communication.OnMessage += OnMessage;
                _communication.Start();
            }
        }

        /// <summary>
        /// Answers every message pushed by the transport. With an OnEvent subscriber, the
        /// envelope's RequestID and payload go out as an OK response, and the reply is a fresh
        /// envelope holding only &lt;ACK/&gt;. Without a subscriber, the incoming envelope is
        /// echoed with its payload swapped for &lt;ACK/&gt;. Any failure is returned as a
        /// serialized XmlExceptionMessage, the form Invoke treats as an error.
        /// </summary>
        private String OnMessage(string message)
        {
            XmlMessage responseObject = new XmlMessage();

            try
            {
                if (OnEvent != null)
                {
                    IFXHPSResponse responseMessage = new IFXHPSResponse();

                    XmlMessage requestObject = XmlMessage.DeserializeFromXml(message);
                    responseMessage.RequestID = requestObject.RequestID;
                    responseMessage.State = "OK";
                    responseMessage.Message = requestObject.Message;

                    OnEvent(responseMessage);

                    responseObject.Message = "<ACK/>";
                }
                else
                {
                    responseObject = XmlMessage.DeserializeFromXml(message);
                    responseObject.Message = "<ACK/>";
                }
            }
            catch (Exception ex)
            {
                XmlExceptionMessage exceptionMessage = new XmlExceptionMessage();
                exceptionMessage.ExceptionMessage = ex.Message;

                responseObject.Message = XmlExceptionMessage.SerializeToXml(exceptionMessage);
            }

            return XmlMessage.SerializeToXml(responseObject);
        }

        /// <summary>
        /// Dispose(false) skips the watcher but still stops the transport client.
        /// </summary>
        ~IFXHPSActiveEquipmentInterface()
        {
            Dispose(false);
        }

        #region IDisposable Member

        /// <summary>
        /// _disposed makes repeat calls no-ops. Only an explicit Dispose stops the watcher raising
        /// events; both paths stop and release the transport.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this._disposed)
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

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Sends one request and waits for the reply. A null, empty or whitespace RequestID gets a
        /// fresh GUID on the response, but only in demo mode; the live path's finally block
        /// restores the request's own RequestID whatever happened.
        /// </summary>
        public IFXHPSResponse Invoke(IFXHPSRequest request)
        {
            IFXHPSResponse response = new IFXHPSResponse();

            if (!String.IsNullOrEmpty(request.RequestID))
            {
                if (String.IsNullOrEmpty(request.RequestID.Trim()))
                {
                    response.RequestID = Guid.NewGuid().ToString();
                }
                else
                {
                    response.RequestID = request.RequestID;
                }
            }
            else
            {
                response.RequestID = Guid.NewGuid().ToString();
            }

            response.State = "OK";

            if (_config.DemoMode)
            {
                try
                {
                    // If writing the request files fails, the response file is not read.
                    SerializeRequest(request, "Invoke");
                }
#pragma warning disable CA1031
                catch (Exception ex)
                {
                    response.State = "ERROR";
                    response.ErrorMessage = ex.Message;

                    return response;
                }
#pragma warning restore CA1031

                response = GetResponseMessage(request, response);
            }
            else
            {
                try
                {
                    XmlMessage requestMessageObject = new XmlMessage();
                    requestMessageObject.IsAsynchronous = false;
                    requestMessageObject.RequestID = request.RequestID;
                    requestMessageObject.Equipment = _config.EquipmentID;
                    requestMessageObject.Operation = _config.Operation;
                    requestMessageObject.Message = request.Message;

                    String requestMessage = XmlMessage.SerializeToXml(requestMessageObject);
                    String responseMessage = _communication.SendData(requestMessage, _config.Timeout);

                    // An empty reply counts as no answer and becomes an ERROR response like any
                    // other exception.
                    if (String.IsNullOrEmpty(responseMessage))
                    {
                        throw new Exception("No answer from host!");
                    }

                    XmlMessage responseMessageObject = XmlMessage.DeserializeFromXml(responseMessage);

                    XmlDocument document = new XmlDocument();
                    // External references in the payload are not resolved. An empty payload fails
                    // LoadXml and so also yields ERROR.
                    document.XmlResolver = null;
                    document.LoadXml(responseMessageObject.Message);
                    // A root named XmlExceptionMessage is the peer's error report and becomes
                    // State ERROR with its text; anything else, <ACK/> included, is returned as
                    // Message.
                    if (document.DocumentElement != null && document.DocumentElement.Name == "XmlExceptionMessage")
                    {
                        XmlExceptionMessage exception = XmlExceptionMessage.DeserializeFromXml(responseMessageObject.Message);

                        response.State = "ERROR";
                        response.ErrorMessage = exception.ExceptionMessage;
                    }
                    else
                    {
                        response.State = "OK";
                        response.ErrorMessage = String.Empty;
                        response.Message = responseMessageObject.Message;
                    }
                }
#pragma warning disable CA1031
                catch (Exception ex)
                {
                    response.State = "ERROR";
                    response.ErrorMessage = ex.Message;
                }
#pragma warning restore CA1031
                finally
                {
                    response.RequestID = request.RequestID;
                }
            }

            return response;
        }

        /// <summary>
        /// Follows the same flow as Invoke, but marks the envelope asynchronous, so the immediate
        /// return is the acknowledgement. In demo mode the response is both returned and raised
        /// once through OnEvent after 1000 ms.
        /// </summary>
        public IFXHPSResponse InvokeAsync(IFXHPSRequest request)
        {
            IFXHPSResponse response = new IFXHPSResponse();

            if (!String.IsNullOrEmpty(request.RequestID))
            {
                if (String.IsNullOrEmpty(request.RequestID.Trim()))
                {
                    response.RequestID = Guid.NewGuid().ToString();
                }
                else
                {
                    response.RequestID = request.RequestID;
                }
            }
            else
            {
                response.RequestID = Guid.NewGuid().ToString();
            }

            response.State = "OK";

            if (_config.DemoMode)
            {
                try
                {
                    SerializeRequest(request, "InvokeAsync");
                }
#pragma warning disable CA1031
                catch (Exception ex)
                {
                    response.State = "ERROR";
                    response.ErrorMessage = ex.Message;

                    return response;
                }
#pragma warning restore CA1031

                response = GetResponseMessage(request, response);
                // Timeout.Infinite as the period makes the timer fire only once.
                _timer = new Timer(OnDemoTimer, response, 1000, Timeout.Infinite);
            }
            else
            {
                try
                {
                    XmlMessage requestMessageObject = new XmlMessage();
                    requestMessageObject.IsAsynchronous = true;
                    requestMessageObject.RequestID = request.RequestID;
                    requestMessageObject.Equipment = _config.EquipmentID;
                    requestMessageObject.Operation = _config.Operation;
                    requestMessageObject.Message = request.Message;

                    String requestMessage = XmlMessage.SerializeToXml(requestMessageObject);
                    String responseMessage = _communication.SendData(requestMessage, _config.Timeout);

                    if (String.IsNullOrEmpty(responseMessage))
                    {
                        throw new Exception("No answer from host!");
                    }

                    XmlMessage responseMessageObject = XmlMessage.DeserializeFromXml(responseMessage);
                    bool isExceptionMessage = false;

                    // Unlike Invoke, an empty payload is accepted and yields an OK response with
                    // an empty Message.
                    if (!String.IsNullOrEmpty(responseMessageObject.Message))
                    {
                        XmlDocument document = new XmlDocument();
                        document.XmlResolver = null;
                        document.LoadXml(responseMessageObject.Message);

                        if (document.DocumentElement != null)
                        {
                            isExceptionMessage = document.DocumentElement.Name == "XmlExceptionMessage";
                        }
                        else
                        {
                            response.State = "ERROR";
                            response.ErrorMessage = "Type of the XML Response could not be determined!";

                            return response;
                        }
                    }

                    if (isExceptionMessage)
                    {
                        XmlExceptionMessage exception = XmlExceptionMessage.DeserializeFromXml(responseMessageObject.Message);

                        response.State = "ERROR";
                        response.ErrorMessage = exception.ExceptionMessage;
                    }
                    else
                    {
                        response.State = "OK";
                        response.ErrorMessage = String.Empty;
                        response.Message = responseMessageObject.Message;
                    }
                }
#pragma warning disable CA1031
                catch (Exception ex)
                {
                    response.State = "ERROR";
                    response.ErrorMessage = ex.Message;
                }
#pragma warning restore CA1031
                finally
                {
                    response.RequestID = request.RequestID;
                }
            }

            return response;
        }

        /// <summary>
        /// Works only in demo mode: it returns fixed Summary and Report texts plus
        /// DiagnosisResponse.xml from DemoDataPath. A read failure sets ERROR but keeps the texts.
        /// Live mode throws instead of returning an error response.
        /// </summary>
        public IFXHPSDiagnosisResponse Diagnosis()
        {
            IFXHPSDiagnosisResponse response = new IFXHPSDiagnosisResponse();
            response.RequestID = Guid.NewGuid().ToString();

            if (_config.DemoMode)
            {
                try
                {
                    response.State = "OK";
                    response.Summary = "DEMO mode summary: Interface is running.";
                    response.Report = "DEMO mode report: Interface is running in DEMO mode.";

                    String responseDoc = Path.Combine(_config.DemoDataPath, "DiagnosisResponse.xml");
                    response.Message = File.ReadAllText(responseDoc);
                }
#pragma warning disable CA1031
                catch (Exception ex)
                {
                    response.State = "ERROR";
                    response.ErrorMessage = ex.Message;
                }
#pragma warning restore CA1031
            }
            else
            {
                throw new NotSupportedException("Diagnosis is only available in DEMO mode.");
            }

            return response;
        }
    }

#pragma warning restore CA1062 // Validate arguments of public methods

}
