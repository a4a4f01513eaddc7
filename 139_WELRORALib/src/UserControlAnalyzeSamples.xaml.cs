/*
 * Builds a statistical process control view of force samples: the constructor wraps each V3xSample
 * in a SampleWithStatistics, binds them to the sample list, computes a StatisticsSummary over all
 * of them, derives control limits from it, and fills a summary table plus two line charts, one of
 * per-sample averages and one of per-sample standard deviations. Both chart builders draw
 * horizontal limit lines from the first to the last sample number, then one point per sample.
 * Double-clicking a sample opens a separate window analysing that sample's measurements, reusing
 * the strings given to the constructor.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WELRORA.Wpf.ControlLibrary;
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
  public partial class UserControlAnalyzeSamples : UserControl
  {
    /// <summary>
    /// These four strings are only stored so the double-click handler can pass them to the
    /// measurement window it opens.
    /// </summary>
    private string title;
    private string filename;
    private string companyString;
    private string companyLogoLocation;
    /// <summary>
    /// When set, the constructor also traces the control limits and the summary text.
    /// </summary>
    private bool extendlogging = false;
    /// <summary>
    /// Decides whether both chart builders add the red upper-limit line; the lower-limit line and
    /// the sample series are added either way.
    /// </summary>
    private bool displayUcl = true;

    public UserControlAnalyzeSamples(ICollection<V3xSample> v3xSamples, String title, String filename, string companyString, string companyLogoLocation)
    {
      InitializeComponent();
      this.title = title;
      this.filename = filename;
      this.companyString = companyString;
      this.companyLogoLocation = companyLogoLocation;
      // With an empty collection nothing is bound or drawn, so the list, table and charts stay
      // blank.
      if (v3xSamples.Count > 0)
      {
        
        List<SampleWithStatistics> samplesWithStatistics = new List<SampleWithStatistics>();
        foreach (V3xSample v3xSample in v3xSamples)
        {
          samplesWithStatistics.Add(new SampleWithStatistics(v3xSample));
        }
        // The array copy keeps the list order and is what the chart builders index: its first and
        // last elements set where the limit lines start and end.
        SampleWithStatistics[] samplesWithStatisticsA = samplesWithStatistics.ToArray();
        
        // fetch all the samples measurements sample level and statistics
        listBoxSamples.DataContext = samplesWithStatistics;

        // calculate total statistics of all samples and the samples measurements
        StatisticsSummary summary = StatisticsSummary.CalculateStatistics(samplesWithStatistics);
        // calculate control limits
        WELRORA.Statistics.CalcNormalDistributedControlLimits controlLimits= new WELRORA.Statistics.CalcNormalDistributedControlLimits
          ((long)summary.AvgMeasurementsPerSample, summary.XavgAvg, summary.Savg, summary.Ravg);

        // Summary rows are added before the limit rows; the limits above were built with the
        // average measurements per sample cast to long, which truncates, so 4.7 measurements per
        // sample is passed as 4.
        DisplayStatisticsSummary(summary);
        // Limit rows appear in the table only from three samples up; with two samples the table
        // shows just the summary, while the charts below still draw limit lines.
        if(summary.nSamples>2)
        {
            DisplayControlLimits(controlLimits);
        }
        if (extendlogging)
        {
            Trace.WriteLine(controlLimits.ToString());
            Trace.WriteLine(summary.ToString());
        }
        // setUp charts
        xbarChart.Data = GetData4xbarChart(controlLimits, samplesWithStatisticsA);
        // The axis unit is taken from the first sample only, e.g. a unit of N gives the label
        // Force (N).
        xbarChart.AxisLabelY = "Force (" + samplesWithStatistics[0].Unit +")";
        // The y-axis upper bound is the largest value in the summary.
        xbarChart.MaxY = summary.max;
        
        stddevChart.Data = GetData4stdDevChart(controlLimits, samplesWithStatisticsA);

        stddevChart.AxisLabelY = xbarChart.AxisLabelY;
        // The standard-deviation chart reuses the force label and the same upper bound as the
        // average chart.
        stddevChart.MaxY = summary.max;
      }
    }

    /// <summary>
    /// Builds the series for the average chart: an optional upper limit line, the lower limit line,
    /// then one green point per sample at its average, in array order; the array must hold at least
    /// one sample because its first and last elements are read directly.
    /// </summary>
    private LineChartData[] GetData4xbarChart(WELRORA.Statistics.CalcNormalDistributedControlLimits controlLimits, SampleWithStatistics[] samplesWithStatistics)
    {
      // Without limits there is nothing to draw and the chart gets null data; the assert expects
      // that only with no samples or a single one.
      if (controlLimits == null)
      {
        Trace.Assert((samplesWithStatistics==null)||(samplesWithStatistics.Length<=1));
        return null;
      }
      List<LineChartData> linechartDatas = new List<LineChartData>();

      if (displayUcl == true)
      {
          //bovengrens
          ChartValueType controlLimitUCL = new ChartValueType() { Label = "Upper Control Limit", Color = Colors.Red };
          List<Point> controlLimitUCLValues = new List<Point>();
          // Two points at the same height make a horizontal line across the sample numbers, e.g.
          // samples 3 to 9 with a limit of 12.5 give (3, 12.5) and (9, 12.5).
          controlLimitUCLValues.Add(new Point(samplesWithStatistics[0].Number, controlLimits.UpperControlLimitAvgRbased));
          controlLimitUCLValues.Add(new Point(samplesWithStatistics[samplesWithStatistics.Length - 1].Number, controlLimits.UpperControlLimitAvgRbased));
          linechartDatas.Add(new LineChartData(controlLimitUCL, controlLimitUCLValues));
      }

      ChartValueType controlLimitLCL = new ChartValueType() { Label = "Lower Control Limit", Color = Colors.Orange };

      //ondergrens
      List<Point> controlLimitLCLValues = new List<Point>();
      controlLimitLCLValues.Add(new Point(samplesWithStatistics[0].Number, controlLimits.LowerControlLimitAvgRbased));
      controlLimitLCLValues.Add(new Point(samplesWithStatistics[samplesWithStatistics.Length - 1].Number, controlLimits.LowerControlLimitAvgRbased));
      linechartDatas.Add(new LineChartData(controlLimitLCL, controlLimitLCLValues));

      ChartValueType result = new ChartValueType() { Label = "force", Color = Colors.Green };

      List<Point> resultValues = new List<Point>();
      // Each sample contributes its number as x and its average as y.
      foreach (SampleWithStatistics sampleWithStatistics in samplesWithStatistics)
      {
        resultValues.Add(new Point(sampleWithStatistics.Number, sampleWithStatistics.Avg));
      }
      linechartDatas.Add(new LineChartData(result, resultValues));

      return linechartDatas.ToArray();
    }

    /// <summary>
    /// Mirrors the average chart's builder, but draws the S-chart limits and plots each sample's
    /// standard deviation instead of its average.
    /// </summary>
    private LineChartData[] GetData4stdDevChart(WELRORA.Statistics.CalcNormalDistributedControlLimits controlLimits, SampleWithStatistics[] samplesWithStatistics)
    {
      if (controlLimits == null)
      {
        Trace.Assert((samplesWithStatistics == null) || (samplesWithStatistics.Length <= 1));
        return null;
      }
      List<LineChartData> linechartDatas = new List<LineChartData>();


      if (displayUcl == true)
      {
          //bovengrens
          ChartValueType controlLimitUCL = new ChartValueType() { Label = "Upper Control Limit", Color = Colors.Red };
          List<Point> controlLimitUCLValues = new List<Point>();
          controlLimitUCLValues.Add(new Point(samplesWithStatistics[0].Number, controlLimits.UpperControlLimitS));
          controlLimitUCLValues.Add(new Point(samplesWithStatistics[samplesWithStatistics.Length - 1].Number, controlLimits.UpperControlLimitS));
          linechartDatas.Add(new LineChartData(controlLimitUCL, controlLimitUCLValues));
      }
      ChartValueType controlLimitLCL = new ChartValueType() { Label = "Lower Control Limit", Color = Colors.Orange };

      //ondergrens
      List<Point> controlLimitLCLValues = new List<Point>();
      controlLimitLCLValues.Add(new Point(samplesWithStatistics[0].Number, controlLimits.LowerControlLimitS));
      controlLimitLCLValues.Add(new Point(samplesWithStatistics[samplesWithStatistics.Length - 1].Number, controlLimits.LowerControlLimitS));
      linechartDatas.Add(new LineChartData(controlLimitLCL, controlLimitLCLValues));

      ChartValueType result = new ChartValueType() { Label = "force", Color = Colors.Green };

      List<Point> resultValues = new List<Point>();
      foreach (SampleWithStatistics sampleWithStatistics in samplesWithStatistics)
      {
        resultValues.Add(new Point(sampleWithStatistics.Number, sampleWithStatistics.StdDev));
      }
      linechartDatas.Add(new LineChartData(result, resultValues));

      return linechartDatas.ToArray();
    }

    /// <summary>
    /// Fills the process-control table with counts as plain integers and values with two decimals
    /// in invariant culture, so 3.14159 shows as 3.14 whatever the user's locale.
    /// </summary>
    private void DisplayStatisticsSummary(StatisticsSummary summary)
    {
        listProcessControl.Items.Add(new ListViewProcessControl("#samples", summary.nSamples.ToString()));
        listProcessControl.Items.Add(new ListViewProcessControl("#measurements", summary.totalMeasurements.ToString()));
        listProcessControl.Items.Add(new ListViewProcessControl("#fail", summary.totalfail.ToString()));
        listProcessControl.Items.Add(new ListViewProcessControl("#disabled", summary.totaldisabled.ToString()));
        listProcessControl.Items.Add(new ListViewProcessControl("min",          summary.min.ToString("F2", CultureInfo.InvariantCulture)));
        listProcessControl.Items.Add(new ListViewProcessControl("max",          summary.max.ToString("F2", CultureInfo.InvariantCulture)));
        // Range is computed here rather than taken from the summary, e.g. max 15.5 and min 10.25
        // give 5.25.
        listProcessControl.Items.Add(new ListViewProcessControl("range", (summary.max - summary.min).ToString("F2", CultureInfo.InvariantCulture)));
        listProcessControl.Items.Add(new ListViewProcessControl("XavgAvg",      summary.XavgAvg.ToString("F2", CultureInfo.InvariantCulture)));
        listProcessControl.Items.Add(new ListViewProcessControl("Ravg",         summary.Ravg.ToString("F2", CultureInfo.InvariantCulture)));
        listProcessControl.Items.Add(new ListViewProcessControl("Savg",         summary.Savg.ToString("F2", CultureInfo.InvariantCulture)));
    }
    /// <summary>
    /// Appends eight rows: the average-chart limits computed from R and from S, then the limits for
    /// the R and S charts themselves, all with two decimals.
    /// </summary>
    private void DisplayControlLimits(WELRORA.Statistics.CalcNormalDistributedControlLimits controlLimits)
    {
      listProcessControl.Items.Add(new ListViewProcessControl("LCL R-based", controlLimits.LowerControlLimitAvgRbased.ToString("F2", CultureInfo.InvariantCulture)));
      listProcessControl.Items.Add(new ListViewProcessControl("UCL R-based", controlLimits.UpperControlLimitAvgRbased.ToString("F2", CultureInfo.InvariantCulture)));
      listProcessControl.Items.Add(new ListViewProcessControl("LCL S-based", controlLimits.LowerControlLimitAvgSbased.ToString("F2", CultureInfo.InvariantCulture)));
      listProcessControl.Items.Add(new ListViewProcessControl("UCL S-based", controlLimits.UpperControlLimitAvgSbased.ToString("F2", CultureInfo.InvariantCulture)));
      listProcessControl.Items.Add(new ListViewProcessControl("LCL R",       controlLimits.LowerControlLimitR.ToString("F2", CultureInfo.InvariantCulture)));
      listProcessControl.Items.Add(new ListViewProcessControl("UCL R",       controlLimits.UpperControlLimitR.ToString("F2", CultureInfo.InvariantCulture)));
      listProcessControl.Items.Add(new ListViewProcessControl("LCL S",       controlLimits.LowerControlLimitS.ToString("F2", CultureInfo.InvariantCulture)));
      listProcessControl.Items.Add(new ListViewProcessControl("UCL S",       controlLimits.UpperControlLimitS.ToString("F2", CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// Opens the measurement analysis for the double-clicked sample; clicks that leave no
    /// SampleWithStatistics selected are ignored, and a sample without measurements only gets a
    /// warning box.
    /// </summary>
    private void listBoxSamples_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      ListView listVIew = sender as ListView;
      if (listVIew != null)
      {
        SampleWithStatistics sampleWithStatistics = listVIew.SelectedItem as SampleWithStatistics;
        
        if (sampleWithStatistics != null)
        {
          Trace.WriteLine(sampleWithStatistics.ToString());
          if (sampleWithStatistics.measurements != null)
          {
            // Two separate controls are built from the same sample, each with its own array of
            // that sample's measurements, and both are handed to the window.
            UserControl userControlAnalyzeMeasurement = new UserControlAnalyzeMeasurement(sampleWithStatistics, sampleWithStatistics.measurements.ToArray(), sampleWithStatistics.Unit);            
            UserControl userControlAnalyzeMeasurement1 = new UserControlAnalyzeMeasurement(sampleWithStatistics, sampleWithStatistics.measurements.ToArray(), sampleWithStatistics.Unit);
            WindowCustomerSpecificClosePrint window = new WindowCustomerSpecificClosePrint(title,filename,companyString,companyLogoLocation);
            window.AddUserControl(userControlAnalyzeMeasurement, userControlAnalyzeMeasurement1);         
            window.Title =  "WELRORA Analyze Measurements of Sample No " + sampleWithStatistics.Number;
            Utils.CopyWindowStyle(window, Window.GetWindow(this));
            // Show rather than ShowDialog leaves this view usable while the measurement window is
            // open, so several can be opened at once.
            window.Show();
          }
          else
            MessageBox.Show("This sample appears to have no measurement data associated with it",
              "Sample Number " + sampleWithStatistics.Number.ToString(),
              MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None);
        }
      }
    }
  }

  /// <summary>
  /// One name/value row of the process-control table; both strings are fixed once constructed.
  /// </summary>
  internal class ListViewProcessControl
  {
    public string Name { get; private set; }
    public string Value { get; private set; }

    public ListViewProcessControl(string name, string value)
    {
      Name = name;
      Value = value;
    }
  }
}
