namespace PRIDALIN.Core.IO
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using System.Collections.Generic;
    using System.Linq;
    using Extensions;

    /// <summary>
    /// Defines a logging message handler that writes to a text file (file sink).
    /// </summary>
    public class LoggingFileHandler : ILoggingSink, ILoggingHandler
    {
        // handler identifier for the configuration string
        /// <summary>
        /// Identifier used for configuration of this LoggingHandler
        /// </summary>
        public const string HandlerTypeName = "FILE";

        /// <summary>
        /// Identifier used to set the logfile path.
        /// </summary>
        public const string FilePathIdentifier = "FilePath";

        /// <summary>
        /// Identifier used to set the logfile's extension.
        /// </summary>
        public const string FileExtensionIdentifier = "FileExtension";

        /// <summary>
        /// Identifier used to set the logfile's maximum size.
        /// </summary>
        public const string FileSizeIdentifier = "FileSize";

        /// <summary>
        /// Identifier used to set the amount of rotated (historical) logfiles.
        /// </summary>
        public const string MaxCountIdentifier = "MaxCount";

        /// <summary>
        /// Identifier used to set the format of timestamps within the logfile.
        /// </summary>
        public const string TimeFormatIdentifier = "TimeFormat";

        /// <summary>
        /// Identifier used to set the maximum age of rotated (historical) logfiles.
        /// </summary>
        public const string MaxAgeIdentifier = "MaxAge";

        /// <summary>
        /// Identifier used to set file's encoding.
        /// </summary>
        public const string FileEncodingIdentifier = "Encoding";

        /// <summary>
        /// Identifier used to set the pattern used to determine rotation target file names.
        /// </summary>
        public const string RotationFormatIdentifier = "RotationFormat";

        /// <summary>
        /// Identifier used to set LoggingFileHandler behavior regarding newlines.
        /// </summary>
        public const string RemoveNewlineIdentifier = "RemoveNewline";

        /// <summary>
        /// Identifier to set the behavior regarding releasing the logfile handle.
        /// </summary>
        public const string CloseFileAfterFlushIdentifier = "ReleaseFileAfterFlush";

        /// <summary>
        /// Identifier used to set the time based logfile rotation strategy: On which intervals should we switch to a new file?
        /// </summary>
        public const string NewFilePatternIdentifier = "NewFilePattern";

        /// <summary>
        /// Defines the mutex for synchronizing accesses to thread-unsafe methods.
        /// </summary>
        private readonly object mutex = new object();

        /// <summary>
        /// Defines the logfile rotation calculator for determining new filenames based
        /// on timestamps.
        /// </summary>
        private readonly TimeRotationCalculator rotationCalculator = new TimeRotationCalculator();

        /// <summary>
        /// Defines the time when we should start a new log rotation.
        /// </summary>
        private DateTime nextTimeRotation = DateTime.MaxValue;

        /// <summary>
        /// Stays open between flushes unless ReleaseFileAfterFlush is set; null means the next
        /// flush must reopen it and re-detect its encoding.
        /// </summary>
        private System.IO.FileStream logfile = null;

        /// <summary>
        /// Defines a map of placeholders that may be used in file paths.
        /// <para>
        /// The first string is the match string, the Func(DateTime, string) is a function that will replace the given string with another,
        /// based on information from the given DateTime.
        /// </para>
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, System.Func<DateTime, string>> DatePlaceHolders = new System.Collections.Generic.Dictionary<string, Func<DateTime, string>>
        {
            { "{year}", dateTime => dateTime.Year.ToString() },
            { "{month}", dateTime => dateTime.Month.ToString("D2") },
            { "{day}", dateTime => dateTime.Day.ToString("D2") }
        };

        /// <summary>
        /// The logfile configuration.
        /// </summary>
        private LoggingFileHandlerConfigurator configurator = new LoggingFileHandlerConfigurator();

        /// <summary>
        /// Gets the string representing the log file's path, name and extension. May be empty.
        /// </summary>
        internal string LogFileName
        {
            // Null means the name must be rebuilt from the configuration; CheckNameCache fills it,
            // and rotation resets it to null.
            get;
            private set;
        }

        /// <summary>
        /// Gets the string representing the lock file's path, name and extension. May be empty.
        /// </summary>
        internal string LockFileName
        {
            // Built once from the configured path cut at the first date placeholder, so the lock
            // file's name does not change when the date changes.
            get;
            private set;
        }

        /// <summary>
        /// Configures the logger instance by using the given configuration string.
        /// </summary>
        /// <param name="configuration">configuration setting for this logger's logging behavior</param>
        /// <returns>
        /// <c>true</c> if the provided configuration is valid for this logging handler,
        /// <c>false</c> otherwise.
        /// </returns>
        public bool Configure(string configuration)
        {
            return SetConfiguration(configuration);
        }

        /// <summary>
        /// Sets the File sink configuration.
        /// </summary>
        /// <param name="configuration">The configuration as string.</param>
        /// <returns></returns>
        public bool SetConfiguration(string configuration)
        {
            // Clearing both cached names first makes CheckFilePermissions below rebuild them from
            // the new configuration.
            LockFileName = LogFileName = null;
            if (logfile != null)
            {
                logfile.Dispose();
                logfile = null;
            }

            configurator = LoggingFileHandlerConfigurator.Parse(configuration);
            rotationCalculator.NewFilePattern = configurator.NewFilePattern;
            // Measured from now, so a time pattern takes effect from the moment of configuration
            // rather than from the age of an existing file.
            nextTimeRotation = rotationCalculator.GetNextRotation(DateTime.Now);
            return CheckFilePermissions();
        }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <returns>Returns the configuration as configuration string.</returns>
        public string GetConfiguration()
        {
            return configurator.ToString();
        }

        /// <summary>
        /// Flushes the specified logger.
        /// </summary>
        /// <param name="messages">Messages to write by this handler</param>
        /// <param name="forceFlush">Required for 'flushing' the stream buffer back to the output stream..If true, the flush will be done immediately, even if the buffer is not full or aged.
        ///   Default is false; the flush will not be done immediately.</param>
        public void FlushMessages(Queue<LoggingMessageItem> messages, bool forceFlush)
        {
            if (messages.Count == 0)
            {
                return;
            }

            // The lock and log names must be resolved before the lock file is opened below.
            CheckNameCache();

            FileStream lockfile = null;

            try
            {
                // create or open lockfile
                {
                    // With forceFlush the loop makes up to 100 attempts 100 ms apart, so it waits
                    // about ten seconds at most; without it, it makes one attempt.
                    var lockfileTries = 0;
                    while (true)
                    {
                        try
                        {
                            // FileShare.None makes the lock exclusive, so only one process at a
                            // time holds it and writes to the shared log.
                            lockfile = new FileStream(this.LockFileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
                            break;
                        }
                        catch (UnauthorizedAccessException)
                        {
                            // A permission failure that the rights check still allows is retried;
                            // one the check denies gives up, leaving the messages queued.
                            if (!CheckFilePermissions())
                            {
                                return;
                            }
                        }
                        catch (DirectoryNotFoundException)
                        {
                            // create subdirectories if needed
                            if (!CreateDirectory(Path.GetDirectoryName(LockFileName)))
                            {
                                return;
                            }

                            // Retries the open once the directory exists; if creating it fails,
                            // the method returns instead.
                            continue;
                        }
                        catch (IOException)
                        {
                            // The lock is held elsewhere; the code below decides whether to try again
                        }
                        catch (Exception)
                        {
                            // Cannot create or open lock file, give up
                            return;
                        }

                        // This is a try-again and try-later operation
                        if (!forceFlush)
                        {
                            // Exit regularly
                            break;
                        }

                        lockfileTries++;
                        if (lockfileTries >= 100)
                        {
                            // Something else is wrong
                            return;
                        }

                        Thread.Sleep(100);
                    }

                    // Without forceFlush a failed attempt leaves lockfile null, and the queue is
                    // kept for a later flush.
                    if (lockfile == null)
                    {
                        // was unable to create lockfile
                        return;
                    }
                }

                var encoding = configurator.FileEncoding;
                // Reuses a stream left open by an earlier flush; only a null stream is reopened
                // here.
                while (logfile == null)
                {
                    try
                    {
                        // create directories
                        try
                        {
                            // FileShare.Read lets other readers view the log while this process
                            // writes to it.
                            logfile = new FileStream(LogFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                        }
                        catch (DirectoryNotFoundException)
                        {
                            // create subdirectories if needed
                            if (!CreateDirectory(Path.GetDirectoryName(LogFileName)))
                            {
                                return;
                            }

                            // Loops back to reopen the file after its directory has been created.
                            continue;
                        }

                        try
                        {
                            // detect encoding on existing files from their BOM if present
                            if (logfile.Length > 2)
                            {
                                // An existing file keeps the encoding its byte-order mark shows,
                                // so appended text matches the bytes already there.
                                var headerBytes = new byte[4];
                                var readHeaderBytes = logfile.Read(headerBytes, 0, 4);
                                if (readHeaderBytes >= 2)
                                {
                                    encoding = Core.Encoder.EncodingDetector.Detect(headerBytes) ?? encoding;
                                }
                            }
                            else
                            {
                                // write file's preamble @ position 0 in new stream
                                var preamble = encoding.GetPreamble();
                                // Only a new or near-empty file gets the preamble, so a byte-order
                                // mark is never written in the middle of a file.
                                if (preamble.Length > 0)
                                {
                                    logfile.Write(preamble, 0, preamble.Length);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // We failed to read the file... continue with our default encoding
                            encoding = configurator.FileEncoding;
                        }

                        // append new data
                        logfile.Seek(0, SeekOrigin.End);

                        // The stream is open and positioned at its end.
                        break;
                    }
                    catch (Exception)
                    {
                        // Cannot create or open file, give up
                        return;
                    }
                }

                // Each item is dequeued before it is written; if writing fails it is put back at
                // the front, so the queue order is kept.
                while (messages.Count > 0)
                {
                    LoggingMessageItem item = messages.Dequeue();

                    // Items with a null message are dropped without writing anything.
                    if (item.Message != null)
                    {
                        // A format ending in Z marks UTC, so the local timestamp is converted
                        // before formatting.
                        var timestamp = configurator.TimeFormat.EndsWith("Z")
                            ? item.Timestamp.ToUniversalTime().ToString(configurator.TimeFormat)
                            : item.Timestamp.ToString(configurator.TimeFormat);
                        var severity = LoggingSeverityExtension.ToString(item.Severity);
                        var temp = new StringBuilder();
                        // Columns are tab-separated: timestamp, severity, module, then an optional
                        // identifier.
                        temp.AppendFormat("{0}\t{1}\t{2}\t", timestamp, severity, item.Module);
                        if (!string.IsNullOrEmpty(item.Identifier))
                        {
                            temp.AppendFormat("{0}\t", item.Identifier);
                        }

                        if (item.Parameters == null || item.Parameters.Length == 0)
                        {
                            temp.Append(item.Message);
                        }
                        else
                        {
                            // A message whose placeholders do not match its parameters is logged
                            // as an error line instead of throwing, so the rest of the batch is
                            // still written.
                            try
                            {
                                temp.AppendFormat(item.Message, item.Parameters);
                            }
                            catch (Exception e)
                            {
                                temp.AppendFormat("exception while formating message <{0}> ({1} parameters): {2}", item.Message, item.Parameters.Length, e.Message);
                            }
                        }

                        if (item.Exception != null)
                        {
                            // With RemoveNewline set, " - " takes the place of the break so the
                            // exception stays on the same line.
                            temp.Append(configurator.RemoveNewline ? " - " : Environment.NewLine);
                            var exceptionMessage = LoggingFormatter.FormatException(item.Exception);
                            temp.Append(exceptionMessage);
                        }

                        if (configurator.RemoveNewline)
                        {
                            // Strips line breaks that come from the message and the exception
                            // text; the single line terminator is added after this.
                            temp.Replace("\n", string.Empty);
                            temp.Replace("\r", string.Empty);
                        }

                        // The terminator is appended after the stripping, so every record still
                        // ends with one line break.
                        temp.Append(Environment.NewLine);

                        // temp.Length counts characters, not encoded bytes, so the size test is
                        // approximate; for UTF-16 each character takes 2 bytes.
                        var length = (ulong)logfile.Length;
                        // A record rotates the file when its timestamp reaches the next time
                        // boundary, or when adding it would push the file past MaxSize (0 turns
                        // the size limit off).
                        if (item.Timestamp >= nextTimeRotation ||
                            (configurator.MaxSize > 0 && length + (uint)temp.Length > configurator.MaxSize))
                        {
                            try
                            {
                                // close current file
                                logfile.Close();
                                // The stream must be closed before RotateByDate can move the file.
                                logfile.Dispose();
                                logfile = null;

                                // move existing file
                                RotateByDate(item.Timestamp);
                                // RotateByDate cleared LogFileName, so this rebuilds it, and any
                                // date placeholders are filled in again from the current time.
                                CheckNameCache();

                                // create new logfile
                                logfile = new FileStream(LogFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                                // A rotated file always starts in the configured encoding,
                                // whatever encoding the previous file was found to have.
                                encoding = configurator.FileEncoding;

                                // write file's preamble @ position 0 in new stream
                                var preamble = encoding.GetPreamble();
                                if (preamble.Length > 0)
                                {
                                    logfile.Write(preamble, 0, preamble.Length);
                                }
                            }
                            catch (Exception)
                            {
                                // Puts the current item back at the head, in front of the items
                                // still waiting, so nothing is lost or reordered when this
                                // returns.
                                var list = messages.ToArray();
                                messages.Clear();
                                messages.Enqueue(item);
                                foreach (var m in list)
                                {
                                    messages.Enqueue(m);
                                }

                                // Returns with logfile possibly null; the next flush reopens the
                                // file.
                                return;
                            }

                            // The next time boundary is computed from this item's timestamp, not
                            // from the clock.
                            nextTimeRotation = rotationCalculator.GetNextRotation(item.Timestamp);
                        }

                        try
                        {
                            var bytes = encoding.GetBytes(temp.ToString());
                            logfile.Write(bytes, 0, bytes.Length);
                        }
                        catch (Exception)
                        {
                            // restore unflushed messages and exit
                            var list = messages.ToArray();
                            // Same head-of-queue restore as above, so the failed item is written
                            // first on the next flush.
                            messages.Clear();
                            messages.Enqueue(item);
                            foreach (var m in list)
                            {
                                messages.Enqueue(m);
                            }

                            return;
                        }
                    }
                }
            }
            finally
            {
                // The log stream is dealt with before the lock file is released, so the lock is
                // held until this process's writes are finished.
                if (logfile != null)
                {
                    try
                    {
                        // Releasing the file after each flush lets other processes and external
                        // tools open, move or rename it.
                        if (configurator.ReleaseFileAfterFlush)
                        {
                            logfile.Close();
                            logfile.Dispose();
                            logfile = null;
                        }
                        else
                        {
                            logfile.Flush();
                        }
                    }
                    catch (IOException)
                    {
                        // ignore but retry next time
                    }
                }

                if (lockfile != null)
                {
                    try
                    {
                        lockfile.Close();
                    }
                    catch (IOException)
                    {
                        // ignore but retry next time
                    }

                    try
                    {
                        // The lock file is deleted after closing so it does not stay on disk;
                        // failures are ignored because the exclusive open is what actually
                        // enforces the lock.
                        File.Delete(LockFileName);
                    }
                    catch (Exception)
                    {
                        // ignore but retry next time
                    }
                }
            }
        }

        /// <summary>
        /// Processes all PlaceHolders in <see cref="DatePlaceHolders"/> within the given file path,
        /// substituting them with static values.
        /// <para>
        /// After the method returns, the original string may still contain some placeholders
        /// that have no substitution candidate in <see cref="DatePlaceHolders"/>.
        /// </para>
        /// </summary>
        /// <param name="filePath">file path or file name to process</param>
        /// <param name="dateTime">the timestamp based on which the substitution will take place (if existing)</param>
        /// <returns>processed file path, with all placeholders substituted by substitution candidates</returns>
        internal static string ProcessPlaceHolders(string filePath, DateTime dateTime)
        {
            // Each key is replaced in turn, e.g. "log_{year}{month}" at 5 Mar 2024 becomes
            // "log_202403"; keys not in the map are left untouched.
            return DatePlaceHolders.Aggregate(filePath, (current, placeHolder) => current.Replace(placeHolder.Key, placeHolder.Value(dateTime)));
        }

        /// <summary>
        /// Cuts the given file path just before any placeholder.<br/>
        /// Useful for preparing directory creation.
        /// </summary>
        /// <param name="filePath">file path or name</param>
        /// <returns>The left part of the given file path/name, with all characters and directories higher up in the hierarchy</returns>
        internal static string CutFilePathToPlaceHolder(string filePath)
        {
            // The match ignores case, e.g. "C:\\logs\\{YEAR}\\app" is cut to "C:\\logs\\".
            var startOfPlaceHolder = filePath.IndexOfAny((IEnumerable<string>)DatePlaceHolders.Keys, StringComparison.InvariantCultureIgnoreCase);
            if (startOfPlaceHolder >= 0)
            {
                filePath = filePath.Substring(0, startOfPlaceHolder);
            }

            return filePath;
        }

        private static bool CreateDirectory(string directoryName)
        {
            try
            {
                // A null or empty name means there is no directory to create; false stops the
                // caller's retry loop.
                if (string.IsNullOrEmpty(directoryName))
                {
                    return false;
                }

                // create subdirectories if needed
                Directory.CreateDirectory(directoryName);
                return true;
            }
            catch (Exception)
            {
                // swallow silently - we will try again at a later time
                return false;
            }
        }

        /// <summary>
        /// Checks and maintains internal cache objects related to file names.
        /// </summary>
        internal void CheckNameCache()
        {
            // double-check lock pattern to prevent unnecessary locking 'overhead'
            if (this.LockFileName != null && this.LogFileName != null)
            {
                // Fast path without the lock; the null checks are repeated inside it because
                // another thread may fill the names in the meantime.
                return;
            }

            // ensure thread-safe operations
            lock (mutex)
            {
                // Rebuilt only when empty, so the lock name stays the same across rotations, which
                // clear only LogFileName.
                if (this.LockFileName == null)
                {
                    var filePath = configurator.FilePath;
                    if (string.IsNullOrEmpty(filePath))
                    {
                        filePath = configurator.DefaultFilePath;
                    }

                    // The file name comes from the full path, before it is cut, so it can still
                    // contain placeholder text.
                    var filename = Path.GetFileName(filePath);

                    filePath = CutFilePathToPlaceHolder(filePath);
                    filePath = Path.GetDirectoryName(filePath);
                    // For example FilePath "C:\\logs\\app" with extension "log" gives
                    // "C:\\logs\\.app.log.lock".
                    this.LockFileName = Path.Combine(filePath, "." + filename + "." + configurator.FileExtension + ".lock");
                }

                if (this.LogFileName == null)
                {
                    var filePath = configurator.FilePath;
                    if (string.IsNullOrEmpty(filePath))
                    {
                        filePath = configurator.DefaultFilePath;
                    }

                    // process place holders now, so we operate on a real filename internally
                    filePath = ProcessPlaceHolders(filePath, DateTime.Now);

                    // The extension is always appended, so FilePath should not include one.
                    this.LogFileName = filePath + "." + configurator.FileExtension;
                }
            }
        }

        /// <summary>
        /// Checks whether the configured file (or directory, for new files) has rw attributes,
        /// and attempts to resolve parent directories in case the directory has not been found
        /// </summary>
        /// <returns/>
        internal bool CheckFilePermissions()
        {
            CheckNameCache();

            // Fails when no usable path could be built from either the configuration or the
            // default.
            if (string.IsNullOrEmpty(LockFileName) || string.IsNullOrEmpty(LogFileName))
            {
                return false;
            }

            var path = LockFileName;
            // Relative paths are made absolute because Path.GetDirectoryName would otherwise stop
            // at an empty string before reaching an existing folder.
            if (!Path.IsPathRooted(path))
            {
                // make path absolute
                path = Path.Combine(Environment.CurrentDirectory, path);
            }

            if (!CheckFilePermissions(path))
            {
                return false;
            }

            path = LogFileName;
            if (!Path.IsPathRooted(path))
            {
                // make path absolute
                path = Path.Combine(Environment.CurrentDirectory, path);
            }

            return CheckFilePermissions(path);
        }

        /// <summary>
        /// Works out the effective rights of the current Windows user from the file's ACL, or, when
        /// the file does not exist yet, from the nearest existing parent directory.
        /// </summary>
        internal static bool CheckFilePermissions(string path)
        {
            FileSystemRights fileSystemRights;
            AuthorizationRuleCollection accessRules;
            try
            {
                if (!File.Exists(path))
                {
                    // does not exist - check out the rights of the directory
                    path = Path.GetDirectoryName(path);
                    if (string.IsNullOrEmpty(path))
                    {
                        return false;
                    }

                    // Climbs to the nearest existing ancestor, because missing directories are
                    // created later, at write time.
                    while (!Directory.Exists(path))
                    {
                        // try one level up
                        path = Path.GetDirectoryName(path);
                        if (string.IsNullOrEmpty(path))
                        {
                            return false;
                        }
                    }

                    // Only AppendData is required on a directory, which is the right to create
                    // subdirectories.
                    fileSystemRights = FileSystemRights.AppendData;
                    accessRules = Directory.GetAccessControl(path).GetAccessRules(true /* explicit */, true /* inherited */, typeof(SecurityIdentifier));
                }
                else
                {
                    fileSystemRights = FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes | FileSystemRights.ReadAttributes | FileSystemRights.ReadPermissions;
                    accessRules = File.GetAccessControl(path).GetAccessRules(true /* explicit */, true /* inherited */, typeof(SecurityIdentifier));
                }
            }
            catch (Exception)
            {
                return false;
            }

            var windowsPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

            var allowedRightsList = (FileSystemRights)0;
            var deniedRightsList = (FileSystemRights)0;
            foreach (FileSystemAccessRule fileSyncAccessRules in accessRules)
            {
                // Skip writing into variable if "well known user" is not in our group
                if (fileSyncAccessRules.IdentityReference.Value.StartsWith("S-1-"))
                {
                    var securityIdentifier = new SecurityIdentifier(fileSyncAccessRules.IdentityReference.Value);
                    // Is this value related to our user?
                    if (!windowsPrincipal.IsInRole(securityIdentifier))
                    {
                        continue;
                    }
                }
                else if (!windowsPrincipal.IsInRole(fileSyncAccessRules.IdentityReference.Value))
                {
                    continue;
                }

                if (fileSyncAccessRules.AccessControlType == AccessControlType.Allow)
                {
                    allowedRightsList |= fileSyncAccessRules.FileSystemRights;
                }
                else
                {
                    deniedRightsList |= fileSyncAccessRules.FileSystemRights;
                }
            }

            // evaluate "access rules", which is (allowed | denied) ^ denied
            allowedRightsList = (allowedRightsList | deniedRightsList) ^ deniedRightsList;

            // Every required right must be present; a partial match fails.
            return (allowedRightsList & fileSystemRights) == fileSystemRights;
        }

        private void RotateByDate(DateTime referenceTime)
        {
            this.CheckNameCache();

            // store current file name
            var filepath = LogFileName;
            lock (mutex)
            {
                // invalidate the cached file name
                this.LogFileName = null;
            }

            // Tries up to 100 suffixes, e.g. app.20240305.120000.log, then
            // app.20240305.120000.1.log; if all fail the file stays in place.
            for (var i = 0; i < 100; i++)
            {
                // create new name for the existing file
                var rotationValue = referenceTime.ToString(configurator.RotateDateExtensionFormat);
                // GetFileNameWithoutExtension removes only the final extension, so the rotated
                // name keeps the base name and adds the date before the extension.
                var newFilepath = Path.Combine(Path.GetDirectoryName(filepath) ?? ".", Path.GetFileNameWithoutExtension(filepath) + "." + rotationValue + ".");
                if (i > 0)
                {
                    newFilepath += string.Format("{0}.", i);
                }

                newFilepath += configurator.FileExtension;

                // move currentn file to new name
                try
                {
                    File.Move(filepath, newFilepath);
                }
                catch (Exception)
                {
                    // file exists - next iteration
                    continue;
                }

                // ok, log rotation did work
                break;
            }

            // now, also delete older files as specified by the configuration
            var prefix = Path.GetFileNameWithoutExtension(filepath);
            // The search starts in the lock file's folder, which is the configured path cut before
            // any placeholder, so copies in dated subfolders are found too.
            var parentPath = Path.GetDirectoryName(LockFileName);
            if (string.IsNullOrEmpty(parentPath))
            {
                parentPath = ".";
            }

            var search = prefix + ".*." + configurator.FileExtension;
            // Searches recursively, which takes in copies spread over subdirectories created by
            // placeholders.
            var existing = Directory.GetFiles(parentPath, search, SearchOption.AllDirectories);
            var list = new SortedList<DateTime, string>();
            foreach (var existingFile in existing)
            {
                var fileTimestamp = File.GetLastWriteTime(existingFile);
                var age = referenceTime - fileTimestamp;
                // Copies older than MaxCopyAge days are deleted by comparing with the rotation
                // time; 0 turns the age limit off.
                if (configurator.MaxCopyAge > 0 && age.TotalDays > configurator.MaxCopyAge)
                {
                    try
                    {
                        File.Delete(existingFile);
                    }
                    catch (Exception)
                    {
                        // ignore
                    }
                }
                else
                {
                    // Keyed by last write time; two files with the same timestamp keep only the
                    // later one, so that file is not counted against the limit.
                    list[fileTimestamp] = existingFile;
                }
            }

            while (configurator.MaxCopyCount > 0 && list.Count > configurator.MaxCopyCount)
            {
                var oldestItem = list.GetEnumerator();
                if (!oldestItem.MoveNext())
                {
                    break;
                }

                var fileToDelete = oldestItem.Current;
                try
                {
                    File.Delete(fileToDelete.Value);
                }
                catch (Exception)
                {
                    // ignore
                }

                // The SortedList is in ascending time order, so index 0 is always the oldest copy.
                list.RemoveAt(0);
            }
        }
    }
}
