/*
 * Each test builds its input in memory (XML written or given as text, filter coefficients, SPC
 * warnings, calibration points) and checks one rule through the public entry point of a shared
 * class. Reads start from a reader placed on the element the object owns. The database scheduler
 * is the only state shared beyond a single test, since it is a process-wide singleton.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.AutogradingSettings;
using Xunit;

namespace WELRORA.SharedClasses.Tests
{
    /// <summary>
    /// Stored settings written without indentation (no whitespace between elements) read back
    /// whole, and the filter, SPC, calibration and database-task rules give the results their
    /// definitions call for.
    /// </summary>
    public class StoredSettingsReadTests
    {
        [Fact]
        public void AutogradingSettingsWrittenWithoutIndentReadBackWhole()
        {
            // Every field is set away from its default, so a field lost on reading shows up as a
            // default value.
            var settings = new AutogradingSettings.AutogradingSettings { EnableAutograding = true, ResultCodeGroupNr = 4 };
            // Only classification 1 is enabled, which gives the pattern false, true, false, false
            // checked after reading.
            settings.AvailableClassifications[1].Enabled = true;
            settings.ResultcodeRulesDictionary[7] = new GradingRule
            {
                ResulcodeIndex = 7,
                GradingRulesDictionary = new Dictionary<int, string> { { 0, "Width->-10--" }, { 1, "And-Voids-=-0--" } }
            };
            settings.AutogradingResults.Add(new AutogradingResult { Discription = "AutogradingResult 1", Name = "Gold percentage" });
            settings.HalconScriptModel.HalconScriptFile = "grading.hdev";
            settings.HalconScriptModel.HalconScriptConfigModel.ProcedureName = "grade";
            settings.HalconScriptModel.HalconScriptConfigModel.NrOfOutputs = 3;
            settings.HalconScriptModel.HalconScriptConfigModel.FileParameters.Add(new FileParameter { Key = "model", Value = "m.shm", Description = "Model", FileFilter = "*.shm" });

            var sb = new StringBuilder();
            // XmlWriter.Create with default settings writes no indentation, which is the case
            // under test. The AutoGradingSettings element wraps what WriteXml writes.
            using (var writer = XmlWriter.Create(sb))
            {
                writer.WriteStartElement("AutoGradingSettings");
                settings.WriteXml(writer);
                writer.WriteEndElement();
            }
            var read = new AutogradingSettings.AutogradingSettings();
            using (var reader = XmlReader.Create(new StringReader(sb.ToString())))
            {
                // MoveToContent puts the reader on the wrapper's start tag, so ReadXml begins on
                // its own element.
                reader.MoveToContent();
                read.ReadXml(reader);
            }

            Assert.True(read.EnableAutograding);
            Assert.Equal(4, read.ResultCodeGroupNr);
            Assert.Equal(new[] { false, true, false, false }, read.AvailableClassifications.Select(c => c.Enabled).ToArray());
            Assert.Equal(new[] { "Width->-10--", "And-Voids-=-0--" }, read.ResultcodeRulesDictionary[7].GradingRulesDictionary.Values.ToArray());
            Assert.Equal("Gold percentage", read.AutogradingResults.Single().Name);
            Assert.Equal(3, read.HalconScriptModel.HalconScriptConfigModel.NrOfOutputs);
            Assert.Equal("m.shm", read.HalconScriptModel.HalconScriptConfigModel.FileParameters.Single().Value);
        }

        [Fact]
        public void UserWithPasswordStopsAtItsOwnEndTag()
        {
            // The Password text AQID is base64 for the bytes 1, 2, 3 asserted below. A second user
            // follows directly after the first.
            const string xml = "<Users><User><Name>anna</Name><Password>AQID</Password></User><User><Name>bert</Name></User></Users>";
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                // Read moves from the Users start tag onto the first User element, where
                // User.ReadXml expects to begin.
                reader.Read();
                var user = new User();
                user.ReadXml(reader);

                Assert.Equal("anna", user.Name);
                Assert.Equal(new byte[] { 1, 2, 3 }, user.Password);
            }
        }

        [Fact]
        public void HighPassSectionGivesZeroForAConstantInput()
        {
            // Numerator 1, -2, 1 sums to 0; the denominator 1, -1.5, 0.6 sums to 0.1.
            var section = new BiQuadFilterSection { numerator = new[] { 1.0, -2.0, 1.0 }, denominator = new[] { 1.0, -1.5, 0.6 } };
            // Every output, including the first, must be zero. With zero history the first output
            // would be 1·5 = 5, so Apply must start the filter as if the first sample had always
            // been present.
            double[] y = section.Apply(new[] { 5.0, 5.0, 5.0, 5.0 });
            Assert.All(y, v => Assert.Equal(0, v, 9));
        }

        [Fact]
        public void LastScaleValueOfAFilterFileIsTheOutputGain()
        {
            var filter = new DirectFormSecondOrderSections
            {
                BiQuadFilterSections = new List<BiQuadFilterSection> { new BiQuadFilterSection { numerator = new[] { 1.0, 0, 0 }, denominator = new[] { 1.0, 0, 0 } } },
                ScaleValues = new List<double> { 2.0, 0.5 },
            };
            // The section passes its input through unchanged, and the scale values multiply to
            // 2.0·0.5 = 1, so 3 and 4 come out as 3 and 4.
            Assert.Equal(new[] { 3.0, 4.0 }, filter.Apply(new[] { 3.0, 4.0 }));
        }

        [Fact]
        public void EngineerUnlockUsesTheCorrelatedValueLikeReject()
        {
            // The two warnings differ only in their action, so both checks compare against the
            // same 10 N limit.
            var warnings = new CondorSigma.SPCWarnings();
            foreach (var action in new[] { ENActions.Reject, ENActions.UnlockByEngineer })
            {
                warnings.Warnings.Add(new SPCWarning { TestResultType = TestResultType.ForcePeakValue, StatisticsType = StatisticsType.Value, ValueComparer = ENComparers.Larger, Value = 10, Action = action });
            }
            // 9 N with correlation factor 1.2 is 10.8 N, beyond the 10 N limit.
            var results = new List<ITestResult> { new TestResultSingleDouble { TestResultType = TestResultType.ForcePeakValue, Value = 9 } };

            // Without the correlation factor, 9 N would stay under 10 N; both checks must apply
            // the factor 1.2 to reach 10.8.
            Assert.True(warnings.CheckIfValuesAreReject(results, 1.2, null, out _, out _));
            Assert.True(warnings.CheckIfValuesUnlockByEngineer(results, 1.2));
        }

        [Fact]
        public void TemperatureCalibrationWithEqualTemperatureCountsIsRefused()
        {
            ICalculateCoefficientsTemperatureCalibrationForceSensor calc = new CalculateCoefficientsTemperatureCalibrationForceSensor();
            // Both points lie at 900, so the temperature difference between them is zero, and
            // GetCoefficients refuses with CalibrationException.
            Assert.Throws<CalibrationException>(() => calc.GetCoefficients(new[] { 900.0, 900.0 }, new[] { 0.98, 1.0 }, out _, out _));
        }

        [Fact]
        public void DatabaseTaskFailingEveryTryLeavesTheSchedulerFree()
        {
            // The scheduler is a process-wide singleton, so a Busy flag left set would be seen by
            // every later user.
            var scheduler = DatabaseTaskSchedulerSingleton.Instance;
            // Wait rethrows when a task faults, so the returned task must end without faulting
            // even though every try throws.
            scheduler.StartDatabaseTask(() => throw new InvalidOperationException("database offline"), "test").Wait();
            Assert.False(scheduler.Busy);
        }
    }
}
