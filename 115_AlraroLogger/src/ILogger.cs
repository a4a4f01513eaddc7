using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Alraro.Logger
{
	/// <summary>
	/// Defines the logging interface.
	/// </summary>
	public interface ILogger : IXmlSerializable
	{
        /// <summary>
        /// Gets the severity.
        /// </summary>
        /// <value>
        /// The severity.
        /// </value>
		Severity Severity { get; }

        /// <summary>
        /// Adds an appender.
        /// </summary>
        /// <param name="appender">The appender.</param>
		void AddAppender(IAppender appender);

        /// <summary>
        /// Removes the appender.
        /// </summary>
        /// <param name="appender">The appender.</param>
		void RemoveAppender(IAppender appender);

        /// <summary>
        /// Gets the appender.
        /// </summary>
        /// <returns></returns>
		IEnumerator<IAppender> GetAppender();

        #region LOG METHODS

        /// <summary>
        /// Write a low-level message
        /// </summary>
        /// <param name="msg">message text</param>
        void LowLevel(string msg);

        /// <summary>
        /// Write a low-level object
        /// </summary>
        /// <param name="obj">The object.</param>
        void LowLevel(object obj);

        /// <summary>
        /// Write a low-level level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        void LowLevel(string format, object arg0);

        /// <summary>
        /// Write a low-level level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        /// <param name="arg1">argument</param>
        void LowLevel(string format, object arg0, object arg1);

        /// <summary>
        /// Write a low-level level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="args">argument list</param>
        void LowLevel(string format, params object[] args);

        /// <summary>
        /// Write a debug level message
        /// </summary>
        /// <param name="msg">message text</param>
        void Debug(string msg);

        /// <summary>
        /// Write a debug level object
        /// </summary>
        /// <param name="obj">The object.</param>
        void Debug(object obj);

        /// <summary>
        /// Write a debug level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        void Debug(string format, object arg0);

        /// <summary>
        /// Write a debug level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        /// <param name="arg1">argument</param>
        void Debug(string format, object arg0, object arg1);

        /// <summary>
        /// Write a debug level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="args">argument list</param>
        void Debug(string format, params object[] args);

        /// <summary>
        /// Write an info level message
        /// </summary>
        /// <param name="msg">message's text</param>
        void Info(string msg);

        /// <summary>
        /// Write an info level object
        /// </summary>
        /// <param name="obj">The object.</param>
        void Info(object obj);

        /// <summary>
        /// Write an info level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        void Info(string format, object arg0);

        /// <summary>
        /// Write an info level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        /// <param name="arg1">argument</param>
        void Info(string format, object arg0, object arg1);

        /// <summary>
        /// Write an info level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="args">argument list</param>
        void Info(string format, params object[] args);

        /// <summary>
        /// Write a warning level message
        /// </summary>
        /// <param name="msg">message's text</param>
        void Warning(string msg);

        /// <summary>
        /// Write a warning level object
        /// </summary>
        /// <param name="obj">The object.</param>
        void Warning(object obj);

        /// <summary>
        /// Write a warning level exception
        /// </summary>
        /// <param name="ex">The exception.</param>
        void Warning(Exception ex);

        /// <summary>
        /// Write a warning level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        void Warning(string format, object arg0);

        /// <summary>
        /// Write a warning level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        /// <param name="arg1">argument</param>
        void Warning(string format, object arg0, object arg1);

        /// <summary>
        /// Write a warning level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="args">argument list</param>
        void Warning(string format, params object[] args);

        /// <summary>
        /// Write an error level message
        /// </summary>
        /// <param name="msg">message's text</param>
        void Error(string msg);

        /// <summary>
        /// Write an error level object
        /// </summary>
        /// <param name="obj">The object.</param>
        void Error(object obj);

        /// <summary>
        /// Error the specified ex.
        /// </summary>
        /// <param name="ex">The exception.</param>
        void Error(Exception ex);

        /// <summary>
        /// Write an error level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        void Error(string format, object arg0);

        /// <summary>
        /// Write an error level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="arg0">argument</param>
        /// <param name="arg1">argument</param>
        void Error(string format, object arg0, object arg1);

        /// <summary>
        /// Write an error level message
        /// </summary>
        /// <param name="format">format string</param>
        /// <param name="args">argument list</param>
        void Error(string format, params object[] args);
        #endregion

        /// <summary>
        /// Sets the severity.
        /// </summary>
        /// <param name="level">The level.</param>
		void SetSeverity(Severity level);
	}
}
