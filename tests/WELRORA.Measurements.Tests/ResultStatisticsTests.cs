using System.Collections.Generic;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.Statistics;
using WELRORA.StatisticsSpcAware;
using Xunit;
using GeneralStatisticsWithCategory = WELRORA.StatisticsSpcAware.GeneralStatisticsWithCategory;

/// <summary>
/// Result statistics of a sample set as MeasurementResultStatistics (141) builds them: one
/// SpcAwareStatistics over all results, one per sample, and statistics over the sample
/// statistics. MeasurementResultStatistics itself needs an IMethod, which has WPF members Mono
/// cannot load, so its steps are taken here on the statistics beneath.
/// </summary>
public class ResultStatisticsTests
{
    [Fact]
    public void SampleStatisticsWithComparerAverageAndStatisticsOverSamples()
    {
        // Peak forces (display unit) of two samples; sample 2 is weighed against 11.
        var results = new (int sample, double value, double comparer)[] { (1, 9.0, 10.0), (1, 11.0, 10.0), (2, 12.0, 11.0), (2, 14.0, 11.0) };
        var all = new SpcAwareStatistics();
        var samples = new List<GeneralStatisticsWithCategory>();
        foreach (var r in results)
        {
            var sample = samples.Find(s => (int)s.Category == r.sample);
            if (sample == null)
                samples.Add(sample = new GeneralStatisticsWithCategory { Category = r.sample, CalculateStatus = true });
            sample.AddorDelWeighted(r.value, r.comparer, false, r.value > 13, ENStatisticModes.AddData, new SPCWarnings());
            all.AddorDelWeighted(r.value, r.comparer, false, r.value > 13, ENStatisticModes.AddData, new SPCWarnings());
        }
        // A disabled measurement counts but adds neither a value nor a comparer.
        all.AddorDelWeighted(99, 50, true, false, ENStatisticModes.AddData, null);

        all.CalculateStatistics();
        Assert.Equal(5, all.N);
        Assert.Equal(1, all.D);
        Assert.Equal(1, all.F);
        Assert.Equal(11.5, all.Avg);
        Assert.Equal(10.5, all.AvgCompValue);

        // Changing the grading takes the value out again, with its comparer.
        all.AddorDelWeighted(14.0, 11.0, false, true, ENStatisticModes.ChangeOrRemoveData, null);
        all.CalculateStatistics();
        Assert.Equal(0, all.F);
        Assert.Equal(31.0 / 3, all.AvgCompValue, 12);

        samples.ForEach(s => s.CalculateStatistics());
        Assert.Equal(new[] { 10.0, 13.0 }, samples.Select(s => s.Avg));
        Assert.Equal(new[] { 10.0, 11.0 }, samples.Select(s => s.AvgCompValue));
        StatisticsOverStatistics overSamples = StatisticsOverStatistics.FromStatistics(new List<SpcAwareStatistics>(samples));
        overSamples.CalculateStatistics();
        Assert.Equal(11.5, overSamples.Avg);
    }

    [Theory]
    [InlineData(ENComparers.Smaller, 2.0, false)]
    [InlineData(ENComparers.SmallerOrEqual, 2.0, true)]
    [InlineData(ENComparers.Larger, 2.5, true)]
    [InlineData(ENComparers.LargerOrEqual, 1.5, false)]
    public void WarningLimitIsHitOnlyBeyondItInTheComparersDirection(ENComparers comparer, double value, bool hit)
    {
        Assert.Equal(hit, SpcAwareStatistics.CompareByUsingENComparer(value, 2.0, comparer));
    }
}
