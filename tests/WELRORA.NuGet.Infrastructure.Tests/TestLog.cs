using System;
using System.IO;
using NLog;
using NLog.Config;
using WELRORA.NuGet.NLogBase.Loggers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WELRORA.NuGet.Infrastructure.Tests
{
    /// <summary>
    /// NLog's configuration is process wide: each test starts its own log file in the temp folder.
    /// </summary>
    internal static class TestLog
    {
        internal static string Start()
        {
            var path = Path.Combine(Path.GetTempPath(), "welrora-nuget-tests-" + Guid.NewGuid().ToString("N") + ".log");
            LogManager.Configuration = null;
            new NLogFileLogger(path, false);
            return path;
        }

        /// <summary>
        /// An empty configuration: the loggers keep it and write nothing.
        /// </summary>
        internal static void Off()
        {
            LogManager.Configuration = new LoggingConfiguration();
        }

        internal static string Read(string path)
        {
            LogManager.Flush();
            var text = File.ReadAllText(path);
            File.Delete(path);
            return text;
        }
    }
}
