using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Alraro.Common;

namespace Alraro.Logger
{
    /// <summary>
    /// Sends log messages to every TCP client connected on Port. One thread accepts clients, and
    /// another drains the spool to them once a client is connected.
    /// </summary>
    public class TcpAppender : IAppender
    {
        private bool exit;
        private Thread spoolThread;
        private Thread acceptClientsThread;

        private ManualResetEvent connected = new ManualResetEvent(false);

        private List<TcpClient> clients = new List<TcpClient>();

        private TcpListener listener;

        private SyncQueue<LogMessage> spool = new SyncQueue<LogMessage>();

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the severity.
        /// </summary>
        /// <value>
        /// The severity.
        /// </value>
        public Severity Severity { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether spooling is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if spooling is active; otherwise, <c>false</c>.
        /// </value>
        public Boolean Spooling { get; set; }

        /// <summary>
        /// Starts both threads immediately. The parameterless constructor leaves that to Start,
        /// which AlraroLogger.ReadXml calls after reading the settings.
        /// </summary>
        public TcpAppender(int port)
        {
            // set member variables
            Port = port;

            // initialize (listener thread and so on)
            Start();
        }

        /// <summary>
        /// Port used when none is given. No threads are started here.
        /// </summary>
        public TcpAppender()
        {
            Port = 22223;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override Boolean Equals(object obj)
        {
            TcpAppender tcpAppender = obj as TcpAppender;

            if (tcpAppender == null)
                return base.Equals(obj);

            // Equality is by port alone, so AddAppender keeps one TcpAppender per port.
            if (tcpAppender.Port == Port)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Adds the message.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        public void AddMessage(LogMessage msg)
        {
            // check if it matches the severity level
            if (msg.Severity < Severity)
                return;

            // Without clients, messages are spooled only when Spooling is on and are otherwise
            // dropped. The size check runs before the enqueue, so the spool holds at most 501: at
            // 501, one is removed and one added.
            if (clients.Count == 0 && Spooling == true)
            {
                // max. spool entries at time: 500
                if (spool.GetCount() > 500)
                    spool.Dequeue();

                spool.Enqueue(msg);
            }
            else if (clients.Count > 0)
            {
                // Sent on the caller's thread. Spooled messages are sent by Process.
                SendMessage(msg);
            }
        }

        /// <summary>
        /// Dispose logger instance.
        /// Close thread and socket.
        /// </summary>
        public void Dispose()
        {
            // Order matters. Setting exit first makes both loops stop. Stopping the listener ends
            // the blocking accept, setting connected releases Process from its wait, and the null
            // entry releases its Dequeue. Start must have run, since both threads are used here.
            exit = true;

            listener?.Stop();
            this.connected.Set();

            // Add 'invalid' null message to exit message queue
            this.spool.Enqueue(null);

            // Each thread gets 500 ms to finish before it is aborted.
            if (!this.spoolThread.Join(500))
                this.spoolThread.Abort();

            if (!acceptClientsThread.Join(500))
                acceptClientsThread.Abort();
        }

        /// <summary>
        /// This method is reserved and should not be used. When implementing the
        /// IXmlSerializable interface, you should return null (Nothing in Visual Basic)
        /// from this method, and instead, if specifying a custom schema is required, apply
        /// the <see cref="T:System.Xml.Serialization.XmlSchemaProviderAttribute" /> to the class.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Xml.Schema.XmlSchema" /> that describes the XML representation of the object
        /// that is produced by the <see cref="M:System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter)" />
        /// method and consumed by the <see cref="M:System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader)" />
        /// method.
        /// </returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The <see cref="T:System.Xml.XmlReader" /> stream from which the object is deserialized.</param>
        public void ReadXml(XmlReader reader)
        {
            // Severity and Port are required. An absent or empty Spooling keeps the current value.
            // No threads start here.
            this.Severity = (Severity)Enum.Parse(typeof(Severity), reader.GetAttribute("Severity"), true);
            this.Port = Int32.Parse(reader.GetAttribute("Port"));

            string strSpool = reader.GetAttribute("Spooling");
            if (!String.IsNullOrEmpty(strSpool))
                Spooling = Boolean.Parse(reader.GetAttribute("Spooling"));
        }

        /// <summary>
        /// Sets the severity.
        /// </summary>
        /// <param name="severity">The severity.</param>
        public void SetSeverity(Severity severity)
        {
            Severity = severity;
        }

        /// <summary>
        /// Sets the port.
        /// </summary>
        /// <param name="port">The port.</param>
        public void SetPort(int port)
        {
            Port = port;
        }

        /// <summary>
        /// Sets the spooling.
        /// </summary>
        /// <param name="spool">if set to <c>true</c> [spool].</param>
        public void SetSpooling(bool spool)
        {
            this.Spooling = spool;
        }

        /// <summary>
        /// Inizializes this instance.
        /// </summary>
        public void Start()
        {
            // start spool thread which send logger messate to remote logger
            spoolThread = new Thread(new ThreadStart(this.Process));
            spoolThread.Start();

            // Establish the local endpoint 
            this.acceptClientsThread = new Thread(new ThreadStart(AcceptClients));
            acceptClientsThread.Start();
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Xml.XmlWriter" /> stream to which the object is serialized.</param>
        public void WriteXml(XmlWriter writer)
        {
            // The element name is the type name, which AlraroLogger.ReadXml matches to recreate
            // this appender.
            writer.WriteStartElement(this.GetType().Name);

            writer.WriteAttributeString("Port", this.Port.ToString());
            writer.WriteAttributeString("Severity", this.Severity.ToString());
            writer.WriteAttributeString("Spooling", this.Spooling.ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Processes messages in spool queue
        /// 
        /// </summary>
        void Process()
        {
            // exit if main thread set exit = true
            while (!exit && connected.WaitOne())
            {
                // Null entries, queued by Dispose, are skipped.
                LogMessage msgToSend = spool.Dequeue();

                if (msgToSend != null)
                    SendMessage(msgToSend);
            }
        }

        /// <summary>
        /// Sends the message.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        private void SendMessage(LogMessage msg)
        {
            // Any failure before sending, such as in ToByteArray, drops the message silently.
            try
            {
                // convert message to byte stream
                // and send stream to remote logger instance
                byte[] bMsg = msg.ToByteArray();
                // ToArray still returns the bytes after Close, which the send loop relies on.
                MemoryStream serial = new MemoryStream();
                serial.Write(bMsg, 0, bMsg.Length);
                serial.Flush();
                serial.Close();

                // Send stream to remote logger client
                foreach (TcpClient consumer in new List<TcpClient>(clients))
                {
                    // The loop walks a copy of clients, so a failed client can be removed from the
                    // list inside it.
                    try
                    {
                        consumer.GetStream().Write(serial.ToArray(), 0, serial.ToArray().Length);
                    }
                    catch
                    {
                        //remove client from list and close the client
                        if (consumer.Client.Connected)
                            consumer.GetStream().Dispose();
                        // Pauses Process until the next client is accepted, even when other
                        // clients remain in the list.
                        connected.Reset();
                        consumer.Close();
                        clients.Remove(consumer);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Accepts the clients.
        /// </summary>
        void AcceptClients()
        {
            TcpClient consumer;
            // try to setup and register tcp listener
            try
            {
                // Listens on all interfaces. If Port cannot be bound, the thread ends quietly and
                // no client ever connects.
                this.listener = new TcpListener(IPAddress.Any, Port);
                listener.Start();
            }
            catch (SocketException)
            {
                return;
            }
            while (!exit)
            {
                try
                {
                    consumer = listener.AcceptTcpClient();
                    // Lets Process start draining the spool.
                    connected.Set();
                    // add client to clients list
                    clients.Add(consumer);
                }
                catch (InvalidOperationException)
                {
                    // The TCP listener has not been started with a call to Start.
                    throw;
                }
                catch (SocketException error)
                {
                    // Any other socket error ends this thread with the exception. This code is
                    // ignored so the loop tests exit again.
                    if (error.ErrorCode != 10004)
                        throw;
                    //Blocking call was canceled on local host in Dispose() method 
                    //- close() AcceptClients thread
                }
            }
        }
    }
}
