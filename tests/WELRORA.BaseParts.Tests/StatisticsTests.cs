/*
 * Checks GeneralStatistics against values worked out by hand: Cpk and control limits of a small
 * set, and the cases where Cpk cannot be calculated. It also checks how disabled and deleted
 * observations change the counts and the average, statistics over category samples, and Shewhart
 * limits for samples of five.
 */
using System;
using System.Linq;
using WELRORA.Statistics;
using Xunit;

public class StatisticsTests
{
    [Fact]
    public void FiguresCpkAndControlLimitsOfAValueSet()
    {
        // For 1..5: Avg 3, Median 3, Range 5−1 = 4, and sample variance (4+1+0+1+4)/4 = 2.5, so s
        // = √2.5.
        var s = new GeneralStatistics(new[] { 1.0, 2, 3, 4, 5 });
        // With limits 0 and 9, the lower side is 3 from Avg and the upper side 6.
        s.CalculateCpk(0, 9);

        Assert.Equal(3, s.Avg, 10);
        Assert.Equal(3, s.Median, 10);
        // The hinges, for the candle charts: the medians of 1, 2, 3 and of 3, 4, 5.
        Assert.Equal(2, s.FirstQuartile, 10);
        Assert.Equal(4, s.ThirdQuartile, 10);
        Assert.Equal(4, s.Range, 10);
        Assert.Equal(Math.Sqrt(2.5), s.StandardDev.Value, 10);
        // Avg ± 3 s/√N
        Assert.Equal(3 - 3 * Math.Sqrt(2.5) / Math.Sqrt(5), s.LowerControlLimit.Value, 10);
        Assert.Equal(3 + 3 * Math.Sqrt(2.5) / Math.Sqrt(5), s.UpperControlLimit.Value, 10);
        // The lower side is (Avg−LSL)/(3s) = 3/(3√2.5) and the upper side (USL−Avg)/(3s) =
        // 6/(3√2.5). cpk_sl takes the smaller of the two, here the lower side.
        Assert.Equal(3 / (3 * Math.Sqrt(2.5)), s.cpk_lsl.Value, 10);
        Assert.Equal(6 / (3 * Math.Sqrt(2.5)), s.cpk_usl.Value, 10);
        Assert.Equal(s.cpk_lsl, s.cpk_sl);
        // Every one of the five values lands in some histogram bin.
        Assert.Equal(5, s.Histogram.Sum(h => h.Frequency));

        // One limit set: a one-sided Cpk.
        s.CalculateCpk(double.NegativeInfinity, 9);
        // With an infinite lower limit the lower side is null, and cpk_sl falls back to the upper
        // side.
        Assert.Null(s.cpk_lsl);
        Assert.Equal(s.cpk_usl, s.cpk_sl);
    }

    [Theory]
    [InlineData(new[] { 1.0, 2, 3 }, double.NegativeInfinity, double.PositiveInfinity)] // no limits
    [InlineData(new[] { 2.0 }, 0, 9)] // too few values
    [InlineData(new[] { 2.0, 2, 2 }, 0, 9)] // no spread
    public void CpkThatCannotBeCalculatedThrows(double[] values, double lsl, double usl)
    {
        var s = new GeneralStatistics(values);
        // Each case throws and leaves cpk_sl null. The static GetCpk throws too, with StandardDev
        // taken as 0 when it is null.
        Assert.Throws<CannotCalculateCpkException>(() => s.CalculateCpk(lsl, usl));
        Assert.Null(s.cpk_sl);
        Assert.Throws<CannotCalculateCpkException>(() =>
            GeneralStatistics.GetCpk(s.Avg, s.StandardDev ?? 0, lsl, usl, out double l, out double u, out double c));
    }

