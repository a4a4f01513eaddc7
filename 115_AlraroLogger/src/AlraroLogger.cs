using Alraro.Logger.Forms.Data;
using System;
using System.Collections.Generic;

using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Reflection;

namespace Alraro.Logger
{
    /// <summary>
    /// Keeps a logger's name, threshold and appender list. Messages that pass the level check are
    /// not sent to appenders here; they go to the LogManager. Because it derives from
    /// MarshalByRefObject, calls from another application domain reach this instance through a
    /// proxy.
    /// </summary>
    [Serializable]
    class AlraroLogger : MarshalByRefObject, ILogger
    {
        /// <summary>
        /// Appenders stay in the order they were added, and WriteXml writes them in that order.
        /// </summary>
        List<IAppender> m_appenderList;

        /// <summary>
        /// Receives every message that passes the level check, so it must be non-null before any
        /// log call passes.
        /// </summary>
        readonly LogManager m_manger;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets the severity.
        /// </summary>
        public Severity Severity { get; protected set; }

        /// <summary>
        /// Returns appender list
        /// </summary>
        /// <value>
        /// The appender list.
        /// </value>
        public List<IAppender> AppenderList
        {
            // Returns the live list, so changes made through it skip AddAppender's duplicate
            // check.
            get { return this.m_appenderList; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlraroLogger"/> class.
        /// </summary>
        /// <param name="name">name of logger</param>
        /// <param name="manager">The manager.</param>
        public AlraroLogger(string name, LogManager manager)
        {
            m_appenderList = null;
            this.Name = name;
            m_manger = manager;
            // Default threshold. WriteXml writes nothing for a logger still at this value with no
            // appenders.
            this.Severity = Severity.Debug;
            this.m_appenderList = new List<IAppender>();
        }

        /// <summary>
        /// Sets the severity.
        /// </summary>
        /// <param name="level">The level.</param>
        public void SetSeverity(Severity level)
        {
            Severity = level;
        }

        /// <summary>
        /// Removes the appender.
        /// </summary>
        /// <param name="appender">The appender.</param>
        public void RemoveAppender(IAppender appender)
        {
            m_appenderList.Remove(appender);
        }

        /// <summary>
        /// Write a low-level message
        /// </summary>
        /// <param name="msg">message text</param>
        public void LowLevel(string msg)
        {
            // A message passes when the threshold is at or below its level. With the threshold at
            // Info (3), LowLevel (1) and Debug (2) are dropped and Warning (4) passes.
            if (this.Severity <= Severity.LowLvl)
                m_manger.AddLogMessage(new LogMessage(this.Name, msg, Severity.LowLvl));
        }

        /// <summary>
        /// Write a low-level object
        /// </summary>
        /// <param name="obj">The object.</param>
        public void LowLevel(object obj)
        {
            // obj must not be null, since ToString is called on it directly.
            this.LowLevel(obj.ToString());
        }

        /// <summary>
        /// Write a low-level level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        public void LowLevel(string format, object arg0)
        {
            // Formatting runs before the level check, so the cost is paid even for messages that
            // are dropped.
            this.LowLevel(String.Format(format, arg0));
        }

        /// <summary>
        /// Write a low-level level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        /// <param name="arg1">argument</param>
        public void LowLevel(string format, object arg0, object arg1)
        {
            this.LowLevel(String.Format(format, arg0, arg1));
        }

        /// <summary>
        /// Write a low-level level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="args">argument list</param>
        public void LowLevel(string format, params object[] args)
        {
            this.LowLevel(String.Format(format, args));
        }

        /// <summary>
        /// Write a debug level message
        /// </summary>
        /// <param name="msg">message text</param>
        public void Debug(string msg)
        {
            if (this.Severity <= Severity.Debug)
                m_manger.AddLogMessage(new LogMessage(this.Name, msg, Severity.Debug));
        }

        /// <summary>
        /// Write a debug level object
        /// </summary>
        /// <param name="obj">The object.</param>
        public void Debug(object obj)
        {
            this.Debug(obj.ToString());
        }

        /// <summary>
        /// Write a debug level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        public void Debug(string format, object arg0)
        {
            this.Debug(String.Format(format, arg0));
        }

        /// <summary>
        /// Write a debug level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        /// <param name="arg1">argument</param>
        public void Debug(string format, object arg0, object arg1)
        {
            this.Debug(String.Format(format, arg0, arg1));
        }

        /// <summary>
        /// Write a debug level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="args">argument list</param>
        public void Debug(string format, params object[] args)
        {
            this.Debug(String.Format(format, args));
        }

        /// <summary>
        /// Write an info level message
        /// </summary>
        /// <param name="msg">message's text</param>
        public void Info(string msg)
        {
            if (this.Severity <= Severity.Info)
                m_manger.AddLogMessage(new LogMessage(this.Name, msg, Severity.Info));
        }

        /// <summary>
        /// Write an info level object
        /// </summary>
        /// <param name="obj">The object.</param>
        public void Info(object obj)
        {
            this.Info(obj.ToString());
        }

        /// <summary>
        /// Write an info level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        public void Info(string format, object arg0)
        {
            this.Info(String.Format(format, arg0));
        }

        /// <summary>
        /// Write an info level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        /// <param name="arg1">argument</param>
        public void Info(string format, object arg0, object arg1)
        {
            this.Info(String.Format(format, arg0, arg1));
        }

        /// <summary>
        /// Write an info level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="args">argument list</param>
        public void Info(string format, params object[] args)
        {
            this.Info(String.Format(format, args));
        }

        /// <summary>
        /// Write a warning level message
        /// </summary>
        /// <param name="msg">message's text</param>
        public void Warning(string msg)
        {
            if (this.Severity <= Severity.Warning)
                m_manger.AddLogMessage(new LogMessage(this.Name, msg, Severity.Warning));
        }

        /// <summary>
        /// Write a warning level object
        /// </summary>
        /// <param name="obj">The object.</param>
        public void Warning(object obj)
        {
            this.Warning(obj.ToString());
        }

        /// <summary>
        /// Write a warning level exception
        /// </summary>
        /// <param name="ex">The exception.</param>
        public void Warning(Exception ex)
        {
            // Logs the outermost exception first, then recurses so that each inner exception
            // becomes a separate message, down the whole chain.
            this.Warning(ex.ToString());

            if (ex.InnerException != null)
                Warning(ex.InnerException);
        }

        /// <summary>
        /// Write a warning level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        public void Warning(string format, object arg0)
        {
            this.Warning(String.Format(format, arg0));
        }

        /// <summary>
        /// Write a warning level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        /// <param name="arg1">argument</param>
        public void Warning(string format, object arg0, object arg1)
        {
            this.Warning(String.Format(format, arg0, arg1));
        }

        /// <summary>
        /// Write a warning level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="args">argument list</param>
        public void Warning(string format, params object[] args)
        {
            this.Warning(String.Format(format, args));
        }

        /// <summary>
        /// Write an error level message
        /// </summary>
        /// <param name="msg">message's text</param>
        public void Error(string msg)
        {
            if (this.Severity <= Severity.Error)
                m_manger.AddLogMessage(new LogMessage(this.Name, msg, Severity.Error));
        }

        /// <summary>
        /// Write an error level object
        /// </summary>
        /// <param name="obj">The object.</param>
        public void Error(object obj)
        {
            this.Error(obj.ToString());
        }

        /// <summary>
        /// Error the specified ex.
        /// </summary>
        /// <param name="ex">The exception.</param>
        public void Error(Exception ex)
        {
            // Walks the chain the same way as Warning(Exception), at error level.
            this.Error(ex.ToString());

            if (ex.InnerException != null)
                Error(ex.InnerException);
        }

        /// <summary>
        /// Write an error level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        public void Error(string format, object arg0)
        {
            this.Error(String.Format(format, arg0));
        }

        /// <summary>
        /// Write an error level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        /// <param name="arg1">argument</param>
        public void Error(string format, object arg0, object arg1)
        {
            this.Error(String.Format(format, arg0, arg1));
        }

        /// <summary>
        /// Write an error level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="args">argument list</param>
        public void Error(string format, params object[] args)
        {
            this.Error(String.Format(format, args));
        }

        /// <summary>
        /// Returns string with name of this logger
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Adds the appender.
        /// </summary>
        /// <param name="appender">The appender.</param>
        public void AddAppender(IAppender appender)
        {
            // Duplicates are found with the existing appender's Equals. For TcpAppender, a second
            // instance on the same port is ignored.
            foreach (IAppender app in this.m_appenderList)
            {
                if (app.Equals(appender))
                    return;
            }

            m_appenderList.Add(appender);
        }

        /// <summary>
        /// Gets the appender.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<IAppender> GetAppender()
        {
            if (m_appenderList != null)
                return m_appenderList.GetEnumerator();

            return null;
        }

        /// <summary>
        /// Gets the appenders.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IAppender> GetAppenders()
        {
            // Deferred: the list is read only when the caller enumerates, and changing the list
            // during enumeration throws InvalidOperationException.
            foreach (IAppender app in this.m_appenderList)
            {
                yield return app;
            }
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
            // Name may be absent, which gives a null name. Severity is required and matched
            // without regard to case, so "warning" parses to Warning.
            this.Name = reader.GetAttribute("Name");
            Severity = (Severity)Enum.Parse(typeof(Severity), reader.GetAttribute("Severity"), true);

            // Two reads move from the logger element past its Appender wrapper to the first
            // appender element. An empty element stops the move.
            if (!reader.IsEmptyElement)
                reader.Read();

            if (!reader.IsEmptyElement)
                reader.Read();

            // The loop ends when the reader reaches a node named Appender, which is the wrapper's
            // end tag, or runs out of input.
            do
            {
                // Whitespace and text nodes have an empty local name and are skipped.
                if (!String.IsNullOrEmpty(reader.LocalName))
                {
                    // handle appender

                    IAppender appender = null;

                    // get correct appender type
                    foreach (Type type in System.Reflection.Assembly.GetExecutingAssembly().GetTypes())
                    {
                        // Element names are matched against simple type names in this assembly.
                        // The first type with that name wins, whatever its namespace.
                        if (reader.LocalName.Equals(type.Name))
                        {
                            // A public parameterless constructor is preferred, then a non-public
                            // one. A type with neither is skipped and its element ignored.
                            ConstructorInfo constructor = type.GetConstructor(new Type[] { });

                            // Constructor could be 'parameterless' internal
                            if (constructor == null)
                                constructor = type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance,
                                                        null,
                                                        new Type[] { },
                                                        null);

                            if (constructor == null)
                                break;

                            // The cast throws InvalidCastException if the matching type does not
                            // implement IAppender.
                            appender = (IAppender)constructor.Invoke(null);
                            break;
                        }
                    }

                    if (appender != null)
                    {
                        // The appender reads its own attributes, is started, and only then goes
                        // through AddAppender's duplicate check.
                        appender.ReadXml(reader);
                        appender.Start();
                        this.AddAppender(appender);
                    }
                }
            }
            while (!reader.Name.Equals("Appender") && reader.Read());
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Xml.XmlWriter" /> stream to which the object is serialized.</param>
        public void WriteXml(XmlWriter writer)
        {
            // A logger at the default Debug threshold with no appenders is not written at all, so
            // the output lists only loggers that differ from the defaults.
            if ((( this.Severity == Severity.Debug ) && ( this.AppenderList.Count == 0 )) == true)
                return;

            // The element name is the runtime type name.
            writer.WriteStartElement(GetType().Name);

            writer.WriteAttributeString("Name", this.Name);
            writer.WriteAttributeString("Severity", this.Severity.ToString());

            // ReadXml steps into this wrapper and stops at its end tag. Each appender writes its
            // own element inside it.
            writer.WriteStartElement("Appender");

            if (m_appenderList != null)
                foreach (IAppender appender in m_appenderList)
                    appender.WriteXml(writer);

            writer.WriteEndElement();

            writer.WriteEndElement();
        }
    }
}
