using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Reflection;

namespace Alraro.Logger
{
    /// <summary>
    /// The class LogManager handles the loading and execution of the whole
    /// logging mechanism including definition of Loggers/appenders and loading
    /// the logmessages into queues and handing it over to the appenders.
    /// </summary>
    public class LogManager : IXmlSerializable
    {
        #region Attributes

        private LogQueue m_logQueue; 
        private bool m_bStop;
        private ManualResetEvent m_eventWakeup;
        private Thread m_thread;

        private List<IAppender> m_appenderList;
        private Dictionary<string, ILogger> m_loggerList;

        private bool isLoaded = false;
        public bool IsLoaded 
        {
            get { return isLoaded; }
            private set { isLoaded = value; }
        }

        private bool isDisposed = false;
        private static LogManager theManager = null;
        private static readonly object s_instanceLock = new object();
        private string configPath;

        /// <summary>
        /// If the queue exceedes the given MaxMessagesInQueue value, the system sleeps so
        /// that the queue can be handled. This can take some time. SleepTimeAfteraQueueExeedence is the amount
        /// of time it sleeps each time the queue has exceeded. Default value is 100ms.
        /// </summary>
        public int SleepTimeAfteraQueueExeedence { get; set; }

        /// <summary>
        /// Defines the maximum number of messages in the message queue
        /// </summary>
        public int MaxMessagesInQueue { get; set; }

        /// <summary>
        /// Get all loggers.
        /// </summary>
        internal Dictionary<string, ILogger> LoggerList
        {
            get { return m_loggerList; }
        }

        public List<IAppender> AppenderList
        {
            get { return m_appenderList; }
        }

        /// <summary>
        /// Enables or disables whether the LogManager can raise events for the GUI
        /// </summary>
        public bool GuiLoggingEnabled { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor, is private, only one instance is possible.
        /// </summary>
        private LogManager()
        {
            m_bStop = false;
            isDisposed = false;
            configPath = Properties.Settings.Default.ConfigFile;

            // create lists
            m_appenderList = new List<IAppender>();
            MaxMessagesInQueue = 5000;
            SleepTimeAfteraQueueExeedence = 100;
            m_logQueue = new LogQueue();
            m_eventWakeup = new ManualResetEvent(false);
            m_loggerList = new Dictionary<string, ILogger>();
            GuiLoggingEnabled = true;

            // Init runs inside the constructor, so an unreadable config file makes construction
            // throw FileNotFoundException and theManager stays null.
            Init();
        }

        /// <summary>
        /// Get the singleton instance of the LogManager.
        /// If the instance doesn't exist, it is created.
        /// </summary>
        /// <returns>the instance of LogManager</returns>
        public static LogManager GetInstance()
        {
            // Built lazily on first call; after Dispose clears theManager, the next call creates
            // and loads a fresh instance.
            lock (s_instanceLock)
            {
                if (theManager == null)
                {
                    theManager = new LogManager();
                }
            }

            return theManager;
        }

        /// <summary>
        /// Init method, loads the configfile and execute the logger loop if correctly loaded.
        /// </summary>    
        /// <exception cref="System.IO.FileNotFoundException">
        /// If config file could not be loaded correctly an Exception will be thrown.
        /// </exception>
        public void Init()
        {
            // load config and throw FileNotFoundException if not successful
            if (LoadConfig())
            {
                // The logging thread is started only when the configuration loaded successfully.
                ThreadStart threadStart = new ThreadStart(ThreadLoop);
                m_thread = new Thread(threadStart);
                m_thread.Name = "LogManager";
                m_thread.Start(); 
            }
            else
            {
                throw new FileNotFoundException("Config file could not be loaded");
            }            
        }

        /// <summary>
        /// Clear all references when this object destruct
        /// </summary>
        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }

            isDisposed = true;

            // wait for thread to die
            m_bStop = true;
            // Pending messages are dropped rather than handed to appenders once disposal starts.
            m_logQueue.Clear();
            // The event must be set so a thread blocked in WaitOne wakes, sees m_bStop and leaves
            // its loop.
            m_eventWakeup.Set();
            // Waits at most one second; disposal of appenders goes on after that whether or not
            // the thread has ended.
            m_thread.Join(1000);

            // dispose loggers
            foreach (ILogger logger in m_loggerList.Values)
            {
                IEnumerator<IAppender> appenderEnum = logger.GetAppender();
                if (appenderEnum != null)
                {
                    appenderEnum.Reset();
                    while (appenderEnum.MoveNext())
                    {
                        if (appenderEnum.Current != null)
                        {
                            appenderEnum.Current.Dispose();
                        }
                    }
                }
            }