    [Fact]
    public void DisabledAndRemovedObservationsLeaveTheFigures()
    {
        var s = new GeneralStatistics();
        // Reading the counts that follow: 10 is counted in P, 20 in F and 99 in D. Only 10 and 20
        // enter Avg = (10+20)/2 = 15.
        s.AddorDelWeighted(10, false, false, ENStatisticModes.Add, false);
        s.AddorDelWeighted(20, false, true, ENStatisticModes.Add, false);
        s.AddorDelWeighted(99, true, false, ENStatisticModes.Add, false);
        s.CalculateStatistics();
        Assert.Equal(new[] { 3, 1, 1, 1 }, new[] { s.N, s.P, s.F, s.D });
        Assert.Equal(15, s.Avg, 10);

        s.DisableObservation(20, true);
        // Deleting 99 in Del mode takes it out of N, and disabling 20 moves it from F to D.
        s.AddorDelWeighted(99, true, false, ENStatisticModes.Del, true);
        s.CalculateStatistics();
        Assert.Equal(new[] { 2, 1, 0, 1 }, new[] { s.N, s.P, s.F, s.D });
        // The disabled 20 is left out of the average, so Avg is 10.
        Assert.Equal(10, s.Avg, 10);

        s.EnableObservation(20, false);
        s.CalculateStatistics();
        // Enabled with false, 20 is counted in P again, D drops to 0 and Avg is back to 15.
        Assert.Equal(new[] { 2, 2, 0, 0 }, new[] { s.N, s.P, s.F, s.D });
        Assert.Equal(15, s.Avg, 10);
    }

    [Fact]
    public void StatisticsOverSamplesUseTheirAveragesAndMeanDeviation()
    {
        var a = new GeneralStatisticsWithCategory { Category = 1 };
        var b = new GeneralStatisticsWithCategory { Category = 2 };
        // Sample a has Avg 2 and s √2; sample b has Avg 6 and s √2.
        a.Add(1); a.Add(3); b.Add(5); b.Add(7);
        a.CalculateStatistics(); b.CalculateStatistics();

        // In the order MeasurementResultStatistics uses: Cpk before the figures are recalculated.
        StatisticsOverStatistics osta = StatisticsOverStatistics.FromStatistics(new[] { a, b });
        osta.CalculateCpk(0, 12);
        osta.CalculateStatistics();

        // N and nMeasurements both count the four measurements, not the two samples.
        Assert.Equal(new[] { 4, 4 }, new[] { osta.N, osta.nMeasurements });
        // Avg 4 is the mean of the sample averages 2 and 6, while Min 1 and Max 7 come from the
        // measurements.
        Assert.Equal(new[] { 4.0, 1, 7 }, new[] { osta.Avg, osta.Min, osta.Max });
        // StandardDev √2 is the mean of the samples' deviations. The four values taken together
        // would give √(20/3).
        Assert.Equal(Math.Sqrt(2), osta.StandardDev.Value, 10);
        // Lower side (4−0)/(3√2) against upper side (12−4)/(3√2), so cpk_sl is the lower one.
        Assert.Equal(4 / (3 * Math.Sqrt(2)), osta.cpk_sl.Value, 10);
    }

    [Fact]
    public void ShewhartLimitsForSamplesOfFive()
    {
        // Table constants for n = 5: A2 0.577, D4 2.114, D3 0, A3 1.427, B4 2.089, B3 0.
        var limits = new CalcNormalDistributedControlLimits(5, 10, 1, 2);
        // The average chart from ranges uses average ± A2·R̄ = 10 ± 0.577·2.
        Assert.Equal(10 + 0.577 * 2, limits.UpperControlLimitAvgRbased, 2);
        Assert.Equal(10 - 0.577 * 2, limits.LowerControlLimitAvgRbased, 2);
        Assert.Equal(2.114 * 2, limits.UpperControlLimitR, 2);
        Assert.Equal(0, limits.LowerControlLimitR, 10);
        // The average chart from deviations uses average + A3·s̄ with s̄ = 1, and the S chart's
        // upper limit is B4·s̄.
        Assert.Equal(10 + 1.427, limits.UpperControlLimitAvgSbased, 2);
        Assert.Equal(2.089, limits.UpperControlLimitS, 2);
        Assert.Equal(0, limits.LowerControlLimitS, 10);
    }
}
