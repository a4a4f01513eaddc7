using System;
using System.Diagnostics;
using System.IO;
using log4net;
using log4net.Config;
using System.Reflection;

namespace Pelrebex.HPSEAFA.LoggingAdapter
{
    /// <summary>
    /// This class is used for logging the trace messages of this application. Its an adapter to the log4net
    /// </summary>
    public class LoggingAdapter
    {
        /// <summary>
        /// The log4net logger of the caller class
        /// </summary>
        private readonly ILog _logger;

        /// <summary>
        /// Constructor to initialize and configure log4net from xml file.
        /// </summary>
        /// <param name="className">type of caller class</param>
        public LoggingAdapter(Type className)
        {
            // The config file is looked up beside this assembly's file, not the working directory,
            // so "log4net.config" must be deployed next to the executable.
            var location = System.Reflection.Assembly.GetExecutingAssembly().Location;
            var directory = Path.GetDirectoryName(location);
                
            // GetDirectoryName returns null for a root path; configuration is then skipped and the
            // logger keeps whatever log4net setup already exists.
            if (directory != null)
                XmlConfigurator.ConfigureAndWatch(new FileInfo(Path.Combine(directory,_log4netConfig)));
            
            // The logger is taken after configuration so it reflects the settings from the file;
            // GetLogger returns the same named logger for repeated calls with one name.
            _logger = LogManager.GetLogger(className);
            // ThreadContext properties belong to the calling thread only, so entries logged from
            // other threads carry no "machine" value unless those threads also construct an
            // adapter.
            log4net.ThreadContext.Properties["machine"] = System.Environment.MachineName;
        }

        /// <summary>
        /// Constructor to initialize and configure log4net from xml file.
        /// </summary>
        /// <param name="className">Name of caller class</param>
        public LoggingAdapter(String className)
        {
            var location = Assembly.GetExecutingAssembly().Location;
            var directory = Path.GetDirectoryName(location);

            // Every adapter instance calls ConfigureAndWatch again, so creating many adapters
            // reloads the configuration each time.
            if (directory != null)
                XmlConfigurator.ConfigureAndWatch(new FileInfo(Path.Combine(directory, _log4netConfig)));

            _logger = LogManager.GetLogger(className);
            log4net.ThreadContext.Properties["machine"] = System.Environment.MachineName;
        }

        /// <summary>
        /// Method to log messages with Debug category
        /// </summary>
        /// <param name="message"> Message to be logged</param>
        public void Debug(String message)
        {
            // The level check skips the call when Debug is off; log4net also checks internally, so
            // removing it changes no output.
            if (_logger.IsDebugEnabled) _logger.Debug(message);
        }

        /// <summary>
        /// Method to log messages with Info category.
        /// </summary>
        /// <param name="message"> Message to be logged</param>
        public void Info(String message)
        {
            if (_logger.IsInfoEnabled) _logger.Info(message);
        }

        /// <summary>
        /// Method to log messages with Warn category.
        /// </summary>
        /// <param name="message"> Message to be logged</param>
        public void Warn(String message)
        {
            if (_logger.IsWarnEnabled) _logger.Warn(message);
        }

        /// <summary>
        /// Method to log messages with Error category.
        /// </summary>
        /// <param name="message"> Message to be logged</param>
        public void Error(String message)
        {
            if (_logger.IsErrorEnabled) _logger.Error(message);
        }

        /// <summary>
        /// Method to log messages with Fatal category.
        /// </summary>
        /// <param name="message"> Message to be logged</param>
        public void Fatal(String message)
        {
            if (_logger.IsFatalEnabled) _logger.Fatal(message);
        }

        /// <summary>
        /// Method to log messages with Debug category and exception
        /// </summary>
        /// <param name="message"> Message to be logged</param>
        /// <param name="t"> Exception to be logged</param>
        public void Debug(String message, Exception t)
        {
            // The exception is passed separately so log4net can render its stack trace through the
            // layout.
            if (_logger.IsDebugEnabled) _logger.Debug(message, t);
        }

        /// <summary>
        /// Method to log messages with Info category and exception.
        /// </summary>
        /// <param name="message"> Message to be logged</param>
        /// <param name="t"> Exception to be logged</param>
        public void Info(String message, Exception t)
        {
            if (_logger.IsInfoEnabled) _logger.Info(message, t);
        }

        /// <summary>
        /// Method to log messages with Warn category and exception.
        /// </summary>
        /// <param name="message"> Message to be logged</param>
        /// <param name="t"> Exception to be logged</param>
        public void Warn(String message, Exception t)
        {
            if (_logger.IsWarnEnabled) _logger.Warn(message, t);
        }

        /// <summary>
        /// Method to log messages with Error category and exception.
        /// </summary>
        /// <param name="message"> Message to be logged</param>
        /// <param name="t"> Exception to be logged</param>
        public void Error(String message, Exception t)
        {
            if (_logger.IsErrorEnabled) _logger.Error(message, t);
        }

        /// <summary>
        /// Method to log messages with Fatal category and exception.
        /// </summary>
        /// <param name="message"> Message to be logged</param>
        /// <param name="t"> Exception to be logged</param>
        public void Fatal(String message, Exception t)
        {
            if (_logger.IsFatalEnabled) _logger.Fatal(message, t);
        }

        /// <summary>
        /// Static initialisation runs before any constructor, so this name is always set when the
        /// constructors combine it with the directory.
        /// </summary>
        private static string _log4netConfig = "log4net.config";
    }
}
