/*
 * Checks ViewModelGradingOverview built from two measurements and three result codes. The view
 * model sorts the rows by sample number. A graded row shows its code's name and percentage and
 * offers the codes of that code's group. Changing a row's code is written back to the measurement
 * underneath. Code and Measurement are plain property holders implementing the SPC interfaces, and
 * only a few of their properties affect the result.
 */
using System.Collections.Generic;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.GradingOverview.ViewModels;
using WELRORA.SharedClasses;
using WELRORA.Tests;
using Xunit;

namespace WELRORA.Reports.Tests
{
    public class GradingOverviewTests
    {
        [WindowsOnlyFact]
        public void Overview_ListsRowsInSampleOrderWithTheirGrading()
        {
            // Codes 11 and 12 are in group 1 and code 21 in group 2. Only code 11 uses a
            // percentage.
            var codes = new List<ISPCResultcode> { new Code(11, 1, 1, "Bond lift", true), new Code(12, 1, 2, "Wire break", false), new Code(21, 2, 1, "Other group", false) };
            // Sample 2 is graded with code 11 at 40 percent and is listed before sample 1, which
            // is not graded.
            var second = new Measurement(2, 1) { ResultcodeIndex = 11, ResultcodePercentage = 40 };
            var first = new Measurement(1, 3);
            var overview = new ViewModelGradingOverview(new List<ISPCMeasurementData> { second, first }, codes, new List<ISPCResultcodeGroup>(), null, new User(), null, true);

            // The rows come out as samples 1 and 2 even though the measurements were passed as 2,
            // 1.
            Assert.Equal(new[] { 1, 2 }, overview.CurrentGradingInfos.Select(r => r.SampleNr));
            // After sorting, index 1 is the row for sample 2.
            ViewModelGradingInfo graded = overview.CurrentGradingInfos[1];
            Assert.Equal("Bond lift", graded.ResultcodeDescription);
            Assert.Equal((byte)40, graded.Percentage);
            // Only codes 11 and 12 are offered. Code 21 is in a different group from code 11, the
            // row's current code.
            Assert.Equal(new long[] { 11, 12 }, graded.MeasurementGradings.Select(c => c.Index));
            Assert.True(graded.GradingAllowed);

            // Code 12 does not use a percentage, so switching to it clears the percentage stored
            // on the measurement itself.
            graded.ResultcodeIndex = 12;
            Assert.Null(second.ResultcodePercentage);
        }

        private class Code : ISPCResultcode
        {
            /// <summary>
            /// Sets only the properties that grading reads; every other property keeps its default.
            /// </summary>
            public Code(long index, int group, byte code, string name, bool usePercentage) { Index = index; GroupNr = group; CodeNr = code; CodeName = name; UsePercentage = usePercentage; }
            public int GroupNr { get; set; }
            public byte CodeNr { get; set; }
            public int Key { get; set; }
            public string CodeName { get; set; }
            public long Index { get; set; }
            public bool UsePercentage { get; set; }
            public byte Action { get; set; }
            public bool UseAutoGrade { get; set; }
            public byte[] AutoGradeScript { get; set; }
            public int? StagePosition { get; set; }
            public byte[] ExposureParameters { get; set; }
            public double Threshold { get; set; }
        }

        private class Measurement : ISPCMeasurementData
        {
            public Measurement(int sample, int measurement) { SampleNr = sample; MeasurementNr = measurement; }
            public int SampleNr { get; set; }
            public int MeasurementNr { get; set; }
            public long Index { get; set; }
            public long? ResultcodeIndex { get; set; }
            public byte? ResultcodePercentage { get; set; }
            public string Remark { get; set; }
            public string Designation { get; set; }
            public string DesignationFromDesignation => Designation;
            public string ModuleFromDesignation => null;
            public bool Disabled { get; set; }
            public int? AutomationNr { get; set; }
            public int? MethodNr { get; set; }
            public int? AutomationRunNr { get; set; }
            public int? ToolCounter { get; set; }
            public string MatrixLocation { get; set; }
            public double? TestTime { get; set; }
            public IList<ISPCMeasurementResult> SPCMeasurementResults { get; } = new List<ISPCMeasurementResult>();
            public string MeasurementPicturePattern => null;
            public string MeasurementFileName => null;
            public bool PerformAutograding { get; set; }
        }
    }
}
