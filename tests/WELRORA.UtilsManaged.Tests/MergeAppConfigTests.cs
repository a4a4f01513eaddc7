/*
 * Runs the MergeAppConfig tool's entry point in-process against config files written to a
 * temporary directory, which is created per test instance and removed by Dispose. The tests check
 * that the source's connection strings replace the target's while the rest of the target stays.
 * They also check that a single argument, or a source without connection strings, leaves the
 * target byte for byte as it was. The usage text is read from the newest file in
 * Utils.LogDirectory.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xunit;

namespace WELRORA.UtilsManaged.Tests
{
    public class MergeAppConfigTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own GUID-named folder and
        /// tests never share files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public MergeAppConfigTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static void RunMain(params string[] args)
        {
            // Program and its Main are not public, so they are reached by reflection through an
            // exception type in the same assembly.
            var program = typeof(MergeAppConfig.MergeAppConfigException).Assembly.GetType("MergeAppConfig.Program");
            program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        string Write(string name, string connectionStrings)
        {
            var path = Path.Combine(dir, name);
            // Every file gets one appSettings entry k=v, so tests can check that content outside
            // connectionStrings survives the merge.
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><connectionStrings>" + connectionStrings + "</connectionStrings><appSettings><add key=\"k\" value=\"v\" /></appSettings></configuration>");
            return path;
        }

        [Fact]
        public void CopiesTheConnectionStringsIntoTheTarget()
        {
            var source = Write("source.config", "<add name=\"Db\" connectionString=\"Data Source=here\" />");
            var target = Write("target.config", "<add name=\"Old\" connectionString=\"old\" />");

            RunMain(source, target);

            var doc = new XmlDocument();
            doc.Load(target);
            var added = doc.SelectNodes("//configuration/connectionStrings/add").Cast<XmlElement>().ToList();
            // Old is gone and Db is the only entry, so connection strings are replaced, not
            // appended.
            Assert.Equal("Db", Assert.Single(added).GetAttribute("name"));
            Assert.Equal("v", ((XmlElement)doc.SelectSingleNode("//appSettings/add")).GetAttribute("value"));
        }

        [Fact]
        public void WithOneArgumentReportsItsUsageAndChangesNothing()
        {
            var target = Write("target.config", "<add name=\"Old\" connectionString=\"old\" />");
            var before = File.ReadAllText(target);

            RunMain(target);

            Assert.Equal(before, File.ReadAllText(target));
            // The most recently written .log file is the one searched for the usage text.
            var log = Directory.GetFiles(Utils.LogDirectory, "*.log").OrderBy(File.GetLastWriteTimeUtc).Last();
            Assert.Contains("Usage: ", ReadShared(log));
        }

        [Fact]
        public void ASourceWithoutConnectionStringsLeavesTheTargetUntouched()
        {
            var source = Path.Combine(dir, "empty.config");
            File.WriteAllText(source, "<configuration />");
            var target = Write("target.config", "<add name=\"Old\" connectionString=\"old\" />");
            var before = File.ReadAllText(target);

            RunMain(source, target);

            Assert.Equal(before, File.ReadAllText(target));
        }

        internal static string ReadShared(string path)
        {
            // FileShare.ReadWrite lets the log be read while the logger may still hold it open for
            // writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
