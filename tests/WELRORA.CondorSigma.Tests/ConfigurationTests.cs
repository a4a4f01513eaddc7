using System;
using System.IO;
using System.Linq;
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.Tests;
using Xunit;

namespace WELRORA.CondorSigma.Tests
{
    /// <summary>
    /// The PC configuration as the program keeps it: Context builds MachineParameters, which reads
    /// Config.xml (PCConfig), and PCConfig.Store saves it back to the file MachineParameters names.
    /// </summary>
    public class ConfigurationTests
    {
        private static string ConfigXml(string additionalPathInformation) =>
$@"<?xml version=""1.0"" encoding=""utf-8""?>
<PCConfig>
  <AdditionalPathInformation>{additionalPathInformation}</AdditionalPathInformation>
  <MEFAssembliesFixed>
    <MefAssemblyNameAndPath>
      <Name>WELRORA.Methods.MethodPull</Name>
      <RelativePath>mef_fixed\x64\Release\Methods\WELRORA.Methods.MethodPull.dll</RelativePath>
    </MefAssemblyNameAndPath>
  </MEFAssembliesFixed>
</PCConfig>";

        /// <summary>
        /// MachineParameters implements IMachineParameters, whose signatures hold WPF types, and Context takes
        /// the dialog owner from the WPF application: Mono can load neither.
        /// </summary>
        [WindowsOnlyFact]
        public void ContextBuildsMachineParametersFromConfigXmlAndItsConfigurationSavesAndLoads()
        {
            if (Application.Current == null)
                new Application();
            // Context reads, in the program folder, the file its first argument names, else Config.xml.
            string[] arguments = Environment.GetCommandLineArgs();
            string configFile = Path.Combine(Utils.BaseDir, arguments.Length > 1 ? arguments[1] : "Config.xml");
            Assert.True(!File.Exists(configFile) || File.ReadAllText(configFile).Contains("<PCConfig>"), "Not a configuration: " + configFile);
            File.WriteAllText(configFile, ConfigXml("AQID"));

            var machineParameters = (MachineParameters)Context.GetInstance().MachineParameters;

            Assert.Equal(configFile, machineParameters.ConfigFile);
            Assert.Equal(new byte[] { 1, 2, 3 }, machineParameters.Config.AdditionalPathInformation);
            Assert.Equal("WELRORA.Methods.MethodPull", machineParameters.Config.MEFAssembliesFixed.Single().Name);

            machineParameters.Config.AdditionalPathInformation = new byte[] { 4, 5 };
            machineParameters.SaveConfigurationFile();
            var saved = PCConfig.ReadFromFile(configFile, machineParameters.AutomaticBackupsDir, null);

            Assert.Equal(new byte[] { 4, 5 }, saved.AdditionalPathInformation);
            Assert.Equal(machineParameters.Config.MEFAssembliesFixed, saved.MEFAssembliesFixed);
        }

        [Fact]
        public void AnUnreadableConfigXmlIsReadFromTheMostRecentAutomaticBackup()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string backups = Directory.CreateDirectory(Path.Combine(folder, "AutomaticBackups")).FullName;
            try
            {
                File.WriteAllText(Path.Combine(folder, "Config.xml"), "<PCConfig>\n  <AdditionalPath");
                File.WriteAllText(Path.Combine(backups, "Config_older.xml"), ConfigXml("AQ=="));
                File.SetLastWriteTime(Path.Combine(backups, "Config_older.xml"), DateTime.Now.AddDays(-1));
                File.WriteAllText(Path.Combine(backups, "Config_newer.xml"), ConfigXml("AQID"));

                var config = PCConfig.ReadFromFile(Path.Combine(folder, "Config.xml"), backups, null);

                Assert.Equal(new byte[] { 1, 2, 3 }, config.AdditionalPathInformation);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// A configuration written without line breaks: the element read after each stored value is
        /// the next sibling or the enclosing end tag, which the reader must not skip.
        /// </summary>
        [Fact]
        public void AConfigXmlWithoutWhitespaceReadsEveryPartAfterAStoredValue()
        {
            string placement = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("0,0,640,480;Normal;False"));
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            try
            {
                File.WriteAllText(file, "<PCConfig><AdditionalPathInformation>AQID</AdditionalPathInformation>"
                    + "<CameraSpecificStorages><item><key><string>cam1</string></key><value><CameraSpecificStorage>"
                    + "<WindowPlacement>" + placement + "</WindowPlacement></CameraSpecificStorage></value></item></CameraSpecificStorages>"
                    + "<MEFAssembliesFixed><MefAssemblyNameAndPath><Name>WELRORA.Methods.MethodPull</Name>"
                    + "<RelativePath>mef_fixed\\Methods\\WELRORA.Methods.MethodPull.dll</RelativePath></MefAssemblyNameAndPath></MEFAssembliesFixed></PCConfig>");

                var config = PCConfig.ReadFromFile(file, null);

                Assert.Equal(new byte[] { 1, 2, 3 }, config.AdditionalPathInformation);
                Assert.Equal("cam1", Assert.Single(config.CameraSpecificStorages).Key);
                Assert.Equal("WELRORA.Methods.MethodPull", Assert.Single(config.MEFAssembliesFixed).Name);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The sensor settings kept in the configuration, written without indentation: each nested
        /// offset or position is directly followed by the next setting, which the reader must not skip.
        /// </summary>
        [Fact]
        public void SensorSettingsWrittenWithoutIndentationReadBackEverySetting()
        {
            var stored = new SensorSpecificStorage { NrOfTests = 5, AllowedNrOfTests = 1000, WarningMargin = 50 };
            stored.OffsetFromToolToCameraRight.x = 0.002;
            stored.UnloadPosition.Enabled = true;
            var xml = new System.Text.StringBuilder();
            using (var writer = System.Xml.XmlWriter.Create(xml, new System.Xml.XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("SensorSpecificStorage");
                stored.WriteXml(writer);
                writer.WriteEndElement();
            }

            var read = new SensorSpecificStorage();
            using (var reader = System.Xml.XmlReader.Create(new StringReader(xml.ToString())))
            {
                reader.MoveToContent();
                read.ReadXml(reader);
            }

            Assert.Equal(stored, read);
        }
    }
}