            // dispose global appenders
            foreach (IAppender appender in m_appenderList)
            {
                appender.Dispose();
            }

            // free instance pointer
            theManager = null;
        }

        /// <summary>
        /// Creates a Logger object and store it in the m_loggerList. If the logger already exists
        /// it is only returned.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ILogger CreateLogger(string name)
        {
            lock (m_loggerList)
            {
                // Names are compared case-sensitively; an existing name returns the logger already
                // registered.
                if (!m_loggerList.ContainsKey(name))
                {
                    m_loggerList.Add(name, new AlraroLogger(name, this));
                }

                return m_loggerList[name];
            }
        }

        /// <summary>
        /// Adds an appender to the logmanager
        /// </summary>
        /// <param name="appender">The appender instance</param>
        public void AddAppender(IAppender appender)
        {
            // An instance already in the list is not added a second time.
            if (! m_appenderList.Contains(appender))
            {
                m_appenderList.Add(appender);
            }
        }

        /// <summary>
        /// Adds a logger to the logmanager
        /// </summary>
        /// <param name="log">The Logger instance</param>
        public void AddLogger(ILogger log)
        {
            // log must be a AlraroLogger, since the name is read through the cast; if the name
            // exists, the existing logger is kept and log is ignored.
            lock (m_loggerList)
            {
                if (!m_loggerList.ContainsKey((log as AlraroLogger).Name))
                {
                    m_loggerList.Add((log as AlraroLogger).Name, log);
                }
            }
        }

        /// <summary>
        /// This method loads the default configuration file.
        /// </summary>
        /// <returns></returns>
        public bool LoadConfig()
        {
            return LoadConfig(configPath);
        }

