using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using Xunit;

namespace WELRORA.SigmaOptions.Tests
{
    /// <summary>
    /// The options as the program gets them: 009 starts from the defaults and reads the XML the tester holds
    /// (stored there after the signed import). LockdownImpl does not load under Mono (ILockdown.ShowMessageBox
    /// takes a WPF Window), so the due-date rules are tested on the software packages, which share them.
    /// One class, since the tests share the file of the latest time seen.
    /// </summary>
    public class OptionsTests : IDisposable
    {
        public OptionsTests() => File.Delete(Utils.LatestTimeSeenFile);

        public void Dispose() => File.Delete(Utils.LatestTimeSeenFile);

        private static T ReadFromTester<T>(T options, string xml) where T : IXmlSerializable
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
                options.ReadXml(reader);
            return options;
        }

        private static FunctionalitySwImpl SwPackages(DateTime accuracyEnd, DateTime manualEnd) =>
            ReadFromTester(FunctionalitySwImpl.CreateDefaultAllOptions(),
                $"<FunctionalitySw><SerialNumber>S1</SerialNumber><EndTimeAdvancedAccuracyTuningPackage>{accuracyEnd:o}</EndTimeAdvancedAccuracyTuningPackage>" +
                $"<EndTimeManualAutomationPackage>{manualEnd:o}</EndTimeManualAutomationPackage><EndTimeFullAutomationPackage>{DateTime.MinValue:o}</EndTimeFullAutomationPackage></FunctionalitySw>");

        [Fact]
        public void PackageEndsAtItsDueDateAndMaxValueIsUnlimited()
        {
            var sw = SwPackages(DateTime.Now.AddDays(-1), DateTime.MaxValue);

            Assert.False(sw.AdvancedAccuracyTuningPackage);
            Assert.True(sw.ManualAutomationPackage);
            Assert.True(sw.Automation);
            Assert.False(sw.AutomationWithFiducialMarkRecognition);
            Assert.True(SwPackages(DateTime.Now.AddMonths(2), DateTime.MinValue).AdvancedAccuracyTuningPackage);
        }

        [Fact]
        public void ClockSetBackEndsEveryPackage()
        {
            var sw = SwPackages(DateTime.Now.AddMonths(2), DateTime.MaxValue);
            Assert.True(sw.AdvancedAccuracyTuningPackage);

            // The program has seen a later time than the clock shows now.
            File.WriteAllText(Utils.LatestTimeSeenFile, DateTime.UtcNow.AddDays(1).Ticks.ToString());

            Assert.False(sw.AdvancedAccuracyTuningPackage);
            Assert.False(sw.Automation);
        }

        [Fact]
        public void HardwarePackagesFromTesterSetForceAndSpeedLimits()
        {
            FunctionalityHwImpl Hw(uint bits) => ReadFromTester(FunctionalityHwImpl.CreateDefaultAllOptions(),
                $"<FunctionalityHw><SerialNumber>S1</SerialNumber><BackingStore>{bits}</BackingStore></FunctionalityHw>");

            var none = Hw(0);
            Assert.Equal(SiUnitsBase.FromKiloGramForce(100.0), none.MaxForceAllAxes);
            Assert.Equal(0.01, none.MaxSpeedAllAxes);
            Assert.False(none.HiAccuracy);

            var highForce = Hw(0x10 | 0x04 | 0x08);
            Assert.Equal(SiUnitsBase.FromKiloGramForce(1000.0), highForce.MaxForceAllAxes);
            Assert.Equal(0.95, highForce.MaxSpeedAllAxes);
            Assert.True(highForce.HiAccuracy);
        }
    }
}
