/*
 * Gives tests a main logger that records only errors. Intercept lets each intercepted call proceed
 * unchanged, and RecordingLogger drops information, warning and debug messages while adding each
 * error to a BlockingCollection the tests read.
 */
using System.Collections.Concurrent;
using Castle.DynamicProxy;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.NLogBase.Base;

namespace WELRORA.MaterialHandling.Tests
{
    /// <summary>A main logger that keeps its error entries, so the tests can see what was reported.</summary>
    internal sealed class TestLog : IMainLoggerInterceptor
    {
        private readonly RecordingLogger _logger = new RecordingLogger();

        public BlockingCollection<string> Errors => _logger.Errors;

        public LogNLogBase Logger => _logger;

        public void Intercept(IInvocation invocation) => invocation.Proceed();

        private sealed class RecordingLogger : LogNLogBase
        {
            /// <summary>
            /// A BlockingCollection can be added to and read from different threads, so errors
            /// logged off the test thread can still be seen here.
            /// </summary>
            public readonly BlockingCollection<string> Errors = new BlockingCollection<string>();

            public override void Information(string message) { }
            public override void Warning(string message) { }
            public override void Debug(string message) { }
            public override void Error(string message) => Errors.Add(message);
        }
    }
}
