/*
 * TestLog.Start points NLog at a new temp file; an NLogFileLogger made afterwards writes there,
 * and each entry shows its level between bars before the message.
 */
using WELRORA.NuGet.NLogBase.Loggers;
using Xunit;

namespace WELRORA.NuGet.Infrastructure.Tests
{
    public class NLogFileLoggerTests
    {
        [Fact]
        public void Writes_entries_with_their_levels_to_the_configured_file()
        {
            var path = TestLog.Start();
            var logger = new NLogFileLogger();

            logger.Information("door closed");
            logger.Error("axis fault");

            var text = TestLog.Read(path);
            Assert.Contains("|INFO|door closed", text);
            Assert.Contains("|ERROR|axis fault", text);
        }
    }
}
