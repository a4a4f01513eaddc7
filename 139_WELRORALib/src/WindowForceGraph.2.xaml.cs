/*
 * Shows one force measurement as a force-over-time line chart in its own window: the constructor
 * copies the owner's window style when an owner is given, then GetChart builds the chart, appends
 * the sample and measurement numbers to the window title and fills it through GetDataForForceTime,
 * which is public and static so other code can turn any ForceResults collection into chart data.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.Lib
{
  using Color = System.Windows.Media.Color;

  public partial class WindowForceGraph : Window
  {
    public WindowForceGraph(Window owner, MeasurementForce measurement)
    {
      InitializeComponent();
      if (owner != null)
      {
        Utils.CopyWindowStyle(this, owner);
      }

      graphContainer.Child = GetChart(measurement);     
    }

    private UserControlLineChart GetChart(MeasurementForce measurement)
    {
       UserControlLineChart userControlLineChart = new UserControlLineChart();

       userControlLineChart.AxisLabelX = "Time [s]";
       userControlLineChart.AxisLabelY = "Force [N]";
       userControlLineChart.Title = "Force - Time";
       userControlLineChart.OptimalGridlineSpacingY = 50;

       if (measurement != null)
       {
         // Title here is the window's own title, not the chart's; the numbers are appended to the
         // text already set for the window.
         Title += String.Format(" SampleNr = {0}, MeasurementNr = {1}", measurement.SampleNr, measurement.MeasurementNr);
         userControlLineChart.Data = GetDataForForceTime(measurement.ForceResults);
       }

       return userControlLineChart;
    } 

    public static ChartData[] GetDataForForceTime(ICollection<ForceResults> forceData)
    {
      ChartValueType chartValueType = new ChartValueType() { Label = "force", Color = Colors.OrangeRed };

      List<Point> resultValues = new List<Point>();
      foreach (ForceResults forceResult in forceData)
      {
        resultValues.Add(new Point(forceResult.Time, forceResult.Force));         
      }
      return new LineChartData[] { new LineChartData(chartValueType, resultValues) };
    }
  }
}
