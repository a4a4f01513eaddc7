using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using WELRORA.SPCModel.Services;
using WELRORA.SPCModel.ViewModels;
using WELRORA.StatisticsSpcAware;
using Xunit;

/// <summary>
/// Jobs of the SPC model that run without WPF. The test screen view model, the tester services
/// (which refuse a test when the lockdown has expired and inhibits testing) and ITester load WPF
/// types, so they do not load under Mono; what is tested is the logic beneath them.
/// </summary>
public class SPCModelTests
{
    [Fact]
    public void HistogramOfSampleStatisticsHoldsTheBinsOfEverySampleOnOneAxis()
    {
        var first = new GeneralStatisticsWithCategory { Category = 1 };
        var second = new GeneralStatisticsWithCategory { Category = 2 };
        foreach (double value in new[] { 10.0, 12.0, 14.0, 20.0 }) first.Add(value);
        foreach (double value in new[] { 30.0, 31.0 }) second.Add(value);
        first.CalculateStatistics();
        second.CalculateStatistics();

        var histogram = new ViewModelHistogram();
        histogram.LoadStatisticsHistogram(new ObservableCollection<GeneralStatisticsWithCategory> { first, second });

        var bins = histogram.HistogramValues.Cast<HistogramValue>().ToList();
        Assert.Equal(first.Histogram.Count + second.Histogram.Count, bins.Count);
        Assert.Equal(6, bins.Sum(b => b.Frequency));
        Assert.Equal(10.0, histogram.CalcutatedHistogramXMinimum);
        Assert.Equal(31.0, histogram.CalcutatedHistogramXMaximum);
        Assert.Equal(bins.Max(b => b.Frequency), histogram.HistogramNormalizer);
    }

    [Fact]
    public void MeasurementRecordsExportToCsvWithHeaderAndQuotedFields()
    {
        var table = new DataTable();
        table.Columns.Add("MEAS_SampleNr", typeof(int));
        table.Columns.Add("MEAS_Remark", typeof(string));
        table.Rows.Add(42, "lifted; re-tested");
        table.Rows.Add(43, "ok");
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
        try
        {
            SPCServicesForQuery.WriteCsv(table, file, ";");

            Assert.Equal(new[] { "MEAS_SampleNr;MEAS_Remark", "42;\"lifted; re-tested\"", "43;ok" }, File.ReadAllLines(file));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void GraphLabelsKeepTheirDecimalPlacesUnderAGermanCulture()
    {
        var german = new System.Globalization.CultureInfo("de-DE");

        string format = WELRORA.SPCModel.ViewModels.Converters.UnitConversionFormatting.UnitGraphFormat(german, 3);

        Assert.Equal("12,346", 12.3456.ToString(format, german));
    }
}
