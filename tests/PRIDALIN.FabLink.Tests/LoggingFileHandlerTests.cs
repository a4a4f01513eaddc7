/*
 * Checks that a LoggingFileHandler with ReleaseFileAfterFlush=false writes to the new path once it
 * is configured again. One message is flushed under each configuration into a GUID-named temp
 * folder. Both logs are then read back, and the handler is expected to add ".log" to each
 * configured FilePath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRIDALIN.Core.IO;
using Xunit;

namespace PRIDALIN.FabLink.Tests
{
    public class LoggingFileHandlerTests
    {
        /// <summary>A handler that keeps its file open writes to the new path once it is configured anew.</summary>
        [Fact]
        public void ANewConfigurationMovesTheLogToTheNewFile()
        {
            // A folder of its own per run, deleted with its contents in the finally block.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // SetConfiguration's answer comes from a Windows ACL check, false under Mono; the
                // configuration is taken all the same.
                var handler = new LoggingFileHandler();
                handler.SetConfiguration("FilePath=" + Path.Combine(folder, "first") + ";ReleaseFileAfterFlush=false");
                handler.FlushMessages(new Queue<LoggingMessageItem>(new[] { new LoggingMessageItem { Module = "M", Message = "one" } }), true);

                handler.SetConfiguration("FilePath=" + Path.Combine(folder, "second") + ";ReleaseFileAfterFlush=false");
                handler.FlushMessages(new Queue<LoggingMessageItem>(new[] { new LoggingMessageItem { Module = "M", Message = "two" } }), true);

                Assert.Contains("one", Read(Path.Combine(folder, "first.log")));
                // "two" must not reach first.log, which shows the handler stopped writing to the
                // old file.
                Assert.DoesNotContain("two", Read(Path.Combine(folder, "first.log")));
                Assert.Contains("two", Read(Path.Combine(folder, "second.log")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        private static string Read(string path)
        {
            // A missing log reads as empty, so the Contains assertion fails instead of the read
            // throwing.
            if (!File.Exists(path))
            {
                return string.Empty;
            }

            // FileShare.ReadWrite lets the read succeed while the handler may still hold the file
            // open for writing.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
