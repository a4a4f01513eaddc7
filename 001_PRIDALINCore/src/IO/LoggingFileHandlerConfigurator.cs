namespace PRIDALIN.Core.IO
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Text;
    using System.ComponentModel;

    /// <summary>
    /// Configuration store for <see cref="LoggingFileHandler"/>
    /// </summary>
    public class LoggingFileHandlerConfigurator
    {
        internal const string DefaultFileExtension = "log";
        /// <summary>
        /// 10 MiB = 10,485,760 bytes.
        /// </summary>
        internal const ulong DefaultMaxSize = 10 * 1024 * 1024;
        /// <summary>
        /// Encoding.GetEncoding("Unicode") gives UTF-16 little-endian, so a new file starts with a
        /// 2-byte byte-order mark.
        /// </summary>
        internal const string DefaultFileEncodingName = "Unicode";
        internal const string DefaultTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
        internal const uint DefaultMaxCopyCount = 10;
        internal const uint DefaultMaxCopyAge = 30;
        internal const string DefaultRotateDateExtensionFormat = "yyyyMMdd.HHmmss";
        internal const bool DefaultRemoveNewline = false;
        internal const bool DefaultReleaseFileAfterFlush = true;
        internal const NewFilePattern DefaultNewFilePattern = NewFilePattern.None;

        internal string DefaultFilePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingFileHandlerConfigurator"/> class.
        /// <para>
        /// Constructor for configuration with default parameters.
        /// </para>
        /// </summary>
        public LoggingFileHandlerConfigurator()
        {
            // GetEntryAssembly returns null when the process was not started from a managed
            // executable, for example when hosted.
            var executingAssembly = Assembly.GetEntryAssembly();
            if (executingAssembly != null)
            {
                this.DefaultFilePath = executingAssembly.Location;
                // Tests whether a file next to the executable could be created, using a name that
                // does not exist; without access the default falls back to application data.
                if (!LoggingFileHandler.CheckFilePermissions(this.DefaultFilePath + ".testextension"))
                {
                    this.DefaultFilePath = string.Empty;
                }
            }

            // default was not accessible -> look for anything
            if (string.IsNullOrEmpty(this.DefaultFilePath))
            {
                // Falls back to the roaming application-data folder, named after the process, e.g.
                // "...\\AppData\\Roaming\\MyApp".
                this.DefaultFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\";
                var temp = Process.GetCurrentProcess();
                this.DefaultFilePath += string.IsNullOrEmpty(temp.ProcessName) ? "LogFile" : temp.ProcessName;
            }

            this.FilePath = this.DefaultFilePath;
            this.FileExtension = DefaultFileExtension;
            this.MaxSize = DefaultMaxSize;
            this.FileEncoding = Encoding.GetEncoding(DefaultFileEncodingName);
            this.TimeFormat = DefaultTimeFormat;
            this.MaxCopyCount = DefaultMaxCopyCount;
            this.MaxCopyAge = DefaultMaxCopyAge;
            this.RotateDateExtensionFormat = DefaultRotateDateExtensionFormat;
            this.RemoveNewline = DefaultRemoveNewline;
            this.ReleaseFileAfterFlush = DefaultReleaseFileAfterFlush;
            this.NewFilePattern = DefaultNewFilePattern;
        }

        /// <summary>
        /// Gets or sets the path of the destination file.
        /// </summary>
        /// <value>
        /// The file path.
        /// </value>
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the destination file extension.
        /// </summary>
        /// <value>
        /// The file extension.
        /// </value>
        [DefaultValue(DefaultFileExtension)]
        public string FileExtension { get; set; }

        /// <summary>
        /// Gets or sets the encoding of the logfile
        /// </summary>
        [DefaultValue(DefaultFileEncodingName)]
        public Encoding FileEncoding { get; set; }

        /// <summary>
        /// Gets or sets maximum size of the logfile. Will start new log rotation if file grows larger.
        /// </summary>
        /// <value>
        /// Maximum size of the log file (in bytes; 0 for unlimited).
        /// </value>
        [DefaultValue(DefaultMaxSize)]
        public ulong MaxSize { get; set; }

        /// <summary>
        /// Gets or sets the timestamp format of the logfile
        /// </summary>
        [DefaultValue(DefaultTimeFormat)]
        public string TimeFormat { get; set; }

        /// <summary>
        /// Gets or sets the max. number of rotated (historical) logfiles.
        /// </summary>
        /// <value>
        /// The max amount of copies (0 for infinite).
        /// </value>
        [DefaultValue(DefaultMaxCopyCount)]
        public uint MaxCopyCount { get; set; }

        /// <summary>
        /// Gets or sets the max. age of rotated (historical) logfiles.
        /// </summary>
        /// <value>
        /// The max age of backup files in days (0 for infinite).
        /// </value>
        [DefaultValue(DefaultMaxCopyAge)]
        public uint MaxCopyAge { get; set; }

        /// <summary>
        /// Gets or sets the date format in which the logfile rotates.
        /// </summary>
        [DefaultValue(DefaultRotateDateExtensionFormat)]
        public string RotateDateExtensionFormat { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this handler removes any "\n" and "\r" characters from logged lines: LoggerName=FILE:RemoveNewline=true
        /// </summary>
        [DefaultValue(DefaultRemoveNewline)]
        public bool RemoveNewline { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this handler should release the logfile after each successful flush,
        /// allowing reading or platform-dependent moving/renaming of the opened file outside of this logger.
        /// <para>
        /// Required for configuration: "LoggerName=FILE:ReleaseFileAfterFlush=false"
        /// </para>
        /// </summary>
        [DefaultValue(DefaultReleaseFileAfterFlush)]
        public bool ReleaseFileAfterFlush { get; set; }

        /// <summary>
        /// Gets or sets the pattern used for switching to a new log-file on a time based approach.
        /// </summary>
        [DefaultValue(DefaultNewFilePattern)]
        public NewFilePattern NewFilePattern { get; set; }

        /// <summary>
        /// Parses a provided configuration string and returns a configurator for the <see cref="LoggingFileHandler"/>.
        /// </summary>
        /// <param name="configuration">The configuration string</param>
        /// <returns>An instance of <see cref="LoggingFileHandlerConfigurator"/> containing the parsed configuration string.</returns>
        public static LoggingFileHandlerConfigurator Parse(string configuration)
        {
            // The "FILE:" prefix may be left out; a null configuration throws here.
            if (configuration.Length >= 5 && configuration.Substring(0, 5) == "FILE:")
            {
                configuration = configuration.Substring(5);
            }

            var configurator = new LoggingFileHandlerConfigurator();
            // An entry such as "FilePath=x;MaxCount=5" splits into key/value pairs; unknown keys
            // are ignored.
            var parser = configuration.Split(";".ToCharArray());
            for (var i = 0; i < parser.Length; i++)
            {
                var item = parser[i];
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }

                // Values may not contain "=", because only pair[1] is used and anything after a
                // second "=" is lost.
                var pair = item.Split("=".ToCharArray());
                // Only the first entry may be a bare path with no key, e.g.
                // "FILE:C:\\logs\\app;MaxCount=5".
                if (i == 0 && pair.Length == 1)
                {
                    configurator.FilePath = pair[0];
                }
                else if (pair[0] == LoggingFileHandler.FilePathIdentifier)
                {
                    // A key with no "=" after the first position makes pair[1] throw
                    // IndexOutOfRangeException.
                    configurator.FilePath = pair[1];
                }
                else if (pair[0] == LoggingFileHandler.FileExtensionIdentifier)
                {
                    configurator.FileExtension = pair[1];
                }
                else if (pair[0] == LoggingFileHandler.FileSizeIdentifier)
                {
                    configurator.SetFileMaxSize(pair[1]);
                }
                else if (pair[0] == LoggingFileHandler.FileEncodingIdentifier)
                {
                    configurator.SetEncoding(pair[1]);
                }
                else if (pair[0] == LoggingFileHandler.TimeFormatIdentifier)
                {
                    configurator.SetTimeFormat(pair[1]);
                }
                else if (pair[0] == LoggingFileHandler.MaxCountIdentifier)
                {
                    configurator.SetMaxCopyCount(pair[1]);
                }
                else if (pair[0] == LoggingFileHandler.MaxAgeIdentifier)
                {
                    configurator.SetMaxCopyAge(pair[1]);
                }
                else if (pair[0] == LoggingFileHandler.RotationFormatIdentifier)
                {
                    configurator.SetRotateDateExtensionFormat(pair[1]);
                }
                else if (pair[0] == LoggingFileHandler.RemoveNewlineIdentifier)
                {
                    configurator.SetRemoveNewline(pair[1]);
                }
                else if (pair[0] == LoggingFileHandler.CloseFileAfterFlushIdentifier)
                {
                    configurator.SetCloseFileAfterFlush(pair[1]);
                }
                else if (pair[0] == LoggingFileHandler.NewFilePatternIdentifier)
                {
                    configurator.SetNewFilePattern(pair[1]);
                }
            }

            return configurator;
        }

        /// <summary>
        /// Converts this configuration to a configuration string.
        /// </summary>
        /// <returns>The configuration string, holding only the values that differ from the defaults.</returns>
        public override string ToString()
        {
            var configuration = string.Empty;

            // EncodingName is a display name, so this test may not match DefaultFileEncodingName
            // even when the encoding is the default.
            if (this.FileEncoding != null && this.FileEncoding.EncodingName != DefaultFileEncodingName)
            {
                configuration += LoggingFileHandler.FileEncodingIdentifier + "=" + this.FileEncoding.WebName;
            }

            if (this.FilePath != this.DefaultFilePath)
            {
                configuration += ";" + LoggingFileHandler.FilePathIdentifier + "=" + this.FilePath;
            }

            if (this.FileExtension != DefaultFileExtension)
            {
                configuration += ";" + LoggingFileHandler.FileExtensionIdentifier + "=" + this.FileExtension;
            }

            if (this.MaxSize != DefaultMaxSize)
            {
                configuration += ";" + LoggingFileHandler.FileSizeIdentifier + "=";
                // Writes the largest exact unit: 20971520 becomes "20m", 1536 becomes "1536k" (not
                // whole MiB), and 1500 stays "1500".
                if ((this.MaxSize / (1024 * 1024)) * (1024 * 1024) == this.MaxSize)
                {
                    configuration += this.MaxSize / (1024 * 1024) + "m";
                }
                else if ((this.MaxSize / 1024) * 1024 == this.MaxSize)
                {
                    configuration += this.MaxSize / 1024 + "k";
                }
                else
                {
                    configuration += this.MaxSize;
                }
            }

            if (this.MaxCopyCount != DefaultMaxCopyCount)
            {
                configuration += ";" + LoggingFileHandler.MaxCountIdentifier + "=" + MaxCopyCount;
            }

            if (this.MaxCopyAge != DefaultMaxCopyAge)
            {
                configuration += ";" + LoggingFileHandler.MaxAgeIdentifier + "=" + MaxCopyAge;
            }

            if (this.RotateDateExtensionFormat != DefaultRotateDateExtensionFormat)
            {
                configuration += ";" + LoggingFileHandler.RotationFormatIdentifier + "=" + this.RotateDateExtensionFormat;
            }

            if (this.TimeFormat != DefaultTimeFormat)
            {
                configuration += ";" + LoggingFileHandler.TimeFormatIdentifier + "=" + this.TimeFormat;
            }

            if (this.RemoveNewline != DefaultRemoveNewline)
            {
                configuration += ";" + LoggingFileHandler.RemoveNewlineIdentifier + "=" + this.RemoveNewline.ToString();
            }

            if (this.ReleaseFileAfterFlush != DefaultReleaseFileAfterFlush)
            {
                configuration += ";" + LoggingFileHandler.CloseFileAfterFlushIdentifier + "=" + this.ReleaseFileAfterFlush.ToString();
            }

            if (this.NewFilePattern != DefaultNewFilePattern)
            {
                configuration += ";" + LoggingFileHandler.NewFilePatternIdentifier + "=" + this.NewFilePattern;
            }

            // Trimming removes the leading ";" left when the encoding entry is absent.
            return LoggingFileHandler.HandlerTypeName + ":" + configuration.Trim(";".ToCharArray());
        }

        /// <summary>
        /// Converts the configuration string to an <see cref="ILoggingMessages"/> object.
        /// </summary>
        /// <returns>A logger-object based on this configuration string.</returns>
        public ILoggingMessages ToLogger()
        {
            var logger = new LoggingCoordinator();
            logger.SetConfiguration(string.Empty, ToString());
            return logger;
        }

        private static string AdaptTimeFormatFromCpp(string input)
        {
            // Converts $-style format tokens, e.g. "$Y-$m-$d" becomes "yyyy-MM-dd"; "$M" (minutes)
            // and "$m" (month) are told apart by case.
            return input.Replace("$Y", "yyyy")
                .Replace("$m", "MM")
                .Replace("$d", "dd")
                .Replace("$H", "HH")
                .Replace("$M", "mm")
                .Replace("$S", "ss");
        }

        private void SetFileMaxSize(string sizeString)
        {
            sizeString = sizeString.Trim();
            // The k and m suffixes ignore case and mean 1024 and 1024*1024, e.g. "5m" is 5,242,880
            // bytes; a bad number throws FormatException.
            if (sizeString.EndsWith("k", StringComparison.InvariantCultureIgnoreCase))
            {
                MaxSize = Convert.ToUInt64(sizeString.Substring(0, sizeString.Length - 1)) * 1024;
                return;
            }

            if (sizeString.EndsWith("m", StringComparison.InvariantCultureIgnoreCase))
            {
                MaxSize = Convert.ToUInt64(sizeString.Substring(0, sizeString.Length - 1)) * 1024 * 1024;
                return;
            }

            MaxSize = Convert.ToUInt64(sizeString);
        }

        private void SetEncoding(string encodingName)
        {
            this.FileEncoding = Encoding.GetEncoding(encodingName);
        }

        private void SetTimeFormat(string timeFormat)
        {
            TimeFormat = AdaptTimeFormatFromCpp(timeFormat);
        }

        private void SetMaxCopyCount(string countString)
        {
            MaxCopyCount = Convert.ToUInt32(countString);
        }

        private void SetMaxCopyAge(string ageString)
        {
            MaxCopyAge = Convert.ToUInt32(ageString);
        }

        private void SetRotateDateExtensionFormat(string timeFormat)
        {
            RotateDateExtensionFormat = AdaptTimeFormatFromCpp(timeFormat);
        }

        private void SetRemoveNewline(string behavior)
        {
            RemoveNewline = Convert.ToBoolean(behavior);
        }

        private void SetCloseFileAfterFlush(string behavior)
        {
            ReleaseFileAfterFlush = Convert.ToBoolean(behavior);
        }

        private void SetNewFilePattern(string pattern)
        {
            // Unknown words leave the pattern unchanged, so time-based rotation stays at its
            // previous setting.
            var words = pattern.ToUpper();

            if (words == "YEAR")
            {
                this.NewFilePattern = NewFilePattern.Year;
            }
            else if (words == "MONTH")
            {
                this.NewFilePattern = NewFilePattern.Month;
            }
            else if (words == "WEEK")
            {
                this.NewFilePattern = NewFilePattern.Week;
            }
            else if (words == "DAY")
            {
                this.NewFilePattern = NewFilePattern.Day;
            }
            else if (words == "HOUR")
            {
                this.NewFilePattern = NewFilePattern.Hour;
            }
            else if (words == "MINUTE")
            {
                this.NewFilePattern = NewFilePattern.Minute;
            }
        }
    }
}
