using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using NLog;
using NLog.Config;
using NLog.Targets;

// ReSharper disable once CheckNamespace
namespace WELRORA.NuGet.NLogBase.Loggers
{
	using WELRORA.NuGet.NLogBase.Base;

	/// <summary>
	/// Log messages to console and a log file.
	/// </summary>
	public class NLogFileLogger : LogNLogBase
	{
		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
		private const string DefaultLayout = "${date:format=yyyy-MM-dd-HH\\:mm\\:ss.fff}|${threadid}|${level:uppercase=true}|${message}";

		private bool _useTraceLogging;

		/// <summary>
		/// Initializes a new instance of the <see cref="NLogFileLogger" /> class.
		/// </summary>
		public NLogFileLogger()
		{
			// Runs before the configuration check, so the trace switch takes effect even when an
			// existing NLog configuration is kept.
			this.CheckForTraceLogging();

			// if we haven't got a configuration for the logger, use defaults
			if (LogManager.Configuration is null)
			{
				var config = new LoggingConfiguration();

				var appName = AppDomain.CurrentDomain.FriendlyName;
				// With cached=true the timestamp is fixed at first render, so one process writes a
				// single file, for example MyApp.exe_2024-01-05 10:22:33.1234.log.
				var logFileName = appName + "_${longdate:cached=true}.log";
				var logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "WELRORA", appName, "Logs", logFileName);

				var fileTarget = new FileTarget("logfile")
				{
					FileName = logPath,
					Layout = DefaultLayout,
					KeepFileOpen = true,
					Encoding = Encoding.UTF8
				};

				var consoleTarget = new ConsoleTarget("logconsole");

				config.AddRule(LogLevel.Warn, LogLevel.Fatal, consoleTarget, "*");

				// The final flag stops further rule evaluation for matched events, so Info to
				// Fatal events reach the file through this rule only; the console rule runs first,
				// so warnings and errors still reach the console.
				config.AddRule(LogLevel.Info, LogLevel.Fatal, fileTarget, "*", true);
				// Debug is added as a separate single-level rule, so Trace events never reach the
				// file.
				config.AddRule(LogLevel.Debug, LogLevel.Debug, fileTarget, "*", true);

				LogManager.Configuration = config;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NLogFileLogger"/> class.
		/// </summary>
		/// <param name="fullFilePath">Full qualified name of the log file.</param>
		/// <param name="keepFileOpen">if set to <c>true</c> [keep file open].</param>
		/// <remarks>See http://nlog-project.org/wiki/File_target#Performance_tuning_for_file_targets_-_keepFileOpen_vs_concurrentWrites
		/// for details about concurrentWrites, keepFileOpen.</remarks>
		public NLogFileLogger(string fullFilePath, bool keepFileOpen)
		{
			this.CheckForTraceLogging();

			// if we haven't got a configuration for the logger, use defaults
			if (LogManager.Configuration is null)
			{
				var config = new LoggingConfiguration();

				var logFileName = fullFilePath;

				var fileTarget = new FileTarget("logfile")
				{
					FileName = logFileName,
					Layout = DefaultLayout,
					KeepFileOpen = keepFileOpen,
					Encoding = Encoding.UTF8
				};

				var consoleTarget = new ConsoleTarget("logconsole");

				config.AddRule(LogLevel.Warn, LogLevel.Fatal, consoleTarget, "*");

				config.AddRule(LogLevel.Info, LogLevel.Fatal, fileTarget, "*", true);
				config.AddRule(LogLevel.Debug, LogLevel.Debug, fileTarget, "*", true);

				LogManager.Configuration = config;
			}
		}

		private void CheckForTraceLogging()
		{
			var section = ConfigurationManager.GetSection("system.diagnostics") as ConfigurationSection;
			// machine.config declares the section, so GetSection never returns null: only a section
			// present in the configuration files switches every message to Trace; its contents are
			// not read.
			this._useTraceLogging = section?.ElementInformation.IsPresent == true;
		}

		/// <summary>
		/// Sends informational messages.
		/// </summary>
		/// <param name="message">The message.</param>
		public override void Information(string message)
		{
			// The lock belongs to this instance, so two logger instances can still write at the
			// same time.
			lock (LockObject)
			{
				if (this._useTraceLogging)
				{
					this.TraceLog(message, LogLevel.Info);
					return;
				}

				Logger.Info(message);
			}
		}

		/// <summary>
		/// Sends warnings to the console and the log file.
		/// </summary>
		/// <param name="message">The message.</param>
		public override void Warning(string message)
		{
			lock (LockObject)
			{
				if (this._useTraceLogging)
				{
					this.TraceLog(message, LogLevel.Warn);
					return;
				}

				Logger.Warn(message);
			}
		}

		/// <summary>
		/// Sends debug messages to the console and log file.
		/// </summary>
		/// <param name="message">The message.</param>
		public override void Debug(string message)
		{
			lock (LockObject)
			{
				if (this._useTraceLogging)
				{
					this.TraceLog(message, LogLevel.Debug);
					return;
				}

				Logger.Debug(message);
			}
		}

		/// <summary>
		/// Sends error messages to the console and log file.
		/// </summary>
		/// <param name="message">The message.</param>
		public override void Error(string message)
		{
			lock (LockObject)
			{
				if (this._useTraceLogging)
				{
					this.TraceLog(message, LogLevel.Error);
					return;
				}

				Logger.Error(message);
			}
		}

		private void TraceLog(string message, LogLevel level)
		{
			// Mirrors DefaultLayout so trace output has the same date, thread and level fields as
			// the file.
			var time = DateTime.Now.ToString("yyyy-MM-dd-HH\\:mm\\:ss.fff", CultureInfo.InvariantCulture);
			var threadId = Thread.CurrentThread.ManagedThreadId;
			var levelString = level.ToString().ToUpper();
			Trace.WriteLine($"{time}|{threadId}|{levelString}|{message}");
		}
	}
}
