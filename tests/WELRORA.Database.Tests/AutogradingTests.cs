using System.Collections.Generic;
using WELRORA.Autograding.Models;
using WELRORA.Autograding.Service;
using WELRORA.SharedClasses.AutogradingSettings;
using WELRORA.SPCDatabase;
using Xunit;

namespace WELRORA.Database.Tests
{
    public class AutogradingTests
    {
        /// <summary>
        /// Rule lines are numbered 0.. in the order given, and codes are keyed in argument order.
        /// That order decides which code is kept when several apply.
        /// </summary>
        private static AutogradingSettings Settings(params (long resultcodeIndex, string[] rules)[] codes)
        {
            var settings = new AutogradingSettings();
            // The rules look results up by these names, which the script output must use too.
            settings.AutogradingResults.Add(new AutogradingResult { Name = "Width" });
            settings.AutogradingResults.Add(new AutogradingResult { Name = "Voids" });
            int key = 0;
            foreach (var code in codes)
            {
                var rules = new Dictionary<int, string>();
                for (int i = 0; i < code.rules.Length; i++)
                {
                    rules[i] = code.rules[i];
                }
                settings.ResultcodeRulesDictionary[key++] = new GradingRule { ResulcodeIndex = (int)code.resultcodeIndex, GradingRulesDictionary = rules };
            }
            return settings;
        }

        private static ClassificationScriptOutputModel Output(int width, int voids)
        {
            var output = new ClassificationScriptOutputModel();
            output.AutogradingResults.Add(new AutogradingResult { Name = "Width", Result = width });
            output.AutogradingResults.Add(new AutogradingResult { Name = "Voids", Result = voids });
            return output;
        }

        [Fact]
        public void ScriptOutputsAreMappedToTheResultCodeWhoseRulesHold()
        {
            // Code 11: width in (10, 20] and no voids; code 12: width over 20 or any void.
            var settings = Settings(
                (11, new[] { "Width->-10-<=-20", "And-Voids-=-0--" }),
                (12, new[] { "Width->-20--", "Or-Voids->-0--" }));

            var good = new MEAS_Measurements();
            // Width 15 with no voids meets only code 11.
            new AutogradingService().ConvertResultsToResultCode(Output(15, 0), settings, good);
            Assert.Equal(11, good.ResultcodeIndex);

            var voided = new MEAS_Measurements();
            // Three voids break code 11's "Voids = 0" and meet code 12's Or line.
            new AutogradingService().ConvertResultsToResultCode(Output(15, 3), settings, voided);
            Assert.Equal(12, voided.ResultcodeIndex);
        }

        [Fact]
        public void WhenTwoResultCodesApplyTheFirstIsKeptAndTheOperatorIsAsked()
        {
            // Width 30 meets both codes.
            var settings = Settings((21, new[] { "Width->-10--" }), (22, new[] { "Width->-5--" }));
            var output = Output(30, 0);
            var measurement = new MEAS_Measurements();

            new AutogradingService().ConvertResultsToResultCode(output, settings, measurement);

            // The first code in rule order is kept. OperatorBool and the remark flag the conflict.
            Assert.Equal(21, measurement.ResultcodeIndex);
            Assert.True(output.OperatorBool);
            Assert.Equal("Multiple Resultcodes apply", measurement.Remark);
        }

        [Fact]
        public void PullPresenceRulesGradeByTheDetectedBondsAndWires()
        {
            // Code 31: wire broken at the ball side (ball bond there, no wire); code 32: lifted ball bond.
            var settings = new AutogradingSettings { IsPullMethod = true };
            // With the ball bond present and its wire absent, code 31 holds and code 32 does not.
            settings.ResultcodeRulesDictionary[0] = new GradingRule { ResulcodeIndex = 31, GradingRulesDictionary = new Dictionary<int, string> { { 0, "Bond 1 Bond-true" }, { 1, "And-Bond 1 Wire-false" } } };
            settings.ResultcodeRulesDictionary[1] = new GradingRule { ResulcodeIndex = 32, GradingRulesDictionary = new Dictionary<int, string> { { 0, "Bond 1 Bond-false" } } };
            var measurement = new MEAS_Measurements();

            new AutogradingService().ConvertResultsToResultCodePull(new ClassificationScriptOutputModel { BallBondPreset = true, BallWirePreset = false }, settings, measurement);

            Assert.Equal(31, measurement.ResultcodeIndex);
        }

        [Fact]
        public void PullRuleLinesLeftEmptyAreSkipped()
        {
            // Code 41 has only empty lines, the first row's and a later row's ("Or----"); code 42
            // holds for a present ball bond, followed by an empty later row.
            var settings = new AutogradingSettings { IsPullMethod = true };
            // "---" and "Or----" are empty lines, so code 41 has nothing that holds. Code 42's
            // trailing empty "And----" does not spoil its match.
            settings.ResultcodeRulesDictionary[0] = new GradingRule { ResulcodeIndex = 41, GradingRulesDictionary = new Dictionary<int, string> { { 0, "---" }, { 1, "Or----" } } };
            settings.ResultcodeRulesDictionary[1] = new GradingRule { ResulcodeIndex = 42, GradingRulesDictionary = new Dictionary<int, string> { { 0, "Bond 1 Bond-true" }, { 1, "And----" } } };
            var output = new ClassificationScriptOutputModel { BallBondPreset = true };
            var measurement = new MEAS_Measurements();

            new AutogradingService().ConvertResultsToResultCodePull(output, settings, measurement);

            Assert.Equal(42, measurement.ResultcodeIndex);
            // OperatorBool stays false because only one code applied.
            Assert.False(output.OperatorBool);
        }

        [Fact]
        public void APullResultCodeWithoutRulesNeverApplies()
        {
            var settings = new AutogradingSettings { IsPullMethod = true };
            // A code whose only line is empty does not match, so 52 applies alone and no operator
            // prompt is raised.
            settings.ResultcodeRulesDictionary[0] = new GradingRule { ResulcodeIndex = 51, GradingRulesDictionary = new Dictionary<int, string> { { 0, "---" } } };
            settings.ResultcodeRulesDictionary[1] = new GradingRule { ResulcodeIndex = 52, GradingRulesDictionary = new Dictionary<int, string> { { 0, "Bond 1 Bond-true" } } };
            var output = new ClassificationScriptOutputModel { BallBondPreset = true };
            var measurement = new MEAS_Measurements();

            new AutogradingService().ConvertResultsToResultCodePull(output, settings, measurement);

            Assert.Equal(52, measurement.ResultcodeIndex);
            Assert.False(output.OperatorBool);
        }
    }
}