        /// <summary>
        /// This method loads the configuration from the defined path.
        /// If the config file can't be read, false is returned. So make sure that
        /// your path is correct.
        /// </summary>
        /// <param name="path">the path to the log config setting xml file.</param>
        /// <returns>true if successful, else false.</returns>
        public bool LoadConfig(string path)
        {
            // The path is stored even if loading fails, so a later SaveConfig() writes to it.
            configPath = path;

            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                settings.IgnoreWhitespace = true;
                XmlReader reader = XmlReader.Create(configPath, settings);
                this.ReadXml(reader);
                reader.Close();
                // Any exception while reading returns false; appenders and loggers registered
                // before the failure stay registered.
                return IsLoaded = true;
            }
            catch
            {
                return IsLoaded = false;
            }
        }

        /// <summary>
        /// This method saves the configuration to the configured path.
        /// </summary>
        public void SaveConfig()
        {
            SaveConfig(configPath);
        }

        /// <summary>
        /// This method saves the configuration to the given path.
        /// </summary>
        /// <param name="path">The path to where it is saved.</param>
        public void SaveConfig(string path)
        {
            configPath = path;

            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                // FileMode.Create replaces an existing file, so the old content is lost once the
                // stream opens.
                using (FileStream fs = new FileStream(path, FileMode.Create))
                {
                    XmlWriter writer = XmlWriter.Create(fs, settings);
                    this.WriteXml(writer);
                    writer.Flush();
                    writer.Close();
                }
            }
            catch
            { }
        }

        /// <summary> 
        /// This method is reserved, and should return null.
        /// </summary>
        /// <returns>null</returns>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// This method reads relevant logmanager information out of the xml file.
        /// </summary>
        /// <param name="reader">The xmlreader to read the information from.</param>
        public void ReadXml(XmlReader reader)
        {
            // Walks every node and reacts only to GlobalAppender and Logger elements; everything
            // else is skipped.
            while (!reader.EOF && reader.Read())
            {
                if (reader.Name.Equals("GlobalAppender") && !reader.IsEmptyElement)
                {
                    // Moves onto the first child of GlobalAppender; each child's element name
                    // selects the appender class.
                    reader.Read();
                    do
                    {
                        IAppender appender = null;
                        // An appender element name must equal the simple class name of a type in
                        // this assembly implementing an interface named IAppender.
                        if (!string.IsNullOrEmpty(reader.LocalName))
                        {
                            // find out about appender type
                            foreach (Type t in Assembly.GetExecutingAssembly().GetTypes())
                            {
                                bool isAppender = false;
                                foreach (Type i in t.GetInterfaces())
                                {
                                    if (i.Name.Equals("IAppender"))
                                    {
                                        isAppender = true;
                                    }
                                }

                                if (isAppender && reader.LocalName.Equals(t.Name))
                                {
                                    // A public parameterless constructor is preferred, a
                                    // non-public one is the fallback; a type with neither yields
                                    // no appender for that element.
                                    ConstructorInfo ci = t.GetConstructor(new Type[0]);
                                    if (ci == null)
                                    {
                                        ci = t.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[0], null);
                                    }

                                    if (ci == null)
                                    {
                                        break;
                                    }

                                    appender = (IAppender)ci.Invoke(null);
                                    break;
                                }
                            }

                            if (appender != null)
                            {                            
                                // The appender reads its own settings from the reader and is
                                // started before it is registered as a global appender.
                                appender.ReadXml(reader);
                                appender.Start();
                                this.AddAppender(appender);
                            }
                        }
                        // Reaching the GlobalAppender end tag ends this section.
                        if (reader.Name.Equals("GlobalAppender")) break;
                    }
                    while (reader.Read());
                }
                else if (reader.Name.Equals("Logger"))
                {
                    // Each child carrying a Name attribute creates or reuses the logger of that
                    // name and lets it read its settings; children without Name are skipped.
                    if (!reader.IsEmptyElement) reader.Read();
                    do
                    {
                        string key = reader.GetAttribute("Name");

                        if (!string.IsNullOrEmpty(key))
                        {
                            // create and read logger
                            ILogger logger = this.CreateLogger(key);
                            logger.ReadXml(reader);
                        }
                    }
                    while (!reader.Name.Equals("Logger") && reader.Read());
                }
            }
        }

        public void RemoveLogger(string loggerKey)
        {
            lock (m_loggerList)
            {
                m_loggerList.Remove(loggerKey);
            }
            Console.WriteLine("Removed " + loggerKey);
        }

        public void RemoveAppender(IAppender appender)
        {
            m_appenderList.Remove(appender);
            Console.WriteLine("Removed " + appender);
        }

        /// <summary>
        /// Writes the information into the given xmlwriter.
        /// </summary>
        /// <param name="writer">The xmlwriter to write into.</param>
        public void WriteXml(XmlWriter writer)
        {
            // Writes the LogConfig root with GlobalAppender and Logger sections, the element names
            // ReadXml looks for.
            writer.WriteStartElement("LogConfig");
            writer.WriteStartElement("GlobalAppender");
            if (m_appenderList != null)
            {
                foreach (IAppender appender in m_appenderList)
                {
                    appender.WriteXml(writer);
                }
            }
            writer.WriteEndElement();
            writer.WriteStartElement("Logger");
            if (m_loggerList != null)
            {
                lock (m_loggerList)
                {
                    foreach (KeyValuePair<string, ILogger> logger in m_loggerList)
                    {
                        logger.Value.WriteXml(writer);
                    }
                }
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
        
        #endregion

        #region Private Methods

        internal void AddLogMessage(LogMessage msg)
        {
            // If the message queue gets too long, we must give it some time to handle
            if (m_logQueue.Count > MaxMessagesInQueue)
            {
                Thread.Sleep(SleepTimeAfteraQueueExeedence);
            }

            m_logQueue.Enqueue(msg);

            // Wakes the logging thread if it is blocked waiting for messages.
            m_eventWakeup.Set();
        }
               
        /// <summary>
        /// The logging thread
        /// </summary>
        private void ThreadLoop()
        {
            try
            {
                m_bStop = false;
                do
                {
                    // The event is manual-reset, so it must be reset before waiting or WaitOne
                    // would return at once.
                    m_eventWakeup.Reset();
                    if (m_logQueue.Count == 0)
                    {
                        m_eventWakeup.WaitOne();
                    }
                    else
                    {
                        this.ProcessLogMessage(m_logQueue.Dequeue());
                        // The 5 ms pause after every message limits delivery to at most about 200
                        // messages per second.
                        Thread.Sleep(5);
                    }
                }
                while (!m_bStop);
            }
            catch (ThreadAbortException)
            {
            }
        }

        /// <summary>
        /// This method sends the log message to the appenders.
        /// </summary>
        /// <param name="msg">The log message.</param>
        private void ProcessLogMessage(LogMessage msg)
        {
            // send log message to appender
            LogManager manager = LogManager.GetInstance();
            // CreateLogger registers the name if unknown, so a message from an unregistered logger
            // creates that logger.
            ILogger logger = manager.CreateLogger(msg.Logger);
            IEnumerator<IAppender> appenderEnum = logger.GetAppender();

            // for each logger
            if (appenderEnum != null)
            {
                appenderEnum.Reset();                
                while (appenderEnum.MoveNext())
                {
                    if (appenderEnum.Current != null)
                    {
                        appenderEnum.Current.AddMessage(msg);
                    }
                }
            }

            // process global appender
            foreach (IAppender appender in new List<IAppender>(m_appenderList))
            {
                appender.AddMessage(msg);
            } 
        }
        
        #endregion
    }
}
